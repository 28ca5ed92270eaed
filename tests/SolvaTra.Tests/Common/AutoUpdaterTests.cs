using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Solvatra.Common.EldeVia;
using Solvatra.Common.EldeVia.Events;
using Xunit;

namespace SolvaTra.Tests.Common
{
    /// <summary>
    /// The update check against a version file served on this machine.
    /// </summary>
    public class AutoUpdaterTests
    {
        private static string _versionFile;

        [Fact]
        public void NewerVersionIsDownloadedAndAnnouncedThenWithdrawn()
        {
            RunServer((url, application) =>
            {
                var updater = new AutoUpdater(application, url + "version.json", new Version(1, 2, 0, 0));
                NewVersionAvailableEventArgs announced = null;
                int canceled = 0;
                updater.NewVersionAvailable += (s, e) => announced = e;
                updater.CancelNewVersion += (s, e) => canceled++;

                _versionFile = "{\"version\": \"1.10.0.0\", \"installer\": \"setup.exe\"}";
                updater.CheckForUpdate();

                Assert.NotNull(announced);
                Assert.Equal(new Version(1, 10, 0, 0), announced.InstallerDetails.Version);
                Assert.Equal("installer bytes", File.ReadAllText(announced.InstallerDetails.Path));

                _versionFile = "{\"version\": \"1.2.0.0\", \"installer\": \"setup.exe\"}";
                updater.CheckForUpdate();

                Assert.Equal(1, canceled);
            });
        }

        [Fact]
        public void SameVersionIsNotAnnounced()
        {
            RunServer((url, application) =>
            {
                var updater = new AutoUpdater(application, url + "version.json", new Version(1, 10, 0, 0));
                bool announced = false;
                updater.NewVersionAvailable += (s, e) => announced = true;

                _versionFile = "{\"version\": \"1.10.0.0\", \"installer\": \"setup.exe\"}";
                updater.CheckForUpdate();

                Assert.False(announced);
            });
        }

        private static void RunServer(Action<string, string> test)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            string url = string.Format("http://localhost:{0}/", port);
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            var server = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var context = listener.GetContext();
                        string body = context.Request.Url.AbsolutePath.EndsWith("version.json") ? _versionFile : "installer bytes";
                        byte[] bytes = Encoding.UTF8.GetBytes(body);
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                    // The listener was stopped.
                }
            }) { IsBackground = true };
            server.Start();

            string application = "UpdaterTest" + Guid.NewGuid().ToString("N");
            try
            {
                test(url, application);
            }
            finally
            {
                listener.Close();
            }
        }
    }
}
