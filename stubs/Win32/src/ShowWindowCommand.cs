// Stand-in for the user32 ShowWindow command values (SW_*).
namespace SolvaTra.Common.Win32
{
    public enum ShowWindowCommand
    {
        SW_HIDE = 0,
        /// <summary>
        /// Hide, Normal and Show are extra aliases for SW_HIDE, SW_SHOWNORMAL and SW_SHOW; Windows
        /// itself names only the SW_ forms.
        /// </summary>
        Hide = 0,
        SW_SHOWNORMAL = 1,
        Normal = 1,
        SW_SHOWMINIMIZED = 2,
        SW_SHOWMAXIMIZED = 3,
        SW_SHOWNOACTIVATE = 4,
        SW_SHOW = 5,
        Show = 5,
        SW_MINIMIZE = 6,
        SW_SHOWMINNOACTIVE = 7,
        SW_SHOWNA = 8,
        SW_RESTORE = 9
    }
}
