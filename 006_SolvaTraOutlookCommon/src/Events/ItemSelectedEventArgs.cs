/*
 * Event arguments for an item selection in an explorer, built by one of three constructors: handle
 * only, handle with an operation guid and the reading pane state, or the full set of item details.
 * Properties a constructor does not take keep their defaults, so the strings and
 * ItemHasAttachments stay null and ReadingPaneVisible stays false unless a constructor that takes
 * them is used.
 */
using System;
using SolvaTra.Common.Context;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Outlook.Common.Events
{
    public sealed class ItemSelectedEventArgs : SolvaTraContextEventArgs
    {
        public string ItemEntryId { get; private set; }
        public bool? ItemHasAttachments { get; private set; }
        public string ItemMessageClass { get; private set; }
        public string ReplyRecipientNames { get; private set; }

        /// <summary>
        /// PostItemBillingInfo is the only property here with a public setter, so it can be filled
        /// in after construction.
        /// </summary>
        public string PostItemBillingInfo { get; set; }

        public bool ReadingPaneVisible { get; private set; }

        #region Constructors
        public ItemSelectedEventArgs(IntPtr senderExplorerId)
        {
            SenderExplorerId = senderExplorerId;
        }

        public ItemSelectedEventArgs(IntPtr explorerId, Guid operationGuid, bool readingPaneVisible)
           : base(operationGuid)
        {
            SenderExplorerId = explorerId;
            ReadingPaneVisible = readingPaneVisible;
        }

        public ItemSelectedEventArgs(IntPtr explorerId, Guid operationGuid, string itemEntryId, string itemMessageClass, string itemReplyRecipientNames, bool? itemHasAttachments, string billingInfo, bool readingPaneVisible)
            : base(operationGuid)
        {
            SenderExplorerId = explorerId;
            ItemEntryId = itemEntryId;
            ItemMessageClass = itemMessageClass;
            ReplyRecipientNames = itemReplyRecipientNames;
            ItemHasAttachments = itemHasAttachments;
            PostItemBillingInfo = billingInfo;
            ReadingPaneVisible = readingPaneVisible;
        }
        #endregion
        #region Overridden methods

        /// <summary>
        /// ReplyRecipientNames fills the fourth slot; ReadingPaneVisible and PostItemBillingInfo
        /// are not logged, and a null string or attachment flag prints as empty text.
        /// </summary>
        protected override string GetArgsString()
        {
            return string.Format(
                "EntryId: {0}, Class: {1}, Attach: {2}, jView: {3}",
                ItemEntryId,
                ItemMessageClass,
                ItemHasAttachments,
                ReplyRecipientNames);
        }

        #endregion
    }
}
