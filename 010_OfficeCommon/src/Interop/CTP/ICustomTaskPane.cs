/*
 * Early-bound view of the host's task pane object. Each member is called through the dispatch id
 * given for it, so these ids must not change.
 */
using System.Runtime.InteropServices;

namespace Office.Common.Interop.CTP
{
    /// <summary>
    /// Calls go through IDispatch, using each member's DispId rather than vtable order.
    /// </summary>
    [ComImport, Guid("000C033B-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICustomTaskPane
    {
        [DispId(0)]
        string Title { get; }

        [DispId(1)]
        object Application { [return: MarshalAs(UnmanagedType.IDispatch)] get; }

        [DispId(2)]
        object Window { [return: MarshalAs(UnmanagedType.IDispatch)] get; }

        [DispId(3)]
        bool Visible { get; set; }

        /// <summary>
        /// The control the pane hosts (created from the ProgId given to CreateCTP).
        /// </summary>
        [DispId(4)]
        object ContentControl { [return: MarshalAs(UnmanagedType.IDispatch)] get; }

        [DispId(5)]
        int Height { get; set; }

        [DispId(6)]
        int Width { get; set; }

        [DispId(7)]
        CTPDockPosition DockPosition { get; set; }

        [DispId(8)]
        CTPDockPositionRestrict DockPositionRestrict { get; set; }

        [DispId(9)]
        void Delete();
    }
}
