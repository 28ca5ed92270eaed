/*
 * Item-count display choices for folders, numbered from 0 to 2.
 */
namespace SolvaTra.Outlook.Common.Interop
{
    public enum OlShowItemCount
    {
        olNoItemCount,
        olShowUnreadItemCount,
        olShowTotalItemCount
    }
}
