/*
 * Runs and supervises an external indexing subprocess while the super search capability is
 * enabled. InitializeAsync starts the bridge if the capability is on and always subscribes to the
 * activation events. Enabling goes through a confirmation prompt, and the enable-changed
 * interceptor saves the setting and then either initializes or stops the bridge. Once initialized,
 * one timer relaunches the subprocess whenever it is missing or has exited, and a second timer
 * compares MAPI store counts. Restart and DB-corruption events close the running subprocess and
 * launch a new one with a chosen start type. The subprocess gets this process's id and the start
 * type on its command line, and shutdown is requested through a named wait handle.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

using CommonUI;
using SolvaTra.Common;
using SolvaTra.Common.Config;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Win32;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Outlook.Common.Mapi;
using SolvaTra.Outlook.Common.Strings;
using SolvaTra.Outlook.Components.Indexing.Db;
using SolvaTra.Outlook.Components.Indexing.Entities;

namespace EltaRel.Components.Indexing
{
    internal sealed class IndexingBridgeComponent : ComponentBase
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private IndexFileSizeFixerHandler _fileSizeFixerHandler;
        /// <summary>
        /// Time of the last corruption-triggered reindex. It starts at MinValue, so the first
        /// DbMalformed event always passes the three-minute throttle.
        /// </summary>
        private DateTime _lastDbRestoreTime = DateTime.MinValue;
        private readonly object _dbRestoreSyncBlock = new object();
        private Timer _indexingProcessStartTimer;
        private Timer _storesAddedRemovedCheckTimer;
        /// <summary>
        /// Store count from the previous check. Zero means there is no baseline yet, so the first
        /// check only records the count.
        /// </summary>
        private int _storesCount;
        /// <summary>
        /// The running subprocess, or null when none has been started or it has been closed. The
        /// start timer treats null the same as an exited process.
        /// </summary>
        private Process _process;
        /// <summary>
        /// Signalled to ask the subprocess to exit. A non-null value also marks the bridge as
        /// initialized, which the active-changing handler and StopIndexing both test.
        /// </summary>
        private EventWaitHandle _closeProcessEvent;

        public override string Name
        {
            get { return "IndexingBridgeComponent"; }
        }

        public override void InitializeAsync()
        {
            // A null capability value counts as disabled.
            if (OutlookContext.Context.Capabilities.SuperSearchEnabled.GetValueOrDefault())
            {
                _log.Info("Super search enabled, Init indexing...");
                InitializeIndexingBridge();
            }
            else
            {
                _log.Info("Super search disabled.");
            }

            // These are subscribed whether or not the bridge started, so enabling or disabling
            // later at runtime is still handled. The enable-changed subscription is an interceptor
            // rather than a plain event handler.
            OutlookContext.Context.GetEventHolder<SuperSearchActiveChangingEventArgs>().Event += OnSuperSearchActiveChangingEvent;
            OutlookContext.Context.GetEventHolder<SuperSearchEnableChangingEventArgs>().Event += OnSuperSearchEnableChangingEvent;
            OutlookContext.Context.GetEventHolder<SuperSearchEnableChangedEventArgs>().Interceptor += OnSuperSearchEnableChangedEvent;
        }

        public override void Dispose()
        {
            _log.Info("Dispose...");
            StopIndexing();
        }

        #region Initialization
        private void InitializeIndexingBridge()
        {
            _log.Info("Init close reset event...");
            // Manual reset keeps the signal set until StartIndexingSubProcess resets it before the
            // next launch. The name makes the handle reachable from other processes.
            _closeProcessEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "vendor.example/outlook/indexing");
            _log.Info("Init indexing process timer...");
            // The first tick comes after 15 seconds and then every minute. Each tick launches the
            // subprocess only if none is running.
            _indexingProcessStartTimer = new Timer(OnIndexingProcessStartTimerTick, null, TimeSpan.FromSeconds(15), TimeSpan.FromMinutes(1));
            _log.Info("Init stores add remove timer...");
            // The first store check comes after 15 minutes and then every 15 minutes.
            _storesAddedRemovedCheckTimer = new Timer(OnStoresAddedRemovedCheckTimerTick, null, TimeSpan.FromMinutes(15), TimeSpan.FromMinutes(15));
            _log.Info("Init index file size fixer handler...");
            _fileSizeFixerHandler = new IndexFileSizeFixerHandler();

            OutlookContext.Context.GetEventHolder<RestartIndexEventArgs>().Event += OnRestartIndexEvent;
            OutlookContext.Context.GetEventHolder<DbMalformedEventArgs>().Event += OnDbMalformedEvent;
        }
        #endregion

        #region Interceptor

        private void OnSuperSearchActiveChangingEvent(object sender, SuperSearchActiveChangingEventArgs args)
        {
            // Turning search active while the bridge is not initialized first needs an enable
            // request. The activation is canceled whenever that request comes back canceled.
            if (_closeProcessEvent == null && args.SuperSearchActive == true)
            {
                SuperSearchEnableChangingEventArgs newArg = new SuperSearchEnableChangingEventArgs(true);
                SolvaTraContext.Context.Invoke(this, newArg);
                args.Cancel = newArg.Cancel;
            }
        }

        private void OnSuperSearchEnableChangingEvent(object sender, SuperSearchEnableChangingEventArgs args)
        {
            if (args.Enabled == true)
            {
                Dictionary<int, string> buttonLabels = new Dictionary<int, string>
                {
                    { 1, OStrings.O_Search_Activating_Activate },
                    { 0, GStrings.G_Cancel }
                };
                // Button 1 confirms. Any other result, including 0 from Cancel, cancels the
                // request.
                int result = MessageBox.ShowQuestion(OStrings.O_Search_Activating_Q, buttonLabels);
                if (result == 1)
                {
                    SolvaTraContext.Context.Invoke(this, new SuperSearchEnableChangedEventArgs(true));
                }
                else
                {
                    args.Cancel = true;
                }
            }
            else
            {
                // Disabling needs no confirmation.
                SolvaTraContext.Context.Invoke(this, new SuperSearchEnableChangedEventArgs(false));
            }
        }

        private void OnSuperSearchEnableChangedEvent(object sender, SuperSearchEnableChangedEventArgs args)
        {
            // Updates the runtime capability and stores it as a setting, so a later
            // InitializeAsync reads the same choice.
            OutlookContext.Context.Capabilities.SuperSearchEnabled = args.Enabled;
            ConfigManager.SetSetting(SettingName.SuperSearchEnabled, args.Enabled.ToString());

            if (args.Enabled == true)
            {
                _log.Info("Super search activating, init indexing...");
                InitializeIndexingBridge();
            }
            else
            {
                _log.Info("Super search disabled, stop indexing...");
                StopIndexing();
            }
        }

        #endregion Interceptor

        private void OnStoresAddedRemovedCheckTimerTick(object state)
        {
            try
            {
                // The count check runs through the asynchronous MAPI invocation. Exceptions thrown
                // while queuing it are logged and kept from escaping the timer callback.
                MapiHelper.InvokeOnMapiAsync("StoresAddedRemovedCheck", StoresAddedRemovedCheck);
            }
            catch (Exception ex)
            {
                _log.Error("Exception", ex);
            }
        }

        private void StoresAddedRemovedCheck()
        {
            using (var stores = ComReleaser.Create(MapiHelper.MapiSession.Stores))
            {
                var storesCount = stores.ComObject.Count;

                // Example: previous 3 and now 4 means a store was added; previous 3 and now 2
                // means one was removed; previous 0 only records the baseline. Only counts are
                // compared, so adding one store and removing another in the same interval triggers
                // nothing.
                if (_storesCount > 0)
                {
                    if (storesCount > _storesCount)
                    {
                        _log.InfoFormat("Store added... [{0} > {1}]", storesCount, _storesCount);
                        OnNewStoreAdded();
                    }

                    else if (storesCount < _storesCount)
                    {
                        _log.InfoFormat("Store removed... [{0} < {1}]", storesCount, _storesCount);
                        OnStoreRemove();
                    }
                }

                _storesCount = storesCount;
            }
        }

        private void OnNewStoreAdded()
        {
            // Requests a restart that keeps existing index data and has no PST scope.
            OutlookContext.Context.InvokeAsync(this, new RestartIndexEventArgs(false, null));
        }

        private void OnStoreRemove()
        {
            // We only care here if the indexing process has been stopped.
            // In this case the process should be restarted to ensure "removed" PST will be filtered.
            var indexingProgress = IndexingDBHandler.GetIndexingProgress();
            if (indexingProgress.Status != IndexingProgressStatus.Indexing)
            {
                OutlookContext.Context.Invoke(this, new RestartIndexEventArgs(false, null));
            }
        }

        #region Indexing subprocess control
        private void StartIndexingSubProcess(IndexingStartType startType, IEnumerable<object> additionalParams = null)
        {
            try
            {
                using (var odc = new ODC("IndexingProcessStart", 10))
                {
                    // Clears any close request left over from an earlier shutdown, so the new
                    // process does not see a stale signal.
                    _closeProcessEvent.Reset();

                    // The 64-bit host launches the executable with the "64" suffix, so the
                    // subprocess bitness matches the host.
                    string processName = string.Format("OutlookMinevioEx{0}.exe", Win32Helper.Is64BitProcess() ? "64" : string.Empty);
                    processName = CommonUtils.ConvertToFullPath(processName);
                    _log.Info("Start indexing process..." + processName);
                    // Example: host pid 4321 and a start type whose value is 2 give "4321 2".
                    // Non-null extra parameters are appended, each quoted if needed.
                    string arguments = String.Format("{0} {1}", Process.GetCurrentProcess().Id, (int)startType);
                    if (additionalParams != null)
                    {
                        foreach (var param in additionalParams)
                        {
                            if (param != null)
                            {
                                arguments += " " + QuoteArgument(param.ToString());
                            }
                        }
                    }

                    // _process is assigned only when the start succeeds. If an exception is
                    // thrown, it keeps its previous value and the error is logged, and the start
                    // timer retries on a later tick.
                    _process = Process.Start(processName, arguments);
                    _log.InfoFormat("Process {0} has started with arguments {1}", processName, arguments);
                    odc.Successful = true;
                }
            }
            catch (Exception ex)
            {
                _log.Error("Exception in start indexing process", ex);
            }
        }

        /// <summary>
        /// Returns the value unchanged unless it contains a space, tab or double quote. Otherwise
        /// each quote is escaped with a backslash and the result is wrapped in quotes.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (value.IndexOf(' ') < 0 && value.IndexOf('\t') < 0 && value.IndexOf('"') < 0)
            {
                return value;
            }

            string escaped = value.Replace("\"", "\\\"");
            if (escaped.EndsWith("\\"))
            {
                // Trailing backslashes are doubled so the closing quote is not escaped. Example:
                // C:\my dir\ has one trailing backslash, becomes C:\my dir\\ and is returned as
                // "C:\my dir\\".
                escaped += new string('\\', escaped.Length - escaped.TrimEnd('\\').Length);
            }

            return "\"" + escaped + "\"";
        }

        private void OnIndexingProcessStartTimerTick(object state)
        {
            // Start a simple indexing process only if required.
            try
            {
                // The unlocked test skips the lock in the common case where the process is
                // running. The locked recheck prevents a second launch when a tick races
                // RestartIndex, which holds the same lock while it closes and relaunches.
                if (_process == null || _process.HasExited)
                {
                    lock (_log)
                    {
                        if (_process == null || _process.HasExited)
                        {
                            StartIndexingSubProcess(IndexingStartType.Normal);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error("Exception in index process timer tick", e);
            }
        }

        /// <summary>
        /// Always signals the close event. With force set, it waits up to 5 seconds, then kills the
        /// process and waits up to 3 more seconds. Without force, it waits up to 1 second, kills the
        /// process if it is still running (the named event does not cross processes under Mono) and
        /// drops the handle.
        /// </summary>
        private void CloseIndexingProcess(bool force)
        {
            if (_process != null)
            {
                _log.Info("Send close request to indexing process...");

                _closeProcessEvent.Set();

                if (force)
                {
                    if (_process.WaitForExit(5000) == false)
                    {
                        _log.Info("Indexing process not closed, kill it...");
                        _process.Kill();
                        _process.WaitForExit(3000);
                    }

                    _log.Info("Indexing process closed.");
                    Thread.Sleep(500);
                }
                else if (!_process.WaitForExit(1000))
                {
                    _process.Kill();
                }

                // Releases the process handle. Setting it to null lets the start timer launch a
                // new process.
                _process.Close();
                _process = null;
            }
        }

        #endregion

        #region Event handlers

        private void OnRestartIndexEvent(object sender, RestartIndexEventArgs args)
        {
            // Runs on a thread-pool work item so the caller is not blocked by the forced close,
            // which can take up to 8.5 seconds (5000 + 3000 + 500 ms).
            CommonUtils.QueueUserWorkItemSafe(_log, () => RestartIndex(args));
        }

        private void RestartIndex(RestartIndexEventArgs args)
        {
            // Wait for lock, in order to regulate the restarts (for example restart as a response to
            // the NoPstsLeft event which may be called more than once)
            lock (_log)
            {
                using (NDC.Push("RestartIndex"))
                using (var odc = new ODC("RestartIndex", 0))
                {
                    IndexingStartType startType;
                    if (args.DeleteExistingIndexData)
                    {
                        // Example: delete with a null scope gives DeleteExistingIndexData; delete
                        // with a scope gives DeleteExistingIndexDataSpecific; no delete gives
                        // Restart.
                        startType = args.PstScope == null
                            ? IndexingStartType.DeleteExistingIndexData
                            : IndexingStartType.DeleteExistingIndexDataSpecific;
                    }
                    else startType = IndexingStartType.Restart;

                    // In order to avoid deleting the locked files by the new process,
                    // disable the pooling (close connections on IndexingDbQueryHelper disconnect)
                    // WAARNING : The pooling must be enabled on the subprocess start method!!!
                    if (startType == IndexingStartType.DeleteExistingIndexData || startType == IndexingStartType.DeleteExistingIndexDataSpecific)
                    {
                        DisableIndexDBsPooling();
                    }

                    _log.Info("Kill running indexing process...");
                    CloseIndexingProcess(true);

                    _log.InfoFormat("Start new indexing process... [{0}]", startType);
                    // The array may hold a null scope, and StartIndexingSubProcess skips null
                    // parameters. A plain restart therefore passes only the pid and start type.
                    StartIndexingSubProcess(startType, new[] { args.PstScope });

                    odc.Successful = true;
                }
            }
        }

        private void OnDbMalformedEvent(object sender, DbMalformedEventArgs e)
        {
            // Allows at most one corruption-triggered reindex per three minutes. The window is
            // checked both outside and inside the lock, so concurrent reports produce only one
            // restart.
            if (DateTime.Now - _lastDbRestoreTime > TimeSpan.FromMinutes(3))
            {
                lock (_dbRestoreSyncBlock)
                {
                    if (DateTime.Now - _lastDbRestoreTime > TimeSpan.FromMinutes(3))
                    {
                        if (sender is SolvatraPstsDb)
                        {
                            _lastDbRestoreTime = DateTime.Now;
                            _log.Info("PSTs DB corrupted, reindex...");
                            OutlookContext.Context.InvokeAsync(this, new RestartIndexEventArgs(true, null));
                            return;
                        }

                        // A sender that is not the PSTs DB also starts a new window, even when it
                        // is not an index DB and no restart is raised.
                        _lastDbRestoreTime = DateTime.Now;
                        var idxDb = sender as SolvatraIdxDb;
                        if (idxDb != null)
                        {
                            _log.InfoFormat("Index DB corrupted, reindex specific PST... [{0}]", idxDb.PstScope);
                            OutlookContext.Context.InvokeAsync(this, new RestartIndexEventArgs(true, idxDb.PstScope));
                        }
                    }
                }
            }
        }
        #endregion


        /// <summary>
        /// This method disables the pooling on the "direct" index dbs connections
        /// </summary>
        private static void DisableIndexDBsPooling()
        {
            _log.Info("Disable pooling to release locks on the DBs...");
            IndexingDBHandler.SetPoolingState(false);
            IndexingDbQueryHelper.SetPoolingState(false);
        }

        private void StopIndexing()
        {
            // The timers are disposed before the close, so no further tick is scheduled to
            // relaunch the subprocess while it shuts down.
            _fileSizeFixerHandler.SafeDispose(true);
            _indexingProcessStartTimer.SafeDispose(true);
            _storesAddedRemovedCheckTimer.SafeDispose(true);

            // A null handle means the bridge was never initialized or has already been stopped.
            // Nulling it lets OnSuperSearchActiveChangingEvent treat the bridge as uninitialized
            // again.
            if (_closeProcessEvent != null)
            {
                CloseIndexingProcess(false);
                _closeProcessEvent = null;
            }
        }
    }
}
