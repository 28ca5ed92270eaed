/*
 * Adds an in-Outlook search to each explorer window and keeps one SearchPreviewHandler per
 * explorer while a search is open there. Initialize creates the index handler, adds the toggle
 * region, and runs InitSearchEnabled either at once or when a later enable event arrives.
 * InitSearchEnabled adds the results and search bar regions and subscribes the search handlers. A
 * search creates the explorer's preview handler over a shared PreviewFolderPool. Showing another
 * table-view control, leaving for another folder or deactivating the search raises a
 * CloseSearchEventArgs, and closing the explorer disposes its handler directly.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Office.Common.ContextEvents;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Objects.SearchResults;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.CustomRegions.Entities;
using SolvaTra.Outlook.Common.Entities;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Outlook.Common.Events.Search;
using EltaRel.Components.Search.Regions;

namespace EltaRel.Components.Search
{
    public sealed class SuperSearchComponent : SolvaTra.Common.ComponentBase
    {
        /// <summary>
        /// Keyed by explorer window handle; an entry exists only from the first search in that
        /// explorer until its search is closed or the explorer closes, so the other handlers use
        /// ContainsKey as the test for an open search there.
        /// </summary>
        private readonly Dictionary<IntPtr, SearchPreviewHandler> _previewHandlers = new Dictionary<IntPtr, SearchPreviewHandler>();

        #region Fields

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IndexSearchHandler _indexSearchHandler;
        /// <summary>
        /// Set by InitSearchEnabled and never reset, so regions and subscriptions are added at most
        /// once even if enable events repeat; a later disable does not undo them.
        /// </summary>
        private bool _initialized;

        /// <summary>
        /// Created lazily on the first search and shared by every preview handler; it is replaced
        /// with a new pool when creating a handler on the current pool throws.
        /// </summary>
        private PreviewFolderPool _folderPool;

        #endregion Fields

        #region Properties

        public override string Name
        {
            get
            {
                return "InsideSearch";
            }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Sets up index search and the search toggle, then turns on the full search now or when it
        /// is enabled later.
        /// </summary>
        public override void Initialize()
        {
            _indexSearchHandler = new IndexSearchHandler();

            // The toggle region is added whether or not search is enabled, but never on 2003.
            if (!SolvaTraContext.Is2003())
            {
                OutlookContext.Context.CustomRegionsManager.AddCustomRegion<SearchToggleRegion>(
                    CustomExplorerRegionLocation.TopTableView,
                    false);
            }

            //by default enable, could be disabled from reg
            if (OutlookContext.Context.Capabilities.SuperSearchEnabled ?? true)
            {
                InitSearchEnabled();
            }

            // Subscribed after the possible immediate InitSearchEnabled call, so an enable event
            // that arrives later starts it only if it has not already run.
            OutlookContext.Context.GetEventHolder<SuperSearchEnableChangedEventArgs>().Event +=
                OnSuperSearchEnableChangedEvent;
        }

        /// <summary>
        /// Unsubscribes every handler added by Initialize and InitSearchEnabled, including those
        /// added only when search was enabled. Preview handlers get false, the same flag
        /// CloseSearchInExplorer passes as switchToLastFolder, and the dictionary itself is not
        /// cleared.
        /// </summary>
        public override void Dispose()
        {
            _indexSearchHandler.SafeDispose(true);

            foreach (var view in _previewHandlers.Values)
            {
                view.Dispose(false);
            }

            OutlookContext.Context.GetEventHolder<SuperSearchEnableChangedEventArgs>().Event -=
                OnSuperSearchEnableChangedEvent;
            OutlookContext.Context.GetEventHolder<CloseSearchEventArgs>().Interceptor -= OnCloseSearchEvent;
            OutlookContext.Context.GetEventHolder<InvokeSearchEventArgs>().Interceptor -= OnUpdateSearchGuid;
            OutlookContext.Context.GetEventHolder<MultiRegionControlShownEventArgs>().Event -=
                OnMultiRegionControlShownEvent;
            OutlookContext.Context.GetEventHolder<SuperSearchActiveChangedEventArgs>().Event -=
                OnSwitchSearchProviderEvent;
            OutlookContext.Context.GetEventHolder<FeedSelectedEventArgs>().Event -= OnFeedSelectedEvent;
            OutlookContext.Context.GetEventHolder<InvokeSearchEventArgs>().Event -= OnInvokeSearchEvent;
            OutlookContext.Context.GetEventHolder<ExplorerFolderChangedEventArgs>().Event -=
                OnExplorerFolderChangedEvent;
            OutlookContext.Context.GetEventHolder<InstanceCloseEventArgs>().Event -= OnExplorerClosed;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Only reacts to enabling; an event with Enabled false, or any event after initialization,
        /// does nothing.
        /// </summary>
        private void OnSuperSearchEnableChangedEvent(object sender, SuperSearchEnableChangedEventArgs args)
        {
            if (!_initialized && args.Enabled)
            {
                InitSearchEnabled();
            }
        }

        private void InitSearchEnabled()
        {
            _log.Debug("Init search form...");
            // Set before the regions and subscriptions are added, so a reentrant enable event
            // cannot start a second initialization.
            _initialized = true;

            OutlookContext.Context.CustomRegionsManager.AddCustomRegion<SearchResultsRegion>(
                CustomExplorerRegionLocation.TableView,
                true);

            if (SolvaTraContext.Is2003())
            {
                _log.Debug("Init 2003 forms...");
                OutlookContext.Context.CustomRegionsManager.AddCustomRegion<SearchBar2003Region>(
                    CustomExplorerRegionLocation.TopTableView,
                    false);
            }
            else
            {
                _log.DebugFormat("Init 2007 forms...");
                OutlookContext.Context.CustomRegionsManager.AddCustomRegion<SearchBar2007Region>(
                    CustomExplorerRegionLocation.SearchBar,
                    false);
            }

            // InvokeSearchEventArgs is subscribed twice: as an interceptor to record the search
            // guid and as an event to create the preview handler.
            OutlookContext.Context.GetEventHolder<CloseSearchEventArgs>().Interceptor += OnCloseSearchEvent;
            OutlookContext.Context.GetEventHolder<InvokeSearchEventArgs>().Interceptor += OnUpdateSearchGuid;
            OutlookContext.Context.GetEventHolder<MultiRegionControlShownEventArgs>().Event +=
                OnMultiRegionControlShownEvent;
            OutlookContext.Context.GetEventHolder<SuperSearchActiveChangedEventArgs>().Event +=
                OnSwitchSearchProviderEvent;
            OutlookContext.Context.GetEventHolder<FeedSelectedEventArgs>().Event += OnFeedSelectedEvent;
            OutlookContext.Context.GetEventHolder<InvokeSearchEventArgs>().Event += OnInvokeSearchEvent;
            OutlookContext.Context.GetEventHolder<ExplorerFolderChangedEventArgs>().Event +=
                OnExplorerFolderChangedEvent;
            OutlookContext.Context.GetEventHolder<InstanceCloseEventArgs>().Event += OnExplorerClosed;
        }

        /// <summary>
        /// Disposes without switching folders and drops the entry; unlike CloseSearchInExplorer it
        /// neither clears the SearchGuid nor clears the selection.
        /// </summary>
        private void OnExplorerClosed(object sender, InstanceCloseEventArgs e)
        {
            SearchPreviewHandler view;
            if (_previewHandlers.TryGetValue(e.SenderExplorerId, out view))
            {
                view.Dispose(false);
                _previewHandlers.Remove(e.SenderExplorerId);
            }
        }

        //search event
        private void OnInvokeSearchEvent(object sender, InvokeSearchEventArgs e)
        {
            // Searches that are not the current operation are ignored entirely, so no pool or
            // handler is created for them.
            if (e.IsCurrentOperation())
            {
                _log.InfoFormat("Start search guid... [Q: {0}] [P: {1}] [Old: {2}] [New: {3}]", e.Term, sender, e.Guid,
                    e.Guid);

                AnalyticsUtils.SetFlag(AnalyticsState.FirstSearchMade);

                // First search in any explorer creates the pool that all later preview handlers
                // share.
                if (_folderPool == null)
                {
                    _folderPool = new PreviewFolderPool();
                }

                // Only the first search in an explorer builds a handler and raises the search
                // results shown event; later searches in the same explorer reuse both.
                if (!_previewHandlers.ContainsKey(e.SenderExplorerId))
                {
                    try
                    {
                        _previewHandlers[e.SenderExplorerId] = new SearchPreviewHandler(e.SenderExplorerId, _folderPool);
                    }
                        /*
                         * since re-using preview folder pool, if some folder is deleted from preview folder, we won't know
                         * and will keep trying to use it forever, this is a way to fix it
                         */
                    catch (Exception ex)
                    {
                        // Retries once on a fresh pool; if the second attempt also throws, the
                        // exception leaves this handler, no entry is added, and no shown event is
                        // raised.
                        _log.Error("Failed to create search preview handler, try recreating preview folder pool...", ex);
                        _folderPool = new PreviewFolderPool();
                        _previewHandlers[e.SenderExplorerId] = new SearchPreviewHandler(e.SenderExplorerId, _folderPool);
                    }

                    // inform that the search results are shown now
                    OutlookContext.Context.InvokeAsync(
                        this,
                        new MultiRegionControlShownEventArgs(
                            e.SenderExplorerId,
                            CustomExplorerRegionLocation.TableView,
                            MultiRegionControlShownEventArgs.MultiRegionControl.SearchResults));
                }
            }
        }

        /// <summary>
        /// Records the active search guid on the explorer context; CloseSearchInExplorer resets it
        /// to Guid.Empty.
        /// </summary>
        private static void OnUpdateSearchGuid(object sender, InvokeSearchEventArgs args)
        {
            OutlookContext.Context.GetExplorerContext(args.SenderExplorerId).SearchGuid = args.Guid;
        }

        private void OnCloseSearchEvent(object sender, CloseSearchEventArgs args)
        {
            // A zero handle means the close applies to every open explorer, each with the same
            // switchToLastFolder flag.
            if (args.SenderExplorerId != IntPtr.Zero)
            {
                CloseSearchInExplorer(OutlookContext.Context.GetExplorerContext(args.SenderExplorerId),
                    args.SwitchToLastFolder);
            }
            else
            {
                foreach (var explorerContext in OutlookContext.Context.ExplorerContexts)
                {
                    CloseSearchInExplorer(explorerContext, args.SwitchToLastFolder);
                }
            }
        }

        /// <summary>
        /// Closes this explorer's search when a different control takes the table view. Example:
        /// with a search open, GroupOrUserItemSelected closes it with switchToLastFolder true,
        /// while any other non-search-results control closes it with false. Nothing happens if no
        /// search is open there or the location is not TableView.
        /// </summary>
        private void OnMultiRegionControlShownEvent(object sender, MultiRegionControlShownEventArgs args)
        {
            if (_previewHandlers.ContainsKey(args.SenderExplorerId) && args.Location ==
                CustomExplorerRegionLocation.TableView &&
                args.Control != MultiRegionControlShownEventArgs.MultiRegionControl.SearchResults)
            {
                _log.InfoFormat("Another region control opened, close super-search results view... [{0}]", args.Control);
                OutlookContext.Context.Invoke(
                    this,
                    new CloseSearchEventArgs(
                        args.SenderExplorerId,
                        args.Control == MultiRegionControlShownEventArgs.MultiRegionControl.GroupOrUserItemSelected));
            }
        }

        private void CloseSearchInExplorer(ExplorerContext explorerContext, bool switchToLastFolder)
        {
            // Clearing the guid, disposing and then removing keeps the explorer context and the
            // dictionary consistent; Remove on a missing key just returns false, so this also runs
            // for explorers without a handler.
            explorerContext.SearchGuid = Guid.Empty;
            var previewHandler = _previewHandlers.GetValue(explorerContext.ExplorerHandle);
            if (previewHandler != null)
            {
                previewHandler.Dispose(switchToLastFolder);
            }
            _previewHandlers.Remove(explorerContext.ExplorerHandle);

            // Selection is cleared even when the explorer had no preview handler.
            OutlookHelper.ClearSelectedItemAndContacts(this, explorerContext.ExplorerHandle);
        }

        /// <summary>
        /// Any switch to a folder other than MinevioApplicationFolder closes an open search and
        /// asks for a return to the last folder; exceptions are logged and swallowed so the folder
        /// change itself goes on.
        /// </summary>
        private void OnExplorerFolderChangedEvent(object sender, ExplorerFolderChangedEventArgs e)
        {
            try
            {
                SearchPreviewHandler view;
                if (e.FolderIdentity != OutlookFolderIdentity.MinevioApplicationFolder && _previewHandlers.TryGetValue(
                    e.SenderExplorerId,
                    out view))
                {
                    _log.Info("Folder switch to non hidden folder, close search...");
                    OutlookContext.Context.Invoke(
                        this,
                        new CloseSearchEventArgs(e.SenderExplorerId, true));
                }
            }
            catch (Exception ex)
            {
                _log.Error("Exception in folder switch handler", ex);
            }
        }

        /// <summary>
        /// Turning this search on clears Outlook's built-in quick search box, by ribbon command on
        /// 2010 or later and by command bar id on 2007; on 2003 nothing is cleared. Turning it off
        /// closes the search in the sender's explorer with switchToLastFolder true.
        /// </summary>
        private void OnSwitchSearchProviderEvent(object sender, SuperSearchActiveChangedEventArgs e)
        {
            try
            {
                if (e.SuperSearchActive)
                {
                    if (SolvaTraContext.Is2010OrAbove())
                    {
                        OutlookHelper.ExecuteCommandMso("QuickSearchCancel");
                    }
                    else if (!SolvaTra.Common.Context.SolvaTraContext.Is2003())
                    {
                        OutlookHelper.ExecuteCommandBar(7261); //clear S.search box
                    }
                }
                else
                {
                    OutlookContext.Context.Invoke(
                        this,
                        new CloseSearchEventArgs(e.SenderExplorerId, true));
                }
            }
            catch (Exception ex)
            {
                _log.Error("Exception in switch search provider", ex);
            }
        }

        private void OnFeedSelectedEvent(object sender, FeedSelectedEventArgs e)
        {
            // A window with no open search has no preview handler, so nothing is previewed or
            // cleared there.
            var item = e.Feed as ISearchResultItem;
            // A null feed or one that is not a search result ends in the else branch, which clears
            // the explorer's preview only if it currently shows an item.
            if (item != null)
            {
                _log.InfoFormat("Search feed selected... [{0}]", e.Feed.Type);

                if (e.Feed.Type == SocialDataTypes.EmailFirstRecipient || e.Feed.Type == SocialDataTypes.EmailFirstRecipientAppoinment ||
                    e.Feed.Type == SocialDataTypes.Attachment)
                {
                    // Only mails, appointments and attachments get a preview. Other search result
                    // types leave the current preview as it is.
                    _previewHandlers.GetValue(e.SenderExplorerId)?.PreviewItem(item);
                }
            }
            else if (_previewHandlers.ContainsKey(e.SenderExplorerId) && _previewHandlers[e.SenderExplorerId].HasItem)
            {
                _previewHandlers[e.SenderExplorerId].ClearPreview();
            }

            //clear contact selection (if 2010/contact select using subject)
            if (e.Feed != null && e.Feed.Type == SocialDataTypes.Contact)
            {
                // Handled separately from the preview step, so a contact feed can also clear or
                // keep a preview above. The item selection is cleared first, then a contact
                // selection is raised with the trimmed name and mail; markAsCurrentContact is true
                // only when the social bar is Full.
                OutlookContext.Context.Invoke(this, new ItemSelectedEventArgs(e.SenderExplorerId));
                var markAsCurrentContact =
                    OutlookContext.Context.GetExplorerContext(e.SenderExplorerId).SocialBarState ==
                    SocialBarState.Full;

                // Raised with the original sender rather than this component as the source.
                OutlookContext.Context.Invoke(
                    sender,
                    new ContactSelectedEventArgs(
                        e.Feed.Description.Trim(),
                        e.Feed.AuthorMail.Trim(),
                        null,
                        markAsCurrentContact,
                        e.SenderExplorerId,
                        false));
            }
        }

        #endregion Private Methods
    }
}
