// Stand-in for the user32 GetWindow command values (GW_*), as the GetWindow overload takes them.
namespace SolvaTra.Common.Win32
{
    public enum GetWindow_Cmd : uint
    {
        GW_HWNDFIRST = 0,
        GW_HWNDLAST = 1,
        GW_HWNDNEXT = 2,
        GW_HWNDPREV = 3,
        GW_OWNER = 4,
        GW_CHILD = 5
    }
}
