/*
 * Folder display modes for an explorer, numbered implicitly from 0 to 2.
 */
namespace SolvaTra.Outlook.Common.Interop
{
    public enum OlFolderDisplayMode
    {
        olFolderDisplayNormal,
        olFolderDisplayFolderOnly,
        olFolderDisplayNoNavigation
    }
}
