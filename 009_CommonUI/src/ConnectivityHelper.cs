/*
 * Guards actions that need a server account. CheckDefaultProvider finds the default provider
 * through the shared context and hands it to CheckProvider, which asks the provider itself and
 * turns exceptions into a false result. The default-provider path always shows errors, so a caller
 * only has to stop when false comes back.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using SolvaTra.Common.Context;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;

namespace CommonUI
{
    /// <summary>
    /// Checks that a service provider answers before work that needs it, telling the user when it does not.
    /// </summary>
    public static class ConnectivityHelper
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static bool CheckDefaultProvider()
        {
            return CheckDefaultProvider(null);
        }

        public static bool CheckDefaultProvider(IWin32Window owner)
        {
            var manager = SolvaTraContext.Context != null ? SolvaTraContext.Context.ProvidersManager : null;
            var provider = manager != null ? manager.GetDefaultProvider() : null;
            // A missing context, manager or default provider all land here with the no-account
            // warning.
            if (provider == null)
            {
                _log.Warn("No default service provider");
                MessageBox.ShowWarningOk("No account is set up. Please add an account first.");
                return false;
            }
            return CheckProvider(provider, true, owner);
        }

        /// <summary>
        /// Whether the provider answers; with showErrors the user is told when it does not.
        /// </summary>
        public static bool CheckProvider(IMinevioServiceProvider provider, bool showErrors, IWin32Window owner)
        {
            if (provider == null)
            {
                return false;
            }
            bool available;
            try
            {
                // The provider's own check also receives showErrors.
                available = provider.CheckProvider(showErrors);
            }
            catch (Exception ex)
            {
                _log.Error("Provider check failed " + provider.UniqueId, ex);
                available = false;
            }
            if (!available && showErrors)
            {
                // The provider is named by DisplayName, or by UniqueId when it has none.
                MessageBox.ShowErrorOk("Cannot connect to {0}. Please check the connection and try again.", provider.DisplayName ?? provider.UniqueId);
            }
            return available;
        }
    }
}
