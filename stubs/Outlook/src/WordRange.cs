// Stands in for the mail client's Word editor: a range of a document's text.
using Office.Common.Interop.Word;

namespace SolvaTra.Stubs.Outlook
{
    public sealed class WordRange : IRange
    {
        private readonly WordDocument _document;

        internal WordRange(WordDocument document, int start, int end)
        {
            _document = document;
            Start = start;
            End = end;
        }

        internal int Start { get; private set; }

        internal int End { get; private set; }

        public string Text
        {
            get { return _document.Body.Text.Substring(Start, End - Start); }
        }

        /// <summary>
        /// Moves the start by characters (negative: backwards), within the text; gives how far it moved.
        /// </summary>
        public int MoveStart(WdUnits unit, int count)
        {
            int start = System.Math.Max(0, System.Math.Min(End, Start + count));
            int moved = start - Start;
            Start = start;
            return moved;
        }

        internal int MoveStartOn(WordSelection selection, WdUnits unit, int count)
        {
            int moved = MoveStart(unit, count);
            selection.SetRange(Start, End);
            return moved;
        }
    }
}
