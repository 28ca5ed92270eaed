using System;


namespace SolvaTra.Outlook.Components.Indexing.Entities
{
    /// <summary>
    /// Describes the MAPI entry, including all information that can't be extracted 
    /// </summary>
    public sealed class IndexingMetadata
    {

        /// <summary>
        /// Title, CustomData and SeconderyItemId start as empty strings so consumers can read them
        /// without a null check; the other string properties such as Snippet, ItemId, PstScope and
        /// the conversation fields stay null until set.
        /// </summary>
        public IndexingMetadata()
        {
            this.Title = string.Empty;
            this.CustomData = string.Empty;
            this.SeconderyItemId = string.Empty;
        }

        public bool IsReady
        {
            get;
            set;
        }

        /// <summary>
        /// Shows the first lines of the body.
        /// </summary>
        public string Snippet
        {
            get;
            set;
        }

        public IndexItemType Type
        {
            get;
            set;
        }

        /// <summary>
        /// This is the 32 bytes hexadecimal MAPI id of the item
        /// </summary>
        public string ItemId
        {
            get;
            set;
        }

        public string PstScope
        {
            get;
            set;
        }

        /// <summary>
        /// For emails this is the entry Id of the parent
        /// </summary>
        public string SeconderyItemId
        {
            get;
            set;
        }

        public string ConversationId
        {
            get;
            set;
        }

        public string ConversationIndex
        {
            get;
            set;
        }

        public string Title
        {
            get;
            set;
        }

        public DateTime LastModified
        {
            get;
            set;
        }


        /// <summary>
        /// This is any custom data that the code requires to display the item.
        /// we can't extract efficiently like dates and lower lever info, so we collect it and save it here.
        /// In the cased of an email this is JSON obejct.
        /// </summary>
        public string CustomData
        {
            get;
            set;
        }

        public DateTime DisplayTime
        {
            get;
            set;
        }

        public bool HasAttachments
        {
            get;
            set;
        }
    }
}
