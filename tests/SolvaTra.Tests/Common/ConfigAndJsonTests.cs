using System;
using System.Collections.Generic;
using SolvaTra.Common.Config;
using SolvaTra.Common.Utilities;
using Xunit;

namespace SolvaTra.Tests.Common
{
    public class ConfigAndJsonTests
    {
        [Fact]
        public void SettingRoundTripFallsBackToDefaultWhenUnset()
        {
            string saved = ConfigManager.GetSetting(SettingName.DisplayConvertTestMenu);
            try
            {
                ConfigManager.SetSetting(SettingName.DisplayConvertTestMenu, null);
                Assert.True(ConfigManager.IsSettingTrue(SettingName.DisplayConvertTestMenu, true));

                ConfigManager.SetSetting(SettingName.DisplayConvertTestMenu, false.ToString());
                Assert.False(ConfigManager.IsSettingTrue(SettingName.DisplayConvertTestMenu, true));
            }
            finally
            {
                ConfigManager.SetSetting(SettingName.DisplayConvertTestMenu, saved);
            }
        }

        [Fact]
        public void JsonChangesThroughMembersShowInTheWholeObject()
        {
            var task = JsonObject.Deserialize("{\"task\": {\"title\": \"a\", \"deadline\": \"2013-05-01T10:00:00+0000\", \"labels\": []}}");

            task["task"]["title"] = JsonObject.Create("b");
            task["task"].Dictionary.Remove("labels");
            task["task"].Dictionary["done"] = JsonObject.Create(true);

            Assert.Equal("{\"task\":{\"title\":\"b\",\"deadline\":\"2013-05-01T10:00:00+0000\",\"done\":true}}", JsonObject.Serialize(task));
            Assert.Equal(new DateTime(2013, 5, 1, 10, 0, 0, DateTimeKind.Utc), task["task"].TryGetDateTime("deadline").ToUniversalTime());
            Assert.Null(task.TryGetArray("labels"));
        }

        [Fact]
        public void ProgressOfNestedSubRangesAddsUp()
        {
            var handle = new OperationHandle();
            var reported = new List<double>();
            handle.ProgressUpdate += reported.Add;

            handle.ReportProgress(0.2);
            using (handle.StartProgressSubRange(0.5))
            {
                handle.ReportProgress(0.5);
            }

            Assert.Equal(new[] { 0.2, 0.45, 0.7 }, reported);
            Assert.Equal(0.7, handle.Progress, 6);
        }
    }
}
