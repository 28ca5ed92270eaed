/*
 * Draws stream entries as a scrollable list of reusable StreamItem components plus an optional
 * load-more link. Mouse and key input become selection, read-state changes and opening entries in
 * the browser. ShowStreamList reuses or creates items for the given entries and hides the rest, so
 * the visible items always form a prefix of _items; VisibleItems and layout rely on this.
 * Read-state changes are passed to the handler only for the inbox stream, and only when the item
 * actually changed and has a url.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CommonUI;
using CommonUI.LightUi;
using CommonUI.Misc;
using EltaRel.Components.Streams;
using SolvaTra.Common.Cache;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common.Strings;

namespace EltaRel.UI.Streams
{
    /// <summary>
    /// The scrollable list of stream entries. A click selects an entry, marks it read and opens it;
    /// a click on its read/unread icon only toggles the read state. Up and Down move the selection and
    /// Enter opens it. A "load more" link at the end asks the handler for the next page.
    /// </summary>
    internal sealed class StreamsListControl : ScrollableVerticalControl
    {
        /// <summary>
        /// The handler supplies the current stream and receives mark-read and load-more requests.
        /// </summary>
        private readonly StreamViewHandler _handler;
        private readonly List<StreamItem> _items = new List<StreamItem>();
        private readonly LightLabel _loadMoreLabel;
        /// <summary>
        /// -1 means nothing is selected; otherwise this is an index into _items.
        /// </summary>
        private int _selectedIndex = -1;
        /// <summary>
        /// Recomputed on each ShowStreamList. Read changes are sent through the handler only while
        /// this is true.
        /// </summary>
        private bool _isInbox;

        public StreamsListControl(StreamViewHandler handler)
        {
            _handler = handler;
            BackColor = Color.White;
            DoubleBuffered = true;
            TabStop = true;
            _loadMoreLabel = new LightLabel(this, OStrings.Streams_LoadMore, RenderUtils.Segoe9, RenderUtils.LinkBlueColor, true) { HoverFont = RenderUtils.Segoe9Underline, Visible = false };
            _loadMoreLabel.Click += OnLoadMoreClick;
        }

        public void ShowStreamList(List<JsonObject> streamItems, DiskImageCache imageCache, bool hasMore)
        {
            // This is decided on each call from the handler's current stream, so switching streams
            // changes how later read toggles are sent.
            _isInbox = _handler.CurrentStream != null && _handler.CurrentStream.Source == SolvaTra.Common.Enums.StreamSource.Inbox;
            for (var i = 0; i < streamItems.Count; i++)
            {
                StreamItem item;
                if (_items.Count <= i)
                {
                    // Items are parented to this control and share one click handler. They are
                    // never removed, only hidden.
                    item = new StreamItem(this) { HandleMouse = true };
                    item.Click += OnItemClick;
                    _items.Add(item);
                }
                else
                {
                    item = _items[i];
                }
                item.Visible = true;
                item.SetData(streamItems[i], imageCache, _isInbox);
                // The last entry has no separator line.
                item.DrawLine = i < streamItems.Count - 1;
            }
            for (var i = streamItems.Count; i < _items.Count; i++)
            {
                _items[i].Visible = false;
            }
            _loadMoreLabel.Visible = hasMore;
            // For example, with entry 7 selected and a new list of 5 entries, the selection is
            // dropped. A smaller index keeps its position, whatever entry now sits there.
            if (_selectedIndex >= streamItems.Count)
            {
                _selectedIndex = -1;
            }
            // Layout positions the items and sets the scroll height before the repaint.
            PerformLayout();
            Invalidate();
        }

        public void Clear()
        {
            // Items are hidden, not discarded, so the next ShowStreamList reuses them.
            foreach (var item in _items)
            {
                item.Visible = false;
            }
            _loadMoreLabel.Visible = false;
            _selectedIndex = -1;
            ScrollValue = 0;
            Invalidate();
        }

        /// <summary>
        /// Shows every entry as read (the handler marks them at the server).
        /// </summary>
        public void MarkAllRead()
        {
            foreach (var item in VisibleItems)
            {
                item.SetReadUnread(true, true);
            }
            Invalidate();
        }

        private IEnumerable<StreamItem> VisibleItems
        {
            // TakeWhile stops at the first hidden item, which is correct because ShowStreamList
            // always shows a prefix.
            get { return _items.TakeWhile(i => i.Visible); }
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            var width = GetWidth();
            var top = 0;
            foreach (var item in VisibleItems)
            {
                item.Location = new Point(0, top);
                item.Width = width;
                item.PerformLayout();
                top = item.Bottom;
            }
            if (_loadMoreLabel.Visible)
            {
                _loadMoreLabel.PerformLayout();
                // The link is centred horizontally, with a 6 px scaled gap above and below.
                _loadMoreLabel.Location = new Point((width - _loadMoreLabel.Width) / 2, top + HiDpiUtils.ScaleValue(6));
                top = _loadMoreLabel.Bottom + HiDpiUtils.ScaleValue(6);
            }
            // The scroll height is at least 1, so it is never zero even with an empty list.
            ScrollClientHeight = Math.Max(1, top);
        }

        private void OnItemClick(LightComponent component, LightMouseEventArgs e)
        {
            var item = (StreamItem)component;
            // The control takes focus so the arrow keys and Enter reach it after a click.
            Focus();
            // A click on the read/unread icon only toggles the read state and leaves the selection
            // as it is.
            if (item.IsOnReadUnreadIcon(e.Location))
            {
                SetRead(item, !item.IsRead);
                return;
            }
            Select(_items.IndexOf(item));
            Open(item);
        }

        private void SetRead(StreamItem item, bool read)
        {
            var url = ((JsonObject)item.Tag).TryGetString("url");
            // The handler is told only when SetReadUnread reports a change, the list shows the
            // inbox and the entry has a url. Otherwise the change stays local.
            if (item.SetReadUnread(read, true) && _isInbox && !string.IsNullOrEmpty(url))
            {
                _handler.MarkItemReadUnread(url, read);
            }
            Invalidate();
        }

        private void Open(StreamItem item)
        {
            // Opening always marks the entry read first, so an unread inbox entry is also marked
            // through the handler.
            SetRead(item, true);
            CommonUtils.OpenUrlSafe(((JsonObject)item.Tag).TryGetString("url"));
        }

        private void Select(int index)
        {
            // Up and Down may step past either end, and the index is clamped to the visible range.
            // Up with nothing selected (-1 - 1 = -2) selects the first entry, Down from -1 selects
            // 0, and Down on the last entry stays there.
            var count = VisibleItems.Count();
            if (count == 0)
            {
                return;
            }
            index = Math.Max(0, Math.Min(count - 1, index));
            // The old selection is cleared only when its index is still inside _items.
            if (_selectedIndex >= 0 && _selectedIndex < _items.Count)
            {
                _items[_selectedIndex].IsSelected = false;
            }
            _selectedIndex = index;
            _items[index].IsSelected = true;
            _items[index].ScrollIntoView();
            Invalidate();
        }

        private void OnLoadMoreClick(LightComponent component, LightMouseEventArgs e)
        {
            // The link is hidden at once so the same page is not requested twice. ShowStreamList
            // shows it again when hasMore is true.
            _loadMoreLabel.Visible = false;
            _handler.LoadMoreStreamItems();
        }

        protected override bool IsInputKey(Keys keyData)
        {
            // Modifiers are masked off. WinForms otherwise treats Up and Down as navigation keys
            // that never reach OnKeyDown, so claiming them lets the list handle them.
            var key = keyData & Keys.KeyCode;
            return key == Keys.Up || key == Keys.Down || base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Up:
                    Select(_selectedIndex - 1);
                    e.Handled = true;
                    break;
                case Keys.Down:
                    Select(_selectedIndex + 1);
                    e.Handled = true;
                    break;
                case Keys.Enter:
                    // Enter opens only a selection whose item is still visible.
                    if (_selectedIndex >= 0 && _selectedIndex < _items.Count && _items[_selectedIndex].Visible)
                    {
                        Open(_items[_selectedIndex]);
                    }
                    e.Handled = true;
                    break;
            }
            base.OnKeyDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var changed = false;
            // Each visible item's hover flag is updated, and one repaint is issued only if any
            // flag changed.
            foreach (var item in VisibleItems)
            {
                var hovered = item.IsMouseInControl(e.Location);
                if (item.IsHovered != hovered)
                {
                    item.IsHovered = hovered;
                    changed = true;
                }
            }
            if (changed)
            {
                Invalidate();
            }
        }
    }
}
