// Stand-in for the collaboration server connections: one provider per service provider account of Accounts.xml, data in <AppDataPath>/Minevio/<id>.json.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;

namespace SolvaTra.Providers.Minevio
{
    public class MinevioProviderManager : IProvidersManager
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private List<MinevioServiceProvider> _providers;

        public MinevioProviderManager()
        {
            _providers = CreateProviders();
            AccountsConfigManager.DetectedAccountAdded += (s, e) => OnAccountsChanged(e.Account);
            AccountsConfigManager.DetectedAccountDeleted += (s, e) => OnAccountsChanged(e.Account);
        }

        public bool IsEmpty
        {
            get { return _providers.Count == 0; }
        }

        public bool HasMultipleAccounts
        {
            get { return _providers.Count > 1; }
        }

        /// <summary>
        /// The connected provider of the account with the lowest priority.
        /// </summary>
        public IMinevioServiceProvider GetDefaultProvider()
        {
            return _providers.FirstOrDefault(p => p.ConnectionState == ConnectionState.ValidSession);
        }

        public IMinevioServiceProvider GetProviderById(string providerId)
        {
            return _providers.FirstOrDefault(p => p.UniqueId == providerId);
        }

        public IMinevioServiceProvider[] GetProviders()
        {
            return GetProviders(false);
        }

        public IMinevioServiceProvider[] GetProviders(bool includeDisconnected)
        {
            return _providers.Where(p => includeDisconnected || p.ConnectionState == ConnectionState.ValidSession).ToArray<IMinevioServiceProvider>();
        }

        /// <summary>
        /// Checks every account again; true when one of them is connected.
        /// </summary>
        public bool VerifyAccountAvailable(IWin32Window owner)
        {
            foreach (var provider in _providers)
            {
                provider.CheckProvider(true);
            }

            return GetDefaultProvider() != null;
        }

        private void OnAccountsChanged(AccountSettings account)
        {
            if (!(account is MinevioAccountSettings))
            {
                return;
            }

            _providers = CreateProviders();
            _log.InfoFormat("Service providers: {0}", string.Join(", ", _providers));
            if (SolvaTraContext.Context != null)
            {
                SolvaTraContext.Context.InvokeAsync(this, new MinevioProvidersChangedEventArgs());
            }
        }

        private static List<MinevioServiceProvider> CreateProviders()
        {
            return AccountsConfigManager.GetAccounts().OfType<MinevioAccountSettings>().Where(a => a.Enabled)
                                        .OrderBy(a => a.Priority)
                                        .Select(a => new MinevioServiceProvider(a))
                                        .ToList();
        }
    }
}
