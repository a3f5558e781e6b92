/*
 * Static application services: the configuration directory and file come from the
 * SLDefaultDirectories object, names derive from the assembly and a session number, and a local
 * machine key is created lazily. XML element values are read into fields by reflection, delegates
 * are run on the thread pool or the UI dispatcher, and messages are logged. ShowDebug sends each
 * enabled message to a DefaultTraceListener and, when possible, appends it to a .log file that it
 * opens on first use in the configuration directory. SessionNum, set by the constructor, feeds the
 * cached InstanceName, so the constructor has to run before that name is first read.
 */
using System;
using System.IO;
using System.Windows;
using SLRegServiceLib;
using System.Diagnostics;

namespace MivaRia
{
    public class MyApp
    {
        //Application
        const string sSettings = "Settings";

        // - INIT PART -
        Window w_Main;
        public MyApp(Window w) {
            w_Main = w;
            // Variant must parse as an integer or Parse throws; the number becomes part of the
            // instance name and the config file name.
            SessionNum = Int32.Parse(EvveVex.AppInfo.Variant);
        }

        /// <summary>
        /// Builds "&lt;settings dir&gt;\&lt;ProjectName&gt;\" as ConfDir and returns that plus
        /// "&lt;InstanceName&gt;.cfg", e.g. "...\App\App #3.cfg". When the settings directory can't
        /// be read, both results are empty.
        /// </summary>
        public static string GetDefaultConfFile(out string ConfDir)
        {
            var Key = new SLDefaultDirectoriesClass();
            ISLDefaultDirectories IKey = Key as ISLDefaultDirectories;
            string dir = "";
            var projName = ProjectName;

            try
            {
                dir = IKey.GetSettingsDirectory();
            }
            catch (Exception ex)
            {
                // Logging this error re-enters ShowDebug, which guards against the recursion with
                // LoggingUnavailable.
                ShowDebug(DbgType.Exception, "ERROR while getting settings dir: {0}", 2, ex.Message);
                ConfDir = "";
                return "";
            }

            ConfDir = dir + "\\" + projName + "\\";
            if (InstanceName != "")
                return ConfDir + InstanceName + ".cfg";
            else
                return ConfDir + projName + ".cfg";
        }

        public static int SessionNum;

        public enum LoadConfResult { Ok, FileNotFound, FormatError };
        public static System.Xml.Linq.XDocument xdoc = new System.Xml.Linq.XDocument();

        static string _sLastError = "";
        /// <summary>
        /// Reading returns the last error and clears it, so each message is read once; setting it
        /// also logs the message as an Exception with four stack frames.
        /// </summary>
        public static string sLastError
        {
            get
            {
                var res = _sLastError;
                _sLastError = "";
                return res;
            }
            set
            {
                _sLastError = value;
                ShowDebug(DbgType.Exception, "{0}", 4, _sLastError);
            }
        }

        static string sProjName = null;
        /// <summary>
        /// Cached simple assembly name: the text before the first comma of the full name, e.g.
        /// "App, Version=..., Culture=neutral" gives "App".
        /// </summary>
        public static string ProjectName
        {
            get
            {
                if (sProjName != null)
                    return sProjName;
                sProjName = System.Reflection.Assembly.GetExecutingAssembly().FullName;
                sProjName = sProjName.Substring(0, sProjName.IndexOf(','));
                return sProjName;
            }
        }

        static string _InstanceName = "";
        public static string InstanceName
        {
            get
            {
                if (_InstanceName != "")
                    return _InstanceName;

                // For example, "App #3"; the value is cached, so later changes to SessionNum are
                // not reflected.
                _InstanceName = string.Format("{0} #{1}", ProjectName, SessionNum);
                return _InstanceName;
            }
        }

        static SLLocalMachineKeyClass _slKey = null;
        /// <summary>
        /// Created once and opened with ProjectName; on failure it logs and returns null, and the
        /// next read tries again.
        /// </summary>
        public static SLLocalMachineKeyClass SLKey
        {
            get
            {
                if (_slKey == null)
                {
                    try
                    {
                        _slKey = new SLLocalMachineKeyClass();
                        _slKey.Create(ProjectName);
                        return _slKey;
                    }
                    catch (Exception e)
                    {
                        ShowDebug(DbgType.Exception, "Can't open registry key ({0})", 3, e.Message);
                    }
                    return null;
                }
                else
                {
                    return _slKey;
                }
            }
        }

        /// <summary>
        /// Each entry is "Element:Field", or a single name used for both. The child element's value
        /// is stored into the public field of that name by reflection. Missing elements or fields
        /// are skipped. An entry with more than one colon returns false, and fields set before it
        /// keep their values.
        /// </summary>
        bool ReadXMLParams(System.Xml.Linq.XElement xNode, Object Obj, params string[] ParamAndFieldNames)
        {
            foreach (var Param in ParamAndFieldNames)
            {
                var Str = Param.Split(':');
                if (Str.Length > 2 || Str.Length == 0)
                    return false;
                if (Str.Length == 1)
                    Str = new string[] { Str[0], Str[0] };

                var element = xNode.Element(Str[0]);
                if (element != null)
                {
                    var f = Obj.GetType().GetField(Str[1]);
                    if (f != null)
                    {
                        // Int and byte fields are converted; a conversion failure records
                        // sLastError and stops with false.
                        if (f.FieldType == typeof(int) || f.FieldType == typeof(byte))
                        {
                            try
                            {
                                if (f.FieldType == typeof(int))
                                    f.SetValue(Obj, Convert.ToInt32(element.Value));
                                else
                                    f.SetValue(Obj, Convert.ToByte(element.Value));
                            }
                            catch (Exception e)
                            {
                                sLastError = e.Message;
                                return false;
                            }
                        }
                        else if (f.FieldType.IsEnum)
                        {
                            // An enum value is looked up by member name and unknown names are
                            // ignored; GetValue on the static enum field ignores the object
                            // passed.
                            var f2 = f.FieldType.GetField(element.Value);
                            if (f2 != null)
                                f.SetValue(Obj, f2.GetValue(Obj));
                        }
                        else
                        {
                            // Any other field type receives the element's text as a string.
                            f.SetValue(Obj, element.Value);
                        }
                    }
                }
            }
            return true;
        }

        ////////////////////////////// DEBUG //////////////////////////
        static public DbgType DefaultDebugTypes = DbgType.Any;

        [Flags]
        public enum DbgType
        {
            None = 0,
            Invoke = 0x1,
            Timer = 0x2,
            InnerDebug = 0x4,
            MovieListLib = 0x8,
            Error = 0x10,
            Exception = 0x20,
            FileOperation = 0x40,
            AppOperation = 0x80,
            Midi = 0x100,

            Any = 0xffff,
        };

        //-------------------------------------------------
        private class stDelegates
        {
            public Delegate ExecuteNow;
            public Delegate ExecuteAfter;
            public Action ActNow { get { return ExecuteNow as Action; } }
            public Action ActAfter { get { return ExecuteAfter as Action; } }
        }

        /// <summary>
        /// Queues the delegate on the current Application's dispatcher, asynchronously even when
        /// called from the UI thread.
        /// </summary>
        public static void RunInSameThread(Delegate Act)
        {
            var d = System.Windows.Application.Current.Dispatcher;
            d.BeginInvoke(Act);
        }

        /// <summary>
        /// ActNow runs on a thread-pool thread, then ActAfter is queued to the UI dispatcher.
        /// ActNow must be an Action because it is invoked through ActNow; an ActAfter of another
        /// delegate type is skipped.
        /// </summary>
        public static void RunInBackground(Delegate ActNow, Delegate ActAfter = null)
        {
            var st = new stDelegates() { ExecuteNow = ActNow, ExecuteAfter = ActAfter };
            System.Threading.ThreadPool.QueueUserWorkItem(BackgroundWork, st);
        }

        private static void BackgroundWork(object Delegates)
        {
            var st = Delegates as stDelegates;
            st.ActNow();
            if (st.ActAfter != null)
                RunInSameThread(st.ActAfter);
        }

        /// <summary>
        /// Reads HResult by reflection, falling back to ErrorCode, and returns -1 when neither
        /// property exists. The value is unboxed as int and sign-extended into the long.
        /// </summary>
        public static long GetHResult(Exception ex)
        {
            //Reflection to get Hresult value with .net 2.0 and 4.0
            var p = ex.GetType().GetProperty("HResult");
            if (p == null)
                p = ex.GetType().GetProperty("ErrorCode");
            if (p == null)
                return -1;

            long val = (int)p.GetValue(ex, null);
            return val;
        }

        static string LastHistory = "";
        static FileInfo LogFile = null;
        static bool LoggingUnavailable = false;
        public static DefaultTraceListener DefTrace = new DefaultTraceListener();
        static DirectoryInfo di_ConfigPath = null;

        static StreamWriter LogWrite = null;

        public static void ShowDebug(DbgType dbgType, string Text, int StackHistory = 1, params object[] list)
        {
            if ((dbgType & DefaultDebugTypes) == 0)
                return;

            DateTime dt = DateTime.Now;
            string dbgStr;

            // Log file setup is attempted only until it either succeeds or is marked unavailable.
            if (LogFile == null && !LoggingUnavailable)
            {
                if (di_ConfigPath == null)
                {
                    string s;
                    // Set to true before GetDefaultConfFile so that if that call fails and logs
                    // through ShowDebug, the nested call skips this setup; the flag is then reset
                    // from the result.
                    LoggingUnavailable = true;
                    GetDefaultConfFile(out s);
                    LoggingUnavailable = s == "";
                    if (!LoggingUnavailable)
                        di_ConfigPath = new DirectoryInfo(s);
                }
                if (!LoggingUnavailable && !di_ConfigPath.Exists)
                {
                    try
                    {
                        di_ConfigPath.Create();
                    }
                    catch (Exception ex)
                    {
                        LoggingUnavailable = true;
                        sLastError = ex.Message;
                    }
                }

                if (!LoggingUnavailable)
                    LogFile = new FileInfo(string.Format("{0}\\{1}.log", di_ConfigPath.FullName, ProjectName));

                // When logging is unavailable LogFile is null and AppendText throws, and the catch
                // leaves the flag set.
                try
                {
                    LogWrite = LogFile.AppendText();
                }
                catch
                {
                    LoggingUnavailable = true;
                }


                if (!LoggingUnavailable)
                    LogWrite.WriteLine("\nNew Session started: {0}.{1}.{2} {3}:{4}:{5}\n",
                            dt.Day, dt.Month, dt.Year, dt.Hour, dt.Minute, dt.Second);
            }

            // Time fields are not zero-padded, e.g. "9:5:3.7 <Exception> ".
            dbgStr = string.Format("{0}:{1}:{2}.{3} <{4}> ", dt.Hour, dt.Minute, dt.Second, dt.Millisecond, dbgType.ToString());
            string HistoryStr = "";
            int Index = 0;

            // Walks frames from StackHistory down to 1, where frame 1 is ShowDebug's caller,
            // outermost first, joined by " => "; e.g. 2 gives "[Outer.Caller => Class.Method]".
            for (Index = StackHistory; Index > 0; Index--)
            {
                var StackFrame = new StackFrame(Index);
                var Call = StackFrame.GetMethod();
                if (Call == null)
                    break;
                HistoryStr += Call.DeclaringType.Name + '.' + Call.Name;

                if (Index > 1)
                    HistoryStr += " => ";
            }

            if (HistoryStr != "")
                HistoryStr = " [" + HistoryStr + "]";
            string txt = string.Format(Text, list);
            // Index is above zero only when the walk stopped at a missing frame, and only then is
            // the message put in parentheses.
            if (Index > 0)
                txt = '(' + txt + ')';

            dbgStr += txt + HistoryStr;

            // Every enabled message reaches the trace listener with a "<ProjectName>" prefix, even
            // when there is no log file.
            DefTrace.WriteLine(string.Format("<{0}>{1}", ProjectName, dbgStr));

            if (!LoggingUnavailable)
            {
                LogWrite.WriteLine(dbgStr);
                // Flushed after each line so the file is current even if the process ends
                // abruptly.
                LogWrite.Flush();
            }
        }
    }
}
