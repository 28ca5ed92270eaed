/*
 * Navigation module kinds, numbered implicitly from 0 (mail) to olModuleShortcuts = 7.
 */
namespace SolvaTra.Outlook.Common.Interop
{
    public enum OlNavigationModuleType
    {
        olModuleMail,
        olModuleCalendar,
        olModuleContacts,
        olModuleTasks,
        olModuleJournal,
        olModuleNotes,
        olModuleFolderList,
        olModuleShortcuts
    }
}
