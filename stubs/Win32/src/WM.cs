// Stand-in for the Win32 window message numbers (WM_*), short names.
namespace SolvaTra.Common.Win32
{
    public enum WM
    {
        KEYDOWN = 0x0100
    }
}
