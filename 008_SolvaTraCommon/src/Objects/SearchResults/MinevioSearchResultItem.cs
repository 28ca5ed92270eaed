/*
 * A search hit carrying the provider id, raw type number and item id alongside the title and time
 * kept by SearchResultItem.
 */
using System;

namespace SolvaTra.Common.Objects.SearchResults
{
    public class MinevioSearchResultItem : SearchResultItem
    {
        public MinevioSearchResultItem(string title, DateTime time, string providerUniqueId, int itemType, long itemId, string description, string imageTag)
            : base(title, time)
        {
            ProviderUniqueId = providerUniqueId;
            ItemType = itemType;
            ItemId = itemId;
            Description = description;
            ImageTag = imageTag;
        }

        public string ProviderUniqueId { get; private set; }

        /// <summary>
        /// A raw int rather than MinevioObjectType, so any type number passes through unchecked,
        /// including ones without an enum member.
        /// </summary>
        public int ItemType { get; private set; }

        public long ItemId { get; private set; }

        public string ImageTag { get; private set; }

        /// <summary>
        /// The name of the file a document hit holds, or null when unknown.
        /// </summary>
        public string FileName { get; set; }
    }
}
