/*
 * Lays out two texts side by side, each wrapped in its own column: Text1 within Text1Width, and
 * Text2 in the rest of the width after Text1Margin. Layout sets only Height, to the taller wrapped
 * text capped at MaxHeight, so the width must be set from outside before layout. Paint draws both
 * texts at the element's height with the same flags, so text beyond that height ends in an
 * ellipsis.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CommonUI.LightUi
{
    /// <summary>
    /// A caption in a fixed-width first column and a value after it that wraps in the rest of the width.
    /// The height follows the taller of the two.
    /// </summary>
    public class LightLabelDual : LightComponent
    {
        /// <summary>
        /// WordBreak for wrapping, EndEllipsis for text cut off by MaxHeight, and NoPrefix so that
        /// "&amp;" is drawn literally.
        /// </summary>
        private const TextFormatFlags Flags = TextFormatFlags.WordBreak | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix;

        private readonly Font _font1;
        private readonly Font _font2;
        private readonly Color _color1;
        private readonly Color _color2;

        public LightLabelDual(string text1, string text2, Font font1, Font font2, Color color1, Color color2)
        {
            Text1 = text1;
            Text2 = text2;
            _font1 = font1;
            _font2 = font2;
            _color1 = color1;
            _color2 = color2;
        }

        public string Text1 { get; set; }

        public string Text2 { get; set; }

        public int Text1Margin { get; set; }

        public int Text1Width { get; set; }

        private int Text2Width
        {
            // The remaining width is never below 1, so measuring still works when the element is
            // narrower than the first column.
            get { return Math.Max(1, Width - Text1Width - Text1Margin); }
        }

        protected override void Layout()
        {
            // An empty text still counts as one line of its font. Text is measured against a very
            // tall box so the full wrapped height is returned.
            var height1 = string.IsNullOrEmpty(Text1) ? _font1.Height : TextRenderer.MeasureText(Text1, _font1, new Size(Math.Max(1, Text1Width), 100000), Flags).Height;
            var height2 = string.IsNullOrEmpty(Text2) ? _font2.Height : TextRenderer.MeasureText(Text2, _font2, new Size(Text2Width, 100000), Flags).Height;
            var height = Math.Max(height1, height2);
            if (MaxHeight > 0)
            {
                // Text taller than MaxHeight is cut off at paint time and shows the ellipsis.
                height = Math.Min(height, MaxHeight);
            }
            Height = height;
        }

        protected override void Paint(Graphics g, Rectangle clipRectangle)
        {
            if (!string.IsNullOrEmpty(Text1))
            {
                TextRenderer.DrawText(g, Text1, _font1, new Rectangle(LeftDeepScroll, TopDeepScroll, Text1Width, Height), _color1, Flags);
            }
            if (!string.IsNullOrEmpty(Text2))
            {
                // The second column starts after the first column's width plus the margin.
                TextRenderer.DrawText(g, Text2, _font2, new Rectangle(LeftDeepScroll + Text1Width + Text1Margin, TopDeepScroll, Text2Width, Height), _color2, Flags);
            }
        }
    }
}
