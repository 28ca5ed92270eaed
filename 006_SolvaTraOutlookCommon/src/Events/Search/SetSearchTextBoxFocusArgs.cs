/*
 * Carries only the sending explorer's handle, which the constructor stores in SenderExplorerId.
 */
using System;
using SolvaTra.Common.Context;

namespace SolvaTra.Outlook.Common.Events.Search
{
    public sealed class SetSearchTextBoxFocusArgs : SolvaTraContextEventArgs
    {
        public SetSearchTextBoxFocusArgs(IntPtr explorerId)
        {
            SenderExplorerId = explorerId;
        }
    }
}
