// Stand-in for the MAPI wrapper library over a local mail store on disk.
namespace SolvatraRedLib
{
    public interface IRDOFolder2 : IRDOFolder
    {
        string FolderPath { get; }

        void EmptyFolder(object flags = null);
    }
}
