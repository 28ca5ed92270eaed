using System.Runtime.InteropServices;

namespace Office.Common.Interop.CTP
{
    /// <summary>
    /// Creates custom task panes; the host hands it to the add-in (ICustomTaskPaneConsumer.CTPFactoryAvailable).
    /// </summary>
    [ComImport, Guid("000C033D-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICTPFactory
    {
        /// <summary>
        /// Creates a pane titled CTPTitle in the given host window, hosting the control registered
        /// under the ProgId CTPAxID.
        /// </summary>
        [DispId(1)]
        CustomTaskPane CreateCTP([In] string CTPAxID, [In] string CTPTitle, [In, Optional] object CTPParentWindow);
    }
}
