// Stands in for the mail client's object model: an appointment item (message class IPM.Appointment).
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// An appointment of the local store. It keeps its message in a mail item of the stand-in
    /// (Mail), which its inspector window edits; it is not itself a mail item.
    /// </summary>
    public sealed partial class OutlookAppointmentItem : MailBackedItem, IAppointmentItem
    {
        internal OutlookAppointmentItem(OutlookApplication application, OutlookMailItem mail)
            : base(application, mail)
        {
        }

        IApplication IAppointmentItem.Application
        {
            get { return Application; }
        }

        INameSpace IAppointmentItem.Session
        {
            get { return Session; }
        }

        public OlObjectClass Class
        {
            get { return OlObjectClass.olAppointment; }
        }

        public string MessageClass
        {
            get { return Mail.MessageClass; }
            set { Mail.MessageClass = value; }
        }

        public string BillingInformation
        {
            get { return Rdo.BillingInformation; }
            set { Rdo.BillingInformation = value; }
        }
    }
}
