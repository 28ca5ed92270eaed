// Stands in for the mail client's object model: a post item (message class IPM.Post).
using System;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// A post of the local store. It keeps its message in a mail item of the stand-in (Mail), which
    /// its inspector window edits; it is not itself a mail item.
    /// </summary>
    public sealed partial class OutlookPostItem : MailBackedItem, IPostItem
    {
        private const int ConversationIndexTag = 0x00710102;
        private bool _changed;

        internal OutlookPostItem(OutlookApplication application, OutlookMailItem mail)
            : base(application, mail)
        {
            _changed = string.IsNullOrEmpty(mail.EntryID);
            Mail.Changed += (s, e) => _changed = true;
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

        public string MessageClass
        {
            get { return Mail.MessageClass; }
            set { Mail.MessageClass = value; _changed = true; }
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

        public override void Save()
        {
            base.Save();
            _changed = false;
        }

        public void SaveAs(string path, object type)
        {
            Mail.SaveAs(path, type);
        }
    }
}
