// Stands in for the mail client's object model: one attachment of an item.
using SolvaTra.Outlook.Common.Interop;
using SolvatraRedLib;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// An attachment of a message (always by value), over the MAPI wrapper stand-in's attachment.
    /// </summary>
    public sealed class OutlookAttachment : ClientObject, IAttachment
    {
        private readonly object _parent;
        private readonly RDOAttachment _attachment;
        private string _displayName;

        internal OutlookAttachment(OutlookApplication application, object parent, RDOAttachment attachment, int index)
            : base(application)
        {
            _parent = parent;
            _attachment = attachment;
            Index = index;
            Position = index;
        }

        IApplication IAttachment.Application
        {
            get { return Application; }
        }

        public OlObjectClass Class
        {
            get { return OlObjectClass.olAttachment; }
        }

        INameSpace IAttachment.Session
        {
            get { return Session; }
        }

        public object Parent
        {
            get { return _parent; }
        }

        public string DisplayName
        {
            get { return _displayName ?? _attachment.FileName; }
            set { _displayName = value; }
        }

        public string FileName
        {
            get { return _attachment.FileName; }
        }

        public int Index { get; private set; }

        public object MAPIOBJECT
        {
            get { return _attachment; }
        }

        public string PathName
        {
            get { throw NotSupported("PathName"); }
        }

        public int Position { get; set; }

        public OlAttachmentType Type
        {
            // Always by value in this stub, unlike Outlook, which reports the attachment's real
            // type, such as by reference or embedded item.
            get { return OlAttachmentType.olByValue; }
        }

        public int Size
        {
            get { return _attachment.FileSize; }
        }

        public void SaveAsFile(string path)
        {
            _attachment.SaveAsFile(path);
        }

        public void Delete()
        {
            // Throws in this stub, unlike Outlook, where Delete removes the attachment from its
            // item.
            throw NotSupported("Delete");
        }

        public IPropertyAccessor PropertyAccessor
        {
            get { throw NotSupported("PropertyAccessor"); }
        }

        public int BlockLevel
        {
            get { throw NotSupported("BlockLevel"); }
        }
    }
}
