// Stand-in for the MAPI wrapper library over a local mail store on disk.
namespace SolvatraRedLib
{
    public interface IRDOSession
    {
        string ProfileName { get; }

        bool LoggedOn { get; }

        string OutlookVersion { get; }

        string Version { get; }

        RDOStores Stores { get; }

        rdoExchangeConnectionMode ExchangeConnectionMode { get; }

        string ExchangeMailboxServerName { get; }

        string ExchangeMailboxServerVersion { get; }

        void Logon(object profileName = null, object password = null, object showDialog = null,
            object newSession = null, object parentWindowHandle = null, object noMail = null);

        void Logoff();

        RDOMail GetMessageFromID(string entryIdItem, object entryIdStore = null, object flags = null);

        RDOFolder GetFolderFromID(string entryIdFolder, object entryIdStore = null, object flags = null);

        RDOFolder GetDefaultFolder(rdoDefaultFolders folderType);

        object GetRDOObjectFromOutlookObject(object outlookObject);
    }
}
