// Stand-in for the MAPI wrapper library over a local mail store on disk.
using System;
using System.Globalization;
using MimeKit;

namespace SolvatraRedLib
{
    /// <summary>
    /// A task: a message whose class is IPM.Task or a subclass of it. Status and due date are the
    /// task named properties (kept in the file like every named property).
    /// </summary>
    public class RDOTaskItem : RDOMail
    {
        internal RDOTaskItem(RDOSession session, LocalStore store, string folderPath, string filePath, MimeMessage message)
            : base(session, store, folderPath, filePath, message)
        {
        }

        public rdoTaskStatus Status
        {
            get
            {
                var value = MessageProperties.Get(Message.Headers, PropertyKey.NamedId(TaskPropertySet, 0x8101));
                return value == null ? rdoTaskStatus.olTaskNotStarted : (rdoTaskStatus)Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
        }

        public DateTime DueDate
        {
            get
            {
                var value = MessageProperties.Get(Message.Headers, PropertyKey.NamedId(TaskPropertySet, 0x8105));
                return value is DateTime ? (DateTime)value : NoneDate;
            }
        }
    }
}
