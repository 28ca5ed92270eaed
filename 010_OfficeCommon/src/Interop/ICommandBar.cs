using System.Runtime.InteropServices;

namespace Office.Common.Interop
{
    [ComImport, Guid("000C0304-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICommandBar
    {
        string Name { get; set; }

        ICommandBarControls Controls { get; }

        bool Visible { get; set; }

        void Delete();
    }
}
