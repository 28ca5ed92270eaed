// Stand-in for the MAPI wrapper library over a local mail store on disk.
namespace SolvatraRedLib
{
    public interface IRDOFolder
    {
        string Name { get; }

        string EntryID { get; }

        int DefaultItemType { get; }

        RDOItems Items { get; }

        RDOItems HiddenItems { get; }

        RDOFolders Folders { get; }
    }
}
