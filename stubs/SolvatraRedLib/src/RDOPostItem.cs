// Stand-in for the MAPI wrapper library over a local mail store on disk.
using MimeKit;

namespace SolvatraRedLib
{
    /// <summary>A post: a message whose class is IPM.Post or a subclass of it.</summary>
    public class RDOPostItem : RDOMail
    {
        internal RDOPostItem(RDOSession session, LocalStore store, string folderPath, string filePath, MimeMessage message)
            : base(session, store, folderPath, filePath, message)
        {
        }
    }
}
