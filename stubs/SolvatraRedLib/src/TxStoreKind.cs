// Stand-in for the MAPI wrapper library over a local mail store on disk.
namespace SolvatraRedLib
{
    public enum TxStoreKind
    {
        skUnknown = 0,
        skPstAnsi = 1,
        skPstUnicode = 2,
        skPrimaryExchangeMailbox = 3,
        skDelegateExchangeMailbox = 4,
        skPublicFolders = 5
    }
}
