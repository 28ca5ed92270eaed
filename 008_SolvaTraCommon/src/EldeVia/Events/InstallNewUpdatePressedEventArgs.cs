using SolvaTra.Common.Context;

namespace Solvatra.Common.EldeVia.Events
{
    /// <summary>
    /// The user asked to install the pending update now.
    /// </summary>
    public class InstallNewUpdatePressedEventArgs : SolvaTraContextEventArgs
    {
    }
}
