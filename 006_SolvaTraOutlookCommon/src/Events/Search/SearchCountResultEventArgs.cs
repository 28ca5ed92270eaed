/*
 * Search event arguments reporting how many results one search provider found for one result type,
 * whether more are available, and an optional untyped payload; handle and guid go to the base.
 */
using SolvaTra.Common.Enums;
using System;

namespace SolvaTra.Outlook.Common.Events.Search
{
    public sealed class SearchCountResultEventArgs : SuperSearchEventArgs
    {
        public string SearchProviderName { get; private set; }
        public SocialDataTypes ResultType { get; private set; }
        public int Count { get; private set; }
        public bool HasMore { get; private set; }
        public object Data { get; private set; }

        /// <summary>
        /// hasMore defaults to false and data to null, so a plain count needs only five arguments;
        /// Data never appears in the log text.
        /// </summary>
        public SearchCountResultEventArgs(IntPtr explorerHandle, Guid guid, string searchProviderName, SocialDataTypes resultType, int count, bool hasMore = false, object data = null)
            : base(explorerHandle, guid)
        {
            SearchProviderName = searchProviderName;
            ResultType = resultType;
            Count = count;
            HasMore = hasMore;
            Data = data;
        }

        protected override string GetArgsString()
        {
            return string.Format("Type: {0}, Provider: {1}, Count: {2}, HasMore: {3}",
                ResultType, SearchProviderName, Count, HasMore);    
        }
    }
}
