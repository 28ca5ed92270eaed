using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.IO.Packaging;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Config;
using SolvaTra.Common.Logging;

namespace SolvaTra.Common.Utilities
{
    public static class CommonUtils
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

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

        /// <summary>
        /// The path of a file shipped next to the add-in's assemblies.
        /// </summary>
        public static string ConvertToFullPath(string fileName)
        {
            return Path.Combine(Path.GetDirectoryName(typeof(CommonUtils).Assembly.Location), fileName);
        }

        public static void OpenUrlSafe(string url)
        {
            if (url.IsNullOrEmpty())
            {
                return;
            }

            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception e)
            {
                _log.ErrorFormatEx("Failed to open [{0}]", e, url);
            }
        }

        public static void OpenUrlSafe(Uri url)
        {
            OpenUrlSafe(url == null ? null : url.AbsoluteUri);
        }

        /// <summary>
        /// The text of an HTML fragment: tags dropped, entities decoded unless asked not to.
        /// </summary>
        public static string StripHtml(string html, bool decodeHtml = true)
        {
            if (html == null)
            {
                return null;
            }

            string text = Regex.Replace(html, "<[^>]*>", string.Empty);
            return decodeHtml ? DecodeHtml(text) : text;
        }

        public static string DecodeHtml(string html)
        {
            return WebUtility.HtmlDecode(html);
        }

        /// <summary>
        /// The last of the space-separated words of the text, e.g. the last class of a CSS class list.
        /// </summary>
        public static string GetLastSubString(string text)
        {
            if (text == null)
            {
                return null;
            }

            string[] words = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return words.Length == 0 ? string.Empty : words[words.Length - 1];
        }

        public static bool SafeParseBool(object value, bool defaultValue)
        {
            bool result;
            return value != null && bool.TryParse(value.ToString(), out result) ? result : defaultValue;
        }

        public static DateTime FromUnixTimestampMilliSeconds(long milliseconds)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(milliseconds).ToLocalTime();
        }

        /// <summary>
        /// The extension of the file name, lower case and without the dot ("" when it has none).
        /// </summary>
        public static string GetFileExtension(string fileName)
        {
            return (Path.GetExtension(fileName) ?? string.Empty).TrimStart('.').ToLowerInvariant();
        }

        /// <summary>
        /// The MIME type of a file by its extension: from the registry's class entry when it names
        /// one, else from the framework's own table.
        /// </summary>
        public static string GetContentType(string fileName)
        {
            string fromRegistry = ReadClassValue(fileName, "Content Type");
            return !fromRegistry.IsNullOrEmpty() ? fromRegistry : System.Web.MimeMapping.GetMimeMapping(fileName);
        }

        /// <summary>
        /// The kind of content a file holds by its extension: the registry's PerceivedType when it
        /// names one, else from its MIME type.
        /// </summary>
        public static PerceivedType GetPerceivedType(string fileName)
        {
            PerceivedType type;
            string fromRegistry = ReadClassValue(fileName, "PerceivedType");
            if (!fromRegistry.IsNullOrEmpty() && Enum.TryParse(fromRegistry, true, out type))
            {
                return type;
            }

            string contentType = GetContentType(fileName);
            string extension = GetFileExtension(fileName);
            if (contentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
            {
                return PerceivedType.Image;
            }

            if (contentType.StartsWith("audio/", StringComparison.OrdinalIgnoreCase))
            {
                return PerceivedType.Audio;
            }

            if (contentType.StartsWith("video/", StringComparison.OrdinalIgnoreCase))
            {
                return PerceivedType.Video;
            }

            if (contentType.StartsWith("text/", StringComparison.OrdinalIgnoreCase))
            {
                return PerceivedType.Text;
            }

            switch (extension)
            {
                case "zip":
                case "rar":
                case "7z":
                case "gz":
                case "tar":
                case "cab":
                    return PerceivedType.Compressed;
                case "doc":
                case "docx":
                case "xls":
                case "xlsx":
                case "ppt":
                case "pptx":
                case "pdf":
                case "rtf":
                case "odt":
                    return PerceivedType.Document;
                case "exe":
                case "msi":
                case "com":
                case "bat":
                    return PerceivedType.Application;
                case "dll":
                case "sys":
                case "ini":
                    return PerceivedType.System;
                default:
                    return PerceivedType.Unspecified;
            }
        }

        /// <summary>
        /// Zips the file into a new archive next to it (name.ext.zip) and returns the archive's path.
        /// </summary>
        public static string ZipSingleFile(string filePath)
        {
            string zipPath = filePath + ".zip";
            if (File.Exists(zipPath))
            {
                File.Delete(zipPath);
            }

            using (var archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                archive.CreateEntryFromFile(filePath, Path.GetFileName(filePath));
            }

            return zipPath;
        }

        /// <summary>
        /// Adds the file to the package as a part named after the file.
        /// </summary>
        public static void AddFileToZip(Package package, string filePath)
        {
            var partUri = PackUriHelper.CreatePartUri(new Uri(Uri.EscapeDataString(Path.GetFileName(filePath)), UriKind.Relative));
            if (package.PartExists(partUri))
            {
                package.DeletePart(partUri);
            }

            var part = package.CreatePart(partUri, GetContentType(filePath), CompressionOption.Normal);
            using (var source = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var target = part.GetStream())
            {
                source.CopyTo(target);
            }
        }

        /// <summary>
        /// Starts a script that ends the process (-1: this one) unless it has exited by itself within
        /// the given seconds.
        /// </summary>
        public static void KillProcessByScript(int processId, int delaySeconds)
        {
            int pid = processId == -1 ? Process.GetCurrentProcess().Id : processId;
            try
            {
                var startInfo = Environment.OSVersion.Platform == PlatformID.Win32NT
                    ? new ProcessStartInfo("cmd.exe", string.Format("/c ping -n {0} 127.0.0.1 >nul & taskkill /F /PID {1}", delaySeconds + 1, pid))
                    : new ProcessStartInfo("/bin/sh", string.Format("-c \"sleep {0}; kill -9 {1} 2>/dev/null\"", delaySeconds, pid));
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;
                Process.Start(startInfo);
                _log.InfoFormat("Process [{0}] is ended in [{1}] seconds unless it exits", pid, delaySeconds);
            }
            catch (Exception e)
            {
                _log.ErrorFormatEx("Failed to start the kill script for [{0}]", e, pid);
            }
        }

        private static string ReadClassValue(string fileName, string valueName)
        {
            string extension = Path.GetExtension(fileName);
            if (extension.IsNullOrEmpty())
            {
                return null;
            }

            try
            {
                using (var key = Registry.ClassesRoot.OpenSubKey(extension))
                {
                    return key == null ? null : key.GetValue(valueName) as string;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string EnsureFolder(string root)
        {
            string path = Path.Combine(root, AppFolderName);
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
