// Stand-in for the MAPI wrapper library over a local mail store on disk.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using MimeKit;
using MimeKit.Utils;

namespace SolvatraRedLib
{
    /// <summary>
    /// A message: an .eml file. Its message class is the "X-Message-Class" header (IPM.Note when
    /// absent), "X-Unsent: 1" marks a message that was not sent, and properties without a MIME
    /// place are kept in "X-Mapi-Property" headers. Changes are written by Save().
    /// </summary>
    public class RDOMail : IRDOMail, IPropertySource
    {
        internal const string MessageClassHeader = "X-Message-Class";
        internal const string UnsentHeader = "X-Unsent";
        internal const string TaskPropertySet = "{00062003-0000-0000-C000-000000000046}";
        internal const string CommonPropertySet = "{00062008-0000-0000-C000-000000000046}";
        internal static readonly DateTime NoneDate = new DateTime(4501, 1, 1);

        private readonly RDOSession _session;
        private LocalStore _store;
        private string _folderPath;
        private string _filePath;
        private MimeMessage _message;
        private Action _onModified;
        private Action _onDeleted;
        private Action<string, string> _onMovedEx;
        private OnMessageCreatedEventHandler _modifiedHook;
        private OnMessageDeletedEventHandler _deletedHook;
        private OnMessageMovedEventHandler _movedHook;

        internal RDOMail(RDOSession session, LocalStore store, string folderPath, string filePath, MimeMessage message)
        {
            _session = session;
            _store = store;
            _folderPath = folderPath;
            _filePath = filePath;
            _message = message;
        }

        internal static RDOMail Open(RDOSession session, LocalStore store, string filePath)
        {
            return Create(session, store, Path.GetDirectoryName(filePath), filePath, Load(filePath));
        }

        internal static RDOMail CreateNew(RDOSession session, LocalStore store, string folderPath, string messageClass)
        {
            var message = new MimeMessage();
            message.Headers[MessageClassHeader] = messageClass;
            if (!IsClass(messageClass, "IPM.Post"))
            {
                // A post is filed, not sent: the client makes it without the unsent mark.
                message.Headers[UnsentHeader] = "1";
            }
            message.Body = new TextPart("plain") { Text = string.Empty };
            return Create(session, store, folderPath, null, message);
        }

        private static RDOMail Create(RDOSession session, LocalStore store, string folderPath, string filePath, MimeMessage message)
        {
            var messageClass = message.Headers[MessageClassHeader] ?? "IPM.Note";
            if (IsClass(messageClass, "IPM.Task"))
            {
                return new RDOTaskItem(session, store, folderPath, filePath, message);
            }
            if (IsClass(messageClass, "IPM.Post"))
            {
                return new RDOPostItem(session, store, folderPath, filePath, message);
            }
            return new RDOMail(session, store, folderPath, filePath, message);
        }

        private static bool IsClass(string messageClass, string baseClass)
        {
            return messageClass.Equals(baseClass, StringComparison.OrdinalIgnoreCase) ||
                   messageClass.StartsWith(baseClass + ".", StringComparison.OrdinalIgnoreCase);
        }

        private static MimeMessage Load(string filePath)
        {
            if (!File.Exists(filePath))
            {
                throw MapiErrors.NotFound(filePath);
            }
            return MimeMessage.Load(filePath);
        }

        /// <summary>Raised when this message is saved again, by this or any other object for it.</summary>
        public event Action OnModified
        {
            add { _onModified += value; UpdateEventHooks(); }
            remove { _onModified -= value; UpdateEventHooks(); }
        }

        public event Action OnDeleted
        {
            add { _onDeleted += value; UpdateEventHooks(); }
            remove { _onDeleted -= value; UpdateEventHooks(); }
        }

        /// <summary>Raised when this message moves, with the old and the new parent folder entry ids.</summary>
        public event Action<string, string> OnMovedEx
        {
            add { _onMovedEx += value; UpdateEventHooks(); }
            remove { _onMovedEx -= value; UpdateEventHooks(); }
        }

        private void UpdateEventHooks()
        {
            var hub = StoreEventHub.For(_store);
            bool wanted = _onModified != null || _onDeleted != null || _onMovedEx != null;
            if (wanted && _deletedHook == null)
            {
                // The entry id is taken now: a moved message keeps answering to the id it had.
                string entryId = EntryID;
                _modifiedHook = (id, folderId) => { if (id == entryId && _onModified != null) _onModified(); };
                _deletedHook = (id, folderId) => { if (id == entryId && _onDeleted != null) _onDeleted(); };
                _movedHook = (id, fromFolderId, toFolderId, oldId) => { if (oldId == entryId && _onMovedEx != null) _onMovedEx(fromFolderId, toFolderId); };
                hub.AddModified(_modifiedHook);
                hub.AddDeleted(_deletedHook);
                hub.AddMoved(_movedHook);
            }
            else if (!wanted && _deletedHook != null)
            {
                hub.RemoveModified(_modifiedHook);
                hub.RemoveDeleted(_deletedHook);
                hub.RemoveMoved(_movedHook);
                _modifiedHook = null;
                _deletedHook = null;
                _movedHook = null;
            }
        }

        internal MimeMessage Message
        {
            get { return _message ?? (_message = Load(_filePath)); }
        }

        public string EntryID
        {
            get { return _filePath == null ? string.Empty : _store.MessageEntryId(_filePath); }
        }

        public string MessageClass
        {
            get { return Message.Headers[MessageClassHeader] ?? "IPM.Note"; }
            set { Message.Headers[MessageClassHeader] = value; }
        }

        public string Subject
        {
            get { return Message.Subject ?? string.Empty; }
            set { Message.Subject = value ?? string.Empty; }
        }

        public string Body
        {
            get { return Message.TextBody ?? HtmlToText(Message.HtmlBody) ?? string.Empty; }
            set { SetBodies(value ?? string.Empty, string.IsNullOrEmpty(Message.HtmlBody) ? null : TextToHtml(value ?? string.Empty)); }
        }

        public string HTMLBody
        {
            get { return Message.HtmlBody ?? TextToHtml(Message.TextBody ?? string.Empty); }
            set { SetBodies(HtmlToText(value ?? string.Empty), value ?? string.Empty); }
        }

        public string SenderName
        {
            get
            {
                var sender = Message.From.Mailboxes.FirstOrDefault();
                return sender == null ? string.Empty : (string.IsNullOrEmpty(sender.Name) ? sender.Address : sender.Name);
            }
            set { GetOrAddSender().Name = value; }
        }

        public string SenderEmailAddress
        {
            get
            {
                var sender = Message.From.Mailboxes.FirstOrDefault();
                return sender == null ? string.Empty : sender.Address;
            }
            set { GetOrAddSender().Address = value ?? string.Empty; }
        }

        public string To
        {
            get { return DisplayNames(Message.To); }
            set { SetAddresses(Message.To, value); }
        }

        public string ReplyRecipientNames
        {
            get { return DisplayNames(Message.ReplyTo); }
        }

        public string CC
        {
            get { return DisplayNames(Message.Cc); }
            set { SetAddresses(Message.Cc, value); }
        }

        public string BCC
        {
            get { return DisplayNames(Message.Bcc); }
            set { SetAddresses(Message.Bcc, value); }
        }

        public RDORecipients Recipients
        {
            get { return new RDORecipients(Message); }
        }

        public bool Sent
        {
            get { return Message.Headers[UnsentHeader] != "1"; }
            set
            {
                if (value)
                {
                    Message.Headers.Remove(UnsentHeader);
                }
                else
                {
                    Message.Headers[UnsentHeader] = "1";
                }
            }
        }

        public DateTime SentOn
        {
            get { return !Sent || Message.Date == DateTimeOffset.MinValue ? NoneDate : Message.Date.LocalDateTime; }
            set { Message.Date = new DateTimeOffset(value); }
        }

        public DateTime ReceivedTime
        {
            get
            {
                var stored = MessageProperties.Get(Message.Headers, "0x0E06");
                if (stored is DateTime)
                {
                    return ((DateTime)stored).ToLocalTime();
                }
                var received = Message.Headers[HeaderId.Received];
                DateTimeOffset date;
                if (received != null && received.LastIndexOf(';') >= 0 &&
                    DateUtils.TryParse(received.Substring(received.LastIndexOf(';') + 1).Trim(), out date))
                {
                    return date.LocalDateTime;
                }
                return SentOn;
            }
            set { MessageProperties.Set(Message.Headers, "0x0E06", value.ToUniversalTime()); }
        }

        public DateTime CreationTime
        {
            get { return _filePath == null ? DateTime.Now : File.GetCreationTime(_filePath); }
        }

        public DateTime LastModificationTime
        {
            get { return _filePath == null ? DateTime.Now : File.GetLastWriteTime(_filePath); }
        }

        public string ConversationIndex
        {
            get
            {
                var bytes = ConversationIndexBytes;
                return bytes == null ? string.Empty : string.Concat(bytes.Select(b => b.ToString("X2")));
            }
        }

        public string ConversationTopic
        {
            get
            {
                var topic = Message.Headers["Thread-Topic"];
                if (topic != null)
                {
                    return topic;
                }
                return Regex.Replace(Subject, @"^\s*((re|fw|fwd|aw|wg)\s*:\s*)+", string.Empty, RegexOptions.IgnoreCase);
            }
        }

        public int Importance
        {
            get
            {
                var importance = (Message.Headers[HeaderId.Importance] ?? string.Empty).Trim().ToLowerInvariant();
                if (importance == "low")
                {
                    return (int)rdoImportance.olImportanceLow;
                }
                if (importance == "high")
                {
                    return (int)rdoImportance.olImportanceHigh;
                }
                var priority = (Message.Headers[HeaderId.XPriority] ?? string.Empty).Trim();
                if (importance.Length == 0 && priority.Length > 0)
                {
                    if (priority[0] == '1' || priority[0] == '2')
                    {
                        return (int)rdoImportance.olImportanceHigh;
                    }
                    if (priority[0] == '4' || priority[0] == '5')
                    {
                        return (int)rdoImportance.olImportanceLow;
                    }
                }
                return (int)rdoImportance.olImportanceNormal;
            }
            set
            {
                Message.Headers.Remove(HeaderId.XPriority);
                Message.Headers[HeaderId.Importance] = value == (int)rdoImportance.olImportanceLow ? "low" :
                    value == (int)rdoImportance.olImportanceHigh ? "high" : "normal";
            }
        }

        public int FlagStatus
        {
            get
            {
                var value = MessageProperties.Get(Message.Headers, "0x1090");
                return value == null ? (int)rdoItemFlagStatus.olNoFlag : Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
            set { MessageProperties.Set(Message.Headers, "0x1090", value); }
        }

        public bool ReminderSet
        {
            get { return MessageProperties.Get(Message.Headers, PropertyKey.NamedId(CommonPropertySet, 0x8503)) as bool? ?? false; }
            set { MessageProperties.Set(Message.Headers, PropertyKey.NamedId(CommonPropertySet, 0x8503), value); }
        }

        public string BillingInformation
        {
            get { return MessageProperties.Get(Message.Headers, PropertyKey.NamedId(CommonPropertySet, 0x8535)) as string ?? string.Empty; }
            set { MessageProperties.Set(Message.Headers, PropertyKey.NamedId(CommonPropertySet, 0x8535), value); }
        }

        public RDOAttachments Attachments
        {
            get { return new RDOAttachments(this); }
        }

        public RDOFields Fields
        {
            get { return new RDOFields(this); }
        }

        public object get_Fields(object propTag)
        {
            return GetProperty(PropertyKey.Parse(propTag));
        }

        public int GetIDsFromNames(string guid, object id)
        {
            return PropertyKey.GetIdFromName(guid, id);
        }

        public void Save()
        {
            // The file is written aside and then put in place, so a reader in another process
            // never sees half a message.
            Directory.CreateDirectory(LocalStore.TempPath);
            var temp = Path.Combine(LocalStore.TempPath, Guid.NewGuid().ToString("N") + LocalStore.MessageExtension);
            Message.WriteTo(temp);
            if (_filePath == null)
            {
                Directory.CreateDirectory(_folderPath);
                var target = Path.Combine(_folderPath, LocalStore.NewMessageFileName());
                StoreEventHub.MarkOwnChange(target);
                File.Move(temp, target);
                _filePath = target;
                StoreEventHub.For(_store).RaiseCreated(target);
            }
            else
            {
                StoreEventHub.MarkOwnChange(_filePath);
                File.Replace(temp, _filePath, null);
                StoreEventHub.For(_store).RaiseModified(_filePath);
            }
        }

        public void SaveAs(string path, object type = null)
        {
            // Outlook's OlSaveAsType: 0 plain text, 5 HTML; every other type is written as the
            // MIME message itself.
            int saveType = type == null || type == System.Type.Missing ? 3 : Convert.ToInt32(type, CultureInfo.InvariantCulture);
            if (saveType == 0)
            {
                File.WriteAllText(path, Subject + Environment.NewLine + Environment.NewLine + Body, Encoding.UTF8);
            }
            else if (saveType == 5)
            {
                File.WriteAllText(path, HTMLBody, Encoding.UTF8);
            }
            else
            {
                Message.WriteTo(path);
            }
        }

        public RDOMail Move(object destFolder)
        {
            var folder = ToFolder(destFolder);
            if (_filePath == null)
            {
                _store = folder.LocalStore;
                _folderPath = folder.DirectoryPath;
                Save();
                return this;
            }
            var target = Path.Combine(folder.DirectoryPath, Path.GetFileName(_filePath));
            if (File.Exists(target))
            {
                target = Path.Combine(folder.DirectoryPath, LocalStore.NewMessageFileName());
            }
            MoveFile(folder.LocalStore, target);
            return this;
        }

        public RDOMail CopyTo(object destFolder)
        {
            var folder = ToFolder(destFolder);
            using (var stream = new MemoryStream())
            {
                Message.WriteTo(stream);
                stream.Position = 0;
                var copy = Create(_session, folder.LocalStore, folder.DirectoryPath, null, MimeMessage.Load(stream));
                copy.Save();
                return copy;
            }
        }

        public void Delete(object deleteFlags = null)
        {
            if (_filePath == null)
            {
                return;
            }
            var flags = deleteFlags == null || deleteFlags == System.Type.Missing
                ? redDeleteFlags.dfSoftDelete
                : (redDeleteFlags)Convert.ToInt32(deleteFlags, CultureInfo.InvariantCulture);
            if (flags == redDeleteFlags.dfMoveToDeletedItems)
            {
                var deletedItems = new RDOStore(_session, _store).GetDefaultFolder(rdoDefaultFolders.olFolderDeletedItems);
                if (!string.Equals(deletedItems.DirectoryPath, Path.GetDirectoryName(_filePath), StringComparison.Ordinal))
                {
                    Move(deletedItems);
                    return;
                }
                flags = redDeleteFlags.dfSoftDelete;
            }
            if (flags == redDeleteFlags.dfSoftDelete)
            {
                var recoverable = Path.Combine(_store.Path, LocalStore.RecoverableItemsDirName);
                Directory.CreateDirectory(recoverable);
                MoveFile(_store, Path.Combine(recoverable, LocalStore.NewMessageFileName()));
            }
            else
            {
                var path = _filePath;
                StoreEventHub.MarkOwnChange(path);
                File.Delete(path);
                StoreEventHub.For(_store).RaiseDeleted(path);
            }
        }

        private void MoveFile(LocalStore targetStore, string target)
        {
            var oldPath = _filePath;
            var oldStore = _store;
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            StoreEventHub.MarkOwnChange(oldPath, target);
            File.Move(oldPath, target);
            _filePath = target;
            _store = targetStore;
            _folderPath = Path.GetDirectoryName(target);
            if (oldStore.Path == targetStore.Path)
            {
                StoreEventHub.For(targetStore).RaiseMoved(oldPath, target);
            }
            else
            {
                StoreEventHub.For(oldStore).RaiseDeleted(oldPath);
                StoreEventHub.For(targetStore).RaiseCreated(target);
            }
        }

        private static RDOFolder ToFolder(object folder)
        {
            var rdoFolder = folder as RDOFolder;
            if (rdoFolder == null)
            {
                throw MapiErrors.InvalidParameter("folder");
            }
            return rdoFolder;
        }

        private byte[] ConversationIndexBytes
        {
            get
            {
                var threadIndex = Message.Headers["Thread-Index"];
                if (string.IsNullOrEmpty(threadIndex))
                {
                    return null;
                }
                try
                {
                    return Convert.FromBase64String(threadIndex.Trim());
                }
                catch (FormatException)
                {
                    return null;
                }
            }
        }

        private string TransportMessageHeaders
        {
            get
            {
                if (!Sent)
                {
                    return null;
                }
                var builder = new StringBuilder();
                foreach (var header in Message.Headers)
                {
                    if (header.Field.Equals(MessageProperties.HeaderName, StringComparison.OrdinalIgnoreCase) ||
                        header.Field.Equals(MessageClassHeader, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    builder.Append(header.Field).Append(':').Append(Encoding.UTF8.GetString(header.RawValue));
                }
                return builder.ToString();
            }
        }

        private MailboxAddress GetOrAddSender()
        {
            var sender = Message.From.Mailboxes.FirstOrDefault();
            if (sender == null)
            {
                sender = new MailboxAddress(string.Empty, string.Empty);
                Message.From.Add(sender);
            }
            return sender;
        }

        private static string DisplayNames(InternetAddressList list)
        {
            return string.Join("; ", list.Mailboxes.Select(m => string.IsNullOrEmpty(m.Name) ? m.Address : m.Name));
        }

        private static void SetAddresses(InternetAddressList list, string value)
        {
            list.Clear();
            if (string.IsNullOrWhiteSpace(value))
            {
                return;
            }
            InternetAddressList parsed;
            if (InternetAddressList.TryParse(value.Replace(';', ','), out parsed))
            {
                list.AddRange(parsed);
                return;
            }
            foreach (var name in value.Split(';').Select(n => n.Trim()).Where(n => n.Length > 0))
            {
                list.Add(new MailboxAddress(name, string.Empty));
            }
        }

        internal static bool IsBodyText(MimeEntity entity)
        {
            var text = entity as TextPart;
            return text != null && !text.IsAttachment && (text.IsPlain || text.IsHtml);
        }

        /// <summary>
        /// Adds a copy of the file as an attachment named displayName (the file's name when empty).
        /// </summary>
        internal void AddAttachment(string path, string displayName)
        {
            var builder = new BodyBuilder();
            builder.Attachments.Add(string.IsNullOrEmpty(displayName) ? Path.GetFileName(path) : displayName, File.ReadAllBytes(path));
            SetBodies(Message.TextBody, Message.HtmlBody, builder.Attachments[0]);
        }

        private void SetBodies(string text, string html, MimeEntity added = null)
        {
            var message = Message;
            var others = message.BodyParts.Where(p => !IsBodyText(p)).ToList();
            var builder = new BodyBuilder { TextBody = text, HtmlBody = html };
            foreach (var part in others)
            {
                if (html != null && !part.IsAttachment && part.ContentId != null)
                {
                    builder.LinkedResources.Add(part);
                }
                else
                {
                    builder.Attachments.Add(part);
                }
            }
            if (added != null)
            {
                builder.Attachments.Add(added);
            }
            message.Body = builder.ToMessageBody();
        }

        private static string HtmlToText(string html)
        {
            if (html == null)
            {
                return null;
            }
            var text = Regex.Replace(html, @"<(script|style)[^>]*>.*?</\1>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            text = Regex.Replace(text, @"<(br|/p|/div|/tr|/h\d)[^>]*>", "\r\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]+>", string.Empty);
            return WebUtility.HtmlDecode(text).Trim();
        }

        private static string TextToHtml(string text)
        {
            return "<html><body>" + WebUtility.HtmlEncode(text).Replace("\r\n", "\n").Replace("\n", "<br>\r\n") + "</body></html>";
        }

        object IPropertySource.GetProperty(PropertyKey key)
        {
            return GetProperty(key);
        }

        void IPropertySource.SetProperty(PropertyKey key, object value)
        {
            SetProperty(key, value);
        }

        internal virtual object GetProperty(PropertyKey key)
        {
            if (key.Name != null)
            {
                return MessageProperties.Get(Message.Headers, key.Name);
            }
            switch (key.Id)
            {
                case 0x0FFF:
                case 0x0FF9:
                case 0x6670:
                    return _filePath == null ? null : EntryIdCodec.ToBytes(EntryID);
                case 0x001A:
                    return MessageClass;
                case 0x0037:
                    return Subject;
                case 0x007D:
                    return TransportMessageHeaders;
                case 0x0071:
                    return ConversationIndexBytes;
                case 0x0070:
                    return ConversationTopic;
                case 0x3007:
                    return CreationTime;
                case 0x3008:
                    return LastModificationTime;
                case 0x0E06:
                    return ReceivedTime;
                case 0x0039:
                    return SentOn;
                case 0x0C1A:
                case 0x0042:
                    return SenderName;
                case 0x0C1F:
                case 0x0065:
                    return SenderEmailAddress;
                case 0x0C1E:
                case 0x0064:
                    return string.IsNullOrEmpty(SenderEmailAddress) ? null : "SMTP";
                case 0x1000:
                    return Body;
                case 0x1013:
                    return key.PropType == 0x0102 ? (object)Encoding.UTF8.GetBytes(HTMLBody) : HTMLBody;
                case 0x1016:
                    return Message.HtmlBody != null ? 3 : 1;
                case 0x0E1B:
                    return Attachments.Count > 0;
                case 0x1035:
                    return Message.MessageId == null ? null : "<" + Message.MessageId + ">";
                case 0x0E04:
                    return To;
                case 0x0E03:
                    return CC;
                case 0x0E02:
                    return BCC;
                case 0x0017:
                    return Importance;
                case 0x1090:
                    return FlagStatus;
                case 0x0E08:
                    return _filePath == null ? 0 : (int)new FileInfo(_filePath).Length;
                default:
                    return MessageProperties.Get(Message.Headers, key.StorageKey);
            }
        }

        internal virtual void SetProperty(PropertyKey key, object value)
        {
            if (key.Name != null)
            {
                MessageProperties.Set(Message.Headers, key.Name, value);
                return;
            }
            switch (key.Id)
            {
                case 0x001A:
                    MessageClass = (string)value;
                    break;
                case 0x0037:
                    Subject = (string)value;
                    break;
                case 0x1000:
                    Body = (string)value;
                    break;
                case 0x1013:
                    HTMLBody = value as string ?? Encoding.UTF8.GetString((byte[])value);
                    break;
                case 0x0E06:
                    ReceivedTime = (DateTime)value;
                    break;
                case 0x0039:
                    SentOn = (DateTime)value;
                    break;
                case 0x0C1A:
                case 0x0042:
                    SenderName = (string)value;
                    break;
                case 0x0C1F:
                case 0x0065:
                    SenderEmailAddress = (string)value;
                    break;
                case 0x0017:
                    Importance = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    break;
                case 0x0071:
                    Message.Headers.Remove("Thread-Index");
                    if (value != null)
                    {
                        Message.Headers.Add("Thread-Index", Convert.ToBase64String((byte[])value));
                    }
                    break;
                case 0x0FFF:
                case 0x0FF9:
                case 0x6670:
                case 0x007D:
                case 0x0E1B:
                case 0x3007:
                case 0x3008:
                case 0x0E08:
                    throw MapiErrors.NoAccess("computed property 0x" + key.Tag.ToString("X8"));
                default:
                    MessageProperties.Set(Message.Headers, key.StorageKey, value);
                    break;
            }
        }
    }
}
