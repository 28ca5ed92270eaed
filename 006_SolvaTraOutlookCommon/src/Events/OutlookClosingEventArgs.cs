/*
 * Cancelable context event arguments with no payload of their own; handlers use the base class's
 * cancel support.
 */
using SolvaTra.Common.Context;

namespace SolvaTra.Outlook.Common.Events
{
    public sealed class OutlookClosingEventArgs : SolvaTraCancelableContextEventArgs
    {
        public OutlookClosingEventArgs() : base() { }
    }
}
