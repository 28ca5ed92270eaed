// Stand-in for one collaboration server account: its server info and services over <AppDataPath>/Minevio/<account id>.json.
using System;
using System.Reflection;
using Newtonsoft.Json.Linq;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;
using SolvaTra.Providers.Minevio.Services;

namespace SolvaTra.Providers.Minevio
{
    public class MinevioServiceProvider : IMinevioServiceProvider
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly MinevioStore _store;
        private SbsServerInfo _serverInfo;
        private string _displayName;
        private string _accountName;
        private ConnectionState _connectionState = ConnectionState.NotConnected;

        public MinevioServiceProvider(MinevioAccountSettings account)
        {
            Account = account;
            UniqueId = account.UniqueId;
            _store = new MinevioStore(UniqueId);
            ContentService = new ContentService(_store, () => ServiceVersion);
            FileService = new FileService(_store, UniqueId);
            StreamsService = new StreamsService(_store);
            PlaceService = new PlaceService(_store);
            SearchService = new SearchService(_store, UniqueId);
            UserService = new UserService(_store);
            SocialService = new MinevioSocialService(_store, this);
            CheckProvider(false);
        }

        public MinevioAccountSettings Account { get; private set; }

        public string UniqueId { get; private set; }

        public string ProviderName
        {
            get { return "Minevio"; }
        }

        public string DisplayName
        {
            get { return _displayName ?? UniqueId; }
        }

        public string AccountName
        {
            get { return _accountName; }
        }

        public string InstanceName
        {
            get { return _serverInfo == null ? UniqueId : _serverInfo.InstanceName; }
        }

        public Uri ServerUri
        {
            get { return _serverInfo == null || _serverInfo.BaseUrl == null ? null : new Uri(_serverInfo.BaseUrl); }
        }

        public Version ServiceVersion
        {
            get { return _serverInfo == null ? null : _serverInfo.ServiceVersion; }
        }

        public ConnectionState ConnectionState
        {
            get { return _connectionState; }
        }

        public bool IsSupportsMinevioIdInPlace
        {
            get { return ServiceVersion != null && ServiceVersion >= new Version(6, 0); }
        }

        public SbsServerInfo SbsServerInfo
        {
            get { return _serverInfo; }
        }

        public IContentService ContentService { get; private set; }

        public IFileService FileService { get; private set; }

        public IStreamsService StreamsService { get; private set; }

        public IPlaceService PlaceService { get; private set; }

        public ISearchService SearchService { get; private set; }

        public IUserService UserService { get; private set; }

        public ISocialProvider SocialService { get; private set; }

        public bool CheckProvider(bool showErrors)
        {
            try
            {
                _store.Read(data =>
                {
                    var server = (JObject)data["server"] ?? new JObject();
                    _displayName = (string)server["displayName"];
                    var me = MinevioStore.Find(data, "people", MinevioJson.Me(data));
                    _accountName = (string)me["userName"];
                    _serverInfo = new SbsServerInfo
                    {
                        InstanceName = _displayName,
                        BaseUrl = (string)server["url"],
                        ServiceVersion = ParseVersion(server["version"]),
                        CoreApiVersion = ParseVersion(server["coreApiVersion"]) ?? new Version(3, 0),
                        ExtendedApisVersion = ParseVersion(server["extendedApisVersion"]) ?? new Version(2, 5),
                        ExtendedApisPath = (string)server["extendedApisPath"],
                        PostAttachmentLimit = (int?)server["postAttachmentLimit"] ?? 10,
                        MaxFileSize = (long?)server["maxFileSize"] ?? 50L * 1024 * 1024,
                        CanInsertImageInComment = (bool?)server["canInsertImageInComment"] ?? true,
                        ReportIssueMailAddress = (string)server["reportIssueMailAddress"],
                        DisableCCInReportIssue = (bool?)server["disableCCInReportIssue"] ?? false,
                        QuestionByDefault = (bool?)server["questionByDefault"] ?? false,
                        DisableUserContainerDiscussions = (bool?)server["disableUserContainerDiscussions"] ?? false,
                        NotificationEmailPrefix = (string)server["notificationEmailPrefix"] ?? "notifications",
                        EmailServerAddress = (string)server["emailServerAddress"],
                        HelpUrl = (string)server["helpUrl"],
                        LoginType = (string)server["loginType"] ?? "Form",
                        ForceSecure = (bool?)server["forceSecure"] ?? false,
                        DisableSsoKeepAlive = (bool?)server["disableSsoKeepAlive"] ?? false,
                        BrandingData = (string)server["branding"]
                    };
                    return true;
                });
                _connectionState = ConnectionState.ValidSession;
                return true;
            }
            catch (Exception e)
            {
                _connectionState = _store.Exists ? ConnectionState.NeedsAttention : ConnectionState.NotConnected;
                if (showErrors)
                {
                    _log.ErrorFormatEx("Service provider [{0}] is not available ({1})", e, UniqueId, _store.DataPath);
                }

                return false;
            }
        }

        public void Ping(Action<ConnectionState> callback)
        {
            MinevioStore.Run(null, () => CheckProvider(false), (ok, e) => callback(_connectionState));
        }

        public string GetNotificationEmailPrefix()
        {
            return _serverInfo == null ? "notifications" : _serverInfo.NotificationEmailPrefix;
        }

        public override string ToString()
        {
            return string.Format("{0} [{1}]", DisplayName, UniqueId);
        }

        private static Version ParseVersion(JToken token)
        {
            Version version;
            return token != null && Version.TryParse((string)token, out version) ? version : null;
        }
    }
}
