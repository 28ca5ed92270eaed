/*
 * Kind of spotlight search passed to ISearchService.SearchSpotlight. People is its only member.
 */
namespace SolvaTra.Common.Enums
{
    public enum SpotlightSearchType
    {
        People
    }
}
