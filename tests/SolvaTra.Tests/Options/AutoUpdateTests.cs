using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using EltaRel.Components.Options;
using Solvatra.Common.EldeVia;
using Solvatra.Common.EldeVia.Events;
using SolvaTra.Common.Config;
using SolvaTra.Common.Context;
using SolvaTra.Outlook.Common;
using Xunit;

namespace SolvaTra.Tests.Options
{
    /// <summary>
    /// The update job as the add-in's AutoUpdateComponent runs it, against a version file and the
    /// stand-in installer served on this machine (the AutoUpdateUrl machine setting points there).
    /// </summary>
    public class AutoUpdateTests
    {
        /// <summary>
        /// Static so the server thread reads whatever the test last assigned; changing it changes
        /// the next version.json response.
        /// </summary>
        private static string _versionFile;

        [Fact]
        public void NewerVersionIsInstalledSilentlyAndAnnouncedThenWithdrawn()
        {
            RunServer(url =>
            {
                SolvaTraContext.Context = new OutlookContext();
                var announced = new ManualResetEvent(false);
                var withdrawn = new ManualResetEvent(false);
                SolvaTraContext.Context.GetEventHolder<NewVersionAvailableEventArgs>().Event += (s, e) => announced.Set();
                SolvaTraContext.Context.GetEventHolder<CancelNewVersionEventArgs>().Event += (s, e) => withdrawn.Set();
                string installs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SolvaTra", "Updates", "Installs.log");
                // Lines already in the log are counted so that only a line added by this run is
                // taken as the new install.
                int runs = File.Exists(installs) ? File.ReadAllLines(installs).Length : 0;

                var component = new AutoUpdateComponent();
                component.InitializeAsync();
                // What the updater's timer does a minute after start.
                var checker = (AutoUpdater)typeof(AutoUpdateComponent).GetField("_checker", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(component);

                _versionFile = "{\"version\": \"1.10.0.0\", \"installer\": \"UpdateInstaller.exe\"}";
                checker.CheckForUpdate();
                Assert.True(announced.WaitOne(10000), "announced");
                // Waits at most 100 × 100 ms, ten seconds, for the log to grow by a line.
                for (int i = 0; i < 100 && (!File.Exists(installs) || File.ReadAllLines(installs).Length == runs); i++)
                {
                    Thread.Sleep(100);
                }
                Assert.EndsWith("|/silent", File.ReadAllLines(installs).Last());

                _versionFile = "{\"version\": \"0.0.0.0\", \"installer\": \"UpdateInstaller.exe\"}";
                checker.CheckForUpdate();
                Assert.True(withdrawn.WaitOne(10000), "withdrawn");
            });
        }

        private static void RunServer(Action<string> test)
        {
            // Port 0 lets the system choose a free port; the probe is stopped at once so the HTTP
            // listener can bind to it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            string url = string.Format("http://localhost:{0}/", port);
            byte[] installer = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateInstaller.exe"));
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // Background thread so it never keeps the process alive; GetContext throws once the
            // listener is closed, which ends the loop.
            var server = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var context = listener.GetContext();
                        byte[] bytes = context.Request.Url.AbsolutePath.EndsWith("version.json") ? Encoding.UTF8.GetBytes(_versionFile) : installer;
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

            // Only this test's own line is added to the machine-wide settings, and only it is taken out.
            string path = ConfigManager.MachineSettingsPath;
            var setting = new XElement("Setting", new XAttribute("name", MachineSetting.AutoUpdateUrl), new XAttribute("value", url + "version.json"));
            bool existed = File.Exists(path);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var settings = existed ? XDocument.Load(path) : new XDocument(new XElement("Settings"));
            settings.Root.Add(setting);
            settings.Save(path);
            try
            {
                test(url);
            }
            finally
            {
                listener.Close();
                settings = XDocument.Load(path);
                // Only the element deep-equal to the one added is removed, so other settings
                // survive.
                settings.Root.Elements("Setting").Where(e => XNode.DeepEquals(e, setting)).Remove();
                // The file is deleted only if the test created it and no other setting is in it
                // now.
                if (existed || settings.Root.HasElements)
                {
                    settings.Save(path);
                }
                else
                {
                    File.Delete(path);
                }
            }
        }
    }
}
