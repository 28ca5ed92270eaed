/*
 * Adds the add-in's accounts, options, help, about, update and optional log-off controls to each
 * Outlook explorer and handles their actions. On Outlook 2010 and later it builds ribbon buttons
 * whose image, label and visibility come from get callbacks that read live state. On earlier
 * versions it builds tagged command bar controls, and each explorer's copy is updated directly.
 * After the controls exist, Initialize subscribes to context events. Provider and connection
 * changes refresh the accounts button, new-version events show or hide the update button, and
 * automation events reuse the same click actions.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using CommonUI;
using CommonUI.Misc;
using JetBrains.Annotations;
using Solvatra.Common.EldeVia.Events;
using Office.Common;
using Office.Common.CommandBarUtils;
using Office.Common.Interop;
using Office.Common.Ribbon;
using SolvaTra.Common;
using SolvaTra.Common.Config;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Strings;
using SolvaTra.Providers.Minevio;
using EltaRel.Components.Automation.Events;
using EltaRel.Properties;

namespace EltaRel.Components.Options
{
    /// <summary>
    /// One component drives both UI paths, so members used only by the ribbon (fields set in
    /// InitializeRibbonButtons) stay null on older Outlook versions.
    /// </summary>
    public sealed class OptionsAndHelpComponent : ComponentBase
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Formatted once, when the type is first used, from the tooltip template and the product
        /// name; the ribbon and command bar update buttons share it.
        /// </summary>
        public static readonly string UpdatePluginVersionTooltip = string.Format(GStrings.G_OptionsAndHelp_Update_BarToolTip, CommonUiUtils.GetProductName());

        /// <summary>
        /// These tags are how the per-explorer copies of the accounts and update command bar
        /// controls are found again later through GetCommandBarControl.
        /// </summary>
        private const string AccountCommandBarTag = "MinevioAccountCommandBarTag";
        private const string UpdateCommandBarTag = "MinevioUpdateCommandBarTag";

        /// <summary>
        /// Used only for the label and icon a control is created with; the real state replaces it
        /// through the ribbon get callback or the command bar created handler.
        /// </summary>
        private const ConnectionState InitialAccountsState = ConnectionState.Connected;

        private IRibbonControlItem _updateVersionRibbonButton;
        /// <summary>
        /// Read by the ribbon Visible callback and by the command bar created handler; written only
        /// by the new-version and cancel events, so the update control stays hidden until a new
        /// version is reported.
        /// </summary>
        private bool _newVersionAvailable;

#pragma warning disable 169
        /// <summary>
        /// The handler is given the help gallery or popup tag when the controls are built; this
        /// field keeps a reference to it for the component's lifetime.
        /// </summary>
        [UsedImplicitly]
        private ReportIssueHandler _reportIssueHandler;
#pragma warning restore 169

        private IRibbonControlItem _accountsRibbonButton;
        /// <summary>
        /// Assigned only when the EnableLoggingOut setting is true, which is why
        /// UpdateAccountsButtonState calls it with a null-conditional.
        /// </summary>
        private LogOutInHandler _loginRibbonButtonHandler;

        #region Property Overrides

        public override string Name { get { return "OptionsAndHelpComponent"; } }

        #endregion

        #region Initial Settings

        /// <summary>
        /// The controls are built before any event is subscribed, so no handler can run while the
        /// button fields are still unset.
        /// </summary>
        public override void Initialize()
        {
            if (SolvaTraContext.Is2010OrAbove())
            {
                InitializeRibbonButtons();
            }
            else
            {
                InitializeCommandBarButtons();
            }

            // This path passes the event's DialogOwner, so the connectivity check and the accounts
            // dialog get a parent window; the toolbar paths pass none.
            SolvaTraContext.Context.GetEventHolder<ManageServiceProvidersEventArgs>().Event +=
                (s, e) => AccountsClicked(e.DialogOwner);

            _newVersionAvailable = false;

            // Update events are subscribed only when updates are not disabled, which is also the
            // only case where an update control is created; otherwise the flag stays false.
            if (!IsAutoUpdateDisabled())
            {
                OutlookContext.Context.GetEventHolder<NewVersionAvailableEventArgs>().Event += OnNewVersionAvailable;
                OutlookContext.Context.GetEventHolder<CancelNewVersionEventArgs>().Event += OnCancelNewVersion;
            }

            OutlookContext.Context.GetEventHolder<MinevioProvidersChangedEventArgs>().Event += OnProviderChange;
            OutlookContext.Context.GetEventHolder<ConnectionStateChangedEventArgs>().Event +=
                OnConnectionStateChanged;

            // A settings automation request opens Options directly; the remaining automation
            // actions go through OnAutomationRequest.
            OutlookContext.Context.GetEventHolder<AutomationSettingsEventArgs>().Event +=
                (s, e) => OptionsClicked();
            OutlookContext.Context.GetEventHolder<AutomationHelpAndOptionsEventArgs>().Event +=
                OnAutomationRequest;
        }


        /// <summary>
        /// The trailing numbers set the order inside the group: accounts 2, options 20, help 30,
        /// update 40. Log-off is placed at the accounts order plus one, so it sits right after
        /// accounts.
        /// </summary>
        private void InitializeRibbonButtons()
        {
            var name = MinevioUtils.GetAccountsLabel(InitialAccountsState);
            var icon = MinevioUtils.GetAccountsIconType(InitialAccountsState);
            _accountsRibbonButton = OutlookContext.Context.BarsManager.ExplorerRibbonMailMinevioGroup.AddButtonChild(
                name,
                GStrings.G_OptionsAndHelp_Accounts_BarToolTip,
                true,
                icon,
                args => AccountsClicked(),
                OnAccountsButton_GetCallback,
                2);
            // Registering Image and Label callbacks makes the ribbon ask
            // OnAccountsButton_GetCallback for these values, so the name and icon passed above are
            // only the starting values.
            _accountsRibbonButton.AddPropertyCallback(RibbonPropertiesCallback.Image);
            _accountsRibbonButton.AddPropertyCallback(RibbonPropertiesCallback.Label);

            OutlookContext.Context.BarsManager.ExplorerRibbonMailMinevioGroup.AddButtonChild(GStrings.G_OptionsAndHelp_Options_BarButton, GStrings.G_OptionsAndHelp_Options_BarToolTip,
                                                                                   false, CachedResources.Bars_Options_16, args => OptionsClicked(), null, 20);

            var helpGroup = OutlookContext.Context.BarsManager.ExplorerRibbonMailMinevioGroup.AddGalleryChild(GStrings.G_OptionsAndHelp_Help_BarButton,
                                                                      GStrings.G_OptionsAndHelp_Help_BarButton, false,
                                                                      CommonUI.Properties.CachedResources.Bars_Help_16, null);
            helpGroup.Order = 30;
            helpGroup.AddItemChild(GStrings.G_OptionsAndHelp_Help_BarButton, GStrings.G_OptionsAndHelp_Help_BarButton,
                                            CommonUI.Properties.CachedResources.Bars_Help_16, args => CommonUiUtils.ShowHelp());
            // The tour item is left out when the ProducteevAssistedInstall machine setting is
            // true; the command bar path applies the same test.
            if (!ConfigManager.IsSettingTrue(MachineSetting.ProducteevAssistedInstall))
            {
                helpGroup.AddItemChild(OStrings.G_OptionsAndHelp_ProducteevTour, OStrings.G_OptionsAndHelp_ProducteevTour,
                                                CommonUI.Properties.CachedResources.Producteev, args => EltaRel.UI.Producteev.ProducteevTour.ShowTour(true, false));
            }

            helpGroup.AddItemChild(GStrings.G_OptionsAndHelp_About_BarButton, GStrings.G_OptionsAndHelp_About_BarButton,
                                            CommonUI.Properties.CachedResources.Bars_About_16, args => ShowAbout());
            _reportIssueHandler = new ReportIssueHandler(helpGroup);

            if (!IsAutoUpdateDisabled())
            {
                _updateVersionRibbonButton = OutlookContext.Context.BarsManager.ExplorerRibbonMailMinevioGroup.AddButtonChild(string.Format(GStrings.G_OptionsAndHelp_Update_BarButton, CommonUiUtils.GetProductName()),
                                                                                                                    UpdatePluginVersionTooltip, true,
                                                                                                                    CommonUI.Properties.CachedResources.Bars_Update_32,
                                                                                                                    args => UpdateVersionClicked(), OnUpdateVersionButton_GetCallabck, 40);

                // Visible is answered by OnUpdateVersionButton_GetCallabck, which returns the
                // new-version flag, so the button appears only after Invalidate is called
                // following a NewVersionAvailable event.
                _updateVersionRibbonButton.AddPropertyCallback(RibbonPropertiesCallback.Visible);
            }

            if (ConfigManager.IsSettingTrue(MinevioSetting.EnableLoggingOut))
            {
                _loginRibbonButtonHandler = new LogOutInHandler();
                var logoffButton = OutlookContext.Context.BarsManager.ExplorerRibbonMailMinevioGroup.AddButtonChild(
                    GStrings.LogOut,
                    GStrings.LogOut,
                    true,
                    LogOutInHandler.Icon,
                    args => _loginRibbonButtonHandler.LogoffClicked(),
                    _loginRibbonButtonHandler.OnLoggoffButton_GetCallback,
                    _accountsRibbonButton.Order + 1);
                logoffButton.AddPropertyCallback(RibbonPropertiesCallback.Image);
                // The handler receives its own button so that its Invalidate, called from
                // UpdateAccountsButtonState, can refresh the image, label, visibility and enabled
                // state registered here.
                _loginRibbonButtonHandler.Init(logoffButton);
                logoffButton.AddPropertyCallback(RibbonPropertiesCallback.Label);
                logoffButton.AddPropertyCallback(RibbonPropertiesCallback.Visible);
                logoffButton.AddPropertyCallback(RibbonPropertiesCallback.Enabled);
            }
        }

        /// <summary>
        /// This is an OnGet handler for RibbonButton items
        /// Here we carry out the amazing feat of allowing the button to
        /// show our own accounts in Outlook 2010 and above.
        /// </summary>
        /// <param name="args">Holds the requested property type,
        /// and will carry our new property value out.</param>
        /// <returns>The new property value</returns>
        private static object OnAccountsButton_GetCallback(RibbonCallbackArgs args)
        {
            // The state is recomputed on every call, so an Invalidate is enough to show a change.
            // Properties other than Image and Label get null.
            var connectionState = GetAccountsBtnConnectionState();
            if (args.Property == RibbonPropertiesCallback.Image)
            {
                return MinevioUtils.GetAccountsIconType(connectionState).GetPicture();
            }
            if (args.Property == RibbonPropertiesCallback.Label)
            {
                return MinevioUtils.GetAccountsLabel(connectionState);
            }
            return null;
        }

        /// <summary>
        /// Chooses which connection state the accounts button shows. Example: with
        /// ProducteevWhileMinevioSync on, no assisted install and a manager with no providers, the
        /// result is Disconnected. With that setting off and a ProvidersManager whose default
        /// provider is null, GetConnectionState also gives Disconnected.
        /// </summary>
        private static ConnectionState GetAccountsBtnConnectionState()
        {
            ConnectionState connectionState;
            // The Producteev path applies only when syncing Producteev alongside Minevio without an
            // assisted install; the same test in AccountsClicked must stay in step so the button
            // state matches what a click checks.
            if (ConfigManager.IsSettingTrue(UserSetting.ProducteevWhileMinevioSync) && !ConfigManager.IsSettingTrue(MachineSetting.ProducteevAssistedInstall))
            {
                if (OutlookContext.Context.ProducteevManager == null || OutlookContext.Context.ProducteevManager.Providers.IsNullOrEmpty())
                {
                    connectionState = ConnectionState.Disconnected;
                }
                else
                {
                    connectionState = OutlookContext.Context.ProducteevManager.ConnectionState;
                }
            }
            else
            {
                // A missing ProvidersManager gives Connected, while a present manager with no
                // default provider gives Disconnected through GetConnectionState.
                connectionState = SolvaTraContext.Context.ProvidersManager == null ? ConnectionState.Connected : GetConnectionState(SolvaTraContext.Context.ProvidersManager.GetDefaultProvider());
            }
            return connectionState;
        }

        /// <summary>
        /// This function is called (durring OnGet) to determine if to make the "Update Plugin Version" button visible.
        /// </summary>
        /// <param name="args">A structure containing all the data passed by Outlook. The specific property for each callback is different.</param>
        /// <returns>Whether the ribbon button should be visible or not</returns>
        private object OnUpdateVersionButton_GetCallabck(RibbonCallbackArgs args)
        {
            // Registered only for the Visible property, so the boxed bool is returned as is
            // without checking args.Property.
            return _newVersionAvailable;
        }

        /// <summary>
        /// Builds the pre-2010 toolbar. The help popup is created with the tag MinevioHelpPopupTag,
        /// and that same string parents the help, tour, about and report-issue entries, so they
        /// must stay equal.
        /// </summary>
        private void InitializeCommandBarButtons()
        {
            var name = MinevioUtils.GetAccountsLabel(InitialAccountsState);
            var icon = MinevioUtils.GetAccountsIconType(InitialAccountsState);
            OutlookContext.Context.BarsManager.AddCommandBarButtonToExplorer(
                AccountCommandBarTag,
                name,
                GStrings.G_OptionsAndHelp_Accounts_BarToolTip,
                OnAccountsCommandBarButtonClick,
                OnAccountCommandButtonCreated,
                MsoButtonStyle.msoButtonIconAndCaption,
                icon,
                true);

            OutlookContext.Context.BarsManager.AddCommandBarButtonToExplorer(null, GStrings.G_OptionsAndHelp_Options_BarButton, GStrings.G_OptionsAndHelp_Options_BarToolTip,
                                                                                   OnOptionsCommandBarButtonClick, null, MsoButtonStyle.msoButtonIconAndCaption, CachedResources.Bars_Options_16);

            OutlookContext.Context.BarsManager.AddCommandBarPopupToExplorer("MinevioHelpPopupTag", GStrings.G_OptionsAndHelp_Help_BarButton, GStrings.G_OptionsAndHelp_Help_BarButton, null, true);
            OutlookContext.Context.BarsManager.AddCommandBarButton("MinevioHelpPopupTag", null, GStrings.G_OptionsAndHelp_Help_BarButton, GStrings.G_OptionsAndHelp_Help_BarButton,
                                                                        OnHelpCommandBarButtonClick, null, MsoButtonStyle.msoButtonIconAndCaption, CommonUI.Properties.CachedResources.Bars_Help_16);
            if (!ConfigManager.IsSettingTrue(MachineSetting.ProducteevAssistedInstall))
            {
                OutlookContext.Context.BarsManager.AddCommandBarButton("MinevioHelpPopupTag", null, OStrings.G_OptionsAndHelp_ProducteevTour, OStrings.G_OptionsAndHelp_ProducteevTour,
                                                                        args => EltaRel.UI.Producteev.ProducteevTour.ShowTour(true, false), null, MsoButtonStyle.msoButtonIconAndCaption, CommonUI.Properties.CachedResources.Producteev);
            }
            OutlookContext.Context.BarsManager.AddCommandBarButton("MinevioHelpPopupTag", null, GStrings.G_OptionsAndHelp_About_BarButton, GStrings.G_OptionsAndHelp_About_BarButton,
                                                                        OnAboutCommandBarButtonClick, null, MsoButtonStyle.msoButtonIconAndCaption, CommonUI.Properties.CachedResources.Bars_About_16);

            if (!IsAutoUpdateDisabled())
            {
                // The created handler sets each new copy's visibility from the flag, so explorers
                // opened after a new-version event also show the button.
                OutlookContext.Context.BarsManager.AddCommandBarButtonToExplorer(
                    UpdateCommandBarTag,
                    string.Format(GStrings.G_OptionsAndHelp_Update_BarButton, CommonUiUtils.GetProductName()),
                    UpdatePluginVersionTooltip,
                    OnUpdateVersionCommandBarButtonClick,
                    OnUpdateVersionCommandBarButtonCreated,
                    MsoButtonStyle.msoButtonIconAndCaption,
                    CommonUI.Properties.CachedResources.Bars_Update_16);
            }

            _reportIssueHandler = new ReportIssueHandler("MinevioHelpPopupTag");
        }

        /// <summary>
        /// Runs as each explorer's accounts button is created and swaps the initial Connected
        /// appearance for the default provider's state. When ProvidersManager is null, the initial
        /// label and icon remain. Unlike GetAccountsBtnConnectionState, this takes no account of
        /// the Producteev settings.
        /// </summary>
        private static void OnAccountCommandButtonCreated(CommandBarCreatedArgs args)
        {
            if (SolvaTraContext.Context.ProvidersManager != null)
            {
                var connectionState = GetConnectionState(SolvaTraContext.Context.ProvidersManager.GetDefaultProvider());
                var image = MinevioUtils.GetAccountsIconType(connectionState).GetPictureAndMask();
                var name = MinevioUtils.GetAccountsLabel(connectionState);
                // The control is created with an icon-and-caption button style, and the cast to
                // ICommandBarButton relies on that to set Caption, Picture and Mask.
                var button = (ICommandBarButton)args.Control;
                button.Caption = name;
                button.Picture = image.Item1;
                button.Mask = image.Item2;
            }
        }

        private void OnAccountsCommandBarButtonClick(CommandBarClickArgs args)
        {
            AccountsClicked();
        }

        private static void OnOptionsCommandBarButtonClick(CommandBarClickArgs args)
        {
            OptionsClicked();
        }

        private void OnUpdateVersionCommandBarButtonClick(CommandBarClickArgs args)
        {
            UpdateVersionClicked();
        }

        private static void OnHelpCommandBarButtonClick(CommandBarClickArgs args)
        {
            CommonUiUtils.ShowHelp();
        }

        private void OnAboutCommandBarButtonClick(CommandBarClickArgs args)
        {
            ShowAbout();
        }

        #endregion

        #region Interface Updaters

        private void OnProviderChange(object sender, MinevioProvidersChangedEventArgs e)
        {
            UpdateAccountsButtonState();
        }

        private void OnConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            // The as-cast yields null for accounts that are not MinevioAccountSettings, so the
            // priority test is false for them.
            var minevioAccount = e.Account as MinevioAccountSettings;
            // Only a change with no account, a Producteev account or a low-priority Minevio account
            // refreshes the accounts button; other accounts' state changes leave it as it is.
            if (e.Account == null || e.Account.AccountType == AccountType.Producteev || (minevioAccount != null && minevioAccount.Priority == Priority.Low))
            {
                UpdateAccountsButtonState();
            }
        }

        /// <summary>
        /// On the ribbon path only invalidation is needed, because the get callbacks compute state
        /// themselves. On the command bar path every explorer's copy is found by its tag and
        /// updated.
        /// </summary>
        private void UpdateAccountsButtonState()
        {
            var connectionState = GetAccountsBtnConnectionState();
            if (SolvaTraContext.Is2010OrAbove())
            {
                _accountsRibbonButton.Invalidate();
                _loginRibbonButtonHandler?.Invalidate();
                //function MUST be OnGet, so we don't need to update the image/name
                return;
            }
            //find all explorers with this button
            var image = MinevioUtils.GetAccountsIconType(connectionState).GetPictureAndMask();
            var name = MinevioUtils.GetAccountsLabel(connectionState);
            foreach (var context in OutlookContext.Context.ExplorerContexts)
            {
                // Explorers with a zero handle are skipped, as are explorers where no control with
                // the tag is found.
                if (context.ExplorerHandle != IntPtr.Zero)
                {
                    var button = (ICommandBarButton)OutlookContext.Context.BarsManager.GetCommandBarControl(AccountCommandBarTag, context.ExplorerHandle);
                    if (button == null)
                    {
                        continue;
                    }
                    button.Caption = name;
                    button.Picture = image.Item1;
                    button.Mask = image.Item2;
                }
            }
        }

        /// <summary>
        /// A null provider is logged and reported as Disconnected, so callers never see a
        /// null-provider failure here.
        /// </summary>
        private static ConnectionState GetConnectionState(IMinevioServiceProvider provider)
        {
            ConnectionState connectionState;
            if (provider != null)
            {
                connectionState = provider.ConnectionState;
            }
            else
            {
                _log.Info("No default provider was set. Setting to connection state to Disconnected.");
                connectionState = ConnectionState.Disconnected;
            }
            return connectionState;
        }

        #endregion

        #region Button Click Actions

        private static bool IsAutoUpdateDisabled()
        {
            return ConfigManager.IsSettingTrue(UserSetting.Update_NeverUpdate);
        }

        /// <summary>
        /// Connectivity is checked before the accounts dialog opens. On the Producteev path a null
        /// ProducteevManager skips the check, but the dialog still opens.
        /// </summary>
        private void AccountsClicked(IWin32Window dialogOwner = null)
        {
            if (ConfigManager.IsSettingTrue(UserSetting.ProducteevWhileMinevioSync) && !ConfigManager.IsSettingTrue(MachineSetting.ProducteevAssistedInstall))
            {
                OutlookContext.Context.ProducteevManager?.CheckConnectivity(dialogOwner);
            }
            else
            {
                SolvaTraContext.Context.ProvidersManager.VerifyAccountAvailable(dialogOwner);
            }

            AccountsController.ShowAccounts(dialogOwner);
        }

        /// <summary>
        /// Shown modally with no owner; the using block disposes the form once ShowDialog returns.
        /// </summary>
        private static void OptionsClicked()
        {
            using (var form = new SettingsForm())
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Only raises InstallNewUpdatePressedEventArgs through the context; installing is left to
        /// whatever subscribes to that event.
        /// </summary>
        private void UpdateVersionClicked()
        {
            OutlookContext.Context.Invoke(this, new InstallNewUpdatePressedEventArgs());
        }

        private void ShowAbout()
        {
            using (var form = new AboutForm())
            {
                // Wraps Outlook's main window handle in a NativeWindow so it can serve as the
                // IWin32Window owner. ReleaseHandle then detaches the wrapper without touching the
                // window. A zero handle falls back to an unowned dialog.
                var handle = Process.GetCurrentProcess().MainWindowHandle;
                if (handle != IntPtr.Zero)
                {
                    var nativeWindow = new NativeWindow();
                    nativeWindow.AssignHandle(handle);
                    form.ShowDialog(nativeWindow);
                    nativeWindow.ReleaseHandle();
                }
                else
                {
                    form.ShowDialog();
                }
            }
        }

        #endregion

        #region User Commands

        /// <summary>
        /// The action name is matched exactly against four lowercase strings; any other value does
        /// nothing.
        /// </summary>
        private void OnAutomationRequest(object sender, AutomationHelpAndOptionsEventArgs e)
        {
            switch (e.ActionName)
            {
                case "updates":
                    UpdateVersionClicked();
                    break;
                case "help":
                    CommonUiUtils.ShowHelp();
                    break;
                case "about":
                    ShowAbout();
                    break;
                case "report":
                    ReportIssueHandler.OnReportIssueButtonClick();
                    break;
            }
        }

        #endregion

        #region EventHandlers

        private void OnNewVersionAvailable(object sender, NewVersionAvailableEventArgs e)
        {
            // The flag is set before Invalidate, so the Visible callback that follows reads true.
            _newVersionAvailable = true;

            if (_updateVersionRibbonButton != null)
            {
                _updateVersionRibbonButton.Invalidate();
            }

            // Pre-2010 controls have no callbacks, so each explorer's update control is found by
            // its tag and made visible directly; explorers opened later get the flag through
            // OnUpdateVersionCommandBarButtonCreated.
            if (SolvaTraContext.IsBefore2010())
            {
                //2007 or lower.
                foreach (var context in OutlookContext.Context.ExplorerContexts)
                {
                    var control = OutlookContext.Context.BarsManager.GetCommandBarControl(
                                                        UpdateCommandBarTag, context.ExplorerHandle);

                    if (control != null)
                    {
                        control.Visible = true;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors OnNewVersionAvailable: it clears the flag, then hides the ribbon button by
        /// invalidating it and hides each explorer's command bar copy.
        /// </summary>
        private void OnCancelNewVersion(object sender, CancelNewVersionEventArgs e)
        {
            _newVersionAvailable = false;
            if (_updateVersionRibbonButton != null)
            {
                _updateVersionRibbonButton.Invalidate();
            }

            if (SolvaTraContext.IsBefore2010())
            {
                foreach (var context in OutlookContext.Context.ExplorerContexts)
                {
                    var control = OutlookContext.Context.BarsManager.GetCommandBarControl(UpdateCommandBarTag, context.ExplorerHandle);
                    if (control != null)
                    {
                        control.Visible = false;
                    }
                }
            }
        }

        private void OnUpdateVersionCommandBarButtonCreated(CommandBarCreatedArgs args)
        {
            // Applies the current flag to each newly created update control, keeping it in step
            // with events that fired before that explorer opened.
            args.Control.Visible = _newVersionAvailable;
        }

        #endregion
    }
}
