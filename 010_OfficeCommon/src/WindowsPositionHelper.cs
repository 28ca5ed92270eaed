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

        /// <summary>
        /// Re-applies the window's current position.
        /// </summary>
        public static void ForceRegionResize(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
            {
                return;
            }
            WindowPos pos = Win32Helper.GetWindowsPos(handle);
            User32.SetWindowPos(handle, IntPtr.Zero, pos.x, pos.y, pos.cx, pos.cy, Flags);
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
