using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SolvaTra.Tests.Restarter
{
    /// <summary>
    /// The restarters (001, 003) run as the add-in starts them; with no mail client running there is
    /// nothing to reconnect, and they end successfully.
    /// </summary>
    public class RestarterTests
    {
        [Theory]
        [InlineData("MinevioOutlookRestarter.exe")]
        [InlineData("MinevioOutlookRestarter64.exe")]
        public void WithoutARunningClientTheRestarterEndsSuccessfully(string program)
        {
            var startInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program) + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            startInfo.EnvironmentVariables["MONO_TRACE_LISTENER"] = "Console.Out";
            using (var restarter = Process.Start(startInfo))
            {
                string output = restarter.StandardOutput.ReadToEnd();
                Assert.True(restarter.WaitForExit(30000));
                Assert.Equal(0, restarter.ExitCode);
                Assert.Contains("Outlook is not running", output);
                Assert.Contains("Restarter: successful.", output);
            }
        }
    }
}
