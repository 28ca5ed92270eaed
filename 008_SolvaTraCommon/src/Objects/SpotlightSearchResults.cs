/*
 * Holds only the people found by a quick search.
 */
namespace SolvaTra.Common.Objects
{
    public class SpotlightSearchResults
    {
        public MinevioPerson[] People { get; set; }
    }
}
