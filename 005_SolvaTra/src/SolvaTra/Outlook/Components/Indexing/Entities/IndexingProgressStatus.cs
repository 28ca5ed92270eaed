/*
 * Stages an indexing run reports; CollectingData is the default zero value.
 */
namespace SolvaTra.Outlook.Components.Indexing.Entities
{
    public enum IndexingProgressStatus
    {
        CollectingData,
        Indexing,
        Finished,
        Restart
    }
}
