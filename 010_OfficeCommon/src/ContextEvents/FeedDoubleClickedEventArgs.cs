using SolvaTra.Common.Context;
using SolvaTra.Common.Objects.SearchResults;

namespace Office.Common.ContextEvents
{
    /// <summary>
    /// A search result was double-clicked: it is to be opened.
    /// </summary>
    public class FeedDoubleClickedEventArgs : SolvaTraContextEventArgs
    {
        public FeedDoubleClickedEventArgs(SearchResultItem feed)
        {
            Feed = feed;
        }

        public SearchResultItem Feed { get; private set; }

        protected override string GetArgsString()
        {
            return string.Format("[Feed: {0}]", Feed == null ? "null" : Feed.Type.ToString());
        }
    }
}
