// Stands in for the mail client's object model: a folder of the local store.
using System;
using SolvaTra.Outlook.Common.Interop;
using SolvatraRedLib;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// A folder, over the MAPI wrapper stand-in's folder; its MAPIOBJECT is that folder.
    /// </summary>
    public sealed partial class OutlookFolder : ClientObject, IMAPIFolder
    {
        internal OutlookFolder(OutlookApplication application, RDOFolder folder)
            : base(application)
        {
            Rdo = folder;
        }

        public RDOFolder Rdo { get; private set; }

        public OlObjectClass Class
        {
            get { return OlObjectClass.olFolder; }
        }

        public string Name
        {
            get { return Rdo.Name; }
            // Setting the name throws in this stub, unlike Outlook, where it renames the folder.
            set { throw NotSupported("Name"); }
        }

        public string EntryID
        {
            get { return Rdo.EntryID; }
        }

        public string StoreID
        {
            get { return OpenStore().EntryID; }
        }

        public string FolderPath
        {
            get { return Rdo.FolderPath; }
        }

        public string FullFolderPath
        {
            get { return Rdo.FolderPath; }
        }

        public OlItemType DefaultItemType
        {
            get { return (OlItemType)Rdo.DefaultItemType; }
        }

        public string Description { get; set; }

        public bool WebViewOn
        {
            // Always false and not settable in this stub, unlike Outlook, which keeps the folder's
            // own web view setting.
            get { return false; }
            set { throw NotSupported("WebViewOn"); }
        }

        public object MAPIOBJECT
        {
            get { return Rdo; }
        }

        public IFolders Folders
        {
            get
            {
                RDOFolder folder = Rdo;
                return new OutlookFolders(Application, this, () =>
                {
                    RDOFolders folders = folder.Folders;
                    var list = new System.Collections.Generic.List<RDOFolder>();
                    for (int i = 1; i <= folders.Count; i++)
                    {
                        list.Add(folders[i]);
                    }
                    return list;
                }, folder);
            }
        }

        public IItems Items
        {
            get { return new OutlookItems(Application, this); }
        }

        public IStore Store
        {
            get { return new OutlookStore(Application, OpenStore()); }
        }

        /// <summary>
        /// The parent folder; for a store's top folder the namespace, as in the client.
        /// </summary>
        public object Parent
        {
            get
            {
                string storeName;
                string relativePath;
                if (!EntryIds.TryDecode(EntryID, out storeName, out relativePath) || relativePath.Length == 0)
                {
                    return Session;
                }
                int slash = relativePath.LastIndexOf('/');
                string parentPath = slash < 0 ? string.Empty : relativePath.Substring(0, slash);
                return new OutlookFolder(Application, Session.Rdo.GetFolderFromID(EntryIds.EncodeFolder(storeName, parentPath)));
            }
        }

        IApplication IMAPIFolder.Application
        {
            get { return Application; }
        }

        INameSpace IMAPIFolder.Session
        {
            get { return Session; }
        }

        /// <summary>
        /// Opens the folder in a new explorer window.
        /// </summary>
        public void Display()
        {
            GetExplorer(null).Display();
        }

        public IExplorer GetExplorer(object displayMode)
        {
            // The display mode argument is ignored and the normal mode is always used, unlike
            // Outlook, which opens the explorer in the mode it is given.
            return Application.Explorers.Add(this, OlFolderDisplayMode.olFolderDisplayNormal);
        }

        public override bool Equals(object obj)
        {
            var other = obj as OutlookFolder;
            return other != null && string.Equals(other.EntryID, EntryID, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            return EntryID.GetHashCode();
        }

        private RDOStore OpenStore()
        {
            string storeName;
            string relativePath;
            EntryIds.TryDecode(EntryID, out storeName, out relativePath);
            return Session.Rdo.Stores.Item(storeName);
        }
    }
}
