using System;
using System.IO;
using System.Reflection;
using SolvaTra.Common.Logging;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// Temporary files of the add-in, all under one folder that DeleteTempFiles empties. An instance
    /// owns one file and deletes it when disposed.
    /// </summary>
    public sealed class TempFileHandler : IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private TempFileHandler(string filePath)
        {
            FilePath = filePath;
        }

        public static string TempFolder
        {
            get { return Path.Combine(Path.GetTempPath(), "SolvaTra"); }
        }

        public string FilePath { get; private set; }

        /// <summary>
        /// A file of the given name in a folder of its own, so equal names do not clash.
        /// </summary>
        public static TempFileHandler GetByFileName(string fileName)
        {
            return new TempFileHandler(GetTempFileInSubDirectory(fileName));
        }

        /// <summary>
        /// A file of a random name; created empty when asked to.
        /// </summary>
        public static TempFileHandler GetRandom(bool create)
        {
            string path = GetTempFilePath("tmp");
            if (create)
            {
                File.WriteAllBytes(path, new byte[0]);
            }

            return new TempFileHandler(path);
        }

        public static string GetTempFileInSubDirectory(string fileName)
        {
            string folder = Path.Combine(TempFolder, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, fileName);
        }

        /// <summary>
        /// A path of the given name in the temp folder; a number is added to the name when a file of
        /// that name is there already.
        /// </summary>
        public static string GetTempFilePathWithFileName(string fileName)
        {
            Directory.CreateDirectory(TempFolder);
            string path = Path.Combine(TempFolder, fileName);
            for (int i = 1; File.Exists(path); i++)
            {
                path = Path.Combine(TempFolder, string.Format("{0} ({1}){2}", Path.GetFileNameWithoutExtension(fileName), i, Path.GetExtension(fileName)));
            }

            return path;
        }

        public static string GetTempFilePath(string extension)
        {
            Directory.CreateDirectory(TempFolder);
            return Path.Combine(TempFolder, Guid.NewGuid().ToString("N") + "." + extension.TrimStart('.'));
        }

        public static void DeleteTempFiles()
        {
            try
            {
                if (Directory.Exists(TempFolder))
                {
                    Directory.Delete(TempFolder, true);
                }
            }
            catch (Exception e)
            {
                _log.WarnFormatEx("Failed to delete the temp folder [{0}]", e, TempFolder);
            }
        }

        public void Dispose()
        {
            try
            {
                if (File.Exists(FilePath))
                {
                    File.Delete(FilePath);
                }
            }
            catch (Exception e)
            {
                _log.WarnFormatEx("Failed to delete temp file [{0}]", e, FilePath);
            }
        }
    }
}
