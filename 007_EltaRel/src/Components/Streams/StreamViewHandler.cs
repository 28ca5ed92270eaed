/*
 * Drives a streams view shown in an Outlook explorer region, loading inbox or custom streams page
 * by page from the active provider and handing the items to the region's StreamsControl. A
 * show-stream event for this explorer resets all state, selects the provider and loads the inbox.
 * Folder, provider, user-name and region events close or reload the view. Every load cancels the
 * previous request through a shared OperationHandle, and callbacks drop results whose captured
 * handle was canceled; results are applied on the form thread. The before-date taken from each
 * response's next link is what the next page request uses. A refresh event starts a one-shot
 * polling timer that keeps asking for inbox items newer than a timestamp until some appear or the
 * attempts run out.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using SolvaTra.Common;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.CustomRegions;
using SolvaTra.Outlook.Common.CustomRegions.Entities;
using SolvaTra.Outlook.Common.Entities;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Common.Strings;
using SolvaTra.Outlook.Common.Strings;
using System.Threading;

namespace EltaRel.Components.Streams
{
    /// <summary>
    /// This class handles the streams logic, it takes care of getting streams and displaying them.
    /// </summary>
    sealed class StreamViewHandler : IDisposable
    {
        #region Members

        /// <summary>
        /// The region this handler owns; its WindowHandle identifies the explorer that events are
        /// matched against.
        /// </summary>
        private readonly StreamsRegion _region;
        /// <summary>
        /// Null until a show-stream event selects a provider and again after the view closes; most
        /// loading methods dereference it without a check.
        /// </summary>
        private IMinevioServiceProvider _provider;

        private UserStream _currentStream;
        /// <summary>
        /// Cached stream lists per provider UniqueId, compared case-insensitively.
        /// </summary>
        private readonly Dictionary<string, List<UserStream>> _userStreams = new Dictionary<string, List<UserStream>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Items accumulated across pages; replaced on the first page and appended to on later
        /// pages.
        /// </summary>
        private List<JsonObject> _streamItems;
        /// <summary>
        /// The before value taken from the last response's next link; null means there is no
        /// further page.
        /// </summary>
        private string _nextPageBeforeDate;
        /// <summary>
        /// Replaced on every load, so cancelling it aborts whichever request is currently in
        /// flight.
        /// </summary>
        private OperationHandle _operationHandle = new OperationHandle();

        private bool _filterUnread;
        private StreamTypeFilter _filterByType;
        private MinevioPerson _filterPerson;

        /// <summary>
        /// Whether closing the view returns the explorer to its previous folder; reset to true each
        /// time the view is shown.
        /// </summary>
        private bool _switchToLastFolder;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="region">The region container control handled by this handler.</param>
        public StreamViewHandler(StreamsRegion region)
        {
            // The region is dereferenced throughout, so a null one is rejected up front.
            ArgChecker.AssertArgNotNull(region, "region");

            _region = region;

            // Restores the unread filter that CloseStreamView saved to the Outlook cache.
            _filterUnread = OutlookContext.Context.OutlookCache.StreamsFilterUnread;
            // Six handlers are subscribed here, and Dispose removes the same six.
            OutlookContext.Context.GetEventHolder<ShowStreamEventArgs>().Event += OnShowStreamEvent;
            SolvaTraContext.Context.GetEventHolder<ExplorerFolderChangedEventArgs>().Event += OnExplorerFolderChangedEvent;
            SolvaTraContext.Context.GetEventHolder<MinevioProvidersChangedEventArgs>().Event += OnProviderManagerChangedEvent;
            SolvaTraContext.Context.GetEventHolder<UserNameChangedEventArgs>().Event += OnUserNameChangedEvent;
            SolvaTraContext.Context.GetEventHolder<MultiRegionControlShownEventArgs>().Event += OnMultiRegionControlShownEvent;
            SolvaTraContext.Context.GetEventHolder<RefreshCurrentStreamEventArgs>().Event += OnRefreshCurrentStream;
        }

        #endregion

        #region Early check new records
        /// <summary>
        /// Timestamp from the last refresh event; polling asks only for items created after it.
        /// </summary>
        private DateTime _latestItemCreatedAfter;

        private System.Threading.Timer _pollingTimerCheckNewRecords = null;

        /// <summary>
        /// Used both as the first delay and as the re-arm delay, so attempts are about 500 ms
        /// apart.
        /// </summary>
        private TimeSpan _delayPollingCheckNewRecords = TimeSpan.FromMilliseconds(500);

        /// <summary>
        /// With 20 attempts at 500 ms, polling gives up after roughly ten seconds.
        /// </summary>
        private const int _maxRetriesCheckNewRecords = 20;

        private int _numberOfRetriesCheckNewRecords = 0;

        /// <summary>
        /// Timer callback, so it runs on a thread-pool thread. Each attempt re-arms the one-shot
        /// timer only after a response with no items or an error. A non-empty response stops the
        /// timer and reloads the inbox on the form thread.
        /// </summary>
        void CheckForNewRecords(Object state)
        {
            // Checked before each request: 20 completed attempts or a closed view ends polling.
            if (_maxRetriesCheckNewRecords == _numberOfRetriesCheckNewRecords || _provider == null)
            {
                StopPollingTimer();
                return;
            }

            // Polling shares the load handle, so a poll cancels any page load still in flight and
            // a later load cancels the poll.
            _operationHandle.Cancel();
            _operationHandle = new OperationHandle();

            const int count = 10;

            const string formatString = "s";
            // Format "s" gives the sortable yyyy-MM-ddTHH:mm:ss form, so after conversion to UTC
            // the appended Z marks the time as UTC.
            string isoDateTimestamp = string.Format ("{0}Z",  _latestItemCreatedAfter.ToUniversalTime ().ToString(formatString));
            _log.InfoFormat(string.Format("CheckForNewRecords: _numberOfRetries = {0})", _numberOfRetriesCheckNewRecords));
            // The arguments are the same filters as LoadInboxItems, no before value, the timestamp
            // as the lower bound, and at most 10 items.
            _provider.StreamsService.GetInboxStream(_filterUnread, _filterByType, _filterPerson != null ? _filterPerson.Id.Id : 0, null, isoDateTimestamp, count, _operationHandle, (jsonObject, exception) =>
            {

                if (exception == null)
                {

                    JsonObject[] arrJsonObject = jsonObject.TryGetArray("list", false);
                    if (arrJsonObject.IsNullOrEmpty())
                    {
                        // A period of -1 ms disables repetition, so the timer fires once more
                        // after the delay and this method decides again.
                        _pollingTimerCheckNewRecords.Change(_delayPollingCheckNewRecords, TimeSpan.FromMilliseconds(-1));
                        return;
                    }

                    // Stopping the timer and reloading must happen on the form thread, because
                    // ShowInboxStream touches the region's controls.
                    OutlookContext.Context.InvokeFormAsync(() =>
                    {
                        StopPollingTimer();

                        ShowInboxStream();
                    });

                    return;

                } else
                {
                    _log.Error("Exception occured in CheckForNewRecords", exception);
                    _pollingTimerCheckNewRecords.Change(_delayPollingCheckNewRecords, TimeSpan.FromMilliseconds(-1));
                    return;
                }
            });
            // Counted when the request is issued, not when it answers, so the limit caps requests
            // sent.
            _numberOfRetriesCheckNewRecords++;
        }
        #endregion
        #region Dispose
        /// <summary>
        /// Undoes every subscription made in the constructor and stops any polling; the region
        /// itself is not disposed here.
        /// </summary>
        public void Dispose()
        {
            OutlookContext.Context.GetEventHolder<ShowStreamEventArgs>().Event -= OnShowStreamEvent;
            SolvaTraContext.Context.GetEventHolder<ExplorerFolderChangedEventArgs>().Event -= OnExplorerFolderChangedEvent;
            SolvaTraContext.Context.GetEventHolder<MinevioProvidersChangedEventArgs>().Event -= OnProviderManagerChangedEvent;
            SolvaTraContext.Context.GetEventHolder<UserNameChangedEventArgs>().Event -= OnUserNameChangedEvent;
            SolvaTraContext.Context.GetEventHolder<MultiRegionControlShownEventArgs>().Event -= OnMultiRegionControlShownEvent;
            SolvaTraContext.Context.GetEventHolder<RefreshCurrentStreamEventArgs>().Event -= OnRefreshCurrentStream;

            StopPollingTimer();
        }

        /// <summary>
        /// Nulling the field after disposal makes repeated calls harmless and tells later code that
        /// no poll is active.
        /// </summary>
        private void StopPollingTimer()
        {
            if (_pollingTimerCheckNewRecords != null)
            {
                _pollingTimerCheckNewRecords.Dispose();
                _pollingTimerCheckNewRecords = null;
            }
        }
        #endregion

        #region Properties

        public IntPtr ExplorerId
        {
            get { return _region.WindowHandle; }
        }

        public IMinevioServiceProvider Provider
        {
            get { return _provider; }
        }

        public UserStream CurrentStream
        {
            get { return _currentStream; }
        }

        public bool FilterUnread
        {
            get { return _filterUnread; }
            set { _filterUnread = value; }
        }

        public StreamTypeFilter FilterByType
        {
            get { return _filterByType; }
            set { _filterByType = value; }
        }

        public MinevioPerson FilterPerson
        {
            get { return _filterPerson; }
            set { _filterPerson = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Get all the user streams, the callback is called when the streams loaded from the server differ from the cached ones
        /// </summary>
        /// <param name="callback">Callback to call with the streams</param>
        /// <returns>The cached streams (if exist) or null</returns>
        public List<UserStream> GetUserStreamsAsync(Action<List<UserStream>> callback)
        {
            ArgChecker.AssertArgNotNull(callback, "callback");

            ODC op = (new ODC("GetUserStreams"));
            IMinevioServiceProvider provider = _provider;
            CommonUtils.QueueUserWorkItemSafe(_log, () =>
            {
                // Runs a blocking user lookup on the worker thread to get the id whose streams are
                // requested.
                MinevioPerson currentUser = provider.UserService.GetCurrentUser();
                provider.StreamsService.GetPersonStreams(currentUser.Id.Id, (userStreams, exception) =>
                {
                    if (exception == null)
                    {
                        if (!_userStreams.ContainsKey(provider.UniqueId) ||
                            !_userStreams[provider.UniqueId].SequenceEqual(userStreams, new UserStreamCountEqualityComparer()))
                        {
                            _log.InfoFormat("Users streams updated. [Count: {0}]", userStreams.Count);

                            // The cache is updated before the callback is queued, so the callback
                            // receives the stored list.
                            _userStreams[provider.UniqueId] = userStreams;
                            OutlookContext.Context.InvokeFormAsync(() => callback(_userStreams[provider.UniqueId]));
                        }
                        else
                        {
                            op.SubOperation = "ignored";
                        }

                        op.AddOperationData(userStreams.Count);
                    }
                    else
                    {
                        _log.Error("Failed to load user streams", exception);

                        if (_userStreams == null)
                        {
                            OutlookContext.Context.InvokeFormAsync(() => callback(null));
                        }
                    }

                    op.Successful = exception == null;
                    op.Dispose();
                });
            });

            return _userStreams.GetValue(provider.UniqueId);
        }

        /// <summary>
        /// Show a stream
        /// </summary>
        /// <param name="stream">Stream to show</param>
        public void ShowStreamAsync(UserStream stream)
        {
            if (stream.Source == StreamSource.Inbox)
            {
                ShowInboxStream();
            }
            else
            {
                ShowCustomStream(stream);
            }
        }

        /// <summary>
        /// Refresh the current stream
        /// </summary>
        public void RefreshStreamAsync()
        {
            OutlookHelper.ClearSelectedItemAndContacts(this, _region.WindowHandle);
            ShowStreamAsync(_currentStream);
        }

        /// <summary>
        /// Load the next page for the current stream
        /// </summary>
        public void LoadMoreStreamItems()
        {
            if (_currentStream.Source == StreamSource.Inbox)
            {
                LoadInboxItems(true);
            }
            else
            {
                LoadCustomStream(_currentStream, true);
            }
        }

        /// <summary>
        /// Close the view.
        /// </summary>
        public void CloseView()
        {
            CloseStreamView();
        }

        /// <summary>
        /// Marks an item read/unread.
        /// </summary>
        /// <param name="uri">Item's URI.</param>
        /// <param name="read">True to mark item read, false to mark unread.</param>
        public void MarkItemReadUnread(string uri, bool read)
        {
            ODC op = new ODC("MarkStreamItemReadUnread", read);
            _provider.ContentService.MarkItemAsRead(uri, read, exception =>
            {
                if (exception != null)
                {
                    _log.Warn("Failed to mark item read", exception);
                }

                op.Successful = exception == null;
                op.Dispose();
            });
        }

        /// <summary>
        /// Preforms an mark all read of the inbox stream items
        /// </summary>
        public void MarkAllRead()
        {
            ODC op = new ODC("MarkInboxAllRead");
            _provider.StreamsService.MarkAllInboxItemsAsRead(ex =>
            {
                if (ex != null)
                {
                    _log.Warn("Failed to mark inbox all read", ex);
                }

                op.Successful = ex == null;
                op.Dispose();
            });
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Ignores events from other explorers. The order matters: state is reset before the
        /// provider is replaced and the inbox loaded. The shown event is raised last so other
        /// region controls in the table view close, while this handler's own check skips
        /// StreamsView.
        /// </summary>
        private void OnShowStreamEvent(object sender, ShowStreamEventArgs args)
        {
            if (_region.WindowHandle == args.SenderExplorerId)
            {
                AnalyticsUtils.SetFlag(AnalyticsState.OnStreamsView);
                ResetState();
                OutlookContext.Context.AppFolderHandler.SwitchToAppFolder(_region.WindowHandle);

                _region.ShowRegion();
                _provider = OutlookContext.Context.ProvidersManager.GetProviderById(args.ProviderId);
                ShowInboxStream();

                OutlookContext.Context.InvokeAsync(this, new MultiRegionControlShownEventArgs(_region.WindowHandle,
                    CustomExplorerRegionLocation.TableView, MultiRegionControlShownEventArgs.MultiRegionControl.StreamsView));
            }
        }

        /// <summary>
        /// Saving the unread filter to the cache lets the next handler construction start with the
        /// same setting.
        /// </summary>
        private void CloseStreamView()
        {
            _log.Info("Close streams view...");

            _region.HideRegion();
            _region.StreamsControl.Clear();
            _provider = null;
            OutlookContext.Context.OutlookCache.StreamsFilterUnread = _filterUnread;

            // False only when another region control, other than ProducteevView, replaced this
            // view.
            if (_switchToLastFolder)
            {
                OutlookContext.Context.AppFolderHandler.BackToLastFolder(_region.WindowHandle);
            }

            OutlookHelper.ClearSelectedItemAndContacts(this, _region.WindowHandle);
        }

        /// <summary>
        /// Cancels no request; a load still in flight can still complete, but any new load cancels
        /// it through the handle.
        /// </summary>
        private void ResetState()
        {
            _nextPageBeforeDate = null;
            _streamItems = new List<JsonObject>();
            _filterByType = StreamTypeFilter.All;
            _filterPerson = null;
            _switchToLastFolder = true;
            _currentStream = null;

            if (_region.StreamsControl != null)
            {
                _region.StreamsControl.Clear();
            }

            OutlookHelper.ClearSelectedItemAndContacts(this, _region.WindowHandle);
        }

        private void ShowInboxStream()
        {
            _currentStream = new UserStream(0, StreamSource.Inbox, GStrings.Streams_InboxStream);
            _region.StreamsControl.SetStreamName(GStrings.Streams_InboxStream);
            _region.StreamsControl.ShowMessage(string.Format(OStrings.Streams_Loading, GStrings.Streams_InboxStream));

            LoadInboxItems(false);
        }

        private void LoadInboxItems(bool nextPage)
        {
            _operationHandle.Cancel();
            _operationHandle = new OperationHandle();

            // A first page asks for 10 items and a next page for 20; the same count decides later
            // whether more pages exist.
            int count = nextPage ? 20 : 10;

            ODC op = new ODC("LoadStreamItems", string.Format("Inbox({0}|{1}|{2}|{3})", nextPage, _filterUnread, _filterByType, _filterPerson));
            // The callback checks the handle captured when the request is made, so a later load
            // cancels this one.
            OperationHandle opHandle = _operationHandle;
            // A zero person id means no person filter; the before value is sent only for next
            // pages.
            _provider.StreamsService.GetInboxStream(_filterUnread, _filterByType, _filterPerson != null ? _filterPerson.Id.Id : 0, nextPage ? _nextPageBeforeDate : null, null, count, opHandle, (jsonObject, exception) => OnStreamDataCallback(nextPage, count, opHandle, jsonObject, exception, op));
        }

        private void ShowCustomStream(UserStream stream)
        {
            _currentStream = stream;
            _region.StreamsControl.SetStreamName(stream.Name);
            _region.StreamsControl.ShowMessage(string.Format(OStrings.Streams_Loading, stream.Name));

            LoadCustomStream(stream, false);
        }

        private void LoadCustomStream(UserStream stream, bool nextPage)
        {
            _operationHandle.Cancel();
            _operationHandle = new OperationHandle();

            // The first page asks for 10 items and next pages for 30.
            int count = nextPage ? 30 : 10;

            ODC op = new ODC("LoadStreamItems", string.Format("{0}({1})", stream.Name, nextPage));
            OperationHandle opHandle = _operationHandle;
            _provider.StreamsService.GetCustomStream(stream.Id, nextPage ? _nextPageBeforeDate : null, count, opHandle, (jsonObject, exception) => OnStreamDataCallback(nextPage, count, opHandle, jsonObject, exception, op));
        }

        /// <summary>
        /// Runs on the provider's callback thread and hands the work to the form thread. Results
        /// for a canceled handle are dropped and the operation is marked canceled. Otherwise the
        /// paging state is updated and the list or a message is shown; on error the message
        /// replaces the list and paging state is left as it was.
        /// </summary>
        private void OnStreamDataCallback(bool nextPage, int count, OperationHandle opHandle, JsonObject jsonObject, Exception exception, ODC op)
        {
            if (!opHandle.IsCanceled)
            {
                SolvaTraContext.Context.InvokeFormAsync((() =>
                {
                    if (exception == null)
                    {
                        // Cleared before parsing so a response without a next link, or with no
                        // items, ends paging.
                        _nextPageBeforeDate = null;
                        if (!nextPage)
                        {
                            _streamItems = new List<JsonObject>();
                        }

                        JsonObject[] arrJsonObject = jsonObject.TryGetArray("list", false);
                        if (arrJsonObject.IsNullOrEmpty())
                        {
                            if (!nextPage)
                            {
                                _region.StreamsControl.ShowMessage(OStrings.Streams_NoItems);
                            }
                            else
                            {
                                // An empty next page re-shows the accumulated items with no
                                // load-more option.
                                _region.StreamsControl.ShowStreamList(_streamItems, false);
                            }

                            op.AddOperationData(0);
                        }
                        else
                        {
                            JsonObject[] jsonObjectArray = jsonObject["list"].Array;

                            // Counted before filtering. Asking for 20 and getting 20 means more
                            // pages may exist; getting 15 means this was the last page.
                            bool more = count <= jsonObjectArray.Length;
                            // Items without minevio.objectType, or with that specific objectType
                            // value, are left out of the list.
                            JsonObject[] objects = jsonObjectArray.Where(x => x["minevio"] != null && x["minevio"]["objectType"] != null && ((string)x["minevio"]["objectType"] != "-1805099612")).ToArray();

                            _streamItems.AddRange(objects);
                            _nextPageBeforeDate = ExtractBeforeParameter(jsonObject);

                            _region.StreamsControl.ShowStreamList(_streamItems, more);

                            op.AddOperationData(objects.Length);
                            op.AddOperationData(more);
                        }
                    }
                    else
                    {
                        _region.StreamsControl.ShowMessage(OStrings.Streams_FailedStreamLoad);
                    }

                    op.Successful = exception == null;
                    op.Dispose();

                }));
            }
            else
            {
                op.Cancel();
            }
        }

        /// <summary>
        /// Pulls the before query value out of links.next. For "a?before=XYZ&amp;n=1", "before=" is
        /// at index 2 and '&amp;' at 12, giving length 12-2-7 = 3 from index 9, which is "XYZ".
        /// Without a '&amp;', the rest of the URL is taken. It returns null when there are no
        /// links, no next URL or no before parameter.
        /// </summary>
        private static string ExtractBeforeParameter(JsonObject jsonObject)
        {
            JsonObject links = jsonObject.TryGetValue("links");
            string nextUrl = links != null ? links.TryGetString("next") : null;
            if (nextUrl != null)
            {
                int index = nextUrl.IndexOf("before=", StringComparison.InvariantCultureIgnoreCase);
                if (index > -1)
                {
                    int equal = nextUrl.IndexOf('&', index);
                    return nextUrl.Substring(index + 7, (equal > -1 ? equal - index : nextUrl.Length - index) - 7);
                }
            }

            return null;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Only a switch in this explorer to a folder other than the app folder closes the view,
        /// and only while it is on.
        /// </summary>
        private void OnExplorerFolderChangedEvent(object sender, ExplorerFolderChangedEventArgs args)
        {
            if (_region.ViewOn && args.SenderExplorerId == _region.WindowHandle && args.FolderIdentity != OutlookFolderIdentity.MinevioApplicationFolder)
            {
                _log.InfoFormat("Folder switch to non app folder, close streams view... [{0}]", args.FolderIdentity);
                CloseStreamView();
            }
        }

        /// <summary>
        /// A changed account on the active provider makes the cached streams stale, so that entry
        /// is dropped and the inbox reloads from scratch.
        /// </summary>
        private void OnUserNameChangedEvent(object sender, UserNameChangedEventArgs args)
        {
            if (_region.Visible && _provider.UniqueId == args.ProviderUniqueId)
            {
                _log.InfoFormat("Active provider account changed, refreshing streams view.. [{0}]", args.ProviderUniqueId);

                ResetState();
                _userStreams.Remove(_provider.UniqueId);
                ShowInboxStream();
            }
        }

        /// <summary>
        /// Closes the view when the active provider is no longer among the providers the manager
        /// reports.
        /// </summary>
        private void OnProviderManagerChangedEvent(object sender, MinevioProvidersChangedEventArgs args)
        {
            if (_region.Visible && !OutlookContext.Context.ProvidersManager.GetProviders(false).Contains(_provider))
            {
                _log.InfoFormat("Active provider disconnected, close streams view...");
                CloseStreamView();
            }
        }

        /// <summary>
        /// Only another control in this explorer's table view closes the streams view, and the
        /// ProducteevView control is the only one that still lets it return to the last folder.
        /// </summary>
        private void OnMultiRegionControlShownEvent(object sender, MultiRegionControlShownEventArgs args)
        {
            if (_region.Visible && args.SenderExplorerId == _region.WindowHandle && args.Location == CustomExplorerRegionLocation.TableView && args.Control != MultiRegionControlShownEventArgs.MultiRegionControl.StreamsView)
            {
                _log.InfoFormat("Another region control opened, close streams view... [{0}]", args.Control);

                if (args.Control != MultiRegionControlShownEventArgs.MultiRegionControl.ProducteevView)
                {
                    _switchToLastFolder = false;
                }

                CloseStreamView();
            }
        }

        /// <summary>
        /// Ignored when no view is active. Otherwise it resets the attempt count and replaces any
        /// running poll with a fresh one-shot timer, so repeated refreshes restart the 20-attempt
        /// window from the newest timestamp.
        /// </summary>
        private void OnRefreshCurrentStream(object sender, RefreshCurrentStreamEventArgs e)
        {
            if (_provider == null)
            {
                return;
            }
            _latestItemCreatedAfter = e.LatestItemCreatedAfter;
            _numberOfRetriesCheckNewRecords = 0;
            StopPollingTimer();
            _pollingTimerCheckNewRecords = new Timer(new TimerCallback(CheckForNewRecords), null, _delayPollingCheckNewRecords, TimeSpan.FromMilliseconds(-1));
        }

        #endregion

        #region Member Variables

        private static readonly ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #endregion
    }
}
