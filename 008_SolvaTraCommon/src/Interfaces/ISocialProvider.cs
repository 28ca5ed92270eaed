using System;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Objects.Social;

namespace SolvaTra.Common.Interfaces
{
    /// <summary>
    /// A network that knows people's profiles. Every call answers through its callback, which may
    /// run on another thread.
    /// </summary>
    public interface ISocialProvider
    {
        string ProviderName { get; }

        AccountSettings Account { get; }

        ConnectionState ConnectionState { get; }

        bool SupportFeeds { get; }

        TimeSpan MaxContactCacheTime { get; }

        TimeSpan MaxFeedCacheTime { get; }

        void Ping(Action<ConnectionState> callback);

        void GetProfile(SocialProfileId profileId, Action<SocialProfile> callback);

        void GetFeeds(SocialProfileId profileId, Action<SocialFeedsCollection> callback);

        void SearchSocialContact(string searchTerm, IOperationHandle operation, Action<SocialProfile[]> callback);

        /// <summary>
        /// Finds the profile of the contact; the callback gets an empty id (and no profile) when there is none.
        /// </summary>
        void SearchSocialProfile(Contact contact, IOperationHandle operation, Action<SocialProfileId, SocialProfile> callback);
    }
}
