using System;
using SolvaTra.Common.Context;

namespace SolvaTra.Outlook.Common.Events
{
    /// <summary>
    /// Closes the search of the given window (IntPtr.Zero: of every window).
    /// </summary>
    public sealed class CloseSearchEventArgs : SolvaTraContextEventArgs
    {
        public CloseSearchEventArgs(IntPtr senderExplorerId, bool switchToLastFolder)
        {
            SenderExplorerId = senderExplorerId;
            SwitchToLastFolder = switchToLastFolder;
        }

        public bool SwitchToLastFolder { get; private set; }

        protected override string GetArgsString()
        {
            return string.Format("[SwitchToLastFolder: {0}]", SwitchToLastFolder);
        }
    }
}
