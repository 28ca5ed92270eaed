/*
 * Exports pending Outlook tasks and flagged mails into a Producteev project. ExportTasks first
 * walks the Tasks navigation groups on MAPI under a cancelable wait form, collecting per folder
 * the entry ids of items not yet complete. It then opens ExportTasksForm over a new
 * ExportDataContext. When the form raises ExportClicked, the export runs on a stand-alone MAPI
 * helper: each selected item is reopened by entry id and sent as a task, or, for mails, as a task
 * plus an uploaded .msg file attached through a note. Per-list counters and nested progress ranges
 * are updated throughout, and Dispose cancels a running export.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using CommonUI;
using SolvaTra.Common;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects.Producteev;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Interop;
using SolvaTra.Outlook.Common.Mapi;
using SolvaTra.Outlook.Common.Strings;
using SolvaTra.Providers.Producteev;
using EltaRel.UI.Producteev.Export;
using SolvatraRedLib;

namespace EltaRel.Components.Producteev.Export
{
    internal sealed class TasksExportHandler : IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The code treats this date, read from a task or mail item, as meaning no date; a due date
        /// equal to it is sent as null.
        /// </summary>
        private static readonly DateTime _noneDate = new DateTime(4501, 1, 1);

        private ExportTasksForm _exportTasksForm;
        private ExportDataContext _exportDataContext;

        public void ExportTasks()
        {
            // Only one form exists at a time; a second call while it is open just brings it to the
            // front.
            if (_exportTasksForm == null)
            {
                var operation = new OperationHandle();
                TaskListsGroup[] folderGroups = null;
                WaitFormHandler.RunWithCancelableWaitForm(OStrings.TasksExportHandler_GatheringInfoWaitForm, () =>
                {
                    MapiHelper.InvokeOnMapi("GetTasksFolders", () =>
                    {
                        // Stays null when gathering is cancelled, because GetTasksFoldersByGroups
                        // returns null then.
                        folderGroups = GetTasksFoldersByGroups(operation);
                    });
                }, operation, 1000);

                // On null no form is shown, and the next call starts over.
                if (folderGroups != null)
                {
                    // Assume no one is creating new outlook folders out of context of the wait form.
                    _exportDataContext = new ExportDataContext(folderGroups);
                    _exportDataContext.ExportClicked += OnExportClicked;
                    _exportTasksForm = new ExportTasksForm(_exportDataContext);
                    _exportTasksForm.Closed += OnExportFormClosed;
                    _exportTasksForm.Show();
                }
            }
            else
            {
                _exportTasksForm.BringToFront();
            }
        }

        public void Dispose()
        {
            if (_exportDataContext != null)
            {
                // Stops a running export through its operation handle; with no export started this
                // does nothing.
                _exportDataContext.Cancel();
            }
        }

        private void OnExportClicked()
        {
            MapiHelper.InvokeOnStandAloneMapi(MapiMain);
        }

        private void MapiMain(MapiHelperStandAlone helper)
        {
            // The first 5% marks the start, and the nested range maps the item loop onto the
            // remaining 95%. Item progress 0.5 therefore shows as 0.05 + 0.95 × 0.5 = 0.525.
            _exportDataContext.OperationHandle.ReportProgress(.05);
            using (_exportDataContext.OperationHandle.StartProgressSubRange(.95))
            {
                ExportItems(helper);
            }

            // A cancelled run returns without CompleteExport, so ExportCompleted is not raised and
            // the cancelled handle stays in place.
            if (_exportDataContext.OperationHandle.IsCanceled)
            {
                return;
            }

            _exportDataContext.OperationHandle.ReportProgress(1);

            _exportDataContext.CompleteExport();
        }

        private void ExportItems(MapiHelperStandAlone helper)
        {
            // The division by this count below only happens inside the entry loop, so the count is
            // at least 1 there.
            int totalItemsCount = _exportDataContext.GetTotalTasksCount();
            int itemCounter = 0;
            foreach (TaskList list in _exportDataContext.SelectedTaskLists)
            {
                // Simple log folder exports.
                using (var subResult = new ODC("ExportFolder", list.FolderName))
                {
                    foreach (string entryId in list.EntryIds)
                    {
                        // Each item owns an equal slice of the range; with 4 items each slice is
                        // 0.25. ReportProgress(1) at the end fills the slice whether the item
                        // succeeded, failed or was skipped.
                        using (_exportDataContext.OperationHandle.StartProgressSubRange(1.0 / totalItemsCount))
                        {
                            if (_exportDataContext.OperationHandle.IsCanceled)
                            {
                                // Returning here leaves subResult.Successful false for the current
                                // folder.
                                return;
                            }

                            // With the post-increment, DoEvents runs on items 0, 10, 20 and so on,
                            // counted across all folders.
                            if (itemCounter++ % 10 == 0)
                            {
                                // We see doEvents every 10 items, even if the folder is big.
                                helper.DoEvents();
                            }

                            using (ComReleaser<RDOMail> releaser = helper.GetRdoItem(entryId, list.StoreId))
                            {
                                try
                                {
                                    // Checked again because DoEvents and fetching the item give
                                    // time for a cancel to arrive.
                                    if (_exportDataContext.OperationHandle.IsCanceled)
                                    {
                                        return;
                                    }
                                    // Errors from the item or from the Producteev calls are caught
                                    // per item, so a failure only raises FailedCount and the loop
                                    // goes on. An item skipped as complete still counts as a
                                    // success.
                                    CreateTaskFromItem(releaser.ComObject);

                                    list.SuccessCount++;
                                }
                                catch (Exception e)
                                {
                                    _log.ErrorFormatEx("Failed to create task from entry id {0}", e, entryId);
                                    list.FailedCount++;
                                }
                            }

                            _exportDataContext.OperationHandle.ReportProgress(1);
                        }
                    }

                    subResult.Successful = true;
                }
            }
        }

        private void CreateTaskFromItem(RDOMail mailItem)
        {
            var rdoTaskItem = mailItem as RDOTaskItem;
            // Item state is checked again here because the item may have been completed since the
            // folders were gathered. Tasks are tested by Status, other items by FlagStatus.
            if (rdoTaskItem != null && rdoTaskItem.Status != rdoTaskStatus.olTaskComplete)
            {
                ExportTaskItem(rdoTaskItem);
            }
            else if (rdoTaskItem == null && mailItem.FlagStatus != (int) rdoItemFlagStatus.olFlagComplete)
            {
                ExportMailItem(mailItem);
            }
            else
            {
                _log.InfoFormat("Ignoring mail item '{0}' because it's done [EntryID: {1}]", mailItem.Subject,
                                mailItem.EntryID);
            }
        }

        private void ExportTaskItem(RDOTaskItem rdoTaskItem)
        {
            _log.InfoFormat("Exporting task item '{0}' [EntryID: {1}]", rdoTaskItem.Subject,
                            rdoTaskItem.EntryID);

            // A task with no due date reports _noneDate and is sent with a null due date.
            DateTime? taskDueDate = rdoTaskItem.DueDate != _noneDate ? rdoTaskItem.DueDate : (DateTime?) null;
            _exportDataContext.Network.TaskService.CreateTaskSync(_exportDataContext.Project.Id, rdoTaskItem.Subject,
                                                                  taskDueDate, true,
                                                                  GetImportanceMapping(
                                                                      rdoTaskItem.Importance),
                                                                  (int?) null,
                                                                  rdoTaskItem.ReminderSet,
                                                                  _exportDataContext.OperationHandle);
        }

        private void ExportMailItem(RDOMail mailItem)
        {
            _log.InfoFormat("Exporting mail item '{0}' [EntryID: {1}]", mailItem.Subject,
                            mailItem.EntryID);
            var tempFileHandler = TempFileHandler.GetByFileName(ProducteevUtils.GetFileNameForSubject(mailItem.Subject));
            using (tempFileHandler)
            {
                // The mail is saved in .msg format to a temp file whose lifetime is bound to this
                // using block.
                mailItem.SaveAs(tempFileHandler.FilePath, (object) OlSaveAsType.olMSG);

                // Resolves a named property by property set and id; its value is read below as a
                // nullable date.
                int propertyId = mailItem.GetIDsFromNames("{00062003-0000-0000-C000-000000000046}", 33029);
                DateTime? mailItemDueDate = (DateTime?) mailItem.get_Fields(propertyId);
                // A missing value becomes DateTime.MaxValue only for this comparison, so it stays
                // null; a value equal to _noneDate is cleared to null.
                if ((mailItemDueDate.HasValue ? mailItemDueDate.Value : DateTime.MaxValue) == _noneDate)
                {
                    mailItemDueDate = null;
                }

                ProducteevProvider network = _exportDataContext.Network;
                JsonObject fileResult;
                // Upload, task and note take 70%, 20% and 10% of this item's progress slice. The
                // order is fixed because the note needs both the task id and the uploaded file id.
                using (_exportDataContext.OperationHandle.StartProgressSubRange(.7))
                {
                    fileResult = network.FileService.UploadFileSync(tempFileHandler.FilePath,
                                                                    _exportDataContext.OperationHandle);
                }

                JsonObject taskResult;
                using (_exportDataContext.OperationHandle.StartProgressSubRange(.2))
                {
                    taskResult = network.TaskService.CreateTaskSync(_exportDataContext.Project.Id,
                                                                    mailItem.Subject,
                                                                    mailItemDueDate, true,
                                                                    GetImportanceMapping(mailItem.Importance),
                                                                    (int?) null,
                                                                    mailItem.ReminderSet,
                                                                    _exportDataContext.OperationHandle);
                }

                using (_exportDataContext.OperationHandle.StartProgressSubRange(.1))
                {
                    network.NoteService.CreateNoteSync(taskResult["task"].GetString("id"), mailItem.Subject,
                                                       new[] { fileResult["file"].GetString("id") },
                                                       _exportDataContext.OperationHandle);
                }
            }
        }

        private static int? GetImportanceMapping(int importance)
        {
            // Normal importance sends no priority; low gives 2, and any other value, such as high,
            // gives 4.
            if (importance == (int) rdoImportance.olImportanceNormal)
            {
                return null;
            }
            return importance == (int) rdoImportance.olImportanceLow ? 2 : 4;
        }

        /// <returns>Task lists groups or NULL if cancelled.</returns>
        private static TaskListsGroup[] GetTasksFoldersByGroups(IOperationHandle operation)
        {
            _log.Info("Gathering task lists groups...");

            #region Gather Top Level Folders

            // Keyed by group name, ignoring case. The folder collections outlive the nested using
            // blocks and are disposed explicitly after the second pass.
            Dictionary<string, ComReleaser<INavigationFolders>> mapping;
            int foldersCount = 0;
            // The first pass takes 20% of the progress. It walks explorer, navigation pane,
            // modules, the Tasks module and its groups, with each COM object wrapped so it is
            // released at block exit.
            using (operation.StartProgressSubRange(0.2))
            {
                using (ComReleaser<IExplorer> explorerReleaser = OutlookHelper.GetActiveExplorer())
                {
                    using (ComReleaser<INavigationPane> paneReleaser = 
                        ComReleaser.Create<INavigationPane>(explorerReleaser.ComObject.NavigationPane))
                    {
                        using (ComReleaser<INavigationModules> modulesReleaser =
                            ComReleaser.Create<INavigationModules>(paneReleaser.ComObject.Modules))
                        {
                            using (ComReleaser<ITasksModule> tasksModuleReleaser =
                                ComReleaser.Create<ITasksModule>((ITasksModule)
                                                                 modulesReleaser.ComObject.GetNavigationModule(
                                                                     OlNavigationModuleType.olModuleTasks)))
                            {
                                using (ComReleaser<INavigationGroups> navigationGroupsReleaser =
                                    ComReleaser.Create<INavigationGroups>(tasksModuleReleaser.ComObject.NavigationGroups))
                                {
                                    int groupsCount = navigationGroupsReleaser.ComObject.Count;

                                    mapping = new Dictionary<string, ComReleaser<INavigationFolders>>(groupsCount, StringComparer.InvariantCultureIgnoreCase);
                                    // These COM collections are 1-based, so the loop runs from 1
                                    // to Count inclusive.
                                    for (int i = 1; i <= groupsCount; i++)
                                    {
                                        // Each navigation group might contain different task folders. Yes, I know this weird.
                                        using (ComReleaser<INavigationGroup> navigationGroupReleaser =
                                            ComReleaser.Create<INavigationGroup>(navigationGroupsReleaser.ComObject[i]))
                                        {
                                            ComReleaser<INavigationFolders> navigationFoldersReleaser = ComReleaser.Create<INavigationFolders>(
                                                                        navigationGroupReleaser.ComObject.NavigationFolders);
                                            // A later group with the same name, ignoring case,
                                            // replaces the earlier entry.
                                            mapping[navigationGroupReleaser.ComObject.Name] = navigationFoldersReleaser;
                                            // Summed across all groups and used later as the
                                            // denominator for per-folder progress.
                                            foldersCount += navigationFoldersReleaser.ComObject.Count;
                                            if (operation.IsCanceled)
                                            {
                                                break;
                                            }
                                            operation.ReportProgress((double) i/groupsCount);
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
            }

            #endregion Gather Top Level Folders

            _log.InfoFormat("Done gathering {0} tasks lists groups.", mapping.Count);

            var resultArray = new List<TaskListsGroup>(mapping.Count);
            // The second pass takes 80% of the progress and builds the folder lists group by group
            // in dictionary order.
            using (operation.StartProgressSubRange(0.8))
            {
                foreach (var topFolder in mapping)
                {
                    using (var subResult = new ODC("GetNavigationGroupFolders", topFolder.Key))
                    {
                        resultArray.Add(new TaskListsGroup(topFolder.Key, GetNavigationGroupFolders(topFolder.Value,
                                                                                                    foldersCount,
                                                                                                    operation)));

                        // After a cancel, the partly built group has already been added, but the
                        // method returns null anyway.
                        if (operation.IsCanceled)
                        {
                            break;
                        }

                        subResult.Successful = true;
                    }
                }
            }

            // Runs whether or not the pass was cancelled, releasing every folder collection kept
            // in mapping.
            foreach (var topFolder in mapping.Values)
            {
                topFolder.Dispose();
            }

            if (operation.IsCanceled)
            {
                return null;
            }

            return resultArray.ToArray();
        }

        private static TaskList[] GetNavigationGroupFolders(ComReleaser<INavigationFolders> navFolders,
                                                            int totalFoldersCount, IOperationHandle operation)
        {
            var result = new List<TaskList>();
            // Count is read from COM on each iteration.
            for (int j = 1; j <= navFolders.ComObject.Count; j++)
            {
                using (ComReleaser<INavigationFolder> subFolderReleaser = ComReleaser.Create<INavigationFolder>(navFolders.ComObject[j]))
                {
                    using (ComReleaser<IMAPIFolder> mapiFolderReleaser =
                        ComReleaser.Create<IMAPIFolder>(subFolderReleaser.ComObject.Folder))
                    {
                        using (ComReleaser<IItems> items = ComReleaser.Create<IItems>(mapiFolderReleaser.ComObject.Items))
                        {
                            var entryIds = new List<string>(mapiFolderReleaser.ComObject.Items.Count);
                            for (int k = 1; k <= items.ComObject.Count; k++)
                            {
                                using (ComReleaser<object> itemReleaser = ComReleaser.Create<object>(items.ComObject[k]))
                                {
                                    var taskItem = itemReleaser.ComObject as ITaskItem;
                                    var mailItem = itemReleaser.ComObject as IMailItem;
                                    // Keeps incomplete task items, and non-task items that cast to
                                    // mail with a flag status other than complete; anything else
                                    // in the folder is skipped.
                                    if ((taskItem != null && taskItem.Status != (int) rdoTaskStatus.olTaskComplete) ||
                                        (taskItem == null && mailItem != null &&
                                         mailItem.FlagStatus != (int) rdoItemFlagStatus.olFlagComplete))
                                    {
                                        // Every folder yields a TaskList, even one with no pending
                                        // items.
                                        entryIds.Add(taskItem != null ? taskItem.EntryID : mailItem.EntryID);
                                    }
                                }
                            }

                            result.Add(new TaskList(mapiFolderReleaser.ComObject.Name,
                                                    mapiFolderReleaser.ComObject.EntryID, entryIds,
                                                    mapiFolderReleaser.ComObject.StoreID));
                        }
                    }
                }

                // Cancel is checked after each folder, so the current folder is still added before
                // stopping.
                if (operation.IsCanceled)
                {
                    break;
                }

                operation.ReportProgress((double)j/totalFoldersCount);

                Thread.Sleep(50);
            }

            return result.ToArray();
        }

        private void OnExportFormClosed(object sender, EventArgs e)
        {
            // The form is disposed and the field cleared, so the next ExportTasks call gathers
            // folders again and builds a new form.
            _exportTasksForm.SafeDispose(true);
            _exportTasksForm = null;
        }
    }
}
