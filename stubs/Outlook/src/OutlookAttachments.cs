// Stands in for the mail client's object model: the attachments of an item.
using System.Collections;
using System.Linq;
using SolvaTra.Outlook.Common.Interop;
using SolvatraRedLib;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// The attachments of a message, 1-based, over the MAPI wrapper stand-in's attachments. Add
    /// attaches a copy of a file by value; the item's Save() writes it.
    /// </summary>
    public sealed class OutlookAttachments : ClientObject, IAttachments
    {
        private readonly object _parent;
        private readonly RDOAttachments _attachments;

        internal OutlookAttachments(OutlookApplication application, object parent, RDOMail mail)
            : base(application)
        {
            _parent = parent;
            _attachments = mail.Attachments;
        }

        IApplication IAttachments.Application
        {
            get { return Application; }
        }

        public OlObjectClass Class
        {
            get { return OlObjectClass.olAttachments; }
        }

        INameSpace IAttachments.Session
        {
            get { return Session; }
        }

        public object Parent
        {
            get { return _parent; }
        }

        public int Count
        {
            get { return _attachments.Count; }
        }

        public IAttachment this[object index]
        {
            get { return new OutlookAttachment(Application, _parent, _attachments[System.Convert.ToInt32(index)], System.Convert.ToInt32(index)); }
        }

        public IAttachment Add(object source, object type, object position, object displayName)
        {
            _attachments.Add(source, type, position, displayName);
            var item = _parent as OutlookMailItem;
            if (item != null)
            {
                item.RaiseChanged();
            }
            var post = _parent as OutlookPostItem;
            if (post != null)
            {
                post.RaiseAttachmentAdd(this[Count]);
            }
            return this[Count];
        }

        public void Remove(int index)
        {
            // Remove throws in this stub, unlike the client, whose Attachments.Remove deletes the
            // attachment at the given 1-based index.
            throw NotSupported("Remove");
        }

        public IEnumerator GetEnumerator()
        {
            return Enumerable.Range(1, Count).Select(i => this[i]).GetEnumerator();
        }
    }
}
