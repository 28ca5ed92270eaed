namespace SolvaTra.Common.Objects.SearchResults
{
    /// <summary>
    /// A mail, appointment or attachment found in the local index; Data holds what opens it (for an
    /// attachment, its file name).
    /// </summary>
    public class IndexingResultItem : SearchResultItem, ISearchResultItem
    {
        public string EntryId { get; set; }

        public string Data { get; set; }
    }
}
