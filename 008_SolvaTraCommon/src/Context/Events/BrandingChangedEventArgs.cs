namespace SolvaTra.Common.Context.Events
{
    /// <summary>
    /// The colours and images of the product changed; windows repaint with the new ones.
    /// </summary>
    public class BrandingChangedEventArgs : SolvaTraContextEventArgs
    {
    }
}
