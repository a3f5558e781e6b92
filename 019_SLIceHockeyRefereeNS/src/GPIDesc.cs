/*
 * Stores a name and an integer flag in the current user's registry key for this application,
 * optionally in a named subkey, and can copy itself for editing. Load and Save build the same key
 * path, so a value that Save writes under a given subFolder is read back by Load with the same
 * subFolder.
 */
using System;
using Microsoft.Win32;

namespace SLIceHockeyRefereeNS
{
    public class GPIDesc : ICloneable
    {
        public string Name = null;
        public Int32 OnUp = 1;

        /// <summary>
        /// If the key is absent, both fields keep their current values. If the key exists but OnUp
        /// is missing or not an integer, OnUp becomes 0 rather than its initial 1.
        /// </summary>
        public void Load(string subFolder)
        {
            string folder = "Software\\BelnoTia\\SLIceHockeyReferee";
            if (!string.IsNullOrEmpty(subFolder))
            {
                folder = string.Format("Software\\BelnoTia\\SLIceHockeyReferee\\{0}", subFolder);
            }
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(folder))
            {
                if (key != null)
                {
                    Name = key.GetValue("Name", null) as string;
                    Int32 onUpInt;
                    if (!Int32.TryParse(key.GetValue("OnUp", 0).ToString(), out onUpInt))
                    {
                        onUpInt = 0;
                    }
                    OnUp = onUpInt;
                }
            }
        }

        public void Save(string subFolder)
        {
            string folder = "Software\\BelnoTia\\SLIceHockeyReferee";
            if (!string.IsNullOrEmpty(subFolder))
            {
                folder = string.Format("Software\\BelnoTia\\SLIceHockeyReferee\\{0}", subFolder);
            }
            // CreateSubKey opens the key if it already exists, so Save overwrites values in place.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(folder))
            {
                if (key != null)
                {
                    // A null Name deletes the stored value, so a later Load reads null instead of
                    // an old name. The false argument stops the delete from throwing when the
                    // value is absent.
                    if (Name != null)
                    {
                        key.SetValue("Name", Name, RegistryValueKind.String);
                    }
                    else
                    {
                        key.DeleteValue("Name", false);
                    }
                    key.SetValue("OnUp", OnUp, RegistryValueKind.DWord);
                }
            }
        }

        public object Clone()
        {
            var other = new GPIDesc();

            other.Name = Name;
            other.OnUp = OnUp;
            
            return other;
        }
    }
}
