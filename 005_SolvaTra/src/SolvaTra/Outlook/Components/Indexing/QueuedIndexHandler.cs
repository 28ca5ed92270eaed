using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;

using SolvaTra.Common;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Components.Indexing.Db;
using SolvaTra.Outlook.Components.Indexing.Entities;
using SolvatraRedLib;

namespace SolvaTra.Outlook.Components.Indexing
{
    /// <summary>
    /// Class implements a timer process that works off an index items queue
    /// </summary>
    internal sealed class QueuedIndexHandler : IDisposable
    {
        #region Private data members

        /// <summary>
        /// Both queues are shared between callers and the timer thread; every mutation takes the
        /// list itself as lock.
        /// </summary>
        private readonly List<IndexMessageRequest> queuedIndexItems = new();
        private readonly List<Tuple<string, string>> queuedDeleteIndexItems = new();
        private readonly RDOSession session;
        private readonly IndexingManager indexingManager;

        private readonly Timer queueTimer;
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="QueuedIndexHandler"/> class.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="indexingManager">The indexing manager.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public QueuedIndexHandler(RDOSession session, IndexingManager indexingManager)
        {
            ArgChecker.AssertArgNotNull(session, "session");
            ArgChecker.AssertArgNotNull(indexingManager, "indexingManager");

            this.session = session;
            this.indexingManager = indexingManager;

            Log.Info("Init index queued items timer...");
            // first invocation only after 30 seconds, then every 30 seconds after that
            this.queueTimer = new Timer(this.OnQueueTimerTick, null, TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(30));
        }

        #region Public mehods

        /// <summary>
        /// Queues a message for indexing
        /// </summary>
        /// <param name="request">The request.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void QueueIndexItem(IndexMessageRequest request)
        {
            ArgChecker.AssertArgNotNull(request, "request");

            lock (this.queuedIndexItems)
            {
                this.queuedIndexItems.Add(request);
            }
        }

        /// <summary>
        /// Queues an entry to be deleted from index next time queue is executed
        /// </summary>
        /// <param name="pstScope">The PST identifier</param>
        /// <param name="entryId">Entry ID of message to be deleted</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void QueueDeleteIndexedItem(string pstScope, string entryId)
        {
            ArgChecker.AssertArgNotNullOrEmpty(pstScope, "pstScope");
            ArgChecker.AssertArgNotNullOrEmpty(entryId, "entryId");

            lock (this.queuedDeleteIndexItems)
            {
                this.queuedDeleteIndexItems.Add(Tuple.Create(pstScope, entryId));
            }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            this.queueTimer.Dispose();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Called when queue timer ticks.
        /// </summary>
        /// <param name="state">The state.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnQueueTimerTick(object state)
        {
            using var ndc = NDC.Push("OnQueueTimerTick");
            using var odc = new ODC("OnQueueTimerTick");
            try
            {
                // Count is read without the lock; an item added just after this check is simply
                // handled on the next tick.
                if (this.queuedIndexItems.Count <= 0 && this.queuedDeleteIndexItems.Count <= 0)
                {
                    odc.Cancel();
                    return;
                }

                // Deletes run before indexing, so that a delete queued during this tick by the
                // index pass below is processed next tick, not lost.
                var deleteResult = this.DeleteQueuedIndexItems();
                var indexResult = this.IndexQueuedIndexItems();

                odc.AddOperationData(deleteResult);
                odc.AddOperationData(indexResult);

                odc.Successful = true;
            }
            catch (Exception ex)
            {
                Log.Error("Exception in queue timer tick", ex);
            }
        }

        /// <summary>
        /// Deletes all queued index items from the search index
        /// </summary>
        /// <returns>The number of deleted entries</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int DeleteQueuedIndexItems()
        {
            try
            {
                if (this.queuedDeleteIndexItems.Count > 0)
                {
                    Tuple<string, string>[] items;

                    // Take copy of the queue
                    lock (this.queuedDeleteIndexItems)
                    {
                        // Copy and clear happen under one lock so items added meanwhile are kept
                        // for the next tick instead of being dropped.
                        items = this.queuedDeleteIndexItems.ToArray();
                        this.queuedDeleteIndexItems.Clear();
                    }

                    // If this throws, the copied items are already removed from the queue and are
                    // not retried; the method then reports 0.
                    this.DeleteQueuedIndexItems(items);
                    return items.Length;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception in delete ququed index items", ex);
            }

            return 0;
        }

        /// <summary>
        /// Deletes all queued index items from the search index
        /// </summary>
        /// <param name="deleteQueue">Items to delete from search index</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DeleteQueuedIndexItems(IEnumerable<Tuple<string, string>> deleteQueue)
        {
            // Run grouped by index
            var indexQueueGrouped = deleteQueue.GroupBy(row => row.Item1, row => row.Item2)
                .Select(g => new { PstScope = g.Key, Items = g });

            foreach (var group in indexQueueGrouped)
            {
                var indexData = new List<string>();
                foreach (var item in group.Items)
                {
                    indexData.Add(item);
                }

                Log.DebugFormat("Delete queued index items... [Scope: {0}] [Count: {1}]", group.PstScope, indexData.Count());

                // Delete entries from index
                indexingManager.IndexingDBHandler.DeleteIndexedItem(group.PstScope, indexData);
            }
        }

        /// <summary>
        /// Indexes all queued index items into the search index
        /// </summary>
        /// <returns>The number of indexed entries</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int IndexQueuedIndexItems()
        {
            try
            {
                if (this.queuedIndexItems.Count > 0)
                {
                    // take copy of the queue
                    IndexMessageRequest[] items;
                    lock (this.queuedIndexItems)
                    {
                        items = this.queuedIndexItems.ToArray();
                        this.queuedIndexItems.Clear();
                    }

                    this.IndexQueuedIndexItems(items);
                    return items.Length;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception in index ququed items", ex);
            }

            return 0;
        }

        /// <summary>
        /// Indexes all queued index items into the search index
        /// </summary>
        /// <param name="queuedItems">Messages to index</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void IndexQueuedIndexItems(IEnumerable<IndexMessageRequest> queuedItems)
        {
            // Run grouped by index
            var indexQueueGrouped = queuedItems.GroupBy(row => row.PstScope)
                .Select(g => new { PstScope = g.Key, Items = g });

            var indexedItems = 0;
            var sleptMs = 0L;
            var sw = Stopwatch.StartNew();
            foreach (var group in indexQueueGrouped)
            {
                var indexData = new List<IndexingDataItem>();
                foreach (var item in group.Items)
                {
                    // A null result means the message is gone or is a named view, so nothing is
                    // indexed for it.
                    if (item.Type == IndexMessageRequestType.Index)
                    {
                        // Only add to index if item has not been deleted in the mean time
                        var newData = this.GetQueuedIndexItemsIndexData(group.PstScope, item.NewEntryId, true);
                        if (newData != null)
                        {
                            indexData.Add(newData);
                        }
                    }
                    else if ((item.Type == IndexMessageRequestType.Update) && (item.OldEntryId != null))
                    {
                        Log.DebugFormat("Update index data... [{0}] [{1}]", item.NewEntryId.GetHashCode(), item.OldEntryId.GetHashCode());
                        indexingManager.IndexingDBHandler.UpdateIndexData(item.PstScope, item.NewEntryId, item.OldEntryId);
                    }
                    else
                    {
                        // Try quickly finding data for item in index, this happens for scenarios where 
                        // search store is changed directly in outlook and not via sync. Updating the index
                        // in this scenario would be much more work than simple deleting and adding items again,
                        // since we would have to match entry ids somehow.
                        var newData = this.GetQueuedIndexItemsIndexData(group.PstScope, item.NewEntryId, false);
                        if (newData != null)
                        {
                            var foundEntryId = indexingManager.IndexingDBHandler.FindIndexData(item.PstScope, IndexItemType.Mail,
                                newData.Subject, newData.ConverationIndex);

                            if (foundEntryId != null)
                            {
                                if (item.Type == IndexMessageRequestType.Delete)
                                {
                                    Log.DebugFormat("Queue entry id for deletion... [{0}]", foundEntryId.GetHashCode());
                                    // Found entries are re-queued for deletion, not deleted here,
                                    // so they are removed on a later tick.
                                    this.QueueDeleteIndexedItem(item.PstScope, foundEntryId);
                                }
                                else if (item.Type == IndexMessageRequestType.Update)
                                {
                                    Log.DebugFormat("Update index data (online)... [{0}] [{1}]", newData.EntryId, foundEntryId.GetHashCode());
                                    indexingManager.IndexingDBHandler.UpdateIndexData(item.PstScope, newData.EntryId, foundEntryId);
                                }
                            }
                            else if (item.Type == IndexMessageRequestType.Update)
                            {
                                // This is needed when e.g. moving mails between multiple exchange accounts.
                                // We'll just index the item at its new location and thus get an index client id for the item
                                // and let the delete events clean up the previous client id after a while
                                Log.InfoFormat("Failed to find old entry id for index update, index new item instead...");
                                // The full data is fetched again because the first call was a
                                // light one; it can return null, which is then added to the batch
                                // as is.
                                newData = this.GetQueuedIndexItemsIndexData(group.PstScope, item.NewEntryId, true);
                                indexData.Add(newData);
                            }
                        }
                    }

                    // Throttle processing to keep the load low
                    indexedItems++;
                    // Sleep time is subtracted so the helper gets only the real work time, e.g.
                    // 5000 ms elapsed with 3000 ms slept passes 2000 ms.
                    sleptMs += IndexingUtils.SlowIndexingSleeper(indexedItems, sw.ElapsedMilliseconds - sleptMs);
                }

                Log.DebugFormat("Index queued items... [Scope: {0}] [Count: {1}]", group.PstScope, indexData.Count());

                // Update index
                indexingManager.IndexItems(group.PstScope, indexData);
            }
        }

        /// <summary>
        /// Gets the index data of an index message queue.
        /// </summary>
        /// <param name="xalDbName">Xal database name</param>
        /// <param name="entryId">Entry id of message</param>
        /// <param name="full">if set to <c>true</c> [full].</param>
        /// <returns>
        /// Indexing data
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private IndexingDataItem GetQueuedIndexItemsIndexData(string xalDbName, string entryId, bool full)
        {
            try
            {
                Log.DebugFormat("Collect index item data... [Scope: {0}] [Id: {1}] [full: {2}]", xalDbName, entryId.GetHashCode(), full);
                // The message is looked up across all stores by entry id only; xalDbName serves
                // logging here.
                using var rdoMail = ComReleaser.Create(this.session.GetMessageFromID(entryId));
                // Named views are not indexed and yield null like a missing message.
                if (!rdoMail.ComObject.IsNamedView())
                {
                    return this.indexingManager.IndexingDataExtractor.GetIndexingDataItem(rdoMail.ComObject, full);
                }
            }
            catch (COMException ex)
            {
                // Connection and not-found errors are expected during sync and are logged as
                // warnings; any other COM error is logged as an error. All give null.
                if ((uint)ex.ErrorCode == 0x80040115)
                {
                    Log.Warn("Failed to collect index item data, no connection to exchange, skip", ex);
                }
                else if ((uint)ex.ErrorCode == 0x8004010F || ex.Message.Contains("MAPI_E_NOT_FOUND"))
                {
                    Log.Warn("Failed to collect index item data, message not found, skip", ex);
                }
                else
                {
                    Log.Error("Failed to collect index item data, skip", ex);
                }
            }

            return null;
        }

        #endregion
    }
}
