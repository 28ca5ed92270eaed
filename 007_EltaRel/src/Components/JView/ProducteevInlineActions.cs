/*
 * Carries out inline edits to a Producteev task shown in a jView region (labels, assignees,
 * followers, subtasks, schedule, repeat, status, title, priority) and opens a calendar appointment
 * for the task. Each edit checks the current item, its provider, connectivity, the pause flag and
 * the user's permissions, bumps a per-field request counter, and calls the provider's task
 * service. The asynchronous reply goes through HandleProducteevResponse or
 * HandleProducteevSubtaskResponse, which switch to the form thread, drop replies for an item that
 * has been replaced, decrement the counter in ProcessResponse and patch the held task JSON.
 * Conflicts and errors pause further edits and ask the jView handler to reload, waiting until no
 * request is still running. SetTaskItem with new data lifts the pause.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SolvaTra.Common.Context;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects.Producteev;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Providers.Producteev;
using EltaRel.Components.JView.Items;
using EltaRel.Components.JView.JsonWrap;
using EltaRel.Components.Producteev;
using EltaRel.UI.JView;
using EltaRel.UI.Producteev;

using SolvaTra.Common;
using SolvaTra.Outlook.Common.Interop;
using SolvaTra.Outlook.Common.Strings;

namespace EltaRel.Components.JView
{
  /// <summary>
  /// Holds per-item state: the displayed item and its JSON, the user's permissions on it, and one
  /// in-flight request counter per editable field. Dispose must be called so the task-updated event
  /// holder stops referencing this instance.
  /// </summary>
  internal sealed class ProducteevInlineActions : IProducteevInlineActions, IDisposable
  {
    /// <summary>
    /// Logger named after the declaring type, found through reflection on the current method.
    /// </summary>
    private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private readonly IJViewRegion _jViewRegion;
    private readonly JViewHandler _jViewHandler;
    /// <summary>
    /// Identity of this reference is what IsItemChanged compares against, so replies for an older
    /// item are recognised by reference, not by task id.
    /// </summary>
    private ProducteevJViewItem _currentItem;
    private ProducteevJViewJson _currentItemJson;
    private ProducteevTaskPermissions _permissions;
    /// <summary>
    /// Count of requests sent but not yet processed, per field; a field is "updating" while its
    /// count is above zero.
    /// </summary>
    private readonly Dictionary<TaskInlineEditingField, int> _runningInlineRequests;
    /// <summary>
    /// Set by ReloadItem and cleared only by SetTaskItem; while set, ValidateProducteevCurrentItem
    /// rejects every new edit.
    /// </summary>
    private bool _updatesPaused;

    public ProducteevInlineActions(IJViewRegion jViewRegion, JViewHandler jViewHandler)
    {
      _jViewRegion = jViewRegion;
      _jViewHandler = jViewHandler;
      // Every enum value is seeded with 0 here and in SetTaskItem, so the indexer reads in the
      // IsUpdating properties and the ++/-- in the edit methods never meet a missing key.
      _runningInlineRequests = new Dictionary<TaskInlineEditingField, int>();
      foreach (TaskInlineEditingField field in Enum.GetValues(typeof(TaskInlineEditingField)))
        _runningInlineRequests[field] = 0;
      // Subscribes so that updates broadcast by other instances for the same task trigger a reload
      // here; Dispose removes the handler.
      SolvaTraContext.Context.GetEventHolder<ProducteevTaskUpdatedEventArgs>().Event += OnProducteevTaskUpdated;
    }

    public void Dispose()
    {
      SolvaTraContext.Context.GetEventHolder<ProducteevTaskUpdatedEventArgs>().Event -= OnProducteevTaskUpdated;
    }

    /// <summary>
    /// Installs the item and JSON to edit, and is the only place that clears the pause flag, so
    /// each reload ends by calling it with the new data.
    /// </summary>
    public void SetTaskItem(ProducteevJViewItem item, ProducteevJViewJson json)
    {
      // Must run on the main thread, the same thread the reply handlers use through InvokeForm, so
      // the counters and JSON are not touched from two threads.
      SolvaTraContext.Context.ValidateMainThread();

      // A different item reference (or no current item) discards pending counts: replies for the
      // old item are skipped by IsItemChanged and would never decrement them.
      if (IsItemChanged(item))
      {
        // Reset request counters
        foreach (TaskInlineEditingField field in Enum.GetValues(typeof(TaskInlineEditingField)))
          _runningInlineRequests[field] = 0;
        // With a new item and a null json, permissions stay None, so every ValidatePermissions
        // call fails until JSON with permissions arrives; for the same item a null json keeps the
        // old permissions.
        _permissions = ProducteevTaskPermissions.None;
      }

      _updatesPaused = false;
      _currentItem = item;
      _currentItemJson = json;
      if (json != null)
        _permissions = json.Permissions;
    }

    /// <summary>
    /// Decides whether newly loaded data should replace the held data: true when either side is
    /// missing, when the new updated_at is at or after the old one, or when notes_count differs.
    /// Example: old updated_at 10:30 and new 10:29 with equal notes counts gives false, which is
    /// why ReloadItem(true) moves the old timestamp back one minute.
    /// </summary>
    internal static bool IsJViewDataUpdated(ProducteevJViewJson newData, ProducteevJViewJson oldData)
    {
      if (newData == null || oldData == null)
        return true;

      try
      {
        var newTask = newData.Json["task"];
        var oldTask = oldData.Json["task"];
        // A lifted comparison with a null date on either side is false, so a missing updated_at
        // falls through to the notes count check.
        if (newTask.TryGetDateTime("updated_at", (DateTime?)null) >= oldTask.TryGetDateTime("updated_at", (DateTime?)null))
          return true;
        // Two missing notes counts compare equal, so that case alone does not mark the data as
        // updated.
        if (newTask.TryGetLong("notes_count", (long?)null) != oldTask.TryGetLong("notes_count", (long?)null))
          return true;
      }
      catch (Exception ex)
      {
        _log.Warn("Exception in jView data compare", ex);
        // Any failure reading the task JSON, such as a missing "task" key, is treated as updated
        // so the new data is taken.
        return true;
      }

      return false;
    }

    #region Implementation of IProducteevInlineActions

    /// <summary>
    /// True from a ReloadItem call until the next SetTaskItem.
    /// </summary>
    bool IProducteevInlineActions.UpdatesPaused
    {
      get
      {
        return _updatesPaused;
      }
    }

    bool IProducteevInlineActions.IsUpdating
    {
      get
      {
        // True while any field has an unprocessed request; ReloadItem and ProcessResponse use this
        // to put off the reload until the last reply is in.
        return _runningInlineRequests.Values.Any(count => count > 0);
      }
    }

    bool IProducteevInlineActions.IsUpdatingStatus
    {
      get
      {
        return _runningInlineRequests[TaskInlineEditingField.Status] > 0;
      }
    }

    bool IProducteevInlineActions.IsUpdatingTitle
    {
      get
      {
        return _runningInlineRequests[TaskInlineEditingField.Title] > 0;
      }
    }

    bool IProducteevInlineActions.IsUpdatingPriority
    {
      get
      {
        return _runningInlineRequests[TaskInlineEditingField.Priority] > 0;
      }
    }

    bool IProducteevInlineActions.IsUpdatingSchedule
    {
      get
      {
        return _runningInlineRequests[TaskInlineEditingField.Schedule] > 0;
      }
    }

    bool IProducteevInlineActions.IsUpdatingRepeat
    {
      get
      {
        return _runningInlineRequests[TaskInlineEditingField.Repeat] > 0;
      }
    }

    bool IProducteevInlineActions.IsRunningAssigneesRequests
    {
      get
      {
        return _runningInlineRequests[TaskInlineEditingField.Assignee] > 0;
      }
    }

    bool IProducteevInlineActions.IsRunningFollowersRequests
    {
      get
      {
        return _runningInlineRequests[TaskInlineEditingField.Follower] > 0;
      }
    }

    bool IProducteevInlineActions.IsRunningLabelsRequests
    {
      get
      {
        return _runningInlineRequests[TaskInlineEditingField.Label] > 0;
      }
    }

    bool IProducteevInlineActions.IsRunningSubtasksRequests
    {
      get
      {
        return _runningInlineRequests[TaskInlineEditingField.Subtask] > 0;
      }
    }

    /// <summary>
    /// When the item check fails the method returns without calling callback; only a permission
    /// failure reports false.
    /// </summary>
    void IProducteevInlineActions.AddLabel(ProducteevLabel label, Action<bool> callback)
    {
      ProducteevJViewItem currentItem;
      ProducteevProvider provider;

      if (!ValidateProducteevCurrentItem(out currentItem, out provider))
        return;
      if (!ValidatePermissions(ProducteevTaskPermissions.CanEditLabels))
      {
        callback(false);
        return;
      }

      // The ODC object is created before the call and always disposed in the response handler
      // after its Successful flag is set.
      var opp = new ODC("AddTaskLabel", currentItem.TaskId);
      _runningInlineRequests[TaskInlineEditingField.Label]++;
      provider.TaskService.AddLabel(currentItem.TaskId, label, null, ex =>
        {
          JsonObject json = null;
          // On success the new label is also written into the held task JSON so the view can show
          // it without reloading.
          if (ex == null && !IsItemChanged(currentItem))
          {
            SolvaTraContext.Context.InvokeForm(() =>
              {
                // Checked again on the form thread, because the item may have been replaced
                // between the worker-side check and this block running.
                if (IsItemChanged(currentItem))
                  return;
                // Label entry in the shape the task JSON uses; colors become HTML strings through
                // ColorTranslator.ToHtml.
                var labelJson = new Dictionary<string, JsonObject>
                  {
                    { "id", JsonObject.Create(label.Id) },
                    { "title", JsonObject.Create(label.Name) },
                    { "foreground_color", JsonObject.Create(ColorTranslator.ToHtml(label.ForegroundColor)) },
                    { "background_color", JsonObject.Create(ColorTranslator.ToHtml(label.BackgroundColor)) }
                  };
                var task = _currentItemJson.Json["task"];
                var currentLabels = task.TryGetArray("labels");
                // No labels yet starts a one-element array; otherwise the array is copied into one
                // a slot longer with the new label last, since the JSON array is replaced, not
                // grown.
                if (currentLabels.IsNullOrEmpty())
                  task["labels"] = JsonObject.Create(new[] { JsonObject.Create(labelJson) });
                else
                {
                  var newLabels = new JsonObject[currentLabels.Length + 1];
                  Array.Copy(currentLabels, newLabels, currentLabels.Length);
                  newLabels[currentLabels.Length] = JsonObject.Create(labelJson);
                  task["labels"] = JsonObject.Create(newLabels);
                }
                // json stays null unless this block changed the data; HandleProducteevResponse
                // broadcasts its "task" part only when it is set.
                json = _currentItemJson.Json;
              });
          }

          // Runs for both success and failure, so the Label counter is always handed to
          // ProcessResponse when the item is unchanged.
          HandleProducteevResponse(currentItem, json, ex, TaskInlineEditingField.Label, opp, callback);
        });
    }

    void IProducteevInlineActions.RemoveLabel(ProducteevLabel label, Action<bool> callback)
    {
      ProducteevJViewItem currentItem;
      ProducteevProvider provider;

      if (!ValidateProducteevCurrentItem(out currentItem, out provider))
        return;
      if (!ValidatePermissions(ProducteevTaskPermissions.CanEditLabels))
      {
        callback(false);
        return;
      }

      var opp = new ODC("RemoveTaskLabel", currentItem.TaskId);
      _runningInlineRequests[TaskInlineEditingField.Label]++;
      provider.TaskService.RemoveLabel(currentItem.TaskId, label, null, ex =>
        {
          JsonObject json = null;
          if (ex == null && !IsItemChanged(currentItem))
          {
            SolvaTraContext.Context.InvokeForm(() =>
              {
                if (IsItemChanged(currentItem))
                  return;
                var task = _currentItemJson.Json["task"];
                // Unlike AddLabel this reads "labels" directly and keeps every entry whose id
                // differs from the removed label's id.
                var currentLabels = task["labels"].Array;
                if (!currentLabels.IsNullOrEmpty())
                {
                  var newLabels = currentLabels.Where(l => (string)l["id"] != label.Id).ToArray();
                  task["labels"] = JsonObject.Create(newLabels);
                  // Set only when there were labels to filter; otherwise json stays null and no
                  // update is broadcast.
                  json = _currentItemJson.Json;
                }
              });
          }

          HandleProducteevResponse(currentItem, json, ex, TaskInlineEditingField.Label, opp, callback);
        });
    }

    void IProducteevInlineActions.AddAssignee(ProducteevContact assignee, Action<bool> callback)
    {
      ProducteevJViewItem currentItem;
      ProducteevProvider provider;

      if (!ValidateProducteevCurrentItem(out currentItem, out provider))
        return;
      if (!ValidatePermissions(ProducteevTaskPermissions.CanEditAssignee))
      {
        callback(false);
        return;
      }

      var opp = new ODC("AddTaskAssignee", currentItem.TaskId);
      _runningInlineRequests[TaskInlineEditingField.Assignee]++;
      // Passes null JSON, so a success broadcasts nothing and the held JSON is left as it is; the
      // assignee list is not patched locally.
      provider.TaskService.AddAssignee(currentItem.TaskId, assignee, null, ex => HandleProducteevResponse(currentItem, null, ex, TaskInlineEditingField.Assignee, opp, callback));
    }

    void IProducteevInlineActions.RemoveAssignee(ProducteevContact assignee, Action<bool> callback)
    {
      ProducteevJViewItem currentItem;
      ProducteevProvider provider;

      if (!ValidateProducteevCurrentItem(out currentItem, out provider))
        return;
      if (!ValidatePermissions(ProducteevTaskPermissions.CanEditAssignee))
      {
        callback(false);
        return;
      }

      var opp = new ODC("RemoveTaskAssignee", currentItem.TaskId);
      _runningInlineRequests[TaskInlineEditingField.Assignee]++;
      provider.TaskService.RemoveAssignee(currentItem.TaskId, assignee, null, ex => HandleProducteevResponse(currentItem, null, ex, TaskInlineEditingField.Assignee, opp, callback));
    }

    void IProducteevInlineActions.AddFollower(ProducteevContact follower, Action<bool> callback)
    {
      ProducteevJViewItem currentItem;
      ProducteevProvider provider;

      if (!ValidateProducteevCurrentItem(out currentItem, out provider))
        return;
      if (!ValidatePermissions(ProducteevTaskPermissions.CanEditFollowers))
      {
        callback(false);
        return;
      }

      var opp = new ODC("AddTaskFollower", currentItem.TaskId);
      _runningInlineRequests[TaskInlineEditingField.Follower]++;
      provider.TaskService.AddFollower(currentItem.TaskId, follower, null, ex => HandleProducteevResponse(currentItem, null, ex, TaskInlineEditingField.Follower, opp, callback));
    }

    void IProducteevInlineActions.RemoveFollower(ProducteevContact follower, Action<bool> callback)
    {
      ProducteevJViewItem currentItem;
      ProducteevProvider provider;

      if (!ValidateProducteevCurrentItem(out currentItem, out provider))
        return;
      if (!ValidatePermissions(ProducteevTaskPermissions.CanEditFollowers))
      {
        callback(false);
        return;
      }

      var opp = new ODC("RemoveTaskFollower", currentItem.TaskId);
      _runningInlineRequests[TaskInlineEditingField.Follower]++;
      provider.TaskService.RemoveFollower(currentItem.TaskId, follower, null, ex => HandleProducteevResponse(currentItem, null, ex, TaskInlineEditingField.Follower, opp, callback));
    }

    /// <summary>
    /// Like the other edits, but the callback receives the subtask object, or null when permission
    /// is denied.
    /// </summary>
    void IProducteevInlineActions.CreateSubtask(string title, Action<ProducteevSubtask> callback)
    {
      ProducteevJViewItem currentItem;
      ProducteevProvider provider;

      if (!ValidateProducteevCurrentItem(out currentItem, out provider))
        return;
      if (!ValidatePermissions(ProducteevTaskPermissions.CanEditSubTask))
      {
        callback(null);
        return;
      }

      var opp = new ODC("CreateSubtask", currentItem.TaskId);
      _runningInlineRequests[TaskInlineEditingField.Subtask]++;
      // Goes through the subtask handler, which does not broadcast a task update.
      provider.TaskService.CreateSubtask(currentItem.TaskId, title, null, (subtask, ex) => HandleProducteevSubtaskResponse(currentItem, subtask, ex, TaskInlineEditingField.Subtask, opp, callback));
    }

    void IProducteevInlineActions.UpdateSubtask(string subtaskId, string title, int? status, Action<ProducteevSubtask> callback)
    {
      ProducteevJViewItem currentItem;
      ProducteevProvider provider;

      if (!ValidateProducteevCurrentItem(out currentItem, out provider))
        return;
      if (!ValidatePermissions(ProducteevTaskPermissions.CanEditSubTask))
      {
        callback(null);
        return;
      }

      var opp = new ODC("UpdateSubtask", currentItem.TaskId);
      _runningInlineRequests[TaskInlineEditingField.Subtask]++;
      // A null title or status is handed to the service as given.
      provider.TaskService.UpdateSubtask(currentItem.TaskId, subtaskId, title, status, null, (subtask, ex) => HandleProducteevSubtaskResponse(currentItem, subtask, ex, TaskInlineEditingField.Subtask, opp, callback));
    }

    void IProducteevInlineActions.DeleteSubtask(string subtaskId, Action<bool> callback)
    {
      ProducteevJViewItem currentItem;
      ProducteevProvider provider;

      if (!ValidateProducteevCurrentItem(out currentItem, out provider))
        return;
      if (!ValidatePermissions(ProducteevTaskPermissions.CanEditSubTask))
      {
        callback(false);
        return;
      }

      var opp = new ODC("RemoveSubtask", currentItem.TaskId);
      _runningInlineRequests[TaskInlineEditingField.Subtask]++;
      // Uses the boolean handler with null JSON, so nothing is broadcast or patched locally.
      provider.TaskService.DeleteSubtask(currentItem.TaskId, subtaskId, null, ex => HandleProducteevResponse(currentItem, null, ex, TaskInlineEditingField.Subtask, opp, callback));
    }

    void IProducteevInlineActions.UpdateTaskSchedule(TaskSchedule schedule, Action<bool> callback)
    {
      ProducteevJViewItem currentItem;
      ProducteevProvider provider;

      if (!ValidateProducteevCurrentItem(out currentItem, out provider))
        return;
      if (!ValidatePermissions(ProducteevTaskPermissions.CanEditSchedule))
      {
        callback(false);
        return;
      }

      var opp = new ODC("UpdateTaskSchedule", currentItem.TaskId);
      _runningInlineRequests[TaskInlineEditingField.Schedule]++;
      // The false argument is passed to the service as given; the returned JSON, if it holds a
      // "task" key, is broadcast by HandleProducteevResponse.
      provider.TaskService.UpdateTaskSchedule(currentItem.TaskId, false, schedule, null, (json, ex) =>
        HandleProducteevResponse(currentItem, json, ex, TaskInlineEditingField.Schedule, opp, succeed =>
          {
            if (succeed)
              _currentItemJson.Schedule = schedule;
            callback(succeed);
          }));
    }

    void IProducteevInlineActions.UpdateTaskRepeat(TaskRepeat repeatType, string repeatValue, Action<bool> callback)
    {
      ProducteevJViewItem currentItem;
      ProducteevProvider provider;

      if (!ValidateProducteevCurrentItem(out currentItem, out provider))
        return;
      if (!ValidatePermissions(ProducteevTaskPermissions.CanEditSchedule))
      {
        callback(false);
        return;
      }

      var opp = new ODC("UpdateTaskRepeat", currentItem.TaskId);
      _runningInlineRequests[TaskInlineEditingField.Repeat]++;
      provider.TaskService.UpdateTaskRepeat(currentItem.TaskId, false, repeatType, repeatValue, null, (json, ex) =>
        HandleProducteevResponse(currentItem, json, ex, TaskInlineEditingField.Repeat, opp, succeed =>
          {
            if (succeed)
            {
              // Type and value are stored together so the held JSON never mixes a new repeat type
              // with an old value.
              _currentItemJson.RepeatType = repeatType;
              _currentItemJson.RepeatValue = repeatValue;
            }
            callback(succeed);
          }));
    }

    void IProducteevInlineActions.UpdateTaskStatus(int status, Action<bool> callback)
    {
      ProducteevJViewItem currentItem;
      ProducteevProvider provider;

      if (!ValidateProducteevCurrentItem(out currentItem, out provider))
        return;
      if (!ValidatePermissions(ProducteevTaskPermissions.CanEditStatus))
      {
        callback(false);
        return;
      }

      var opp = new ODC("UpdateTaskStatus", currentItem.TaskId);
      _runningInlineRequests[TaskInlineEditingField.Status]++;
      // UpdateTask takes status, title and priority as separate nullable arguments; only status is
      // set here.
      provider.TaskService.UpdateTask(currentItem.TaskId, false, status, null, null, null, (json, ex) =>
        HandleProducteevResponse(currentItem, json, ex, TaskInlineEditingField.Status, opp, succeed =>
          {
            // If the server's copy reports a different status than the one requested, the item is
            // reloaded and the callback is not called, so the view waits for the new data.
            if (json != null)
            {
              // Example: requesting status 2 while the returned task still reads 1 pauses updates
              // and reloads instead of recording 2 locally.
              var freshJson = new ProducteevJViewJson(json);
              if (freshJson.Status != status)
              {
                ReloadItem();
                return;
              }
            }

            if (succeed)
              _currentItemJson.Status = status;
            callback(succeed);
          }));
    }

    void IProducteevInlineActions.UpdateTaskTitle(string title, Action<bool> callback)
    {
      ProducteevJViewItem currentItem;
      ProducteevProvider provider;

      if (!ValidateProducteevCurrentItem(out currentItem, out provider))
        return;
      if (!ValidatePermissions(ProducteevTaskPermissions.CanEditTitle))
      {
        callback(false);
        return;
      }

      var opp = new ODC("UpdateTaskTitle", currentItem.TaskId);
      _runningInlineRequests[TaskInlineEditingField.Title]++;
      // Same UpdateTask call with only the title argument set; the held title changes only after
      // success.
      provider.TaskService.UpdateTask(currentItem.TaskId, false, null, title, null, null, (json, ex) =>
        HandleProducteevResponse(currentItem, json, ex, TaskInlineEditingField.Title, opp, succeed =>
          {
            if (succeed)
              _currentItemJson.Title = title;
            callback(succeed);
          }));
    }

    void IProducteevInlineActions.UpdateTaskPriority(int priority, Action<bool> callback)
    {
      ProducteevJViewItem currentItem;
      ProducteevProvider provider;

      if (!ValidateProducteevCurrentItem(out currentItem, out provider))
        return;
      if (!ValidatePermissions(ProducteevTaskPermissions.CanEditPriority))
      {
        callback(false);
        return;
      }

      var opp = new ODC("UpdateTaskPriority", currentItem.TaskId);
      _runningInlineRequests[TaskInlineEditingField.Priority]++;
      // Only the priority argument is set; the held priority changes only after success.
      provider.TaskService.UpdateTask(currentItem.TaskId, false, null, null, priority, null, (json, ex) =>
        HandleProducteevResponse(currentItem, json, ex, TaskInlineEditingField.Priority, opp, succeed =>
          {
            if (succeed)
              _currentItemJson.Priority = priority;
            callback(succeed);
          }));
    }

    /// <summary>
    /// Opens a new calendar appointment for the current task; it checks neither permissions,
    /// connectivity nor the pause flag.
    /// </summary>
    void IProducteevInlineActions.AddToCalendar()
    {
      // Fields are copied to locals first so the item and JSON used below stay the same pair even
      // if SetTaskItem runs during the call.
      var taskJson = _currentItemJson;
      var currentItem = _currentItem;
      if (currentItem == null || taskJson == null)
        return;

      using (NDC.Push("OpenNewAppointment"))
      using (var opp = new ODC("OpenNewAppointment"))
      {
        try
        {
          _log.Info("Create new appointment item for producteev task...");
          // The wrapper is disposed at the end of this using, releasing the appointment's COM
          // object after Display has been called.
          using (var appointmentItem = CreateAppointmentItem(taskJson.NetworkId, currentItem.TaskId))
          {
            if (appointmentItem.HasComObject)
            {
              _log.Debug("Set appointment item data and display inspector...");
              appointmentItem.ComObject.Subject = string.Format(OStrings.O_Producteev_AddToCalendar_Subject, taskJson.Title);
              appointmentItem.ComObject.Body = taskJson.Url;
              // Type.Missing leaves Outlook's optional Display argument at its default.
              appointmentItem.ComObject.Display(Type.Missing);
              opp.Successful = true;
            }
            else
              _log.WarnFormat("Failed to create appointment item: {0}", currentItem);
          }
        }
        catch (Exception e)
        {
          // Errors are only logged, so opp keeps Successful unset and the user sees no message.
          _log.Error("Error", e);
        }
      }
    }

    #endregion

    /// <summary>
    /// CheckPermissionAllowed returns a message when the required permission is missing and null
    /// when allowed; the message is shown as a warning popup with a timeout value of 15000, and the
    /// method returns whether it was null.
    /// </summary>
    public bool ValidatePermissions(ProducteevTaskPermissions permissions)
    {
      var msg = ProducteevUiUtils.CheckPermissionAllowed(_permissions, permissions);
      if (msg != null)
      {
        _log.InfoFormat("User missing permissions rights [{0}] [user permissions {1}]", permissions, _permissions);
        _jViewRegion.JViewControl.ShowMessagePopup(msg, 15000, (int)CommonUI.Misc.MessageLevel.Warn);
      }

      return msg == null;
    }

    private void OnProducteevTaskUpdated(object sender, ProducteevTaskUpdatedEventArgs e)
    {
      // Events raised by this instance from HandleProducteevResponse are ignored, since it has
      // already patched its own JSON.
      if (ReferenceEquals(sender, this))
        return;

      // Another instance changed the task being shown here, so the held JSON is stale and a reload
      // is started.
      if (_currentItem != null && _currentItem.TaskId == e.TaskId)
        ReloadItem();
    }

    /// <summary>
    /// Gates every edit: it needs a current item, a provider for its network id, a passing
    /// connectivity check and no pause. Any failure returns false, and callers then return without
    /// calling their callback.
    /// </summary>
    private bool ValidateProducteevCurrentItem(out ProducteevJViewItem currentItem, out ProducteevProvider provider)
    {
      currentItem = _currentItem;
      provider = null;
      bool isItemValid = false;

      if (currentItem != null)
      {
        provider = OutlookContext.Context.ProducteevManager.GetProviderById(currentItem.NetworkId);

        if (provider != null)
        {
          if (OutlookContext.Context.ProducteevManager.CheckConnectivity())
          {
            // Removes the held JSON from the shared items cache before the edit is sent, whether
            // or not updates are paused.
            JViewComponent.ItemsCache.RemoveJViewItem(_currentItemJson);
            isItemValid = !_updatesPaused;
            if (!isItemValid)
              _log.InfoFormat("Ignoring update when updates are paused [{0}]", currentItem);
          }
          else
            _log.InfoFormat("Producteev connectivity check didn't passed [{0}]", currentItem);
        }
        else
        {
          _log.InfoFormat("Producteev provider not found [{0}]", currentItem);
          // Cleared only in this branch; in the other failure branches the out value keeps the
          // item.
          currentItem = null;
        }
      }
      return isItemValid;
    }

    /// <summary>
    /// Counterpart of HandleProducteevResponse for subtask replies: it logs, then on the form
    /// thread runs ProcessResponse and passes the subtask to the callback, but broadcasts nothing.
    /// </summary>
    private void HandleProducteevSubtaskResponse(ProducteevJViewItem currentItem, ProducteevSubtask subtask, Exception ex, TaskInlineEditingField field, ODC opp, Action<ProducteevSubtask> callback)
    {
      if (ex == null)
        _log.InfoFormat("Succeed to update task [{0}] field [{1}]", currentItem, field);
      else
        _log.ErrorFormatEx("Failed to update task [{0}] field [{1}].", ex, currentItem, field);

      // Replies for a replaced item are not processed; their counter was already reset to zero by
      // SetTaskItem.
      if (!IsItemChanged(currentItem))
        SolvaTraContext.Context.InvokeForm(() =>
          {
            if (!IsItemChanged(currentItem) && ProcessResponse(field, ex))
              callback(subtask);
          });

      // Set and disposed on the calling thread even when the form-thread block is skipped, so
      // every ODC object is disposed once.
      opp.Successful = ex == null;
      opp.Dispose();
    }

    /// <summary>
    /// Shared reply path for the boolean edits: on success with a "task" key in json it broadcasts
    /// the task asynchronously with this instance as sender, then on the form thread runs
    /// ProcessResponse and reports success or failure to the callback.
    /// </summary>
    private void HandleProducteevResponse(ProducteevJViewItem currentItem, JsonObject json, Exception ex, TaskInlineEditingField field, ODC opp, Action<bool> callback)
    {
      if (ex == null)
      {
        _log.InfoFormat("Succeed to update task [{0}] field [{1}]", currentItem, field);
        if (json != null && json.Dictionary.ContainsKey("task"))
          SolvaTraContext.Context.InvokeAsync(this, new ProducteevTaskUpdatedEventArgs(currentItem.TaskId, json["task"]));
      }
      else
        _log.ErrorFormatEx("Failed to update task [{0}] field [{1}].", ex, currentItem, field);

      if (!IsItemChanged(currentItem))
        SolvaTraContext.Context.InvokeForm(() =>
          {
            // ProcessResponse runs only for the current item, so counters are decremented once per
            // reply; a false return means a reload is coming and the callback is skipped.
            if (!IsItemChanged(currentItem) && ProcessResponse(field, ex))
              callback(ex == null);
          });

      opp.Successful = ex == null;
      opp.Dispose();
    }

    /// <summary>
    /// True when there is no current item or the given one is not the same reference; an equal but
    /// separately loaded item counts as changed.
    /// </summary>
    private bool IsItemChanged(IJViewItem item)
    {
      return _currentItem == null || !ReferenceEquals(_currentItem, item);
    }

    /// <summary>
    /// Decrements the field's counter, then sorts the result. 409 and 404 server errors reload and
    /// return false, other server errors show their message and return true, and any other
    /// exception shows a general error, forces a reload and returns true. A success while paused
    /// runs the reload that ReloadItem put off, once the last request is done.
    /// </summary>
    private bool ProcessResponse(TaskInlineEditingField field, Exception ex)
    {
      var isValid = true;
      // Must run exactly once per sent request, or IsUpdating stays true and a put-off reload
      // never starts.
      _runningInlineRequests[field]--;

      if (ex != null)
      {
        var ase = ex as ProducteevServerException;
        if (ase != null)
        {
          if (ase.ErrorCode == 409 || ase.ErrorCode == 404)
          {
            isValid = false;
            ReloadItem();
          }
          else
            _jViewRegion.JViewControl.ShowMessagePopup(ex.Message, 15000, (int)CommonUI.Misc.MessageLevel.Error);
        }
        else
        {
          _jViewRegion.JViewControl.ShowMessagePopup(OStrings.O_JView_LoadItemDataFailed_GeneralError, 15000, (int)CommonUI.Misc.MessageLevel.Error);
          ReloadItem(true);
        }
      }
      else if (_updatesPaused && !((IProducteevInlineActions)this).IsUpdating)
      {
        _log.Debug("Reloading task json");
        ((IJViewActions)_jViewHandler).ReloadData();
      }

      return isValid;
    }

    /// <summary>
    /// Pauses new edits and reloads the task JSON now, or later from ProcessResponse if requests
    /// are still in flight.
    /// </summary>
    private void ReloadItem(bool force = false)
    {
      _log.Debug("Pausing inline updates");
      _updatesPaused = true;
      // A forced reload moves the held updated_at back one minute so IsJViewDataUpdated accepts
      // server data carrying the same timestamp.
      if (force)
      {
        // this will ensure the dirty check returns true.
        var jsonTask = _currentItemJson.Json["task"];
        var updatedAt = jsonTask.TryGetDateTime("updated_at", DateTime.MinValue);
        // A timestamp within the first minute of DateTime's range falls back to MinValue, since
        // subtracting a minute there would be out of range. Example: 10:30:00 becomes 10:29:00.
        jsonTask["updated_at"] = JsonObject.Create(updatedAt.Ticks < TimeSpan.TicksPerMinute ? DateTime.MinValue : updatedAt.AddMinutes(-1));
      }
      if (!((IProducteevInlineActions)this).IsUpdating)
      {
        _log.Debug("Reloading task json");
        ((IJViewActions)_jViewHandler).ReloadData();
      }
    }

    /// <summary>
    /// Adds an appointment to the session's default calendar folder and stores the encoded network
    /// and task ids in its BillingInformation. The folder and items collection are released when
    /// their usings end; the returned wrapper belongs to the caller, which checks HasComObject
    /// before using it.
    /// </summary>
    private static ComReleaser<IAppointmentItem> CreateAppointmentItem(string networkId, string taskId)
    {
      using (var folder = ComReleaser.Create(OutlookContext.Context.HostApplication.Session.GetDefaultFolder(OlDefaultFolders.olFolderCalendar)))
      {
        IAppointmentItem appointmentItem;
        using (var items = ComReleaser.Create(folder.ComObject.Items))
          appointmentItem = (IAppointmentItem)items.ComObject.Add("IPM.Appointment");

        if (appointmentItem != null)
          appointmentItem.BillingInformation = ProducteevUtils.EncodeProducteevNotificationItem(networkId, taskId);

        return ComReleaser.Create(appointmentItem);
      }
    }
  }
}
