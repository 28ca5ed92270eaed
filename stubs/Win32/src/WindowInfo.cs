// Stand-in for the Win32 WINDOWINFO structure (user32): the size and the two rectangles the code reads.
using System.Runtime.InteropServices;

namespace SolvaTra.Common.Win32
{
    [StructLayout(LayoutKind.Sequential)]
    public struct WindowInfo
    {
        public uint cbSize;
        public Rect rcWindow;
        public Rect rcClient;
    }
}
