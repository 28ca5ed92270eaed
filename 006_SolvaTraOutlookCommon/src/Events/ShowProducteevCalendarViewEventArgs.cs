/*
 * Context event arguments naming a network along with the sending explorer handle; NetworkId stays
 * publicly settable after construction.
 */
using System;
using SolvaTra.Common.Context;

namespace SolvaTra.Outlook.Common.Events
{
    public sealed class ShowProducteevCalendarViewEventArgs : SolvaTraContextEventArgs
    {
        public string NetworkId { get; set; }

        public ShowProducteevCalendarViewEventArgs(IntPtr explorerId, string networkId) : base()
        {         
            SenderExplorerId = explorerId;
            NetworkId = networkId;
        }

        protected override string GetArgsString()
        {
            // A null NetworkId prints as "Network: " because string concatenation treats null as
            // empty.
            return "Network: " + NetworkId;
        }
    }
}
