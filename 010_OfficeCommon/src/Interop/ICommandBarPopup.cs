/*
 * A popup control whose Controls collection holds the controls inside it.
 */
using System.Runtime.InteropServices;

namespace Office.Common.Interop
{
    [ComImport, Guid("000C030A-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICommandBarPopup : ICommandBarControl
    {
        ICommandBarControls Controls { get; }
    }
}
