using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Html.Utilities;

namespace SolvaTra.Outlook.Html.HtmlParsing
{
    public static class NumbersAndBulletsConvertor
    {
        #region Public Methods

        /// <summary>
        /// Items are handled in document order, and the stack holds one "lN:levelM" name per open
        /// nesting level, with the innermost on top.
        /// </summary>
        public static void ConvertWordListToHtml(HtmlDocument html)
        {
            //<p class="MsoListParagraph" style="margin-left:36.0pt;text-indent:-18.0pt;mso-list:l0 level1 lfo1"><span dir="LTR"><span style="mso-list:Ignore">1.<span
            //style="font:7.0pt &quot;Times New Roman&quot;">&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp; </span></span></span><span dir="LTR">a</span></p>
            HtmlNodeCollection items = html.DocumentNode.SelectNodes(
                @"//p[@class='MsoListParagraph' and contains(@style,'mso-list:')]");

            if (items == null)
            {
                // No Word list paragraphs, so the document is left untouched.
                return;
            }

            // get the document style section
            HtmlNode stylesheetNode = html.DocumentNode.SelectSingleNode("//head/style");

            // Used for tracking the list levels we have currently open
            var currentListLevel = new Stack<string>();

            // remember the current parent node while we have started, so we do not have reference the whole tree when adding a item to an lis.
            HtmlNode currentParent = null; 

            // used to remember the element before where the list is to be inserted, so when a new level is discovered we have a reference point to resume the parent element from
            HtmlNode insertBeforeElement = null;
            
            foreach (HtmlNode item in items)
            {
                // find the element after where the new list is to be inserted
                HtmlNode parentNode = GetValidParent(item);
                // Only paragraphs directly under an element whose class contains "Section" are
                // converted; others keep their original markup.
                if (parentNode == null || item == null)
                {
                    continue;
                }

                // Get the list style of this list element from the style tag.
                string listId, listLevel, listStyleName;
                if (!TryGetListStyle(item, out listId, out listLevel, out listStyleName))
                {
                    // A paragraph without an "mso-list: lN levelM" style is skipped and stays
                    // where it is.
                    continue;
                }

                // Need to create a list if it is the first item in the list
                if (currentListLevel.Count == 0 || currentListLevel.Peek() != listStyleName)
                {
                    // Set to false only when returning to a level that is already open, where the
                    // existing list element is reused.
                    bool createList = true;
                    if (currentListLevel.Contains(listStyleName))
                    {
                        // a previous list style was found, so pop the levels back to the existing point.

                        while (currentListLevel.Peek() != listStyleName)
                        {
                            currentListLevel.Pop();
                            // Each popped level closes one nested list, so the parent walks up in
                            // step with the stack.
                            currentParent = currentParent.ParentNode;
                        }

                        createList = false;
                    }
                    else if (currentListLevel.Count > 0 && currentListLevel.Peek().StartsWith(listId + ":"))
                    {
                        // list already there, so push onto the level stack
                        currentListLevel.Push(listStyleName);
                    }
                    else
                    {
                        // no list with the same list id, so clear the current stack, as we're starting a new list

                        currentListLevel.Clear();
                        // A different list id starts a fresh top-level list, even if other lists
                        // are still open.
                        currentListLevel.Push(listStyleName);
                    }

                    if (createList)
                    {
                        // figure out whether the list should be an 'ol' or 'ul'
                        string listName = IsBulletList(stylesheetNode, listStyleName) ? "ul" : "ol";

                        // first list item
                        if (currentListLevel.Count == 1)
                        {
                            // A top-level list goes where the first item sat, and clearing the
                            // marker stops the next item from forking straight away.
                            currentParent = parentNode.InsertBefore(html.CreateElement(listName), item);
                            insertBeforeElement = null;
                        }
                        else
                        {
                            // existing list, so append another child list element under the current parent element
                            currentParent = currentParent.AppendChild(html.CreateElement(listName));
                        }
                    }
                }

                // Check recorded parent element matches the current item, because it may have moved around.
                if (insertBeforeElement != null && item != insertBeforeElement)
                {
                    // fork the list here.
                    currentParent = ForkToNewList(currentParent, parentNode, item);
                }

                // remember the element after the list item, so we can add further new lists after this item.
                insertBeforeElement = item.NextSibling;

                // Look for any intermediate nodes to move within the inner list, but which aren't list items (normally img with wide image options, but could be anything, such as empty lines)
                // need to look after item, because img elements may still lie within the list item p element.
                while (insertBeforeElement != null && 
                    insertBeforeElement.SelectNodes(".//img") == null && 
                    HtmlHelper.GetCleanInnerText(insertBeforeElement).IsNullOrEmpty())
                {
                    insertBeforeElement = insertBeforeElement.NextSibling;
                }

                // move the items element to the new list.
                MoveListItemToNewList(currentParent, item);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Rebuilds the open chain of lists in front of node, giving each ol a start value so
        /// numbering resumes after interrupting content. Example: an ol with 3 li and start="2"
        /// becomes a new ol with start="5".
        /// </summary>
        private static HtmlNode ForkToNewList(HtmlNode currentListElement, HtmlNode parentNode, HtmlNode node)
        {
            var elementStack = new Stack<Tuple<string, int>>();

            // iterate through the file to the top of the list, detecting the list details and sub list details to clone the list
            HtmlNode item = currentListElement;
            while (item != null && (item.Name == "ul" || item.Name == "ol"))
            {
                int listStartPosition = 0;

                if (item.Name == "ol")
                {
                    // record the list position of any ol elements
                    HtmlNodeCollection allChildren = item.ChildNodes;
                    if (allChildren != null)
                    {
                        // Counts only direct li children; nested lists and text nodes do not
                        // advance the number.
                        listStartPosition = allChildren.Count(htmlNode => htmlNode.Name.Equals("li"));

                        // get start attribute if it exists, it will determine where the list should start.
                        HtmlAttribute start = item.Attributes["start"];
                        int startValue = 1;
                        if (start != null && int.TryParse(start.Value, out startValue) == false)
                        {
                            // fallback
                            startValue = 1;
                        }

                        // Without a start attribute, startValue stays 1, so 3 items give start 4.
                        listStartPosition += startValue;
                    }
                }

                // Walking upward pushes the innermost list first, so the outermost list ends up on
                // top of the stack.
                elementStack.Push(Tuple.Create(item.Name, listStartPosition));
                item = item.ParentNode;
            }

            // introduce the stack of new elements in reverse order, starting at the top list item
            item = null;
            // The stack is enumerated outermost first, so each new list is appended inside the one
            // before it.
            foreach (Tuple<string, int> tuple in elementStack)
            {
                HtmlNode newElement = parentNode.OwnerDocument.CreateElement(tuple.Item1);
                // Bullet lists record 0 and get no start attribute.
                if (tuple.Item2 > 0)
                {
                    newElement.Attributes.Add("start", tuple.Item2.ToString(CultureInfo.InvariantCulture));
                }

                if (item == null)
                {
                    item = parentNode.InsertBefore(newElement, node);
                }
                else
                {
                    item = item.AppendChild(newElement);
                }
            }

            // remove the old list element if it is now empty after cloning.
            if (string.IsNullOrEmpty(currentListElement.InnerHtml))
            {
                // A list left with no content is dropped so no empty ul or ol remains.
                currentListElement.Remove();
            }

            // return the new current list element.
            currentListElement = item;

            return currentListElement;
        }

        private static bool IsBulletList(HtmlNode styleNode, string listStyleName)
        {
            // find a list which has a number format defined.
            string regex = string.Format(@"@list\s+{0}\s+\{{[^}}]*?(?:mso-level-number-format:(.*?);[^}}]*)?\}}", listStyleName);
            // Group 1 captures mso-level-number-format only if it appears inside this @list rule's
            // braces.
            Match match = Regex.Match(styleNode?.InnerHtml ?? string.Empty, regex);
            if (match.Success)
            {
                Group group = match.Groups[1];
                // A rule with no number format, or a non-bullet format, gives a numbered list.
                return group.Success && group.Value.Equals("bullet", StringComparison.OrdinalIgnoreCase);
            }

            // default to a bullet list.
            return true;
        }

        private static HtmlNode GetValidParent(HtmlNode node)
        {
            HtmlNode parent = node.ParentNode;
            // A paragraph is expected to have a parent; the root node is never matched by the
            // XPath.
            HtmlAttribute classAttribute = parent.Attributes["class"];
            if (classAttribute != null && classAttribute.Value.IndexOf("Section", StringComparison.OrdinalIgnoreCase) != -1)
            {
                return parent;
            }

            return null;
        }

        /// <summary>
        /// Retrieves the list style of the passed in node element. False if the node is not a valid list item.
        /// </summary>
        private static bool TryGetListStyle(HtmlNode node, out string listId, out string listLevel, out string listStyleName)
        {
            try
            {
                HtmlAttribute style = node.Attributes["style"];
                if (style != null && style.Value != null)
                {
                    // Example: "mso-list:l0 level1 lfo1" gives listId "l0", listLevel "level1" and
                    // listStyleName "l0:level1".
                    Match match = Regex.Match(style.Value, @"mso-list:\s*(?<ListId>l\d+)\s*(?<ListLevel>level\d+)\s*");
                    if (match.Success)
                    {
                        listId = match.Groups["ListId"].Value;
                        listLevel = match.Groups["ListLevel"].Value;
                        listStyleName = string.Format("{0}:{1}", listId, listLevel);
                        return true;
                    }
                }
            }
            catch
            {
            }

            // Every failure path, including a thrown exception, returns nulls and false.
            listId = null;
            listLevel = null;
            listStyleName = null;
            return false;
        }

        private static void MoveListItemToNewList(HtmlNode listElement, HtmlNode node)
        {
            // unlink the list item node from the document, and insert it into the list element
            // copying the list item is essential, as HtmlAgilityPack will force xmlns tags everywhere if the node is just moved.

            HtmlNode parent = node.ParentNode;

            // Takes out Word's own number or bullet text, because the new li supplies the marker.
            RemoveIgnoredPart(node);

            // Only the inner markup is copied, so the paragraph's own class and style are not
            // carried over.
            listElement.AppendChild(node.OwnerDocument.CreateElement("li")).InnerHtml = node.InnerHtml;
            parent.RemoveChild(node);
        }

        private static void RemoveIgnoredPart(HtmlNode node)
        {
            HtmlNode ignoreNode = node.SelectSingleNode(".//span[contains(@style, 'mso-list: Ignore') or contains(@style, 'mso-list:Ignore')]");
            if (ignoreNode != null)
            {
                // remove any parent nodes of the element which only contain the ignoreNode, as removing the ignoreNode will leave those nodes empty.
                string ignoreNodeText = HtmlHelper.GetCleanInnerText(ignoreNode);
                // Climbs while the parent inside the paragraph holds the same text, so wrappers left
                // empty are removed together with the marker; the paragraph itself is kept.
                while (ignoreNode.ParentNode != null && ignoreNode.ParentNode != node && HtmlHelper.GetCleanInnerText(ignoreNode.ParentNode) == ignoreNodeText)
                {
                    ignoreNode = ignoreNode.ParentNode;
                }

                ignoreNode.Remove();
            }
        }

        #endregion
    }
}
