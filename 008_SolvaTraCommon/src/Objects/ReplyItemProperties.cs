namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// A reply to ItemType/ItemId inside the root item RootItemType/RootItemId.
    /// </summary>
    public class ReplyItemProperties : BaseItemProperties
    {
        public string BrowseId { get; set; }

        public string ItemType { get; set; }

        public string ItemId { get; set; }

        public string RootItemType { get; set; }

        public string RootItemId { get; set; }
    }
}
