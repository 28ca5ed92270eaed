/*
 * Shows one explorer window's search results as groups of feeds in a white, double-buffered
 * scrolling panel, which is laid out again and repainted whenever the feeds handler reports a
 * change. Keyboard focus is moved to the explorer's table view, and that window is subclassed once
 * so its key messages are intercepted while this control is visible. Arrow, Home, End, Enter and
 * the two mouse-button virtual keys go to the groups, Escape requests closing the search, and
 * keyboard messages are marked handled. Close, focus and selection events from the shared context
 * are acted on only when they carry this window's handle.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using CommonUI.LightUi;
using CommonUI.Misc;
using SolvaTra.Common.Context;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects.SearchResults;
using SolvaTra.Common.Win32;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Outlook.Common.Events.Search;
using Office.Common.ContextEvents;
using EltaRel.UI.SearchFeeds;
using User32 = SolvaTra.Common.Win32.User32;

namespace EltaRel.UI.Search
{
    internal sealed class SearchResultsListControl : ScrollableVerticalControl
    {
        private readonly IntPtr _explorerHandle;
        private readonly FeedsGroupsControl _feedsGroups;
        /// <summary>
        /// Created and subscribed here; its FeedsUpdated event drives OnFeedsUpdated.
        /// </summary>
        private readonly SearchResultsFeedsHandler _searchResultsFeedsHandler;
        private readonly static ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Hooks the table view's window procedure; its Handle stays zero until the first focus or
        /// selection event attaches it in SetFocusAndSubclass.
        /// </summary>
        private readonly CustomSubclass _tableViewKeyStrokesSubClass;

        public SearchResultsListControl(IntPtr explorerHandle)
        {
            _explorerHandle = explorerHandle;

            BackColor = Color.White;
            DoubleBuffered = true;

            _feedsGroups = new FeedsGroupsControl(this, explorerHandle);
            _feedsGroups.ExpandedGroupChanged += OnExpandedGroupChanged;
            _searchResultsFeedsHandler = new SearchResultsFeedsHandler(explorerHandle);
            _searchResultsFeedsHandler.FeedsUpdated += OnFeedsUpdated;

            _tableViewKeyStrokesSubClass = new CustomSubclass("SearchResultsTableViewKeyboard");
            _tableViewKeyStrokesSubClass.OnCallWndProc += OnTableViewWndProc;

            SolvaTraContext.Context.GetEventHolder<CloseSearchEventArgs>().Event += OnCloseSearchEvent;
            SolvaTraContext.Context.GetEventHolder<SetSearchFocusEventArgs>().Event += OnSetSearchFocusEvent;
            SolvaTraContext.Context.GetEventHolder<FeedSelectedEventArgs>().Event += OnFeedSelectedEvent;
            SolvaTraContext.Context.GetEventHolder<FeedDoubleClickedEventArgs>().Event += OnFeedDoubleClickedEvent;
        }

        public int ExpandedGroupIndex
        {
            get
            {
                return _feedsGroups.ExpandedGroupIndex;
            }
            set
            {
                _feedsGroups.ExpandedGroupIndex = value;
            }
        }

        /// <summary>
        /// Passes the groups control's expanded-group index on to the owner of this control.
        /// </summary>
        public event Action<int> ExpandedGroupChanged;

        private void OnExpandedGroupChanged(int expandedGroup)
        {
            if (ExpandedGroupChanged != null)
            {
                ExpandedGroupChanged(expandedGroup);
            }
        }

        /// <summary>
        /// Hands the handler's live feed view to the groups, then runs layout again so the scroll
        /// height follows the new content, and repaints.
        /// </summary>
        private void OnFeedsUpdated()
        {
            _feedsGroups.UpdateData(_searchResultsFeedsHandler.Feeds);
            PerformLayout();
            Invalidate();
        }

        /// <summary>
        /// The null checks guard layout passes that can run before the constructor assigns
        /// _feedsGroups. The groups get their width first, then the scroll height is set to their
        /// bottom plus 4 pixels. If that toggles the scrollbar, the available width has changed, so
        /// width and layout are redone once and the height is set again. Example: groups growing
        /// from 300 to 600 pixels in a 400 pixel view make the scrollbar appear and trigger the
        /// second pass.
        /// </summary>
        protected override void OnLayout(LayoutEventArgs levent)
        {
            if (_feedsGroups != null)
            {
                _feedsGroups.Width = GetWidth();
            }
            base.OnLayout(levent);
            if (_feedsGroups != null && SetScrollClientHeight(_feedsGroups.Bottom + 4))
            {
                _feedsGroups.Width = GetWidth();
                _feedsGroups.PerformLayout();
                SetScrollClientHeight(_feedsGroups.Bottom + 4);
            }
        }
        /// <summary>
        /// Returns true when assigning the height changed ScrollVisible, which OnLayout uses to
        /// decide on a second pass.
        /// </summary>
        private bool SetScrollClientHeight(int scrollClientHeight)
        {
            bool scrollVisibleState = ScrollVisible;
            ScrollClientHeight = scrollClientHeight;
            return scrollVisibleState != ScrollVisible;
        }
        private void OnCloseSearchEvent(object sender, CloseSearchEventArgs e)
        {
            if (e.SenderExplorerId == _explorerHandle)
            {
                // Only the groups are cleared; the handler keeps its feeds until the next search
                // rebuilds them.
                _feedsGroups.ClearData();
            }
        }
        private void OnSetSearchFocusEvent(object sender, SetSearchFocusEventArgs e)
        {
            if (e.SenderExplorerId == _explorerHandle)
            {
                // After moving focus, the groups receive the Down key as if it had been pressed
                // once.
                SetFocusAndSubclass();
                _feedsGroups.HandleKeyDown(VirtualKeys.Arrow_Down);
            }
        }
        private void OnFeedSelectedEvent(object sender, FeedSelectedEventArgs e)
        {
            if (e.SenderExplorerId == _explorerHandle)
            {
                SetFocusAndSubclass();
            }
        }
        /// <summary>
        /// Focus goes to the explorer's table view, not this control, which is why keystrokes are
        /// read by subclassing that window. The Handle check attaches the subclass only on the
        /// first call; later calls just move focus again.
        /// </summary>
        private void SetFocusAndSubclass()
        {
            var tableViewHandle = _explorerHandle.GetTableView();
            User32.SetFocus(tableViewHandle);
            if (_tableViewKeyStrokesSubClass.Handle == IntPtr.Zero)
            {
                _log.DebugFormat("Set search result table view key strokes subclass... [Explorer: 0x{0}] [TableView: 0x{1}]", _explorerHandle.ToString("x"), tableViewHandle.ToString("x"));
                _tableViewKeyStrokesSubClass.Handle = tableViewHandle;
            }
        }
        /// <summary>
        /// Runs for each message the table view receives but acts only while this control is
        /// visible. Key-down of the listed navigation keys is forwarded to the groups, and Escape
        /// sends an asynchronous close request. Every keyboard-family message, including key-up,
        /// character, IME and system keys, is flagged handled whether or not it was forwarded. The
        /// return value is always zero.
        /// </summary>
        private IntPtr OnTableViewWndProc(IntPtr hwnd, int uMsg, IntPtr wParam, IntPtr lParam, IntPtr oldWindowProc, ref bool handled)
        {
            if (Visible)
            {
                if (uMsg == User32.WmConstants.Keydown)
                {
                    var virtualKey = wParam.ToInt32();
                    if (virtualKey == (int)VirtualKeys.Arrow_Down ||
                        virtualKey == (int)VirtualKeys.Arrow_Up ||
                        virtualKey == (int)VirtualKeys.Arrow_Left ||
                        virtualKey == (int)VirtualKeys.Arrow_Right ||
                        virtualKey == (int)VirtualKeys.Home ||
                        virtualKey == (int)VirtualKeys.End ||
                        virtualKey == (int)VirtualKeys.LeftButton ||
                        virtualKey == (int)VirtualKeys.RightButton ||
                        virtualKey == (int)VirtualKeys.Enter)
                    {
                        _log.DebugFormat("Handle key down in search results... [{0}]", (VirtualKeys)(ushort)virtualKey);
                        _feedsGroups.HandleKeyDown((VirtualKeys)(ushort)virtualKey);
                    }
                    else if (virtualKey == (int)VirtualKeys.Escape)
                    {
                        OutlookContext.Context.InvokeAsync(this, new CloseSearchEventArgs(_explorerHandle, true));
                    }
                }
                bool handle = false;
                switch (uMsg)
                {
                    case User32.WmConstants.Keydown:
                    case User32.WmConstants.Keyup:
                    case User32.WmConstants.Char:
                    case User32.WmConstants.UniChar:
                    case User32.WmConstants.CharToItem:
                    case User32.WmConstants.KeyDead:
                    case User32.WmConstants.Hotkey:
                    case User32.WmConstants.GetHotkey:
                    case User32.WmConstants.SetHotkey:
                    case User32.WmConstants.SystemChar:
                    case User32.WmConstants.VkeyToItem:
                    case User32.WmConstants.SystemKeyDead:
                    case User32.WmConstants.ImeKeydown:
                    case User32.WmConstants.ImeKeyup:
                    case User32.WmConstants.ImeComposition:
                    case User32.WmConstants.SystemKeydown:
                    case User32.WmConstants.SystemKeyup:
                        handle = true;
                        break;
                }
                if (handle)
                {
                    handled = true;
                }
            }
            return IntPtr.Zero;
        }
        private void OnFeedDoubleClickedEvent(object sender, FeedDoubleClickedEventArgs e)
        {
            // Only contact items whose Type is Contact react; the contact's name is broadcast as a
            // new search for this window, which the feeds handler answers by clearing and
            // rebuilding its feeds.
            if (e.Feed is ContactSearchResultItem && e.Feed.Type == SocialDataTypes.Contact)
            {
                var contactName = ((ContactSearchResultItem)e.Feed).ContactName;
                OutlookContext.Context.InvokeAsync(this, new InvokeSearchEventArgs(_explorerHandle, contactName));
            }
        }
        /// <summary>
        /// Detaches the handlers this control attached to its children and to the context's event
        /// holders, then runs the base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _log.Info("Dispose...");
                _feedsGroups.ExpandedGroupChanged -= OnExpandedGroupChanged;
                _searchResultsFeedsHandler.FeedsUpdated -= OnFeedsUpdated;
                SolvaTraContext.Context.GetEventHolder<CloseSearchEventArgs>().Event -= OnCloseSearchEvent;
                SolvaTraContext.Context.GetEventHolder<SetSearchFocusEventArgs>().Event -= OnSetSearchFocusEvent;
                SolvaTraContext.Context.GetEventHolder<FeedSelectedEventArgs>().Event -= OnFeedSelectedEvent;
                SolvaTraContext.Context.GetEventHolder<FeedDoubleClickedEventArgs>().Event -= OnFeedDoubleClickedEvent;
            }
            base.Dispose(disposing);
        }
    }
}
