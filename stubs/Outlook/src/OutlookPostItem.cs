// Stands in for the mail client's object model: a post item (message class IPM.Post).
using System;
using System.Linq;
using SolvaTra.Outlook.Common.Interop;
using SolvatraRedLib;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// A post of the local store. It keeps its message in a mail item of the stand-in (Mail), which
    /// its inspector window edits; it is not itself a mail item.
    /// </summary>
    public sealed partial class OutlookPostItem : ClientObject, IPostItem
    {
        private const int ConversationIndexTag = 0x00710102;
        private bool _changed;

        internal OutlookPostItem(OutlookApplication application, OutlookMailItem mail)
            : base(application)
        {
            Mail = mail;
            _changed = string.IsNullOrEmpty(mail.EntryID);
            Mail.Changed += (s, e) => _changed = true;
        }

        public OutlookMailItem Mail { get; private set; }

        public RDOMail Rdo
        {
            get { return Mail.Rdo; }
        }

        public event AttachmentAddEventHandler AttachmentAdd;

        public event SendEventHandler BeforeSend;

        IApplication IPostItemInterface.Application
        {
            get { return Application; }
        }

        INameSpace IPostItemInterface.Session
        {
            get { return Session; }
        }

        public OlObjectClass Class
        {
            get { return OlObjectClass.olPost; }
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
            set { Mail.MessageClass = value; _changed = true; }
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

        public string HTMLBody
        {
            get { return Mail.HTMLBody; }
            set { Mail.HTMLBody = value; }
        }

        public OlBodyFormat BodyFormat
        {
            get { return Mail.BodyFormat; }
            set { Mail.BodyFormat = value; _changed = true; }
        }

        public string BillingInformation
        {
            get { return Rdo.BillingInformation; }
            set { Rdo.BillingInformation = value; _changed = true; }
        }

        public string Categories
        {
            get { return Mail.Categories; }
            set { Mail.Categories = value; _changed = true; }
        }

        public bool UnRead
        {
            get { return Mail.UnRead; }
            set { Mail.UnRead = value; }
        }

        public IAttachments Attachments
        {
            get { return new OutlookAttachments(Application, this, Rdo); }
        }

        /// <summary>
        /// The item's own properties, kept as named properties of the message.
        /// </summary>
        public IUserProperties UserProperties
        {
            get { return new OutlookUserProperties(Application, this); }
        }

        public IPropertyAccessor PropertyAccessor
        {
            get { return Mail.PropertyAccessor; }
        }

        public string SenderName
        {
            get { return Mail.SenderName; }
        }

        public string SenderEmailAddress
        {
            get { return Mail.SenderEmailAddress; }
        }

        public DateTime CreationTime
        {
            get { return Rdo.CreationTime; }
        }

        public DateTime LastModificationTime
        {
            get { return Rdo.LastModificationTime; }
        }

        public DateTime ReceivedTime
        {
            get { return Mail.ReceivedTime; }
        }

        public string ConversationIndex
        {
            get { return Rdo.ConversationIndex; }
        }

        public string ConversationTopic
        {
            get { return Rdo.ConversationTopic; }
        }

        public OlDownloadState DownloadState
        {
            get { return OlDownloadState.olFullItem; }
        }

        /// <summary>
        /// True when the item is in the store and unchanged since.
        /// </summary>
        public bool Saved
        {
            get { return !_changed && !string.IsNullOrEmpty(EntryID); }
        }

        /// <summary>
        /// The inspector showing the item, made (not shown) when none does.
        /// </summary>
        public IInspector GetInspector
        {
            get { return FindInspector() ?? Application.Inspectors.Open(Mail, this); }
        }

        internal void MarkChanged()
        {
            _changed = true;
        }

        /// <summary>
        /// Raised when a file is attached, after the item's window shows it.
        /// </summary>
        internal void RaiseAttachmentAdd(IAttachment attachment)
        {
            Mail.RaiseChanged();
            AttachmentAdd?.Invoke(attachment);
        }

        public void ClearConversationIndex()
        {
            Rdo.Fields[ConversationIndexTag] = null;
            _changed = true;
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
            _changed = false;
        }

        public void SaveAs(string path, object type)
        {
            Mail.SaveAs(path, type);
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
            var other = obj as OutlookPostItem;
            return other != null && (ReferenceEquals(other, this) || !string.IsNullOrEmpty(EntryID) && string.Equals(other.EntryID, EntryID, StringComparison.Ordinal));
        }

        public override int GetHashCode()
        {
            return EntryID == null ? 0 : EntryID.GetHashCode();
        }
    }
}
