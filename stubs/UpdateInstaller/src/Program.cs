// Stands in for the add-in's installer that the update source offers: it records each run
// (arguments, time) where a test or user can see it, and waits for the processes it was asked to restart.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace SolvaTra.Stubs.UpdateInstaller
{
    /// <summary>
    /// Usage: UpdateInstaller [/silent] [/manual] [/restart:NAME]...
    /// Appends "time|arguments" to &lt;LocalApplicationData&gt;/SolvaTra/Updates/Installs.log; for each
    /// /restart:NAME it first waits (up to two minutes) until no process of that name runs.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            foreach (string name in args.Where(a => a.StartsWith("/restart:", StringComparison.OrdinalIgnoreCase)).Select(a => a.Substring(9)))
            {
                for (int i = 0; i < 240 && Process.GetProcessesByName(name).Length > 0; i++)
                {
                    Thread.Sleep(500);
                }
            }

            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SolvaTra", "Updates");
            Directory.CreateDirectory(folder);
            string line = DateTime.Now.ToString("s") + "|" + string.Join(" ", args);
            File.AppendAllText(Path.Combine(folder, "Installs.log"), line + Environment.NewLine);
            Console.WriteLine("Installed: " + line);
            return 0;
        }
    }
}
