// Stand-in for the MAPI wrapper library over a local mail store on disk.
namespace SolvatraRedLib
{
    /// <summary>A search folder. The local store has no search folders, so no object implements it.</summary>
    public interface IRDOSearchFolder : IRDOFolder2
    {
        bool IsRunning { get; }

        bool IsRebuild { get; }

        void Start();
    }
}
