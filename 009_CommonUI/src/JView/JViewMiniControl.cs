/*
 * Shows one item from a JsonObject in a white scrollable area. A header holds the avatar and the
 * author name with the creation time under it, followed by a title and an HTML body across the
 * full width. The constructor creates the child parts once and adds them to a LayoutContainer.
 * SetJViewItem fills them from the item and then triggers layout and repaint. The nested
 * container's Layout places the children top to bottom and reports its height as the scrollable
 * height.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CommonUI.LightUi;
using CommonUI.Misc;
using CommonUI.Properties;
using SolvaTra.Common.Cache;
using SolvaTra.Common.Utilities;

namespace CommonUI.JView
{
    /// <summary>
    /// A small scrollable view of a community item: the author's avatar and name, the time, the title and the body.
    /// </summary>
    [System.ComponentModel.DesignerCategory("")]
    public class JViewMiniControl : ScrollableVerticalControl
    {
        /// <summary>
        /// The root for the child parts; its Layout override is where all positions are computed.
        /// </summary>
        private readonly LightContainer _container;
        private readonly LightImageDefault _avatarImage;
        private readonly LightLabel _authorLabel;
        private readonly LightLabel _timeLabel;
        private readonly LightLabel _titleLabel;
        private readonly HtmlLightControl _body;

        public JViewMiniControl()
        {
            BackColor = Color.White;
            _container = new LayoutContainer(this);
            _avatarImage = new LightImageDefault(CachedResources.AvatarDefault, false) { SizeMode = LightImageSizeMode.AlignCenter, Size = HiDpiUtils.ScaleValue(new Size(32, 32)) };
            _authorLabel = new LightLabel(null, RenderUtils.Segoe9Bold, RenderUtils.BlackColor, false);
            _timeLabel = new LightLabel(null, RenderUtils.Segoe8, RenderUtils.LightBlackColor, false);
            _titleLabel = new LightLabel(null, RenderUtils.Segoe11, RenderUtils.BlackColor, false);
            _body = new HtmlLightControl();
            _container.AddChildControl(_avatarImage);
            _container.AddChildControl(_authorLabel);
            _container.AddChildControl(_timeLabel);
            _container.AddChildControl(_titleLabel);
            _container.AddChildControl(_body);
        }

        public void SetJViewItem(JsonObject item, DiskImageCache imageCache)
        {
            var author = item.TryGetValue("author");
            // Prefers displayName and falls back to userName; with no author, the name is left
            // empty.
            _authorLabel.Text = author != null ? author.TryGetString("displayName") ?? author.TryGetString("userName") : null;
            CommonJViewUtils.LoadAvaterImage(item, _avatarImage, author, imageCache);
            var created = item.TryGetDateTime("created");
            // A created value equal to DateTime.MinValue shows no time.
            _timeLabel.Text = created != DateTime.MinValue ? created.ToNiceDateString(true) : null;
            _titleLabel.Text = CommonJViewUtils.GetItemTitle(item, false);
            // The body comes from the first present value of html, body and content.
            _body.SetHtml(item.TryGetString("html") ?? item.TryGetString("body") ?? item.TryGetString("content"), imageCache);
            // Scrolls back to the top so a new item does not open part way down.
            ScrollValue = 0;
            PerformLayout();
            Invalidate();
        }

        /// <summary>
        /// Places the children in order because each position reads the Bottom of the part above.
        /// Every PerformLayout must therefore run before the next Location is set.
        /// </summary>
        private sealed class LayoutContainer : LightContainer
        {
            private readonly JViewMiniControl _owner;

            public LayoutContainer(JViewMiniControl owner)
                : base(owner)
            {
                _owner = owner;
            }

            protected override void Layout()
            {
                var margin = HiDpiUtils.ScaleValue(6);
                // Example at scale 1: the margin is 6, so a 300 px control gives a width of 288;
                // the 32 px avatar ends at 38, so the author and time start at x 44.
                var width = Math.Max(1, _owner.GetWidth() - 2 * margin);
                _owner._avatarImage.Location = new Point(margin, margin);
                var textLeft = _owner._avatarImage.Right + margin;
                _owner._authorLabel.MaxWidth = Math.Max(1, width - textLeft);
                _owner._authorLabel.PerformLayout();
                _owner._authorLabel.Location = new Point(textLeft, margin);
                _owner._timeLabel.PerformLayout();
                _owner._timeLabel.Location = new Point(textLeft, _owner._authorLabel.Bottom);
                _owner._titleLabel.MaxWidth = width;
                _owner._titleLabel.PerformLayout();
                _owner._titleLabel.Location = new Point(margin, Math.Max(_owner._avatarImage.Bottom, _owner._timeLabel.Bottom) + margin);
                // Both Width and MaxWidth are set so the HTML wraps at the content width before
                // its height is measured.
                _owner._body.Width = width;
                _owner._body.MaxWidth = width;
                _owner._body.PerformLayout();
                _owner._body.Location = new Point(margin, _owner._titleLabel.Bottom + margin);
                // The content height plus a bottom margin becomes the owner's scroll range.
                Size = new Size(_owner.GetWidth(), _owner._body.Bottom + margin);
                _owner.ScrollClientHeight = Height;
            }
        }
    }
}
