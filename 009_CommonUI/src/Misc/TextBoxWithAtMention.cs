/*
 * A TextBox that lets the user insert mentions through a people-search popup and keeps each picked
 * AtMention. Typing '@' or calling AddAtMention opens the popup below the caret, and the chosen
 * mention is written into the text as '@Name ' and added to the list. The list does not follow
 * later edits, so the queries and BuildHtml check which names still appear in the text. Each of
 * the three settable properties refreshes the mention button, so they can be set in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using CommonUI.AutoComplete;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Strings;

namespace CommonUI.Misc
{
    /// <summary>
    /// A text box where "@" (typed, or AddAtMention from the mention button) opens a people search;
    /// the picked person is written as "@Name". GetTextWithAtMentions gives the text as HTML with each
    /// mention still in the text turned into a mention link. The mention button is enabled only when
    /// the provider supports mentions.
    /// </summary>
    [System.ComponentModel.DesignerCategory("")]
    public class TextBoxWithAtMention : TextBox
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Every mention picked since the last ClearAtMentions, including ones whose text was later
        /// deleted.
        /// </summary>
        private readonly List<AtMention> _mentions = new List<AtMention>();
        private IMinevioServiceProvider _serviceProvider;
        private Button _atMentionButton;
        private ToolTip _parentToolTip;
        private AtMentionsPopup _popup;

        public Button AtMentionButton
        {
            get { return _atMentionButton; }
            set
            {
                _atMentionButton = value;
                UpdateButton();
            }
        }

        public ToolTip ParentToolTip
        {
            get { return _parentToolTip; }
            set
            {
                _parentToolTip = value;
                UpdateButton();
            }
        }

        public IMinevioServiceProvider ServiceProvider
        {
            get { return _serviceProvider; }
            set
            {
                _serviceProvider = value;
                UpdateButton();
            }
        }

        private bool MentionsSupported
        {
            get
            {
                try
                {
                    // An exception from the provider is logged and counts as no support.
                    return _serviceProvider != null && _serviceProvider.ContentService.IsMentionsSuppported();
                }
                catch (Exception ex)
                {
                    _log.Warn("Cannot tell whether mentions are supported", ex);
                    return false;
                }
            }
        }

        private void UpdateButton()
        {
            if (_atMentionButton == null)
            {
                return;
            }
            _atMentionButton.Enabled = MentionsSupported;
            if (_parentToolTip != null)
            {
                _parentToolTip.SetToolTip(_atMentionButton, GStrings.G_Post_AtMention_ToolTip);
            }
        }

        /// <summary>
        /// Opens the people search at the caret; the picked person replaces the "@" typed before it, or is inserted.
        /// </summary>
        public void AddAtMention()
        {
            if (!MentionsSupported)
            {
                return;
            }
            // Only one popup is open at a time; a new request closes the old one.
            if (_popup != null && !_popup.IsDisposed)
            {
                _popup.ClosePopup();
            }
            // Noted now so that the picked mention replaces the '@' that opened the popup instead
            // of adding a second one.
            var typedAt = SelectionStart > 0 && Text[SelectionStart - 1] == '@';
            _popup = new AtMentionsPopup(Handle, _serviceProvider, mention => InsertMention(mention, typedAt));
            // The caret index is kept within the existing characters, and the popup opens one font
            // height plus 2 pixels below that character's top.
            var caret = GetPositionFromCharIndex(Math.Max(0, Math.Min(SelectionStart, TextLength - 1)));
            var screen = PointToScreen(new System.Drawing.Point(caret.X, caret.Y + Font.Height + 2));
            _popup.ShowPopup(this, screen.X, screen.Y);
        }

        private void InsertMention(AtMention mention, bool replaceTypedAt)
        {
            if (IsDisposed)
            {
                return;
            }
            var start = SelectionStart;
            // The '@' is checked again because the text may have changed while the popup was open;
            // the selection is then widened back over it.
            if (replaceTypedAt && start > 0 && Text[start - 1] == '@')
            {
                start--;
                SelectionStart = start;
                SelectionLength = SelectionLength + 1;
            }
            // Example: 'Hi @' with the caret at the end and a pick named Ann becomes 'Hi @Ann ',
            // with the caret after the space.
            SelectedText = "@" + mention.Name + " ";
            _mentions.Add(mention);
            Focus();
        }

        public void ClearAtMentions()
        {
            _mentions.Clear();
        }

        /// <summary>
        /// Whether a mention written by the picker is still in the text.
        /// </summary>
        public bool HasMentions()
        {
            return GetMentionsInText().Any();
        }

        public IEnumerable<string> GetMentionedUsernames()
        {
            // A name picked more than once is returned once.
            return GetMentionsInText().Select(m => m.Name).Distinct();
        }

        public string GetTextWithAtMentions()
        {
            return BuildHtml(Text, _mentions);
        }

        /// <summary>
        /// The text HTML-encoded with line breaks as &lt;br/&gt;, each "@Name" of a known mention made its link
        /// (longer names first, so a name holding another is not split).
        /// </summary>
        public static string BuildHtml(string text, IEnumerable<AtMention> mentions)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            // Duplicate names keep their first mention's Html. Longer names are tried first, so
            // '@Ann Lee' is not cut at 'Ann'.
            var ordered = mentions.GroupBy(m => m.Name).Select(g => g.First()).OrderByDescending(m => m.Name.Length).ToList();
            var html = new StringBuilder();
            var i = 0;
            while (i < text.Length)
            {
                // At each '@', the names are compared ordinally with the characters right after
                // it.
                var mention = text[i] == '@' ? ordered.FirstOrDefault(m => string.CompareOrdinal(text, i + 1, m.Name, 0, m.Name.Length) == 0) : null;
                if (mention != null)
                {
                    html.Append(mention.Html);
                    i += mention.Name.Length + 1;
                    continue;
                }
                // A carriage return is dropped so that both line-break styles become one <br/>.
                // Example: 'Hi @Ann', CR LF, 'ok' with a mention Ann give 'Hi ', Ann's Html,
                // '<br/>ok'.
                if (text[i] == '\r')
                {
                    i++;
                    continue;
                }
                html.Append(text[i] == '\n' ? "<br/>" : WebUtility.HtmlEncode(text[i].ToString()));
                i++;
            }
            return html.ToString();
        }

        private IEnumerable<AtMention> GetMentionsInText()
        {
            var text = Text;
            // A plain substring test: any '@Name' in the text counts, wherever it sits.
            return _mentions.Where(m => text.Contains("@" + m.Name));
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            // Skipped when another handler has already handled the key.
            if (e.KeyChar == '@' && !e.Handled && MentionsSupported)
            {
                // Deferred with BeginInvoke so it runs after the '@' is in the text and the caret
                // is past it.
                BeginInvoke(new MethodInvoker(AddAtMention));
            }
        }

        protected override void Dispose(bool disposing)
        {
            // An open popup is closed along with the box.
            if (disposing && _popup != null && !_popup.IsDisposed)
            {
                _popup.ClosePopup();
            }
            base.Dispose(disposing);
        }
    }
}
