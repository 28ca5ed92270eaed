using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Office.Common.Ribbon;
using SolvaTra.Common.Context;
using SolvaTra.Common.Objects.Producteev;
using SolvaTra.Common.Objects.SearchResults;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Interop;
using SolvaTra.Providers.Producteev;
using SolvaTra.Stubs.Outlook;
using Xunit;

namespace SolvaTra.Tests.Producteev
{
    /// <summary>
    /// The task jobs as the add-in's components run them, over the task service stand-in's data file
    /// (saved and put back around each test, the files uploaded meanwhile removed).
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
                  ""people"": [ { ""id"": ""u1"", ""firstname"": ""Dana"", ""lastname"": ""Fisher"", ""email"": ""dana@acme.example"" },
                              { ""id"": ""u2"", ""firstname"": ""Omar"", ""lastname"": ""Haddad"", ""email"": ""omar@acme.example"" } ],
                  ""projects"": [ { ""id"": ""p1"", ""title"": ""Website"" } ], ""labels"": [ { ""id"": ""l1"", ""title"": ""urgent"" } ],
                  ""tasks"": [ { ""id"": """ + Landing + @""", ""title"": ""Redesign the landing page"", ""project"": ""p1"", ""creator"": ""u1"", ""status"": 1 } ] },
                { ""id"": """ + Home + @""", ""title"": ""Home"", ""me"": ""u1"", ""people"": [], ""projects"": [ { ""id"": ""p2"", ""title"": ""Garden"" } ], ""labels"": [],
                  ""tasks"": [ { ""id"": """ + Lawn + @""", ""title"": ""Mow the lawn"", ""project"": ""p2"", ""creator"": ""u1"", ""status"": 1 } ] } ] }");
            SolvaTraContext.Context = new OutlookContext();
            OutlookContext.Context.ProducteevManager = new ProducteevManager();
            OutlookContext.Context.ProducteevManager.Initialize();
        }

        public void Dispose()
        {
            foreach (JToken upload in JObject.Parse(File.ReadAllText(_dataPath)).SelectTokens("networks[*].files[*].path"))
            {
                Directory.Delete(Path.GetDirectoryName((string)upload), true);
            }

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
            ProducteevProvider acme = OutlookContext.Context.ProducteevManager.GetProviderById(Acme);
            string taskId = acme.TaskService.CreateTaskSync("p1", "Book the venue", null)["task"].GetString("id");
            Type utils = _eltaRel.GetType("EltaRel.Components.Producteev.ProducteevUtils");

            var billing = (string)utils.GetMethod("EncodeProducteevNotificationItem").Invoke(null, new object[] { Acme, taskId });
            object item = utils.GetMethod("GetProducteevNotificationItem").Invoke(null, new object[] { billing, "entry" });

            Assert.Equal(Acme, Get(item, "NetworkId"));
            Assert.Equal(taskId, Get(item, "TaskId"));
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
        public void CreateTaskFormTextGivesTheTaskItsLabelPeoplePriorityAndDeadline()
        {
            // The form opens on the project used last.
            SolvaTraContext.Context.GlobalCache.LastUsedProject = new ProducteevProject("p1", "Website", Acme);
            var form = (Form)Activator.CreateInstance(_eltaRel.GetType("EltaRel.UI.Producteev.CreateTaskForm"), new object[] { null });
            form.Show();
            form.GetType().GetProperty("TaskText").SetValue(form, "Order the flyers #urgent +Omar Haddad @Dana Fisher *3 !tomorrow");

            PressCreate(form);

            JToken task = Network(Acme)["tasks"].Last;
            Assert.Equal("Order the flyers", (string)task["title"]);
            Assert.Equal(new[] { "l1" }, task["labels"].Select(l => (string)l));
            Assert.Contains("u2", task["responsibles"].Select(p => (string)p));
            Assert.Equal(new[] { "u1" }, task["followers"].Select(p => (string)p));
            Assert.Equal(3, (int)task["priority"]);
            Assert.Equal(DateTime.Today.AddDays(1), ((DateTime)task["deadline"]).ToLocalTime());
        }

        [Fact]
        public void ConvertedMailBecomesATaskWithTheMailAsANoteNamedAfterItsCleanSubject()
        {
            string subject = "RE: FW: Q3 budget/plan? " + new string('a', 90);
            InClient("Inbox", explorer =>
            {
                explorer.Display();
                explorer.Window.ItemList.Items[0].Selected = true;
                SolvaTraContext.Context.GlobalCache.LastUsedProject = new ProducteevProject("p1", "Website", Acme);

                _eltaRel.GetType("EltaRel.Components.Producteev.ProducteevComponent")
                        .GetMethod("OnConvertToTask", BindingFlags.Static | BindingFlags.NonPublic, null, Type.EmptyTypes, null).Invoke(null, null);
                PressCreate(Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "CreateTaskForm"));
            }, "Subject: " + subject + "\r\n\r\nPlease check the figures.\r\n");

            JToken network = Network(Acme);
            JToken task = network["tasks"].Last;
            JToken note = network["notes"].Single();
            JToken file = network["files"].Single();
            Assert.Equal(subject, (string)task["title"]);
            Assert.Equal(new[] { (string)task["id"], subject, (string)file["id"] }, new[] { (string)note["task"], (string)note["message"], (string)note["files"].Single() });
            Assert.Equal("RE FW Q3 budgetplan " + new string('a', 76) + ".msg", (string)file["title"]);
            Assert.Contains("Please check the figures.", File.ReadAllText((string)file["path"]));
        }

        [Fact]
        public void ExportListsOpenTasksAndUnfinishedFlaggedMailsOnly()
        {
            string task = "X-Message-Class: IPM.Task\r\nX-Mapi-Property: {00062003-0000-0000-c000-000000000046}/0x8101 i ";
            string mail = "X-Mapi-Property: 0x1090 i ";
            // Open and completed task (status 1, 2) of normal importance, flagged mail of high importance and completed flagged mail (flag 2, 1).
            string[] items = { task + "MQ==", task + "Mg==", mail + "Mg==\r\nImportance: high", mail + "MQ==" };
            InClient("Tasks", explorer =>
            {
                Type handlerType = _eltaRel.GetType("EltaRel.Components.Producteev.Export.TasksExportHandler");
                Type exportType = _eltaRel.GetType("EltaRel.Components.Producteev.Export.ExportDataContext");
                object handler = Activator.CreateInstance(handlerType);
                // What ExportTasks sets up and the export form does when the user picks the project and presses Export.
                object lists = handlerType.GetMethod("GetTasksFoldersByGroups", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { new OperationHandle() });
                object export = Activator.CreateInstance(exportType, new[] { lists });
                handlerType.GetField("_exportDataContext", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(handler, export);
                exportType.GetEvent("ExportClicked").AddEventHandler(export, Delegate.CreateDelegate(typeof(Action), handler,
                    handlerType.GetMethod("OnExportClicked", BindingFlags.Instance | BindingFlags.NonPublic)));
                exportType.GetProperty("Network").SetValue(export, OutlookContext.Context.ProducteevManager.GetProviderById(Acme));
                exportType.GetProperty("Project").SetValue(export, new ProducteevProject("p1", "Website", Acme));
                using (var done = new ManualResetEvent(false))
                {
                    exportType.GetEvent("ExportCompleted").AddEventHandler(export, (Action)(() => done.Set()));
                    exportType.GetMethod("ExportTasks").Invoke(export, null);
                    Assert.True(done.WaitOne(20000));
                }
            }, items.Select((headers, i) => "Subject: Item " + i + "\r\n" + headers + "\r\n\r\nText\r\n").ToArray());

            var exported = Network(Acme)["tasks"].Skip(1).Select(t => (string)t["title"] + " " + (int)t["priority"]);
            Assert.Equal(new[] { "Item 0 0", "Item 2 4" }, exported.OrderBy(t => t));
        }

        [Fact]
        public void InlineTaskPopupFindsTheComposeEditorAndPlacesItselfBelowTheCaret()
        {
            string previousStore = Environment.GetEnvironmentVariable("SOLVATRA_MAIL_STORE");
            string store = Path.Combine(Path.GetTempPath(), "inline-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("SOLVATRA_MAIL_STORE", store);
            try
            {
                var application = new OutlookApplication();
                application.Session.Logon(null, null, false, false);
                var mail = (OutlookMailItem)application.CreateItem(SolvaTra.Outlook.Common.Interop.OlItemType.olMailItem);
                mail.HTMLBody = "<p>Agenda</p><p>Room</p>";
                var inspector = (OutlookInspector)application.Inspectors.Add(mail);
                inspector.Window.Word.Windows[1].Selection.SetRange(mail.Body.Length, mail.Body.Length);

                Assert.NotEqual(IntPtr.Zero, OutlookWin32Helper.GetInspectorEditorHandle(inspector.Window.Handle));
                var caret = (System.Drawing.Point)_eltaRel.GetType("EltaRel.Components.Post.PostWordEditorUtils")
                                                          .GetMethod("GetInspectorCaretLocationWordEditor")
                                                          .Invoke(null, new object[] { inspector, 0, 0 });
                Assert.True(caret.Y > 25);
                inspector.Close(SolvaTra.Outlook.Common.Interop.OlInspectorClose.olDiscard);
            }
            finally
            {
                Environment.SetEnvironmentVariable("SOLVATRA_MAIL_STORE", previousStore);
                Directory.Delete(store, true);
            }
        }

        /// <summary>
        /// Presses the create-task form's Create button. A message box left open (an error) is closed after a while,
        /// so that a create that fails ends the test instead of waiting for the user.
        /// </summary>
        private static void PressCreate(Form form)
        {
            using (var unblock = new System.Windows.Forms.Timer { Interval = 15000 })
            {
                unblock.Tick += (sender, e) =>
                {
                    foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        open.Close();
                    }
                };
                unblock.Start();
                ((Button)form.GetType().GetField("_createButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).PerformClick();
            }
        }

        /// <summary>
        /// Runs the test on the stand-in client, the add-in's host, logged on to a new store holding the mails in the
        /// folder, with an explorer on the Inbox.
        /// </summary>
        private static void InClient(string folder, Action<OutlookExplorer> test, params string[] mails)
        {
            string previousStore = Environment.GetEnvironmentVariable("SOLVATRA_MAIL_STORE");
            string store = Path.Combine(Path.GetTempPath(), "producteev-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(store, "Mine", folder));
            for (int i = 0; i < mails.Length; i++)
            {
                File.WriteAllText(Path.Combine(store, "Mine", folder, i + ".eml"), mails[i]);
            }
            Environment.SetEnvironmentVariable("SOLVATRA_MAIL_STORE", store);
            OutlookExplorer explorer = null;
            try
            {
                var application = new OutlookApplication();
                application.Session.Logon(null, null, false, false);
                SolvaTraContext.Context.HostApplication = application;
                explorer = application.Explorers.OpenStartupExplorer((OutlookFolder)application.Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox));
                test(explorer);
            }
            finally
            {
                explorer?.Window.Dispose();
                Environment.SetEnvironmentVariable("SOLVATRA_MAIL_STORE", previousStore);
                Directory.Delete(store, true);
            }
        }

        private JToken Network(string id)
        {
            return JObject.Parse(File.ReadAllText(_dataPath))["networks"].Single(n => (string)n["id"] == id);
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
