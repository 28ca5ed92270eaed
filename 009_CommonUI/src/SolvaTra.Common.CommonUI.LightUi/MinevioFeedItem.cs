/*
 * Shows one social feed entry in a list. SetData fills a wrapped text label and a smaller time
 * label. Layout stacks the two labels inside a margin and sets the item's own Height from the
 * bottom of the time label, so the height follows whatever text was set last. PaintBackground adds
 * a separator line along the bottom edge.
 */
using System;
using System.Drawing;
using CommonUI;
using CommonUI.LightUi;
using SolvaTra.Common.Objects.Social;

namespace SolvaTra.Common.CommonUI.LightUi
{
    /// <summary>
    /// One feed entry in a list: its text (wrapped, at most four lines) and when it happened, with a line under it.
    /// </summary>
    public class MinevioFeedItem : LightContainer
    {
        private readonly LightLabel _textLabel;
        private readonly LightLabel _timeLabel;

        public MinevioFeedItem()
        {
            // WordBreak wraps the text and EndEllipsis trims whatever does not fit the height
            // limit set in Layout; the tooltip then shows the full text.
            _textLabel = new LightLabel(null, RenderUtils.Segoe9, RenderUtils.BlackColor, false) { Format = System.Windows.Forms.TextFormatFlags.WordBreak | System.Windows.Forms.TextFormatFlags.EndEllipsis, ShowTooltipOnTrimmedText = true };
            _timeLabel = new LightLabel(null, RenderUtils.Segoe7, RenderUtils.LightBlackColor, false);
            AddChildControl(_textLabel);
            AddChildControl(_timeLabel);
        }

        public void SetData(SocialFeedItem feedItem)
        {
            _textLabel.Text = feedItem.Text.CleanString();
            // DateTime.MinValue stands for an entry with no time, so both the text and the tooltip
            // are cleared instead of showing that date.
            _timeLabel.Text = feedItem.Time == DateTime.MinValue ? null : feedItem.Time.ToNiceDateString(true);
            _timeLabel.TooltipText = feedItem.Time == DateTime.MinValue ? null : feedItem.Time.ToString("F");
        }

        protected override void Layout()
        {
            var margin = HiDpiUtils.ScaleValue(5);
            // Math.Max keeps the width at least 1 when the item is narrower than two margins; for
            // example, margin 5 and Width 8 give 8 - 10 = -2, which becomes 1.
            _textLabel.MaxWidth = Math.Max(1, Width - 2 * margin);
            // Caps the text at four lines of its font; with a font height of 15 the label can be
            // at most 60 high.
            _textLabel.MaxHeight = _textLabel.Font.Height * 4;
            _textLabel.PerformLayout();
            _textLabel.Location = new Point(margin, margin);
            _timeLabel.PerformLayout();
            _timeLabel.Location = new Point(margin, _textLabel.Bottom + HiDpiUtils.ScaleValue(2));
            // The item's height is derived from its content, so a shorter text makes the whole
            // entry shorter.
            Height = _timeLabel.Bottom + margin;
        }

        protected override void PaintBackground(Graphics g, Rectangle clipRectangle)
        {
            base.PaintBackground(g, clipRectangle);
            // The line is inset by the same scaled margin on both sides and drawn one pixel above
            // the bottom so it stays inside the item.
            g.DrawLine(RenderUtils.BorderPen, LeftDeepScroll + HiDpiUtils.ScaleValue(5), BottomDeepScroll - 1, RightDeepScroll - HiDpiUtils.ScaleValue(5), BottomDeepScroll - 1);
        }
    }
}
