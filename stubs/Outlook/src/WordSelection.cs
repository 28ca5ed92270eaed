// Stands in for the mail client's Word editor: the selection of a document window.
using Office.Common.Interop.Word;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// The body box's selection. Setting the text replaces the selected text and selects what was
    /// put in; InsertAfter adds text after the selection and extends it over that text, as Word does.
    /// </summary>
    public sealed class WordSelection : ISelection
    {
        private readonly WordDocument _document;

        internal WordSelection(WordDocument document)
        {
            _document = document;
        }

        public IRange Range
        {
            get { return new WordRange(_document, Start, End); }
        }

        public IHyperlinks Hyperlinks
        {
            get { return _document.Hyperlinks; }
        }

        public string Text
        {
            get { return _document.Body.SelectedText; }
            set
            {
                int start = Start;
                _document.Body.SelectedText = value ?? string.Empty;
                _document.Body.Select(start, (value ?? string.Empty).Length);
            }
        }

        public int End
        {
            get { return Start + _document.Body.SelectionLength; }
            set { _document.Body.Select(Start, System.Math.Max(value - Start, 0)); }
        }

        /// <summary>
        /// The caret's place in the body box from the box's top left, in points (a float, as Word answers).
        /// </summary>
        public object this[WdInformation type]
        {
            get
            {
                System.Drawing.Point point = _document.Body.GetPositionFromCharIndex(System.Math.Max(System.Math.Min(Start, _document.Body.TextLength - 1), 0));
                using (System.Drawing.Graphics graphics = _document.Body.CreateGraphics())
                {
                    return type == WdInformation.wdHorizontalPositionRelativeToTextBoundary ? point.X * 72f / graphics.DpiX : point.Y * 72f / graphics.DpiY;
                }
            }
        }

        private int Start
        {
            get { return _document.Body.SelectionStart; }
        }

        public void InsertAfter(string text)
        {
            int start = Start;
            int end = End;
            string body = _document.Body.Text;
            _document.Body.Text = body.Substring(0, end) + text + body.Substring(end);
            _document.Body.Select(start, end - start + text.Length);
        }

        public void SetRange(int start, int end)
        {
            _document.Body.Select(start, System.Math.Max(end - start, 0));
        }

        public int MoveStart(WdUnits unit, int count)
        {
            return new WordRange(_document, Start, End).MoveStartOn(this, unit, count);
        }
    }
}
