/*
 * Identifies a Minevio item shown in the JView by provider, item id and item type, plus an
 * optional mail entry id. It gives a cache key, a selection id and value equality, so the item can
 * be looked up and compared.
 */
using System;
using System.Globalization;

namespace EltaRel.Components.JView.Items
{
    internal class MinevioJViewItem : IJViewItem
    {
        public string Prefix { get; set; }

        public long RandomToken { get; set; }

        public long UserId { get; set; }

        public int ItemType { get; set; }

        public long ItemId { get; set; }

        /// <summary>
        /// Same "id;type" shape as MinevioJViewJson.CacheId: ItemId 42 and ItemType 3 give "42;3".
        /// </summary>
        public string CacheId { get { return String.Format("{0};{1}", ItemId, ItemType); }}

        public string MailItemEntryId { get; set; }

        public string SelectedItemId
        {
            get { return ItemId.ToString(CultureInfo.InvariantCulture); }
        }

        public string ProviderUniqueId { get; set; }

        /// <summary>
        /// Equal only when the exact runtime types match and provider id, item id, item type and
        /// mail entry id all match; two null mail entry ids count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType()) return false;
            MinevioJViewItem other = (MinevioJViewItem)obj;
            return ProviderUniqueId.Equals(other.ProviderUniqueId) &&
                   ItemId.Equals(other.ItemId) &&
                   ItemType.Equals(other.ItemType) &&
                   ((MailItemEntryId == null && other.MailItemEntryId == null) || String.Equals(MailItemEntryId, other.MailItemEntryId));
        }

        /// <summary>
        /// The hash uses only the first three fields Equals checks, so items that differ only in
        /// MailItemEntryId share a hash, as equality requires.
        /// </summary>
        public override int GetHashCode()
        {
            return ProviderUniqueId.GetHashCode() & ItemId.GetHashCode() & ItemType.GetHashCode();   
        }

        public override string ToString()
        {
            return String.Format("{0} - {1}/{2}", ProviderUniqueId, ItemType, ItemId);
        }
    }
}
