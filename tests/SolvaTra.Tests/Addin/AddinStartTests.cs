using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using EltaRel;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Interop;
using SolvaTra.Outlook.Common.Strings;
using SolvaTra.Stubs.Outlook;
using Xunit;

namespace SolvaTra.Tests.Addin
{
    public class AddinStartTests
    {
        /// <summary>
        /// Registry key under HKEY_CURRENT_USER whose AddinDisabled value the disabled test
        /// overwrites and then puts back.
        /// </summary>
        private const string AddinKey = @"Software\Minevio\Minevio For Outlook";

        [Fact]
        public void AddinConnectsInStandInClientAndReleasesAllOnQuit()
        {
            InClient(StartAndQuit);
        }

        [Fact]
        public void DisabledAddinOffersOnlyEnableWhichClearsTheFlag()
        {
            // The earlier value is read first, null when absent, so the finally block can restore
            // it even when an assertion fails.
            string saved = RegistryUtils.TryGetValue<string>(RegHkey.HKEY_CURRENT_USER, AddinKey, "AddinDisabled", null);
            RegistryUtils.SetValue(RegHkey.HKEY_CURRENT_USER, AddinKey, "AddinDisabled", true.ToString());
            try
            {
                InClient((application, explorer) =>
                {
                    ComAddIn addIn = application.COMAddIns.Register("EltaRel.AddinModule", "EltaRel", () => new AddinModule());
                    addIn.Connect = true;

                    // Single throws unless exactly one visible button is on the ribbon, so this
                    // also checks that a disabled add-in shows nothing besides the enable button.
                    Button enable = Buttons(explorer.Window.Ribbon).Single();
                    Assert.Equal(OStrings.Toggle_EnableMinevioCaption, enable.Text);
                    enable.PerformClick();

                    // After the click the flag no longer reads as disabled, and every visible
                    // ribbon button is gone.
                    Assert.False(OutlookHelper.IsAddinDisabled());
                    Assert.Empty(Buttons(explorer.Window.Ribbon));
                    application.Quit();
                });
            }
            finally
            {
                // When there was no earlier value, an empty string is written in its place.
                RegistryUtils.SetValue(RegHkey.HKEY_CURRENT_USER, AddinKey, "AddinDisabled", saved ?? string.Empty);
            }
        }

        [Fact]
        public void ReportAnIssueOpensAMailToSupportWithTheLogsAndTheSystemInfo()
        {
            InClient((application, explorer) =>
            {
                ComAddIn addIn = application.COMAddIns.Register("EltaRel.AddinModule", "EltaRel", () => new AddinModule());
                addIn.Connect = true;
                // Report an issue is invoked only after start-up has run to its end.
                CompleteStartup(application);

                // What Help > Report an issue runs.
                typeof(AddinModule).Assembly.GetType("EltaRel.Components.Options.ReportIssueHandler", true)
                                   .GetMethod("OnReportIssueButtonClick", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);

                // The handler is expected to open exactly one inspector. Its mail goes to the
                // support address and carries the zipped logs and the system information file, in
                // that order, since Assert.Equal compares the sequences item by item.
                OutlookMailItem mail = application.Inspectors.OpenWindows.Single().Item;
                Assert.Equal("outlooksupport@support.example", mail.To);
                Assert.Equal(new[] { "Logs.zip", "SystemInfo.txt" }, mail.Attachments.Cast<IAttachment>().Select(a => a.FileName));
                application.Quit();
            });
        }

        /// <summary>
        /// Runs the test on a client logged on to a new empty store, with its explorer shown.
        /// </summary>
        private static void InClient(Action<OutlookApplication, OutlookExplorer> test)
        {
            // The previous setting is kept for the finally block; if it was unset, writing null
            // back removes the variable again.
            string previousStore = Environment.GetEnvironmentVariable("SOLVATRA_MAIL_STORE");
            // A GUID in the N format (32 hex digits, no hyphens) gives each run its own store
            // folder, so concurrent or leftover runs don't share one.
            string store = Path.Combine(Path.GetTempPath(), "addin-start-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(store);
            Environment.SetEnvironmentVariable("SOLVATRA_MAIL_STORE", store);
            SynchronizationContext previousContext = SynchronizationContext.Current;
            try
            {
                // This thread plays the client's UI thread, with its own message loop.
                SynchronizationContext.SetSynchronizationContext(new ClientThreadContext());
                // The context is installed before the client is built, so work that the client or
                // the add-in posts through the current context lands on this thread's loop.
                var application = new OutlookApplication();
                application.Session.Logon(null, null, false, false);
                var inbox = (OutlookFolder)application.Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
                OutlookExplorer explorer = application.Explorers.OpenStartupExplorer(inbox);
                explorer.Display();
                test(application, explorer);
            }
            finally
            {
                // Restored even when the test throws. The store folder is deleted recursively,
                // with everything the client wrote to it.
                SynchronizationContext.SetSynchronizationContext(previousContext);
                Environment.SetEnvironmentVariable("SOLVATRA_MAIL_STORE", previousStore);
                Directory.Delete(store, true);
            }
        }

        /// <summary>
        /// The visible buttons the add-ins put on the ribbon strip.
        /// </summary>
        private static IEnumerable<Button> Buttons(Control parent)
        {
            // Walks the control tree depth-first. A Button is taken without looking inside it, any
            // other control is searched recursively, and hidden buttons are dropped only at the
            // end.
            return parent.Controls.Cast<Control>().SelectMany(c => c is Button ? new[] { (Button)c } : Buttons(c)).Where(b => b.Visible);
        }

        /// <summary>
        /// Runs posted work on this thread's message loop. Mono's WindowsFormsSynchronizationContext
        /// posts to the thread that first used it, which in a test run is another test's thread.
        /// </summary>
        internal sealed class ClientThreadContext : SynchronizationContext
        {
            /// <summary>
            /// The handle of this control ties the context to the thread that constructed it.
            /// </summary>
            private readonly Control _control = new Control();

            public ClientThreadContext()
            {
                // CreateControl makes the handle now, on the constructing thread; BeginInvoke and
                // Invoke need a created handle and run their delegates on that handle's thread.
                _control.CreateControl();
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                // Queued without waiting. It runs only when this thread pumps messages, as during
                // the Application.Run in CompleteStartup.
                _control.BeginInvoke(d, state);
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                // Blocks the caller until the delegate has run on the context's thread.
                _control.Invoke(d, state);
            }
        }

        /// <summary>
        /// Tells the add-in that start-up is complete and runs the message loop until its start-up work is done
        /// (the managers are made last, off the client's thread).
        /// </summary>
        private static void CompleteStartup(OutlookApplication application)
        {
            // Fires the start-up-complete notification, then pumps messages below so the work it
            // posts can run on this thread.
            application.COMAddIns.StartupComplete();
            // With a 30-second deadline, a start-up that never finishes still ends the loop, and
            // the assertion below fails instead of the test hanging.
            DateTime until = DateTime.Now.AddSeconds(30);
            // A Windows Forms timer ticks on this thread's own message loop, here every 20 ms,
            // between the posted work items.
            var poll = new System.Windows.Forms.Timer { Interval = 20 };
            poll.Tick += (s, e) =>
            {
                // Stops once both start-up signals are in or the deadline has passed; ExitThread
                // then makes Application.Run below return.
                if ((OutlookInitializeExecuter.IsInitializationComplete && OutlookContext.Context.ProducteevManager != null) || DateTime.Now > until)
                {
                    poll.Stop();
                    Application.ExitThread();
                }
            };
            poll.Start();
            // Runs a message loop with no main form, so it returns only through the ExitThread in
            // the tick handler.
            Application.Run();
            // On a timeout only the completion flag is checked here; StartAndQuit checks the
            // manager itself.
            Assert.True(OutlookInitializeExecuter.IsInitializationComplete, "start-up complete did not run to its end");
        }

        private static void StartAndQuit(OutlookApplication application, OutlookExplorer explorer)
        {
            ComAddIn addIn = application.COMAddIns.Register("EltaRel.AddinModule", "EltaRel", () => new AddinModule());

            // Setting Connect loads the add-in. The components, the regions manager and the
            // Options button must already exist right after it, before start-up completion.
            addIn.Connect = true;

            OutlookContext context = OutlookContext.Context;
            Assert.Contains("EventsComponent", context.Components.Keys);
            Assert.Contains("SocialBar", context.Components.Keys);
            Assert.Contains("IndexingBridgeComponent", context.Components.Keys);
            Assert.NotNull(context.CustomRegionsManager);
            Assert.Contains(Buttons(explorer.Window.Ribbon), b => b.Text == "Options");

            CompleteStartup(application);
            Assert.NotNull(context.ProducteevManager);

            // Quit is expected to disconnect the add-in, clear the context's managers and close
            // every explorer window.
            application.Quit();

            Assert.False(addIn.Connect);
            Assert.Null(context.BarsManager);
            Assert.Null(context.CustomRegionsManager);
            Assert.Null(context.OutlookEvents);
            Assert.Empty(Application.OpenForms.OfType<ExplorerWindow>());
        }
    }
}
