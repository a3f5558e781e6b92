// Stand-in for the maker's SLRegServiceLib COM type library, which can't be had. It keeps values
// in the registry (Microsoft.Win32.Registry) under HKLM\Software\PrivaDor-Nsk\<key>, the place
// other parts (002_FensaZo) read directly. Only the members that the parts call are declared.
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace SLRegServiceLib
{
    /// <summary>
    /// FILETIME as the type library declares it for EnumKey.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct _FILETIME
    {
        public uint dwLowDateTime;
        public uint dwHighDateTime;
    }

    /// <summary>
    /// Co-class interface of the default directories object, so that it can be created with new.
    /// </summary>
    [ComImport]
    [Guid("F77630FC-FC05-42CB-8BE2-15152136FA95")]
    [CoClass(typeof(SLDefaultDirectoriesClass))]
    public interface SLDefaultDirectories : ISLDefaultDirectories
    {
    }

    /// <summary>
    /// Directories kept as the values DefaultDirectory and SettingsDirectory of
    /// HKLM\Software\PrivaDor-Nsk; when unset, the user's documents folder and the common
    /// application data folder (PrivaDor-Nsk) are used.
    /// </summary>
    public class SLDefaultDirectoriesClass : SLDefaultDirectories
    {
        public string GetDefaultDirectory()
        {
            return Read("DefaultDirectory", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
        }

        public string GetSettingsDirectory()
        {
            return Read("SettingsDirectory", System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PrivaDor-Nsk"));
        }

        private static string Read(string name, string fallback)
        {
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(SLLocalMachineKeyClass.DefaultRoot))
            {
                string v = k == null ? null : k.GetValue(name) as string;
                return String.IsNullOrEmpty(v) ? fallback : v;
            }
        }
    }

    /// <summary>
    /// One open registry key below the root (by default HKLM\Software\PrivaDor-Nsk).
    /// </summary>
    [ComImport]
    [Guid("A53AB6E1-C6EF-497A-A84E-D744FA7D2EB2")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLRegKey
    {
        void Close();
        void Create(string keyName);
        void DeleteSubKey(string subKey);
        void DeleteValue(string value);
        void EnumKey(uint iIndex, out string pName, out _FILETIME pftLastWriteTime);
        void Flush();
        void Open(string keyName, uint samDesired);
        void QueryBinaryValueSize(string valueName, out uint pnBytes);
        void QueryBinaryValue(string valueName, out byte[] pValue);
        void SetBinaryValue(string valueName, byte[] value);
        void QueryDoubleValue(string valueName, out double pValue);
        void QueryDWORDValue(string valueName, out uint pValue);
        void QueryGUIDValue(string valueName, out Guid pValue);
        void QueryQWORDValue(string valueName, out ulong pValue);
        void QueryStringValue(string valueName, out string pValue);
        void RecurseDeleteKey(string key);
        void SetDoubleValue(string valueName, double value);
        void SetDWORDValue(string valueName, uint value);
        void SetGUIDValue(string valueName, ref Guid pValue);
        void SetKeyValue(string keyName, string value, string valueName);
        void SetQWORDValue(string valueName, ulong value);
        void SetStringValue(string valueName, string value, uint type);
    }

    [ComImport]
    [Guid("A7DFF222-B5C3-4120-B7B8-DCECF2B9E8E5")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLRegKey2
    {
        void CleanKey();
        void EnumValue(uint iIndex, out string pName, out uint pdwType);
    }

    [ComImport]
    [Guid("B209A599-0487-4BAF-95DD-8696D9EB1E2A")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLRegRoot
    {
        void ResetToDefaultRoot();
        void SetRootKey(uint hkRoot, string keyRoot);
    }

    /// <summary>
    /// Co-class interface of the local machine key object, so that it can be created with new.
    /// </summary>
    [ComImport]
    [Guid("B13F7B3B-90FF-4BE4-8A00-99D349E16306")]
    [CoClass(typeof(SLLocalMachineKeyClass))]
    public interface SLLocalMachineKey : ISLRegKey
    {
    }

    /// <summary>
    /// Failures surface as COMException with the Win32 HRESULT, as the COM object's do; a missing
    /// key or value throws (ERROR_FILE_NOT_FOUND).
    /// </summary>
    public class SLLocalMachineKeyClass : SLLocalMachineKey, ISLRegKey2, ISLRegRoot
    {
        internal const string DefaultRoot = @"Software\PrivaDor-Nsk";
        private const int E_NOTFOUND = unchecked((int)0x80070002);
        private const int E_HANDLE = unchecked((int)0x80070006);
        private const int E_NOMOREITEMS = unchecked((int)0x80070103);

        private RegistryKey _hive = Registry.LocalMachine;
        private string _root = DefaultRoot;
        private RegistryKey _key;

        private RegistryKey Key
        {
            get
            {
                if (_key == null)
                    throw new COMException("No registry key is open.", E_HANDLE);
                return _key;
            }
        }

        private string SubPath(string keyName)
        {
            return String.IsNullOrEmpty(keyName) ? _root : _root.TrimEnd('\\') + "\\" + keyName;
        }

        private object Get(string valueName)
        {
            object v = Key.GetValue(valueName);
            if (v == null)
                throw new COMException("Value not found: " + valueName, E_NOTFOUND);
            return v;
        }

        public void Close()
        {
            if (_key != null)
            {
                _key.Close();
                _key = null;
            }
        }

        public void Create(string keyName)
        {
            Close();
            _key = _hive.CreateSubKey(SubPath(keyName));
        }

        /// <summary>
        /// Opens for writing when samDesired asks for KEY_SET_VALUE (0x2).
        /// </summary>
        public void Open(string keyName, uint samDesired)
        {
            Close();
            _key = _hive.OpenSubKey(SubPath(keyName), (samDesired & 0x2) != 0);
            if (_key == null)
                throw new COMException("Key not found: " + keyName, E_NOTFOUND);
        }

        public void DeleteSubKey(string subKey)
        {
            Key.DeleteSubKey(subKey);
        }

        public void DeleteValue(string value)
        {
            Key.DeleteValue(value);
        }

        public void RecurseDeleteKey(string key)
        {
            Key.DeleteSubKeyTree(key);
        }

        /// <summary>
        /// The registry API gives no write time, so the FILETIME stays zero.
        /// </summary>
        public void EnumKey(uint iIndex, out string pName, out _FILETIME pftLastWriteTime)
        {
            string[] names = Key.GetSubKeyNames();
            if (iIndex >= names.Length)
                throw new COMException("No more items.", E_NOMOREITEMS);
            pName = names[iIndex];
            pftLastWriteTime = new _FILETIME();
        }

        public void Flush()
        {
            Key.Flush();
        }

        public void QueryBinaryValueSize(string valueName, out uint pnBytes)
        {
            pnBytes = (uint)((byte[])Get(valueName)).Length;
        }

        public void QueryBinaryValue(string valueName, out byte[] pValue)
        {
            pValue = (byte[])((byte[])Get(valueName)).Clone();
        }

        public void SetBinaryValue(string valueName, byte[] value)
        {
            Key.SetValue(valueName, value ?? new byte[0], RegistryValueKind.Binary);
        }

        public void QueryDoubleValue(string valueName, out double pValue)
        {
            pValue = BitConverter.ToDouble((byte[])Get(valueName), 0);
        }

        public void QueryDWORDValue(string valueName, out uint pValue)
        {
            pValue = unchecked((uint)Convert.ToInt32(Get(valueName), CultureInfo.InvariantCulture));
        }

        public void QueryGUIDValue(string valueName, out Guid pValue)
        {
            pValue = new Guid((byte[])Get(valueName));
        }

        public void QueryQWORDValue(string valueName, out ulong pValue)
        {
            pValue = unchecked((ulong)Convert.ToInt64(Get(valueName), CultureInfo.InvariantCulture));
        }

        public void QueryStringValue(string valueName, out string pValue)
        {
            pValue = Convert.ToString(Get(valueName), CultureInfo.InvariantCulture);
        }

        public void SetDoubleValue(string valueName, double value)
        {
            Key.SetValue(valueName, BitConverter.GetBytes(value), RegistryValueKind.Binary);
        }

        public void SetDWORDValue(string valueName, uint value)
        {
            Key.SetValue(valueName, unchecked((int)value), RegistryValueKind.DWord);
        }

        public void SetGUIDValue(string valueName, ref Guid pValue)
        {
            Key.SetValue(valueName, pValue.ToByteArray(), RegistryValueKind.Binary);
        }

        /// <summary>
        /// Writes a string value into a subkey of the open key, creating the subkey.
        /// </summary>
        public void SetKeyValue(string keyName, string value, string valueName)
        {
            using (RegistryKey k = Key.CreateSubKey(keyName))
            {
                k.SetValue(valueName ?? "", value, RegistryValueKind.String);
            }
        }

        public void SetQWORDValue(string valueName, ulong value)
        {
            Key.SetValue(valueName, unchecked((long)value), RegistryValueKind.QWord);
        }

        /// <summary>
        /// type is the registry type: 2 (REG_EXPAND_SZ) or a plain string otherwise.
        /// </summary>
        public void SetStringValue(string valueName, string value, uint type)
        {
            Key.SetValue(valueName, value ?? "", type == 2 ? RegistryValueKind.ExpandString : RegistryValueKind.String);
        }

        public void CleanKey()
        {
            foreach (string v in Key.GetValueNames())
                Key.DeleteValue(v);
            foreach (string k in Key.GetSubKeyNames())
                Key.DeleteSubKeyTree(k);
        }

        /// <summary>
        /// pdwType is the registry type number (REG_SZ 1, REG_EXPAND_SZ 2, REG_BINARY 3,
        /// REG_DWORD 4, REG_MULTI_SZ 7, REG_QWORD 11).
        /// </summary>
        public void EnumValue(uint iIndex, out string pName, out uint pdwType)
        {
            string[] names = Key.GetValueNames();
            if (iIndex >= names.Length)
                throw new COMException("No more items.", E_NOMOREITEMS);
            pName = names[iIndex];
            switch (Key.GetValueKind(pName))
            {
                case RegistryValueKind.String: pdwType = 1; break;
                case RegistryValueKind.ExpandString: pdwType = 2; break;
                case RegistryValueKind.Binary: pdwType = 3; break;
                case RegistryValueKind.DWord: pdwType = 4; break;
                case RegistryValueKind.MultiString: pdwType = 7; break;
                case RegistryValueKind.QWord: pdwType = 11; break;
                default: pdwType = 0; break;
            }
        }

        public void ResetToDefaultRoot()
        {
            Close();
            _hive = Registry.LocalMachine;
            _root = DefaultRoot;
        }

        /// <summary>
        /// hkRoot is a predefined key handle: 0x80000000 HKCR, 0x80000001 HKCU, 0x80000002 HKLM,
        /// 0x80000003 HKU.
        /// </summary>
        public void SetRootKey(uint hkRoot, string keyRoot)
        {
            Close();
            switch (hkRoot)
            {
                case 0x80000000: _hive = Registry.ClassesRoot; break;
                case 0x80000001: _hive = Registry.CurrentUser; break;
                case 0x80000003: _hive = Registry.Users; break;
                default: _hive = Registry.LocalMachine; break;
            }
            _root = keyRoot ?? "";
        }
    }
}
