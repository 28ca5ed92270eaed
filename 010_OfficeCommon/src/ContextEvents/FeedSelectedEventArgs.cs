using System;
using SolvaTra.Common.Context;
using SolvaTra.Common.Objects.SearchResults;

namespace Office.Common.ContextEvents
{
    /// <summary>
    /// A search result was selected in the results list of the given window.
    /// </summary>
    public class FeedSelectedEventArgs : SolvaTraContextEventArgs
    {
        public FeedSelectedEventArgs(SearchResultItem feed, IntPtr senderExplorerId)
        {
            Feed = feed;
            SenderExplorerId = senderExplorerId;
        }

        public SearchResultItem Feed { get; private set; }

        protected override string GetArgsString()
        {
            return string.Format("[Feed: {0}]", Feed == null ? "null" : Feed.Type.ToString());
        }
    }
}
