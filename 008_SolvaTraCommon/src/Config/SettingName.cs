/*
 * Names of the user's settings. Each member name is used as the "name" attribute in Settings.xml,
 * matched without regard to case by ConfigManager on both read and write. Because of that,
 * renaming a member stops it from finding values already stored under the old name.
 */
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
        LastFullReconciliation,
        DeleteOldDiscussionsTemplates,
        DisableJViewPreview,
        DisableNotificationMailsBrowser,
        DisableStreamsFeature,
        DisplayConvertTestMenu,
        EmbeddSignatureRemoved,
        Ex_UseOldSearchBar,
        JViewContentTypeIgnoreList,
        MinevioRibbonGroupPositionRight,
        Producteev_Tour_shown,
        ShowSocialBarOnStartup,
        SuperSearchEnabled,
        SuperSearchFirstInvocationDone,
        AnalyticsClientId
    }
}
