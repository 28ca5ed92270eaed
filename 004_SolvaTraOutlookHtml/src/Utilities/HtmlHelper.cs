/*
 * Static HtmlAgilityPack helpers for building documents, extracting normalized text, unwrapping
 * nodes and cutting out the region between two nodes. GetPartOfBody is the core: it re-parses the
 * owner document's HTML into a fresh copy and finds the boundary nodes again in that copy by
 * XPath. It then prunes the siblings above the top node and below the bottom node, level by level,
 * up to the children of body. The caller's document is never edited, so the same source can be cut
 * once per segment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using HtmlAgilityPack;

namespace SolvaTra.Outlook.Html.Utilities
{
    internal static class HtmlHelper
    {
        /// <summary>
        /// Returns null for a null sequence and also for an empty one, because the wrapper div is
        /// created only from the first node's document. The div is not attached anywhere and holds
        /// deep clones.
        /// </summary>
        public static HtmlNode GroupCopyOfNodes(IEnumerable<HtmlNode> nodes)
        {
            if (nodes != null)
            {
                HtmlNode parentNode = null;
                foreach (var node in nodes)
                {
                    if (parentNode == null)
                    {
                        parentNode = node.OwnerDocument.CreateElement("div");
                    }
                    parentNode.AppendChild(node.CloneNode(true));
                }
                return parentNode;
            }
            return null;
        }

        /// <summary>
        /// A null topNode keeps everything from the start and a null bottomNode keeps everything to
        /// the end. Both boundary nodes are removed too, so the result holds only the content
        /// strictly between them.
        /// </summary>
        public static HtmlDocument GetPartOfBody(HtmlNode topNode, HtmlNode bottomNode)
        {
            var nodeToCut = topNode ?? bottomNode;
            if (nodeToCut == null)
            {
                throw new ArgumentNullException("bottomNode", "topNode or bottomNode must not be null.");
            }
            // StreamPosition is the node's offset in the parsed source text, so this enforces
            // document order.
            if (topNode != null && bottomNode != null && topNode.StreamPosition > bottomNode.StreamPosition)
            {
                throw new InvalidOperationException("topNode must be before bottomNode");
            }
            // Re-parsing the same HTML gives an independent tree with the same shape, which is
            // what lets the XPath lookups below find the matching nodes.
            var messageDocument = CreateDocument(nodeToCut.OwnerDocument.DocumentNode.InnerHtml);
            if (topNode != null)
            {
                // If no node in the copy has this XPath, topNode becomes null and that side is
                // left uncut.
                topNode = SelectSingleNode(messageDocument, topNode.XPath);
            }
            if (bottomNode != null)
            {
                bottomNode = SelectSingleNode(messageDocument, bottomNode.XPath);
            }

            if (topNode != null)
            {
                RemoveAllNodesAbove(topNode);
            }
            if (bottomNode != null)
            {
                RemoveAllNodesBelow(bottomNode);
            }
            return messageDocument;
        }

        public static string GetCleanInnerText(this HtmlNode node)
        {
            var text = WebUtility.HtmlDecode(node.InnerText);
            if (text != null)
            {
                // Example: "  > Hi\n\n there " becomes " > Hi there ", then "> Hi there" after
                // Trim, then "Hi there" after TrimStart.
                text = Regex.Replace(text, @"\s+", " "); // remove duplicate whitespace and lines
                text = text.Trim().TrimStart('>', ' '); // Trim whitespace at both ends, then strip leading '>' quote markers.
            }
            return text;
        }

        /// <summary>
        /// Same as GetCleanInnerText, but line breaks and whitespace runs inside the text are kept.
        /// </summary>
        public static string GetCleanInnerTextWithLineBrakes(this HtmlNode node)
        {
            var text = WebUtility.HtmlDecode(node.InnerText);
            if (text != null)
            {
                text = text.Trim().TrimStart('>', ' '); // Trim whitespace at both ends, then strip leading '>' quote markers.
            }
            return text;
        }

        /// <summary>
        /// Unwraps each node by moving its children just before it and then removing it. The
        /// children are kept only if the node has non-empty clean text or contains an img;
        /// otherwise the node is dropped with everything in it.
        /// </summary>
        public static void RemoveNodesAndKeepContent(this IEnumerable<HtmlNode> nodes)
        {
            foreach (var node in nodes)
            {
                if (node.HasChildNodes)
                {
                    if (!string.IsNullOrEmpty(node.GetCleanInnerText()) || node.SelectNodes(".//img") != null)
                    {
                        // The children are copied into an array first because moving them changes
                        // ChildNodes during the loop.
                        foreach (var child in node.ChildNodes.ToArray())
                        {
                            child.Remove();
                            node.ParentNode.InsertBefore(child, node);
                        }
                    }
                }
                node.Remove();
            }
        }

        public static HtmlDocument CreateDocument(string html)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(html);
            return doc;
        }

        /// <summary>
        /// Linear scan of all descendants comparing XPath strings; returns null when nothing
        /// matches.
        /// </summary>
        private static HtmlNode SelectSingleNode(HtmlDocument document, string xPath)
        {
            // We can not use the document.DocumentNode.SelectSingleNode method because it is not supported in mono.

            return document.DocumentNode.Descendants().FirstOrDefault(node => node.XPath == xPath);
        }

        /// <summary>
        ///     Cut off upper part of document (based on current node).
        ///     Note, call this method with the node of the document
        ///     you've selected from a document different then this node's one.
        /// </summary>
        private static void RemoveAllNodesAbove(HtmlNode htmlNode, bool includingNode = true)
        {
            // At each level, every previous sibling is deleted, then the walk moves to the parent
            // and stops once the parent is body or missing. For example, for body/div[2]/p[3] it
            // removes p[1] and p[2] inside div[2], then div[1] under body, and leaves head
            // untouched.
            var current = htmlNode;
            while (current != null)
            {
                var node = current.PreviousSibling;
                while (node != null)
                {
                    node.Remove();
                    // PreviousSibling is read again after each removal, because removing a node
                    // relinks the one before it.
                    node = current.PreviousSibling;
                }
                if (current.ParentNode != null && !current.ParentNode.Name.Equals("body", StringComparison.OrdinalIgnoreCase))
                {
                    current = current.ParentNode;
                }
                else
                {
                    current = null;
                }
            }
            if (includingNode)
            {
                // The node itself goes last, since removing it first would break its parent links,
                // which the walk needs.
                htmlNode.Remove();
            }
        }

        /// <summary>
        ///     Cut off lower part of document (based on current node).
        ///     Note, call this method with the node of the document
        ///     you've selected from a document different then this node's one.
        /// </summary>
        private static void RemoveAllNodesBelow(HtmlNode htmlNode, bool includingNode = true)
        {
            // Mirror of RemoveAllNodesAbove: at each level up to the children of body, every
            // following sibling is deleted.
            var current = htmlNode;
            while (current != null)
            {
                var node = current.NextSibling;
                while (node != null)
                {
                    node.Remove();
                    // NextSibling is read again after each removal, because removal relinks the
                    // siblings.
                    node = current.NextSibling;
                }

                if (current.ParentNode != null && !current.ParentNode.Name.Equals("body", StringComparison.OrdinalIgnoreCase))
                {
                    current = current.ParentNode;
                }
                else
                {
                    current = null;
                }
            }
            if (includingNode)
            {
                htmlNode.Remove();
            }
        }
    }
}
