using System.Runtime.InteropServices;

namespace Office.Common.Interop
{
    /// <summary>
    /// Outgoing dispinterface of a command bar button; the host calls Click by DispId 1.
    /// </summary>
    [ComImport, Guid("000C0351-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICommandBarButtonEvents
    {
        [DispId(1)]
        void Click([In, MarshalAs(UnmanagedType.IDispatch)] ICommandBarButton ctrl, [In, Out] ref bool cancelDefault);
    }
}
