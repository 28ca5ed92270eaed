// Stand-in for the MAPI wrapper library over a local mail store on disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SolvatraRedLib
{
    /// <summary>
    /// One store: a directory under the store root. Sub-directories are folders, *.eml files are
    /// messages. Names starting with '.' are the store's own bookkeeping (settings file, hidden
    /// items, recoverable items) and are not folders or messages.
    /// An optional "store.ini" (key=value lines) in the store directory sets Kind (PstUnicode,
    /// PstAnsi, PrimaryExchangeMailbox, DelegateExchangeMailbox, PublicFolders, Unknown),
    /// Default (true/false), Cached, ServerDN, ServerName, ServerVersion and the account
    /// (Account.Name, Account.Stamp, Account.SendStamp, Account.Categories, Account.Type,
    /// Account.TypeStr, Account.Field.0xNNNN).
    /// </summary>
    internal sealed class LocalStore
    {
        public const string SettingsFileName = "store.ini";
        public const string HiddenItemsDirName = ".hidden";
        public const string RecoverableItemsDirName = ".recoverable";
        public const string MessageExtension = ".eml";

        private readonly Dictionary<string, string> _settings;

        private LocalStore(string name, string path)
        {
            Name = name;
            Path = path;
            _settings = ReadSettings(SettingsPath);
        }

        public string Name { get; private set; }

        public string Path { get; private set; }

        /// <summary>The store's settings file, the file that stands for the store's data file.</summary>
        public string SettingsPath
        {
            get { return System.IO.Path.Combine(Path, SettingsFileName); }
        }

        public static string RootPath
        {
            get
            {
                var root = Environment.GetEnvironmentVariable("SOLVATRA_MAIL_STORE");
                if (string.IsNullOrEmpty(root))
                {
                    root = System.IO.Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SolvatraRedLib", "Stores");
                }
                return System.IO.Path.GetFullPath(root);
            }
        }

        public static string TempPath
        {
            get { return System.IO.Path.Combine(RootPath, ".tmp"); }
        }

        public static List<LocalStore> GetStores()
        {
            var root = RootPath;
            if (!Directory.Exists(root))
            {
                return new List<LocalStore>();
            }
            return Directory.GetDirectories(root)
                .Select(System.IO.Path.GetFileName)
                .Where(name => !IsHiddenName(name))
                .OrderBy(name => name, StringComparer.Ordinal)
                .Select(name => new LocalStore(name, System.IO.Path.Combine(root, name)))
                .ToList();
        }

        public static LocalStore Find(string name)
        {
            if (string.IsNullOrEmpty(name) || IsHiddenName(name) || name.IndexOfAny(new[] { '/', '\\' }) >= 0)
            {
                return null;
            }
            var path = System.IO.Path.Combine(RootPath, name);
            return Directory.Exists(path) ? new LocalStore(name, path) : null;
        }

        public static LocalStore Create(string name)
        {
            var path = System.IO.Path.Combine(RootPath, name);
            Directory.CreateDirectory(path);
            var store = new LocalStore(name, path);
            // Appending empty text creates the settings file if it is missing and leaves any
            // existing content unchanged.
            File.AppendAllText(store.SettingsPath, string.Empty);
            return store;
        }

        public static LocalStore GetDefault()
        {
            var stores = GetStores();
            return stores.FirstOrDefault(s => s.IsDefault) ?? stores.FirstOrDefault();
        }

        public static bool IsHiddenName(string name)
        {
            return name.StartsWith(".", StringComparison.Ordinal);
        }

        public bool IsDefault
        {
            get { return GetBool("Default"); }
        }

        public TxStoreKind Kind
        {
            get
            {
                TxStoreKind kind;
                var value = GetSetting("Kind");
                if (!string.IsNullOrEmpty(value) &&
                    (Enum.TryParse("sk" + value, true, out kind) || Enum.TryParse(value, true, out kind)))
                {
                    return kind;
                }
                // A missing or unparsable Kind falls back to skPstUnicode. Both "PstAnsi" and
                // "skPstAnsi" parse, with any letter case.
                return TxStoreKind.skPstUnicode;
            }
        }

        /// <summary>
        /// The key is the MD5 hash of the store name alone, so it does not change when the store's
        /// files change.
        /// </summary>
        public byte[] RecordKey
        {
            get
            {
                using (var md5 = MD5.Create())
                {
                    return md5.ComputeHash(Encoding.UTF8.GetBytes(Name));
                }
            }
        }

        public string GetSetting(string key)
        {
            string value;
            return _settings.TryGetValue(key, out value) ? value : null;
        }

        public bool GetBool(string key)
        {
            var value = GetSetting(key);
            return value != null && (value.Equals("true", StringComparison.OrdinalIgnoreCase) || value == "1");
        }

        public string GetFullPath(string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
            {
                return Path;
            }
            return System.IO.Path.Combine(Path, relativePath.Replace('/', System.IO.Path.DirectorySeparatorChar));
        }

        public string GetRelativePath(string fullPath)
        {
            var full = System.IO.Path.GetFullPath(fullPath).TrimEnd(System.IO.Path.DirectorySeparatorChar);
            // The path is assumed to lie under Path. A path no longer than Path gives the empty
            // string, which names the store root. For example, a store at C:\S\A with
            // C:\S\A\Inbox\x.eml gives "Inbox/x.eml".
            if (full.Length <= Path.Length)
            {
                return string.Empty;
            }
            return full.Substring(Path.Length + 1).Replace(System.IO.Path.DirectorySeparatorChar, '/');
        }

        public string FolderEntryId(string folderFullPath)
        {
            return EntryIdCodec.Encode(EntryIdCodec.FolderKind, Name, GetRelativePath(folderFullPath));
        }

        public string MessageEntryId(string messageFullPath)
        {
            return EntryIdCodec.Encode(EntryIdCodec.MessageKind, Name, GetRelativePath(messageFullPath));
        }

        /// <summary>
        /// True for a message file that shows as an item of a folder: an .eml file outside the
        /// store's bookkeeping directories (hidden items and recoverable items do not show).
        /// </summary>
        public bool IsVisibleMessagePath(string fullPath)
        {
            return fullPath.EndsWith(MessageExtension, StringComparison.OrdinalIgnoreCase) &&
                   !GetRelativePath(fullPath).Split('/').Any(IsHiddenName);
        }

        public static string NewMessageFileName()
        {
            // Names sort by UTC creation time to the millisecond. Eight GUID hex digits keep names
            // made in the same millisecond apart.
            return DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + "-" + Guid.NewGuid().ToString("N").Substring(0, 8) + MessageExtension;
        }

        private static Dictionary<string, string> ReadSettings(string file)
        {
            var settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (File.Exists(file))
            {
                foreach (var line in File.ReadAllLines(file))
                {
                    var trimmed = line.Trim();
                    int eq = trimmed.IndexOf('=');
                    if (trimmed.Length == 0 || trimmed.StartsWith("#", StringComparison.Ordinal) || trimmed.StartsWith(";", StringComparison.Ordinal) || eq <= 0)
                    {
                        continue;
                    }
                    // A later line with the same key, in any letter case, overwrites an earlier
                    // one.
                    settings[trimmed.Substring(0, eq).Trim()] = trimmed.Substring(eq + 1).Trim();
                }
            }
            return settings;
        }
    }
}
