// Stands in for the mail client's Word editor: the window of a document.
using Office.Common.Interop.Word;

namespace SolvaTra.Stubs.Outlook
{
    public sealed class WordWindow : Window
    {
        private readonly WordDocument _document;

        internal WordWindow(WordDocument document)
        {
            _document = document;
        }

        public IDocument Document
        {
            get { return _document; }
        }

        public ISelection Selection
        {
            get { return new WordSelection(_document); }
        }

        /// <summary>
        /// The body box scrolls its text itself: positions are given within what it shows.
        /// </summary>
        public int VerticalPercentScrolled
        {
            get { return 0; }
        }

        public int UsableHeight
        {
            get { return _document.Body.ClientSize.Height; }
        }
    }
}
