using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;

namespace EltaRel.UI.Streams
{
    internal static class StreamsUtils
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly HashSet<int> _blackListTypes = new HashSet<int> {1817418124, -734134279, 25, 1501};

        private static readonly HashSet<string> _blackListVerbs = new HashSet<string>
        {
            "minevio:joined", "minevio:promoted", "minevio:liked", "minevio:bookmarked", "minevio:connected"
        };

        /// <summary>
        /// Returns false for items without a "minevio" object, with a blacklisted objectType, or with
        /// a blacklisted verb, and logs a warning giving the reason. The checks run in that order
        /// and only the first failing reason is logged.
        /// </summary>
        public static bool IsSupported(JsonObject feedItem)
        {
            // The verb is lower-cased so the blacklist match ignores case. The verb is read even
            // when the item is later rejected for another reason, so it can be logged.
            string verb = feedItem.TryGetString("verb").ToLower();
            bool supported = true;
            string log = null;

            if (!feedItem.Dictionary.ContainsKey("minevio"))
            {
                supported = false;
                log = "missing minevio object";
            }

            if (supported)
            {
                var type = feedItem["minevio"].TryGetInteger("objectType");
                if (_blackListTypes.Contains(type))
                {
                    supported = false;
                    log = string.Format("typeid not supported: {0}", type.ToString(CultureInfo.InvariantCulture));
                }
            }

            if (supported && _blackListVerbs.Contains(verb))
            {
                supported = false;
                log = "verb in blacklist";
            }

            if (!supported)
            {
                _log.WarnFormat("Unsupported stream item, verb: {0} [info {1}]", verb, log);
            }

            return supported;
        }
    }
}
