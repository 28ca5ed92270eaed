/*
 * Bit flags with one power of two per member, so several states fit in one value. For example,
 * Social | FirstSearchMade is 72, and None means no bit is set.
 */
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
        Producteev = 16,
        DashboardItemOpened = 32,
        FirstSearchMade = 64,
        OnStreamsView = 128,
        OpenedProducteevView = 256,
        OpenedProducteevCalendarView = 512,
        UploadedAttachment = 1024
    }
}
