// Stand-in for the MAPI wrapper library over a local mail store on disk.
namespace SolvatraRedLib
{
    /// <summary>
    /// A server mailbox (Kind=PrimaryExchangeMailbox or DelegateExchangeMailbox). Settings:
    /// Cached=true for a cached (offline file) mailbox, whose file is the store's settings file, and
    /// ServerDN.
    /// </summary>
    public class RDOExchangeMailboxStore : RDOStore, IRDOExchangeMailboxStore
    {
        internal RDOExchangeMailboxStore(RDOSession session, LocalStore store)
            : base(session, store)
        {
        }

        public bool IsCached
        {
            get { return LocalStore.GetBool("Cached"); }
        }

        public string OstPath
        {
            get { return IsCached ? LocalStore.SettingsPath : string.Empty; }
        }

        public string ServerDN
        {
            get { return LocalStore.GetSetting("ServerDN") ?? string.Empty; }
        }
    }
}
