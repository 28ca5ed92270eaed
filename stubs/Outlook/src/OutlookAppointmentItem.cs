// Stands in for the mail client's object model: an appointment item (message class IPM.Appointment).
using System;
using System.Linq;
using SolvaTra.Outlook.Common.Interop;
using SolvatraRedLib;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// An appointment of the local store. It keeps its message in a mail item of the stand-in
    /// (Mail), which its inspector window edits; it is not itself a mail item.
    /// </summary>
    public sealed partial class OutlookAppointmentItem : ClientObject, IAppointmentItem
    {
        internal OutlookAppointmentItem(OutlookApplication application, OutlookMailItem mail)
            : base(application)
        {
            Mail = mail;
        }

        public OutlookMailItem Mail { get; private set; }

        public RDOMail Rdo
        {
            get { return Mail.Rdo; }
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

        public string EntryID
        {
            get { return Mail.EntryID; }
        }

        public object MAPIOBJECT
        {
            get { return Rdo; }
        }

        public string MessageClass
        {
            get { return Mail.MessageClass; }
            set { Mail.MessageClass = value; }
        }

        public string Subject
        {
            get { return Mail.Subject; }
            set { Mail.Subject = value; }
        }

        public string Body
        {
            get { return Mail.Body; }
            set { Mail.Body = value; }
        }

        public string BillingInformation
        {
            get { return Rdo.BillingInformation; }
            set { Rdo.BillingInformation = value; }
        }

        public void Display(object modal)
        {
            (FindInspector() ?? Application.Inspectors.Open(Mail, this)).Display(modal);
        }

        /// <summary>
        /// Saves the item with what its open inspector holds.
        /// </summary>
        public void Save()
        {
            OutlookInspector inspector = FindInspector();
            if (inspector != null)
            {
                inspector.Window.SaveEdits();
            }
            Mail.Save();
        }

        public void Close(OlInspectorClose saveMode)
        {
            OutlookInspector inspector = FindInspector();
            if (inspector != null)
            {
                inspector.Close(saveMode);
            }
            else if (saveMode == OlInspectorClose.olSave)
            {
                Save();
            }
        }

        public void Delete()
        {
            Rdo.Delete(redDeleteFlags.dfMoveToDeletedItems);
        }

        private OutlookInspector FindInspector()
        {
            return Application.Inspectors.OpenInspectors.FirstOrDefault(i => ReferenceEquals(i.CurrentItem, this)) ??
                   Application.Inspectors.FindFor(EntryID);
        }

        public override bool Equals(object obj)
        {
            var other = obj as OutlookAppointmentItem;
            return other != null && (ReferenceEquals(other, this) || !string.IsNullOrEmpty(EntryID) && string.Equals(other.EntryID, EntryID, StringComparison.Ordinal));
        }

        public override int GetHashCode()
        {
            return EntryID == null ? 0 : EntryID.GetHashCode();
        }
    }
}
