/*
 * Context event arguments that carry a JSON task object and a network id for opening a task
 * preview. The constructor checks that both are present before storing them.
 */
using System;
using SolvaTra.Common.Context;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Outlook.Common.Events
{
    public sealed class OpenProducteevTaskPreviewEventArgs : SolvaTraContextEventArgs
    {
        public string NetworkId { get; private set; }

        public JsonObject JsonObject { get; private set; }

        public OpenProducteevTaskPreviewEventArgs(string providerId, JsonObject jsonObject) : base()
        {
            ArgChecker.AssertArgNotNullOrEmpty(providerId, "providerId");
            ArgChecker.AssertArgNotNull(jsonObject, "jsonObject");
            // The providerId argument is stored under the name NetworkId.
            NetworkId = providerId;
            JsonObject = jsonObject;
        }

        protected override string GetArgsString()
        {
            // The task id shown here is read from the object's "id" field rather than stored
            // separately.
            return String.Format("NetworkId: {0}, TaskId: {1}", NetworkId, JsonObject.TryGetString("id"));
        }
    }
}
