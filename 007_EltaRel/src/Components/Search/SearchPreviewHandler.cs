using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Reflection;
using SolvaTra.Common;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Context;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects.SearchResults;
using SolvaTra.Common.Win32;
using SolvatraRedLib;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Outlook.Common.Events.Search;
using SolvaTra.Outlook.Common.Interop;
using SolvaTra.Outlook.Common.Mapi;
using SolvaTra.Outlook.Components.Indexing.Db;

namespace EltaRel.Components.Search
{
    internal partial class SearchPreviewHandler : IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Handle of the explorer this preview belongs to; also used to find its table view and to
        /// tell whether it is the active explorer.
        /// </summary>
        private readonly IntPtr _explorerId;
        private readonly PreviewFolderPool _folderPool;
        private readonly ComReleaser<IExplorer> _explorer;

        /// <summary>
        /// Kept so the folder can be looked up again as an Outlook folder and so a move out of this
        /// folder can be recognised.
        /// </summary>
        private readonly string _folderEntryId;
        private readonly RDOFolder2 _rdoFolder;
        /// <summary>
        /// One Items collection held for the handler's lifetime; the timer polls it and the
        /// indexed-data fallback adds new mails through it.
        /// </summary>
        private readonly RDOItems _previewFolderItemsCollection;

        /// <summary>
        /// Entry id of the most recently requested item. It is set at once in PreviewItem, before
        /// any deferred work runs, so queued callbacks can detect that a newer selection replaced
        /// them.
        /// </summary>
        private string _previewItemEntryId;
        /// <summary>
        /// HasItem reports true only while this is non-null.
        /// </summary>
        private RDOMail _currentPreviewItem;

        /// <summary>
        /// Polls the preview folder every 100 ms until the copied item shows up there.
        /// </summary>
        private readonly Timer _currentPreviewItemTimer;
        /// <summary>
        /// Runs from construction onward and measures the time since the last PreviewItem call, so
        /// a selection made within 800 ms of construction is also delayed.
        /// </summary>
        private readonly Stopwatch _selectionChangedStopwatch = Stopwatch.StartNew();

        public SearchPreviewHandler(IntPtr explorerId, PreviewFolderPool folderPool)
        {
            _explorerId = explorerId;
            _folderPool = folderPool;
            // Throws before any folder is taken from the pool, so a failed lookup leaves the pool
            // untouched.
            _explorer = OutlookHelper.GetExplorerById(explorerId);
            if (!_explorer.HasComObject)
            {
                throw new InvalidOperationException("Explorer was not found by id.");
            }
            OutlookContext.Context.AppFolderHandler.SwitchToAppFolder(_explorerId);
            _rdoFolder = folderPool.AcquireFolder();
            _folderEntryId = _rdoFolder.EntryID;
            _previewFolderItemsCollection = _rdoFolder.Items;
            _currentPreviewItemTimer = new Timer();
            _currentPreviewItemTimer.Tick += OnCurrentPreviewItemTimerTick;
            // The timer is created stopped; only ShowEmailItem starts it, after a copy has been
            // requested.
            _currentPreviewItemTimer.Interval = 100;

            OutlookHelper.ClearSelectedItemAndContacts(this, _explorerId);
            // The folder switch is queued rather than run inline, so it happens after construction
            // has returned.
            OutlookContext.Context.InvokeFormAsync(SwitchToSearchHiddenFolder);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        public bool HasItem
        {
            get { return _currentPreviewItem != null; }
        }

        /// <summary>
        /// Debounces rapid selection changes. If the previous call was under 800 ms ago, the
        /// display is queued with a 500 ms delay, otherwise with none. For example, if calls for A
        /// and B come 300 ms apart, B waits 500 ms; if C arrives before that, B's callback finds
        /// the token changed to C and cancels.
        /// </summary>
        public void PreviewItem(ISearchResultItem item)
        {
            _log.InfoFormat("Showing item in preview {0}", item);
            _previewItemEntryId = item.EntryId;

            var delayInMilliseconds = _selectionChangedStopwatch.ElapsedMilliseconds < 800 ? 500 : 0;
            _selectionChangedStopwatch.Reset();
            _selectionChangedStopwatch.Start();

            OutlookContext.Context.InvokeFormAsync(
                () =>
                {
                    ShowEmailItem(item);
                },
                delayInMilliseconds
            );
        }

        /// <summary>
        /// Stops polling and releases the held item before emptying the folder, so the folder ends
        /// up holding no items.
        /// </summary>
        public void ClearPreview()
        {
            _currentPreviewItemTimer.Stop();
            ReleaseCurrentPreviewItem();

            if (_rdoFolder != null)
            {
                // Clear search folder after disposing the item, so that we can close the folder(Folder will be disposed).
                _rdoFolder.EmptyFolder(Type.Missing);
            }
        }

        /// <summary>
        /// Empties the preview folder and makes it the explorer's current folder. The order of the
        /// following steps matters, as the comment below explains.
        /// </summary>
        private void SwitchToSearchHiddenFolder()
        {
            ClearPreview();
            using (var folder = OutlookHelper.GetFolderByEntryId(_folderEntryId))
            {
                if (folder.HasComObject)
                {
                    _explorer.ComObject.CurrentFolder = folder.ComObject;
                }
            }

            //this is IMPORTANT! if we don't have this BAD BAD thing happens when we enter the preview from 
            //the super search form. this is because we hide the forms so they will act as if windows was not focused
            //and then when we change the folder to the preview folder (the 4 lines before this) the tasks were messed
            //up if they were before this. this MUST remain here!!! caused lots of bugs..
            Application.DoEvents();

            // Focus requests are sent only when this explorer is active. They go out once at once
            // and twice more, after 20 and 50 ms, so focus is set again after Outlook finishes
            // handling the folder change.
            if (OutlookHelper.GetActiveExplorerHandle() == _explorerId)
            {
                //we crated this because when switching between the search forms to the preview fodler right after creating the 
                //preview item the form did not get focus
                OutlookContext.Context.Invoke(this, new SetSearchTextBoxFocusArgs(_explorerId));
                OutlookContext.Context.InvokeAsync(this, new SetSearchTextBoxFocusArgs(_explorerId), 20);
                OutlookContext.Context.InvokeAsync(this, new SetSearchTextBoxFocusArgs(_explorerId), 50);
            }
        }

        /// <summary>
        /// Runs on the form thread after the debounce delay. It does the work only if its entry id
        /// is still the latest request; otherwise it cancels the ODC scope and leaves the current
        /// preview alone. Any exception is logged and not rethrown.
        /// </summary>
        private void ShowEmailItem(ISearchResultItem feed)
        {
            using (NDC.Push("ShowEmail"))
            {
                using (var odc = new ODC("ShowEmail", 0))
                {
                    try
                    {
                        string newItemEntryId = feed.EntryId;
                        if (_previewItemEntryId == newItemEntryId)
                        {
                            _log.InfoFormat("Show email item... [{0}]", newItemEntryId);

                            // Empties the folder before the copy so the timer's poll finds only
                            // the new item.
                            ClearPreview();

                            CreateItemInPreviewFolder(newItemEntryId, feed);
                            _currentPreviewItemTimer.Start();

                            // Checked again after the copy and the timer start, so focus, view
                            // reapply and reshow retries happen only for the item that is still
                            // wanted.
                            if (_previewItemEntryId == newItemEntryId)
                            {
                                // Need to set focus to active table view, table can lost the focus after Apply
                                User32.SetFocus(OutlookWin32Helper.GetTableView(_explorerId));
                                ReApplyCurrentView();
                                ReShowItemFix(newItemEntryId, 1);
                            }
                            odc.Successful = true;
                        }
                        else
                        {
                            odc.Cancel();
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.Error("Exception in Show email item", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the original item into the preview folder. Any failure to open or copy it, such
        /// as an item that was moved or deleted after indexing, falls back to building a mail from
        /// indexed data; the copy is read by entry id from feed, and entryId is used only in the
        /// log message.
        /// </summary>
        private void CreateItemInPreviewFolder(string entryId, ISearchResultItem feed)
        {
            try
            {
                using (var originalItem = MapiHelper.GetRdoItem(feed.EntryId))
                {
                    originalItem.ComObject.CopyTo(_rdoFolder);
                }
            }
            catch (Exception e)
            {
                _log.WarnFormatEx("Failed to get RDO item by entry id, Show indexed data [{0}]", e, entryId);
                CreateItemByIndexedData(feed);
            }
        }

        private void CreateItemByIndexedData(ISearchResultItem feed)
        {
            //the item no longer exist (maybe we have an older version ib the DB), show the preview according to the index data
            RDOMail originalItem = _previewFolderItemsCollection.Add(rdoItemType.olMailItem);

            if (feed is EmailResultItem)
            {
                var eRi = (EmailResultItem)feed;
                var indexedEmailData = IndexingDbQueryHelper.GetEmailIndexedData(eRi.PstScope, eRi.EntryId);
                originalItem.Subject = eRi.Description;
                originalItem.Body = @"[The requested item was not found, displaying indexed data]" + System.Environment.NewLine + System.Environment.NewLine + (indexedEmailData == null ? eRi.Snippet : indexedEmailData.Body);
                originalItem.SenderEmailAddress = eRi.SenderEmail;
                originalItem.SenderName = eRi.SenderName;
                originalItem.SentOn = originalItem.ReceivedTime = eRi.Time;
                originalItem.Sent = true;
                originalItem.To = indexedEmailData == null ? "Unknown" : indexedEmailData.To;
                originalItem.Save();
            }
            else
            {
                originalItem.Subject = "[Index Error] The requested item was not found";
                originalItem.Body = "The requested item was not found" + System.Environment.NewLine + "The item may has been moved or deleted";
                originalItem.Save();
            }
        }

        /// <summary>
        /// In some cases the search form will not focus, because we had to move to the search folder and because of that
        /// the search form lost focus, instead of that we try agian to show the new item, when the item was shown the normal way
        /// the search will focus and all scenarios will work well.
        /// this must be done after the search is opened in the same folder.
        /// </summary>
        private void ReShowItemFix(string entryId, int attempt)
        {
            // Attempts are numbered from 1, so at most four retries are scheduled before attempt 5
            // only logs and stops.
            if (attempt >= 5)
            {
                _log.Warn("Reached reshow item fix limit");
                return;
            }
            var emailShowWaitingTime = 200;
            if (!SolvaTraContext.Is2003())
            {
                // In 2010 there are cases where the search is not focused on first email in search, so we need a longer timeout
                emailShowWaitingTime = 600;
            }


            // The delay grows with each attempt: on Outlook 2003 it is 200 + 150*attempt (350,
            // 500, 650, 800 ms); elsewhere it is 600 + 150*attempt (750, 900, 1050, 1200 ms). The
            // retry chain ends early when the selection is no longer empty or a newer item has
            // been requested.
            OutlookContext.Context.InvokeFormAsync(() =>
            {
                // Try again to set focus
                if (_previewItemEntryId == entryId)
                {
                    // Check if we need to do the reshow fix
                    using (var currentSelection = OutlookHelper.GetCurrentSelection(_explorer.ComObject))
                    {
                        if (!currentSelection.HasComObject || currentSelection.ComObject.Count < 1)
                        {
                            // No selection still
                            _log.DebugFormat("Reshow item fix... [{0}]", entryId);
                            ReApplyCurrentView();
                            ReShowItemFix(entryId, attempt + 1);
                        }
                    }
                }
            },
            emailShowWaitingTime + 150*attempt);
        }

        /// <summary>
        /// Fires every 100 ms after ShowEmailItem starts the timer. While the folder is empty it
        /// does nothing and keeps polling. Once an item is there, it hands item 1 to
        /// OnPreviewCopyItemAdd and stops the timer, so that handler runs once per copy.
        /// </summary>
        private void OnCurrentPreviewItemTimerTick(object sender, EventArgs eventArgs)
        {
            // Wait for Outlook to copy the new email
            // There must be only one item, always
            if (_previewFolderItemsCollection.Count > 0)
            {
                var rdoMail = _previewFolderItemsCollection.Item(1);
                if (rdoMail != null)
                {
                    OnPreviewCopyItemAdd(rdoMail);
                    _currentPreviewItemTimer.Stop();
                }
            }
        }

        /// <summary>
        /// Soft-deletes the original item, then drops the reference to the preview copy. Errors are
        /// logged and the ODC scope is left unmarked as successful.
        /// </summary>
        private void OnCurrentPreviewItemDeleted()
        {
            using (var odc = new ODC("UpdateOriginalItem", "Delete"))
            {
                try
                {
                    _log.Info("Search preview item deleted...");
                    DeleteCurrentItem();
                    ReleaseCurrentPreviewItem();
                    odc.Successful = true;
                }
                catch (Exception ex)
                {
                    _log.Error("Exception in handling search preview item delete", ex);
                }
            }
        }

        /// <summary>
        /// Acts only when the item left the preview folder; moves reported for other folders are
        /// ignored. A move of the preview copy leads to a soft delete of the original, and
        /// newParentEntryId is used only for logging.
        /// </summary>
        private void OnCurrentPreviewItemMoved(string oldParentEntryId, string newParentEntryId)
        {
            // Moved from the preview folder?
            if (oldParentEntryId == _folderEntryId)
            {
                using (var odc = new ODC("UpdateOriginalItem", "Move"))
                {
                    try
                    {
                        _log.InfoFormat("Search preview item moved... [Folder: {0}]", newParentEntryId);
                        DeleteCurrentItem();
                        ReleaseCurrentPreviewItem();
                        
                        odc.Successful = true;
                    }
                    catch (Exception ex)
                    {
                        _log.Error("Exception in handling search preview item move", ex);
                    }
                }
            }
        }

        /// <summary>
        /// The original is found through the latest requested entry id, not through the preview
        /// copy. The delete event is raised only when the original was found. The view is reapplied
        /// in either case.
        /// </summary>
        private void DeleteCurrentItem()
        {
            using (var origongalItem = MapiHelper.GetRdoItem(_previewItemEntryId))
            {
                if (origongalItem.HasComObject)
                {
                    origongalItem.ComObject.Delete(redDeleteFlags.dfSoftDelete);
                    SolvaTraContext.Context.Invoke(this, new SuperSearchPreviewItemDeletedEventArgs(_explorerId, _previewItemEntryId));
                }
            }
            ReApplyCurrentView();
        }

        /// <summary>
        /// Copies user-editable state from the preview copy back to the original. Mails get read
        /// state, categories, task flag fields and the full set of reminder fields. Appointments
        /// get read state, categories and reminder settings but not ReminderTime. For any other
        /// item type nothing is copied, but the scope is still marked successful.
        /// </summary>
        private void OnCurrentPreviewItemModified()
        {
            using (var odc = new ODC("UpdateOriginalItem", "Modify"))
            {
                _log.Info("Search preview item modified...");
                try
                {
                    using (var originalOutlookItem = OutlookHelper.GetOutlookItemByEntryId(_previewItemEntryId))
                    using (var previewOutlookItem = OutlookHelper.GetOutlookItemByEntryId(_currentPreviewItem.EntryID))
                    {
                        // Different handling for appointments and mails
                        if (originalOutlookItem.ComObject is IMailItem)
                        {
                            var originalMailItem = (IMailItem)originalOutlookItem.ComObject;
                            var previewMailItem = (IMailItem)previewOutlookItem.ComObject;

                            // Flags
                            originalMailItem.UnRead = previewMailItem.UnRead;
                            originalMailItem.Categories = previewMailItem.Categories;

                            // Mark as task
                            if (previewMailItem.IsMarkedAsTask)
                            {
                                // MarkAsTask is called first so the original becomes a task, and
                                // then each task field is overwritten with the preview's values;
                                // with no copy flagged as a task, the original's flag is cleared
                                // instead.
                                originalMailItem.MarkAsTask(OlMarkInterval.olMarkNoDate);
                                originalMailItem.FlagStatus = previewMailItem.FlagStatus;
                                originalMailItem.FlagRequest = previewMailItem.FlagRequest;
                                originalMailItem.TaskStartDate = previewMailItem.TaskStartDate;
                                originalMailItem.TaskDueDate = previewMailItem.TaskDueDate;
                                originalMailItem.TaskCompletedDate = previewMailItem.TaskCompletedDate;
                                originalMailItem.TaskSubject = previewMailItem.TaskSubject;
                                originalMailItem.ToDoTaskOrdinal = previewMailItem.ToDoTaskOrdinal;
                            }
                            else
                            {
                                originalMailItem.ClearTaskFlag();
                            }

                            originalMailItem.ReminderSet = previewMailItem.ReminderSet;
                            originalMailItem.ReminderOverrideDefault = previewMailItem.ReminderOverrideDefault;
                            originalMailItem.ReminderTime = previewMailItem.ReminderTime;
                            originalMailItem.ReminderPlaySound = previewMailItem.ReminderPlaySound;
                            originalMailItem.ReminderSoundFile = previewMailItem.ReminderSoundFile;

                            originalMailItem.Save();
                        }
                        else if (originalOutlookItem.ComObject is IAppointmentItem)
                        {
                            var originalAppointmentItem = (IAppointmentItem)originalOutlookItem.ComObject;
                            var previewAppointmentItem = (IAppointmentItem)previewOutlookItem.ComObject;

                            // Flags
                            originalAppointmentItem.UnRead = previewAppointmentItem.UnRead;
                            originalAppointmentItem.Categories = previewAppointmentItem.Categories;

                            // Reminder
                            originalAppointmentItem.ReminderSet = previewAppointmentItem.ReminderSet;
                            originalAppointmentItem.ReminderOverrideDefault = previewAppointmentItem.ReminderOverrideDefault;
                            originalAppointmentItem.ReminderPlaySound = previewAppointmentItem.ReminderPlaySound;
                            originalAppointmentItem.ReminderSoundFile = previewAppointmentItem.ReminderSoundFile;

                            originalAppointmentItem.Save();
                        }
                        odc.Successful = true;
                    }
                }
                catch (Exception e)
                {
                    _log.Error("Error in change original item", e);
                }
            }
        }

        /// <summary>
        /// Reapplies the explorer's current view so the table refreshes. On Outlook 2003 the view
        /// XML's sort direction is flipped and saved before Apply. For example, if
        /// "&lt;sort&gt;desc&lt;/sort&gt;" appears anywhere, every desc is turned into asc;
        /// otherwise every asc becomes desc. Each call therefore reverses the sort direction in the
        /// saved view. Failures are logged and swallowed.
        /// </summary>
        private void ReApplyCurrentView()
        {
            try
            {
                using (var currnetView = OutlookHelper.GetCurrentView(_explorer.ComObject))
                {
                    if (currnetView.HasComObject)
                    {
                        if (SolvaTraContext.Is2003())
                        {
                            //A bug in Outlook 2003 that if we call ApplyView and the new view is similar (even if the sort direction is different)
                            //the column sort direction will not change...
                       
                            string originalXml = currnetView.ComObject.XML;
                            string reversedSortXml = originalXml.IndexOf(@"<sort>desc</sort>", StringComparison.OrdinalIgnoreCase) > -1 ?
                            originalXml.Replace(@"<sort>desc</sort>", @"<sort>asc</sort>") :
                                originalXml.Replace( @"<sort>asc</sort>",  @"<sort>desc</sort>");
                       
                            currnetView.ComObject.XML = reversedSortXml;
                            currnetView.ComObject.Save();
                        }
                        currnetView.ComObject.Apply();
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error("Error reapply search view", e);
            }
        }
    }
}
