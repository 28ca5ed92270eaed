/*
 * Runs a background timer that scans each store's index folder and asks for a reindex of any store
 * whose index files have grown too large. A timer started in the constructor calls the tick
 * handler on a thread-pool thread, and Dispose stops it. Each tick reads the store list from the
 * shared Outlook cache, checks the size of every file under the store's index folder, and raises
 * an async restart-index event for each file over the limit.
 */
using System;
using System.IO;
using System.Threading;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Components.Indexing.Entities;

namespace EltaRel.Components.Indexing
{
    internal sealed class IndexFileSizeFixerHandler : IDisposable
    {
        private readonly Timer _checkIndexSizeTimer;

        public IndexFileSizeFixerHandler()
        {
            // The first check runs 5 minutes after construction, then every 30 minutes until
            // Dispose.
            _checkIndexSizeTimer = new Timer(OnCheckIndexSizeTimerTick, null, TimeSpan.FromMinutes(5),
                                             TimeSpan.FromMinutes(30));
        }

        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public void Dispose()
        {
            _checkIndexSizeTimer.SafeDispose(false);
        }

        private void OnCheckIndexSizeTimerTick(object state)
        {
            try
            {
                var storeDatas = OutlookContext.Context.OutlookCache.StoresData;
                foreach (var csd in storeDatas)
                {
                    // Stores with a FileSize of zero or less are skipped, so only stores with a
                    // known size are compared against half of it.
                    if (csd.FileSize > 0)
                    {
                        var indexFiles = Directory.GetFiles(Path.Combine(OutlookContext.IndexingPath, csd.StoreId));
                        foreach (var filePath in indexFiles)
                        {
                            var fileInfo = new FileInfo(filePath);
                            var length = fileInfo.Length;

                            //check if file length exceeds the 50MB limit, and also exceeds half of the internal calculated file size
                            if (length > 50 * 1024 * 1024 && length > csd.FileSize / 2)
                            {
                                // Both bounds must be passed: with a store FileSize of
                                // 200,000,000, a 60 MB file clears the 52,428,800-byte floor but
                                // not the 100,000,000 half, so it is left alone.
                                _log.WarnFormat(
                                    "Index DB file size exceeds limit, reindex store... [{0}] [{1}] [{2}] [{3}]",
                                    csd.StoreId, 
                                    fileInfo.Name, 
                                    length,
                                    csd.FileSize);
                                // The event is raised once per oversized file, so a store with two
                                // such files gets two restart requests in one tick.
                                OutlookContext.Context.InvokeAsync(this, new RestartIndexEventArgs(true, csd.StoreId));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, such as Directory.GetFiles throwing when a
                // store has no index folder; an unhandled exception in a thread-pool timer
                // callback would end the process.
                _log.Error("Exception in check index files size timer tick", ex);
            }
        }
    }
}
