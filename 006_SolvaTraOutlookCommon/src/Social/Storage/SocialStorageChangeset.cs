/*
 * Holds pending edits to the social store as plain public collections that callers fill directly
 * or through the four name and email methods; nothing here writes anywhere. Name and email links
 * are kept as (text, entity id) tuples in paired added and removed sets. The four methods keep
 * each pair in at most one set of its pair. GetChangesCount sums every collection, so a caller can
 * tell whether anything is pending.
 */
using System;
using System.Collections.Generic;
using SolvaTra.Common.Objects.Social;

namespace SolvaTra.Outlook.Common.Social.Storage
{
    /// <summary>
    /// The changes to the social store not yet written to the database. Adding and then removing
    /// the same name or email (or the reverse) leaves only the last of the two.
    /// </summary>
    internal sealed class SocialStorageChangeset
    {
        /// <summary>
        /// Every collection is created up front, so no property is ever null and callers may add to
        /// them without checks. The setters are private, so the instances never change.
        /// </summary>
        public SocialStorageChangeset()
        {
            LogMessages = new List<SocialEntityLogMessage>();
            RemovedEntities = new HashSet<long>();
            AddedProfilesToIds = new Dictionary<SocialProfileId, long>();
            RemovedSocialProfiles = new HashSet<SocialProfileId>();
            UpdatedSocialProfiles = new Dictionary<SocialProfileId, SocialProfile>();
            UpdatedFeeds = new Dictionary<SocialProfileId, SocialFeedsCollection>();
            AddedNames = new HashSet<Tuple<string, long>>();
            RemovedNames = new HashSet<Tuple<string, long>>();
            AddedEmails = new HashSet<Tuple<string, long>>();
            RemovedEmails = new HashSet<Tuple<string, long>>();
        }

        public List<SocialEntityLogMessage> LogMessages { get; private set; }

        public HashSet<long> RemovedEntities { get; private set; }

        public Dictionary<SocialProfileId, long> AddedProfilesToIds { get; private set; }

        public HashSet<SocialProfileId> RemovedSocialProfiles { get; private set; }

        public Dictionary<SocialProfileId, SocialProfile> UpdatedSocialProfiles { get; private set; }

        public Dictionary<SocialProfileId, SocialFeedsCollection> UpdatedFeeds { get; private set; }

        public HashSet<Tuple<string, long>> AddedNames { get; private set; }

        public HashSet<Tuple<string, long>> RemovedNames { get; private set; }

        public HashSet<Tuple<string, long>> AddedEmails { get; private set; }

        public HashSet<Tuple<string, long>> RemovedEmails { get; private set; }

        public void AddNameToEntity(string name, long entityId)
        {
            // Tuple compares by value, so a new pair with the same text and id finds the one
            // stored earlier. Text comparison is ordinal and case-sensitive, so "A" and "a" are
            // different names.
            var pair = Tuple.Create(name, entityId);
            // Dropping the pending removal first means remove-then-add ends with only the add. For
            // example, RemoveNameToEntity("x", 5) then AddNameToEntity("x", 5) leaves RemovedNames
            // empty and AddedNames holding ("x", 5).
            RemovedNames.Remove(pair);
            AddedNames.Add(pair);
        }

        public void RemoveNameToEntity(string name, long entityId)
        {
            var pair = Tuple.Create(name, entityId);
            // The same rule in reverse: an add that was never written is cancelled, and the
            // removal is still recorded.
            AddedNames.Remove(pair);
            RemovedNames.Add(pair);
        }

        public void AddEmailToEntity(string email, long entityId)
        {
            // Emails follow the same last-call-wins rule as names, in their own pair of sets.
            var pair = Tuple.Create(email, entityId);
            RemovedEmails.Remove(pair);
            AddedEmails.Add(pair);
        }

        public void RemoveEmailToEntity(string email, long entityId)
        {
            var pair = Tuple.Create(email, entityId);
            AddedEmails.Remove(pair);
            RemovedEmails.Add(pair);
        }

        /// <summary>
        /// This counts pending entries, not distinct entities. A profile in both
        /// UpdatedSocialProfiles and UpdatedFeeds counts twice, while a name or email pair counts
        /// once because the methods above keep it in only one set.
        /// </summary>
        public int GetChangesCount()
        {
            return LogMessages.Count + RemovedEntities.Count + AddedProfilesToIds.Count + RemovedSocialProfiles.Count +
                   UpdatedSocialProfiles.Count + UpdatedFeeds.Count + AddedNames.Count + RemovedNames.Count +
                   AddedEmails.Count + RemovedEmails.Count;
        }
    }
}
