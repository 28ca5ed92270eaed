/*
 * Context event arguments naming a provider along with the sending explorer handle. ProviderId
 * stays publicly settable, and GetArgsString prints it after "Provider: ".
 */
using System;
using SolvaTra.Common.Context;

namespace SolvaTra.Outlook.Common.Events
{
    public sealed class ShowStreamEventArgs : SolvaTraContextEventArgs
    {
        public string ProviderId { get; set; }

        public ShowStreamEventArgs(IntPtr explorerId, string providerId) : base()
        {
            SenderExplorerId = explorerId;
            ProviderId = providerId;
        }

        protected override string GetArgsString()
        {
            return "Provider: " + ProviderId;
        }
    }
}
