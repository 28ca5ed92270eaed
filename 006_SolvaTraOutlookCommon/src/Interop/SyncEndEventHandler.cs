/*
 * Parameterless handler signature for the end of a synchronization.
 */
namespace SolvaTra.Outlook.Common.Interop
{
    public delegate void SyncEndEventHandler();
}
