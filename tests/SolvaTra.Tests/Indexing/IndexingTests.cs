/*
 * Drives the mail indexer end to end against mail stores written as .eml folders under a temporary
 * root. Each test writes a fresh store, points SOLVATRA_MAIL_STORE at it and runs an IndexingRun,
 * which holds a manager, a session and a database handler. It then queries the index through
 * IndexingDbQueryHelper or reads the SQLite files directly. Timer-driven work such as queued store
 * events, reconciliation and vacuum is not left to its timers: IndexingRun.Tick calls a handler's
 * private tick method by reflection and then waits for the database handler to drain. Timestamps
 * set through ConfigManager decide whether reconciliation and vacuum are due, so tests write them
 * before each tick.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Mono.Data.Sqlite;
using SolvaTra.Common.Config;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Components.Indexing;
using SolvaTra.Outlook.Components.Indexing.Db;
using SolvaTra.Outlook.Components.Indexing.Entities;
using SolvatraRedLib;
using Xunit;

namespace SolvaTra.Tests.Indexing
{
    /// <summary>
    /// The indexing component over a mail store on disk. The tests of this class run one after the
    /// other; each makes its own store, so the index of one test does not meet another's.
    /// </summary>
    public class IndexingTests
    {
        /// <summary>
        /// One root per test process. The GUID keeps concurrent or leftover runs apart, and every
        /// store, index and settings folder of this class lives below it.
        /// </summary>
        private static readonly string TestRoot = Path.Combine(Path.GetTempPath(), "solvatra-indexing-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Runs once, before any test of the class touches the indexer, so every path the indexing
        /// code derives from these variables lands in the test root.
        /// </summary>
        static IndexingTests()
        {
            // The index, its settings and the stores of this process live under the test folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(TestRoot, "data"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(TestRoot, "config"));
            // A test that ran the add-in before may have fixed the progress database at the user's folder.
            typeof(SolvatraPstsDb).GetField("_dbPath", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            // Pooling is switched off and then back on, so this class starts with pooling enabled
            // after a reset.
            IndexingDBHandler.SetPoolingState(false);
            IndexingDBHandler.SetPoolingState(true);
        }

        [Fact]
        public void SubProcess_IndexesTheStoreAndEndsWithItsParent()
        {
            // This test has its own root and passes it only to the child process, so its index
            // never mixes with the data folder of the in-process tests.
            var root = Path.Combine(TestRoot, "process");
            WriteStore(Path.Combine(root, "stores"), "ProcessStore");
            // A short-lived sleep process plays the parent. The indexer gets its id, and the test
            // expects the indexer to exit once that process has gone, well within a minute.
            using (var parent = Process.Start(new ProcessStartInfo("sleep", "3") { UseShellExecute = false }))
            {
                // The arguments are the quoted executable path, the parent's process id and 1. The
                // executable is expected beside the test assembly.
                var startInfo = new ProcessStartInfo("mono", string.Format("\"{0}\" {1} 1", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OutlookMinevioEx64.exe"), parent.Id))
                {
                    UseShellExecute = false
                };
                // The child gets the store and XDG folders through its own environment, leaving
                // this process's variables untouched.
                startInfo.EnvironmentVariables["SOLVATRA_MAIL_STORE"] = Path.Combine(root, "stores");
                startInfo.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(root, "data");
                startInfo.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(root, "config");
                using (var indexing = Process.Start(startInfo))
                {
                    // Both checks together show that the indexer ended within 60 seconds and that
                    // its parent had already exited by then.
                    Assert.True(indexing.WaitForExit(60000));
                    Assert.True(parent.HasExited);
                }
            }

            var indexPath = Path.Combine(root, "data", "SolvaTra", "IdxDb");
            // ExecuteScalar reads the Status of the first progress row, and the test expects 2.
            Assert.Equal(2L, ReadScalar(Path.Combine(indexPath, "SolvatraPstsDb.db"), "SELECT Status FROM Indexing_Progress"));
            // Single fails unless the index folder holds exactly one per-store directory.
            var storeIndex = Directory.GetDirectories(indexPath).Single();
            // Four metadata rows match the four mails under Inbox, Inbox/Projects and Sent Items,
            // with the junk mail left out.
            Assert.Equal(4L, ReadScalar(Path.Combine(storeIndex, "Idx_Mail.db"), "SELECT count(*) FROM Indexing_Metadata"));
        }

        [Fact]
        public void IndexAll_IndexesEveryItemTypeOnceAndSkipsIgnoredFolders()
        {
            // scope is the store record key that every query below filters by.
            var scope = UseNewStore("AllStore");
            // The using block disposes the manager only after WaitUntilFinished has seen the
            // restarted run end.
            using (var run = new IndexingRun(IndexingStartType.Restart))
            {
                run.WaitUntilFinished();
            }

            // Four mails, m1 to m4. The mail in Junk E-mail is not indexed, which the prize query
            // below confirms.
            Assert.Equal(4, IndexingDbQueryHelper.Query("*", scope, IndexItemType.Mail, 100).Count);
            // Attachment titles are the file names from the MIME parts, sorted so indexing order
            // does not matter. m1 carries one attachment and m3 carries two.
            Assert.Equal(new[] { "budget.xlsx", "falcon-notes.pdf", "plan.docx" },
                IndexingDbQueryHelper.Query("*", scope, IndexItemType.Attachment, 100).Select(m => m.Title).OrderBy(t => t));
            // The appointment and the contact are written with X-Message-Class headers and are
            // found under their own item types.
            Assert.Equal(1, IndexingDbQueryHelper.QueryCount("offsite", scope, IndexItemType.Appointment));
            Assert.Equal(1, IndexingDbQueryHelper.QueryCount("dave", scope, IndexItemType.Contact));
            Assert.Equal(0, IndexingDbQueryHelper.QueryCount("prize", scope, IndexItemType.Mail));
            Assert.Equal(Tuple.Create(4, 5), IndexingDBHandler.GetStoreIndexedCount(scope));

            // A restart crawls the store again; nothing may be indexed twice.
            using (var run = new IndexingRun(IndexingStartType.Restart))
            {
                run.WaitUntilFinished();
            }

            // These are the same totals as after the first run; a crawl that added rows again
            // would give 8 mails and 6 attachments.
            Assert.Equal(4, IndexingDbQueryHelper.Query("*", scope, IndexItemType.Mail, 100).Count);
            Assert.Equal(3, IndexingDbQueryHelper.Query("*", scope, IndexItemType.Attachment, 100).Count);
        }

        [Fact]
        public void Search_FindsMailsByTextAndByAddress()
        {
            var scope = UseNewStore("SearchStore");
            using (var run = new IndexingRun(IndexingStartType.Restart))
            {
                run.WaitUntilFinished();
            }

            // Progress is read from the progress database after the run; a finished run has
            // indexed every item it counted.
            var progress = IndexingDBHandler.GetIndexingProgress();
            Assert.Equal(IndexingProgressStatus.Finished, progress.Status);
            Assert.Equal(progress.TotalItems, progress.IndexedItems);

            // Single asserts that only m3 mentions falcon. Its ItemId then fetches the stored mail
            // data, whose Subject is the one from the header.
            var falcon = IndexingDbQueryHelper.Query("falcon", scope, IndexItemType.Mail, 10).Single();
            Assert.Equal("Project Falcon kickoff", IndexingDbQueryHelper.GetEmailIndexedData(scope, falcon.ItemId).Subject);
            // Two mails, m1 in Inbox and m4 in Sent Items, are sent from this address.
            Assert.Equal(2, IndexingDbQueryHelper.SearchByEmail("alice@example.test", 10, IndexItemType.Mail, scope).Length);
        }

        [Fact]
        public void StoreEvents_IndexNewMailRenameMovedMailAndRemoveDeletedMail()
        {
            var scope = UseNewStore("EventStore");
            // The store folder sits one level below the root that UseNewStore put in
            // SOLVATRA_MAIL_STORE.
            var store = Path.Combine(Environment.GetEnvironmentVariable("SOLVATRA_MAIL_STORE"), "EventStore");
            using (var run = new IndexingRun(IndexingStartType.Restart))
            {
                run.WaitUntilFinished();

                // These three changes happen while the run is still open, so its store events see
                // them: a new mail, a move into the Projects subfolder and a delete.
                WriteMail(Path.Combine(store, "Inbox"), "m5", "Zeppelin tickets", "Frank Black <frank@example.test>", "Tickets for the zeppelin ride.");
                File.Move(Path.Combine(store, "Inbox", "m2.eml"), Path.Combine(store, "Inbox", "Projects", "m2.eml"));
                File.Delete(Path.Combine(store, "Sent Items", "m4.eml"));
                // Five seconds lets the change events arrive. The forced queue tick then processes
                // what was queued and waits for the database work.
                Thread.Sleep(5000);
                run.Tick("_queuedIndexHandler", "OnQueueTimerTick");
            }

            // zeppelin appears only in the new m5, and approved appears only in the deleted m4.
            Assert.Equal(1, IndexingDbQueryHelper.QueryCount("zeppelin", scope, IndexItemType.Mail));
            Assert.Equal(0, IndexingDbQueryHelper.QueryCount("approved", scope, IndexItemType.Mail));
            var lunch = IndexingDbQueryHelper.Query("lunch", scope, IndexItemType.Mail, 10).Single();
            // After the move, the lunch mail's index entry carries the entry id it has in its new
            // folder, looked up through a fresh session.
            Assert.Equal(EntryIdOfProjectsMail("Lunch on Tuesday"), lunch.ItemId);
        }

        [Fact]
        public void Reconciliation_IndexesMissingItemsAndRemovesLeftoversOnlyWhenDue()
        {
            var scope = UseNewStore("ReconcileStore");
            var store = Path.Combine(Environment.GetEnvironmentVariable("SOLVATRA_MAIL_STORE"), "ReconcileStore");
            using (var run = new IndexingRun(IndexingStartType.Restart))
            {
                run.WaitUntilFinished();
            }

            // Changes made while no indexing runs are seen by no store event.
            WriteMail(Path.Combine(store, "Inbox"), "m6", "Glacier expedition", "Gina Blue <gina@example.test>", "Packing list for the glacier.");
            File.Delete(Path.Combine(store, "Inbox", "m2.eml"));

            // Both reconciliation timestamps set to now make neither kind of reconciliation due.
            ConfigManager.SetSetting(SettingName.LastReconciliation, DateTime.UtcNow.ToString());
            ConfigManager.SetSetting(SettingName.LastFullReconciliation, DateTime.UtcNow.ToString());
            // There is no WaitUntilFinished here; the test relies only on the forced ticks, with
            // the reconciliation tick first and then the queue tick.
            using (var run = new IndexingRun(IndexingStartType.Normal))
            {
                run.Tick("_indexReconciliationHandler", "OnReconcileTimerTick");
                run.Tick("_queuedIndexHandler", "OnQueueTimerTick");
            }

            // With reconciliation not due, the new mail is still missing from the index.
            Assert.Equal(0, IndexingDbQueryHelper.QueryCount("glacier", scope, IndexItemType.Mail));

            // Six days back makes the full reconciliation due, while the other timestamp stays at
            // now.
            ConfigManager.SetSetting(SettingName.LastFullReconciliation, DateTime.UtcNow.AddDays(-6).ToString());
            using (var run = new IndexingRun(IndexingStartType.Normal))
            {
                run.Tick("_indexReconciliationHandler", "OnReconcileTimerTick");
                run.Tick("_queuedIndexHandler", "OnQueueTimerTick");
            }

            // The due run adds m6 and drops the deleted m2, the only mail about lunch.
            Assert.Equal(1, IndexingDbQueryHelper.QueryCount("glacier", scope, IndexItemType.Mail));
            Assert.Equal(0, IndexingDbQueryHelper.QueryCount("lunch", scope, IndexItemType.Mail));

            // A due run that the handler's Dispose cuts short removes nothing it did not reach.
            ConfigManager.SetSetting(SettingName.LastFullReconciliation, DateTime.UtcNow.AddDays(-6).ToString());
            using (var run = new IndexingRun(IndexingStartType.Normal))
            {
                ((IDisposable)run.Handler("_indexReconciliationHandler")).Dispose();
                // The tick runs on the disposed handler. glacier still counts once afterwards, so
                // the cut-short run removed nothing.
                run.Tick("_indexReconciliationHandler", "OnReconcileTimerTick");
                run.Tick("_queuedIndexHandler", "OnQueueTimerTick");
            }

            Assert.Equal(1, IndexingDbQueryHelper.QueryCount("glacier", scope, IndexItemType.Mail));
        }

        [Fact]
        public void Vacuum_RunsOnlyWhenDue()
        {
            UseNewStore("VacuumStore");
            using (var run = new IndexingRun(IndexingStartType.Restart))
            {
                run.WaitUntilFinished();

                // A vacuum one day ago is not due, and the unchanged setting shows the tick did
                // not vacuum.
                var recent = DateTime.UtcNow.AddDays(-1).ToString();
                ConfigManager.SetSetting(SettingName.IndexingLastVacuumTime, recent);
                run.Tick("_indexingVacuumHandler", "_vacuumTimer_TimerCallback");
                Assert.Equal(recent, ConfigManager.GetSetting(SettingName.IndexingLastVacuumTime));

                // Six days back makes the vacuum due. The loop below polls every 200 ms for up to
                // 30 seconds until the stored time moves into the last day.
                ConfigManager.SetSetting(SettingName.IndexingLastVacuumTime, DateTime.UtcNow.AddDays(-6).ToString());
                run.Tick("_indexingVacuumHandler", "_vacuumTimer_TimerCallback");
                var deadline = DateTime.UtcNow.AddSeconds(30);
                while (ConfigManager.GetDateTime(SettingName.IndexingLastVacuumTime, DateTime.MinValue) < DateTime.UtcNow.AddDays(-1) && DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(200);
                }
            }

            // A timestamp within the last day shows that the due tick ran the vacuum and wrote its
            // time.
            Assert.True(ConfigManager.GetDateTime(SettingName.IndexingLastVacuumTime, DateTime.MinValue) > DateTime.UtcNow.AddDays(-1));
        }

        /// <summary>
        /// Points the mail store setting at a new store root holding one store of the given name
        /// and returns the store's index scope.
        /// </summary>
        private static string UseNewStore(string storeName)
        {
            // Each store gets its own root under TestRoot, holding a store folder of the same
            // name, so stores from earlier tests are not listed.
            var storesRoot = Path.Combine(TestRoot, storeName);
            WriteStore(storesRoot, storeName);
            Environment.SetEnvironmentVariable("SOLVATRA_MAIL_STORE", storesRoot);
            // A fresh session lists the stores under the new root. Stores is 1-based, so index 1
            // is the only store there.
            var session = new RDOSession();
            session.Logon();
            return session.Stores[1].GetStoreRecordKey();
        }

        private static void WriteStore(string storesRoot, string storeName)
        {
            var store = Path.Combine(storesRoot, storeName);
            Directory.CreateDirectory(store);
            // store.ini marks the folder as the default store of kind PstUnicode.
            File.WriteAllText(Path.Combine(store, "store.ini"), "Kind=PstUnicode\nDefault=true\n");
            // Seven items in all: four mails with three attachments between them, one appointment,
            // one contact, and one mail in Junk E-mail that the tests expect to stay out of the
            // index.
            WriteMail(Path.Combine(store, "Inbox"), "m1", "Quarterly budget review", "Alice Smith <alice@example.test>", "Please review the budget before Friday.", attachments: new[] { "budget.xlsx" });
            WriteMail(Path.Combine(store, "Inbox"), "m2", "Lunch on Tuesday", "Carol White <carol@example.test>", "Shall we meet at the harbour cafe?");
            WriteMail(Path.Combine(store, "Inbox", "Projects"), "m3", "Project Falcon kickoff", "Dave Brown <dave@example.test>", "Kickoff notes for project falcon.", attachments: new[] { "falcon-notes.pdf", "plan.docx" });
            WriteMail(Path.Combine(store, "Sent Items"), "m4", "Re: Quarterly budget review", "Alice Smith <alice@example.test>", "Looks fine, approved.");
            WriteMail(Path.Combine(store, "Calendar"), "a1", "Team offsite planning", "Bob Jones <bob@example.test>", "Offsite at the mountain lodge.", "IPM.Appointment");
            WriteMail(Path.Combine(store, "Contacts"), "c1", "Erin Green", "Erin Green <erin@example.test>", "contact card", "IPM.Contact");
            WriteMail(Path.Combine(store, "Junk E-mail"), "j1", "You won a prize", "Spammer <spam@example.test>", "click here");
        }

        private static void WriteMail(string folder, string name, string subject, string from, string body, string messageClass = null, string[] attachments = null)
        {
            Directory.CreateDirectory(folder);
            // The Message-ID adds a new GUID, so every written mail has a distinct id even when a
            // name such as m5 is used again.
            var text = "From: " + from + "\r\nTo: Bob Jones <bob@example.test>\r\nSubject: " + subject +
                       "\r\nDate: Wed, 01 May 2024 10:00:00 +0000\r\nMessage-ID: <" + name + Guid.NewGuid().ToString("N") + "@example.test>\r\nMIME-Version: 1.0\r\n";
            // A null messageClass means a plain mail; otherwise the header gives the item its
            // class.
            if (messageClass != null)
            {
                text += "X-Message-Class: " + messageClass + "\r\n";
            }

            if (attachments == null)
            {
                text += "Content-Type: text/plain; charset=utf-8\r\n\r\n" + body + "\r\n";
            }
            else
            {
                // With attachments, the body becomes the first part of a multipart/mixed message
                // split by the B42 boundary. Each attachment is a base64 part of three bytes named
                // by its file name, and the closing boundary ends the message.
                text += "Content-Type: multipart/mixed; boundary=\"B42\"\r\n\r\n--B42\r\nContent-Type: text/plain; charset=utf-8\r\n\r\n" + body + "\r\n";
                foreach (var attachment in attachments)
                {
                    text += "--B42\r\nContent-Type: application/octet-stream\r\nContent-Disposition: attachment; filename=\"" + attachment +
                            "\"\r\nContent-Transfer-Encoding: base64\r\n\r\n" + Convert.ToBase64String(new byte[] { 1, 2, 3 }) + "\r\n";
                }

                text += "--B42--\r\n";
            }

            var path = Path.Combine(folder, name + ".eml");
            // Writing under a .tmp name and then renaming makes the .eml file appear only with its
            // full content.
            File.WriteAllText(path + ".tmp", text);
            File.Move(path + ".tmp", path);
        }

        private static string EntryIdOfProjectsMail(string subject)
        {
            // Walks the direct subfolders of the first store's default Inbox and returns the
            // EntryID of the first item in Projects with that subject, or null if none matches;
            // both collections are 1-based.
            var session = new RDOSession();
            session.Logon();
            var inbox = session.Stores[1].GetDefaultFolder(rdoDefaultFolders.olFolderInbox);
            for (int i = 1; i <= inbox.Folders.Count; i++)
            {
                var folder = inbox.Folders[i];
                if (folder.Name == "Projects")
                {
                    for (int j = 1; j <= folder.Items.Count; j++)
                    {
                        if (folder.Items[j].Subject == subject)
                        {
                            return folder.Items[j].EntryID;
                        }
                    }
                }
            }

            return null;
        }

        private static long ReadScalar(string dbPath, string query)
        {
            // Reads the SQLite file directly, outside the indexer's handler. Convert.ToInt64 turns
            // the boxed result into the long the tests compare.
            using (var connection = new SqliteConnection("Data Source=" + dbPath))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = query;
                    return Convert.ToInt64(command.ExecuteScalar());
                }
            }
        }

        /// <summary>
        /// An indexing manager with its own session and database handler, as the sub-process
        /// runs them.
        /// </summary>
        internal sealed class IndexingRun : IDisposable
        {
            private readonly RDOSession _session = new RDOSession();
            private readonly IndexingDBHandler _dbHandler = new IndexingDBHandler(10);
            /// <summary>
            /// Field initializers run before the constructor body, so this Guid is read before the
            /// new manager starts. WaitUntilFinished uses it to tell this run's finish from an
            /// earlier finished run.
            /// </summary>
            private readonly string _previousGuid = IndexingDBHandler.GetIndexingProgress().Guid;
            private readonly IndexingManager _manager;

            public IndexingRun(IndexingStartType startType)
            {
                // The session is logged on before the manager receives it.
                _session.Logon();
                _manager = new IndexingManager(_session, _dbHandler, startType);
            }

            /// <summary>
            /// Polls every 200 ms for up to 60 seconds, draining queued database work before each
            /// read, until progress reports Finished under a Guid other than the one seen before
            /// this run; it then asserts Finished.
            /// </summary>
            public void WaitUntilFinished()
            {
                var deadline = DateTime.UtcNow.AddSeconds(60);
                IndexingProgress progress;
                do
                {
                    Thread.Sleep(200);
                    _dbHandler.WaitForWorkToFinish();
                    progress = IndexingDBHandler.GetIndexingProgress();
                }
                while ((progress.Status != IndexingProgressStatus.Finished || progress.Guid == _previousGuid) && DateTime.UtcNow < deadline);

                Assert.Equal(IndexingProgressStatus.Finished, progress.Status);
            }

            /// <summary>
            /// Runs one tick of a handler's timer now.
            /// </summary>
            public void Tick(string handlerField, string tickMethod)
            {
                var handler = Handler(handlerField);
                // Timer callbacks take one state argument, so a single null is passed; the private
                // instance method is found by its name.
                handler.GetType().GetMethod(tickMethod, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(handler, new object[] { null });
                // Draining the database handler lets assertions made after Tick see what the tick
                // wrote.
                _dbHandler.WaitForWorkToFinish();
            }

            public object Handler(string handlerField)
            {
                // Reads a private instance field of the manager, so the names passed in must match
                // IndexingManager's fields.
                return typeof(IndexingManager).GetField(handlerField, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_manager);
            }

            public void Dispose()
            {
                // The manager goes first, its pending database work is drained before the handler
                // is disposed, and the session is logged off last.
                _manager.Dispose();
                _dbHandler.WaitForWorkToFinish();
                _dbHandler.Dispose();
                _session.Logoff();
            }
        }
    }
}
