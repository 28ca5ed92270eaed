/*
 * Lets the user flip the add-in's disabled flag and then restart Outlook through a separate
 * restarter executable. When the add-in starts disabled, Initialize adds an enable button: a
 * ribbon button on 2010 or later, otherwise a command-bar button in each explorer. A click on that
 * button, or a shared toggle event, runs ToggleDisableAddin. It writes the inverted flag to the
 * current user's registry, switches the button to a pending-restart state, launches the restarter
 * and arms a one-shot timer that polls whether the restarter is still running. Initialize must run
 * before any toggle, because it creates the timer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Threading;
using CommonUI;
using Office.Common.Interop;
using Office.Common;
using Office.Common.Ribbon;
using SolvaTra.Common;
using SolvaTra.Common.Context;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Win32;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Outlook.Common.Interop;
using SolvaTra.Outlook.Common.Strings;
using EltaRel.Properties;

namespace EltaRel.Components.Options
{
    public class ToggleDisableAddinComponent : ComponentBase
    {
        #region Members

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Read only in Initialize and never changed afterwards, so every toggle writes the inverse
        /// of the startup state.
        /// </summary>
        private bool _addinDisabled;

        /// <summary>
        /// Set by the first toggle request. It hides the ribbon button, disables the command-bar
        /// button and switches the caption to pending restart.
        /// </summary>
        private bool _clicked;

        /// <summary>
        /// Stays null unless the add-in was disabled at startup on 2010 or above. UpdateButtons
        /// uses null to choose the command-bar path.
        /// </summary>
        private IRibbonControlItem _ribbonButton;
        /// <summary>
        /// Created without a due time, so it never fires until ToggleDisableAddin calls Change. The
        /// infinite period makes each Change schedule a single callback.
        /// </summary>
        private Timer _waitForExitTimer;

        private Process _restartProcess;

        #endregion

        #region Public Methods

        public override void Dispose()
        {
            _waitForExitTimer.SafeDispose();
        }


        public override void Initialize()
        {
            _addinDisabled = OutlookHelper.IsAddinDisabled();
            // A button is added only when the add-in starts disabled. An enabled add-in is toggled
            // only through the event subscribed below.
            if (_addinDisabled)
            {
                if (SolvaTraContext.Is2010OrAbove())
                {
                    _ribbonButton = OutlookContext.Context.BarsManager.ExplorerRibbonMailMinevioGroup
                        .AddButtonChild(OStrings.Toggle_EnableMinevioCaption, OStrings.Toggle_EnableMinevioCaption, true,
                                        CachedResources.Bars_MinevioOff_32, args => OnEnableDisableClick(), OnRibbonGetCallback);
                    // Registering these callbacks makes Invalidate re-query the label and
                    // visibility through OnRibbonGetCallback.
                    _ribbonButton.AddPropertyCallback(RibbonPropertiesCallback.GetLabel);
                    _ribbonButton.AddPropertyCallback(RibbonPropertiesCallback.GetVisible);
                }
                else
                {
                    OutlookContext.Context.BarsManager.AddCommandBarButtonToExplorer("MinevioEnableDisableButton", OStrings.Toggle_EnableMinevioCaption, OStrings.Toggle_EnableMinevioCaption, args => OnEnableDisableClick(), OnButtonCreated, MsoButtonStyle.msoButtonIconAndCaption, CommonUI.Properties.CachedResources.Minevio, false);
                }
            }

            OutlookContext.Context.GetEventHolder<ToggleDisableAddinEventArgs>().Event += OnToggleDisableAddinEvent;
            _waitForExitTimer = new Timer(OnWaitForExit);
        }

        /// <summary>
        /// Runs for each created command-bar button, so explorers opened after a click also show
        /// the disabled, pending caption.
        /// </summary>
        private void OnButtonCreated(Office.Common.CommandBarUtils.CommandBarCreatedArgs args)
        {
            args.Control.Enabled = !_clicked;
            args.Control.Caption = GetCaption();
        }

        /// <summary>
        /// Visibility requests return false once clicked. Any other registered property, such as
        /// the label, gets the current caption.
        /// </summary>
        private object OnRibbonGetCallback(RibbonCallbackArgs args)
        {
            if (args.Property == RibbonPropertiesCallback.GetVisible)
                return !_clicked;

            return GetCaption();
        }

        public override string Name
        {
            get { return "ToggleDisableAddinComponent"; }
        }

        #endregion

        #region Private Event Handlers

        private void OnEnableDisableClick()
        {
            ToggleDisableAddin();
        }

        private void OnToggleDisableAddinEvent(object sender, ToggleDisableAddinEventArgs e)
        {
            ToggleDisableAddin();
        }

        #endregion

        #region Private Methods


        private void ToggleDisableAddin()
        {
            using (NDC.Push("EnableDisable"))
            using (var odc = new ODC("EnableDisable"))
            {
                try
                {
                    // Example: a startup flag of true writes "False". A second toggle also writes
                    // "False", because _addinDisabled is not updated.
                    bool newValue = !_addinDisabled;
                    RegistryUtils.SetValue(RegHkey.HKEY_CURRENT_USER, @"Software\Minevio\Minevio For Outlook", "AddinDisabled",
                                           newValue.ToString(CultureInfo.InvariantCulture));
                    _clicked = true;
                    UpdateButtons();

                    _log.Info("Start add-in restarter process...");
                    // Picks the restarter that matches the process bitness:
                    // "MinevioOutlookRestarter64.exe" in a 64-bit process,
                    // "MinevioOutlookRestarter.exe" otherwise.
                    var restartProcessPath = CommonUtils.ConvertToFullPath(
                        string.Format("MinevioOutlookRestarter{0}.exe", Win32Helper.Is64BitProcess() ? "64" : string.Empty));
                    _restartProcess = Process.Start(restartProcessPath);
                    // First liveness check after 50 ms. Later checks are re-armed from
                    // OnWaitForExit.
                    _waitForExitTimer.Change(50, Timeout.Infinite);
                    odc.SubOperation = newValue.ToString(CultureInfo.InvariantCulture);
                    odc.Successful = true;
                }
                catch (Exception ex)
                {
                    // A failure here leaves odc.Successful unset. _clicked and the updated buttons
                    // may already have taken effect.
                    _log.Error("Exception in enable disable addin", ex);
                }
            }
        }

        private void OnWaitForExit(Object state)
        {
            // If restart process is dead => error
            // else poll again.
            try
            {
                _log.Info("Checking if restarter is still alive...");
                // When no process object was returned, polling stops silently because the timer is
                // not re-armed.
                if (_restartProcess != null)
                    if (_restartProcess.HasExited)
                    {
                        _log.WarnFormat("Failed to run restarter [Code: {0}]", _restartProcess.ExitCode);
                        // Runs on the timer thread, so the message box is marshalled through
                        // InvokeFormAsync. Polling ends here because the timer is not re-armed.
                        // The title is chosen from the startup flag.
                        SolvaTraContext.Context.InvokeFormAsync(() => MessageBox.ShowInformation(OStrings.Toggle_AfterRestartMessage,
                            new Dictionary<int, string>
                                {
                                    {1, GStrings.G_Ok}
                                },
                            _addinDisabled
                                ? OStrings.Toggle_Enable
                                : OStrings.Toggle_Disable));
                    }
                    else
                    {
                        // Re-arms a single further check 100 ms later, so polling continues while
                        // the restarter runs.
                        _waitForExitTimer.Change(100, Timeout.Infinite);
                    }
            }
            catch (Exception ex)
            {
                _log.Error("Failed to wait for exit.", ex);
            }
        }

        private void UpdateButtons()
        {
            try
            {
                // An add-in that was enabled at startup has no button, so nothing is updated.
                if (_addinDisabled)
                {
                    if (_ribbonButton != null)
                    {
                        _ribbonButton.Invalidate();
                    }
                    else
                    {
                        // Explorers is a 1-based COM collection. Each collection and each explorer
                        // is wrapped so its COM reference is released after use.
                        using (var explorers = ComReleaser.Create(OutlookContext.Context.HostApplication.Explorers))
                        {
                            for (int i = 1; i <= explorers.ComObject.Count; i++)
                            {
                                using (var explorer = ComReleaser.Create(explorers.ComObject[i]))
                                {
                                    var commandBarCtrl = OutlookContext.Context.BarsManager.GetCommandBarControl(
                                        "MinevioEnableDisableButton", explorer.ComObject.GetWindowHandleId());
                                    if (commandBarCtrl != null)
                                    {
                                        commandBarCtrl.Caption = GetCaption();
                                        // Disabled rather than hidden, matching OnButtonCreated
                                        // for explorers created later.
                                        commandBarCtrl.Enabled = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Exception in update the enable minevio for outlook button", ex);
            }
        }

        private string GetCaption()
        {
            return _clicked ? OStrings.Toggle_PendingRestart : OStrings.Toggle_EnableMinevioCaption;
        }

        #endregion
    }
}
