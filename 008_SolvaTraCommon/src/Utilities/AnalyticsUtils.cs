using System;
using System.Reflection;
using SolvaTra.Common.Config;
using SolvaTra.Common.Context;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Logging;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// Usage flags of the add-in. They are logged when first set, and reported only to an analytics
    /// address an administrator sets (MachineSetting.AnalyticsUrl); without one nothing leaves the
    /// machine. Flags handed out for a report that then failed are taken back by RestoreLastState.
    /// </summary>
    public static class AnalyticsUtils
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly object _lock = new object();
        private static AnalyticsState _flags;
        private static AnalyticsState _lastReportedFlags;

        public static void SetFlag(AnalyticsState flag)
        {
            lock (_lock)
            {
                if ((_flags & flag) == flag)
                {
                    return;
                }

                _flags |= flag;
            }

            _log.InfoFormat("Analytics: {0}", flag);
        }

        /// <summary>
        /// The report address with the client id, the version and the flags set since the last report,
        /// or null when no analytics address is set.
        /// </summary>
        public static string GetUrlWithParams()
        {
            string url = ConfigManager.GetSetting(MachineSetting.AnalyticsUrl);
            if (url.IsNullOrEmpty())
            {
                return null;
            }

            AnalyticsState state;
            lock (_lock)
            {
                _lastReportedFlags = _flags;
                _flags = AnalyticsState.None;
                state = _lastReportedFlags | (SolvaTraContext.Context == null ? AnalyticsState.None : SolvaTraContext.Context.AnalyticsState);
            }

            return string.Format("{0}{1}cid={2}&v={3}&state={4}", url, url.Contains("?") ? "&" : "?", GetClientId(), GetVersion(), (int)state);
        }

        public static void RestoreLastState()
        {
            lock (_lock)
            {
                _flags |= _lastReportedFlags;
                _lastReportedFlags = AnalyticsState.None;
            }
        }

        /// <summary>
        /// The id of this installation for the user, made on first use and kept in the settings.
        /// </summary>
        public static string GetClientId()
        {
            lock (_lock)
            {
                string clientId = ConfigManager.GetSetting(SettingName.AnalyticsClientId);
                if (clientId.IsNullOrEmpty())
                {
                    clientId = Guid.NewGuid().ToString("N");
                    ConfigManager.SetSetting(SettingName.AnalyticsClientId, clientId);
                }

                return clientId;
            }
        }

        public static string GetUserAgent()
        {
            return string.Format("SolvaTra/{0} ({1}; Office {2})", GetVersion(), Environment.OSVersion, SolvaTraContext.Context == null ? 0 : SolvaTraContext.Context.OfficeVersion);
        }

        public static string GetReferer()
        {
            return SolvaTraContext.Context == null
                ? "app://addin/"
                : string.Format("app://{0}/{1}", SolvaTraContext.Context.OfficeApplication, SolvaTraContext.Context.OfficeVersion);
        }

        private static Version GetVersion()
        {
            return typeof(AnalyticsUtils).Assembly.GetName().Version;
        }
    }
}
