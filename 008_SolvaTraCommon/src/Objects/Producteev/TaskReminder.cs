/*
 * When a task reminder fires relative to its due date. None is 0, the default value.
 */
namespace SolvaTra.Common.Objects.Producteev
{
    public enum TaskReminder
    {
        None = 0,
        OnDueDate = 1,
        FiveMinutesBefore = 2,
        FifteenMinutesBefore = 3,
        ThirtyMinutesBefore = 4,
        OneHourBefore = 5,
        TwoHoursBefore = 6,
        OneDayBefore = 7,
        TwoDaysBefore = 8
    }
}
