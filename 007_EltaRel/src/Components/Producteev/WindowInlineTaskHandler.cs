/*
 * Inserts task hyperlinks into an Outlook mail editor (an inspector window or an explorer inline
 * response) and turns them into real tasks when the mail is sent. The popup or the create-task
 * form asks for text and a project, and the text goes into the Word editor as a hyperlink whose
 * screen tip carries a generated id. The item's BillingInformation is set to a marker so a later
 * handler on the same item knows to subscribe to BeforeSend. At send time the HTML body is parsed,
 * each marked link becomes a task on the server, and the links are rewritten to point at the
 * created tasks. Send can be cancelled when creation fails.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using CommonUI;
using HtmlAgilityPack;
using SolvaTra.Common;
using SolvaTra.Common.Context;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects.Producteev;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Utilities.Collections;
using SolvaTra.Common.Win32;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Interop;
using SolvaTra.Outlook.Common.Strings;
using SolvaTra.Providers.Producteev;
using EltaRel.Components.Post;
using EltaRel.UI.Producteev;

namespace EltaRel.Components.Producteev
{
    /// <summary>
    /// Handles inspector inline task workflow
    /// </summary>
    internal sealed class WindowInlineTaskHandler : IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IntPtr _windowHandle;
        /// <summary>
        /// Holds either an inspector or an explorer; _isInspector decides which members are read
        /// from it in GetEditorHandle, GetCurrentItem and GetWordEditor.
        /// </summary>
        private readonly dynamic/*IInspector|IExplorer*/ _outlookWindow;
        private readonly bool _isInspector;

        /// <summary>
        /// Screen-tip prefix that marks a link as an inline task; the full tip is this prefix, a
        /// dash and a 32-character hex id.
        /// </summary>
        private const string InlineTaskScreenTipPrefix = "ProducteevInlineTask";
        /// <summary>
        /// Marker written to the mail item's BillingInformation, which stays on the item between
        /// handlers, so IsInlineTasksUsed can tell that inline tasks were inserted.
        /// </summary>
        private const string ItemWithInlineTasksBillingInfo = "InlineTasks";
        /// <summary>
        /// Selects every anchor whose title begins with the format argument; the screen tip Word
        /// sets ends up as the anchor's title in the HTML body.
        /// </summary>
        private const string InlineTaskHyperlinkXPath = "//a[@title and starts-with(@title, '{0}')]";

        /// <summary>
        /// Non-null only while the item is tagged and BeforeSend is subscribed; Dispose
        /// unsubscribes and releases it.
        /// </summary>
        private ComReleaser<IMailItem> _mailItem;

        public WindowInlineTaskHandler(IntPtr windowHandle, IExplorer explorer)
            : this(windowHandle, explorer, false)
        { }

        public WindowInlineTaskHandler(IntPtr windowHandle, IInspector inspector)
            : this(windowHandle, inspector, true)
        { }

        private WindowInlineTaskHandler(IntPtr windowHandle, dynamic/*IInspector|IExplorer*/ outlookWindow, bool isInspector)
        {
            ArgChecker.AssertArgNotNull(windowHandle, "windowHandle");
            ArgChecker.AssertArgNotNull(outlookWindow, "inspector");

            _windowHandle = windowHandle;
            _outlookWindow = outlookWindow;
            _isInspector = isInspector;

            // The item is read once here; if it is untagged it is released right away, and
            // OnCreateInlineTask gets it again when the first task is inserted.
            _mailItem = GetCurrentItem();

            // An item that already has the marker, such as a reopened draft with inline tasks,
            // needs the send handler now, because no new insert will come to subscribe it.
            if (IsInlineTasksUsed(_mailItem.ComObject))
            {
                _log.InfoFormat("Registering to mail item BeforeSend event");

                _mailItem.ComObject.BeforeSend += OnItemSend;
            }
            else
            {
                _mailItem.SafeDispose(false);
                _mailItem = null;
            }
        }

        #region IDisposable Implementation

        /// <summary>
        /// Unsubscribes before the COM wrapper is released; when the item was never tagged
        /// _mailItem is null and there is nothing to undo.
        /// </summary>
        public void Dispose()
        {
            _log.InfoFormat("Dispose inline task handler for inspector 0x{0:x}...", _windowHandle);

            if (_mailItem != null)
            {
                _mailItem.ComObject.BeforeSend -= OnItemSend;
                _mailItem.SafeDispose(false);
                _mailItem = null;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Entry point for the inline task command. A plain-text body or no connectivity stops
        /// early. With a last-used project whose provider is found, the quick popup is shown;
        /// otherwise the full form opens with no text. Exceptions are logged, not thrown.
        /// </summary>
        public void ShowInlineTaskPopup()
        {
            _log.InfoFormat("Show inline task popup for outlook window [inspector {0}] 0x{1:x}", _isInspector, _windowHandle);

            if (ValidateBodyFormat())
            {
                var parentWindow = new WindowWrapper(_windowHandle);

                if (OutlookContext.Context.ProducteevManager.CheckConnectivity(parentWindow))
                {
                    try
                    {
                        // The popup needs a preset project, so the last-used project from the
                        // global cache decides between the popup and the form.
                        ProducteevProject lastUsedProject = OutlookContext.Context.GlobalCache.LastUsedProject;
                        if (lastUsedProject != null)
                        {
                            ProducteevProvider provider = OutlookContext.Context.ProducteevManager.GetProviderById(lastUsedProject.NetworkId);
                            if (provider != null)
                            {
                                ShowInlineTaskPopupInner(provider, lastUsedProject);
                            }
                            else
                            {
                                _log.InfoFormat("Could not find last used project provider [project: {0}] [network id: {1}], displaying create task form instead",
                                    lastUsedProject.Name, lastUsedProject.NetworkId);

                                OpenCreateTaskForm(null);
                            }
                        }
                        else
                        {
                            _log.InfoFormat("Missing last used project, displaying create task form instead");

                            OpenCreateTaskForm(null);
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.Error("Failed to show popup for creating inline task",
                            ex);
                    }
                }
                else
                {
                    _log.Info("Create inline task canceled, no connectivity.");
                }
            }
            else
            {
                _log.Info("Invalid mail body format, not showing inline task");
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Places the popup at the caret inside the Word editor window. The width is stretched so
        /// the popup reaches near the editor's right edge: with an 800-pixel-wide editor at 100%
        /// scale and the caret at X 300, maxWidth is 776 and the candidate width is 476, so a
        /// 400-pixel popup becomes 476 wide; it never shrinks below its own width.
        /// </summary>
        private void ShowInlineTaskPopupInner(ProducteevProvider provider, ProducteevProject project)
        {
            IntPtr wordEditorWindow = GetEditorHandle();
            var parentWindow = new WindowWrapper(wordEditorWindow);

            Rect rect;
            User32.GetWindowRect(wordEditorWindow, out rect);

            // The popup's first callback opens the full form with the typed text, and the second
            // inserts the task directly with the chosen project.
            CreateTaskPopup popup = new CreateTaskPopup(
                _windowHandle,
                provider,
                project,
                text => OpenCreateTaskForm(text),
                (text, selectedProject) => OnCreateInlineTask(text, selectedProject));

            Point location = GetCaretLocationWordEditor();

            int maxWidth = (rect.Right - rect.Left) - HiDpiUtils.ScaleValue(24);
            popup.Width = Math.Max(popup.Width, maxWidth - location.X);

            popup.ShowPopup(parentWindow, location.X, location.Y);
        }

        /// <summary>
        /// Shows the form in insert mode: CreateTask false keeps it from creating the task itself,
        /// and the accept button reads as insert. On OK the edited text and chosen project are
        /// inserted as a link; on any other result nothing happens.
        /// </summary>
        private void OpenCreateTaskForm(string text)
        {
            using (CreateTaskForm createTaskForm = new CreateTaskForm(null))
            {
                createTaskForm.CreateTask = false;
                createTaskForm.AcceptButtonText = GStrings.G_Insert;
                createTaskForm.TaskText = text;

                var wrapper = new WindowWrapper(_windowHandle);
                if (createTaskForm.ShowDialog(wrapper) == System.Windows.Forms.DialogResult.OK)
                {
                    ProducteevProject project = createTaskForm.Project;
                    text = createTaskForm.TaskText;

                    OnCreateInlineTask(text, project);
                }
            }
        }

        /// <summary>
        /// Makes sure the item is tagged and subscribed before the link goes in, so the link is
        /// handled at send time even when the handler started untagged. Failures are logged with
        /// the text and project name and not rethrown.
        /// </summary>
        private void OnCreateInlineTask(string text, ProducteevProject project)
        {
            try
            {
                // Editor was switched
                if (_mailItem == null)
                {
                    _mailItem = GetCurrentItem();

                    _log.InfoFormat("Registering to mail item BeforeSend event [is tagged: {0}]",
                        IsInlineTasksUsed(_mailItem.ComObject));

                    // Stores the marker on the item so handlers created later for this item also
                    // subscribe to BeforeSend.
                    _mailItem.ComObject.BillingInformation = ItemWithInlineTasksBillingInfo; // save state
                    _mailItem.ComObject.BeforeSend += OnItemSend;
                }

                InsertInlineTaskInWordEditor(text, project);
            }
            catch (Exception ex)
            {
                _log.ErrorFormatEx(
                    "Failed to insert inline task hyperlink to inspector 0x{0:x} [text: {1}] [project: {2}]",
                    ex,
                    _windowHandle, text, project.Name);
            }
        }

        /// <summary>
        /// Replaces the current selection with the task text, turns that range into a hyperlink
        /// whose address holds the network and project ids and whose screen tip holds a fresh id,
        /// then adds a space and collapses the selection after it, so text typed next falls outside
        /// the link. Every COM object taken along the way is released by its using block.
        /// </summary>
        private void InsertInlineTaskInWordEditor(string text, ProducteevProject project)
        {
            using (ComReleaser<Office.Common.Interop.Word.IDocument> wordEditor = GetWordEditor())
            using (ComReleaser<Office.Common.Interop.Word.Windows> windows = ComReleaser.Create(wordEditor.ComObject.Windows))
            {
                // Word collections are 1-based, so index 1 is the document's first window.
                object windowIndex = 1;
                using (ComReleaser<Office.Common.Interop.Word.Window> activeWindow = ComReleaser.Create<Office.Common.Interop.Word.Window>(windows.ComObject.Item(ref windowIndex)))
                using (ComReleaser<Office.Common.Interop.Word.ISelection> selection = ComReleaser.Create(activeWindow.ComObject.Selection))
                using (ComReleaser<Office.Common.Interop.Word.IHyperlinks> hyperlinks = ComReleaser.Create(selection.ComObject.Hyperlinks))
                {
                    Tuple<string, string> taskInfo = EncodeTaskMetadataToHyperlink(project);

                    selection.ComObject.Text = text;

                    // Only address and screen tip are given; Type.Missing leaves the sub-address,
                    // display text and target at Word's defaults, so the link shows the selected
                    // text.
                    object address = taskInfo.Item1;
                    object subAddress = Type.Missing;
                    object screenTip = taskInfo.Item2;
                    object textToDisplay = Type.Missing;
                    object target = Type.Missing;
                    using (ComReleaser.Create<Office.Common.Interop.Word.IHyperlink>(hyperlinks.ComObject.Add(selection.ComObject.Range,
                        ref address,
                        ref subAddress,
                        ref screenTip, ref textToDisplay, ref target)))
                    {
                        selection.ComObject.InsertAfter(" ");

                        // Collapsing the range to its end leaves the caret after the inserted
                        // space rather than keeping the link and space selected.
                        int end = selection.ComObject.End;
                        selection.ComObject.SetRange(end, end);
                    }
                }
            }
        }

        /// <summary>
        /// BeforeSend handler. Task creation runs only when the Word editor has at least one link
        /// whose screen tip carries the prefix; otherwise send goes ahead untouched. Unless send is
        /// cancelled, the marker is cleared so the sent item is no longer treated as having pending
        /// inline tasks.
        /// </summary>
        private void OnItemSend(ref bool cancel)
        {
            _log.Info("Item send with inline tasks, search for hyperlinks");

            using (ComReleaser<Office.Common.Interop.Word.IDocument> wordEditor = GetWordEditor())
            using (ComReleaser<Office.Common.Interop.Word.IHyperlinks> hyperlinks = PostWordEditorUtils.GetHyperlinksCollection(wordEditor.ComObject))
            {
                // Detect if we have any producteev hyperlinks
                if (hyperlinks.HasComObject &&
                    hyperlinks.ComObject.Count > 0
                    && ContainsInlineTaskHyperlink(hyperlinks))
                {
                    // CreateTasks returns true when the user chose to stop sending; that value is
                    // passed back to Outlook through cancel.
                    cancel = CreateTasks(_mailItem.ComObject);
                }
                else
                {
                    _log.InfoFormat("Hyperlinks not found. [HasComObject {0}] [Count {1}]", hyperlinks.HasComObject,
                        hyperlinks.HasComObject ? hyperlinks.ComObject.Count : 0);
                }
            }

            if (!cancel)
            {
                _log.InfoFormat("Clearing mail item billing info");

                _mailItem.ComObject.BillingInformation = null; // Remove identifier
            }
        }

        /// <summary>
        /// Creates the tasks behind a cancellable wait form and then rewrites HTMLBody. If the wait
        /// form returns a non-null result, or any task was not created, the user is asked whether
        /// to continue, and answering no cancels the send. Two bodies are prepared because the
        /// choice comes only after creation: one keeps uncreated links marked for a later try, the
        /// other strips their marker.
        /// </summary>
        private static bool CreateTasks(IMailItem mailItem)
        {
            bool cancelItemSend = false;
            string body = mailItem.HTMLBody;

            // Set inside the wait-form lambda; it stays false if the lambda does not reach the
            // create step.
            bool allCreated = false;
            var operationHandle = new OperationHandle();

            // create HTML for each handled case
            HtmlDocument cancelHtml = null;
            HtmlDocument continueHtml = null;

            // Parse mail, and create inline tasks
            if (WaitFormHandler.RunWithCancelableWaitForm(
                OStrings.O_Producteev_InlineTasks_WaitFormMessage,
                () =>
                {
                    // The parse step may give new ids to pasted duplicate links, so the rewrite
                    // works on the returned body and not on the original one.
                    List<InlineTaskInfo> tasks;
                    body = ParseHyperlinksToInlineTasks(body, out tasks);
                    allCreated = ExecuteInlineTasksCreate(tasks, operationHandle);

                    // The body for a cancelled send is only needed when some task failed; with all
                    // tasks created, both choices lead to the same rewritten links.
                    if (!allCreated)
                    {
                        cancelHtml = ReplaceInlineTasksHyperlinks(body, tasks, true);
                    }

                    continueHtml = ReplaceInlineTasksHyperlinks(body, tasks, false);
                },
                operationHandle) != null || !allCreated)
            {
                // ShowQuestionYesNo returning true means continue, so only a no answer cancels the
                // send.
                cancelItemSend = !MessageBox.ShowQuestionYesNo(OStrings.O_Producteev_InlineTasks_Error_ContinueQuestion);
            }

            // Chooses the body that matches the user's decision; if that body was not produced,
            // HTMLBody is left as it was and an error is logged.
            if (cancelItemSend && cancelHtml != null)
            {
                mailItem.HTMLBody = cancelHtml.DocumentNode.OuterHtml;
            }
            else if (!cancelItemSend && continueHtml != null)
            {
                mailItem.HTMLBody = continueHtml.DocumentNode.OuterHtml;
            }
            else
            {
                _log.Error("Missing mail's html body to update, check for exceptions");
            }

            return cancelItemSend;
        }

        /// <summary>
        /// Rewrites the marked anchors in a fresh parse of the body. A created task's link gets the
        /// task's URL, the server's title as its text, and loses its title so it is no longer an
        /// inline-task link. An uncreated task's link loses its title only when send continues;
        /// when send is cancelled it keeps the title for a retry. Links with no matching task stay
        /// as they are. Any exception gives null.
        /// </summary>
        private static HtmlDocument ReplaceInlineTasksHyperlinks(string htmlBody, IEnumerable<InlineTaskInfo> tasks, bool itemSendCanceled)
        {
            HtmlDocument html = null;

            try
            {
                html = new HtmlDocument();
                html.LoadHtml(htmlBody);
                HtmlNodeCollection links = html.DocumentNode.SelectNodes(string.Format(InlineTaskHyperlinkXPath, InlineTaskScreenTipPrefix));
                foreach (HtmlNode link in links)
                {
                    // Removes the prefix and its dash, leaving the id; for a tip of the prefix, a
                    // dash and 32 hex characters, that is the 32 characters.
                    string hyperlinkId = link.Attributes["title"].Value.Remove(0, InlineTaskScreenTipPrefix.Length + 1);

                    InlineTaskInfo taskInfo = tasks.FirstOrDefault(inlineTask => inlineTask.HyperlinkId == hyperlinkId);
                    if (taskInfo != null)
                    {
                        if (taskInfo.IsCreated)
                        {
                            link.Attributes["href"].Value = taskInfo.TaskUrl;

                            link.InnerHtml = taskInfo.Text; // override user text to create consistency 

                            link.Attributes.Remove("title"); // remove inline task styles
                        }
                        else if (!taskInfo.IsCreated && !itemSendCanceled)
                        {
                            link.Attributes.Remove("title"); // remove inline task styles
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.ErrorFormatEx("Failed to replace inline tasks hyperlinks [itemSendCanceled {0}]", ex,
                    itemSendCanceled);

                html = null;
            }

            return html;
        }

        /// <summary>
        /// Creates one server task per entry, one at a time. A missing provider or a failed call
        /// marks the result false but the loop moves on; a cancel on the handle stops the loop and
        /// also returns false. A successful task gets its URL and the title returned by the server.
        /// </summary>
        private static bool ExecuteInlineTasksCreate(List<InlineTaskInfo> tasks, OperationHandle opHandle)
        {
            bool allCreated = true;
            foreach (InlineTaskInfo task in tasks.AsSafe())
            {
                if (opHandle.IsCanceled)
                {
                    _log.Info("Stopped inline task creation, user canceled.");
                    allCreated = false;
                    break;
                }

                // Each task gets an equal share of the progress range, 1/Count; with four tasks
                // each share is 0.25, and ReportProgress(1f) fills that share once the task is
                // done.
                using (var odc = new ODC("CreateInlineTask", task.Text, 0))
                using (opHandle.StartProgressSubRange(1f / tasks.Count))
                {
                    ProducteevProvider provider = OutlookContext.Context.ProducteevManager.GetProviderById(task.NetworkId);
                    if (provider != null)
                    {
                        try
                        {
                            JsonObject jsonTask = provider.TaskService.CreateTaskSync(task.ProjectId, task.Text, opHandle);
                            task.IsCreated = true;
                            task.TaskUrl = jsonTask["task"].GetString("url");
                            // The server title replaces the typed text so the rewritten link
                            // matches the created task.
                            task.Text = jsonTask["task"].GetString("title"); // update title from server

                            odc.Successful = true;

                            _log.InfoFormat("Created inline task successfully [{0}] [project id {1}] [network {2}]",
                                task.Text, task.ProjectId, provider);
                        }
                        catch (Exception ex)
                        {
                            _log.ErrorFormatEx(
                                "Failed creating inline task [{0}] [project id {1}] [network {2}]", ex,
                                task.Text, task.ProjectId, provider);

                            allCreated = false;
                        }
                    }
                    else
                    {
                        _log.InfoFormat("Failed creating inline task, could not find provider [{0}] [project id {1}] [network {2}]",
                            task.Text, task.ProjectId, task.NetworkId);

                        allCreated = false;
                    }

                    opHandle.ReportProgress(1f);
                }
            }

            return allCreated;
        }

        /// <summary>
        /// Turns each marked anchor into an InlineTaskInfo and returns the body HTML, which changes
        /// when a duplicate id is found. Anchors that fail to decode are skipped. Returns null when
        /// parsing fails or no task was found, and tasks may then be null or empty.
        /// </summary>
        private static string ParseHyperlinksToInlineTasks(string htmlBody, out List<InlineTaskInfo> tasks)
        {
            HtmlDocument html = null;
            tasks = null;

            try
            {
                html = new HtmlDocument();
                html.LoadHtml(htmlBody);
                HtmlNodeCollection links = html.DocumentNode.SelectNodes(string.Format(InlineTaskHyperlinkXPath, InlineTaskScreenTipPrefix));
                if (links.Count > 0)
                {
                    tasks = new List<InlineTaskInfo>(links.Count);
                    var keyEqualityComparer = new KeyEqualityComparer<InlineTaskInfo>(taskInfo => taskInfo.HyperlinkId);

                    foreach (HtmlNode link in links)
                    {
                        InlineTaskInfo taskInfo = DecodeTaskFromHyperlink(link);
                        if (taskInfo != null)
                        {
                            // A link copied and pasted inside the mail carries the same id as its
                            // source. Giving the copy a new id in both the HTML and its
                            // InlineTaskInfo keeps one task per link, so the rewrite step can
                            // match each link to its own task.
                            if (tasks.Contains(taskInfo, keyEqualityComparer))
                            {
                                _log.Info("Generating new id for task (detected copy/paste hyperlink)");

                                string id;
                                link.Attributes["title"].Value = EncodeTaskId(out id);
                                taskInfo.HyperlinkId = id;
                            }

                            tasks.Add(taskInfo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Warn("Failed to decode hyperlink", ex);
            }

            // An empty result means no task to create, so callers get null instead of HTML.
            if (html == null || !tasks.AsSafe().Any())
            {
                return null;
            }

            return html.DocumentNode.OuterHtml;
        }

        /// <summary>
        /// True only when BillingInformation matches the marker, ignoring case; a null or empty
        /// value, or any other text, counts as untagged.
        /// </summary>
        private static bool IsInlineTasksUsed(IMailItem mailItem)
        {
            string billingInfo = mailItem.BillingInformation;
            bool isTagged = !billingInfo.IsNullOrEmpty()
                           && billingInfo.Equals(ItemWithInlineTasksBillingInfo, StringComparison.OrdinalIgnoreCase);

            return isTagged;
        }

        /// <summary>
        /// Item1 is the link address, which carries the network id in the path and the project id
        /// in the p query value that DecodeTaskFromHyperlink reads back; Item2 is the screen tip
        /// with a new id.
        /// </summary>
        private static Tuple<string, string> EncodeTaskMetadataToHyperlink(ProducteevProject project)
        {
            string hyperlinkId;

            return Tuple.Create(
                        "https://www.producteev.com/workspace/n/" + project.NetworkId + "?p=" + project.Id,
                        EncodeTaskId(out hyperlinkId));
        }

        /// <summary>
        /// The N format gives 32 hex digits with no dashes, so the tip contains exactly one dash
        /// and GetHyperlinkId's split gives two parts.
        /// </summary>
        private static string EncodeTaskId(out string id)
        {
            id = Guid.NewGuid().ToString("N");
            return InlineTaskScreenTipPrefix + "-" + id;
        }

        /// <summary>
        /// Scans the Word hyperlinks and stops at the first whose screen tip starts with the
        /// prefix; each hyperlink reference is released as the loop goes. Returns false when the
        /// wrapper holds no collection.
        /// </summary>
        private static bool ContainsInlineTaskHyperlink(ComReleaser<Office.Common.Interop.Word.IHyperlinks> links)
        {
            bool eligable = false;
            if (links.HasComObject)
            {
                foreach (Office.Common.Interop.Word.IHyperlink safeHyperlinkRef in links.ComObject)
                {
                    using (ComReleaser.Create(safeHyperlinkRef))
                    {
                        string screenTip = safeHyperlinkRef.ScreenTip;
                        eligable = !screenTip.IsNullOrEmpty() && screenTip.StartsWith(InlineTaskScreenTipPrefix);

                        if (eligable)
                        {
                            break;
                        }
                    }
                }
            }

            return eligable;
        }

        /// <summary>
        /// Builds an InlineTaskInfo only when the anchor has a valid id and its address ends in a
        /// segment shaped as network id, then the p query, then project id, both exactly 24
        /// characters long. For a last segment of 24 characters, "?p=" and 24 characters, the split
        /// gives the two ids; any other shape returns null.
        /// </summary>
        private static InlineTaskInfo DecodeTaskFromHyperlink(HtmlNode link)
        {
            InlineTaskInfo task = null;

            // Get the attribute title value
            string hyperlinkId = GetHyperlinkId(link);
            if (hyperlinkId != null)
            {
                // Get both network and project identifiers from the hyperlink url
                string[] parts = link.Attributes["href"].Value.Split('/');
                if (parts.Any())
                {
                    string[] ids = parts.Last().Split(new[] { "?p=" }, StringSplitOptions.RemoveEmptyEntries);
                    if (ids.Length == 2 && ids[0].Length == 24 && ids[1].Length == 24)
                    {
                        task = new InlineTaskInfo
                        {
                            Text = CommonUtils.DecodeHtml(link.InnerText),
                            NetworkId = ids[0],
                            ProjectId = ids[1],
                            HyperlinkId = hyperlinkId
                        };
                    }
                }
            }

            return task;
        }

        /// <summary>
        /// Returns the part after the dash in the title, matching the prefix without regard to
        /// case; a title with no dash or more than one dash yields null.
        /// </summary>
        private static string GetHyperlinkId(HtmlNode link)
        {
            string id = null;
            HtmlAttribute attribute = link.Attributes["title"];
            if (attribute != null && !attribute.Value.IsNullOrEmpty() &&
                attribute.Value.StartsWith(InlineTaskScreenTipPrefix, StringComparison.OrdinalIgnoreCase))
            {
                string[] parts = attribute.Value.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 2)
                {
                    id = parts[1];
                }
            }

            return id;
        }

        /// <summary>
        /// Validates mail item body format before allowing inline task
        /// Plain text body is not supported.
        /// </summary>
        /// <returns>True if validation passes, false otherwise.</returns>
        private bool ValidateBodyFormat()
        {
            // Reads the current item afresh, so the check sees the body format of whatever item
            // the window shows at the time of the command.
            bool validationPassed = true;

            using (ComReleaser<IMailItem> currentItem = GetCurrentItem())
            {
                if (currentItem.ComObject.BodyFormat == OlBodyFormat.olFormatPlain)
                {
                    MessageBox.ShowWarningOk(OStrings.O_Producteev_InlineTasks_PlainTextNotSupported);
                    validationPassed = false;
                }
            }

            return validationPassed;
        }

        /// <summary>
        /// An inspector has its own editor window, while in the explorer the editor belongs to the
        /// inline response in the reading pane; the handle is used for the popup's parent and its
        /// bounds.
        /// </summary>
        private IntPtr GetEditorHandle()
        {
            return _isInspector
                ? OutlookWin32Helper.GetInspectorEditorHandle(this._windowHandle)
                : OutlookWin32Helper.GetExplorerInlineResponseEditorHandle(this._windowHandle);
        }

        /// <summary>
        /// The caller owns the returned wrapper and must dispose it; in the explorer the item is
        /// the active inline response.
        /// </summary>
        private ComReleaser<IMailItem> GetCurrentItem()
        {
            return _isInspector 
                ? ComReleaser.Create((IMailItem)((IInspector)this._outlookWindow).CurrentItem)
                : ComReleaser.Create((IMailItem)this._outlookWindow.ActiveInlineResponse);
        }

        /// <summary>
        /// Same ownership rule as GetCurrentItem; the document returned is the editor of the item
        /// GetCurrentItem would return.
        /// </summary>
        private ComReleaser<Office.Common.Interop.Word.IDocument> GetWordEditor()
        {
            return _isInspector
                ? ComReleaser.Create((Office.Common.Interop.Word.IDocument)((IInspector)this._outlookWindow).WordEditor)
                : ComReleaser.Create((Office.Common.Interop.Word.IDocument)this._outlookWindow.ActiveInlineResponseWordEditor);
        }

        /// <summary>
        /// Picks the caret lookup by casting the window rather than by _isInspector; both helpers
        /// get zero offsets.
        /// </summary>
        private Point GetCaretLocationWordEditor()
        {
            var inspector = _outlookWindow as IInspector;
            return inspector != null
                       ? PostWordEditorUtils.GetInspectorCaretLocationWordEditor(inspector, 0, 0)
                       : PostWordEditorUtils.GetExplorerInlineResponseCaretLocationWordEditor(_outlookWindow as IExplorer, 0, 0);
        }

        #endregion
    }
}
