using System;

namespace SolvaTra.Common.Objects.SearchResults
{
    /// <summary>
    /// One hit of a search.
    /// </summary>
    public class SearchResultItem
    {
        public SearchResultItem(string title, DateTime time)
        {
            Title = title;
            Time = time;
        }

        public string Title { get; private set; }

        public DateTime Time { get; private set; }
    }
}
