// Stand-in for the MAPI wrapper library over a local mail store on disk.
using System;
using System.IO;
using System.Reflection;

namespace SolvatraRedLib
{
    /// <summary>
    /// A session over the local mail store: the root directory named by the environment variable
    /// SOLVATRA_MAIL_STORE (default: "SolvatraRedLib/Stores" under the user's application data
    /// folder), one sub-directory per store. Entry ids name the store and path, so any session,
    /// in any process, opens the same object from the same id.
    /// </summary>
    public class RDOSession : IRDOSession
    {
        public const string OutlookVersionString = "16.0";

        public string ProfileName { get; private set; }

        public bool LoggedOn { get; private set; }

        public string OutlookVersion
        {
            get { return OutlookVersionString; }
        }

        public string Version
        {
            get { return typeof(RDOSession).Assembly.GetName().Version.ToString(); }
        }

        public RDOStores Stores
        {
            get { return new RDOStores(this); }
        }

        /// <summary>The connection mode of the default store: none for personal stores, cached or online for a mailbox.</summary>
        public rdoExchangeConnectionMode ExchangeConnectionMode
        {
            get
            {
                var store = LocalStore.GetDefault();
                if (store == null || store.Kind != TxStoreKind.skPrimaryExchangeMailbox)
                {
                    return rdoExchangeConnectionMode.olNoExchange;
                }
                return store.GetBool("Cached") ? rdoExchangeConnectionMode.olCachedConnectedFull : rdoExchangeConnectionMode.olOnline;
            }
        }

        public string ExchangeMailboxServerName
        {
            get { return DefaultStoreSetting("ServerName"); }
        }

        public string ExchangeMailboxServerVersion
        {
            get { return DefaultStoreSetting("ServerVersion"); }
        }

        /// <summary>
        /// Opens the profile: makes the store root and, when it holds no store yet, a personal
        /// store "Personal Folders" with the default folders, as a new mail profile has.
        /// </summary>
        public void Logon(object profileName = null, object password = null, object showDialog = null,
            object newSession = null, object parentWindowHandle = null, object noMail = null)
        {
            var name = profileName as string;
            ProfileName = string.IsNullOrEmpty(name) ? "Outlook" : name;
            Directory.CreateDirectory(LocalStore.RootPath);
            if (LocalStore.GetStores().Count == 0)
            {
                var store = new RDOStore(this, LocalStore.Create("Personal Folders"));
                foreach (rdoDefaultFolders folder in Enum.GetValues(typeof(rdoDefaultFolders)))
                {
                    store.GetDefaultFolder(folder);
                }
            }
            LoggedOn = true;
        }

        public void Logoff()
        {
            LoggedOn = false;
        }

        /// <summary>A message by entry id, in any store; the store entry id is not needed.</summary>
        public RDOMail GetMessageFromID(string entryIdItem, object entryIdStore = null, object flags = null)
        {
            LocalStore store;
            string relativePath;
            Decode(entryIdItem, EntryIdCodec.MessageKind, out store, out relativePath);
            return RDOMail.Open(this, store, store.GetFullPath(relativePath));
        }

        /// <summary>A folder by entry id, in any store; the store entry id is not needed.</summary>
        public RDOFolder GetFolderFromID(string entryIdFolder, object entryIdStore = null, object flags = null)
        {
            LocalStore store;
            string relativePath;
            Decode(entryIdFolder, EntryIdCodec.FolderKind, out store, out relativePath);
            var path = store.GetFullPath(relativePath);
            if (!Directory.Exists(path))
            {
                throw MapiErrors.NotFound(entryIdFolder);
            }
            return RDOFolder.Open(this, store, path);
        }

        public RDOFolder GetDefaultFolder(rdoDefaultFolders folderType)
        {
            return Stores.DefaultStore.GetDefaultFolder(folderType);
        }

        /// <summary>
        /// The message or folder behind an object of the mail client that shares this store: it
        /// is found by the object's EntryID property.
        /// </summary>
        public object GetRDOObjectFromOutlookObject(object outlookObject)
        {
            var property = outlookObject == null ? null : outlookObject.GetType().GetProperty("EntryID", BindingFlags.Public | BindingFlags.Instance);
            var entryId = property == null ? null : property.GetValue(outlookObject, null) as string;
            char kind;
            string storeName;
            string relativePath;
            if (entryId == null || !EntryIdCodec.TryDecode(entryId, out kind, out storeName, out relativePath))
            {
                throw MapiErrors.InvalidParameter("object without a local store entry id");
            }
            if (kind == EntryIdCodec.FolderKind)
            {
                return GetFolderFromID(entryId);
            }
            if (kind == EntryIdCodec.StoreKind)
            {
                return Stores.Item(storeName);
            }
            return GetMessageFromID(entryId);
        }

        private static void Decode(string entryId, char expectedKind, out LocalStore store, out string relativePath)
        {
            char kind;
            string storeName;
            if (!EntryIdCodec.TryDecode(entryId, out kind, out storeName, out relativePath) || kind != expectedKind)
            {
                throw MapiErrors.InvalidEntryId(entryId);
            }
            store = LocalStore.Find(storeName);
            if (store == null)
            {
                throw MapiErrors.NotFound(entryId);
            }
        }

        private static string DefaultStoreSetting(string key)
        {
            var store = LocalStore.GetDefault();
            return store == null ? string.Empty : store.GetSetting(key) ?? string.Empty;
        }
    }
}
