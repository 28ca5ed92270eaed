namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// A notification mail of a service provider: the provider, the item it is about and the mail that carried it.
    /// </summary>
    public class NotificationItem
    {
        public NotificationItem()
        {
        }

        public NotificationItem(string providerUniqueId, long itemId, string mailItemEntryId)
        {
            ProviderUniqueId = providerUniqueId;
            ItemId = itemId;
            MailItemEntryId = mailItemEntryId;
        }

        public string ProviderUniqueId { get; set; }

        public long ItemId { get; set; }

        public string MailItemEntryId { get; set; }

        public int ItemType { get; set; }

        public string Prefix { get; set; }

        public long RandomToken { get; set; }

        public long UserId { get; set; }

        public override string ToString()
        {
            return string.Format("Provider: {0}, Item: {1}, Mail: {2}", ProviderUniqueId, ItemId, MailItemEntryId);
        }
    }
}
