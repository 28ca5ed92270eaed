/*
 * Renders a result of type MinevioSearchResultItem as an icon, its description and a source line
 * with a relative time. SetData picks the icon frame from a shared gallery image using the last
 * part of ImageTag. When ProvidersManager reports multiple accounts, it appends the link's host to
 * the source line. Layout hides the time when the source line nearly fills its width, and takes
 * Height from the source line.
 */
using System;
using System.Drawing;
using CommonUI;
using CommonUI.GalleryImages;
using CommonUI.LightUi;
using SolvaTra.Common.Objects.SearchResults;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;

namespace EltaRel.UI.SearchFeeds
{
    internal sealed class FeedMinevioItem : FeedItemBase
    {
        private readonly LightImage _iconImage;
        private readonly LightLabel _titleLabel;
        private readonly LightLabel _fromLabel;
        private readonly LightLabel _timeLabel;

        public FeedMinevioItem()
        {
            // All icons come from one gallery image, and SetData changes only SourceOffset to pick
            // a frame.
            _iconImage = new LightImage(MinevioSmallIconsImages.GalleryImage) { Size = HiDpiUtils.ScaleValue(new Size(16, 16)) };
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

        public override void SetData(SearchResultItem feedItem)
        {
            // Throws InvalidCastException if the item is not a MinevioSearchResultItem.
            _iconImage.SourceOffset = MinevioSmallIconsImages.GetOffset(CommonUtils.GetLastSubString(((MinevioSearchResultItem)feedItem).ImageTag));
            _titleLabel.Text = feedItem.Description;
            // With multiple accounts, a Title of X and a Link host of H give "X (H)". new Uri
            // throws when Link is null or not an absolute URI.
            _fromLabel.Text = OutlookContext.Context.ProvidersManager.HasMultipleAccounts ? string.Format("{0} ({1})", feedItem.Title, new Uri(feedItem.Link).Host) : feedItem.Title;
            _timeLabel.Text = CommonUiUtils.ToNiceDateString(feedItem.Time);
            _timeLabel.TooltipText = feedItem.Time.ToString("F");

            Layout();
        }

        protected override void Layout()
        {
            _iconImage.Location = new Point(HiDpiUtils.ScaleValue(7), HiDpiUtils.ScaleValue(7));
            _titleLabel.MaxWidth = Width - _iconImage.Right - 4;
            _titleLabel.Location = new Point(_iconImage.Right + HiDpiUtils.ScaleValue(3), _iconImage.Top - HiDpiUtils.ScaleValue(1));
            _titleLabel.PerformLayout();
            _fromLabel.Location = new Point(_titleLabel.Left, _titleLabel.Bottom + HiDpiUtils.ScaleValue(7));
            // The source label gets the same width limit as the title, not a width reduced for the
            // time.
            _fromLabel.MaxWidth = _titleLabel.MaxWidth;
            _fromLabel.PerformLayout();
            // The time is shown only when the source label is more than 6 pixels narrower than its
            // MaxWidth. For example, MaxWidth 200 with width 195 hides it, while width 193 shows
            // it.
            _timeLabel.Visible = _fromLabel.Width < _fromLabel.MaxWidth - 6;
            _timeLabel.MaxWidth = _titleLabel.MaxWidth;
            _timeLabel.PerformLayout();
            // Places the time at the right edge, or right after the source label if that label
            // reaches further.
            _timeLabel.Location = new Point(System.Math.Max(Width - _timeLabel.Width, _fromLabel.Right), _fromLabel.Top);
            _timeLabel.MaxWidth = Width - _timeLabel.Left;
            // Height follows the source label rather than the time label.
            Height = _fromLabel.Bottom + HiDpiUtils.ScaleValue(4);
        }
    }
}
