/*
 * Searches at a provider. Every call answers through a callback that receives the results and an
 * Exception.
 */
using System;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Objects.SearchResults;

namespace SolvaTra.Common.Interfaces
{
    public interface ISearchService
    {
        void SearchSpotlight(string keywords, SpotlightSearchType searchType, SearchPlaceFilter placeFilter, int maxResults,
                             IOperationHandle operationHandle, Action<SpotlightSearchResults, Exception> callback);

        void SearchContent(string query, int count, int startIndex, bool includePeople, Action<SearchResultItem[], bool, Exception> callback);

        /// <summary>
        /// Here the callback comes before count and startIndex, unlike SearchContent.
        /// </summary>
        void SearchUsersAsFeedItems(string query, Action<SearchResultItem[], Exception> callback, int count, int startIndex);
    }
}
