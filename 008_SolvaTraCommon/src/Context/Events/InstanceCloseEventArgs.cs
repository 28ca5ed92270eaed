using System;

namespace SolvaTra.Common.Context.Events
{
    /// <summary>
    /// A window of the host closed.
    /// </summary>
    public class InstanceCloseEventArgs : SolvaTraContextEventArgs
    {
        public InstanceCloseEventArgs(IntPtr senderExplorerId)
        {
            SenderExplorerId = senderExplorerId;
        }
    }
}
