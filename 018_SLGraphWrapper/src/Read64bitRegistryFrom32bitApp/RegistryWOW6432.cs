using System;
using Microsoft.Win32;

namespace Read64bitRegistryFrom32bitApp
{
    /// <summary>
    /// Access rights for SetRegKey64; WOW64_64Key picks the 64-bit view of the registry.
    /// </summary>
    public enum RegSAM
    {
        WOW64_32Key = 0x0200,
        WOW64_64Key = 0x0100
    }

    /// <summary>
    /// Reads and writes string values in the 64-bit registry view, also from a 32-bit process.
    /// </summary>
    public static class RegistryWOW6432
    {
        /// <summary>
        /// Returns the value as a string, or null when the key or value is missing.
        /// </summary>
        public static string GetRegKey64(UIntPtr inHive, string inKeyName, string inPropertyName)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(GetHive(inHive), RegistryView.Registry64))
            using (RegistryKey key = baseKey.OpenSubKey(inKeyName))
            {
                if (key == null)
                    return null;
                object value = key.GetValue(inPropertyName);
                return value == null ? null : value.ToString();
            }
        }

        /// <summary>
        /// Creates the key when missing and writes the value as a string.
        /// </summary>
        public static void SetRegKey64(UIntPtr inHive, string inKeyName, RegSAM in32or64key, string inPropertyName, string inPropertyValue)
        {
            RegistryView view = in32or64key == RegSAM.WOW64_32Key ? RegistryView.Registry32 : RegistryView.Registry64;
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(GetHive(inHive), view))
            using (RegistryKey key = baseKey.CreateSubKey(inKeyName))
            {
                key.SetValue(inPropertyName, inPropertyValue, RegistryValueKind.String);
            }
        }

        private static RegistryHive GetHive(UIntPtr hive)
        {
            return hive == RegHive.HKEY_CURRENT_USER ? RegistryHive.CurrentUser : RegistryHive.LocalMachine;
        }
    }
}
