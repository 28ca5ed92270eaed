using System;

namespace SolvaTra.Common.Objects.Producteev
{
    /// <summary>
    /// When a task is due: a day (AllDay) or a day and time, and when to remind.
    /// </summary>
    public class TaskSchedule
    {
        public DateTime When { get; set; }

        public TimeSpan Time { get; set; }

        public bool AllDay { get; set; }

        public TaskReminder Reminder { get; set; }
    }
}
