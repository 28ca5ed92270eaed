/*
 * Special search folders: all tasks 0, reminders 1.
 */
namespace SolvaTra.Outlook.Common.Interop
{
    public enum OlSpecialFolders
    {
        olSpecialFolderAllTasks,
        olSpecialFolderReminders
    }
}
