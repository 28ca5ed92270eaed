// Stands in for the mail client's Word editor: the document of an inspector's body editor.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Office.Common.Interop.Word;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// The body of an inspector as a Word document: its text is the body box's text, its one window
    /// has the box's selection, and it holds the hyperlinks added to it. The item's HTML body is the
    /// text with those links.
    /// </summary>
    public sealed class WordDocument : IDocument
    {
        private readonly WordHyperlinks _hyperlinks;
        private readonly WordWindows _windows;

        internal WordDocument(TextBox body)
        {
            Body = body;
            _hyperlinks = new WordHyperlinks(this);
            _windows = new WordWindows(new WordWindow(this));
        }

        internal TextBox Body { get; private set; }

        internal List<WordHyperlink> Links
        {
            get { return _hyperlinks.Links; }
        }

        public Windows Windows
        {
            get { return _windows; }
        }

        public IHyperlinks Hyperlinks
        {
            get { return _hyperlinks; }
        }

        /// <summary>
        /// The body text as HTML, each link at the place of its text (searched from where the
        /// previous link ended, so typing elsewhere does not move it).
        /// </summary>
        internal string ToHtml()
        {
            string text = Body.Text;
            var html = new StringBuilder("<html><body><p>");
            int position = 0;
            foreach (WordHyperlink link in Links.OrderBy(l => l.Start))
            {
                int at = text.IndexOf(link.Text, position, System.StringComparison.Ordinal);
                if (at < 0 || link.Text.Length == 0)
                {
                    continue;
                }

                html.Append(Encode(text.Substring(position, at - position)));
                html.AppendFormat("<a href=\"{0}\" title=\"{1}\">{2}</a>", WebUtility.HtmlEncode(link.Address), WebUtility.HtmlEncode(link.ScreenTip), Encode(link.Text));
                position = at + link.Text.Length;
            }

            html.Append(Encode(text.Substring(position))).Append("</p></body></html>");
            return html.ToString();
        }

        private static string Encode(string text)
        {
            return WebUtility.HtmlEncode(text).Replace("\r\n", "<br>").Replace("\n", "<br>");
        }
    }
}
