/*
 * Wraps one parsed HTML document as a message, together with an optional sender and the name of
 * the splitter that produced it. It returns the raw HTML or the body text with whitespace
 * collapsed, and it can save the document as UTF-16.
 */
using System.Text;
using HtmlAgilityPack;
using SolvaTra.Common.Objects;
using SolvaTra.Outlook.Html.Utilities;

namespace SolvaTra.Outlook.Html
{
    /// <summary>
    ///     Represents a message that may be all or part of a conversation.
    /// </summary>
    public sealed class SingleMessage
    {
        /// <summary>
        /// SplittingHelper uses this to wrap a document it has already cut out; when splitterName
        /// is omitted it stays null.
        /// </summary>
        internal SingleMessage(HtmlDocument messageBody, Contact sender, string splitterName = null)
        {
            Message = messageBody;
            Sender = sender;
            SplitterName = splitterName;
        }

        /// <summary>
        ///     Opens an HTML document and stores it as an instance of SingleMessage.
        /// </summary>
        public SingleMessage(string filename)
        {
            Message = new HtmlDocument();
            // Loading from a file leaves Sender and SplitterName null, so ToString gives "No
            // Sender []".
            Message.Load(filename);
        }

        public SingleMessage(string html, Contact sender)
        {
            Message = HtmlHelper.CreateDocument(html);
            Sender = sender;
            // "Original" marks a message that has not been split, as opposed to a segment built by
            // a splitter.
            SplitterName = "Original";
        }

        public string GetMessageHtml()
        {
            return Message.DocumentNode.OuterHtml;
        }

        public string GetMessageText()
        {
            // Falls back to the whole document when there is no body element; the text is
            // entity-decoded, its whitespace runs collapsed, and leading '>' markers removed.
            return (Message.DocumentNode.SelectSingleNode("//body") ?? Message.DocumentNode).GetCleanInnerText();
        }

        public void SaveMessageToFile(string filename)
        {
            // Encoding.Unicode writes UTF-16 little-endian.
            Message.Save(filename, Encoding.Unicode);
        }

        internal HtmlDocument Message { get; private set; }
        public Contact Sender { get; set; }
        public string SplitterName { get; private set; }

        public override string ToString()
        {
            var senderName = "No Sender";
            if (Sender != null) senderName = Sender.ToString();
            // For example, a sender whose ToString is "Ann" and splitter "Original" give "Ann
            // [Original]".
            return string.Format("{0} [{1}]", senderName, SplitterName);
        }
    }
}
