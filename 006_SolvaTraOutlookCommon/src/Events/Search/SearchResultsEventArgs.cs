/*
 * Carries one provider's search results for an explorer and an operation guid, together with the
 * result type, a failure flag that defaults to false and an optional data object.
 */
using System;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Objects.SearchResults;

namespace SolvaTra.Outlook.Common.Events.Search
{
    public sealed class SearchResultsEventArgs : SuperSearchEventArgs
    {
        public SearchResultItem[] Results { get; private set; }

        public string SearchProviderName { get; private set; }

        public SocialDataTypes ResultType { get; private set; }

        public bool IsFailed { get; private set; }

        public object Data { get; private set; }

        public SearchResultsEventArgs(IntPtr explorerHandle, Guid guid, SearchResultItem[] results, string searchProviderName, SocialDataTypes resultType, bool isFailed = false, object data = null)
            : base(explorerHandle, guid)
        {
            Results = results;
            SearchProviderName = searchProviderName;
            ResultType = resultType;
            IsFailed = isFailed;
            Data = data;
        }

        protected override string GetArgsString()
        {
            // A null Results array is reported as count 0, so args for a failed search without
            // results still format, e.g. "Type: X, Data: , Count: 0".
            return string.Format("Type: {0}, Data: {1}, Count: {2}", ResultType, Data, Results != null ? Results.Length : 0);
        }
    }
}
