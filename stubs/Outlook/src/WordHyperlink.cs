// Stands in for the mail client's Word editor: a hyperlink of a document.
using Office.Common.Interop.Word;

namespace SolvaTra.Stubs.Outlook
{
    public sealed class WordHyperlink : IHyperlink
    {
        private readonly WordDocument _document;

        internal WordHyperlink(WordDocument document, int start, string text, string address, string screenTip)
        {
            _document = document;
            Start = start;
            Text = text;
            Address = address;
            ScreenTip = screenTip;
        }

        internal int Start { get; private set; }

        internal string Text { get; private set; }

        internal string Address { get; private set; }

        public string ScreenTip { get; private set; }

        /// <summary>
        /// Removes the link; its text stays.
        /// </summary>
        public void Delete()
        {
            _document.Links.Remove(this);
        }
    }
}
