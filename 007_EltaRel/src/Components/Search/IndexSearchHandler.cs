/*
 * Runs index database searches for an explorer window when search events arrive and raises the
 * results back through the Outlook context as events. A new search resets the explorer's paging
 * offsets, then queues one work item that searches contacts across all stores in turn. It also
 * queues one work item each for mail, attachments and appointments, and these fan out into one
 * further work item per store. Every store that returns rows records an offset in a map keyed by
 * explorer id, data type and store id, and "search more" requests page onward from that offset.
 * Work items share that map under a lock on its outer dictionary, and they check
 * IsCurrentOperation between steps so a superseded search stops without raising further events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects.SearchResults;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Events.Search;
using SolvaTra.Outlook.Components.Indexing.Db;
using SolvaTra.Outlook.Components.Indexing.Entities;

namespace EltaRel.Components.Search
{
    public sealed class IndexSearchHandler : IDisposable
    {
        /// <summary>
        /// Row count at or above which ExecuteSearchOnPst runs a separate count query instead of
        /// reporting the page length as the total.
        /// </summary>
        private const int ResultsPageSize = 20;
        /// <summary>
        /// Provider name stamped on every started, results and count event this class raises.
        /// </summary>
        public const string SearchProviderName = "Outlook";
        /// <summary>
        /// Paging offsets keyed by explorer id, then data type, then store id; the value is the row
        /// index where the next "search more" page starts. Every read and write of this map or its
        /// inner maps locks this outer dictionary.
        /// </summary>
        private readonly Dictionary<IntPtr, Dictionary<SocialDataTypes, Dictionary<string, int>>> _searchGuid2StartIndex = new Dictionary<IntPtr, Dictionary<SocialDataTypes, Dictionary<string, int>>>();
        private static readonly ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Subscribes to both search events for the lifetime of the instance, and Dispose removes
        /// the same two handlers.
        /// </summary>
        public IndexSearchHandler()
        {
            OutlookContext.Context.GetEventHolder<SearchRequestEventArgs>().Event += OnSearchRequestEvent;
            OutlookContext.Context.GetEventHolder<SearchMoreRequestEventArgs>().Event += OnSearchMoreRequestEvent;
        }

        public void Dispose()
        {
            OutlookContext.Context.GetEventHolder<SearchRequestEventArgs>().Event -= OnSearchRequestEvent;
            OutlookContext.Context.GetEventHolder<SearchMoreRequestEventArgs>().Event -= OnSearchMoreRequestEvent;
        }

        private void OnSearchRequestEvent(object sender, SearchRequestEventArgs args)
        {
            // Requests that are no longer the current operation are ignored, so they neither reset
            // offsets nor start queries.
            if (args.IsCurrentOperation())
            {
                // Replaces any earlier state for this explorer with empty maps for the four
                // searchable types, so offsets from a previous query are dropped.
                // CreateStartIndexState depends on these entries existing.
                lock (_searchGuid2StartIndex)
                    _searchGuid2StartIndex[args.SenderExplorerId] = new Dictionary<SocialDataTypes, Dictionary<string, int>>
                        {
                            {SocialDataTypes.MailContact, new Dictionary<string, int>()},
                            {SocialDataTypes.Mail, new Dictionary<string, int>()},
                            {SocialDataTypes.Attachment, new Dictionary<string, int>()},
                            {SocialDataTypes.Appointment, new Dictionary<string, int>()},
                        };

                // Contacts are searched store by store inside one work item and merged into a
                // single results event with no store scope.
                CommonUtils.QueueUserWorkItemSafe(_log, () => ExecuteSearch(args, SocialDataTypes.MailContact));
                // The other types fan out to one work item per store, so each store reports its
                // own started, results and count events.
                CommonUtils.QueueUserWorkItemSafe(_log, () => ExecuteSearchBatched(args, SocialDataTypes.Mail));
                CommonUtils.QueueUserWorkItemSafe(_log, () => ExecuteSearchBatched(args, SocialDataTypes.Attachment));
                CommonUtils.QueueUserWorkItemSafe(_log, () => ExecuteSearchBatched(args, SocialDataTypes.Appointment));
            }
        }

        private void OnSearchMoreRequestEvent(object sender, SearchMoreRequestEventArgs eventArgs)
        {
            // Only the four mapped data types can be paged; any other type returns null and the
            // request is ignored.
            IndexItemType? indexItemType = GetIndexItemFromSocialType(eventArgs.ResultType);
            if (indexItemType != null)
            {
                // Returns the live inner map, so the offsets written below are seen by later
                // requests. It is null or empty when the explorer never searched this type or no
                // store returned rows.
                Dictionary<string, int> pstStates = GetPstStates(eventArgs.SenderExplorerId, eventArgs.ResultType);
                if (!pstStates.IsNullOrEmpty())
                {
                    // The snapshot lets the loop read the map while work items write new offsets
                    // into it. Each work item captures its own key and reads the offset under the lock.
                    foreach (var localState in pstStates.ToList())
                    {
                        CommonUtils.QueueUserWorkItemSafe(_log, () =>
                            {
                                if (eventArgs.IsCurrentOperation())
                                {
                                    OutlookContext.Context.InvokeAsync(this,
                                            new SearchStartedEventArgs(eventArgs.SenderExplorerId, eventArgs.Guid,
                                                                       SearchProviderName,
                                                                       eventArgs.ResultType, eventArgs.Query,
                                                                       localState.Key));

                                    // Pages by 100 from the stored offset. For example, an offset
                                    // of 30 that returns 100 rows moves the offset to 130. The page
                                    // is reserved under the dictionary lock before the query.
                                    int startIndex;
                                    lock (_searchGuid2StartIndex)
                                    {
                                        startIndex = pstStates[localState.Key];
                                        pstStates[localState.Key] = startIndex + 100;
                                    }

                                    List<IndexingMetadata> indexingMetadatas = QueryIndexDb(eventArgs.Query,
                                                                                            localState.Key,
                                                                                            indexItemType.Value,
                                                                                            startIndex,
                                                                                            100);

                                    int returned = indexingMetadatas != null ? indexingMetadatas.Count : 0;
                                    // A short page means the store has run out of rows, so the
                                    // reserved offset is pulled back to what was actually read.
                                    // For example, with an offset of 130 and 40 rows returned, the
                                    // offset becomes 170 instead of 230.
                                    if (returned < 100)
                                    {
                                        lock (_searchGuid2StartIndex)
                                        {
                                            // The offset is rewound only if no other request has
                                            // moved it since this page was reserved; otherwise the
                                            // newer offset stands.
                                            if (pstStates[localState.Key] == startIndex + 100)
                                                pstStates[localState.Key] = startIndex + returned;
                                        }
                                    }

                                    // Rechecked after the query, because a new search may have
                                    // started while it ran.
                                    if (!eventArgs.IsCurrentOperation())
                                        return;

                                    ReturnResults(indexingMetadatas, eventArgs, indexItemType.Value, eventArgs.ResultType,
                                                  localState.Key);
                                }
                            });
                    }
                }
            }
        }

        /// <summary>
        /// Searches every cached store in turn for one data type and raises a single merged results
        /// event. The first page of each store that has hits is recorded as its paging offset.
        /// </summary>
        private void ExecuteSearch(SearchRequestEventArgs eventArgs, SocialDataTypes socialDataType)
        {
            IndexItemType? indexItemType = GetIndexItemFromSocialType(socialDataType);

            // A type without an index mapping or a superseded request does nothing, so no started
            // event is raised.
            if (indexItemType != null && eventArgs.IsCurrentOperation())
            {
                using (NDC.Push("ExecSearch"))
                using (var odc = new ODC("ExecSearch", socialDataType.ToString()))
                {
                    {
                        OutlookContext.Context.InvokeAsync(this,
                            new SearchStartedEventArgs(eventArgs.SenderExplorerId, eventArgs.Guid, SearchProviderName,
                                                       socialDataType, eventArgs.Query));

                        var results = new List<IndexingMetadata>();

                        // The try sits inside the loop, so a failure in one store is logged, marks
                        // the operation unsuccessful and lets the remaining stores still be
                        // searched.
                        foreach (CachedStoreData storeData in OutlookContext.Context.OutlookCache.StoresData)
                        {
                            try
                            {
                                if (!eventArgs.IsCurrentOperation())
                                    return;

                                List<IndexingMetadata> indexingMetadatas = QueryIndexDb(eventArgs.Query,
                                                                                        storeData.StoreId,
                                                                                        indexItemType.Value);

                                if (!eventArgs.IsCurrentOperation())
                                    return;

                                // Only stores that returned rows get an offset entry, so a later
                                // "search more" pages only those stores.
                                if (indexingMetadatas != null && indexingMetadatas.Count > 0)
                                {
                                    CreateStartIndexState(eventArgs.SenderExplorerId, storeData.StoreId,
                                                             socialDataType, indexingMetadatas.Count);
                                    results.AddRange(indexingMetadatas);
                                }
                            }
                            catch (Exception ex)
                            {
                                _log.ErrorFormatEx("Exception in execute search [{0}] [{1}]", ex, socialDataType,
                                                   storeData);
                                odc.Successful = false;
                            }
                        }

                        if (!eventArgs.IsCurrentOperation())
                            return;

                        // Raised even when no store matched, so the listener still receives an
                        // empty result for this type.
                        ReturnResults(results, eventArgs, indexItemType.Value, socialDataType, null);
                    }
                }
            }
        }

        /// <summary>
        /// Queues one work item per cached store. Each work item logs and records its own failure,
        /// so one store's exception does not affect the others.
        /// </summary>
        private void ExecuteSearchBatched(SearchRequestEventArgs eventArgs, SocialDataTypes socialDataType)
        {
            IndexItemType? indexItemType = GetIndexItemFromSocialType(socialDataType);

            if (indexItemType != null && eventArgs.IsCurrentOperation())
            {
                foreach (CachedStoreData storeData in OutlookContext.Context.OutlookCache.StoresData)
                {
                    // The copy gives each queued lambda its own store rather than sharing the loop
                    // variable.
                    CachedStoreData localStoreData = storeData;

                    CommonUtils.QueueUserWorkItemSafe(_log, () =>
                    {
                        using (NDC.Push("ExecSearch"))
                        using (var odc = new ODC("ExecSearch", socialDataType.ToString()))
                        {
                            try
                            {
                                ExecuteSearchOnPst(eventArgs, socialDataType, indexItemType.Value, localStoreData.StoreId);
                            }
                            catch (Exception ex)
                            {
                                _log.ErrorFormatEx("Exception in execute search [{0}] [{1}]", ex, socialDataType, localStoreData);
                                odc.Successful = false;
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Runs the whole sequence for one store: started event, first page, offset record, results
        /// event, then a count event. Each event is scoped to the store id.
        /// </summary>
        private void ExecuteSearchOnPst(SearchRequestEventArgs eventArgs, SocialDataTypes socialDataType, IndexItemType indexItemType, string pstScope)
        {
            if (!eventArgs.IsCurrentOperation())
                return;

            OutlookContext.Context.InvokeAsync(this,
                new SearchStartedEventArgs(eventArgs.SenderExplorerId, eventArgs.Guid, SearchProviderName,
                                           socialDataType, eventArgs.Query, pstScope));

            List<IndexingMetadata> indexingMetadatas = QueryIndexDb(eventArgs.Query,
                                                                    pstScope,
                                                                    indexItemType);

            if (!eventArgs.IsCurrentOperation())
                return;

            // The offset equals the first page's length, which is where "search more" continues
            // for this store.
            if (!indexingMetadatas.IsNullOrEmpty())
            {
                CreateStartIndexState(eventArgs.SenderExplorerId, pstScope, socialDataType, indexingMetadatas.Count);
            }

            ReturnResults(indexingMetadatas, eventArgs, indexItemType, socialDataType, pstScope);

            int resultCount = indexingMetadatas != null ? indexingMetadatas.Count : 0;

            if (!eventArgs.IsCurrentOperation())
                return;

            // When the page was shorter than ResultsPageSize it holds every match, so its length
            // is the count. When the query failed or the page reached the threshold, a separate
            // count query supplies the total. For example, 12 rows give a count of 12, while 25
            // rows trigger QueryCount.
            if (indexingMetadatas == null || indexingMetadatas.Count >= ResultsPageSize)
                resultCount = IndexingDbQueryHelper.QueryCount(eventArgs.Query, pstScope, indexItemType);

            if (!eventArgs.IsCurrentOperation())
                return;

            OutlookContext.Context.InvokeAsync(this,
                new SearchCountResultEventArgs(eventArgs.SenderExplorerId, eventArgs.Guid,
                SearchProviderName, socialDataType, resultCount, false, pstScope));
        }

        /// <summary>
        /// Runs one paged index query and returns null on any exception after logging it. Callers
        /// treat null as no rows. The helper takes the page size before the start index, which is
        /// the reverse of this method's parameter order.
        /// </summary>
        private static List<IndexingMetadata> QueryIndexDb(string query, string pstScope, IndexItemType indexItemType, int startIndex = 0, int pageSize = 30)
        {
            List<IndexingMetadata> indexingMetadata = null;
            try
            {
                using (var odc = new ODC("SearchQuery", indexItemType.ToString()))
                {
                    indexingMetadata = IndexingDbQueryHelper.Query(query, pstScope, indexItemType, pageSize, startIndex);
                    // Marks the operation successful only when the query returned without
                    // throwing.
                    odc.Successful = true;
                }
            }
            catch (Exception ex)
            {
                _log.Error("Error running index query", ex);
            }
            return indexingMetadata;
        }

        /// <summary>
        /// Converts the rows to result items and raises the results event, which is sent even with
        /// a null item array. Returns how many items were sent, and 0 when there were none.
        /// </summary>
        private int ReturnResults(IEnumerable<IndexingMetadata> results,
            SearchRequestEventArgs eventArgs,
            IndexItemType indexItemType, SocialDataTypes socialDataType, string pstScope)
        {
            SearchResultItem[] feedItems = null;
            if (results != null)
            {
                IEnumerable<SearchResultItem> resultsEnumerable = GetFeedItems(results, eventArgs, indexItemType);
                if (resultsEnumerable != null)
                    feedItems = resultsEnumerable.ToArray();
            }

            OutlookContext.Context.InvokeAsync(this,
                new SearchResultsEventArgs(eventArgs.SenderExplorerId, 
                	eventArgs.Guid, feedItems, SearchProviderName, socialDataType, false, pstScope));

            if (feedItems != null)
                return feedItems.Length;

            return 0;
        }

        /// <summary>
        /// Picks the converter for the item type. Only the contact converter also receives the
        /// request, and any unmapped type throws ArgumentOutOfRangeException.
        /// </summary>
        private static IEnumerable<SearchResultItem> GetFeedItems(IEnumerable<IndexingMetadata> results, SearchRequestEventArgs eventArgs, IndexItemType indexItemType)
        {
            switch (indexItemType)
            {
                case IndexItemType.Contact:
                    return FeedConverter.GetContactFeedItems(results, eventArgs);
                case IndexItemType.Mail:
                    return FeedConverter.GetMailFeedItems(results);
                case IndexItemType.Attachment:
                    return FeedConverter.GetAttachmentFeedItems(results);
                case IndexItemType.Appointment:
                    return FeedConverter.GetAppointmentFeedItems(results);
                default:
                    throw new ArgumentOutOfRangeException("indexItemType");
            }
        }

        /// <summary>
        /// Maps the four searchable data types to index item types. Callers treat a null result as
        /// not searchable.
        /// </summary>
        private static IndexItemType? GetIndexItemFromSocialType(SocialDataTypes socialDataType)
        {
            switch (socialDataType)
            {
                case SocialDataTypes.MailContact:
                    return IndexItemType.Contact;
                case SocialDataTypes.Mail:
                    return IndexItemType.Mail;
                case SocialDataTypes.Attachment:
                    return IndexItemType.Attachment;
                case SocialDataTypes.Appointment:
                    return IndexItemType.Appointment;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns null when the explorer or type has no entry, which happens when no search ran
        /// for this explorer.
        /// </summary>
        private Dictionary<string, int> GetPstStates(IntPtr explorerId, SocialDataTypes type)
        {
            lock (_searchGuid2StartIndex)
            {
                Dictionary<SocialDataTypes, Dictionary<string, int>> guidStates;
                Dictionary<string, int> pstStates;
                if (_searchGuid2StartIndex.TryGetValue(explorerId, out guidStates) && guidStates.TryGetValue(type, out pstStates))
                    return pstStates;
            }
            return null;
        }

        /// <summary>
        /// Records the offset for one store. The explorer and type entries must already exist from
        /// OnSearchRequestEvent, otherwise the indexer throws KeyNotFoundException, which the
        /// callers' per-store catch blocks log.
        /// </summary>
        private void CreateStartIndexState(IntPtr explorerId, string pstScope, SocialDataTypes type, int index)
        {
            lock (_searchGuid2StartIndex)
            {
                _searchGuid2StartIndex[explorerId][type][pstScope] = index;
            }
        }
    }
}
