/*
 * Enums naming indexed item kinds, indexing start modes, and index, delete or update message
 * requests.
 */
namespace SolvaTra.Outlook.Components.Indexing.Entities
{
    public enum IndexItemType
    {
        Mail = 1,
        Attachment = 2,
        Contact = 3,
        /// <summary>
        /// No member of this enum has the value 4.
        /// </summary>
        Appointment = 5
    }

    public enum IndexingStartType
    {
        Normal = 1,
        Restart = 2,
        DeleteExistingIndexData = 3,
        DeleteExistingIndexDataSpecific = 4
    }

    internal enum IndexMessageRequestType
    {
        Index = 0,
        Delete = 1,
        Update = 2
    }
}
