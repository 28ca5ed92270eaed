/*
 * Describes one request to index a message in a PST scope: the constructor overload chosen fixes
 * the request type, and only the update overload records the entry id the item had before.
 */
using SolvaTra.Common.Utilities;

namespace SolvaTra.Outlook.Components.Indexing.Entities
{
internal sealed class IndexMessageRequest
{
    // Properties
    public IndexMessageRequestType Type { get; private set; }

    public string PstScope { get; private set; }

    public string NewEntryId { get; private set; }

    public string OldEntryId { get; private set; }

    // Constructors
    public IndexMessageRequest(string pstScope, string newEntryId)
    {
        ArgChecker.AssertArgNotNullOrEmpty(pstScope, "pstScope");
        ArgChecker.AssertArgNotNullOrEmpty(newEntryId, "newEntryId");

        // This overload always yields an Index request, with OldEntryId left null.
        Type = IndexMessageRequestType.Index;
        PstScope = pstScope;
        NewEntryId = newEntryId;
    }

    public IndexMessageRequest(string pstScope, string newEntryId, string oldEntryOd)
    {
        // oldEntryOd is not passed to ArgChecker, so OldEntryId may be null or empty.
        ArgChecker.AssertArgNotNullOrEmpty(pstScope, "pstScope");
        ArgChecker.AssertArgNotNullOrEmpty(newEntryId, "newEntryId");

        Type = IndexMessageRequestType.Update;
        PstScope = pstScope;
        NewEntryId = newEntryId;
        OldEntryId = oldEntryOd;
    }

    public IndexMessageRequest(IndexMessageRequestType type, string pstScope, string entryId)
    {
        ArgChecker.AssertArgNotNullOrEmpty(pstScope, "pstScope");
        ArgChecker.AssertArgNotNullOrEmpty(entryId, "entryId");

        // Any type is accepted here, including Update, but OldEntryId stays null; the entry id
        // lands in NewEntryId.
        Type = type;
        PstScope = pstScope;
        NewEntryId = entryId;
    }

    // Methods
    public override string ToString()
    {
        return string.Format("Type: {0}, PstScope: {1}, EntryId: {2}", Type, PstScope, NewEntryId);
    }
}
}
