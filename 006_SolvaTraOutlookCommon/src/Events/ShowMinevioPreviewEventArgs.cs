/*
 * Event arguments asking an explorer to show a preview of a notification, given either as a
 * NotificationItem or as an encoded string, with an operation guid passed to the base.
 */
using SolvaTra.Common.Context;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using System;

namespace SolvaTra.Outlook.Common.Events
{
    public sealed class ShowMinevioPreviewEventArgs : SolvaTraContextEventArgs
    {
        public NotificationItem Item { get; private set; }
        public string EncodedString { get; private set; }

        public ShowMinevioPreviewEventArgs(IntPtr explorerId, Guid guid, NotificationItem item, string encodedString)
            : base(guid)
        {
            Item = item;
            SenderExplorerId = explorerId;
            EncodedString = encodedString;
        }

        protected override string GetArgsString()
        {
            // The item takes precedence; only when Item is null is the encoded string logged, with
            // "NONE" for a null or empty string.
            if (Item == null)
            {
                return "NotificationEncodedString: " + (String.IsNullOrEmpty(EncodedString) ? "NONE" : EncodedString);
            }

            return "NotificationItem: " + Item.ToString();
        }
    }
}
