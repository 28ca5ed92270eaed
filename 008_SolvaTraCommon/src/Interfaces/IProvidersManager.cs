using System.Collections.Generic;

namespace SolvaTra.Common.Interfaces
{
    /// <summary>
    /// The service providers the add-in is signed in to.
    /// </summary>
    public interface IProvidersManager
    {
        IMinevioServiceProvider GetDefaultProvider();

        IMinevioServiceProvider GetProviderById(string providerId);

        IEnumerable<IMinevioServiceProvider> GetProviders(bool includeDisconnected);
    }
}
