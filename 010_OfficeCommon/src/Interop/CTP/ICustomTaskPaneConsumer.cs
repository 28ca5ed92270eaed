using System.Runtime.InteropServices;

namespace Office.Common.Interop.CTP
{
    /// <summary>
    /// Implemented by an add-in that shows custom task panes: the host hands it the pane factory.
    /// </summary>
    [ComImport, Guid("000C033E-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICustomTaskPaneConsumer
    {
        [DispId(1)]
        void CTPFactoryAvailable([In, MarshalAs(UnmanagedType.IDispatch)] ICTPFactory CTPFactoryInst);
    }
}
