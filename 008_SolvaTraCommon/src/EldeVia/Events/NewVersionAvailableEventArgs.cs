/*
 * Event data that carries the downloaded installer's details to NewVersionAvailable handlers.
 * GetArgsString renders them as version, then path, each in square brackets.
 */
using Solvatra.Common.EldeVia.Objects;
using SolvaTra.Common.Context;

namespace Solvatra.Common.EldeVia.Events
{
    public class NewVersionAvailableEventArgs : SolvaTraContextEventArgs
    {
        public NewVersionAvailableEventArgs(InstallerDetails installerDetails)
        {
            InstallerDetails = installerDetails;
        }

        public InstallerDetails InstallerDetails { get; private set; }

        protected override string GetArgsString()
        {
            return string.Format("[{0}] [{1}]", InstallerDetails.Version, InstallerDetails.Path);
        }
    }
}
