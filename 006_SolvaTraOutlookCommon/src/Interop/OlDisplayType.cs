/*
 * Display types of recipients. The implicit members continue from olDistList = 1, so olForum = 2
 * and olRemoteUser = 6.
 */
namespace SolvaTra.Outlook.Common.Interop
{
    public enum OlDisplayType
    {
        olUser = 0,
        olDistList = 1,
        olForum,
        olAgent,
        olOrganization,
        olPrivateDistList,
        olRemoteUser
    }
}
