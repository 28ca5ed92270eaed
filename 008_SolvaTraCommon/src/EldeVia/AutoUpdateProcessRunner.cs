using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;

namespace Solvatra.Common.EldeVia
{
    /// <summary>
    /// Starts downloaded installers silently and ends the ones still running. The ids of the started
    /// installer processes are kept in a file per application, so a later session can end them too.
    /// </summary>
    public static class AutoUpdateProcessRunner
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const int ExitWaitMs = 10000;

        /// <summary>
        /// Starts the installer: /silent, /manual when the user asked for it, /restart:NAME for each
        /// process the installer should restart when it is done. False when it could not start.
        /// </summary>
        public static bool Run(string installerPath, bool wasRunManually, string application, string[] processesToRestart)
        {
            var arguments = new List<string> { "/silent" };
            if (wasRunManually)
            {
                arguments.Add("/manual");
            }

            if (processesToRestart != null)
            {
                arguments.AddRange(processesToRestart.Select(p => "/restart:" + p));
            }

            try
            {
                var startInfo = new ProcessStartInfo(installerPath, string.Join(" ", arguments)) { UseShellExecute = false };
                using (var process = Process.Start(startInfo))
                {
                    if (process == null)
                    {
                        return false;
                    }

                    _log.InfoFormat("Started installer [{0}] {1} as process [{2}]", installerPath, startInfo.Arguments, process.Id);
                    lock (_log)
                    {
                        File.AppendAllText(GetProcessListPath(application), process.Id + "|" + process.ProcessName + Environment.NewLine);
                    }

                    return true;
                }
            }
            catch (Exception e)
            {
                _log.ErrorFormatEx("Failed to start installer [{0}]", e, installerPath);
                return false;
            }
        }

        /// <summary>
        /// Ends every installer started for the application that still runs, waiting for each to exit
        /// when asked to.
        /// </summary>
        public static void KillAll(string application, bool waitForExit)
        {
            string listPath = GetProcessListPath(application);
            string[] entries;
            lock (_log)
            {
                if (!File.Exists(listPath))
                {
                    return;
                }

                entries = File.ReadAllLines(listPath);
                File.Delete(listPath);
            }

            foreach (string entry in entries.Where(e => e.Contains("|")))
            {
                string[] parts = entry.Split('|');
                try
                {
                    using (var process = Process.GetProcessById(int.Parse(parts[0])))
                    {
                        if (process.HasExited || process.ProcessName != parts[1])
                        {
                            continue;
                        }

                        _log.InfoFormat("Ending installer process [{0}] [{1}]", parts[0], parts[1]);
                        process.Kill();
                        if (waitForExit)
                        {
                            process.WaitForExit(ExitWaitMs);
                        }
                    }
                }
                catch (ArgumentException)
                {
                    // The process is gone already.
                }
                catch (Exception e)
                {
                    _log.WarnFormatEx("Failed to end installer process [{0}]", e, entry);
                }
            }
        }

        private static string GetProcessListPath(string application)
        {
            string folder = Path.Combine(CommonUtils.BigAppDataPath, "Updates", application);
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, "installers.running");
        }
    }
}
