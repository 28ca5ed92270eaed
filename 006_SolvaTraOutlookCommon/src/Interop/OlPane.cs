/*
 * Explorer panes, using explicit values 1 to 5 with no zero member.
 */
namespace SolvaTra.Outlook.Common.Interop
{
    public enum OlPane
    {
        olFolderList = 2,
        olNavigationPane = 4,
        olOutlookBar = 1,
        olPreview = 3,
        olToDoBar = 5
    }
}
