/*
 * Event arguments reporting that an item shown in the super search preview was deleted, identified
 * by its entry id and the sender explorer handle.
 */
using System;
using SolvaTra.Common.Context;

namespace SolvaTra.Outlook.Common.Events
{
    public sealed class SuperSearchPreviewItemDeletedEventArgs : SolvaTraContextEventArgs
    {
        #region Constructors
        public SuperSearchPreviewItemDeletedEventArgs(IntPtr explorerId, string itemEntryId)
        {
            SenderExplorerId = explorerId;
            ItemEntryId = itemEntryId;
        }
        #endregion
        #region Overridden methods

        protected override string GetArgsString()
        {
            return "Item: " + ItemEntryId;
        }
        #endregion

        /// <summary>
        /// The public setter lets handlers replace the entry id after construction.
        /// </summary>
        public string ItemEntryId { get; set;}
    }
}
