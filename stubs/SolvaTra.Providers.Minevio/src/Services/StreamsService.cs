// Stand-in for the collaboration server's activity streams, built from the "activities" of the local data file.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Providers.Minevio.Services
{
    public class StreamsService : IStreamsService
    {
        private readonly MinevioStore _store;

        internal StreamsService(MinevioStore store)
        {
            _store = store;
        }

        public void GetInboxStream(bool unreadOnly, StreamTypeFilter filter, long personId, string before, string after, int count, IOperationHandle operationHandle,
                                   Action<JsonObject, Exception> callback)
        {
            MinevioStore.Run(operationHandle, () => _store.Read(data =>
            {
                long me = MinevioJson.Me(data);
                var items = MinevioStore.List(data, "activities").OfType<JObject>()
                                        .Where(a => !unreadOnly || !(bool)a["read"])
                                        .Where(a => personId == 0 || (long)a["actor"] == personId)
                                        .Where(a => Matches(a, filter, me));
                return Page(data, items, before, after, count, "inbox");
            }), callback);
        }

        public void GetCustomStream(int streamId, string before, int count, IOperationHandle operationHandle, Action<JsonObject, Exception> callback)
        {
            MinevioStore.Run(operationHandle, () => _store.Read(data =>
            {
                var stream = MinevioStore.Find(data, "streams", streamId);
                var people = ((JArray)stream["people"] ?? new JArray()).Select(p => (long)p).ToList();
                var items = MinevioStore.List(data, "activities").OfType<JObject>().Where(a => people.Contains((long)a["actor"]));
                return Page(data, items, before, null, count, "streams/" + streamId);
            }), callback);
        }

        public void GetPersonStreams(long personId, Action<List<UserStream>, Exception> callback)
        {
            MinevioStore.Run(null, () => _store.Read(data =>
            {
                var activities = MinevioStore.List(data, "activities").OfType<JObject>().ToList();
                // The inbox comes first, then the person's own streams.
                var inbox = new UserStream(0, StreamSource.Inbox, "Inbox") { Count = activities.Count(a => !(bool)a["read"]) };
                return new[] { inbox }.Concat(MinevioStore.List(data, "streams").OfType<JObject>()
                                   .Where(s => (long?)s["owner"] == personId)
                                   .Select(s =>
                                   {
                                       var people = ((JArray)s["people"] ?? new JArray()).Select(p => (long)p).ToList();
                                       return new UserStream((int)s["id"], StreamSource.Custom, (string)s["name"])
                                       {
                                           Count = activities.Count(a => !(bool)a["read"] && people.Contains((long)a["actor"]))
                                       };
                                   })).ToList();
            }), callback);
        }

        public void MarkAllInboxItemsAsRead(Action<Exception> callback)
        {
            MinevioStore.Run(() => _store.Update(data =>
            {
                foreach (var activity in MinevioStore.List(data, "activities").OfType<JObject>())
                {
                    activity["read"] = true;
                }
            }), callback);
        }

        private static bool Matches(JObject activity, StreamTypeFilter filter, long me)
        {
            switch (filter)
            {
                case StreamTypeFilter.Mentions:
                    return ((JArray)activity["mentioned"] ?? new JArray()).Any(m => (long)m == me);
                case StreamTypeFilter.Messages:
                    return (int)activity["objectType"] == MinevioObjectTypes.DirectMessage;
                case StreamTypeFilter.Shares:
                    return (string)activity["verb"] == "share";
                default:
                    return true;
            }
        }

        /// <summary>
        /// Newest first: the items published before "before" (or after "after"); "links.next" asks for the page after the last one.
        /// </summary>
        private static JsonObject Page(JObject data, IEnumerable<JObject> items, string before, string after, int count, string path)
        {
            DateTime? beforeTime = before == null ? (DateTime?)null : DateTime.Parse(before).ToUniversalTime();
            DateTime? afterTime = after == null ? (DateTime?)null : DateTime.Parse(after).ToUniversalTime();
            var page = items.Select(a => new { Activity = a, Time = ((DateTime)a["published"]).ToUniversalTime() })
                            .Where(a => (!beforeTime.HasValue || a.Time < beforeTime.Value) && (!afterTime.HasValue || a.Time > afterTime.Value))
                            .OrderByDescending(a => a.Time)
                            .Take(count)
                            .ToList();
            var result = new JObject { { "list", new JArray(page.Select(a => MinevioJson.Activity(data, a.Activity))) } };
            if (page.Count == count)
            {
                string next = string.Format("{0}?before={1:yyyy-MM-ddTHH:mm:ssZ}&count={2}", MinevioJson.Url(data, "activities", 0).TrimEnd('0').TrimEnd('/') + "/" + path, page.Last().Time, count);
                result["links"] = new JObject { { "next", next } };
            }

            return new JsonObject(result);
        }
    }
}
