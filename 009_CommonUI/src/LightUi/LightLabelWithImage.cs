/*
 * Paints an optional image next to the label text, inside the text bounds worked out by the
 * LightLabel base. The base asks GetExtraSize for the extra room, so the measured bounds cover
 * text, margin and image together. Paint then splits those bounds: the image keeps its own width
 * and is centred vertically, and the text gets whatever width is left.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CommonUI.LightUi
{
    /// <summary>
    /// A label with an image beside its text (left, or right with ImageOnRight), both centred vertically.
    /// </summary>
    public class LightLabelWithImage : LightLabel
    {
        private readonly Image _image;

        public LightLabelWithImage(string text, Font font, Color color, Image image)
            : this(text, font, color, image, true)
        {
        }

        public LightLabelWithImage(string text, Font font, Color color, Image image, bool handleMouse)
            : base(text, font, color, handleMouse)
        {
            _image = image;
            // Default gap in pixels between image and text; both GetExtraSize and Paint count it.
            LabelImageMargin = 4;
            // Lays out again now that _image and the margin are set, so the size includes the
            // image.
            PerformLayout();
        }

        public bool ImageOnRight { get; set; }

        public int LabelImageMargin { get; set; }

        protected override Size GetExtraSize()
        {
            // Example: a 16x16 image with margin 4 adds 20 to the width and gives 16 as the
            // height.
            return _image == null ? Size.Empty : new Size(_image.Width + LabelImageMargin, _image.Height);
        }

        protected override void Paint(Graphics g, Rectangle clipRectangle)
        {
            var bounds = TextBounds;
            // Empty bounds mean no alignment has been worked out yet, so it is done here before
            // painting.
            if (bounds.Width == 0 && bounds.Height == 0)
            {
                UpdateAllignment();
                bounds = TextBounds;
            }
            var area = new Rectangle(LeftDeepScroll + bounds.X, TopDeepScroll + bounds.Y, bounds.Width, bounds.Height);
            if (_image == null)
            {
                base.Paint(g, clipRectangle);
                return;
            }
            var imageWidth = _image.Width;
            var imageTop = area.Y + (area.Height - _image.Height) / 2;
            // Example: an area 100 wide with a 16-wide image and margin 4 leaves 80 for the text;
            // the width is clamped at 0 when the image does not fit.
            var textWidth = Math.Max(0, area.Width - imageWidth - LabelImageMargin);
            Rectangle textRect;
            if (ImageOnRight)
            {
                textRect = new Rectangle(area.X, area.Y, textWidth, area.Height);
                g.DrawImage(_image, area.X + textWidth + LabelImageMargin, imageTop, imageWidth, _image.Height);
            }
            else
            {
                g.DrawImage(_image, area.X, imageTop, imageWidth, _image.Height);
                textRect = new Rectangle(area.X + imageWidth + LabelImageMargin, area.Y, textWidth, area.Height);
            }
            if (!string.IsNullOrEmpty(Text))
            {
                PaintText(g, Text, textRect);
            }
        }
    }
}
