/*
 * Renders one contact search result as a DPI-scaled 28 by 28 avatar next to a name line and a
 * smaller gray email line, each showing a tooltip when its text is trimmed. SetData fills the
 * three parts and runs Layout again, which positions them and fits the item's height.
 */
using System.Drawing;
using CommonUI;
using CommonUI.LightUi;
using SolvaTra.Common.Objects.SearchResults;
using SolvaTra.Common.Utilities;
using EltaRel.Properties;

namespace EltaRel.UI.SearchFeeds
{
    internal sealed class FeedContactItem : FeedItemBase
    {
        private readonly LightImageDefault _iconImage;
        private readonly LightLabel _titleLabel;
        private readonly LightLabel _emailLabel;

        public FeedContactItem()
        {
            _iconImage = new LightImageDefault(CommonUI.Properties.CachedResources.AvatarDefault);
            _iconImage.SizeMode = LightImageSizeMode.AspectFill;
            _iconImage.Size = CommonUI.HiDpiUtils.ScaleValue(new Size(28, 28));
            _titleLabel = new LightLabel(null, RenderUtils.Segoe9, RenderUtils.LightBlackColor);
            _emailLabel = new LightLabel(null, RenderUtils.Segoe7, Color.Gray);

            _titleLabel.ShowTooltipOnTrimmedText = true;
            _emailLabel.ShowTooltipOnTrimmedText = true;

            AddChildControl(_iconImage);
            AddChildControl(_titleLabel);
            AddChildControl(_emailLabel);
        }

        public LightComponent Control { get { return this; } }

        /// <summary>
        /// The cast requires a ContactSearchResultItem, and the title shows Description rather than
        /// ContactName.
        /// </summary>
        public override void SetData(SearchResultItem feedItem)
        {
            _iconImage.SetPrimaryImage(((ContactSearchResultItem)feedItem).AvatarUrl);
            _titleLabel.Text = feedItem.Description;
            _emailLabel.Text = feedItem.AuthorMail;

            Layout();
        }

        /// <summary>
        /// Every position follows from the icon. The title sits 3 scaled pixels right of it and 1
        /// above its top, the email sits 4 below the title, and the item's height ends 4 below the
        /// email, so Height depends on the laid-out labels. Both labels share the width right of
        /// the icon minus 4 unscaled pixels.
        /// </summary>
        protected override void Layout()
        {
            _iconImage.Location = new Point(7.ScaleValue(), 7.ScaleValue());

            _titleLabel.MaxWidth = Width - _iconImage.Right - 4;
            _emailLabel.MaxWidth = _titleLabel.MaxWidth;

            _titleLabel.Location = new Point(_iconImage.Right + 3.ScaleValue(), _iconImage.Top - 1.ScaleValue());
            _titleLabel.PerformLayout();
            _emailLabel.Location = new Point(_titleLabel.Left, _titleLabel.Bottom + 4.ScaleValue());
            _emailLabel.PerformLayout();

            Height = _emailLabel.Bottom + 4.ScaleValue();
        }
    }
}
