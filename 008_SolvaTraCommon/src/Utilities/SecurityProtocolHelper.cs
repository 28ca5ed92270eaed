using System.Net;
using SolvaTra.Common.Logging;

namespace SolvaTra.Common.Utilities
{
    public static class SecurityProtocolHelper
    {
        /// <summary>
        /// Lets web requests of the process use TLS 1.2 and 1.1 besides what is already allowed.
        /// </summary>
        public static void SetSecurityProtocolFlags(ILog log)
        {
            var wanted = ServicePointManager.SecurityProtocol | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11;
            if (ServicePointManager.SecurityProtocol != wanted)
            {
                log.DebugFormat("Security protocols [{0}] -> [{1}]", ServicePointManager.SecurityProtocol, wanted);
                ServicePointManager.SecurityProtocol = wanted;
            }
        }
    }
}
