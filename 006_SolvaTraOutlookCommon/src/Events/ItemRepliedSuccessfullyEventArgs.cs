/*
 * Event arguments reporting a successful reply, carrying the replied item and its root item as
 * numeric id and type pairs; no explorer handle or operation guid is set.
 */
using System;
using SolvaTra.Common.Context;

namespace SolvaTra.Outlook.Common.Events
{
    public sealed class ItemRepliedSuccessfullyEventArgs : SolvaTraContextEventArgs
    {
        public long ItemId { get; private set; }
        public int ItemType { get; private set; }
        public long RootItemId { get; private set; }
        public int RootItemType { get; private set; }

        #region Constructors
        public ItemRepliedSuccessfullyEventArgs(long itemId, int itemType, long rootItemId, int rootItemType)
        {
            ItemId = itemId;
            ItemType = itemType;
            RootItemId = rootItemId;
            RootItemType = rootItemType;
        }
        #endregion
        #region Overridden methods

        /// <summary>
        /// For itemId 12, itemType 3, rootItemId 7 and rootItemType 1, this yields "Id: 12, Type:
        /// 3, RootId: 7, RootType: 1".
        /// </summary>
        protected override string GetArgsString()
        {
            return string.Format(
                    "Id: {0}, Type: {1}, RootId: {2}, RootType: {3}",
                    ItemId, ItemType, RootItemId, RootItemType);
        }
        #endregion
    }
}
