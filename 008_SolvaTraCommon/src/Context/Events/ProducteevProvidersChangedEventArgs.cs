namespace SolvaTra.Common.Context.Events
{
    /// <summary>
    /// The task service networks the user belongs to have changed.
    /// </summary>
    public class ProducteevProvidersChangedEventArgs : SolvaTraContextEventArgs
    {
    }
}
