namespace SolvaTra.Common.Config
{
    /// <summary>
    /// Preferences of the user, kept in Settings.xml in the application data folder.
    /// </summary>
    public enum UserSetting
    {
        ProducteevWhileMinevioSync,
        Update_NeverUpdate
    }
}
