/*
 * Renders a task result of type ProducteevTaskSearchResultItem: a font glyph as a checkbox, the
 * cleaned task title, a line of creator, project and network name, and a relative time. SetData
 * shows a completed task with a checked green glyph and a struck-out title. Layout divides the
 * second line between the creator text and the time in two passes, then sets Height from the
 * creator line.
 */
using System.Drawing;
using System.Globalization;
using CommonUI;
using CommonUI.LightUi;
using SolvaTra.Common.Objects.Producteev;
using SolvaTra.Common.Objects.SearchResults;
using SolvaTra.Common.Utilities;
using EltaRel.UI.Producteev;

namespace EltaRel.UI.SearchFeeds
{
    internal sealed class FeedProducteevTaskItem : FeedItemBase
    {
        /// <summary>
        /// A LightLabel that draws a glyph from ProducteevFont13, not an image.
        /// </summary>
        private readonly LightLabel _iconImage;
        private readonly LightLabel _titleLabel;
        private readonly LightLabel _fromLabel;
        private readonly LightLabel _timeLabel;
        private ProducteevTaskSearchResultItem _item;

        public FeedProducteevTaskItem()
        {
            // Starts with the unchecked glyph in ForeColor; SetData replaces both.
            _iconImage = new LightLabel(ProducteevFontCharacters.Unchecked.ToString(CultureInfo.InvariantCulture), RenderUtils.ProducteevFont13, ProducteevUiUtils.ForeColor);
            AddChildControl(_iconImage);

            _titleLabel = new LightLabel(string.Empty, RenderUtils.Segoe9, RenderUtils.LightBlackColor) { ShowTooltipOnTrimmedText = true };
            AddChildControl(_titleLabel);

            _fromLabel = new LightLabel(string.Empty, RenderUtils.Segoe7, Color.Gray) { ShowTooltipOnTrimmedText = true };
            AddChildControl(_fromLabel);

            _timeLabel = new LightLabel(string.Empty, RenderUtils.Segoe7, Color.Gray);
            AddChildControl(_timeLabel);
        }

        public override void SetData(SearchResultItem feedItem)
        {
            // Throws InvalidCastException for any other result type; the cast item supplies
            // Status, Creator, Project and NetworkName.
            _item = (ProducteevTaskSearchResultItem)feedItem;

            // The glyph and colour are chosen by comparing Status with ProducteevStatus.Completed; keep
            // these three lines in step when changing that test.
            _iconImage.Text = (_item.Status != ProducteevStatus.Completed ? ProducteevFontCharacters.Unchecked : ProducteevFontCharacters.Checked).ToString(CultureInfo.InvariantCulture);
            _iconImage.Color = _item.Status == ProducteevStatus.Completed ? ProducteevUiUtils.GreenColor : ProducteevUiUtils.ForeColor;
            // The title label shows the result's Title, passed through CleanString, not its
            // Description.
            _titleLabel.Text = CommonUiUtils.CleanString(feedItem.Title);
            _titleLabel.Font = _item.Status == ProducteevStatus.Completed ? RenderUtils.Segoe9Strikeout : RenderUtils.Segoe9;
            // For example, Creator A, Project P and NetworkName N give "A (P - N)".
            _fromLabel.Text = string.Format("{0} ({1} - {2})", _item.Creator, _item.Project, _item.NetworkName);
            _timeLabel.Text = CommonUiUtils.ToNiceDateString(feedItem.Time);
            _timeLabel.TooltipText = feedItem.Time.ToString("F");

            Layout();
        }

        protected override void Layout()
        {
            _iconImage.Location = new Point(HiDpiUtils.ScaleValue(7), HiDpiUtils.ScaleValue(7));
            _titleLabel.MaxWidth = Width - _iconImage.Right - 4;
            // The title lines up with the icon's top.
            _titleLabel.Location = new Point(_iconImage.Right + HiDpiUtils.ScaleValue(3), _iconImage.Top);
            _titleLabel.PerformLayout();
            _fromLabel.Location = new Point(_titleLabel.Left, _titleLabel.Bottom + HiDpiUtils.ScaleValue(7));
            // First pass: the second line gets half the width right of its left edge, and the time
            // label is measured with the same limit.
            _fromLabel.MaxWidth = (Width - _fromLabel.Left) / 2;
            _fromLabel.PerformLayout();
            _timeLabel.MaxWidth = _fromLabel.MaxWidth;
            _timeLabel.PerformLayout();
            // Places the time at the right edge, or right after the creator line if that line
            // reaches further.
            _timeLabel.Location = new Point(System.Math.Max(Width - _timeLabel.Width, _fromLabel.Right), _fromLabel.Top);
            _timeLabel.MaxWidth = Width - _timeLabel.Left;
            // Second pass: the creator line may widen up to where the time starts, but never below
            // half the width. For example, Width 300, left 30 and time at 240 give max(135, 210) =
            // 210.
            _fromLabel.MaxWidth = System.Math.Max((Width - _fromLabel.Left) / 2, _timeLabel.Left - _fromLabel.Left);
            _fromLabel.PerformLayout();
            // Height follows the creator line.
            Height = _fromLabel.Bottom + HiDpiUtils.ScaleValue(4);
        }
    }
}
