/*
 * Checks the add-in's search flow, from a search request to the results list and its groups. The
 * first test gives the run its own config directory and mail store through environment variables,
 * seeds mail, discussion-provider and task-service data, builds the mail index, then starts the
 * producers on a client-like synchronization context and pumps messages until every feed has
 * finished. The other tests each install a fresh OutlookContext, send the list or a component
 * hand-made events, and read private state by reflection through Feeds and Field. All events are
 * keyed to the same Explorer handle, so the list, the context and the producers treat them as
 * belonging to one window.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using EltaRel;
using EltaRel.Components.Automation;
using EltaRel.Components.Search;
using CommonUI.Branding;
using SolvaTra.Common;
using SolvaTra.Common.Config;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Context;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Objects.SearchResults;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Win32;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Outlook.Common.Events.Search;
using SolvaTra.Outlook.Components.Indexing.Entities;
using SolvaTra.Providers.Minevio;
using SolvaTra.Providers.Producteev;
using Xunit;

namespace SolvaTra.Tests.Search
{
    public class SuperSearchTests
    {
        /// <summary>
        /// Handle identifying the window in every event and in GetExplorerContext; the tests only
        /// need the same value to be used everywhere.
        /// </summary>
        private static readonly IntPtr Explorer = new IntPtr(0x5e9);
        private static readonly Assembly AddIn = typeof(SuperSearchComponent).Assembly;

        [Fact]
        public void ResultsOfEveryProducerReachTheirGroupsAndTheResultsList()
        {
            // The user's app data and mail store are the test's own; the store's name is new, so is its index.
            string root = Path.Combine(Path.GetTempPath(), "solvatra-search-" + Guid.NewGuid().ToString("N"));
            string previousConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            string previousStore = Environment.GetEnvironmentVariable("SOLVATRA_MAIL_STORE");
            // The synchronization context is saved because the test installs its own and has to
            // restore it.
            SynchronizationContext previousContext = SynchronizationContext.Current;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
            Environment.SetEnvironmentVariable("SOLVATRA_MAIL_STORE", root);
            try
            {
                // A new store name on every run means the index is built from nothing.
                string store = Path.Combine(root, "Search" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(Path.Combine(store, "Inbox"));
                // store.ini marks the store as the default one.
                File.WriteAllText(Path.Combine(store, "store.ini"), "Kind=PstUnicode\nDefault=true\n");
                File.WriteAllText(Path.Combine(store, "Inbox", "m1.eml"), "From: Alice Smith <alice@example.test>\r\nTo: Bob Jones <bob@example.test>\r\n" +
                                  "Subject: Quarterly budget review\r\nDate: Wed, 01 May 2024 10:00:00 +0000\r\n\r\nPlease review it before Friday.\r\n");
                // AppDataPath now lies under the test's config directory, so the provider and
                // account files written here are the test's own.
                Directory.CreateDirectory(Path.Combine(CommonUtils.AppDataPath, "Minevio"));
                // A single account, srv1, whose data file is srv1.json.
                File.WriteAllText(Path.Combine(CommonUtils.AppDataPath, "Accounts.xml"), "<Accounts><Account id=\"srv1\" priority=\"1\"/></Accounts>");
                // Both the discussion subject and one person's name contain "budget", and both are
                // expected in the File group.
                File.WriteAllText(Path.Combine(CommonUtils.AppDataPath, "Minevio", "srv1.json"), @"{ ""server"": { ""displayName"": ""Team"", ""url"": ""http://localhost/minevio"", ""version"": ""6.5"" }, ""me"": 1,
                    ""people"": [ { ""id"": 1, ""name"": ""Ann Miller"", ""userName"": ""ann"" }, { ""id"": 3, ""name"": ""Frank Budgeteer"", ""userName"": ""frank"" } ],
                    ""discussions"": [ { ""id"": 201, ""subject"": ""Budget plan"", ""html"": ""<p>Draft</p>"", ""author"": 1, ""created"": ""2024-05-02T09:00:00Z"" } ] }");
                // The network's url is what the task link is built from; its one task title
                // contains "budget".
                File.WriteAllText(Path.Combine(CommonUtils.AppDataPath, "Producteev.json"), @"{ ""networks"": [ { ""id"": ""5a1b2c3d4e5f60718293a4b1"", ""title"": ""Acme Team"",
                    ""url"": ""http://localhost/acme"", ""me"": ""u1"", ""people"": [ { ""id"": ""u1"", ""firstname"": ""Dana"", ""lastname"": ""Fisher"" } ],
                    ""projects"": [ { ""id"": ""p1"", ""title"": ""Website"" } ], ""labels"": [],
                    ""tasks"": [ { ""id"": ""6b000000000000000000a001"", ""title"": ""Send the budget"", ""project"": ""p1"", ""creator"": ""u1"", ""status"": 1 } ] } ] }");
                // Reload makes the accounts manager read the new Accounts.xml before the providers
                // start.
                AccountsConfigManager.Reload();

                // The mail index, as the indexing sub-process builds it.
                using (var run = new Indexing.IndexingTests.IndexingRun(IndexingStartType.Restart))
                {
                    // The index has to be complete before searching, or the mail group could come
                    // back empty.
                    run.WaitUntilFinished();
                }

                // The producers as the add-in's components start them, their events raised on this thread as on the client's.
                SynchronizationContext.SetSynchronizationContext(new Addin.AddinStartTests.ClientThreadContext());
                SolvaTraContext.Context = new OutlookContext { OfficeVersion = 16 };
                SolvaTraContext.Context.InitSynchronizationContext();
                SolvaTraContext.Context.ProvidersManager = new MinevioProviderManager();
                OutlookContext.Context.ProducteevManager = new ProducteevManager();
                OutlookContext.Context.ProducteevManager.Initialize();
                // The producers start here, before the handlers and the list that receive their
                // events.
                new ServiceProviderSearch().InitializeAsync();
                using (new IndexSearchHandler())
                using ((IDisposable)Activator.CreateInstance(AddIn.GetType("EltaRel.Components.Producteev.ProducteevSearchHandler"), true))
                using (var list = (Control)Activator.CreateInstance(AddIn.GetType("EltaRel.UI.Search.SearchResultsListControl"), Explorer))
                {
                    // What the search bar sends on Enter; the super search component makes it the window's current search.
                    var search = new InvokeSearchEventArgs(Explorer, "budget");
                    // SearchGuid is set before the search is sent so that its results count as the
                    // window's current search.
                    OutlookContext.Context.GetExplorerContext(Explorer).SearchGuid = search.Guid;
                    SolvaTraContext.Context.Invoke(this, search);
                    // Waits up to 30 seconds while any feed is still in progress or holds more
                    // rows than its reported total, which is the case until its count result
                    // arrives.
                    DateTime deadline = DateTime.UtcNow.AddSeconds(30);
                    while (Feeds(list).Values.Any(f => f.InProgress || f.TotalCount < f.Feeds.Count) && DateTime.UtcNow < deadline)
                    {
                        Application.DoEvents();
                        Thread.Sleep(20);
                    }

                    var feeds = Feeds(list);
                    // The mail feed is matched on its description, the mail's subject.
                    Assert.Equal(new[] { "Quarterly budget review" }, feeds[SocialDataTypes.Mail].Feeds.Select(f => f.Description));
                    // The discussion and the person both land in the File group; titles are sorted
                    // because arrival order varies.
                    Assert.Equal(new[] { "Budget plan", "Frank Budgeteer" }, feeds[SocialDataTypes.File].Feeds.Select(f => f.Title).OrderBy(t => t));
                    // The task link is the network's url, then "/tasks/", then the task id.
                    Assert.Equal("http://localhost/acme/tasks/6b000000000000000000a001", feeds[SocialDataTypes.ProducteevTask].Feeds.Single().Link);
                    object taskRow = ((IList)Field(Field(Field(list, "_feedsGroups"), "_producteevTasksGroup"), "_items"))[0];
                    // The time label of the first task row is empty because the seeded task
                    // carries no date.
                    Assert.Equal(string.Empty, ((global::CommonUI.LightUi.LightLabel)Field(taskRow, "_timeLabel")).Text);
                }
            }
            finally
            {
                // Reload again so accounts are reread from the restored config directory.
                SynchronizationContext.SetSynchronizationContext(previousContext);
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previousConfig);
                Environment.SetEnvironmentVariable("SOLVATRA_MAIL_STORE", previousStore);
                AccountsConfigManager.Reload();
            }
        }

        [Fact]
        public void AFeedSelectedInAWindowWithoutASearchIsNotPreviewed()
        {
            // The window has no current search; the test passes when neither selection throws,
            // since it makes no assertions.
            SolvaTraContext.Context = new OutlookContext { OfficeVersion = 16 };
            var component = new SuperSearchComponent();
            MethodInfo selected = typeof(SuperSearchComponent).GetMethod("OnFeedSelectedEvent", BindingFlags.Instance | BindingFlags.NonPublic);
            selected.Invoke(component, new object[] { this, new Office.Common.ContextEvents.FeedSelectedEventArgs(new SearchResultItem { Type = SocialDataTypes.File }, Explorer) });
            selected.Invoke(component, new object[] { this, new Office.Common.ContextEvents.FeedSelectedEventArgs(new IndexingResultItem { Type = SocialDataTypes.EmailFirstRecipient, EntryId = "M1" }, Explorer) });
        }

        [Fact]
        public void APointBelowTheLastConversationLineHoversNone()
        {
            var mail = new EmailResultItem { SenderName = "Ann", Description = "Plan", Time = DateTime.Now };
            // Two conversation lines are shown below the mail once conversations are expanded.
            mail.ConversationItems = new System.Collections.Generic.List<EmailResultItem> { new EmailResultItem { SenderName = "Bob" }, new EmailResultItem { SenderName = "Cy" } };
            Type rowType = typeof(AddinModule).Assembly.GetType("EltaRel.UI.SearchFeeds.FeedEmailItem", true);
            var row = (global::CommonUI.LightUi.LightComponent)Activator.CreateInstance(rowType, true);
            // A width is set before Layout, which positions the conversation lines.
            row.Width = 300;
            rowType.GetMethod("SetData").Invoke(row, new object[] { mail });
            rowType.GetMethod("ToggleShowConversations", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(row, null);
            rowType.GetMethod("Layout", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(row, null);
            // The point sits at Height - 1, on the row's bottom edge and below the last
            // conversation line.
            rowType.GetMethod("MouseMove", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(row, new object[] { new MouseEventArgs(MouseButtons.None, 0, 100, row.Height - 1, 0) });
            // -1 means no conversation line is hovered.
            Assert.Equal(-1, (int)Field(row, "_hoveredConvItemIndex"));
        }

        [Fact]
        public void ADeletedPreviewItemLeavesTheMailGroup()
        {
            SolvaTraContext.Context = new OutlookContext { OfficeVersion = 16 };
            OutlookContext.Context.ProducteevManager = new ProducteevManager();
            using (var list = (Control)Activator.CreateInstance(AddIn.GetType("EltaRel.UI.Search.SearchResultsListControl"), Explorer))
            {
                var search = new InvokeSearchEventArgs(Explorer, "budget");
                SolvaTraContext.Context.Invoke(this, search);
                Deliver(search.Guid, SocialDataTypes.Mail, new EmailResultItem { EntryId = "M1", Description = "Budget review" }, new EmailResultItem { EntryId = "M2", Description = "Budget plan" });

                // The lowercase "m1" still removes M1, so the entry id is matched without regard
                // to case.
                SolvaTraContext.Context.Invoke(this, new SuperSearchPreviewItemDeletedEventArgs(Explorer, "m1"));

                var mails = Feeds(list)[SocialDataTypes.Mail];
                Assert.Equal(new[] { "M2" }, mails.Feeds.Select(f => ((EmailResultItem)f).EntryId));
                // The total drops from 2 to 1 together with the removed row.
                Assert.Equal(1, mails.TotalCount);
            }
        }

        [Fact]
        public void EverySearchIsANewOperationSoLateResultsOfTheLastOneAreDropped()
        {
            SolvaTraContext.Context = new OutlookContext { OfficeVersion = 16 };
            OutlookContext.Context.ProducteevManager = new ProducteevManager();
            using (var list = (Control)Activator.CreateInstance(AddIn.GetType("EltaRel.UI.Search.SearchResultsListControl"), Explorer))
            {
                var first = new InvokeSearchEventArgs(Explorer, "bud");
                SolvaTraContext.Context.Invoke(this, first);
                var second = new InvokeSearchEventArgs(Explorer, "budget");
                SolvaTraContext.Context.Invoke(this, second);
                // Results for the first search arrive only after the second has started.
                Deliver(first.Guid, SocialDataTypes.Mail, new EmailResultItem { EntryId = "M1", Description = "Buddy" });

                // Each request gets its own guid, and results carrying an older guid are dropped.
                Assert.NotEqual(first.Guid, second.Guid);
                Assert.Empty(Feeds(list)[SocialDataTypes.Mail].Feeds);
            }
        }

        [Fact]
        public void StoppingIndexingEndsASubProcessThatMissesTheCloseRequest()
        {
            var bridge = (ComponentBase)Activator.CreateInstance(AddIn.GetType("EltaRel.Components.Indexing.IndexingBridgeComponent"), true);
            // The child process would sleep 30 seconds, far longer than the 5-second wait below.
            using (var process = Process.Start(new ProcessStartInfo("sleep", "30") { UseShellExecute = false }))
            {
                try
                {
                    // A second Process object for the same child is placed in the bridge, as if
                    // the bridge had started it.
                    SetField(bridge, "_process", Process.GetProcessById(process.Id));
                    // This close event is never set by anyone, so the child cannot notice a close
                    // request.
                    SetField(bridge, "_closeProcessEvent", new EventWaitHandle(false, EventResetMode.ManualReset));

                    bridge.Dispose();

                    // Disposing the bridge must end the child within 5 seconds.
                    Assert.True(process.WaitForExit(5000));
                }
                finally
                {
                    // Kills the child if the assertion failed, so it does not outlive the test.
                    if (!process.HasExited)
                    {
                        process.Kill();
                    }
                }
            }
        }

        [Fact]
        public void SuperSearchIsEnabledOnFirstUseOnlyAndAfterwardsFollowsTheUsersChoice()
        {
            SolvaTraContext.Context = new OutlookContext { OfficeVersion = 16 };
            // Both settings are saved and restored in finally, since the test changes them.
            string enabled = ConfigManager.GetSetting(SettingName.SuperSearchEnabled);
            string firstDone = ConfigManager.GetSetting(SettingName.SuperSearchFirstInvocationDone);
            MethodInfo setFlag = typeof(AddinModule).GetMethod("SetSuperSerachEnableFlag", BindingFlags.Static | BindingFlags.NonPublic);
            try
            {
                // With neither setting present, the first run turns super search on.
                ConfigManager.SetSetting(SettingName.SuperSearchEnabled, null);
                ConfigManager.SetSetting(SettingName.SuperSearchFirstInvocationDone, null);
                setFlag.Invoke(null, null);
                Assert.True(OutlookContext.Context.Capabilities.SuperSearchEnabled);

                // An explicit "False" then wins, and later runs keep the user's choice.
                ConfigManager.SetSetting(SettingName.SuperSearchEnabled, "False");
                setFlag.Invoke(null, null);
                Assert.False(OutlookContext.Context.Capabilities.SuperSearchEnabled);
            }
            finally
            {
                ConfigManager.SetSetting(SettingName.SuperSearchEnabled, enabled);
                ConfigManager.SetSetting(SettingName.SuperSearchFirstInvocationDone, firstDone);
            }
        }

        [Fact]
        public void TheToggleHotkeySwitchesTheSearchBarAndKeepsTheChoice()
        {
            SolvaTraContext.Context = new OutlookContext { OfficeVersion = 16, BrandingManager = new BrandingManager() };
            // The setting is saved here and restored in finally.
            string saved = ConfigManager.GetSetting(SettingName.Ex_UseOldSearchBar);
            var automation = new AutomationComponent();
            // Ctrl+Alt+R as the component's keyboard hook reports a press of it.
            var ctrlAltR = new KeyboardShorcutPressedEventArgs(new KeyboardShortcut(true, false, true, Keys.R, null), IntPtr.Zero);
            MethodInfo pressed = typeof(AutomationComponent).GetMethod("OnKeyboardShortcutPressed", BindingFlags.Instance | BindingFlags.NonPublic);
            try
            {
                // The test starts from the old search bar, so the first press switches to the new
                // one.
                ConfigManager.SetSetting(SettingName.Ex_UseOldSearchBar, "True");
                automation.Initialize();
                // The toggle region exists while the shortcut is pressed, and its disposal ends
                // the test's use of it.
                using (new EltaRel.Components.Search.Regions.SearchToggleRegion())
                {
                    pressed.Invoke(automation, new object[] { null, ctrlAltR });
                    // The switch completes asynchronously, so each press is followed by up to 10
                    // seconds of spinning for the stored setting to flip.
                    Assert.True(SpinWait.SpinUntil(() => ConfigManager.GetSetting(SettingName.Ex_UseOldSearchBar) == "False", 10000));
                    pressed.Invoke(automation, new object[] { null, ctrlAltR });
                    Assert.True(SpinWait.SpinUntil(() => ConfigManager.GetSetting(SettingName.Ex_UseOldSearchBar) == "True", 10000));
                }
            }
            finally
            {
                automation.Dispose();
                ConfigManager.SetSetting(SettingName.Ex_UseOldSearchBar, saved);
            }
        }

        /// <summary>
        /// Raises the three events a producer raises, in order (started, results, count), all under
        /// the same guid and type.
        /// </summary>
        private void Deliver(Guid guid, SocialDataTypes type, params SearchResultItem[] results)
        {
            SolvaTraContext.Context.Invoke(this, new SearchStartedEventArgs(Explorer, guid, "Test", type, "budget"));
            SolvaTraContext.Context.Invoke(this, new SearchResultsEventArgs(Explorer, guid, results, "Test", type));
            SolvaTraContext.Context.Invoke(this, new SearchCountResultEventArgs(Explorer, guid, "Test", type, results.Length));
        }

        /// <summary>
        /// Reads the list's feed groups keyed by their type; ToDictionary throws if two groups
        /// share a type.
        /// </summary>
        private static System.Collections.Generic.Dictionary<SocialDataTypes, EltaRel.UI.Search.SearchResultsFeedsData> Feeds(Control list)
        {
            object handler = Field(list, "_searchResultsFeedsHandler");
            var feeds = (IEnumerable)handler.GetType().GetProperty("Feeds").GetValue(handler);
            return feeds.Cast<EltaRel.UI.Search.SearchResultsFeedsData>().ToDictionary(f => f.Type);
        }

        /// <summary>
        /// Writes a private instance field of the given object.
        /// </summary>
        private static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        /// <summary>
        /// Reads a private instance field; a wrong name gives a NullReferenceException.
        /// </summary>
        private static object Field(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }
    }
}
