// Stands in for the mail client's object model: the base of its items (post, appointment) kept in a mail item.
using System;
using System.Linq;
using SolvaTra.Outlook.Common.Interop;
using SolvatraRedLib;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// An item of the local store that keeps its message in a mail item of the stand-in (Mail),
    /// which its inspector window edits; it is not itself a mail item.
    /// </summary>
    public abstract class MailBackedItem : ClientObject
    {
        protected MailBackedItem(OutlookApplication application, OutlookMailItem mail)
            : base(application)
        {
            Mail = mail;
        }

        public OutlookMailItem Mail { get; private set; }

        public RDOMail Rdo
        {
            get { return Mail.Rdo; }
        }

        public string EntryID
        {
            get { return Mail.EntryID; }
        }

        public object MAPIOBJECT
        {
            get { return Rdo; }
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

        public void Display(object modal)
        {
            (FindInspector() ?? Application.Inspectors.Open(Mail, this)).Display(modal);
        }

        /// <summary>
        /// Saves the item with what its open inspector holds.
        /// </summary>
        public virtual void Save()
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

        protected OutlookInspector FindInspector()
        {
            return Application.Inspectors.OpenWindows.FirstOrDefault(i => ReferenceEquals(i.CurrentItem, this)) ??
                   Application.Inspectors.FindFor(EntryID);
        }

        public override bool Equals(object obj)
        {
            var other = obj as MailBackedItem;
            return other != null && other.GetType() == GetType() &&
                   (ReferenceEquals(other, this) || !string.IsNullOrEmpty(EntryID) && string.Equals(other.EntryID, EntryID, StringComparison.Ordinal));
        }

        public override int GetHashCode()
        {
            return EntryID == null ? 0 : EntryID.GetHashCode();
        }
    }
}
