/*
 * Connects a Producteev task provider to the Outlook search and feed events, subscribing in the
 * constructor and unsubscribing in Dispose. A search request first checks that its operation is
 * still current and that the connection is available, then announces a search start, waits 500 ms
 * and fetches the first page of 10 tasks. After a first page that is not null, the search guid
 * maps to the next page number, and later search-more requests use that number to fetch and
 * advance pages. Results reach the UI only while the explorer's current search guid still matches,
 * and task selection is throttled before preview events are raised.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Office.Common.ContextEvents;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects.SearchResults;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Outlook.Common.Events.Search;
using EltaRel.Components.Producteev;

namespace EltaRel.Components.Producteev
{
    internal sealed class ProducteevSearchHandler : IDisposable
    {
        private const string ProviderName = "Producteev";
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Overwritten by each selection, so a queued preview work item whose captured guid no
        /// longer matches knows a newer selection happened and drops out.
        /// </summary>
        private Guid _feedSelectedOperationGuid;
        private const int ContentPageSize = 10;
        /// <summary>
        /// Maps a search guid to the next page number to request; an entry exists only after a
        /// first page returned non-null results.
        /// </summary>
        private readonly Dictionary<Guid, int> _guid2PageIndex = new Dictionary<Guid, int>();
        /// <summary>
        /// Not started until the first selection, so its elapsed time is 0 the first time and that
        /// first preview also waits.
        /// </summary>
        private readonly Stopwatch _selectionChangedStopwatch = new Stopwatch();

        /// <summary>
        /// Initializes a new instance of the <see cref="ProducteevSearchHandler"/> class.
        /// </summary>
        public ProducteevSearchHandler()
        {
            OutlookContext.Context.GetEventHolder<SearchRequestEventArgs>().Event += OnSearchRequest;
            OutlookContext.Context.GetEventHolder<SearchMoreRequestEventArgs>().Event += OnSearchMoreRequest;
            OutlookContext.Context.GetEventHolder<FeedDoubleClickedEventArgs>().Event += OnFeedDoubleClicked;
            OutlookContext.Context.GetEventHolder<FeedSelectedEventArgs>().Event += OnFeedSelected;
        }

        public void Dispose()
        {
            OutlookContext.Context.GetEventHolder<SearchRequestEventArgs>().Event -= OnSearchRequest;
            OutlookContext.Context.GetEventHolder<SearchMoreRequestEventArgs>().Event -= OnSearchMoreRequest;
            OutlookContext.Context.GetEventHolder<FeedDoubleClickedEventArgs>().Event -= OnFeedDoubleClicked;
            OutlookContext.Context.GetEventHolder<FeedSelectedEventArgs>().Event -= OnFeedSelected;
        }

        #region Event Handlers

        /// <summary>
        /// Called when there was a request for super search from the outlook component
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void OnSearchRequest(object sender, SearchRequestEventArgs eventArgs)
        {
            // A superseded search request is ignored entirely.
            if (!eventArgs.IsCurrentOperation()) return;

            // Without an available connection no SearchStarted event is raised, so this provider
            // stays silent for the query.
            if (OutlookContext.Context.ProducteevManager.ConnectionState != ConnectionState.Available)
                return;

            OutlookContext.Context.InvokeAsync(this, new SearchStartedEventArgs(eventArgs.SenderExplorerId, eventArgs.Guid, ProviderName, SocialDataTypes.ProducteevTask, eventArgs.Query));
            // The delay lets a newer query replace this one; the check repeats inside because the
            // operation may have gone stale during the wait.
            DelayHandler.InvokeInDelay(_log, TimeSpan.FromMilliseconds(500), () =>
            {
                if (!eventArgs.IsCurrentOperation()) return;

                // Pages are numbered from 1; HandleSearchResults then records 2 as the next page.
                OutlookContext.Context.ProducteevManager.SearchTasks(eventArgs.Query, 1, ContentPageSize, (results, hasMore, error) => HandleSearchResults(results, eventArgs, error, hasMore));
            });
        }

        /// <summary>
        /// Called when there was a request to search more content of a specific type from the oulook component.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void OnSearchMoreRequest(object sender, SearchMoreRequestEventArgs eventArgs)
        {
            // Guids with no recorded page, such as searches whose first page came back null,
            // cannot load more.
            if (_guid2PageIndex.ContainsKey(eventArgs.Guid) && (eventArgs.ResultType == SocialDataTypes.ProducteevTask))
            {
                SearchMoreContent(eventArgs);
            }
        }

        /// <summary>
        /// Open selected task in browser.
        /// </summary>
        private void OnFeedDoubleClicked(object sender, FeedDoubleClickedEventArgs e)
        {
            try
            {
                // Feeds without a link or of another type are ignored.
                if (e.Feed != null && e.Feed.Link != null && e.Feed.Type == SocialDataTypes.ProducteevTask)
                {
                    CommonUtils.OpenUrlSafe(e.Feed.Link);
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failed double clicking on a minevio feed item.", ex);
            }
        }

        /// <summary>
        /// Preview selected task.
        /// </summary>
        private void OnFeedSelected(object sender, FeedSelectedEventArgs e)
        {
            // The new guid is assigned before the type check, so selecting any feed also cancels a
            // pending task preview.
            var selectionGuid = _feedSelectedOperationGuid = Guid.NewGuid();
            if (e.Feed != null && e.Feed.Link != null)
            {
                switch (e.Feed.Type)
                {
                    case SocialDataTypes.ProducteevTask:

                        // Runs off the calling thread because it may sleep for a second.
                        CommonUtils.QueueUserWorkItemSafe(_log, () =>
                        {
                            // Throttle selection changed calls that come in quick succession.
                            var ts = _selectionChangedStopwatch.ElapsedMilliseconds;
                            _selectionChangedStopwatch.Reset();
                            _selectionChangedStopwatch.Start();

                            // Example: two selections 300 ms apart; the second item sees about
                            // 300, sleeps 1000 ms, and the first item, after its own wait, finds
                            // the guid changed and returns.
                            if (ts < 1200)
                                Thread.Sleep(1000);

                            // Make sure this call isn't stale (same action called again after wait).
                            if (selectionGuid != _feedSelectedOperationGuid) 
                                return;

                            // A feed of the task type that is not this result class produces no
                            // events.
                            var q = e.Feed as ProducteevTaskSearchResultItem;
                            if (q != null)
                            {
                                // ContactSelected is raised with a fresh guid before the preview
                                // request.
                                OutlookContext.Context.Invoke(this, new ContactSelectedEventArgs(e.SenderExplorerId, Guid.NewGuid()));
                                
                                OutlookContext.Context.Invoke(this, new ShowProducteevPreviewEventArgs(e.SenderExplorerId, e.Guid, q.NetworkId, q.Id));
                            }
                        });
                        break;
                }
            }
        }
        #endregion

        /// <summary>
        /// Handle Search results from the Producteev manager.
        /// </summary>
        private void HandleSearchResults(SearchResultItem[] results, SearchRequestEventArgs eventArgs, Exception error, bool hasMore, object data = null)
        {
            // The next page is set to 2 even when the first page is empty or hasMore is false.
            if(results != null)
                _guid2PageIndex[eventArgs.Guid] = 2;

            // ReturnResults additionally requires the explorer's current search guid to match.
            if (eventArgs.IsCurrentOperation())
                ReturnResults(results, eventArgs.Guid, SocialDataTypes.ProducteevTask, ProviderName, eventArgs.SenderExplorerId, error != null);

            var resultsCount = 0;
            if (results != null) resultsCount = results.Length;

            // The count event is raised only for a still-current operation, after the results
            // themselves.
            if (!eventArgs.IsCurrentOperation()) return;

            OutlookContext.Context.Invoke(this, new SearchCountResultEventArgs(eventArgs.SenderExplorerId, eventArgs.Guid, ProviderName, SocialDataTypes.ProducteevTask, resultsCount, hasMore, data));
        }

        private void SearchMoreContent(SearchMoreRequestEventArgs eventArgs)
        {
            if (!eventArgs.IsCurrentOperation()) return;

            var pageIndex = 0;
            // A missing entry means no first page succeeded for this search, so nothing is
            // requested.
            if (!_guid2PageIndex.TryGetValue(eventArgs.Guid, out pageIndex))
                return;

            lock (_guid2PageIndex)
            {
                // Announces the start before the request so the UI can show progress for this
                // result type.
                OutlookContext.Context.InvokeAsync(this, new SearchStartedEventArgs(eventArgs.SenderExplorerId, eventArgs.Guid, ProviderName, eventArgs.ResultType, eventArgs.Query));

                if (eventArgs.ResultType == SocialDataTypes.ProducteevTask)
                    OutlookContext.Context.ProducteevManager.SearchTasks(eventArgs.Query, pageIndex, ContentPageSize, (results, hasMore, error) => HandleMoreSearchResults(results, eventArgs, error, hasMore));
            }
        }

        private void HandleMoreSearchResults(SearchResultItem[] results, SearchMoreRequestEventArgs eventArgs, Exception error, bool hasMore)
        {
            // Advanced only on non-null results, so a failed page is requested again with the same
            // index; e.g. pages 2 and 3 succeed, leaving 4 as next.
            if (results != null)
                _guid2PageIndex[eventArgs.Guid]++;

            // A count is reported only for a non-empty page, but the results are still passed on
            // below, even when empty or failed.
            if (results != null && results.Any())
                OutlookContext.Context.Invoke(this, new SearchCountResultEventArgs(eventArgs.SenderExplorerId, eventArgs.Guid, ProviderName, eventArgs.ResultType, results.Length, hasMore));

            ReturnResults(results, eventArgs.Guid, eventArgs.ResultType, ProviderName, eventArgs.SenderExplorerId, error != null);
        }

        private void ReturnResults(SearchResultItem[] results, Guid searchGuid, SocialDataTypes type, string providerName, IntPtr senderExplorerId, bool isFailed = false)
        {

            // Results for a search the explorer no longer shows are discarded.
            if (OutlookContext.Context.GetExplorerContext(senderExplorerId).SearchGuid != searchGuid)
                return;
  
            try
            {
                // Null results become an empty array so listeners always receive an array, and a
                // failure is signalled through isFailed.
                if (results == null) 
                     results = new SearchResultItem[]{};

                OutlookContext.Context.Invoke(this, new SearchResultsEventArgs(senderExplorerId, searchGuid, results, providerName, type,isFailed));
            }
            catch (Exception ex)
            {
                _log.Error("Error raising search result", ex);
            }
        }
    }
}
