/*
 * Runs the add-in's task jobs as its ribbon, mail preview, forms and mail window would, reaching
 * its internal types by name through reflection on the EltaRel assembly. The constructor writes a
 * known data file for the local task service before it builds a fresh context and manager, so
 * every test starts from the same two networks and the same two tasks. Outcomes are checked by
 * rereading that file through Network, which shows what the service stored rather than what a
 * control displays. Tests that need mail run inside InClient on a throwaway store, and
 * ClosingMessagesLeftOpen keeps a failing job from hanging the run on a modal error box.
 */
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
    /// (saved and put back around each test, the files uploaded meanwhile removed).
    /// </summary>
    public class ProducteevJobsTests : IDisposable
    {
        /// <summary>
        /// Ids of the two seeded networks, then of the one task each holds: Landing sits in Acme
        /// and Lawn in Home. Several tests check that a task id alone resolves to the network that
        /// holds it.
        /// </summary>
        private const string Acme = "5a1b2c3d4e5f60718293a4b1";
        private const string Home = "5a1b2c3d4e5f60718293a4b2";
        private const string Landing = "6b000000000000000000a001";
        private const string Lawn = "6b000000000000000000b001";

        /// <summary>
        /// Assembly whose internal types are looked up by name; a renamed type or member makes
        /// GetType or GetMethod return null, so the test fails with a NullReferenceException
        /// instead of an assertion.
        /// </summary>
        private static readonly Assembly _eltaRel = typeof(EltaRel.AddinModule).Assembly;

        /// <summary>
        /// The service's data file under CommonUtils.AppDataPath; it is overwritten for the length
        /// of each test and put back by Dispose.
        /// </summary>
        private readonly string _dataPath = Path.Combine(CommonUtils.AppDataPath, "Producteev.json");
        private readonly string _saved;

        public ProducteevJobsTests()
        {
            // Null records that no file existed before, so Dispose deletes the file instead of
            // writing old content back.
            _saved = File.Exists(_dataPath) ? File.ReadAllText(_dataPath) : null;
            // Acme has two people, project p1, label l1 and task Landing; Home has no people or
            // labels, project p2 and task Lawn. Acme comes first, which the gallery test relies on
            // for item order.
            File.WriteAllText(_dataPath, @"{ ""networks"": [
                { ""id"": """ + Acme + @""", ""title"": ""Acme Team"", ""me"": ""u1"",
                  ""people"": [ { ""id"": ""u1"", ""firstname"": ""Dana"", ""lastname"": ""Fisher"", ""email"": ""dana@acme.example"" },
                              { ""id"": ""u2"", ""firstname"": ""Omar"", ""lastname"": ""Haddad"", ""email"": ""omar@acme.example"" } ],
                  ""projects"": [ { ""id"": ""p1"", ""title"": ""Website"" } ], ""labels"": [ { ""id"": ""l1"", ""title"": ""urgent"" } ],
                  ""tasks"": [ { ""id"": """ + Landing + @""", ""title"": ""Redesign the landing page"", ""project"": ""p1"", ""creator"": ""u1"", ""status"": 1 } ] },
                { ""id"": """ + Home + @""", ""title"": ""Home"", ""me"": ""u1"", ""people"": [], ""projects"": [ { ""id"": ""p2"", ""title"": ""Garden"" } ], ""labels"": [],
                  ""tasks"": [ { ""id"": """ + Lawn + @""", ""title"": ""Mow the lawn"", ""project"": ""p2"", ""creator"": ""u1"", ""status"": 1 } ] } ] }");
            // The file must be written before the manager is created, so that Initialize reads the
            // seeded networks.
            SolvaTraContext.Context = new OutlookContext();
            OutlookContext.Context.ProducteevManager = new ProducteevManager();
            OutlookContext.Context.ProducteevManager.Initialize();
        }

        public void Dispose()
        {
            // Uploaded files are recorded under networks[*].files[*].path, and the folder holding
            // each one is deleted recursively. This has to run before the data file is restored,
            // since restoring drops those records.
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
            // The callback is static and non-public, so it is invoked with a null target; ask
            // wraps one ribbon query for the control named "gallery".
            MethodInfo callback = _eltaRel.GetType("EltaRel.Components.Producteev.ProducteevComponent")
                                          .GetMethod("OnRibbonGalleryCallback", BindingFlags.Static | BindingFlags.NonPublic);
            Func<RibbonPropertiesCallback, object, object> ask = (property, data) =>
                callback.Invoke(null, new[] { new RibbonCallbackArgs(property, new RibbonControl("gallery", null, null), data) });

            Assert.Equal(true, ask(RibbonPropertiesCallback.Visible, null));
            // Two seeded networks give two items; ids come back in file order, so index 0 is Acme
            // and index 1 is Home, whose label is its title.
            Assert.Equal(2, ask(RibbonPropertiesCallback.ItemsCount, null));
            Assert.Equal(new object[] { Acme, Home }, new[] { ask(RibbonPropertiesCallback.ItemsIds, 0), ask(RibbonPropertiesCallback.ItemsIds, 1) });
            Assert.Equal("Home", ask(RibbonPropertiesCallback.ItemsLabels, 1));
        }

        [Fact]
        public void NotificationMailPreviewFindsTheTaskItsNoteAndItsNetwork()
        {
            // The note id has 24 characters, the same length as the seeded task ids.
            string note = new string('c', 24);
            // The reply-to address carries "t-" and the task id, then "-a-" and the note id; the
            // network is not in the address, so it has to be found from the task id, and Lawn
            // leads to Home.
            object item = NotificationItem("no-reply+t-" + Lawn + "-a-" + note + "@producteev.com");

            Assert.Equal(Lawn, Get(item, "TaskId"));
            Assert.Equal(note, Get(item, "SelectedItemId"));
            Assert.Equal(Home, Get(item, "NetworkId"));
            // Without the note part the network is still found: Landing leads to Acme.
            Assert.Equal(Acme, Get(NotificationItem("no-reply+t-" + Landing + "@producteev.com"), "NetworkId"));
            // An address without the task pattern gives no item at all.
            Assert.Null(NotificationItem("Omar Haddad"));
        }

        [Fact]
        public void AppointmentMadeFromANewTaskOpensThatTask()
        {
            InClient("Inbox", (application, explorer) =>
            {
                // The task is created synchronously in Acme's project p1; the service's answer
                // nests the new task under "task", which is where its id is read from.
                JsonObject task = OutlookContext.Context.ProducteevManager.GetProviderById(Acme).TaskService.CreateTaskSync("p1", "Book the venue", null);
                string taskId = task["task"].GetString("id");
                // What the task preview's "add to calendar" runs, the preview showing the task of a notification mail.
                Type actionsType = _eltaRel.GetType("EltaRel.Components.JView.ProducteevInlineActions");
                // The preview is built with both constructor arguments null.
                object preview = Activator.CreateInstance(actionsType, new object[] { null, null });
                // The notification item tells the preview which task and network it is showing,
                // and the wrapped JSON gives it the task's content.
                actionsType.GetMethod("SetTaskItem").Invoke(preview, new[] { NotificationItem("no-reply+t-" + taskId + "@producteev.com"), new ProducteevJViewJson(task) });
                ((IProducteevInlineActions)preview).AddToCalendar();

                // AddToCalendar must open exactly one window; Single fails when it opens none or
                // several.
                OutlookInspector inspector = application.Inspectors.OpenWindows.Single();
                var appointment = (OutlookAppointmentItem)inspector.CurrentItem;
                // The subject is the add-in's format string filled with the task title.
                Assert.Equal(string.Format(OStrings.O_Producteev_AddToCalendar_Subject, "Book the venue"), appointment.Subject);
                // The task panel the add-in puts into that window for it; it names the task once the service answers.
                Assert.True((bool)_eltaRel.GetType("EltaRel.Components.Producteev.ProducteevComponent").GetMethod("OnInjectInspectorRegionChecker", BindingFlags.Static | BindingFlags.NonPublic)
                                          .Invoke(null, new object[] { inspector, appointment }));
                // Inspector is set before Initialize so the region binds to the appointment's
                // window; the using block disposes the region and its panel.
                using (var region = (InspectorCustomRegionControlBase)Activator.CreateInstance(_eltaRel.GetType("EltaRel.Components.Producteev.ProducteevAppointmentInspectorRegion")))
                {
                    region.Inspector = inspector;
                    region.Initialize();
                    object panel = Field(region, "_control");
                    var link = (LightLabelLinkLabel)Field(panel, "_taskLabel");
                    string label = string.Format(OStrings.O_Producteev_AppointmentFooter_AssociatedTaskLabel, "Book the venue");
                    // The label is filled only after the service answers, so the loop polls up to
                    // 200 times 50 ms, ten seconds in all, and stops as soon as the text matches.
                    for (int i = 0; i < 200 && link.Text != label; i++)
                    {
                        Thread.Sleep(50);
                    }
                    Assert.Equal(label, link.Text);
                    // What a click on its link runs.
                    panel.GetType().GetMethod("OnTaskLabelClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, new object[] { link, 0, null });
                }

                // The click opens the item view form; Single requires exactly one such form to be
                // open.
                Form form = Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "JViewForm");
                // The shown item is read through the form's handler, and the form is closed before
                // the assertions so that a failure does not leave it open for later tests.
                object shown = Field(Field(form, "_jViewHandler"), "_currentItem");
                form.Close();
                Assert.Equal(taskId, Get(shown, "TaskId"));
                Assert.Equal(Acme, Get(shown, "NetworkId"));
            });
        }

        [Fact]
        public void SearchResultRowShowsOnlyCompletedTasksAsDone()
        {
            // glyph builds a fresh row for each status and returns the character the row displays
            // for it.
            Type rowType = _eltaRel.GetType("EltaRel.UI.SearchFeeds.FeedProducteevTaskItem");
            Func<ProducteevStatus, string> glyph = status =>
            {
                // The true argument allows the row's non-public constructor.
                object row = Activator.CreateInstance(rowType, true);
                rowType.GetMethod("SetData").Invoke(row, new object[]
                {
                    new ProducteevTaskSearchResultItem("Task", DateTime.Now, Landing, Acme, "Acme Team", "Website", "Dana Fisher", status)
                });
                // The status is drawn as a font character, so it is read from the icon label's
                // Text.
                return ((LightLabel)Field(row, "_iconImage")).Text;
            };

            // Only Completed gives the checked character; New gives the unchecked one.
            Assert.Equal(global::CommonUI.ProducteevFontCharacters.Checked.ToString(), glyph(ProducteevStatus.Completed));
            Assert.Equal(global::CommonUI.ProducteevFontCharacters.Unchecked.ToString(), glyph(ProducteevStatus.New));
        }

        [Fact]
        public void CreateTaskFormTextGivesTheTaskItsLabelPeoplePriorityAndDeadline()
        {
            // The form opens on the project used last.
            SolvaTraContext.Context.GlobalCache.LastUsedProject = new ProducteevProject("p1", "Website", Acme);
            // The form is created with a null argument, and Show runs before the text is set, as
            // it would for the user.
            var form = (Form)Activator.CreateInstance(_eltaRel.GetType("EltaRel.UI.Producteev.CreateTaskForm"), new object[] { null });
            form.Show();
            // Each marker sets one field and the rest of the text becomes the title: # a label
            // (l1), + a person made responsible (u2), @ a follower (u1), * the priority (3), ! the
            // deadline (tomorrow).
            form.GetType().GetProperty("TaskText").SetValue(form, "Order the flyers #urgent +Omar Haddad @Dana Fisher *3 !tomorrow");

            PressCreate(form);

            // A new task is appended, so it is the last one in Acme's task list.
            JToken task = Network(Acme)["tasks"].Last;
            Assert.Equal("Order the flyers", (string)task["title"]);
            Assert.Equal(new[] { "l1" }, task["labels"].Select(l => (string)l));
            // Contains is used because the test only requires that the responsible people include
            // u2.
            Assert.Contains("u2", task["responsibles"].Select(p => (string)p));
            Assert.Equal(new[] { "u1" }, task["followers"].Select(p => (string)p));
            Assert.Equal(3, (int)task["priority"]);
            // The deadline is stored as a timestamp and compared in local time against midnight
            // tomorrow.
            Assert.Equal(DateTime.Today.AddDays(1), ((DateTime)task["deadline"]).ToLocalTime());
        }

        [Fact]
        public void ConvertedMailBecomesATaskWithTheMailAsANoteNamedAfterItsCleanSubject()
        {
            // The subject is a 24-character prefix plus 90 letters, 114 characters in all, with
            // colons, a slash and a question mark that a file name cannot keep.
            string subject = "RE: FW: Q3 budget/plan? " + new string('a', 90);
            InClient("Inbox", (application, explorer) =>
            {
                // The first mail in the Inbox must be selected, since that selection is what
                // OnConvertToTask converts.
                explorer.Display();
                explorer.Window.ItemList.Items[0].Selected = true;
                SolvaTraContext.Context.GlobalCache.LastUsedProject = new ProducteevProject("p1", "Website", Acme);

                // Type.EmptyTypes picks the parameterless overload of OnConvertToTask.
                _eltaRel.GetType("EltaRel.Components.Producteev.ProducteevComponent")
                        .GetMethod("OnConvertToTask", BindingFlags.Static | BindingFlags.NonPublic, null, Type.EmptyTypes, null).Invoke(null, null);
                // The conversion opens the task form, which is submitted like a press on Create.
                PressCreate(Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "CreateTaskForm"));
            }, "Subject: " + subject + "\r\n\r\nPlease check the figures.\r\n");

            JToken network = Network(Acme);
            JToken task = network["tasks"].Last;
            // Single means the conversion made exactly one note and exactly one uploaded file.
            JToken note = network["notes"].Single();
            JToken file = network["files"].Single();
            Assert.Equal(subject, (string)task["title"]);
            // The note belongs to the new task, carries the full subject as its message and
            // attaches the uploaded file.
            Assert.Equal(new[] { (string)task["id"], subject, (string)file["id"] }, new[] { (string)note["task"], (string)note["message"], (string)note["files"].Single() });
            // The task title keeps the full subject, but the file name drops the colons, slash and
            // question mark, which leaves a 20-character prefix, and is then cut to 96 characters:
            // 20 plus 76 letters, before the ".msg" extension is added.
            Assert.Equal("RE FW Q3 budgetplan " + new string('a', 76) + ".msg", (string)file["title"]);
            // The uploaded file holds the mail itself, including its body text.
            Assert.Contains("Please check the figures.", File.ReadAllText((string)file["path"]));
        }

        [Fact]
        public void ExportListsOpenTasksAndUnfinishedFlaggedMailsOnly()
        {
            // Header fragments for the store; each item below completes its fragment with a value
            // from the list that follows.
            string task = "X-Message-Class: IPM.Task\r\nX-Mapi-Property: {00062003-0000-0000-c000-000000000046}/0x8101 i ";
            string mail = "X-Mapi-Property: 0x1090 i ";
            // Open and completed task (status 1, 2) of normal importance, flagged mail of high importance and completed flagged mail (flag 2, 1).
            string[] items = { task + "MQ==", task + "Mg==", mail + "Mg==\r\nImportance: high", mail + "MQ==" };
            // The items are placed in the Tasks folder, where the export reads its lists from.
            InClient("Tasks", (application, explorer) =>
            {
                Type handlerType = _eltaRel.GetType("EltaRel.Components.Producteev.Export.TasksExportHandler");
                Type exportType = _eltaRel.GetType("EltaRel.Components.Producteev.Export.ExportDataContext");
                object handler = Activator.CreateInstance(handlerType);
                // What ExportTasks sets up and the export form does when the user picks the project and presses Export.
                object lists = handlerType.GetMethod("GetTasksFoldersByGroups", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { new OperationHandle() });
                object export = Activator.CreateInstance(exportType, new[] { lists });
                // The handler and the export context are tied both ways: the context is placed in
                // the handler's field, and the handler answers the context's ExportClicked event.
                handlerType.GetField("_exportDataContext", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(handler, export);
                exportType.GetEvent("ExportClicked").AddEventHandler(export, Delegate.CreateDelegate(typeof(Action), handler,
                    handlerType.GetMethod("OnExportClicked", BindingFlags.Instance | BindingFlags.NonPublic)));
                exportType.GetProperty("Network").SetValue(export, OutlookContext.Context.ProducteevManager.GetProviderById(Acme));
                exportType.GetProperty("Project").SetValue(export, new ProducteevProject("p1", "Website", Acme));
                // ExportCompleted sets the event, and the test waits up to 20 seconds for the
                // background export to finish.
                using (var done = new ManualResetEvent(false))
                {
                    exportType.GetEvent("ExportCompleted").AddEventHandler(export, (Action)(() => done.Set()));
                    exportType.GetMethod("ExportTasks").Invoke(export, null);
                    Assert.True(done.WaitOne(20000));
                }
            }, items.Select((headers, i) => "Subject: Item " + i + "\r\n" + headers + "\r\n\r\nText\r\n").ToArray());

            // Skip(1) passes over the seeded Landing task, leaving only exported tasks, each read
            // as its title and priority.
            var exported = Network(Acme)["tasks"].Skip(1).Select(t => (string)t["title"] + " " + (int)t["priority"]);
            // Only the open task (Item 0, priority 0) and the unfinished flagged mail of high
            // importance (Item 2, priority 4) are exported. OrderBy is applied because export
            // order is not part of the check.
            Assert.Equal(new[] { "Item 0 0", "Item 2 4" }, exported.OrderBy(t => t));
        }

        [Fact]
        public void KeysOnAnEmptyTaskListSelectNothing()
        {
            // The handler is created without running any constructor, so all its fields hold
            // default values; that is enough for the list's constructor here.
            object handler = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(_eltaRel.GetType("EltaRel.Components.Producteev.ProducteevViewHandler", true));
            // The list is created with that bare handler and false, and contains no items.
            using (var list = (Control)Activator.CreateInstance(_eltaRel.GetType("EltaRel.UI.Producteev.View.ProducteevViewListControl", true), handler, false))
            {
                // OnKeyDown is virtual, so invoking the base method dispatches to the list's
                // override.
                MethodInfo keyDown = typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic);
                foreach (Keys key in new[] { Keys.Home, Keys.End, Keys.PageUp, Keys.PageDown })
                    keyDown.Invoke(list, new object[] { new KeyEventArgs(key) });
                // -1 means no row is selected after all four keys are pressed on the empty list.
                Assert.Equal(-1, (int)Field(list, "_selectedItemIdx"));
            }
        }

        [Fact]
        public void InlineTaskInAMailIsCreatedWhenTheMailIsSentAndTheSentLinkPointsAtIt()
        {
            // Inline task links carry the 24-character ids of the service.
            const string Website = "7c000000000000000000a001";
            // Every quoted "p1" in the data file, that is the project's id and Landing's project
            // field, becomes the 24-character id.
            File.WriteAllText(_dataPath, File.ReadAllText(_dataPath).Replace("\"p1\"", "\"" + Website + "\""));
            InClient("Inbox", (application, explorer) =>
            {
                // An events handler on the client lets the add-in see the mail being sent.
                OutlookContext.Context.OutlookEvents = new OutlookEventsHandler(application);
                OutlookContext.Context.GlobalCache.LastUsedProject = new ProducteevProject(Website, "Website", Acme);
                // The inline task handler stays alive until it is disposed after the send.
                var inlineTasks = (IDisposable)Activator.CreateInstance(_eltaRel.GetType("EltaRel.Components.Producteev.ProducteevInlineTaskHandler"));
                var mail = (OutlookMailItem)application.CreateItem(SolvaTra.Outlook.Common.Interop.OlItemType.olMailItem);
                mail.HTMLBody = "<p>Agenda</p>";
                // The window is shown without blocking, so the test keeps running while it is
                // open.
                mail.Display(false);
                OutlookInspector inspector = application.Inspectors.OpenWindows.Single();
                ClosingMessagesLeftOpen(() =>
                {
                    // What the window's inline task button runs; then the task typed into its popup, Enter, and Send.
                    inlineTasks.GetType().GetMethod("ShowInlineTaskPopup").Invoke(inlineTasks, new object[] { inspector.Window.Handle });
                    CreateTaskPopup popup = Application.OpenForms.OfType<CreateTaskPopup>().Single();
                    var box = (LightTextBox)Field(popup, "_textBox");
                    box.Text = "Book the venue";
                    popup.GetType().GetMethod("OnTextBoxKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(popup, new object[] { box, new KeyEventArgs(Keys.Return) });
                    // The Send button is found by its text on the window's ribbon.
                    inspector.Window.Ribbon.Controls.OfType<Button>().Single(b => b.Text == "Send").PerformClick();
                });
                inlineTasks.Dispose();

                // networks[0] is Acme, where the last used project lives.
                var created = JObject.Parse(File.ReadAllText(_dataPath))["networks"][0]["tasks"].Single(t => (string)t["title"] == "Book the venue");
                Assert.Equal(Website, (string)created["project"]);
                string sent = application.Session.Rdo.GetDefaultFolder(rdoDefaultFolders.olFolderSentMail).Items[1].HTMLBody;
                // The sent body must link the title to the created task's address, which proves
                // the task was created before the mail went out.
                Assert.Contains("<a href=\"http://localhost/producteev/tasks/" + created["id"] + "\">Book the venue</a>", sent);

                // A link whose address no longer decodes to a task leaves the mail's body as it is.
                var edited = (OutlookMailItem)application.CreateItem(SolvaTra.Outlook.Common.Interop.OlItemType.olMailItem);
                // The link's title marks it as an inline task, but its href decodes to no task.
                edited.HTMLBody = "<p>Agenda</p><a title=\"ProducteevInlineTask-0123abcd\" href=\"http://localhost/edited\">Book the venue</a>";
                // CreateTasks is called directly on the unsent mail, just as sending would call
                // it.
                MethodInfo createTasks = _eltaRel.GetType("EltaRel.Components.Producteev.WindowInlineTaskHandler").GetMethod("CreateTasks", BindingFlags.Static | BindingFlags.NonPublic);
                ClosingMessagesLeftOpen(() => createTasks.Invoke(null, new object[] { edited }));
                // The body still holds its text after the undecodable link has been processed.
                Assert.Contains("Agenda", edited.HTMLBody);
            });
        }

        /// <summary>
        /// Runs the action; a message box it leaves open (an error) is closed after a while, so that a job that fails
        /// ends the test instead of waiting for the user.
        /// </summary>
        private static void ClosingMessagesLeftOpen(Action action)
        {
            // A Windows Forms timer fires only while this thread pumps messages, which a modal box
            // does, so after 15 seconds it closes every modal form. Disposing the timer once the
            // action returns stops it from firing later.
            using (var unblock = new System.Windows.Forms.Timer { Interval = 15000 })
            {
                unblock.Tick += (sender, e) => Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList().ForEach(f => f.Close());
                unblock.Start();
                action();
            }
        }

        /// <summary>
        /// Clicks the form's private Create button; an error box it leaves open is closed by
        /// ClosingMessagesLeftOpen.
        /// </summary>
        private static void PressCreate(Form form)
        {
            ClosingMessagesLeftOpen(() => ((Button)Field(form, "_createButton")).PerformClick());
        }

        /// <summary>
        /// Runs the test on the stand-in client, the add-in's host, logged on to a new store holding the mails in the
        /// folder, with an explorer on the Inbox.
        /// </summary>
        private static void InClient(string folder, Action<OutlookApplication, OutlookExplorer> test, params string[] mails)
        {
            // The client reads its store from this variable, whose previous value is restored in
            // finally.
            string previousStore = Environment.GetEnvironmentVariable("SOLVATRA_MAIL_STORE");
            // Each call gets a new store directory; the mails become 0.eml, 1.eml and so on in the
            // folder under "Mine".
            string store = Path.Combine(Path.GetTempPath(), "producteev-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(store, "Mine", folder));
            for (int i = 0; i < mails.Length; i++)
            {
                File.WriteAllText(Path.Combine(store, "Mine", folder, i + ".eml"), mails[i]);
            }
            Environment.SetEnvironmentVariable("SOLVATRA_MAIL_STORE", store);
            var application = new OutlookApplication();
            OutlookExplorer explorer = null;
            try
            {
                // The session must be logged on before the host is set and the explorer is opened
                // on the Inbox, whatever folder holds the mails.
                application.Session.Logon(null, null, false, false);
                SolvaTraContext.Context.HostApplication = application;
                explorer = application.Explorers.OpenStartupExplorer((OutlookFolder)application.Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox));
                test(application, explorer);
            }
            finally
            {
                // The explorer is null when logon or opening it failed; cleanup still quits the
                // client and deletes the store.
                explorer?.Window.Dispose();
                application.Quit();
                Environment.SetEnvironmentVariable("SOLVATRA_MAIL_STORE", previousStore);
                Directory.Delete(store, true);
            }
        }

        /// <summary>
        /// Rereads the data file on every call, so it always sees the service's latest writes;
        /// Single throws if the id is absent.
        /// </summary>
        private JToken Network(string id)
        {
            return JObject.Parse(File.ReadAllText(_dataPath))["networks"].Single(n => (string)n["id"] == id);
        }

        /// <summary>
        /// Reads a private instance field; a wrong name gives a null FieldInfo and a
        /// NullReferenceException.
        /// </summary>
        private static object Field(object owner, string name)
        {
            return owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        /// <summary>
        /// Reads a public property of an object whose type the test cannot name.
        /// </summary>
        private static object Get(object item, string property)
        {
            return item.GetType().GetProperty(property).GetValue(item);
        }

        /// <summary>
        /// Calls the component's static lookup with the reply-to address and "entry" as the second
        /// argument, returning its item or null.
        /// </summary>
        private static object NotificationItem(string replyTo)
        {
            return _eltaRel.GetType("EltaRel.Components.JView.JViewComponent")
                           .GetMethod("GetProducteevNotificationItem", BindingFlags.Static | BindingFlags.NonPublic)
                           .Invoke(null, new object[] { replyTo, "entry" });
        }
    }
}
