/*
 * Bundles the fixed settings for one indexing pass (a pst scope string, an item type and whether
 * hidden items count) with a dictionary from IndexingData to IndexingMetadata that starts empty
 * and is filled by callers.
 */
using System.Collections.Generic;
using SolvaTra.Outlook.Components.Indexing.Entities;


namespace IndexingModels
{
    internal sealed class IndexingScope
    {
        private readonly string pstScope;
        private readonly IndexItemType itemType;
        private readonly Dictionary<IndexingData, IndexingMetadata> metadataByData;
        private readonly bool includeHidden;

        public IndexingScope(string pstScope, IndexItemType itemType, bool includeHidden = false)
        {
            metadataByData = new Dictionary<IndexingData, IndexingMetadata>();
            this.pstScope = pstScope;
            this.itemType = itemType;
            this.includeHidden = includeHidden;
        }

        public string PstScope
        {
            get
            {
                return pstScope;
            }
        }

        public bool GetIncludeHidden()
        {
            return this.includeHidden;
        }

        public IndexItemType GetItemType()
        {
            return this.itemType;
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so entries that any caller adds are seen by
        /// every other holder of this scope.
        /// </summary>
        public Dictionary<IndexingData, IndexingMetadata> GetMetadataByData()
        {
            return this.metadataByData;
        }
    }
}
