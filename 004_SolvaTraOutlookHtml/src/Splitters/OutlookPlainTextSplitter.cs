/*
 * Finds plain-text style reply headers inside HTML. A text node consisting only of a dashed line
 * opens a header, which then runs across the following sibling nodes until a Subject line and then
 * a br element. Each header is recorded as the list of its sibling nodes. The first and last of
 * these bound the range passed to SplittingHelper for splitting or highlighting, and the sender
 * contact is read from the header's combined text.
 */
namespace SolvaTra.Outlook.Html.Splitters
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;

    using HtmlAgilityPack;

    using SolvaTra.Common.Objects;
    using SolvaTra.Outlook.Html.Utilities;

    internal sealed class OutlookPlainTextSplitter : IEmailThreadSplitter
    {
        /// <summary>
        /// Reads the sender contact from the combined header text.
        /// </summary>
        private readonly Regex _headerRegex;

        /// <summary>
        /// Anchored at both ends, so a node's whole text must be the dashed line: 4 to 10 dashes,
        /// 10 to 100 non-dash characters, then 4 to 10 dashes, with optional single spaces inside.
        /// </summary>
        private readonly Regex _plainTextHeader;

        private readonly HashSet<string> _subjectText;

        public OutlookPlainTextSplitter()
        {
            var subjectText = SplittingHelper.GetLocalizedStrings(LocalizedTexts.Subject);

            this._subjectText = new HashSet<string>(subjectText, StringComparer.InvariantCulture);
            this._plainTextHeader = new Regex(string.Format("^{0}$", @"-{4,10}\s?([^-]{10,100}?)\s?-{4,10}"));
            this._headerRegex = SplittingHelper.GetFromLineContactExtractor();
        }

        /// <summary>
        /// Splits the given message into individual <see cref="SingleMessage"/>s.
        /// </summary>
        /// <param name="messageToSplit">The message.</param>
        /// <returns>A list of <see cref="SingleMessage"/>s.</returns>
        public List<SingleMessage> Split(SingleMessage messageToSplit)
        {
            List<List<HtmlNode>> allSplitters = new List<List<HtmlNode>>();
            this.GetSplittersNodes(messageToSplit.Message.DocumentNode, allSplitters);

            return SplittingHelper.SplitMessages(
                this.ToString(),
                messageToSplit,
                allSplitters,
                list => list.First(),
                list => list.Last(),
                GetSenderFromNodes);
        }

        /// <summary>
        /// Adds visual cues to the message to highlight where we think the splits are.
        /// Visual cues can be white-backgrounded, red-backgrounded, green-text, labels, etc.
        /// but they must not contain any other tags.</summary>
        /// <param name="message">The message.</param>
        public void HighlightSplits(HtmlDocument message)
        {
            List<List<HtmlNode>> allSplitters = new List<List<HtmlNode>>();
            this.GetSplittersNodes(message.DocumentNode, allSplitters);
            foreach (var nodes in allSplitters)
            {
                SplittingHelper.HighlightSiblingsNodes(
                    GetSenderFromNodes(nodes), this.ToString(), nodes.First(), nodes.Last());
            }
        }

        /// <summary>
        /// Gets the splitters recursively.
        /// </summary>
        /// <param name="messageBody">The message.</param>
        /// <param name="allSplitters">The all splitters.</param>
        private void GetSplittersNodes(HtmlNode messageBody, List<List<HtmlNode>> allSplitters)
        {
            // State is local to each call, so the nodes of one header are always children of the
            // same parent.
            List<HtmlNode> curLine = null;
            bool subjectReached = false;
            foreach (var childNode in messageBody.ChildNodes)
            {
                // The node is appended before any test, so the Subject node and the closing br
                // both belong to the header; a second dashed line inside an open header is simply
                // another member.
                if (curLine != null)
                {
                    curLine.Add(childNode);
                }

                var text = HtmlHelper.GetCleanInnerText(childNode);
                if (curLine == null && this.IsSplitterStart(text, childNode))
                {
                    curLine = new List<HtmlNode> { childNode };
                }
                else if (curLine != null && !subjectReached &&
                    this._subjectText.Any(s => text.TrimEnd(':').StartsWith(s)))
                {
                    // Trailing colons are dropped, and the text need only begin with a Subject
                    // label.
                    subjectReached = true;
                }
                else if (curLine != null && subjectReached &&
                    childNode.Name.Equals("BR", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The first br after the Subject closes the header. Example: dashed line, From
                    // text, br, Subject text, br yields five nodes; the first br does not close it
                    // because no Subject has been seen yet.
                    allSplitters.Add(curLine);
                    curLine = null;
                    subjectReached = false;
                }

                if (childNode.HasChildNodes)
                {
                    // Children are searched with fresh state, independent of any header open at
                    // this level.
                    this.GetSplittersNodes(childNode, allSplitters);
                }
            }

            // A header that reached its Subject but ran out of siblings before a br is kept; one
            // that never reached a Subject is dropped.
            if (curLine != null && subjectReached)
            {
                allSplitters.Add(curLine);
            }
        }

        private Contact GetSenderFromNodes(IEnumerable<HtmlNode> splitter)
        {
            // A null list gives a null contact; otherwise the nodes are copied into one group so
            // the regex sees their combined text.
            if (splitter != null)
            {
                var cleanInnerText = HtmlHelper.GetCleanInnerText(HtmlHelper.GroupCopyOfNodes(splitter));
                return SplittingHelper.GetContactFromMatch(this._headerRegex.Match(cleanInnerText));
            }
            return null;
        }

        private bool IsSplitterStart(string text, HtmlNode node)
        {
            // Only a text node can start a header, and its whole clean text must match the
            // dashed-line pattern.
            return node.NodeType == HtmlNodeType.Text && this._plainTextHeader.IsMatch(text);
        }
    }
}
