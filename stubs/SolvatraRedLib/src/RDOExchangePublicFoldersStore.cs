// Stand-in for the MAPI wrapper library over a local mail store on disk.
namespace SolvatraRedLib
{
    /// <summary>A public folders store (Kind=PublicFolders).</summary>
    public class RDOExchangePublicFoldersStore : RDOStore, IRDOExchangePublicFoldersStore
    {
        internal RDOExchangePublicFoldersStore(RDOSession session, LocalStore store)
            : base(session, store)
        {
        }
    }
}
