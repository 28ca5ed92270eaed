// Stand-in for the MAPI wrapper library over a local mail store on disk.
namespace SolvatraRedLib
{
    public interface IRDOStore
    {
        RDOSession Session { get; }

        string Name { get; }

        string EntryID { get; }

        bool Default { get; }

        TxStoreKind StoreKind { get; }

        RDOFields Fields { get; }

        RDOAccount StoreAccount { get; }

        RDOFolder RootFolder { get; }

        RDOFolder IPMRootFolder { get; }

        RDOFolder GetFolderFromID(string entryIdFolder, object flags = null);

        RDOFolder GetDefaultFolder(rdoDefaultFolders folderType);
    }
}
