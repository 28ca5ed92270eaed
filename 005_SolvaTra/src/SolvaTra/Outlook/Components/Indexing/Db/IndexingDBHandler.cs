/*
 * Stores and reads Outlook indexing state in SQLite: per-store index state, per-folder progress,
 * overall progress and the full-text index rows for each item. Reads are static and run on the
 * caller's thread with a handler borrowed from a pool, while most writes are queued onto one
 * dedicated DB thread so they run one at a time in queue order. Store and folder state lives in
 * one shared store database; index rows live in separate databases keyed by store scope and item
 * type. New index rows get a descending numeric id built from the item's display time, so
 * ascending id order lists newest items first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using SolvaTra.Common;
using SolvaTra.Common.DbHandler;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Components.Indexing.Entities;

namespace SolvaTra.Outlook.Components.Indexing.Db
{
    /// <summary>
    /// Each instance owns one DB thread; reads do not go through it, so they see only the writes
    /// that thread has already executed. Call WaitForWorkToFinish before reading back data that was
    /// just written, and Dispose to stop the thread.
    /// </summary>
    public sealed class IndexingDBHandler : IDisposable
    {
        /// <summary>
        /// Shared pool for the single store-state database, which holds Indexing_Psts,
        /// Indexing_Folders and Indexing_Progress; every method uses a handler inside a using block
        /// so it is returned after each call.
        /// </summary>
        private static readonly SqliteDbHandlersPool<SolvatraPstsDb> PSTs_Db_Pool = new SqliteDbHandlersPool<SolvatraPstsDb>(() => new SolvatraPstsDb(true, true), 3);
        /// <summary>
        /// Pool keyed by two values; every caller passes the store scope and the item type name, so
        /// each scope and type pair gets its own index database.
        /// </summary>
        private static readonly SqliteDbHandlersMultiPool<SolvatraIdxDb> Idx_Db_Pool = new SqliteDbHandlersMultiPool<SolvatraIdxDb>((key1, key2) => new SolvatraIdxDb(key1, key2, true, true), 2);

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly SolvaTraSingleThread _dbThread;
        /// <summary>
        /// Static and shared by every instance; it supplies the random digits that GetSortedId adds
        /// to ids.
        /// </summary>
        private static readonly Random IndexerRandom = new Random();

        public IndexingDBHandler(int queueSize)
        {
            // The thread is started here and not in a separate call, so queued writes can be
            // accepted as soon as the constructor returns.
            _dbThread = new SolvaTraSingleThread("DBT", queueSize);
            _dbThread.Start();
        }

        /// <summary>
        /// With no state filter every known store scope is returned; with a filter only rows whose
        /// IndexState equals that enum's integer value are returned.
        /// </summary>
        public static List<string> GetPsts(PstState? onlyState = null)
        {
            using (var pooledHandler = PSTs_Db_Pool.GetHandler())
            {
                var parameters = new Dictionary<string, object>();
                string queryText = "SELECT PstScope FROM Indexing_Psts";
                if (onlyState != null)
                {
                    // The state is passed as a parameter and not formatted into the SQL text.
                    queryText += " WHERE IndexState = @state";
                    parameters.Add("@state", (int)onlyState.Value);
                }
                using (var dataTable = pooledHandler.DbHandler.Select(queryText, parameters))
                {
                    var pstScopes = new List<string>();
                    foreach (var row in dataTable.Rows)
                    {
                        pstScopes.Add((string)((DataRow)row)["PstScope"]);
                    }
                    return pstScopes;
                }
            }
        }

        /// <summary>
        /// Falls back to a fresh CollectingData progress when the table has no rows or reading
        /// fails, for example when a column is missing or has an unexpected type, so callers always
        /// get an object back.
        /// </summary>
        public static IndexingProgress GetIndexingProgress()
        {
            using (var pooledHandler = PSTs_Db_Pool.GetHandler())
            {
                try
                {
                    var queryText = "SELECT Status, TotalItems, IndexedItems, ItemsPerSec, Guid, TotalTime, SleepTime, WaitTime FROM Indexing_Progress";
                    var dataTable = pooledHandler.DbHandler.Select(queryText, null);
                    if (dataTable != null && dataTable.Rows.Count > 0)
                    {
                        // Only the first row is read; SetIndexingProgress always writes with Id 1.
                        var row = dataTable.Rows[0];
                        // An unknown stored status value is mapped to CollectingData by the
                        // EnumHelper fallback.
                        var indexingProgress = new IndexingProgress(EnumHelper.Convert<IndexingProgressStatus>(Convert.ToInt32(row["Status"]), IndexingProgressStatus.CollectingData))
                        {
                            TotalItems = (int)row["TotalItems"],
                            IndexedItems = (int)row["IndexedItems"],
                            ItemsPerSec = (double)row["ItemsPerSec"],
                            Guid = row.IsNull("Guid") ? null : (string)row["Guid"],
                            TotalTime = (int)row["TotalTime"],
                            SleepTime = (int)row["SleepTime"],
                            WaitTime = (int)row["WaitTime"]
                        };
                        return indexingProgress;
                    }
                }
                catch (Exception ex)
                {
                    _log.Warn("exception, might be because version update", ex);
                }
                return new IndexingProgress(IndexingProgressStatus.CollectingData);
            }
        }

        /// <summary>
        /// Queued on the DB thread, so the caller does not wait, and a following
        /// GetIndexingProgress may still return the previous values.
        /// </summary>
        public void SetIndexingProgress(IndexingProgressStatus status, IndexingProgress indexingProgress)
        {
            _dbThread.InvokeAsync(() =>
            {
                using (var pooledHandler = PSTs_Db_Pool.GetHandler())
                {
                    var parameters = new Dictionary<string, object>()
                    {
                        {"@status", (int) status},
                        {"@totalItems", indexingProgress.TotalItems},
                        {"@indexedItems", indexingProgress.IndexedItems},
                        {"@itemsPerSec", indexingProgress.ItemsPerSec},
                        {"@guid", indexingProgress.Guid},
                        {"@totalTime", indexingProgress.TotalTime},
                        {"@sleepTime", indexingProgress.SleepTime},
                        {"@waitTime", indexingProgress.WaitTime}
                    };
                    // INSERT OR REPLACE with the fixed Id 1 makes each call overwrite one progress
                    // record rather than add history.
                    pooledHandler.DbHandler.NonQuery("INSERT OR REPLACE INTO Indexing_Progress (Id, Status, TotalItems, IndexedItems, ItemsPerSec, Guid, TotalTime, SleepTime, WaitTime) VALUES (1, @status, @totalItems, @indexedItems, @itemsPerSec, @guid, @totalTime, @sleepTime, @waitTime)", parameters);
                }
            });
        }

        /// <summary>
        /// Removes both the folder progress and the store row for the scope, so a later GetPstState
        /// returns the IndexStarted default for it.
        /// </summary>
        public void RemoveStoreIndexState(string pstScope)
        {
            _dbThread.InvokeAsync(() =>
            {
                var parameters = new Dictionary<string, object>()
                {
                    {"@pstScope", pstScope}
                };
                using (var pooledHandler = PSTs_Db_Pool.GetHandler())
                {
                    // Folder rows are deleted in the same command text, before the store row.
                    pooledHandler.DbHandler.NonQuery("delete from Indexing_Folders where PstScope = @pstScope; delete from Indexing_Psts where PstScope = @pstScope;", parameters);
                }
            });
        }

        /// <summary>
        /// The argument check runs on the caller's thread before queuing, so a null or empty scope
        /// throws to the caller instead of failing on the DB thread.
        /// </summary>
        public void InsertPst(string pstScope, PstState state = PstState.IndexStarted)
        {
            ArgChecker.AssertArgNotNullOrEmpty(pstScope, "pstScope");

            _dbThread.InvokeAsync(() =>
            {
                using (var pooledHandler = PSTs_Db_Pool.GetHandler())
                {
                    var parameters = new Dictionary<string, object>()
                    {
                        {"@pstScope", pstScope},
                        {"@state", (int) state},
                        {"@lastQueueTime", DateTime.UtcNow.AddHours(-12)}
                    };
                    // INSERT OR IGNORE leaves an existing row, with its state and queue time,
                    // unchanged.
                    pooledHandler.DbHandler.NonQuery("INSERT OR IGNORE INTO Indexing_Psts (PstScope, IndexState, LastQueueTime) VALUES (@pstScope, @state, @lastQueueTime)", parameters);
                }
            });
        }

        /// <summary>
        /// Returns IndexStarted when the scope has no row, when the stored value does not come back
        /// boxed as a byte, or when EnumHelper cannot map the number.
        /// </summary>
        public static PstState GetPstState(string pstScope)
        {
            using (var pooledHandler = PSTs_Db_Pool.GetHandler())
            {
                var parameters = new Dictionary<string, object>() { { "@pstScope", pstScope } };
                var scalar = pooledHandler.DbHandler.Scalar("SELECT IndexState FROM Indexing_Psts WHERE PstScope = @pstScope", parameters);
                if (scalar != null && scalar is byte)
                {
                    return EnumHelper.Convert<PstState>(Convert.ToInt32(scalar), PstState.IndexStarted);
                }
                return PstState.IndexStarted;
            }
        }

        /// <summary>
        /// Records how many items of one folder have been indexed and whether it is finished; the
        /// row is replaced on each call, so the count is an absolute value and not an increment.
        /// </summary>
        public void UpdateStoreProgressIndexingFolder(string pstScope, string folderId, int indexedItems, bool finished = false)
        {
            _dbThread.InvokeAsync(() =>
            {
                using (var pooledHandler = PSTs_Db_Pool.GetHandler())
                {
                    var dictionary = new Dictionary<string, object>()
                    {
                        {"@pstScope", pstScope},
                        {"@folderId", folderId},
                        {"@indexedItems", indexedItems},
                        {"@finished", finished}
                    };
                    pooledHandler.DbHandler.NonQuery("INSERT OR REPLACE INTO Indexing_Folders (PstScope, FolderId, IndexedItems, Finished) VALUES (@pstScope, @folderId, @indexedItems, @finished)", dictionary);
                }
            });
        }

        /// <summary>
        /// Returns one FolderToIndex per stored folder of the scope, and an empty list when there
        /// are none.
        /// </summary>
        internal static List<FolderToIndex> GetStoreProgressIndexingFolders(string pstScope)
        {
            using (var pooledHandler = PSTs_Db_Pool.GetHandler())
            {
                var dictionary = new Dictionary<string, object>()
                {
                    { "@pstScope", pstScope}
                };
                var dataTable = pooledHandler.DbHandler.Select("SELECT FolderId, IndexedItems, Finished FROM Indexing_Folders WHERE PstScope = @pstScope", dictionary);
                var foldersDataList = new List<FolderToIndex>();
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    foreach (DataRow dataRow in dataTable.Rows)
                    {
                        var folderData = new FolderToIndex((string)dataRow["FolderId"], (int)dataRow["IndexedItems"], (bool)dataRow["Finished"]);
                        foldersDataList.Add(folderData);
                    }
                }
                return foldersDataList;
            }
        }

        /// <summary>
        /// Returns a pair of folder count and item count over all folder rows of the scope,
        /// finished or not; two rows with 10 and 5 indexed items give (2, 15), and no rows give (0,
        /// 0).
        /// </summary>
        public static Tuple<int, int> GetStoreIndexedCount(string pstScope)
        {
            using (var pooledHandler = PSTs_Db_Pool.GetHandler())
            {
                var dictionary = new Dictionary<string, object>()
                {
                    { "@pstScope", pstScope}
                };
                var dataTable = pooledHandler.DbHandler.Select("SELECT FolderId, IndexedItems, Finished FROM Indexing_Folders WHERE PstScope = @pstScope", dictionary);
                int totalItemsIndexed = 0;
                int totalFoldersIndexed = 0;
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    foreach (DataRow dataRow in dataTable.Rows)
                    {
                        ++totalFoldersIndexed;
                        totalItemsIndexed += (int)dataRow["IndexedItems"];
                    }
                }
                return Tuple.Create<int, int>(totalFoldersIndexed, totalItemsIndexed);
            }
        }

        /// <summary>
        /// Behaves like an upsert: update the state, and when no row matched, create the store row
        /// with this state.
        /// </summary>
        public void SetPstIndexState(string pstScope, PstState pstState)
        {
            _dbThread.InvokeAsync(() =>
            {
                using (var pooledHandler = PSTs_Db_Pool.GetHandler())
                {
                    var parameters = new Dictionary<string, object>()
                    {
                        {"@pstScope", pstScope},
                        {"@state", (int) pstState}
                    };
                    var rowsAffected = pooledHandler.DbHandler.NonQuery("UPDATE Indexing_Psts SET IndexState = @state WHERE PstScope = @pstScope", parameters);
                    if (rowsAffected == 0)
                    {
                        // InsertPst queues one more action on the DB thread; its INSERT OR IGNORE
                        // keeps an existing row unchanged if one was added in between.
                        this.InsertPst(pstScope, pstState);
                    }
                }
            });
        }

        /// <summary>
        /// Returns null when the scope has no row or the stored value does not come back as a
        /// DateTime.
        /// </summary>
        public static DateTime? GetLastQueueTime(string pstsScope)
        {
            using (var pooledHandler = PSTs_Db_Pool.GetHandler())
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>()
                {
                    {"@scope", pstsScope}
                };
                var scalar = pooledHandler.DbHandler.Scalar("SELECT LastQueueTime FROM Indexing_Psts WHERE PstScope = @scope", parameters);
                if (scalar != null && scalar is DateTime)
                {
                    return (DateTime?)scalar;
                }
            }
            return null;
        }

        /// <summary>
        /// Only updates an existing store row; for an unknown scope nothing is written, unlike
        /// SetPstIndexState.
        /// </summary>
        public void UpdateLastQueueTime(string pstsScope, DateTime lastModificationTime)
        {
            _dbThread.InvokeAsync(() =>
            {
                using (var pooledHandler = PSTs_Db_Pool.GetHandler())
                {
                    Dictionary<string, object> parameters = new Dictionary<string, object>()
                    {
                        {"@pstScope", pstsScope},
                        {"@time", lastModificationTime}
                    };
                    pooledHandler.DbHandler.NonQuery("UPDATE Indexing_Psts SET LastQueueTime = @time WHERE PstScope = @pstScope", parameters);
                }
            });
        }

        /// <summary>
        /// Runs on the caller's thread with the index database for this scope and type, and returns
        /// an ItemId only when exactly one row matches both subject and conversation index; zero or
        /// several matches are logged and give null.
        /// </summary>
        public string FindIndexData(string pstScope, IndexItemType itemType, string subject, string convIdx)
        {
            using (var pooledHandler = Idx_Db_Pool.GetHandler(pstScope, itemType.ToString()))
            {
                var parameters = new Dictionary<string, object>();
                parameters.Add("@subject", subject);
                parameters.Add("@ConversationIndex", convIdx);
                // Indexing_Data rows are linked to Indexing_Metadata by DocId equal to the
                // metadata Id, as written by InsertAndUpdateDb.
                var indexingData = pooledHandler.DbHandler.Select("SELECT ItemId FROM Indexing_Data data inner join Indexing_Metadata im on im.id = data.DOCID where data.subject = @subject and im.ConversationIndex = @ConversationIndex", parameters);
                if (indexingData.Rows.Count == 1)
                {
                    return (string)indexingData.Rows[0][0];
                }
                _log.DebugFormat("No single result found. [{0}] [{1}] [{2}]", indexingData.Rows.Count, subject, convIdx);
                return null;
            }
        }

        /// <summary>
        /// Replaces an item's id in the mail, appointment and attachment index databases, one after
        /// the other on the DB thread.
        /// </summary>
        public void UpdateIndexData(string pstScope, string newEntryId, string oldEntryId)
        {
            _dbThread.InvokeAsync(() =>
            {
                DbUpdateNewItemId(pstScope, newEntryId, oldEntryId, IndexItemType.Mail);
                DbUpdateNewItemId(pstScope, newEntryId, oldEntryId, IndexItemType.Appointment);
                DbUpdateNewItemId(pstScope, newEntryId, oldEntryId, IndexItemType.Attachment);
            });
        }

        /// <summary>
        /// Queues one batch that writes mails, attachments, appointments and contacts in that
        /// order, and returns whatever InvokeAsync reports for the queued work.
        /// </summary>
        internal int InsertIndexData(IndexingDbRequests indexingRequests)
        {
            return _dbThread.InvokeAsync(() =>
            {
                _log.InfoFormat("Insert index data to DB's... [Mails: {0}] [Attachments: {1}] [Appointments: {2}] [Contacts: {3}]", indexingRequests.IndexingMailsRequest.IndexingInfo.Count, indexingRequests.IndexingAttachmentsRequest.IndexingInfo.Count, indexingRequests.IndexingAppointmentsRequest.IndexingInfo.Count, indexingRequests.IndexingContactsRequest.IndexingInfo.Count);
                AddItemsToDb(indexingRequests.IndexingMailsRequest);
                AddItemsToDb(indexingRequests.IndexingAttachmentsRequest);
                AddItemsToDb(indexingRequests.IndexingAppointmentsRequest);
                AddItemsToDb(indexingRequests.IndexingContactsRequest);
            });
        }

        /// <summary>
        /// For every IndexItemType value, opens that type's index database and deletes each listed
        /// entry found there; ids not present are skipped.
        /// </summary>
        public void DeleteIndexedItem(string pstScope, ICollection<string> entryIds)
        {
            _dbThread.InvokeAsync(() =>
            {
                foreach (IndexItemType indexItemType in Enum.GetValues(typeof(IndexItemType)))
                {
                    // Each item type has its own try block, so a failure in one type's database is
                    // logged and the remaining types are still processed.
                    try
                    {
                        using (var pooledHandler = Idx_Db_Pool.GetHandler(pstScope, indexItemType.ToString()))
                        {
                            int countOfDelete = 0;
                            long elapsedPerOperationMs = 0;
                            Stopwatch dowhileWatch = Stopwatch.StartNew();
                            foreach (string entryId in entryIds)
                            {
                                // A result of 0 means the entry id is not in this database.
                                long id = GetIndexingDataId(pooledHandler.DbHandler, entryId);
                                if (id > 0)
                                {
                                    countOfDelete++;
                                    Dictionary<string, object> parameters = new Dictionary<string, object>()
                                    {
                                        {"@id", id}
                                    };
                                    // Data rows go first, then the metadata row with the same id.
                                    var dataRowsAffected = pooledHandler.DbHandler.NonQuery("DELETE FROM Indexing_Data WHERE DocId = @id", parameters);
                                    var metaDataRowsAffected = pooledHandler.DbHandler.NonQuery("DELETE FROM Indexing_Metadata WHERE Id = @id", parameters);
                                    _log.DebugFormat("DB deleted item... [{0}] [count: {1}] [count: {2}] [{3}] [{4}]", indexItemType, dataRowsAffected, metaDataRowsAffected, pstScope, entryId);
                                    // The sleeper is throttled by delete count and by working
                                    // time; the time already returned by the sleeper is subtracted
                                    // from the stopwatch so the second argument covers only time
                                    // since that total.
                                    elapsedPerOperationMs += IndexingUtils.SlowIndexingSleeper(countOfDelete, dowhileWatch.ElapsedMilliseconds - elapsedPerOperationMs);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.ErrorFormatEx("Exception in deleting item from DB [Scope: {0}]", ex, pstScope);
                    }
                }
            });
        }

        public void WaitForWorkToFinish()
        {
            _dbThread.WaitForWorkToFinish();
        }

        /// <summary>
        /// Applies the same pooling setting to both pools.
        /// </summary>
        public static void SetPoolingState(bool enable)
        {
            Idx_Db_Pool.SetPoolingState(enable);
            PSTs_Db_Pool.SetPoolingState(enable);
        }

        /// <summary>
        /// Uses Invoke rather than InvokeAsync, still running on the DB thread so the VACUUM does
        /// not overlap queued writes.
        /// </summary>
        public void VacuumDb(string scope, IndexItemType itemType)
        {
            _dbThread.Invoke(() =>
            {
                using (var pooledHandler = Idx_Db_Pool.GetHandler(scope, itemType.ToString()))
                {
                    pooledHandler.DbHandler.NonQuery("VACUUM;", null);
                }
            });
        }

        public void Dispose()
        {
            // Stops the DB thread; the static pools are shared with other instances and are not
            // touched here.
            _dbThread.Stop();
        }

        /// <summary>
        /// Writes one request's items to the index database for its scope and item type, throttling
        /// between items and recording the count and total sleep time on the ODC object.
        /// </summary>
        private static void AddItemsToDb(IndexingDbRequest indexingScope)
        {
            // An empty request opens no database handler and records nothing.
            if (indexingScope.IndexingInfo.Count > 0)
            {
                var itemsAdded = 0;
                long elapsedPerOperationMs = 0;
                using (var odc = new ODC("InsertItemsToDB", indexingScope.ItemType.ToString(), 0))
                {
                    using (var pooledHandler = Idx_Db_Pool.GetHandler(indexingScope.PstScope, indexingScope.ItemType.ToString()))
                    {
                        odc.AddOperationData(indexingScope.IndexingInfo.Count);
                        foreach (var pair in indexingScope.IndexingInfo)
                        {
                            ++itemsAdded;
                            InsertAndUpdateDb(pooledHandler.DbHandler, pair.Key, pair.Value, indexingScope.InsertOrUpdate);
                            // Same throttling as in DeleteIndexedItem, with the ODC elapsed time
                            // in place of a stopwatch.
                            elapsedPerOperationMs += IndexingUtils.SlowIndexingSleeper(itemsAdded, odc.ElapsedMilliseconds - elapsedPerOperationMs);
                        }
                        odc.AddOperationData("S:" + elapsedPerOperationMs);
                        // Successful is set only after the loop, so an exception from any insert
                        // leaves it unset.
                        odc.Successful = true;
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the metadata Id for an item id; no row gives a null scalar, which
        /// Convert.ToInt64 turns into 0.
        /// </summary>
        private static long GetIndexingDataId(SolvatraIdxDb dbHandler, string itemId)
        {
            var parameters = new Dictionary<string, object> { { "@itemId", itemId } };
            // With the condition empty, the query matches on ItemId alone.
            var condition = string.Empty;
            
            return Convert.ToInt64(dbHandler.Scalar(string.Format("SELECT Id FROM Indexing_Metadata WHERE ItemId = @itemId {0}", condition), parameters));
        }

        private static void InsertAndUpdateDb(SolvatraIdxDb dbHandler, IndexingData indexingData, IndexingMetadata indexingMetadata, bool shouldForceUpdate, bool isSecondRun = false)
        {
            // we assume that there is a low probability (but possible) that we get the same exact couple of item id and datetime
            // to reduce performance impact, we are not checking for metadata id, if the item id and datetime is already exists
            long docId = GetSortedId(indexingMetadata.DisplayTime);
            // InsertDbEntry returns the number of rows inserted, so 0 means INSERT OR IGNORE
            // skipped the row because of a conflict.
            long checkInsertResult = InsertDbEntry(dbHandler, docId, indexingMetadata);
            if (0 == checkInsertResult)
            {
                // insert was denied because another item already exists either with the same item id or id
                if (isSecondRun)
                {
                    _log.ErrorFormat("Failed to insert indexing data for itemId: {0} and type: {1}",
                        indexingMetadata.ItemId, indexingMetadata.Type);
                    return;
                }

                // Without a forced update the existing entry is kept as it is and no Indexing_Data
                // row is written for the new data.
                if (shouldForceUpdate)
                {
                    // The old entry is located by item id, and both its data and metadata rows are
                    // removed before the retry.
                    long deleteItemDocId = GetIndexingDataId(dbHandler, indexingMetadata.ItemId);
                    var dictionary = new Dictionary<string, object>(1) { { "@id", deleteItemDocId } };
                    dbHandler.NonQuery("DELETE FROM Indexing_Data WHERE DocId = @id", dictionary);
                    dbHandler.NonQuery("DELETE FROM Indexing_Metadata WHERE Id = @id", dictionary);
                    // try again
                    InsertAndUpdateDb(dbHandler, indexingData, indexingMetadata, shouldForceUpdate, true);
                }

                return;
            }
            // The full-text row is written only after its metadata row exists, using the same id
            // as DocId.
            OnInsertSucceeded(dbHandler, docId, indexingData);
        }

        /// <summary>
        /// INSERT OR IGNORE so a conflicting row is skipped silently; callers use the returned row
        /// count of 1 or 0 to tell the cases apart.
        /// </summary>
        private static int InsertDbEntry(SolvatraIdxDb dbHandler, long metadataId, IndexingMetadata indexingMetadata)
        {
            string text = "INSERT OR IGNORE INTO Indexing_Metadata (Id, ItemId, SeconderyItemId, ConversationId, ConversationIndex, Title, LastModifiedTime, CustomData, DisplayTime) VALUES (@id, @itemId, @seconderyItemId, @convId, @convIndex, @title, @lastModifiedDate, @customData, @displayTime)";
            var dictionary = new Dictionary<string, object>
            {
                {"@id", metadataId},
                {"@itemId", indexingMetadata.ItemId},
                {"@seconderyItemId", indexingMetadata.SeconderyItemId},
                {"@convId", indexingMetadata.ConversationId},
                {"@convIndex", indexingMetadata.ConversationIndex},
                {"@title", indexingMetadata.Title},
                {"@lastModifiedDate", indexingMetadata.LastModified},
                {"@customData", indexingMetadata.CustomData},
                {"@displayTime", indexingMetadata.DisplayTime}
            };
            return dbHandler.NonQuery(text, dictionary);
        }

        /// <summary>
        /// Writes the searchable fields of an item under DocId equal to the metadata Id from
        /// InsertDbEntry.
        /// </summary>
        private static void OnInsertSucceeded(SolvatraIdxDb dbHandler, long metadataId, IndexingData indexingData)
        {
            string text = "INSERT INTO Indexing_Data (docid, subject, body, fromField, toField, cc, attachments, data) VALUES (@docid, @subject, @body, @from, @to, @cc, @attachments, @data)";
            var dictionary = new Dictionary<string, object>()
            {
                {"@docid", metadataId},
                {"@subject", indexingData.Subject},
                {"@body", indexingData.Body},
                {"@from", indexingData.From},
                {"@to", indexingData.To},
                {"@cc", indexingData.Cc},
                {"@attachments", indexingData.Attachments},
                {"@data", indexingData.Data}
            };
            dbHandler.NonQuery(text, dictionary);
        }

        /// <summary>
        /// Changes ItemId in the metadata table only; the linked data row keeps its DocId, so the
        /// link stays intact. Zero affected rows is only logged.
        /// </summary>
        private static void DbUpdateNewItemId(string pstScope, string newEntryId, string oldEntryId, IndexItemType indexItemType)
        {
            using (var pooledHandler = Idx_Db_Pool.GetHandler(pstScope, indexItemType.ToString()))
            {
                var parameters = new Dictionary<string, object>();
                parameters.Add("@newId", newEntryId);
                parameters.Add("@oldId", oldEntryId);
                var rowAffected = pooledHandler.DbHandler.NonQuery("UPDATE Indexing_Metadata SET ItemId = @newId WHERE ItemId = @oldId", parameters);
                _log.DebugFormat("DB updated item... [{0}] [count: {1}] [{2}] [{3}]", indexItemType, rowAffected, pstScope, newEntryId);
            }
        }

        /// <summary>
        /// Packs the display time into decimal digits as year, month, day, hour, minute and second
        /// (yyyyMMddHHmmss), then three millisecond digits, then two random digits, and subtracts
        /// the result from a fixed constant so later times give smaller ids. One second later
        /// lowers the id by 100000, because each second is multiplied by 1000 and then by 100.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2248:ProvideCorrectArgumentToFormat", MessageId = "0"), SuppressMessage("Microsoft.Usage", "CA2248:ProvideCorrectArgumentToFormat", MessageId = "2"), SuppressMessage("Microsoft.Usage", "CA2248:ProvideCorrectArgumentToFormat", MessageId = "1")]
        private static long GetSortedId(DateTime dateTime)
        {
            long validDocIdValue = dateTime.Year;
            validDocIdValue = dateTime.Month + validDocIdValue * 100;
            validDocIdValue = dateTime.Day + validDocIdValue * 100;
            validDocIdValue = dateTime.Hour + validDocIdValue * 100;
            validDocIdValue = dateTime.Minute + validDocIdValue * 100;
            validDocIdValue = dateTime.Second + validDocIdValue * 100;
            var milliseconds = dateTime.Millisecond;
            // A time with 0 milliseconds, which is common for whole-second timestamps, gets a
            // random 1 to 998 instead, so items from the same second are less likely to share an
            // id; 250 ms stays 250.
            milliseconds = milliseconds == 0 ? IndexerRandom.Next(1, 999) : milliseconds;
            validDocIdValue = validDocIdValue * 1000 + milliseconds;
            // Next(1, 99) adds 1 to 98 as the last two digits, which is a further guard against
            // equal ids for equal times.
            validDocIdValue = validDocIdValue * 100 + IndexerRandom.Next(1, 99);
            // The packed value has at most 19 digits and is below the constant for any four-digit
            // year, so the result stays positive and fits in a long.
            return 8999999999999999999 - validDocIdValue;
        }
    }
}
