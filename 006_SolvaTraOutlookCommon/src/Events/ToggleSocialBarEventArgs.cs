/*
 * Event arguments carrying only the handle of the explorer whose social bar is to be toggled; no
 * operation guid is set.
 */
using SolvaTra.Common.Context;
using System;

namespace SolvaTra.Outlook.Common.Events
{
    public sealed class ToggleSocialBarEventArgs : SolvaTraContextEventArgs
    {
        public ToggleSocialBarEventArgs(IntPtr senderExplorerId)
        {
            SenderExplorerId = senderExplorerId;
        }
    }
}
