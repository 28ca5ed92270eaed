/*
 * Connects an AutoUpdater for the "Outlook" application to the add-in's event context and to the
 * update process runner. When the checker reports a new version, a worker thread stores the
 * installer details in PendingInstaller and starts the update process non-manually; the event is
 * forwarded only if that run returns true. A cancel notification clears PendingInstaller and
 * forwards the cancel event. When the user presses the install button while an installer is
 * pending, the user is asked to restart. On confirmation the process runs in manual mode with
 * OUTLOOK listed for restart, and the host application is then quit.
 */
using System.Collections.Generic;
using System.Reflection;
using CommonUI;
using SolvaTra.Common;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Logging;
using Office.Common;
using Solvatra.Common.EldeVia;
using Solvatra.Common.EldeVia.Events;
using Solvatra.Common.EldeVia.Objects;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Strings;

namespace EltaRel.Components.Options
{
    public class AutoUpdateComponent : ComponentBase
    {
        #region Consts

        /// <summary>
        /// Passed to the AutoUpdater constructor and to every AutoUpdateProcessRunner call, so the
        /// checker and the runner refer to the same application.
        /// </summary>
        private const string ApplicationName = "Outlook";

        #endregion

        #region Fields

        private AutoUpdater _checker;

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Properties

        public override string Name
        {
            get { return "AutoUpdateComponent"; }
        }

        /// <summary>
        /// Set when a new version is reported and cleared on cancel; a non-null value is what makes
        /// the manual install button do anything.
        /// </summary>
        protected InstallerDetails PendingInstaller
        {
            get; 
            set; 
        } 

        #endregion

        /// <summary>
        /// Hooks the checker's two events and the install-button event, then calls KillAll with
        /// false for this application.
        /// </summary>
        public override void InitializeAsync()
        {
            _checker = new AutoUpdater(ApplicationName);
            _checker.NewVersionAvailable += OnNewVersionAvailable;
            _checker.CancelNewVersion += OnCancelNewVersion;

            SolvaTraContext.Context.GetEventHolder<InstallNewUpdatePressedEventArgs>().Event += OnInstallNewUpdatePressed;

            AutoUpdateProcessRunner.KillAll(ApplicationName, false);
        }

        private void OnCancelNewVersion(object sender, CancelNewVersionEventArgs e)
        {
            PendingInstaller = null;
            AutoUpdateProcessRunner.KillAll(ApplicationName, true);

            SolvaTraContext.Context.Invoke(this, e);
        }

        private void OnNewVersionAvailable(object sender, NewVersionAvailableEventArgs e)
        {
            // The handler only queues work and returns at once, so the installer is recorded, the
            // runner is called and the event is forwarded on a thread-pool thread.
            CommonUtils.QueueUserWorkItemSafe(_log, () =>
            {
                PendingInstaller = e.InstallerDetails;
                if (RunUpdateProcess(false))
                {
                    SolvaTraContext.Context.Invoke(this, e);
                }
            });
        }

        private void OnInstallNewUpdatePressed(object sender, InstallNewUpdatePressedEventArgs e)
        {
            // If nothing is pending, pressing the button has no effect.
            if (PendingInstaller != null)
            {
                _log.Info("The user pressed the update button manually but need restart, asking the user.");
                // The dictionary maps each button's result value to its caption; only a result of
                // 1 (the restart button) continues, and Cancel returns 0.
                if (MessageBox.ShowInformation(OStrings.AutoUpdate_RestartQuestion, new Dictionary<int, string> { { 1, OStrings.AutoUpdate_RestartButton }, { 0, GStrings.G_Cancel } }) == 1)
                {
                    _log.Info("The user chose to restart outlook...");
                    // The update process runs off the calling thread; the error box is marshalled
                    // back through InvokeForm, while Quit is called directly from the worker.
                    CommonUtils.QueueUserWorkItemSafe(_log, () =>
                    {
                        if (RunUpdateProcess(true, new[] { "OUTLOOK" }))
                        {
                            _log.Info("Killing outlook...");
                            OutlookContext.Context.HostApplication.Quit();
                        }
                        else
                        {
                            _log.Error("Running update process failed.");
                            OutlookContext.Context.InvokeForm(() => MessageBox.ShowError(GStrings.AutoUpdate_Failed, new Dictionary<int, string> { { 0, GStrings.G_Ok } }));
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Reads PendingInstaller.Path, so it must only be called while an installer is pending;
        /// processesToRestart stays null for the automatic path.
        /// </summary>
        private bool RunUpdateProcess(bool wasRunManually, string[] processesToRestart = null)
        {
            _log.InfoFormat("Run update process... [Manual: {0}]", wasRunManually);

            return AutoUpdateProcessRunner.Run(PendingInstaller.Path, wasRunManually, ApplicationName, processesToRestart);
        }
    }
}
