namespace SolvaTra.Outlook.Common.Interop
{
    /// <summary>
    /// Window states: maximized 0, minimized 1, normal 2.
    /// </summary>
    public enum OlWindowState
    {
        olMaximized,
        olMinimized,
        olNormalWindow
    }
}
