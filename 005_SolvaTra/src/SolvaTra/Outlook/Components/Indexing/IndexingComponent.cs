/*
 * Runs the indexing child process. It turns connection pooling back on, optionally deletes all
 * index data or one store's share of it, and logs on an RDOSession. It then hands that session and
 * a queued IndexingDBHandler to an IndexingManager. The thread then blocks in WaitForClose until
 * the named close event is set or the parent process is gone. Teardown runs in a fixed order: the
 * manager is disposed, the handler's queue is drained and the handler disposed, the session is
 * logged off, and the event handle is released last.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Components.Indexing.Db;
using SolvaTra.Outlook.Components.Indexing.Entities;
using SolvatraRedLib;

namespace SolvaTra.Outlook.Components.Indexing
{
    /// <summary>
    /// The indexing sub-process: started by the add-in as "parentPid startType [storeScope]", it
    /// indexes the session's stores until the add-in ends or asks it to close.
    /// </summary>
    public sealed class IndexingComponent
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Name of a system-wide manual-reset event; any process that opens the same name and sets
        /// it ends the wait in WaitForClose. If the event already exists, the constructor opens it
        /// in its current state instead of the false given here.
        /// </summary>
        private const string CloseProcessEventName = "vendor.example/outlook/indexing";
        private const int DbQueueSize = 10;

        /// <summary>
        /// Public pass-through to the internal IndexingUtils, so code outside this assembly can
        /// read a store's partial cached mode months.
        /// </summary>
        public static int GetPartialCachedModeMonths(IRDOStore store)
        {
            return IndexingUtils.GetPartialCachedModeMonths(store);
        }

        /// <summary>
        /// Runs the indexing and returns only once the parent process has ended or a close was
        /// requested.
        /// </summary>
        public void Start(string[] args)
        {
            ArgChecker.AssertArgNotNull(args, "args");

            // args[0] must hold the parent process id: an empty array throws
            // IndexOutOfRangeException and a non-number throws FormatException. With only that
            // argument the start type is Normal and the scope null; for "1234 2 Archive" the
            // parent is 1234, the type comes from the number 2 and the scope is Archive.
            int parentProcessId = int.Parse(args[0]);
            var startType = args.Length > 1
                ? EnumHelper.Convert(int.Parse(args[1]), IndexingStartType.Normal)
                : IndexingStartType.Normal;
            string pstScope = args.Length > 2 ? args[2] : null;
            _log.InfoFormat("Start indexing process... [Parent: {0}] [Start type: {1}] [Scope: {2}]", parentProcessId, startType, pstScope);

            // The add-in turns pooling off before it restarts this process.
            IndexingDBHandler.SetPoolingState(true);
            IndexingDbQueryHelper.SetPoolingState(true);

            // The full wipe runs before the database handler exists, so this run's database work
            // starts only after the old data is gone.
            if (startType == IndexingStartType.DeleteExistingIndexData)
            {
                DeleteIndexData(OutlookContext.IndexingPath);
            }

            // Because the event is manual-reset, a close signalled while startup is still running
            // stays set and ends the first wait at once.
            using (var closeProcessEvent = new EventWaitHandle(false, EventResetMode.ManualReset, CloseProcessEventName))
            {
                var session = new RDOSession();
                // Logon sits outside the try, so Logoff runs only once Logon has returned.
                session.Logon();
                try
                {
                    var indexingDbHandler = new IndexingDBHandler(DbQueueSize);
                    try
                    {
                        // For a specific scope, the store's index state is removed first and the
                        // queue drained. That removal is therefore finished before the store's
                        // folder under IndexingPath is emptied, e.g. IndexingPath\Archive for
                        // scope Archive.
                        if (startType == IndexingStartType.DeleteExistingIndexDataSpecific && !string.IsNullOrEmpty(pstScope))
                        {
                            indexingDbHandler.RemoveStoreIndexState(pstScope);
                            indexingDbHandler.WaitForWorkToFinish();
                            DeleteIndexData(Path.Combine(OutlookContext.IndexingPath, pstScope));
                        }

                        // The manager lives only for the wait; disposing it before
                        // WaitForWorkToFinish lets the final drain pick up work queued until its
                        // disposal.
                        using (new IndexingManager(session, indexingDbHandler, startType))
                        {
                            WaitForClose(closeProcessEvent, parentProcessId);
                            _log.Info("Close indexing process...");
                        }

                        indexingDbHandler.WaitForWorkToFinish();
                    }
                    finally
                    {
                        indexingDbHandler.Dispose();
                    }
                }
                finally
                {
                    session.Logoff();
                }
            }

            _log.Info("Indexing process closed.");
        }

        /// <summary>
        /// Checks the parent once per second, so the process notices its parent's exit up to about
        /// a second late.
        /// </summary>
        private static void WaitForClose(WaitHandle closeProcessEvent, int parentProcessId)
        {
            while (!closeProcessEvent.WaitOne(1000))
            {
                if (!IsProcessRunning(parentProcessId))
                {
                    _log.InfoFormat("Parent process ended [{0}]", parentProcessId);
                    return;
                }
            }
        }

        /// <summary>
        /// GetProcessById throws ArgumentException when no process has that id, and HasExited can
        /// throw InvalidOperationException; both count as not running.
        /// </summary>
        private static bool IsProcessRunning(int processId)
        {
            try
            {
                using (var process = Process.GetProcessById(processId))
                {
                    return !process.HasExited;
                }
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>
        /// Empties the folder but keeps it: top-level files are deleted one by one and subfolders
        /// recursively; a missing folder does nothing.
        /// </summary>
        private static void DeleteIndexData(string path)
        {
            _log.InfoFormat("Delete index data... [{0}]", path);
            if (Directory.Exists(path))
            {
                foreach (var file in Directory.GetFiles(path))
                {
                    File.Delete(file);
                }

                foreach (var directory in Directory.GetDirectories(path))
                {
                    Directory.Delete(directory, true);
                }
            }
        }
    }
}
