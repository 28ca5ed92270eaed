namespace SolvaTra.Common.Context.Events
{
    /// <summary>
    /// The host's color theme (SolvaTraContext.ColorTheme) has changed.
    /// </summary>
    public class OfficeThemeChangedEventArgs : SolvaTraContextEventArgs
    {
    }
}
