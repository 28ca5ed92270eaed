using System.Collections.Generic;
using SolvaTra.Common.Objects.Social;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Outlook.Common.Social.Storage
{
    internal sealed class SocialStorageData
    {
        /// <summary>
        /// Only the profile and feed caches are locked; the id and name maps exposed below have no
        /// locking here, so callers must serialize access to them.
        /// </summary>
        private readonly Dictionary<SocialProfileId, SocialProfile> profileCache;
        private readonly Dictionary<SocialProfileId, SocialFeedsCollection> feedsCache;

        public SocialStorageData()
        {
            this.feedsCache = new Dictionary<SocialProfileId, SocialFeedsCollection>();
            this.profileCache = new Dictionary<SocialProfileId, SocialProfile>();

			// Description:
			//   Mapping from a ProfileId to a social person Outlook entity Id.
            ProfileToIds = new Dictionary<SocialProfileId, long>();

			// Description: 
			//    A mapping profileId -> emailaddress -> profileid. For example, facebook profileIds and live 
			//    profileids could map to the same emailaddress. There is one mapping per contact.
			IdsToProfiles = new Dictionary<long, Dictionary<string, SocialProfileId>>();

			// Description: 
			//   Multimapping emailaddress -> OutlookEntityId. Each email may map to many contacts.
			//   Each OutlookEntityId may map to many emails.
			EmailsToIds = new Dictionary<string, HashSet<long>>(System.StringComparer.InvariantCultureIgnoreCase);
			// Keyed by entity id with default comparison; EmailsToIds above ignores case, so the
			// two directions of this multimap must be updated together or a lookup in one may miss
			// entries present in the other.
			IdsToEmails = new Dictionary<long, HashSet<string>>();

			// Description: 
			//   Multimapping name -> OutlookEntityId. Each name may map to many contacts.
			//   Each OutlookEntityId may map to many names.
			NamesToIds = new Dictionary<string, HashSet<long>>(System.StringComparer.InvariantCultureIgnoreCase);
			// Same pairing as the email maps: keys in NamesToIds ignore case, these sets do not,
			// so an add or remove must touch both sides.
			IdsToNames = new Dictionary<long, HashSet<string>>();
        }

        public Dictionary<long, HashSet<string>> IdsToNames { get; private set; }
        public Dictionary<long, HashSet<string>> IdsToEmails { get; private set; }
        public Dictionary<long, Dictionary<string, SocialProfileId>> IdsToProfiles { get; private set; }
        public Dictionary<string, HashSet<long>> NamesToIds { get; private set; }
        public Dictionary<string, HashSet<long>> EmailsToIds { get; private set; }
        public Dictionary<SocialProfileId, long> ProfileToIds { get; private set; }

		public long MaxEntityIdValue { get; set; }

        public SocialProfile GetProfile(SocialProfileId profileId)
        {
            // Locks the private dictionary itself; it is never exposed, so no outside code can
            // take the same lock.
            lock (profileCache)
            {
                return profileCache.GetValue(profileId);
            }
        }

        public void CacheProfile(SocialProfile profile)
        {
            lock (profileCache)
            {
                // Overwrites any earlier profile with the same id, so caching twice keeps only the
                // latest.
                profileCache[profile.Id] = profile;
            }
        }

        public void RemoveProfile(SocialProfileId profileId)
        {
            lock (profileCache)
            {
                // Removing an id that is not cached is not an error; Dictionary.Remove just
                // returns false.
                profileCache.Remove(profileId);
            }
        }

        public SocialFeedsCollection GetFeeds(SocialProfileId profileId)
        {
            lock (feedsCache)
            {
                return feedsCache.GetValue(profileId);
            }
        }

        public void CacheFeeds(SocialFeedsCollection feeds)
        {
            lock (feedsCache)
            {
                // Keyed by the collection's ProfileId, so a newer feed set replaces the older one
                // for that profile.
                feedsCache[feeds.ProfileId] = feeds;
            }
        }

        public void RemoveFeeds(SocialProfileId profileId)
        {
            lock (feedsCache)
            {
                feedsCache.Remove(profileId);
            }
        }
    }
}
