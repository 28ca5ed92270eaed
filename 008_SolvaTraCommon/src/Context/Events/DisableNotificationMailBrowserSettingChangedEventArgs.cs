namespace SolvaTra.Common.Context.Events
{
    /// <summary>
    /// The user switched the preview of notification mails off (true) or on.
    /// </summary>
    public class DisableNotificationMailBrowserSettingChangedEventArgs : SolvaTraContextEventArgs
    {
        public DisableNotificationMailBrowserSettingChangedEventArgs(bool disableNotificationMailBrowser)
        {
            DisableNotificationMailBrowser = disableNotificationMailBrowser;
        }

        public bool DisableNotificationMailBrowser { get; private set; }

        protected override string GetArgsString()
        {
            return "Disable: " + DisableNotificationMailBrowser;
        }
    }
}
