/*
 * Context event arguments holding only the sending explorer's handle, which is stored in the
 * inherited SenderExplorerId.
 */
using System;
using SolvaTra.Common.Context;

namespace SolvaTra.Outlook.Common.Events
{
    public sealed class RequestCloseSearchEventArgs : SolvaTraContextEventArgs
    {       
        public RequestCloseSearchEventArgs(IntPtr explorerId) : base()
        {
            SenderExplorerId = explorerId;
        }        
    }
}
