/*
 * Moves social data between SocialDb and the in-memory SocialStorageData. LoadEntities fills the
 * maps that link entity ids to names, emails and profile ids, and LoadCachedData hands back the
 * profiles and feeds stored as JSON. Flush and TryFlushAsync write a changeset in one transaction.
 * Write locks the database object, so writes never overlap, and the _flushing flag lets only one
 * background write be pending at a time. Times are stored as UTC tick counts and read back with
 * DateTimeKind.Utc.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects.Social;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Outlook.Common.Social.Storage
{
    /// <summary>
    /// Reads the social store from SocialDb and writes changesets to it, one flush at a time.
    /// Profiles and feeds are kept as JSON.
    /// </summary>
    internal sealed class SocialDbHandler
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Auto writes a $type entry whenever an object's runtime type differs from its declared
        /// one, so derived profile and feed types come back as the same types; reading follows
        /// those entries.
        /// </summary>
        private static readonly JsonSerializerSettings _jsonSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        private readonly SocialDb _db = new SocialDb();
        private readonly object _flushLock = new object();
        /// <summary>
        /// True from a successful TryFlushAsync until its background write ends; read and written
        /// only under _flushLock.
        /// </summary>
        private bool _flushing;

        public void LoadEntities(SocialStorageData data)
        {
            // Successful is set only after all three tables are read; an exception leaves it
            // unset.
            using (var odc = new ODC("SocialDb", "LoadEntities"))
            {
                // Each name row adds the name to the entity's set and the entity to the name's id
                // set: rows (Ann, 5) and (Annie, 5) give IdsToNames[5] = {Ann, Annie} and
                // NamesToIds[Ann] = {5}.
                foreach (DataRow row in _db.Select("SELECT Name, EntityId FROM EntityNames", null).Rows)
                {
                    // Convert.ToInt64 accepts whatever integer type the provider returns.
                    long entityId = Convert.ToInt64(row["EntityId"]);
                    string name = (string)row["Name"];
                    EnsureEntity(data, entityId);
                    data.IdsToNames[entityId].Add(name);
                    GetOrAdd(data.NamesToIds, name).Add(entityId);
                }

                foreach (DataRow row in _db.Select("SELECT Email, EntityId FROM EntityEmails", null).Rows)
                {
                    long entityId = Convert.ToInt64(row["EntityId"]);
                    string email = (string)row["Email"];
                    EnsureEntity(data, entityId);
                    data.IdsToEmails[entityId].Add(email);
                    GetOrAdd(data.EmailsToIds, email).Add(entityId);
                }

                foreach (DataRow row in _db.Select("SELECT EntityId, ProviderId, UserId, IsPublic, ConnectionSource, ConnectionSourceData, FetchTime FROM EntityProfiles", null).Rows)
                {
                    long entityId = Convert.ToInt64(row["EntityId"]);
                    // UserId and ConnectionSourceData may be database nulls, which as string turns
                    // into null; IsPublic is stored as 0 or 1.
                    var profileId = new SocialProfileId(
                        (string)row["ProviderId"],
                        row["UserId"] as string,
                        Convert.ToInt64(row["IsPublic"]) != 0,
                        (SocialConnectionSource)Convert.ToInt32(row["ConnectionSource"]),
                        row["ConnectionSourceData"] as string);
                    // FetchTime holds UTC ticks as written by WriteChanges.
                    profileId.FetchTime = new DateTime(Convert.ToInt64(row["FetchTime"]), DateTimeKind.Utc);
                    profileId.EntityId = entityId;
                    EnsureEntity(data, entityId);
                    // Keyed by provider, so an entity keeps one profile per provider; a later row
                    // for the same provider replaces the earlier one.
                    data.IdsToProfiles[entityId][profileId.ProviderId] = profileId;
                    data.ProfileToIds[profileId] = entityId;
                }

                odc.Successful = true;
            }
        }

        public void LoadCachedData(SocialStorageData data)
        {
            using (var odc = new ODC("SocialDb", "LoadCachedData"))
            {
                // Each stored JSON row is deserialized and passed to CacheProfile or CacheFeeds; a
                // row that fails to deserialize throws and ends the load.
                foreach (DataRow row in _db.Select("SELECT Data FROM Profiles", null).Rows)
                {
                    data.CacheProfile(JsonConvert.DeserializeObject<SocialProfile>((string)row["Data"], _jsonSettings));
                }

                foreach (DataRow row in _db.Select("SELECT Data FROM Feeds", null).Rows)
                {
                    data.CacheFeeds(JsonConvert.DeserializeObject<SocialFeedsCollection>((string)row["Data"], _jsonSettings));
                }

                odc.Successful = true;
            }
        }

        /// <summary>
        /// Starts writing the changeset on a pool thread; false (and nothing done) while another flush runs.
        /// </summary>
        public bool TryFlushAsync(SocialStorageChangeset changeset)
        {
            // Check and set happen under one lock, so when two callers race here only one starts a
            // write; the other gets false and nothing is queued.
            lock (_flushLock)
            {
                if (_flushing)
                {
                    return false;
                }

                _flushing = true;
            }

            CommonUtils.QueueUserWorkItemSafe(_log, () =>
            {
                try
                {
                    Write(changeset);
                }
                finally
                {
                    // Cleared in finally so a failed write does not block later flushes.
                    lock (_flushLock)
                    {
                        _flushing = false;
                    }
                }
            });

            return true;
        }

        /// <summary>
        /// Writes the changeset now, after any flush still running.
        /// </summary>
        public void Flush(SocialStorageChangeset changeset)
        {
            // Holding _flushLock for the whole write also holds any TryFlushAsync call at its lock
            // until this write ends.
            lock (_flushLock)
            {
                Write(changeset);
            }
        }

        public IEnumerable<SocialEntityLogMessage> GetLogs(long[] entities)
        {
            // Null or empty input returns an empty array without touching the database.
            if (entities == null || entities.Length == 0)
            {
                return new SocialEntityLogMessage[0];
            }

            var parameters = new Dictionary<string, object>();
            // One placeholder per id: for [3, 7] the query gets IN (@e0, @e1) with @e0 = 3 and @e1
            // = 7, and the rows come back ordered by their Id.
            for (int i = 0; i < entities.Length; i++)
            {
                parameters["@e" + i] = entities[i];
            }

            var rows = _db.Select("SELECT EntityId, Time, Message FROM EntityLogs WHERE EntityId IN (" + string.Join(", ", parameters.Keys) + ") ORDER BY Id", parameters).Rows;
            return rows.Cast<DataRow>()
                .Select(row => new SocialEntityLogMessage(Convert.ToInt64(row["EntityId"]), row["Message"] as string, new DateTime(Convert.ToInt64(row["Time"]), DateTimeKind.Utc)))
                .ToList();
        }

        private void Write(SocialStorageChangeset changeset)
        {
            lock (_db)
            {
                // An empty changeset returns before any transaction is opened.
                if (changeset.GetChangesCount() == 0)
                {
                    return;
                }

                using (var odc = new ODC("SocialDb", "Flush"))
                {
                    // All changes commit together; on any failure the transaction is rolled back,
                    // the exception rethrown and Successful left unset.
                    _db.NonQuery("BEGIN TRANSACTION;", null);
                    try
                    {
                        WriteChanges(changeset);
                        _db.NonQuery("COMMIT;", null);
                    }
                    catch (Exception)
                    {
                        _db.NonQuery("ROLLBACK;", null);
                        throw;
                    }

                    odc.Successful = true;
                }
            }
        }

        /// <summary>
        /// Deletions run before insertions, so a pair that is both removed and added in one
        /// changeset ends up stored. Removing (Ann, 5) and adding (Ann, 5) deletes the row and
        /// inserts it again. Log messages are written last.
        /// </summary>
        private void WriteChanges(SocialStorageChangeset changeset)
        {
            foreach (var profileId in changeset.RemovedSocialProfiles)
            {
                if (profileId.IsEmpty)
                {
                    // A profile id without a user is matched by provider, entity and source data;
                    // IS is used instead of = so a null ConnectionSourceData matches a stored
                    // null.
                    Run("DELETE FROM EntityProfiles WHERE ProviderId = @p AND UserId IS NULL AND EntityId = @e AND ConnectionSourceData IS @d",
                        "@p", profileId.ProviderId, "@e", profileId.EntityId, "@d", profileId.ConnectionSourceData);
                }
                else
                {
                    // A profile with a user is removed from every entity by provider and user,
                    // together with its cached profile and feeds.
                    Run("DELETE FROM EntityProfiles WHERE ProviderId = @p AND UserId = @u", "@p", profileId.ProviderId, "@u", profileId.UserId);
                    Run("DELETE FROM Profiles WHERE ProviderId = @p AND UserId = @u", "@p", profileId.ProviderId, "@u", profileId.UserId);
                    Run("DELETE FROM Feeds WHERE ProviderId = @p AND UserId = @u", "@p", profileId.ProviderId, "@u", profileId.UserId);
                }
            }

            foreach (long entityId in changeset.RemovedEntities)
            {
                // Removing an entity clears its names, emails and profile links; cached Profiles
                // and Feeds rows are left as they are.
                Run("DELETE FROM EntityNames WHERE EntityId = @e", "@e", entityId);
                Run("DELETE FROM EntityEmails WHERE EntityId = @e", "@e", entityId);
                Run("DELETE FROM EntityProfiles WHERE EntityId = @e", "@e", entityId);
            }

            foreach (var pair in changeset.RemovedNames)
            {
                Run("DELETE FROM EntityNames WHERE Name = @n AND EntityId = @e", "@n", pair.Item1, "@e", pair.Item2);
            }

            foreach (var pair in changeset.RemovedEmails)
            {
                Run("DELETE FROM EntityEmails WHERE Email = @n AND EntityId = @e", "@n", pair.Item1, "@e", pair.Item2);
            }

            foreach (var pair in changeset.AddedNames)
            {
                // OR IGNORE skips a pair that the table's constraints reject instead of failing
                // the whole transaction.
                Run("INSERT OR IGNORE INTO EntityNames (Name, EntityId) VALUES (@n, @e)", "@n", pair.Item1, "@e", pair.Item2);
            }

            foreach (var pair in changeset.AddedEmails)
            {
                Run("INSERT OR IGNORE INTO EntityEmails (Email, EntityId) VALUES (@n, @e)", "@n", pair.Item1, "@e", pair.Item2);
            }

            foreach (var added in changeset.AddedProfilesToIds)
            {
                var profileId = added.Key;
                // OR REPLACE overwrites a row that clashes with the table's unique constraints;
                // FetchTime goes in as UTC ticks, so a Local or Unspecified value is converted
                // first.
                Run("INSERT OR REPLACE INTO EntityProfiles (EntityId, ProviderId, UserId, IsPublic, ConnectionSource, ConnectionSourceData, FetchTime) VALUES (@e, @p, @u, @pub, @s, @d, @t)",
                    "@e", added.Value, "@p", profileId.ProviderId, "@u", profileId.UserId, "@pub", profileId.IsPublicProfile ? 1 : 0,
                    "@s", (int)profileId.ConnectionSource, "@d", profileId.ConnectionSourceData, "@t", profileId.FetchTime.ToUniversalTime().Ticks);
            }

            foreach (var profile in changeset.UpdatedSocialProfiles.Values)
            {
                // The whole profile is stored as JSON under its provider and user id.
                Run("INSERT OR REPLACE INTO Profiles (ProviderId, UserId, Data) VALUES (@p, @u, @data)",
                    "@p", profile.Id.ProviderId, "@u", profile.Id.UserId, "@data", JsonConvert.SerializeObject(profile, _jsonSettings));
            }

            foreach (var feeds in changeset.UpdatedFeeds.Values)
            {
                Run("INSERT OR REPLACE INTO Feeds (ProviderId, UserId, Data) VALUES (@p, @u, @data)",
                    "@p", feeds.ProfileId.ProviderId, "@u", feeds.ProfileId.UserId, "@data", JsonConvert.SerializeObject(feeds, _jsonSettings));
            }

            foreach (var message in changeset.LogMessages)
            {
                // Plain INSERT: every message is appended as a new row, with its time in UTC
                // ticks.
                Run("INSERT INTO EntityLogs (EntityId, Time, Message) VALUES (@e, @t, @m)",
                    "@e", message.EntityId, "@t", message.Time.ToUniversalTime().Ticks, "@m", message.Message);
            }
        }

        private void Run(string sql, params object[] namesAndValues)
        {
            var parameters = new Dictionary<string, object>();
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                parameters[(string)namesAndValues[i]] = namesAndValues[i + 1];
            }

            _db.NonQuery(sql, parameters);
        }

        /// <summary>
        /// Only IdsToNames is checked, and the three per-entity containers are created together, so
        /// an id new here gets an empty name set, email set and profile map at once. The sets
        /// ignore case, and MaxEntityIdValue rises to the largest id loaded.
        /// </summary>
        private static void EnsureEntity(SocialStorageData data, long entityId)
        {
            if (!data.IdsToNames.ContainsKey(entityId))
            {
                data.IdsToNames[entityId] = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
                data.IdsToEmails[entityId] = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
                data.IdsToProfiles[entityId] = new Dictionary<string, SocialProfileId>();
            }

            data.MaxEntityIdValue = Math.Max(data.MaxEntityIdValue, entityId);
        }

        /// <summary>
        /// Returns the id set for key, creating and storing an empty one on first use.
        /// </summary>
        private static HashSet<long> GetOrAdd(Dictionary<string, HashSet<long>> map, string key)
        {
            HashSet<long> ids;
            if (!map.TryGetValue(key, out ids))
            {
                ids = new HashSet<long>();
                map[key] = ids;
            }

            return ids;
        }
    }
}
