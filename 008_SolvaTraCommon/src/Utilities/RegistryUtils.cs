using System;
using System.Reflection;
using Microsoft.Win32;
using SolvaTra.Common.Logging;

namespace SolvaTra.Common.Utilities
{
    public static class RegistryUtils
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The registry value, or the default when the key or the value is missing or cannot be read as T.
        /// </summary>
        public static T TryGetValue<T>(RegHkey hive, string keyPath, string valueName, T defaultValue)
        {
            try
            {
                using (var key = GetBaseKey(hive).OpenSubKey(keyPath))
                {
                    object value = key == null ? null : key.GetValue(valueName);
                    if (value == null)
                    {
                        return defaultValue;
                    }

                    return value is T ? (T)value : (T)Convert.ChangeType(value, typeof(T));
                }
            }
            catch (Exception e)
            {
                _log.WarnFormatEx("Could not read [{0}\\{1}\\{2}]", e, hive, keyPath, valueName);
                return defaultValue;
            }
        }

        /// <summary>
        /// Writes the value, creating the key when it is missing; a failure is thrown to the caller.
        /// </summary>
        public static void SetValue(RegHkey hive, string keyPath, string valueName, object value)
        {
            using (var key = GetBaseKey(hive).CreateSubKey(keyPath))
            {
                key.SetValue(valueName, value);
            }
        }

        private static RegistryKey GetBaseKey(RegHkey hive)
        {
            return hive == RegHkey.HKEY_LOCAL_MACHINE ? Registry.LocalMachine : Registry.CurrentUser;
        }
    }
}
