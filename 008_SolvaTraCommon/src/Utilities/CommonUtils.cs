using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using SolvaTra.Common.Config;
using SolvaTra.Common.Logging;

namespace SolvaTra.Common.Utilities
{
    public static class CommonUtils
    {
        private const string AppFolderName = "SolvaTra";

        /// <summary>
        /// The user's roaming data folder of the add-in; created when first asked for.
        /// </summary>
        public static string AppDataPath
        {
            get { return EnsureFolder(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)); }
        }

        /// <summary>
        /// The user's local data folder for large data (indexes, logs); created when first asked for.
        /// </summary>
        public static string BigAppDataPath
        {
            get { return EnsureFolder(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)); }
        }

        /// <summary>
        /// The machine-wide data folder of the add-in (not created: only an administrator writes there).
        /// </summary>
        public static string MachineDataPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), AppFolderName); }
        }

        /// <summary>
        /// The folders the add-in leaves alone: paths joined by "|||", "*" standing for any one folder name.
        /// </summary>
        public static string IgnoredFolders
        {
            get { return ConfigManager.GetSetting(SettingName.IgnoredFolders); }
        }

        /// <summary>
        /// Puts the data folder in place of $APPDATA$ in a log4net configuration.
        /// </summary>
        public static string FixLog4NetConfig(string config)
        {
            return config.Replace("$APPDATA$", AppDataPath.Replace('\\', '/'));
        }

        public static string BytesToHexString(object bytes)
        {
            var data = bytes as byte[];
            if (data == null)
            {
                return null;
            }

            var builder = new StringBuilder(data.Length * 2);
            foreach (byte b in data)
            {
                builder.Append(b.ToString("X2"));
            }

            return builder.ToString();
        }

        /// <summary>
        /// The id of the calling thread as the system knows it (what thread hooks take).
        /// </summary>
        public static uint GetCurrentThreadId()
        {
#pragma warning disable 618
            return (uint)AppDomain.GetCurrentThreadId();
#pragma warning restore 618
        }

        /// <summary>
        /// Runs the action on a pool thread; an exception it throws is logged, not thrown.
        /// </summary>
        public static void QueueUserWorkItemSafe(ILog log, Action action)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    log.ErrorFormatEx("Work item [{0}] failed", e, action.Method.Name);
                }
            });
        }

        private static string EnsureFolder(string root)
        {
            string path = Path.Combine(root, AppFolderName);
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
