// Stand-in for the maker's SLLogDllLib COM type library (the client of its log service), which
// can't be had. The service's work is done in the process: each message is appended to the day's
// file <folder>\yyyy_MM_dd.SLLog, in the service's record format that SLCommonWork.ReadLog reads
// (see Record). The folder is the value Folder of HKLM\Software\PrivaDor-Nsk\SLLogService, else
// <common application data>\PrivaDor-Nsk\SLLog. A message type is logged unless the key's
// subkey Types sets it to 0. Only the members that the parts call are declared.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace SLLogDllLib
{
    public interface ISLLSLogSender
    {
        string GetOwner();
        string GetTypesList();
        int GetTypeStatus(string Type);
        void Log(string Source, string Type, string Message);
        void SetOwner(string Owner);
    }

    public interface ISLLSLogging
    {
        string GetAllSources();
        object GetSender();
        string GetSource();
        void Log(string Type, string Message);
        void SetParent(object ISLLSLogSenderOrISLLSLogging);
        void SetSource(string Source);
    }

    [ComImport]
    [Guid("44877CDE-7677-423D-8B55-88940C3F6C7D")]
    [CoClass(typeof(SLLSLogSenderClass))]
    public interface SLLSLogSender : ISLLSLogSender
    {
    }

    [ComImport]
    [Guid("050BD6E8-DF33-4E2A-AF73-66C90E8A46FF")]
    [CoClass(typeof(SLLSLoggingClass))]
    public interface SLLSLogging : ISLLSLogging
    {
    }

    public class SLLSLogSenderClass : SLLSLogSender
    {
        internal const string Key = @"Software\PrivaDor-Nsk\SLLogService";
        private static readonly object Sync = new object();
        private static int _number;
        private static readonly HashSet<string> Logged = new HashSet<string>();
        private string _owner = "";

        public static string Folder
        {
            get
            {
                using (RegistryKey k = Registry.LocalMachine.OpenSubKey(Key))
                {
                    string f = k == null ? null : k.GetValue("Folder") as string;
                    return String.IsNullOrEmpty(f) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PrivaDor-Nsk", "SLLog") : f;
                }
            }
        }

        public string GetOwner()
        {
            return _owner;
        }

        public void SetOwner(string Owner)
        {
            _owner = Owner ?? "";
        }

        /// <summary>
        /// The configured types and those logged in this process, separated by NUL characters.
        /// </summary>
        public string GetTypesList()
        {
            var types = new SortedSet<string>(StringComparer.Ordinal);
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(Key + @"\Types"))
                if (k != null)
                    types.UnionWith(k.GetValueNames());
            lock (Sync)
                types.UnionWith(Logged);
            return String.Join("\0", types);
        }

        /// <summary>
        /// 1 when messages of the type are logged, 0 when the configuration turns it off.
        /// </summary>
        public int GetTypeStatus(string Type)
        {
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(Key + @"\Types"))
                return k == null ? 1 : Convert.ToInt32(k.GetValue(Type ?? "", 1), CultureInfo.InvariantCulture) != 0 ? 1 : 0;
        }

        public void Log(string Source, string Type, string Message)
        {
            if (GetTypeStatus(Type) == 0)
                return;
            DateTime now = DateTime.Now;
            lock (Sync)
            {
                Logged.Add(Type ?? "");
                byte[] rec = Record(now.ToUniversalTime(), ++_number, Type, _owner, Source, Message);
                Directory.CreateDirectory(Folder);
                using (var f = new FileStream(Path.Combine(Folder, now.ToString("yyyy_MM_dd", CultureInfo.InvariantCulture) + ".SLLog"), FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                    f.Write(rec, 0, rec.Length);
            }
        }

        /// <summary>
        /// One record: the marker bytes 1 2 3, then UTF-16 characters (time as a UTC FILETIME in
        /// four, the number in two, then type, owner, source and message, each as a two-character
        /// length and its text), obscured with the running seed from 0 (each character plus the
        /// seed; seed = (seed + character + 1000000) * 3 / 7). Where the bytes would read as a
        /// marker (1, one or more 2, then 3), one more 2 is put before the 3.
        /// </summary>
        public static byte[] Record(DateTime utc, int number, string type, string owner, string source, string message)
        {
            var chars = new List<char>();
            long ft = utc.ToFileTimeUtc();
            Int(chars, (int)ft);
            Int(chars, (int)(ft >> 32));
            Int(chars, number);
            foreach (string s in new[] { type, owner, source, message })
            {
                Int(chars, (s ?? "").Length);
                chars.AddRange(s ?? "");
            }
            int seed = 0;
            var bytes = new List<byte> { 1, 2, 3 };
            int state = 0;
            foreach (char c in chars)
            {
                char e = (char)((c + seed) & 0xFFFF);
                seed = (seed + c + 1000000) * 3 / 7;
                foreach (byte b in new[] { (byte)e, (byte)(e >> 8) })
                {
                    if (b == 3 && state >= 2)
                        bytes.Add(2);
                    bytes.Add(b);
                    state = b == 1 ? 1 : b == 2 ? (state == 1 ? 2 : state > 1 ? 3 : 0) : 0;
                }
            }
            return bytes.ToArray();
        }

        private static void Int(List<char> chars, int v)
        {
            chars.Add((char)(v & 0xFFFF));
            chars.Add((char)((v >> 16) & 0xFFFF));
        }
    }

    /// <summary>
    /// A source below a sender or another logging object; its messages go to the sender with the
    /// sources of the chain joined by '/'.
    /// </summary>
    public class SLLSLoggingClass : SLLSLogging
    {
        private const int E_NOINTERFACE = unchecked((int)0x80004002);
        private object _parent;
        private string _source = "";

        public string GetAllSources()
        {
            var p = _parent as SLLSLoggingClass;
            return p == null ? _source : p.GetAllSources() + "/" + _source;
        }

        public object GetSender()
        {
            var p = _parent as SLLSLoggingClass;
            return p == null ? _parent : p.GetSender();
        }

        public string GetSource()
        {
            return _source;
        }

        public void Log(string Type, string Message)
        {
            var sender = GetSender() as ISLLSLogSender;
            if (sender == null)
                throw new COMException("No sender set", E_NOINTERFACE);
            sender.Log(GetAllSources(), Type, Message);
        }

        public void SetParent(object ISLLSLogSenderOrISLLSLogging)
        {
            if (!(ISLLSLogSenderOrISLLSLogging is ISLLSLogSender) && !(ISLLSLogSenderOrISLLSLogging is SLLSLoggingClass))
                throw new COMException("Parent is neither a sender nor a logging object", E_NOINTERFACE);
            _parent = ISLLSLogSenderOrISLLSLogging;
        }

        public void SetSource(string Source)
        {
            _source = Source ?? "";
        }
    }
}
