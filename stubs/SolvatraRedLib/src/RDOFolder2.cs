// Stand-in for the MAPI wrapper library over a local mail store on disk.
namespace SolvatraRedLib
{
    /// <summary>The folder object this library hands out (every folder is an RDOFolder2).</summary>
    public class RDOFolder2 : RDOFolder, IRDOFolder2
    {
        internal RDOFolder2(RDOSession session, LocalStore store, string directoryPath)
            : base(session, store, directoryPath)
        {
        }
    }
}
