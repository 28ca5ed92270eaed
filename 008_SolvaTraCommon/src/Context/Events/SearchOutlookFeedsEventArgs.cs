using System;

namespace SolvaTra.Common.Context.Events
{
    /// <summary>
    /// A window asks for the mails, attachments and appointments of its selected person.
    /// </summary>
    public class SearchOutlookFeedsEventArgs : SolvaTraContextEventArgs
    {
        public SearchOutlookFeedsEventArgs(IntPtr senderExplorerId)
        {
            SenderExplorerId = senderExplorerId;
        }
    }
}
