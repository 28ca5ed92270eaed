namespace SolvaTra.Common.Config
{
    /// <summary>
    /// Features of the collaboration service the user's settings switch on, kept in Settings.xml in
    /// the application data folder.
    /// </summary>
    public enum MinevioSetting
    {
        EnableLoggingOut
    }
}
