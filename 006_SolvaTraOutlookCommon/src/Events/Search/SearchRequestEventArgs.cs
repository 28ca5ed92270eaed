/*
 * Carries a search query tied to an explorer handle and an operation guid.
 */
using System;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Outlook.Common.Events.Search
{
    public class SearchRequestEventArgs : SuperSearchEventArgs
    {
        public string Query { get; private set; }

        public SearchRequestEventArgs(IntPtr explorerHandle, Guid guid, string query)
            : base(explorerHandle, guid)
        {
            // A null or empty query is rejected before trimming, and surrounding whitespace is
            // removed from the stored query.
            ArgChecker.AssertArgNotNullOrEmpty(query, "query");
            Query = query.Trim();
        }

        protected override string GetArgsString()
        {
            // The argument text for this event is just the trimmed query.
            return Query;
        }
    }
}
