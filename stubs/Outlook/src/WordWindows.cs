// Stands in for the mail client's Word editor: the windows of a document (one).
using Office.Common.Interop.Word;

namespace SolvaTra.Stubs.Outlook
{
    public sealed class WordWindows : Windows
    {
        private readonly WordWindow _window;

        internal WordWindows(WordWindow window)
        {
            _window = window;
        }

        public int Count
        {
            get { return 1; }
        }

        [System.Runtime.CompilerServices.IndexerName("WindowAt")]
        public Window this[int index]
        {
            get { return Item(index); }
        }

        /// <summary>
        /// 1-based, as Word's collections are.
        /// </summary>
        public Window Item(int index)
        {
            if (index != 1)
            {
                throw new System.ArgumentOutOfRangeException("index");
            }

            return _window;
        }

        public Window Item(ref object index)
        {
            return Item(System.Convert.ToInt32(index));
        }
    }
}
