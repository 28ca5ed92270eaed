// Stand-in for the Win32 virtual-key codes (VK_*) under the names the code uses.
namespace SolvaTra.Common.Win32
{
    public enum VirtualKeys : ushort
    {
        LeftButton = 0x01,
        RightButton = 0x02,
        Enter = 0x0D,
        Escape = 0x1B,
        End = 0x23,
        Home = 0x24,
        Left = 0x25,
        Arrow_Left = 0x25,
        Up = 0x26,
        Arrow_Up = 0x26,
        Right = 0x27,
        Arrow_Right = 0x27,
        Down = 0x28,
        Arrow_Down = 0x28
    }
}
