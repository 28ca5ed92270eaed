/*
 * Marks the end of a search for the explorer whose handle goes to the base.
 */
using System;

namespace SolvaTra.Outlook.Common.Events.Search
{
    public sealed class SearchFinishedEventArgs : SuperSearchEventArgs
    {
        public SearchFinishedEventArgs(IntPtr explorerHandle)
            : base(explorerHandle)
        {
        }
    }
}
