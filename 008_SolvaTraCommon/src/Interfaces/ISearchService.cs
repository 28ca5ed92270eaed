using System;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Objects;

namespace SolvaTra.Common.Interfaces
{
    public interface ISearchService
    {
        void SearchSpotlight(string keywords, SpotlightSearchType searchType, SearchPlaceFilter placeFilter, int maxResults,
                             IOperationHandle operationHandle, Action<SpotlightSearchResults, Exception> callback);
    }
}
