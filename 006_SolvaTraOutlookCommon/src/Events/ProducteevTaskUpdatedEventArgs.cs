/*
 * Context event arguments carrying a task id and its JSON data. The constructor checks that the id
 * is not null or empty. The JSON object is stored without a check and may be null. GetArgsString
 * prints only the id.
 */
using SolvaTra.Common.Context;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Outlook.Common.Events
{
    public sealed class ProducteevTaskUpdatedEventArgs : SolvaTraContextEventArgs
    {
        public string TaskId { get; private set; }
        public JsonObject JsonObject { get; private set; }

        public ProducteevTaskUpdatedEventArgs(string taskId, JsonObject jsonObject) : base()
        {
            ArgChecker.AssertArgNotNullOrEmpty(taskId, "taskId");
            TaskId = taskId;
            JsonObject = jsonObject;
        }

        protected override string GetArgsString()
        {
            return string.Format("Id: {0}", TaskId);
        }
    }
}
