// Stand-in for the collaboration server's answers: builds the JSON and objects the server sends from the stored data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;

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

        /// <summary>
        /// An item as the server's preview sends it: its fields, "users" by id, its comments, attachments, likes, answers and outcomes.
        /// </summary>
        public static JObject Preview(JObject data, int itemType, JObject item, bool includeComments)
        {
            long me = Me(data);
            long id = (long)item["id"];
            var users = new JObject();
            Action<JToken> addUser = person =>
            {
                if (person != null && person.Type != JTokenType.Null && users[(string)person] == null)
                {
                    users[(string)person] = PreviewPerson(data, (long)person);
                }
            };
            addUser(item["author"]);
            addUser(me);
            var place = MinevioStore.List(data, "places").OfType<JObject>().FirstOrDefault(p => (long?)p["id"] == ((long?)item["place"] ?? 0));
            var likes = ((JArray)item["likes"] ?? new JArray()).Select(l => (long)l).ToList();
            string title = (string)item["subject"] ?? (string)item["title"] ?? CommonUtils.StripHtml((string)item["html"] ?? string.Empty);
            var json = new JObject
            {
                { "id", id },
                { "typeId", itemType },
                { "title", title },
                { "body", item["html"] ?? item["description"] ?? string.Empty },
                { "referenceUrl", Url(data, ItemsList(itemType), id) },
                { "providerName", data["server"]?["displayName"] },
                { "ServerUri", ((string)data["server"]?["url"] ?? "http://localhost/minevio").TrimEnd('/') + "/" },
                { "createDate", UnixMilliseconds(item["created"]) },
                { "userId", ((long?)item["author"] ?? 0).ToString() },
                { "users", users },
                { "visibilityPolicy", (string)item["visibility"] == "Private" || itemType == MinevioObjectTypes.DirectMessage ? "restricted" : "open" },
                { "browseId", place == null ? id : (long?)place["browseId"] ?? 0 },
                { "likeCount", likes.Count },
                { "userLike", likes.Contains(me) },
                { "question", (bool?)item["question"] ?? false },
                { "canManageQuestionState", ((bool?)item["question"] ?? false) && (long?)item["author"] == me },
                { "helpfulAnswerIds", item["helpful"] ?? new JArray() },
                { "maxHelpfulLimit", 2 },
                { "shareNotAllowed", itemType == MinevioObjectTypes.DirectMessage },
                { "stopActivityNotAllowed", item["following"] != null && !(bool)item["following"] },
                { "attachments", new JArray(((JArray)item["attachments"] ?? new JArray()).Select(PreviewAttachment)) },
                { "possibleOutcomeTypes", itemType == MinevioObjectTypes.DirectMessage ? new JArray() : new JArray("decision", "official", "outdated", "finalized") },
                { "possibleChildOutcomeTypes", itemType == MinevioObjectTypes.DirectMessage ? new JArray() : new JArray("helpful", "success", "action_required", "resolved") },
                { "outcomes", Outcomes(data, id, false) }
            };
            if ((long?)item["answer"] != null)
            {
                // The server sends correctAnswerId only once a correct answer is marked.
                json["correctAnswerId"] = item["answer"];
            }

            if (place != null)
            {
                json["container"] = new JObject { { "name", place["name"] }, { "url", Url(data, "places", (long)place["id"]) }, { "typeId", MinevioObjectTypes.Container } };
            }

            if (itemType == MinevioObjectTypes.Document && item["path"] != null)
            {
                json["fileUrl"] = new Uri((string)item["path"]).AbsoluteUri;
            }

            if (item["recipients"] is JArray && (itemType == MinevioObjectTypes.DirectMessage || (string)item["visibility"] == "Private"))
            {
                json["conversationUsers"] = new JArray(new[] { (long)item["author"] }.Concat(item["recipients"].Select(r => (long)r)).Distinct());
                foreach (var person in json["conversationUsers"])
                {
                    addUser(person);
                }
            }

            foreach (var outcome in json["outcomes"])
            {
                foreach (var participant in outcome["participants"])
                {
                    addUser(participant);
                }
            }

            if (includeComments)
            {
                json["comments"] = new JArray(MinevioStore.List(data, "comments").OfType<JObject>()
                                                   .Where(c => (long)c["root"] == id && (int)c["rootType"] == itemType)
                                                   .Select(c =>
                                                   {
                                                       addUser(c["author"]);
                                                       var commentLikes = ((JArray)c["likes"] ?? new JArray()).Select(l => (long)l).ToList();
                                                       return new JObject
                                                       {
                                                           { "id", c["id"] },
                                                           { "typeId", MinevioObjectTypes.Comment },
                                                           { "userId", ((long)c["author"]).ToString() },
                                                           { "body", (string)c["guestName"] == null ? c["html"] : (JToken)("<p><b>" + c["guestName"] + "</b></p>" + c["html"]) },
                                                           { "createDate", UnixMilliseconds(c["created"]) },
                                                           { "parentId", (long?)c["parent"] == id ? 0 : c["parent"] },
                                                           { "browseId", c["id"] },
                                                           { "likeCount", commentLikes.Count },
                                                           { "userLike", commentLikes.Contains(me) },
                                                           { "attachments", new JArray(((JArray)c["attachments"] ?? new JArray()).Select(PreviewAttachment)) },
                                                           { "outcomes", Outcomes(data, (long)c["id"], true) }
                                                       };
                                                   }));
            }

            return json;
        }

        private static JObject PreviewPerson(JObject data, long id)
        {
            var person = MinevioStore.List(data, "people").OfType<JObject>().FirstOrDefault(p => (long?)p["id"] == id) ?? new JObject { { "id", id } };
            return new JObject
            {
                { "id", id },
                { "displayName", person["name"] },
                { "userName", person["userName"] ?? id.ToString() },
                { "emailAddress", person["email"] },
                { "external", (bool?)person["external"] ?? false },
                { "image", new JObject { { "url", person["avatar"] } } }
            };
        }

        private static JObject PreviewAttachment(JToken attachment)
        {
            string path = (string)attachment["path"];
            return new JObject
            {
                { "name", attachment["name"] },
                { "url", path == null ? null : new Uri(path).AbsoluteUri },
                { "previewCssClass", "jive-icon-" + Path.GetExtension((string)attachment["name"] ?? string.Empty).TrimStart('.') }
            };
        }

        private static JArray Outcomes(JObject data, long itemId, bool isComment)
        {
            return new JArray(MinevioStore.List(data, "outcomes").OfType<JObject>()
                                  .Where(o => (long)o["item"] == itemId && (bool)o["isComment"] == isComment)
                                  .Select(o => new JObject
                                  {
                                      { "id", o["id"] }, { "type", o["type"] }, { "note", o["note"] }, { "participants", o["participants"] ?? new JArray() },
                                      { "predecessor", o["predecessor"] }
                                  }));
        }

        private static long UnixMilliseconds(JToken time)
        {
            DateTime value = time == null || time.Type == JTokenType.Null ? DateTime.UtcNow : ((DateTime)time).ToUniversalTime();
            return (long)(value - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }

        /// <summary>
        /// The stream verb of what happened: a new item is "created", a reply "commented", a new version "modified", a share "shared".
        /// </summary>
        private static string StreamVerb(string verb, int objectType)
        {
            switch (verb)
            {
                case "post":
                case "send":
                    return "minevio:created";
                case "reply":
                    return objectType == MinevioObjectTypes.Comment ? "minevio:commented" : "minevio:replied";
                case "update":
                    return "minevio:modified";
                case "share":
                    return "minevio:shared";
                default:
                    return verb;
            }
        }

        private static string StreamObjectType(int objectType)
        {
            switch (objectType)
            {
                case MinevioObjectTypes.Document:
                    return "minevio:document";
                case MinevioObjectTypes.DirectMessage:
                    return "minevio:dm";
                case MinevioObjectTypes.Blogpost:
                    return "minevio:update";
                case MinevioObjectTypes.Comment:
                    return "minevio:comment";
                default:
                    return "minevio:discussion";
            }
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

        /// <summary>
        /// The name kept in the data for a visibility: Place, Private or Public (the entire community).
        /// </summary>
        public static string Visibility(DiscussionVisibilityTypes visibility)
        {
            return visibility == DiscussionVisibilityTypes.Place ? "Place" : visibility == DiscussionVisibilityTypes.Private ? "Private" : "Public";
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
                { "verb", StreamVerb((string)activity["verb"], (int)activity["objectType"]) },
                { "title", activity["title"] },
                { "url", activity["url"] },
                { "actor", PersonJson(data, (long)activity["actor"]) },
                {
                    "object", new JObject
                    {
                        { "id", activity["objectId"] }, { "objectType", StreamObjectType((int)activity["objectType"]) }, { "displayName", activity["title"] },
                        { "url", activity["url"] }, { "question", activity["question"] ?? false }
                    }
                },
                {
                    "minevio", new JObject
                    {
                        { "objectType", ((int)activity["objectType"]).ToString() },
                        { "objectId", activity["objectId"] },
                        { "read", activity["read"] },
                        { "mentioned", ((JArray)activity["mentioned"] ?? new JArray()).Any(t => (long)t == me) },
                        { "question", activity["question"] ?? false },
                        { "deleted", false }
                    }
                }
            };
        }
    }
}
