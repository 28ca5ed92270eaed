/*
 * Turns an HTML string into a flat list of runs, lays them out as wrapped, positioned pieces and
 * paints those pieces itself. SetHtml parses with HtmlAgilityPack and walks the tree, turning
 * text, images and breaks into Run records that inherit a font style and a link from the tags
 * around them. Layout splits the runs into word pieces, wraps them at the width limit and
 * bottom-aligns each row. Paint and the mouse handlers read only those pieces, so any change to
 * the runs needs a new layout before it shows. A missing cached image is downloaded once and then
 * triggers a relayout through the host control.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using HtmlAgilityPack;
using SolvaTra.Common.Cache;
using SolvaTra.Common.Logging;

namespace CommonUI.LightUi
{
    /// <summary>
    /// Read-only HTML shown as flowing text within MaxWidth: paragraphs, line breaks, list items,
    /// bold/italic/underline, links and images (from the image cache, downloaded into it when
    /// missing). Clicking a link opens an absolute http(s)/mailto address; any other link raises
    /// InvalidLinkClicked.
    /// </summary>
    public class HtmlLightControl : LightComponent
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// SingleLine keeps each piece on one line, NoPrefix draws '&amp;' literally, and NoPadding
        /// keeps measured widths tight so neighbouring pieces touch.
        /// </summary>
        private const TextFormatFlags PieceFlags = TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine;
        /// <summary>
        /// Splits text into a word with its trailing whitespace, or a whitespace run with no word
        /// before it. For example, " foo bar " gives " ", "foo " and "bar ", so spaces stay with
        /// the word before them and wrapping happens only between words.
        /// </summary>
        private static readonly Regex _words = new Regex(@"\S+\s*|\s+");

        /// <summary>
        /// Runs built by SetHtml, in document order; they are rebuilt on each call.
        /// </summary>
        private readonly List<Run> _runs = new List<Run>();
        /// <summary>
        /// Positioned pieces from the last Layout, used by Paint and by hit tests.
        /// </summary>
        private readonly List<Piece> _pieces = new List<Piece>();
        /// <summary>
        /// One derived font per style combination, created on demand and disposed with the control.
        /// </summary>
        private readonly Dictionary<FontStyle, Font> _fonts = new Dictionary<FontStyle, Font>();
        private DiskImageCache _imageCache;
        /// <summary>
        /// The link piece under the mouse; every piece with the same href is drawn underlined while
        /// it is set.
        /// </summary>
        private Piece _hoveredLink;

        public HtmlLightControl()
            : this(null)
        {
        }

        public HtmlLightControl(Control parent)
            : base(parent, true)
        {
            Font = RenderUtils.Segoe9;
            ForeColor = RenderUtils.BlackColor;
            LinkColor = RenderUtils.LinkBlueColor;
        }

        public event EventHandler InvalidLinkClicked;

        public Font Font { get; set; }

        public Color ForeColor { get; set; }

        public Color LinkColor { get; set; }

        /// <summary>
        /// Replaces the content; null or empty html leaves the control empty. Pieces are cleared
        /// but not rebuilt here, so a layout must run before the new text is painted.
        /// </summary>
        public void SetHtml(string html, DiskImageCache imageCache)
        {
            _imageCache = imageCache;
            _runs.Clear();
            _pieces.Clear();
            if (string.IsNullOrEmpty(html))
            {
                return;
            }
            var document = new HtmlAgilityPack.HtmlDocument();
            document.LoadHtml(html);
            Walk(document.DocumentNode, FontStyle.Regular, null);
            // Drops trailing breaks, such as the one from a closing </p>, so no empty line is left
            // at the bottom.
            while (_runs.Count > 0 && _runs[_runs.Count - 1].IsBreak)
            {
                _runs.RemoveAt(_runs.Count - 1);
            }
        }

        public void Clear()
        {
            _runs.Clear();
            _pieces.Clear();
            _hoveredLink = null;
        }

        private void Walk(HtmlNode node, FontStyle style, string link)
        {
            foreach (var child in node.ChildNodes)
            {
                switch (child.NodeType)
                {
                    case HtmlNodeType.Text:
                        // Entities are decoded before whitespace is collapsed, so &nbsp; becomes a
                        // non-breaking space character that the collapse pattern does not touch.
                        var text = WebUtility.HtmlDecode(child.InnerText);
                        // Collapses whitespace to single spaces as in normal HTML flow; for
                        // example, "a\n\t b" becomes "a b".
                        text = Regex.Replace(text, @"[\r\n\t ]+", " ");
                        // A run that is a single space is dropped at the start or right after a
                        // break, so new lines do not begin indented.
                        if (text.Length > 0 && !(text == " " && (_runs.Count == 0 || _runs[_runs.Count - 1].IsBreak)))
                        {
                            _runs.Add(new Run { Text = text, Style = style, Link = link });
                        }
                        break;
                    case HtmlNodeType.Element:
                        WalkElement(child, style, link);
                        break;
                }
            }
        }

        /// <summary>
        /// Applies one element to the run list. Skipped elements add nothing, br and img add a run
        /// and stop, formatting tags add a style flag, and a sets the link; the children are then
        /// walked with these values. Flags combine, so &lt;b&gt;&lt;i&gt;x&lt;/i&gt;&lt;/b&gt;
        /// gives a Bold|Italic run, and an inner a replaces the outer link.
        /// </summary>
        private void WalkElement(HtmlNode element, FontStyle style, string link)
        {
            switch (element.Name)
            {
                case "script":
                case "style":
                case "head":
                case "title":
                    return;
                case "br":
                    AddBreak(true);
                    return;
                case "img":
                    // An img without src is dropped.
                    var source = element.GetAttributeValue("src", null);
                    if (!string.IsNullOrEmpty(source))
                    {
                        _runs.Add(new Run { ImageSource = source, Link = link, Text = element.GetAttributeValue("alt", string.Empty) });
                    }
                    return;
                case "b":
                case "strong":
                case "h1":
                case "h2":
                case "h3":
                case "h4":
                case "th":
                    style |= FontStyle.Bold;
                    break;
                case "i":
                case "em":
                    style |= FontStyle.Italic;
                    break;
                case "u":
                    style |= FontStyle.Underline;
                    break;
                case "s":
                case "strike":
                case "del":
                    style |= FontStyle.Strikeout;
                    break;
                case "a":
                    // A missing href becomes an empty string, not null, so the text is still
                    // coloured and clickable as a link, and clicking it raises InvalidLinkClicked.
                    link = element.GetAttributeValue("href", string.Empty);
                    break;
            }
            var block = IsBlock(element.Name);
            // Block elements get a break before and after, and AddBreak(false) merges adjacent
            // breaks, so <p>a</p><p>b</p> yields a, one break, then b.
            if (block)
            {
                AddBreak(false);
            }
            if (element.Name == "li")
            {
                // List items start with a bullet and a space in the item's style, without the
                // link.
                _runs.Add(new Run { Text = "\u2022 ", Style = style });
            }
            Walk(element, style, link);
            if (block)
            {
                AddBreak(false);
            }
        }

        private static bool IsBlock(string name)
        {
            switch (name)
            {
                case "p":
                case "div":
                case "li":
                case "ul":
                case "ol":
                case "tr":
                case "table":
                case "blockquote":
                case "h1":
                case "h2":
                case "h3":
                case "h4":
                case "pre":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The always flag is used for br, so consecutive &lt;br&gt; tags give blank lines.
        /// Otherwise a break is added only after content that is not already a break, so no break
        /// can open the document.
        /// </summary>
        private void AddBreak(bool always)
        {
            if (always || (_runs.Count > 0 && !_runs[_runs.Count - 1].IsBreak))
            {
                _runs.Add(new Run { IsBreak = true });
            }
        }

        /// <summary>
        /// Derives the font from Font on the first request for a style; later changes to Font do
        /// not reach styles that are already cached.
        /// </summary>
        private Font GetFont(FontStyle style)
        {
            Font font;
            if (!_fonts.TryGetValue(style, out font))
            {
                font = new Font(Font, style);
                _fonts.Add(style, font);
            }
            return font;
        }

        /// <summary>
        /// Flows runs left to right and starts a new row on a break or when the next item would
        /// pass maxWidth. Size is then set to the widest row, capped at maxWidth, by the total
        /// height.
        /// </summary>
        protected override void Layout()
        {
            _pieces.Clear();
            // The width limit is MaxWidth if set, else the current Width, else no limit, in which
            // case each block stays on one line.
            var maxWidth = MaxWidth > 0 ? MaxWidth : (Width > 0 ? Width : int.MaxValue);
            var lineHeight = Font.Height;
            int x = 0, y = 0, widest = 0, rowHeight = lineHeight;
            var row = new List<Piece>();
            // Ends the current row by bottom-aligning its pieces to the tallest item; for example,
            // a 16 px word next to a 40 px image gets Y = y + 24. An empty row still advances by
            // one line height, which is how consecutive breaks show as blank lines.
            Action newLine = () =>
            {
                foreach (var piece in row)
                {
                    piece.Bounds.Y = y + rowHeight - piece.Bounds.Height;
                }
                row.Clear();
                y += rowHeight;
                x = 0;
                rowHeight = lineHeight;
            };
            foreach (var run in _runs)
            {
                if (run.IsBreak)
                {
                    newLine();
                    continue;
                }
                if (run.ImageSource != null)
                {
                    var image = GetImage(run);
                    var size = image != null ? image.Size : new Size(lineHeight, lineHeight);
                    // Images wider than the limit are scaled down with their aspect ratio kept, so
                    // 800x600 with maxWidth 400 becomes 400x300. The long cast keeps
                    // height*maxWidth from overflowing int, and Math.Max avoids dividing by zero.
                    if (size.Width > maxWidth)
                    {
                        size = new Size(maxWidth, (int)((long)size.Height * maxWidth / Math.Max(1, size.Width)));
                    }
                    // The x > 0 test means an item too wide for any row goes on its own row
                    // instead of leaving an empty row before it.
                    if (x > 0 && x + size.Width > maxWidth)
                    {
                        newLine();
                    }
                    var piece = new Piece { Run = run, Image = image, Bounds = new Rectangle(x, y, size.Width, size.Height) };
                    _pieces.Add(piece);
                    row.Add(piece);
                    x += size.Width;
                    rowHeight = Math.Max(rowHeight, size.Height);
                    widest = Math.Max(widest, x);
                    continue;
                }
                var font = GetFont(run.Style);
                foreach (Match word in _words.Matches(run.Text))
                {
                    var size = MeasurePiece(word.Value, font);
                    // The fit test measures the word without its trailing spaces, so a word can
                    // end exactly at the edge while its space hangs past it. A whitespace-only
                    // piece that caused a wrap is dropped, so the new row starts at the next word.
                    if (x > 0 && x + TextRenderer.MeasureText(word.Value.TrimEnd(), font, new Size(100000, 100000), PieceFlags).Width > maxWidth)
                    {
                        newLine();
                        if (word.Value.Trim().Length == 0)
                        {
                            continue;
                        }
                    }
                    // A single word wider than the limit is given at most maxWidth, so it cannot
                    // widen the control.
                    var piece = new Piece { Run = run, Text = word.Value, Font = font, Bounds = new Rectangle(x, y, Math.Min(size.Width, maxWidth), lineHeight) };
                    _pieces.Add(piece);
                    row.Add(piece);
                    x += piece.Bounds.Width;
                    widest = Math.Max(widest, x);
                }
            }
            // Closes the last row so its pieces get their final Y and its height counts in y.
            if (row.Count > 0)
            {
                newLine();
            }
            Size = new Size(Math.Min(widest, maxWidth), y);
        }

        /// <summary>
        /// Returns the image for an img run, or null so a placeholder box of line height is laid
        /// out. It checks the run's stored image first, then a file URI, then the disk cache.
        /// Relative or malformed sources, and network sources with no cache, always give null.
        /// </summary>
        private Image GetImage(Run run)
        {
            if (run.Image != null)
            {
                return run.Image;
            }
            Uri uri;
            if (!Uri.TryCreate(run.ImageSource, UriKind.Absolute, out uri))
            {
                return null;
            }
            if (uri.IsFile)
            {
                run.Image = CommonUiUtils.LoadImageFromFile(uri.LocalPath);
                return run.Image;
            }
            if (_imageCache == null)
            {
                return null;
            }
            var path = _imageCache.GetImageFromCache(uri);
            if (path != null)
            {
                run.Image = CommonUiUtils.LoadImageFromFile(path);
                return run.Image;
            }
            // Downloads at most once per run. The relayout is posted to the host with BeginInvoke
            // and is skipped when the download failed or was canceled, when the host is gone or
            // has no handle, or when SetHtml has since replaced the runs. The new layout then
            // finds the file in the cache.
            if (!run.Requested)
            {
                run.Requested = true;
                var host = GetParentControl();
                _imageCache.DownloadImageToCacheAsync(uri, (file, error, canceled) =>
                {
                    if (file == null || error != null || canceled || host == null || host.IsDisposed || !host.IsHandleCreated)
                    {
                        return;
                    }
                    host.BeginInvoke(new Action(() =>
                    {
                        if (!IsDisposed && _runs.Contains(run))
                        {
                            InvalidateLayout(true, true);
                        }
                    }));
                });
            }
            return null;
        }

        /// <summary>
        /// Draws each laid-out piece shifted by the deep scroll offsets and skips pieces outside
        /// the clip. An image source that gave no image draws as a bordered box. Link text is drawn
        /// in LinkColor and is underlined while any piece with the same href is hovered.
        /// </summary>
        protected override void Paint(Graphics g, Rectangle clipRectangle)
        {
            var left = LeftDeepScroll;
            var top = TopDeepScroll;
            foreach (var piece in _pieces)
            {
                var rect = piece.Bounds;
                rect.Offset(left, top);
                if (!rect.IntersectsWith(clipRectangle))
                {
                    continue;
                }
                if (piece.Image != null)
                {
                    g.DrawImage(piece.Image, rect);
                }
                else if (piece.Run.ImageSource != null)
                {
                    // Width and height minus one keep the border inside the box.
                    g.DrawRectangle(RenderUtils.BorderPen, rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
                }
                else
                {
                    var font = piece.Font;
                    if (piece.Run.Link != null && _hoveredLink != null && _hoveredLink.Run.Link == piece.Run.Link)
                    {
                        font = GetFont(piece.Run.Style | FontStyle.Underline);
                    }
                    TextRenderer.DrawText(g, piece.Text, font, rect, piece.Run.Link != null ? LinkColor : ForeColor, PieceFlags);
                }
            }
        }

        /// <summary>
        /// Uses the same offsets as Paint so hit tests match what is drawn, and returns the first
        /// linked piece containing the point or null. Gaps between pieces, such as the space
        /// between rows, hit nothing.
        /// </summary>
        private Piece GetLinkAt(Point point)
        {
            var left = LeftDeepScroll;
            var top = TopDeepScroll;
            foreach (var piece in _pieces)
            {
                if (piece.Run.Link == null)
                {
                    continue;
                }
                var rect = piece.Bounds;
                rect.Offset(left, top);
                if (rect.Contains(point))
                {
                    return piece;
                }
            }
            return null;
        }

        protected override void MouseMove(MouseEventArgs e)
        {
            // Repaints and switches the host cursor only when the hovered piece changes, so moving
            // within one piece does no work.
            var link = IsMouseInControl(e.Location) ? GetLinkAt(e.Location) : null;
            if (link != _hoveredLink)
            {
                _hoveredLink = link;
                var host = GetParentControl();
                if (host != null)
                {
                    host.Cursor = link != null ? Cursors.Hand : Cursors.Default;
                }
                InvalidateUi();
            }
        }

        protected override void MouseLeave()
        {
            if (_hoveredLink != null)
            {
                _hoveredLink = null;
                InvalidateUi();
            }
        }

        /// <summary>
        /// Clicks outside links go to the base handler, and link clicks are marked handled. Only
        /// absolute http, https and mailto addresses are opened with Process.Start, and a failure
        /// is logged rather than thrown. Anything else, such as "#top", "page.html" or an empty
        /// href, raises InvalidLinkClicked.
        /// </summary>
        protected override void RaiseClick(LightMouseEventArgs e)
        {
            var link = GetLinkAt(e.Location);
            if (link == null)
            {
                base.RaiseClick(e);
                return;
            }
            e.Handled = true;
            Uri uri;
            if (Uri.TryCreate(link.Run.Link, UriKind.Absolute, out uri) &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeMailto))
            {
                try
                {
                    Process.Start(uri.AbsoluteUri);
                }
                catch (Exception ex)
                {
                    _log.Error("Cannot open link " + uri, ex);
                }
            }
            else if (InvalidLinkClicked != null)
            {
                InvalidLinkClicked(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Disposes the cached fonts and any images loaded into runs before clearing the remaining
        /// state.
        /// </summary>
        protected override void Disposed()
        {
            foreach (var font in _fonts.Values)
            {
                font.Dispose();
            }
            _fonts.Clear();
            foreach (var run in _runs)
            {
                if (run.Image != null)
                {
                    run.Image.Dispose();
                }
            }
            Clear();
            base.Disposed();
        }

        /// <summary>
        /// One unit from the parse: a break, an image source, or text with its style and link.
        /// GetImage fills in Image and Requested.
        /// </summary>
        private class Run
        {
            public string Text;
            public FontStyle Style;
            public string Link;
            public bool IsBreak;
            public string ImageSource;
            public Image Image;
            public bool Requested;
        }

        /// <summary>
        /// A positioned part of a run after layout: a word with its font, an image, or a null Image
        /// that is drawn as a placeholder.
        /// </summary>
        private class Piece
        {
            public Run Run;
            public string Text;
            public Font Font;
            public Image Image;
            public Rectangle Bounds;
        }

        /// <summary>
        /// The width of a piece with its trailing spaces (which some renderers leave out of a measurement).
        /// </summary>
        private static Size MeasurePiece(string text, Font font)
        {
            // Example: the width of "foo |" minus the width of "|" is the width of "foo " with its
            // space included.
            var size = TextRenderer.MeasureText(text + "|", font, new Size(100000, 100000), PieceFlags);
            size.Width -= TextRenderer.MeasureText("|", font, new Size(100000, 100000), PieceFlags).Width;
            return size;
        }
    }
}
