// Stand-in for the MAPI wrapper library over a local mail store on disk.
namespace SolvatraRedLib
{
    public enum redDeleteFlags
    {
        dfSoftDelete = 0,
        dfMoveToDeletedItems = 1,
        dfHardDelete = 2
    }
}
