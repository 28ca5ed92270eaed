// Stand-in for the Win32 window message numbers (WM_*) as an enumeration.
namespace SolvaTra.Common.Win32
{
    public enum WindowMessage
    {
        WM_SETFOCUS = 0x0007,
        WM_SHOWWINDOW = 0x0018,
        WM_MOUSEACTIVATE = 0x0021,
        WM_WINDOWPOSCHANGING = 0x0046,
        WM_WINDOWPOSCHANGED = 0x0047,
        WM_KEYUP = 0x0101,
        WM_RBUTTONUP = 0x0205
    }
}
