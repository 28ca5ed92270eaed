// Stands in for the mail client's object model: its MAPI namespace (the session).
using System;
using System.Linq;
using SolvaTra.Outlook.Common.Interop;
using SolvatraRedLib;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// The session over the local mail store, through the MAPI wrapper stand-in's session; its
    /// MAPIOBJECT is that session.
    /// </summary>
    public sealed partial class OutlookNameSpace : ClientObject, INameSpace
    {
        private readonly SyncObjects _syncObjects;

        internal OutlookNameSpace(OutlookApplication application, RDOSession session)
            : base(application)
        {
            Rdo = session;
            _syncObjects = new SyncObjects(application);
        }

        public RDOSession Rdo { get; private set; }

        public OlObjectClass Class
        {
            get { return OlObjectClass.olNamespace; }
        }

        public object Parent
        {
            get { return Application; }
        }

        public string Type
        {
            get { return "MAPI"; }
        }

        public object MAPIOBJECT
        {
            get { return Rdo; }
        }

        public bool Offline
        {
            // This is always false here, while Outlook reports whether it is actually working
            // offline.
            get { return false; }
        }

        public string CurrentProfileName
        {
            get { return Rdo.ProfileName; }
        }

        public OlExchangeConnectionMode ExchangeConnectionMode
        {
            get { return (OlExchangeConnectionMode)(int)Rdo.ExchangeConnectionMode; }
        }

        public string ExchangeMailboxServerName
        {
            get { return Rdo.ExchangeMailboxServerName; }
        }

        public string ExchangeMailboxServerVersion
        {
            get { return Rdo.ExchangeMailboxServerVersion; }
        }

        public IStores Stores
        {
            get { return new OutlookStores(Application); }
        }

        public IStore DefaultStore
        {
            get { return new OutlookStore(Application, Rdo.Stores.DefaultStore); }
        }

        /// <summary>
        /// The root folders of the stores.
        /// </summary>
        public IFolders Folders
        {
            get
            {
                return new OutlookFolders(Application, this, () =>
                {
                    RDOStores stores = Rdo.Stores;
                    return Enumerable.Range(1, stores.Count).Select(i => stores[i].IPMRootFolder).ToList();
                }, null);
            }
        }

        public ISyncObjects SyncObjects
        {
            get { return _syncObjects; }
        }

        IApplication INameSpace.Application
        {
            get { return Application; }
        }

        INameSpace INameSpace.Session
        {
            get { return this; }
        }

        public void Logon(object profile, object password, object showDialog, object newSession)
        {
            // Only the profile reaches the session. The password, showDialog and newSession
            // arguments are ignored, although Outlook acts on them.
            Rdo.Logon(profile);
        }

        public void Logoff()
        {
            Rdo.Logoff();
        }

        public IMAPIFolder GetDefaultFolder(OlDefaultFolders folderType)
        {
            return new OutlookFolder(Application, Rdo.GetDefaultFolder((rdoDefaultFolders)(int)folderType));
        }

        public IMAPIFolder GetFolderFromID(string entryIDFolder, object entryIDStore)
        {
            // The store id is ignored here. Outlook uses it to open the folder in that store.
            return new OutlookFolder(Application, Rdo.GetFolderFromID(entryIDFolder));
        }

        public object GetItemFromID(string entryIDItem, object entryIDStore)
        {
            // The store id is ignored here as well, unlike in Outlook.
            return OutlookItem.Wrap(Application, Rdo.GetMessageFromID(entryIDItem));
        }

        public IStore GetStoreFromID(string id)
        {
            return new OutlookStore(Application, (RDOStore)Rdo.GetRDOObjectFromOutlookObject(new EntryIdHolder(id)));
        }

        public bool CompareEntryIDs(string firstEntryID, string secondEntryID)
        {
            // This is a case-insensitive text comparison. Outlook asks the message store instead,
            // so two different entry id strings for one object can compare equal there but not
            // here.
            return string.Equals(firstEntryID, secondEntryID, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Something with an EntryID, to look a store up by its id.
        /// </summary>
        private sealed class EntryIdHolder
        {
            public EntryIdHolder(string entryId)
            {
                EntryID = entryId;
            }

            public string EntryID { get; private set; }
        }
    }
}
