/*
 * Client side of the scheduler service. Connect picks a binding, opens a session identified by a
 * GUID, starts a timer that renews it and then fills the server, task and schedule caches. Every
 * later request passes through ProcessRequest, which takes the current channel and sends the
 * session id with an XML object and request pair; SLGServer sends its own requests this way too.
 * Disconnect first sets _channel to null, which makes IsConnected false and makes ProcessRequest
 * and the timer callback stop using the old channel, then closes the session and factory and
 * empties the caches. Public methods clear _errorInfo and record failures there for
 * GetLastErrorInfo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using SLStreamCapture;

namespace SLGraphClient
{
    /// <summary>
    /// The scheduler service as the client sees it: one WCF session, kept alive while connected,
    /// and the servers, tasks and schedule the scheduler holds.
    /// </summary>
    [System.Runtime.InteropServices.Guid("1173A566-2BAC-4199-89C3-EA6CFB418998")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ProgId("SLGraphClient.SLGScheduler")]
    public class SLGScheduler : ISLGSupportErrorInfo
    {
        // the scheduler drops a session this many seconds after its last update
        const int SecondsToDeath = 100;
        /// <summary>
        /// Ten renewals fit into one 100-second lifetime, so several missed ticks can pass before
        /// the scheduler drops the session.
        /// </summary>
        const int KeepAliveInterval = 10000; // ms
        /// <summary>
        /// Applied to the received-message size and the string-content quota of both bindings; WCF
        /// rejects a larger message, and ProcessRequest then records the exception text.
        /// </summary>
        const int MaxMessageSize = 1000000;

        /// <summary>
        /// Set only after a session opens, and closed or aborted by Disconnect.
        /// </summary>
        ChannelFactory<ISLGraphScheduler> _factory;
        /// <summary>
        /// A non-null channel means a session is open. The timer thread and callers read it into a
        /// local first, so a concurrent Disconnect cannot null it between the check and the call.
        /// </summary>
        ISLGraphScheduler _channel;
        Guid _sessionId;
        Timer _keepAliveTimer;
        /// <summary>
        /// Both caches are rebuilt by the Update methods and emptied by Disconnect. Objects for
        /// names the scheduler still lists are kept.
        /// </summary>
        List<SLGServer> _servers = new List<SLGServer>();
        List<SLGTask> _tasks = new List<SLGTask>();
        SLGSchedule _schedule;
        ErrorInfo _errorInfo = new ErrorInfo();

        public SLGScheduler()
        {
            // Made once and kept across connections; Disconnect clears it instead of replacing it,
            // so a caller's reference stays usable after a reconnect.
            _schedule = new SLGSchedule(this);
        }

        public bool IsConnected
        {
            get { return _channel != null; }
        }

        public SLGSchedule Schedule
        {
            get { return _schedule; }
        }

        /// <summary>
        /// Connects to the scheduler on the host named by address: over the named pipe when the
        /// host is this machine, else over HTTP on port 8732. Under Mono, whose named pipes carry
        /// no WCF calls, HTTP is used for this machine too.
        /// </summary>
        public int Connect(string address)
        {
            _errorInfo.Clear();
            if (String.IsNullOrEmpty(address))
                return SLGErrorCodes.E_INVALIDARG;

            // Closes any earlier session and empties the caches before a new one is opened, so
            // objects from two sessions never mix.
            Disconnect();
            ChannelFactory<ISLGraphScheduler> factory = null;
            try
            {
                Binding binding;
                EndpointAddress endpoint;
                // Type.GetType returns non-null for "Mono.Runtime" only under Mono.
                if (IsLocalAddress(address) && Type.GetType("Mono.Runtime") == null)
                {
                    NetNamedPipeBinding pipeBinding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                    pipeBinding.MaxBufferSize = MaxMessageSize;
                    pipeBinding.MaxReceivedMessageSize = MaxMessageSize;
                    pipeBinding.ReaderQuotas.MaxStringContentLength = MaxMessageSize;
                    binding = pipeBinding;
                    endpoint = new EndpointAddress("net.pipe://localhost/SLGraphScheduler/");
                }
                else
                {
                    WSHttpBinding httpBinding = new WSHttpBinding(SecurityMode.None);
                    httpBinding.MaxReceivedMessageSize = MaxMessageSize;
                    httpBinding.ReaderQuotas.MaxStringContentLength = MaxMessageSize;
                    binding = httpBinding;
                    endpoint = new EndpointAddress("http://" + address + ":8732/SLGraphScheduler");
                }

                factory = new ChannelFactory<ISLGraphScheduler>(binding, endpoint);
                ISLGraphScheduler channel = factory.CreateChannel();
                Guid sessionId;
                // The lifetime is sent with the open request, and the timer below renews it. A
                // refusal aborts the factory so no channel is left behind.
                if (!channel.OpenSession(out sessionId, SecondsToDeath))
                {
                    factory.Abort();
                    _errorInfo.code = SLGErrorCodes.E_FAIL;
                    _errorInfo.details = "The scheduler refused the session.";
                    return SLGErrorCodes.E_FAIL;
                }

                // The fields are set only after the session opens, so a failed Connect leaves the
                // object disconnected, as Disconnect left it.
                _factory = factory;
                _sessionId = sessionId;
                _channel = channel;
                // The first renewal comes one interval after connecting and then repeats every
                // interval until Disconnect disposes the timer.
                _keepAliveTimer = new Timer(KeepAlive, null, KeepAliveInterval, KeepAliveInterval);

                // Servers are loaded before tasks, and tasks before the schedule. The return codes
                // are not checked: once the session is open, Connect returns S_OK, and a failed
                // refresh is visible only through GetLastErrorInfo.
                UpdateServers();
                UpdateTaskList();
                _schedule.Update();
                return SLGErrorCodes.S_OK;
            }
            catch (Exception ex)
            {
                // Abort does not call the remote end, so cleanup after an exception does not throw
                // again.
                if (factory != null)
                    factory.Abort();
                _errorInfo.code = SLGErrorCodes.E_FAIL;
                _errorInfo.details = ex.Message;
            }
            return SLGErrorCodes.E_FAIL;
        }

        public int Disconnect()
        {
            ISLGraphScheduler channel = _channel;
            // Cleared before anything else, so a keep-alive tick or request that starts after this
            // point finds no channel.
            _channel = null;
            if (_keepAliveTimer != null)
            {
                _keepAliveTimer.Dispose();
                _keepAliveTimer = null;
            }
            if (channel != null)
            {
                try
                {
                    // Failures are ignored so Disconnect always finishes the cleanup and returns
                    // S_OK.
                    channel.CloseSession(_sessionId);
                }
                catch
                {
                }
            }
            if (_factory != null)
            {
                try
                {
                    // Close can throw on a faulted factory; Abort then releases it without a
                    // remote call.
                    _factory.Close();
                }
                catch
                {
                    _factory.Abort();
                }
                _factory = null;
            }
            // The cached objects are only dropped from the lists, not disposed. A caller still
            // holding one keeps an object tied to no session.
            _servers.Clear();
            _tasks.Clear();
            _schedule.Clear();
            return SLGErrorCodes.S_OK;
        }

        /// <summary>
        /// Runs on a timer thread. Exceptions are swallowed because an unhandled exception on a
        /// thread-pool thread ends the process; a failed renewal just waits for the next tick.
        /// </summary>
        private void KeepAlive(object state)
        {
            ISLGraphScheduler channel = _channel;
            try
            {
                if (channel != null)
                    channel.UpdateSessionState(_sessionId, SecondsToDeath);
            }
            catch
            {
            }
        }

        private static bool IsLocalAddress(string host)
        {
            try
            {
                IPAddress[] localIPs = Dns.GetHostAddresses(Dns.GetHostName());
                foreach (IPAddress hostIP in Dns.GetHostAddresses(host))
                {
                    if (IPAddress.IsLoopback(hostIP) || Array.IndexOf(localIPs, hostIP) >= 0)
                        return true;
                }
            }
            catch
            {
            }
            return false;
        }

        #region servers

        /// <summary>
        /// Refreshes the server list (ListServers), keeping the objects of servers still listed.
        /// </summary>
        internal int UpdateServers()
        {
            string result;
            if (!ProcessRequest(XmlRequest.Build(XmlTags.GraphScheduler),
                XmlRequest.BuildRequest(XmlTags.ListServers), out result, _errorInfo))
                return SLGErrorCodes.E_FAIL;

            // The new list is built apart and swapped in only after the request succeeds, so a
            // failed request leaves _servers as it was. Servers missing from the reply are
            // dropped.
            List<SLGServer> servers = new List<SLGServer>();
            foreach (XmlNode xmlServer in XmlRequest.GetResult(result).ChildNodes)
            {
                if (!XmlRequest.IsElement(xmlServer, XmlTags.Server))
                    continue;
                string name = XmlRequest.GetString(xmlServer, XmlTags.Name);
                SLGServer server = FindServer(name);
                if (server == null)
                    server = new SLGServer(this, name, XmlRequest.GetString(xmlServer, XmlTags.Address));
                // Each server's graphs come from its element in the same reply, so listing servers
                // also refreshes their graphs.
                server.UpdateGraphs(xmlServer);
                servers.Add(server);
            }
            _servers.Clear();
            _servers.AddRange(servers);
            return SLGErrorCodes.S_OK;
        }

        private SLGServer FindServer(string name)
        {
            foreach (SLGServer server in _servers)
            {
                // Names are compared case-sensitively here, unlike graph names in SLGServer.
                if (server.Name == name)
                    return server;
            }
            return null;
        }

        public int GetServer(string name, out SLGServer server)
        {
            _errorInfo.Clear();
            server = FindServer(name);
            // At most one refresh. If the name is still unknown, E_FAIL is returned; when the
            // refresh itself succeeded, the error info then holds no code.
            if (server == null && UpdateServers() == SLGErrorCodes.S_OK)
                server = FindServer(name);
            return server == null ? SLGErrorCodes.E_FAIL : SLGErrorCodes.S_OK;
        }

        // returns IEnumerator of SLGServer
        public int GetServersEnumerator(out IEnumerator serversEnum)
        {
            _errorInfo.Clear();
            serversEnum = null;
            // Refreshes on every call, and returns the enumerator over the live list, so a later
            // refresh that changes the list makes that enumerator throw on its next step.
            int hr = UpdateServers();
            if (hr != SLGErrorCodes.S_OK)
                return hr;
            serversEnum = _servers.GetEnumerator();
            return SLGErrorCodes.S_OK;
        }

        #endregion

        #region tasks

        /// <summary>
        /// Refreshes the task list (ListTasks) and the task states, keeping the objects of tasks
        /// still listed.
        /// </summary>
        public int UpdateTaskList()
        {
            string result;
            if (!ProcessRequest(XmlRequest.Build(XmlTags.GraphScheduler),
                XmlRequest.BuildRequest(XmlTags.ListTasks), out result, _errorInfo))
                return SLGErrorCodes.E_FAIL;

            List<SLGTask> tasks = new List<SLGTask>();
            foreach (XmlNode xmlTask in XmlRequest.GetResult(result).ChildNodes)
            {
                if (!XmlRequest.IsElement(xmlTask, XmlTags.Task))
                    continue;
                string name = XmlRequest.GetString(xmlTask, XmlTags.Name);
                SLGTask task = FindTask(name);
                if (task == null)
                    task = new SLGTask(this, name);
                // States are refreshed for kept objects as well as new ones.
                task.State = ParseTaskState(XmlRequest.GetString(xmlTask, XmlTags.State));
                tasks.Add(task);
            }
            _tasks.Clear();
            _tasks.AddRange(tasks);
            return SLGErrorCodes.S_OK;
        }

        internal static SLGTaskState ParseTaskState(string state)
        {
            // Compared case-insensitively; "running" gives Running, and any other text, including
            // null, gives Stopped.
            if (String.Compare(state, "Running", true) == 0)
                return SLGTaskState.SLGTaskState_Running;
            return SLGTaskState.SLGTaskState_Stopped;
        }

        internal SLGTask FindTask(string name)
        {
            foreach (SLGTask task in _tasks)
            {
                if (task.Name == name)
                    return task;
            }
            return null;
        }

        /// <summary>
        /// The task object for a name the scheduler reported; the list is refreshed once when the
        /// name is not yet known.
        /// </summary>
        internal SLGTask GetTaskByName(string name)
        {
            if (String.IsNullOrEmpty(name))
                return null;
            SLGTask task = FindTask(name);
            if (task == null && UpdateTaskList() == SLGErrorCodes.S_OK)
                task = FindTask(name);
            return task;
        }

        /// <summary>
        /// Returns the cached list without asking the scheduler.
        /// </summary>
        public IEnumerator<SLGTask> GetTasksEnumerator()
        {
            return _tasks.GetEnumerator();
        }

        public int GetTask(string name, out SLGTask task)
        {
            _errorInfo.Clear();
            task = GetTaskByName(name);
            return task == null ? SLGErrorCodes.E_FAIL : SLGErrorCodes.S_OK;
        }

        public int CreateTask(string name, out SLGTask task)
        {
            _errorInfo.Clear();
            task = null;
            if (String.IsNullOrEmpty(name))
                return SLGErrorCodes.E_INVALIDARG;

            string result;
            if (!ProcessRequest(XmlRequest.Build(XmlTags.GraphScheduler),
                XmlRequest.BuildRequest(XmlTags.CreateTask, XmlTags.Name, name), out result, _errorInfo))
                return SLGErrorCodes.E_FAIL;

            // The local list gains the task without listing tasks again; a task object already
            // known by that name is reused, and its state is left as it was.
            task = FindTask(name);
            if (task == null)
            {
                task = new SLGTask(this, name);
                _tasks.Add(task);
            }
            return SLGErrorCodes.S_OK;
        }

        /// <summary>
        /// The scheduler also takes the task off the schedule and out of its graphs, and so does
        /// the client's copy.
        /// </summary>
        public int DeleteTask(string name)
        {
            _errorInfo.Clear();
            if (String.IsNullOrEmpty(name))
                return SLGErrorCodes.E_INVALIDARG;

            string result;
            if (!ProcessRequest(XmlRequest.Build(XmlTags.GraphScheduler),
                XmlRequest.BuildRequest(XmlTags.DeleteTask, XmlTags.Name, name), out result, _errorInfo))
                return SLGErrorCodes.E_FAIL;

            // Local cleanup happens only after the scheduler agrees, so a refused delete leaves
            // the task in every local list.
            SLGTask task = FindTask(name);
            if (task != null)
            {
                _tasks.Remove(task);
                _schedule.RemoveLocal(task);
                foreach (SLGServer server in _servers)
                    server.DetachTask(task);
            }
            return SLGErrorCodes.S_OK;
        }

        #endregion

        /// <summary>
        /// Sends one request over the session. On refusal the scheduler's error code and text are
        /// kept in errorInfo; a failed call keeps E_FAIL and the exception text.
        /// </summary>
        internal bool ProcessRequest(string obj, string req, out string res, ErrorInfo errorInfo)
        {
            res = null;
            // Read once, so a Disconnect on another thread between the null check and the call
            // cannot cause a null dereference here.
            ISLGraphScheduler channel = _channel;
            if (channel == null)
            {
                errorInfo.code = SLGErrorCodes.E_FAIL;
                errorInfo.details = "Not connected to the scheduler.";
                return false;
            }
            try
            {
                // True only when the service reports success; res can still hold the reply text
                // when it reports failure.
                if (channel.ProcessRequest(_sessionId, obj, req, out res))
                    return true;

                // A reply that cannot be parsed, or one that carries code 0, is recorded as
                // E_FAIL, so a failure never leaves code 0 behind. Details may stay null.
                int code = 0;
                string details = null;
                try
                {
                    XmlHelper.GetErrorDescription(res, out code, out details);
                }
                catch
                {
                }
                errorInfo.code = code != 0 ? code : SLGErrorCodes.E_FAIL;
                errorInfo.details = details;
            }
            catch (Exception ex)
            {
                errorInfo.code = SLGErrorCodes.E_FAIL;
                errorInfo.details = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Codes the table does not list, E_FAIL among them, get the generic text.
        /// </summary>
        internal string GetErrorString(int code)
        {
            switch (code)
            {
                case SLGErrorCodes.S_OK:
                    return "No error.";
                case 1:
                    return "Streams of the program could not be checked.";
                case 2:
                    return "Invalid object, request or session.";
                case 4:
                    return "The graph could not be loaded.";
                case 10:
                    return "Programs could not be parsed.";
                case 11:
                    return "Programs could not be listed.";
                case 18:
                    return "Graph with such name already exists.";
                case SLGErrorCodes.E_INVALIDARG:
                    return "Invalid argument.";
                default:
                    return "The operation failed.";
            }
        }

        /// <summary>
        /// Shared with SLGServer: the object passes its own error info, and the text comes from
        /// this scheduler's table.
        /// </summary>
        internal static int GetLastErrorInfo(SLGScheduler scheduler, ErrorInfo errorInfo,
            out int code, out string description, out string details)
        {
            code = errorInfo.code;
            description = scheduler.GetErrorString(errorInfo.code);
            details = errorInfo.details;
            // S_TRUE tells that no error was recorded
            return errorInfo.code == SLGErrorCodes.S_OK ? SLGErrorCodes.S_TRUE : SLGErrorCodes.S_OK;
        }

        public int GetLastErrorInfo(out int code, out string description, out string details)
        {
            return GetLastErrorInfo(this, _errorInfo, out code, out description, out details);
        }
    }
}
