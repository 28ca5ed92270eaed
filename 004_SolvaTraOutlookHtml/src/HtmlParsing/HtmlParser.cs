/*
 * Splits an HTML mail body into per-sender messages, cleans each message's markup, repairs missing
 * or incomplete senders, drops empty messages and returns one EmailThread per remaining message.
 * SplitMail drives the flow: SplittingHelper yields a list of SingleMessage objects, the private
 * CleanHtml pipeline edits each message's HtmlDocument in place, and the sender is then resolved
 * from the recipients, from a bracketed address inside the display name, from a people search or
 * from the current user. The public CleanHtml(string) runs the same pipeline on standalone markup
 * after a bullet conversion and returns the body element's markup. GetBodyNode is shared by
 * several steps to locate the body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using HtmlAgilityPack;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;
using SolvaTra.Outlook.Html.Utilities;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Enums;

namespace SolvaTra.Outlook.Html.HtmlParsing
{
    public static class HtmlParser
    {
        /// <summary>
        /// Logger for the declaring type, shared by every static method here.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Indexed by the numeric HTML font size. Indices 0 and 1 both give x-small and there are
        /// seven entries (0 to 6), so FixFontSizeAttribute clamps 7 and above to the last entry;
        /// sizes 6 and 7 both become xx-large.
        /// </summary>
        private static readonly string[] _fontSizes = new string[] {"x-small", "x-small", "small", "medium", "large", "x-large", "xx-large"};

        /// <summary>
        /// Recipients are used only to resolve senders and must be non-null, since Distinct is
        /// called on them. When serviceProvider is null, the people search and the current-user
        /// fallback are skipped. The result keeps the split order, minus the messages removed as
        /// empty.
        /// </summary>
        public static List<EmailThread> SplitMail(string htmlBody, bool originalMailHasAttachments, Contact sender, Contact[] recipients, IMinevioServiceProvider serviceProvider = null)
        {
            // Successful is set only after every step has completed, so an exception leaves the
            // ODC scope unmarked.
            using (var loggingDc = new ODC("SplitMail", 0))
            {
                //create initial message that will be split
                var origDoc = SplittingHelper.SplitMessage(new SingleMessage(HtmlHelper.CreateDocument(htmlBody), sender, null));

                // Duplicates, by Contact's own equality, are dropped before the recipient lookups
                // below.
                recipients = recipients.Distinct().ToArray();
                
                // The sender fixes below assign new Contact objects to message.Sender rather than
                // editing the existing contact.
                foreach (var message in origDoc)
                {
                    //clean only the received sections
                    CleanHtml(message.Message);

                    // Messages without a sender are left as they are; MessageToEmailThread then
                    // leaves EmailThread.Sender at its default.
                    if (message.Sender != null)
                    {
                        // These locals are overwritten when a resolution succeeds, so the later
                        // branches test the resolved values.
                        var origDisplayName = message.Sender.DisplayName;
                        var origEmail = message.Sender.Email;
                        
                        //Reply mail that includes display names and email addresses will lose the mentions
                        if (origDisplayName == origEmail && !origEmail.IsNullOrEmpty())
                        {
                            // Case-insensitive match on the address; when several recipients share
                            // it, the first one wins. Example: a header showing the address as
                            // both name and email takes the display name of the recipient with
                            // that address.
                            Contact origContact = recipients.FirstOrDefault(contact => string.Equals(contact.Email, origEmail, StringComparison.OrdinalIgnoreCase));

                            if (origContact != null)
                            {
                                _log.DebugFormat("SplitMail - Resolved by displayname as part of the list of reciepient [{0}] [{1}]", origDisplayName,
                                                 origContact.DisplayName ?? "null");

                                origDisplayName = origContact.DisplayName;

                                // (Email Reply) Impressions do not count email replies as content views
                                message.Sender = new Contact(origEmail, origDisplayName);
                            }
                        }

                        // Second case: only a display name was parsed. The lookups run in order:
                        // an address in brackets inside the name, then a recipient with that
                        // display name, then the people search.
                        if (origEmail.IsNullOrEmpty() && !origDisplayName.IsNullOrEmpty())
                        {
                            // The pattern lazily captures DisplayName, skips an optional quote and
                            // space, then captures EmailAddress inside square or angle brackets
                            // with an optional mailto: prefix. The {{email}} placeholder is
                            // replaced by an address pattern that needs one @ and a dot after it,
                            // with no whitespace, brackets or quotes.
                            string matchBetweenBracketsPattern = "(?<DisplayName>.*?)\"?\\s?(?:(?:\\[|<)(?:mailto:)?(?<EmailAddress>{{email}}?)(?:\\]|>)\\s?)".Replace("{{email}}", "[^\\s<>\\[\\]\"@]+@[^\\s<>\\[\\]\"@]+\\.[^\\s<>\\[\\]\"@]+");
                            var matchBetweenBracketsRegex = new Regex(matchBetweenBracketsPattern);

                            // The contact built from the named groups is used only if it carries a
                            // non-empty email.
                            Contact contactFromMatch = SplittingHelper.GetContactFromMatch(matchBetweenBracketsRegex.Match(origDisplayName));

                            if (contactFromMatch != null && !string.IsNullOrEmpty(contactFromMatch.Email))
                            {
                                message.Sender = contactFromMatch;
                                _log.DebugFormat("SplitMail - Found email in the displayname [{0}] : [{1}] - [{2}]", origDisplayName, message.Sender.DisplayName ?? "null", message.Sender.Email ?? "null");
                            }
                            else
                            {
                                _log.DebugFormat("SplitMail - cannot find the email as part of the header... resolving by display name [{0}]", origDisplayName);

                                // Display names are compared case-insensitively.
                                Contact origContact = recipients.OnlySingle(contact => string.Equals(contact.DisplayName, origDisplayName, StringComparison.OrdinalIgnoreCase));

                                if (origContact != null)
                                {
                                    _log.DebugFormat("SplitMail - Resolved by displayname as part of the list of reciepient [{0}] [{1}]", origDisplayName, origContact.Email ?? "null");
                                    // The header's display name is kept; only the email comes from
                                    // the recipient.
                                    origEmail = origContact.Email;
                                    message.Sender = new Contact(origEmail, origDisplayName);
                                }
                                else
                                {
                                    // resolve from Minevio
                                    MinevioPerson fromMinevioProfile = ResolveUserDisplayNameByMinevio(serviceProvider, origDisplayName);
                                    // On success, the profile's Name replaces the header's display
                                    // name.
                                    if (fromMinevioProfile != null)
                                    {
                                        _log.DebugFormat("SplitMail - Resolved by displayname by calling Minevio search profile [{0}] [{1}]", origDisplayName, fromMinevioProfile.EmailAddress ?? "null");
                                        origEmail = fromMinevioProfile.EmailAddress;
                                        message.Sender = new Contact(origEmail, fromMinevioProfile.Name);
                                    }
                                }
                            }
                        }

   
                        // Third case: the header had neither name nor email. It can only be
                        // reached when both were empty from the start, because the second case
                        // needs a display name. The message is then attributed to the provider's
                        // current user.
                        if (origEmail.IsNullOrEmpty() && origDisplayName.IsNullOrEmpty() && serviceProvider != null) 
                        {
                            // send from the current user
                            MinevioPerson me = serviceProvider.UserService.GetCurrentUser();
                            _log.DebugFormat("SplitMail - Resolved by getting the current user [{0}] [{1}]", me.Name, me.EmailAddress ?? "null");
                            message.Sender = new Contact(me.EmailAddress, me.Name);
                        }

                    }
                }
                
                // Runs after cleaning, so emptiness is judged on the cleaned markup.
                RemoveEmptyConvertedMessages(origDoc, originalMailHasAttachments);
                loggingDc.Successful = true;
                
                return origDoc.Select(MessageToEmailThread).ToList();
            }
        }

        /// <summary>
        /// Blocks the calling thread for up to two minutes while the asynchronous search runs. A
        /// profile is returned only when exactly one person is found. A null provider, a timeout,
        /// no results or several results all give null. Example: two people sharing a common name
        /// give null, and the sender stays as parsed.
        /// </summary>
        private static MinevioPerson ResolveUserDisplayNameByMinevio(IMinevioServiceProvider serviceProvider, string displayName)
        {
            if (serviceProvider != null)
            {

                // Set by the search callback; the WaitOne below turns the callback API into a
                // synchronous call.
                var waitEvent = new AutoResetEvent(false);

                MinevioPerson[] profiles = null;

                // Asks for at most 3 people. The callback reads only results.People and does not
                // inspect its error argument.
                serviceProvider.SearchService.SearchSpotlight(displayName, SpotlightSearchType.People, SearchPlaceFilter.None, 3, null, (results, error) =>
                {
                    profiles = results.People;
                    waitEvent.Set();
                });

                // After a timeout, profiles is still null, and the method falls through to return
                // null.
                if (waitEvent.WaitOne(TimeSpan.FromMinutes(2)) == false)
                {
                    _log.WarnFormat("ResolveUserDisplayNameByMinevio - couldn't get the profiles with keywords [{0}] for provider [{1}]. all unresolved users from internal reply will be considered as guest accounts in the discussion", displayName, serviceProvider.ProviderName);
                }
                else if (profiles == null || profiles.Length == 0)
                {
                    _log.DebugFormat("ResolveUserDisplayNameByMinevio - No result found for keywords [{0}] for provider [{1}]. all unresolved users from internal reply will be considered as guest accounts in the discussion", displayName, serviceProvider.ProviderName);
                }
                else if (profiles.Length > 1)
                {
                    _log.DebugFormat("ResolveUserDisplayNameByMinevio - [{0}] results found for keywords [{1}] for provider [{2}]. all unresolved users from internal reply will be considered as guest accounts in the discussion", profiles.Length, displayName, serviceProvider.ProviderName);
                }
                else
                {
                    _log.DebugFormat("ResolveUserDisplayNameByMinevio - Profile found [{0}] with email [{1}] for keywords [{2}] for provider [{3}]", profiles[0].UserName ?? "null", profiles[0].EmailAddress ?? "null", displayName, serviceProvider.ProviderName);
                    return profiles[0];
                }
            }
            else
            {
                _log.DebugFormat("Can't get a provider,  the resolution of internal discussion can't be done and unresolved names will be considered as Guests in the converted discussion [{0}]", displayName);
            }

            return null;
        }

        /// <summary>
        /// Null or empty input is returned unchanged. Otherwise the result is the outer markup of
        /// the body, including the body tag itself.
        /// </summary>
        public static string CleanHtml(string htmlText)
        {
            if (string.IsNullOrEmpty(htmlText))
            {
                return htmlText;
            }
            
            HtmlDocument html = HtmlHelper.CreateDocument(htmlText);

            // The bullet conversion runs before the cleanup pipeline, on the same document.
            try
            {
                using (var loggingDc = new ODC("ConvertToBullets",10))
                {
                    NumbersAndBulletsConvertor.ConvertWordListToHtml(html);
                    loggingDc.Successful = true;
                }
            }
            catch (Exception e)
            {
                _log.Error("Failed to convert to bullets. Rolling back...", e);
                // The conversion edits the document in place, so after a failure the document is
                // rebuilt from the original text to discard partial changes; cleanup then proceeds
                // without bullets.
                html = HtmlHelper.CreateDocument(htmlText);
            }

            CleanHtml(html);

            return GetBodyNode(html).OuterHtml;
        }

        /// <summary>
        /// Returns the document's body element. When there is none, it returns a new body element
        /// holding a parsed copy of the whole document's markup; that element is not attached to
        /// the document.
        /// </summary>
        private static HtmlNode GetBodyNode(HtmlDocument html)
        {
            HtmlNode body = html.DocumentNode.SelectSingleNode("//body");
            if (body == null)
            {
                body = html.CreateElement("body");
                body.InnerHtml = html.DocumentNode.OuterHtml;
            }

            return body;
        }

        /// <summary>
        /// EmailThread.HtmlBody receives the outer markup of the message's body node, body tag
        /// included.
        /// </summary>
        private static EmailThread MessageToEmailThread(SingleMessage message)
        {
            var e = new EmailThread();

            if(message.Sender != null)
            {
                e.Sender = message.Sender;
            }

            var body = GetBodyNode(message.Message);
            e.HtmlBody = body.OuterHtml;

            return e;
        }

        /// <summary>
        /// Removes, in place, every message whose cleaned text is empty and that holds no img
        /// element. When the original mail has attachments, the first message evaluated is always
        /// kept: the captured flag is cleared after that first call, and List.RemoveAll tests items
        /// from the start. Example: three messages, attachments present, first and third empty:
        /// only the third is removed.
        /// </summary>
        private static void RemoveEmptyConvertedMessages(List<SingleMessage> sender2MailThread, bool originalMailHasAttachments)
        {
            int totalMessagesBeforeSplitting = sender2MailThread.Count;

            //remove message which does not contain header and which content is empty
            sender2MailThread.RemoveAll(x =>
                                        {
                                            if (originalMailHasAttachments)
                                            {
                                                originalMailHasAttachments = false;
                                                return false;
                                            }
                                            

                                            var body = GetBodyNode(x.Message);
                                            // A message with images but no text counts as content
                                            // and is kept.
                                            string text = HtmlHelper.GetCleanInnerText(body);
                                            var imgNodeCollection = body.SelectNodes(".//img");
                                            return text.IsNullOrEmpty() && (imgNodeCollection == null || imgNodeCollection.Count == 0);
                                        });

            // The count removed is derived from the list sizes before and after RemoveAll.
            int diff = totalMessagesBeforeSplitting - sender2MailThread.Count;

            if (diff > 0)
            {
                _log.WarnFormat("Removed {0} empty messages from converted discussion.", diff);
            }
        }

        /// <summary>
        /// Order matters beyond the first step. Hidden elements are removed before
        /// RemoveTopEmptyElements, so a hidden block with text cannot stop the trimming of leading
        /// empty elements. ReplaceSpecialChars runs last, on the text nodes that remain.
        /// </summary>
        private static void CleanHtml(HtmlDocument html)
        {
            using (var loggingDc = new ODC("CleanHtml", 10))
            {
                //fix invalid indent attribute that can throw execption on HtmlRenderer, have to be fixed first
                FixNegativeTextIndent(html);

                FixFontSizeAttribute(html);

                //remove all nodes that are not visible
                RemoveNotVisibleElements(html);

                RemoveMsoClasses(html);

                RemoveWordSectionClasses(html);

                RemoveSpellEClasses(html);

                RemoveQuoteSignsFromStyle(html);

                RemoveSectionClasses(html);

                RemoveFieldElements(html);

                RemoveComments(html);

                RemoveHrElements(html);

                RemoveElements(html, "blockquote");

                RemoveElementsWithNamespace(html);

                RemoveTopEmptyElements(html);

                RemoveAttributesWithNamespace(html);

                RemoveBodyAttributes(html);

                ReplaceSpecialChars(html);
                loggingDc.Successful = true;
            }
        }

        /// <summary>
        /// Converts font elements with a size attribute into CSS font-size keywords via _fontSizes.
        /// Example: size="-1" gives x-small, "4" gives large, "9" clamps to xx-large. A font
        /// element that keeps other attributes is wrapped in a new span carrying the style.
        /// Otherwise the element itself is renamed to span.
        /// </summary>
        private static void FixFontSizeAttribute(HtmlDocument html)
        {
            HtmlNodeCollection collection = html.DocumentNode.SelectNodes("//font[@size]");
            if (collection != null)
            {
                foreach (HtmlNode node in collection)
                {
                    try
                    {
                        // Only the first signed integer is read, so "+2" parses as 2 (small). A
                        // value with no digits makes int.Parse throw, which the catch below logs
                        // before continuing with the next node.
                        int size = int.Parse(Regex.Match(node.Attributes["size"].Value, @"-?\d+").Value);
                        string fontSize;
                        if (size < 0)
                        {
                            fontSize = _fontSizes[0];
                        }
                        else if (_fontSizes.Length > size)
                        {
                            fontSize = _fontSizes[size];
                        }
                        else
                        {
                            fontSize = _fontSizes[_fontSizes.Length - 1];
                        }

                        HtmlNode parent = node.ParentNode;
                        HtmlNode prevSibling = node.PreviousSibling;
                        string fontSizeStyle = string.Format("font-size: {0};", fontSize);
                        node.Attributes.Remove("size");
                        // Attributes such as face or color stay on the font element, which moves
                        // inside the new span.
                        if (node.Attributes.Count > 0)
                        {
                            HtmlNode span = html.CreateElement("span");
                            span.Attributes.Add("style", fontSizeStyle);
                            // The parent and previous sibling were captured before removal. A null
                            // reference sibling makes HtmlAgilityPack prepend, so the span takes
                            // the font element's old position.
                            HtmlNode movedNode = parent.RemoveChild(node);
                            span.InsertAfter(movedNode, null);
                            parent.InsertAfter(span, prevSibling);
                        }
                        else
                        {
                            // With no attributes left, renaming avoids an extra wrapper element.
                            node.Name = "span";
                            node.Attributes.Add("style", fontSizeStyle);
                        }
                    }
                    catch (Exception e)
                    {
                        _log.ErrorFormatEx("Failed to fix size of font element [size='{0}']", e, node.Attributes["size"].Value);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the quote characters of the other kind than the one that encloses the style attribute
        /// (as in Word's style='font-family:"Calibri"') with spaces; the enclosing kind is escaped when written out.
        /// </summary>
        private static void RemoveQuoteSignsFromStyle(HtmlDocument html)
        {
            // The list is built before any value changes.
            List<HtmlAttribute> styleAttributes = html.DocumentNode.Descendants()
                .Where(descendant => descendant.HasAttributes && descendant.Attributes.Contains("style"))
                .Select(descendant => descendant.Attributes["style"]).ToList();

            foreach (HtmlAttribute styleAttribute in styleAttributes)
            {
                // Every quote type other than single, double quotes included, falls to the else
                // branch and has its single quotes blanked.
                if (styleAttribute.QuoteType == AttributeValueQuote.SingleQuote)
                {
                    styleAttribute.Value = styleAttribute.Value.Replace('"', ' ');
                }
                else
                {
                    styleAttribute.Value = styleAttribute.Value.Replace('\'', ' ');
                }
            }
        }

        /// <summary>
        /// Walks down from the body, collecting the leading children at each level that have no
        /// text and no image. It descends into the first child that has content. Example: a body
        /// holding an empty p, then a div whose first child is an empty span followed by text,
        /// loses both the p and the span. Empty elements after content are kept.
        /// </summary>
        private static void RemoveTopEmptyElements(HtmlDocument html)
        {
            //Select all top-empty elements.
            var emptyChildrenToRemove = new List<HtmlNode>();
            {
                var parentNode = GetBodyNode(html);
                while (parentNode != null)
                {
                    HtmlNode siblings = null;

                    foreach (HtmlNode childNode in parentNode.ChildNodes)
                    {
                        // An img element, or any element containing one, counts as content even
                        // without text.
                        if (childNode.SelectNodes(".//img") == null && //we don't want to remove elements with images in it.
                            !childNode.Name.Equals("img", StringComparison.OrdinalIgnoreCase) && //no removal of images obviously
                            childNode.GetCleanInnerText().IsNullOrEmpty())
                        {
                            emptyChildrenToRemove.Add(childNode);
                        }
                        else
                        {
                            siblings = childNode;
                            break;
                        }
                    }

                    // The walk ends when every child at a level is empty (siblings stays null) or
                    // when the first non-empty child has no children.
                    parentNode = siblings;
                }
            }

            // Removal waits until the walk is done, so ChildNodes is never modified while it is
            // being enumerated.
            foreach (HtmlNode nodeToRemove in emptyChildrenToRemove)
            {
                nodeToRemove.Remove();
            }
        }

        private static void RemoveBodyAttributes(HtmlDocument html)
        {
            // Strips every attribute from the body element GetBodyNode returns.
            var body = GetBodyNode(html);
            if (body != null)
            {
                body.Attributes.RemoveAll();
            }
        }

        /// <summary>
        /// Only text nodes under the body are edited. Typographic quotes and the numeric entities
        /// for a left double quote, a right single quote and an en dash become ASCII characters.
        /// The plus and percent signs are written as numeric entities; for example, "5% + 2"
        /// becomes "5&amp;#37; &amp;#43; 2".
        /// </summary>
        private static void ReplaceSpecialChars(HtmlDocument html)
        {
            var body = GetBodyNode(html);
            var textNodes = body.Descendants(HtmlNode.HtmlNodeTypeNameText);

            foreach (var textNode in textNodes)
            {
                String html1 = textNode.InnerHtml;
                html1 = html1.Replace('“', '"');
                html1 = html1.Replace('”', '"');
                html1 = html1.Replace('’', '\'');
                html1 = html1.Replace("&#8220;", "\"");
                html1 = html1.Replace("&#8217;", "'");
                html1 = html1.Replace("&#8211;", "-");
                html1 = html1.Replace("+", "&#43;");
                html1 = html1.Replace("%", "&#37;");
                textNode.InnerHtml = html1;
            }
        }

        /// <summary>
        /// Removes a text-indent declaration whose value contains a minus sign; the existing
        /// comment in CleanHtml gives why this runs first. Example: "text-indent:-.25in;margin:0"
        /// has its ';' at index 18, so the 19 characters from index 0 are removed, leaving
        /// "margin:0". Only the first text-indent in each style is checked.
        /// </summary>
        private static void FixNegativeTextIndent(HtmlDocument html)
        {
            // The XPath contains test is case-sensitive, while the IndexOf below ignores case.
            HtmlNodeCollection nodeCollection = html.DocumentNode.SelectNodes(string.Format("//*[contains(@style, '{0}')]", "text-indent:"));

            if (nodeCollection != null)
            {
                foreach (HtmlNode node in nodeCollection)
                {
                    HtmlAttribute attr = node.Attributes["style"];
                    if (attr != null)
                    {
                        string styleValue = attr.Value;

                        int indentIndex = styleValue.IndexOf("text-indent:", StringComparison.OrdinalIgnoreCase);
                        if (indentIndex != -1)
                        {
                            int indentEndIndex = styleValue.IndexOf(';', indentIndex);
                            // With no ';', the end index is the last character, so the Remove
                            // below runs to the end of the string.
                            if (indentEndIndex == -1)
                            {
                                indentEndIndex = styleValue.Length - 1;
                            }

                            // The minus sign is searched only between the colon and the end index
                            // of this declaration.
                            int minus = styleValue.IndexOf('-', indentIndex + "text-indent:".Length,
                                                           indentEndIndex - indentIndex - "text-indent:".Length);

                            if (minus != -1 && minus < indentEndIndex)
                            {
                                // The removal includes the terminating ';'.
                                styleValue = styleValue.Remove(indentIndex, indentEndIndex - indentIndex + 1).Trim();

                                if (styleValue.IsNullOrEmpty())
                                {
                                    // A style left empty is dropped instead of kept as an empty
                                    // attribute.
                                    attr.Remove();
                                }
                                else
                                {
                                    attr.Value = styleValue;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Attributes whose names contain a colon, such as xmlns:o, are collected first and then
        /// removed, so no attribute collection changes while it is being enumerated.
        /// </summary>
        private static void RemoveAttributesWithNamespace(HtmlDocument html)
        {
            //remove attributes with a namespace in it
            List<HtmlAttribute> list = html.DocumentNode.Descendants().Where(descendant => descendant.HasAttributes).SelectMany(
                descendant => descendant.Attributes.Where(attribute => attribute.Name.Contains(":"))).ToList();

            foreach (var attribute in list)
            {
                attribute.Remove();
            }
        }

        /// <summary>
        /// Matches element names containing a colon, such as o:p, and passes them to
        /// RemoveNodesAndKeepContent.
        /// </summary>
        private static void RemoveElementsWithNamespace(HtmlDocument html)
        {
            //remove all nodes with namespace in it
            var list = html.DocumentNode.Descendants().Where(descendant => descendant.Name.Contains(":")).ToList();

            list.RemoveNodesAndKeepContent();
        }

        /// <summary>
        /// Element names are compared case-insensitively against every name given.
        /// </summary>
        private static void RemoveElements(HtmlDocument html, params string[] elementNames)
        {
            var list =
                html.DocumentNode.Descendants().Where(
                    descendant => elementNames.Any(s => s.Equals(descendant.Name, StringComparison.OrdinalIgnoreCase))).ToList
                    ();

            list.RemoveNodesAndKeepContent();
        }

        private static void RemoveHrElements(HtmlDocument html)
        {
            // SelectNodes builds its collection before the loop, so removing nodes while iterating
            // does not disturb it.
            HtmlNodeCollection collection = html.DocumentNode.SelectNodes("//hr");
            if (collection != null)
            {
                foreach (HtmlNode node in collection)
                {
                    node.Remove();
                }
            }
        }

        private static void RemoveFieldElements(HtmlDocument html)
        {
            // ToArray takes a snapshot of the lazy Descendants sequence before any node is
            // removed.
            foreach (var nodeToRemove in html.DocumentNode.Descendants("field").ToArray())
            {
                nodeToRemove.Remove();
            }
        }

        private static void RemoveComments(HtmlDocument html)
        {
            // Same snapshot via ToArray as in RemoveFieldElements.
            foreach (var nodeToRemove in html.DocumentNode.Descendants(HtmlNode.HtmlNodeTypeNameComment).ToArray())
            {
                nodeToRemove.Remove();
            }
        }

        /// <summary>
        /// Removes every element whose inline display value is none, together with all of its
        /// content. Example: style="color:red; display: none" yields " none", which is trimmed and
        /// matched case-insensitively.
        /// </summary>
        private static void RemoveNotVisibleElements(HtmlDocument html)
        {
            HtmlNodeCollection nodeCollection = html.DocumentNode.SelectNodes("//*[contains(@style, 'display:')]");

            if (nodeCollection != null)
            {
                foreach (HtmlNode node in nodeCollection)
                {
                    string styleValue = node.Attributes["style"].Value;
                    // Only the first "display:" in the style is read. The value runs to the next
                    // ';', or to the end of the string when there is none.
                    int displayStart = styleValue.IndexOf("display:", StringComparison.InvariantCultureIgnoreCase) + "display:".Length;
                    int displayEnd = styleValue.IndexOf(';', displayStart);
                    string displayValue;
                    if (displayEnd == -1)
                    {
                        displayValue = styleValue.Substring(displayStart);
                    }
                    else
                    {
                        displayValue = styleValue.Substring(displayStart, displayEnd - displayStart);
                    }
                    displayValue = displayValue.Trim();
                    if (displayValue.Equals("none", StringComparison.InvariantCultureIgnoreCase))
                    {
                        node.Remove();
                    }
                }
            }
        }

        /// <summary>
        /// starts-with is case-sensitive and tests the whole class value. The entire class
        /// attribute is dropped, so class="MsoNormal extra" loses both names.
        /// </summary>
        private static void RemoveMsoClasses(HtmlDocument html)
        {
            //remove MsoNormal classes
            HtmlNodeCollection collection = html.DocumentNode.SelectNodes("//*[starts-with(@class, 'Mso')]");
            if (collection != null)
            {
                foreach (HtmlNode item in collection)
                {
                    item.Attributes.Remove("class");
                }
            }
        }

        private static void RemoveWordSectionClasses(HtmlDocument html)
        {
            // Same rule as RemoveMsoClasses, for class values beginning with WordSection.
            HtmlNodeCollection collection = html.DocumentNode.SelectNodes("//*[starts-with(@class, 'WordSection')]");
            if (collection != null)
            {
                foreach (HtmlNode item in collection)
                {
                    item.Attributes.Remove("class");
                }
            }
        }

        private static void RemoveSectionClasses(HtmlDocument html)
        {
            // Same rule for class values beginning with Section.
            HtmlNodeCollection collection = html.DocumentNode.SelectNodes("//*[starts-with(@class, 'Section')]");
            if (collection != null)
            {
                foreach (HtmlNode item in collection)
                {
                    item.Attributes.Remove("class");
                }
            }
        }

        private static void RemoveSpellEClasses(HtmlDocument html)
        {
            // Same rule for class values beginning with SpellE.
            HtmlNodeCollection collection = html.DocumentNode.SelectNodes("//*[starts-with(@class, 'SpellE')]");
            if (collection != null)
            {
                foreach (HtmlNode item in collection)
                {
                    item.Attributes.Remove("class");
                }
            }
        }
    }
}
