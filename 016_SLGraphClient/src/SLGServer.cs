/*
 * Client side of one graph server. The server is reached only through the scheduler's session:
 * each request is wrapped in an object string naming this server and sent by
 * SLGScheduler.ProcessRequest, and failures go into this object's own error info. The server keeps
 * caches of graphs, device types, encoder types and the splicer configuration. Graphs are
 * refreshed by name, keeping existing objects; the other caches are filled on first use and
 * replaced by their Update methods. SLGScheduler creates the objects while listing servers and
 * feeds them their graphs from that reply.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using SLStreamCapture;

namespace SLGraphClient
{
    /// <summary>
    /// A graph server known to the scheduler: its graphs and what its wrapper offers (device types,
    /// encoder types, splicers).
    /// </summary>
    [System.Runtime.InteropServices.Guid("78CD0268-566C-4DE9-BA25-1A100AED11B0")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ProgId("SLGraphClient.SLGServer")]
    public class SLGServer : ISLGSupportErrorInfo
    {
        SLGScheduler _scheduler;
        string _name;
        string _address;
        /// <summary>
        /// Built once from the name; every Send uses this same object string.
        /// </summary>
        string _xmlObjString;
        List<SLGGraph> _graphs = new List<SLGGraph>();
        /// <summary>
        /// Each of these four caches is null until its first successful read. Null means "not read
        /// yet" and is distinct from an empty list.
        /// </summary>
        List<SLGDeviceType> _inputDeviceTypes;
        List<SLGDeviceType> _outputDeviceTypes;
        List<SLGEncoderType> _encoderTypes;
        string _splicerConfiguration;
        ErrorInfo _errorInfo = new ErrorInfo();

        internal SLGServer(SLGScheduler scheduler, string name, string address)
        {
            _scheduler = scheduler;
            _name = name;
            _address = address;
            _xmlObjString = XmlRequest.Build(XmlTags.Server, XmlTags.Server, name);
        }

        public string Name
        {
            get { return _name; }
        }

        public string Address
        {
            get { return _address; }
        }

        internal SLGScheduler Scheduler
        {
            get { return _scheduler; }
        }

        public override string ToString()
        {
            return _name;
        }

        /// <summary>
        /// Sends a Server request; the Result element, or null when refused.
        /// </summary>
        private XmlNode Send(XmlDocument request)
        {
            // Clears the error info on each send, so GetLastErrorInfo reports on the last request
            // this server sent.
            _errorInfo.Clear();
            string result;
            if (!_scheduler.ProcessRequest(_xmlObjString, XmlHelper.WriteToString(request), out result, _errorInfo))
                return null;
            return XmlRequest.GetResult(result);
        }

        #region graphs

        /// <summary>
        /// Refreshes the graph list (ListGraphs). Graphs still listed keep their objects and get
        /// the new state.
        /// </summary>
        public int UpdateGraphs()
        {
            XmlNode xmlResult = Send(XmlRequest.CreateRequest(XmlTags.ListGraphs));
            if (xmlResult == null)
                return SLGErrorCodes.E_FAIL;
            UpdateGraphs(xmlResult);
            return SLGErrorCodes.S_OK;
        }

        // reads <Graph Name State/> children (ListGraphs, or a server of ListServers)
        internal void UpdateGraphs(XmlNode xmlGraphs)
        {
            // The reply is collected into new lists before _graphs is replaced. Graphs missing
            // from it are dropped, and kept ones only get the new state.
            List<SLGGraph> graphs = new List<SLGGraph>();
            List<SLGGraph> newGraphs = new List<SLGGraph>();
            foreach (XmlNode xmlGraph in xmlGraphs.ChildNodes)
            {
                if (!XmlRequest.IsElement(xmlGraph, XmlTags.Graph))
                    continue;
                string name = XmlRequest.GetString(xmlGraph, XmlTags.Name);
                SLGGraph graph = FindGraph(name);
                if (graph == null)
                {
                    graph = new SLGGraph(this, name);
                    newGraphs.Add(graph);
                }
                graph.State = SLGGraph.ParseState(XmlRequest.GetString(xmlGraph, XmlTags.State));
                graphs.Add(graph);
            }
            _graphs.Clear();
            _graphs.AddRange(graphs);
            // a graph seen for the first time learns its task
            foreach (SLGGraph graph in newGraphs)
                graph.UpdateState();
        }

        private SLGGraph FindGraph(string name)
        {
            foreach (SLGGraph graph in _graphs)
            {
                // Ignores case, so "Main" finds a graph listed as "main".
                if (String.Compare(graph.Name, name, true) == 0)
                    return graph;
            }
            return null;
        }

        /// <summary>
        /// Called after a task is deleted, so no graph keeps pointing at the removed task object.
        /// </summary>
        internal void DetachTask(SLGTask task)
        {
            foreach (SLGGraph graph in _graphs)
            {
                if (graph.Task == task)
                    graph.Task = null;
            }
        }

        public int GetGraphByName(string name, out SLGGraph graph)
        {
            _errorInfo.Clear();
            graph = FindGraph(name);
            // At most one refresh of the graph list when the name is unknown.
            if (graph == null && UpdateGraphs() == SLGErrorCodes.S_OK)
                graph = FindGraph(name);
            return graph == null ? SLGErrorCodes.E_FAIL : SLGErrorCodes.S_OK;
        }

        /// <summary>
        /// Neither enumerator refreshes; both run over the live list, which a later update replaces
        /// in place.
        /// </summary>
        public IEnumerator<SLGGraph> GetGraphsEnumerator()
        {
            return _graphs.GetEnumerator();
        }

        // COM version: returns IEnumerator of SLGGraph
        public int GetGraphsEnumerator(out IEnumerator graphsEnum)
        {
            graphsEnum = _graphs.GetEnumerator();
            return SLGErrorCodes.S_OK;
        }

        public int CreateGraph(string name, out SLGGraph graph)
        {
            graph = null;
            if (String.IsNullOrEmpty(name))
                return SLGErrorCodes.E_INVALIDARG;

            XmlNode xmlResult = Send(XmlRequest.CreateRequest(XmlTags.CreateGraph, XmlTags.Name, name));
            if (xmlResult == null)
                return SLGErrorCodes.E_FAIL;
            // The list is not read again; the graph is added or reused locally.
            graph = AddGraph(name);
            return SLGErrorCodes.S_OK;
        }

        private SLGGraph AddGraph(string name)
        {
            SLGGraph graph = FindGraph(name);
            if (graph == null)
            {
                graph = new SLGGraph(this, name);
                _graphs.Add(graph);
            }
            // A created or loaded graph is marked Stopped without asking the server.
            graph.State = SLGGraphState.SLGGraphState_Stopped;
            return graph;
        }

        public int DeleteGraph(string name)
        {
            if (String.IsNullOrEmpty(name))
                return SLGErrorCodes.E_INVALIDARG;

            if (Send(XmlRequest.CreateRequest(XmlTags.DeleteGraph, XmlTags.Name, name)) == null)
                return SLGErrorCodes.E_FAIL;
            SLGGraph graph = FindGraph(name);
            if (graph != null)
                _graphs.Remove(graph);
            return SLGErrorCodes.S_OK;
        }

        /// <summary>
        /// Creates a graph from a graph configuration (the XML of GetXmlConfiguration); the graph
        /// takes the name the XML gives.
        /// </summary>
        public int LoadGraph(string xml, out SLGGraph graph)
        {
            graph = null;
            _errorInfo.Clear();
            XmlDocument request = XmlRequest.CreateRequest(XmlTags.LoadGraph);
            XmlNode xmlGraph;
            try
            {
                // a whole document, as a template or a saved file holds it (an XML declaration may lead)
                XmlDocument graphDoc = new XmlDocument();
                // A null resolver keeps the loader from fetching external entities or DTDs named
                // in the document.
                graphDoc.XmlResolver = null;
                graphDoc.LoadXml(xml);
                // The whole root element is copied into the request. If that root is not a Graph
                // element with a Name, nothing is sent and E_INVALIDARG is returned.
                request.DocumentElement.AppendChild(request.ImportNode(graphDoc.DocumentElement, true));
                xmlGraph = XmlHelper.GetFirtsElementByName(request.DocumentElement.ChildNodes, XmlTags.Graph);
            }
            catch (XmlException ex)
            {
                _errorInfo.code = SLGErrorCodes.E_INVALIDARG;
                _errorInfo.details = ex.Message;
                return SLGErrorCodes.E_INVALIDARG;
            }
            if (xmlGraph == null || XmlRequest.GetString(xmlGraph, XmlTags.Name) == null)
                return SLGErrorCodes.E_INVALIDARG;

            XmlNode xmlResult = Send(request);
            if (xmlResult == null)
                return SLGErrorCodes.E_FAIL;
            // The local name comes from the XML, not from the reply: a Graph element whose Name is
            // "News" yields graph "News".
            graph = AddGraph(XmlRequest.GetString(xmlGraph, XmlTags.Name));
            return SLGErrorCodes.S_OK;
        }

        public int LoadGraphFromFile(string path, out SLGGraph graph)
        {
            graph = null;
            string xml;
            try
            {
                // A read failure is recorded with its message; otherwise the text goes to
                // LoadGraph unchanged.
                xml = File.ReadAllText(path);
            }
            catch (Exception ex)
            {
                _errorInfo.code = SLGErrorCodes.E_FAIL;
                _errorInfo.details = ex.Message;
                return SLGErrorCodes.E_FAIL;
            }
            return LoadGraph(xml, out graph);
        }

        #endregion

        #region device types

        public int UpdateInputDevices()
        {
            List<SLGDeviceType> types = ListDeviceTypes(XmlTags.ListInputDevices);
            if (types == null)
                return SLGErrorCodes.E_FAIL;
            // The list is replaced only on success, so a failed request keeps the earlier one.
            _inputDeviceTypes = types;
            return SLGErrorCodes.S_OK;
        }

        public int UpdateOutputDevices()
        {
            List<SLGDeviceType> types = ListDeviceTypes(XmlTags.ListOutputDevices);
            if (types == null)
                return SLGErrorCodes.E_FAIL;
            _outputDeviceTypes = types;
            return SLGErrorCodes.S_OK;
        }

        private List<SLGDeviceType> ListDeviceTypes(string request)
        {
            XmlNode xmlResult = Send(XmlRequest.CreateRequest(request));
            if (xmlResult == null)
                return null;
            List<SLGDeviceType> types = new List<SLGDeviceType>();
            foreach (XmlNode xmlDevice in xmlResult.ChildNodes)
            {
                // Every element except an Error element counts as a device type, whatever its
                // name.
                if (xmlDevice.NodeType == XmlNodeType.Element && !XmlRequest.IsElement(xmlDevice, "Error"))
                    types.Add(new SLGDeviceType(xmlDevice));
            }
            return types;
        }

        // returns IEnumerator of SLGDeviceType; the list is read once, UpdateInputDevices reads it again
        public int GetInputDevicesEnumenator(out IEnumerator devicesEnum)
        {
            devicesEnum = null;
            // Reads the list only the first time; when that read fails, the enumerator stays null
            // and E_FAIL is returned.
            if (_inputDeviceTypes == null && UpdateInputDevices() != SLGErrorCodes.S_OK)
                return SLGErrorCodes.E_FAIL;
            devicesEnum = _inputDeviceTypes.GetEnumerator();
            return SLGErrorCodes.S_OK;
        }

        public int GetOutputDevicesEnumenator(out IEnumerator devicesEnum)
        {
            devicesEnum = null;
            if (_outputDeviceTypes == null && UpdateOutputDevices() != SLGErrorCodes.S_OK)
                return SLGErrorCodes.E_FAIL;
            devicesEnum = _outputDeviceTypes.GetEnumerator();
            return SLGErrorCodes.S_OK;
        }

        /// <summary>
        /// The type a graph's device stands for: the listed type with the same filter, type and
        /// subtype, or a type made from the device's own attributes.
        /// </summary>
        internal SLGDeviceType GetDeviceType(XmlNode xmlDevice, bool input)
        {
            // Built first so the comparison uses parsed values. No list request is ever sent from
            // here: with no cached list, the device's own type is returned.
            SLGDeviceType deviceType = new SLGDeviceType(xmlDevice);
            List<SLGDeviceType> types = input ? _inputDeviceTypes : _outputDeviceTypes;
            if (types != null)
            {
                foreach (SLGDeviceType type in types)
                {
                    if (type.IsSameType(deviceType))
                        return type;
                }
            }
            return deviceType;
        }

        #endregion

        #region encoders and splicers

        public int UpdateEncodersTypes()
        {
            XmlNode xmlResult = Send(XmlRequest.CreateRequest(XmlTags.ListEncoders));
            if (xmlResult == null)
                return SLGErrorCodes.E_FAIL;
            List<SLGEncoderType> types = new List<SLGEncoderType>();
            foreach (XmlNode xmlEncoder in xmlResult.ChildNodes)
            {
                if (XmlRequest.IsElement(xmlEncoder, XmlTags.Encoder))
                    types.Add(new SLGEncoderType(this, xmlEncoder));
            }
            _encoderTypes = types;
            return SLGErrorCodes.S_OK;
        }

        public IEnumerator<SLGEncoderType> GetEncodersTypesEnumenator()
        {
            // A failed first read yields an empty enumerator, not an error; the reason stays in
            // the error info.
            if (_encoderTypes == null && UpdateEncodersTypes() != SLGErrorCodes.S_OK)
                return new List<SLGEncoderType>().GetEnumerator();
            return _encoderTypes.GetEnumerator();
        }

        public SLGEncoderType GetEncoderTypeById(string id)
        {
            // Tried on each call while the cache is empty, so a lookup after a failed read sends
            // the request again.
            if (_encoderTypes == null)
                UpdateEncodersTypes();
            if (_encoderTypes != null)
            {
                foreach (SLGEncoderType type in _encoderTypes)
                {
                    // Ids are compared case-insensitively.
                    if (String.Compare(type.Id, id, true) == 0)
                        return type;
                }
            }
            return null;
        }

        // the encoder type's default settings (GetEncoderConfig)
        internal string GetEncoderConfiguration(string id)
        {
            XmlNode xmlResult = Send(XmlRequest.CreateRequest(XmlTags.GetEncoderConfig, XmlTags.Id, id));
            // Null when the server refuses; otherwise the XML of the Settings children of the
            // reply.
            return xmlResult == null ? null : XmlHelper.GetChildsXml(xmlResult, XmlTags.Settings);
        }

        public int UpdateSplicers()
        {
            XmlNode xmlResult = Send(XmlRequest.CreateRequest(XmlTags.ListSplicers));
            if (xmlResult == null)
                return SLGErrorCodes.E_FAIL;
            // the reply holds the splicer's default description; its Settings are the configuration
            XmlNode xmlSplicer = XmlHelper.GetFirtsElementByName(xmlResult.ChildNodes, XmlTags.Splicer);
            // A reply with no Splicer element still gives S_OK, but leaves the configuration null.
            _splicerConfiguration = xmlSplicer == null ? null : XmlHelper.GetChildsXml(xmlSplicer, XmlTags.Settings);
            return SLGErrorCodes.S_OK;
        }

        // the default configuration of a new splicer
        public int GetSplicerConfiguration(out string configuration)
        {
            // Asks the server again while nothing is cached, and returns E_FAIL while the
            // configuration stays null.
            if (_splicerConfiguration == null)
                UpdateSplicers();
            configuration = _splicerConfiguration;
            return configuration == null ? SLGErrorCodes.E_FAIL : SLGErrorCodes.S_OK;
        }

        #endregion

        /// <summary>
        /// Uses the scheduler's error text table together with this server's own error info.
        /// </summary>
        public int GetLastErrorInfo(out int code, out string description, out string details)
        {
            return SLGScheduler.GetLastErrorInfo(_scheduler, _errorInfo, out code, out description, out details);
        }
    }
}
