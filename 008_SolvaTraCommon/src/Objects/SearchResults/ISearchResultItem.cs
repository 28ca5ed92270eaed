namespace SolvaTra.Common.Objects.SearchResults
{
    /// <summary>
    /// A hit that is an item of the local mail store.
    /// </summary>
    public interface ISearchResultItem
    {
        string EntryId { get; }
    }
}
