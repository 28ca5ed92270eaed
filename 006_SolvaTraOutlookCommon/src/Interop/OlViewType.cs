namespace SolvaTra.Outlook.Common.Interop
{
    /// <summary>
    /// View kinds, numbered implicitly from olTableView = 0 to olDailyTaskListView = 6.
    /// </summary>
    public enum OlViewType
    {
        olTableView,
        olCardView,
        olCalendarView,
        olIconView,
        olTimelineView,
        olBusinessCardView,
        olDailyTaskListView
    }
}
