// Stand-in for the MAPI wrapper library over a local mail store on disk.
using System;
using System.IO;
using System.Linq;

namespace SolvatraRedLib
{
    /// <summary>
    /// A folder: a directory of the store (the store directory itself is the root and IPM root
    /// folder). Its items are the *.eml files in it, its hidden (associated) items those in its
    /// ".hidden" sub-directory, its other properties are lines of its ".properties" file.
    /// Folder objects are always RDOFolder2.
    /// </summary>
    public class RDOFolder : IRDOFolder, IPropertySource
    {
        private readonly RDOSession _session;

        internal RDOFolder(RDOSession session, LocalStore store, string directoryPath)
        {
            _session = session;
            LocalStore = store;
            DirectoryPath = directoryPath;
        }

        internal LocalStore LocalStore { get; private set; }

        internal string DirectoryPath { get; private set; }

        internal RDOSession Session
        {
            get { return _session; }
        }

        private bool IsRoot
        {
            get { return string.IsNullOrEmpty(LocalStore.GetRelativePath(DirectoryPath)); }
        }

        public string Name
        {
            get { return IsRoot ? LocalStore.Name : Path.GetFileName(DirectoryPath); }
        }

        public string EntryID
        {
            get { return LocalStore.FolderEntryId(DirectoryPath); }
        }

        /// <summary>"\\Store\Folder\Sub", as the mail client shows it.</summary>
        public string FolderPath
        {
            get
            {
                var relative = LocalStore.GetRelativePath(DirectoryPath);
                return @"\\" + LocalStore.Name + (relative.Length == 0 ? string.Empty : @"\" + relative.Replace('/', '\\'));
            }
        }

        /// <summary>
        /// The item type the folder holds (Outlook's OlItemType numbers), from the well-known name
        /// of its top-level folder: Calendar, Contacts, Tasks, Journal, Notes; mail otherwise.
        /// </summary>
        public int DefaultItemType
        {
            get
            {
                var relative = LocalStore.GetRelativePath(DirectoryPath);
                var top = relative.Split('/')[0];
                switch (top.ToLowerInvariant())
                {
                    case "calendar":
                        return (int)rdoItemType.olAppointmentItem;
                    case "contacts":
                        return (int)rdoItemType.olContactItem;
                    case "tasks":
                        return (int)rdoItemType.olTaskItem;
                    case "journal":
                        return (int)rdoItemType.olJournalItem;
                    case "notes":
                        return (int)rdoItemType.olNoteItem;
                    default:
                        return (int)rdoItemType.olMailItem;
                }
            }
        }

        public RDOItems Items
        {
            get { return new RDOItems(this, DirectoryPath); }
        }

        public RDOItems HiddenItems
        {
            get { return new RDOItems(this, Path.Combine(DirectoryPath, LocalStore.HiddenItemsDirName)); }
        }

        public RDOFolders Folders
        {
            get { return new RDOFolders(this); }
        }

        public RDOFields Fields
        {
            get { return new RDOFields(this); }
        }

        /// <summary>Deletes every message (hard) and every sub-folder of the folder.</summary>
        public void EmptyFolder(object flags = null)
        {
            // The flags argument is ignored in this stub: every message is hard-deleted and the
            // hidden items directory is always kept, whatever the flags ask for.
            if (!Directory.Exists(DirectoryPath))
            {
                return;
            }
            var hub = StoreEventHub.For(LocalStore);
            foreach (var file in Directory.GetFiles(DirectoryPath, "*" + LocalStore.MessageExtension))
            {
                StoreEventHub.MarkOwnChange(file);
                File.Delete(file);
                hub.RaiseDeleted(file);
            }
            foreach (var dir in Directory.GetDirectories(DirectoryPath).Where(d => !LocalStore.IsHiddenName(Path.GetFileName(d))))
            {
                foreach (var file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                {
                    StoreEventHub.MarkOwnChange(file);
                }
                var messages = Directory.GetFiles(dir, "*" + LocalStore.MessageExtension, SearchOption.AllDirectories);
                Directory.Delete(dir, true);
                foreach (var file in messages)
                {
                    hub.RaiseDeleted(file);
                }
            }
        }

        object IPropertySource.GetProperty(PropertyKey key)
        {
            switch (key.Name == null ? key.Id : -1)
            {
                case 0x0FFF:
                    return EntryIdCodec.ToBytes(EntryID);
                case 0x3001:
                    return Name;
                case 0x3602:
                    return Items.Count;
                case 0x360A:
                    return Folders.Count > 0;
                default:
                    var file = PropertiesFile;
                    return File.Exists(file) ? MessageProperties.Get(File.ReadAllLines(file), key.StorageKey) : null;
            }
        }

        void IPropertySource.SetProperty(PropertyKey key, object value)
        {
            var file = PropertiesFile;
            var lines = (File.Exists(file) ? File.ReadAllLines(file) : new string[0])
                .Where(line => line.Split(' ')[0] != key.StorageKey)
                .ToList();
            if (value != null)
            {
                lines.Add(MessageProperties.ToLine(key.StorageKey, value));
            }
            Directory.CreateDirectory(DirectoryPath);
            File.WriteAllLines(file, lines);
        }

        private string PropertiesFile
        {
            get { return Path.Combine(DirectoryPath, ".properties"); }
        }

        internal static RDOFolder Open(RDOSession session, LocalStore store, string directoryPath)
        {
            return new RDOFolder2(session, store, directoryPath);
        }

        internal RDOMail OpenMessage(string filePath)
        {
            return RDOMail.Open(_session, LocalStore, filePath);
        }

        internal RDOMail CreateMessage(string directoryPath, string messageClass)
        {
            return RDOMail.CreateNew(_session, LocalStore, directoryPath, messageClass);
        }
    }
}
