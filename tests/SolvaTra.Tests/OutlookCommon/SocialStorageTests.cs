/*
 * Checks that the social storage keeps entities, linked profiles, cached profiles and logs in its
 * database file across reopening. Each test instance gets its own temporary database path through
 * the static FileNameForTesting hook, which Dispose clears again. Open blocks until the handler
 * signals that loading has finished. Each using block disposes the handler before the next Open,
 * so later reads come from the file.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Objects.Social;
using SolvaTra.Outlook.Common.Social.Storage;
using Xunit;

namespace SolvaTra.Tests.OutlookCommon
{
    public class SocialStorageTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID per test instance keeps tests from sharing a database.
        /// </summary>
        private readonly string _dbPath = Path.Combine(Path.GetTempPath(), "SocialDb-" + Guid.NewGuid() + ".db");

        public SocialStorageTests()
        {
            // Static, so it affects every storage opened until Dispose resets it.
            SocialDb.FileNameForTesting = _dbPath;
        }

        public void Dispose()
        {
            SocialDb.FileNameForTesting = null;
        }

        private static SocialStorageHandler Open()
        {
            var loaded = new ManualResetEvent(false);
            var storage = new SocialStorageHandler(loaded);
            // Fails the test if loading does not finish within ten seconds.
            Assert.True(loaded.WaitOne(10000));
            return storage;
        }

        [Fact]
        public void EntitiesProfilesAndLogsSurviveAReopen()
        {
            var ann = new Contact("ann@example.com", "Ann Lee");
            var profileId = new SocialProfileId("LinkedIn", "ann-lee", true, SocialConnectionSource.Search, "ann@example.com");
            var twitterId = new SocialProfileId("Twitter", "ann", true, SocialConnectionSource.Search, "ann@example.com");
            long entityId;
            using (var storage = Open())
            {
                entityId = storage.GetEntityId(ann);
                storage.LinkProfileToEntity(entityId, profileId);
                // Two networks linked to one entity are looked up separately by network name.
                storage.LinkProfileToEntity(entityId, twitterId);
                storage.CacheSocialProfile(new SocialProfile(profileId, "Ann Lee") { Title = "Engineer" });
            }

            using (var storage = Open())
            {
                Assert.Equal(entityId, storage.GetEntityId(ann, false));
                Assert.Equal(profileId, storage.GetProfileId(entityId, "LinkedIn"));
                Assert.Equal(twitterId, storage.GetProfileId(entityId, "Twitter"));
                Assert.Equal("Engineer", storage.GetSocialProfile(profileId).Title);
                // Creating the entity also wrote a log entry, which must survive the reopen too.
                Assert.Contains(storage.GetLogs(entityId), m => m.Message.Contains("Social entity created"));
            }
        }

        [Fact]
        public void ANotFoundLookupIsKeptWhenTheLookupIsRepeated()
        {
            var carl = new Contact("carl@example.com", "Carl");
            long entityId;
            using (var storage = Open())
            {
                entityId = storage.GetEntityId(carl);
                // An empty id with source NotExisting records that a LinkedIn lookup found
                // nothing.
                storage.LinkProfileToEntity(entityId, SocialProfileId.GetEmpty("LinkedIn", SocialConnectionSource.NotExisting, "carl@example.com"));
            }

            using (var storage = Open())
            {
                // Linking the same empty result again in a new session must not drop the earlier
                // record.
                storage.LinkProfileToEntity(entityId, SocialProfileId.GetEmpty("LinkedIn", SocialConnectionSource.NotExisting, "carl@example.com"));
            }

            using (var storage = Open())
            {
                Assert.True(storage.GetProfileId(entityId, "LinkedIn").IsEmpty);
            }
        }

        [Fact]
        public void CombinedEntitiesStayCombinedAfterAReopen()
        {
            long destination;
            using (var storage = Open())
            {
                long source = storage.GetEntityId(new Contact("bob@example.com", "Bob"));
                destination = storage.GetEntityId(new Contact("robert@example.com", "Robert"));
                storage.CombineEntities(source, destination);
            }

            using (var storage = Open())
            {
                Assert.Equal(destination, storage.GetEntityId(new Contact("bob@example.com", "Bob"), false));
                // Robert's address with Bob's name still resolves to the combined entity, so the
                // lookup follows the email.
                Assert.Equal(destination, storage.GetEntityId(new Contact("robert@example.com", "Bob"), false));
            }
        }

        [Fact]
        public void AnEmailSharedByTwoPeopleIsBlacked()
        {
            using (var storage = Open())
            {
                storage.GetEntityId(new Contact("team@example.com", "Ann"));
                // Two different names on one address make it a shared address.
                storage.GetEntityId(new Contact("team@example.com", "Bob"));

                Assert.True(storage.IsEmailBlacked("team@example.com"));
                // An address never stored is not blacked.
                Assert.False(storage.IsEmailBlacked("ann@example.com"));
            }
        }
    }
}
