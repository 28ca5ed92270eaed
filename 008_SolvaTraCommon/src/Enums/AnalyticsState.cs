using System;

namespace SolvaTra.Common.Enums
{
    [Flags]
    public enum AnalyticsState
    {
        None = 0,
        OutlookSuperSearchEnabled = 1,
        OutlookSocialBarInlineReplyOpen = 2,
        OutlookSocialBarNewIM = 4,
        Social = 8,
        Producteev = 16
    }
}
