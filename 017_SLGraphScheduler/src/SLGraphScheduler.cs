/*
 * Runs a scheduler service that hosts graph servers listed in servers.xml, a list of named tasks
 * and a schedule, and saves their combined state as XML. The constructor reads the scheduler id
 * and settings folder from the registry, builds the servers and restores state through LoadState.
 * It then starts a background thread that waits for every server to be ready, starts the schedule,
 * and from then on drops expired client sessions about once a second. Clients open a session, keep
 * it alive with UpdateSessionState, and send requests to ProcessRequest, which routes each one by
 * its object XML to a server, a task, the schedule or the scheduler's own task and server
 * commands. Task changes and state snapshots run under one modification lock, and the session list
 * is guarded by locking the list itself; state is written alternately to two files so the newer
 * one stays intact while the other is overwritten.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.ServiceModel;
using Microsoft.Win32;
using System.Xml;
using System.IO;
using System.Globalization;
using System.Diagnostics;
using SLStreamCapture;

namespace SLGraphScheduler
{
    // Class for session (request-response) support
    internal class Session
    {
        /// <summary>
        /// Random identifier handed back to the client by OpenSession and matched by
        /// GetSessionById.
        /// </summary>
        private Guid _id;
        /// <summary>
        /// Local wall-clock instant after which IsStillAlive reports false, so the checking loop
        /// removes the session.
        /// </summary>
        private DateTime _deathTime;

        /// <summary>
        /// The lifetime counts from now, e.g. 30 gives a deadline 30 seconds after construction;
        /// zero or a negative value puts the deadline at or before now, so the session is dropped
        /// on the next check.
        /// </summary>
        internal Session(int secondsToDeath)
        {
            _id = Guid.NewGuid();
            _deathTime = DateTime.Now + new TimeSpan(0, 0, secondsToDeath);
        }

        public Guid Id
        {
            get { return _id; }
        }

        /// <summary>
        /// Replaces the deadline with now plus the given seconds rather than adding to the old one,
        /// so a keep-alive of 10 sent 5 seconds before expiry leaves 10 seconds, not 15.
        /// </summary>
        internal void UpdateDeathTime(int secondsToDeath)
        {
            _deathTime = DateTime.Now + new TimeSpan(0, 0, secondsToDeath);
        }

        /// <summary>
        /// A session still counts as alive at the exact deadline instant and is dead only once the
        /// clock has passed it.
        /// </summary>
        internal bool IsStillAlive()
        {
            if (DateTime.Now > _deathTime)
                return false;
            return true;
        }
    }

    /// <summary>
    /// Immutable log entry stamped with the local time of its creation.
    /// </summary>
    internal class LogString
    {
        private DateTime _time;
        private int _msgCode;
        private string _details;

        public LogString(int msgCode, string details)
        {
            _time = DateTime.Now;
            _msgCode = msgCode;
            _details = details;
        }

        public DateTime Time
        {
            get { return _time; }
        }

        public int MessageCode
        {
            get { return _msgCode; }
        }

        public string Details
        {
            get { return _details; }
        }
    }

    /// <summary>
    /// Bounded log of message codes and details that keeps only the newest entries, up to the
    /// capacity given at construction.
    /// </summary>
    internal class GraphLog
    {
        /// <summary>
        /// Add and Clear guard this list by locking the list object itself.
        /// </summary>
        private List<LogString> _log = new List<LogString>();
        private int _capacity;
        /// <summary>
        /// Reported by GetLastLogTime while the log holds no entries.
        /// </summary>
        private DateTime _startTime;

        public GraphLog(int capacity)
        {
            _startTime = DateTime.Now;
            _capacity = capacity;
        }

        /// <summary>
        /// Once the count exceeds the capacity the oldest entry is dropped, e.g. with capacity 3
        /// the fourth Add removes the first entry; with capacity 0 each entry is removed right
        /// after being added.
        /// </summary>
        public void Add(int code, string details)
        {
            lock ((Object)_log)
            {
                _log.Add(new LogString(code, details));
                if (_log.Count > _capacity)
                {
                    _log.RemoveAt(0);
                }
            }
        }

        public void Clear()
        {
            lock ((Object)_log)
            {
                _log.Clear();
            }
        }

        /// <summary>
        /// Takes a result XML string and lets XmlHelper.GetErrorDescription extract the code and
        /// details, then stores and trims exactly like the other overload.
        /// </summary>
        public void Add(string result)
        {
            lock ((Object)_log)
            {
                int code;
                string details;
                XmlHelper.GetErrorDescription(result, out code, out details);
                _log.Add(new LogString(code, details));
                if (_log.Count > _capacity)
                {
                    _log.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Writes one Log element per entry in insertion order; the time is the ToBinary value of
        /// the local DateTime in invariant digits, so it can be read back with DateTime.FromBinary.
        /// </summary>
        internal void Save(XmlNode xmlResult)
        {
            foreach (LogString line in _log)
            {
                XmlNode xmlLine = xmlResult.AppendChild(xmlResult.OwnerDocument.CreateElement("Log"));
                XmlHelper.AppendAttribute(xmlLine, "Time", line.Time.ToBinary().ToString(CultureInfo.InvariantCulture));
                XmlHelper.AppendAttribute(xmlLine, "MessageCode", line.MessageCode.ToString(CultureInfo.InvariantCulture));
                XmlHelper.AppendAttribute(xmlLine, "Details", line.Details);
            }
        }

        internal void Save(XmlNode xmlResult, DateTime time)
        {
            foreach (LogString line in _log)
            {
                XmlNode xmlLine = xmlResult.AppendChild(xmlResult.OwnerDocument.CreateElement("Log"));
                XmlHelper.AppendAttribute(xmlLine, "Time", line.Time.ToBinary().ToString(CultureInfo.InvariantCulture));
                XmlHelper.AppendAttribute(xmlLine, "MessageCode", line.MessageCode.ToString(CultureInfo.InvariantCulture));
                XmlHelper.AppendAttribute(xmlLine, "Details", line.Details);
            }
        }

        /// <summary>
        /// Appends a Time attribute holding the newest entry's time, or the log's creation time
        /// when it is empty, in the same ToBinary form; true is returned in both cases.
        /// </summary>
        internal bool GetLastLogTime(XmlNode xmlResult)
        {
            if (_log.Count > 0)
            {
                XmlHelper.AppendAttribute(xmlResult, "Time", _log[_log.Count - 1].Time.ToBinary().ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                XmlHelper.AppendAttribute(xmlResult, "Time", _startTime.ToBinary().ToString(CultureInfo.InvariantCulture));
            }
            return true;
        }
    }

    /// <summary>
    /// One instance serves all callers and Multiple concurrency lets WCF run calls on several
    /// threads at once, so the shared lists below are guarded by locks; the single instance mode
    /// matches a host built from an existing object.
    /// </summary>
    [ServiceBehavior(ConcurrencyMode = System.ServiceModel.ConcurrencyMode.Multiple, InstanceContextMode=InstanceContextMode.Single)]
    public class SLGraphScheduler : ISLGraphScheduler
    {
        // minumum interval between saving state to the configuration file, sec
        private const int MinSavingInterval = 60;

        /// <summary>
        /// Named tasks restored by LoadState and changed by CreateTask and DeleteTask under the
        /// modification lock.
        /// </summary>
        private List<Task> _taskList;
        /// <summary>
        /// Built once from servers.xml; stays null if the constructor's setup fails, so every use
        /// checks for null first.
        /// </summary>
        private GraphServer[] _servers;
        private Schedule _schedule;
        /// <summary>
        /// Open client sessions; every access locks this list object.
        /// </summary>
        private List<Session> _sessions;
        private Thread _checkingThread;
        /// <summary>
        /// Cleared by Stop; volatile so the checking thread sees the change without taking a lock.
        /// </summary>
        private volatile bool _bCheck;
        /// <summary>
        /// Set by Stop to cut short the checking thread's 100 ms and 1 s waits.
        /// </summary>
        private AutoResetEvent _stopCheckEvent;
        /// <summary>
        /// Folder holding the two state files; SaveState creates it again if it has disappeared.
        /// </summary>
        private string _configDirectory;
        /// <summary>
        /// The two alternating state files, a and b, inside the settings folder.
        /// </summary>
        private string[] _schedulerCfgFiles;
        /// <summary>
        /// Serializes task list changes, listings and state snapshots; Monitor locks are reentrant,
        /// so CreateTask and DeleteTask can call SetModified while already holding it.
        /// </summary>
        private object _modificationLock;

        /// <summary>
        /// The order matters: servers must exist before LoadState hands them their saved state, and
        /// the stop event and flag must be set before the thread starts, because the thread waits
        /// on the one and loops on the other.
        /// </summary>
        public SLGraphScheduler()
        {
            _schedule = new Schedule(this);
            _taskList = new List<Task>();
            _sessions = new List<Session>();
            _modificationLock = new object();
            Trace.WriteLine("SLGraphScheduler::SLGraphScheduler() in");
            // schedulerId is passed to every GraphServer; configDirectory holds the program
            // folder, used for servers.xml and as the fallback settings folder.
            string schedulerId = "", configDirectory = "";
            try
            {
                // Mono: MainModule is the mono executable; BaseDirectory is the program's folder there and on Windows.
                configDirectory = AppDomain.CurrentDomain.BaseDirectory;
                RegistryKey root;
                // CreateSubKey opens the key when it exists and creates it otherwise, so the id
                // stored below persists across runs.
                root = Registry.LocalMachine.CreateSubKey(@"Software\PrivaDor-NSK\SLGraphScheduler");
                try
                {
                    // When the value is missing GetValue returns null and ToString throws; the
                    // empty catch leaves the id empty, so a new one is generated below.
                    schedulerId = root.GetValue("Id").ToString();
                }
                catch
                {
                }
                // A fresh GUID becomes the scheduler id and is written back so later starts reuse
                // the same id.
                if (schedulerId == null || string.IsNullOrEmpty(schedulerId))
                {
                    Guid guid = Guid.NewGuid();
                    schedulerId = guid.ToString();
                    root.SetValue("Id", schedulerId);
                }
                try
                {
                    // Reads SettingsDir from the 64-bit registry view; any failure there or while
                    // creating the folder falls back to the program folder.
                    _configDirectory = Read64bitRegistryFrom32bitApp.RegistryWOW6432.GetRegKey64(Read64bitRegistryFrom32bitApp.RegHive.HKEY_LOCAL_MACHINE, @"Software\PrivaDor-NSK\SLCommon", "SettingsDir");
                    if (!System.IO.Directory.Exists(_configDirectory))
                    {
                        System.IO.Directory.CreateDirectory(_configDirectory);
                    }
                }
                catch
                {
                    _configDirectory = configDirectory;
                }
                Trace.WriteLine(string.Format("SLGraphScheduler::SLGraphScheduler _configDirectory = '{0}'", _configDirectory));
                List<GraphServer> servers = new List<GraphServer>();
                XmlDocument xmlDoc = new XmlDocument();
				// The two state file paths are set here; if setup fails before this point they
				// stay unset, GetLastCfgFile then throws inside LoadState, and LoadState's catch
				// traces it.
				_schedulerCfgFiles = new string[2];
                _schedulerCfgFiles[0] = Path.Combine(_configDirectory, "configuration_a.xml");
                _schedulerCfgFiles[1] = Path.Combine(_configDirectory, "configuration_b.xml");
                // Server definitions come from the program folder, not from the settings folder.
                xmlDoc.Load(Path.Combine(configDirectory, "servers.xml"));
                // Only a root element named GraphScheduler is read, and inside it only Server
                // children.
                foreach (XmlNode xmlNode in xmlDoc.ChildNodes)
                {
                    XmlElement xmlRoot = xmlNode as XmlElement;
                    if (xmlRoot != null && xmlRoot.Name == "GraphScheduler")
                    {
                        foreach (XmlNode xmlChild in xmlRoot.ChildNodes)
                        {
                            XmlElement xmlElem = xmlChild as XmlElement;
                            if (xmlElem == null || xmlElem.Name != "Server")
                                continue;
                            XmlAttribute xmlAttrName = XmlHelper.GetAttributeByName(xmlElem, "Name");
                            XmlAttribute xmlAttrAddress = XmlHelper.GetAttributeByName(xmlElem, "Address");
                            XmlAttribute xmlAttrOperationTimeout = XmlHelper.GetAttributeByName(xmlElem, "OperationTimeout");
                            // A Server entry needs both Name and Address to be used;
                            // OperationTimeout is optional and passed as an empty string when
                            // absent.
                            if (xmlAttrName != null && xmlAttrAddress != null)
                            {
                                servers.Add(new GraphServer(xmlAttrName.Value,
                                    xmlAttrAddress.Value, schedulerId, xmlAttrOperationTimeout == null ? String.Empty : xmlAttrOperationTimeout.Value, this));
                            }
                        }
                    }
                }
                // Assigned only after the whole file has been parsed, so a failure part-way leaves
                // _servers null rather than partly filled.
                _servers = servers.ToArray();
            }
            catch (Exception ex)
            {
                // Failures are traced and construction goes on, so the service starts with
                // whatever could be set up and restored.
                Trace.WriteLine(string.Format("SLGraphScheduler::SLGraphScheduler exception: {0}", ex.Message));
            }
            // Runs on the constructing thread before the checking thread exists, so it takes no
            // locks.
            LoadState();
            _stopCheckEvent = new AutoResetEvent(false);
            // start checking and schedule thread
            _checkingThread = new Thread(new ParameterizedThreadStart(CheckingThreadFunc));
            _bCheck = true;
            // The thread receives this instance as its parameter because CheckingThreadFunc is
            // static.
            _checkingThread.Start(this);
            Log("", "State Changed", "Scheduler was started.");
            System.Diagnostics.Trace.WriteLine("SLGraphScheduler::SLGraphScheduler() out");
        }
        
        /// <summary>
        /// Only writes to Trace, formatting source, type and message into one line.
        /// </summary>
        public void Log(string source, string type, string message)
        {
            Trace.WriteLine(string.Format("SLGraphScheduler {0} {1}: {2}", source, type, message));
        }

        /// <summary>
        /// Stops the servers and the schedule first so nothing changes while state is captured,
        /// then ends the checking thread and writes the state one final time.
        /// </summary>
        public void Stop()
        {
            if (_servers != null)
            {
                for (int i = 0; i < _servers.Length; i++)
                {
                    _servers[i].Stop();
                }
            }
            _schedule.Stop();
            _bCheck = false; // stop checking thread
            // Wakes the checking thread from its wait so it sees the cleared flag at once instead
            // of after up to a second.
            _stopCheckEvent.Set(); // just to make sure we skip cheking tasks
            XmlDocument xmlDoc = null;
            lock (_modificationLock)
            {
                // The snapshot is taken under the modification lock but written outside it; a null
                // snapshot means GetState failed and nothing is written.
                xmlDoc = GetState();
            }
            if (xmlDoc != null)
            {
                SaveState(xmlDoc); // save state immediately
            }
        }

        internal Schedule Schedule
        {
            get { return _schedule; }
        }

        /// <summary>
        /// Lets callers share the same lock the scheduler uses for task changes and snapshots.
        /// </summary>
        public object ModificationLock
        {
            get { return _modificationLock; }
        }

        /// <summary>
        /// Builds a full snapshot and writes it to disk at once, all under the modification lock;
        /// callers already holding the lock simply re-enter it.
        /// </summary>
        public void SetModified()
        {
            lock (_modificationLock)
            {
                XmlDocument xmlDoc = GetState();
                if (xmlDoc != null)
                {
                    SaveState(xmlDoc); // save state immediately
                }
            }
        }

        /// <summary>
        /// Returns an enumerator over the live task list, not a copy; if a task is added or removed
        /// while it is in use, its next MoveNext throws InvalidOperationException.
        /// </summary>
        internal IEnumerator<Task> GetTasksEnumerator()
        {
            return _taskList.GetEnumerator();
        }

        // if only one of the files exists returns it
        // if both are presented return last saved one
        private string GetLastCfgFile()
        {
            // Picks the newer file for loading: if a was saved at 10:00 and b at 10:05, b wins;
            // equal times, including two unreadable files, choose a; with only b present b is
            // chosen, and with neither present a is returned.
            string cfgFile = _schedulerCfgFiles[0];
            try
            {
                bool[] isCfgFileExist = new bool[2];
                isCfgFileExist[0] = File.Exists(_schedulerCfgFiles[0]);
                isCfgFileExist[1] = File.Exists(_schedulerCfgFiles[1]);
                if (isCfgFileExist[0] && isCfgFileExist[1])
                {
                    DateTime[] time = new DateTime[2];
                    // Zero ticks stands for a file that cannot be read or lacks a usable
                    // SavingTime, so it loses any comparison against a readable file.
                    time[0] = new DateTime(0);
                    time[1] = new DateTime(0);
                    XmlDocument xmlDoc = new XmlDocument();
                    for (int i = 0; i < 2; i++)
                    {
                        try
                        {
                            xmlDoc.Load(_schedulerCfgFiles[i]);
                            foreach (XmlNode xmlNode in xmlDoc.ChildNodes)
                            {
                                if (xmlNode.NodeType != XmlNodeType.Element || xmlNode.Name != "Configuration")
                                    continue;
                                // SavingTime holds a ToBinary value in invariant digits, as
                                // written by GetState; a missing attribute throws, which the inner
                                // catch turns into a zero time for that file.
                                DateTime t = DateTime.FromBinary(Convert.ToInt64(XmlHelper.GetAttributeByName(xmlNode, "SavingTime").Value, CultureInfo.InvariantCulture));
                                // A SavingTime not earlier than the current clock is ignored and
                                // left at zero, so a stamp in the future cannot make a file look
                                // newest.
                                if (t < DateTime.Now)
                                {
                                    time[i] = t;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                    if (time[0] < time[1])
                    {
                        cfgFile = _schedulerCfgFiles[1];
                    }
                    else
                    {
                        cfgFile = _schedulerCfgFiles[0];
                    }
                }
                else if (isCfgFileExist[1])
                {
                    cfgFile = _schedulerCfgFiles[1];
                }
            }
            catch
            {
            }
            return cfgFile;
        }

        /// <summary>
        /// Picks the file the next save overwrites: a missing file first, a before b, otherwise the
        /// older of the two, so the newer copy survives a failed write. Example: a at 10:00 and b
        /// at 10:05 gives a; after that save a is newer, so the next save goes to b.
        /// </summary>
        private string GetFirstCfgFile()
        {
            string cfgFile = _schedulerCfgFiles[0];
            try
            {
                if (!File.Exists(_schedulerCfgFiles[0]))
                {
                    cfgFile = _schedulerCfgFiles[0];
                    return cfgFile;
                }
                if (!File.Exists(_schedulerCfgFiles[1]))
                {
                    cfgFile = _schedulerCfgFiles[1];
                    return cfgFile;
                }
                
                DateTime[] time = new DateTime[2];
                time[0] = new DateTime(0);
                time[1] = new DateTime(0);
                XmlDocument xmlDoc = new XmlDocument();
                for (int i = 0; i < 2; i++)
                {
                    try
                    {
                        xmlDoc.Load(_schedulerCfgFiles[i]);
                        foreach (XmlNode xmlNode in xmlDoc.ChildNodes)
                        {
                            if (xmlNode.NodeType != XmlNodeType.Element || xmlNode.Name != "Configuration")
                                continue;
                            DateTime t = DateTime.FromBinary(Convert.ToInt64(XmlHelper.GetAttributeByName(xmlNode, "SavingTime").Value, CultureInfo.InvariantCulture));
                            if (t < DateTime.Now)
                            {
                                time[i] = t;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                // Equal times, including two unreadable files, select a.
                if (time[0] > time[1])
                {
                    cfgFile = _schedulerCfgFiles[1];
                }
                else
                {
                    cfgFile = _schedulerCfgFiles[0];
                }
            }
            catch
            {
            }
            return cfgFile;
        }

        /// <summary>
        /// Restores from the newer state file, reading only the first Configuration element: saved
        /// state goes to servers that servers.xml defined, tasks are recreated by name, then the
        /// schedule is loaded, in that order whatever the element order in the file.
        /// </summary>
        private void LoadState()
        {
            try
            {
                Trace.WriteLine("SLGraphScheduler::LoadState() in");
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(GetLastCfgFile());
                foreach (XmlNode xmlNode in xmlDoc.ChildNodes)
                {
                    if (xmlNode.NodeType != XmlNodeType.Element || xmlNode.Name != "Configuration")
                        continue;
                    foreach (XmlNode xmlChild in xmlNode.ChildNodes)
                    {
                        // Only the first Servers element is used; Server entries whose name
                        // matches no configured server are skipped.
                        if (xmlChild.NodeType == XmlNodeType.Element && xmlChild.Name == "Servers")
                        {
                            foreach (XmlNode xmlChild2 in xmlChild.ChildNodes)
                            {
                                if (xmlChild2.NodeType != XmlNodeType.Element || xmlChild2.Name != "Server")
                                    continue;
                                XmlAttribute xmlAttr = XmlHelper.GetAttributeByName(xmlChild2, "Name");
                                if (xmlAttr != null)
                                {
                                    GraphServer server = GetServerByName(xmlAttr.Value);
                                    if (server != null)
                                    {
                                        server.LoadState(xmlChild2);
                                    }
                                }
                            }
                            break;
                        }
                    }
                    foreach (XmlNode xmlChild in xmlNode.ChildNodes)
                    {
                        if (xmlChild.NodeType == XmlNodeType.Element && xmlChild.Name == "Tasks")
                        {
                            foreach (XmlNode xmlChild2 in xmlChild.ChildNodes)
                            {
                                if (xmlChild2.NodeType != XmlNodeType.Element || xmlChild2.Name != "Task")
                                    continue;
                                XmlAttribute xmlAttr = XmlHelper.GetAttributeByName(xmlChild2, "Name");
                                if (xmlAttr != null)
                                {
                                    // Each Task entry with a Name becomes a new task filled from
                                    // its element; entries without a Name are dropped.
                                    Task task = new Task(xmlAttr.Value, this);
                                    task.LoadState(xmlChild2);
                                    _taskList.Add(task);
                                }
                            }
                            break;
                        }
                    }
                    foreach (XmlNode xmlChild in xmlNode.ChildNodes)
                    {
                        if (xmlChild.NodeType == XmlNodeType.Element && xmlChild.Name == "Schedule")
                        {
                            _schedule.LoadState(xmlChild);
                            break;
                        }
                    }
                    break;
                }
                System.Diagnostics.Trace.WriteLine("SLGraphScheduler::LoadState() out");
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing or malformed file on first run, is traced and
                // leaves whatever was loaded before it in place.
                System.Diagnostics.Trace.WriteLine(string.Format("SLGraphScheduler::LoadState() exception: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Builds a Configuration document stamped with the current local time as SavingTime, which
        /// the two file pickers compare later; sections are Tasks, Servers and Schedule, and any
        /// exception yields null so callers skip the write.
        /// </summary>
        private XmlDocument GetState()
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                XmlNode xmlRoot = xmlDoc.AppendChild(xmlDoc.CreateElement("Configuration"));
                XmlHelper.AppendAttribute(xmlRoot, "SavingTime", DateTime.Now.ToBinary().ToString(CultureInfo.InvariantCulture));
                XmlNode xmlTasks = xmlRoot.AppendChild(xmlDoc.CreateElement("Tasks"));
                foreach (Task task in _taskList)
                {
                    XmlNode xmlTask = xmlTasks.AppendChild(xmlDoc.CreateElement("Task"));
                    task.SaveState(xmlTask);
                }
                XmlNode xmlServers = xmlRoot.AppendChild(xmlDoc.CreateElement("Servers"));
                if (_servers != null)
                {
                    for (int i = 0; i < _servers.Length; i++)
                    {
                        _servers[i].SaveState(xmlServers.AppendChild(xmlDoc.CreateElement("Server")));
                    }
                }
                XmlNode xmlSchedule = xmlRoot.AppendChild(xmlDoc.CreateElement("Schedule"));
                _schedule.SaveState(xmlSchedule);
                return xmlDoc;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Writes to the older or missing file chosen by GetFirstCfgFile, recreating the settings
        /// folder first if needed; errors are traced and dropped, so a failed save leaves the
        /// previous newest file as the one LoadState reads.
        /// </summary>
        private void SaveState(XmlDocument xmlDoc)
        {
            try
            {
                if (xmlDoc != null)
                {
                    string cfgFile = GetFirstCfgFile();
                    if (!System.IO.Directory.Exists(_configDirectory))
                    {
                        System.IO.Directory.CreateDirectory(_configDirectory);
                    }
                    Trace.WriteLine(string.Format("SLGraphScheduler::SaveState _configDirectory = '{0}', cfgFile = {1}", _configDirectory, cfgFile));
                    xmlDoc.Save(cfgFile);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("SLGraphScheduler::SaveState exception = '{0}'", ex.Message));
            }
        }

        /// <summary>
        /// Thread entry point; the catch keeps an exception from escaping the thread, where it
        /// would otherwise end the process.
        /// </summary>
        private static void CheckingThreadFunc(object obj)
        {
            try
            {
                SLGraphScheduler scheduler = obj as SLGraphScheduler;
                if (scheduler == null)
                    return;
                scheduler.CheckingLoop();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("SLGraphScheduler::CheckingThreadFunc() exception: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Polls every 100 ms until all servers report ready, then starts the schedule; with no
        /// servers it is ready at once, and if Stop clears the flag first it returns without
        /// starting the schedule.
        /// </summary>
        private void WaitServers()
        {
            DateTime t = DateTime.Now;
            bool bLog = true;
            int logCounter = 0;
            while (_bCheck)
            {
                bool bReady = true;
                if (_servers != null)
                {
                    for (int i = 0; i < _servers.Length; i++)
                    {
                        if (!_servers[i].IsReady)
                        {
                            bReady = false;
                            break;
                        }
                    }
                }
                // Progress is traced on the first pass and then whenever more than 10 seconds have
                // passed, six lines in all, roughly at 0, 10, 20, 30, 40 and 50 seconds, after
                // which waiting goes on silently.
                if (logCounter < 6)
                {
                    if (bLog || (DateTime.Now - t).TotalSeconds > 10)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("SLGraphScheduler::WaitServers() {0}", bReady));
                        t = DateTime.Now;
                        bLog = false;
                        logCounter++;
                    }
                }
                if (bReady)
                {
                    System.Diagnostics.Trace.WriteLine(string.Format("SLGraphScheduler::WaitServers() {0}", bReady));
                    _schedule.Start();
                    return;
                }
                // Returns early when Stop sets the event, so the flag is rechecked without waiting
                // out the full 100 ms.
                _stopCheckEvent.WaitOne(100, false);
            }
        }

        /// <summary>
        /// After the servers are ready, loops about once a second until Stop: expired sessions are
        /// taken out of the list under its lock and then reported to every server outside the lock,
        /// so OnSessionClosed runs without holding the session lock.
        /// </summary>
        private void CheckingLoop()
        {
            try
            {
                // Reused on each pass and cleared first, so only sessions expired in the current
                // pass are reported to the servers.
                List<Session> destroySessions = new List<Session>();
                // wait while servers have default state
                WaitServers();
                System.Diagnostics.Trace.WriteLine("SLGraphScheduler::CheckingLoop()");
                while (_bCheck)
                {
                    // check sessions
                    destroySessions.Clear();
                    lock ((Object)_sessions)
                    {
                        // Expired sessions are gathered first and removed in a second pass,
                        // because removing from a List inside its own foreach throws.
                        foreach (Session s in _sessions)
                        {
                            if (!s.IsStillAlive())
                            {
                                destroySessions.Add(s);
                            }
                        }
                        foreach (Session s in destroySessions)
                        {
                            _sessions.Remove(s);
                        }
                    }
                    if (_servers != null)
                    {
                        for (int i = 0; i < _servers.Length; i++)
                        {
                            foreach (Session s in destroySessions)
                            {
                                _servers[i].OnSessionClosed(s);
                            }
                        }
                    }
                    _stopCheckEvent.WaitOne(1000, false);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("SLGraphScheduler::CheckingLoop() exception: {0}", ex.Message));
            }
        }

        // ISLGraphScheduler interface realization
        public bool OpenSession(out Guid sessionId, int secondsToDeath)
        {
            // sessionId stays Guid.Empty whenever false is returned; the session is added under
            // the lock so the checking loop never sees a half-registered list.
            sessionId = Guid.Empty;
            try
            {
                lock ((Object)_sessions)
                {
                    Session session = new Session(secondsToDeath);
                    sessionId = session.Id;
                    _sessions.Add(session);
                }
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// An unknown id returns false and notifies no server; a known one is removed under the
        /// lock and each server then gets OnSessionClosed, just as for an expired session.
        /// </summary>
        public bool CloseSession(Guid sessionId)
        {
            try
            {
                Session session = null;
                lock ((Object)_sessions)
                {
                    session = GetSessionById(sessionId);
                    if (session == null)
                    {
                        return false;
                    }
                    _sessions.Remove(session);
                }
                if (_servers != null)
                {
                    for (int i = 0; i < _servers.Length; i++)
                    {
                        _servers[i].OnSessionClosed(session);
                    }
                }
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Returns false for an unknown id or one already expired and removed; otherwise the
        /// deadline restarts from now.
        /// </summary>
        public bool UpdateSessionState(Guid sessionId, int secondsToDeath)
        {
            try
            {
                lock ((Object)_sessions)
                {
                    Session session = GetSessionById(sessionId);
                    if (session == null)
                    {
                        return false;
                    }
                    session.UpdateDeathTime(secondsToDeath);
                }
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// The session must exist, then the first element of obj decides the route: a Server
        /// attribute goes to that server, a Task element to the task named in its Task attribute, a
        /// Schedule element to the schedule, and a GraphScheduler element to the scheduler's own
        /// commands. Unknown targets and any exception return false.
        /// </summary>
        public bool ProcessRequest(Guid sessionId, string obj, string request, out string result)
        {
            result = "";
            try
            {
                lock ((Object)_sessions)
                {
                    // Only the existence check holds the lock; the session may expire while the
                    // request is still being processed.
                    if (GetSessionById(sessionId) == null)
                    {
                        return false;
                    }
                }
                XmlDocument xmlRequest = new XmlDocument();
                // A null XmlResolver stops the parser from fetching external DTDs or entities
                // named in the client's XML.
                xmlRequest.XmlResolver = null;
                xmlRequest.LoadXml(obj);
                foreach (XmlNode xmlNode in xmlRequest.ChildNodes)
                {
                    if (xmlNode.NodeType == XmlNodeType.Element)
                    {
                        // The Server attribute is checked before the element name, so e.g. <Task
                        // Server="s1"/> goes to server s1, not to a task.
                        XmlAttribute serverNameAttr = XmlHelper.GetAttributeByName(xmlNode, "Server");
                        if (serverNameAttr != null)
                        {
                            GraphServer server = GetServerByName(serverNameAttr.Value);
                            if (server != null)
                            {
                                return server.ProcessRequest(sessionId, xmlNode, request, out result);
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else if (xmlNode.Name == "Task")
                        {
                            // The task name comes from a Task attribute on the Task element, e.g.
                            // <Task Task="backup"/>.
                            XmlAttribute taskNameAttr = XmlHelper.GetAttributeByName(xmlNode, "Task");
                            if (taskNameAttr == null)
                            {
                                return false;
                            }
                            Task task = GetTaskByName(taskNameAttr.Value);
                            if (task != null)
                            {
                                return task.ProcessRequest(xmlNode, request, out result);
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else if (xmlNode.Name == "Schedule")
                        {
                            return _schedule.ProcessRequest(xmlNode, request, out result);
                        }
                        else
                        {
                            XmlDocument xmlResult = new XmlDocument();
                            XmlNode xmlResultRoot = xmlResult.AppendChild(xmlResult.CreateElement("Result"));
                            if (xmlNode.Name == "GraphScheduler")
                            {
                                // The request string is parsed separately; its Request element's
                                // Request attribute names the command, e.g. <Request
                                // Request="CreateTask" Name="t1"/> creates task t1.
                                XmlDocument xmlRequest2 = new XmlDocument();
                                xmlRequest2.XmlResolver = null;
                                xmlRequest2.LoadXml(request);
                                foreach (XmlNode xmlNode2 in xmlRequest2.ChildNodes)
                                {
                                    if (xmlNode2.NodeType == XmlNodeType.Element && xmlNode2.Name == "Request")
                                    {
                                        XmlAttribute reqAttr = XmlHelper.GetAttributeByName(xmlNode2, "Request");
                                        if (reqAttr == null)
                                        {
                                            XmlHelper.AddErrorDescription(xmlResultRoot, 2, "Request type is invalid.");
                                            return false;
                                        }
                                        bool bRes = false;
                                        if (reqAttr.Value == "ListTasks")
                                        {
                                            bRes = ListTasks(xmlResultRoot);
                                        }
                                        else if (reqAttr.Value == "CreateTask")
                                        {
                                            bRes = CreateTask(xmlNode2, xmlResultRoot);
                                        }
                                        else if (reqAttr.Value == "DeleteTask")
                                        {
                                            bRes = DeleteTask(xmlNode2);
                                        }
                                        else if (reqAttr.Value == "ListServers")
                                        {
                                            bRes = ListServers(xmlResultRoot);
                                        }
                                        else
                                        {
                                            return false;
                                        }
                                        // The Result document, holding whatever the command
                                        // appended, is serialized into result, while the command's
                                        // success flag is returned separately; unknown command
                                        // names return false before this point with result still
                                        // empty.
                                        using (System.IO.StringWriter sw = new System.IO.StringWriter(CultureInfo.InvariantCulture))
                                        {
                                            xmlResult.Save(sw);
                                            result = sw.ToString();
                                        }
                                        return bRes;
                                    }
                                }
                            }
                        }
                    }
                }
                return false;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Appends one Server element per configured server, filled by that server's Save; with
        /// none configured the result stays empty and true is returned.
        /// </summary>
        private bool ListServers(XmlNode xmlResult)
        {
            lock (_modificationLock)
            {
                if (_servers == null || _servers.Length == 0)
                {
                    return true;
                }
                for (int i = 0; i < _servers.Length; i++)
                {
                    XmlNode xmlServer = xmlResult.AppendChild(xmlResult.OwnerDocument.CreateElement("Server"));
                    _servers[i].Save(xmlServer);
                }
            }
            return true;
        }

        /// <summary>
        /// Needs a Name attribute; a missing name or unknown task returns false with nothing
        /// changed. The task is taken off the schedule first so it cannot be started again, stopped
        /// if running, its graphs are detached, and it leaves the list before the new state is
        /// saved.
        /// </summary>
        private bool DeleteTask(XmlNode xmlRequest)
        {
            lock (_modificationLock)
            {
                XmlAttribute taskNameAttr = XmlHelper.GetAttributeByName(xmlRequest, "Name");
                if (taskNameAttr == null)
                {
                    return false;
                }
                Task task = GetTaskByName(taskNameAttr.Value);
                if (task == null)
                {
                    return false;
                }
                _schedule.RemoveAllTasks(task);
                if (task.State == TaskState.Running)
                {
                    task.Stop();
                }
                foreach (Graph g in task.GraphList)
                {
                    g.Task = null;
                }
                _taskList.Remove(task);
                SetModified();
            }
            return true;
        }

        /// <summary>
        /// Names must be unique: a missing Name or an existing task with that name returns false.
        /// The new task starts with only its name, is echoed as a Task element in the result and is
        /// saved at once.
        /// </summary>
        private bool CreateTask(XmlNode xmlRequest, XmlNode xmlResult)
        {
            lock (_modificationLock)
            {
                XmlAttribute taskNameAttr = XmlHelper.GetAttributeByName(xmlRequest, "Name");
                if (taskNameAttr == null)
                {
                    return false;
                }
                Task task;
                if (GetTaskByName(taskNameAttr.Value) == null)
                {
                    task = new Task(taskNameAttr.Value, this);
                    _taskList.Add(task);
                }
                else
                {
                    return false;
                }
                XmlNode xmlTask = xmlResult.AppendChild(xmlResult.OwnerDocument.CreateElement("Task"));
                XmlHelper.AppendAttribute(xmlTask, "Name", task.Name);
                SetModified();
            }
            return true;
        }
        
        /// <summary>
        /// Any state other than Running is reported as Stopped.
        /// </summary>
        private bool ListTasks(XmlNode xmlResult)
        {
            lock (_modificationLock)
            {
                foreach (Task task in _taskList)
                {
                    XmlNode xmlTask = xmlResult.AppendChild(xmlResult.OwnerDocument.CreateElement("Task"));
                    XmlHelper.AppendAttribute(xmlTask, "Name", task.Name);
                    if (task.State == TaskState.Running)
                    {
                        XmlHelper.AppendAttribute(xmlTask, "State", "Running");
                    }
                    else
                    {
                        XmlHelper.AppendAttribute(xmlTask, "State", "Stopped");
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Linear search by id; callers hold the _sessions lock while calling it.
        /// </summary>
        private Session GetSessionById(Guid id)
        {
            foreach (Session s in _sessions)
            {
                if (s.Id == id)
                {
                    return s;
                }
            }
            return null;
        }

        /// <summary>
        /// Case-sensitive ordinal comparison; the first match wins and null is returned when none
        /// matches.
        /// </summary>
        internal Task GetTaskByName(string name)
        {
            foreach (Task t in _taskList)
            {
                if (t.Name == name)
                {
                    return t;
                }
            }
            return null;
        }

        /// <summary>
        /// Same matching for servers; also returns null when servers.xml could not be loaded.
        /// </summary>
        internal GraphServer GetServerByName(string name)
        {
            if (_servers == null)
                return null;
            for (int i = 0; i < _servers.Length; i++)
            {
                if (_servers[i].Name == name)
                {
                    return _servers[i];
                }
            }
            return null;
        }
    }
}
