/*
 * Asks for more search results of one result type, passing handle, guid and query on to
 * SearchRequestEventArgs.
 */
using SolvaTra.Common.Enums;
using System;

namespace SolvaTra.Outlook.Common.Events.Search
{
    public sealed class SearchMoreRequestEventArgs : SearchRequestEventArgs
    {
        public SocialDataTypes ResultType { get; private set; }

        public SearchMoreRequestEventArgs(IntPtr explorerHandle, Guid guid, SocialDataTypes type, string query) :
            base(explorerHandle, guid, query)
        {
            ResultType = type;
        }

        protected override string GetArgsString()
        {
            // The handle is printed as hex, so handle 4660 gives "ExplorerId: 0x1234"; the query
            // is not logged.
            return string.Format("ExplorerId: 0x{0}, Type: {1}", SenderExplorerId.ToString("x"), ResultType);
        }
    }
}
