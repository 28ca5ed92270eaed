// Stands in for the mail client's object model: a mail item's flags, task flag, reminder,
// categories and body format, kept as MAPI properties of the message in the local store.
using System;
using System.Net;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    public sealed partial class OutlookMailItem
    {
        private const int MessageFlagsTag = 0x0E070003;
        private const int MessageFlagRead = 0x1;
        private const int ToDoItemFlagsTag = 0x0E2B0003;
        private const int ToDoFlagged = 0x1;
        private const int NativeBodyTag = 0x10160003;
        private const int NativeBodyHtml = 3;
        private const int FlagStatusComplete = 1;
        private const int FlagStatusMarked = 2;
        private const string CommonSet = "http://schemas.microsoft.com/mapi/id/{00062008-0000-0000-C000-000000000046}/";
        private const string TaskSet = "http://schemas.microsoft.com/mapi/id/{00062003-0000-0000-C000-000000000046}/";
        private const string KeywordsName = "http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/Keywords";

        /// <summary>
        /// The client's "no date".
        /// </summary>
        private static readonly DateTime NoneDate = new DateTime(4501, 1, 1);

        public event AttachmentAddEventHandler AttachmentAdd;

        public event SendEventHandler BeforeSend;

        public string BillingInformation
        {
            get { return Rdo.BillingInformation; }
            set { Rdo.BillingInformation = value; }
        }

        public string CC
        {
            get { return Rdo.CC; }
            set { Rdo.CC = value; }
        }

        /// <summary>
        /// The message's native body (HTML when it has an HTML body); setting plain text drops the HTML body.
        /// </summary>
        public OlBodyFormat BodyFormat
        {
            // Never reports olFormatRichText, unlike Outlook, which does for rich-text messages.
            // Setting olFormatRichText or olFormatUnspecified changes nothing here.
            get { return Convert.ToInt32(Rdo.Fields[NativeBodyTag]) == NativeBodyHtml ? OlBodyFormat.olFormatHTML : OlBodyFormat.olFormatPlain; }
            set
            {
                if (value == OlBodyFormat.olFormatPlain && BodyFormat == OlBodyFormat.olFormatHTML)
                {
                    var text = Rdo.Body;
                    Rdo.HTMLBody = string.Empty;
                    Rdo.Body = text;
                }
                else if (value == OlBodyFormat.olFormatHTML && BodyFormat == OlBodyFormat.olFormatPlain)
                {
                    Rdo.HTMLBody = "<html><body><pre>" + WebUtility.HtmlEncode(Rdo.Body ?? string.Empty) + "</pre></body></html>";
                }
            }
        }

        public string Categories
        {
            get { return Rdo.Fields[KeywordsName] as string; }
            set { Rdo.Fields[KeywordsName] = value; }
        }

        public bool UnRead
        {
            get
            {
                // A message without flags (as written by another program) counts as read.
                var flags = Rdo.Fields[MessageFlagsTag];
                return flags != null && (Convert.ToInt32(flags) & MessageFlagRead) == 0;
            }
            set
            {
                var flags = GetInt(MessageFlagsTag);
                Rdo.Fields[MessageFlagsTag] = value ? flags & ~MessageFlagRead : flags | MessageFlagRead;
            }
        }

        public int FlagStatus
        {
            get { return Rdo.FlagStatus; }
            set { Rdo.FlagStatus = value; }
        }

        public string FlagRequest
        {
            get { return Rdo.Fields[CommonSet + "0x8530"] as string; }
            set { Rdo.Fields[CommonSet + "0x8530"] = value; }
        }

        public bool IsMarkedAsTask
        {
            get { return (GetInt(ToDoItemFlagsTag) & ToDoFlagged) != 0; }
        }

        public DateTime TaskStartDate
        {
            get { return GetDate(TaskSet + "0x8104"); }
            set { Rdo.Fields[TaskSet + "0x8104"] = value; }
        }

        public DateTime TaskDueDate
        {
            get { return GetDate(TaskSet + "0x8105"); }
            set { Rdo.Fields[TaskSet + "0x8105"] = value; }
        }

        public DateTime TaskCompletedDate
        {
            get { return GetDate(TaskSet + "0x810F"); }
            set { Rdo.Fields[TaskSet + "0x810F"] = value; }
        }

        public string TaskSubject
        {
            get { return Rdo.Fields[CommonSet + "0x85A4"] as string ?? Subject; }
            set { Rdo.Fields[CommonSet + "0x85A4"] = value; }
        }

        public DateTime ToDoTaskOrdinal
        {
            get { return GetDate(CommonSet + "0x85A0"); }
            set { Rdo.Fields[CommonSet + "0x85A0"] = value; }
        }

        public bool ReminderSet
        {
            get { return Rdo.ReminderSet; }
            set { Rdo.ReminderSet = value; }
        }

        public bool ReminderOverrideDefault
        {
            get { return Rdo.Fields[CommonSet + "0x851C"] as bool? ?? false; }
            set { Rdo.Fields[CommonSet + "0x851C"] = value; }
        }

        public bool ReminderPlaySound
        {
            get { return Rdo.Fields[CommonSet + "0x851E"] as bool? ?? false; }
            set { Rdo.Fields[CommonSet + "0x851E"] = value; }
        }

        public string ReminderSoundFile
        {
            get { return Rdo.Fields[CommonSet + "0x851F"] as string ?? string.Empty; }
            set { Rdo.Fields[CommonSet + "0x851F"] = value; }
        }

        public DateTime ReminderTime
        {
            get { return GetDate(CommonSet + "0x8502"); }
            set { Rdo.Fields[CommonSet + "0x8502"] = value; }
        }

        /// <summary>
        /// Flags the mail for follow-up; the interval sets start and due date (none for olMarkNoDate).
        /// </summary>
        public void MarkAsTask(OlMarkInterval markInterval)
        {
            Rdo.Fields[ToDoItemFlagsTag] = GetInt(ToDoItemFlagsTag) | ToDoFlagged;
            FlagStatus = FlagStatusMarked;
            FlagRequest = "Follow up";
            var today = DateTime.Today;
            switch (markInterval)
            {
                case OlMarkInterval.olMarkToday:
                    SetTaskDates(today, today);
                    break;
                case OlMarkInterval.olMarkTomorrow:
                    SetTaskDates(today.AddDays(1), today.AddDays(1));
                    break;
                case OlMarkInterval.olMarkThisWeek:
                    SetTaskDates(today, today.AddDays(Math.Max(0, DayOfWeek.Friday - today.DayOfWeek)));
                    break;
                case OlMarkInterval.olMarkNextWeek:
                    var nextMonday = today.AddDays(7 - ((int)today.DayOfWeek + 6) % 7);
                    SetTaskDates(nextMonday, nextMonday.AddDays(4));
                    break;
                // olMarkComplete also lands here and leaves the item flagged with no dates, unlike
                // Outlook, which marks the flagged item as completed.
                default:
                    SetTaskDates(NoneDate, NoneDate);
                    break;
            }
        }

        public void ClearTaskFlag()
        {
            Rdo.Fields[ToDoItemFlagsTag] = GetInt(ToDoItemFlagsTag) & ~ToDoFlagged;
            FlagStatus = 0;
            FlagRequest = string.Empty;
            SetTaskDates(NoneDate, NoneDate);
            TaskCompletedDate = NoneDate;
        }

        public void SaveAs(string path, object type)
        {
            Rdo.SaveAs(path, type);
        }

        /// <summary>
        /// The item's own Send event, raised before the application's ItemSend; true when not cancelled.
        /// </summary>
        private bool RaiseBeforeSend()
        {
            var cancel = false;
            var handler = BeforeSend;
            if (handler != null)
            {
                handler(ref cancel);
            }
            return !cancel;
        }

        private void SetTaskDates(DateTime start, DateTime due)
        {
            TaskStartDate = start;
            TaskDueDate = due;
        }

        private int GetInt(int tag)
        {
            var value = Rdo.Fields[tag];
            return value == null ? 0 : Convert.ToInt32(value);
        }

        private DateTime GetDate(string name)
        {
            var value = Rdo.Fields[name];
            return value is DateTime ? (DateTime)value : NoneDate;
        }
    }
}
