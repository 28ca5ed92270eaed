// Stand-in for the collaboration server's places API: the "places" and "categories" of the local data file and where the user posted last.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;

namespace SolvaTra.Providers.Minevio.Services
{
    public class PlaceService : IPlaceService
    {
        private readonly MinevioStore _store;

        internal PlaceService(MinevioStore store)
        {
            _store = store;
        }

        public void GetCombinedPlaces(bool onlyMemberPlaces, int contentType, IOperationHandle operationHandle, Action<List<MinevioContainer>, Exception> callback)
        {
            MinevioStore.Run(operationHandle, () => _store.Read(data =>
            {
                long me = MinevioJson.Me(data);
                var places = MinevioStore.List(data, "places").OfType<JObject>().ToList();
                var recentIds = MinevioStore.List(data, ContentList(contentType)).OfType<JObject>()
                                            .Where(c => (long?)c["author"] == me && ((long?)c["place"] ?? 0) != 0)
                                            .OrderByDescending(c => (DateTime?)c["created"] ?? DateTime.MinValue)
                                            .Select(c => (long)c["place"])
                                            .Distinct();
                var recent = recentIds.Select(id => places.FirstOrDefault(p => (long?)p["id"] == id)).Where(p => p != null);
                var member = places.Where(p => IsMember(p, me)).OrderBy(p => (string)p["name"], StringComparer.CurrentCultureIgnoreCase);
                return recent.Where(p => !onlyMemberPlaces || IsMember(p, me))
                             .Concat(member)
                             .Distinct()
                             .Select(ToContainer)
                             .ToList();
            }), callback);
        }

        public void GetPlaceCategories(MinevioObjectId placeId, IOperationHandle operationHandle, Action<MinevioCategory[], Exception> callback)
        {
            MinevioStore.Run(operationHandle, () => _store.Read(data =>
                MinevioStore.List(data, "categories").OfType<JObject>()
                            .Where(c => c["place"] == null || c["place"].Type == JTokenType.Null || (placeId != null && (long)c["place"] == placeId.Id))
                            .Select(c => new MinevioCategory { Id = (long)c["id"], Name = (string)c["name"] })
                            .ToArray()), callback);
        }

        private static string ContentList(int contentType)
        {
            switch (contentType)
            {
                case MinevioObjectTypes.Blogpost:
                    return "statuses";
                case MinevioObjectTypes.Document:
                    return "files";
                default:
                    return "discussions";
            }
        }

        private static bool IsMember(JObject place, long personId)
        {
            return ((JArray)place["members"] ?? new JArray()).Any(m => (long)m == personId);
        }

        private static MinevioContainer ToContainer(JObject place)
        {
            var id = new MinevioObjectId((long)place["id"], MinevioObjectTypes.Container, (long?)place["browseId"] ?? 0);
            return new MinevioContainer(id) { Name = (string)place["name"] };
        }
    }
}
