/*
 * Coordinates indexing of Outlook store items over a Redemption session. The constructor builds
 * the extractor, the queue handler, the optional event and reconciliation handlers, the vacuum
 * handler and the stores handler, passing this manager to most of them so they can reach the
 * shared extractor, database handler and OutlookCache. IndexItems turns a batch into database
 * requests and writes it at once, while single-item index and delete calls go through the queue
 * handler. Construction ends by caching the record key and file size of the indexable stores, and
 * Dispose tears the handlers down again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Components.Indexing.Entities;
using SolvaTra.Outlook.Components.Indexing.Db;
using SolvaTra.Outlook.Common;
using SolvaTra.Common;
using SolvatraRedLib;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Config;

namespace SolvaTra.Outlook.Components.Indexing
{
    internal sealed class IndexingManager : IDisposable
    {
        #region Fields
        static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        private readonly RDOSession _session;
        private readonly IndexingDataExtractor _indexingDataExtractor;
        private readonly IndexingDBHandler _indexingDBHandler;
        private readonly QueuedIndexHandler _queuedIndexHandler;
        private readonly IndexItemsByEventsHandler _indexItemsByEventsHandler;
        private readonly IndexReconciliationHandler _indexReconciliationHandler;
        private readonly IndexingVacuumHandler _indexingVacuumHandler;
        /// <summary>
        /// Lives as long as the manager because it remembers, per store scope, which contacts it
        /// has already emitted.
        /// </summary>
        private readonly IndexingRequestsCreator _indexingRequestsCreator = new IndexingRequestsCreator();
        private readonly StoresIndexingHandler _storesIndexingHandler;

        /// <summary>
        /// Shared with the handlers through the OutlookCache property; InitStoresIds fills
        /// StoresData at the end of construction.
        /// </summary>
        private readonly OutlookCache _outlookCache = new OutlookCache();
        #endregion

        #region Constructors
        /// <summary>
        /// Each handler receives this manager while construction is still running, so fields
        /// assigned below a handler's creation line are still null at that moment and reordering
        /// these steps changes what the handlers can see.
        /// </summary>
        public IndexingManager(
            RDOSession session,
            IndexingDBHandler indexingDbHandler,
            IndexingStartType startType)
        {
            ArgChecker.AssertArgNotNull(session, "session");

            using (ODC odc = new ODC("IndexingManagerCtor"))
            {
                _session = session;
                _indexingDBHandler = indexingDbHandler;

                log.Info("Init indexing data extractor...");
                _indexingDataExtractor = new IndexingDataExtractor(session);

                log.Info("Init queued index items handler...");
                _queuedIndexHandler = new QueuedIndexHandler(_session, this);

                // The handler is created only when this machine setting is not true; otherwise the
                // field stays null for the manager's lifetime, as does the reconciliation handler
                // under the check below.
                if (!ConfigManager.IsSettingTrue(
                    MachineSetting.DisablePeriodicalIndexingHandler,
                    false))
                {
                    log.Info("Init index new items by events handler...");
                    _indexItemsByEventsHandler = new IndexItemsByEventsHandler(_session, this);
                }

                if (!ConfigManager.IsSettingTrue(
                    MachineSetting.DisableIndexReconciliation,
                    false))
                {
                    log.Info("Init index reconciliation handler...");
                    _indexReconciliationHandler = new IndexReconciliationHandler(_session, this);
                }

                log.Info("Init index vacuum handler...");
                _indexingVacuumHandler = new IndexingVacuumHandler(this);

                log.Info("Init stores indexing handler...");
                _storesIndexingHandler = new StoresIndexingHandler(this, _session, startType);
                // The stores handler is started before InitStoresIds runs, so
                // OutlookCache.StoresData is not yet assigned when StartAsync is called.
                _storesIndexingHandler.StartAsync();

                log.Info("Init stores ids...");
                InitStoresIds(session);

                // Reached only if no step above threw; InitStoresIds catches its own errors, so a
                // failing store does not stop this.
                odc.Successful = true;
            }
        }
        #endregion

        #region Properties
        public IndexingDataExtractor IndexingDataExtractor
        {
            get
            {
                return _indexingDataExtractor;
            }
        }

        public IndexingDBHandler IndexingDBHandler
        {
            get
            {
                return _indexingDBHandler;
            }
        }

        public OutlookCache OutlookCache
        {
            get
            {
                return _outlookCache;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// The creator splits the batch into mail, attachment, appointment and contact requests,
        /// and the DB handler's result is returned unchanged. An empty batch returns 0 without
        /// building a request, which also leaves the creator's contact memory untouched.
        /// </summary>
        public int IndexItems(string pstScope, ICollection<IndexingDataItem> indexingDataItems)
        {
            ArgChecker.AssertArgNotNullOrEmpty(pstScope, "pstScope");
            ArgChecker.AssertArgNotNull(indexingDataItems, "indexingDataItems");

            if (indexingDataItems.Count > 0)
            {
                IndexingDbRequests indexingRequest = _indexingRequestsCreator.CreateIndexingRequest(pstScope, indexingDataItems);

                return _indexingDBHandler.InsertIndexData(indexingRequest);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Unlike IndexItems, a single item is handed to the queue handler rather than written
        /// here.
        /// </summary>
        public void IndexItem(IndexMessageRequest request)
        {
            ArgChecker.AssertArgNotNull(request, "request");

            _queuedIndexHandler.QueueIndexItem(request);
        }

        public void DeleteIndexedItem(string pstScope, string entryId)
        {
            ArgChecker.AssertArgNotNullOrEmpty(pstScope, "pstScope");
            ArgChecker.AssertArgNotNullOrEmpty(entryId, "entryId");

            _queuedIndexHandler.QueueDeleteIndexedItem(pstScope, entryId);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Stores that throw are logged and skipped, and stores without a record key are left out;
        /// if reading the store collection itself fails, StoresData is not assigned at all.
        /// </summary>
        private void InitStoresIds(IRDOSession session)
        {
            using (ODC odc = new ODC("InitStoresIds"))
            {
                var storesData = new List<CachedStoreData>();

                try
                {
                    using (var rdoStores = ComReleaser.Create(session.Stores))
                    {
                        // The indexes run from 1 to Count inclusive, so the collection is read
                        // 1-based; each store wrapper is disposed by its using block before the
                        // next index.
                        for (int i = 1; i <= rdoStores.ComObject.Count; ++i)
                        {
                            using (var rdoStore = ComReleaser.Create(rdoStores.ComObject[i]))
                            {
                                try
                                {
                                    if (IndexingUtils.IsIndexableStore(rdoStore.ComObject))
                                    {
                                        log.DebugFormat("Get store id for store... [{0}]", rdoStore.ComObject.EntryID);
                                        string id = rdoStore.ComObject.GetStoreRecordKey();
                                        if (!string.IsNullOrEmpty(id))
                                        {
                                            storesData.Add(new CachedStoreData(id, rdoStore.ComObject.GetStoreFileSize()));
                                        }
                                    }
                                }
                                catch (Exception exc)
                                {
                                    log.Error("Error getting store id for store", exc);
                                }
                            }
                        }

                        // Assigned once after the loop, so the cache never holds a partly built
                        // list; with three stores of which one is not indexable, it gets two
                        // entries.
                        _outlookCache.StoresData = storesData.ToArray();

                        odc.Successful = true;
                    }
                }
                catch (Exception exc)
                {
                    log.Error("Error", exc);
                }
            }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// The stores handler goes first, then the queue, event, reconciliation and vacuum
        /// handlers. The DB handler came from the caller and is not disposed here, and any
        /// exception is logged rather than thrown.
        /// </summary>
        public void Dispose()
        {
            try
            {
                log.Info("Dispose...");

                CommonExtensions.SafeDispose(_storesIndexingHandler);
                CommonExtensions.SafeDispose(_queuedIndexHandler);
                CommonExtensions.SafeDispose(_indexItemsByEventsHandler);
                CommonExtensions.SafeDispose(_indexReconciliationHandler);
                CommonExtensions.SafeDispose(_indexingVacuumHandler);

                log.Info("Disposed.");
            }
            catch (Exception exc)
            {
                log.Error("Exception in dispose", exc);
            }
        }

        #endregion
    }
}
