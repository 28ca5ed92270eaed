/*
 * Polls the configured update source on a timer thread and keeps at most one pending installer.
 * Each check downloads the version file and compares its version with that of the assembly that
 * built the updater. It then withdraws the pending version, ignores a version already announced,
 * or downloads the new installer into the application's Updates folder and raises
 * NewVersionAvailable. A timer tick that finds a check still running skips its turn. Any failure
 * is logged as a warning, and the next tick tries again.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Solvatra.Common.EldeVia.Events;
using Solvatra.Common.EldeVia.Objects;
using SolvaTra.Common.Config;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;

namespace Solvatra.Common.EldeVia
{
    /// <summary>
    /// Checks the update source (MachineSetting.AutoUpdateUrl) for a newer version of the calling
    /// add-in: a minute after it is made and then every few hours. The source answers a version file
    /// {"version": "1.2.3.4", "installer": "setup.exe"} (installer relative to the file); a newer
    /// version has its installer downloaded and is announced by NewVersionAvailable, and an announced
    /// version the source no longer offers is withdrawn by CancelNewVersion. No source, no updates.
    /// </summary>
    public class AutoUpdater
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The first tick comes after one minute, then one every four hours.
        /// </summary>
        private static readonly TimeSpan FirstCheckDelay = TimeSpan.FromMinutes(1);
        private static readonly TimeSpan CheckInterval = TimeSpan.FromHours(4);

        private readonly string _application;
        private readonly string _updateUrl;
        private readonly Version _currentVersion;
        private readonly object _checkLock = new object();
        /// <summary>
        /// Held in a field so the timer stays referenced while the updater lives. It stays null
        /// when no update source is set.
        /// </summary>
        private readonly Timer _timer;
        /// <summary>
        /// The last announced installer, or null when nothing is pending. It is only read and
        /// written inside CheckForUpdate while _checkLock is held.
        /// </summary>
        private InstallerDetails _pendingInstaller;

        public event EventHandler<NewVersionAvailableEventArgs> NewVersionAvailable;

        public event EventHandler<CancelNewVersionEventArgs> CancelNewVersion;

        /// <summary>
        /// NoInlining keeps GetCallingAssembly pointing at the assembly that constructs the
        /// updater. That assembly's version becomes the current version.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AutoUpdater(string application)
        {
            _application = application;
            _updateUrl = ConfigManager.GetSetting(MachineSetting.AutoUpdateUrl);
            _currentVersion = Assembly.GetCallingAssembly().GetName().Version;
            if (_updateUrl.IsNullOrEmpty())
            {
                _log.InfoFormat("No update source is set, [{0}] is not checked for updates", application);
                return;
            }

            _timer = new Timer(state => CheckForUpdate(), null, FirstCheckDelay, CheckInterval);
        }

        internal void CheckForUpdate()
        {
            // Uses TryEnter rather than Enter, so a tick that arrives while a check runs returns
            // at once instead of queuing behind it.
            if (_updateUrl.IsNullOrEmpty() || !Monitor.TryEnter(_checkLock))
            {
                return;
            }

            try
            {
                using (var client = new WebClient())
                {
                    var versionFile = JsonObject.Parse(client.DownloadString(_updateUrl));
                    Version available;
                    if (!Version.TryParse(versionFile.TryGetString("version") ?? string.Empty, out available) || available <= _currentVersion)
                    {
                        _log.DebugFormat("No newer version of [{0}] than [{1}] at [{2}]", _application, _currentVersion, _updateUrl);
                        if (_pendingInstaller != null)
                        {
                            _log.InfoFormat("Version [{0}] of [{1}] was withdrawn", _pendingInstaller.Version, _application);
                            _pendingInstaller = null;
                            var cancelHandler = CancelNewVersion;
                            if (cancelHandler != null)
                            {
                                cancelHandler(this, new CancelNewVersionEventArgs());
                            }
                        }

                        return;
                    }

                    // A version already downloaded and announced is not fetched again. A different
                    // newer version replaces it with no withdrawal event.
                    if (_pendingInstaller != null && _pendingInstaller.Version == available)
                    {
                        return;
                    }

                    string installer = versionFile.TryGetString("installer");
                    if (installer.IsNullOrEmpty())
                    {
                        _log.WarnFormat("The version file at [{0}] names no installer", _updateUrl);
                        return;
                    }

                    // A relative installer name resolves against the version file's address, so a
                    // bare setup.exe is fetched from beside it. An absolute address is used as
                    // given.
                    var installerUri = new Uri(new Uri(_updateUrl), installer);
                    string folder = Path.Combine(CommonUtils.BigAppDataPath, "Updates", _application);
                    Directory.CreateDirectory(folder);
                    // Only the last path segment is kept as the file name. A file of that name
                    // already in the folder is overwritten by DownloadFile.
                    string path = Path.Combine(folder, Path.GetFileName(installerUri.LocalPath));
                    client.DownloadFile(installerUri, path);

                    _log.InfoFormat("Version [{0}] of [{1}] is available, installer [{2}]", available, _application, path);
                    // Recorded only after the download has finished. A failed download therefore
                    // leaves the previous state in place and is retried on the next tick.
                    _pendingInstaller = new InstallerDetails(path, available);
                    var handler = NewVersionAvailable;
                    if (handler != null)
                    {
                        // Handlers run on the timer thread while _checkLock is held. An exception
                        // thrown by a handler lands in the warning below.
                        handler(this, new NewVersionAvailableEventArgs(_pendingInstaller));
                    }
                }
            }
            catch (Exception e)
            {
                _log.WarnFormatEx("Checking [{0}] for updates of [{1}] failed", e, _updateUrl, _application);
            }
            finally
            {
                // Reached on every path after a successful TryEnter.
                Monitor.Exit(_checkLock);
            }
        }
    }
}
