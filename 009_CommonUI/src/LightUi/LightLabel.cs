/*
 * Draws one string with TextRenderer and, in AutoSize mode, sizes itself to that string. Layout
 * calls CalculateTextSize, which measures the text within MaxWidth/MaxHeight (or the current width
 * when not auto-sizing), records whether it was trimmed, and stores the text size.
 * UpdateAllignment then places the text box inside the label according to Alignment. Paint lays
 * the label out again if its size changed since the last layout, and PaintText draws with the same
 * single-line rule used for measuring. Subclasses reserve room next to the text through
 * GetExtraSize.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace CommonUI.LightUi
{
    /// <summary>
    /// A text element. With AutoSize it takes the size of its text (wrapped with WordBreak up to
    /// MaxWidth, cut at MaxHeight) plus Padding and the pads; text that does not fit ends in an
    /// ellipsis and can show itself as a tooltip.
    /// </summary>
    public class LightLabel : LightComponent
    {
        /// <summary>
        /// Used as a width or height that is large enough to count as unlimited when measuring.
        /// </summary>
        private const int Unlimited = 100000;

        private string _text;
        private bool _isTrimmed;
        /// <summary>
        /// The text size from the last measurement, without insets. GetAlignedTextBounds relies on
        /// it, so it must be measured before any alignment is computed.
        /// </summary>
        private Size _textSize;
        /// <summary>
        /// The Size at the end of the last layout, which lets Paint detect a resize.
        /// </summary>
        private Size _laidOutSize;

        public LightLabel(string text, Font font)
            : this(text, font, RenderUtils.BlackColor)
        {
        }

        public LightLabel(string text, Font font, Color color)
            : this(text, font, color, true)
        {
        }

        public LightLabel(string text, Font font, Color color, bool handleMouse)
            : this(null, text, font, color, handleMouse)
        {
        }

        public LightLabel(char text, Font font, Color color, bool handleMouse)
            : this(null, text.ToString(), font, color, handleMouse)
        {
        }

        public LightLabel(Control parent, string text)
            : this(parent, text, RenderUtils.Segoe9)
        {
        }

        public LightLabel(Control parent, string text, Font font)
            : this(parent, text, font, RenderUtils.BlackColor)
        {
        }

        public LightLabel(Control parent, string text, Font font, Color color)
            : this(parent, text, font, color, true)
        {
        }

        public LightLabel(Control parent, string text, Font font, Color color, bool handleMouse)
            : base(parent, handleMouse)
        {
            _text = text;
            // A null font falls back to Segoe9, so measuring can always use Font.
            Font = font ?? RenderUtils.Segoe9;
            Color = color;
            // Ellipsis is on by default, so text that does not fit shows as trimmed.
            Format = TextFormatFlags.EndEllipsis;
            Alignment = ContentAlignment.TopLeft;
            PerformLayout();
        }

        public string Text
        {
            get { return _text; }
            set
            {
                // Layout runs again only when the text actually changes.
                if (_text != value)
                {
                    _text = value;
                    PerformLayout();
                }
            }
        }

        public Font Font { get; set; }

        public Font HoverFont { get; set; }

        public Color Color { get; set; }

        public TextFormatFlags Format { get; set; }

        public ContentAlignment Alignment { get; set; }

        public bool ShowTooltipOnTrimmedText { get; set; }

        public bool AntiAliasing { get; set; }

        public int LeftPad { get; set; }

        public int RightPad { get; set; }

        public int TopPad { get; set; }

        public int BottomPad { get; set; }

        /// <summary>
        /// Whether the text did not fit at the last layout.
        /// </summary>
        public bool IsTextTrimmed
        {
            get { return _isTrimmed; }
        }

        protected int HorizontalInsets
        {
            get { return Padding.Horizontal + LeftPad + RightPad; }
        }

        protected int VerticalInsets
        {
            get { return Padding.Vertical + TopPad + BottomPad; }
        }

        protected Font CurrentFont
        {
            // The hover font applies only while the label is hovered, handles the mouse, is
            // enabled, and a hover font is set. Measuring always uses Font.
            get { return IsHovered && HandleMouse && Enabled && HoverFont != null ? HoverFont : Font; }
        }

        protected override void Layout()
        {
            if (AutoSize)
            {
                Size = CalculateTextSize();
            }
            else
            {
                // Without AutoSize the size is kept, but measuring still updates the text size and
                // the trimmed flag.
                CalculateTextSize();
            }
            UpdateAllignment();
            // Recorded after alignment so Paint can compare it to the current Size.
            _laidOutSize = Size;
        }

        /// <summary>
        /// The size the label needs: its text measured within MaxWidth/MaxHeight (less the insets),
        /// plus Padding and the pads. Also notes whether the text had to be trimmed.
        /// </summary>
        protected Size CalculateTextSize()
        {
            var extra = GetExtraSize();
            // Example: MaxWidth 200, Padding.Horizontal 10, LeftPad 4, RightPad 6 and no extra
            // room leave 180 for the text. The width never drops below 1.
            var maxTextWidth = MaxWidth > 0 ? Math.Max(1, MaxWidth - HorizontalInsets - extra.Width) : Unlimited;
            // A fixed-size label is also bounded by its current width.
            if (!AutoSize && Width > 0)
            {
                maxTextWidth = Math.Min(maxTextWidth, Math.Max(1, Width - HorizontalInsets - extra.Width));
            }
            var maxTextHeight = MaxHeight > 0 ? Math.Max(1, MaxHeight - VerticalInsets) : Unlimited;
            if (string.IsNullOrEmpty(_text))
            {
                _isTrimmed = false;
                // Empty text still takes one line of height, so an empty label keeps its line
                // height.
                _textSize = new Size(0, Font.Height);
            }
            else
            {
                var wrap = (Format & TextFormatFlags.WordBreak) != 0;
                var flags = MeasureFlags;
                // Without WordBreak the text is measured on one unbounded line, so its full width
                // is known and can be compared with the limit.
                var full = TextRenderer.MeasureText(_text, Font, new Size(wrap ? maxTextWidth : Unlimited, Unlimited), flags);
                var width = Math.Min(full.Width, maxTextWidth);
                var height = Math.Min(full.Height, maxTextHeight);
                if (wrap && height < full.Height)
                {
                    // whole lines only
                    var lineHeight = Font.Height;
                    // Integer division keeps whole lines. Example: line height 15 and a limit of
                    // 40 give 30, or two lines; at least one line is always kept.
                    height = Math.Max(lineHeight, height / lineHeight * lineHeight);
                }
                // The text counts as trimmed if it is wider than allowed or taller than the height
                // that was kept.
                _isTrimmed = full.Width > maxTextWidth || full.Height > height;
                _textSize = new Size(width, height);
            }
            // The insets and the extra room are added back, and the height covers the taller of
            // the text and the extra content.
            return new Size(_textSize.Width + HorizontalInsets + extra.Width, Math.Max(_textSize.Height, extra.Height) + VerticalInsets);
        }

        /// <summary>
        /// Room next to the text that subclasses use (an image).
        /// </summary>
        protected virtual Size GetExtraSize()
        {
            return Size.Empty;
        }

        private TextFormatFlags MeasureFlags
        {
            get
            {
                // Ellipsis flags are removed so the measurement reports the full text, not a
                // clipped version.
                var flags = Format & ~(TextFormatFlags.EndEllipsis | TextFormatFlags.WordEllipsis | TextFormatFlags.PathEllipsis);
                if ((flags & TextFormatFlags.WordBreak) == 0)
                {
                    // Matches PaintText, which adds SingleLine in the same case, so the measured
                    // size and the drawn text agree.
                    flags |= TextFormatFlags.SingleLine;
                }
                return flags;
            }
        }

        /// <summary>
        /// Works out the text placement inside the label from Alignment (used when the label is
        /// larger than its text).
        /// </summary>
        protected void UpdateAllignment()
        {
            TextBounds = GetAlignedTextBounds(new Rectangle(0, 0, Width, Height));
        }

        /// <summary>
        /// Text area relative to the label's top-left corner.
        /// </summary>
        protected Rectangle TextBounds { get; private set; }

        protected Rectangle GetAlignedTextBounds(Rectangle area)
        {
            var content = new Rectangle(area.X + Padding.Left + LeftPad, area.Y + Padding.Top + TopPad,
                Math.Max(0, area.Width - HorizontalInsets), Math.Max(0, area.Height - VerticalInsets));
            var extra = GetExtraSize();
            // The text box is as large as the text plus extra room, but never larger than the
            // content area.
            var width = Math.Min(content.Width, _textSize.Width + extra.Width);
            var height = Math.Min(content.Height, Math.Max(_textSize.Height, extra.Height));
            int x = content.X, y = content.Y;
            switch (Alignment)
            {
                case ContentAlignment.TopCenter:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.BottomCenter:
                    // Example: content width 100 and text width 40 centered give x + 30.
                    x += (content.Width - width) / 2;
                    break;
                case ContentAlignment.TopRight:
                case ContentAlignment.MiddleRight:
                case ContentAlignment.BottomRight:
                    x += content.Width - width;
                    break;
            }
            switch (Alignment)
            {
                case ContentAlignment.MiddleLeft:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.MiddleRight:
                    y += (content.Height - height) / 2;
                    break;
                case ContentAlignment.BottomLeft:
                case ContentAlignment.BottomCenter:
                case ContentAlignment.BottomRight:
                    y += content.Height - height;
                    break;
            }
            return new Rectangle(x, y, width, height);
        }

        protected override string GetTooltipText()
        {
            if (!string.IsNullOrEmpty(TooltipText))
            {
                return TooltipText;
            }
            // An explicit tooltip always wins; otherwise the full text is shown only when it was
            // trimmed and the option is on.
            return ShowTooltipOnTrimmedText && _isTrimmed ? _text : null;
        }

        protected override void Paint(Graphics g, Rectangle clipRectangle)
        {
            if (string.IsNullOrEmpty(_text))
            {
                return;
            }
            // This check applies only to fixed-size labels. An auto-sized label's Size comes from
            // its own layout.
            if (!AutoSize && _laidOutSize != Size)
            {
                // resized since the last layout: measure again within the new size
                PerformLayout();
            }
            var textBounds = TextBounds;
            // An empty TextBounds means alignment has not been worked out yet, so it is computed
            // now from the current size.
            if (textBounds.Width == 0 && textBounds.Height == 0)
            {
                UpdateAllignment();
                textBounds = TextBounds;
            }
            // TextBounds is relative to the label; the deep-scroll values move it into host
            // coordinates.
            var rect = new Rectangle(LeftDeepScroll + textBounds.X, TopDeepScroll + textBounds.Y, textBounds.Width, textBounds.Height);
            PaintText(g, _text, rect);
        }

        protected void PaintText(Graphics g, string text, Rectangle rect)
        {
            var flags = Format;
            // Unlike MeasureFlags, the ellipsis flags are kept here so that trimmed text ends in
            // "...".
            if ((flags & TextFormatFlags.WordBreak) == 0)
            {
                flags |= TextFormatFlags.SingleLine;
            }
            var oldHint = g.TextRenderingHint;
            if (AntiAliasing)
            {
                g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
            }
            // Disabled text is always gray, and an empty Color falls back to black.
            TextRenderer.DrawText(g, text, CurrentFont, rect, !Enabled ? SystemColors.GrayText : Color.IsEmpty ? RenderUtils.BlackColor : Color, flags);
            g.TextRenderingHint = oldHint;
        }
    }
}
