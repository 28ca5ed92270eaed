/*
 * Identifies a Producteev task shown in the JView by task id, with an optional mail entry id. The
 * task id is both the cache key and the basis of equality and hashing.
 */
using System;

namespace EltaRel.Components.JView.Items
{
    internal sealed class ProducteevJViewItem : IJViewItem
    {
        public string TaskId { get; set; }

        public string NetworkId { get; set; }

        public string SelectedItemId { get; set; }

        public string CacheId { get { return TaskId; }}

        public string MailItemEntryId { get; set; }
        
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType()) return false;
            ProducteevJViewItem other = (ProducteevJViewItem)obj;
            // An item whose TaskId is null is unequal to every item; otherwise the task ids and
            // the mail entry ids must match.
            return TaskId != null && TaskId.Equals(other.TaskId) && ((MailItemEntryId == null && other.MailItemEntryId == null) || String.Equals(MailItemEntryId, other.MailItemEntryId));
        }

        /// <summary>
        /// The hash uses only TaskId, so items that differ only in MailItemEntryId share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return TaskId.GetHashCode();
        }

        public override string ToString()
        {
            return String.Format("Task id {0}, Network id {1}", TaskId, NetworkId);
        }
    }
}
