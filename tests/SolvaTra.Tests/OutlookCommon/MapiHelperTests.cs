using System;
using System.Collections.Generic;
using System.Threading;
using SolvaTra.Outlook.Common.Mapi;
using Xunit;

namespace SolvaTra.Tests.OutlookCommon
{
    public class MapiHelperTests
    {
        [Fact]
        public void MapiWorkRunsInOrderOnTheMapiThreadAndItsFailureReachesTheCaller()
        {
            var order = new List<int>();
            MapiHelper.InvokeOnMapiAsync("Queued", () => order.Add(1));
            MapiHelper.InitializeSecondary(null);
            try
            {
                int workThread = 0;
                MapiHelper.InvokeOnMapi("Waited", () =>
                {
                    order.Add(2);
                    workThread = Thread.CurrentThread.ManagedThreadId;
                });

                Assert.Equal(new[] { 1, 2 }, order);
                Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, workThread);
                Assert.Throws<InvalidOperationException>(() => MapiHelper.InvokeOnMapi("Failing", () => { throw new InvalidOperationException(); }));
            }
            finally
            {
                MapiHelper.Dispose();
            }
        }
    }
}
