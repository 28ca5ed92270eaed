// Stand-in for the collaboration server's search: people, discussions and files of the local data file.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Objects.SearchResults;

namespace SolvaTra.Providers.Minevio.Services
{
    public class SearchService : ISearchService
    {
        private readonly MinevioStore _store;
        private readonly string _uniqueId;

        internal SearchService(MinevioStore store, string uniqueId)
        {
            _store = store;
            _uniqueId = uniqueId;
        }

        public void SearchSpotlight(string keywords, SpotlightSearchType searchType, SearchPlaceFilter placeFilter, int maxResults, IOperationHandle operationHandle,
                                    Action<SpotlightSearchResults, Exception> callback)
        {
            MinevioStore.Run(operationHandle, () => _store.Read(data => new SpotlightSearchResults
            {
                People = MinevioStore.List(data, "people").OfType<JObject>().Where(p => MatchesPerson(p, keywords)).Take(maxResults).Select(MinevioJson.Person).ToArray()
            }), callback);
        }

        /// <summary>
        /// Discussions and files whose subject, text or tags hold the query, newest first; the people too when asked.
        /// </summary>
        public void SearchContent(string query, int count, int startIndex, bool includePeople, Action<SearchResultItem[], bool, Exception> callback)
        {
            MinevioStore.Run(null, () => _store.Read(data =>
            {
                var found = MinevioStore.List(data, "discussions").OfType<JObject>()
                                        .Where(d => Contains((string)d["subject"], query) || Contains((string)d["html"], query) || ((JArray)d["tags"] ?? new JArray()).Any(t => Contains((string)t, query)))
                                        .Select(d => Item(data, (string)d["subject"], d["created"], MinevioObjectTypes.Discussion, (long)d["id"], (long)d["author"], "discussion",
                                                           SocialDataTypes.Discussion, "discussions"))
                                        .Concat(MinevioStore.List(data, "files").OfType<JObject>()
                                                            .Where(f => Contains((string)f["title"], query) || Contains((string)f["description"], query))
                                                            .Select(f => Item(data, (string)f["title"], f["created"], MinevioObjectTypes.Document, long.Parse((string)f["id"]), (long)f["author"], "document",
                                                                              SocialDataTypes.Document, "files", (string)f["name"])));
                if (includePeople)
                {
                    found = found.Concat(People(data, query));
                }

                var all = found.OrderByDescending(i => i.Time).ToList();
                return Tuple.Create(all.Skip(startIndex).Take(count).ToArray(), all.Count > startIndex + count);
            }), (Tuple<SearchResultItem[], bool> result, Exception e) => callback(result == null ? null : result.Item1, result != null && result.Item2, e));
        }

        public void SearchUsersAsFeedItems(string query, Action<SearchResultItem[], Exception> callback, int count, int startIndex)
        {
            MinevioStore.Run(null, () => _store.Read(data => People(data, query).Skip(startIndex).Take(count).ToArray()), callback);
        }

        private SearchResultItem[] People(JObject data, string query)
        {
            return MinevioStore.List(data, "people").OfType<JObject>().Where(p => MatchesPerson(p, query))
                               .Select(p => Item(data, (string)p["name"], null, MinevioObjectTypes.PERSON, (long)p["id"], (long)p["id"], "person", SocialDataTypes.User, "people")).ToArray();
        }

        private SearchResultItem Item(JObject data, string title, JToken created, int type, long id, long author, string imageTag, SocialDataTypes dataType, string kind,
                                      string fileName = null)
        {
            DateTime time = created == null || created.Type == JTokenType.Null ? DateTime.MinValue : ((DateTime)created).ToLocalTime();
            var person = MinevioJson.PersonJson(data, author);
            return new MinevioSearchResultItem(title, time, _uniqueId, type, id, (string)person["displayName"], imageTag)
            {
                Type = dataType,
                Link = MinevioJson.Url(data, kind, id),
                FileName = fileName
            };
        }

        private static bool MatchesPerson(JObject person, string query)
        {
            return Contains((string)person["name"], query) || Contains((string)person["email"], query) || Contains((string)person["userName"], query);
        }

        private static bool Contains(string text, string query)
        {
            return string.IsNullOrEmpty(query) || (text != null && text.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}
