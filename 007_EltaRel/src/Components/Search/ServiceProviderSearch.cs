/*
 * Runs searches against each configured service provider and passes results, counts and paging
 * back through context events. OnSearchRequest starts one file search and one user search per
 * distinct server URI after a 500 ms delay. HandleSearchResults stores how many items each server
 * returned for the search guid, and OnSearchMoreRequest uses that number as the next start offset
 * for file searches. Results are published only while the request is current and the explorer's
 * search guid still matches. Feed selection debounces preview requests on a worker thread, and a
 * double-click opens the item's link.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using SolvaTra.Common;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Objects.SearchResults;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;
using Office.Common.ContextEvents;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Outlook.Common.Events.Search;
using SolvaTra.Outlook.Common.Strings;

namespace EltaRel.Components.Search
{
    public class ServiceProviderSearch : ComponentBase
    {
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public const string ComponentName = "ServiceProviderSearch";
        public override string Name
        {
            get { return ComponentName; }
        }

        /// <summary>
        /// Paging offsets for one result type, keyed first by search guid and then by server URI;
        /// -1 marks an unknown guid or server.
        /// </summary>
        private class SearchStartIndexData
        {
            private class SearchStartInnerIndexData
            {
                public void SetStartIndex(Uri serverUrl, int startIndex)
                {
                    // Overwrites any earlier offset stored for the same server.
                    _serverUrl2StartIndex[serverUrl] = startIndex;
                }

                public int GetStartIndex(Uri serverUrl)
                {
                    int index;
                    if (_serverUrl2StartIndex.TryGetValue(serverUrl, out index))
                    {
                        return index;
                    }
                    // -1 tells "never stored" apart from a stored 0, although
                    // SearchMoreMinevioContent skips both because it requires an offset above
                    // zero.
                    return -1;
                }

                private readonly Dictionary<Uri, int> _serverUrl2StartIndex = new Dictionary<Uri, int>();
            }

            /// <summary>
            /// The dictionaries have no locking of their own; callers lock the owning
            /// SearchStartIndexData instance around reads and writes.
            /// </summary>
            private readonly Dictionary<Guid, SearchStartInnerIndexData> _guid2Data = new Dictionary<Guid, SearchStartInnerIndexData>();

            public void SetStartIndex(Guid searchGuid, Uri serverUrl, int startIndex)
            {
                SearchStartInnerIndexData data;
                if (!_guid2Data.TryGetValue(searchGuid, out data))
                {
                    // The per-guid map is created on first write, so HasGuid turns true as soon as
                    // any server stores an offset for that guid.
                    _guid2Data[searchGuid] = data = new SearchStartInnerIndexData();
                }
                data.SetStartIndex(serverUrl, startIndex);
            }

            public bool HasGuid(Guid searchGuid)
            {
                return _guid2Data.ContainsKey(searchGuid);
            }

            public int GetStartIndex(Guid searchGuid, Uri serverUrl)
            {
                SearchStartInnerIndexData data;
                if (_guid2Data.TryGetValue(searchGuid, out data))
                {
                    return data.GetStartIndex(serverUrl);
                }
                return -1;
            }
        }

        /// <summary>
        /// Only File and User have entries. This key set decides which types OnSearchRequest
        /// searches and which OnSearchMoreRequest accepts, and each instance also serves as the
        /// lock object for its type.
        /// </summary>
        private readonly Dictionary<SocialDataTypes, SearchStartIndexData> _searchType2StartIndexState = new Dictionary<SocialDataTypes, SearchStartIndexData>
        {
            {SocialDataTypes.File,      new SearchStartIndexData()},
            {SocialDataTypes.User,      new SearchStartIndexData()}
        };

        /// <summary>
        /// Page sizes: 10 items per file search request and 5 per user search.
        /// </summary>
        private const int ContentPageSize = 10;
        private const int ContactPageSize = 5;

        /// <summary>
        /// Guid of the latest selection; each OnFeedSelected overwrites it so that earlier queued
        /// work items can tell they are out of date and stop.
        /// </summary>
        private Guid _feedSelectedOperationGuid;

        /// <summary>
        /// Measures the time between selection work items for the debounce; it is not running until
        /// the first item starts it.
        /// </summary>
        private readonly Stopwatch _selectionChangedStopwatch = new Stopwatch();

        /// <summary>
        /// Wires the four context events to their handlers; nothing here removes these
        /// subscriptions.
        /// </summary>
        public override void InitializeAsync()
        {
            OutlookContext.Context.GetEventHolder<SearchRequestEventArgs>().Event += OnSearchRequest;
            OutlookContext.Context.GetEventHolder<FeedSelectedEventArgs>().Event += OnFeedSelected;
            OutlookContext.Context.GetEventHolder<SearchMoreRequestEventArgs>().Event += OnSearchMoreRequest;
            OutlookContext.Context.GetEventHolder<FeedDoubleClickedEventArgs>().Event += OnFeedDoubleClicked;
        }

        /// <summary>
        /// Opens the link only for blog posts, documents, ideas, polls and files; discussions,
        /// comments and other types are ignored, and any error is logged.
        /// </summary>
        private void OnFeedDoubleClicked(object sender, FeedDoubleClickedEventArgs e)
        {
            try
            {
                if (e.Feed != null && e.Feed.Link != null)
                {
                    switch (e.Feed.Type)
                    {
                        case SocialDataTypes.BlogPost:
                        case SocialDataTypes.Document:
                        case SocialDataTypes.Idea:
                        case SocialDataTypes.Poll:
                        case SocialDataTypes.File:
                            {
                                CommonUtils.OpenUrlSafe(e.Feed.Link);
                            }
                            break;
                        case SocialDataTypes.Discussion:
                        case SocialDataTypes.Comment:
                        default:
                            break;
                    }
                }
            }
            catch (Exception exception)
            {
                _log.Error("Failed double clicking on a minevio feed item.", exception);
            }
        }

        void OnFeedSelected(object sender, FeedSelectedEventArgs e)
        {
            // The local copy is captured by the work item and compared with the field after the
            // debounce wait.
            Guid selectionGuid = _feedSelectedOperationGuid = Guid.NewGuid();

            if (e.Feed != null && e.Feed.Link != null)
            {
                switch (e.Feed.Type)
                {
                    case SocialDataTypes.BlogPost:
                    case SocialDataTypes.Document:
                    case SocialDataTypes.Idea:
                    case SocialDataTypes.Poll:
                    case SocialDataTypes.File:
                        {
                            CommonUtils.QueueUserWorkItemSafe(_log, () =>
                            {
                                // Debounce example: a selection 300 ms after the previous one
                                // reads 300 < 1200 and sleeps 1000 ms, and if another selection
                                // arrives meanwhile the guid check below returns. The very first
                                // run reads 0 from the unstarted stopwatch, so it also sleeps.
                                long elapsed = _selectionChangedStopwatch.ElapsedMilliseconds;
                                _selectionChangedStopwatch.Reset();
                                _selectionChangedStopwatch.Start();
                                const int threshold = 1200;
                                if (elapsed < threshold)
                                {
                                    Thread.Sleep(1000);
                                }

                                if (selectionGuid != _feedSelectedOperationGuid)
                                {
                                    return;
                                }

                                // Only MinevioSearchResultItem feeds produce a preview; other feed
                                // objects are dropped without an event.
                                var feedItem = e.Feed as MinevioSearchResultItem;
                                if (feedItem != null)
                                {
                                    var notificationItem = new NotificationItem
                                    {
                                        ProviderUniqueId = feedItem.ProviderUniqueId,
                                        ItemId = feedItem.ItemId,
                                        ItemType = feedItem.ItemType,
                                    };
                                    // A contact-selected event with a new guid is raised first,
                                    // then the preview request that carries the selection event's
                                    // guid.
                                    SolvaTraContext.Context.Invoke<ContactSelectedEventArgs>(this, new ContactSelectedEventArgs(e.SenderExplorerId, Guid.NewGuid()));
                                    SolvaTraContext.Context.Invoke<ShowMinevioPreviewEventArgs>(this, new ShowMinevioPreviewEventArgs(e.SenderExplorerId, e.Guid, notificationItem, null));
                                }
                            });
                        }
                        break;
                    case SocialDataTypes.Discussion:
                    case SocialDataTypes.Comment:
                    default:
                        break;
                }
            }
        }

        private void OnSearchRequest(object sender, SearchRequestEventArgs eventArgs)
        {
            // A request that is no longer the current operation is dropped before any provider is
            // queried.
            if (!eventArgs.IsCurrentOperation())
            {
                return;
            }

            var providers = SolvaTraContext.Context.ProvidersManager.GetProviders(false);

            // Each type gets its own processedProviders set, so a server URI is searched once per
            // type even if several provider accounts share it.
            foreach (SocialDataTypes type in _searchType2StartIndexState.Keys)
            {
                if (type != SocialDataTypes.Community)
                {
                    // Make sure not to start search with same provider account twice.
                    var processedProviders = new HashSet<Uri>();
                    foreach (IMinevioServiceProvider serviceProvider in providers)
                    {
                        // Checked again for each provider so that a request replaced mid-loop
                        // stops starting searches.
                        if (!eventArgs.IsCurrentOperation())
                        {
                            return;
                        }
                        Uri serverUri = serviceProvider.ServerUri;
                        if (processedProviders.Contains(serverUri))
                        {
                            continue;
                        }
                        processedProviders.Add(serverUri);

                        // SearchStarted is raised at once, but the query runs only after 500 ms,
                        // and the delayed callback checks currency again so a request replaced
                        // within the delay never reaches the server.
                        OutlookContext.Context.InvokeAsync<SearchStartedEventArgs>(
                            this, new SearchStartedEventArgs(
                                eventArgs.SenderExplorerId, eventArgs.Guid, serviceProvider.ProviderName,
                                type, eventArgs.Query, serviceProvider.InstanceName));

                        DelayHandler.InvokeInDelay(_log, TimeSpan.FromMilliseconds(500), () =>
                        {
                            if (!eventArgs.IsCurrentOperation())
                            {
                                return;
                            }
                            if (type == SocialDataTypes.File)
                            {
                                // The first file page starts at index 0 and asks for
                                // ContentPageSize (10) items.
                                serviceProvider.SearchService.SearchContent(eventArgs.Query, ContentPageSize, 0, false,
                                                                            (results, hasMore, error) => HandleSearchResults(results, type, eventArgs,
                                                                                                                             serviceProvider,
                                                                                                                             error, hasMore));
                            }
                            else if (type == SocialDataTypes.User)
                            {
                                // User results always report hasMore as false, and
                                // OnSearchMoreRequest refuses User, so user results are never
                                // paged.
                                serviceProvider.SearchService.SearchUsersAsFeedItems(eventArgs.Query,
                                                                                     (results, error) => HandleSearchResults(results, type, eventArgs,
                                                                                                                             serviceProvider, error,
                                                                                                                             false),
                                                                                     ContactPageSize, 0);
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Stores the offset even for a stale request, then publishes results and the count only if
        /// the request is still current.
        /// </summary>
        private void HandleSearchResults(SearchResultItem[] results, SocialDataTypes type, SearchRequestEventArgs eventArgs,
                                         IMinevioServiceProvider serviceProvider, Exception error, bool hasMore)
        {
            if (results != null)
            {
                // The result count becomes the next offset, so 10 file results store 10. Null
                // results store nothing, so that server later reads -1 and gets no "more" search;
                // 0 results store 0 and are skipped the same way.
                lock (_searchType2StartIndexState[type])
                {
                    _searchType2StartIndexState[type].SetStartIndex(eventArgs.Guid, serviceProvider.ServerUri, results.Length);
                }
            }

            if (eventArgs.IsCurrentOperation()) // Don't waste time if we're no longer interested in results
            {
                ReturnResults(results, eventArgs.Guid, type, serviceProvider, eventArgs.SenderExplorerId, error != null);
            }

            // A null result, for example after an error, is reported as a count of 0.
            int resultsCount = 0;
            if (results != null)
            {
                resultsCount = results.Length;
            }
            if (!eventArgs.IsCurrentOperation())
            {
                return;
            }
            OutlookContext.Context.Invoke(this, new SearchCountResultEventArgs(
                                                    eventArgs.SenderExplorerId, eventArgs.Guid, serviceProvider.ProviderName,
                                                    type, resultsCount, hasMore, serviceProvider.InstanceName));
        }

        void OnSearchMoreRequest(object sender, SearchMoreRequestEventArgs eventArgs)
        {
            // Types without paging state, meaning anything other than File or User, are ignored.
            if (!_searchType2StartIndexState.ContainsKey(eventArgs.ResultType))
            {
                return;
            }

            // User searches are never paged.
            if (eventArgs.ResultType == SocialDataTypes.User)
            {
                return;
            }

            SearchStartIndexData searchData = _searchType2StartIndexState[eventArgs.ResultType];
            // HasGuid is true only when the initial search stored an offset for this guid; only
            // File has a follow-up search.
            if (searchData.HasGuid(eventArgs.Guid))
            {
                if(eventArgs.ResultType == SocialDataTypes.File)
                {
                    SearchMoreMinevioContent(eventArgs, searchData);
                }
            }
        }

        private void SearchMoreMinevioContent(SearchMoreRequestEventArgs eventArgs, SearchStartIndexData searchData)
        {
            // Providers are fetched again, and servers with no stored offset for this guid are
            // skipped below.
            IMinevioServiceProvider[] providers = SolvaTraContext.Context.ProvidersManager.GetProviders(false);

            var processedProviders = new HashSet<Uri>();

            foreach (IMinevioServiceProvider serviceProvider in providers)
            {
                if (!eventArgs.IsCurrentOperation())
                {
                    return;
                }
                Uri serverUri = serviceProvider.ServerUri;
                if (processedProviders.Contains(serverUri))
                {
                    continue;
                }
                processedProviders.Add(serverUri);

                // Example: a first page of 10 stored 10, so the next request starts at 10; a
                // failed or empty first page gives -1 or 0 and this server is skipped.
                int startIndex = searchData.GetStartIndex(eventArgs.Guid, serverUri);

                if (startIndex <= 0)
                {
                    continue;
                }

                // Don't start two searches for the same guid concurrently to avoid
                // weird results combination in the search bar.
                lock (searchData)
                {
                    OutlookContext.Context.InvokeAsync<SearchStartedEventArgs>(
                        this, new SearchStartedEventArgs(
                            eventArgs.SenderExplorerId, eventArgs.Guid, serviceProvider.ProviderName,
                            eventArgs.ResultType, eventArgs.Query, serviceProvider.InstanceName));

                    switch (eventArgs.ResultType)
                    {
                        case SocialDataTypes.File:
                            {
                                // Requests the next ContentPageSize (10) items starting from the
                                // stored offset for this server.
                                serviceProvider.SearchService.SearchContent(eventArgs.Query, ContentPageSize, startIndex, true,
                                                                            (results, hasMore, error) => HandleMoreSearchResults(
                                                                                results, eventArgs.ResultType, eventArgs,
                                                                                serviceProvider, error, hasMore));
                                break;
                            }
                    }
                }
            }
        }

        private void HandleMoreSearchResults(SearchResultItem[] results, SocialDataTypes type, SearchMoreRequestEventArgs eventArgs,
                                             IMinevioServiceProvider serviceProvider, Exception error, bool hasMore)
        {
            // The same instance as _searchType2StartIndexState[type], because the caller passes
            // eventArgs.ResultType as type, so one lock covers the read and the write below.
            SearchStartIndexData searchData = _searchType2StartIndexState[eventArgs.ResultType];
            if (results != null)
            {
                // Adds to the offset already stored. Example: start 10 plus 10 results gives 20.
                lock (searchData)
                {
                    int startIndex = searchData.GetStartIndex(eventArgs.Guid, serviceProvider.ServerUri);
                    _searchType2StartIndexState[type].SetStartIndex(eventArgs.Guid, serviceProvider.ServerUri, startIndex + results.Length);
                }
            }

            // The count event is raised only for a non-empty page, while ReturnResults runs in
            // every case; there is no IsCurrentOperation check on this path, so ReturnResults'
            // guid comparison is the only filter.
            if (results != null && results.Any())
            {
                OutlookContext.Context.Invoke(this, new SearchCountResultEventArgs(
                                                        eventArgs.SenderExplorerId, eventArgs.Guid, serviceProvider.ProviderName,
                                                        eventArgs.ResultType, results.Length, hasMore, serviceProvider.InstanceName));
            }
            ReturnResults(results, eventArgs.Guid, eventArgs.ResultType, serviceProvider, eventArgs.SenderExplorerId, error != null);
        }

        /// <summary>
        /// Publishes results only if the explorer's current SearchGuid equals this search's guid.
        /// isFailed is true whenever the provider reported an error, even if some results came
        /// back.
        /// </summary>
        private void ReturnResults(SearchResultItem[] results, Guid searchGuid, SocialDataTypes type, IMinevioServiceProvider serviceProvider,
                                   IntPtr senderExplorerId, bool isFailed = false)
        {
            if (OutlookContext.Context.GetExplorerContext(senderExplorerId).SearchGuid != searchGuid)
            {
                // Ignore results from previous search that didn't manage to close up until now.
                return;
            }

            try
            {
                // Null is replaced by an empty array so listeners always receive an array,
                // including on failure.
                if (results == null)
                {
                    results = new SearchResultItem[0];
                }

                OutlookContext.Context.Invoke(this, new SearchResultsEventArgs(senderExplorerId, searchGuid, results, serviceProvider.ProviderName, type, isFailed, serviceProvider.InstanceName));
            }
            catch (Exception ex)
            {
                _log.Error("Error raising search result", ex);
            }
        }
    }
}
