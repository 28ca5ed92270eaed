/*
 * Drives a task list shown in an Outlook explorer region. It loads tasks page by page from a
 * ProducteevProvider, keeps them in _tasksItems with their ids in _tasksIds, and pushes each
 * change to the region's view control on the form thread. A show event resets the state through
 * ResetView and calls LoadTasks, which clears the control and requests the first page;
 * LoadMoreItems requests later pages, and OnTasksDataCallback merges each reply. Task edits go
 * through the provider's TaskService and are broadcast as ProducteevTaskUpdatedEventArgs, which
 * every handler uses to replace its own copy. In a calendar region, a task dragged onto the
 * calendar becomes a saved appointment through a paste followed by a new inspector, while folder
 * changes, another table-view control or losing all providers close the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using SolvaTra.Outlook.Common;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Logging;
using SolvaTra.Providers.Producteev;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Outlook.Common.Entities;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Outlook.Common.Interop;
using SolvaTra.Outlook.Common.Strings;
using SolvaTra.Common;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Exceptions;
using SolvaTra.Outlook.Common.CustomRegions.Entities;
using EltaRel.UI.Producteev;
using EltaRel.UI.Producteev.View;
using SolvaTra.Common.Objects.Producteev;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Win32;

namespace EltaRel.Components.Producteev
{
    /// <summary>
    /// Each instance serves one region and subscribes to global events in its constructor, so
    /// Dispose must be called to unhook them.
    /// </summary>
    internal sealed class ProducteevViewHandler : IDisposable
    {
        /// <summary>
        /// Prefix that marks text built by GetDragDropString; the paste and new-inspector handlers
        /// only act on strings that start with it, and the inspector handler strips exactly its
        /// length before parsing the JSON that follows.
        /// </summary>
        private const string MinevioTaskDragDrop = "MinevioTaskDrag";

        private readonly IProducteevViewRegion _region;

        #region ---===== [Fields] =====---

        private ProducteevProvider _provider;
        private ProducteevObjectBase _filterObject;
        /// <summary>
        /// Ids of the tasks in _tasksItems, compared case-insensitively; used to skip duplicates
        /// across pages and to tell whether an update event concerns this list.
        /// </summary>
        private HashSet<string> _tasksIds;
        /// <summary>
        /// Tasks in display order; rebuilt on reset and on the first page, appended to by later
        /// pages, and given newly created tasks at index 0.
        /// </summary>
        private List<JsonObject> _tasksItems;
        /// <summary>
        /// True when the last page came back full, so the control offers to load more.
        /// </summary>
        private bool _hasMoreTasks;
        /// <summary>
        /// Whether closing a list region returns the explorer to its previous folder; set on every
        /// reset and cleared when another table-view control replaces this one.
        /// </summary>
        private bool _switchToLastFolder;
        /// <summary>
        /// These defaults apply until ResetView finds cached view data; CloseProducteevView saves
        /// the current alias, sort and order back into that cache.
        /// </summary>
        private ProducteevViewAlias _alias = ProducteevViewAlias.Active;
        private ProducteevViewSort _sort = ProducteevViewSort.SortProject;
        private ProducteevViewSortOrder _sortOrder = ProducteevViewSortOrder.Asc;

        /// <summary>
        /// Handle of the latest page request; replaced on each request so that cancelling it
        /// discards only stale replies.
        /// </summary>
        private OperationHandle _operationHandle = new OperationHandle();
        /// <summary>
        /// 1-based number of the page the next request asks for; it is advanced as each request is
        /// issued, so callbacks already see it one ahead.
        /// </summary>
        private int _nextPage;
        /// <summary>
        /// Time of the last tagged paste into this explorer; a new inspector within one second of
        /// it is treated as the drag-drop result.
        /// </summary>
        private DateTime _lastDragDropTime;

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region ---===== [Initialization] =====---

        /// <summary>
        /// Calendar regions listen for new inspectors and pastes, which drive drag-drop onto the
        /// calendar, and for the calendar show event; other regions listen for the list show event.
        /// Both kinds listen for task updates, folder changes, other region controls and provider
        /// changes.
        /// </summary>
        public ProducteevViewHandler(IProducteevViewRegion region)
        {
            ArgChecker.AssertArgNotNull(region, "region");

            _region = region;
            if (_region.IsCalendarView)
            {
                OutlookContext.Context.OutlookEvents.NewInspector += OutlookEventsOnNewInspector;
                OutlookContext.Context.OutlookEvents.ExplorerBeforeItemPaste += OnExplorerBeforeItemPaste;
                SolvaTraContext.Context.GetEventHolder<ShowProducteevCalendarViewEventArgs>().Event += OnShowProducteevCalendarViewEvent;
            }
            else
            {
                SolvaTraContext.Context.GetEventHolder<ShowProducteevViewEventArgs>().Event += OnShowProducteevViewEvent;
            }
            SolvaTraContext.Context.GetEventHolder<ProducteevTaskUpdatedEventArgs>().Event += OnProducteevTaskUpdatedEvent;
            SolvaTraContext.Context.GetEventHolder<ExplorerFolderChangedEventArgs>().Event += OnExplorerFolderChangedEvent;
            SolvaTraContext.Context.GetEventHolder<MultiRegionControlShownEventArgs>().Event += OnMultiRegionControlShownEvent;
            SolvaTraContext.Context.GetEventHolder<ProducteevProvidersChangedEventArgs>().Event += OnProducteevProviderChangedEvent;
        }

        /// <summary>
        /// Removes every handler that either kind of region may have added; removing a delegate
        /// that was never added leaves the event unchanged, so one list serves both kinds.
        /// </summary>
        public void Dispose()
        {
            OutlookContext.Context.OutlookEvents.NewInspector -= OutlookEventsOnNewInspector;
            OutlookContext.Context.OutlookEvents.ExplorerBeforeItemPaste -= OnExplorerBeforeItemPaste;
            SolvaTraContext.Context.GetEventHolder<ShowProducteevViewEventArgs>().Event -= OnShowProducteevViewEvent;
            SolvaTraContext.Context.GetEventHolder<ProducteevTaskUpdatedEventArgs>().Event -= OnProducteevTaskUpdatedEvent;
            SolvaTraContext.Context.GetEventHolder<ExplorerFolderChangedEventArgs>().Event -= OnExplorerFolderChangedEvent;
            SolvaTraContext.Context.GetEventHolder<MultiRegionControlShownEventArgs>().Event -= OnMultiRegionControlShownEvent;
            SolvaTraContext.Context.GetEventHolder<ShowProducteevCalendarViewEventArgs>().Event -= OnShowProducteevCalendarViewEvent;
            SolvaTraContext.Context.GetEventHolder<ProducteevProvidersChangedEventArgs>().Event -= OnProducteevProviderChangedEvent;
        }

        #endregion

        #region ---===== [Properties] =====---

        public IntPtr ExplorerId
        {
            get { return _region.WindowHandle; }
        }

        public ProducteevProvider Provider
        {
            get { return _provider; }
            // ResetView replaces _provider with the manager's entry for the same id and clears the
            // filter and task list while keeping alias and sort, so set FilterObject after
            // Provider, not before.
            set
            {
                ArgChecker.AssertArgNotNull(value, "value");
                _provider = value;
                ResetView(_provider.ProviderId, false);
            }
        }

        public ProducteevObjectBase FilterObject
        {
            get { return _filterObject; }
            set { _filterObject = value; }
        }

        public ProducteevViewAlias Alias
        {
            get { return _alias; }
            set { _alias = value; }
        }

        public ProducteevViewSort Sort
        {
            get { return _sort; }
            set { _sort = value; }
        }

        public ProducteevViewSortOrder SortOrder
        {
            get { return _sortOrder; }
            set { _sortOrder = value; }
        }

        #endregion

        #region ---===== [Methods] =====---

        /// <summary>
        /// The provider replies on its own thread; the result is applied on the form thread, where
        /// the new task goes to the top of the list and is flagged for a one-time highlight before
        /// the list is redrawn. The callback gets true only when no exception came back.
        /// </summary>
        public void CreateTask(string text, ProducteevProject project, Action<bool> callback)
        {
            ArgChecker.AssertArgNotNullOrEmpty(text, "text");
            ArgChecker.AssertArgNotNull(project, "project");
            ArgChecker.AssertArgNotNull(callback, "callback");

            var op = new ODC("CreateTask", project.Name);
            _log.InfoFormat("Create new producteev task... [Project: {0}] [{1}]", text, project.Name);
            _provider.TaskService.CreateTask(project.Id, text, null, (jsonObject, exception) =>
            {
                OutlookContext.Context.InvokeFormAsync(delegate
                {
                    if (exception == null)
                    {
                        _log.Info(@"Create producteev task successful.");
                        // Add to list
                        _tasksItems.Insert(0, jsonObject["task"]);
                        _tasksIds.Add(jsonObject["task"].GetString("id"));
                        // The flag is set on the same object just inserted, so the redraw below
                        // sees it.
                        jsonObject["task"].Dictionary["hightlightOnce"] = JsonObject.Create(true);
                        _region.ProducteevViewControl.ShowTasksList(_tasksItems, _hasMoreTasks, false, 1);
                    }
                    else
                    {
                        _log.Error("Failed to create producteev task", exception);
                        _region.ProducteevViewControl.ShowMessagePopup(OStrings.O_ProducteevView_FailedCreateTask, 15000, ProducteevMessageStyle.Error);
                    }

                    callback(exception == null);
                    op.Successful = exception == null;
                    op.Dispose();
                });
            });
        }

        /// <summary>
        /// Status 0 means complete and 1 open, so complete=true sends 0. On success the updated
        /// task is broadcast so each handler holding it, this one included, swaps it in. The
        /// callback runs directly on the provider's reply, not on the form thread, and gets true
        /// when the returned status is 0 (1 is assumed if the field is missing), or null when no
        /// object came back.
        /// </summary>
        public void UpdateTaskStatus(string taskId, bool complete, Action<bool?, Exception> callback)
        {
            var op = new ODC("UpdateTaskStatus", taskId);
            op.AddOperationData(complete);
            _provider.TaskService.UpdateTask(taskId, false, complete ? 0 : 1, null, null, null, (jsonObject, exception) =>
            {
                if (exception != null)
                {
                    _log.ErrorFormatEx("Failed to update task status [{0}] [{1}]", exception, taskId, complete);
                    OutlookContext.Context.InvokeFormAsync(delegate
                    {
                        _region.ProducteevViewControl.ShowMessagePopup(OStrings.O_ProducteevView_FailedUpdateStatus, 15000, ProducteevMessageStyle.Error);
                    });
                }
                else
                {
                    OutlookContext.Context.InvokeAsync(this, new ProducteevTaskUpdatedEventArgs(jsonObject["task"].GetString("id"), jsonObject["task"]));
                }
                callback(jsonObject == null ? (bool?)null : jsonObject["task"].TryGetInteger("status", 1) == 0, exception);
                op.Successful = exception == null;
                op.Dispose();
            });
        }

        /// <summary>
        /// Same flow as UpdateTaskStatus; the callback receives the priority the server returned, 0
        /// if the field is absent, or null when no object came back.
        /// </summary>
        public void UpdateTaskPriority(string taskId, int priority, Action<int?, Exception> callback)
        {
            var op = new ODC("UpdateTaskPriority", taskId);
            op.AddOperationData(priority);
            _provider.TaskService.UpdateTask(taskId, false, null, null, priority, null, (jsonObject, exception) =>
            {
                if (exception != null)
                {
                    _log.ErrorFormatEx("Failed to update task priority [{0}] [{1}]", exception, taskId, priority);
                    OutlookContext.Context.InvokeFormAsync(delegate
                    {
                        _region.ProducteevViewControl.ShowMessagePopup(OStrings.O_ProducteevView_FailedUpdatePriority, 15000, ProducteevMessageStyle.Error);
                    });
                }
                else
                {
                    OutlookContext.Context.InvokeAsync(this, new ProducteevTaskUpdatedEventArgs(jsonObject["task"].GetString("id"), jsonObject["task"]));
                }
                callback(jsonObject == null ? (int?)null : jsonObject["task"].TryGetInteger("priority", 0), exception);
                op.Successful = exception == null;
                op.Dispose();
            });
        }

        public void RefreshTasks()
        {
            LoadTasks();
        }

        public void LoadMoreItems()
        {
            LoadNextTasksPage();
        }

        public void CloseView()
        {
            CloseProducteevView();
        }

        /// <summary>
        /// Builds the text carried when a task is dragged: the prefix followed by a JSON object
        /// holding the provider id as nid and the task's id, title and url.
        /// OutlookEventsOnNewInspector reads these same four keys back.
        /// </summary>
        public string GetDragDropString(JsonObject jsonObject)
        {
            ArgChecker.AssertArgNotNull(jsonObject, "jsonObject");
            var data = new Dictionary<string, JsonObject> { { "nid", JsonObject.Create(_provider.ProviderId) }, { "id", jsonObject["id"] }, { "title", jsonObject["title"] }, { "url", jsonObject["url"] } };

            return MinevioTaskDragDrop + (string)JsonObject.Create(data);
        }

        #endregion

        #region ---===== [Event Handlers] =====---

        private void OnProducteevProviderChangedEvent(object sender, ProducteevProvidersChangedEventArgs e)
        {
            // Only closes when no providers remain; other provider changes leave the view as it
            // is.
            if (OutlookContext.Context.ProducteevManager.Providers.Count == 0)
            {
                CloseProducteevView();
            }
        }

        private void OnExplorerBeforeItemPaste(IntPtr explorerId, IExplorer explorer, object content, IMAPIFolder target)
        {
            // Only pastes into this region's explorer whose content is a string starting with the
            // prefix count; the time stamp opens the one-second window checked in
            // OutlookEventsOnNewInspector.
            if (explorerId == _region.WindowHandle)
            {
                if (content is string text && text.StartsWith(MinevioTaskDragDrop))
                {
                    _log.Info("Explorer item paste detected for task drag-drop...");
                    _lastDragDropTime = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Called when a new inspector (appointment) is created
        /// </summary>
        /// <param name="inspectorId">Inspector handle</param>
        /// <param name="inspector">IInspector instance</param>
        private void OutlookEventsOnNewInspector(IntPtr inspectorId, IInspector inspector)
        {
            try
            {
                // An inspector qualifies only if it opens within one second of the last tagged
                // paste: a paste at 10.2 s followed by an inspector at 10.9 s qualifies, one at
                // 11.3 s does not.
                if (DateTime.Now - _lastDragDropTime < TimeSpan.FromSeconds(1))
                {
                    using var op = new ODC("TaskCalendarDragDrop", inspectorId);

                    // Get the inspector item to check for drag-drop meta-data
                    using var item = ComReleaser.Create<object>(inspector.CurrentItem);
                    // Only appointment items are converted; anything else is logged with its
                    // message class and left alone.
                    if (item.ComObject is IAppointmentItem appItem)
                    {
                        var itemText = appItem.Body;
                        // A null body throws here and ends in the catch below.
                        if (itemText.StartsWith(MinevioTaskDragDrop))
                        {
                            _log.InfoFormat("Drag-drop task new inspector event detected... [{0}] [{1}]", inspectorId, itemText);

                            // Configure it all like the "Add to calendar" menu command
                            var data = JsonObject.Deserialize(itemText.Substring(MinevioTaskDragDrop.Length));

                            // The billing information carries the encoded provider and task ids,
                            // the subject is built from the task title, and the body is replaced
                            // by the task url, which drops the drag text.
                            appItem.BillingInformation = ProducteevUtils.EncodeProducteevNotificationItem(data.GetString("nid"), data.GetString("id"));
                            appItem.Subject = string.Format(OStrings.O_Producteev_AddToCalendar_Subject, data.GetString("title"));
                            appItem.Body = data.GetString("url");
                            appItem.Save();

                            // The original position is kept so it can be restored before closing;
                            // meanwhile the window sits far off-screen.
                            var orgLeft = inspector.Left;
                            var orgTop = inspector.Top;
                            inspector.Left = -99999;
                            inspector.Top = -9999;

                            // Hide it from the toolbar
                            Win32Helper.HideWindowFromToolbar(inspectorId);

                            // Close the inspector so that the new item will be added directly to the folder
                            SolvaTraContext.Context.InvokeFormAsync(delegate
                            {
                                // Runs on the form thread after this handler returns; the position
                                // is put back only for a normal window, then the inspector is
                                // closed without saving changes, since the item was already saved
                                // above.
                                ComReleaser.Increment(inspector);
                                using var releaseInspector = ComReleaser.Create(inspector);

                                _log.InfoFormat("Close drag-drop appointment create inspector... [{0}]", inspectorId);
                                User32.ShowWindow(inspectorId, ShowWindowCommand.SW_HIDE);

                                if (inspector.WindowState == OlWindowState.olNormalWindow)
                                {
                                    inspector.Left = orgLeft;
                                    inspector.Top = orgTop;
                                }

                                inspector.Close(OlInspectorClose.olDiscard);
                            });

                            // Success is recorded when the close is scheduled, not when it
                            // completes.
                            op.Successful = true;
                        }
                        else
                        {
                            _log.WarnFormat("No drag-drop identifier found in item body [{0}]", itemText);
                        }
                    }
                    else
                    {
                        _log.WarnFormat("Not appointment item in drag-drop inspector detected [{0}]", OutlookHelper.GetOutlookItemMessageClass(item.ComObject));
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is not rethrown; if it happened before the close was scheduled, the
                // inspector stays open as Outlook created it.
                _log.Error("Failed to create task appointment after drag-drop", ex);
            }
        }

        private void OnShowProducteevViewEvent(object sender, ShowProducteevViewEventArgs args)
        {
            // Each explorer has its own handler, so only the one whose window sent the event
            // reacts. The folder switch comes before ShowRegion and the load, and the shown event
            // raised last tells other listeners that this control took the table view; this
            // handler ignores it because Control is ProducteevView.
            if (_region.WindowHandle == args.SenderExplorerId)
            {
                AnalyticsUtils.SetFlag(AnalyticsState.OpenedProducteevView);
                OutlookContext.Context.AppFolderHandler.SwitchToAppFolder(_region.WindowHandle);
                _region.ShowRegion();
                ResetView(args.NetworkId);
                LoadTasks();
                OutlookContext.Context.InvokeAsync(this, new MultiRegionControlShownEventArgs(_region.WindowHandle, CustomExplorerRegionLocation.TableView, MultiRegionControlShownEventArgs.MultiRegionControl.ProducteevView));
            }
        }

        private void OnShowProducteevCalendarViewEvent(object sender, ShowProducteevCalendarViewEventArgs args)
        {
            // Calendar variant: no folder switch and no shown event, so the view stays over the
            // calendar folder.
            if (_region.WindowHandle == args.SenderExplorerId)
            {
                AnalyticsUtils.SetFlag(AnalyticsState.OpenedProducteevCalendarView);
                _region.ShowRegion();
                ResetView(args.NetworkId);
                LoadTasks();
            }
        }

        /// <summary>
        /// Starts a new, empty task list for the given provider id. When resetFilters is true, as
        /// in the show events, alias and sort come from the values CloseProducteevView cached, if
        /// any; the Provider setter passes false so they stay as they are. _switchToLastFolder is
        /// re-armed on every reset.
        /// </summary>
        private void ResetView(string networkId, bool resetFilters = true)
        {
            _tasksItems = new List<JsonObject>();
            _tasksIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            _filterObject = null;
            _switchToLastFolder = true;
            _provider = OutlookContext.Context.ProducteevManager.GetProviderById(networkId);
            if (resetFilters)
            {
                var viewData = OutlookContext.Context.OutlookCache.ProducteevViewData;
                if (viewData != null)
                {
                    _alias = viewData.Alias;
                    _sort = viewData.Sort;
                    _sortOrder = viewData.SortOrder;
                }
            }
        }

        private void OnProducteevTaskUpdatedEvent(object sender, ProducteevTaskUpdatedEventArgs args)
        {
            // Raised by the update methods of any handler; only handlers whose list holds the id
            // react. The task is replaced at the same index so the list order is kept, and the
            // redraw is marshalled to the form thread.
            if (_tasksIds != null && _tasksIds.Contains(args.TaskId))
            {
                for (int i = 0; i < _tasksItems.Count; i++)
                {
                    if (_tasksItems[i].GetString("id").Equals(args.TaskId, StringComparison.OrdinalIgnoreCase))
                    {
                        _tasksItems.RemoveAt(i);
                        _tasksItems.Insert(i, args.JsonObject);
                        OutlookContext.Context.InvokeFormAsync(delegate
                        {
                            _region.ProducteevViewControl.ShowTasksList(_tasksItems, _hasMoreTasks, false, 0);
                        });
                        break;
                    }
                }
            }
        }

        #endregion

        #region ---===== [Private Methods] =====---

        private void LoadTasks()
        {
            // Starting from page 1 and clearing the control and explorer selection first makes the
            // first reply rebuild the list rather than append to it.
            _nextPage = 1;
            _region.ProducteevViewControl.Clear(false);
            _region.ProducteevViewControl.UpdateViewFilter(true);
            _region.ProducteevViewControl.ShowMessage(OStrings.O_ProducteevView_LoadingTasks);
            OutlookHelper.ClearSelectedItemAndContacts(this, _region.WindowHandle);
            LoadNextTasksPage();
        }

        private void LoadNextTasksPage()
        {
            // Cancelling the previous handle means only the most recent request, whether a reload
            // or a next page, can update the list. Pages hold 20 tasks, and _nextPage++ sends the
            // current number before advancing it: page 1 is sent and _nextPage becomes 2.
            _operationHandle.Cancel();
            _operationHandle = new OperationHandle();
            var op = new ODC("LoadTasks", string.Format("{0}|{1}|{2}", _alias, _sort, _sortOrder));
            // The lambda uses the handle this request was issued with, so a newer request
            // replacing the field doesn't affect which handle the callback checks.
            var opHandle = _operationHandle;
            _provider.TaskService.GetTasks(_filterObject, _alias, _sort, _sortOrder, _nextPage++, 20, opHandle, (jsonObject, exception) => OnTasksDataCallback(20, opHandle, jsonObject, exception, op));
        }

        private void OnTasksDataCallback(int pageSize, OperationHandle opHandle, JsonObject jsonObject, Exception exception, ODC op)
        {
            // Cancellation is checked on the reply thread and again on the form thread, because a
            // newer request may cancel this one between the two checks; a cancelled reply only
            // cancels its op.
            if (!opHandle.IsCanceled)
            {
                SolvaTraContext.Context.InvokeFormAsync(delegate
                {
                    if (!opHandle.IsCanceled)
                    {
                        if (exception == null)
                        {
                            // Reset tasks only on the first page
                            if (_nextPage < 3)
                            {
                                // When page 1 replies, _nextPage is already 2, and once page 2 has
                                // been requested it is 3, so the test _nextPage < 3 picks out the
                                // first page.
                                _tasksItems = new List<JsonObject>();
                                _tasksIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                            }
                            // An empty or missing tasks array ends paging: on the first page it
                            // shows the no-tasks message, and on a later page it redraws the tasks
                            // already held with nothing more to load.
                            if (jsonObject.TryGetArray("tasks", false).IsNullOrEmpty())
                            {
                                _hasMoreTasks = false;
                                if (_nextPage < 3)
                                {
                                    _region.ProducteevViewControl.ShowMessage(OStrings.O_ProducteevView_NoTasks);
                                }
                                else
                                {
                                    _region.ProducteevViewControl.ShowTasksList(_tasksItems, false, true, 0);
                                }
                                op.AddOperationData(0);
                            }
                            else
                            {
                                var tasksItems = jsonObject["tasks"].Array;

                                MergeNextPageTasks(tasksItems);

                                // A full page suggests more may follow: 20 returned tasks set
                                // _hasMoreTasks and 13 clear it. The count covers the raw page,
                                // before duplicates are dropped.
                                _hasMoreTasks = pageSize <= tasksItems.Length;
                                _region.ProducteevViewControl.ShowTasksList(_tasksItems, _hasMoreTasks, true, 0);

                                op.AddOperationData(tasksItems.Length);
                                op.AddOperationData(_hasMoreTasks);
                            }
                        }
                        else
                        {
                            // A failed load replaces the list with an error message and leaves
                            // _tasksItems as it was.
                            _region.ProducteevViewControl.ShowMessage(OStrings.O_ProducteevView_FailedLoad);
                        }

                        op.Successful = exception == null;
                        op.Dispose();
                    }
                    else
                    {
                        op.Cancel();
                    }
                });
            }
            else
            {
                op.Cancel();
            }
        }

        /// <summary>
        /// Appends tasks in reply order and skips ids already held, so a task that moved across a
        /// page boundary between requests shows only once and its first copy stays.
        /// </summary>
        private void MergeNextPageTasks(IEnumerable<JsonObject> nextTasks)
        {
            foreach (var jsonObject in nextTasks)
            {
                var fileId = jsonObject.GetString("id");
                if (!_tasksIds.Contains(fileId))
                {
                    _tasksItems.Add(jsonObject);
                    _tasksIds.Add(fileId);
                }
            }
        }

        /// <summary>
        /// Cancels any pending page load, hides and clears the region, and caches alias, sort and
        /// order for the next show. A list region then returns to the previous folder unless
        /// another control took the table view, and clears the explorer selection; a calendar
        /// region stays in place.
        /// </summary>
        private void CloseProducteevView()
        {
            _log.Info("Close producteev view...");
            if (_operationHandle != null && !_operationHandle.IsCanceled)
            {
                _operationHandle.Cancel();
            }
            _region.HideRegion();
            _region.ProducteevViewControl.Clear(true);
            OutlookContext.Context.OutlookCache.ProducteevViewData = new CachedProducteevViewData(_alias, _sort, _sortOrder);
            if (!_region.IsCalendarView)
            {
                if (_switchToLastFolder)
                {
                    OutlookContext.Context.AppFolderHandler.BackToLastFolder(_region.WindowHandle);
                }
                OutlookHelper.ClearSelectedItemAndContacts(this, _region.WindowHandle);
            }
        }

        private void OnExplorerFolderChangedEvent(object sender, ExplorerFolderChangedEventArgs args)
        {
            // A calendar region closes when its explorer leaves the calendar folder, and a list
            // region closes when its explorer leaves the application folder, in both cases only
            // while the view is on.
            if (_region.IsCalendarView)
            {
                if (_region.ViewOn && args.SenderExplorerId == _region.WindowHandle && args.FolderIdentity != OutlookFolderIdentity.Calendar)
                {
                    _log.InfoFormat("Folder switch to non calendar folder, close producteev calendar view... [{0}]", args.FolderEntryId);
                    CloseProducteevView();
                }
            }
            else if (_region.ViewOn && args.SenderExplorerId == _region.WindowHandle && args.FolderIdentity != OutlookFolderIdentity.MinevioApplicationFolder)
            {
                _log.InfoFormat("Folder switch to non app folder, close producteev view... [{0}]", args.FolderEntryId);
                CloseProducteevView();
            }
        }

        private void OnMultiRegionControlShownEvent(object sender, MultiRegionControlShownEventArgs args)
        {
            // Fires when a different control takes this explorer's table view. With the folder
            // grid view the close still goes back to the previous folder; any other control clears
            // _switchToLastFolder first, so the explorer's folder is left as it is.
            if (_region.Visible && args.SenderExplorerId == _region.WindowHandle && args.Location == CustomExplorerRegionLocation.TableView && args.Control != MultiRegionControlShownEventArgs.MultiRegionControl.ProducteevView)
            {
                _log.InfoFormat("Another region control opened, close producteev view... [{0}]", args.Control);
                if (args.Control != MultiRegionControlShownEventArgs.MultiRegionControl.FolderGridView)
                {
                    _switchToLastFolder = false;
                }
                CloseProducteevView();
            }
        }

        #endregion
    }
}
