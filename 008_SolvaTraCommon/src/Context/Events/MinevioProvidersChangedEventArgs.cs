namespace SolvaTra.Common.Context.Events
{
    /// <summary>
    /// The service provider accounts have changed (added, removed or reconnected).
    /// </summary>
    public class MinevioProvidersChangedEventArgs : SolvaTraContextEventArgs
    {
    }
}
