/*
 * Context event arguments carrying a single timestamp, which is stored exactly as passed, with no
 * validation or time-zone conversion.
 */
using System;
using SolvaTra.Common.Context;

namespace SolvaTra.Outlook.Common.Events
{
    public sealed class RefreshCurrentStreamEventArgs : SolvaTraContextEventArgs
    {
        public DateTime LatestItemCreatedAfter { get; private set; }

        public RefreshCurrentStreamEventArgs(DateTime latestItemCreatedAfter) : base()
        {
            LatestItemCreatedAfter = latestItemCreatedAfter;
        }
    }
}
