// Stand-in for the MAPI wrapper library over a local mail store on disk.
namespace SolvatraRedLib
{
    public delegate void OnMessageCreatedEventHandler(string entryId, string parentFolderEntryId);
}
