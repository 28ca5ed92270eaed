/*
 * Checks that clicking the unread icon of an inbox entry in the streams list marks that activity
 * read on the server side. The test writes one unread direct-message activity into a per-test data
 * file. It builds the add-in's stream view handler without running its constructor, fills in only
 * its provider and current stream, and shows the inbox in the list control. It clicks by invoking
 * the protected OnMouseClick at the icon's centre. Because the marking completes asynchronously,
 * it then polls the unread inbox until it empties or ten seconds pass.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;
using CommonUI.LightUi;
using EltaRel.Components.JView.JsonWrap;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using SolvaTra.Providers.Minevio;
using Xunit;

namespace SolvaTra.Tests.Minevio
{
    /// <summary>
    /// The streams view's list over the Minevio stand-in's inbox stream.
    /// </summary>
    public class StreamsJobsTests
    {
        /// <summary>
        /// The add-in's internal types are looked up by name in this assembly.
        /// </summary>
        private static readonly Assembly AddIn = typeof(MinevioJViewJson).Assembly;

        [Fact]
        public void ClickOnTheReadIconOfAnInboxItemMarksItReadAtTheServer()
        {
            string id = "test-" + Guid.NewGuid().ToString("N");
            string path = Path.Combine(CommonUtils.AppDataPath, "Minevio", id + ".json");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, @"{ ""server"": { ""displayName"": ""Team"", ""url"": ""http://localhost/minevio"", ""version"": ""6.5"" }, ""me"": 1,
                ""people"": [ { ""id"": 1, ""name"": ""Ann Miller"", ""userName"": ""ann"" }, { ""id"": 2, ""name"": ""Bob Stone"", ""userName"": ""bob"" } ],
                ""activities"": [ { ""id"": 601, ""verb"": ""send"", ""actor"": 2, ""objectType"": 113, ""objectId"": 301, ""title"": ""Review?"",
                                    ""url"": ""http://localhost/minevio/inbox/dm/301"", ""published"": ""2024-05-05T08:00:00Z"", ""read"": false } ] }");
            var handlerType = AddIn.GetType("EltaRel.Components.Streams.StreamViewHandler", true);
            // No constructor runs, so every field not set below keeps its default value.
            var handler = FormatterServices.GetUninitializedObject(handlerType);
            try
            {
                var provider = new MinevioServiceProvider(new MinevioAccountSettings(id, 1));
                handlerType.GetField("_provider", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(handler, provider);
                handlerType.GetField("_currentStream", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(handler, new UserStream(0, StreamSource.Inbox, "Inbox"));
                using (var list = (Control)Activator.CreateInstance(AddIn.GetType("EltaRel.UI.Streams.StreamsListControl", true), handler))
                {
                    // A nonzero size gives the list an area to lay its entries out in before their
                    // bounds are read.
                    list.Size = new Size(400, 300);
                    list.GetType().GetMethod("ShowStreamList").Invoke(list, new object[] { Inbox(provider, false), null, false });
                    var item = ((IEnumerable<object>)list.GetType().GetField("_items", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(list)).First();
                    var icon = (LightComponent)item.GetType().GetField("_unreadImage", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(item);
                    // Centre of the icon's bounds: for left 360, width 16, top 20 and height 16
                    // the click lands at (368, 28).
                    var at = new Point(icon.BoundsDeepScroll.Left + icon.BoundsDeepScroll.Width / 2, icon.BoundsDeepScroll.Top + icon.BoundsDeepScroll.Height / 2);
                    typeof(Control).GetMethod("OnMouseClick", BindingFlags.Instance | BindingFlags.NonPublic)
                                   .Invoke(list, new object[] { new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0) });

                    var deadline = DateTime.UtcNow.AddSeconds(10);
                    // Polls every 50 ms; if the deadline passes first, the assertion below reports
                    // the failure.
                    while (Inbox(provider, true).Count > 0 && DateTime.UtcNow < deadline)
                    {
                        Thread.Sleep(50);
                    }
                    Assert.Empty(Inbox(provider, true));
                    // The entry in the list must also show as read, not just the server's copy.
                    Assert.True((bool)item.GetType().GetProperty("IsRead").GetValue(item));
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        private static List<JsonObject> Inbox(MinevioServiceProvider provider, bool unreadOnly)
        {
            JsonObject page = null;
            using (var done = new ManualResetEvent(false))
            {
                provider.StreamsService.GetInboxStream(unreadOnly, StreamTypeFilter.None, 0, null, null, 10, null, (json, e) => { page = json; done.Set(); });
                done.WaitOne(10000);
            }
            // The callback's page holds the entries under "list".
            return page.TryGetArray("list", false).ToList();
        }
    }
}
