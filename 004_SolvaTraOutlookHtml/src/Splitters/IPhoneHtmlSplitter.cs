/*
 * Finds reply lines of the form "<On> date <at> time, name <address> <wrote>:", built from
 * localized words, in an HTML email and makes each one a split point that carries the sender's
 * contact. GetReplySplittersNodes runs the regex on each node's cleaned text while walking the
 * tree. A node whose whole text is one match is a split by itself. Matches inside longer text
 * become hints, which are later resolved to a run of sibling nodes whose texts begin and end the
 * hinted line.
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
    internal sealed class IPhoneHtmlSplitter : IEmailThreadSplitter
    {
        /// <summary>
        /// Two forms are accepted after the On word and an optional at part. One is ", name
        /// &lt;email&gt; wrote-after-word" and the other is "wrote-before-word name &lt;email&gt;",
        /// and both end in a colon.
        /// </summary>
        private const string ReplyPatternFormat = @"({{On}}).{0,50}?(?:.{0,50}?({{at}}).{0,50}?)?(?:(?:,\s{{namePattern}}{{emailPattern}}?\s(?:>+\s?)?({{wroteAfter}}))|(?:({{wroteBefore}})\s{{namePattern}}{{emailPattern}}?)):";
        private const string EmailPatternFormat = @"(?:\s?<(?:.*<mailto:)?(?<EmailAddress>{{email}})>{1,2})";
        private const string NamePattern = @"""?(?<DisplayName>.{1,60}?)""?";

        private readonly Regex _replyRegex;

        public IPhoneHtmlSplitter()
        {
            var iOn = string.Join("|", SplittingHelper.GetLocalizedStrings(LocalizedTexts.iPhoneOn));
            var iAt = string.Join("|", SplittingHelper.GetLocalizedStrings(LocalizedTexts.iPhoneAt));
            var iWroteAfter = string.Join("|", SplittingHelper.GetLocalizedStrings(LocalizedTexts.iPhoneWroteAfterEmail));
            var iWroteBefore = string.Join("|", SplittingHelper.GetLocalizedStrings(LocalizedTexts.iPhoneWroteBeforeEmail));
            // The address needs exactly one @ and a dot after it, with no spaces, angle or square
            // brackets, or quotes in any part.
            var email = EmailPatternFormat.Replace("{{email}}", @"[^\s<>\[\]""@]+@[^\s<>\[\]""@]+\.[^\s<>\[\]""@]+");

            _replyRegex = new Regex(ReplyPatternFormat
                .Replace("{{On}}", iOn)
                .Replace("{{at}}", iAt)
                .Replace("{{wroteAfter}}", iWroteAfter)
                .Replace("{{wroteBefore}}", iWroteBefore)
                .Replace("{{namePattern}}", NamePattern)
                .Replace("{{emailPattern}}", email));
        }

        public List<SingleMessage> Split(SingleMessage messageToSplit)
        {
            var splitterNodes = new List<System.Tuple<HtmlNode, HtmlNode, Match>>();

            var message = messageToSplit.Message;

            var hintMatches = new List<Match>();
            GetReplySplittersNodes(message.DocumentNode, splitterNodes, hintMatches);

            // Item2 is null for a single-node split, so the start node also serves as the end.
            return SplittingHelper.SplitMessages(ToString(), messageToSplit, splitterNodes,
                                                 tuple => tuple.Item1,
                                                 tuple => tuple.Item2 ?? tuple.Item1,
                                                 tuple => tuple.Item3.GetContactFromMatch());
        }

        public void HighlightSplits(HtmlDocument message)
        {
            var splitterNodes = new List<System.Tuple<HtmlNode, HtmlNode, Match>>();

            var hintMatches = new List<Match>();
            GetReplySplittersNodes(message.DocumentNode, splitterNodes, hintMatches);

            foreach (var splitterNode in splitterNodes)
            {
                SplittingHelper.HighlightSiblingsNodes(splitterNode.Item3.GetContactFromMatch(), ToString(), splitterNode.Item1,
                                                       splitterNode.Item2);
            }
        }

        /// <summary>
        /// hintMatches is shared with the recursive calls, so a match seen in a parent's text can
        /// be closed by its descendants' texts. start and wroteMatch belong to one level only.
        /// </summary>
        private void GetReplySplittersNodes(HtmlNode messageBody, List<System.Tuple<HtmlNode, HtmlNode, Match>> splitterNodes, List<Match> hintMatches)
        {
            HtmlNode start = null;
            Match wroteMatch = null;

            foreach (var node in messageBody.ChildNodes)
            {
                var text = node.GetCleanInnerText();

                var matches = _replyRegex.Matches(text);
                if (matches.Count == 1 && matches[0].Length == text.Length)
                {
                    // An exact node replaces any hint with the same text left by an ancestor, so
                    // that line is not matched a second time.
                    hintMatches.RemoveAll(match => match.Value == matches[0].Value);

                    splitterNodes.Add(Tuple.Create(node, (HtmlNode)null, matches[0]));
                }
                else
                {
                    if (matches.Count > 0)
                    {
                        foreach (Match match in matches)
                        {
                            // A shorter match replaces a longer stored hint that contains it, and
                            // duplicate hints are not stored.
                            hintMatches.RemoveAll(m => m.Value.Contains(match.Value) && m.Value.Length > match.Value.Length);

                            if (hintMatches.All(m => m.Value != match.Value))
                            {
                                hintMatches.Add(match);
                            }
                        }
                    }
                    else if (hintMatches.Any())
                    {
                        if (wroteMatch == null && !text.IsNullOrEmpty())
                        {
                            // A span opens at a non-empty node whose text begins a hint, using the
                            // hint chosen by OnlySingle; a null result leaves the node unclaimed.
                            wroteMatch = hintMatches.OnlySingle(m => m.Value.StartsWith(text));
                            if (wroteMatch != null)
                            {
                                start = node;
                            }
                        }

                        // The same node can be both start and end. The span closes at the first
                        // node whose text ends the hint.
                        if (wroteMatch != null && !text.IsNullOrEmpty() && wroteMatch.Value.EndsWith(text))
                        {
                            // The closed hint is removed so that later nodes cannot close it
                            // again.
                            splitterNodes.Add(Tuple.Create(start, node, wroteMatch));
                            start = null;
                            hintMatches.Remove(wroteMatch);
                            wroteMatch = null;
                        }
                    }

                    // Children are searched only when no span is open at this level, and a node
                    // whose whole text matched is never searched inside.
                    if (start == null && node.HasChildNodes)
                    {
                        GetReplySplittersNodes(node, splitterNodes, hintMatches);
                    }
                }
            }
        }
    }
}
