/*
 * A light-weight row showing a place's icon and name side by side, both centred vertically.
 * InitData sets the data and the clickable styling together and asks for a new layout. Layout then
 * limits the name to the space left after the icon and sizes the control to fit both.
 */
using System.Drawing;
using CommonUI.GalleryImages;
using CommonUI.LightUi;
using SolvaTra.Common.Objects;

namespace CommonUI.Files.EditCollaborators
{
    /// <summary>
    /// A place shown as its small icon (from its CSS class) and name; when clickable the name is a link
    /// and clicking it raises this control's Click.
    /// </summary>
    public class MinevioContainerControl : LightContainer
    {
        private readonly LightImage _iconImage;
        private readonly LightLabel _nameLabel;
        private MinevioContainer _container;

        public MinevioContainerControl()
        {
            // The generic place icon is used until InitData finds a CSS class.
            _iconImage = new LightImage(MinevioSmallIconsImages.GetImagePart("minevio-icon-space"), false) { Size = HiDpiUtils.ScaleValue(new Size(16, 16)) };
            AddChildControl(_iconImage);
            _nameLabel = new LightLabel(null, RenderUtils.Segoe9, RenderUtils.BlackColor, false) { ShowTooltipOnTrimmedText = true };
            AddChildControl(_nameLabel);
        }

        public MinevioContainer Container
        {
            get { return _container; }
        }

        /// <summary>
        /// Shows the place; when clickable its name is a link.
        /// </summary>
        public void InitData(MinevioContainer container, bool clickable)
        {
            _container = container;
            _nameLabel.Text = container != null ? container.Name : null;
            _nameLabel.HandleMouse = clickable;
            HandleMouse = clickable;
            // The hand cursor, link colour and hover underline switch together with mouse
            // handling, so a non-clickable place looks like plain text.
            Cursor = clickable ? System.Windows.Forms.Cursors.Hand : null;
            _nameLabel.Color = clickable ? RenderUtils.LinkBlueColor : RenderUtils.BlackColor;
            _nameLabel.HoverFont = clickable ? RenderUtils.Segoe9Underline : null;
            // Without a CSS class the icon is left unchanged.
            if (container != null && !string.IsNullOrEmpty(container.CssClass))
            {
                _iconImage.ImagePart = MinevioSmallIconsImages.GetImagePart(container.CssClass);
            }
            InvalidateLayout(true, false);
        }

        protected override void Layout()
        {
            _iconImage.Location = new Point(0, 0);
            // The name gets MaxWidth minus the 16-pixel icon and the 4-pixel gap, at least 1. At
            // 100% scale a MaxWidth of 200 gives 180; a MaxWidth of 0 is passed on as 0.
            _nameLabel.MaxWidth = MaxWidth > 0 ? System.Math.Max(1, MaxWidth - _iconImage.Width - HiDpiUtils.ScaleValue(4)) : 0;
            _nameLabel.PerformLayout();
            _nameLabel.Left = _iconImage.Right + HiDpiUtils.ScaleValue(4);
            // Row height is the taller child; each child is centred by half the difference.
            var height = System.Math.Max(_iconImage.Height, _nameLabel.Height);
            _iconImage.Top = (height - _iconImage.Height) / 2;
            _nameLabel.Top = (height - _nameLabel.Height) / 2;
            // Width ends at the label's right edge, since the icon sits at the left.
            Size = new Size(_nameLabel.Right, height);
        }
    }
}
