/*
 * Verifies that the events handler turns a new inspector in the Outlook stub into its NewInspector
 * event, passing the inspector's window handle and the same inspector object.
 */
using System;
using System.IO;
using SolvaTra.Common.Context;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Interop;
using SolvaTra.Outlook.Common.OutlookEvents;
using SolvaTra.Stubs.Outlook;
using Xunit;

namespace SolvaTra.Tests.OutlookCommon
{
    public class OutlookEventsHandlerTests
    {
        [Fact]
        public void NewInspectorOfTheClientIsRaisedAsDotNetEventWithItsWindowHandle()
        {
            // The test points SOLVATRA_MAIL_STORE at an empty temporary folder and restores the
            // previous value afterwards.
            string previousStore = Environment.GetEnvironmentVariable("SOLVATRA_MAIL_STORE");
            string store = Path.Combine(Path.GetTempPath(), "events-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(store);
            Environment.SetEnvironmentVariable("SOLVATRA_MAIL_STORE", store);
            try
            {
                SolvaTraContext.Context = new OutlookContext();
                var application = new OutlookApplication();
                application.Session.Logon(null, null, false, false);
                var handler = new OutlookEventsHandler(application);
                IntPtr raisedHandle = IntPtr.Zero;
                IInspector raisedInspector = null;
                handler.NewInspector += (hwnd, inspector) =>
                {
                    raisedHandle = hwnd;
                    raisedInspector = inspector;
                };

                // The assertions follow at once, so the event must be raised during Add itself.
                var opened = (OutlookInspector)application.Inspectors.Add(application.CreateItem(OlItemType.olMailItem));

                Assert.Equal(opened.Window.Handle, raisedHandle);
                Assert.Same(opened, raisedInspector);
                application.Quit();
            }
            finally
            {
                Environment.SetEnvironmentVariable("SOLVATRA_MAIL_STORE", previousStore);
                // Recursive delete removes whatever the session wrote into the folder.
                Directory.Delete(store, true);
            }
        }
    }
}
