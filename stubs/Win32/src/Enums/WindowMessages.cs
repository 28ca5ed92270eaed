// Stand-in for the Win32 window message numbers (WM_*).
namespace SolvaTra.Common.Win32.Enums
{
    /// <summary>
    /// Only these nine message numbers are defined here; the Windows headers define many more, and
    /// these nine carry the same values there.
    /// </summary>
    public static class WindowMessages
    {
        public const int WM_DESTROY = 0x0002;
        public const int WM_SIZE = 0x0005;
        public const int WM_SHOWWINDOW = 0x0018;
        public const int WM_WINDOWPOSCHANGING = 0x0046;
        public const int WM_WINDOWPOSCHANGED = 0x0047;
        public const int WM_KEYDOWN = 0x0100;
        public const int WM_KEYUP = 0x0101;
        public const int WM_CHAR = 0x0102;
        public const int WM_PRINT = 0x0317;
    }
}
