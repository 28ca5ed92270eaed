// Stands in for the mail client's object model: a task item (message class IPM.Task).
using SolvaTra.Outlook.Common.Interop;
using SolvatraRedLib;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// A task of the local store. It keeps its message in a mail item of the stand-in (Mail),
    /// which its inspector window edits; it is not itself a mail item.
    /// </summary>
    public sealed partial class OutlookTaskItem : MailBackedItem, ITaskItem
    {
        internal OutlookTaskItem(OutlookApplication application, OutlookMailItem mail)
            : base(application, mail)
        {
        }

        public string MessageClass
        {
            get { return Mail.MessageClass; }
            set { throw NotSupported("MessageClass"); }
        }

        public IPropertyAccessor PropertyAccessor
        {
            get { return Mail.PropertyAccessor; }
        }

        /// <summary>
        /// The task's status (rdoTaskStatus values: 2 complete).
        /// </summary>
        public short Status
        {
            get { return (short)((RDOTaskItem)Rdo).Status; }
            set { throw NotSupported("Status"); }
        }
    }
}
