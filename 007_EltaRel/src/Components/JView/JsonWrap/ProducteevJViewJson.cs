/*
 * Wraps a Producteev task entry, whose fields sit under its "task" object, as a JView item that
 * can also be edited. Read-only properties walk nested objects such as task, project and network
 * on each access. Setters for title, schedule, repeat, status and priority write straight back
 * into the wrapped JSON, so changes show up on the shared JsonObject. List properties return empty
 * arrays when their data is missing, but Comments returns null.
 */
using System;
using System.Linq;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Objects.Producteev;
using SolvaTra.Common.Utilities;
using SolvaTra.Providers.Producteev;

namespace EltaRel.Components.JView.JsonWrap
{
    public sealed class ProducteevJViewJson : IJViewJson
    {
        private readonly JsonObject _jViewItem;

        public ProducteevJViewJson(JsonObject jViewItem)
        {
            ArgChecker.AssertArgNotNull(jViewItem, "jViewItem");

            _jViewItem = jViewItem;
        }

        public JsonObject Json { get { return _jViewItem; } }

        /// <summary>
        /// The task id is read from the nested task object; it also serves as the cache key and
        /// matches ProducteevJViewItem.CacheId.
        /// </summary>
        public string TaskId { get { return _jViewItem["task"].TryGetString("id", false); } }

        public string CacheId { get { return TaskId; } }

        /// <summary>
        /// The author is the task's creator; a new wrapper is built on every access.
        /// </summary>
        public IContactJson Author { get { return new ProducteevContactJson(_jViewItem["task"]["creator"]); } }

        public GalleryImagePart Icon { get { return default(GalleryImagePart); } }

        public string ExternalObjectIconUrl { get { return null; } }

        public string Title
        {
            get { return _jViewItem["task"].GetString("title"); }
            // Replaces the task's title value inside the wrapped JSON.
            set { _jViewItem["task"]["title"] = JsonObject.Create(value); }
        }

        public string Url { get { return _jViewItem["task"].GetString("url"); } }

        public string PlaceName { get { return _jViewItem["task"]["project"].GetString("title"); } }

        public string PlaceUrl { get { return _jViewItem["task"]["project"].GetString("url"); } }

        /// <summary>
        /// Producteev tasks always report place type 0, and share, like and stop-activity are
        /// always disabled.
        /// </summary>
        public int PlaceMinevioType { get { return 0; } }

        public string PlaceParent { get { return _jViewItem["task"]["project"]["network"].GetString("title"); } }

        public DateTime CreationDate { get { return _jViewItem["task"].TryGetDateTime("created_at"); } }

        public bool ShareDisabled { get { return true; } }

        public bool LikeDisabled { get { return true; } }

        public bool StopActiviyDisabled { get { return true; } }

        public ICommentJson[] Comments
        {
            get
            {
                // The task's notes become JView comments; if there is no notes array, the result
                // is null.
                var files = _jViewItem.TryGetArray("notes", false);
                return files == null ? null : files.Select(item => new ProducteevCommentJson(item)).ToArray();
            }
        }

        /// <summary>
        /// The permissions integer is cast directly to the enum, and 0 is used when it is missing.
        /// </summary>
        public ProducteevTaskPermissions Permissions { get { return (ProducteevTaskPermissions)_jViewItem["task"].TryGetInteger("permissions", 0); } }

        /// <summary>
        /// The assignees, labels, followers and subtasks come from TryGetArray, so a missing key
        /// gives an empty array.
        /// </summary>
        public ProducteevContact[] Assignees { get { return TryGetArray("responsibles").Select(ProducteevParsingHelper.ParseUser).ToArray(); } }

        public ProducteevLabel[] Labels { get { return TryGetArray("labels").Select(ProducteevParsingHelper.ParseLabel).ToArray(); } }

        public ProducteevContact[] Followers { get { return TryGetArray("followers").Select(ProducteevParsingHelper.ParseUser).ToArray(); } }

        public ProducteevSubtask[] Subtasks
        {
            get { return TryGetArray("subtasks").Select(ProducteevParsingHelper.ParseSubtask).ToArray(); }
        }

        public TaskSchedule Schedule { 
            get
            {
                var taskJson = _jViewItem["task"];
                // The deadline entry is looked up directly because it may be absent; a present but
                // null or empty deadline also means no schedule.
                var datetimeJson = taskJson.Dictionary.ContainsKey("deadline") ? taskJson.Dictionary["deadline"] : null;
                TaskSchedule schedule = null;
                if (datetimeJson != null && !datetimeJson.String.IsNullOrEmpty())
                {
                    schedule = new TaskSchedule();
                    // A missing reminder becomes 0, which is cast to TaskReminder.
                    schedule.Reminder = (TaskReminder) taskJson.TryGetInteger("reminder", 0);
                    var dt = taskJson.TryGetDateTime("deadline");
                    schedule.When = dt.Date;
                    // A missing allday counts as all day, so a time is set only when allday is
                    // explicitly false; a deadline at 14:30 with allday false gives When set to
                    // that day and Time set to 14:30.
                    if(!taskJson.TryGetBoolean("allday", true))
                        schedule.Time = dt.TimeOfDay;
                }
                return schedule;
            }
            set
            {
                var taskJson = _jViewItem["task"];
                // Clearing the schedule also clears the recurrence fields and sets reminder to 0
                // and allday to false, which keeps the deadline and repeat data consistent.
                if(value == null)
                {
                    taskJson["allday"] = JsonObject.Create(false);
                    taskJson["deadline"] = JsonObject.Create(null);
                    taskJson["deadline_recurring"] = JsonObject.Create(null);
                    taskJson["deadline_recurring_value"] = JsonObject.Create(null);
                    taskJson["reminder"] = JsonObject.Create(0);
                }
                else
                {
                    taskJson["allday"] = JsonObject.Create(value.AllDay);
                    // Date and time are stored as one value: a When on some day with Time 09:15 is
                    // written as that day at 09:15. The recurrence fields are left as they are.
                    taskJson["deadline"] = JsonObject.Create(value.When.Date + value.Time);
                    taskJson["reminder"] = JsonObject.Create((int)value.Reminder);                    
                }
            }
        }

        public TaskRepeat RepeatType { 
            get
            {
                TaskRepeat repeat;
                // A missing deadline_recurring is read as "never", and the match ignores case; a
                // value that does not parse gives the default member.
                return Enum.TryParse(
                    _jViewItem["task"].TryGetString("deadline_recurring", false) ?? "never",
                    true, out repeat)
                           ? repeat
                           : default(TaskRepeat);
            }
            set
            {
                var taskJson = _jViewItem["task"];
                // Setting the default member clears both recurrence fields; any other member is
                // stored under its lower-cased name.
                if(value == default(TaskRepeat))
                {
                    taskJson.Dictionary["deadline_recurring"] = JsonObject.Create(null);
                    taskJson.Dictionary["deadline_recurring_value"] = JsonObject.Create(null);
                }
                else
                    taskJson.Dictionary["deadline_recurring"] = JsonObject.Create(value.ToString().ToLower());
            }
        }

        public string RepeatValue
        {
            get { return _jViewItem["task"].TryGetString("deadline_recurring_value", false); }
            // Writes the raw repeat value; RepeatType set to the default member clears it again.
            set { _jViewItem["task"].Dictionary["deadline_recurring_value"] = JsonObject.Create(value); }
        }

        public string NetworkId { get { return _jViewItem["task"]["project"]["network"].GetString("id"); } }

        public int Status
        {
            // Unlike Priority, no fallback value is passed when status is read.
            get { return _jViewItem["task"].TryGetInteger("status"); }
            set { _jViewItem["task"]["status"] = JsonObject.Create(value); }
        }

        public int Priority
        {
            get { return _jViewItem["task"].TryGetInteger("priority", 0); }
            set { _jViewItem["task"]["priority"] = JsonObject.Create(value); }
        }
        
        /// <summary>
        /// Gives an empty array when the key is missing or not a JSON array, so the list properties
        /// never return null.
        /// </summary>
        private JsonObject[] TryGetArray(string key)
        {
            return _jViewItem["task"].Dictionary.ContainsKey(key) && _jViewItem["task"][key].IsArray ? 
                _jViewItem["task"][key].Array : 
                new JsonObject[0];
        }
    }
}
