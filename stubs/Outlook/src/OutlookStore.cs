// Stands in for the mail client's object model: a store of the session.
using SolvaTra.Outlook.Common.Interop;
using SolvatraRedLib;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// A store, over the MAPI wrapper stand-in's store; its MAPIOBJECT is that store.
    /// </summary>
    public sealed partial class OutlookStore : ClientObject, IStore
    {
        internal OutlookStore(OutlookApplication application, RDOStore store)
            : base(application)
        {
            Rdo = store;
        }

        public RDOStore Rdo { get; private set; }

        public OlObjectClass Class
        {
            get { return OlObjectClass.olStore; }
        }

        public object Parent
        {
            get { return Session; }
        }

        public string DisplayName
        {
            get { return Rdo.Name; }
        }

        public string StoreID
        {
            get { return Rdo.EntryID; }
        }

        public object MAPIOBJECT
        {
            get { return Rdo; }
        }

        /// <summary>
        /// The data file of a personal store or the cache file of a mailbox.
        /// </summary>
        public string FilePath
        {
            get
            {
                var pst = Rdo as RDOPstStore;
                if (pst != null)
                {
                    return pst.PstPath;
                }
                var mailbox = Rdo as RDOExchangeMailboxStore;
                return mailbox != null ? mailbox.OstPath : string.Empty;
            }
        }

        public bool IsDataFileStore
        {
            get { return Rdo is RDOPstStore; }
        }

        public bool IsCachedExchange
        {
            get
            {
                var mailbox = Rdo as RDOExchangeMailboxStore;
                return mailbox != null && mailbox.IsCached;
            }
        }

        public bool IsOpen
        {
            get { return true; }
        }

        IApplication IStore.Application
        {
            get { return Application; }
        }

        INameSpace IStore.Session
        {
            get { return Session; }
        }

        public IMAPIFolder GetRootFolder()
        {
            return new OutlookFolder(Application, Rdo.IPMRootFolder);
        }
    }
}
