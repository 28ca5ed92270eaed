/*
 * Places a selection can come from, numbered implicitly from 0 to 4.
 */
namespace SolvaTra.Outlook.Common.Interop
{
    public enum OlSelectionLocation
    {
        olViewList,
        olToDoBarTaskList,
        olToDoBarAppointmentList,
        olDailyTaskList,
        olAttachmentWell
    }
}
