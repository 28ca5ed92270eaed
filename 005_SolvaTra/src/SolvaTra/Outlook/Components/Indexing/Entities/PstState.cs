/*
 * Indexing states of a PST file; IndexStarted is the default zero value.
 */
namespace SolvaTra.Outlook.Components.Indexing.Entities
{
    public enum PstState
    {
        IndexStarted,
        WaitingUpdates,
        WaitingUpdatesToFinish,
        IndexFinished
    }
}
