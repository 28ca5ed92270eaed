using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using EltaRel;
using EltaRel.Components.Search;
using CommonUI.Branding;
using SolvaTra.Common;
using SolvaTra.Common.Config;
using SolvaTra.Common.Context;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Objects.SearchResults;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Outlook.Common.Events.Search;
using SolvaTra.Providers.Minevio;
using SolvaTra.Providers.Producteev;
using Xunit;

namespace SolvaTra.Tests.Search
{
    public class SuperSearchTests
    {
        private static readonly IntPtr Explorer = new IntPtr(0x5e9);
        private static readonly Assembly AddIn = typeof(SuperSearchComponent).Assembly;

        [Fact]
        public void ResultsOfEveryProducerReachTheirGroupsAndTheResultsList()
        {
            SolvaTraContext.Context = new OutlookContext { OfficeVersion = 16 };
            OutlookContext.Context.ProducteevManager = new ProducteevManager();
            SolvaTraContext.Context.ProvidersManager = new MinevioProviderManager();
            using (var list = (Control)Activator.CreateInstance(AddIn.GetType("EltaRel.UI.Search.SearchResultsListControl"), Explorer))
            {
                var search = new InvokeSearchEventArgs(Explorer, "budget");
                SolvaTraContext.Context.Invoke(this, search);
                Deliver(search.Guid, SocialDataTypes.MailContact, new ContactSearchResultItem { ContactName = "Carol King", AuthorMail = "carol@example.com", ContactEmails = new[] { "carol@example.com" }, ContactNames = new[] { "Carol King" } });
                Deliver(search.Guid, SocialDataTypes.Mail, new EmailResultItem { EntryId = "M1", Description = "Budget review", Time = DateTime.Now, Type = SocialDataTypes.EmailFirstRecipient });
                Deliver(search.Guid, SocialDataTypes.Attachment, new IndexingResultItem { EntryId = "M1", Title = "budget.txt", Type = SocialDataTypes.Attachment });
                Deliver(search.Guid, SocialDataTypes.Appointment);
                Deliver(search.Guid, SocialDataTypes.File, new MinevioSearchResultItem("Budget template", DateTime.Now, "srv1", 102, 201, "Frank", "document"));
                Deliver(search.Guid, SocialDataTypes.User, new MinevioSearchResultItem("Frank Budgeteer", DateTime.MinValue, "srv1", 3, 3, "Frank", "person"));

                var feeds = Feeds(list);
                Assert.Equal(new[] { "carol@example.com" }, feeds[SocialDataTypes.MailContact].Feeds.Select(f => f.AuthorMail));
                Assert.Equal(1, feeds[SocialDataTypes.Mail].TotalCount);
                Assert.Single(feeds[SocialDataTypes.Attachment].Feeds);
                Assert.Empty(feeds[SocialDataTypes.Appointment].Feeds);
                Assert.Equal(new[] { "Budget template", "Frank Budgeteer" }, feeds[SocialDataTypes.File].Feeds.Select(f => f.Title));
                Assert.All(feeds.Where(f => f.Key != SocialDataTypes.ProducteevTask), f => Assert.False(f.Value.InProgress));
            }
        }

        [Fact]
        public void AResultWithoutADateShowsNone()
        {
            SolvaTraContext.Context = new OutlookContext { OfficeVersion = 16 };
            SolvaTraContext.Context.ProvidersManager = new MinevioProviderManager();
            Type rowType = AddIn.GetType("EltaRel.UI.SearchFeeds.FeedMinevioItem");
            object row = Activator.CreateInstance(rowType, true);

            rowType.GetMethod("SetData").Invoke(row, new object[] { new MinevioSearchResultItem("Frank Budgeteer", DateTime.MinValue, "srv1", 3, 3, "Frank", "person") });

            Assert.Equal(string.Empty, ((global::CommonUI.LightUi.LightLabel)rowType.GetField("_timeLabel", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(row)).Text);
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

                SolvaTraContext.Context.Invoke(this, new SuperSearchPreviewItemDeletedEventArgs(Explorer, "m1"));

                var mails = Feeds(list)[SocialDataTypes.Mail];
                Assert.Equal(new[] { "M2" }, mails.Feeds.Select(f => ((EmailResultItem)f).EntryId));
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
                Deliver(first.Guid, SocialDataTypes.Mail, new EmailResultItem { EntryId = "M1", Description = "Buddy" });

                Assert.NotEqual(first.Guid, second.Guid);
                Assert.Empty(Feeds(list)[SocialDataTypes.Mail].Feeds);
            }
        }

        [Fact]
        public void StoppingIndexingEndsASubProcessThatMissesTheCloseRequest()
        {
            var bridge = (ComponentBase)Activator.CreateInstance(AddIn.GetType("EltaRel.Components.Indexing.IndexingBridgeComponent"), true);
            using (var process = Process.Start(new ProcessStartInfo("sleep", "30") { UseShellExecute = false }))
            {
                try
                {
                    SetField(bridge, "_process", Process.GetProcessById(process.Id));
                    SetField(bridge, "_closeProcessEvent", new EventWaitHandle(false, EventResetMode.ManualReset));

                    bridge.Dispose();

                    Assert.True(process.WaitForExit(5000));
                }
                finally
                {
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
            string enabled = ConfigManager.GetSetting(SettingName.SuperSearchEnabled);
            string firstDone = ConfigManager.GetSetting(SettingName.SuperSearchFirstInvocationDone);
            MethodInfo setFlag = typeof(AddinModule).GetMethod("SetSuperSerachEnableFlag", BindingFlags.Static | BindingFlags.NonPublic);
            try
            {
                ConfigManager.SetSetting(SettingName.SuperSearchEnabled, null);
                ConfigManager.SetSetting(SettingName.SuperSearchFirstInvocationDone, null);
                setFlag.Invoke(null, null);
                Assert.True(OutlookContext.Context.Capabilities.SuperSearchEnabled);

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
            string saved = ConfigManager.GetSetting(SettingName.Ex_UseOldSearchBar);
            var hotkey = (SolvaTraContextEventArgs)Activator.CreateInstance(AddIn.GetType("EltaRel.Components.Automation.Events.AutomationToggleSuperSearchEventArgs"), true);
            MethodInfo invoke = typeof(SolvaTraContext).GetMethods().Single(m => m.Name == "Invoke" && m.IsGenericMethod && m.GetParameters().Length == 2).MakeGenericMethod(hotkey.GetType());
            try
            {
                ConfigManager.SetSetting(SettingName.Ex_UseOldSearchBar, "True");
                using (new EltaRel.Components.Search.Regions.SearchToggleRegion())
                {
                    invoke.Invoke(SolvaTraContext.Context, new object[] { this, hotkey });
                    Assert.Equal("False", ConfigManager.GetSetting(SettingName.Ex_UseOldSearchBar));
                    invoke.Invoke(SolvaTraContext.Context, new object[] { this, hotkey });
                    Assert.Equal("True", ConfigManager.GetSetting(SettingName.Ex_UseOldSearchBar));
                }
            }
            finally
            {
                ConfigManager.SetSetting(SettingName.Ex_UseOldSearchBar, saved);
            }
        }

        private void Deliver(Guid guid, SocialDataTypes type, params SearchResultItem[] results)
        {
            SolvaTraContext.Context.Invoke(this, new SearchStartedEventArgs(Explorer, guid, "Test", type, "budget"));
            SolvaTraContext.Context.Invoke(this, new SearchResultsEventArgs(Explorer, guid, results, "Test", type));
            SolvaTraContext.Context.Invoke(this, new SearchCountResultEventArgs(Explorer, guid, "Test", type, results.Length));
        }

        private static System.Collections.Generic.Dictionary<SocialDataTypes, EltaRel.UI.Search.SearchResultsFeedsData> Feeds(Control list)
        {
            object handler = list.GetType().GetField("_searchResultsFeedsHandler", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(list);
            var feeds = (IEnumerable)handler.GetType().GetProperty("Feeds").GetValue(handler);
            return feeds.Cast<EltaRel.UI.Search.SearchResultsFeedsData>().ToDictionary(f => f.Type);
        }

        private static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }
    }
}
