/*
 * Finds reply and forward headers in an Outlook-style HTML thread and hands their node ranges to
 * SplittingHelper, either to cut the message into separate messages or to highlight the ranges in
 * place. Both public methods first run the same recursive search, which records each header as a
 * tuple of its first node, its last node and the contact regex match on the header text. A header
 * starts at an element whose whole text is a localized From label. The search then climbs that
 * element's ancestors until one also holds a Subject label and a matching contact, and widens that
 * ending node while the text stays the same. A separate check recognizes a localized iPhone
 * forward label followed by a blockquote holding the header.
 */
namespace SolvaTra.Outlook.Html.Splitters
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;

    using HtmlAgilityPack;

    using SolvaTra.Common.Objects;
    using SolvaTra.Common.Utilities;
    using SolvaTra.Outlook.Html.Utilities;

    internal sealed class OutlookHtmlSplitter : IEmailThreadSplitter
    {
        /// <summary>
        /// Extracts the sender contact from header text; a candidate header whose text fails this
        /// match is not recorded, and the Match itself is stored in the tuple for the later contact
        /// lookup.
        /// </summary>
        private readonly Regex _headerRegex;

        /// <summary>
        /// Anchored only at the start: it strips a leading dashed line (4 to 10 dashes, 10 to 100
        /// non-dash characters, 4 to 10 dashes) plus one optional whitespace character before texts
        /// are compared.
        /// </summary>
        private readonly Regex _plainTextHeader;

        /// <summary>
        /// Localized From labels; a node's text, with trailing colons and spaces removed, must
        /// equal one of them exactly to start a header.
        /// </summary>
        private readonly HashSet<string> _fromText;

        /// <summary>
        /// Localized Subject labels; IsSplitterEnd looks for each one followed by a colon, with or
        /// without a space before it.
        /// </summary>
        private readonly HashSet<string> _subjectText;

        /// <summary>
        /// Localized labels that, once trailing colons are dropped, mark the node placed just
        /// before an iPhone forward blockquote.
        /// </summary>
        private readonly HashSet<string> _iPhoneForwardText;

        public OutlookHtmlSplitter()
        {
            // InvariantCulture comparison is case-sensitive, so a label in different casing is not
            // found.
            this._fromText = new HashSet<string>(
                SplittingHelper.GetLocalizedStrings(LocalizedTexts.From),
                StringComparer.InvariantCulture);
            this._subjectText = new HashSet<string>(
                SplittingHelper.GetLocalizedStrings(LocalizedTexts.Subject),
                StringComparer.InvariantCulture);
            this._iPhoneForwardText = new HashSet<string>(
                SplittingHelper.GetLocalizedStrings(LocalizedTexts.iPhoneForwardHeader),
                StringComparer.InvariantCulture);
            this._plainTextHeader = new Regex(
                string.Format("^{0}\\s?", @"-{4,10}\s?([^-]{10,100}?)\s?-{4,10}"));
            this._headerRegex = SplittingHelper.GetFromLineContactExtractor();
        }

        /// <summary>
        /// Splits the given message into individual <see cref="SingleMessage"/>s.
        /// </summary>
        /// <param name="messageToSplit">The message.</param>
        /// <returns>A list of <see cref="SingleMessage"/>s.</returns>
        public List<SingleMessage> Split(SingleMessage messageToSplit)
        {
            List<Tuple<HtmlNode, HtmlNode, Match>> allSplitters = new List<Tuple<HtmlNode, HtmlNode, Match>>();
            this.GetSplittersNodes(messageToSplit.Message.DocumentNode, allSplitters);

            // The object's default ToString, the full type name, is passed to SplittingHelper; the
            // end selector falls back to the first node when a tuple has no last node.
            return SplittingHelper.SplitMessages(
                this.ToString(),
                messageToSplit,
                allSplitters,
                tuple => tuple.Item1,
                tuple => tuple.Item2 ?? tuple.Item1,
                tuple => SplittingHelper.GetContactFromMatch(tuple.Item3));
        }

        /// <summary>
        /// Adds visual cues to the message to highlight where we think the splits are.
        /// Visual cues can be white-backgrounded, red-backgrounded, green-text, labels, etc.
        /// but they must not contain any other tags.</summary>
        /// <param name="message">The message.</param>
        public void HighlightSplits(HtmlDocument message)
        {
            List<Tuple<HtmlNode, HtmlNode, Match>> allSplitters = new List<Tuple<HtmlNode, HtmlNode, Match>>();
            this.GetSplittersNodes(message.DocumentNode, allSplitters);

            // Each recorded range is highlighted from its first to its last node, with the contact
            // taken from its match.
            foreach (var node in allSplitters)
            {
                SplittingHelper.HighlightSiblingsNodes(
                    SplittingHelper.GetContactFromMatch(node.Item3),
                    this.ToString(),
                    node.Item1,
                    node.Item2);
            }
        }

        /// <summary>
        /// Gets the splitters recursively.
        /// </summary>
        /// <param name="messageBody">The message.</param>
        /// <param name="splitterNodes">The found splitters.</param>
        /// <param name="startIndex">The stream position from which splitters are searched.</param>
        private void GetSplittersNodes(
            HtmlNode messageBody,
            List<Tuple<HtmlNode, HtmlNode, Match>> splitterNodes,
            int startIndex = 0)
        {
            foreach (var node in messageBody.ChildNodes)
            {
                string fromText;
                // The iPhone forward check runs before the From test. When it records a header,
                // startIndex moves past the end of that header's last node, and later From
                // candidates before it are ignored. Example: a last node at stream position 500
                // with 120 characters of outer HTML gives startIndex 620.
                if (this.CheckForiPhoneForward(node, splitterNodes))
                {
                    var previousSplitter = splitterNodes.Last().Item2;
                    startIndex = previousSplitter.StreamPosition + previousSplitter.OuterHtml.Length;
                    continue;
                }

                // Only element nodes at or after startIndex can start a header; IsSplitterStart
                // also fills fromText with the node's trimmed text.
                if (node.StreamPosition >= startIndex &&
                    node.NodeType == HtmlNodeType.Element &&
                    this.IsSplitterStart(node, out fromText))
                {
                    bool wasAdded = false;
                    var parent = node.ParentNode;
                    HtmlNode endingNode = null;
                    // Starts as the From label, so the first ancestor must begin with it;
                    // afterwards it holds the previous ancestor's text, which the next ancestor
                    // must also begin with.
                    string previousCleanText = fromText;
                    Match emailContactMatch = null;
                    while (parent != null && !wasAdded)
                    {
                        var cleanText = this.GetCleanTextWithoutHeader(parent);
                        // An ancestor whose text no longer begins with the label or with its
                        // child's text has extra content in front. If the Subject ancestor was
                        // already found the header ends there; otherwise this From label is not a
                        // header.
                        if (!cleanText.StartsWith(fromText) ||
                            (previousCleanText != null && !cleanText.StartsWith(previousCleanText)))
                        {
                            if (endingNode == null)
                            {
                                break;
                            }

                            HtmlNode currentSplitStartingNode =
                                this.GetPreviousEmptyNode(endingNode, fromText);
                            splitterNodes.Add(
                                Tuple.Create(currentSplitStartingNode, endingNode, emailContactMatch));
                            wasAdded = true;
                            break;
                        }

                        // The first ancestor whose text contains a Subject label becomes the
                        // ending node, but only if the contact regex matches that text; if it does
                        // not, the candidate is dropped.
                        if (endingNode == null && this.IsSplitterEnd(cleanText))
                        {
                            emailContactMatch = this._headerRegex.Match(cleanText);
                            if (!emailContactMatch.Success)
                            {
                                break;
                            }

                            endingNode = parent;
                        }
                        else if (endingNode != null)
                        {
                            // An ancestor with exactly the same text only wraps the ending node,
                            // so the ending node moves up to it; the first ancestor with more text
                            // closes the header at the previous ending node.
                            if (previousCleanText == cleanText)
                            {
                                endingNode = parent;
                            }
                            else
                            {
                                HtmlNode currentSplitStartingNode =
                                    this.GetPreviousEmptyNode(endingNode, fromText);
                                splitterNodes.Add(
                                    Tuple.Create(currentSplitStartingNode, endingNode, emailContactMatch));
                                wasAdded = true;
                            }
                        }

                        previousCleanText = cleanText;
                        parent = parent.ParentNode;
                    }

                    // Returns from this call after one header, so this level's later siblings and
                    // this node's children are not searched here; enclosing calls continue with
                    // their own next siblings.
                    if (wasAdded)
                    {
                        return;
                    }
                }

                // Passes the current startIndex down; a startIndex raised inside the recursive
                // call stays local to it.
                if (node.HasChildNodes)
                {
                    this.GetSplittersNodes(node, splitterNodes, startIndex);
                }
            }
        }

        private string GetCleanTextWithoutHeader(HtmlNode parent)
        {
            // Underscores and spaces are trimmed from both ends before the leading dashed line is
            // removed, so ancestors that differ only by these compare equal.
            var cleanText = HtmlHelper.GetCleanInnerText(parent).Trim(new[] { '_', ' ' });
            cleanText = this._plainTextHeader.Replace(cleanText, string.Empty);
            return cleanText;
        }

        /// <summary>
        /// Checks for i phone forward.
        /// </summary>
        /// <param name="node">The Node.</param>
        /// <param name="splitterNodes">All splitters.</param>
        /// <returns>true if a forward splitter was found and added; otherwise false.</returns>
        private bool CheckForiPhoneForward(HtmlNode node, List<Tuple<HtmlNode, HtmlNode, Match>> splitterNodes)
        {
            /* Theory for a forward
             <div id="divRplyFwdMsg">
                <font face="Tahoma" size="2">
                    <b>From:</b> List of sender contacts
                    <br><b>Subject:</b> mail subject
                    <br />
                    <br/>
                </font>
            </div>
            <blockquote style="BORDER-LEFT: #00008b 3pt solid; display: none;">
                <div>
                    <font face="Verdana" size="2"></font>
                    &nbsp;
                </div>
                <div dir="ltr">
                    <hr size="1" />
                    <font face="Tahoma" size="2">
                        <b>From:</b> List of sender contacts
                        <br><b>Subject:</b> mail subject
                        <br/>
                        <br/>
                    </font>
                </div>
            </blockquote>
            */

            var originalHeader = HtmlHelper.GetCleanInnerText(node).TrimEnd(':');
            // The node's whole clean text, minus trailing colons, must be a localized iPhone
            // forward label.
            if (this._iPhoneForwardText.Contains(originalHeader))
            {
                var blockquote = node.NextSibling;
                // Siblings with no clean text are skipped to reach the candidate blockquote.
                while (blockquote != null && HtmlHelper.GetCleanInnerText(blockquote).IsNullOrEmpty())
                {
                    blockquote = blockquote.NextSibling;
                }

                if (blockquote != null && blockquote.Name == "blockquote" && blockquote.HasChildNodes)
                {
                    var countDivs = blockquote.Descendants("div").Count();
                    // With exactly one div descendant, the whole blockquote text is searched for
                    // the contact; a blockquote with no div is not treated as a forward.
                    if (countDivs == 1)
                    {
                        var textInsideBlockquote = HtmlHelper.GetCleanInnerText(blockquote);
                        var match = this._headerRegex.Match(textInsideBlockquote);
                        if (match.Success)
                        {
                            // The range is widened over empty siblings that follow the blockquote.
                            var lastNode = blockquote;
                            while (lastNode.NextSibling != null &&
                                HtmlHelper.GetCleanInnerText(lastNode.NextSibling).IsNullOrEmpty())
                            {
                                lastNode = lastNode.NextSibling;
                            }

                            splitterNodes.Add(Tuple.Create(node, lastNode, match));
                            return true;
                        }
                    }
                    else if (countDivs > 1)
                    {
                        // same as above, but without the <div> enclosing the List of sender contacts ... which is just another way
                        // to do it.
                        List<HtmlNode> dividerNodes = new List<HtmlNode>();
                        // Collects the blockquote's leading children up to, but not including, the
                        // first br found case-insensitively. These form the header, so the range
                        // ends at the last of them rather than at the blockquote.
                        var child = blockquote.FirstChild;
                        while (child != null && !child.Name.Equals("br", StringComparison.OrdinalIgnoreCase))
                        {
                            dividerNodes.Add(child);
                            child = child.NextSibling;
                        }

                        if (dividerNodes.Any())
                        {
                            // The collected nodes are copied into one group so the regex sees
                            // their combined text.
                            var cleanInnerText = HtmlHelper.GetCleanInnerText(HtmlHelper.GroupCopyOfNodes(dividerNodes));
                            var match = this._headerRegex.Match(cleanInnerText);
                            if (match.Success)
                            {
                                splitterNodes.Add(Tuple.Create(node, dividerNodes.Last(), match));
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        private HtmlNode GetPreviousEmptyNode(HtmlNode anchorNode, string _fromText)
        {
            // Walks backward over preceding siblings whose text contains the From label and that
            // are empty or hold no img. It then steps forward past empty siblings to the first one
            // with text. If the walk runs past the first sibling, the anchor itself is the start.
            var node = anchorNode.PreviousSibling;
            while (node != null &&
                this.GetCleanTextWithoutHeader(node).Contains(_fromText) &&
                (this.GetCleanTextWithoutHeader(node).IsNullOrEmpty() || node.SelectNodes(".//img") == null))
            {
                node = node.PreviousSibling;
            }

            if (node != null)
            {
                node = node.NextSibling;
                while (this.GetCleanTextWithoutHeader(node).IsNullOrEmpty())
                {
                    node = node.NextSibling;
                }

                return node;
            }

            return anchorNode;
        }

        /// <summary>
        /// The out value is set even when the result is false; the caller uses it as the prefix
        /// every ancestor's text must start with.
        /// </summary>
        private bool IsSplitterStart(HtmlNode node, out string fromText)
        {
            fromText = HtmlHelper.GetCleanInnerText(node).TrimEnd(':', ' ');
            return this._fromText.Contains(fromText);
        }

        private bool IsSplitterEnd(string text)
        {
            // For a label L, text containing "L:" or "L :" anywhere counts; L without a following
            // colon does not.
            return this._subjectText.Any(s => text.Contains(s + ":") || text.Contains(s + " :"));
        }
    }
}
