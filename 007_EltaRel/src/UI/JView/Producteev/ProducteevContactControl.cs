/*
 * Draws a compact contact chip with an avatar, a trimmed name with a tooltip, an optional × remove
 * button and a light border. The default avatar appears at once. If the contact has an avatar URL,
 * the image is downloaded through a disk cache and swapped in on success. Layout works out its own
 * height and width from the font and avatar size, respecting MaxWidth. Clicking × raises
 * RemoveClick with the control and the contact.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using CommonUI;
using CommonUI.LightUi;
using CommonUI.Properties;
using SolvaTra.Common.Cache;
using SolvaTra.Common.Context;
using SolvaTra.Common.Objects.Producteev;
using SolvaTra.Common.Utilities;

namespace EltaRel.UI.JView.Producteev
{
    public sealed class ProducteevContactControl : LightContainer
    {
        private readonly ProducteevContact _contact;
        private readonly DiskImageCache _imageCache;
        private readonly LightImageDefault _icon;
        private readonly LightLabel _name;
        private readonly LightLabel _removeLabel;
        /// <summary>
        /// Avatar edge in unscaled pixels; it is used for both the image limit and the name offset.
        /// </summary>
        private const int AvatarSize = 16;

        public ProducteevContactControl([SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "contact is checked for null")] ProducteevContact contact) :
            base(false, false)
        {
            EnableRemove = true;
            _contact = contact;

            // A local copy is captured by the download callback so that callback sets the image on
            // this instance.
            LightImageDefault icon = new LightImageDefault(CachedResources.ProducteevDefaultAvatar_16, false);
            _icon = icon;
            _icon.SizeMode = LightImageSizeMode.AutoCropImage;
            _icon.MaxSize = new Size(AvatarSize, AvatarSize);
            AddChildControl(_icon);

            string avatarUrl = contact.AvatarUrl;
            if (!avatarUrl.IsNullOrEmpty())
            {
                // The cache is acquired only when there is an avatar URL; otherwise the field
                // stays null.
                _imageCache = SolvaTraContext.Context.ImageCacheManager.GetCache();
                _imageCache.DownloadImageToCacheAsync(avatarUrl, (path, exception, canceled) =>
                {
                    // Failed or canceled downloads leave the default avatar in place.
                    if (exception == null)
                    {
                        icon.SetPrimaryImage(path);
                        InvalidateUi(true);
                    }
                });
            }

            _name = new LightLabel(contact.Name, RenderUtils.Segoe8, UI.Producteev.ProducteevUiUtils.ForeColor, false);
            _name.ShowTooltipOnTrimmedText = true;
            AddChildControl(_name);

            // The multiplication sign serves as the close glyph.
            string removeChar = '×'.ToString(System.Globalization.CultureInfo.InvariantCulture);
            _removeLabel = new LightLabel(removeChar, RenderUtils.Segoe8Bold, Color.DarkGray, true);
            _removeLabel.AutoSize = false;
            _removeLabel.Alignment = ContentAlignment.MiddleCenter;
            _removeLabel.HoverBackColor = UI.Producteev.ProducteevUiUtils.LightLightGrayColor;
            _removeLabel.Width = HiDpiUtils.ScaleValue(15);
            AddChildControl(_removeLabel);
            _removeLabel.Click += OnRemoveClick;
        }

        public ProducteevContact Item
        {
            get { return _contact; }
        }

        /// <summary>
        /// Starts true. When false, paint skips the separator and Layout ends the width at the
        /// name, leaving the × label outside the control's width.
        /// </summary>
        public bool EnableRemove
        {
            get;
            set;
        }

        protected override void Disposed()
        {
            base.Disposed();
            _imageCache.SafeDispose();
        }

        protected override void PaintBackground(Graphics g, Rectangle clipRectangle)
        {
            base.PaintBackground(g, clipRectangle);

            Pen borderPen = RenderUtils.GetPen(UI.Producteev.ProducteevUiUtils.LightGrayColor);
            if (EnableRemove)
            {
                // Separator at the name's right edge, inset 3 px at the top and 4 px at the
                // bottom.
                int removeBorder = _name.RightDeepScroll;
                g.DrawLine(borderPen, removeBorder, TopDeepScroll + 3, removeBorder, BottomDeepScroll - 4);
            }
            // Width - 1 and Height - 1 keep the border inside the control's bounds.
            g.DrawRectangle(borderPen, LeftDeep, TopDeepScroll, Width - 1, Height - 1);
        }

        protected override void Layout()
        {
            // For example, font height 15 against avatar 16 gives 20, which is already even; font
            // height 17 gives 21, rounded up to 22.
            Height = Math.Max(_name.Font.Height, AvatarSize) + 4;
            Height += Height % 2; // Round to closest even number
            _icon.Top = (Height - _icon.Height) / 2;
            _icon.Left = 2;

            _name.Top = (Height - _name.Height) / 2;
            _name.Left = _icon.Left + AvatarSize + HiDpiUtils.ScaleValue(3);
            if (MaxWidth > 0)
            {
                // Leaves room for the remove button when shown, plus 2 px. An exact zero is
                // replaced with -1.
                _name.MaxWidth = MaxWidth - _name.Left - (EnableRemove ? _removeLabel.Width : 0) - 2;
                if (_name.MaxWidth == 0)
                {
                    _name.MaxWidth = -1;
                }
            }
            _name.PerformLayout();

            // The remove button fills the height inside the 1 px border and starts just after the
            // name.
            _removeLabel.Top = 1;
            _removeLabel.Height = Height - 2;
            _removeLabel.Left = _name.Right + 1;
            _removeLabel.PerformLayout();
            // Width ends 1 px past the last visible element so the border encloses it.
            Width = (EnableRemove ? _removeLabel.Right : _name.Right) + 1;
        }

        public event Action<ProducteevContactControl, ProducteevContact> RemoveClick;

        private void OnRemoveClick(LightComponent control, LightMouseEventArgs args)
        {
            // Nothing happens when there are no subscribers.
            if (RemoveClick != null)
            {
                RemoveClick.Invoke(this, _contact);
            }
        }
    }
}
