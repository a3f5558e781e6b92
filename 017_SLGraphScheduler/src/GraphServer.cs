/*
 * Represents one remote graph-wrapper host for the scheduler. It keeps a client connection and
 * session to that host, plus a local list of Graph objects that belong to it. The constructor
 * starts a background thread that opens the session, using a named pipe when the address resolves
 * locally and TCP otherwise, and reconciles the host's graph list with the local one. That thread
 * then keeps the session alive and refreshes each graph's state on a timer until Stop is called.
 * ProcessRequest routes incoming XML requests either to a named graph or to server-level handlers,
 * some answered from the local list and some forwarded over the session through SendRequest. The
 * graph list is shared with the scheduler and guarded by its ModificationLock, and failed calls
 * made here drop the client so the thread reopens it.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.ServiceModel;
using System.Threading;
using System.Net;
using SLStreamCapture;

namespace SLGraphScheduler
{
    class GraphServer
    {
        /// <summary>
        /// Passed unchanged both when the session is opened and on every keep-alive call in
        /// CheckingLoop.
        /// </summary>
        const int SecondsToDeath = 100;
        /// <summary>
        /// Minutes used as the binding SendTimeout; the constructor overwrites the field from its
        /// string argument.
        /// </summary>
        const int DefaultOperationTimeout = 5; //in minutes
        int _operationTimeout = DefaultOperationTimeout;

        string _name;
        string _address;
        List<Graph> _graphList;
        string _sessionId;
        /// <summary>
        /// Current client, or null when there is no open session. Every path that gives it up
        /// copies it to a local, nulls the field and then closes the copy, and CheckingLoop treats
        /// null as a signal to reopen.
        /// </summary>
        SLGraphWrapperClient _graphWrapper;
        SLGraphScheduler _scheduler;
        Thread _checkingThread;
        /// <summary>
        /// Cleared by Stop to end CheckingLoop; volatile because the checking thread reads it.
        /// </summary>
        volatile bool _bCheck;
        /// <summary>
        /// Set by the checking thread after its first open attempt, whether or not the session
        /// opened.
        /// </summary>
        volatile bool _isReady;
        /// <summary>
        /// Signalled by Stop so the loop's timed wait returns at once instead of sleeping out its
        /// 10 or 30 seconds.
        /// </summary>
        AutoResetEvent _stopCheckEvent;
        /// <summary>
        /// Serialized empty GraphManager element, used as the target object argument when requests
        /// go to the remote graph manager.
        /// </summary>
        String _graphMgrString;

        public GraphServer(String name, String address, string sessionId, String operationTimeout, SLGraphScheduler scheduler)
        {
            // TryParse writes 0 into the field when parsing fails, so the default is restored
            // explicitly. For example, "abc" gives 5 minutes and "10" gives 10; an explicit "0" or
            // a negative value passes through unchanged.
            if (!Int32.TryParse(operationTimeout, out _operationTimeout))
                _operationTimeout = DefaultOperationTimeout;
            _name = name;
            _address = address;
            _sessionId = sessionId;
            _scheduler = scheduler;
            _graphList = new List<Graph>();

            _bCheck = true;

            XmlDocument xmlDoc = new XmlDocument();

            xmlDoc.AppendChild(xmlDoc.CreateElement("GraphManager"));
            // Built before the thread starts because OpenSession, running on that thread, uses it
            // for the ListGraphs request.
            _graphMgrString = XmlHelper.WriteToString(xmlDoc);

            _stopCheckEvent = new AutoResetEvent(false);
            // The thread starts at the end of construction and receives this instance as its
            // argument.
            _checkingThread = new Thread(new ParameterizedThreadStart(CheckingThreadFunc));
            _checkingThread.Start(this);
        }

        ~GraphServer()
        {
            // Closes any client still held when the object is finalized; CloseSession tolerates
            // null and swallows Close errors.
            CloseSession(_graphWrapper);
        }

        public String Name { get { return _name; } }
        public bool IsReady { get { return _isReady; } }
        public String GraphMgrString { get { return _graphMgrString; } }

        /// <summary>
        /// Only asks the loop to end and doesn't wait for it; the thread itself closes the client
        /// after leaving the loop.
        /// </summary>
        public void Stop()
        {
            _bCheck = false;
            _stopCheckEvent.Set();
        }

        /// <summary>
        /// Thread entry point; any exception from the loop is swallowed, which ends the thread
        /// silently.
        /// </summary>
        static void CheckingThreadFunc(object obj)
        {
            try
            {
                GraphServer graphServer = obj as GraphServer;
                if (graphServer != null)
                    graphServer.CheckingLoop();
            }
            catch
            {
                //no exception propagate
            }
        }

        void CheckingLoop()
        {
            // Starts as closed so the first pass opens the session.
            bool bSessionClosed = true;
            while (_bCheck)
            {
                // The normal keep-alive period is 10 s; a pass that just tried to open the session
                // waits 30 s instead.
                int sleepTimeout = 10000;
                // The null check matters because SendRequest can drop the client while
                // bSessionClosed is still false, including during OpenSession's ListGraphs call;
                // the next pass then reopens it.
                if (bSessionClosed || _graphWrapper == null)
                {
                    bSessionClosed = !OpenSession();
                    sleepTimeout = 30000;
                }
                // Set even after a failed open, so IsReady means the first attempt has finished,
                // not that a session exists.
                _isReady = true;
                if (!bSessionClosed)
                {
                    try
                    {
                        // Refreshes the session on the host first, then each graph's state. The
                        // graph loop holds ModificationLock so the list can't change mid-iteration
                        // through the locked handlers below.
                        _graphWrapper.UpdateSessionState(this._sessionId, SecondsToDeath);

                        lock (_scheduler.ModificationLock)
                            foreach (Graph graph in _graphList)
                                graph.UpdateState();

                    }
                    catch
                    {
                        // An exception from either call drops the client and marks the session
                        // closed, so the next pass reopens it after 10 s or a Stop signal.
                        SLGraphWrapperClient graphWrapper = _graphWrapper;
                        _graphWrapper = null;
                        CloseSession(graphWrapper);
                        bSessionClosed = true;
                    }
                }
                // Returns early when Stop sets the event; the loop condition then sees _bCheck as
                // false.
                _stopCheckEvent.WaitOne(sleepTimeout, false);
            }
            // On exit the client is detached before it is closed, the same order used elsewhere,
            // so other code sees null rather than a closing client.
            SLGraphWrapperClient graphWrapper2 = _graphWrapper;
            _graphWrapper = null;
            CloseSession(graphWrapper2);
        }

        public static bool IsLocalIpAddress(string host)
        {
            try
            {
                // get host IP addresses
                IPAddress[] hostIPs = Dns.GetHostAddresses(host);
                // get local IP addresses
                IPAddress[] localIPs = Dns.GetHostAddresses(Dns.GetHostName());

                // iterate through the host addresses
                foreach (IPAddress hostIP in hostIPs)
                {
                    // is the address is loopback address?
                    if (IPAddress.IsLoopback(hostIP))
                        return true;
                    // iterate through local ip addresses
                    foreach (IPAddress localIP in localIPs)
                    {
                        // is hostIP one of the local ip
                        // addresses?
                        if (hostIP.Equals(localIP))
                            return true;
                    }
                }
            }
            catch { }
            return false;
        }


        /// <summary>
        /// Replaces the current client with a new one and opens a session on it, returning true on
        /// success.
        /// </summary>
        bool OpenSession()
        {
            // Any earlier client is detached and closed first, so each attempt starts from no
            // client.
            SLGraphWrapperClient graphWrapper = _graphWrapper;
            _graphWrapper = null;
            CloseSession(graphWrapper);
            graphWrapper = null;

            try
            {
                // Becomes true only after the named-pipe client opens. While it stays false, the
                // TCP client below is built instead, which also covers non-local addresses.
                bool namedPipeFailed = false;
                try
                {
                    if (IsLocalIpAddress(_address))
                    {
                        NetNamedPipeBinding binding = new NetNamedPipeBinding();
                        // Both transports get the same 1000000 message and string limits and the
                        // same operation timeout.
                        binding.MaxBufferSize = 1000000;
                        binding.MaxReceivedMessageSize = 1000000;
                        binding.ReaderQuotas.MaxStringContentLength = 1000000;
                        binding.Security.Mode = NetNamedPipeSecurityMode.None;
                        binding.SendTimeout = TimeSpan.FromMinutes(_operationTimeout);

                        EndpointAddress serverAddress = new EndpointAddress("net.pipe://" + _address + "/SLGraphWrapper");
                        graphWrapper = new SLGraphWrapperClient(binding, serverAddress);
                        // Opened here, so that a pipe that fails (always under Mono) falls back to net.tcp below.
                        graphWrapper.Open();
                        namedPipeFailed = true;
                    }
                }
                catch { CloseSession(graphWrapper); }

                if (!namedPipeFailed)
                {

                    NetTcpBinding binding = new NetTcpBinding();

                    binding.MaxBufferSize = 1000000;
                    binding.MaxReceivedMessageSize = 1000000;
                    binding.ReaderQuotas.MaxStringContentLength = 1000000;
                    binding.Security.Mode = SecurityMode.None;
                    binding.SendTimeout = TimeSpan.FromMinutes(_operationTimeout);

                    // The TCP path uses fixed port 8731 with the same service path as the pipe.
                    EndpointAddress serverAddress = new EndpointAddress("net.tcp://" + _address + ":8731/SLGraphWrapper");

                    graphWrapper = new SLGraphWrapperClient(binding, serverAddress);
                }
                // The host's OpenSession decides success; a false result or any exception falls
                // through to closing this client and returning false.
                if (graphWrapper.OpenSession(_sessionId, SecondsToDeath))
                {
                    // Stored before SendRequest is called, because SendRequest uses the field.
                    _graphWrapper = graphWrapper;
                    String result = "";
                    // Reconciles the host's existing graphs with the local list.
                    if (SendRequest(out result, GraphMgrString, @"<Request Request=""ListGraphs""/>"))
                    {
                        try
                        {
                            XmlDocument docResult = new XmlDocument();
                            docResult.LoadXml(result);

                            foreach (XmlNode node1 in docResult.ChildNodes)
                            {
                                if (node1.NodeType == XmlNodeType.Element && String.Compare(node1.Name, "Result", true) == 0)
                                {
                                    foreach (XmlNode node2 in node1.ChildNodes)
                                    {
                                        if (node2.NodeType == XmlNodeType.Element && String.Compare(node2.Name, "Graph", true) == 0)
                                        {
                                            XmlAttribute graphName = XmlHelper.GetAttributeByName(node2, "Name");
                                            XmlAttribute graphId = XmlHelper.GetAttributeByName(node2, "Id");
                                            XmlAttribute graphState = XmlHelper.GetAttributeByName(node2, "State");

                                            // Graph entries missing any of Name, Id or State are
                                            // skipped.
                                            if ((graphName != null) && (graphId != null) && (graphState != null))
                                            {
                                                // State text is compared case-insensitively, and
                                                // anything other than Running or Configuration
                                                // counts as Stopped.
                                                GraphState state = GraphState.Stopped;
                                                if (String.Compare(graphState.Value, "Running", true) == 0)
                                                    state = GraphState.Running;
                                                else if (String.Compare(graphState.Value, "Configuration", true) == 0)
                                                    state = GraphState.Configuration;

                                                Graph graph = FindGraphByName(graphName.Value);
                                                // A host graph is deleted on the host when no local
                                                // graph has its name, or when the host has it in
                                                // Configuration but the local one isn't. Otherwise
                                                // the local graph takes the host's id and state.
                                                // Example: local Stopped with host Configuration
                                                // sends DeleteGraph for that id.
                                                if ((graph == null) || ((graph.State != GraphState.Configuration) && (state == GraphState.Configuration)))
                                                {
                                                    SendRequest(out result, GraphMgrString, @"<Request Request=""DeleteGraph""><Graph Id=""" + graphId.Value + @"""/></Request>");
                                                }
                                                else
                                                    graph.ChangeState(graphId.Value, state);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch { }
                    }

                    // Returns true once the session opened, even if listing or parsing failed; a
                    // client dropped by SendRequest is picked up by CheckingLoop's null check.
                    return true;
                }
            }
            catch (Exception) { }
            // graphWrapper may be null here if constructing it threw; CloseSession ignores null.
            CloseSession(graphWrapper);
            return false;
        }

        /// <summary>
        /// Static so it can close a client already detached from the field; exceptions from Close
        /// are swallowed.
        /// </summary>
        static void CloseSession(SLGraphWrapperClient graphWrapper)
        {
            try
            {

                if (graphWrapper != null)
                    graphWrapper.Close();
            }
            catch { }

        }

        /// <summary>
        /// Sends request addressed to obj over the current session and returns the host's answer.
        /// With no client, or on any exception, result stays empty, the client is detached and
        /// closed, and false is returned. The checking thread then reopens the session on its next
        /// pass.
        /// </summary>
        public bool SendRequest(out String result, String obj, String request)
        {
            result = "";
            try
            {
                if (this._graphWrapper != null)
                    return _graphWrapper.ProcessRequest(out result, _sessionId, obj, request);
            }
            catch { }

            SLGraphWrapperClient graphWrapper = _graphWrapper;
            _graphWrapper = null;
            CloseSession(graphWrapper);

            return false;
        }

        /// <summary>
        /// Routes an incoming request. A Graph attribute on xmlObj sends it to that graph;
        /// otherwise xmlObj must be a Server element and the request is handled here.
        /// </summary>
        public bool ProcessRequest(Guid sessionId, XmlNode xmlObj, String request, out String result)
        {
            result = "";
            XmlAttribute graphName = XmlHelper.GetAttributeByName(xmlObj, "Graph");
            if (graphName != null)
            {
                Graph graph = FindGraphByName(graphName.Value);
                // An unknown graph name returns false with an empty result.
                if (graph == null)
                    return false;
                // The Server attribute is removed from the caller's node before the node is passed
                // on.
                xmlObj.Attributes.Remove(XmlHelper.GetAttributeByName(xmlObj, "Server"));
                return graph.ProcessRequest(sessionId, xmlObj, request, out result);
            }
            else
            {
                // Handlers append their output under this Result root.
                XmlDocument xmlRes = new XmlDocument();
                XmlNode xmlResult = xmlRes.AppendChild(xmlRes.CreateElement("Result"));
                if (String.Compare(xmlObj.Name, "Server", true) == 0)
                {

                    XmlDocument xmlRequest = new XmlDocument();

                    // A malformed request makes LoadXml throw out of this method.
                    xmlRequest.LoadXml(request);

                    foreach (XmlNode node in xmlRequest.ChildNodes)
                    {
                        // Acts on the root element only if it is named Request (case-insensitive);
                        // anything else ends in false.
                        if (node.NodeType == XmlNodeType.Element && String.Compare(node.Name, "Request", true) == 0)
                        {
                            XmlAttribute requestAttr = XmlHelper.GetAttributeByName(node, "Request");
                            // A missing Request attribute, or an unrecognized request name,
                            // returns false without setting result.
                            if (requestAttr == null)
                                return false;
                            bool res = false;
                            // Graph-list requests are answered locally. Manager-level queries are
                            // forwarded to the host, addressed to the graph, licence or device
                            // manager by the obj string.
                            if (String.Compare(requestAttr.Value, "ListGraphs", true) == 0)
                                res = ListGraphs(xmlResult);
                            else if (String.Compare(requestAttr.Value, "CreateGraph", true) == 0)
                                res = CreateGraph(node, xmlResult);
                            else if (String.Compare(requestAttr.Value, "DeleteGraph", true) == 0)
                                res = DeleteGraph(node, xmlResult);
                            else if (String.Compare(requestAttr.Value, "LoadGraph", true) == 0)
                                res = LoadGraph(node, xmlResult);
                            else if ((String.Compare(requestAttr.Value, "ListOthersGraphs", true) == 0) ||
                                (String.Compare(requestAttr.Value, "DeleteOtherGraph", true) == 0) ||
                                (String.Compare(requestAttr.Value, "ListEncoders", true) == 0) ||
                                (String.Compare(requestAttr.Value, "GetEncoderConfig", true) == 0) ||
                                (String.Compare(requestAttr.Value, "GetEncoderPresetConfig", true) == 0) ||
                                (String.Compare(requestAttr.Value, "ListTitleEngines", true) == 0) ||
                                (String.Compare(requestAttr.Value, "ListSplicers", true) == 0))
                                res = ForwardRequest(GraphMgrString, request, xmlResult);
                            else if (String.Compare(requestAttr.Value, "ListLicences", true) == 0)
                                res = ForwardRequest("<LicenceManager/>", request, xmlResult);
                            else if ((String.Compare(requestAttr.Value, "ListInputDevices", true) == 0) ||
                                (String.Compare(requestAttr.Value, "ListOutputDevices", true) == 0))
                                res = ForwardRequest("<DeviceManager/>", request, xmlResult);
                            else
                                return false;

                            // Serializes with the invariant culture. result is filled even when
                            // res is false, so error descriptions added by the handlers reach the
                            // caller.
                            using (System.IO.StringWriter stringWriter = new System.IO.StringWriter(System.Globalization.CultureInfo.InvariantCulture))
                            {
                                xmlRes.Save(stringWriter);
                                result = stringWriter.ToString();
                            }
                            return res;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Forwards a request and copies the first top-level Result element of the reply, matched
        /// case-sensitively here, into xmlResult via XmlHelper.CopyNode. A reply that doesn't parse
        /// as XML makes the return false even if the send succeeded. A reply without a Result
        /// element leaves xmlResult unchanged.
        /// </summary>
        bool ForwardRequest(String obj, String request, XmlNode xmlResult)
        {
            String res = "";
            bool ret = SendRequest(out res, obj, request);
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(res);
                foreach (XmlNode node in xmlDoc.ChildNodes)
                {
                    if (node.NodeType == XmlNodeType.Element && node.Name == "Result")
                    {
                        XmlHelper.CopyNode(xmlResult, node);
                        break;
                    }
                }
            }
            catch
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Removes a graph named by its Name attribute, under ModificationLock. Returns false if
        /// the name is missing or unknown, or if the graph's task is in the scheduler's schedule.
        /// </summary>
        bool DeleteGraph(XmlNode xmlRequest, XmlNode xmlResult)
        {
            lock (_scheduler.ModificationLock)
            {
                XmlAttribute graphNameAttr = XmlHelper.GetAttributeByName(xmlRequest, "Name");

                if (graphNameAttr == null)
                    return false;

                Graph graph = FindGraphByName(graphNameAttr.Value);
                if (graph == null)
                    return false;

                if (_scheduler.Schedule.ContainsTask(graph.Task))
                    return false;

                // A graph still in Configuration is ended first, with false passed to
                // EndConfiguration.
                if (graph.State == GraphState.Configuration)
                {
                    graph.EndConfiguration(false, xmlResult);
                }

                _graphList.Remove(graph);

                // Unlinks the graph from the dependencies of every other graph in its task, and
                // from the task itself.
                if (graph.Task != null)
                {
                    foreach (Graph graph2 in graph.Task.GraphList)
                        graph2.GraphDependencies.Remove(graph);

                    graph.Task.GraphList.Remove(graph);
                }
                // Marks the scheduler's data as changed after the list edit.
                _scheduler.SetModified();
            }
            return true;
        }

        /// <summary>
        /// Adds an empty graph with the requested name, under ModificationLock, and writes a Graph
        /// element with that name to the result.
        /// </summary>
        bool CreateGraph(XmlNode xmlRequest, XmlNode xmlResult)
        {
            lock (_scheduler.ModificationLock)
            {

                XmlAttribute graphNameAttr = XmlHelper.GetAttributeByName(xmlRequest, "Name");
                // A missing Name attribute yields the same error 18 as a duplicate. Names compare
                // case-insensitively, so "Cam1" clashes with "cam1".
                if ((graphNameAttr == null) || (FindGraphByName(graphNameAttr.Value) != null))
                {
                    XmlHelper.AddErrorDescription(xmlResult, 18, "Graph with such name already exists.");
                    return false;
                }
                Graph graph = new Graph(graphNameAttr.Value, this, _scheduler);
                _graphList.Add(graph);

                XmlNode resGraph = xmlResult.AppendChild(xmlResult.OwnerDocument.CreateElement("Graph"));
                XmlHelper.AppendAttribute(resGraph, "Name", graph.Name);
                _scheduler.SetModified();
            }
            return true;
        }

        /// <summary>
        /// Works like CreateGraph, but the graph is built from the first Graph child element of the
        /// request, which also supplies the name.
        /// </summary>
        bool LoadGraph(XmlNode xmlRequest, XmlNode xmlResult)
        {
            lock (_scheduler.ModificationLock)
            {
                XmlNode xmlGraph = XmlHelper.GetFirtsElementByName(xmlRequest.ChildNodes, "Graph");
                if (xmlGraph == null)
                    return false;

                XmlAttribute graphNameAttr = XmlHelper.GetAttributeByName(xmlGraph, "Name");
                if ((graphNameAttr == null) || (FindGraphByName(graphNameAttr.Value) != null))
                {
                    XmlHelper.AddErrorDescription(xmlResult, 18, "Graph with such name already exists.");
                    return false;
                }

                Graph graph = new Graph(graphNameAttr.Value, xmlGraph, this, _scheduler);
                _graphList.Add(graph);

                // The variable is reused here for the reply element.
                xmlGraph = xmlResult.AppendChild(xmlResult.OwnerDocument.CreateElement("Graph"));
                XmlHelper.AppendAttribute(xmlGraph, "Name", graph.Name);
                _scheduler.SetModified();
            }
            return true;
        }

        /// <summary>
        /// Writes one Graph element with Name and State for each local graph, under
        /// ModificationLock, and always returns true.
        /// </summary>
        bool ListGraphs(XmlNode xmlResult)
        {
            lock (_scheduler.ModificationLock)
            {
                foreach (Graph graph in _graphList)
                {
                    XmlNode xmlGraph = xmlResult.AppendChild(xmlResult.OwnerDocument.CreateElement("Graph"));
                    XmlHelper.AppendAttribute(xmlGraph, "Name", graph.Name);
                    // A state outside these four cases gets no State attribute.
                    switch (graph.State)
                    {
                        case GraphState.Configuration:
                            XmlHelper.AppendAttribute(xmlGraph, "State", "Configuration");
                            break;
                        case GraphState.Running:
                            XmlHelper.AppendAttribute(xmlGraph, "State", "Running");
                            break;
                        case GraphState.Stopped:
                            XmlHelper.AppendAttribute(xmlGraph, "State", "Stopped");
                            break;
                        case GraphState.Error:
                            XmlHelper.AppendAttribute(xmlGraph, "State", "Error");
                            break;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Case-insensitive linear search that returns the first match or null. It takes no lock;
        /// the handlers above call it while holding ModificationLock.
        /// </summary>
        public Graph FindGraphByName(String name)
        {
            foreach (Graph graph in _graphList)
                if (String.Compare(graph.Name, name, true) == 0)
                    return graph;
            return null;
        }

        /// <summary>
        /// Ends configuration, with no result node, on each graph that the closed session had in
        /// Configuration.
        /// </summary>
        internal void OnSessionClosed(Session session)
        {
            foreach (Graph graph in _graphList)
            {
                if ((graph.State == GraphState.Configuration) && (graph.OwnerSessionId == session.Id))
                {
                    graph.EndConfiguration(false, null);
                }
            }
        }

        /// <summary>
        /// Writes this server's name and, for each graph, a full state child produced by that
        /// Graph; LoadState reads the same Graph children back.
        /// </summary>
        internal void SaveState(XmlNode xmlNode)
        {
            XmlHelper.AppendAttribute(xmlNode, "Name", _name);
            foreach (Graph graph in _graphList)
            {
                graph.SaveState(xmlNode.AppendChild(xmlNode.OwnerDocument.CreateElement("Graph")));
            }
        }

        /// <summary>
        /// Rebuilds the list from Graph children that have a Name attribute; the old list is
        /// cleared first and other nodes are skipped.
        /// </summary>
        internal void LoadState(XmlNode xmlServer)
        {
            _graphList.Clear();
            foreach (XmlNode xmlGraph in xmlServer.ChildNodes)
            {
                if ((xmlGraph.NodeType == XmlNodeType.Element) && (xmlGraph.Name == "Graph"))
                {
                    XmlAttribute nameAttr = XmlHelper.GetAttributeByName(xmlGraph, "Name");
                    if (nameAttr != null)
                    {
                        Graph graph = new Graph(nameAttr.Value, xmlGraph, this, _scheduler);
                        _graphList.Add(graph);
                    }

                }
            }
        }

        /// <summary>
        /// Writes the name, the address and a summary of each graph (name and state only), in the
        /// same per-graph format ListGraphs returns.
        /// </summary>
        internal void Save(XmlNode xmlServer)
        {
            XmlHelper.AppendAttribute(xmlServer, "Name", _name);
            XmlHelper.AppendAttribute(xmlServer, "Address", _address);
            foreach (Graph graph in _graphList)
            {
                XmlNode xmlGraph = xmlServer.AppendChild(xmlServer.OwnerDocument.CreateElement("Graph"));
                XmlHelper.AppendAttribute(xmlGraph, "Name", graph.Name);
                switch (graph.State)
                {
                    case GraphState.Configuration:
                        XmlHelper.AppendAttribute(xmlGraph, "State", "Configuration");
                        break;
                    case GraphState.Running:
                        XmlHelper.AppendAttribute(xmlGraph, "State", "Running");
                        break;
                    case GraphState.Stopped:
                        XmlHelper.AppendAttribute(xmlGraph, "State", "Stopped");
                        break;
                    case GraphState.Error:
                        XmlHelper.AppendAttribute(xmlGraph, "State", "Error");
                        break;
                }
            }
        }
    }
}
