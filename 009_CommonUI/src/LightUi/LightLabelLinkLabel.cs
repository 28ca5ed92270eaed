/*
 * Renders a format string whose {n} placeholders are replaced by link texts, as a run of word
 * pieces each drawn in its own font and color. SetText splits the text into pieces, Layout
 * positions them on lines and trims them with an ellipsis, and Paint and hit-testing both use the
 * bounds stored in each piece. Mouse movement tracks the hovered link index, which sets the hand
 * cursor and the hover font, and a click raises Click with the index of the link under the mouse.
 * Layout must run after SetText so the pieces have bounds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace CommonUI.LightUi
{
    /// <summary>
    /// Text whose {0}, {1}.. placeholders are drawn as links. Words flow in lines (wrapping only with
    /// WordBreak in Format, else one line ending in an ellipsis). Click reports the index of the
    /// link under the mouse.
    /// </summary>
    public class LightLabelLinkLabel : LightComponent
    {
        private const TextFormatFlags PieceFlags = TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine;
        /// <summary>
        /// Matches only numeric placeholders; other braces stay as literal text.
        /// </summary>
        private static readonly Regex _placeholder = new Regex(@"\{(\d+)\}");
        private const string Ellipsis = "...";

        private readonly Font _linkFont;
        private readonly Color _linkColor;
        /// <summary>
        /// Filled by SetText, given bounds and visibility by Layout, and read by Paint and
        /// GetLinkAt.
        /// </summary>
        private readonly List<Piece> _pieces = new List<Piece>();
        /// <summary>
        /// -1 means no link is hovered; otherwise it holds the placeholder number under the mouse.
        /// </summary>
        private int _hoveredLink = -1;
        private bool _isTrimmed;
        private string _plainText = string.Empty;

        public LightLabelLinkLabel(Font labelFont, Color labelColor, Font linkFont, Color linkColor)
            : this(null, labelFont, labelColor, linkFont, linkColor)
        {
        }

        public LightLabelLinkLabel(Control parent, Font labelFont, Color labelColor, Font linkFont, Color linkColor)
            : base(parent, true)
        {
            LabelFont = labelFont;
            LabelColor = labelColor;
            _linkFont = linkFont;
            _linkColor = linkColor;
        }

        /// <summary>
        /// Hides the base Click so the handler receives the link index along with the event.
        /// </summary>
        public new event Action<LightLabelLinkLabel, int, LightMouseEventArgs> Click;

        public Font LabelFont { get; set; }

        public Color LabelColor { get; set; }

        public Font HoverFont { get; set; }

        public TextFormatFlags Format { get; set; }

        public bool ShowTooltipOnTrimmedText { get; set; }

        public bool IsTextTrimmed
        {
            get { return _isTrimmed; }
        }

        /// <summary>
        /// The text with the links filled in.
        /// </summary>
        public string Text
        {
            get { return _plainText; }
        }

        public void SetText(string format, params string[] links)
        {
            _pieces.Clear();
            format = format ?? string.Empty;
            links = links ?? new string[0];
            var position = 0;
            // Example: "See {0} or {1}" with links ["docs"] gives the pieces "See ", "docs" as
            // link 0, and " ", "or " as plain text. {1} has no link, so it adds no pieces.
            foreach (Match match in _placeholder.Matches(format))
            {
                AddWords(format.Substring(position, match.Index - position), -1);
                // The regex allows only digits, so Parse succeeds except for numbers too large for
                // an int.
                var index = int.Parse(match.Groups[1].Value);
                AddWords(index < links.Length ? links[index] : string.Empty, index);
                position = match.Index + match.Length;
            }
            AddWords(format.Substring(position), -1);
            // The plain text is the pieces joined in order, so it matches what is drawn before any
            // trimming.
            _plainText = string.Concat(_pieces.ConvertAll(p => p.Text).ToArray());
            _hoveredLink = -1;
        }

        private void AddWords(string text, int linkIndex)
        {
            // Each piece is a word with its trailing whitespace, or a run of leading whitespace,
            // so line breaks fall only between words.
            foreach (Match word in Regex.Matches(text ?? string.Empty, @"\S+\s*|\s+"))
            {
                _pieces.Add(new Piece { Text = word.Value, LinkIndex = linkIndex });
            }
        }

        private Font GetFont(Piece piece)
        {
            if (piece.LinkIndex < 0)
            {
                return LabelFont;
            }
            return piece.LinkIndex == _hoveredLink && HoverFont != null ? HoverFont : _linkFont;
        }

        protected override void Layout()
        {
            var wrap = (Format & TextFormatFlags.WordBreak) != 0;
            // int.MaxValue stands for no width limit. Padding is subtracted from both MaxWidth and
            // a fixed width.
            var maxWidth = MaxWidth > 0 ? MaxWidth - Padding.Horizontal : int.MaxValue;
            if (!AutoSize && Width > 0)
            {
                maxWidth = Math.Min(maxWidth, Width - Padding.Horizontal);
            }
            // All lines share one height, which is the taller of the two fonts.
            var lineHeight = Math.Max(LabelFont.Height, _linkFont.Height);
            int x = 0, y = 0, widest = 0;
            _isTrimmed = false;
            foreach (var piece in _pieces)
            {
                piece.Visible = true;
                piece.Shown = piece.Text;
                var size = MeasurePiece(piece.Text, GetFont(piece));
                // A piece moves to a new line only if it is not first on its line, it would
                // overflow, WordBreak is set, and another line fits. Example: line height 16,
                // MaxHeight 40, no Padding: at y 0 the check 32 <= 40 allows a wrap, but at y 16
                // the check 48 > 40 blocks it, so at most two lines appear.
                if (x > 0 && x + size.Width > maxWidth && wrap && (MaxHeight <= 0 || y + 2 * lineHeight <= MaxHeight - Padding.Vertical))
                {
                    x = 0;
                    y += lineHeight;
                }
                // After the first trimmed piece, every later piece is hidden.
                if (_isTrimmed)
                {
                    piece.Visible = false;
                    continue;
                }
                if (x + size.Width > maxWidth)
                {
                    _isTrimmed = true;
                    // The overflowing piece is shortened to fit the remaining width, and its new
                    // size replaces the measured one.
                    piece.Shown = FitWithEllipsis(piece, maxWidth - x);
                    size = MeasurePiece(piece.Shown, GetFont(piece));
                }
                piece.Bounds = new Rectangle(x, y, size.Width, lineHeight);
                x += size.Width;
                widest = Math.Max(widest, x);
            }
            if (AutoSize)
            {
                // Only AutoSize changes the size: the widest line plus Padding, and all lines down
                // to the last one.
                Size = new Size(widest + Padding.Horizontal, y + lineHeight + Padding.Vertical);
            }
        }

        private string FitWithEllipsis(Piece piece, int width)
        {
            // Trailing spaces are dropped so the ellipsis follows the last visible character.
            var text = piece.Text.TrimEnd();
            var font = GetFont(piece);
            // Characters are removed one at a time from the end until the text plus the ellipsis
            // fits.
            for (var length = text.Length; length > 0; length--)
            {
                var candidate = text.Substring(0, length) + Ellipsis;
                if (TextRenderer.MeasureText(candidate, font, new Size(100000, 100000), PieceFlags).Width <= width)
                {
                    return candidate;
                }
            }
            // If not even one character fits, the ellipsis alone is used, and if that does not fit
            // either, the piece is drawn empty.
            return TextRenderer.MeasureText(Ellipsis, font, new Size(100000, 100000), PieceFlags).Width <= width ? Ellipsis : string.Empty;
        }

        protected override void Paint(Graphics g, Rectangle clipRectangle)
        {
            var left = LeftDeepScroll + Padding.Left;
            var top = TopDeepScroll + Padding.Top;
            foreach (var piece in _pieces)
            {
                // Pieces that were hidden, or trimmed down to nothing, are skipped.
                if (!piece.Visible || string.IsNullOrEmpty(piece.Shown))
                {
                    continue;
                }
                var color = piece.LinkIndex < 0 ? LabelColor : _linkColor;
                var rect = piece.Bounds;
                // Bounds are relative to the content area; Padding and the deep-scroll values move
                // them into host coordinates.
                rect.Offset(left, top);
                TextRenderer.DrawText(g, piece.Shown, GetFont(piece), rect, color, PieceFlags);
            }
        }

        private int GetLinkAt(Point point)
        {
            var left = LeftDeepScroll + Padding.Left;
            var top = TopDeepScroll + Padding.Top;
            foreach (var piece in _pieces)
            {
                if (piece.Visible && piece.LinkIndex >= 0)
                {
                    var rect = piece.Bounds;
                    rect.Offset(left, top);
                    if (rect.Contains(point))
                    {
                        return piece.LinkIndex;
                    }
                }
            }
            return -1;
        }

        protected override void MouseMove(MouseEventArgs e)
        {
            // Outside the element, when not handling the mouse, or when disabled, the hovered link
            // is cleared.
            var link = IsMouseInControl(e.Location) && HandleMouse && Enabled ? GetLinkAt(e.Location) : -1;
            // The cursor and the repaint change only when the hovered link changes, not on every
            // move.
            if (link != _hoveredLink)
            {
                _hoveredLink = link;
                var host = GetParentControl();
                if (host != null)
                {
                    host.Cursor = link >= 0 ? Cursors.Hand : Cursors.Default;
                }
                InvalidateUi();
            }
        }

        protected override void MouseLeave()
        {
            if (_hoveredLink >= 0)
            {
                _hoveredLink = -1;
                var host = GetParentControl();
                if (host != null)
                {
                    host.Cursor = Cursors.Default;
                }
                InvalidateUi();
            }
        }

        protected override void RaiseClick(LightMouseEventArgs e)
        {
            // Only visible link pieces are hit-tested, so clicks on plain text or on hidden pieces
            // raise nothing.
            var link = GetLinkAt(e.Location);
            if (HandleMouse && Enabled && link >= 0 && Click != null)
            {
                Click(this, link, e);
            }
        }

        protected override bool HasClickHandler
        {
            get { return false; }
        }

        protected override string GetTooltipText()
        {
            if (!string.IsNullOrEmpty(TooltipText))
            {
                return TooltipText;
            }
            return ShowTooltipOnTrimmedText && _isTrimmed ? _plainText : null;
        }

        private class Piece
        {
            public string Text;
            public string Shown;
            public int LinkIndex;
            public bool Visible;
            public Rectangle Bounds;
        }

        /// <summary>
        /// The width of a piece with its trailing spaces (which some renderers leave out of a measurement).
        /// </summary>
        private static Size MeasurePiece(string text, Font font)
        {
            // Measuring with a trailing "|" and then taking off the width of "|" alone counts the
            // trailing spaces. Example: for "or ", the space between "or" and "|" stays in the
            // measured width.
            var size = TextRenderer.MeasureText(text + "|", font, new Size(100000, 100000), PieceFlags);
            size.Width -= TextRenderer.MeasureText("|", font, new Size(100000, 100000), PieceFlags).Width;
            return size;
        }
    }
}
