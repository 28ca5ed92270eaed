// Stand-in for the social network services (Twitter, Facebook, LinkedIn, Producteev): the network
// is a local file <AppDataPath>/Networks/<Name>.xml instead of a web service:
// <Network><Profile id="..." name="..." email="..." title="..." company="..." phone="..." avatar="..." url="profile page">
//   <Post id="..." time="2020-01-01T10:00:00Z">text</Post></Profile></Network>
// The network is reachable (Connected) while its file exists.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Objects.Social;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Providers
{
    public abstract class LocalSocialProvider : ISocialProvider
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly bool _isPublic;
        private ConnectionState _connectionState;

        protected LocalSocialProvider(string providerName, AccountSettings account, bool isPublic)
        {
            ProviderName = providerName;
            Account = account;
            _isPublic = isPublic;
            _connectionState = File.Exists(NetworkPath) ? ConnectionState.Connected : ConnectionState.Disconnected;
        }

        public string ProviderName { get; private set; }

        public AccountSettings Account { get; private set; }

        public ConnectionState ConnectionState
        {
            get { return _connectionState; }
        }

        public virtual bool SupportFeeds
        {
            get { return true; }
        }

        public TimeSpan MaxContactCacheTime
        {
            get { return TimeSpan.FromHours(24); }
        }

        public TimeSpan MaxFeedCacheTime
        {
            get { return TimeSpan.FromMinutes(15); }
        }

        public string NetworkPath
        {
            get { return Path.Combine(CommonUtils.AppDataPath, "Networks", ProviderName + ".xml"); }
        }

        public void Ping(Action<ConnectionState> callback)
        {
            Run(() =>
            {
                _connectionState = File.Exists(NetworkPath) ? ConnectionState.Connected : ConnectionState.Disconnected;
                callback(_connectionState);
            });
        }

        public void GetProfile(SocialProfileId profileId, Action<SocialProfile> callback)
        {
            Run(() => callback(ReadProfiles(profileId.ConnectionSource).FirstOrDefault(p => p.Id.Equals(profileId))));
        }

        public void GetFeeds(SocialProfileId profileId, Action<SocialFeedsCollection> callback)
        {
            Run(() =>
            {
                var profile = ReadNetwork().FirstOrDefault(e => (string)e.Attribute("id") == profileId.UserId);
                var posts = profile == null
                    ? new SocialFeedItem[0]
                    : profile.Elements("Post").Select(p => new SocialFeedItem((string)p.Attribute("id"), p.Value, ((DateTime)p.Attribute("time")).ToUniversalTime())).ToArray();
                callback(new SocialFeedsCollection(profileId, posts));
            });
        }

        public void SearchSocialContact(string searchTerm, IOperationHandle operation, Action<SocialProfile[]> callback)
        {
            Run(() =>
            {
                var found = ReadProfiles(SocialConnectionSource.YourChoice).Where(p => p.DisplayName != null && p.DisplayName.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0).ToArray();
                if (operation == null || !operation.IsCanceled)
                {
                    callback(found.Length == 0 ? null : found);
                }
            });
        }

        public void SearchSocialProfile(Contact contact, IOperationHandle operation, Action<SocialProfileId, SocialProfile> callback)
        {
            Run(() =>
            {
                var element = ReadNetwork().FirstOrDefault(e => string.Equals((string)e.Attribute("email"), contact.Email, StringComparison.OrdinalIgnoreCase));
                if (operation != null && operation.IsCanceled)
                {
                    return;
                }

                if (element == null)
                {
                    callback(SocialProfileId.GetEmpty(ProviderName, SocialConnectionSource.NotExisting, contact.Email), null);
                }
                else
                {
                    var profile = ToProfile(element, SocialConnectionSource.LinkedInEmailAddressSearch);
                    callback(profile.Id, profile);
                }
            });
        }

        private IEnumerable<SocialProfile> ReadProfiles(SocialConnectionSource source)
        {
            return ReadNetwork().Select(e => ToProfile(e, source)).ToList();
        }

        private List<XElement> ReadNetwork()
        {
            if (!File.Exists(NetworkPath))
            {
                _connectionState = ConnectionState.Disconnected;
                return new List<XElement>();
            }

            return XDocument.Load(NetworkPath).Root.Elements("Profile").ToList();
        }

        /// <summary>
        /// source: how the profile was found (by e-mail, picked by the user from a search by name).
        /// </summary>
        private SocialProfile ToProfile(XElement element, SocialConnectionSource source)
        {
            var id = new SocialProfileId(ProviderName, (string)element.Attribute("id"), _isPublic, source, (string)element.Attribute("email"));
            var profile = new SocialProfile(id, (string)element.Attribute("name"))
            {
                Title = (string)element.Attribute("title"),
                Company = (string)element.Attribute("company"),
                PhoneNumber = (string)element.Attribute("phone")
            };
            string url = (string)element.Attribute("url");
            if (!string.IsNullOrEmpty(url))
            {
                profile.ProfileUri = new Uri(url);
            }

            string avatar = (string)element.Attribute("avatar");
            if (!string.IsNullOrEmpty(avatar))
            {
                profile.AvatarUri = new Uri(avatar);
            }

            var positions = element.Elements("Position").Select(p => new WorkDetails((string)p.Attribute("company"), (string)p.Attribute("title"), (string)p.Attribute("period"))).ToArray();
            profile.Experience = positions.Length > 0 ? positions : null;

            var latest = element.Elements("Post").OrderByDescending(p => (DateTime)p.Attribute("time")).FirstOrDefault();
            if (latest != null)
            {
                profile.Status = new SocialStatus(id, latest.Value, ((DateTime)latest.Attribute("time")).ToUniversalTime());
            }

            return profile;
        }

        private void Run(Action action)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    _log.ErrorFormatEx("{0} request failed", e, ProviderName);
                }
            });
        }
    }
}
