/*
 * Ways of identifying a storage item: subject 0, entry ID 1, message class 2.
 */
namespace SolvaTra.Outlook.Common.Interop
{
    public enum OlStorageIdentifierType
    {
        olIdentifyBySubject,
        olIdentifyByEntryID,
        olIdentifyByMessageClass
    }
}
