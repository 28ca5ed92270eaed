// Stand-in for the Win32 WINDOWPOS structure (user32), same layout, so it can be read from and
// written to the lParam of WM_WINDOWPOSCHANGING / WM_WINDOWPOSCHANGED.
using System;
using System.Runtime.InteropServices;

namespace SolvaTra.Common.Win32
{
    [StructLayout(LayoutKind.Sequential)]
    public struct WindowPos
    {
        public IntPtr hwnd;
        public IntPtr hwndInsertAfter;
        public int x;
        public int y;
        public int cx;
        public int cy;
        public uint flags;
    }
}
