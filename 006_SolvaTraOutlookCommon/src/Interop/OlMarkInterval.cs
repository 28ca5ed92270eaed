/*
 * Follow-up mark intervals, numbered implicitly from 0 (today) to 4 (no date).
 */
namespace SolvaTra.Outlook.Common.Interop
{
    public enum OlMarkInterval
    {
        olMarkToday,
        olMarkTomorrow,
        olMarkThisWeek,
        olMarkNextWeek,
        olMarkNoDate
    }
}
