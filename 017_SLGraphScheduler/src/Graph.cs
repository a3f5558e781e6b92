/*
 * Keeps one scheduler-side graph and drives its copy in the wrapper through
 * GraphServer.SendRequest. The stored configuration document is sent inside CreateGraph or
 * LoadGraph requests, and the Id the wrapper returns is kept for the later GetState, Stop,
 * GetConfiguration and DeleteGraph calls. State changes happen under _stateLock, and every path
 * that loads a new wrapper graph first deletes the one it knows, so only one wrapper graph id is
 * tracked at a time. ProcessRequest is the entry for client requests: it answers them here, takes
 * ModificationLock for configuration changes, or forwards them to the wrapper when the calling
 * session owns the configuration graph.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using SLStreamCapture;

namespace SLGraphScheduler
{
    /// <summary>
    /// Configuration means a wrapper configuration graph exists and belongs to one session. Error
    /// is set by a failed Start or by UpdateState, and only a later Start, BeginConfiguration,
    /// EndConfiguration or ChangeState leaves it, because Stop keeps it.
    /// </summary>
    enum GraphState
    {
        Stopped,
        Running,
        Configuration,
        Error
    }

    /// <summary>
    /// The scheduler's view of one named graph on a server. It keeps the graph configuration
    /// (the wrapper's &lt;Graph Name ...&gt; XML) and drives the wrapper: BeginConfigure loads it
    /// there as a configuration graph owned by the calling session, EndConfigure stores the edited
    /// configuration and drops that graph, Start loads it as a running graph and Stop stops and
    /// deletes it. The saved state is the configuration itself.
    /// </summary>
    class Graph
    {
        const int LogCapacity = 100;
        // Graph requests the scheduler answers itself, also while the graph is being configured.
        static readonly string[] OwnRequests = { "BeginConfigure", "EndConfigure", "SetConfiguration", "GetState", "GetLog", "GetLastLogTime" };

        private string _name;
        private GraphServer _server;
        private SLGraphScheduler _scheduler;
        private XmlDocument _configuration = new XmlDocument();
        /// <summary>
        /// Volatile because ProcessRequest and the State property read it without taking
        /// _stateLock.
        /// </summary>
        private volatile GraphState _state = GraphState.Stopped;
        /// <summary>
        /// Null whenever no wrapper graph is known. Start, BeginConfiguration and ChangeState set
        /// it, and DeleteWrapperGraph clears it.
        /// </summary>
        private string _wrapperGraphId;
        /// <summary>
        /// Guid.Empty outside Configuration. BeginConfiguration sets it and EndConfiguration resets
        /// it.
        /// </summary>
        private Guid _ownerSessionId = Guid.Empty;
        private Task _task;
        /// <summary>
        /// Task.AddGraph fills this with the graphs added to the task before this one, and
        /// Task.GetStartOrder reads it to order starts.
        /// </summary>
        private List<Graph> _graphDependencies = new List<Graph>();
        private GraphLog _log = new GraphLog(LogCapacity);
        private object _stateLock = new object();

        internal Graph(string name, GraphServer server, SLGraphScheduler scheduler)
            : this(name, null, server, scheduler)
        {
        }

        internal Graph(string name, XmlNode xmlGraph, GraphServer server, SLGraphScheduler scheduler)
        {
            _name = name;
            _server = server;
            _scheduler = scheduler;
            // With a null xmlGraph the configuration becomes just <Graph Name="name"/>.
            SetConfiguration(xmlGraph);
        }

        internal string Name { get { return _name; } }
        internal GraphServer Server { get { return _server; } }
        internal GraphState State { get { return _state; } }
        internal Task Task { get { return _task; } set { _task = value; } }
        internal List<Graph> GraphDependencies { get { return _graphDependencies; } }
        internal Guid OwnerSessionId { get { return _ownerSessionId; } }

        private void SetConfiguration(XmlNode xmlGraph)
        {
            // Builds a new document instead of editing _configuration, then swaps the reference in
            // one assignment. Any Name copied from the source is removed and _name is prepended,
            // so the stored configuration always names this graph first, whatever name the source
            // had.
            XmlDocument doc = new XmlDocument();
            XmlNode root = doc.AppendChild(doc.CreateElement("Graph"));
            if (xmlGraph != null)
                XmlHelper.CopyNode(root, xmlGraph);
            root.Attributes.RemoveNamedItem("Name");
            root.Attributes.Prepend(doc.CreateAttribute("Name")).Value = _name;
            _configuration = doc;
        }

        /// <summary>
        /// Called when the wrapper is (re)connected and still holds this graph.
        /// </summary>
        internal void ChangeState(string wrapperGraphId, GraphState state)
        {
            // Taken so a reconnect cannot interleave with Start, Stop or UpdateState changing the
            // same id and state.
            lock (_stateLock)
            {
                _wrapperGraphId = wrapperGraphId;
                _state = state;
            }
        }

        internal void SaveState(XmlNode xmlGraph)
        {
            // Saves the stored configuration, not an edit still open in the wrapper.
            XmlHelper.CopyNode(xmlGraph, _configuration.DocumentElement);
        }

        /// <summary>
        /// Polls a running graph; one that the wrapper no longer reports as running turns to Error.
        /// </summary>
        internal void UpdateState()
        {
            lock (_stateLock)
            {
                // Stopped, Configuration and Error graphs, and a running one without an id, return
                // without any request.
                if (_state != GraphState.Running || _wrapperGraphId == null)
                    return;
                string result;
                bool ok = _server.SendRequest(out result, WrapperGraphObject(), @"<Request Request=""GetState""/>");
                XmlNode xmlResult = GetResultNode(result);
                XmlAttribute stateAttr = xmlResult == null ? null : XmlHelper.GetAttributeByName(xmlResult, "State");
                // Error covers a failed send, an unparsable reply, a missing State and any value
                // other than Running, such as Stopped. The wrapper id is kept, so a later Stop
                // still stops and deletes that graph.
                if (!ok || stateAttr == null || stateAttr.Value != "Running")
                {
                    _state = GraphState.Error;
                    _log.Add(1, "Graph is not running in the wrapper.");
                }
            }
        }

        /// <summary>
        /// Loads the configuration as a running graph in the wrapper. A running graph, or one
        /// being configured (started once its configuration ends), is left as it is.
        /// </summary>
        internal bool Start()
        {
            lock (_stateLock)
            {
                if (_state == GraphState.Running || _state == GraphState.Configuration)
                    return true;
                // Removes a wrapper graph left behind, for example after Error, before its id is
                // overwritten by the new one.
                DeleteWrapperGraph();
                string result;
                string id = LoadWrapperGraph("LoadGraph", out result);
                if (id == null)
                {
                    _state = GraphState.Error;
                    _log.Add(result);
                    return false;
                }
                _wrapperGraphId = id;
                _state = GraphState.Running;
                _log.Add(0, "Graph was started.");
                return true;
            }
        }

        /// <summary>
        /// Stops and deletes the running graph in the wrapper; an Error state is kept.
        /// </summary>
        internal void Stop()
        {
            lock (_stateLock)
            {
                // A session's configuration graph is never stopped here; only EndConfiguration
                // removes it.
                if (_state == GraphState.Configuration || _wrapperGraphId == null)
                    return;
                string result;
                // The Stop reply is ignored, and the delete goes ahead even if stopping failed.
                _server.SendRequest(out result, WrapperGraphObject(), @"<Request Request=""Stop""/>");
                DeleteWrapperGraph();
                if (_state == GraphState.Running)
                {
                    _state = GraphState.Stopped;
                    _log.Add(0, "Graph was stopped.");
                }
            }
        }

        /// <summary>
        /// Ends the configuration: on save the wrapper's configuration is stored; in both cases the
        /// configuration graph is deleted. xmlResult (may be null) receives errors.
        /// </summary>
        internal bool EndConfiguration(bool save, XmlNode xmlResult)
        {
            bool res = true;
            lock (_stateLock)
            {
                if (_state != GraphState.Configuration)
                    return false;
                if (save)
                {
                    string result;
                    XmlNode xmlGraph = null;
                    if (_server.SendRequest(out result, WrapperGraphObject(), @"<Request Request=""GetConfiguration""/>"))
                        xmlGraph = XmlHelper.GetFirtsElementByName(GetResultNode(result).ChildNodes, "Graph");
                    if (xmlGraph != null)
                    {
                        // SetConfiguration stamps the Name again, so a name changed in the wrapper
                        // does not rename this graph.
                        SetConfiguration(xmlGraph);
                        _log.Add(0, "Graph configuration was saved.");
                    }
                    else
                    {
                        res = false;
                        if (xmlResult != null)
                            XmlHelper.AddErrorDescription(xmlResult, 2, "Couldn't get the graph configuration.");
                    }
                }
                // Runs after a save, a failed save and a discard alike. When fetching the
                // configuration failed, the edits are dropped with the wrapper graph and the graph
                // still returns to Stopped.
                DeleteWrapperGraph();
                _ownerSessionId = Guid.Empty;
                _state = GraphState.Stopped;
            }
            // Only a successful save marks the scheduler modified; ProcessRequest calls this while
            // holding ModificationLock.
            if (save && res)
                _scheduler.SetModified();
            return res;
        }

        private bool BeginConfiguration(Guid sessionId, XmlNode xmlResult)
        {
            lock (_stateLock)
            {
                if (_state == GraphState.Running || _state == GraphState.Configuration)
                {
                    XmlHelper.AddErrorDescription(xmlResult, 2, "Graph is running or being configured.");
                    return false;
                }
                // Same clean-up as in Start, so a wrapper graph left from an Error is deleted
                // first.
                DeleteWrapperGraph();
                string result;
                string id = LoadWrapperGraph("CreateGraph", out result);
                if (id == null)
                {
                    int code;
                    string details;
                    XmlHelper.GetErrorDescription(result, out code, out details);
                    // When GetErrorDescription yields code 0, code 2 is reported instead, so a
                    // failed begin never reaches the client with code 0.
                    XmlHelper.AddErrorDescription(xmlResult, code == 0 ? 2 : code, details);
                    _log.Add(result);
                    return false;
                }
                _wrapperGraphId = id;
                _ownerSessionId = sessionId;
                _state = GraphState.Configuration;
                return true;
            }
        }

        /// <summary>
        /// CreateGraph makes a configuration graph owned by the scheduler's wrapper session,
        /// LoadGraph a running one; either returns the wrapper's graph id, or null.
        /// </summary>
        private string LoadWrapperGraph(string request, out string result)
        {
            XmlDocument xmlReq = new XmlDocument();
            XmlNode xmlRequest = xmlReq.AppendChild(xmlReq.CreateElement("Request"));
            XmlHelper.AppendAttribute(xmlRequest, "Request", request);
            // The whole stored configuration, Name included, goes into the request as its Graph
            // child.
            XmlHelper.CopyNode(xmlRequest.AppendChild(xmlReq.CreateElement("Graph")), _configuration.DocumentElement);
            if (!_server.SendRequest(out result, _server.GraphMgrString, XmlHelper.WriteToString(xmlReq)))
                return null;
            XmlNode xmlGraph = XmlHelper.GetFirtsElementByName(GetResultNode(result).ChildNodes, "Graph");
            XmlAttribute idAttr = xmlGraph == null ? null : XmlHelper.GetAttributeByName(xmlGraph, "Id");
            // Null when the send fails, the Result has no Graph, or that Graph has no Id; the
            // caller then logs result.
            return idAttr == null ? null : idAttr.Value;
        }

        private void DeleteWrapperGraph()
        {
            if (_wrapperGraphId == null)
                return;
            string result;
            // The reply is ignored and the id is cleared either way, so a failed delete is not
            // retried from here.
            _server.SendRequest(out result, _server.GraphMgrString, @"<Request Request=""DeleteGraph""><Graph Id=""" + _wrapperGraphId + @"""/></Request>");
            _wrapperGraphId = null;
        }

        private string WrapperGraphObject()
        {
            // Addresses the wrapper graph by its id; used for GetState, Stop, GetConfiguration and
            // forwarded Graph requests.
            return @"<Graph Id=""" + _wrapperGraphId + @"""/>";
        }

        private static XmlNode GetResultNode(string result)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // No resolver, so DTDs or external references in the reply are not fetched.
                doc.XmlResolver = null;
                doc.LoadXml(result);
                // Any parse failure is swallowed and gives null, which callers treat as a failed
                // request.
                return XmlHelper.GetFirtsElementByName(doc.ChildNodes, "Result");
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Graph requests (obj is &lt;Graph Graph="name"/&gt;): BeginConfigure, EndConfigure
        /// (Save="1" keeps the changes), GetConfiguration, SetConfiguration, GetState, GetLog
        /// (entries after an optional Time), GetLastLogTime. While the calling session configures
        /// the graph, its other Graph requests and every request on a component of the graph
        /// (InputDevice, Program, OutputDevice, ...) go to the wrapper's configuration graph.
        /// </summary>
        internal bool ProcessRequest(Guid sessionId, XmlNode xmlObj, string request, out string result)
        {
            result = "";
            XmlDocument xmlRequest = new XmlDocument();
            xmlRequest.XmlResolver = null;
            xmlRequest.LoadXml(request);
            XmlNode xmlReq = XmlHelper.GetFirtsElementByName(xmlRequest.ChildNodes, "Request");
            XmlAttribute reqAttr = xmlReq == null ? null : XmlHelper.GetAttributeByName(xmlReq, "Request");
            if (reqAttr == null)
                return false;
            string req = reqAttr.Value;
            // Computed once without _stateLock, so routing uses the state as it was read at this
            // point.
            bool owner = _state == GraphState.Configuration && _ownerSessionId == sessionId;

            XmlDocument xmlRes = new XmlDocument();
            XmlNode xmlResult = xmlRes.AppendChild(xmlRes.CreateElement("Result"));
            bool res = false;
            // Routing examples: a Program object from a non-owner gets the error below; from the
            // owner it is forwarded unchanged. A Graph object with Start from the owner is
            // forwarded, while GetState from the owner is answered here. An unknown request from a
            // non-owner falls to the last else.
            if (xmlObj.Name != "Graph" || (owner && Array.IndexOf(OwnRequests, req) < 0))
            {
                if (!owner)
                {
                    XmlHelper.AddErrorDescription(xmlResult, 2, "Graph is not being configured by this session.");
                }
                else
                {
                    // Returns the wrapper's bool and reply directly. For a Graph object, the
                    // client's name-based object is replaced by the wrapper's id-based one.
                    return _server.SendRequest(out result, xmlObj.Name == "Graph" ? WrapperGraphObject() : xmlObj.OuterXml, request);
                }
            }
            else if (req == "BeginConfigure")
            {
                // ModificationLock is taken before _stateLock, which BeginConfiguration takes
                // inside; EndConfigure and the Task code keep the same order.
                lock (_scheduler.ModificationLock)
                    res = BeginConfiguration(sessionId, xmlResult);
            }
            else if (req == "EndConfigure")
            {
                XmlAttribute saveAttr = XmlHelper.GetAttributeByName(xmlReq, "Save");
                // Ownership also implies the Configuration state, so an EndConfigure on a graph
                // that is not being configured gets the same error.
                if (owner)
                {
                    lock (_scheduler.ModificationLock)
                        res = EndConfiguration(saveAttr != null && saveAttr.Value == "1", xmlResult);
                }
                else
                {
                    XmlHelper.AddErrorDescription(xmlResult, 2, "Graph is not being configured by this session.");
                }
            }
            else if (req == "GetConfiguration")
            {
                // A non-owner reading during configuration gets the stored configuration, not the
                // open edit.
                lock (_scheduler.ModificationLock)
                    XmlHelper.CopyNode(xmlResult.AppendChild(xmlRes.CreateElement("Graph")), _configuration.DocumentElement);
                res = true;
            }
            else if (req == "SetConfiguration")
            {
                XmlNode xmlGraph = XmlHelper.GetFirtsElementByName(xmlReq.ChildNodes, "Graph");
                lock (_scheduler.ModificationLock)
                {
                    // While the graph is running, a new configuration replaces the stored one, but
                    // the wrapper graph keeps the copy it received at Start until the graph is
                    // next started.
                    if (xmlGraph == null || _state == GraphState.Configuration)
                    {
                        XmlHelper.AddErrorDescription(xmlResult, 2, "Graph is being configured or the configuration is missing.");
                    }
                    else
                    {
                        SetConfiguration(xmlGraph);
                        _scheduler.SetModified();
                        res = true;
                    }
                }
            }
            else if (req == "GetState")
            {
                XmlHelper.AppendAttribute(xmlResult, "State", _state.ToString());
                // Read into a local once so a concurrent reassignment cannot leave it null between
                // the check and the use.
                Task task = _task;
                if (task != null)
                    XmlHelper.AppendAttribute(xmlResult, "Task", task.Name);
                res = true;
            }
            else if (req == "GetLog")
            {
                XmlAttribute timeAttr = XmlHelper.GetAttributeByName(xmlReq, "Time");
                if (timeAttr != null)
                    _log.Save(xmlResult, DateTime.FromBinary(Convert.ToInt64(timeAttr.Value, CultureInfo.InvariantCulture)));
                else
                    _log.Save(xmlResult);
                res = true;
            }
            else if (req == "GetLastLogTime")
            {
                res = _log.GetLastLogTime(xmlResult);
            }
            else
            {
                XmlHelper.AddErrorDescription(xmlResult, 2, "Request type is invalid, or the graph is not being configured by this session.");
            }
            // Failed branches still serialize their error descriptions into result, while
            // returning false.
            using (StringWriter sw = new StringWriter(CultureInfo.InvariantCulture))
            {
                xmlRes.Save(sw);
                result = sw.ToString();
            }
            return res;
        }
    }
}
