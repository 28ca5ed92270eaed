/*
 * Runs the add-in's posting paths end to end against a JSON data file that the Minevio provider
 * treats as its server, and checks what each action wrote back into that file. WithClientAndServer
 * builds a temporary config folder, the data file and an accounts file naming it. It then installs
 * a client-thread synchronization context and a providers manager, logs on, and hands the provider
 * and data path to the test. Post items are made in Drafts with the user properties the post
 * panels write, then posted by calling PostComponent.PostDiscussion through reflection. Status
 * updates and direct messages go through their forms, and attachments go through
 * UploadAttachmentsHandler. Private members of these types are reached by name, so renaming them
 * breaks these tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using CommonUI.AutoComplete;
using CommonUI.Files;
using CommonUI.Misc;
using EltaRel.Components.JView.JsonWrap;
using EltaRel.Components.Post;
using Newtonsoft.Json.Linq;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Context;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Objects.Documents;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Interop;
using SolvaTra.Outlook.Common.Mapi;
using SolvaTra.Outlook.Common.Strings;
using SolvaTra.Providers.Minevio;
using SolvaTra.Stubs.Outlook;
using Xunit;

namespace SolvaTra.Tests.Minevio
{
    /// <summary>
    /// Posting a discussion, a status update and a direct message, converting a mail and uploading an attachment, through the add-in's own code
    /// over the stand-in client's post items and the Minevio stand-in.
    /// </summary>
    public class PostingJobsTests
    {
        private const string UserPropertySchema = "http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/";
        /// <summary>
        /// A reply whose quoted block carries From, Sent, To and Subject lines above the earlier
        /// message. Converting it is expected to give one comment for the reply and one for the
        /// quoted message.
        /// </summary>
        private const string Thread = "<html><body><p>I will send the report tomorrow.</p>" +
            "<div style=\"border:none;border-top:solid #E1E1E1 1.0pt;padding:3.0pt 0in 0in 0in\"><p class=\"MsoNormal\"><b>From:</b> Bob Stone &lt;bob@example.com&gt;<br>" +
            "<b>Sent:</b> Monday, May 6, 2024 9:00 AM<br><b>To:</b> Carol King &lt;carol@example.com&gt;<br><b>Subject:</b> Quarterly report</p></div>" +
            "<p>Can you send the quarterly report?</p></body></html>";

        /// <summary>
        /// Looked up by name in the assembly of MinevioJViewJson; throwOnError true makes a missing
        /// type fail as soon as the class is first used.
        /// </summary>
        private static readonly Type PostComponentType = typeof(MinevioJViewJson).Assembly.GetType("EltaRel.Components.Post.PostComponent", true);

        [Fact]
        public void PublicDiscussionIsPostedToItsPlaceWithCategoriesAndTags()
        {
            WithClientAndServer((application, provider, data) =>
            {
                // ServiceProviderId ties the post to this test's account. The data file gives
                // place 10 the browse id 5010, which FolderId contains.
                IPostItem post = NewPost(application, new Dictionary<string, string>
                {
                    { "DiscussionType", "Public" }, { "DiscussionVisibilityType", "0" }, { "FolderId", "14^10^5010" },
                    { "PlaceCategories", "20^Planning" }, { "Tags", "launch" }, { "MarkAsQuestion", "True" }, { "ServiceProviderId", provider.UniqueId }
                });
                post.Subject = "Launch checklist";
                post.HTMLBody = "<p>Review it before Friday.</p>";
                // Post asserts both that the post went through and that its window closed.
                Post(application, post);

                // The new discussion is the last one in the data file. Its category comes from the
                // pair 20^Planning, which the data file puts in place 10.
                var discussion = (JObject)JObject.Parse(File.ReadAllText(data))["discussions"].Last;
                Assert.Equal("Launch checklist", (string)discussion["subject"]);
                Assert.Equal(10, (long)discussion["place"]);
                Assert.Equal(new[] { "Planning" }, discussion["categories"].Select(c => (string)c));
                Assert.Equal(new[] { "launch" }, discussion["tags"].Select(t => (string)t));
                Assert.True((bool)discussion["question"]);
            });
        }

        [Fact]
        public void PostWithoutTextOrWithoutPeopleIsRefused()
        {
            WithClientAndServer((application, provider, data) =>
            {
                // With visibility 2, a body holding only a space inside a paragraph counts as no
                // text.
                IPostItem post = NewPost(application, new Dictionary<string, string> { { "DiscussionType", "Public" }, { "DiscussionVisibilityType", "2" } });
                post.Subject = "Empty";
                post.HTMLBody = "<p> </p>";
                // The expected text is the resource string the component shows, read through
                // Strings.
                Assert.Equal(Strings("Post_MissingBodyMessage"), Assert.Throws<PostDiscussionException>(() => Post(application, post)).Message);

                // With visibility 1 and text but no PrivateRecipients set, the post is refused for
                // lacking people.
                UserProperty(post, "DiscussionVisibilityType", "1");
                post.HTMLBody = "<p>Text</p>";
                Assert.Equal(Strings("Post_ChoosePeopleMessage"), Assert.Throws<PostDiscussionException>(() => Post(application, post)).Message);
            });
        }

        [Fact]
        public void ConvertedMailBecomesADiscussionWithOneCommentPerSender()
        {
            WithClientAndServer((application, provider, data) =>
            {
                // PrivateRecipients lists people 2 and 3 as id^name pairs, and the sender XML
                // names person 3 by address.
                IPostItem post = NewPost(application, new Dictionary<string, string>
                {
                    { "DiscussionType", "ConvertEmail" }, { "DiscussionVisibilityType", "1" }, { "PrivateRecipients", "2^Bob Stone;3^Carol King" },
                    { "Sender", "<Contact Email=\"carol@example.com\" DisplayName=\"Carol King\" />" },
                    { "Recipients", "<Contacts><Contact Email=\"ann@example.com\" DisplayName=\"Ann Miller\" /></Contacts>" },
                    { "ConvertedMailBody", Thread }, { "ConvertedMailGuid", Guid.NewGuid().ToString() }, { "MessageId", "<thread-1@example.com>" },
                    { "ServiceProviderId", provider.UniqueId }
                });
                post.Subject = "Quarterly report";
                // The post's own body stays empty; the text comes from ConvertedMailBody.
                post.HTMLBody = string.Empty;
                Post(application, post);

                var json = JObject.Parse(File.ReadAllText(data));
                // Single requires that converting one mail makes exactly one discussion.
                var discussion = json["discussions"].Single();
                Assert.Equal(new long[] { 2, 3 }, discussion["recipients"].Select(r => (long)r));
                Assert.Equal("<thread-1@example.com>", (string)discussion["messageId"]);
                // Comments belong to the discussion through root. The reply's author, person 3 and
                // the sender, comes first; person 2 follows, and that comment holds the quoted
                // question.
                var comments = json["comments"].Where(c => (long)c["root"] == (long)discussion["id"]).ToList();
                Assert.Equal(new long[] { 3, 2 }, comments.Select(c => (long)c["author"]));
                Assert.Contains("quarterly report", (string)comments[1]["html"]);
            });
        }

        [Fact]
        public void StatusUpdateAndDirectMessageReachTheirPlaceAndPeopleAndAnEmptyStatusIsRefused()
        {
            WithClientAndServer((application, provider, data) =>
            {
                // told collects the text of every message box, so the test can check that the good
                // posts showed none.
                var told = new List<string>();
                // Answers the message boxes the forms show, keeping what they say.
                var answer = new System.Windows.Forms.Timer { Interval = 50 };
                // A Windows Forms timer ticks on the thread's message loop, which keeps running
                // while a box is shown modally. The box text is read from its private msgbox_text
                // field before the box is closed.
                answer.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList().ForEach(box =>
                {
                    told.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box));
                    box.Close();
                });
                answer.Start();
                try
                {
                    // The status update gets text and the place with object id 10, so it must land
                    // in place 10.
                    using (var form = new StatusUpdateForm())
                    {
                        form.Show();
                        Child<TextBoxWithAtMention>(form).Text = "Launch is on Friday";
                        Child<PeoplePlacesTextBox>(form).Add(new MinevioContainer(new MinevioObjectId(10, MinevioObjectTypes.Container)) { Name = "Marketing" });
                        Press(form, OStrings.O_Post_StatusUpdate_Form_Post_Button);
                    }
                    using (var form = new SendDirectMessageForm())
                    {
                        form.Show();
                        // The direct message goes to persons 2 and 3, added with their object ids.
                        Child<PeoplePlacesTextBox>(form).Add(new MinevioPerson { Id = new MinevioObjectId(2, MinevioObjectTypes.PERSON), Name = "Bob Stone" });
                        Child<PeoplePlacesTextBox>(form).Add(new MinevioPerson { Id = new MinevioObjectId(3, MinevioObjectTypes.PERSON), Name = "Carol King" });
                        Child<TextBoxWithAtMention>(form).Text = "See you there";
                        Press(form, OStrings.O_Post_DirectMessage_Form_Post_Button);
                    }

                    var json = JObject.Parse(File.ReadAllText(data));
                    // Single also asserts that each form posted exactly once.
                    Assert.Equal("Launch is on Friday", (string)json["statuses"].Single()["html"]);
                    Assert.Equal(10, (long)json["statuses"].Single()["place"]);
                    Assert.Equal("See you there", (string)json["messages"].Single()["html"]);
                    Assert.Equal(new long[] { 2, 3 }, json["messages"].Single()["recipients"].Select(r => (long)r));
                    Assert.Empty(told);

                    // A status form with no text: the click shows the empty-message error, writes
                    // no status, and leaves the one status from before.
                    using (var form = new StatusUpdateForm())
                    {
                        form.Show();
                        Press(form, OStrings.O_Post_StatusUpdate_Form_Post_Button);
                    }
                    Assert.Single(JObject.Parse(File.ReadAllText(data))["statuses"]);
                    Assert.Equal(new[] { OStrings.O_Post_StatusUpdate_Form_Error_EmptyMessage }, told);
                }
                finally
                {
                    // The timer is disposed even when an assertion fails, so it stops closing
                    // boxes after the test.
                    answer.Dispose();
                }
            });
        }

        [Fact]
        public void AttachmentUploadReportsProgressAndStopsWhenCanceled()
        {
            WithClientAndServer((application, provider, data) =>
            {
                // A unique name per run. The file holds 300 KiB of zeros and is deleted in
                // finally.
                string file = Path.Combine(Path.GetTempPath(), "deck-" + Guid.NewGuid().ToString("N") + ".pdf");
                File.WriteAllBytes(file, new byte[300 * 1024]);
                try
                {
                    // A canceled upload reports progress exactly once, since it cancels on the
                    // first report, and leaves the data file without a files key.
                    var canceled = Upload(provider, file, true);
                    Assert.True(canceled.Item1);
                    Assert.Equal(1, canceled.Item2);
                    Assert.Null(JObject.Parse(File.ReadAllText(data))["files"]);

                    // A full upload reports more than once and stores the file under the title
                    // Deck, at full length, at the path recorded in the data file.
                    var done = Upload(provider, file, false);
                    Assert.False(done.Item1);
                    Assert.True(done.Item2 > 1);
                    var stored = JObject.Parse(File.ReadAllText(data))["files"].Single(f => (string)f["title"] == "Deck");
                    Assert.Equal(300 * 1024, new FileInfo((string)stored["path"]).Length);
                }
                finally
                {
                    File.Delete(file);
                }
            });
        }

        /// <summary>
        /// Uploads through UploadAttachmentsHandler as the attachments list does after its dialog; cancel
        /// on the first progress report when asked. Canceled flag and number of progress reports.
        /// </summary>
        private static Tuple<bool, int> Upload(MinevioServiceProvider provider, string file, bool cancel)
        {
            // The handler type is looked up by name and driven only through reflection.
            Type type = typeof(MinevioJViewJson).Assembly.GetType("EltaRel.Components.Attachments.UploadAttachmentsHandler", true);
            object handler = null;
            int progress = 0;
            bool? canceled = null;
            Exception error = null;
            using (var done = new ManualResetEvent(false))
            {
                // Interlocked keeps the count exact if reports arrive on another thread. Only the
                // first report cancels, and only when cancel is set.
                Action onProgress = () =>
                {
                    if (Interlocked.Increment(ref progress) == 1 && cancel)
                    {
                        type.GetMethod("Cancel").Invoke(handler, null);
                    }
                };
                // onComplete receives the canceled flag, a uri that is ignored here and any error,
                // then releases the wait.
                Action<bool, string, Exception> onComplete = (c, uri, e) =>
                {
                    canceled = c;
                    error = e;
                    done.Set();
                };
                // The constructor takes the file, the progress callback and the completion
                // callback, in that order.
                handler = Activator.CreateInstance(type, file, onProgress, onComplete);
                // Description, tags and categories are empty; the title Deck is how the test finds
                // the stored file.
                var publishData = new PublishData { Title = "Deck", Description = string.Empty, Tags = new string[0], Categories = new MinevioCategory[0] };
                // Upload is a private instance method taking the provider and the publish data.
                type.GetMethod("Upload", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(handler, new object[] { provider, publishData });
                // Completion gets up to 20 seconds; a timeout fails the test instead of hanging
                // it.
                Assert.True(done.WaitOne(20000));
            }
            Assert.Null(error);
            return Tuple.Create(canceled.Value, progress);
        }

        /// <summary>
        /// Runs the test on the stand-in client, on a thread that plays the client's UI thread, with the add-in's providers
        /// manager over one account whose data file is the server, and hands it that manager's provider. The user's app-data
        /// folder is a folder of the test's own.
        /// </summary>
        private static void WithClientAndServer(Action<OutlookApplication, MinevioServiceProvider, string> test)
        {
            // The previous environment values and synchronization context are kept so that finally
            // can restore them for the next test.
            string previousStore = Environment.GetEnvironmentVariable("SOLVATRA_MAIL_STORE");
            string previousConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            SynchronizationContext previousContext = SynchronizationContext.Current;
            string root = Path.Combine(Path.GetTempPath(), "posting-" + Guid.NewGuid().ToString("N"));
            string store = Path.Combine(root, "store");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
            // One unique id names both the account and its data file.
            string id = "test-" + Guid.NewGuid().ToString("N");
            string data = Path.Combine(CommonUtils.AppDataPath, "Minevio", id + ".json");
            Directory.CreateDirectory(store);
            Directory.CreateDirectory(Path.GetDirectoryName(data));
            // The data file holds the server block, the current person 1, the next id to hand out,
            // three people, place 10 with members 1 and 2, and category 20 in place 10.
            File.WriteAllText(data, @"{ ""server"": { ""displayName"": ""Team"", ""url"": ""http://localhost/minevio"", ""version"": ""6.5"", ""uploadBytesPerSecond"": 1048576 },
                ""me"": 1, ""nextId"": 5000,
                ""people"": [ { ""id"": 1, ""name"": ""Ann Miller"", ""email"": ""ann@example.com"", ""userName"": ""ann"" },
                              { ""id"": 2, ""name"": ""Bob Stone"", ""email"": ""bob@example.com"", ""userName"": ""bob"" },
                              { ""id"": 3, ""name"": ""Carol King"", ""email"": ""carol@example.com"", ""userName"": ""carol"" } ],
                ""places"": [ { ""id"": 10, ""name"": ""Marketing"", ""browseId"": 5010, ""members"": [1, 2] } ],
                ""categories"": [ { ""id"": 20, ""name"": ""Planning"", ""place"": 10 } ] }");
            // The accounts file names only this account, so the providers manager sees just one.
            File.WriteAllText(AccountsConfigManager.AccountsPath, "<Accounts><Account id=\"" + id + "\" priority=\"1\"/></Accounts>");
            Environment.SetEnvironmentVariable("SOLVATRA_MAIL_STORE", store);
            var application = new OutlookApplication();
            try
            {
                // The client-thread context is installed before the add-in context and its
                // providers are created.
                SynchronizationContext.SetSynchronizationContext(new Addin.AddinStartTests.ClientThreadContext());
                // Reload reads the accounts file written above.
                AccountsConfigManager.Reload();
                SolvaTraContext.Context = new OutlookContext { OfficeVersion = 16, ProvidersManager = new MinevioProviderManager() };
                SolvaTraContext.Context.InitSynchronizationContext();
                // The account must be available before the session logs on and MapiHelper is
                // initialized.
                Assert.True(SolvaTraContext.Context.ProvidersManager.VerifyAccountAvailable(null));
                application.Session.Logon(null, null, false, false);
                MapiHelper.Initialize();
                // The provider is looked up by the account id and handed over together with the
                // data file path.
                test(application, (MinevioServiceProvider)SolvaTraContext.Context.ProvidersManager.GetProviderById(id), data);
            }
            finally
            {
                // The context and variables are restored before the store is deleted and the
                // accounts are read again, so later tests see their own configuration.
                application.Quit();
                SynchronizationContext.SetSynchronizationContext(previousContext);
                Environment.SetEnvironmentVariable("SOLVATRA_MAIL_STORE", previousStore);
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previousConfig);
                // The config folder stays: paths that parts read once (the cache file) may point into it.
                Directory.Delete(store, true);
                AccountsConfigManager.Reload();
            }
        }

        /// <summary>
        /// A new post in Drafts as PostComponent makes it, with the user properties its panels write.
        /// </summary>
        private static IPostItem NewPost(OutlookApplication application, Dictionary<string, string> values)
        {
            var drafts = (OutlookFolder)application.Session.GetDefaultFolder(OlDefaultFolders.olFolderDrafts);
            // Items.Add with the IPM.Post class makes a new post item in Drafts.
            var post = (IPostItem)drafts.Items.Add("IPM.Post");
            // These seven text properties exist even when values leaves them out. Keys outside
            // this list are added by UserProperty instead.
            foreach (string name in new[] { "ServiceProviderId", "PlaceCategories", "Tags", "MarkAsQuestion", "NotifyRecipients", "FolderId", "PrivateRecipients" })
            {
                post.UserProperties.Add(name, OlUserPropertyType.olText, Type.Missing, Type.Missing);
            }
            foreach (var value in values)
            {
                UserProperty(post, value.Key, value.Value);
            }
            return post;
        }

        /// <summary>
        /// Finds the text property or adds it, then sets its value, so a second call for the same
        /// name overwrites the first.
        /// </summary>
        private static void UserProperty(IPostItem post, string name, string value)
        {
            (post.UserProperties.Find(name, OlUserPropertyType.olText) ?? post.UserProperties.Add(name, OlUserPropertyType.olText, Type.Missing, Type.Missing)).Value = value;
        }

        /// <summary>
        /// What the Post button of the post's window runs: PostComponent.PostDiscussion, with the parser the component
        /// makes when it starts; then the window the add-in closes after a post that went through.
        /// </summary>
        private static void Post(OutlookApplication application, IPostItem post)
        {
            // Display opens an inspector for the post; the loop at the end waits for it to close
            // again.
            post.Display();
            // The parser is created here, its base type's private _latestAssemblyLoadAttempted
            // flag is set to true, and it is placed in the component's static _htmlParser field.
            Type parserType = typeof(MinevioJViewJson).Assembly.GetType("EltaRel.Components.Post.HtmlParserHandler", true);
            object parser = Activator.CreateInstance(parserType);
            parserType.BaseType.GetField("_latestAssemblyLoadAttempted", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(parser, true);
            PostComponentType.GetField("_htmlParser", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, parser);
            try
            {
                // PostDiscussion is static, takes the post and null, and must return true.
                Assert.True((bool)PostComponentType.GetMethod("PostDiscussion").Invoke(null, new object[] { post, null }));
            }
            catch (TargetInvocationException e)
            {
                // Rethrows the inner exception with its own stack, so Assert.Throws in the refusal
                // test sees PostDiscussionException instead of the reflection wrapper.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            DateTime deadline = DateTime.UtcNow.AddSeconds(10);
            // DoEvents lets the window close; the loop allows up to 10 seconds, and the assert
            // then requires that no inspectors are left.
            while (application.Inspectors.Count > 0 && DateTime.UtcNow < deadline)
            {
                Application.DoEvents();
                // Fully qualified because the Thread constant of this class hides the type here.
                System.Threading.Thread.Sleep(20);
            }
            Assert.Equal(0, application.Inspectors.Count);
        }

        private static T Child<T>(Form form) where T : Control
        {
            // Only direct children of the form are searched, and Single requires exactly one
            // control of the type.
            return form.Controls.OfType<T>().Single();
        }

        /// <summary>
        /// A click on the form's button with that caption.
        /// </summary>
        private static void Press(Form form, string caption)
        {
            // Single requires exactly one button with that caption, and PerformClick raises its
            // Click event synchronously.
            form.Controls.OfType<Button>().Single(b => b.Text == caption).PerformClick();
        }

        private static string Strings(string name)
        {
            // Reads a static OStrings property by name, public or not, so any name passed here
            // must exist there.
            return (string)typeof(SolvaTra.Outlook.Common.Strings.OStrings).GetProperty(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
        }
    }
}
