namespace SolvaTra.Common.Objects.SearchResults
{
    /// <summary>
    /// A person found in the local index, with every address and name the person was seen with.
    /// </summary>
    public class ContactSearchResultItem : SearchResultItem
    {
        public string ContactName { get; set; }

        public string[] ContactEmails { get; set; }

        public string[] ContactNames { get; set; }

        public string AvatarUrl { get; set; }

        public string Company { get; set; }

        public string PhoneNumber { get; set; }

        public long EntityId { get; set; }
    }
}
