// Stand-in for the collaboration server's answers: builds the JSON and objects the server sends from the stored data.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using SolvaTra.Common.Objects;

namespace SolvaTra.Providers.Minevio
{
    internal static class MinevioJson
    {
        public static long Me(JObject data)
        {
            return (long?)data["me"] ?? 0;
        }

        public static JObject PersonJson(JObject data, long id)
        {
            var person = MinevioStore.List(data, "people").OfType<JObject>().FirstOrDefault(p => (long?)p["id"] == id) ?? new JObject { { "id", id } };
            return new JObject
            {
                { "id", id },
                { "displayName", person["name"] },
                { "email", person["email"] },
                { "userName", person["userName"] },
                { "image", new JObject { { "url", person["avatar"] } } }
            };
        }

        public static MinevioPerson Person(JObject person)
        {
            return new MinevioPerson
            {
                Id = new MinevioObjectId((long)person["id"], MinevioObjectTypes.PERSON),
                Name = (string)person["name"],
                EmailAddress = (string)person["email"],
                UserName = (string)person["userName"],
                IsExternal = (bool?)person["external"] ?? false
            };
        }

        public static string ItemsList(int itemType)
        {
            switch (itemType)
            {
                case MinevioObjectTypes.DirectMessage:
                    return "messages";
                case MinevioObjectTypes.Document:
                    return "files";
                case MinevioObjectTypes.Blogpost:
                    return "statuses";
                default:
                    return "discussions";
            }
        }

        public static string Url(JObject data, string kind, long id)
        {
            return string.Format("{0}/{1}/{2}", ((string)data["server"]?["url"] ?? "http://localhost/minevio").TrimEnd('/'), kind, id);
        }

        /// <summary>
        /// Records what happened for the activity streams; mentioned people see it as a mention.
        /// </summary>
        public static void AddActivity(JObject data, string verb, int objectType, long objectId, string title, string url, IEnumerable<long> mentioned)
        {
            MinevioStore.List(data, "activities").Add(new JObject
            {
                { "id", MinevioStore.NewId(data) },
                { "verb", verb },
                { "actor", Me(data) },
                { "objectType", objectType },
                { "objectId", objectId },
                { "title", title },
                { "url", url },
                { "published", MinevioStore.Now() },
                { "read", false },
                { "mentioned", new JArray(mentioned ?? new long[0]) }
            });
        }

        public static JObject Activity(JObject data, JObject activity)
        {
            long me = Me(data);
            return new JObject
            {
                { "id", activity["id"] },
                { "published", activity["published"] },
                { "verb", activity["verb"] },
                { "title", activity["title"] },
                { "url", activity["url"] },
                { "actor", PersonJson(data, (long)activity["actor"]) },
                { "object", new JObject { { "id", activity["objectId"] }, { "objectType", activity["objectType"] }, { "displayName", activity["title"] }, { "url", activity["url"] } } },
                {
                    "minevio", new JObject
                    {
                        { "objectType", ((int)activity["objectType"]).ToString() },
                        { "objectId", activity["objectId"] },
                        { "read", activity["read"] },
                        { "mentioned", ((JArray)activity["mentioned"] ?? new JArray()).Any(t => (long)t == me) },
                        { "question", activity["question"] ?? false },
                        { "deleted", false },
                        { "productName", data["server"]?["displayName"] }
                    }
                }
            };
        }
    }
}
