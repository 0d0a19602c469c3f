using System;
using Microsoft.Win32;

namespace IXVEVO.NetworkProxy.Utils
{
    /// <summary>
    /// Reads one registry value; a missing key or value gives the default value.
    /// </summary>
    public static class RegistryUtils
    {
        public static T ReadValue<T>(RegistryHive hive, string keyPath, string valueName, T defaultValue = default)
        {
            return ReadValue(hive, RegistryView.Default, keyPath, valueName, defaultValue);
        }

        public static T ReadValue<T>(RegistryHive hive, RegistryView view, string keyPath, string valueName, T defaultValue = default)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(hive, view))
            using (var key = baseKey.OpenSubKey(keyPath))
            {
                var value = key?.GetValue(valueName);

                return value == null ? defaultValue : (T)Convert.ChangeType(value, typeof(T));
            }
        }
    }
}
