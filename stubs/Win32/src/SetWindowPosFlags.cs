// Stand-in for the user32 SetWindowPos flag values (SWP_*).
namespace SolvaTra.Common.Win32
{
    public enum SetWindowPosFlags : uint
    {
        SWP_HIDEWINDOW = 0x0080
    }
}
