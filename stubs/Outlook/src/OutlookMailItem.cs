// Stands in for the mail client's object model: a mail item.
using System;
using SolvaTra.Outlook.Common.Interop;
using SolvatraRedLib;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// A message of the local store, over the MAPI wrapper stand-in's message (its MAPIOBJECT).
    /// </summary>
    public sealed partial class OutlookMailItem : ClientObject, IMailItem
    {
        internal OutlookMailItem(OutlookApplication application, RDOMail mail)
            : base(application)
        {
            Rdo = mail;
        }

        public RDOMail Rdo { get; private set; }

        /// <summary>
        /// Raised, on the thread that made the change, when To, Subject, the body or the attachments change.
        /// </summary>
        internal event EventHandler Changed;

        internal void RaiseChanged()
        {
            EventHandler handler = Changed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public OlObjectClass Class
        {
            get { return OlObjectClass.olMail; }
        }

        public string EntryID
        {
            get { return Rdo.EntryID; }
        }

        public object MAPIOBJECT
        {
            get { return Rdo; }
        }

        public string MessageClass
        {
            get { return Rdo.MessageClass; }
            set { Rdo.MessageClass = value; }
        }

        public string Subject
        {
            get { return Rdo.Subject; }
            set { Rdo.Subject = value; RaiseChanged(); }
        }

        public string HTMLBody
        {
            get { return Rdo.HTMLBody; }
            set { Rdo.HTMLBody = value; RaiseChanged(); }
        }

        public string Body
        {
            get { return Rdo.Body; }
            set { Rdo.Body = value; RaiseChanged(); }
        }

        public string To
        {
            get { return Rdo.To; }
            set { Rdo.To = value; RaiseChanged(); }
        }

        public IAttachments Attachments
        {
            get { return new OutlookAttachments(Application, this, Rdo); }
        }

        public string SenderName
        {
            get { return Rdo.SenderName; }
        }

        public string SenderEmailAddress
        {
            get { return Rdo.SenderEmailAddress; }
        }

        /// <summary>
        /// The Reply-To list; without one, replies go to the sender.
        /// </summary>
        public string ReplyRecipientNames
        {
            get { return string.IsNullOrEmpty(Rdo.ReplyRecipientNames) ? Rdo.SenderName : Rdo.ReplyRecipientNames; }
        }

        public bool Sent
        {
            get { return Rdo.Sent; }
        }

        public DateTime ReceivedTime
        {
            get { return Rdo.ReceivedTime; }
        }

        /// <summary>
        /// A local store holds whole messages.
        /// </summary>
        public OlDownloadState DownloadState
        {
            get { return OlDownloadState.olFullItem; }
        }

        public IPropertyAccessor PropertyAccessor
        {
            get { return new PropertyAccessor(Application, this, Rdo.Fields); }
        }

        /// <summary>
        /// Opens the item in an inspector (the one already showing it, if any).
        /// </summary>
        public void Display(object modal)
        {
            OutlookInspector inspector = Application.Inspectors.FindFor(EntryID) ?? Application.Inspectors.Open(this);
            inspector.Display(modal);
        }

        public void Save()
        {
            Rdo.Save();
        }

        /// <summary>
        /// Sends the item as the client does: ItemSend may cancel; a sent item is marked sent, with
        /// the time it was sent, and goes to Sent Items.
        /// </summary>
        public bool Send()
        {
            if (!RaiseBeforeSend() || !Application.RaiseItemSend(this))
            {
                return false;
            }
            Rdo.Sent = true;
            Rdo.SentOn = DateTime.Now;
            Rdo.Save();
            Rdo = Rdo.Move(Session.Rdo.GetDefaultFolder(rdoDefaultFolders.olFolderSentMail));
            return true;
        }

        public override bool Equals(object obj)
        {
            var other = obj as OutlookMailItem;
            return other != null && string.Equals(other.EntryID, EntryID, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            return EntryID == null ? 0 : EntryID.GetHashCode();
        }
    }
}
