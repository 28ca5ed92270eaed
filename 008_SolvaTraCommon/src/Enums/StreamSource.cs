/*
 * Stream origins. Activity is another name for Inbox, so both are 0.
 */
namespace SolvaTra.Common.Enums
{
    public enum StreamSource
    {
        Inbox,
        Activity = Inbox,
        Custom
    }
}
