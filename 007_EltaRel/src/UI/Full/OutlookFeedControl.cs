/*
 * Shows the contact's email feed entries as a vertical list of reusable rows inside a scrollable
 * parent. UpdateData hides every row, then fills and shows one row per entry, creating rows only
 * when the list has grown. Layout stacks the visible rows and stops at the first hidden one; this
 * works because the shown rows are always a prefix of the list. The mouse handlers track one
 * hovered row. Paint highlights that row, and the click handler raises the preview or open event
 * for its item.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CommonUI;
using CommonUI.LightUi;
using CommonUI.Misc;
using Office.Common.ContextEvents;
using SolvaTra.Common.Context;
using SolvaTra.Common.Objects.SearchResults;
using SolvaTra.Outlook.Common.Social;

namespace EltaRel.UI.Full
{
    /// <summary>
    /// Side-bar panel listing the mails, attachments and appointments exchanged with the contact. A click
    /// previews the entry (FeedSelectedEventArgs for this explorer), a double click opens it (FeedDoubleClickedEventArgs).
    /// </summary>
    internal sealed class OutlookFeedControl : DataControlBase
    {
        private readonly IntPtr _explorerHandle;
        /// <summary>
        /// Rows are reused across updates and only grow in number. Rows beyond the current entry
        /// count are hidden, not removed.
        /// </summary>
        private readonly List<Row> _rows = new List<Row>();
        /// <summary>
        /// The row under the mouse, or null. It drives the highlight, the hand cursor and which
        /// item a click acts on.
        /// </summary>
        private Row _hoveredRow;

        public OutlookFeedControl(ScrollableVerticalControl parent, IntPtr explorerHandle)
            : base(parent, true)
        {
            _explorerHandle = explorerHandle;
        }

        public override void UpdateData(SocialBarDataContext dataContext)
        {
            // While the panel is hidden the update is dropped, so the rows keep their previous
            // data until a later call arrives while visible.
            if (!Visible)
            {
                return;
            }
            foreach (var row in _rows)
            {
                row.Visible = false;
            }
            // For example, with 5 rows and 3 entries, rows 0 to 2 are filled and shown and rows 3
            // and 4 stay hidden. With 7 entries, two new rows are created and added.
            for (var i = 0; i < dataContext.EmailFeeds.Count; i++)
            {
                if (_rows.Count <= i)
                {
                    var created = new Row();
                    _rows.Add(created);
                    AddChildControl(created);
                }
                _rows[i].Visible = true;
                _rows[i].SetData(dataContext.EmailFeeds[i]);
            }
            // New data always starts scrolled to the top.
            Scrollable.ScrollValue = 0;
        }

        protected override void Paint(Graphics g, Rectangle clipRectangle)
        {
            if (_hoveredRow != null)
            {
                // The highlight is drawn before base.Paint, so the row's content paints over it.
                // The scrolled top is used so the box follows scrolling.
                g.FillRectangle(Brushes.WhiteSmoke, _hoveredRow.LeftDeep, _hoveredRow.TopDeepScroll, _hoveredRow.Width, _hoveredRow.Height);
            }
            base.Paint(g, clipRectangle);
        }

        protected override void Layout()
        {
            // Width follows the parent even while hidden; height is only computed when visible.
            Width = _parent.Width;
            if (!Visible)
            {
                return;
            }
            Height = LayoutRows();
            // When SetScrollClientHeight returns true, the rows are laid out and the height
            // applied once more. The second result is not checked, so this runs at most twice.
            if (SetScrollClientHeight(Math.Max(1, Height)))
            {
                Height = LayoutRows();
                SetScrollClientHeight(Math.Max(1, Height));
            }
        }

        private int LayoutRows()
        {
            var top = 0;
            foreach (var row in _rows)
            {
                // Shown rows form a prefix of _rows, so the first hidden one ends the loop.
                if (!row.Visible)
                {
                    break;
                }
                row.Width = GetWidth();
                row.Top = top;
                row.PerformLayout();
                top = row.Bottom;
            }
            // This adds 4 px below the last row. With no rows the panel takes the parent's full
            // height, so an empty feed in a 300 px parent is 300 px tall.
            return top > 0 ? top + 4 : _parent.Height;
        }

        protected override void MouseMove(MouseEventArgs e)
        {
            // Only visible rows are hit-tested, so hidden rows at stale positions are never
            // picked.
            var hovered = _rows.Find(row => row.Visible && row.IsMouseInControl(e.Location));
            // The cursor and repaint change only when the hovered row differs, so moving within
            // one row does no work.
            if (hovered != _hoveredRow)
            {
                _hoveredRow = hovered;
                GetParentControl().Cursor = _hoveredRow != null ? Cursors.Hand : Cursors.Default;
                GetParentControl().Invalidate();
            }
            base.MouseMove(e);
        }

        protected override void MouseLeave()
        {
            if (_hoveredRow != null)
            {
                _hoveredRow = null;
                GetParentControl().Cursor = Cursors.Default;
                GetParentControl().Invalidate();
            }
            base.MouseLeave();
        }

        protected override void MouseClick(LightMouseEventArgs e)
        {
            // Rows without an item are ignored. A double click raises its event synchronously,
            // while a single click raises the preview event asynchronously with this explorer's
            // handle.
            if (_hoveredRow != null && _hoveredRow.Item != null)
            {
                if (e.IsDouble)
                {
                    SolvaTraContext.Context.Invoke(this, new FeedDoubleClickedEventArgs(_hoveredRow.Item));
                }
                else
                {
                    SolvaTraContext.Context.InvokeAsync(this, new FeedSelectedEventArgs(_hoveredRow.Item, _explorerHandle));
                }
            }
            base.MouseClick(e);
        }

        protected override void Disposed()
        {
            _rows.Clear();
            base.Disposed();
        }

        /// <summary>
        /// One entry: its kind's icon, title, time and description.
        /// </summary>
        private sealed class Row : LightContainer
        {
            private readonly LightImage _icon;
            private readonly LightLabel _titleLabel;
            private readonly LightLabel _timeLabel;
            private readonly LightLabel _descriptionLabel;

            public Row()
            {
                // The email icon is only a starting image; SetData replaces it for each item.
                _icon = new LightImage(CommonUI.GalleryImages.Common16Images.Email, false) { Size = HiDpiUtils.ScaleValue(new Size(16, 16)) };
                _titleLabel = new LightLabel(null, RenderUtils.Segoe9, RenderUtils.BlackColor, false) { ShowTooltipOnTrimmedText = true };
                _timeLabel = new LightLabel(null, RenderUtils.Segoe7, RenderUtils.LightBlackColor, false);
                _descriptionLabel = new LightLabel(null, RenderUtils.Segoe8, RenderUtils.LightBlackColor, false);
                AddChildControl(_icon);
                AddChildControl(_titleLabel);
                AddChildControl(_timeLabel);
                AddChildControl(_descriptionLabel);
            }

            public SearchResultItem Item { get; private set; }

            public void SetData(SearchResultItem item)
            {
                Item = item;
                _icon.ImagePart = CommonUiUtils.GetSearchResultItemIcon(item);
                var mail = item as EmailResultItem;
                // Emails show the sender's name as the title; every other kind shows its own
                // title.
                _titleLabel.Text = (mail != null ? mail.SenderName : item.Title).CleanString();
                _timeLabel.Text = item.Time.ToNiceDateString();
                _descriptionLabel.Text = item.Description.CleanString();
                // An empty description is hidden, and Layout then ends the row at the title.
                _descriptionLabel.Visible = !string.IsNullOrEmpty(_descriptionLabel.Text);
            }

            protected override void Layout()
            {
                var margin = HiDpiUtils.ScaleValue(5);
                _icon.Location = new Point(margin, margin);
                // The time label is measured and placed first because its left edge fixes where
                // the title must stop.
                _timeLabel.PerformLayout();
                _timeLabel.Location = new Point(Width - margin - _timeLabel.Width, margin);
                // At 100% scaling, with row width 300 and a 60 px time label, the time starts at
                // 300 - 5 - 60 = 235. The title then gets 235 - 21 - 10 = 204 px.
                _titleLabel.MaxWidth = Math.Max(1, _timeLabel.Left - _icon.Right - 2 * margin);
                _titleLabel.PerformLayout();
                _titleLabel.Location = new Point(_icon.Right + margin, margin);
                // The description spans from the title's left edge to the right margin, running
                // under both the title and the time.
                _descriptionLabel.MaxWidth = Math.Max(1, Width - _titleLabel.Left - margin);
                _descriptionLabel.PerformLayout();
                _descriptionLabel.Location = new Point(_titleLabel.Left, _titleLabel.Bottom + 1);
                // The row height ends at the description, or at the title when the description is
                // hidden, plus the margin.
                Height = (_descriptionLabel.Visible ? _descriptionLabel.Bottom : _titleLabel.Bottom) + margin;
            }

            protected override void PaintBackground(Graphics g, Rectangle clipRectangle)
            {
                base.PaintBackground(g, clipRectangle);
                // This draws a separator 5 px in from each side along the row's bottom edge, in
                // scrolled coordinates.
                g.DrawLine(RenderUtils.BorderPen, LeftDeepScroll + HiDpiUtils.ScaleValue(5), BottomDeepScroll - 1, RightDeepScroll - HiDpiUtils.ScaleValue(5), BottomDeepScroll - 1);
            }
        }
    }
}
