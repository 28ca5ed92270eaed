/*
 * Builds the footer shown under an item body: optional attachments, a correct-answer line, a
 * helpful-answers line, a view-count and go-to-item line, and a reply link, stacked top to bottom.
 * SetJViewItem reads the item's JSON to rebuild the attachments child and to set the text and
 * visibility of every other row. Layout then places only the visible rows, carrying a running top
 * downward, and sizes the footer's own height from the last row. Clicks go outward: the answer
 * links pass a comment id string to the highlight callback, while reply and go-to-item call the
 * actions interface with the current item.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using CommonUI;
using CommonUI.GalleryImages;
using CommonUI.LightUi;
using SolvaTra.Outlook.Common.Strings;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;
using EltaRel.Components.JView.JsonWrap;

namespace EltaRel.UI.JView
{
    internal sealed class JViewBodyFooter : LightContainer
    {
        private readonly IJViewActions _jViewActions;
        /// <summary>
        /// Receives the clicked answer's comment id, formatted with the invariant culture.
        /// </summary>
        private readonly Action<string> _highlighComment;
        /// <summary>
        /// Null when the current item has no attachments, and Layout skips the attachments row in
        /// that case.
        /// </summary>
        private JViewAttachments _jViewAttachments;

        private readonly LightImage _correctAnswerImage;
        private readonly LightLabelLinkLabel _correctAnswerLabel;

        private readonly LightImage _helpfulAnswerImage;
        private readonly LightLabelLinkLabel _helpfulAnswerLabel;
        private readonly LightLabelLinkLabel _viewCountGoToItemLabel;

        private readonly LightImage _replyImage;
        private readonly LightLabel _replyLabel;
        /// <summary>
        /// The item from the last SetJViewItem call, which the reply and go-to-item handlers hand
        /// to the actions interface.
        /// </summary>
        private IJViewJson _jViewItem;

        public JViewBodyFooter(IJViewActions jViewActions, Action<string> highlighComment)
            : base(false, false)
        {
            // Both answer-link handlers invoke this callback directly.
            ArgChecker.AssertArgNotNull(highlighComment, "highlighComment");

            this._jViewActions = jViewActions;
            this._highlighComment = highlighComment;

            _correctAnswerImage = new LightImage(JViewImages.CorrectAnswer, false);
            AddChildControl(_correctAnswerImage);

            _correctAnswerLabel = new LightLabelLinkLabel(RenderUtils.Segoe10, JViewUtils.GreenColor,
                                                          RenderUtils.Segoe10, RenderUtils.LinkBlueColor) { HoverFont = RenderUtils.Segoe10Underline };
            _correctAnswerLabel.Click += OnCorrectAnswerClick;
            // Lets long lists of user names wrap and end in an ellipsis within the MaxWidth that
            // Layout assigns.
            _correctAnswerLabel.Format = TextFormatFlags.EndEllipsis | TextFormatFlags.WordBreak;
            AddChildControl(_correctAnswerLabel);

            _helpfulAnswerImage = new LightImage(JViewImages.HelpfulAnswer, false);
            AddChildControl(_helpfulAnswerImage);

            _helpfulAnswerLabel = new LightLabelLinkLabel(RenderUtils.Segoe10, JViewUtils.YellowColor,
                                                          RenderUtils.Segoe10, RenderUtils.LinkBlueColor) { HoverFont = RenderUtils.Segoe10Underline };
            _helpfulAnswerLabel.Click += OnHelpfulAnswerClick;
            _helpfulAnswerLabel.Format = TextFormatFlags.EndEllipsis | TextFormatFlags.WordBreak;
            AddChildControl(_helpfulAnswerLabel);

            _viewCountGoToItemLabel = new LightLabelLinkLabel(RenderUtils.Segoe9, Color.Gray,
                                                              RenderUtils.Segoe9, RenderUtils.LinkBlueColor) { HoverFont = RenderUtils.Segoe9Underline };
            _viewCountGoToItemLabel.Click += OnGoToItemClick;
            AddChildControl(_viewCountGoToItemLabel);

            // The image and the label share OnReplyClick, so clicking either one starts a reply.
            _replyImage = new LightImage(JViewImages.ReplySimple, true);
            _replyImage.Click += OnReplyClick;
            AddChildControl(_replyImage);

            _replyLabel = new LightLabel(GStrings.O_JView_Comment_Reply_Button, RenderUtils.Segoe9, RenderUtils.LinkBlueColor, true) { HoverFont = RenderUtils.Segoe9Underline };
            _replyLabel.Click += OnReplyClick;
            AddChildControl(_replyLabel);
        }

        public void SetJViewItem(IJViewJson jViewItem)
        {
            this._jViewItem = jViewItem;

            // The previous item's attachments are disposed and dropped first, so switching items
            // never leaves a stale attachments child behind.
            _jViewAttachments.SafeDispose(true);
            _jViewAttachments = null;
            var attachments = jViewItem.Json.TryGetArray("attachments");
            if (attachments != null && attachments.Length > 0)
            {
                _jViewAttachments = new JViewAttachments { IgnoreImplicitClipBounds = true };
                _jViewAttachments.SetJViewItem(attachments.Select(json => new MinevioAttachmentJson(json)).ToArray());
                AddChildControl(_jViewAttachments);
            }

            var correctAnswerId = jViewItem.Json.TryGetLong("correctAnswerId");
            // Only a positive id shows the row. The id is kept in Tag as a boxed long for
            // OnCorrectAnswerClick.
            _correctAnswerImage.Visible = _correctAnswerLabel.Visible = correctAnswerId > 0;
            if (_correctAnswerImage.Visible)
            {
                _correctAnswerLabel.Tag = correctAnswerId;
                _correctAnswerLabel.SetText(GStrings.O_JView_CorrectAnswerBy,
                                            JViewUtils.GetCommentUser(jViewItem.Json, correctAnswerId));
            }

            var helpfulAnswerIds = jViewItem.Json.TryGetArray("helpfulAnswerIds");
            // A missing or empty helpfulAnswerIds array hides the row, so the code below can
            // assume at least one element.
            _helpfulAnswerImage.Visible = _helpfulAnswerLabel.Visible = helpfulAnswerIds.IsNullOrEmpty() == false;
            if (_helpfulAnswerImage.Visible)
            {
                string format = "{0}";
                var answerIds = new long[helpfulAnswerIds.Length];
                var texts = new string[helpfulAnswerIds.Length];
                answerIds[0] = helpfulAnswerIds[0].Long;
                texts[0] = JViewUtils.GetCommentUser(jViewItem.Json, helpfulAnswerIds[0].Long);
                // Builds one placeholder per answer. For three ids the format grows from "{0}" to
                // "{0}, {1}" and then to "{0}, {1}, {2}", so each user name becomes its own link
                // segment.
                for (int idx = 1; idx < helpfulAnswerIds.Length; idx++)
                {
                    answerIds[idx] = helpfulAnswerIds[idx].Long;
                    texts[idx] = JViewUtils.GetCommentUser(jViewItem.Json, helpfulAnswerIds[idx].Long);
                    format = String.Format("{0}, {{{1}}}", format, idx);
                }
                // The joined placeholders replace "{0}" in the localized template, so the
                // surrounding wording is kept and the names fill the slot.
                format = GStrings.O_JView_HelpfulAnswerBy.Replace("{0}", format);

                // The id array lines up with texts by position, so the link index from a click
                // maps straight to its comment id.
                _helpfulAnswerLabel.Tag = answerIds;
                _helpfulAnswerLabel.SetText(format, texts);
            }

            // A default of -1 marks a missing count, so an item with 0 views still shows "0"
            // views.
            var viewCount = jViewItem.Json.TryGetInteger("viewCount", -1);
            var externalObjectItemUrl = jViewItem.Json.TryGetString("externalObjectItemUrl");
            // The row shows when there is a count, a URL, or both. The branches below cover count
            // only, count plus link, and link only.
            _viewCountGoToItemLabel.Visible = viewCount > -1 || externalObjectItemUrl.IsNullOrEmpty() == false;
            if (_viewCountGoToItemLabel.Visible)
            {
                if (viewCount > -1 && externalObjectItemUrl.IsNullOrEmpty())
                {
                    _viewCountGoToItemLabel.SetText(String.Format(GStrings.O_JView_ViewCount, viewCount));
                }
                else if(viewCount > -1 && externalObjectItemUrl.IsNullOrEmpty() == false)
                {
                    // The view-count text is formatted first, and a literal "{0}" is then appended
                    // after " | ". SetText turns that slot into the clickable go-to-item segment.
                    _viewCountGoToItemLabel.SetText(String.Format("{0} | {1}",
                                                                  String.Format(GStrings.O_JView_ViewCount, viewCount),
                                                                  "{0}"),
                                                    OStrings.O_JView_ExternalObject_GoToItem);
                }
                else
                {
                    _viewCountGoToItemLabel.SetText("{0}", OStrings.O_JView_ExternalObject_GoToItem);
                }
            }

            // Producteev items get the add-a-note caption. PerformLayout re-measures the label
            // because Layout uses its width to right-align it.
            _replyLabel.Text = _jViewItem is ProducteevJViewJson ? OStrings.O_ProducteevView_AddANote : GStrings.O_JView_Comment_Reply_Button;
            _replyLabel.PerformLayout();
            // A missing commentNotAllowed flag counts as allowed, so the reply link stays visible.
            _replyLabel.Visible = _replyImage.Visible = jViewItem.Json.TryGetBoolean("commentNotAllowed", false) == false;
        }

        /// <summary>
        /// Leaves the view-count row, the reply link and the stored item untouched, and only hides
        /// the attachments and the answer rows.
        /// </summary>
        public void ClearJViewItem()
        {
            _jViewAttachments.SafeDispose(true);
            _jViewAttachments = null;

            _correctAnswerImage.Visible = _correctAnswerLabel.Visible = false;

            _helpfulAnswerImage.Visible = _helpfulAnswerLabel.Visible = false;
        }

        private void OnCorrectAnswerClick(LightLabelLinkLabel control, int index, LightMouseEventArgs e)
        {
            // Tag holds the long set by SetJViewItem.
            _highlighComment(((long) control.Tag).ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        private void OnHelpfulAnswerClick(LightLabelLinkLabel control, int index, LightMouseEventArgs e)
        {
            // The index is the clicked segment of the helpful-answers text, in the same order as
            // the id array in Tag.
            _highlighComment(((long[]) control.Tag)[index].ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        private void OnReplyClick(LightComponent control, LightMouseEventArgs e)
        {
            _jViewActions.AddComment(_jViewItem, null);
        }

        private void OnGoToItemClick(LightLabelLinkLabel control, int idx, LightMouseEventArgs args)
        {
            _jViewActions.OpenItemLink(_jViewItem, true);
        }

        protected override void PaintBackground(Graphics g, Rectangle clipRectangle)
        {
            // Draws a separator 7 px above the view-count row, inset 20 px from each side. That
            // row is always positioned by Layout, so the line has a place even when the row is
            // hidden.
            g.DrawLine(RenderUtils.BorderPen, LeftDeep + 20, _viewCountGoToItemLabel.TopDeepScroll - 7, RightDeep - 20, _viewCountGoToItemLabel.TopDeepScroll - 7);
        }

        protected override void Layout()
        {
            // Running top edge; each visible row below starts a few pixels under the previous
            // row's bottom.
            int startTop = 0;

            if (_jViewAttachments != null)
            {
                // Nudged 5 px left, with a 15 px right margin kept through MaxWidth.
                _jViewAttachments.Location = new Point(-5, startTop + 5);
                _jViewAttachments.MaxWidth = Width - _jViewAttachments.Left - 15;
                _jViewAttachments.PerformLayout();
                startTop = _jViewAttachments.Bottom + 5;
            }

            if (_correctAnswerImage.Visible)
            {
                _correctAnswerImage.Location = new Point(16, startTop + 5);
                _correctAnswerLabel.Left = _correctAnswerImage.Right + 2;
                _correctAnswerLabel.MaxWidth = Width - _correctAnswerLabel.Left - 10;
                _correctAnswerLabel.PerformLayout();
                // Centers the label on the icon but never above the icon's top. With a 16 px icon
                // and a 13 px label the offset is (16-13)/2 = 1; a 30 px wrapped label gives a
                // negative offset, so it aligns to the icon's top instead.
                _correctAnswerLabel.Top = Math.Max(_correctAnswerImage.Top, _correctAnswerImage.Top + (_correctAnswerImage.Height - _correctAnswerLabel.Height) / 2);
                // Takes whichever bottom is lower, so a wrapped label that hangs past the icon
                // pushes the next row down.
                startTop = Math.Max(_correctAnswerImage.Bottom, _correctAnswerLabel.Bottom);
            }

            if (_helpfulAnswerImage.Visible)
            {
                _helpfulAnswerImage.Location = new Point(16, startTop + 5);
                _helpfulAnswerLabel.Left = _helpfulAnswerImage.Right + 2;
                _helpfulAnswerLabel.MaxWidth = Width - _helpfulAnswerLabel.Left - 10;
                _helpfulAnswerLabel.PerformLayout();
                _helpfulAnswerLabel.Top = Math.Max(_helpfulAnswerImage.Top, _helpfulAnswerImage.Top + (_helpfulAnswerImage.Height - _helpfulAnswerLabel.Height) / 2);
                startTop = Math.Max(_helpfulAnswerImage.Bottom, _helpfulAnswerLabel.Bottom);
            }

            // The view-count row sits 14 px below the content, leaving room for the separator.
            // MaxWidth subtracts the 18 px left offset twice for equal margins.
            _viewCountGoToItemLabel.Location = new Point(18, startTop + 14);
            _viewCountGoToItemLabel.MaxWidth = Width - _viewCountGoToItemLabel.Left * 2;
            _viewCountGoToItemLabel.PerformLayout();

            if (_replyLabel.Visible)
            {
                // Right-aligns the reply label 22 px from the right edge, on the same top as the
                // view-count row, with the image directly to its left and 1 px higher.
                _replyLabel.Location = new Point(Width - 10 - _replyLabel.Width - 12, _viewCountGoToItemLabel.Top);
                _replyImage.Location = new Point(_replyLabel.Left - _replyImage.Width, _replyLabel.Top - 1);
            }


            // When the view-count label has no height, a single line of its font's height is
            // reserved instead, so the reply link and separator still fit. A further 7 px of
            // bottom padding is added.
            Height = (_viewCountGoToItemLabel.Height > 0 ? _viewCountGoToItemLabel.Bottom : _viewCountGoToItemLabel.Top + (int) _viewCountGoToItemLabel.LabelFont.GetHeight()) + 7;
        }
    }
}
