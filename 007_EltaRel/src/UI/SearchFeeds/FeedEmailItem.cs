/*
 * Renders one email search result as a feed row: an arrow, an icon, the description, the sender
 * and a relative time. When the email has more than one conversation item, it can also show an
 * expandable list of sender lines painted below. SetData casts the result to EmailResultItem,
 * fills the labels and runs Layout, which sizes the row and adds room for the conversation lines
 * when expanded. MouseMove records which line is under the pointer, and HandleMouseClick and
 * HandleKeyDown turn the hovered or selected line into FeedSelectedEventArgs or
 * FeedDoubleClickedEventArgs raised through SolvaTraContext.Context. Paint draws the hover and
 * selection highlights from those indices before the child controls, and ClearData returns the row
 * to its collapsed, unselected state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CommonUI;
using CommonUI.LightUi;
using Office.Common.ContextEvents;
using SolvaTra.Common.Context;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Objects.SearchResults;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Win32;
using EltaRel.Properties;
namespace EltaRel.UI.SearchFeeds
{
    internal sealed class FeedEmailItem : FeedItemBase
    {
        /// <summary>
        /// Height of each conversation line, DPI-scaled once. Layout multiplies it by the
        /// conversation count and MouseMove divides by it to find the hovered line.
        /// </summary>
        private static readonly int _convItemHeight = HiDpiUtils.ScaleValue(17);

        /// <summary>
        /// Expand/collapse toggle. Layout shows it only when the item has more than one
        /// conversation item.
        /// </summary>
        private readonly LightImage _arrowImage;
        private readonly LightImage _iconImage;
        private readonly LightLabel _titleLabel;
        private readonly LightLabel _fromLabel;
        private readonly LightLabel _timeLabel;

        /// <summary>
        /// Result being shown. It is null after ClearData until the next SetData.
        /// </summary>
        private EmailResultItem _item;
        /// <summary>
        /// Whether the conversation lines are expanded. Layout forces it to false when the item has
        /// one or no conversation items.
        /// </summary>
        private bool _showConversations;
        /// <summary>
        /// Index into _item.ConversationItems of the line under the pointer, or -1 for none. It
        /// changes only while expanded.
        /// </summary>
        private int _hoveredConvItemIndex = -1;
        /// <summary>
        /// Index of the clicked or keyboard-selected conversation line, or -1 for none.
        /// </summary>
        private int _selectedConvItemIndex = -1;

        public FeedEmailItem()
        {
            // The arrow starts pointing right (collapsed). ToggleShowConversations and ClearData
            // swap it between ArrowRight and ArrowDown.
            _arrowImage = new LightImage(CachedResources.ArrowRight, true)
                          {
                              Size = HiDpiUtils.ScaleValue(new Size(7, 7))
                          };
            _arrowImage.Click += OnArrowImageClick;

            // The icon has no image at construction; SetData assigns ImagePart. Size is DPI-scaled
            // while SourceSize stays at the unscaled 18 by 18.
            _iconImage = new LightImage((Image)null, false) { Size = HiDpiUtils.ScaleValue(new Size(18, 18)), SourceSize = new Size(18, 18) };
            _titleLabel = new LightLabel(string.Empty, RenderUtils.Segoe9, RenderUtils.LightBlackColor)
                          {
                              ShowTooltipOnTrimmedText = true
                          };
            _fromLabel = new LightLabel(string.Empty, RenderUtils.Segoe7, Color.Gray)
                         {
                             ShowTooltipOnTrimmedText = true
                         };
            _timeLabel = new LightLabel(string.Empty, RenderUtils.Segoe7, Color.Gray);

            AddChildControl(_arrowImage);
            AddChildControl(_iconImage);
            AddChildControl(_titleLabel);
            AddChildControl(_fromLabel);
            AddChildControl(_timeLabel);
        }

        public override void SetData(SearchResultItem feedItem)
        {
            // Throws InvalidCastException for a result that is not an EmailResultItem.
            _item = (EmailResultItem)feedItem;

            _iconImage.ImagePart = CommonUiUtils.GetSearchResultItemIcon(_item);
            _titleLabel.Text = _item.Description;
            // Falls back to the sender address when no display name is set.
            _fromLabel.Text = _item.SenderName ?? _item.SenderEmail;
            _timeLabel.Text = CommonUiUtils.ToNiceDateString(_item.Time);
            // "F" is the full date/time pattern, so the tooltip shows the exact time behind the
            // relative text.
            _timeLabel.TooltipText = _item.Time.ToString("F");

            // Layout measures the new texts and sets Height.
            Layout();
        }

        public override void ClearData()
        {
            _hoveredConvItemIndex = -1;
            _selectedConvItemIndex = -1;
            if (_showConversations)
            {
                _arrowImage.Image = CachedResources.ArrowRight;
            }
            _showConversations = false;
            _item = null;
        }

        public override void ClearSelectedItem()
        {
            // Clears only the selection; the hover and expanded state are kept.
            _selectedConvItemIndex = -1;
        }

        public override bool HandleMouseClick(LightMouseEventArgs e, bool isSearch, IntPtr explorerHandle)
        {
            // Clicks act only on a hovered conversation line while expanded. Otherwise false is
            // returned and the click is left unhandled.
            if (_showConversations && _hoveredConvItemIndex != -1)
            {
                e.Handled = true;
                // A double click raises its event synchronously and still returns false, although
                // e is marked handled.
                if (e.IsDouble)
                {
                    SolvaTraContext.Context.Invoke(this, new FeedDoubleClickedEventArgs(_item.ConversationItems[_hoveredConvItemIndex]));
                }
                else if (isSearch)
                {
                    // A single click selects the line only when isSearch is true. The selection
                    // event is raised asynchronously and true is returned.
                    _selectedConvItemIndex = _hoveredConvItemIndex;
                    SolvaTraContext.Context.InvokeAsync(this, new FeedSelectedEventArgs(_item.ConversationItems[_hoveredConvItemIndex], explorerHandle));
                    return true;
                }
            }
            return false;
        }

        public override bool HandleKeyDown(VirtualKeys keyCode, IntPtr explorerHandle)
        {
            // Returning true means this row consumed the key. Up and Down return false when the
            // selection moves off either end; for example, Up from index 0 leaves -1 and returns
            // false.
            switch (keyCode)
            {
                case VirtualKeys.Right:
                    // With one or no conversation items, Right does nothing but still returns
                    // true. With several, it selects the first line if none is selected and
                    // expands the row if it is collapsed.
                    if (_item.ConversationItemsCount > 1)
                    {
                        if (_selectedConvItemIndex == -1)
                        {
                            _selectedConvItemIndex = 0;
                            InvalidateUi();
                            SolvaTraContext.Context.InvokeAsync(this, new FeedSelectedEventArgs(_item.ConversationItems[_selectedConvItemIndex], explorerHandle));
                        }
                        if (!_showConversations)
                        {
                            ToggleShowConversations();
                        }
                    }
                    return true;

                case VirtualKeys.Left:
                    // Left collapses the row, clears the line selection and raises selection for
                    // the whole email.
                    if (_showConversations)
                    {
                        ToggleShowConversations();
                        _selectedConvItemIndex = -1;
                        SolvaTraContext.Context.InvokeAsync(this, new FeedSelectedEventArgs(_item, explorerHandle));
                    }
                    return true;

                case VirtualKeys.Up:
                    // Up and Down act only when expanded with a line already selected; otherwise
                    // they break out and return false.
                    if (_showConversations && _selectedConvItemIndex > -1)
                    {
                        _selectedConvItemIndex--;
                        if (_selectedConvItemIndex > -1)
                        {
                            SolvaTraContext.Context.InvokeAsync(this, new FeedSelectedEventArgs(_item.ConversationItems[_selectedConvItemIndex], explorerHandle));
                        }
                        InvalidateUi();
                        return _selectedConvItemIndex > -1;
                    }
                    break;

                case VirtualKeys.Down:
                    if (_showConversations && _selectedConvItemIndex > -1)
                    {
                        _selectedConvItemIndex++;
                        // Moving down past the last line clears the selection to -1 with no
                        // selection event. For example, from index 2 with three items the index
                        // becomes -1.
                        if (_selectedConvItemIndex < _item.ConversationItemsCount)
                        {
                            SolvaTraContext.Context.InvokeAsync(this, new FeedSelectedEventArgs(_item.ConversationItems[_selectedConvItemIndex], explorerHandle));
                        }
                        else
                        {
                            _selectedConvItemIndex = -1;
                        }
                        InvalidateUi();
                        return _selectedConvItemIndex > -1;
                    }
                    break;
            }
            return false;
        }

        private void OnArrowImageClick(LightComponent control, LightMouseEventArgs e)
        {
            e.Handled = true;
            ToggleShowConversations();
        }

        private void ToggleShowConversations()
        {
            _showConversations = !_showConversations;
            _arrowImage.Image = _showConversations ? CachedResources.ArrowDown : CachedResources.ArrowRight;
            // The row height depends on _showConversations, so layout is invalidated after each
            // toggle.
            InvalidateLayout();
        }

        protected override void Paint(Graphics g, Rectangle clipRectangle)
        {
            // Conversation lines are painted below the sender label, one per _convItemHeight step,
            // before base.Paint draws the child controls on top.
            if (_showConversations && _item.ConversationItemsCount > 1)
            {
                // The first line starts 8 scaled pixels below the sender label, the same top
                // MouseMove uses, so hit-testing matches painting.
                int top = _fromLabel.BottomDeepScroll + HiDpiUtils.ScaleValue(8);
                for (int i = 0; i < _item.ConversationItems.Count; i++)
                {
                    int left = _fromLabel.LeftDeep + HiDpiUtils.ScaleValue(3);

                    if (i == _hoveredConvItemIndex)
                    {
                        // Both fills run from just left of the line to the row's right edge.
                        // Selection is drawn second, so it covers the hover fill on the same line.
                        g.FillRectangle(Brushes.LightGray, left - 3, top - 1, Width - left, RenderUtils.Segoe8.Height + 3);
                    }
                    if (i == _selectedConvItemIndex)
                    {
                        g.FillRectangle(OutlookUiUtils.SelectedDarkBlueBrush, left - 3, top - 1, Width - left, RenderUtils.Segoe8.Height + 3);
                    }

                    // Every line shows the icon of the whole result, cut from image.Offset in the
                    // source image and scaled for DPI.
                    GalleryImagePart image = CommonUiUtils.GetSearchResultItemIcon(_item);
                    Rectangle destRect = new Rectangle(left, top - 1, HiDpiUtils.ScaleValue(image.Offset.Width), HiDpiUtils.ScaleValue(image.Offset.Height));
                    g.DrawImage(image.Image, destRect, image.Offset, GraphicsUnit.Pixel);

                    left += HiDpiUtils.ScaleValue(image.Offset.Width) + 2;
                    Rectangle lableRect = new Rectangle(left, top, Width - left, _convItemHeight);
                    // Shows the sender name, or the address when the name is null, trimmed with an
                    // ellipsis to the row width.
                    TextRenderer.DrawText(g, (_item.ConversationItems[i].SenderName ?? _item.ConversationItems[i].SenderEmail), RenderUtils.Segoe8, lableRect, RenderUtils.LightBlackColor, TextFormatFlags.EndEllipsis);

                    top += HiDpiUtils.ScaleValue(17);
                }
            }

            base.Paint(g, clipRectangle);
        }

        protected override void Layout()
        {
            _arrowImage.Visible = _item.ConversationItemsCount > 1;
            // Drops the expanded state when the item has at most one conversation item.
            _showConversations = _showConversations && _item.ConversationItemsCount > 1;
            // The arrow and icon positions shift by a pixel between the expanded and collapsed
            // states.
            _arrowImage.Location = HiDpiUtils.ScaleValue(new Point(_showConversations ? 5 : 6, 11));
            _iconImage.Location = new Point(_arrowImage.Right + (_showConversations ? 3 : 2), HiDpiUtils.ScaleValue(7));
            _titleLabel.MaxWidth = Width - _iconImage.Right - 4;
            _timeLabel.MaxWidth = _titleLabel.MaxWidth;
            _titleLabel.Location = new Point(_iconImage.Right + HiDpiUtils.ScaleValue(3), _iconImage.Top - HiDpiUtils.ScaleValue(1));
            _titleLabel.PerformLayout();
            _fromLabel.Location = new Point(_titleLabel.Left, _titleLabel.Bottom + HiDpiUtils.ScaleValue(7));
            // The time label is measured before the sender's MaxWidth is set, because that width
            // subtracts the time's width plus 5 scaled pixels.
            _timeLabel.PerformLayout();
            _fromLabel.MaxWidth = Width - _timeLabel.Width - HiDpiUtils.ScaleValue(5) - _fromLabel.Left;
            _fromLabel.PerformLayout();
            // The time sits at the right edge; the sender label is trimmed to leave it room.
            _timeLabel.Location = new Point(Math.Max(Width - _timeLabel.Width - HiDpiUtils.ScaleValue(5), _fromLabel.Right), _fromLabel.Top);
            _timeLabel.MaxWidth = Width - _timeLabel.Left;

            // Example: with three conversation items, _convItemHeight 17 and ScaleValue(7) as 7,
            // this adds 3 * 17 + 7 = 58 pixels below the time label.
            int convsHeight = _showConversations ? _item.ConversationItemsCount * _convItemHeight + HiDpiUtils.ScaleValue(7) : 0;

            Height = _timeLabel.Bottom + HiDpiUtils.ScaleValue(4) + convsHeight;
        }

        protected override void MouseMove(MouseEventArgs e)
        {
            if (_showConversations)
            {
                // A pointer outside the row, or left of the sender label, clears the hover. A
                // repaint happens only when the hovered index actually changes.
                if (IsMouseInControl(e.Location))
                {
                    if (e.Location.X > _fromLabel.LeftDeep)
                    {
                        int top = _fromLabel.BottomDeepScroll + HiDpiUtils.ScaleValue(8);
                        int oldIndex = _hoveredConvItemIndex;
                        // Integer division maps the Y offset to a line index; at 17 pixels per
                        // line, a point 40 pixels below top gives index 2. Points past the last
                        // line give -1.
                        _hoveredConvItemIndex = e.Location.Y > top && (e.Location.Y - top) / _convItemHeight < _item.ConversationItemsCount ? (e.Location.Y - top) / _convItemHeight : -1;

                        if (oldIndex != _hoveredConvItemIndex)
                        {
                            InvalidateUi();
                        }
                    }
                    else
                    {
                        if (_hoveredConvItemIndex != -1)
                        {
                            _hoveredConvItemIndex = -1;
                            InvalidateUi();
                        }
                    }
                }
                else
                {
                    if (_hoveredConvItemIndex != -1)
                    {
                        _hoveredConvItemIndex = -1;
                        InvalidateUi();
                    }
                }
            }

            base.MouseMove(e);
        }

        protected override void MouseLeave()
        {
            // Leaving the row clears any hover highlight.
            if (_showConversations && _hoveredConvItemIndex != -1)
            {
                _hoveredConvItemIndex = -1;
                InvalidateUi();
            }
            base.MouseLeave();
        }
    }
}
