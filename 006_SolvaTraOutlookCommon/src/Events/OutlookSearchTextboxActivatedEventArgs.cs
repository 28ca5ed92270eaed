/*
 * Context event arguments whose only data is the sending explorer's handle, which is stored in the
 * inherited SenderExplorerId.
 */
using System;
using SolvaTra.Common.Context;

namespace SolvaTra.Outlook.Common.Events
{
    public sealed class OutlookSearchTextboxActivatedEventArgs : SolvaTraContextEventArgs
    {       
        public OutlookSearchTextboxActivatedEventArgs(IntPtr explorerId) : base()
        {
            SenderExplorerId = explorerId;
        }        
    }
}
