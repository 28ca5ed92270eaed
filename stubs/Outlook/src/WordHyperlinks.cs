// Stands in for the mail client's Word editor: the hyperlinks of a document.
using System.Collections;
using System.Collections.Generic;
using Office.Common.Interop.Word;

namespace SolvaTra.Stubs.Outlook
{
    public sealed class WordHyperlinks : IHyperlinks
    {
        private readonly WordDocument _document;

        internal WordHyperlinks(WordDocument document)
        {
            _document = document;
            Links = new List<WordHyperlink>();
        }

        internal List<WordHyperlink> Links { get; private set; }

        public int Count
        {
            get { return Links.Count; }
        }

        /// <summary>
        /// 1-based, as Word's collections are.
        /// </summary>
        public IHyperlink Item(int index)
        {
            return Links[index - 1];
        }

        /// <summary>
        /// Makes the text of the anchor range a link to the address, with the screen tip.
        /// </summary>
        public IHyperlink Add(object anchor, object address, object subAddress, object screenTip, object textToDisplay, object target)
        {
            var range = (WordRange)anchor;
            var link = new WordHyperlink(_document, range.Start, range.Text, System.Convert.ToString(address), screenTip as string ?? string.Empty);
            Links.Add(link);
            return link;
        }

        public IHyperlink Add(object anchor, ref object address, ref object subAddress, ref object screenTip, ref object textToDisplay, ref object target)
        {
            return Add(anchor, address, subAddress, screenTip, textToDisplay, target);
        }

        public IEnumerator GetEnumerator()
        {
            return Links.GetEnumerator();
        }
    }
}
