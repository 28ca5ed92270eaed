// Stand-in for the MAPI wrapper library over a local mail store on disk.
namespace SolvatraRedLib
{
    public interface IRDOExchangeMailboxStore : IRDOStore
    {
        bool IsCached { get; }

        string OstPath { get; }

        string ServerDN { get; }
    }
}
