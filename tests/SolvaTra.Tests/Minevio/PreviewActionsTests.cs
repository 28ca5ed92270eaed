/*
 * Builds a per-test Minevio data file in which the current user asked a question and another
 * person answered it twice. It then checks which answer actions the preview's comment control
 * offers as answers get marked. The file is named after a fresh account id, and the provider is
 * created for that same id, so each run starts from its own data. Mark and Actions turn the
 * provider's callback calls into blocking ones. Actions renders one comment through the add-in's
 * internal control by reflection and reads back the action texts the control attached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using CommonUI.LightUi;
using EltaRel.Components.JView.JsonWrap;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;
using SolvaTra.Providers.Minevio;
using Xunit;

namespace SolvaTra.Tests.Minevio
{
    /// <summary>
    /// The answer marks (correct, helpful) a comment of the preview offers to the author of a question.
    /// </summary>
    public class PreviewActionsTests
    {
        [Fact]
        public void CorrectAnswerIsOfferedUntilOneIsMarkedThenOnlyOnIt()
        {
            string id = "test-" + Guid.NewGuid().ToString("N");
            string path = Path.Combine(CommonUtils.AppDataPath, "Minevio", id + ".json");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Person 1 is "me" and the author of question 102; comments 203 and 204 are both by
            // person 2 and reply directly to 102, so both are answers the author may mark.
            File.WriteAllText(path, @"{ ""server"": { ""displayName"": ""Team"", ""url"": ""http://localhost/minevio"", ""version"": ""6.5"" }, ""me"": 1,
                ""people"": [ { ""id"": 1, ""name"": ""Ann Miller"", ""userName"": ""ann"" }, { ""id"": 2, ""name"": ""Bob Stone"", ""userName"": ""bob"" } ],
                ""discussions"": [ { ""id"": 102, ""subject"": ""Which build server?"", ""html"": ""<p>Jenkins?</p>"", ""author"": 1, ""question"": true } ],
                ""comments"": [ { ""id"": 203, ""root"": 102, ""rootType"": 1, ""parent"": 102, ""author"": 2, ""html"": ""<p>Jenkins.</p>"" },
                                { ""id"": 204, ""root"": 102, ""rootType"": 1, ""parent"": 102, ""author"": 2, ""html"": ""<p>A hosted one.</p>"" } ] }");
            try
            {
                var provider = new MinevioServiceProvider(new MinevioAccountSettings(id, 1));
                // Index 0 is the first comment in the preview's list; the later assertions expect
                // 203 there and 204 at index 1.
                Assert.Contains(GStrings.O_JView_ActionMarkCorrectAnswer, Actions(provider, 0));

                // Once 204 is the correct answer, no other comment offers marking a correct
                // answer, while the helpful mark stays available.
                Mark(provider, 204, "correct");
                Assert.DoesNotContain(GStrings.O_JView_ActionMarkCorrectAnswer, Actions(provider, 0));
                Assert.Contains(GStrings.O_JView_ActionUnmarkCorrectAnswer, Actions(provider, 1));
                Assert.Contains(GStrings.O_JView_ActionMarkHelpfulAnswer, Actions(provider, 0));

                Mark(provider, 203, "helpful");
                Assert.Contains(GStrings.O_JView_ActionUnmarkHelpfulAnswer, Actions(provider, 0));
            }
            finally
            {
                // Runs even when an assertion fails, so no data file is left behind.
                File.Delete(path);
            }
        }

        private static void Mark(MinevioServiceProvider provider, long comment, string answerType)
        {
            using (var done = new ManualResetEvent(false))
            {
                provider.ContentService.MarkAnswer(comment, answerType, true, e => done.Set());
                // The result of WaitOne is ignored: after 10 seconds without a callback the test
                // goes on and the following assertions decide.
                done.WaitOne(10000);
            }
        }

        /// <summary>
        /// The texts of the actions the preview's comment control offers for the comment at the index.
        /// </summary>
        private static List<string> Actions(MinevioServiceProvider provider, int comment)
        {
            JsonObject data = null;
            using (var done = new ManualResetEvent(false))
            {
                provider.ContentService.GetItemPreviewData(MinevioObjectTypes.Discussion, 102, true, false, (json, e) => { data = json; done.Set(); }, null);
                done.WaitOne(10000);
            }
            var item = new MinevioJViewJson(data);
            // Passing true makes a missing type throw instead of returning null.
            var type = typeof(MinevioJViewJson).Assembly.GetType("EltaRel.UI.JView.JViewComment", true);
            var control = (LightComponent)Activator.CreateInstance(type, null, (Action<string, bool>)((s, b) => { }));
            type.GetMethod("SetJViewItem").Invoke(control, new object[] { item, item.Comments[comment], null, DateTime.Now, 0 });
            // The control keeps its offered actions as the Tag of its private actions label.
            var label = (LightComponent)type.GetField("_actionsLabel", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(control);
            return ((IEnumerable<DisplayAction>)label.Tag).Select(a => a.Text).ToList();
        }
    }
}
