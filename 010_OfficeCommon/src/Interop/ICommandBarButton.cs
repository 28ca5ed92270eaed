/*
 * A command bar button: the members of ICommandBarControl plus style, state and pictures, with the
 * Click event coming from ICommandBarButtonEventsEvent.
 */
using System.Runtime.InteropServices;

namespace Office.Common.Interop
{
    [ComImport, Guid("000C030E-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICommandBarButton : ICommandBarControl, ICommandBarButtonEventsEvent
    {
        MsoButtonStyle Style { get; set; }

        MsoButtonState State { get; set; }

        IPictureDisp Picture { get; set; }

        IPictureDisp Mask { get; set; }
    }
}
