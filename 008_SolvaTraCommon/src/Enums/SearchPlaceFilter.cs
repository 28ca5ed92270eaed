/*
 * Place filter passed to ISearchService.SearchSpotlight. None is 0, the default.
 */
namespace SolvaTra.Common.Enums
{
    public enum SearchPlaceFilter
    {
        None,
        Containers,
        SbsPlacesWithLocationMember
    }
}
