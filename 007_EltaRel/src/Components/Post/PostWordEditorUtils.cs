/*
 * Works against the Word editor behind an Outlook inspector or inline response: it computes a
 * screen point near the caret, inserts an "@" sign and at-mention hyperlinks at the selection, and
 * finds or deletes those hyperlinks. Every COM object it reaches is wrapped in a ComReleaser
 * inside a using block, so it is released when the block exits. This covers the document, its
 * windows collection, the first window, its selection and ranges. Caret placement first asks Win32
 * GetCaretPos and only falls back to Word's own selection position data when that reports (0,0).
 * At-mention hyperlinks are recognised solely by a screen tip starting with "AtMention", so the
 * search and delete methods find only links whose inserting caller supplied such a tip.
 */
using System;
using System.Drawing;
using System.Reflection;
using SolvaTra.Common.Context;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Win32;
using SolvaTra.Outlook.Common.Interop;
using SolvaTra.Outlook.Common;
using SolvaTra.Common;

namespace EltaRel.Components.Post
{
	internal static class PostWordEditorUtils
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Returns a point offset from the caret. When GetCaretPos gives a non-zero point, the
        /// result is that point plus left+8 horizontally and plus height vertically; for example,
        /// caret (100,40) with left 20 and height 15 gives (128,55).
        /// </summary>
        public static Point GetInspectorCaretLocationWordEditor(IInspector inspector, int left, int height)
        {
            Point caretLocation;
            User32.GetCaretPos(out caretLocation);
            // A (0,0) caret position is treated as "no usable caret", and Word is asked for the
            // selection position instead.
            if (caretLocation.X == 0 && caretLocation.Y == 0)
            {
                using (var wordEditor = ComReleaser.Create((Office.Common.Interop.Word.IDocument)inspector.WordEditor))
                {
                    caretLocation = GetCaretLocationWordEditor(wordEditor.ComObject, left, height);
                }
            }
            else
            {
                caretLocation = new Point(caretLocation.X + left + 8, caretLocation.Y + height);
            }
            return caretLocation;
        }

        /// <summary>
        /// Same calculation as the inspector version, but for the inline response editor in the
        /// explorer. It throws NotSupportedException through ArgChecker before any work when the
        /// Outlook version is below 2013.
        /// </summary>
        public static Point GetExplorerInlineResponseCaretLocationWordEditor(IExplorer explorer, int left, int height)
        {
            // match to the code above
            ArgChecker.AssertIsTrue<NotSupportedException>(SolvaTraContext.Is2013OrAbove(), "Inline response support only from outlook 2013 and above");

            Point caretLocation;

            User32.GetCaretPos(out caretLocation);
            if (caretLocation.X == 0 && caretLocation.Y == 0)
            {
                // The explorer is read through dynamic, so ActiveInlineResponseWordEditor is bound
                // at run time rather than checked at compile time.
                var dynamicExplorer = (dynamic)explorer;
                using (var wordEditor = ComReleaser.Create((Office.Common.Interop.Word.IDocument)dynamicExplorer.ActiveInlineResponseWordEditor))
                {
                    caretLocation = GetCaretLocationWordEditor(wordEditor.ComObject, left, height);
                }
            }
            else
            {
                caretLocation = new Point(caretLocation.X + left + 8, caretLocation.Y + height);
            }
            return caretLocation;
        }

        /// <summary>
        /// Besides answering the question, this inserts the "@" itself when allowed. It widens a
        /// range copy of the selection one character back and looks at that preceding character;
        /// only when it is not a letter or digit does it insert "@" and return true. For example,
        /// "abc|" sees 'c' and returns false, while "hi |" sees a space and inserts.
        /// </summary>
        public static bool IsCharBeforeCarretAllowsAtMention(IInspector inspector)
        {
            using (var wordDocument = ComReleaser.Create((Office.Common.Interop.Word.IDocument)inspector.WordEditor))
            {
                using (var windows = ComReleaser.Create(wordDocument.ComObject.Windows)) //or ActiveWindow
                {
                    // Word collections are 1-based, so index 1 is the first window of the
                    // document.
                    using (var objWin = ComReleaser.Create(windows.ComObject[1]))
                    {
                        using (var objSel = ComReleaser.Create(objWin.ComObject.Selection))
                        {
                            using (var rng = ComReleaser.Create(objSel.ComObject.Range))
                            {
                                rng.ComObject.MoveStart(Office.Common.Interop.Word.WdUnits.wdCharacter, -1);//move the start one char back
                                string text = rng.ComObject.Text;
                                // An empty range text, such as at the very start of the document,
                                // is treated as a space, so typing "@" there is allowed.
                                if (!char.IsLetterOrDigit(string.IsNullOrEmpty(text) ? ' ' : text[0]))
                                {
                                    objSel.ComObject.InsertAfter("@"); //add the @ mention sign.
                                    int lastLocation = objSel.ComObject.End;
                                    // Collapses the selection to its end so the caret sits after
                                    // the new "@" instead of leaving it selected.
                                    objSel.ComObject.SetRange(lastLocation, lastLocation); //do not select the the @
                                    return true;
                                }
                                else
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Item1's Name becomes the visible link text, Item2 the link address and Item3 the screen
        /// tip; IsAtMentionHyperlink later relies on that tip starting with "AtMention".
        /// </summary>
        public static void InsertAtMentionInWordEditor(IInspector inspector, Tuple<AtMention, string, string, Guid> data, bool removeAtMentionChar)
        {
            using (var wordEditor = ComReleaser.Create(inspector.WordEditor as Office.Common.Interop.Word.IDocument))
            {
                using (var windows = ComReleaser.Create(wordEditor.ComObject.Windows)) //or ActiveWindow
                {
                    using (var objWin = ComReleaser.Create(windows.ComObject[1]))
                    {
                        using (var objSel = ComReleaser.Create(objWin.ComObject.Selection))
                        {
                            using (var links = ComReleaser.Create((Office.Common.Interop.Word.IHyperlinks)objSel.ComObject.Hyperlinks))
                            {
                                // Extending the selection one character back pulls the typed "@"
                                // into the anchor range, so the hyperlink replaces it rather than
                                // appearing after it.
                                if (removeAtMentionChar)
                                {
                                    objSel.ComObject.MoveStart(Office.Common.Interop.Word.WdUnits.wdCharacter, -1);
                                }
                                // Arguments follow Word's Hyperlinks.Add order: anchor, address,
                                // sub-address, screen tip, display text, target.
                                links.ComObject.Add(objSel.ComObject.Range, data.Item2, Type.Missing, data.Item3, data.Item1.Name, Type.Missing);
                                // A trailing space is added after the link, and the caret is then
                                // collapsed past it so further typing does not extend the link
                                // text.
                                objSel.ComObject.InsertAfter(" ");
                                int lastLocation = objSel.ComObject.End;
                                objSel.ComObject.SetRange(lastLocation, lastLocation); //do not select the mention text
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes every at-mention hyperlink in the inspector's document. Any failure, including
        /// an editor that is not a Word document, is logged as a warning and swallowed.
        /// </summary>
        public static void RemoveAtMentions(IInspector inspector)
        {
            try
            {
                using (ComReleaser<Office.Common.Interop.Word.IHyperlinks> hyperLinks = GetHyperlinksCollection(inspector))
                {
                    if (hyperLinks.HasComObject)
                    {
                        _log.DebugFormat("Delete at-mention hyperlinks... [Check: {0}]", hyperLinks.ComObject.Count);
                        // Iterates from Count down to 1 because deleting an item shifts the
                        // indices of the items after it; a forward loop would skip links.
                        for (int i = hyperLinks.ComObject.Count; i > 0; i--)
                        {
                            using (ComReleaser<Office.Common.Interop.Word.IHyperlink> hyperlink = ComReleaser.Create(hyperLinks.ComObject.Item(i)))
                            {
                                if (IsAtMentionHyperlink(hyperlink.ComObject))
                                {
                                    hyperlink.ComObject.Delete();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // unsupported formats do not have hyperlinks
                _log.Warn("Error in removing at-mentions from editor", ex);
            }
        }

        /// <summary>
        /// Returns true at the first at-mention hyperlink found. It returns false when there are
        /// none, when there is no inspector or Word editor, or when any COM call throws.
        /// </summary>
        public static bool HasAtMentions(IInspector inspector)
        {
            try
            {
                using (ComReleaser<Office.Common.Interop.Word.IHyperlinks> hyperLinks = GetHyperlinksCollection(inspector))
                {
                    if (hyperLinks.HasComObject)
                    {
                        for (int i = hyperLinks.ComObject.Count; i > 0; i--)
                        {
                            using (ComReleaser<Office.Common.Interop.Word.IHyperlink> hyperlink = ComReleaser.Create(hyperLinks.ComObject.Item(i)))
                            {
                                if (IsAtMentionHyperlink(hyperlink.ComObject))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // unsupported formats do not have hyperlinks
                _log.Warn("Error in checking at-mentions in editor", ex);
            }
            return false;
        }

        /// <summary>
        /// Reaches the Hyperlinks collection through the first window's Document rather than
        /// directly from wordEditor. The intermediate windows, window and document wrappers are
        /// released on return, while the returned releaser belongs to the caller. A null editor
        /// yields a releaser wrapping null, which callers test with HasComObject.
        /// </summary>
        internal static ComReleaser<Office.Common.Interop.Word.IHyperlinks> GetHyperlinksCollection(Office.Common.Interop.Word.IDocument wordEditor)
        {
            if (wordEditor != null)
            {
                using (var windows = ComReleaser.Create<Office.Common.Interop.Word.Windows>(wordEditor.Windows)) //or ActiveWindow
                {
                    using (var window = ComReleaser.Create<Office.Common.Interop.Word.Window>(windows.ComObject.Item(1)))
                    {
                        using (var document = ComReleaser.Create<Office.Common.Interop.Word.IDocument>(window.ComObject.Document))
                        {
                            return ComReleaser.Create<Office.Common.Interop.Word.IHyperlinks>(document.ComObject.Hyperlinks);
                        }
                    }
                }
            }
            return new ComReleaser<Office.Common.Interop.Word.IHyperlinks>(null);
        }

        /// <summary>
        /// The "as" cast gives null for an editor that is not a Word document, which then flows
        /// into the empty-releaser path. The editor wrapper is released once the collection has
        /// been obtained.
        /// </summary>
        private static ComReleaser<Office.Common.Interop.Word.IHyperlinks> GetHyperlinksCollection(IInspector inspector)
        {
            if (inspector != null)
            {
                using (var wordEditor = ComReleaser.Create(inspector.WordEditor as Office.Common.Interop.Word.IDocument))
                {
                    return GetHyperlinksCollection(wordEditor.ComObject);
                }
            }
            return new ComReleaser<Office.Common.Interop.Word.IHyperlinks>(null);
        }

        private static bool IsAtMentionHyperlink(Office.Common.Interop.Word.IHyperlink hyperlink)
        {
            // Compares case-insensitively and only by prefix, so any screen tip beginning with
            // "AtMention" counts as an at-mention.
            return hyperlink != null && hyperlink.ScreenTip.StartsWith("AtMention", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Reads the selection's horizontal and vertical position relative to the text boundary,
        /// scales both by 1.34, and adds the given offsets. It then subtracts the scrolled
        /// distance, estimated as VerticalPercentScrolled percent of the window's UsableHeight. For
        /// example, x 72 and y 36 with left 20, height 15, 10% scrolled and UsableHeight 200 give
        /// scrolled 20, x = 96+20+10 = 126 and y = 48+15+25-20 = 68.
        /// </summary>
        private static Point GetCaretLocationWordEditor(Office.Common.Interop.Word.IDocument wordEditor, int left, int height)
        {
            Point caretLocation;
            using (var windows = ComReleaser.Create(wordEditor.Windows)) //or ActiveWindow
            {
                using (var objWin = ComReleaser.Create(windows.ComObject[1]))
                {
                    using (var objSel = ComReleaser.Create(objWin.ComObject.Selection))
                    {
                        var xPos = (float)objSel.ComObject[Office.Common.Interop.Word.WdInformation.wdHorizontalPositionRelativeToTextBoundary]; //in 1/72 unit
                        var yPos = (float)objSel.ComObject[Office.Common.Interop.Word.WdInformation.wdVerticalPositionRelativeToTextBoundary]; //in 1/72 unit

                        var scrolledsoFar = (int)(objWin.ComObject.VerticalPercentScrolled * objWin.ComObject.UsableHeight / 100.0);
                        caretLocation = new Point((int)(xPos * 1.34) + left + 10, (int)(yPos * 1.34) + height + 25 - scrolledsoFar); //Multiply by 1.34 to convert 1/72 unit to 1/96 (pixel)
                    }
                }
            }
            return caretLocation;
        }
    }
}
