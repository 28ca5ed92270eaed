using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Objects.Social;
using SolvaTra.Common.Utilities;
using System.Threading;

namespace SolvaTra.Outlook.Common.Social.Storage
{
	/// <summary>
	/// Keeps the in-memory social store and a pending changeset under one lock, and writes the
	/// changeset to the local db in batches on a timer or when it grows large.
	/// </summary>
	internal class SocialStorageHandler: IDisposable
	{
		/// <summary>
		/// The optional event is set once the cached profiles and feeds have been read on a worker
		/// thread. Entities are loaded synchronously before that.
		/// </summary>
		public SocialStorageHandler(EventWaitHandle finishedLoadingEvent = null)
		{
			m_syncRoot = new object();

			m_storage = new SocialStorageData();
			m_changeset = new SocialStorageChangeset();
			
			m_db = new SocialDbHandler();

			// load data from disk
			m_db.LoadEntities(m_storage);

			// prepare the flush timer
			m_flushTimer = new Timer(OnFlushTimer);

			// load cached data from db
			CommonUtils.QueueUserWorkItemSafe(s_log, () => 
			{
				// Flushes are held back until this finishes, so a changeset is never written while
				// the cached data is still being read.
				m_db.LoadCachedData(m_storage);
				m_finishedLoading = true;

				// notify caller on completion
				if (finishedLoadingEvent != null)
				{
					finishedLoadingEvent.Set();
				}
			});
		}

		/// <summary>
		/// Assign a new entity for the given person, if needed
		/// </summary>
		/// <param name="contact"></param>
		/// <param name="createNew">when false entity id won't be created if it's a new name</param>
		/// <returns>The entity id of given user</returns>
		public long GetEntityId(Contact contact, bool createNew = true)
		{
			lock (m_syncRoot)
			{
				// find entity for email + name
				long entityId = 0;
				HashSet<long> nameIdsSet;
				HashSet<long> emailIdsSet;
				if (m_storage.NamesToIds.TryGetValue(contact.DisplayName, out nameIdsSet) 
					&& m_storage.EmailsToIds.TryGetValue(contact.Email, out emailIdsSet))
				{
					// An existing entity is reused only when exactly one id carries both this name
					// and this email. OnlySingle is expected to yield 0 when there is no single
					// match, which then creates a new entity.
					entityId = nameIdsSet.Intersect<long>(emailIdsSet).OnlySingle();
				}

				// With createNew false, an unmatched contact returns 0 and nothing is added.
				if (createNew && entityId == 0)
				{
					// create entity id
					entityId = ++m_storage.MaxEntityIdValue;

					// add new mappings
					m_storage.IdsToNames.Add(entityId, new HashSet<string>(StringComparer.InvariantCultureIgnoreCase));
					m_storage.IdsToEmails.Add(entityId, new HashSet<string>(StringComparer.InvariantCultureIgnoreCase));
					m_storage.IdsToProfiles.Add(entityId, new Dictionary<string, SocialProfileId>());

					// report new entity to changeset
					m_changeset.LogMessages.Add(new SocialEntityLogMessage(entityId, $"Social entity created by contact: {contact.DisplayName} ({contact.Email})"));

					// add new name
					// add new email
					// will add all relevant name, email to changeset
					AddName(entityId, contact.DisplayName);
					// Both mappings go through AddName and AddEmail so the reverse maps and the
					// changeset stay in step with the forward maps.
					AddEmail(entityId, contact.Email);

					// save to disk
					ScheduleFlush();
				}

				return entityId;
			}
		}

		public void CombineEntities(long source, long destination)
		{
			// Merging an entity into itself would strip its own mappings, so it is ignored.
			if (source == destination)
			{
				s_log.WarnFormat("Ignoring combine entities call for the same entity {0}", source);
				return;
			}

			lock (m_syncRoot)
			{
				m_changeset.LogMessages.Add(new SocialEntityLogMessage(destination, $"Merge social entity {source} START"));

				// move all names to the destination
				foreach (string name in m_storage.IdsToNames[source])
				{
					// The source id is taken out of the reverse map before the name is re-added
					// under the destination, so no name is left pointing at the removed entity.
					m_storage.NamesToIds[name].Remove(source);
					if (AddName(destination, name))
					{
						m_changeset.LogMessages.Add(new SocialEntityLogMessage(destination, $"Adding name '{name}' as a result of the merge with {source}"));
					}

					// also setup changeset
					m_changeset.RemoveNameToEntity(name, source);
				}

				// move all emails to the destination
				foreach (string email in m_storage.IdsToEmails[source])
				{
					m_storage.EmailsToIds[email].Remove(source);
					if (AddEmail(destination, email))
					{
						m_changeset.LogMessages.Add(new SocialEntityLogMessage(destination, $"Adding email '{email}' as a result of the merge with {source}"));
					}

					// also setup changeset
					m_changeset.RemoveEmailToEntity(email, source);
				}

				// relink all profiles : moving them instead of doing this through the extenal code to have less lock scenarios
				foreach (SocialProfileId profile in m_storage.IdsToProfiles[source].Values)
				{
					// The profile-to-entity mapping is dropped first. Otherwise
					// LinkProfileToEntity would see the profile as owned by the source and throw
					// SocialProfileAlreadyLinked.
					m_storage.ProfileToIds.Remove(profile);
					LinkProfileToEntity(destination, profile);
				}

				// remove the source entity
				m_storage.IdsToNames.Remove(source);
				// The source's mappings are removed only after its names, emails and profiles have
				// been moved. The loops above read these sets.
				m_storage.IdsToEmails.Remove(source);
				m_storage.IdsToProfiles.Remove(source);

				// add loging to destination entity that the source entity was merged
				m_changeset.RemovedEntities.Add(source);
				m_changeset.LogMessages.Add(new SocialEntityLogMessage(destination, $"Merge social entity {source} END"));

				// save to disk
				ScheduleFlush();
			}
		}

		/// <summary>
		/// Get a read access to the social profile in a thread safe manner
		/// </summary>
		/// <param name="entityId"></param>
		/// <param name="providerName"></param>
		/// <returns></returns>
		public SocialProfileId GetProfileId(long entityId, string providerName)
		{
			lock (m_syncRoot)
			{
				// Throws KeyNotFoundException when the entity id is unknown. A missing provider
				// yields whatever GetValue returns for an absent key.
				return m_storage.IdsToProfiles[entityId].GetValue(providerName);
			}
		}

		/// <summary>
		/// Add new profile, allow override if stronger connection
		/// </summary>
		/// <param name="entityId"></param>
		/// <param name="profileId"></param>
		public void LinkProfileToEntity(long entityId, SocialProfileId profileId)
		{
			lock (m_syncRoot)
			{
				// ignore if the profile is already defined for a different entity
				// we should allow redefining an existing profile to an entity when:
				// 1. the existing profile has a source that is weaker by priority (e.g. not cached is stronger than init)
				// 2. the new profile is unverified (id.IsEmpty), might happens for profiles synced from enterprise assitant (raw data)
				if (!profileId.IsEmpty)
				{
					long existingEntityIdAssociatedWithProfile;
					if (m_storage.ProfileToIds.TryGetValue(profileId, out existingEntityIdAssociatedWithProfile)
						&& existingEntityIdAssociatedWithProfile != entityId)
					{
						// conflict
						m_changeset.LogMessages.Add(new SocialEntityLogMessage(existingEntityIdAssociatedWithProfile, $"There was a conflict regarding profile '{profileId}' with entity {entityId}"));
						// A profile belongs to at most one entity. Callers must handle this
						// exception, or merge the two entities with CombineEntities first.
						throw new SocialProfileAlreadyLinked(profileId, existingEntityIdAssociatedWithProfile);
					}
				}

				SocialProfileId profileToRemove;
				if (TryAddProfile(entityId, profileId, out profileToRemove))
				{
					// An unverified profile id may carry a stale entity id, so it is set to the
					// entity it now belongs to.
					if (profileId.IsEmpty)
					{
						// correct entity id if needed
						profileId.EntityId = entityId;
					}

					// update local cache of profile <-> entity
					m_storage.ProfileToIds[profileId] = entityId;

					// schedule change for next flush
					m_changeset.AddedProfilesToIds[profileId] = entityId;

					// remove the replaced profiles and add them to changeset for remove
					if (profileToRemove != null)
					{
						// The replaced profile's cached data and pending updates are also
						// discarded, so a later flush does not write it back.
						m_storage.ProfileToIds.Remove(profileToRemove);
						m_storage.RemoveProfile(profileToRemove);
						m_storage.RemoveFeeds(profileToRemove);
						m_changeset.RemovedSocialProfiles.Add(profileToRemove);
						m_changeset.UpdatedSocialProfiles.Remove(profileToRemove);
						m_changeset.UpdatedFeeds.Remove(profileToRemove);
						m_changeset.AddedProfilesToIds.Remove(profileToRemove);
					}

					// save to disk
					ScheduleFlush();
				}
			}
		}

		/// <summary>
		/// After calling get, the social profile should be disposed in a thread safe manner
		/// </summary>
		/// <param name="profileId"></param>
		/// <returns></returns>
		public SocialProfile GetSocialProfile(SocialProfileId profileId)
		{
			lock (m_syncRoot)
			{
				return m_storage.GetProfile(profileId);
			}
		}

		/// <summary>
		/// After calling cache, the social profile should be disposed in a thread safe manner after it's added to cache
		/// </summary>
		/// <param name="profile"></param>
		public void CacheSocialProfile(SocialProfile profile)
		{
			lock (m_syncRoot)
			{
				SocialProfileId profileId = profile.Id;

				// ignore if the profile is not linked to any entity
				if (!m_storage.ProfileToIds.ContainsKey(profileId))
				{
					s_log.WarnFormat("Can't cache social profile for a profile that is not linked to a social entity [profileId:{0}]", profileId);
					return;
				}

				// add to cache
				m_storage.CacheProfile(profile);

				// schedule for flush
				m_changeset.UpdatedSocialProfiles[profileId] = profile;
				ScheduleFlush();
			}
		}

		/// <summary>
		/// After calling GetFeeds, the social feeds collection should be disposed in a thread safe manner
		/// </summary>
		/// <param name="profileId"></param>
		/// <returns></returns>
		public SocialFeedsCollection GetFeedItems(SocialProfileId profileId)
		{
			lock (m_syncRoot)
			{
				return m_storage.GetFeeds(profileId);
			}
		}

		/// <summary>
		/// After calling CacheFeeds, the social feeds collection should be disposed in a thread safe manner after it's added to cache
		/// </summary>
		/// <param name="feedsCollection"></param>
		public void CacheFeeds(SocialFeedsCollection feedsCollection)
		{
			lock (m_syncRoot)
			{
				SocialProfileId profileId = feedsCollection.ProfileId;

				// ignore if the feeds is not linked to any profile
				if (!m_storage.ProfileToIds.ContainsKey(profileId))
				{
					s_log.WarnFormat("Can't cache social feeds for a profile that is not linked to a social entity [profileId:{0}]", profileId);
					return;
				}

				// add to cache
				m_storage.CacheFeeds(feedsCollection);

				// schedule for flush
				m_changeset.UpdatedFeeds[profileId] = feedsCollection;
				ScheduleFlush();
			}
		}

        public SocialEntityLogMessage[] GetLogs(params long[] entities)
        {
            lock (m_syncRoot)
            {
                List<SocialEntityLogMessage> logs =
                    m_changeset.LogMessages.Where(m => entities.Contains(m.EntityId)).ToList();
                logs.AddRange(m_db.GetLogs(entities));
                return logs.ToArray();
            }
        }

		public bool IsEmailBlacked(string email)
		{
			// An email shared by more than one entity is treated as blacked. Null, empty and
			// unknown emails never are.
			lock (m_syncRoot)
			{
				return !email.IsNullOrEmpty()
					&& m_storage.EmailsToIds.TryGetValue(email, out HashSet<long> emails)
					&& emails.Count > 1;
			}
		}

		public void Dispose()
		{
			s_log.InfoFormat("Flushing last changeset. Changeset count: {0}", m_changeset.GetChangesCount());
			// The remaining changeset is written synchronously, so changes made since the last
			// timer flush are kept.
			m_db.Flush(m_changeset);
			m_flushTimer.Dispose();
		}

		private bool AddName(long entityId, string dispalyName)
		{
			// The HashSet insert result decides whether anything changes, so adding a duplicate
			// name is a no-op. The return value tells the caller whether it was new.
			bool didInsert = m_storage.IdsToNames[entityId].Add(dispalyName);
			if (didInsert)
			{
				if (!m_storage.NamesToIds.TryGetValue(dispalyName, out HashSet<long> entityIds))
				{
					m_storage.NamesToIds[dispalyName] = entityIds = new HashSet<long>();
				}
				entityIds.Add(entityId);

				// add setup flush the data
				m_changeset.AddNameToEntity(dispalyName, entityId);
			}
			return didInsert;
		}

		private bool AddEmail(long entityId, string email)
		{
			bool didInsert = m_storage.IdsToEmails[entityId].Add(email);
			if (didInsert)
			{
				if (!m_storage.EmailsToIds.TryGetValue(email, out HashSet<long> entityIds))
				{
					m_storage.EmailsToIds[email] = entityIds = new HashSet<long>();
				}
				entityIds.Add(entityId);

				// add setup flush the data
				m_changeset.AddEmailToEntity(email, entityId);
			}
			return didInsert;
		}

		private bool TryAddProfile(long entityId, SocialProfileId profileId, out SocialProfileId profileToRemove)
		{
			var profileMap = m_storage.IdsToProfiles[entityId];

			// Each entity holds at most one profile per provider. A second profile for the same
			// provider either replaces the first or is rejected.
			bool hasEntry = profileMap.TryGetValue(profileId.ProviderId, out profileToRemove);
			if (!hasEntry || Weaker(profileId, profileToRemove))
			{
				if (hasEntry)
				{
					// replacing an existing one
					string message = $"Replacing profile id {profileToRemove} with {profileId} Reason: {profileToRemove.ConnectionSource} [{profileToRemove.ConnectionSourceData}]->{profileId.ConnectionSource} [{profileId.ConnectionSourceData}]";
					m_changeset.LogMessages.Add(new SocialEntityLogMessage(entityId, message));
					s_log.Info(message);
				}
				else
				{
					// adding a new entry
					m_changeset.LogMessages.Add(new SocialEntityLogMessage(entityId, $"Adding profile id {profileId} Reason: {profileId.ConnectionSource} [{profileId.ConnectionSourceData}]"));
				}

				// add the new profile
				profileMap[profileId.ProviderId] = profileId;
				return true;
			}

			// not replacing profile
			return false;
		}

		private static bool Weaker(SocialProfileId newProfileId, SocialProfileId existingProfile)
		{
			// Replacement happens only on a forced reset or a user's choice (a picked profile, "none",
			// the empty profile that detaches a force-linked one) or over an unverified existing entry.
			if (newProfileId.ConnectionSource == SocialConnectionSource.ForceReset || newProfileId.ConnectionSource == SocialConnectionSource.YourChoice || newProfileId.ConnectionSource == SocialConnectionSource.Manually)
			{
				// always replace with whatever user asked for
				return true;
			}
			// replace an unverified entry
			return existingProfile.IsEmpty;
		}

		private void ScheduleFlush()
		{
			// More than 150 pending changes triggers an immediate flush. Below that, each change
			// restarts a single 5-minute timer, so steady activity keeps delaying the write until
			// the threshold is hit.
			if (m_changeset.GetChangesCount() > 150)
			{
				// flush now
				OnFlushTimer(null);
			}
			else
			{
				// flush in 5 minutes from now
				m_flushTimer.Change(TimeSpan.FromMinutes(5), TimeSpan.FromMilliseconds(-1));
			}
		}

		private void OnFlushTimer(object state)
		{
			try
			{
				lock (m_syncRoot)
				{
					// This runs on a timer thread, or inline from ScheduleFlush while the lock is
					// already held. The lock is re-entrant, so the inline call does not deadlock.
					if (!m_finishedLoading)
					{
						// wait for more 1 minute
						m_flushTimer.Change(TimeSpan.FromMinutes(1), TimeSpan.FromMilliseconds(-1));
						s_log.Info("Waiting for another minute before flushing the db since we are not done reading yet...");
						return;
					}

					// When another flush is still running, the same changeset is kept and retried
					// in a minute, so no changes are lost.
					if (!m_db.TryFlushAsync(m_changeset))
					{
						// wait for another minute
						m_flushTimer.Change(TimeSpan.FromMinutes(1), TimeSpan.FromMilliseconds(-1));
						s_log.Info("Waiting for another minute before flushing the db since there is another flushing in progress...");
						return;
					}

					int count = m_changeset.GetChangesCount();
					s_log.InfoFormat("Flush to db started (count: {0})...", count);
					// The old changeset now belongs to the asynchronous flush. A fresh one
					// collects later changes, so the two are never written concurrently.
					m_changeset = new SocialStorageChangeset();
				}
			}
			catch (Exception ex)
			{
				s_log.Error("Failed to send changeset to flush", ex);
			}
		}

		private static readonly ILog s_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private readonly object m_syncRoot;
		private readonly SocialStorageData m_storage;
		private SocialStorageChangeset m_changeset;
		private readonly SocialDbHandler m_db;
		private bool m_finishedLoading;
		private readonly Timer m_flushTimer;
	}
}
