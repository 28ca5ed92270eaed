// Stands in for the mail client's object model: makes the client's item object for a message.
using SolvatraRedLib;

namespace SolvaTra.Stubs.Outlook
{
    internal static class OutlookItem
    {
        /// <summary>
        /// The item object for a message of the local store; null for none.
        /// </summary>
        public static object Wrap(OutlookApplication application, RDOMail mail)
        {
            if (mail is RDOPostItem)
            {
                return new OutlookPostItem(application, new OutlookMailItem(application, mail));
            }
            if (mail is RDOTaskItem)
            {
                return new OutlookTaskItem(application, new OutlookMailItem(application, mail));
            }
            if (mail != null && mail.MessageClass.StartsWith("IPM.Appointment", System.StringComparison.OrdinalIgnoreCase))
            {
                return new OutlookAppointmentItem(application, new OutlookMailItem(application, mail));
            }
            return mail == null ? null : new OutlookMailItem(application, mail);
        }
    }
}
