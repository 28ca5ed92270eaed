/*
 * Finds blocks of quoted-message header lines (runs of localized From, Sent, To, Subject and
 * similar labels) in an HTML email body and turns each block into a split point. GetSplittersNodes
 * scans each node's children in order. It gathers sibling nodes into a block while they keep
 * looking like header lines, and it searches inside any node that no block claims. Split and
 * HighlightSplits pass each block's first and last node, and the sender found by
 * GetSenderFromNodes, to SplittingHelper.
 */
using SolvaTra.Common.Objects;
using SolvaTra.Outlook.Html.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Outlook.Html.Splitters
{
    internal sealed class GeneralPlainTextSplitter : IEmailThreadSplitter
    {
        /// <summary>
        /// With Multiline, one match is one line of the form "&lt;label&gt; : text". The label goes
        /// into Name, followed by an optional space, a colon and whitespace, and Value takes up to
        /// 300 characters of that same line.
        /// </summary>
        private const string HeaderLineFormat = @"^\s*(?<Name>{{From}}|{{Sent}}|{{Date}}|{{To}}|{{Subject}}|{{Reply-To}}|{{When}}|{{Where}}|{{CC}}|{{Importance}})\s?:\s+(?<Value>.{1,300})$";

        private readonly Regex _fromLineRegex;
        private readonly Regex _headerLineRegex;
        private readonly Regex _plainTextHeader;
        private readonly HashSet<string> _fromText;
        private readonly HashSet<string> _subjectText;

        public GeneralPlainTextSplitter()
        {
            // _subjectText is checked against the Name group to learn whether a block has reached
            // its Subject line.
            var fromFields = SplittingHelper.GetLocalizedStrings(LocalizedTexts.From);
            _fromText = new HashSet<string>(fromFields, StringComparer.InvariantCulture);

            var subjectFields = SplittingHelper.GetLocalizedStrings(LocalizedTexts.Subject);
            _subjectText = new HashSet<string>(subjectFields, StringComparer.InvariantCulture);

            var from = string.Join("|", fromFields);
            var sent = string.Join("|", SplittingHelper.GetLocalizedStrings(LocalizedTexts.Sent));
            var date = string.Join("|", SplittingHelper.GetLocalizedStrings(LocalizedTexts.Date));
            var to = string.Join("|", SplittingHelper.GetLocalizedStrings(LocalizedTexts.To));
            var subject = string.Join("|", SplittingHelper.GetLocalizedStrings(LocalizedTexts.Subject));
            var replyTo = string.Join("|", SplittingHelper.GetLocalizedStrings(LocalizedTexts.ReplyTo));
            var cc = string.Join("|", SplittingHelper.GetLocalizedStrings(LocalizedTexts.CC));
            var when = string.Join("|", SplittingHelper.GetLocalizedStrings(LocalizedTexts.When));
            var where = string.Join("|", SplittingHelper.GetLocalizedStrings(LocalizedTexts.Where));
            var importance = string.Join("|", SplittingHelper.GetLocalizedStrings(LocalizedTexts.Importance));

            // Each placeholder becomes an alternation of localized labels, so a node holding
            // several header lines yields one match per line.
            _headerLineRegex = new Regex(HeaderLineFormat
                .Replace("{{From}}", from)
                .Replace("{{Sent}}", sent)
                .Replace("{{Date}}", date)
                .Replace("{{To}}", to)
                .Replace("{{Subject}}", subject)
                .Replace("{{CC}}", cc)
                .Replace("{{When}}", when)
                .Replace("{{Where}}", where)
                .Replace("{{Importance}}", importance)
                .Replace("{{Reply-To}}", replyTo), RegexOptions.Multiline);

            _fromLineRegex = SplittingHelper.GetFromLineContactExtractor();

            // Matches a text that is only a dashed title, e.g. "----- Original Message -----".
            // That is 4 to 10 dashes, then 10 to 100 non-dash characters, then 4 to 10 dashes,
            // with an optional single space on each side of the title.
            _plainTextHeader = new Regex("^" + String.Format(@"{0}$", @"-{4,10}\s?([^-]{10,100}?)\s?-{4,10}"));
        }

        /// <summary>
        /// ToString() is not overridden, so the type's full name is passed to SplittingHelper,
        /// along with each block's first and last node as its bounds.
        /// </summary>
        public List<SingleMessage> Split(SingleMessage messageToSplit)
        {
            var allSplitters = new List<List<HtmlNode>>();
            GetSplittersNodes(messageToSplit.Message.DocumentNode, allSplitters);

            return SplittingHelper.SplitMessages(ToString(), messageToSplit, allSplitters,
                                                 list => list.First(),
                                                 list => list.Last(),
                                                 GetSenderFromNodes);
        }

        public void HighlightSplits(HtmlDocument message)
        {
            var allSplitters = new List<List<HtmlNode>>();
            GetSplittersNodes(message.DocumentNode, allSplitters);

            foreach (var splitterNodes in allSplitters)
            {
                SplittingHelper.HighlightSiblingsNodes(GetSenderFromNodes(splitterNodes), ToString(), splitterNodes.First(),
                                                       splitterNodes.Last());
            }
        }

        /// <summary>
        /// headerLines counts the open block's header lines, and a block is kept only when the
        /// count is above two. A separator start sets the count to 3 at once, and until a Subject
        /// line is seen every later sibling is absorbed. After one is seen, the first non-empty
        /// node that does not begin with a header line closes the block.
        /// </summary>
        private void GetSplittersNodes(HtmlNode messageBody, List<List<HtmlNode>> allSplitters)
        {
            List<HtmlNode> splitter = null;
            int headerLines = 0;

            bool foundSubject = false;

            foreach (var node in messageBody.ChildNodes)
            {
                var nodeInnerText = node.GetCleanInnerText();
                var nodeInnerTextWithBreakes = node.GetCleanInnerTextWithLineBrakes();

                if (splitter == null)
                {
                    if (IsSplitterStart(nodeInnerText, node))
                    {
                        splitter = new List<HtmlNode>();
                        splitter.Add(node);
                        headerLines = 3;
                    }
                    else
                    {
                        MatchCollection headers = _headerLineRegex.Matches(nodeInnerTextWithBreakes);
                        if (headers.Count > 0)
                        {
                            Match lastHeader = headers[headers.Count - 1];
                            // A node starts a block only if its text begins with a header line and
                            // its last header match reaches the end. For example, three header
                            // lines including a Subject label give headerLines 3 and foundSubject
                            // true, while a sentence after the last header rejects the node.
                            if (headers[0].Index == 0 && (lastHeader.Index + lastHeader.Length) == nodeInnerTextWithBreakes.Length)
                            {
                                splitter = new List<HtmlNode>();
                                splitter.Add(node);
                                headerLines = headers.Count;
                                foundSubject = headers.Cast<Match>().Any(m => _subjectText.Contains(m.Groups["Name"].Value));
                            }
                        }
                    }
                }
                else
                {
                    MatchCollection headers = _headerLineRegex.Matches(nodeInnerTextWithBreakes);
                    // Later nodes need only begin with a header line; text after it is allowed.
                    if (headers.Count > 0 && headers[0].Index == 0)
                    {
                        splitter.Add(node);
                        headerLines += headers.Count;

                        if (!foundSubject)
                        {
                            foundSubject = headers.Cast<Match>().Any(m => _subjectText.Contains(m.Groups["Name"].Value));
                        }
                    }
                    else if (nodeInnerText.IsNullOrEmpty() || headerLines > 2 && !foundSubject)
                    {
                        splitter.Add(node);
                    }
                    else
                    {
                        // The closing node is left out of the block, and a block with two or fewer
                        // header lines is dropped.
                        if (headerLines > 2)
                        {
                            allSplitters.Add(splitter);
                        }

                        splitter = null;
                        foundSubject = false;
                    }
                }

                // Nodes inside a block are not searched. Any other node, including one that just
                // closed a block, has its children searched with fresh block state but the same
                // result list.
                if (splitter == null)
                {
                    GetSplittersNodes(node, allSplitters);
                }
            }

            if (splitter != null && headerLines >= 3)
            {
                allSplitters.Add(splitter);
            }
        }

        /// <summary>
        /// Joins copies of the block's nodes, cleans their text and applies the From-line contact
        /// regex to it; a null block gives null.
        /// </summary>
        private Contact GetSenderFromNodes(IEnumerable<HtmlNode> splitter)
        {
            if (splitter != null)
            {
                var senderString = HtmlHelper.GroupCopyOfNodes(splitter).GetCleanInnerText();
                return _fromLineRegex.Match(senderString).GetContactFromMatch();
            }

            return null;
        }

        /// <summary>
        /// Returns true for a line made only of five or more underscores, or for a dashed title,
        /// but only when the next non-empty sibling has a header line anywhere in its text.
        /// </summary>
        private bool IsSplitterStart(string text, HtmlNode node)
        {
            if (Regex.IsMatch(text, "^_{5,}$") || _plainTextHeader.IsMatch(text))
            {
                var next = node.NextSibling;
                while (next != null && next.GetCleanInnerText().IsNullOrEmpty())
                {
                    next = next.NextSibling;
                }

                if (next != null)
                {
                    var nextText = next.GetCleanInnerTextWithLineBrakes();
                    return _headerLineRegex.IsMatch(nextText);
                }
            }

            return false;
        }
    }
}
