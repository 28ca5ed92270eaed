// Stand-in for the MAPI wrapper library over a local mail store on disk.
using System.IO;
using MimeKit;

namespace SolvatraRedLib
{
    /// <summary>An attachment: a non-body MIME part of the message (attached file, inline image, attached message).</summary>
    public sealed class RDOAttachment : IPropertySource
    {
        private readonly RDOMail _owner;
        private readonly MimeEntity _part;

        internal RDOAttachment(RDOMail owner, MimeEntity part, int index)
        {
            _owner = owner;
            _part = part;
            Index = index;
        }

        internal RDOMail Owner
        {
            get { return _owner; }
        }

        internal int Index { get; private set; }

        public string FileName
        {
            get
            {
                var mimePart = _part as MimePart;
                if (mimePart != null && !string.IsNullOrEmpty(mimePart.FileName))
                {
                    return mimePart.FileName;
                }
                var messagePart = _part as MessagePart;
                if (messagePart != null && messagePart.Message != null && !string.IsNullOrEmpty(messagePart.Message.Subject))
                {
                    return messagePart.Message.Subject + ".eml";
                }
                return "Attachment" + Index;
            }
        }

        public string ContentID
        {
            get { return _part.ContentId; }
        }

        public string MimeTag
        {
            get { return _part.ContentType.MimeType; }
        }

        public int FileSize
        {
            get { return (int)Content().Length; }
        }

        public void SaveAsFile(string path)
        {
            File.WriteAllBytes(path, Content());
        }

        private byte[] Content()
        {
            using (var stream = new MemoryStream())
            {
                var mimePart = _part as MimePart;
                if (mimePart != null)
                {
                    mimePart.Content.DecodeTo(stream);
                }
                else
                {
                    ((MessagePart)_part).Message.WriteTo(stream);
                }
                return stream.ToArray();
            }
        }

        object IPropertySource.GetProperty(PropertyKey key)
        {
            switch (key.Id)
            {
                case 0x3001:
                case 0x3704:
                case 0x3707:
                    return FileName;
                case 0x3712:
                    return ContentID;
                case 0x370E:
                    return MimeTag;
                case 0x0E20:
                    return FileSize;
                case 0x0E21:
                    return Index;
                case 0x7FFE:
                    return !_part.IsAttachment && ContentID != null;
                default:
                    return null;
            }
        }

        /// <summary>Content id, MIME type and hidden (inline) flag can be set; the message keeps them when saved.</summary>
        void IPropertySource.SetProperty(PropertyKey key, object value)
        {
            switch (key.Id)
            {
                case 0x3712:
                    _part.ContentId = value as string;
                    break;
                case 0x370E:
                    var mimeType = ((string)value).Split('/');
                    _part.ContentType.MediaType = mimeType[0];
                    _part.ContentType.MediaSubtype = mimeType.Length > 1 ? mimeType[1] : "octet-stream";
                    break;
                case 0x7FFE:
                    var hidden = value is bool ? (bool)value : bool.Parse(System.Convert.ToString(value));
                    _part.ContentDisposition = new ContentDisposition(hidden ? ContentDisposition.Inline : ContentDisposition.Attachment)
                    {
                        FileName = FileName
                    };
                    break;
                default:
                    throw MapiErrors.NoAccess("attachment property 0x" + key.Tag.ToString("X8"));
            }
        }
    }
}
