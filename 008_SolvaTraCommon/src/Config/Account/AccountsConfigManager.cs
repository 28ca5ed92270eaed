/*
 * Keeps an in-memory list of the accounts in Accounts.xml in the application data folder. The
 * first GetAccounts call reads the file and starts a FileSystemWatcher. From then on, any change,
 * creation, deletion or rename of the file calls Reload, which reads the file again, compares old
 * and new lists by UniqueId, and raises the deletion events before the addition events. All access
 * to the list goes through _sync, and callers always receive a copy. If the file cannot be read,
 * the last known list stays in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Config.Account
{
    /// <summary>
    /// The accounts in Accounts.xml (&lt;Accounts&gt;&lt;Account type="Twitter" id="..."/&gt;, a service
    /// provider account as &lt;Account id="..." priority="1" user="..." server="..." enabled="true"/&gt;). The file is watched: accounts that
    /// appear or disappear in it raise DetectedAccountAdded / DetectedAccountDeleted.
    /// </summary>
    public static class AccountsConfigManager
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly object _sync = new object();
        /// <summary>
        /// Null until the first GetAccounts or Reload. After that it is only replaced as a whole,
        /// never edited in place.
        /// </summary>
        private static List<AccountSettings> _accounts;
        /// <summary>
        /// Held for the life of the process and never disposed.
        /// </summary>
        private static FileSystemWatcher _watcher;

        public static event EventHandler<AccountSettingAddedEventArgs> DetectedAccountAdded;

        public static event EventHandler<AccountSettingDeletedEventArgs> DetectedAccountDeleted;

        public static string AccountsPath
        {
            get { return Path.Combine(CommonUtils.AppDataPath, "Accounts.xml"); }
        }

        public static AccountSettings[] GetAccounts()
        {
            lock (_sync)
            {
                if (_accounts == null)
                {
                    _accounts = ReadAccounts();
                    _watcher = new FileSystemWatcher(CommonUtils.AppDataPath, "Accounts.xml");
                    _watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;
                    // The watcher raises its events on pool threads, so Reload and the account
                    // events run there rather than on the UI thread. One save may raise several
                    // events. Each one reads the file fully, but later reads find no difference
                    // and raise nothing.
                    _watcher.Changed += (s, e) => Reload();
                    _watcher.Created += (s, e) => Reload();
                    _watcher.Deleted += (s, e) => Reload();
                    _watcher.Renamed += (s, e) => Reload();
                    _watcher.EnableRaisingEvents = true;
                }

                // A copy, so callers can enumerate it while Reload swaps the list.
                return _accounts.ToArray();
            }
        }

        /// <summary>
        /// The accounts the add-in can serve: those of a social network the machine settings turn off are left out.
        /// </summary>
        public static AccountSettings[] GetSupportedAccounts()
        {
            // Accounts of these three types each read MachineSettings.xml for their setting. All
            // other types always pass.
            return GetAccounts().Where(a => !(a.AccountType == AccountType.Twitter && ConfigManager.IsSettingTrue(MachineSetting.DisableRemoteTwitter))
                                            && !(a.AccountType == AccountType.Facebook && ConfigManager.IsSettingTrue(MachineSetting.DisableRemoteFacebook))
                                            && !(a.AccountType == AccountType.LinkedIn && ConfigManager.IsSettingTrue(MachineSetting.DisableRemoteLinkedIn))).ToArray();
        }

        /// <summary>
        /// Reads the file again and raises the events for the accounts added or deleted since the last read.
        /// </summary>
        public static void Reload()
        {
            List<AccountSettings> added;
            List<AccountSettings> deleted;
            lock (_sync)
            {
                // Before the first read the old list counts as empty, so every account in the file
                // is reported as added.
                var old = _accounts ?? new List<AccountSettings>();
                var current = ReadAccounts();
                // Matching is by UniqueId only. For example, old {A, B} and file {B, C} give
                // deleted A and added C. An account whose type or user changes but keeps its id
                // raises nothing, yet the new object still replaces the old one.
                added = current.Where(a => old.All(o => o.UniqueId != a.UniqueId)).ToList();
                deleted = old.Where(o => current.All(a => a.UniqueId != o.UniqueId)).ToList();
                _accounts = current;
            }

            // Raised after the lock is released, so handlers run without holding _sync.
            foreach (var account in deleted)
            {
                _log.InfoFormat("Account deleted: {0}", account);
                // Copied to a local, so an unsubscribe between the null check and the call cannot
                // leave it null.
                var handler = DetectedAccountDeleted;
                if (handler != null)
                {
                    handler(null, new AccountSettingDeletedEventArgs(account));
                }
            }

            foreach (var account in added)
            {
                _log.InfoFormat("Account added: {0}", account);
                var handler = DetectedAccountAdded;
                if (handler != null)
                {
                    handler(null, new AccountSettingAddedEventArgs(account));
                }
            }
        }

        private static List<AccountSettings> ReadAccounts()
        {
            var accounts = new List<AccountSettings>();
            try
            {
                if (!File.Exists(AccountsPath))
                {
                    return accounts;
                }

                // A missing root or malformed XML throws and is handled by the catch below.
                foreach (var element in XDocument.Load(AccountsPath).Root.Elements("Account"))
                {
                    string id = (string)element.Attribute("id");
                    string type = (string)element.Attribute("type");
                    AccountSettings account;
                    // No "type" attribute means a service provider account. Priority defaults to 0
                    // and enabled defaults to true, while server stays null when absent.
                    if (type == null)
                    {
                        account = new MinevioAccountSettings(id, (int?)element.Attribute("priority") ?? 0)
                        {
                            ServerAddress = (string)element.Attribute("server"),
                            Enabled = (bool?)element.Attribute("enabled") ?? true
                        };
                    }
                    else
                    {
                        // An unknown type name makes Enum.Parse throw, which abandons the whole
                        // file instead of skipping that element.
                        account = new AccountSettings((AccountType)Enum.Parse(typeof(AccountType), type, true), id);
                    }

                    account.UserName = (string)element.Attribute("user");
                    accounts.Add(account);
                }
            }
            catch (Exception e)
            {
                _log.ErrorFormatEx("Failed to read the accounts from [{0}]", e, AccountsPath);
                // Both callers hold _sync here. Returning the previous list makes Reload see no
                // change, and before any successful read this is an empty list.
                return _accounts ?? new List<AccountSettings>();
            }

            return accounts;
        }
    }
}
