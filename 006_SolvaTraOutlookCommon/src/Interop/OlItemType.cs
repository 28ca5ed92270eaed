/*
 * Item kinds numbered as the mail client numbers them, for COM calls that take an item type.
 */
namespace SolvaTra.Outlook.Common.Interop
{
    public enum OlItemType
    {
        olMailItem = 0,
        olAppointmentItem = 1,
        olContactItem = 2,
        olTaskItem = 3,
        olJournalItem = 4,
        olNoteItem = 5,
        olPostItem = 6,
        olDistributionListItem = 7,
        olMobileItemSMS = 11,
        olMobileItemMMS = 12
    }
}
