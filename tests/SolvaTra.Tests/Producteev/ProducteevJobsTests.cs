using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CommonUI.LightUi;
using EltaRel.Components.JView.JsonWrap;
using EltaRel.UI.JView;
using EltaRel.UI.Producteev;
using Newtonsoft.Json.Linq;
using Office.Common.Ribbon;
using SolvaTra.Common.Context;
using SolvaTra.Common.Objects.Producteev;
using SolvaTra.Common.Objects.SearchResults;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.CustomRegions;
using SolvaTra.Outlook.Common.Interop;
using SolvaTra.Outlook.Common.OutlookEvents;
using SolvaTra.Outlook.Common.Strings;
using SolvaTra.Providers.Producteev;
using SolvaTra.Stubs.Outlook;
using SolvatraRedLib;
using Xunit;

namespace SolvaTra.Tests.Producteev
{
    /// <summary>
    /// The task jobs as the add-in's components run them, over the task service stand-in's data file
    /// (saved and put back around each test).
    /// </summary>
    public class ProducteevJobsTests : IDisposable
    {
        private const string Acme = "5a1b2c3d4e5f60718293a4b1";
        private const string Home = "5a1b2c3d4e5f60718293a4b2";
        private const string Landing = "6b000000000000000000a001";
        private const string Lawn = "6b000000000000000000b001";

        private static readonly Assembly _eltaRel = typeof(EltaRel.AddinModule).Assembly;

        private readonly string _dataPath = Path.Combine(CommonUtils.AppDataPath, "Producteev.json");
        private readonly string _saved;

        public ProducteevJobsTests()
        {
            _saved = File.Exists(_dataPath) ? File.ReadAllText(_dataPath) : null;
            File.WriteAllText(_dataPath, @"{ ""networks"": [
                { ""id"": """ + Acme + @""", ""title"": ""Acme Team"", ""me"": ""u1"",
                  ""people"": [ { ""id"": ""u1"", ""firstname"": ""Dana"", ""lastname"": ""Fisher"", ""email"": ""dana@acme.example"" } ],
                  ""projects"": [ { ""id"": ""p1"", ""title"": ""Website"" } ], ""labels"": [],
                  ""tasks"": [ { ""id"": """ + Landing + @""", ""title"": ""Redesign the landing page"", ""project"": ""p1"", ""creator"": ""u1"", ""status"": 1 } ] },
                { ""id"": """ + Home + @""", ""title"": ""Home"", ""me"": ""u1"", ""people"": [], ""projects"": [ { ""id"": ""p2"", ""title"": ""Garden"" } ], ""labels"": [],
                  ""tasks"": [ { ""id"": """ + Lawn + @""", ""title"": ""Mow the lawn"", ""project"": ""p2"", ""creator"": ""u1"", ""status"": 1 } ] } ] }");
            SolvaTraContext.Context = new OutlookContext();
            OutlookContext.Context.ProducteevManager = new ProducteevManager();
            OutlookContext.Context.ProducteevManager.Initialize();
        }

        public void Dispose()
        {
            if (_saved == null)
            {
                File.Delete(_dataPath);
            }
            else
            {
                File.WriteAllText(_dataPath, _saved);
            }
        }

        [Fact]
        public void TasksGalleryListsEveryNetworkByNameAndId()
        {
            MethodInfo callback = _eltaRel.GetType("EltaRel.Components.Producteev.ProducteevComponent")
                                          .GetMethod("OnRibbonGalleryCallback", BindingFlags.Static | BindingFlags.NonPublic);
            Func<RibbonPropertiesCallback, object, object> ask = (property, data) =>
                callback.Invoke(null, new[] { new RibbonCallbackArgs(property, new RibbonControl("gallery", null, null), data) });

            Assert.Equal(true, ask(RibbonPropertiesCallback.Visible, null));
            Assert.Equal(2, ask(RibbonPropertiesCallback.ItemsCount, null));
            Assert.Equal(new object[] { Acme, Home }, new[] { ask(RibbonPropertiesCallback.ItemsIds, 0), ask(RibbonPropertiesCallback.ItemsIds, 1) });
            Assert.Equal("Home", ask(RibbonPropertiesCallback.ItemsLabels, 1));
        }

        [Fact]
        public void NotificationMailPreviewFindsTheTaskItsNoteAndItsNetwork()
        {
            string note = new string('c', 24);
            object item = NotificationItem("no-reply+t-" + Lawn + "-a-" + note + "@producteev.com");

            Assert.Equal(Lawn, Get(item, "TaskId"));
            Assert.Equal(note, Get(item, "SelectedItemId"));
            Assert.Equal(Home, Get(item, "NetworkId"));
            Assert.Equal(Acme, Get(NotificationItem("no-reply+t-" + Landing + "@producteev.com"), "NetworkId"));
            Assert.Null(NotificationItem("Omar Haddad"));
        }

        [Fact]
        public void AppointmentMadeFromANewTaskOpensThatTask()
        {
            InClient(application =>
            {
                JsonObject task = OutlookContext.Context.ProducteevManager.GetProviderById(Acme).TaskService.CreateTaskSync("p1", "Book the venue", null);
                string taskId = task["task"].GetString("id");
                // What the task preview's "add to calendar" runs, the preview showing the task of a notification mail.
                Type actionsType = _eltaRel.GetType("EltaRel.Components.JView.ProducteevInlineActions");
                object preview = Activator.CreateInstance(actionsType, new object[] { null, null });
                actionsType.GetMethod("SetTaskItem").Invoke(preview, new[] { NotificationItem("no-reply+t-" + taskId + "@producteev.com"), new ProducteevJViewJson(task) });
                ((IProducteevInlineActions)preview).AddToCalendar();

                OutlookInspector inspector = application.Inspectors.OpenWindows.Single();
                var appointment = (OutlookAppointmentItem)inspector.CurrentItem;
                Assert.Equal(string.Format(OStrings.O_Producteev_AddToCalendar_Subject, "Book the venue"), appointment.Subject);
                // The task panel the add-in puts into that window for it; it names the task once the service answers.
                Assert.True((bool)_eltaRel.GetType("EltaRel.Components.Producteev.ProducteevComponent").GetMethod("OnInjectInspectorRegionChecker", BindingFlags.Static | BindingFlags.NonPublic)
                                          .Invoke(null, new object[] { inspector, appointment }));
                using (var region = (InspectorCustomRegionControlBase)Activator.CreateInstance(_eltaRel.GetType("EltaRel.Components.Producteev.ProducteevAppointmentInspectorRegion")))
                {
                    region.Inspector = inspector;
                    region.Initialize();
                    object panel = Field(region, "_control");
                    var link = (LightLabelLinkLabel)Field(panel, "_taskLabel");
                    string label = string.Format(OStrings.O_Producteev_AppointmentFooter_AssociatedTaskLabel, "Book the venue");
                    for (int i = 0; i < 200 && link.Text != label; i++)
                    {
                        Thread.Sleep(50);
                    }
                    Assert.Equal(label, link.Text);
                    // What a click on its link runs.
                    panel.GetType().GetMethod("OnTaskLabelClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, new object[] { link, 0, null });
                }

                Form form = System.Windows.Forms.Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "JViewForm");
                object shown = Field(Field(form, "_jViewHandler"), "_currentItem");
                form.Close();
                Assert.Equal(taskId, Get(shown, "TaskId"));
                Assert.Equal(Acme, Get(shown, "NetworkId"));
            });
        }

        [Fact]
        public void SearchResultRowShowsOnlyCompletedTasksAsDone()
        {
            Type rowType = _eltaRel.GetType("EltaRel.UI.SearchFeeds.FeedProducteevTaskItem");
            Func<ProducteevStatus, string> glyph = status =>
            {
                object row = Activator.CreateInstance(rowType, true);
                rowType.GetMethod("SetData").Invoke(row, new object[]
                {
                    new ProducteevTaskSearchResultItem("Task", DateTime.Now, Landing, Acme, "Acme Team", "Website", "Dana Fisher", status)
                });
                return ((global::CommonUI.LightUi.LightLabel)rowType.GetField("_iconImage", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(row)).Text;
            };

            Assert.Equal(global::CommonUI.ProducteevFontCharacters.Checked.ToString(), glyph(ProducteevStatus.Completed));
            Assert.Equal(global::CommonUI.ProducteevFontCharacters.Unchecked.ToString(), glyph(ProducteevStatus.New));
        }

        [Fact]
        public void ExportKeepsNormalImportanceAsNoPriority()
        {
            MethodInfo mapping = _eltaRel.GetType("EltaRel.Components.Producteev.Export.TasksExportHandler")
                                         .GetMethod("GetImportanceMapping", BindingFlags.Static | BindingFlags.NonPublic);

            Assert.Null(mapping.Invoke(null, new object[] { (int)rdoImportance.olImportanceNormal }));
            Assert.Equal(2, mapping.Invoke(null, new object[] { (int)rdoImportance.olImportanceLow }));
            Assert.Equal(4, mapping.Invoke(null, new object[] { (int)rdoImportance.olImportanceHigh }));
        }

        [Fact]
        public void ExportListsOpenTasksAndUnfinishedFlaggedMailsOnly()
        {
            string previousStore = Environment.GetEnvironmentVariable("SOLVATRA_MAIL_STORE");
            string store = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid().ToString("N"));
            string tasks = Path.Combine(store, "Mine", "Tasks");
            Directory.CreateDirectory(tasks);
            // Open and completed task (status 1, 2), flagged and completed flagged mail (flag 2, 1).
            string[] items = { "IPM.Task {00062003-0000-0000-c000-000000000046}/0x8101 MQ==", "IPM.Task {00062003-0000-0000-c000-000000000046}/0x8101 Mg==",
                               "IPM.Note 0x1090 Mg==", "IPM.Note 0x1090 MQ==" };
            for (int i = 0; i < items.Length; i++)
            {
                string[] parts = items[i].Split(' ');
                File.WriteAllText(Path.Combine(tasks, i + ".eml"), "Subject: Item " + i + "\r\nX-Message-Class: " + parts[0] +
                                  "\r\nX-Mapi-Property: " + parts[1] + " i " + parts[2] + "\r\n\r\nText\r\n");
            }
            Environment.SetEnvironmentVariable("SOLVATRA_MAIL_STORE", store);
            OutlookExplorer explorer = null;
            try
            {
                var application = new OutlookApplication();
                application.Session.Logon(null, null, false, false);
                explorer = application.Explorers.OpenStartupExplorer((OutlookFolder)application.Session.GetDefaultFolder(OlDefaultFolders.olFolderTasks));
                var module = (ITasksModule)explorer.NavigationPane.Modules.GetNavigationModule(OlNavigationModuleType.olModuleTasks);
                MethodInfo gather = _eltaRel.GetType("EltaRel.Components.Producteev.Export.TasksExportHandler")
                                            .GetMethod("GetNavigationGroupFolders", BindingFlags.Static | BindingFlags.NonPublic);

                var lists = (Array)gather.Invoke(null, new object[] { ComReleaser.Create(module.NavigationGroups[1].NavigationFolders), 1, new OperationHandle() });

                var entryIds = (System.Collections.Generic.List<string>)Get(lists.GetValue(0), "EntryIds");
                Assert.Equal(new[] { "Item 0", "Item 2" }, entryIds.Select(id => application.Session.Rdo.GetMessageFromID(id).Subject).OrderBy(t => t));
            }
            finally
            {
                explorer?.Window.Dispose();
                Environment.SetEnvironmentVariable("SOLVATRA_MAIL_STORE", previousStore);
                Directory.Delete(store, true);
            }
        }

        [Fact]
        public void ConvertedMailFileIsNamedAfterAShortenedCleanSubject()
        {
            MethodInfo name = _eltaRel.GetType("EltaRel.Components.Producteev.ProducteevUtils").GetMethod("GetFileNameForSubject");

            Assert.Equal("Email.msg", name.Invoke(null, new object[] { "" }));
            var longName = (string)name.Invoke(null, new object[] { new string('a', 120) + ":?" });
            Assert.Equal(new string('a', 100) + ".msg", longName);
        }

        [Fact]
        public void InlineTaskInAMailIsCreatedWhenTheMailIsSentAndTheSentLinkPointsAtIt()
        {
            // Inline task links carry the 24-character ids of the service.
            const string Website = "7c000000000000000000a001";
            File.WriteAllText(_dataPath, File.ReadAllText(_dataPath).Replace("\"p1\"", "\"" + Website + "\""));
            InClient(application =>
            {
                OutlookContext.Context.OutlookEvents = new OutlookEventsHandler(application);
                OutlookContext.Context.GlobalCache.LastUsedProject = new ProducteevProject(Website, "Website", Acme);
                var inlineTasks = (IDisposable)Activator.CreateInstance(_eltaRel.GetType("EltaRel.Components.Producteev.ProducteevInlineTaskHandler"));
                var mail = (OutlookMailItem)application.CreateItem(SolvaTra.Outlook.Common.Interop.OlItemType.olMailItem);
                mail.HTMLBody = "<p>Agenda</p>";
                mail.Display(false);
                OutlookInspector inspector = application.Inspectors.OpenWindows.Single();
                // A message the add-in shows when the job goes wrong is closed, so the test fails instead of waiting.
                using (var watchdog = new System.Windows.Forms.Timer { Interval = 15000, Enabled = true })
                {
                    watchdog.Tick += (s, e) => System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList().ForEach(f => f.Close());
                    // What the window's inline task button runs; then the task typed into its popup, Enter, and Send.
                    inlineTasks.GetType().GetMethod("ShowInlineTaskPopup").Invoke(inlineTasks, new object[] { inspector.Window.Handle });
                    CreateTaskPopup popup = System.Windows.Forms.Application.OpenForms.OfType<CreateTaskPopup>().Single();
                    var box = (LightTextBox)Field(popup, "_textBox");
                    box.Text = "Book the venue";
                    popup.GetType().GetMethod("OnTextBoxKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(popup, new object[] { box, new KeyEventArgs(Keys.Return) });
                    inspector.Window.Ribbon.Controls.OfType<Button>().Single(b => b.Text == "Send").PerformClick();
                }
                inlineTasks.Dispose();

                var created = JObject.Parse(File.ReadAllText(_dataPath))["networks"][0]["tasks"].Single(t => (string)t["title"] == "Book the venue");
                Assert.Equal(Website, (string)created["project"]);
                string sent = application.Session.Rdo.GetDefaultFolder(rdoDefaultFolders.olFolderSentMail).Items[1].HTMLBody;
                Assert.Contains("<a href=\"http://localhost/producteev/tasks/" + created["id"] + "\">Book the venue</a>", sent);
            });
        }

        /// <summary>
        /// Runs the test on a client logged on to a new empty store, the client the add-in's code is given.
        /// </summary>
        private static void InClient(Action<OutlookApplication> test)
        {
            string previousStore = Environment.GetEnvironmentVariable("SOLVATRA_MAIL_STORE");
            string store = Path.Combine(Path.GetTempPath(), "tasks-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("SOLVATRA_MAIL_STORE", store);
            var application = new OutlookApplication();
            try
            {
                application.Session.Logon(null, null, false, false);
                SolvaTraContext.Context.HostApplication = application;
                test(application);
            }
            finally
            {
                application.Quit();
                Environment.SetEnvironmentVariable("SOLVATRA_MAIL_STORE", previousStore);
                Directory.Delete(store, true);
            }
        }

        private static object Field(object owner, string name)
        {
            return owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        private static object Get(object item, string property)
        {
            return item.GetType().GetProperty(property).GetValue(item);
        }

        private static object NotificationItem(string replyTo)
        {
            return _eltaRel.GetType("EltaRel.Components.JView.JViewComponent")
                           .GetMethod("GetProducteevNotificationItem", BindingFlags.Static | BindingFlags.NonPublic)
                           .Invoke(null, new object[] { replyTo, "entry" });
        }
    }
}
