/*
 * These tests run the social manager against a per-test app-data folder holding an accounts file
 * and one data file per network, with the manager wired into the shared context as the bar does
 * it. Each test raises a contact-selected event for a distinct explorer handle and reads the data
 * context that the manager keeps for that explorer. Providers fill that context on their own
 * threads, so assertions poll it instead of reading it once. Disposal restores the environment
 * variable and reloads the accounts, so later tests in the process see the earlier configuration
 * again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using SolvaTra.Common.Cache;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Objects.Social;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Social;
using SolvaTra.Providers.Minevio;
using SolvaTra.Providers.Producteev;
using Xunit;

namespace SolvaTra.Tests.SocialBar
{
    /// <summary>
    /// The social manager as the social bar component starts it: accounts from Accounts.xml, the
    /// networks' data files, the social store, and contacts selected in explorers. The user's
    /// app-data folder is a folder of the test's own (XDG_CONFIG_HOME), so no other run shares its files.
    /// </summary>
    public class SocialManagerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the GUID gives every test its own folder.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "solvatra-social-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Kept so Dispose can put back whatever value the process had before, including null.
        /// </summary>
        private readonly string _previousConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private readonly SocialManager _manager;

        public SocialManagerTests()
        {
            // This is set before the first Write, because Write builds its path from
            // CommonUtils.AppDataPath.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _root);
            // Two accounts, one Twitter and one LinkedIn; both network files describe the same
            // contact by email, so one selection can match a profile on each network.
            Write("Accounts.xml", "<Accounts><Account type=\"Twitter\" id=\"tw1\"/><Account type=\"LinkedIn\" id=\"li1\"/></Accounts>");
            Write(Path.Combine("Networks", "Twitter.xml"),
                  "<Network><Profile id=\"tw-ann\" name=\"Ann Lee\" email=\"ann@example.com\" title=\"Tweets\"><Post id=\"1\" time=\"2020-01-02T10:00:00Z\">Hello</Post></Profile></Network>");
            Write(Path.Combine("Networks", "LinkedIn.xml"),
                  "<Network><Profile id=\"li-ann\" name=\"Ann Lee\" email=\"ann@example.com\" title=\"Engineer\" company=\"Initech\"/></Network>");
            // The accounts are loaded from the file just written; without this the manager would
            // start from whatever configuration was loaded earlier.
            AccountsConfigManager.Reload();

            SolvaTraContext.Context = new OutlookContext();
            SolvaTraContext.Context.ProvidersManager = new MinevioProviderManager();
            SolvaTraContext.Context.ImageCacheManager = new DiskImageCacheManager();
            OutlookContext.Context.ProducteevManager = new ProducteevManager();
            // The manager is registered on the context before Initialize runs, with the providers,
            // image cache and task manager already in place.
            _manager = new SocialManager();
            OutlookContext.Context.SocialManager = _manager;
            _manager.Initialize();
        }

        public void Dispose()
        {
            _manager.Dispose();
            // The manager is disposed first, while the variable still points at this test's
            // folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _previousConfigHome);
            // The folder stays: paths that parts read once (the cache file, the social store) may point into it.
            AccountsConfigManager.Reload();
        }

        [Fact]
        public void SelectingAContactFillsTheBarFromTheNetworks()
        {
            SocialBarDataContext data = Select(new IntPtr(0x5100), "Ann Lee", "ann@example.com", false);

            // The two profiles come from different providers, so the test waits for both rather
            // than checking them in turn.
            Assert.True(Eventually(() => data.TwitterProfile != null && data.LinkinProfile != null));
            Assert.Equal("ann@example.com", data.ContactEmail);
            // Only the LinkedIn file carries a company, so this value shows that the LinkedIn
            // profile was merged in.
            Assert.Equal("Initech", data.ContactCompany);
        }

        [Fact]
        public void SelectingAContactForTheFullBarFetchesItsPublicFeed()
        {
            // The last argument asks for feeds; the Twitter file holds exactly one post.
            SocialBarDataContext data = Select(new IntPtr(0x5200), "Ann Lee", "ann@example.com", true);

            Assert.True(Eventually(() => data.PublicFeeds.Count == 1));
            Assert.Equal("Hello", data.PublicFeeds[0].Text);
        }

        [Fact]
        public void LinkingAProfileOfAnotherContactNeedsAResolutionAndCanBeUndone()
        {
            SocialBarDataContext ann = Select(new IntPtr(0x5300), "Ann Lee", "ann@example.com", false);
            Assert.True(Eventually(() => ann.TwitterProfile != null));
            SocialProfileId annTwitter = ann.TwitterProfile.Id;
            var bobExplorer = new IntPtr(0x5301);
            SocialBarDataContext bob = Select(bobExplorer, "Bob Stone", "bob@example.com", false);
            // Bob appears in neither network file, so his selection ends in the not-found state.
            Assert.True(Eventually(() => bob.IsUserNotFound));

            // Ann's Twitter profile is already linked to her, so the Fail resolution throws and
            // names the entity that holds it.
            var conflict = Assert.Throws<SocialProfileAlreadyLinked>(() => _manager.LinkProfile(bobExplorer, annTwitter, LinkProfileConflictResolution.Fail));
            Assert.Equal(_manager.GetEntityId(new Contact("ann@example.com", "Ann Lee")), conflict.EntityId);

            _manager.LinkProfile(bobExplorer, annTwitter, LinkProfileConflictResolution.ForceLink);
            Assert.True(Eventually(() => bob.TwitterProfile != null));
            // ForceLink moves the link: Ann's summary no longer lists a Twitter profile.
            Assert.DoesNotContain(_manager.GetSummary(conflict.EntityId).Profiles, p => p.Id.ProviderId == "Twitter");

            // Linking an empty Twitter id removes Bob's link; this call returns only after his
            // data context and summary have dropped the profile.
            _manager.LinkProfile(bobExplorer, SocialProfileId.GetEmpty("Twitter", SocialConnectionSource.YourChoice, "unlinked"), LinkProfileConflictResolution.Fail);
            Assert.Null(bob.TwitterProfile);
            Assert.DoesNotContain(_manager.GetSummary(_manager.GetEntityId(new Contact("bob@example.com", "Bob Stone"))).Profiles, p => p.Id.ProviderId == "Twitter");
        }

        [Fact]
        public void DeletingAnAccountRemovesItsProviderAndAFileThatCannotBeReadKeepsThem()
        {
            // The XML is cut off partway; the manager still has its providers after the failed
            // reload.
            Write("Accounts.xml", "<Accounts><Account type=\"Twitter\"");
            AccountsConfigManager.Reload();
            Assert.False(_manager.IsEmpty());

            Write("Accounts.xml", "<Accounts/>");
            AccountsConfigManager.Reload();

            // A well-formed file with no accounts leaves the manager with nothing.
            Assert.True(_manager.IsEmpty());
        }

        private SocialBarDataContext Select(IntPtr explorer, string name, string email, bool feedsRequired)
        {
            var selected = new ContactSelectedEventArgs(name, email, new List<Contact>(), feedsRequired, explorer);
            // The explorer context is given the event's Guid before the event is raised.
            OutlookContext.Context.GetExplorerContext(explorer).ContactChangeGuid = selected.Guid;
            SolvaTraContext.Context.Invoke(this, selected);
            return _manager.GetDataContext(explorer);
        }

        private void Write(string relativePath, string content)
        {
            string path = Path.Combine(CommonUtils.AppDataPath, relativePath);
            // This creates the Networks subfolder on first use; if the folder already exists,
            // nothing changes.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
        }

        /// <summary>
        /// The providers report on their own threads; a read that meets one of them writing is tried again.
        /// </summary>
        private static bool Eventually(Func<bool> condition)
        {
            // This polls for at most 10000 ms and returns false on timeout, so the Assert.True
            // around it fails instead of hanging.
            return SpinWait.SpinUntil(() =>
            {
                try
                {
                    return condition();
                }
                catch (InvalidOperationException)
                {
                    return false;
                }
            }, 10000);
        }
    }
}
