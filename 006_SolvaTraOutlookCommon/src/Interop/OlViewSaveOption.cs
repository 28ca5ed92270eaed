namespace SolvaTra.Outlook.Common.Interop
{
    /// <summary>
    /// Scope in which a view is saved, numbered implicitly from 0 to 2.
    /// </summary>
    public enum OlViewSaveOption
    {
        olViewSaveOptionThisFolderEveryone,
        olViewSaveOptionThisFolderOnlyMe,
        olViewSaveOptionAllFoldersOfType
    }
}
