// Stand-in for the Producteev service's answers: builds the JSON the service sends from the stored data.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using SolvaTra.Common.Objects.Producteev;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Providers.Producteev
{
    internal static class ProducteevJson
    {
        public static JObject User(JObject network, string userId)
        {
            var person = ProducteevStore.List(network, "people").OfType<JObject>().FirstOrDefault(p => (string)p["id"] == userId);
            var json = person == null ? new JObject { { "id", userId } } : (JObject)person.DeepClone();
            if (!json.ContainsKey("avatar_path"))
            {
                json["avatar_path"] = null;
            }

            return json;
        }

        public static JObject Label(JObject network, string labelId)
        {
            return (JObject)ProducteevStore.Find(network, "labels", labelId).DeepClone();
        }

        public static JObject Project(JObject network, string projectId)
        {
            var project = (JObject)ProducteevStore.Find(network, "projects", projectId).DeepClone();
            project["url"] = BaseUrl(network) + "/projects/" + projectId;
            project["network"] = new JObject { { "id", network["id"] }, { "title", network["title"] } };
            return project;
        }

        public static JObject Task(JObject network, JObject task)
        {
            var json = (JObject)task.DeepClone();
            string me = (string)network["me"];
            json["url"] = TaskUrl(network, (string)task["id"]);
            var deadline = json["deadline"] as JValue;
            if (deadline == null || deadline.Value == null)
            {
                // The service leaves out a deadline the task does not have.
                json.Remove("deadline");
            }

            json["creator"] = User(network, (string)task["creator"]);
            json["project"] = Project(network, (string)task["project"]);
            json["responsibles"] = new JArray(Ids(task, "responsibles").Select(id => User(network, id)));
            json["followers"] = new JArray(Ids(task, "followers").Select(id => User(network, id)));
            json["labels"] = new JArray(Ids(task, "labels").Select(id => Label(network, id)));
            bool mine = (string)task["creator"] == me || Ids(task, "responsibles").Contains(me);
            json["permissions"] = (int)(mine ? ProducteevTaskPermissions.All : ProducteevTaskPermissions.AddNotes | ProducteevTaskPermissions.EditFollowers);
            return json;
        }

        public static JObject TaskAnswer(JObject network, JObject task, bool includeNotes)
        {
            var answer = new JObject { { "task", Task(network, task) } };
            if (includeNotes)
            {
                answer["notes"] = new JArray(ProducteevStore.List(network, "notes").OfType<JObject>()
                                                            .Where(n => (string)n["task"] == (string)task["id"])
                                                            .Select(n => Note(network, n)));
            }

            return answer;
        }

        public static JObject Note(JObject network, JObject note)
        {
            var json = (JObject)note.DeepClone();
            json["creator"] = User(network, (string)note["creator"]);
            json["files"] = new JArray(Ids(note, "files").Select(id => File(network, ProducteevStore.Find(network, "files", id))));
            return json;
        }

        public static JObject File(JObject network, JObject file)
        {
            var json = (JObject)file.DeepClone();
            json.Remove("path");
            json["url"] = new Uri((string)file["path"]).AbsoluteUri;
            json["file_extension"] = System.IO.Path.GetExtension((string)file["title"] ?? string.Empty).TrimStart('.').ToLowerInvariant();
            return json;
        }

        public static string[] Ids(JObject item, string name)
        {
            var list = item[name] as JArray;
            return list == null ? new string[0] : list.Select(t => (string)t).ToArray();
        }

        public static ProducteevContact ToContact(JObject person)
        {
            return ProducteevParsingHelper.ParseUser(new JsonObject(person));
        }

        public static ProducteevLabel ToLabel(JObject label)
        {
            return ProducteevParsingHelper.ParseLabel(new JsonObject(label));
        }

        public static ProducteevProject ToProject(JObject network, JObject project)
        {
            return new ProducteevProject((string)project["id"], (string)project["title"], (string)network["id"]);
        }

        public static string Now()
        {
            return DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
        }

        public static string TaskUrl(JObject network, string taskId)
        {
            return BaseUrl(network) + "/tasks/" + taskId;
        }

        private static string BaseUrl(JObject network)
        {
            return ((string)network["url"] ?? "http://localhost/producteev").TrimEnd('/');
        }
    }
}
