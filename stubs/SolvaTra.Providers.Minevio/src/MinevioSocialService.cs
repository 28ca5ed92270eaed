// Stand-in for the collaboration server's people directory as a social network: the "people" and "statuses" of the local data file.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Objects.Social;

namespace SolvaTra.Providers.Minevio
{
    internal sealed class MinevioSocialService : ISocialProvider
    {
        private readonly MinevioStore _store;
        private readonly MinevioServiceProvider _provider;

        public MinevioSocialService(MinevioStore store, MinevioServiceProvider provider)
        {
            _store = store;
            _provider = provider;
        }

        public string ProviderName
        {
            get { return _provider.UniqueId; }
        }

        public AccountSettings Account
        {
            get { return _provider.Account; }
        }

        public ConnectionState ConnectionState
        {
            get { return _provider.ConnectionState; }
        }

        public bool SupportFeeds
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

        public void Ping(Action<ConnectionState> callback)
        {
            _provider.Ping(callback);
        }

        public void GetProfile(SocialProfileId profileId, Action<SocialProfile> callback)
        {
            MinevioStore.Run(null, () => _store.Read(data => MinevioStore.List(data, "people").OfType<JObject>()
                                                                        .Where(p => ((long)p["id"]).ToString() == profileId.UserId)
                                                                        .Select(p => ToProfile(data, p, profileId.ConnectionSource)).FirstOrDefault()), (p, e) => callback(p));
        }

        public void GetFeeds(SocialProfileId profileId, Action<SocialFeedsCollection> callback)
        {
            MinevioStore.Run(null, () => _store.Read(data => new SocialFeedsCollection(profileId, Statuses(data, long.Parse(profileId.UserId))
                                                                                          .Select(s => new SocialFeedItem(((long)s["id"]).ToString(), (string)s["html"], ((DateTime)s["created"]).ToUniversalTime()))
                                                                                          .ToArray())), (f, e) => callback(f));
        }

        public void SearchSocialContact(string searchTerm, IOperationHandle operation, Action<SocialProfile[]> callback)
        {
            MinevioStore.Run(operation, () => _store.Read(data => MinevioStore.List(data, "people").OfType<JObject>()
                                                                             .Where(p => ((string)p["name"] ?? string.Empty).IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0)
                                                                             .Select(p => ToProfile(data, p, SocialConnectionSource.YourChoice)).ToArray()), (found, e) => callback(found == null || found.Length == 0 ? null : found));
        }

        public void SearchSocialProfile(Contact contact, IOperationHandle operation, Action<SocialProfileId, SocialProfile> callback)
        {
            MinevioStore.Run(operation, () => _store.Read(data => MinevioStore.List(data, "people").OfType<JObject>()
                                                                             .Where(p => string.Equals((string)p["email"], contact.Email, StringComparison.OrdinalIgnoreCase))
                                                                             .Select(p => ToProfile(data, p, SocialConnectionSource.LinkedInEmailAddressSearch)).FirstOrDefault()),
                             (profile, e) =>
                             {
                                 if (e != null)
                                 {
                                     return;
                                 }

                                 callback(profile == null ? SocialProfileId.GetEmpty(ProviderName, SocialConnectionSource.NotExisting, contact.Email) : profile.Id, profile);
                             });
        }

        /// <summary>
        /// source: how the profile was found (by e-mail, picked by the user from a search by name).
        /// </summary>
        private SocialProfile ToProfile(JObject data, JObject person, SocialConnectionSource source)
        {
            var id = new SocialProfileId(ProviderName, ((long)person["id"]).ToString(), false, source, (string)person["email"]);
            var profile = new SocialProfile(id, (string)person["name"])
            {
                Title = (string)person["title"],
                Company = (string)person["company"],
                PhoneNumber = (string)person["phone"],
                ProfileUri = new Uri(MinevioJson.Url(data, "people", (long)person["id"]))
            };
            var latest = Statuses(data, (long)person["id"]).FirstOrDefault();
            if (latest != null)
            {
                profile.Status = new SocialStatus(id, (string)latest["html"], ((DateTime)latest["created"]).ToUniversalTime());
            }

            return profile;
        }

        private static JObject[] Statuses(JObject data, long personId)
        {
            return MinevioStore.List(data, "statuses").OfType<JObject>().Where(s => (long?)s["author"] == personId)
                               .OrderByDescending(s => (DateTime)s["created"]).ToArray();
        }
    }
}
