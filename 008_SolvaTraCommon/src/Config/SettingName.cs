namespace SolvaTra.Common.Config
{
    /// <summary>
    /// Settings of the user, kept in Settings.xml in the application data folder.
    /// </summary>
    public enum SettingName
    {
        AddinFullEnabled,
        OutlookRightClickSocialBar,
        IgnoredFolders,
        EnableExchangeOnlineSearchIndex,
        DisableOnlineExchangeIndexing,
        IndexingLastVacuumTime,
        LastReconciliation,
        LastFullReconciliation
    }
}
