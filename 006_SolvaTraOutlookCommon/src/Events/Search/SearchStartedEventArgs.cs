/*
 * Carries the start of a search for an explorer and an operation guid: query, provider name,
 * expected result type and an optional data object.
 */
using System;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Outlook.Common.Events.Search
{
    public sealed class SearchStartedEventArgs : SuperSearchEventArgs
    {
        public string Query { get; private set; }

        public string Provider { get; private set; }

        public SocialDataTypes ResultType { get; private set; }

        public object Data { get; private set; }

        public SearchStartedEventArgs(IntPtr explorerHandle, Guid guid, string provider, SocialDataTypes types, string query, object data = null)
            : base(explorerHandle, guid)
        {
            // Only the query is checked; provider and data may be null, and unlike
            // SearchRequestEventArgs the query is stored untrimmed.
            ArgChecker.AssertArgNotNullOrEmpty(query, "query");
            Query = query;
            Provider = provider;
            ResultType = types;
            Data = data;
        }

        protected override string GetArgsString()
        {
            return string.Format("Query: '{0}', Type: {1}, Data: {2}", Query, ResultType, Data);
        }
    }
}
