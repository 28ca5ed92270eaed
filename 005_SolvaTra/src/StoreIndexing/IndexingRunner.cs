/*
 * Runs an indexing pass over the session's stores on a background thread, resuming from progress
 * saved in the database. RunIndexing loads the progress, builds per-store lists of unfinished
 * folders in GetFoldersToIndex, and hands each store to IndexStore. IndexStore walks each folder's
 * items and then, when the folder has a destination folder, that folder's items, both through
 * IndexFolderItems. Items are extracted one at a time and sent to the indexing manager in batches
 * whose size adapts, and folder and overall progress are saved after each batch. Dispose only
 * clears m_keepAlive, and the loops check that flag and return early, so stopping is cooperative.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using FolderStates;
using SolvaTra.Common;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Mapi;
using SolvaTra.Outlook.Components.Indexing.Db;
using SolvaTra.Outlook.Components.Indexing.Entities;
using SolvatraRedLib;

namespace StoreIndexing
{
    internal sealed class IndexingRunner : IDisposable
    {
        private static readonly ILog Log;

        private readonly IndexingEngine.IndexingManager m_indexingManager;
        private readonly RDOSession m_session;
        private readonly IndexingStartType m_startType;

        /// <summary>
        /// Current batch target: IndexFolderItems keeps it between 10 and 120, and it is reset to
        /// 20 at the start of each store and before each online pass, but it carries over from one
        /// folder to the next.
        /// </summary>
        private int m_batchSize;

        /// <summary>
        /// Cleared by Dispose; the worker polls it between items, entry-id chunks, folders and
        /// stores.
        /// </summary>
        private bool m_keepAlive = true;

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public IndexingRunner(IndexingEngine.IndexingManager indexingManager, RDOSession session, IndexingStartType
                                                                                             startType)
        {
            ArgChecker.AssertArgNotNull(indexingManager, "indexingManager");
            ArgChecker.AssertArgNotNull(session, "session");

            m_indexingManager = indexingManager;
            m_session = session;
            m_startType = startType;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void StartAsync()
        {
            // Set again so that a runner which was disposed earlier can be started again.
            m_keepAlive = true;

            // The thread is a background thread, so it does not keep the process alive, and
            // nothing joins it.
            new Thread(RunIndexing)
            {
                IsBackground = true,
                Name = "IXT"
            }.Start();
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            // Does not wait: the worker stops at its next keep-alive check, so the current item
            // extraction or batch send can still finish.
            m_keepAlive = false;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RunIndexing()
        {
            try
            {
                Log.Info("Get indexing progress...");
                IndexingProgress progress = IndexingDBHandler.GetIndexingProgress();
                // Each run stamps a fresh id on the progress record before saving it.
                progress.Guid = Guid.NewGuid().ToString("N");

                // Work is skipped only when the saved status is Finished and the start type is
                // neither Restart nor DeleteExistingIndexDataSpecific.
                if (progress.Status != IndexingProgressStatus.Finished ||
                    m_startType == IndexingStartType.Restart ||
                    m_startType == IndexingStartType.DeleteExistingIndexDataSpecific)
                {
                    Log.Info("Get folders to index...");
                    // This call also fills progress.TotalItems and progress.IndexedItems, which
                    // are logged just below.
                    Dictionary<string, List<FolderIndexState>> foldersToIndex =
                        GetFoldersToIndex(progress);

                    Log.InfoFormat(
                        "Set indexing progress... [Total: {0}] [Indexed: {1}] [mail/sec: {2}]",
                        progress.TotalItems,
                        progress.IndexedItems,
                        progress.ItemsPerSec);

                    m_indexingManager.DbHandler().SetIndexingProgress(
                        IndexingProgressStatus.Indexing,
                        progress);

                    // Built from this progress object; IndexFolderItems later saves the timer's
                    // GetProgress() after each batch.
                    var timer = new IndexingTiming.IndexingTimer(progress);

                    foreach (KeyValuePair<string, List<FolderIndexState>> storeFolders in foldersToIndex)
                    {
                        Log.InfoFormat(
                            "Start store index... [{0}] [Folders: {1}]",
                            storeFolders.Key,
                            storeFolders.Value.Count);

                        IndexStore(
                            storeFolders.Key,
                            storeFolders.Value,
                            timer);

                        ODC.LogAtomicOperationData(
                            "StoreIndexCompleted",
                            storeFolders.Key,
                            timer.FormatStatus(),
                            true,
                            progress.ItemsPerMin);

                        // When a stop is requested, the method returns before Finished is written,
                        // so the last saved status is still Indexing.
                        if (!m_keepAlive)
                        {
                            return;
                        }
                    }

                    timer.UpdateProgressTotals();

                    ODC.LogAtomicOperationData(
                        "IndexCompleted",
                        timer.FormatStatus(),
                        true,
                        progress.ItemsPerMin);

                    // Finished is written only after every store has been processed without a stop
                    // request.
                    m_indexingManager.DbHandler().SetIndexingProgress(
                        IndexingProgressStatus.Finished,
                        progress);
                }
                else
                {
                    Log.Info("Indexing is in finished state, do nothing.");
                }
            }
            catch (Exception ex)
            {
                // Errors raised after Dispose are dropped silently; only errors during a live run
                // are logged.
                if (m_keepAlive)
                {
                    Log.Error("Exception in indexing", ex);
                }
            }
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private Dictionary<string, List<FolderIndexState>> GetFoldersToIndex(IndexingProgress progress)
        {
            using (var operation = new ODC("GetFoldersToIndex"))
            {
                var result = new Dictionary<string, List<FolderIndexState>>();

                Log.Debug("Get all folders...");
                int totalItems;

                // Item1 of each tuple is the store key used for database lookups and as the result
                // key, and Item2 is that store's folders; Item3 is not read here.
                List<Tuple<string, List<FolderIndexState>, bool>> allFolders = IndexingHelpers.IndexingHelper.GetIndexableFolders(
                    m_session, true, out totalItems);

                Log.Debug("Filter indexed folders...");
                int indexedItems = 0;

                foreach (Tuple<string, List<FolderIndexState>, bool> store in allFolders)
                {
                    List<FolderIndexState> storeFoldersToIndex = new List<FolderIndexState>();
                    // Saved folder states for this store, keyed by GetPstName; ToDictionary throws
                    // if two saved states share a name, and RunIndexing's catch then ends the run.
                    Dictionary<string, FolderIndexState> indexedFolders = 
                        IndexingDBHandler.GetStoreFolders(store.Item1).ToDictionary(
                            index => index.GetPstName(), 
                            toIndex => toIndex);

                    foreach (FolderIndexState folder in store.Item2)
                    {
                        FolderIndexState indexedFolder;

                        if (indexedFolders.TryGetValue(folder.GetPstName(), out indexedFolder))
                        {
                            // Folders with no saved state keep the completion state and indexed
                            // count they came with.
                            folder.SetCompleted(indexedFolder.IsCompleted());
                            // The count is clamped to the current size: if the database says 120
                            // were indexed but the folder now holds 100 items, indexing resumes at
                            // 100.
                            folder.IndexedItems = Math.Min(indexedFolder.IndexedItems, folder.TotalItems);

                            // Completed folders count in full toward the store total, and partial
                            // ones count only what was already indexed.
                            indexedItems += folder.IsCompleted() ? folder.TotalItems : folder.IndexedItems;
                            Log.DebugFormat(
                                "Adding {0} items to the total indexed items count",
                                folder.IsCompleted()
                                    ? folder.TotalItems
                                    : folder.IndexedItems);
                        }

                        if (folder.IsCompleted())
                        {
                            Log.DebugFormat(
                                "Folder indexing completed, skip. [{0}]",
                                folder.GetPstName());

                            // Completed folders are left out of the work list, so their source and
                            // destination folders are released here; pending ones are released
                            // later in IndexStore.
                            ComReleaser.Release(folder.GetSourceFolder(), false);
                            ComReleaser.Release(folder.GetDestinationFolder(), false);
                        }
                        else
                        {
                            storeFoldersToIndex.Add(folder);
                        }
                    }

                    // Stores with no folder left to index are left out of the result.
                    if (storeFoldersToIndex.Count > 0)
                    {
                        result[store.Item1] = storeFoldersToIndex;
                    }
                }

                // These overwrite the progress totals that RunIndexing saves and logs next.
                progress.TotalItems = totalItems;
                progress.IndexedItems = indexedItems;
                Log.DebugFormat(
                    "Total indexed items {0}",
                    indexedItems);
                operation.Successful = true;
                return result;
            }
        }

        [SuppressMessage(
            "Microsoft.Reliability",
            "CA2000:DisposeObjectsBeforeLosingScope"),
         global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void IndexStore(string pstName, List<FolderIndexState> folders, IndexingTiming.IndexingTimer
            itemIndexData)
        {
            Log.Debug("Set PST indexing state to started...");
            // The store is marked as started before any folder is touched; only a run that reaches
            // the end marks it finished.
            m_indexingManager.DbHandler().SetPstIndexState(pstName, PstState.IndexStarted);

            Log.InfoFormat("Start indexing... [Folders: {0}]", folders.Count);

            // Ids already indexed for this store. The set is shared by every folder and both
            // passes and grows as items are indexed, so the online pass can skip anything seen
            // earlier.
            ISet<string> indexedIds = IndexingDbQueryHelper.GetAllItemIds(pstName);
            m_batchSize = 20;

            foreach (FolderIndexState folder in folders)
            {
                try
                {
                    Log.InfoFormat(
                        "Index store folders, handle [{0}] [Indexed: {1}] [Total: {2}]...",
                        folder.GetSourceFolder().Name,
                        folder.IndexedItems,
                        folder.TotalItems);

                    // Tags log lines with the folder name until the folder is done.
                    using (NDC.Push(folder.GetSourceFolder().Name))
                    {
                        // These releasers free the source and destination folders when the
                        // folder's work ends, including when it throws.
                        using (ComReleaser.Create(folder.GetSourceFolder()))
                        {
                            using (ComReleaser.Create(folder.GetDestinationFolder()))
                            {
                                using (var itemsReleaser = ComReleaser.Create(folder.GetSourceFolder().Items))
                                {
                                    // i carries the folder's running indexed count through both
                                    // passes and is the count saved when the folder is marked
                                    // done.
                                    int i = folder.IndexedItems;

                                    // The first pass resumes after the saved count: with 40 items
                                    // already indexed it starts at item 41, and with a null id
                                    // list it skips nothing by id.
                                    IndexFolderItems(
                                        pstName,
                                        folder,
                                        itemsReleaser,
                                        null,
                                        indexedIds,
                                        ref i,
                                        folder.IndexedItems + 1,
                                        itemIndexData);

                                    if (!m_keepAlive)
                                    {
                                        return;
                                    }

                                    // When a destination folder exists, its items are walked as
                                    // well, starting at index 1 and skipping ids already indexed.
                                    if (folder.GetDestinationFolder() != null)
                                    {
                                        try
                                        {
                                            using (NDC.Push("Online"))
                                            {
                                                using (var onlineItemsComReleaser = ComReleaser.Create(folder.GetDestinationFolder().Items))
                                                {
                                                    Log.Debug(
                                                        "Getting all entry ids for online folder...");
                                                    // Returns null if a stop arrives while reading; the
                                                    // keep-alive check below returns before the list is
                                                    // used.
                                                    List<string> onlineEntryIds = GetEntryIds(onlineItemsComReleaser.ComObject);

                                                    Log.InfoFormat(
                                                        "Start indexing online items [regular items: {0} onlineItems: {1} tableItems: {2} totalItems: {3}]...",
                                                        itemsReleaser.ComObject.Count,
                                                        onlineItemsComReleaser.ComObject.Count,
                                                        onlineEntryIds.Count,
                                                        folder.TotalItems);

                                                    if (!m_keepAlive)
                                                    {
                                                        return;
                                                    }

                                                    // The batch target is reset for the online pass, so
                                                    // the size adapted during the first pass does not
                                                    // carry over.
                                                    m_batchSize = 20;

                                                    IndexFolderItems(
                                                        pstName,
                                                        folder,
                                                        onlineItemsComReleaser,
                                                        onlineEntryIds,
                                                        indexedIds,
                                                        ref i,
                                                        1,
                                                        itemIndexData);

                                                    Log.Info("indexing online items completed.");
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failed online pass is only logged, and the folder
                                            // is still marked complete below.
                                            Log.ErrorFormatEx(
                                                "Failed to index online part of partial cached store folder, skip... [{0}] [Not indexed: {1}]",
                                                ex,
                                                folder.GetFolderEntryId(),
                                                folder.TotalItems - folder.IndexedItems);
                                        }
                                    }

                                    if (!m_keepAlive)
                                    {
                                        return;
                                    }

                                    // Waits for queued database work before the folder is recorded
                                    // as completed.
                                    m_indexingManager.DbHandler().WaitForWorkToFinish();

                                    // Passing true marks the folder complete with count i; the
                                    // updates made per batch pass false.
                                    m_indexingManager.DbHandler().UpdateStoreProgressIndexingFolder(
                                        pstName,
                                        folder.GetPstName(),
                                        i,
                                        true);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failing folder is logged and the next folder is tried; its saved progress
                    // stays at the last update written for it.
                    Log.ErrorFormatEx(
                        "Failed to index store folder items [{0}] [Indexed: {1} of {2}]",
                        ex,
                        folder.GetFolderEntryId(),
                        folder.IndexedItems,
                        folder.TotalItems);
                }
            }

            // Reached only when no stop was requested, because the early returns leave the store's
            // state at IndexStarted.
            m_indexingManager.DbHandler().SetPstIndexState(pstName, PstState.IndexFinished);
        }

        [SuppressMessage(
            "Microsoft.Reliability",
            "CA2000:DisposeObjectsBeforeLosingScope"),
         global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private List<string> GetEntryIds(RDOItems items)
        {
            using (var operation = new ODC("GetEntryIds"))
            {
                var entryIds = new List<string>();

                using (var tableReleaser = ComReleaser.Create(items.MAPITable))
                {
                    // Only the long-term entry id column is read; each row's single value is
                    // hex-encoded before it is added.
                    tableReleaser.ComObject.Columns = new[] { OutlookHelper.GetSchema(MAPIPropertyTag.PR_LONGTERM_ENTRYID_FROM_TABLE) };

                    while (true)
                    {
                        // Reads the table in chunks of up to 1000 rows until a read returns null
                        // or no rows.
                        object[] rows = (object[])tableReleaser.ComObject.GetRows(1000);

                        if (rows == null || rows.Length == 0)
                        {
                            break;
                        }

                        foreach (object row in rows)
                        {
                            string entryId = CommonUtils.BytesToHexString(((object[])row)[0]);
                            entryIds.Add(entryId);
                        }

                        if (!m_keepAlive)
                        {
                            // A null list signals a stop, and the caller checks m_keepAlive before
                            // using it.
                            return null;
                        }

                        // Sleeps one second after each non-empty chunk, so a 5000-row table spends
                        // at least five seconds sleeping.
                        Thread.Sleep(1000);
                    }
                }

                operation.Successful = true;
                return entryIds;
            }
        }

        [SuppressMessage(
            "Microsoft.Design",
            "CA1031:DoNotCatchGeneralExceptionTypes"),
         global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void IndexFolderItems(
            string pstName,
            FolderIndexState folder,
            ComReleaser<RDOItems> itemsReleaser,
            List<string> entryIds,
            ISet<string> indexedIds,
            ref int indexedCount,
            int startIndex,
            IndexingTiming.IndexingTimer itemIndexData)
        {
            // The batch list is created with the current target as its capacity; the flush test
            // below compares its count with that same target.
            var batch = new List<MailItems.MailItemInfo>(
                m_batchSize);
            int batchDataSize = 0;
            Stopwatch stopwatch = Stopwatch.StartNew();
            int waitTime;

            int index;
            // Stops at the end of the item collection or once the running count exceeds the
            // folder's total.
            for (index = startIndex; index <= itemsReleaser.ComObject.Count && indexedCount <= folder.TotalItems; index++)
            {
                // Skipping by id happens only when entryIds is given (the online pass);
                // entryIds[index - 1] pairs the 1-based item index with the 0-based list position.
                if (entryIds != null && indexedIds.Contains(entryIds[index - 1]))
                {
                    continue;
                }

                try
                {
                    MailItems.MailItemInfo item = ExtractItem(itemsReleaser.ComObject, index);

                    itemIndexData.RecordIndexedItem();

                    // The counter and the id set grow as soon as the item is extracted, before the
                    // batch holding it is sent.
                    indexedCount++;

                    indexedIds.Add(item.GetEntryId());

                    // Only body length counts toward the batch size limit; items with a null body
                    // add nothing.
                    batchDataSize += item.GetBody() != null
                              ? item.GetBody().Length
                              : 0;

                    batch.Add(item);

                    // Sent when full or past 3,000,000 characters of body text.
                    if (batch.Count == m_batchSize ||
                        batchDataSize > 3000000)
                    {
                        Log.DebugFormat(
                            "Index bulk items... [Count: {0}] [Size: {1}]",
                            batch.Count,
                            batchDataSize);

                        // Returns a wait time, which the timer keeps apart from the throttling
                        // sleep.
                        waitTime = m_indexingManager.IndexItems(pstName, batch);

                        // The folder's own count grows only by items actually sent, whereas the
                        // ref counter grew per extracted item.
                        folder.IndexedItems += batch.Count;
                        itemIndexData.AddWaitTime(waitTime);

                        m_indexingManager.DbHandler().UpdateStoreProgressIndexingFolder(
                            pstName,
                            folder.GetPstName(),
                            indexedCount,
                            false);

                        // The batch size adapts to the time since the last flush: under 15 s adds
                        // 10, 15 to 60 s subtracts 10, and 60 s or more resets it to 10. For
                        // example, a batch of 20 flushed after 9 s makes the target 30, and a
                        // batch of 30 flushed after 20 s brings it back to 20.
                        m_batchSize = stopwatch.ElapsedMilliseconds < 60000
                                         ? m_batchSize + (stopwatch.ElapsedMilliseconds < 15000
                                                             ? 10
                                                             : -10)
                                         : 10;

                        // Clamped to the range 10 to 120, so 120 plus 10 stays 120 and 10 minus 10
                        // stays 10.
                        m_batchSize = Math.Min(
                            120,
                            Math.Max(
                                m_batchSize,
                                10));

                        // The stopwatch restarts after every flush, so it times both the
                        // extraction and the send of the next batch.
                        stopwatch = Stopwatch.StartNew();

                        batch = new List<MailItems.MailItemInfo>(
                            m_batchSize);

                        batchDataSize = 0;

                        itemIndexData.UpdateProgressTotals();

                        ODC.LogAtomicOperationData(
                            "StoreIndex",
                            itemIndexData.FormatStatus(),
                            true,
                            itemIndexData.GetProgress().ItemsPerMin);

                        // Saves overall progress with status Indexing, which is what a stopped run
                        // leaves behind.
                        m_indexingManager.DbHandler().SetIndexingProgress(
                            IndexingProgressStatus.Indexing,
                            itemIndexData.GetProgress());
                    }
                }
                catch (Exception ex)
                {
                    // A failing item or flush is logged and the loop moves on to the next index.
                    Log.ErrorFormatEx(
                        "Exception in iteration over folder items [Folder: {0}]",
                        ex,
                        folder.GetPstName());
                }

                // Returns without sending the pending batch or saving the final count; those items
                // were already added to indexedIds.
                if (!m_keepAlive)
                {
                    Log.Info("Keep alive false, stop indexing mid process...");
                    return;
                }

                // Throttling is given the indexed count and the active time, which is elapsed time
                // minus the total sleep so far; the returned sleep time is added to that total.
                int sleepTime = IndexingHelpers.IndexingHelper.ThrottleIndexing(
                    itemIndexData.IndexedItems,
                    itemIndexData.GetElapsedMilliseconds() - itemIndexData.SleepTime);
                itemIndexData.AddSleepTime(sleepTime);
            }

            Log.DebugFormat(
                "Indexing folder completed [i: {0} indexedItems: {1} itemsCount: {2} totalItems: {3}]",
                index,
                indexedCount,
                itemsReleaser.ComObject.Count,
                folder.TotalItems);

            // Sends whatever remains after the loop, which may be an empty batch.
            waitTime = m_indexingManager.IndexItems(pstName, batch);

            folder.IndexedItems += batch.Count;
            itemIndexData.AddWaitTime(waitTime);

            // Passes false here as well; IndexStore marks the folder complete only after both
            // passes.
            m_indexingManager.DbHandler().UpdateStoreProgressIndexingFolder(
                pstName,
                folder.GetPstName(),
                indexedCount,
                false);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private MailItems.MailItemInfo ExtractItem(IRDOItems items, int index)
        {
            // The items collection is indexed from 1, matching the loop index in IndexFolderItems.
            RDOMail mail = items[index];

            try
            {
                // The second argument requests full extraction of the item.
                return m_indexingManager.DataExtractor().ExtractMailData(mail, true);
            }
            finally
            {
                // Releases the mail COM object whether extraction returns or throws.
                ComReleaser.Release(mail, false);
            }
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static IndexingRunner()
        {
            // The logger is named after IndexingRunner, the declaring type of this static
            // constructor.
            Log = LogManager.GetLogger(global::System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        }
    }
}
