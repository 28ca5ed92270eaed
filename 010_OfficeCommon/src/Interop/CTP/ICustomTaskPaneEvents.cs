/*
 * Dispatch interface for the task pane events. The sinks in CustomTaskPaneEventsProvider implement
 * it, and the host calls them by DispId 1 and 2.
 */
using System.Runtime.InteropServices;

namespace Office.Common.Interop.CTP
{
    [ComImport, Guid("000C033C-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICustomTaskPaneEvents
    {
        [DispId(1)]
        void VisibleStateChange([In, MarshalAs(UnmanagedType.Interface)] CustomTaskPane customTaskPaneInst);

        [DispId(2)]
        void DockPositionStateChange([In, MarshalAs(UnmanagedType.Interface)] CustomTaskPane customTaskPaneInst);
    }
}
