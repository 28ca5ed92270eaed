namespace SolvaTra.Common.Config
{
    /// <summary>
    /// Settings of the machine, set by its administrator in MachineSettings.xml in the common application data folder.
    /// </summary>
    public enum MachineSetting
    {
        DisableReadNextPostButton,
        DisableCommentInPostButton,
        DisableReplyFromMailButton,
        DisableFollowPostButton,
        DisableLikePostButton,
        DisableMinevioSuperSearch,
        DisableMinevioFeatures,
        DisableRemoteTwitter,
        DisableRemoteFacebook,
        DisableRemoteLinkedIn,
        DisablePeriodicalIndexingHandler,
        DisableIndexReconciliation,
        HelpUrl
    }
}
