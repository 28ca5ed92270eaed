/*
 * Navigation-pane folder group types, numbered implicitly from 0 to 4.
 */
namespace SolvaTra.Outlook.Common.Interop
{
    public enum OlGroupType
    {
        olCustomFoldersGroup,
        olMyFoldersGroup,
        olPeopleFoldersGroup,
        olOtherFoldersGroup,
        olFavoriteFoldersGroup
    }
}
