/*
 * Shows the contact's public feed entries with the same reusable-item pattern as the email feed
 * panel, using one feed item control per entry. UpdateData hides all items, then fills one item
 * per entry and stores the entry's link in the item's Tag. Layout stacks the visible prefix of
 * items. The hovered item is highlighted in Paint, and a click opens its Tag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CommonUI.LightUi;
using CommonUI.Misc;
using SolvaTra.Common.CommonUI.LightUi;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common.Social;

namespace EltaRel.UI.Full
{
    /// <summary>
    /// Side-bar panel listing the contact's public (social network) feed entries; the entry under the
    /// mouse is highlighted and opens its link on click.
    /// </summary>
    internal sealed class PublicFeedControl : DataControlBase
    {
        /// <summary>
        /// Items are created as needed and reused. After an update, only the first
        /// PublicFeeds.Count items are visible.
        /// </summary>
        private readonly List<MinevioFeedItem> _items = new List<MinevioFeedItem>();
        /// <summary>
        /// Holds the item currently under the mouse, or null. MouseMove sets it, MouseLeave clears
        /// it, and a click opens its link.
        /// </summary>
        private MinevioFeedItem _selectedItem;

        public PublicFeedControl(ScrollableVerticalControl parent)
            : base(parent, true)
        {
        }

        public override void UpdateData(SocialBarDataContext dataContext)
        {
            if (!Visible)
            {
                return;
            }
            foreach (var item in _items)
            {
                item.Visible = false;
            }
            for (var i = 0; i < dataContext.PublicFeeds.Count; i++)
            {
                MinevioFeedItem item;
                if (_items.Count <= i)
                {
                    item = new MinevioFeedItem();
                    _items.Add(item);
                    AddChildControl(item);
                }
                else
                {
                    item = _items[i];
                }
                item.Visible = true;
                item.Width = GetWidth();
                item.SetData(dataContext.PublicFeeds[i]);
                // The link travels in Tag, so the click handler can open it without keeping the
                // feed entries.
                item.Tag = dataContext.PublicFeeds[i].Link;
            }
            // New data always starts scrolled to the top.
            Scrollable.ScrollValue = 0;
        }

        protected override void Paint(Graphics g, Rectangle clipRectangle)
        {
            if (_selectedItem != null)
            {
                g.FillRectangle(Brushes.WhiteSmoke, _selectedItem.LeftDeep, _selectedItem.TopDeepScroll, _selectedItem.Width, _selectedItem.Height);
            }
            base.Paint(g, clipRectangle);
        }

        protected override void Layout()
        {
            Width = _parent.Width;
            if (!Visible)
            {
                return;
            }
            Height = LayoutItems();
            // As in the email panel, a true result from SetScrollClientHeight triggers exactly one
            // more layout and height update.
            if (SetScrollClientHeight(Math.Max(1, Height)))
            {
                Height = LayoutItems();
                SetScrollClientHeight(Math.Max(1, Height));
            }
        }

        private int LayoutItems()
        {
            var top = 0;
            foreach (var item in _items)
            {
                if (!item.Visible)
                {
                    break;
                }
                item.Width = GetWidth();
                item.Top = top;
                item.PerformLayout();
                top = item.Bottom;
            }
            // An empty list makes the panel as tall as its parent; otherwise 4 px is added below
            // the last item.
            return top > 0 ? top + 4 : _parent.Height;
        }

        protected override void MouseMove(MouseEventArgs e)
        {
            // Only visible items are hit-tested, so hidden items at old positions are never
            // picked.
            var hovered = _items.Find(item => item.Visible && item.IsMouseInControl(e.Location));
            if (hovered != _selectedItem)
            {
                _selectedItem = hovered;
                GetParentControl().Cursor = _selectedItem != null ? Cursors.Hand : Cursors.Default;
                GetParentControl().Invalidate();
            }
            base.MouseMove(e);
        }

        protected override void MouseLeave()
        {
            if (_selectedItem != null)
            {
                _selectedItem = null;
                GetParentControl().Cursor = Cursors.Default;
                GetParentControl().Invalidate();
            }
            base.MouseLeave();
        }

        protected override void MouseClick(LightMouseEventArgs e)
        {
            if (_selectedItem != null)
            {
                // The as cast yields null when Tag is not a string.
                CommonUtils.OpenUrlSafe(_selectedItem.Tag as string);
            }
            base.MouseClick(e);
        }

        protected override void Disposed()
        {
            _items.Clear();
            base.Disposed();
        }
    }
}
