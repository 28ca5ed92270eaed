/*
 * Context event arguments with no data of their own; raising the event is the whole signal.
 */
using SolvaTra.Common.Context;

namespace SolvaTra.Outlook.Common.Events
{
    public sealed class ForceItemSelectedEventArgs : SolvaTraContextEventArgs
    {
        public ForceItemSelectedEventArgs() : base() { }
    }
}
