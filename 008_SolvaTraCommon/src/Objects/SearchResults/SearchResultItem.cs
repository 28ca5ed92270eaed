using System;
using SolvaTra.Common.Enums;

namespace SolvaTra.Common.Objects.SearchResults
{
    /// <summary>
    /// One hit of a search.
    /// </summary>
    public class SearchResultItem
    {
        public SearchResultItem()
        {
        }

        public SearchResultItem(string title, DateTime time)
        {
            Title = title;
            Time = time;
        }

        public string Title { get; set; }

        public DateTime Time { get; set; }

        public SocialDataTypes Type { get; set; }

        public string Description { get; set; }

        public string AuthorMail { get; set; }

        /// <summary>
        /// The address the hit opens in the browser, or null when it has none.
        /// </summary>
        public string Link { get; set; }

        /// <summary>
        /// How many found items this hit stands for.
        /// </summary>
        public virtual int TotalItemsCount
        {
            get { return 1; }
        }
    }
}
