/*
 * Search scope: the current folder (0) or all folders (1).
 */
namespace SolvaTra.Outlook.Common.Interop
{
    public enum OlSearchScope
    {
        olSearchScopeCurrentFolder,
        olSearchScopeAllFolders
    }
}
