/*
 * Renders a generic search result as a two-line row: an icon with the cleaned description on top,
 * and the result's Title with a relative time on the second line. SetData fills the labels from
 * the SearchResultItem and calls Layout, which positions them and takes Height from the time
 * label. It keeps no reference to the result and adds no click or key handling.
 */
using System.Drawing;
using CommonUI;
using CommonUI.LightUi;
using SolvaTra.Common.Objects.SearchResults;
using SolvaTra.Common.Utilities;

namespace EltaRel.UI.SearchFeeds
{
    internal sealed class FeedItem : FeedItemBase
    {
        private readonly LightImage _iconImage;
        private readonly LightLabel _titleLabel;
        private readonly LightLabel _fromLabel;
        private readonly LightLabel _timeLabel;

        public FeedItem()
        {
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

            AddChildControl(_iconImage);
            AddChildControl(_titleLabel);
            AddChildControl(_fromLabel);
            AddChildControl(_timeLabel);
        }

        /// <summary>
        /// Returns this same instance, typed as LightComponent.
        /// </summary>
        public LightComponent Control
        {
            get { return this; }
        }

        public override void SetData(SearchResultItem feedItem)
        {
            _iconImage.ImagePart = CommonUiUtils.GetSearchResultItemIcon(feedItem);
            // The description passes through CleanString, while Title goes into the second label
            // unchanged.
            _titleLabel.Text = CommonUiUtils.CleanString(feedItem.Description);
            _fromLabel.Text = feedItem.Title;
            _timeLabel.Text = CommonUiUtils.ToNiceDateString(feedItem.Time);
            _timeLabel.TooltipText = feedItem.Time.ToString("F");

            Layout();
        }

        protected override void Layout()
        {
            // With no arrow, the icon sits at a fixed 7,7 scaled offset. The time label is
            // measured before the second label's MaxWidth is set, so that label is trimmed to
            // leave room for it.
            _iconImage.Location = new Point(HiDpiUtils.ScaleValue(7), HiDpiUtils.ScaleValue(7));
            _titleLabel.MaxWidth = Width - _iconImage.Right - 4;
            _timeLabel.MaxWidth = _titleLabel.MaxWidth;
            _titleLabel.Location = new Point(_iconImage.Right + HiDpiUtils.ScaleValue(3), _iconImage.Top - HiDpiUtils.ScaleValue(1));
            _titleLabel.PerformLayout();
            _fromLabel.Location = new Point(_titleLabel.Left, _titleLabel.Bottom + HiDpiUtils.ScaleValue(7));
            _timeLabel.PerformLayout();
            _fromLabel.MaxWidth = Width - _timeLabel.Width - HiDpiUtils.ScaleValue(5) - _fromLabel.Left;
            _fromLabel.PerformLayout();
            // If the second label is still wider than the space left, Math.Max starts the time at
            // that label's right edge rather than over it.
            _timeLabel.Location = new Point(System.Math.Max(Width - _timeLabel.Width - HiDpiUtils.ScaleValue(5), _fromLabel.Right), _fromLabel.Top);
            _timeLabel.MaxWidth = Width - _timeLabel.Left;
            // The row height is taken from the time label's bottom plus 4 scaled pixels.
            Height = _timeLabel.Bottom + HiDpiUtils.ScaleValue(4);
        }
    }
}
