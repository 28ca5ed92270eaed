// Stand-in for the Producteev note service: notes (comments with files) on tasks, kept in the local data file.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Providers.Producteev
{
    public class ProducteevNoteService
    {
        private readonly string _networkId;

        internal ProducteevNoteService(string networkId)
        {
            _networkId = networkId;
        }

        public JsonObject CreateNoteSync(string taskId, string message, IEnumerable<string> fileIds, IOperationHandle operationHandle)
        {
            ProducteevTaskService.ThrowIfCanceled(operationHandle);
            return new JsonObject(ProducteevStore.Update(data =>
            {
                var network = ProducteevStore.Network(data, _networkId);
                var task = ProducteevStore.Find(network, "tasks", taskId);
                var files = (fileIds ?? new string[0]).Where(id => id != null).ToArray();
                foreach (var fileId in files)
                {
                    ProducteevStore.Find(network, "files", fileId);
                }

                var note = new JObject
                {
                    { "id", ProducteevStore.NewId() },
                    { "task", taskId },
                    { "message", message },
                    { "creator", network["me"] },
                    { "created_at", ProducteevJson.Now() },
                    { "files", new JArray(files) }
                };
                ProducteevStore.List(network, "notes").Add(note);
                task["updated_at"] = ProducteevJson.Now();
                return new JObject { { "note", ProducteevJson.Note(network, note) } };
            }));
        }
    }
}
