using System.Windows.Forms;

namespace SolvaTra.Common.Interfaces
{
    /// <summary>
    /// The service providers the add-in is signed in to.
    /// </summary>
    public interface IProvidersManager
    {
        IMinevioServiceProvider GetDefaultProvider();

        IMinevioServiceProvider GetProviderById(string providerId);

        /// <summary>
        /// The connected providers.
        /// </summary>
        IMinevioServiceProvider[] GetProviders();

        IMinevioServiceProvider[] GetProviders(bool includeDisconnected);

        /// <summary>
        /// True when no service provider account is set up.
        /// </summary>
        bool IsEmpty { get; }

        bool HasMultipleAccounts { get; }

        /// <summary>
        /// Checks every account again; true when one of them is connected.
        /// </summary>
        bool VerifyAccountAvailable(IWin32Window owner);
    }
}
