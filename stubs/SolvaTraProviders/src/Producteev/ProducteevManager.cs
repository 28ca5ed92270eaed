// Stand-in for the Producteev service connection: the account exists while the local network file does.
using System.IO;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Interfaces;

namespace SolvaTra.Providers.Producteev
{
    public sealed class ProducteevManager
    {
        private readonly ProducteevSocialProvider _socialProvider = new ProducteevSocialProvider();

        public ISocialProvider SocialProvider
        {
            get { return _socialProvider; }
        }

        public bool HasAccount
        {
            get { return File.Exists(_socialProvider.NetworkPath); }
        }

        public ConnectionState ConnectionState
        {
            get { return _socialProvider.ConnectionState; }
        }
    }
}
