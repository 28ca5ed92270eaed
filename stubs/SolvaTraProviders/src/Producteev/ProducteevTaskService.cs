// Stand-in for the Producteev task service: tasks, projects, labels and people of one network, kept in the local data file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json.Linq;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects.Producteev;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Providers.Producteev
{
    public class ProducteevTaskService
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly string _networkId;

        internal ProducteevTaskService(string networkId)
        {
            _networkId = networkId;
        }

        public void GetTask(string taskId, bool includeNotes, IOperationHandle operationHandle, Action<JsonObject, Exception> callback)
        {
            Run(operationHandle, () => Read(n => ProducteevJson.TaskAnswer(n, ProducteevStore.Find(n, "tasks", taskId), includeNotes)), callback);
        }

        public void GetTasks(ProducteevObjectBase filter, ProducteevViewAlias alias, ProducteevViewSort sort, ProducteevViewSortOrder sortOrder, int page, int count,
                             IOperationHandle operationHandle, Action<JsonObject, Exception> callback)
        {
            Run(operationHandle, () => Read(n =>
            {
                // Pages start at 1, and a page of 0 or below counts as page 1. For example, page 3
                // with count 20 skips 40 matching tasks and returns the next 20.
                var tasks = ProducteevStore.List(n, "tasks").OfType<JObject>().Where(t => Matches(n, t, filter) && Matches(n, t, alias));
                var keyed = tasks.Select(t => new { Task = t, Key = SortKey(n, t, sort) });
                var sorted = sortOrder == ProducteevViewSortOrder.Asc ? keyed.OrderBy(k => k.Key) : keyed.OrderByDescending(k => k.Key);
                var pageItems = sorted.Skip(Math.Max(page - 1, 0) * count).Take(count).Select(k => ProducteevJson.Task(n, k.Task));
                return new JObject { { "tasks", new JArray(pageItems) } };
            }), callback);
        }

        public void CreateTask(string projectId, string title, IOperationHandle operationHandle, Action<JsonObject, Exception> callback)
        {
            Run(operationHandle, () => Change(n => ProducteevJson.TaskAnswer(n, AddTask(n, projectId, title, null, false, 0, null, false), false)), callback);
        }

        public JsonObject CreateTaskSync(string projectId, string title, IOperationHandle operationHandle)
        {
            return CreateTaskSync(projectId, title, null, false, null, null, false, operationHandle);
        }

        public JsonObject CreateTaskSync(string projectId, string title, DateTime? deadline, bool allDay, int? priority, int? reminder, bool reminderSet,
                                         IOperationHandle operationHandle)
        {
            ThrowIfCanceled(operationHandle);
            return Change(n => ProducteevJson.TaskAnswer(n, AddTask(n, projectId, title, deadline, allDay, priority ?? 0, reminder, reminderSet), false));
        }

        /// <summary>
        /// UpdateTask takes no operation handle and passes null to ChangeTask, so unlike the other
        /// calls here it cannot be canceled and its callback always runs.
        /// </summary>
        public void UpdateTask(string taskId, bool includeNotes, int? status, string title, int? priority, string projectId, Action<JsonObject, Exception> callback)
        {
            ChangeTask(taskId, includeNotes, null, task =>
            {
                if (status.HasValue)
                {
                    task["status"] = status.Value;
                }

                if (title != null)
                {
                    task["title"] = title;
                }

                if (priority.HasValue)
                {
                    task["priority"] = priority.Value;
                }

                if (projectId != null)
                {
                    task["project"] = projectId;
                }
            }, callback);
        }

        public void UpdateTaskSchedule(string taskId, bool includeNotes, TaskSchedule schedule, IOperationHandle operationHandle, Action<JsonObject, Exception> callback)
        {
            ChangeTask(taskId, includeNotes, operationHandle, task =>
            {
                if (schedule == null)
                {
                    task["deadline"] = null;
                    task["allday"] = false;
                    task["reminder"] = 0;
                    task["deadline_recurring"] = null;
                    task["deadline_recurring_value"] = null;
                }
                else
                {
                    // The deadline is When's date plus Time, read as local time and stored as UTC.
                    // A non-null schedule leaves the recurrence fields as they were; only a null
                    // schedule clears them.
                    task["deadline"] = (schedule.When.Date + schedule.Time).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
                    task["allday"] = schedule.AllDay;
                    task["reminder"] = (int)schedule.Reminder;
                }
            }, callback);
        }

        public void UpdateTaskRepeat(string taskId, bool includeNotes, TaskRepeat repeat, string repeatValue, IOperationHandle operationHandle, Action<JsonObject, Exception> callback)
        {
            ChangeTask(taskId, includeNotes, operationHandle, task =>
            {
                bool never = repeat == TaskRepeat.Never;
                // The stored recurrence is the enum name in lower case. Never stores null for both
                // the recurrence and its value, so repeatValue is ignored in that case.
                task["deadline_recurring"] = never ? null : repeat.ToString().ToLower();
                task["deadline_recurring_value"] = never ? null : repeatValue;
            }, callback);
        }

        public void AddLabel(string taskId, ProducteevLabel label, IOperationHandle operationHandle, Action<Exception> callback)
        {
            ChangeList(taskId, "labels", "labels", label.Id, true, operationHandle, callback);
        }

        public void RemoveLabel(string taskId, ProducteevLabel label, IOperationHandle operationHandle, Action<Exception> callback)
        {
            ChangeList(taskId, "labels", "labels", label.Id, false, operationHandle, callback);
        }

        public void AddAssignee(string taskId, ProducteevContact assignee, IOperationHandle operationHandle, Action<Exception> callback)
        {
            ChangeList(taskId, "responsibles", "people", assignee.Id, true, operationHandle, callback);
        }

        public void RemoveAssignee(string taskId, ProducteevContact assignee, IOperationHandle operationHandle, Action<Exception> callback)
        {
            ChangeList(taskId, "responsibles", "people", assignee.Id, false, operationHandle, callback);
        }

        public void AddFollower(string taskId, ProducteevContact follower, IOperationHandle operationHandle, Action<Exception> callback)
        {
            ChangeList(taskId, "followers", "people", follower.Id, true, operationHandle, callback);
        }

        public void RemoveFollower(string taskId, ProducteevContact follower, IOperationHandle operationHandle, Action<Exception> callback)
        {
            ChangeList(taskId, "followers", "people", follower.Id, false, operationHandle, callback);
        }

        public void CreateSubtask(string taskId, string title, IOperationHandle operationHandle, Action<ProducteevSubtask, Exception> callback)
        {
            Run(operationHandle, () => Change(n =>
            {
                var subtask = new JObject { { "id", ProducteevStore.NewId() }, { "title", title }, { "status", 1 } };
                Subtasks(ProducteevStore.Find(n, "tasks", taskId)).Add(subtask);
                return ToSubtask(subtask);
            }), callback);
        }

        public void UpdateSubtask(string taskId, string subtaskId, string title, int? status, IOperationHandle operationHandle, Action<ProducteevSubtask, Exception> callback)
        {
            Run(operationHandle, () => Change(n =>
            {
                var subtask = FindSubtask(ProducteevStore.Find(n, "tasks", taskId), subtaskId);
                if (title != null)
                {
                    subtask["title"] = title;
                }

                if (status.HasValue)
                {
                    subtask["status"] = status.Value;
                }

                return ToSubtask(subtask);
            }), callback);
        }

        public void DeleteSubtask(string taskId, string subtaskId, IOperationHandle operationHandle, Action<Exception> callback)
        {
            Run(operationHandle, () => Change(n =>
            {
                FindSubtask(ProducteevStore.Find(n, "tasks", taskId), subtaskId).Remove();
                // The work returns true only to fit Run's result-and-error shape. The adapter
                // passes on the error alone.
                return true;
            }), (bool done, Exception e) => callback(e));
        }

        public void GetProjects(int page, int count, IOperationHandle operationHandle, Action<ProducteevProject[], Exception> callback)
        {
            SearchProject(null, page, count, operationHandle, callback);
        }

        public void SearchProject(string query, int page, int count, IOperationHandle operationHandle, Action<ProducteevProject[], Exception> callback)
        {
            Run(operationHandle, () => Read(n => Page(ProducteevStore.List(n, "projects").OfType<JObject>()
                                                                     .Where(p => Contains((string)p["title"], query))
                                                                     .Select(p => ProducteevJson.ToProject(n, p)), page, count)), callback);
        }

        public void GetLabels(int page, int count, IOperationHandle operationHandle, Action<ProducteevLabel[], Exception> callback)
        {
            SearchLabels(null, page, count, operationHandle, callback);
        }

        public void SearchLabels(string query, int page, int count, IOperationHandle operationHandle, Action<ProducteevLabel[], Exception> callback)
        {
            Run(operationHandle, () => Read(n => Page(ProducteevStore.List(n, "labels").OfType<JObject>()
                                                                     .Where(l => Contains((string)l["title"], query))
                                                                     .Select(ProducteevJson.ToLabel), page, count)), callback);
        }

        public void GetContacts(int page, int count, IOperationHandle operationHandle, Action<ProducteevContact[], Exception> callback)
        {
            SearchContacts(null, page, count, operationHandle, callback);
        }

        public void SearchContacts(string query, int page, int count, IOperationHandle operationHandle, Action<ProducteevContact[], Exception> callback)
        {
            Run(operationHandle, () => Read(n => Page(ProducteevStore.List(n, "people").OfType<JObject>()
                                                                     .Select(ProducteevJson.ToContact)
                                                                     .Where(c => Contains(c.Name, query) || Contains(c.Email, query)), page, count)), callback);
        }

        /// <summary>
        /// Suggests what can be typed after a prefix: "#" labels, "+" and "@" people of the project's network, followed by the text to match.
        /// </summary>
        public void GetSuggestions(string projectId, string query, IOperationHandle operationHandle, Action<ProducteevObjectBase[], Exception> callback)
        {
            Run(operationHandle, () => Read(n =>
            {
                ProducteevStore.Find(n, "projects", projectId);
                // A query of a single prefix character, such as "#", gives null text. Contains
                // treats null as a match for everything, so every label or person is returned.
                string text = query.Length > 1 ? query.Substring(1) : null;
                if (query.StartsWith("#"))
                {
                    return ProducteevStore.List(n, "labels").OfType<JObject>().Select(ProducteevJson.ToLabel)
                                          .Where(l => Contains(l.Name, text)).Cast<ProducteevObjectBase>().ToArray();
                }

                if (query.StartsWith("+") || query.StartsWith("@"))
                {
                    return ProducteevStore.List(n, "people").OfType<JObject>().Select(ProducteevJson.ToContact)
                                          .Where(c => Contains(c.Name, text)).Cast<ProducteevObjectBase>().ToArray();
                }

                return new ProducteevObjectBase[0];
            }), callback);
        }

        internal static void Run<T>(IOperationHandle operationHandle, Func<T> work, Action<T, Exception> callback)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                T result = default(T);
                Exception error = null;
                try
                {
                    result = work();
                }
                catch (Exception e)
                {
                    _log.Warn("Task service request failed", e);
                    error = e;
                }

                // Cancellation is checked only after the work has run, so a canceled change is
                // still written to the data file; only the callback is skipped.
                if (operationHandle == null || !operationHandle.IsCanceled)
                {
                    callback(result, error);
                }
            });
        }

        internal static void ThrowIfCanceled(IOperationHandle operationHandle)
        {
            if (operationHandle != null && operationHandle.IsCanceled)
            {
                throw new OperationCanceledException();
            }
        }

        private JsonObject Read(Func<JObject, JObject> reader)
        {
            return new JsonObject(ProducteevStore.Read(data => reader(ProducteevStore.Network(data, _networkId))));
        }

        private T Read<T>(Func<JObject, T> reader)
        {
            return ProducteevStore.Read(data => reader(ProducteevStore.Network(data, _networkId)));
        }

        private JsonObject Change(Func<JObject, JObject> change)
        {
            return new JsonObject(ProducteevStore.Update(data => change(ProducteevStore.Network(data, _networkId))));
        }

        private T Change<T>(Func<JObject, T> change)
        {
            return ProducteevStore.Update(data => change(ProducteevStore.Network(data, _networkId)));
        }

        private void ChangeTask(string taskId, bool includeNotes, IOperationHandle operationHandle, Action<JObject> change, Action<JsonObject, Exception> callback)
        {
            Run(operationHandle, () => Change(n =>
            {
                var task = ProducteevStore.Find(n, "tasks", taskId);
                change(task);
                task["updated_at"] = ProducteevJson.Now();
                return ProducteevJson.TaskAnswer(n, task, includeNotes);
            }), callback);
        }

        private void ChangeList(string taskId, string listName, string itemsName, string id, bool add, IOperationHandle operationHandle, Action<Exception> callback)
        {
            ChangeTask(taskId, false, operationHandle, task =>
            {
                // Looks up the id among the network's labels or people before the task's list is
                // changed.
                ProducteevStore.Find(ProducteevStore.Network((JObject)task.Root, _networkId), itemsName, id);
                var ids = ProducteevJson.Ids(task, listName).ToList();
                // Adding an id that is already there, or removing one that is not, throws 409.
                // Because the throw happens inside ChangeTask's change, the list and updated_at
                // are left as they were.
                if (add ? ids.Contains(id) : !ids.Remove(id))
                {
                    throw new ProducteevServerException(409, string.Format("{0} {1} {2} in task {3}", listName, id, add ? "already" : "not", taskId));
                }

                if (add)
                {
                    ids.Add(id);
                }

                task[listName] = new JArray(ids);
            }, (json, e) => callback(e));
        }

        private JObject AddTask(JObject network, string projectId, string title, DateTime? deadline, bool allDay, int priority, int? reminder, bool reminderSet)
        {
            ProducteevStore.Find(network, "projects", projectId);
            string me = (string)network["me"];
            var task = new JObject
            {
                { "id", ProducteevStore.NewId() },
                { "title", title },
                { "project", projectId },
                { "creator", me },
                { "created_at", ProducteevJson.Now() },
                { "updated_at", ProducteevJson.Now() },
                { "status", 1 },
                { "priority", priority },
                { "deadline", deadline.HasValue ? deadline.Value.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ") : null },
                { "allday", allDay },
                { "reminder", reminder ?? (reminderSet ? (int)TaskReminder.OnDueDate : (int)TaskReminder.None) },
                { "deadline_recurring", null },
                { "deadline_recurring_value", null },
                { "responsibles", new JArray(me) },
                { "followers", new JArray() },
                { "labels", new JArray() },
                { "subtasks", new JArray() }
            };
            task["title"] = ProducteevSmartText.Apply(network, task, title ?? string.Empty);
            if (((string)task["title"]).Length == 0)
            {
                throw new ProducteevServerException(400, "A task needs a title");
            }

            ProducteevStore.List(network, "tasks").Add(task);
            return task;
        }

        private static bool Matches(JObject network, JObject task, ProducteevObjectBase filter)
        {
            if (filter is ProducteevProject)
            {
                return (string)task["project"] == filter.Id;
            }

            if (filter is ProducteevLabel)
            {
                return ProducteevJson.Ids(task, "labels").Contains(filter.Id);
            }

            if (filter is ProducteevContact)
            {
                return ProducteevJson.Ids(task, "responsibles").Contains(filter.Id);
            }

            return true;
        }

        private static bool Matches(JObject network, JObject task, ProducteevViewAlias alias)
        {
            string me = (string)network["me"];
            // A task counts as open unless its status is exactly 0, so a task with no status
            // counts as open.
            bool open = (int?)task["status"] != 0;
            DateTime? deadline = (DateTime?)task["deadline"];
            switch (alias)
            {
                case ProducteevViewAlias.Active:
                    return open;
                case ProducteevViewAlias.Completed:
                    return !open;
                case ProducteevViewAlias.AssignedToMe:
                    return ProducteevJson.Ids(task, "responsibles").Contains(me);
                case ProducteevViewAlias.CreatedByMe:
                    return (string)task["creator"] == me;
                case ProducteevViewAlias.DueToday:
                    return open && deadline.HasValue && deadline.Value.ToLocalTime().Date == DateTime.Today;
                case ProducteevViewAlias.DueThisWeek:
                    return open && deadline.HasValue && deadline.Value.ToLocalTime().Date >= DateTime.Today && deadline.Value.ToLocalTime().Date < DateTime.Today.AddDays(7);
                case ProducteevViewAlias.Late:
                    return open && deadline.HasValue && deadline.Value.ToUniversalTime() < DateTime.UtcNow;
                case ProducteevViewAlias.Starred:
                    return (int?)task["priority"] > 0;
                case ProducteevViewAlias.WithFilesAttached:
                    return ProducteevStore.List(network, "notes").OfType<JObject>().Any(n => (string)n["task"] == (string)task["id"] && ProducteevJson.Ids(n, "files").Length > 0);
                default:
                    return true;
            }
        }

        private static IComparable SortKey(JObject network, JObject task, ProducteevViewSort sort)
        {
            switch (sort)
            {
                case ProducteevViewSort.SortCreationDate:
                    return (DateTime?)task["created_at"] ?? DateTime.MinValue;
                case ProducteevViewSort.SortCreator:
                    return ProducteevJson.ToContact(ProducteevJson.User(network, (string)task["creator"])).Name;
                case ProducteevViewSort.SortDeadline:
                    return (DateTime?)task["deadline"] ?? DateTime.MaxValue;
                case ProducteevViewSort.SortPriority:
                    return (int?)task["priority"] ?? 0;
                case ProducteevViewSort.SortProject:
                    return (string)ProducteevStore.Find(network, "projects", (string)task["project"])["title"];
                case ProducteevViewSort.SortStatus:
                    return (int?)task["status"] ?? 1;
                case ProducteevViewSort.SortTitle:
                    return (string)task["title"] ?? string.Empty;
                default:
                    return (DateTime?)task["updated_at"] ?? (DateTime?)task["created_at"] ?? DateTime.MinValue;
            }
        }

        private static T[] Page<T>(IEnumerable<T> items, int page, int count)
        {
            return items.Skip(Math.Max(page - 1, 0) * count).Take(count).ToArray();
        }

        private static bool Contains(string text, string query)
        {
            return string.IsNullOrEmpty(query) || (text != null && text.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private static JArray Subtasks(JObject task)
        {
            var list = task["subtasks"] as JArray;
            if (list == null)
            {
                list = new JArray();
                task["subtasks"] = list;
            }

            return list;
        }

        private static JObject FindSubtask(JObject task, string subtaskId)
        {
            var subtask = Subtasks(task).OfType<JObject>().FirstOrDefault(s => (string)s["id"] == subtaskId);
            if (subtask == null)
            {
                throw new ProducteevServerException(404, "Subtask not found: " + subtaskId);
            }

            return subtask;
        }

        private static ProducteevSubtask ToSubtask(JObject subtask)
        {
            return ProducteevParsingHelper.ParseSubtask(new JsonObject(subtask));
        }
    }
}
