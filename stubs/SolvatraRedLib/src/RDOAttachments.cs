// Stand-in for the MAPI wrapper library over a local mail store on disk.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace SolvatraRedLib
{
    /// <summary>The attachments of a message, 1-based, also as a MAPITable (default column PR_ATTACH_NUM).</summary>
    public sealed class RDOAttachments
    {
        private readonly RDOMail _mail;
        private List<RDOAttachment> _attachments;

        internal RDOAttachments(RDOMail mail)
        {
            _mail = mail;
            _attachments = mail.Message.BodyParts.Where(p => !RDOMail.IsBodyText(p))
                .Select((p, i) => new RDOAttachment(mail, p, i + 1))
                .ToList();
        }

        /// <summary>
        /// Attaches a copy of the file at source (by value; written by the message's Save()).
        /// </summary>
        public RDOAttachment Add(object source, object type = null, object position = null, object displayName = null)
        {
            _mail.AddAttachment((string)source, displayName as string);
            _attachments = new RDOAttachments(_mail)._attachments;
            return _attachments[_attachments.Count - 1];
        }

        public int Count
        {
            get { return _attachments.Count; }
        }

        [IndexerName("Default")]
        public RDOAttachment this[int index]
        {
            get
            {
                if (index < 1 || index > _attachments.Count)
                {
                    throw MapiErrors.NotFound("attachment " + index);
                }
                return _attachments[index - 1];
            }
        }

        public ItemProperty<RDOAttachment> Item
        {
            get { return new ItemProperty<RDOAttachment>(index => this[System.Convert.ToInt32(index)]); }
        }

        public MAPITable MAPITable
        {
            get { return new MAPITable(() => _attachments.Cast<IPropertySource>(), 0x0E210003); }
        }
    }
}
