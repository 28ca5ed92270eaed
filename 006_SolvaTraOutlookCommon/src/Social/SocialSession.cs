/*
 * Gathers the social profiles, feeds and avatars of one contact and pushes them into a
 * SocialBarDataContext. SocialStorageHandler serves as the local store, and each ISocialProvider
 * does the remote lookups. RunSession first shows what storage already holds, then asks providers
 * to refresh stale cached data, then starts contact searches for providers without a usable link.
 * Provider callbacks write results to storage before checking the _terminated flag, so data
 * arriving after Dispose is still stored but no longer shown. LinkProfile and ContactSearchEnded
 * lock _syncRoot because both relink profiles and may replace _entityId when two entities are
 * merged.
 */
namespace SolvaTra.Outlook.Common.Social
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SolvaTra.Common.Cache;
    using SolvaTra.Common.Config.Account;
    using SolvaTra.Common.Context;
    using SolvaTra.Common.Enums;
    using SolvaTra.Common.Interfaces;
    using SolvaTra.Common.Logging;
    using SolvaTra.Common.Objects;
    using SolvaTra.Common.Objects.Social;
    using SolvaTra.Outlook.Common.Social.Storage;

    /// <summary>
    /// Caught around LinkProfileToEntity calls; EntityId is the other entity that already holds the
    /// profile, which callers use to unlink it from that entity or merge into it.
    /// </summary>
    public class SocialProfileAlreadyLinked : Exception
    {
        public SocialProfileAlreadyLinked(SocialProfileId profileId, long entityId)
            : base("The social profile is already linked to another social entity")
        {
            this.EntityId = entityId;
            this.ProfileId = profileId;
        }

        public SocialProfileId ProfileId { get; private set; }

        public long EntityId { get; private set; }
    }

    /// <summary>
    /// One instance serves one contact, and RunSession must run before LinkProfile, because it
    /// fills _entityId and _providers, which LinkProfile relies on.
    /// </summary>
    internal sealed class SocialSession : IDisposable
    {
        private static readonly ILog Logger;

        /// <summary>
        /// Age after which an empty profile id with an unlisted connection source counts as stale,
        /// so IsProviderValidForSearch allows another search.
        /// </summary>
        private static readonly TimeSpan ProfileExpirationTime;

        private readonly SocialBarDataContext _dataContext;

        private readonly SocialStorageHandler _storage;

        private readonly Contact _contact;

        /// <summary>
        /// When false, feeds are neither read from storage nor requested from providers.
        /// </summary>
        private readonly bool _feedsRequired;

        /// <summary>
        /// Serializes LinkProfile and ContactSearchEnded, the two paths that relink profiles and
        /// may swap _entityId after a merge.
        /// </summary>
        private readonly object _syncRoot;

        private readonly DiskImageCache _imageCache;
        
        /// <summary>
        /// Set by Dispose; checked between steps and in callbacks so late results are dropped
        /// instead of reaching the data context.
        /// </summary>
        private bool _terminated;

        /// <summary>
        /// Keyed by ProviderName; ContactSearchEnded indexes it by a profile's ProviderId, so the
        /// two must match.
        /// </summary>
        private Dictionary<string, ISocialProvider> _providers;

        /// <summary>
        /// Storage entity the contact maps to; replaced by the other entity's id after
        /// CombineEntities.
        /// </summary>
        private long _entityId;

        static SocialSession()
        {
            Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            ProfileExpirationTime = TimeSpan.FromHours(1);
        }

        public SocialSession(SocialBarDataContext dataContext, SocialStorageHandler storage, Contact contact, bool feedsRequired)
        {
            _syncRoot = new object();
            _dataContext = dataContext;
            _storage = storage;
            _contact = contact;
            _feedsRequired = feedsRequired;
            // Cache owned by this session and disposed with it.
            _imageCache = SolvaTraContext.Context.ImageCacheManager.GetCache();
        }

        /// <summary>
        /// Pending provider and download callbacks may still run after this; each of them checks
        /// _terminated before touching the data context.
        /// </summary>
        public void Dispose()
        {
            // set termination flag
            _terminated = true;

            _imageCache.Dispose();
        }

        public void RunSession(IEnumerable<ISocialProvider> providers)
        {
            if (_terminated)
            {
                throw new ObjectDisposedException("The session was already terminated.");
            }

            // get entity id for the session...
            _entityId = _storage.GetEntityId(_contact, true); // PERFORMANCE HIT!

            // ToDictionary throws ArgumentException if two providers share a ProviderName.
            _providers = providers.ToDictionary(provider => provider.ProviderName, provider => provider);

            // Every provider starts as still searching; NotifyFinishedSearch and
            // ContactSearchEnded later flip each one to finished.
            _dataContext.SetProviderSearchingState(false, _providers.Keys.ToArray());

            // Stored data is shown first, then stale entries are refreshed remotely, then unlinked
            // providers are searched; each step reads the links the previous ones rely on.
            this.GetMissingProfiles();
            RunSessionInternal();
            this.NotifyFinishedSearch();
        }

        /// <summary>
        /// The provider comes from the global SocialManager, not _providers, so this works for any
        /// registered provider, even before RunSession. An unknown id yields callback(null), while
        /// a finished search goes through SearchEnded, which skips the callback entirely once
        /// terminated.
        /// </summary>
        public void SearchProfiles(string providerId, string searchTerm, IOperationHandle operation, Action<SocialProfile[]> callback)
        {
            ISocialProvider provider = OutlookContext.Context.SocialManager.GetProvider(providerId);
            if (provider != null)
            {
                Logger.InfoFormat("Searching profiles for '{0}' in {1}", searchTerm, providerId);
                provider.SearchSocialContact(
                    searchTerm,
                    operation,
                    profiles =>
                    {
                        if (profiles != null)
                        {
                            Logger.InfoFormat("Got {0} profiles returned from the server and parsed.", profiles.Length);
                        }
                        else
                        {
                            Logger.InfoFormat("No results found in {0}", providerId);
                        }

                        // Runs on whatever thread the provider uses to report its results.
                        this.SearchEnded(profiles, callback);
                    });
            }
            else
            {
                Logger.WarnFormat("Search was called with a non-existing provider id: {0}", providerId);

                callback(null);
            }
        }

        /// <summary>
        /// Links a chosen profile to this entity and shows it; on conflict the resolution decides
        /// whether to steal the link, merge the two entities, or report the other entity's profiles
        /// and rethrow. The lock is held throughout, including while remote requests are started.
        /// </summary>
        public void LinkProfile(SocialProfileId profileId, LinkProfileConflictResolution resolution)
        {
            lock (_syncRoot)
            {
                try
                {
                    _storage.LinkProfileToEntity(_entityId, profileId); // PERFORMANCE HIT!

                    this.InvokeProfileInternal(profileId);
                    this.GetProfilesInternal(profileId);
                }
                catch (SocialProfileAlreadyLinked ex)
                {
                    // ForceLink gives the other entity an empty, manually sourced id for the same
                    // provider, which releases the profile, and then repeats the link.
                    if (resolution == LinkProfileConflictResolution.ForceLink)
                    {
                        // create dummy profile to disconnect the current profile
                        _storage.LinkProfileToEntity(ex.EntityId, SocialProfileId.GetEmpty(profileId.ProviderId, SocialConnectionSource.Manually, DateTime.Now.ToString()));

                        // after removing the other profile link - link the profile to the current entity
                        _storage.LinkProfileToEntity(_entityId, profileId); // PERFORMANCE HIT!

                        this.InvokeProfileInternal(profileId);
                        this.GetProfilesInternal(profileId);
                    }
                    else if (resolution == LinkProfileConflictResolution.MergeEntities)
                    {
                        /* if the 2 entities should be merged, do the following:
                            1. merge the 2 entities  (IN PERFORMANCE HIT!)
                            2. All current databinding becomes irrelevant, since the identity of the entity is changed, so refresh data on the grid
                        */
                        Logger.InfoFormat("Merging 2 entities.");
                        // After the merge the session continues on the other entity's id, so every
                        // data binding made for the old id is stale.
                        _storage.CombineEntities(_entityId, ex.EntityId); // PERFORMANCE HIT!
                        
                        _entityId = ex.EntityId;

                        // Reloads stored data and refreshes stale entries for the merged entity;
                        // NotifyFinishedSearch is not repeated here.
                        this.GetMissingProfiles();
                        this.RunSessionInternal();
                    }
                    else
                    {
                        // show a window to notify the user and let him choose an option
                        foreach (ISocialProvider provider in _providers.Values)
                        {
                            // Any other resolution: every non-empty profile of the conflicting
                            // entity is offered as an additional profile, so the user can choose.
                            SocialProfileId profile = _storage.GetProfileId(ex.EntityId, provider.ProviderName); // PERFORMANCE HIT!
                            if (profile != null && !profile.IsEmpty)
                            {
                                SocialProfile profileParam = _storage.GetSocialProfile(profile); // PERFORMANCE HIT!
                                this.NotifyLinkedProfileFound(profileParam);
                            }
                        }

                        // Rethrows the original exception so the caller can ask the user for a
                        // resolution.
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Pushes what storage holds for each provider without contacting it. providerId names a
        /// provider to skip, used after a merge in ContactSearchEnded, where that provider's result
        /// is handled by the caller; null skips none.
        /// </summary>
        private void GetMissingProfiles(string providerId = null)
        {
            foreach (ISocialProvider provider in _providers.Values)
            {
                // terminated?
                if (_terminated)
                {
                    return;
                }
                
                if (provider.ProviderName == providerId)
                {
                    continue;
                }
                
                SocialProfileId profile = _storage.GetProfileId(_entityId, provider.ProviderName); // PERFORMANCE HIT!
                this.InvokeProfileInternal(profile);
            }
        }

        /// <summary>
        /// A null id means storage has no link and nothing is shown; an empty id is shown as not
        /// found; otherwise the cached profile and, if feeds are required, cached feeds are pushed,
        /// with public and other feeds going to separate setters.
        /// </summary>
        private void InvokeProfileInternal(SocialProfileId profile)
        {
            if (profile != null)
            {
                if (profile.IsEmpty)
                {
                    _dataContext.AddProfileNotFound(profile);
                }
                else
                {
                    // PERFORMANCE HIT!
                    SocialProfile profileCache = _storage.GetSocialProfile(profile);
                    if (profileCache != null)
                    {
                        this.SocialProfileFoundInternal(profileCache);
                    }

                    if (_feedsRequired)
                    {
                        // PERFORMANCE HIT!
                        SocialFeedsCollection collection = _storage.GetFeedItems(profile);
                        if (!_terminated && collection != null)
                        {
                            if (profile.IsPublicProfile)
                            {
                                _dataContext.SetPublicFeeds(collection);
                            }
                            else
                            {
                                _dataContext.SetMinevioFeeds(collection);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs after GetMissingProfiles, so refreshed data arriving later replaces what was just
        /// shown from storage.
        /// </summary>
        private void RunSessionInternal()
        {
            foreach (ISocialProvider provider in _providers.Values)
            {
                // terminated?
                if (_terminated)
                {
                    return;
                }

                SocialProfileId profile = _storage.GetProfileId(_entityId, provider.ProviderName); // PERFORMANCE HIT!
                this.GetProfilesInternal(profile);  // PERFORMANCE HIT!
            }
        }

        /// <summary>
        /// Cached data counts as stale when its FetchTime, compared with DateTime.UtcNow, is older
        /// than the provider's limit. For example, with MaxContactCacheTime of one hour and a
        /// profile fetched 90 minutes ago, GetProfile is called and the answer arrives through
        /// ProfileFound.
        /// </summary>
        private void GetProfilesInternal(SocialProfileId profile)
        {
            if (profile != null && !profile.IsEmpty)
            {
                ISocialProvider provider = OutlookContext.Context.SocialManager.GetProvider(profile.ProviderId);
                SocialProfile socialProfile = _storage.GetSocialProfile(profile); // PERFORMANCE HIT!
                if (socialProfile == null || (DateTime.UtcNow - socialProfile.FetchTime) > provider.MaxContactCacheTime)
                {
                    // need to query the social provider for profile
                    Logger.InfoFormat("Refreshing profile data for {0}", profile);
                    provider.GetProfile(profile, this.ProfileFound);
                }
                
                // Feeds follow the same age rule using MaxFeedCacheTime, but only for providers
                // that support feeds; results arrive through FeedFound.
                if (_feedsRequired && provider.SupportFeeds)
                {
                    // fetch feed as well...
                    SocialFeedsCollection feedItems = _storage.GetFeedItems(profile); // PERFORMANCE HIT!
                    if (feedItems == null || DateTime.UtcNow - feedItems.FetchTime > provider.MaxFeedCacheTime) 
                    {
                        Logger.InfoFormat("Refreshing feeds for {0}", profile);
                        provider.GetFeeds(profile, this.FeedFound);
                    }
                }
            }
        }

        /// <summary>
        /// The profile is cached before the termination check, so a refresh is kept for later
        /// sessions even if this one has ended.
        /// </summary>
        private void ProfileFound(SocialProfile profile)
        {
            if (profile != null)
            {
                _storage.CacheSocialProfile(profile); // PERFORMANCE HIT!

                // disregard results if termintaed
                if (_terminated)
                {
                    return;
                }

                this.SocialProfileFoundInternal(profile);
            }
        }

        /// <summary>
        /// Cached before the termination check, like ProfileFound; ProfileId.IsPublicProfile picks
        /// the public or other feed slot.
        /// </summary>
        private void FeedFound(SocialFeedsCollection collection)
        {
            if (collection != null)
            {
                _storage.CacheFeeds(collection); // PERFORMANCE HIT!

                // disregard results if termintaed
                if (_terminated)
                {
                    return;
                }

                // we're searching for feeds profile in the appropriate place....
                if (collection.ProfileId.IsPublicProfile)
                {
                    _dataContext.SetPublicFeeds(collection);
                }
                else
                {
                    _dataContext.SetMinevioFeeds(collection);
                }
            }
        }

        /// <summary>
        /// Providers that need a search are collected first; every other provider is marked
        /// finished at once. Each remaining one gets a contact search whose result comes back in
        /// ContactSearchEnded, where that provider is marked finished.
        /// </summary>
        private void NotifyFinishedSearch()
        {
            ISocialProvider[] providersNotFinishSearch = _providers.Values.Where(this.IsProviderValidForSearch).ToArray();
            
            // if terminated
            if (_terminated)
            {
                return;
            }
            
            _dataContext.SetProviderSearchingState(true, _providers.Values.Except(providersNotFinishSearch).Select(p => p.ProviderName).ToArray());

            // after the data that was in the database was returned, search for more results
            if (providersNotFinishSearch.Length != 0)
            {
                foreach (var provider in providersNotFinishSearch)
                {
                    provider.SearchSocialProfile(_contact, null, this.ContactSearchEnded);
                }
            }
        }

        /// <summary>
        /// Receives one provider's contact search result, whose id may be empty when nothing was
        /// found. Even an empty id is linked, so later sessions can decide through
        /// IsProviderValidForSearch whether to search again. If another entity already holds the
        /// profile, the two are merged and stored data for the other providers is reloaded.
        /// </summary>
        private void ContactSearchEnded(SocialProfileId profile, SocialProfile socialProfile)
        {
            // PERFORMANCE HIT!
            lock (_syncRoot)
            {
                // make sure that the entity is linked to profile...
                try
                {
                    _storage.LinkProfileToEntity(_entityId, profile);
                }
                catch (SocialProfileAlreadyLinked ex)
                {
                    Logger.InfoFormat("Merging 2 entities.");
                    _storage.CombineEntities(_entityId, ex.EntityId); // PERFORMANCE HIT!
                    _entityId = ex.EntityId;
                    // The provider that produced this result is skipped because the code below
                    // handles it.
                    this.GetMissingProfiles(profile.ProviderId);
                }
            }
            
            // make sure if session was terminated.
            if (profile.IsEmpty)
            {
                if (_terminated)
                {
                    return;
                }

                _dataContext.AddProfileNotFound(profile);
            }
            else
            {
                // Caching the fresh result lets GetProfilesInternal find it within the cache time
                // on the next session.
                _storage.CacheSocialProfile(socialProfile);
                this.SocialProfileFoundInternal(socialProfile);
                
                if (_feedsRequired)
                {
                    ISocialProvider provider = _providers[profile.ProviderId];
                    if (provider.SupportFeeds)
                    {
                        provider.GetFeeds(profile, this.FeedFound);
                    }
                }
            }

            if (!_terminated)
            {
                // Runs for empty and found results alike, so the provider stops showing as
                // searching.
                _dataContext.SetProviderSearchingState(true, new[] { profile.ProviderId });
            }
        }

        /// <summary>
        /// Returns true when the provider should be searched for this contact. Exchange-imported
        /// and address-book accounts never are; no stored link always means search, and a non-empty
        /// link never does. For an empty link the connection source decides; for an unlisted
        /// source, an id fetched two hours ago exceeds the one-hour limit and returns true, while
        /// one fetched 30 minutes ago returns false.
        /// </summary>
        private bool IsProviderValidForSearch(ISocialProvider provider)
        {
            if (provider.Account != null)
            {
                if (provider.Account.AccountType == AccountType.ImportedFromExchange || provider.Account.AccountType == AccountType.AddressBook)
                {
                    return false;
                }
            }

            SocialProfileId profile = _storage.GetProfileId(_entityId, provider.ProviderName); // PERFORMANCE HIT!
            if (profile == null)
            {
                return true;
            }

            if (profile.IsEmpty)
            {
                switch (profile.ConnectionSource)
                {
                    // A manual empty link is searched again unless the provider is not installed.
                    case SocialConnectionSource.LinkedManually:
                        // Linked Manually
                        return provider.ConnectionState != ConnectionState.NotInstalled;
                    case SocialConnectionSource.NDCBind:
                        // bind always counts as valid connection source (only bind operation can change it)
                        return false;
                    // A merge-produced empty link is searched again unless the provider needs
                    // attention.
                    case SocialConnectionSource.MergeLink:
                        return provider.ConnectionState != ConnectionState.NeedsAttention;
                    case SocialConnectionSource.NotExisting:
                        // profile did not exist - search again
                        return true;
                    default:
                        // the service responded without any info...
                        // check again every N hours
                        return DateTime.UtcNow - profile.FetchTime > ProfileExpirationTime;
                }
            }
            
            // don't need to refresh if a valid profile-id was already returned
            return false;
        }
        
        /// <summary>
        /// Adds the profile, then attaches its avatar from the disk cache or starts an async
        /// download. Twitter profiles get no avatar here.
        /// </summary>
        private void SocialProfileFoundInternal(SocialProfile profile)
        {
            // terminated?
            if (_terminated)
            {
                return;
            }

            _dataContext.AddSocialProfile(profile);

            if (profile.Id.ProviderId != "Twitter" && profile.AvatarUri != null)
            {
                string imagePath = _imageCache.GetImageFromCache(profile.AvatarUri);
                if (imagePath != null)
                {
                    // terminated?
                    if (!_terminated)
                    {
                        _dataContext.AddProfileAvatar(profile.Id, imagePath);
                    }
                }
                else
                {
                    // The callback captures the id and URI so OnAvatarDownloaded can check that
                    // the stored profile still points to the same avatar.
                    _imageCache.DownloadImageToCacheAsync(
                        profile.AvatarUri,
                        (filePath, ex, canceled) => this.OnAvatarDownloaded(profile.Id, profile.AvatarUri, filePath, ex, canceled));
                }
            }
        }

        /// <summary>
        /// On error or termination it only logs, and not for canceled downloads. On success it
        /// re-reads the stored profile and attaches the file only if its AvatarUri still equals the
        /// downloaded one.
        /// </summary>
        private void OnAvatarDownloaded(SocialProfileId profileId, Uri avatarUri, string localPath, Exception e, bool isCanceled)
        {
            // we do not really care about failures with avatars.
            if (e != null || _terminated)
            {
                if (!isCanceled)
                {
                    Logger.ErrorFormat("Could not download avatar for profile {0}", profileId);
                }
            }
            else
            {
                // make sure the avatar Uri of the profile is the correct avatar for this file that was downloaded
                // if no - ignore the file (since the avatar changed in the provider)
                SocialProfile profile = _storage.GetSocialProfile(profileId);
                if (profile.AvatarUri == avatarUri)
                {
                    _dataContext.AddProfileAvatar(profileId, localPath);
                }
                else
                {
                    // log that the profile id did not match...
                    Logger.InfoFormat("Ignoring avatar image for profile since the avatar Uri has changed [{0}]", profileId);
                }
            }
        }

        /// <summary>
        /// The caller's callback gets the raw results first, then each result's avatar is loaded
        /// into the additional-avatar slot.
        /// </summary>
        private void SearchEnded(SocialProfile[] profiles, Action<SocialProfile[]> callback)
        {
            // exit immediately if termianted
            if (_terminated)
            {
                return;
            }

            callback(profiles);

            if (profiles != null)
            {
                foreach (SocialProfile profile in profiles)
                {
                    this.NotifyLinkedProfileFound(profile);
                }
            }
        }

        /// <summary>
        /// Fills the additional-avatar slot, separate from AddProfileAvatar, with no Twitter
        /// exclusion and no URI recheck; failed downloads are dropped without logging.
        /// </summary>
        private void NotifyLinkedProfileFound(SocialProfile profile)
        {
            if (profile.AvatarUri != null)
            {
                string imagePath = _imageCache.GetImageFromCache(profile.AvatarUri);
                if (imagePath != null)
                {
                    _dataContext.AddAdditionalProfileAvatar(profile.Id, imagePath);
                }
                else
                {
                    _imageCache.DownloadImageToCacheAsync(
                        profile.AvatarUri,
                        (filePath, ex, canceled) =>
                            {
                                if (!this._terminated && ex == null)
                                {
                                    this._dataContext.AddAdditionalProfileAvatar(profile.Id, filePath);
                                }
                            });
                }
            }
        }
    }
}
