/*
 * Manages a social bar for each Outlook explorer, with three modes: Mini (a region at the top of
 * the reading pane), Full (a region docked to the right) and Disabled. Initialize builds the mode
 * buttons, which are a ribbon gallery on Outlook 2010 or above and a command-bar popup otherwise.
 * It also creates the shared SocialManager and adds the mini region. The full region is added
 * during Initialize only if an explorer is already in Full mode; otherwise it is added later, on a
 * toggle or a request to show the full form. Button clicks, toggle events and reading-pane changes
 * all write ExplorerContext.SocialBarState for one explorer and then raise
 * ShowHideSocialFormEventArgs for the mini and full forms. OnShowHideFormEvent handles that same
 * event type to keep the button states in step, and InitializeAsync relies on the SocialManager
 * that Initialize stores in the shared context.
 */
using System.Linq;
using CommonUI;
using CommonUI.Properties;
using JetBrains.Annotations;
using Office.Common.CommandBarUtils;
using Office.Common.Interop;
using Office.Common.Ribbon;
using SolvaTra.Common;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Config;
using SolvaTra.Common.Context;
using SolvaTra.Common.Logging;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.CustomRegions.Entities;
using SolvaTra.Outlook.Common.Entities;
using SolvaTra.Outlook.Common.Social;
using SolvaTra.Outlook.Common.Strings;

// ReSharper disable InconsistentNaming

namespace EltaRel.Components.SocialBar
{
    /// <summary>
    /// Component that registers the social bar's buttons, regions and event handlers, and turns the
    /// user's mode choice into per-explorer state plus form show/hide events.
    /// </summary>
    public sealed class SocialBarComponent : ComponentBase
    {
        #region Consts

        /// <summary>
        /// Mode codes used as gallery item positions. The items are added as Mini, Full, Disable,
        /// so these are positions 0, 1 and 2, and ToggleSocialButtonCallback returns the same
        /// numbers.
        /// </summary>
        private const int MiniSocial = 0;
        private const int FullSocial = 1;
        private const int DisableSocial = 2;

        #endregion

        #region Fields

        /// <summary>
        /// Logger named after the declaring type, which is found through reflection on the current
        /// method.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Becomes true only after the full region has been added. Until then InitFullSocial
        /// retries on every call, the toggle handler ignores toggles, and OnShowHideFormEvent may
        /// add the region lazily.
        /// </summary>
        private bool _fullInitSuccessful;
        /// <summary>
        /// Ribbon gallery; it stays null on the command-bar path. Other methods test it to choose
        /// between invalidating the ribbon and setting command-bar button states directly.
        /// </summary>
        private IRibbonControlItem _toggleSocialGallery;

        /// <summary>
        /// Holds the feeds handler created at the end of Initialize. The field keeps it reachable
        /// for as long as this component is; the class never reads it.
        /// </summary>
        [UsedImplicitly]
        // ReSharper disable once NotAccessedField.Local
        private OutlookSocialFeedsHandler _outlookSocialFeedsHandler;

        /// <summary>
        /// Folders in which a request to show the full form does not cause the full region to be
        /// added lazily. Only OnShowHideFormEvent uses this set.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<OutlookFolderIdentity> _ignoredFolders = new System.Collections.Generic.HashSet<OutlookFolderIdentity>
                                                                                                          {
                                                                                                              OutlookFolderIdentity.Calendar,
                                                                                                              OutlookFolderIdentity.Conflicts,
                                                                                                              OutlookFolderIdentity.Contacts,
                                                                                                              OutlookFolderIdentity.SuggestedContacts,
                                                                                                              OutlookFolderIdentity.Journal,
                                                                                                              OutlookFolderIdentity.LocalFailures,
                                                                                                              OutlookFolderIdentity.ManagedEmail,
                                                                                                              OutlookFolderIdentity.Notes,
                                                                                                              OutlookFolderIdentity.ToDo,
                                                                                                              OutlookFolderIdentity.Tasks,
                                                                                                              OutlookFolderIdentity.RssSubscriptions,
                                                                                                              OutlookFolderIdentity.ServerFailures,
                                                                                                              OutlookFolderIdentity.SyncIssues,
                                                                                                              OutlookFolderIdentity.PublicFoldersAllPublicFolders
                                                                                                          };

        #endregion

        #region CTOR

        public SocialBarComponent()
        {
            // Turns on the global social-bar capability flag as soon as the component is
            // constructed, before Initialize runs.
            OutlookContext.Context.Capabilities.GlobalSocialBarEnabled = true;
        }

        #endregion

        #region ComponentBase

        public override string Name
        {
            get { return "SocialBar"; }
        }

        /// <summary>
        /// Steps run in order: buttons, social manager, mini region, optional full region, feeds
        /// handler. A failure while adding the mini region is logged and does not stop the rest. An
        /// exception from InitBarButtons is not caught here, so odc.Successful is set only when the
        /// whole sequence completes.
        /// </summary>
        public override void Initialize()
        {
            using (var odc = new ODC("SocialBarInit"))
            {
                InitBarButtons();
                InitializeSocialManager();

                try
                {
                    OutlookContext.Context.CustomRegionsManager.AddCustomRegion<MiniSocialBarRegion>(CustomExplorerRegionLocation.TopReadingPane, false);
                }
                catch (System.Exception ex)
                {
                    _log.Error("Failed to init mini social", ex);
                }

                // The full region is added now only if at least one explorer already starts in
                // Full mode. Otherwise adding it waits until something asks for the full form.
                if (OutlookContext.Context.ExplorerContexts.Any(context => context.SocialBarState == SocialBarState.Full))
                {
                    InitFullSocial();
                }

                _outlookSocialFeedsHandler = new OutlookSocialFeedsHandler();

                odc.Successful = true;
            }
        }

        public override void InitializeAsync()
        {
            // Subscribes the three handlers and then starts the SocialManager that
            // InitializeSocialManager stored in the shared context.
            OutlookContext.Context.GetEventHolder<SolvaTra.Outlook.Common.Events.ShowHideSocialFormEventArgs>().Event += OnShowHideFormEvent;
            OutlookContext.Context.GetEventHolder<SolvaTra.Outlook.Common.Events.ToggleSocialBarEventArgs>().Event += OnToggleSocialBarEvent;
            OutlookContext.Context.GetEventHolder<SolvaTra.Outlook.Common.Events.ExplorerReadingPaneVisibleChangedEventArgs>().Event += OnExplorerReadingPaneVisibleChangedEvent;

            OutlookContext.Context.SocialManager.Initialize();
        }

        public override void Dispose()
        {
            // Disposes the base first, then disposes the shared SocialManager and clears the
            // context's reference to it.
            base.Dispose();
            OutlookContext.Context.SocialManager.Dispose();
            OutlookContext.Context.SocialManager = null;
        }

        #endregion

        #region Methods

        // ReSharper disable once InconsistentNaming
        private static void InitializeSocialManager()
        {
            // An exception from the SocialManager constructor is logged and swallowed, so
            // Initialize continues and the context's SocialManager is left as it was.
            try
            {
                _log.Info("Init social manager...");
                OutlookContext.Context.SocialManager = new SocialManager();
            }
            catch (System.Exception ex)
            {
                _log.Error("Failed initializing the social manager.", ex);
            }
        }

        /// <summary>
        ///     Initializes the social bar buttons.
        /// </summary>
        private void InitBarButtons()
        {
            // Outlook 2010 or above uses a ribbon gallery with three items. Older versions use a
            // command-bar popup with three buttons.
            if (SolvaTraContext.Is2010OrAbove())
            {
                // The gallery is added to the explorer's mail ribbon group, with
                // ToggleSocialButtonCallback as its callback.
                _toggleSocialGallery = OutlookContext.Context.BarsManager.ExplorerRibbonMailMinevioGroup.AddGalleryChild(OStrings.O_SocialBar_BarButton,
                    OStrings.O_SocialBar_BarToolTip, false, CachedResources.Bars_RegionRight_16, ToggleSocialButtonCallback);
                // Item order matters: Mini, then Full, then Disable must stay at positions 0, 1
                // and 2 to match the constants that the click delegates pass.
                _toggleSocialGallery.AddItemChild(OStrings.O_SocialBar_Mini_BarButton,
                    OStrings.O_SocialBar_Mini_BarToolTip, CachedResources.Bars_RegionTop_16, delegate(RibbonActionArgs args)
                                                                                                 {
                                                                                                     OnToggleSocialBarEnabledClicked(MiniSocial, args);
                                                                                                 });

                _toggleSocialGallery.AddItemChild(OStrings.O_SocialBar_Full_BarButton,
                    OStrings.O_SocialBar_Full_BarToolTip, CachedResources.Bars_RegionRight_16, delegate(RibbonActionArgs args) { OnToggleSocialBarEnabledClicked(FullSocial, args); });

                _toggleSocialGallery.AddItemChild(OStrings.O_SocialBar_Disable_BarButton,
                    OStrings.O_SocialBar_Disable_BarToolTip, CachedResources.Bars_RegionNone_16, delegate(RibbonActionArgs args) { OnToggleSocialBarEnabledClicked(DisableSocial, args); });

                // Registers the selected-item-index property so the gallery can show which mode is
                // current. ToggleSocialButtonCallback returns that index for the explorer that
                // owns the control.
                _toggleSocialGallery.AddPropertyCallback(RibbonPropertiesCallback.GetSelectedItemIndex);
                _toggleSocialGallery.Order = 10;
            }
            else
            {
                // Popup id "jsocialbarcb" is the parent of the three buttons. The button ids are
                // used again in OnShowHideFormEvent to look up each explorer's buttons.
                OutlookContext.Context.BarsManager.AddCommandBarPopupToExplorer("jsocialbarcb", OStrings.O_SocialBar_BarButton,
                   OStrings.O_SocialBar_BarToolTip, null, true);

                // Each button takes the window handle from its click arguments, and its created
                // callback sets the pressed state for that explorer's current mode.
                OutlookContext.Context.BarsManager.AddCommandBarButton("jsocialbarcb",
                     "jsocialbarcbmini", OStrings.O_SocialBar_Mini_BarButton,
                                             OStrings.O_SocialBar_Mini_BarToolTip,
                                             args => OnToggleSocialBarEnabledClicked(MiniSocial, args.WindowHanlde), OnToggleSocialMiniButtonCreated, MsoButtonStyle.msoButtonIconAndCaption, CachedResources.Bars_RegionTop_16);

                OutlookContext.Context.BarsManager.AddCommandBarButton("jsocialbarcb",
                    "jsocialbarcbfull", OStrings.O_SocialBar_Full_BarButton,
                                            OStrings.O_SocialBar_Full_BarToolTip,
                                            args => OnToggleSocialBarEnabledClicked(FullSocial, args.WindowHanlde), OnToggleSocialFullButtonCreated, MsoButtonStyle.msoButtonIconAndCaption, CachedResources.Bars_RegionRight_16);

                OutlookContext.Context.BarsManager.AddCommandBarButton("jsocialbarcb",
                    "jsocialbarcbdisable", OStrings.O_SocialBar_Disable_BarButton,
                                            OStrings.O_SocialBar_Disable_BarToolTip,
                                            args => OnToggleSocialBarEnabledClicked(DisableSocial, args.WindowHanlde), OnToggleSocialDisableButtonCreated, MsoButtonStyle.msoButtonIconAndCaption, CachedResources.Bars_RegionNone_16);
            }
        }

        /// <summary>
        /// Maps the explorer's SocialBarState to a gallery index. Mini gives 0 and Full gives 1;
        /// Disabled, or any other state, gives 2.
        /// </summary>
        private static object ToggleSocialButtonCallback(RibbonCallbackArgs args)
        {
            var currentState = OutlookHelper.GetExplorerContext(args.Control).SocialBarState;
            switch (currentState)
            {
                case SocialBarState.Mini:
                    return MiniSocial;
                case SocialBarState.Full:
                    return FullSocial;
                default:
                    return DisableSocial;
            }
        }

        private static void OnToggleSocialMiniButtonCreated(CommandBarCreatedArgs args)
        {
            // Looks up the context of the explorer that owns the new button, so each explorer's
            // popup reflects its own mode. The other two created callbacks follow the same
            // pattern.
            ExplorerContext context = OutlookContext.Context.GetExplorerContext(args.WindowHanlde);
            var mini = (ICommandBarButton) args.Control;
            mini.State = context.SocialBarState == SocialBarState.Mini ? MsoButtonState.msoButtonDown : MsoButtonState.msoButtonUp;
        }

        private static void OnToggleSocialFullButtonCreated(CommandBarCreatedArgs args)
        {
            ExplorerContext context = OutlookContext.Context.GetExplorerContext(args.WindowHanlde);
            var full = (ICommandBarButton) args.Control;
            full.State = context.SocialBarState == SocialBarState.Full ? MsoButtonState.msoButtonDown : MsoButtonState.msoButtonUp;
        }

        private static void OnToggleSocialDisableButtonCreated(CommandBarCreatedArgs args)
        {
            ExplorerContext context = OutlookContext.Context.GetExplorerContext(args.WindowHanlde);
            var disable = (ICommandBarButton) args.Control;
            disable.State = context.SocialBarState == SocialBarState.Disabled ? MsoButtonState.msoButtonDown : MsoButtonState.msoButtonUp;
        }

        private void OnToggleSocialBarEnabledClicked(int newState, RibbonActionArgs args)
        {
            // ComReleaser wraps the ribbon control's context COM object so it is released after
            // its window handle has been read. The handle overload then does the real work.
            using (var com = ComReleaser.Create(args.Control.Context))
            {
                OnToggleSocialBarEnabledClicked(newState, com.ComObject.GetOutlookWindowHandle());
            }
        }

        private void OnToggleSocialBarEnabledClicked(int newState, System.IntPtr explorerHanlde)
        {
            // Shared click logic for both paths. It validates the request, updates and saves the
            // state, and then shows and hides the two forms.
            ExplorerContext context = OutlookContext.Context.GetExplorerContext(explorerHanlde);

            // Mini mode needs a visible reading pane. In that case the request is refused: a
            // message is shown, the gallery is invalidated so its selection falls back to the
            // unchanged state, and the method returns before any state or setting changes.
            if (newState == MiniSocial && !context.ReadingPaneVisible)
            {
                MessageBox.ShowInformationOk(OStrings.O_SocialBar_ReadingPaneDisabledMessage);

                // Reset 
                if (_toggleSocialGallery != null) _toggleSocialGallery.Invalidate(false);
                return;
            }

            SocialBarState lastState = context.SocialBarState;
            // Converts the mode code into a state. Any value other than 0 or 1 becomes Disabled.
            context.SocialBarState = newState == MiniSocial ? SocialBarState.Mini : (newState == FullSocial ? SocialBarState.Full : SocialBarState.Disabled);

            // Saves the mode as the numeric enum value written as a string.
            ConfigManager.SetSetting(SettingName.OutlookRightClickSocialBar, ((int)context.SocialBarState).ToString());

            // The forced selection runs only on a transition out of Disabled; switching between
            // Mini and Full skips it.
            if (lastState == SocialBarState.Disabled && context.SocialBarState != SocialBarState.Disabled)
            {
                // We do an ugly "hack" here - because the forms below the bar, and specifically the comments list will stay empty
                // until a mail is selected. We chose to do a "fake" adhoc selection here to bypass this issue.
                SolvaTraContext.Context.Invoke(this, new SolvaTra.Outlook.Common.Events.ForceItemSelectedEventArgs());
            }

            // In case we're changing from full to mini - we want to close the full form and vice versa
            if (context.SocialBarState == SocialBarState.Mini)
            {
                // For Mini, the full form is hidden first and then the mini form is shown. Both
                // events carry this explorer's handle.
                OutlookContext.Context.Invoke(this, new SolvaTra.Outlook.Common.Events.ShowHideSocialFormEventArgs(context.SocialBarState == SocialBarState.Full, SolvaTra.Outlook.Common.Events.ShowHideSocialFormEventArgs.FormsNames.FullSocialBar, context.ExplorerHandle));
                OutlookContext.Context.Invoke(this, new SolvaTra.Outlook.Common.Events.ShowHideSocialFormEventArgs(context.SocialBarState == SocialBarState.Mini, SolvaTra.Outlook.Common.Events.ShowHideSocialFormEventArgs.FormsNames.MiniSocialBar, context.ExplorerHandle));
            }
            else
            {
                // Covers both Full and Disabled: the mini form is hidden, then the full form gets
                // Visible = true only for Full. For Disabled, both events carry false, so both
                // forms are hidden.
                OutlookContext.Context.Invoke(this, new SolvaTra.Outlook.Common.Events.ShowHideSocialFormEventArgs(context.SocialBarState == SocialBarState.Mini, SolvaTra.Outlook.Common.Events.ShowHideSocialFormEventArgs.FormsNames.MiniSocialBar, context.ExplorerHandle));
                OutlookContext.Context.Invoke(this, new SolvaTra.Outlook.Common.Events.ShowHideSocialFormEventArgs(context.SocialBarState == SocialBarState.Full, SolvaTra.Outlook.Common.Events.ShowHideSocialFormEventArgs.FormsNames.FullSocialBar, context.ExplorerHandle));
            }
        }

        /// <summary>
        ///     Inits the full social VSTO form.
        /// </summary>
        private void InitFullSocial()
        {
            // Idempotent: after the first success the method does nothing. A failure is logged and
            // leaves the flag false, so the next caller tries again. Full is added with true as
            // its second argument, where the mini region passes false.
            if (!_fullInitSuccessful)
            {
                try
                {
                    _log.Info("Init full social bar on first show...");
                    OutlookContext.Context.CustomRegionsManager.AddCustomRegion<FullSocialBarRegion>(CustomExplorerRegionLocation.DockRight, true);
                    _fullInitSuccessful = true;
                }
                catch (System.Exception ex)
                {
                    _log.Error("Failed to init full social", ex);
                }
            }
        }

        private void OnExplorerReadingPaneVisibleChangedEvent(object sender, SolvaTra.Outlook.Common.Events.ExplorerReadingPaneVisibleChangedEventArgs args)
        {
            // Automatic switching when the reading pane changes. None of these changes are saved
            // to config, so the stored choice stays whatever the user last picked.
            ExplorerContext context = OutlookContext.Context.GetExplorerContext(args.SenderExplorerId);
            bool readingPaneIsVisible = context.ReadingPaneVisible;

            // Hiding the reading pane while in Mini switches to Full, except in the Calendar
            // folder. The auto-switch flag records that the change was automatic.
            if (!readingPaneIsVisible && context.SocialBarState == SocialBarState.Mini && context.CurrentFolderIdentity != OutlookFolderIdentity.Calendar)
            {
                context.ReadingPaneMiniSocialAutoSwitch = true;
                context.SocialBarState = SocialBarState.Full;

                OutlookContext.Context.Invoke(this, new SolvaTra.Outlook.Common.Events.ShowHideSocialFormEventArgs(false, SolvaTra.Outlook.Common.Events.ShowHideSocialFormEventArgs.FormsNames.MiniSocialBar, args.SenderExplorerId));
                OutlookContext.Context.Invoke(this, new SolvaTra.Outlook.Common.Events.ShowHideSocialFormEventArgs(true, SolvaTra.Outlook.Common.Events.ShowHideSocialFormEventArgs.FormsNames.FullSocialBar, args.SenderExplorerId));
            }
            else if (readingPaneIsVisible && context.ReadingPaneMiniSocialAutoSwitch)
            {
                // When the pane comes back and the earlier switch was automatic, Mini is restored
                // and the flag is cleared. A Full mode that the user chose is left as it is.
                context.ReadingPaneMiniSocialAutoSwitch = false;
                context.SocialBarState = SocialBarState.Mini;

                OutlookContext.Context.Invoke(this, new SolvaTra.Outlook.Common.Events.ShowHideSocialFormEventArgs(false, SolvaTra.Outlook.Common.Events.ShowHideSocialFormEventArgs.FormsNames.FullSocialBar, args.SenderExplorerId));
                OutlookContext.Context.Invoke(this, new SolvaTra.Outlook.Common.Events.ShowHideSocialFormEventArgs(true, SolvaTra.Outlook.Common.Events.ShowHideSocialFormEventArgs.FormsNames.MiniSocialBar, args.SenderExplorerId));
            }
        }

        private void OnToggleSocialBarEvent(object sender, SolvaTra.Outlook.Common.Events.ToggleSocialBarEventArgs args)
        {
            using (NDC.Push("OnToggleSocialBarEvent"))
            using (var odc = new ODC("OnToggleSocialBarEvent"))
            {
                // Tries to add the full region first, because the toggle can lead to Full. If
                // adding it fails, the toggle is ignored because _fullInitSuccessful stays false.
                InitFullSocial();

                // Only show forms if active explorer is the current one - otherwise, disregard the call.
                if (args.SenderExplorerId == OutlookHelper.GetActiveExplorerHandle() && _fullInitSuccessful)
                {
                    ExplorerContext context = OutlookContext.Context.GetExplorerContext(args.SenderExplorerId);

                    // Override the "full if reading-pane is closed" switch - as we do want the toggle from the button
                    context.ReadingPaneMiniSocialAutoSwitch = false;

                    // If the mode is anything but Mini, toggling would produce Mini, which needs
                    // the reading pane. Example: Full with the pane hidden shows the message and
                    // nothing changes.
                    if (context.SocialBarState != SocialBarState.Mini && !context.ReadingPaneVisible)
                    {
                        MessageBox.ShowInformationOk(OStrings.O_SocialBar_ReadingPaneDisabledMessage);
                    }
                    else
                    {
                        // Mini becomes Full and any other state becomes Mini. Example: Disabled
                        // with the pane visible becomes Mini.
                        context.SocialBarState = context.SocialBarState == SocialBarState.Mini ? SocialBarState.Full : SocialBarState.Mini;

                        ConfigManager.SetSetting(SettingName.OutlookRightClickSocialBar, ((int)context.SocialBarState).ToString());

                        // Same hide-then-show order as the click path, so the form that is leaving
                        // is hidden before the new one is shown.
                        if (context.SocialBarState == SocialBarState.Mini)
                        {
                            OutlookContext.Context.Invoke(this, new SolvaTra.Outlook.Common.Events.ShowHideSocialFormEventArgs(context.SocialBarState == SocialBarState.Full, SolvaTra.Outlook.Common.Events.ShowHideSocialFormEventArgs.FormsNames.FullSocialBar, args.SenderExplorerId));
                            OutlookContext.Context.Invoke(this, new SolvaTra.Outlook.Common.Events.ShowHideSocialFormEventArgs(context.SocialBarState == SocialBarState.Mini, SolvaTra.Outlook.Common.Events.ShowHideSocialFormEventArgs.FormsNames.MiniSocialBar, args.SenderExplorerId));
                        }
                        else
                        {
                            OutlookContext.Context.Invoke(this, new SolvaTra.Outlook.Common.Events.ShowHideSocialFormEventArgs(context.SocialBarState == SocialBarState.Mini, SolvaTra.Outlook.Common.Events.ShowHideSocialFormEventArgs.FormsNames.MiniSocialBar, args.SenderExplorerId));
                            OutlookContext.Context.Invoke(this, new SolvaTra.Outlook.Common.Events.ShowHideSocialFormEventArgs(context.SocialBarState == SocialBarState.Full, SolvaTra.Outlook.Common.Events.ShowHideSocialFormEventArgs.FormsNames.FullSocialBar, args.SenderExplorerId));
                        }
                    }
                }

                // Marked successful even when the toggle was disregarded for an inactive explorer
                // or a failed full setup.
                odc.Successful = true;
            }
        }

        /// <summary>
        /// Handles every show/hide event, including the ones this class raises itself. It adds the
        /// full region lazily when needed and refreshes the mode buttons.
        /// </summary>
        private void OnShowHideFormEvent(object sender, SolvaTra.Outlook.Common.Events.ShowHideSocialFormEventArgs args)
        {
            // The full region is added lazily only for a request to show the full form that
            // arrives before it exists, and only outside the folders in _ignoredFolders.
            if (!_fullInitSuccessful && args.FormName == SolvaTra.Outlook.Common.Events.ShowHideSocialFormEventArgs.FormsNames.FullSocialBar && args.Visible)
            {
                ExplorerContext context = OutlookContext.Context.GetExplorerContext(args.SenderExplorerId);
                if (!_ignoredFolders.Contains(context.CurrentFolderIdentity))
                {
                    InitFullSocial();
                }
            }

            if (_toggleSocialGallery != null)
            {
                // On the ribbon path the gallery is invalidated so Outlook asks for its selected
                // index again.
                _toggleSocialGallery.Invalidate(true);
            }
            else
            {
                // On the command-bar path, the sender explorer's three buttons are fetched by id,
                // and exactly one of them is set pressed to match the current state.
                var mini = (ICommandBarButton)OutlookContext.Context.BarsManager.GetCommandBarControl("jsocialbarcbmini", args.SenderExplorerId);
                var full = (ICommandBarButton)OutlookContext.Context.BarsManager.GetCommandBarControl("jsocialbarcbfull", args.SenderExplorerId);
                var disable = (ICommandBarButton)OutlookContext.Context.BarsManager.GetCommandBarControl("jsocialbarcbdisable", args.SenderExplorerId);
                SocialBarState state = OutlookContext.Context.GetExplorerContext(args.SenderExplorerId).SocialBarState;
                mini.State = state == SocialBarState.Mini ? MsoButtonState.msoButtonDown : MsoButtonState.msoButtonUp;
                full.State = state == SocialBarState.Full ? MsoButtonState.msoButtonDown : MsoButtonState.msoButtonUp;
                disable.State = state == SocialBarState.Disabled ? MsoButtonState.msoButtonDown : MsoButtonState.msoButtonUp;
            }
        }

        #endregion
    }
}
