/*
 * Splits a message into per-author segments by running a fixed, ordered list of splitters over a
 * growing list of pieces. It can also wrap detected split points in yellow marker divs for
 * inspection. Splitters call back into SplitMessages, which cuts the source between detected
 * header nodes through HtmlHelper.GetPartOfBody, and into HighlightNode or HighlightSiblingsNodes.
 * Header words from GetLocalizedStrings feed the From-line regex built by
 * GetFromLineContactExtractor, and GetContactFromMatch turns its matches into Contacts. The
 * localized table and the regex are static caches filled on first use without locking.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using SolvaTra.Common.Objects;
using SolvaTra.Outlook.Html.Splitters;

namespace SolvaTra.Outlook.Html.Utilities
{
    /// <summary>
    ///     This class is responsible for splitting a message to it's greater irreducible conversations.
    /// </summary>
    public static class SplittingHelper
    {
        /// <summary>
        /// Order matters: each splitter runs over every piece left by the splitters before it, so
        /// later splitters only break pieces down further.
        /// </summary>
        private static readonly List<IEmailThreadSplitter> _splitters = new List<IEmailThreadSplitter>
                                                                            {
                                                                                new OutlookHtmlSplitter(), 
                                                                                new IPhoneHtmlSplitter(), 
                                                                                new GeneralPlainTextSplitter(), 
                                                                                new OutlookPlainTextSplitter()
                                                                            };

        /// <summary>
        /// Marks highlight divs so IsAlreadyHighlighted can find them again.
        /// </summary>
        private const string HiglightClassName = "SplitterHighlight";

        /// <summary>
        ///     Splits a message into several smaller message.
        /// </summary>
        public static List<SingleMessage> SplitMessage(SingleMessage message)
        {
            // The input message is the first element; when nothing splits it, the returned list
            // holds just that object.
            var messages = new List<SingleMessage> { message };

            foreach (var splitter in _splitters)
            {
                for (var i = 0; i < messages.Count; i++)
                {
                    var splittedMessages = splitter.Split(messages[i]);
                    if (splittedMessages != null && splittedMessages.Count > 1)
                    {
                        // The piece at i is replaced in place by its parts, and i skips past them
                        // so the same splitter does not revisit them. For example, [A] with A
                        // split into [A1,A2,A3] becomes [A1,A2,A3] with i = 0+3-1 = 2; the loop's
                        // i++ then ends it. A null result or one with a single part leaves the
                        // piece unchanged.
                        messages.RemoveAt(i);
                        messages.InsertRange(i, splittedMessages);
                        i += splittedMessages.Count - 1;
                    }
                }
            }
            return messages;
        }

        public static string HighlightSplits(string source)
        {
            // Every splitter marks up the same parsed copy in turn; the returned HTML includes the
            // marker divs.
            var document = HtmlHelper.CreateDocument(source);
            foreach (var splitter in _splitters)
            {
                splitter.HighlightSplits(document);
            }
            return document.DocumentNode.OuterHtml;
        }

        /// <summary>
        /// Root folder for test cases; each case gets a subfolder named after testName.
        /// </summary>
        public const string TestDir = @"\\203.0.113.10\external\ConvertTests";
        /// <summary>
        /// Any existing case folder is deleted before the input and its segments are written, so a
        /// case is fully regenerated each time.
        /// </summary>
        public static void CreateTestCase(string originalHtml, string testName)
        {
            var original = HtmlHelper.CreateDocument(originalHtml);
            var testDir = Path.Combine(TestDir, testName);
            if (Directory.Exists(testDir))
            {
                Directory.Delete(testDir, true);
            }
            Directory.CreateDirectory(testDir);
            original.Save(Path.Combine(testDir, "input.html"), Encoding.Unicode);
            // The message is built with a null sender, so the first segment has no sender and is
            // saved as "0^^.html".
            var splittedMessages = SplittingHelper.SplitMessage(new SingleMessage(original, null));
            var i = 0;
            foreach (var segment in splittedMessages)
            {
                string name;
                if (segment.Sender != null)
                {
                    var displayName = segment.Sender.DisplayName;
                    var email = segment.Sender.Email;
                    // Characters that are invalid in file names are replaced with '_' in both
                    // parts. A null display name or email formats as empty, so segment 2 with a
                    // name but no email becomes "2^Name^.html".
                    foreach (var c in Path.GetInvalidFileNameChars())
                    {
                        if (displayName != null) displayName = displayName.Replace(c, '_');
                        if (email != null) email = email.Replace(c, '_');
                    }
                    name = string.Format("{0}^{1}^{2}.html", i++, displayName, email);
                }
                else
                {
                    name = string.Format("{0}^^.html", i++);
                }

                var filename = Path.Combine(testDir, name);
                segment.Message.Save(filename, Encoding.Unicode);
            }
        }

        /// <summary>
        /// Elements keep their place: the div is appended inside the node and the node's previous
        /// children are moved into it, so the div wraps all of the node's content.
        /// </summary>
        internal static void HighlightNode(Contact sender, string splitterName, HtmlNode nodeToHighlight)
        {
            if (nodeToHighlight.NodeType == HtmlNodeType.Text)
            {
                // Text nodes cannot hold children, so they are wrapped from outside as a one-node
                // sibling run.
                SplittingHelper.HighlightSiblingsNodes(sender, splitterName, nodeToHighlight);
                return;
            }
            if (IsAlreadyHighlighted(nodeToHighlight))
            {
                return;
            }
            var highlightDiv = CreateHighlightDiv(sender, splitterName, nodeToHighlight.OwnerDocument);

            // We move all children under a new higlight div
            var children = nodeToHighlight.ChildNodes.ToArray();
            nodeToHighlight.AppendChild(highlightDiv);
            foreach (var child in children)
            {
                child.Remove();
                highlightDiv.AppendChild(child);
            }
        }

        /// <summary>
        /// Wraps the sibling run from firstNode to lastNode in one highlight div and puts the div
        /// where the run was. A null lastNode means only firstNode is wrapped.
        /// </summary>
        internal static void HighlightSiblingsNodes(Contact sender, string splitterName, HtmlNode firstNode, HtmlNode lastNode = null)
        {
            if (IsAlreadyHighlighted(firstNode))
            {
                return;
            }
            if (lastNode == null)
            {
                lastNode = firstNode;
            }
            else if (firstNode.StreamPosition > lastNode.StreamPosition)
            {
                throw new InvalidOperationException("The first node has to be before the last node");
            }
            else if (firstNode.ParentNode != lastNode.ParentNode)
            {
                // The nodes do not share a parent, so the highlight starts at the first child of the last node's parent.
                firstNode = lastNode.ParentNode.FirstChild;
                // The suffix flags in the output that the highlighted run was widened to the start
                // of lastNode's parent.
                splitterName += " [PARTIAL HIGHLIGHT]";
            }

            var highlightDiv = CreateHighlightDiv(sender, splitterName, firstNode.OwnerDocument);

            // The previous sibling marks where the highlight div is inserted; without it, the div goes before the next sibling or the parent.
            var firstNodeOriginalSibling = firstNode.PreviousSibling;
            HtmlNode nodeToMoveHrBeforeIt = null;
            if (firstNodeOriginalSibling == null)
            {
                // When the run starts at its parent's first child, the div goes before the node
                // after lastNode; if lastNode is also the last child, it goes before the parent,
                // outside it.
                nodeToMoveHrBeforeIt = (lastNode.NextSibling ?? firstNode.ParentNode);
            }

            // Move all nodes to a new higlight div
            var current = firstNode;
            while (current != null)
            {
                var temp = current;
                // The next node is read before Remove clears the sibling links. The loop stops
                // after lastNode, or at the end of the sibling list if lastNode is never reached.
                current = current == lastNode ? null : current.NextSibling;
                temp.Remove();
                highlightDiv.AppendChild(temp);
            }

            if (firstNodeOriginalSibling != null)
            {
                // Putting the div back after the remembered previous sibling restores the run's
                // original position.
                firstNodeOriginalSibling.ParentNode.InsertAfter(highlightDiv, firstNodeOriginalSibling);
            }
            else if (nodeToMoveHrBeforeIt != null)
            {
                nodeToMoveHrBeforeIt.ParentNode.InsertBefore(highlightDiv, nodeToMoveHrBeforeIt);
            }
        }

        /// <summary>
        /// Each item in splitters stands for one detected header, with selectors for its first
        /// node, its last node and its contact. With headers H1 and H2 the result is: start to H1's
        /// first node (the original sender), H1's last node to H2's first node (H1's contact), and
        /// H2's last node to the end (H2's contact). There is always one segment more than there
        /// are headers, and null when there are none, which SplitMessage treats as no split.
        /// </summary>
        internal static List<SingleMessage> SplitMessages<T>(string splitterName, SingleMessage originalMessage, List<T> splitters,
            Func<T, HtmlNode> beginingNodeSelector, Func<T, HtmlNode> endingNodeSelector, Func<T, Contact> contactSelector)
        {
            var result = new List<SingleMessage>();

            if (splitters.Count == 0)
            {
                return null;
            }

            var sender = originalMessage.Sender;
            HtmlNode previous = null;
            foreach (var splitter in splitters)
            {
                var nodeToRemoveAbove = beginingNodeSelector.Invoke(splitter);
                var nodeToRemoveBelow = endingNodeSelector.Invoke(splitter);
                // If this header's first node comes before the previous header's last node, its
                // last node is used as the bottom bound instead, to keep the bounds in document
                // order as GetPartOfBody requires.
                var currentDocument = HtmlHelper.GetPartOfBody(previous, previous == null ? nodeToRemoveAbove : (nodeToRemoveAbove.StreamPosition < previous.StreamPosition ? nodeToRemoveBelow : nodeToRemoveAbove));
                previous = nodeToRemoveBelow;
                result.Add(new SingleMessage(currentDocument, sender, splitterName));
                // The contact is read after the segment is added, because a header's contact
                // belongs to the text after it.
                sender = contactSelector.Invoke(splitter);
            }

            // Cut off remaining part of document
            var lastDocument = HtmlHelper.GetPartOfBody(previous, null);
            result.Add(new SingleMessage(lastDocument, sender, splitterName));
            return result;
        }

        /// <summary>
        ///     Extracts a Contact object from the From line match.
        /// </summary>
        public static Contact GetContactFromMatch(this Match match)
        {
            if (!match.Success)
            {
                return null;
            }
            var displayName = match.Groups["DisplayName"].Value;
            displayName = Regex.Replace(displayName, @"\s+", " ");
            string emailAddress = null;
            var emailAddressGroup = match.Groups["EmailAddress"];
            if (emailAddressGroup.Success)
            {
                emailAddress = emailAddressGroup.Value;
            }
            return new Contact(emailAddress, displayName);
        }

        /// <summary>
        /// Climbs while the parent's clean text equals the node's, returning the outermost ancestor
        /// that adds no other text. For example, a b element that is the only content of a p
        /// returns the p.
        /// </summary>
        internal static HtmlNode ExpandToParent(HtmlNode node)
        {
            var parent = node.ParentNode;

            while (parent != null)
            {
                if (parent.GetCleanInnerText() == node.GetCleanInnerText())
                {
                    node = parent;
                    parent = node.ParentNode;
                }
                else
                {
                    parent = null;
                }
            }
            return node;
        }

        /// <summary>
        /// Built once by GetFromLineContactExtractor.
        /// </summary>
        private static Regex _fromLineRegex;

        /// <summary>
        /// Each {{...}} placeholder is replaced with an alternation of localized words. The pattern
        /// matches the From word, a colon, an optionally quoted display name, an optional email in
        /// [] or &lt;&gt; with optional "mailto:", optional '&gt;' quote markers, and then a
        /// following header word with its colon.
        /// </summary>
        private const string FromLinePatternFormat = @"({{From}})\s?:\s?""?(?<DisplayName>.*?)""?\s?(?:(?:\[|<)(?:mailto:)?(?<EmailAddress>{{email}}?)(?:\]|>)\s?)?(?:>+\s?)?({{Sent}}|{{Date}}|{{To}}|{{Subject}}|{{Reply-To}})\s?:";
        /// <summary>
        /// A local part and a domain, neither containing whitespace, brackets, quotes or '@', with
        /// at least one dot after the '@'.
        /// </summary>
        public const string EmailAddressRegex = @"[^\s<>\[\]""@]+@[^\s<>\[\]""@]+\.[^\s<>\[\]""@]+";
        /// <summary>
        /// Four to ten dashes around 10 to 100 non-dash characters, which are captured. For
        /// example, "----- Original Message -----" captures "Original Message".
        /// </summary>
        internal const string PlainTextHeaderPattern = @"-{4,10}\s?([^-]{10,100}?)\s?-{4,10}";
        /// <summary>
        /// Still contains the {{email}} placeholder, which must be replaced with EmailAddressRegex
        /// before use, as GetFromLineContactExtractor does for its own pattern.
        /// </summary>
        public const string DisplayNameWithEmailAddressRegex = @"(?<DisplayName>.*?)""?\s?(?:(?:\[|<)(?:mailto:)?(?<EmailAddress>{{email}}?)(?:\]|>)\s?)";

        /// <summary>
        /// Keyed by language label; each inner table maps a header word to its text in that
        /// language.
        /// </summary>
        private static Dictionary<string, Dictionary<LocalizedTexts, string>> _localizedStrings;
        /// <summary>
        /// Returns the word for textName from every language that defines it, skipping the others
        /// and keeping duplicates. For example, Date yields "Date" three times along with the
        /// German and Hebrew words, while ReplyTo yields only the English one.
        /// </summary>
        internal static string[] GetLocalizedStrings(LocalizedTexts textName)
        {
            if (_localizedStrings == null)
            {
                _localizedStrings = new Dictionary<string, Dictionary<LocalizedTexts, string>>
                                        {
                                            {
                                                "English", new Dictionary<LocalizedTexts, string>
                                                               {
                                                                   { LocalizedTexts.From, "From" },
                                                                   { LocalizedTexts.ReplyTo, "Reply-To" },
                                                                   { LocalizedTexts.Sent, "Sent" },
                                                                   { LocalizedTexts.Subject, "Subject" },
                                                                   { LocalizedTexts.To, "To" },
                                                                   { LocalizedTexts.CC, "Cc" },
                                                                   { LocalizedTexts.When, "When" },
                                                                   { LocalizedTexts.Where, "Where" },
                                                                   { LocalizedTexts.Date, "Date" },
                                                                   { LocalizedTexts.Importance, "Importance" },
                                                                   { LocalizedTexts.iPhoneOn, "On" },
                                                                   { LocalizedTexts.iPhoneAt, "at" },
                                                                   { LocalizedTexts.iPhoneWroteAfterEmail, "wrote" },
                                                                   { LocalizedTexts.iPhoneForwardHeader, "Begin forwarded message" },
                                                               }
                                                }, 
                                            {
                                                "Hebrew", new Dictionary<LocalizedTexts, string>
                                                              {
                                                                  { LocalizedTexts.From, "מאת" }, 
                                                                  { LocalizedTexts.Sent, "נשלח" }, 
                                                                  { LocalizedTexts.Subject, "נושא" }, 
                                                                  { LocalizedTexts.To, "אל" }, 
                                                                  { LocalizedTexts.CC, "עותק" }, 
                                                                  { LocalizedTexts.Date, "תאריך" }, 
                                                                  { LocalizedTexts.iPhoneAt, "בשעה" }, 
                                                                  { LocalizedTexts.iPhoneForwardHeader, "תחילת ההודעה שהועברה" },
                                                                  { LocalizedTexts.iPhoneOn, "ב-" },
                                                                  { LocalizedTexts.iPhoneWroteAfterEmail, "כתב/ה" },
                                                              }
                                                },
                                            {
                                                "French", new Dictionary<LocalizedTexts, string>
                                                              {
                                                                  { LocalizedTexts.From, "De" },
                                                                  { LocalizedTexts.Sent, "Enviado el" },
                                                                  { LocalizedTexts.Subject, "Asunto" },
                                                                  { LocalizedTexts.To, "Para" },
                                                                  { LocalizedTexts.Date, "Date" },
                                                              }
                                                },
                                            {
                                                "AnotherFrench", new Dictionary<LocalizedTexts, string>
                                                              {
                                                                  { LocalizedTexts.From, "De" },
                                                                  { LocalizedTexts.Sent, "Envoyé" },
                                                                  { LocalizedTexts.Subject, "Objet" },
                                                                  { LocalizedTexts.To, "À" },
                                                                  { LocalizedTexts.Date, "Date" },
                                                              }
                                                },
                                            {
                                                "German", new Dictionary<LocalizedTexts, string>
                                                               {
                                                                   { LocalizedTexts.From, "Von" },
                                                                   { LocalizedTexts.Sent, "Gesendet" },
                                                                   { LocalizedTexts.Subject, "Betreff" },
                                                                   { LocalizedTexts.To, "An" },
                                                                   { LocalizedTexts.Date, "Datum" },
                                                                   { LocalizedTexts.CC, "CC" },
                                                                   { LocalizedTexts.When, "Zeit" },
                                                                   { LocalizedTexts.Where, "Ort" },
                                                                   { LocalizedTexts.iPhoneOn, "Am" },
                                                                   { LocalizedTexts.iPhoneAt, "um" },
                                                                   { LocalizedTexts.iPhoneWroteBeforeEmail, "schrieb" },
                                                               }
                                                },
                                        };
            }
            return (from dictionary in _localizedStrings.Values
                    where dictionary.ContainsKey(textName)
                    select dictionary[textName]).ToArray();
        }

        internal static Regex GetFromLineContactExtractor()
        {
            if (_fromLineRegex == null)
            {
                // Each call becomes one alternation; the From group, for instance, combines From,
                // De twice, Von and the Hebrew word.
                var fromStrings = string.Join("|", GetLocalizedStrings(LocalizedTexts.From));
                var sentStrings = string.Join("|", GetLocalizedStrings(LocalizedTexts.Sent));
                var dateStrings = string.Join("|", GetLocalizedStrings(LocalizedTexts.Date));
                var toStrings = string.Join("|", GetLocalizedStrings(LocalizedTexts.To));
                var subjectStrings = string.Join("|", GetLocalizedStrings(LocalizedTexts.Subject));
                var replyToStrings = string.Join("|", GetLocalizedStrings(LocalizedTexts.ReplyTo));
                // {{email}} is replaced last, and no RegexOptions are given, so matching is
                // case-sensitive.
                _fromLineRegex = new Regex(FromLinePatternFormat.Replace("{{From}}", fromStrings)
                    .Replace("{{Sent}}", sentStrings)
                    .Replace("{{Date}}", dateStrings)
                    .Replace("{{To}}", toStrings)
                    .Replace("{{Subject}}", subjectStrings)
                    .Replace("{{Reply-To}}", replyToStrings)
                    .Replace("{{email}}", EmailAddressRegex));
            }
            return _fromLineRegex;
        }

        /// <summary>
        /// Builds an unattached yellow div carrying the marker class. It gets one p each for the
        /// sender's name, the sender's email and the splitter name, and each p is added only when
        /// its value is non-empty.
        /// </summary>
        private static HtmlNode CreateHighlightDiv(Contact sender, string splitterName, HtmlDocument document)
        {
            var highlightDiv = document.CreateElement("div");
            highlightDiv.SetAttributeValue("class", HiglightClassName);
            highlightDiv.SetAttributeValue("style", "background-color:yellow;");
            if (sender != null)
            {
                var displayName = sender.DisplayName;
                var email = sender.Email;
                if (!string.IsNullOrEmpty(displayName))
                {
                    var contactNameNode = document.CreateTextNode("Name: " + displayName);
                    var p = document.CreateElement("p");
                    p.AppendChild(contactNameNode);
                    highlightDiv.AppendChild(p);
                }
                if (!string.IsNullOrEmpty(email))
                {
                    var contactEmailNode = document.CreateTextNode("Email: " + email);
                    var p = document.CreateElement("p");
                    p.AppendChild(contactEmailNode);
                    highlightDiv.AppendChild(p);
                }
            }
            if (!string.IsNullOrEmpty(splitterName))
            {
                var splitterNameNode = document.CreateTextNode("Splitter: " + splitterName);
                var p = document.CreateElement("p");
                p.AppendChild(splitterNameNode);
                highlightDiv.AppendChild(p);
            }
            return highlightDiv;
        }

        private static bool IsAlreadyHighlighted(HtmlNode firstNode)
        {
            // To avoid higlighing the same section more than once, we skip ones that are already higlighted
            var existingHiglights = firstNode.SelectNodes(string.Format("//div[@class='{0}']", HiglightClassName));
            // The "//div" query searches the whole document, not only below firstNode. The node
            // counts as highlighted when its XPath starts with a highlight div's XPath, meaning it
            // is that div or lies inside it.
            if (existingHiglights != null && existingHiglights.Any(higlight => firstNode.XPath.StartsWith(higlight.XPath))) return true;
            return false;
        }
    }
}
