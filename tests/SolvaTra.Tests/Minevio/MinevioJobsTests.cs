using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using EltaRel.Components.JView.JsonWrap;
using EltaRel.UI.JView;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using SolvaTra.Providers.Minevio;
using Xunit;

namespace SolvaTra.Tests.Minevio
{
    public class MinevioJobsTests
    {
        private const string Thread = "<html><body><p>I will send the report tomorrow.</p>" +
            "<div style=\"border:none;border-top:solid #E1E1E1 1.0pt;padding:3.0pt 0in 0in 0in\"><p class=\"MsoNormal\"><b>From:</b> Bob Stone &lt;bob@example.com&gt;<br>" +
            "<b>Sent:</b> Monday, May 6, 2024 9:00 AM<br><b>To:</b> Carol King &lt;carol@example.com&gt;<br><b>Subject:</b> Quarterly report</p></div>" +
            "<p>Can you send the quarterly report?</p></body></html>";

        [Fact]
        public void PreviewOfANotificationShowsTheItemItsCommentsAndAHelpfulAnswer()
        {
            string id = "test-" + Guid.NewGuid().ToString("N");
            string path = Path.Combine(CommonUtils.AppDataPath, "Minevio", id + ".json");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, @"{ ""server"": { ""displayName"": ""Team"", ""url"": ""http://localhost/minevio"", ""version"": ""6.5"" }, ""me"": 1,
                ""people"": [ { ""id"": 1, ""name"": ""Ann Miller"", ""userName"": ""ann"" }, { ""id"": 2, ""name"": ""Bob Stone"", ""userName"": ""bob"" } ],
                ""discussions"": [ { ""id"": 102, ""subject"": ""Which build server?"", ""html"": ""<p>Jenkins?</p>"", ""author"": 1, ""question"": true, ""created"": ""2024-05-03T10:00:00Z"" } ],
                ""comments"": [ { ""id"": 203, ""root"": 102, ""rootType"": 1, ""parent"": 102, ""author"": 2, ""html"": ""<p>Jenkins.</p>"", ""created"": ""2024-05-03T11:00:00Z"" },
                                { ""id"": 204, ""root"": 102, ""rootType"": 1, ""parent"": 203, ""author"": 1, ""html"": """", ""created"": ""2024-05-03T12:00:00Z"" } ] }");
            try
            {
                var provider = new MinevioServiceProvider(new MinevioAccountSettings(id, 1));
                var item = Preview(provider);
                Assert.Equal("Which build server?", item.Title);
                Assert.Equal("Ann Miller", item.Author.DisplayName);
                Assert.Equal(new[] { "Bob Stone", "Ann Miller" }, item.Comments.Select(c => c.Author.DisplayName));
                Assert.Equal(string.Empty, item.Comments[1].Body);
                Assert.True(item.Json.TryGetBoolean("canManageQuestionState"));

                Exception error = new TimeoutException();
                using (var done = new ManualResetEvent(false))
                {
                    provider.ContentService.MarkAnswer(203, "helpful", true, e => { error = e; done.Set(); });
                    done.WaitOne(10000);
                }
                Assert.Null(error);
                item = Preview(provider);
                Assert.True(JViewUtils.IsHelpfulAnswer(item.Json, item.Comments[0].Json));
                Assert.False(JViewUtils.IsCorrectAnswer(item.Json, item.Comments[0].Json));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ConvertedMailIsSplitIntoItsMessagesWithTheirSenders()
        {
            object parser = CreateHtmlParserHandler();
            var threads = (System.Collections.Generic.List<EmailThread>)parser.GetType().GetMethod("SplitMail").Invoke(parser, new object[]
            {
                Thread, false, new Contact("carol@example.com", "Carol King"), new[] { new Contact("ann@example.com", "Ann Miller") }, null
            });
            Assert.Equal(new[] { "carol@example.com", "bob@example.com" }, threads.Select(t => t.Sender.Email));
            Assert.Contains("quarterly report", threads[1].HtmlBody);
        }

        [Fact]
        public void CleanHtmlUsesTheUpdatedParserOnceLoaded()
        {
            object parser = CreateHtmlParserHandler();
            Type type = parser.GetType();
            type.GetField("_cleanHtmlMethod", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(parser, typeof(WebUtility).GetMethod("HtmlEncode", new[] { typeof(string) }));
            Assert.Equal("&lt;b&gt;x&lt;/b&gt;", type.GetMethod("CleanHtml").Invoke(parser, new object[] { "<b>x</b>" }));
        }

        private static object CreateHtmlParserHandler()
        {
            Type type = typeof(MinevioJViewJson).Assembly.GetType("EltaRel.Components.Post.HtmlParserHandler", true);
            object parser = Activator.CreateInstance(type);
            type.BaseType.GetField("_latestAssemblyLoadAttempted", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(parser, true);
            return parser;
        }

        private static MinevioJViewJson Preview(MinevioServiceProvider provider)
        {
            JsonObject data = null;
            using (var done = new ManualResetEvent(false))
            {
                provider.ContentService.GetItemPreviewData(MinevioObjectTypes.Discussion, 102, true, true, (json, e) => { data = json; done.Set(); }, null);
                done.WaitOne(10000);
            }
            return new MinevioJViewJson(data);
        }
    }
}
