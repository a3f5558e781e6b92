/*
 * Holds the wrapper's graphs together with the Session that created each one, and dispatches
 * GraphManager requests on their Request attribute. _graphs and _owners are changed together under
 * a lock on _graphs, while the engine's COM calls run outside that lock. Encoder types are read
 * once, in the constructor. Ownership is checked in two ways: listing and deleting compare the
 * Guid OwnerSessionId, while clean-up after a session closes compares the Session object itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using SLStreamCapture;

namespace SLGraphWrapper
{
    /// <summary>
    /// Keeps the wrapper's graphs and answers the &lt;GraphManager/&gt; requests. A session sees its
    /// own graphs with ListGraphs and DeleteGraph, and the graphs of other sessions with
    /// ListOthersGraphs and DeleteOtherGraph. Encoder types come from the Encoders folder beside the
    /// program, the splicer's default settings from Splicer.xml there.
    /// </summary>
    internal class GraphManager
    {
        /// <summary>
        /// Every add and remove also updates _owners under the same lock, so each graph in this
        /// list has an owner entry.
        /// </summary>
        private readonly List<Graph> _graphs = new List<Graph>();
        /// <summary>
        /// Keyed by graph with the Session object as value, so OnSessionClosed matches by
        /// reference, and a newer Session with the same id does not match.
        /// </summary>
        private readonly Dictionary<Graph, Session> _owners = new Dictionary<Graph, Session>();
        private readonly List<EncoderType> _encoderTypes = new List<EncoderType>();
        private readonly string _folder = AppDomain.CurrentDomain.BaseDirectory;

        public GraphManager()
        {
            string encoderFolder = Path.Combine(_folder, "Encoders");
            if (Directory.Exists(encoderFolder))
            {
                // Each file is loaded on its own, and one that fails to parse or build is left out
                // of the list.
                foreach (string file in Directory.GetFiles(encoderFolder, "*.xml"))
                {
                    try
                    {
                        _encoderTypes.Add(new EncoderType(file));
                    }
                    catch
                    {
                    }
                }
            }
        }

        public EncoderType getEncoderTypeById(string id)
        {
            // Linear search that returns the first match, so with duplicate Ids the file listed
            // first by GetFiles wins.
            foreach (EncoderType encoderType in _encoderTypes)
            {
                if (encoderType.Id == id)
                    return encoderType;
            }
            return null;
        }

        public Graph GetGraphById(Guid id)
        {
            lock (_graphs)
                return _graphs.Find(graph => graph.Id == id);
        }

        public Graph GetGraphByName(string name)
        {
            lock (_graphs)
                return _graphs.Find(graph => graph.GraphName == name);
        }

        /// <summary>
        /// Drops the configuration graphs that the closed session was editing; its running graphs stay,
        /// and so do those of another session opened with the same id (a restarted scheduler).
        /// </summary>
        public void OnSessionClosed(Session session)
        {
            List<Graph> closed;
            lock (_graphs)
                closed = _graphs.FindAll(graph => _owners[graph] == session && graph.CreationPurporse == GraphCreationPurpose.Configuration);
            // Deleted outside the lock, because DeleteGraph takes the lock itself and then makes
            // COM calls.
            foreach (Graph graph in closed)
                DeleteGraph(graph);
        }

        public bool ProcessRequest(Session session, XmlNode xmlObj, XmlDocument xmlDocReq, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            XmlNode xmlRequest = XmlHelper.GetFirtsElementByName("Request", xmlDocReq.ChildNodes);
            if (xmlRequest == null)
                return false;
            XmlAttribute attRequest = XmlHelper.GetAttributeByName(xmlRequest, "Request");
            if (attRequest == null)
                return false;

            // An unknown Request value returns false without adding an error description.
            switch (attRequest.Value)
            {
                case "ListGraphs":
                    return ListGraphs(session, true, xmlDocRes, xmlResult);
                case "ListOthersGraphs":
                    return ListGraphs(session, false, xmlDocRes, xmlResult);
                case "CreateGraph":
                    return CreateGraph(session, GraphCreationPurpose.Configuration, xmlRequest, xmlDocRes, xmlResult);
                case "LoadGraph":
                    return CreateGraph(session, GraphCreationPurpose.Running, xmlRequest, xmlDocRes, xmlResult);
                case "DeleteGraph":
                    return DeleteGraph(session, true, xmlRequest, xmlResult);
                case "DeleteOtherGraph":
                    return DeleteGraph(session, false, xmlRequest, xmlResult);
                case "ListEncoders":
                    // Each encoder gets its Id, its DataType name (Audio or Video), and one Preset
                    // child per preset file.
                    foreach (EncoderType encoderType in _encoderTypes)
                    {
                        XmlNode xmlEncoder = xmlResult.AppendChild(xmlDocRes.CreateElement("Encoder"));
                        XmlHelper.AppendAttribute(xmlEncoder, "Id", encoderType.Id);
                        XmlHelper.AppendAttribute(xmlEncoder, "DataType", encoderType.DataType.ToString());
                        foreach (EncoderPreset preset in encoderType.Presets)
                            XmlHelper.AppendAttribute(xmlEncoder.AppendChild(xmlDocRes.CreateElement("Preset")), "Id", preset.Id);
                    }
                    return true;
                case "GetEncoderConfig":
                    return GetEncoderConfig(xmlRequest, xmlResult);
                case "GetEncoderPresetConfig":
                    return GetEncoderPresetConfig(xmlRequest, xmlResult);
                case "ListTitleEngines":
                    // The title engines are a fixed pair, SD and HD, not read from anywhere.
                    XmlHelper.AppendAttribute(xmlResult.AppendChild(xmlDocRes.CreateElement("TitleEngine")), "Type", "SD");
                    XmlHelper.AppendAttribute(xmlResult.AppendChild(xmlDocRes.CreateElement("TitleEngine")), "Type", "HD");
                    return true;
                case "ListSplicers":
                    XmlDocument splicerDoc = new XmlDocument();
                    // Splicer.xml is read again on each request, so changes to the file show up
                    // without a restart.
                    splicerDoc.Load(Path.Combine(_folder, "Splicer.xml"));
                    XmlHelper.AppendNode(xmlDocRes, xmlResult, splicerDoc.DocumentElement);
                    return true;
            }
            return false;
        }

        private bool ListGraphs(Session session, bool own, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            List<Graph> graphs;
            lock (_graphs)
                graphs = _graphs.FindAll(graph => (graph.OwnerSessionId == session.Id) == own);
            foreach (Graph graph in graphs)
                SaveGraph(graph, xmlDocRes, xmlResult);
            return true;
        }

        private void SaveGraph(Graph graph, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            XmlNode xmlGraph = xmlResult.AppendChild(xmlDocRes.CreateElement("Graph"));
            XmlHelper.AppendAttribute(xmlGraph, "Name", graph.GraphName);
            XmlHelper.AppendAttribute(xmlGraph, "Id", graph.Id.ToString());
            string state = "Configuration";
            // Configuration graphs report Configuration without asking the engine. Running graphs
            // are looked up by name, and any engine state other than SLRunning, or a missing
            // engine graph, reports Stopped.
            if (graph.CreationPurporse == GraphCreationPurpose.Running)
            {
                SLGraphServiceLib.ISLGraphMgr slGraphMgr = new SLGraphServiceLib.SLGraphMgrClass();
                SLGraphInstanceLib.ISLGraph slGraph = slGraphMgr.GetGraphByName(graph.GraphName) as SLGraphInstanceLib.ISLGraph;
                state = slGraph != null && slGraph.GetState() == SLGraphInstanceLib.SLGraphState.SLRunning ? "Running" : "Stopped";
                if (slGraph != null)
                    Marshal.ReleaseComObject(slGraph);
                Marshal.ReleaseComObject(slGraphMgr);
            }
            XmlHelper.AppendAttribute(xmlGraph, "State", state);
        }

        /// <summary>
        /// CreateGraph and LoadGraph take &lt;Request&gt;&lt;Graph Name=...&gt;...&lt;/Graph&gt;&lt;/Request&gt;;
        /// the new graph belongs to the calling session.
        /// </summary>
        private bool CreateGraph(Session session, GraphCreationPurpose purpose, XmlNode xmlRequest, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            XmlNode xmlGraph = XmlHelper.GetFirtsElementByName("Graph", xmlRequest.ChildNodes);
            if (xmlGraph == null || XmlHelper.GetAttributeByName(xmlGraph, "Name") == null)
            {
                XmlHelper.AddErrorDescription(xmlResult, 2, "Graph name was not found.");
                return false;
            }

            Graph graph = new Graph(this, session.Id, purpose);
            // When loading fails, the graph is never added, so it is neither listed nor owned.
            if (!graph.LoadConfiguration(xmlGraph, xmlResult))
                return false;
            lock (_graphs)
            {
                _graphs.Add(graph);
                _owners[graph] = session;
            }
            // The reply carries Name, Id and State; the scheduler takes the new graph's Id from
            // this Graph element.
            SaveGraph(graph, xmlDocRes, xmlResult);
            return true;
        }

        private bool DeleteGraph(Session session, bool own, XmlNode xmlRequest, XmlNode xmlResult)
        {
            XmlNode xmlGraph = XmlHelper.GetFirtsElementByName("Graph", xmlRequest.ChildNodes);
            XmlAttribute attId = xmlGraph == null ? null : XmlHelper.GetAttributeByName(xmlGraph, "Id");
            Guid id;
            // A missing Id, an Id that is not a Guid, and an unknown graph all end in the same
            // error.
            Graph graph = attId != null && Guid.TryParse(attId.Value, out id) ? GetGraphById(id) : null;
            // Asking for the wrong kind, for example DeleteGraph on another session's graph, also
            // reports that the graph does not exist.
            if (graph == null || (graph.OwnerSessionId == session.Id) != own)
            {
                XmlHelper.AddErrorDescription(xmlResult, 2, "Graph with specified identifier does not exist.");
                return false;
            }
            DeleteGraph(graph);
            return true;
        }

        /// <summary>
        /// Removes the graph and stops and deletes its engine graph.
        /// </summary>
        private void DeleteGraph(Graph graph)
        {
            lock (_graphs)
            {
                // The graph leaves the lists first, so lookups stop finding it before the engine
                // graph is stopped.
                _graphs.Remove(graph);
                _owners.Remove(graph);
            }
            SLGraphServiceLib.ISLGraphMgr slGraphMgr = new SLGraphServiceLib.SLGraphMgrClass();
            try
            {
                SLGraphInstanceLib.ISLGraph slGraph = slGraphMgr.GetGraphByName(graph.GraphName) as SLGraphInstanceLib.ISLGraph;
                // When the engine has no graph by that name, only the list entries are removed.
                if (slGraph != null)
                {
                    slGraph.Stop();
                    // The graph reference is released before the graph is deleted by name through
                    // the manager.
                    Marshal.ReleaseComObject(slGraph);
                    slGraphMgr.DeleteGraphByName(graph.GraphName);
                }
            }
            finally
            {
                Marshal.ReleaseComObject(slGraphMgr);
            }
        }

        /// <summary>
        /// &lt;Request Request="GetEncoderConfig" Id="type"/&gt; answers the type's Id, DataType and
        /// default Settings.
        /// </summary>
        private bool GetEncoderConfig(XmlNode xmlRequest, XmlNode xmlResult)
        {
            XmlAttribute attId = XmlHelper.GetAttributeByName(xmlRequest, "Id");
            EncoderType encoderType = attId == null ? null : getEncoderTypeById(attId.Value);
            if (encoderType == null)
            {
                XmlHelper.AddErrorDescription(xmlResult, 2, "Encoder type with specified identifier does not exist.");
                return false;
            }
            XmlHelper.AppendAttribute(xmlResult, "Id", encoderType.Id);
            XmlHelper.AppendAttribute(xmlResult, "DataType", encoderType.DataType.ToString());
            // Skipped when the type has no default configuration string; the reply then has only
            // Id and DataType.
            if (encoderType.Configuration != null)
            {
                XmlDocument xmlConfig = new XmlDocument();
                // Wrapped in Root for the same reason as device settings: the Settings content is
                // a run of sibling nodes.
                xmlConfig.LoadXml("<Root>" + encoderType.Configuration + "</Root>");
                XmlHelper.CopyNode(xmlResult, xmlConfig.DocumentElement);
            }
            return true;
        }

        /// <summary>
        /// &lt;Request Request="GetEncoderPresetConfig" Id="type" Preset="preset" [Language="de"]/&gt;
        /// answers the preset (the localized copy when there is one) and its Transformation.
        /// </summary>
        private bool GetEncoderPresetConfig(XmlNode xmlRequest, XmlNode xmlResult)
        {
            XmlAttribute attId = XmlHelper.GetAttributeByName(xmlRequest, "Id");
            XmlAttribute attPreset = XmlHelper.GetAttributeByName(xmlRequest, "Preset");
            XmlAttribute attLanguage = XmlHelper.GetAttributeByName(xmlRequest, "Language");
            EncoderType encoderType = attId == null ? null : getEncoderTypeById(attId.Value);
            // The preset is searched only within the matching encoder type, so a preset id from
            // another type is not found.
            EncoderPreset preset = encoderType == null || attPreset == null ? null : encoderType.getPresetsById(attPreset.Value);
            if (preset == null)
            {
                XmlHelper.AddErrorDescription(xmlResult, 2, "Encoder preset with specified identifier does not exist.");
                return false;
            }
            // Language is passed as null when it is absent, and getConfig then writes the preset
            // into the Result element.
            preset.getConfig(attLanguage == null ? null : attLanguage.Value, xmlResult);
            return true;
        }
    }
}
