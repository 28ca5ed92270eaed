using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

using SolvaTra.Common;
using SolvaTra.Common.Config;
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
    /// Class implements a timer process that reconciles the search index for missing or obsolete entries
    /// </summary>
    internal sealed class IndexReconciliationHandler : IDisposable
    {
        #region Private data members

        /// <summary>
        /// Unicode property tag of the message class
        /// </summary>
        private const int PropTagMessageClass = 0x001A001F;

        /// <summary>
        /// Minimum time between non-forced reconciliations
        /// </summary>
        private readonly TimeSpan reconciliationIntervalRule = TimeSpan.FromHours(6);

        /// <summary>
        /// Maximum time between forced reconciliations
        /// </summary>
        private readonly TimeSpan reconciliationIntervalForced = TimeSpan.FromDays(5);

        /// <summary>
        /// Only the record key column is read from each folder table, so row[0] below is always the
        /// record key bytes.
        /// </summary>
        private static readonly string[] messageRecordProperties = { OutlookHelper.GetSchema(MAPIPropertyTag.LONGTERM_ENTRYID_FROM_TABLE) };
        private readonly RDOSession session;
        private readonly IndexingManager indexingManager;

        /// <summary>
        /// Set once in the constructor and read by every tick; when true the regular six hour
        /// reconcile never runs and only the forced full pass does.
        /// </summary>
        private readonly bool isExchangeOnlineStore;
        private readonly Timer onReconcileTimer;
        /// <summary>
        /// Cleared by Dispose so a tick already in progress stops between stores or between table
        /// pages instead of running to the end.
        /// </summary>
        private bool isRunning = true;

        /// <summary>
        /// Held while a tick runs so a later tick does not start a second reconcile alongside it.
        /// </summary>
        private readonly object tickLock = new object();
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="IndexReconciliationHandler"/> class.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="indexingManager">The indexing manager.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IndexReconciliationHandler(RDOSession session, IndexingManager indexingManager)
        {
            ArgChecker.AssertArgNotNull(session, "session");
            ArgChecker.AssertArgNotNull(indexingManager, "indexingManager");

            this.session = session;
            this.indexingManager = indexingManager;

            // The default store is only inspected when the setting is on, so with the setting off
            // isExchangeOnlineStore stays false and the regular reconcile stays active.
            if (ConfigManager.IsSettingTrue(SettingName.EnableExchangeOnlineSearchIndex, false))
            {
                // Each COM object is wrapped so it is released on scope exit; the store collection
                // and the default store are released separately.
                using var stores = ComReleaser.Create(session.Stores);
                using var store = ComReleaser.Create(stores.ComObject.DefaultStore);
                this.isExchangeOnlineStore = store.ComObject.IsExchangeOnlineStore();
            }

            // Initialize reconcile timer. The first invocation will check if its time to actually
            // execute reconciliation
            this.onReconcileTimer = new Timer(this.OnReconcileTimerTick, null,
                TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(30));
        }

        #region IDisposable

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            // Set before disposing the timer, because Timer.Dispose does not wait for a running
            // callback and that callback checks this flag to bail out.
            this.isRunning = false;
            this.onReconcileTimer.Dispose();
        }

        #endregion

        /// <summary>
        /// Called when reconcile timer ticks.
        /// </summary>
        /// <param name="state">The state.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnReconcileTimerTick(object state)
        {
            // The ODC is cancelled for the skip paths so that only real reconcile runs are
            // recorded as operations.
            using var ndc = NDC.Push("IndexReconciliation");
            using var odc = new ODC("IndexReconciliation");
            if (!Monitor.TryEnter(this.tickLock))
            {
                odc.Cancel();
                return;
            }

            try
            {
                Log.Info("Start index reconciliation iteration tick, check last run and indexing status...");

                // check time of last run
                var fullReconcile = this.ShouldRunReconcile(out var localReconcile);
                // A full pass is due every five days regardless of store type, so Exchange Online
                // users still get reconciled then even though the local pass is off for them.
                if (!(fullReconcile || localReconcile))
                {
                    odc.Cancel();
                    Log.Info("Too early, skip.");
                    return;
                }

                // ignore reconcile if not connected
                if (IndexingUtils.GetPartialCachedModeMonths(this.session, null) > 0 && !IndexingUtils.IsConnected(this.session))
                {
                    Log.Warn("Not connected to server, skip.");
                    return;
                }

                // check if indexing is finished yet
                if (IndexingDBHandler.GetIndexingProgress().Status != IndexingProgressStatus.Finished)
                {
                    odc.Cancel();
                    Log.Info("Indexing not finished, skip.");
                    return;
                }

                Log.InfoFormat("Get indexable folders... [AllStores: {0}]", fullReconcile);
                // With fullReconcile false only part of the stores are returned; each tuple holds
                // the store scope, its folders and whether it is an Exchange store.
                var foldersToIndex = IndexingUtils.GetIndexableFolders(this.session, fullReconcile, out var folderCount);

                foreach (var storeFolders in foldersToIndex)
                {
                    // A store with no folders is skipped, because matching against nothing would
                    // schedule every indexed entry of that store for deletion.
                    if (storeFolders.Item2.Count <= 0)
                    {
                        Log.WarnFormat("Ignore store reconciliation as no folders were found in the store [{0}] [Exchange: {1}]",
                            storeFolders.Item1, storeFolders.Item3);
                        continue;
                    }

                    Log.InfoFormat("Process store folders... [PST: {0}] [Exchange: {1}] [Count: {2}]",
                        storeFolders.Item1, storeFolders.Item3, storeFolders.Item2.Count);
                    
                    this.ReconcileIndexEntriesForStore(storeFolders.Item1, storeFolders.Item3, storeFolders.Item2);

                    // Checked after each store so Dispose also stops the loop before the ten
                    // second pause.
                    if (!this.isRunning)
                        return;

                    // Sleep a little between processing stores
                    Thread.Sleep(10000);
                }

                Log.Info("Done.");
                
                // Store last run time in settings
                ConfigManager.SetSetting(SettingName.LastReconciliation, DateTime.UtcNow.ToString());
                if (fullReconcile)
                    ConfigManager.SetSetting(SettingName.LastFullReconciliation, DateTime.UtcNow.ToString());

                odc.Successful = true;
            }
            catch (Exception ex)
            {
                Log.Error("Exception in index reconciliation", ex);
            }
            finally
            {
                Monitor.Exit(this.tickLock);
            }
        }

        /// <summary>
        /// Checks if the reconcile job should run
        /// </summary>
        /// <param name="localReconcile">Indicates whether the regular reconcile is due</param>
        /// <returns>Indicates whether reconcile should be done in all stores</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ShouldRunReconcile(out bool localReconcile)
        {
            // Missing settings default to DateTime.MinValue, so on the first run both checks are
            // true and a full reconcile starts at the first tick after ten minutes.
            localReconcile = !isExchangeOnlineStore &&
                (ConfigManager.GetDateTime(SettingName.LastReconciliation, DateTime.MinValue) < DateTime.UtcNow - reconciliationIntervalRule);

            return ConfigManager.GetDateTime(SettingName.LastFullReconciliation, DateTime.MinValue) < DateTime.UtcNow - reconciliationIntervalForced;
        }

        /// <summary>
        /// Matches and deletes entries in the indexing data for a store
        /// </summary>
        /// <param name="pstScope">The identifier of the store</param>
        /// <param name="isExchangeStore">Indicates whether this is an exchange store</param>
        /// <param name="foldersToIndex">Store folders the reconcile poccess will match entries in the index against</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReconcileIndexEntriesForStore(string pstScope, bool isExchangeStore, IEnumerable<FolderToIndex> foldersToIndex)
        {
            using var odc = new ODC("StoreReconciliation", isExchangeStore);

            odc.AddOperationData(pstScope);
            // Entry ids found in folders but not in the index; after matching, indexedEntryIds
            // holds only the leftovers.
            var itemsToIndex = new List<string>();

            Log.InfoFormat("Get indexed entry ids for the store... [{0}]", pstScope);
            // The returned set is mutated by MatchFoldersItemsToIndexedItems: every entry found in
            // a folder is removed, so what remains is deleted below.
            var indexedEntryIds = IndexingDbQueryHelper.GetIndexedEntryIdsForStore(pstScope);
            Thread.Sleep(3000); // try avoid running into "index disk I/O failure"

            Log.InfoFormat("Match folders items to indexed items... [IndexedItems: {0}]", indexedEntryIds.Count);
            this.MatchFoldersItemsToIndexedItems(foldersToIndex, itemsToIndex, indexedEntryIds);

            // A match cut short by Dispose is partial, so nothing is indexed or deleted from it.
            if (!this.isRunning)
                return;

            Log.InfoFormat("Index missing and delete leftovers... [Pst: {0}] [Index: {1}] [Delete: {2}]",
                pstScope, itemsToIndex.Count, indexedEntryIds.Count);

            foreach (var entryId in itemsToIndex)
            {
                // Missing items go through the indexing manager, not straight to the database; the
                // manager may process them later.
                indexingManager.IndexItem(new IndexMessageRequest(pstScope, entryId));
            }

            foreach (var entryId in indexedEntryIds)
            {
                indexingManager.DeleteIndexedItem(pstScope, entryId);
            }

            odc.Successful = true;
        }

        /// <summary>
        /// Matches current items in folders against the index entry IDs from the index. All entry IDs that are not returned 
        /// by the folders query, have been deleted from the store directly. They are matched against all currently indexed
        /// items and removed from the index.
        /// </summary>
        /// <param name="foldersToIndex">Folders to crawl items from</param>
        /// <param name="itemsToIndex">List of items which should be, but are'nt in the index db</param>
        /// <param name="indexedEntryIds">A set containing entry ids of all indexed items in the pst</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MatchFoldersItemsToIndexedItems(IEnumerable<FolderToIndex> foldersToIndex,
            List<string> itemsToIndex, HashSet<string> indexedEntryIds)
        {
            foreach (var folder in foldersToIndex)
            {
                Log.DebugFormat("Iterate folder... [ItemsToIndex: {0}] [IndexedItems: {1}]", itemsToIndex.Count, indexedEntryIds.Count);

                using var _ = ComReleaser.Create(folder.RdoOnlineFolder);
                using var __ = ComReleaser.Create(folder.RdoFolder);
                // The online folder is preferred when present, so cached mode stores are compared
                // against the server contents rather than the local copy.
                using var table = GetItemsOfAllDataTypes(folder.RdoOnlineFolder ?? folder.RdoFolder);

                while (true)
                {
                    // Rows are fetched in pages of 1000 with a one second pause between pages to
                    // keep the MAPI load low; a null or empty page ends the folder.
                    var records = (object[])table.ComObject.GetRows(1000);
                    if (records == null || records.Length == 0)
                    {
                        break;
                    }

                    foreach (object[] row in records)
                    {
                        var entryId = CommonUtils.BytesToHexString(row[0]);
                        // Remove both tests and consumes the match: an id that was indexed leaves
                        // the set, one that was not is queued for indexing. Empty record keys are
                        // ignored.
                        if (!entryId.IsNullOrEmpty() && !indexedEntryIds.Remove(entryId))
                        {
                            itemsToIndex.Add(entryId);
                        }
                    }

                    // Leaving mid-folder still releases the table and folder through the using
                    // declarations; the caller sees isRunning cleared and drops the partial match.
                    if (!this.isRunning)
                        return;

                    Thread.Sleep(1000);
                }

                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Returns a table with all items of supported data types
        /// </summary>
        /// <param name="folder">The folder to get the items table from</param>
        /// <returns>A MAPI table of all item entries for the given data types</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ComReleaser<MAPITable> GetItemsOfAllDataTypes(RDOFolder folder)
        {
            // Run query on items table for each message class type (o.w. the DNP would return way too many results)
            using var items = ComReleaser.Create(folder.Items);
            // Column set and restriction are applied to the same table object, which is returned
            // afterwards, so the caller sees only record keys of matching items.
            var table = items.ComObject.MAPITable;
            table.Columns = messageRecordProperties;
            using var containerFilter = ComReleaser.Create(table.Filter);
            using var restriction = ComReleaser.Create((RestrictionOr)containerFilter.ComObject.SetKind(RestrictionKind.RES_OR));
            using var containerContent1 = ComReleaser.Create((RestrictionContent)restriction.ComObject.Add(RestrictionKind.RES_CONTENT));
            // Prefix matching on the message class also takes subclasses, for example
            // IPM.Note.SMIME or IPM.Appointment.Occurrence.
            containerContent1.ComObject.ulFuzzyLevel = ContentFuzzyLevel.FL_PREFIX;
            containerContent1.ComObject.ulPropTag = PropTagMessageClass;
            containerContent1.ComObject.lpProp = "IPM.Note";
            using var containerContent2 = ComReleaser.Create((RestrictionContent)restriction.ComObject.Add(RestrictionKind.RES_CONTENT));
            containerContent2.ComObject.ulFuzzyLevel = ContentFuzzyLevel.FL_PREFIX;
            containerContent2.ComObject.ulPropTag = PropTagMessageClass;
            containerContent2.ComObject.lpProp = "IPM.Appointment";

            // It is important to put this as the last statement before returning or any exception will return a 
            // MAPITable result with wrong column set
            containerFilter.ComObject.Restrict();

            // It is important to return a super MAPITable object (table) after the restriction has been applied
            // Only return the releaser object and not the actual COM object
            return ComReleaser.Create(table);
        }
    }
}
