// Stand-in for the MAPI wrapper library over a local mail store on disk.
using System;
using System.IO;

namespace SolvatraRedLib
{
    /// <summary>
    /// A store: a directory under the store root (see LocalStore for its settings file). The
    /// message events are raised for changes made through this library and for messages that
    /// appear, disappear or move on disk while someone listens.
    /// </summary>
    public class RDOStore : IRDOStore, IPropertySource
    {
        private readonly RDOSession _session;

        internal RDOStore(RDOSession session, LocalStore store)
        {
            _session = session;
            LocalStore = store;
        }

        internal static RDOStore Create(RDOSession session, LocalStore store)
        {
            switch (store.Kind)
            {
                case TxStoreKind.skPstAnsi:
                case TxStoreKind.skPstUnicode:
                    return new RDOPstStore(session, store);
                case TxStoreKind.skPrimaryExchangeMailbox:
                case TxStoreKind.skDelegateExchangeMailbox:
                    return new RDOExchangeMailboxStore(session, store);
                case TxStoreKind.skPublicFolders:
                    return new RDOExchangePublicFoldersStore(session, store);
                default:
                    return new RDOStore(session, store);
            }
        }

        internal LocalStore LocalStore { get; private set; }

        public event OnMessageCreatedEventHandler OnMessageCreated
        {
            add { StoreEventHub.For(LocalStore).AddCreated(value); }
            remove { StoreEventHub.For(LocalStore).RemoveCreated(value); }
        }

        public event OnMessageMovedEventHandler OnMessageMoved
        {
            add { StoreEventHub.For(LocalStore).AddMoved(value); }
            remove { StoreEventHub.For(LocalStore).RemoveMoved(value); }
        }

        public event OnMessageDeletedEventHandler OnMessageDeleted
        {
            add { StoreEventHub.For(LocalStore).AddDeleted(value); }
            remove { StoreEventHub.For(LocalStore).RemoveDeleted(value); }
        }

        public RDOSession Session
        {
            get { return _session; }
        }

        public string Name
        {
            get { return LocalStore.Name; }
        }

        public string EntryID
        {
            get { return EntryIdCodec.Encode(EntryIdCodec.StoreKind, LocalStore.Name, string.Empty); }
        }

        public bool Default
        {
            get
            {
                var defaultStore = LocalStore.GetDefault();
                return defaultStore != null && defaultStore.Path == LocalStore.Path;
            }
        }

        public TxStoreKind StoreKind
        {
            get { return LocalStore.Kind; }
        }

        public RDOFields Fields
        {
            get { return new RDOFields(this); }
        }

        /// <summary>The account the store delivers to (settings "Account.*"), null when it has none.</summary>
        public RDOAccount StoreAccount
        {
            get { return LocalStore.GetSetting("Account.Name") == null ? null : new RDOAccount(LocalStore); }
        }

        public RDOFolder RootFolder
        {
            get { return RDOFolder.Open(_session, LocalStore, LocalStore.Path); }
        }

        /// <summary>
        /// In this stub this is the same directory as RootFolder, whereas in a MAPI store the IPM
        /// subtree is a separate folder one level below the store root.
        /// </summary>
        public RDOFolder IPMRootFolder
        {
            get { return RDOFolder.Open(_session, LocalStore, LocalStore.Path); }
        }

        /// <summary>A folder of this store by entry id; flags (such as MAPI_NO_CACHE) change nothing on a local store.</summary>
        public RDOFolder GetFolderFromID(string entryIdFolder, object flags = null)
        {
            char kind;
            string storeName;
            string relativePath;
            if (!EntryIdCodec.TryDecode(entryIdFolder, out kind, out storeName, out relativePath) || kind != EntryIdCodec.FolderKind)
            {
                throw MapiErrors.InvalidEntryId(entryIdFolder);
            }
            var path = LocalStore.GetFullPath(relativePath);
            if (storeName != LocalStore.Name || !Directory.Exists(path))
            {
                throw MapiErrors.NotFound(entryIdFolder);
            }
            return RDOFolder.Open(_session, LocalStore, path);
        }

        /// <summary>A default folder of the store, made on first use as the mail client does.</summary>
        public RDOFolder GetDefaultFolder(rdoDefaultFolders folderType)
        {
            string name;
            switch (folderType)
            {
                case rdoDefaultFolders.olFolderDeletedItems:
                    name = "Deleted Items";
                    break;
                case rdoDefaultFolders.olFolderOutbox:
                    name = "Outbox";
                    break;
                case rdoDefaultFolders.olFolderSentMail:
                    name = "Sent Items";
                    break;
                case rdoDefaultFolders.olFolderInbox:
                    name = "Inbox";
                    break;
                case rdoDefaultFolders.olFolderDrafts:
                    name = "Drafts";
                    break;
                case rdoDefaultFolders.olFolderCalendar:
                    name = "Calendar";
                    break;
                case rdoDefaultFolders.olFolderTasks:
                    name = "Tasks";
                    break;
                // Only these seven kinds are mapped in this stub; any other kind, such as contacts
                // or notes, throws not-found, though MAPI mail stores ordinarily provide those
                // folders.
                default:
                    throw MapiErrors.NotFound("default folder " + folderType);
            }
            var path = Path.Combine(LocalStore.Path, name);
            Directory.CreateDirectory(path);
            return RDOFolder.Open(_session, LocalStore, path);
        }

        object IPropertySource.GetProperty(PropertyKey key)
        {
            switch (key.Id)
            {
                case 0x0FFA:
                    return LocalStore.RecordKey;
                case 0x0FFF:
                    return EntryIdCodec.ToBytes(EntryID);
                case 0x3001:
                    return Name;
                default:
                    return null;
            }
        }

        void IPropertySource.SetProperty(PropertyKey key, object value)
        {
            throw MapiErrors.NoAccess("store property 0x" + key.Tag.ToString("X8"));
        }
    }
}
