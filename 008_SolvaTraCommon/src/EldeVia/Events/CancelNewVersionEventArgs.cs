using SolvaTra.Common.Context;

namespace Solvatra.Common.EldeVia.Events
{
    /// <summary>
    /// The version announced earlier is no longer offered by the update source.
    /// </summary>
    public class CancelNewVersionEventArgs : SolvaTraContextEventArgs
    {
    }
}
