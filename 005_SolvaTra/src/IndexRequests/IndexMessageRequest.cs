/*
 * Describes one request to index a message within a PST scope, holding the request type, the
 * scope, the new entry id and, for updates, the old entry id. The constructor chosen sets the
 * type: two strings give Index, three strings give Update, and the third constructor takes the
 * type from its caller. Each constructor rejects a null or empty scope or entry id through
 * ArgChecker before it stores any field.
 */
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Components.Indexing.Entities;

namespace IndexRequests
{
    internal sealed class IndexMessageRequest
    {
        public IndexMessageRequestType GetRequestType() => this.RequestType;

        private IndexMessageRequestType RequestType { get; set; }

        public string PstScope { get; private set; }

        public string GetEntryId() => this.NewEntryId;

        private string NewEntryId { get; set; }

        public string GetOldEntryId() => this.OldEntryId;

        private string OldEntryId { get; set; }

        public IndexMessageRequest(string pstScope, string newEntryId)
        {
            ArgChecker.AssertArgNotNullOrEmpty(pstScope, nameof(pstScope));
            ArgChecker.AssertArgNotNullOrEmpty(newEntryId, nameof(newEntryId));

            this.RequestType = IndexMessageRequestType.Index;
            this.PstScope = pstScope;
            this.NewEntryId = newEntryId;
        }

        /// <summary>
        /// Only the scope and the new id are checked, so oldEntryId is stored as given, even when
        /// it is null or empty.
        /// </summary>
        public IndexMessageRequest(string pstScope, string newEntryId, string oldEntryId)
        {
            ArgChecker.AssertArgNotNullOrEmpty(pstScope, nameof(pstScope));
            ArgChecker.AssertArgNotNullOrEmpty(newEntryId, nameof(newEntryId));

            this.RequestType = IndexMessageRequestType.Update;
            this.PstScope = pstScope;
            this.NewEntryId = newEntryId;
            this.OldEntryId = oldEntryId;
        }

        /// <summary>
        /// With this constructor GetOldEntryId returns null, even when requestType is Update.
        /// </summary>
        public IndexMessageRequest(IndexMessageRequestType requestType, string pstScope, string entryId)
        {
            ArgChecker.AssertArgNotNullOrEmpty(pstScope, nameof(pstScope));
            ArgChecker.AssertArgNotNullOrEmpty(entryId, nameof(entryId));

            this.RequestType = requestType;
            this.PstScope = pstScope;
            this.NewEntryId = entryId;
        }

        /// <summary>
        /// The old entry id is left out of the text, so two requests that differ only in their old
        /// id print the same.
        /// </summary>
        public override string ToString()
        {
            return $"Type: {GetRequestType()}, PstScope: {this.PstScope}, EntryId: {GetEntryId()}";
        }
    }
}
