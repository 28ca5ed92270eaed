/*
 * Reads and writes name/value settings in two XML files: Settings.xml for the user and
 * MachineSettings.xml for the machine. Every read loads and searches the whole file, matching
 * names without regard to case. Any failure is logged and treated as a missing setting, that is,
 * null. The typed getters parse the string and fall back to a default, and booleans accept "true"
 * or "false" in any case, or "1". Reads and writes share a lock on _log, which orders them only
 * among threads of this process.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Config
{
    /// <summary>
    /// Reads the settings files: &lt;Settings&gt;&lt;Setting name="..." value="..."/&gt;&lt;/Settings&gt;.
    /// A missing file or setting gives the default.
    /// </summary>
    public static class ConfigManager
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static string UserSettingsPath
        {
            get { return Path.Combine(CommonUtils.AppDataPath, "Settings.xml"); }
        }

        public static string MachineSettingsPath
        {
            get { return Path.Combine(CommonUtils.MachineDataPath, "MachineSettings.xml"); }
        }

        public static string GetSetting(SettingName name)
        {
            // The enum member's name is the stored name, so renaming a member stops it from
            // finding values already saved.
            return ReadSetting(UserSettingsPath, name.ToString());
        }

        public static string GetSetting(MachineSetting name)
        {
            return ReadSetting(MachineSettingsPath, name.ToString());
        }

        public static int GetInt(SettingName name, int defaultValue)
        {
            int value;
            // A null or unparsable value gives the default. For example, "abc" returns
            // defaultValue.
            return int.TryParse(GetSetting(name), out value) ? value : defaultValue;
        }

        public static bool IsSettingTrue(SettingName name)
        {
            // A missing setting counts as false.
            return IsTrue(GetSetting(name));
        }

        public static bool IsSettingTrue(MachineSetting name)
        {
            return IsTrue(GetSetting(name));
        }

        public static bool IsSettingTrue(SettingName name, bool defaultValue)
        {
            var value = GetSetting(name);
            // Only a missing setting uses the default. A present but unrecognized value such as
            // "yes" gives false.
            return value == null ? defaultValue : IsTrue(value);
        }

        public static bool IsSettingTrue(MachineSetting name, bool defaultValue)
        {
            var value = GetSetting(name);
            return value == null ? defaultValue : IsTrue(value);
        }

        /// <summary>
        /// UserSetting and MinevioSetting names also read Settings.xml, so a member that shares a
        /// name with a SettingName member reads the same entry.
        /// </summary>
        public static bool IsSettingTrue(UserSetting name)
        {
            return IsTrue(ReadSetting(UserSettingsPath, name.ToString()));
        }

        public static bool IsSettingTrue(MinevioSetting name)
        {
            return IsTrue(ReadSetting(UserSettingsPath, name.ToString()));
        }

        public static DateTime GetDateTime(SettingName name, DateTime defaultValue)
        {
            DateTime value;
            // DateTime.TryParse uses the current culture. A missing value gives the default.
            return DateTime.TryParse(GetSetting(name), out value) ? value : defaultValue;
        }

        public static void SetSetting(SettingName name, string value)
        {
            var path = UserSettingsPath;
            lock (_log)
            {
                try
                {
                    // A missing file starts a new document with a Settings root. The whole file is
                    // rewritten on every call.
                    var document = File.Exists(path) ? XDocument.Load(path) : new XDocument(new XElement("Settings"));
                    var setting = document.Root.Elements("Setting")
                        .FirstOrDefault(e => string.Equals((string)e.Attribute("name"), name.ToString(), StringComparison.OrdinalIgnoreCase));
                    // Only the first entry whose name matches is updated. Later duplicates stay,
                    // and ReadSetting also takes the first one.
                    if (setting == null)
                    {
                        setting = new XElement("Setting", new XAttribute("name", name.ToString()));
                        document.Root.Add(setting);
                    }

                    // A null value removes the attribute, so later reads treat the setting as
                    // missing and use the default.
                    setting.SetAttributeValue("value", value);
                    document.Save(path);
                }
                catch (Exception e)
                {
                    // Write failures are only logged. The caller is not told.
                    _log.ErrorFormatEx("Failed to write setting [{0}] to [{1}]", e, name, path);
                }
            }
        }

        private static bool IsTrue(string value)
        {
            bool result;
            if (bool.TryParse(value, out result))
            {
                return result;
            }

            // "True" and "1" give true. "0", "yes" and null give false.
            return value == "1";
        }

        private static string ReadSetting(string path, string name)
        {
            // Under the writers' lock, so a read never meets a file half written by another thread.
            lock (_log)
            {
                try
                {
                    if (!File.Exists(path))
                    {
                        return null;
                    }

                    var setting = XDocument.Load(path).Root.Elements("Setting")
                        .FirstOrDefault(e => string.Equals((string)e.Attribute("name"), name, StringComparison.OrdinalIgnoreCase));
                    // A Setting element without a value reads as null, the same as a missing
                    // setting.
                    return setting == null ? null : (string)setting.Attribute("value");
                }
                catch (Exception e)
                {
                    _log.ErrorFormatEx("Failed to read setting [{0}] from [{1}]", e, name, path);
                    return null;
                }
            }
        }
    }
}
