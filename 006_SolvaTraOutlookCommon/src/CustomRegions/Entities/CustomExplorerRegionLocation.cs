/*
 * Explorer region locations, numbered in groups of ten where each Top variant is its base location
 * plus one.
 */
namespace SolvaTra.Outlook.Common.CustomRegions.Entities
{
    public enum CustomExplorerRegionLocation
    {
        SearchBar = 1,
        TableView = 10,
        TopTableView = 11, 
        ReadingPane = 20,
        TopReadingPane = 21,
        DockRight = 30,
    }
}
