/*
 * Context event arguments naming a network for a view request from a given explorer; NetworkId
 * remains publicly settable after construction.
 */
using System;
using SolvaTra.Common.Context;

namespace SolvaTra.Outlook.Common.Events
{
    public sealed class ShowProducteevViewEventArgs : SolvaTraContextEventArgs
    {
        public string NetworkId { get; set; }

        public ShowProducteevViewEventArgs(IntPtr explorerId, string networkId) : base()
        {         
            SenderExplorerId = explorerId;
            NetworkId = networkId;
        }

        protected override string GetArgsString()
        {
            // A null NetworkId yields just "Network: ".
            return "Network: " + NetworkId;
        }
    }
}
