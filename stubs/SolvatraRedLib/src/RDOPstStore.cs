// Stand-in for the MAPI wrapper library over a local mail store on disk.
namespace SolvatraRedLib
{
    /// <summary>A personal-folders store (Kind=PstUnicode, the default, or PstAnsi): its file is the store's settings file.</summary>
    public class RDOPstStore : RDOStore
    {
        internal RDOPstStore(RDOSession session, LocalStore store)
            : base(session, store)
        {
        }

        public string PstPath
        {
            get { return LocalStore.SettingsPath; }
        }
    }
}
