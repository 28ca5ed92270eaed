/*
 * Base for search event args that records the sending explorer in SenderExplorerId. The second
 * constructor also passes a guid to the base context args.
 */
using System;
using SolvaTra.Common.Context;

namespace SolvaTra.Outlook.Common.Events.Search
{
    public abstract class SuperSearchEventArgs : SolvaTraContextEventArgs
    {
        protected SuperSearchEventArgs(IntPtr explorerHandle)
        {
            SenderExplorerId = explorerHandle;
        }

        protected SuperSearchEventArgs(IntPtr explorerHandle, Guid guid)
            : base(guid)
        {
            SenderExplorerId = explorerHandle;
        }

        public bool IsCurrentOperation()
        {
            // Looks up the sender explorer's context and compares its current SearchGuid with this
            // args' Guid; any other guid yields false.
            return OutlookContext.Context.GetExplorerContext(SenderExplorerId).SearchGuid == Guid;
        }
    }
}
