using System;
using SolvaTra.Common.Context;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Interop;
using SolvaTra.Outlook.Common.OutlookEvents;
using Xunit;

namespace SolvaTra.Tests.OutlookCommon
{
    public class OutlookEventsHandlerTests
    {
        [Fact]
        public void NewInspectorOfTheClientIsRaisedAsDotNetEventWithItsWindowHandle()
        {
            SolvaTraContext.Context = new OutlookContext();
            var inspectors = new FakeInspectors();
            inspectors.Values["Count"] = 0;
            var application = new FakeApplication();
            application.Values["Inspectors"] = inspectors;
            var handler = new OutlookEventsHandler(application);
            IntPtr raisedHandle = IntPtr.Zero;
            IInspector raisedInspector = null;
            handler.NewInspector += (hwnd, inspector) =>
            {
                raisedHandle = hwnd;
                raisedInspector = inspector;
            };

            var opened = new FakeInspector(new IntPtr(0x1234));
            inspectors.Raise("NewInspector", opened);

            Assert.Equal(new IntPtr(0x1234), raisedHandle);
            Assert.Same(opened, raisedInspector);
        }
    }
}
