/*
 * Runs mailbox indexing on a dedicated background thread. The thread loads stored progress, builds
 * a per-store list of folders still to index, and walks each folder's items in adaptive batches.
 * Each batch is handed to the indexing manager, and progress is persisted after every batch.
 * Dispose only clears _keepAlive, which the loops poll between items, batches, folders and stores.
 * Batch size is shared across folders and reset for each store and each online pass. Construct the
 * handler, then call StartAsync; calling Dispose later stops the work at its next check.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using SolvaTra.Common;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Mapi;
using SolvaTra.Outlook.Components.Indexing.Db;
using SolvaTra.Outlook.Components.Indexing.Entities;
using SolvatraRedLib;

namespace SolvaTra.Outlook.Components.Indexing
{
    /// <summary>
    /// Owns one indexing run; a CurrentIndexingProgress shared through the call chain carries the
    /// counters.
    /// </summary>
    internal sealed class StoresIndexingHandler : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private readonly IndexingManager _indexingManager;

        private readonly RDOSession _session;

        private readonly IndexingStartType _startType;

        /// <summary>
        /// Adaptive batch size, kept between 10 and 120 after each flush; it starts at 20.
        /// </summary>
        private int _itemsToExtractAtOneTime;

        /// <summary>
        /// Cooperative stop flag polled by the worker thread; once false, every loop returns at its
        /// next check without marking the work finished.
        /// </summary>
        private bool _keepAlive;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public StoresIndexingHandler(IndexingManager indexingManager, RDOSession session, IndexingStartType startType)
        {
            _keepAlive = true;

            ArgChecker.AssertArgNotNull(indexingManager, "indexingManager");
            ArgChecker.AssertArgNotNull(session, "session");

            _indexingManager = indexingManager;
            _session = session;
            _startType = startType;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartAsync()
        {
            // Resetting here lets a handler whose Dispose was called run again.
            _keepAlive = true;

            // We don't want to wait for threadpool thread to be available, so we want a real thread. We don't want to
            //  wait for this job to finish before we load the plugin - so we need a background thread.
            var thread = new Thread(StartIndexProcess) { IsBackground = true, Name = "IXT" };
            thread.Start();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            // Does not wait for the thread; work ends at the next _keepAlive check, and the thread
            // being background keeps it from holding the process open.
            _keepAlive = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StartIndexProcess()
        {
            try
            {
                Log.Info("Get indexing progress...");

                var totalProgress = IndexingDBHandler.GetIndexingProgress();

                // A fresh 32-hex-digit id ("N" format, no hyphens) is set for every run.
                totalProgress.Guid = Guid.NewGuid().ToString("N");
                // Skips only when stored status is Finished and the start type is neither Restart
                // nor DeleteExistingIndexDataSpecific.
                if ((totalProgress.Status != IndexingProgressStatus.Finished) || (_startType == IndexingStartType.Restart) || (_startType == IndexingStartType.DeleteExistingIndexDataSpecific))
                {
                    Log.Info("Get folders to index...");
                    // Also overwrites TotalItems and IndexedItems on totalProgress, so it must run
                    // before the progress is saved and wrapped.
                    var storePstFoldersToIndex = GetFoldersToIndex(totalProgress);

                    Log.InfoFormat("Set indexing progress... [Total: {0}] [Indexed: {1}] [mail/sec: {2}]", totalProgress.TotalItems, totalProgress.IndexedItems, totalProgress.ItemsPerSec);
                    _indexingManager.IndexingDBHandler.SetIndexingProgress(IndexingProgressStatus.Indexing, totalProgress);
                    // Created after the totals are recomputed, so its increments add on top of the
                    // already-indexed count.
                    var currentProgress = new CurrentIndexingProgress(totalProgress);

                    foreach (var storeProgress in storePstFoldersToIndex)
                    {
                        Log.InfoFormat("Start store index... [{0}] [Folders: {1}]", storeProgress.Key, storeProgress.Value.Count);
                        IndexStorePstFolders(storeProgress.Key, storeProgress.Value, currentProgress);
                        ODC.LogAtomicOperationData("StoreIndexCompleted", storeProgress.Key, currentProgress.GetIndexDataStr(), true, (long)totalProgress.ItemsPerMin);
                        // Returning here skips the final Update and the Finished status, leaving
                        // the stored status as Indexing.
                        if (_keepAlive == false)
                        {
                            return;
                        }
                    }

                    currentProgress.Update();
                    ODC.LogAtomicOperationData("IndexCompleted", currentProgress.GetIndexDataStr(), true, (long)totalProgress.ItemsPerMin);
                    _indexingManager.IndexingDBHandler.SetIndexingProgress(IndexingProgressStatus.Finished, totalProgress);
                }
                else
                {
                    Log.Info("Indexing is in finished state, do nothing.");
                }
            }
            catch (Exception e)
            {
                // ReSharper disable once InvertIf
                if (_keepAlive)
                {
                    Log.Error("Exception in indexing", e);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Dictionary<string, List<FolderToIndex>> GetFoldersToIndex(IndexingProgress totalProgress)
        {
            using (var watch = new ODC("GetFoldersToIndex"))
            {
                var storeFoldersToIndex = new Dictionary<string, List<FolderToIndex>>();
                Log.Debug("Get all folders...");
                int totalItems;
                // Returns one entry per store: Item1 is used as the store key and Item2 holds its
                // folders; totalItems counts items across all of them.
                var storesFolders = IndexingUtils.GetIndexableFolders(_session, true, out totalItems);

                Log.Debug("Filter indexed folders...");
                int indexedItemsCount = 0;
                foreach (var storeFolders in storesFolders)
                {
                    var foldersToIndex = new List<FolderToIndex>();
                    // Previously stored folder progress, keyed by folder id; duplicate ids would
                    // make ToDictionary throw, ending the run in StartIndexProcess's catch.
                    var indexedFolders = IndexingDBHandler.GetStoreProgressIndexingFolders(storeFolders.Item1).ToDictionary(folder => folder.Id, folder => folder);
                    foreach (var folder in storeFolders.Item2)
                    {
                        FolderToIndex indexedFolder;
                        if (indexedFolders.TryGetValue(folder.Id, out indexedFolder))
                        {
                            folder.Completed = indexedFolder.Completed;
                            // Clamped so a folder that shrank cannot report more indexed than it
                            // holds, e.g. stored 150 with 120 now present gives 120.
                            folder.IndexedItems = Math.Min(indexedFolder.IndexedItems, folder.TotalItems);
                            // Completed folders count their full current size, others their saved
                            // partial count.
                            indexedItemsCount += folder.Completed ? folder.TotalItems : folder.IndexedItems;
                            Log.DebugFormat("Adding {0} items to the total indexed items count", folder.Completed ? folder.TotalItems : folder.IndexedItems);
                        }

                        if (folder.Completed)
                        {
                            Log.DebugFormat("Folder indexing completed, skip. [{0}]", folder.Id);
                            // Skipped folders are released here because only the kept ones are
                            // released later by IndexStorePstFolders.
                            ComReleaser.Release(folder.RdoFolder, false);
                            ComReleaser.Release(folder.RdoOnlineFolder, false);
                        }
                        else
                        {
                            foldersToIndex.Add(folder);
                        }
                    }

                    // Stores with nothing left are left out, so their PST state is not touched.
                    if (foldersToIndex.Count > 0)
                    {
                        storeFoldersToIndex[storeFolders.Item1] = foldersToIndex;
                    }
                }

                totalProgress.TotalItems = totalItems;
                totalProgress.IndexedItems = indexedItemsCount;
                Log.DebugFormat("Total indexed items {0}", indexedItemsCount);

                watch.Successful = true;
                return storeFoldersToIndex;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void IndexStorePstFolders(string storeId, List<FolderToIndex> foldersToIndex, CurrentIndexingProgress currentProgress)
        {
            Log.Debug("Set PST indexing state to started...");
            _indexingManager.IndexingDBHandler.SetPstIndexState(storeId, PstState.IndexStarted);

            Log.InfoFormat("Start indexing... [Folders: {0}]", foldersToIndex.Count);
            // Entry ids already indexed in this store; the same set is shared by all its folders
            // and grows as items are extracted.
            var indexedItems = IndexingDbQueryHelper.GetIndexedEntryIdsForStore(storeId);

            const int INITIAL_ITEMS_TO_EXTRACT = 20;

            _itemsToExtractAtOneTime = INITIAL_ITEMS_TO_EXTRACT;
            foreach (var folder in foldersToIndex)
            {
                try
                {
                    Log.InfoFormat("Index store folders, handle [{0}] [Indexed: {1}] [Total: {2}]...", folder.RdoFolder.Name, folder.IndexedItems, folder.TotalItems);
                    using (NDC.Push(folder.RdoFolder.Name))
                    using (ComReleaser.Create(folder.RdoFolder))
                    using (ComReleaser.Create(folder.RdoOnlineFolder))
                    using (var items = ComReleaser.Create(folder.RdoFolder.Items))
                    {
                        // Items are addressed from 1, so resuming after 40 saved items starts at
                        // item 41; the count carries on through the online pass.
                        int extractedItemsCount = folder.IndexedItems;
                        IndexFolderItems(storeId, folder, items, null, indexedItems, ref extractedItemsCount, folder.IndexedItems + 1, currentProgress);

                        if (_keepAlive == false)
                        {
                            return;
                        }

                        // Partially cached folders have a separate online part, indexed from
                        // position 1 with table entry ids used to skip items already seen.
                        if (folder.RdoOnlineFolder != null)
                        {
                            try
                            {
                                using (NDC.Push("Online"))
                                using (var onlineItems = ComReleaser.Create(folder.RdoOnlineFolder.Items))
                                {
                                    Log.Debug("Getting all entry ids for online folder...");
                                    var tableEntryIds = GetEntryIds(onlineItems.ComObject);
                                    Log.InfoFormat("Start indexing online items [regular items: {0} onlineItems: {1} tableItems: {2} totalItems: {3}]...", items.ComObject.Count, onlineItems.ComObject.Count, tableEntryIds.Count, folder.TotalItems);

                                    if (_keepAlive == false)
                                    {
                                        return;
                                    }

                                    // Batch size restarts at 20 because the online part may behave
                                    // very differently from the cached part.
                                    _itemsToExtractAtOneTime = INITIAL_ITEMS_TO_EXTRACT;
                                    IndexFolderItems(storeId, folder, onlineItems, tableEntryIds, indexedItems, ref extractedItemsCount, 1, currentProgress);
                                    Log.Info("indexing online items completed.");
                                }
                            }
                            catch (Exception e)
                            {
                                // An online-part failure is logged, and the folder is still marked
                                // finished below.
                                Log.ErrorFormatEx("Failed to index online part of partial cached store folder, skip... [{0}] [Not indexed: {1}]", e, folder.Name, (folder.TotalItems - folder.IndexedItems));
                            }
                        }

                        if (_keepAlive == false)
                        {
                            return;
                        }

                        // The folder's final count is written as finished only after pending
                        // database work has finished. This keeps the persisted progress from
                        // getting ahead of the indexed data.
                        _indexingManager.IndexingDBHandler.WaitForWorkToFinish();
                        // extractedItemsCount covers both the cached and the online passes.
                        _indexingManager.IndexingDBHandler.UpdateStoreProgressIndexingFolder(storeId, folder.Id, extractedItemsCount, finished: true);
                    }
                }
                catch (Exception e)
                {
                    // The folder is not marked finished here, so its stored progress stays
                    // incomplete.
                    Log.ErrorFormatEx("Failed to index store folder items [{0}] [Indexed: {1} of {2}]", e, folder.Name, folder.IndexedItems, folder.TotalItems);
                }
            }

            // Set even when some folders failed; not reached when a stop was requested.
            _indexingManager.IndexingDBHandler.SetPstIndexState(storeId, PstState.IndexFinished);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<string> GetEntryIds(RDOItems items)
        {
            using (var watch = new ODC("GetEntryIds"))
            {
                var entryIds = new List<string>();
                using (var tableComReleaser = ComReleaser.Create(items.MAPITable))
                {
                    // Only the long-term entry id column is read, keeping each row small.
                    tableComReleaser.ComObject.Columns = new [] { OutlookHelper.GetSchema(MAPIPropertyTag.LONGTERM_ENTRYID_FROM_TABLE) };

                    while (true)
                    {
                        // Rows are read 1000 at a time; a null or empty result ends the loop.
                        var rows = (object[]) tableComReleaser.ComObject.GetRows(1000);
                        if ((rows == null) || (rows.Length == 0))
                        {
                            break;
                        }

                        // ReSharper disable once LoopCanBePartlyConvertedToQuery
                        foreach (object[] row in rows)
                        {
                            // Converted to hex so the id can be looked up in indexedItems during
                            // the online pass.
                            var entryId = CommonUtils.BytesToHexString(row[0]);
                            entryIds.Add(entryId);
                        }

                        if (_keepAlive == false)
                        {
                            return null;
                        }

                        // Sleep
                        Thread.Sleep(1000);
                    }
                }

                watch.Successful = true;
                return entryIds;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void IndexFolderItems(string storeId, FolderToIndex indexFolder, ComReleaser<RDOItems> items, List<string> tableEntryIds, HashSet<string> indexedItems, ref int extractedItemsCount, int itemsStartPos, CurrentIndexingProgress currentProgress)
        {
            var indexedItemsArray = new List<IndexingDataItem>(_itemsToExtractAtOneTime);
            int itemsSize = 0;
            var iterationStopWatch = Stopwatch.StartNew();
            int i;
            // Stops at the end of the collection or once extractedItemsCount passes TotalItems;
            // with the count equal to TotalItems, one more item is still taken.
            for (i = itemsStartPos; (i <= items.ComObject.Count) && (extractedItemsCount <= indexFolder.TotalItems); i++)
            {
                // Note: Relevant only for PST and online parts, is it worth the search-time inside indexedItems to use it for regular?
                if ((tableEntryIds != null) && indexedItems.Contains(tableEntryIds[i - 1]))
                {
                    continue;
                }

                try
                {
                    IndexingDataItem indexingDataItem = ExtractIndexingDataByItems(items.ComObject, i);

                    currentProgress.IncrementIndexedCount();
                    extractedItemsCount++;
                    // Recording the id lets the later online pass skip this item.
                    indexedItems.Add(indexingDataItem.EntryId);

                    itemsSize += (indexingDataItem.Body != null) ? indexingDataItem.Body.Length : 0;
                    indexedItemsArray.Add(indexingDataItem);

                    // Pack some extracted items and post to worker thread
                    // ReSharper disable once InvertIf
                    if ((indexedItemsArray.Count == _itemsToExtractAtOneTime) || (itemsSize > 3 * 1000000))
                    {
                        Log.DebugFormat("Index bulk items... [Count: {0}] [Size: {1}]", indexedItemsArray.Count, itemsSize);
                        // The returned wait time is added to the run's wait total so it can be
                        // excluded from active time.
                        int waitTime = _indexingManager.IndexItems(storeId, indexedItemsArray);
                        indexFolder.IndexedItems += indexedItemsArray.Count;
                        currentProgress.AddWaitTime(waitTime);
                        _indexingManager.IndexingDBHandler.UpdateStoreProgressIndexingFolder(storeId, indexFolder.Id, extractedItemsCount);

                        // Check if the file index statistics show that we extracted too much items relative to time. Decrease
                        // if it is so, increase if it is not so. In PST this typically result in a seek operation on the disk
                        // which causes very slow retrieval of one item, and hence a full streaming context-switch. Since Outlook is being slow
                        // we would like to slowdown.
                        _itemsToExtractAtOneTime = ((iterationStopWatch.ElapsedMilliseconds < 60000) ? (_itemsToExtractAtOneTime +((iterationStopWatch.ElapsedMilliseconds < 15000) ? +10 : -10) ) : 10);
                        _itemsToExtractAtOneTime = Math.Min(120, Math.Max(_itemsToExtractAtOneTime, 10));
                        iterationStopWatch = Stopwatch.StartNew();
                        // A fresh list is allocated rather than cleared, so the list already
                        // passed to IndexItems is not modified afterward.
                        indexedItemsArray = new List<IndexingDataItem>(_itemsToExtractAtOneTime);
                        itemsSize = 0;

                        currentProgress.Update();
                        ODC.LogAtomicOperationData("StoreIndex", currentProgress.GetIndexDataStr(), true, (long)currentProgress.TotalProgress.ItemsPerMin);
                        // Overall progress is persisted after every batch so an interrupted run
                        // can resume.
                        _indexingManager.IndexingDBHandler.SetIndexingProgress(IndexingProgressStatus.Indexing, currentProgress.TotalProgress);
                    }
                }
                catch (Exception e)
                {
                    // A failing item is logged and skipped; if extraction threw, it is not
                    // counted.
                    Log.ErrorFormatEx("Exception in iteration over folder items [Folder: {0}]", e, indexFolder.Id);
                }

                // Stopping here leaves the current partial batch unposted and its progress
                // unsaved.
                if (_keepAlive == false)
                {
                    Log.Info("Keep alive false, stop indexing mid process...");
                    return;
                }

                // Passes active time (elapsed minus sleep) and item count; the returned
                // milliseconds are added to the sleep total.
                var sleepTimeMSAfter = IndexingUtils.SlowIndexingSleeper(currentProgress.IndexedItems, (currentProgress.IndexTime - currentProgress.SleepTime));
                currentProgress.AddSleepTime(sleepTimeMSAfter);
            }

            Log.DebugFormat("Indexing folder completed [i: {0} indexedItems: {1} itemsCount: {2} totalItems: {3}]", i, extractedItemsCount, items.ComObject.Count, indexFolder.TotalItems);
            // The final flush runs even with an empty list.
            int waitTimeLast = _indexingManager.IndexItems(storeId, indexedItemsArray);
            indexFolder.IndexedItems += indexedItemsArray.Count;
            currentProgress.AddWaitTime(waitTimeLast);
            _indexingManager.IndexingDBHandler.UpdateStoreProgressIndexingFolder(storeId, indexFolder.Id, extractedItemsCount);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IndexingDataItem ExtractIndexingDataByItems(RDOItems items, int itemIndex)
        {
            RDOMail item = items[itemIndex];
            try
            {
                return _indexingManager.IndexingDataExtractor.GetIndexingDataItem(item, true);
            }
            finally
            {
                // Releasing in finally frees the COM item whether or not extraction throws.
                ComReleaser.Release(item, false);
            }
        }
    }
}
