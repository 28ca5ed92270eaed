using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Office.Common.Ribbon;
using SolvaTra.Common.Context;
using SolvaTra.Common.Objects.Producteev;
using SolvaTra.Common.Objects.SearchResults;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Interop;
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
