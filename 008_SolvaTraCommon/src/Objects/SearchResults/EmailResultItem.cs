using System;
using System.Collections.Generic;

namespace SolvaTra.Common.Objects.SearchResults
{
    /// <summary>
    /// A mail found in the local index. The newest mail of a conversation holds the others in
    /// ConversationItems; each of those points back to it through Parent.
    /// </summary>
    public class EmailResultItem : IndexingResultItem
    {
        public string PstScope { get; set; }

        public string SenderName { get; set; }

        public string SenderEmail { get; set; }

        public string Snippet { get; set; }

        public bool HasAttachments { get; set; }

        public List<EmailResultItem> ConversationItems { get; set; }

        public EmailResultItem Parent { get; set; }

        public int ConversationItemsCount
        {
            get { return ConversationItems == null ? 0 : ConversationItems.Count; }
        }

        /// <summary>
        /// A conversation counts all its mails.
        /// </summary>
        public override int TotalItemsCount
        {
            get { return Math.Max(1, ConversationItemsCount); }
        }
    }
}
