using System;
using System.Drawing;
using System.Windows.Forms;
using SolvaTra.Common.Win32;

namespace Office.Common
{
    /// <summary>
    /// Makes a host window go through a position change, so that subclass procedures watching
    /// WM_WINDOWPOSCHANGING / WM_WINDOWPOSCHANGED lay out the regions next to it.
    /// </summary>
    public static class WindowsPositionHelper
    {
        private const uint Flags = User32.SWP_NOZORDER | User32.SWP_NOACTIVATE | User32.SWP_FRAMECHANGED;

        [ThreadStatic]
        private static bool _forcing;

        /// <summary>
        /// Re-applies the window's current position, then makes the host lay out its panes again,
        /// as it does when its frame changes size: the top-level window is grown by one pixel and
        /// set back, so every pane is placed where the host wants it and the regions next to it
        /// take their share again.
        /// </summary>
        public static void ForceRegionResize(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
            {
                return;
            }
            WindowPos pos = Win32Helper.GetWindowsPos(handle);
            User32.SetWindowPos(handle, IntPtr.Zero, pos.x, pos.y, pos.cx, pos.cy, Flags);
            if (_forcing)
            {
                // A region asking again while the host lays out: the layout under way places it.
                return;
            }
            IntPtr frame = User32.GetAncestor(handle, User32.GA_ROOT);
            WindowPos framePos = Win32Helper.GetWindowsPos(frame);
            _forcing = true;
            try
            {
                User32.SetWindowPos(frame, IntPtr.Zero, framePos.x, framePos.y, framePos.cx, framePos.cy + 1, Flags | User32.SWP_NOMOVE);
                User32.SetWindowPos(frame, IntPtr.Zero, framePos.x, framePos.y, framePos.cx, framePos.cy, Flags | User32.SWP_NOMOVE);
            }
            finally
            {
                _forcing = false;
            }
        }

        /// <summary>
        /// Lays the window over its parent's client area from the top down, as the host does before
        /// the regions take their share of it.
        /// </summary>
        public static void ForceRegionResizeSpecial(IntPtr handle, IntPtr parentHandle)
        {
            if (handle == IntPtr.Zero || parentHandle == IntPtr.Zero)
            {
                return;
            }
            WindowPos pos = Win32Helper.GetWindowsPos(handle);
            Rect parentRect = Win32Helper.GetClientRect(parentHandle);
            User32.SetWindowPos(handle, IntPtr.Zero, pos.x, parentRect.Top, pos.cx, parentRect.Bottom - parentRect.Top, Flags);
        }

        /// <summary>
        /// Puts the control over the given position (a sibling window's, in the parent's client coordinates).
        /// </summary>
        public static void UpdateControlPosition(Control control, WindowPos pos)
        {
            control.Bounds = new Rectangle(pos.x, pos.y, pos.cx, pos.cy);
        }

        public static void UpdateControlPosition(Control control, IntPtr handle)
        {
            UpdateControlPosition(control, Win32Helper.GetWindowsPos(handle));
        }
    }
}
