/*
 * Declares an internal contract for splitting one message into a list of messages and highlighting
 * split points in an HTML document.
 */
using System.Collections.Generic;
using HtmlAgilityPack;

namespace SolvaTra.Outlook.Html
{
    internal interface IEmailThreadSplitter
    {
        List<SingleMessage> Split(SingleMessage messageToSplit);

        void HighlightSplits(HtmlDocument message);
    }
}
