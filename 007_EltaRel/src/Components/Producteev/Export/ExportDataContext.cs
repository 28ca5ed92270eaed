/*
 * Shared state between the export form and the export handler: the gathered task list groups, the
 * chosen provider and project, and the current operation handle. ExportTasks starts a run and
 * raises ExportClicked, the handler does the work and reports progress through the handle, and
 * CompleteExport ends the run. Cancel can stop the run at any point. Progress, data and completion
 * events are marshalled to the form thread through SolvaTraContext, while ExportClicked runs on
 * the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolvaTra.Common.Context;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects.Producteev;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Providers.Producteev;

namespace EltaRel.Components.Producteev.Export
{
    internal sealed class ExportDataContext
    {
        private readonly IEnumerable<TaskListsGroup> _taskListsGroups;
        /// <summary>
        /// True while a progress notification is queued to the form thread; further progress
        /// updates are dropped until it runs.
        /// </summary>
        private bool _progressChangedInvoked;
        private IOperationHandle _exportOperation;

        public event Action ExportClicked;
        public event Action ExportCompleted;
        public event Action DataChanged;
        public event Action ProgressChanged;

        public bool IsExporting
        {
            // False before the first export and after CompleteExport clears the handle. It is also
            // false once the handle is cancelled, even though the handle is not cleared then.
            get { return _exportOperation != null && !_exportOperation.IsCanceled; }
        }

        public IEnumerable<TaskListsGroup> TaskListsGroups
        {
            get { return _taskListsGroups; }
        }

        public IEnumerable<TaskList> SelectedTaskLists
        {
            get
            {
                // The query is deferred, so each enumeration reflects the lists' current Checked
                // flags.
                return from @group in _taskListsGroups
                       from list in @group.Lists
                       where list.Checked
                       select list;
            }
        }

        public ProducteevProvider Network { get; set; }
        public ProducteevProject Project { get; set; }

        public IOperationHandle OperationHandle
        {
            get { return _exportOperation; }
        }

        public ExportDataContext(IEnumerable<TaskListsGroup> taskListsGroups)
        {
            _taskListsGroups = taskListsGroups;
        }

        public void ExportTasks()
        {
            // Store the last export to project in the cache.
            OutlookContext.Context.OutlookCache.SetNetworkLastUsedProject(Project, true);

            _exportOperation = new OperationHandle();
            _exportOperation.ProgressUpdate += OnProgressChanged;

            // Counters are reset on every list, checked or not, so results from an earlier run
            // don't linger.
            foreach (var list in TaskListsGroups.SelectMany(group => group.Lists))
            {
                list.SuccessCount = 0;
                list.FailedCount = 0;
            }

            OnDataChanged();
            // DataChanged runs synchronously on the form before ExportClicked, which runs directly
            // on this thread.
            OnExportClicked();
        }

        public void CompleteExport()
        {
            _exportOperation = null;
            OnDataChanged();
            OnExportCompleted();
        }

        public int GetTotalTasksCount()
        {
            // Two checked lists with 3 and 5 entry ids give 8; unchecked lists add nothing.
            return SelectedTaskLists.Sum(list => list.EntryIds.Count);
        }

        public void Cancel()
        {
            if (_exportOperation != null)
            {
                _exportOperation.Cancel();
            }
        }

        #region Events Firing

        private void OnProgressChanged(double progress)
        {
            Action handler = ProgressChanged;
            if (handler != null && !_progressChangedInvoked)
            {
                _progressChangedInvoked = true;
                SolvaTraContext.Context.InvokeFormAsync(() =>
                {
                    _progressChangedInvoked = false;
                    // Read again on the form thread, because subscribers may have changed while
                    // the call was queued.
                    handler = ProgressChanged;
                    if (handler != null)
                    {
                        handler();
                    }
                });
            }
        }

        private void OnDataChanged()
        {
            Action handler = DataChanged;
            if (handler != null)
            {
                SolvaTraContext.Context.InvokeForm(handler);
            }
        }

        private void OnExportClicked()
        {
            Action handler = ExportClicked;
            if (handler != null)
            {
                handler();
            }
        }

        private void OnExportCompleted()
        {
            Action handler = ExportCompleted;
            if (handler != null)
            {
                SolvaTraContext.Context.InvokeFormAsync(handler);
            }
        }

        #endregion Events Firing
    }
}
