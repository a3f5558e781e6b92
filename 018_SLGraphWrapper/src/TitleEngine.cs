/*
 * Models one title engine of a graph, built either fresh with a new GUID or from a saved
 * TitleEngine element, and both constructors register one licence with the owning Graph. After the
 * XML constructor, LoadLinks builds the encoders and attaches output programs to output devices
 * the graph already holds. Requests then edit the configuration, encoders and output programs
 * under a lock, and Save writes the same element shape back. LoadComponents turns the model into
 * engine objects: it picks a title engine of the matching type, configures it and lets each
 * encoder and output program bind to it. Output programs are listed both here and on their
 * OutputDevice, and the add and remove requests keep both lists in step.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SLStreamCapture;

namespace SLGraphWrapper
{
    /// <summary>
    /// A title engine (SD or HD) on an input program, with the encoders and output programs it
    /// feeds. In the graph XML: &lt;TitleEngine Id Type="SD|HD"&gt;&lt;Settings/&gt;...&lt;Encoder/&gt;...&lt;OutputDevice/&gt;...&lt;/TitleEngine&gt;.
    /// Each one counts towards the graph's title-engine licences.
    /// </summary>
    internal class TitleEngine
    {
        /// <summary>
        /// Owning graph: it receives the licence count and resolves output device ids for links and
        /// requests.
        /// </summary>
        private readonly Graph _graph;
        private readonly string _id;
        private readonly SLGraphInstanceLib.SLTitleEngineType _type;
        /// <summary>
        /// Raw inner XML of the Settings element, or the text set by SetConfiguration;
        /// GetConfiguration, SetConfiguration and Save touch it only under _configurationLock.
        /// </summary>
        private string _configuration;
        private readonly List<Encoder> _encoders = new List<Encoder>();
        private readonly List<OutputProgram> _outputPrograms = new List<OutputProgram>();
        private readonly object _configurationLock = new object();

        public TitleEngine(Graph graph, SLGraphInstanceLib.SLTitleEngineType type, string configuration)
        {
            _graph = graph;
            // A fresh GUID gives every engine created at runtime an id that requests and Save can
            // use.
            _id = Guid.NewGuid().ToString();
            _type = type;
            _configuration = configuration;
            CountLicence();
        }

        public TitleEngine(Graph graph, XmlNode xmlTitleEngine)
        {
            _graph = graph;
            XmlAttribute attId = XmlHelper.GetAttributeByName(xmlTitleEngine, "Id");
            // Without an Id attribute a new GUID is made, so such an element gets a different id
            // on every load.
            _id = attId != null ? attId.Value : Guid.NewGuid().ToString();
            XmlAttribute attType = XmlHelper.GetAttributeByName(xmlTitleEngine, "Type");
            // Only the exact text "HD" gives an HD engine; a missing attribute, "SD" or even "hd"
            // (the comparison is case-sensitive) all give SD.
            _type = attType != null && attType.Value == "HD" ? SLGraphInstanceLib.SLTitleEngineType.SLHDTE : SLGraphInstanceLib.SLTitleEngineType.SLSDTE;
            _configuration = XmlHelper.GetChildsXml(xmlTitleEngine, "Settings");
            CountLicence();
        }

        private void CountLicence()
        {
            if (_type == SLGraphInstanceLib.SLTitleEngineType.SLHDTE)
                _graph.AddHDTitleEngine();
            else
                _graph.AddSDTitleEngine();
        }

        public string Id
        {
            get { return _id; }
        }

        public bool ContainsEncoder(Encoder encoder)
        {
            return _encoders.Contains(encoder);
        }

        public bool ContainsOutputProgram(OutputProgram outputProgram)
        {
            return _outputPrograms.Contains(outputProgram);
        }

        public Encoder GetEncoder(string id)
        {
            // Case-insensitive and first match wins, so "ABC" finds an encoder with id "abc"; null
            // when none matches.
            foreach (Encoder encoder in _encoders)
                if (string.Compare(encoder.Id, id, true) == 0)
                    return encoder;
            return null;
        }

        /// <summary>
        /// Enumerates the live list, so a request that adds or removes an encoder during the
        /// enumeration makes it throw InvalidOperationException.
        /// </summary>
        public IEnumerator<Encoder> GetEncodersEnumerator()
        {
            return _encoders.GetEnumerator();
        }

        public IEnumerator<OutputProgram> GetOutputProgramsEnumerator()
        {
            return _outputPrograms.GetEnumerator();
        }

        public void LoadLinks(XmlNode xmlTitleEngine)
        {
            // Only Encoder and OutputDevice children are read; Settings and non-element nodes are
            // passed over.
            foreach (XmlNode xmlObject in xmlTitleEngine)
            {
                if (xmlObject.NodeType != XmlNodeType.Element)
                    continue;
                if (xmlObject.Name == "Encoder")
                {
                    Encoder encoder = new Encoder(_graph, xmlObject, false);
                    // The encoder loads its own links before it joins this engine's list.
                    encoder.LoadLinks(xmlObject);
                    _encoders.Add(encoder);
                }
                else if (xmlObject.Name == "OutputDevice")
                {
                    XmlAttribute attId = XmlHelper.GetAttributeByName(xmlObject, "Id");
                    // A missing Id or one the graph does not know drops the output program
                    // silently, so the graph's output devices must exist before LoadLinks runs.
                    OutputDevice outputDevice = attId == null ? null : _graph.GetOutputDevice(attId.Value);
                    if (outputDevice != null)
                    {
                        OutputProgram outputProgram = new OutputProgram(outputDevice, xmlObject);
                        _outputPrograms.Add(outputProgram);
                        // Registered on both sides so that removing either the device or this
                        // engine can find the program.
                        outputDevice.OutputPrograms.Add(outputProgram);
                    }
                }
            }
        }

        public bool ProcessRequest(XmlNode xmlObj, XmlDocument xmlDocReq, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            lock (_configurationLock)
            {
                // The request is read from the request document, not from xmlObj; without a
                // Request element or its Request attribute the call fails with false.
                XmlNode xmlRequest = XmlHelper.GetFirtsElementByName("Request", xmlDocReq.ChildNodes);
                if (xmlRequest == null)
                    return false;
                XmlAttribute attRequest = XmlHelper.GetAttributeByName(xmlRequest, "Request");
                if (attRequest == null)
                    return false;
                // Unknown request names fall through to the final false.
                switch (attRequest.Value)
                {
                    case "GetConfiguration":
                        XmlHelper.AppendAttribute(xmlResult, "Type", _type == SLGraphInstanceLib.SLTitleEngineType.SLHDTE ? "HD" : "SD");
                        // A null configuration is reported as an empty string.
                        XmlHelper.AppendAttribute(xmlResult, "Configuration", _configuration ?? "");
                        return true;
                    case "SetConfiguration":
                        XmlAttribute attConfig = XmlHelper.GetAttributeByName(xmlRequest, "Configuration");
                        // A missing Configuration attribute leaves the configuration unchanged and
                        // still reports success.
                        if (attConfig != null)
                            _configuration = attConfig.Value;
                        return true;
                    case "AddEncoder":
                        Encoder encoder = new Encoder(_graph, xmlRequest, true);
                        _encoders.Add(encoder);
                        // The new encoder's id is returned in an Encoder child of the result.
                        XmlHelper.AppendAttribute(xmlResult.AppendChild(xmlDocRes.CreateElement("Encoder")), "Id", encoder.Id);
                        return true;
                    case "RemoveEncoder":
                        XmlAttribute attEncoder = XmlHelper.GetAttributeByName(xmlRequest, "Encoder");
                        Encoder removed = attEncoder == null ? null : GetEncoder(attEncoder.Value);
                        if (removed == null)
                            return false;
                        // The encoder first detaches its output programs from their devices, so no
                        // device keeps a program of a removed encoder.
                        removed.RemoveOutputProgramsLocal();
                        _encoders.Remove(removed);
                        return true;
                    case "AddOutputProgram":
                        XmlAttribute attDevice = XmlHelper.GetAttributeByName(xmlRequest, "OutputDevice");
                        OutputDevice outputDevice = attDevice == null ? null : _graph.GetOutputDevice(attDevice.Value);
                        // The device must already exist in the graph; the new program's id is
                        // returned as an Id attribute.
                        if (outputDevice == null)
                            return false;
                        OutputProgram outputProgram = new OutputProgram(outputDevice, xmlRequest);
                        outputDevice.OutputPrograms.Add(outputProgram);
                        _outputPrograms.Add(outputProgram);
                        XmlHelper.AppendAttribute(xmlResult, "Id", outputProgram.Id);
                        return true;
                    case "RemoveOutputProgram":
                        XmlAttribute attDevice2 = XmlHelper.GetAttributeByName(xmlRequest, "OutputDevice");
                        uint number;
                        OutputDevice outputDevice2 = attDevice2 == null ? null : _graph.GetOutputDevice(attDevice2.Value);
                        // Both the device and a Number that parses as uint are required.
                        if (outputDevice2 == null || !XmlHelper.GetUintAttribute(xmlRequest, "Number", out number))
                            return false;
                        // Number indexes the device's own program list; it is not an id. Example:
                        // Number 0 picks the device's first program, and if that belongs to
                        // another engine, Remove returns false and nothing changes.
                        OutputProgram removedProgram = outputDevice2.GetOutputProgramByIndex(number);
                        if (removedProgram == null || !_outputPrograms.Remove(removedProgram))
                            return false;
                        outputDevice2.OutputPrograms.Remove(removedProgram);
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Takes the next engine title engine of this type (from the SD or the HD enumeration),
        /// configures it, adds it to the program and binds its encoders and output programs. The
        /// engine offers only licensed title engines, so without a licence this throws.
        /// </summary>
        public void LoadComponents(SLGraphInstanceLib.ISLGraph slGraph, SLGraphInstanceLib.SLEnumTitleEngine slSDTEEnum,
            SLGraphInstanceLib.SLEnumTitleEngine slHDTEEnum, SLGraphInstanceLib.SLEnumEncoder slMPEG2Enum,
            SLGraphInstanceLib.SLEnumEncoder slAVCEnum, SLGraphInstanceLib.SLProgram slProgram)
        {
            // HD engines come from the HD enumeration, all others from the SD one.
            SLGraphInstanceLib.SLEnumTitleEngine slEnum = _type == SLGraphInstanceLib.SLTitleEngineType.SLHDTE ? slHDTEEnum : slSDTEEnum;
            SLGraphInstanceLib.SLTitleEngine slTitleEngine = null;
            uint fetched = 0;
            try
            {
                while (true)
                {
                    // Fetches one object at a time; once Next yields nothing the reference stays
                    // null and the loop throws.
                    slEnum.Next(1, ref slTitleEngine, ref fetched);
                    if (slTitleEngine == null)
                        throw new Exception("There is no required title engine");
                    if (slTitleEngine.GetTitleEngineType() == _type)
                        break;
                    // Engines of the wrong type are released at once so no COM reference is held
                    // for them.
                    Marshal.ReleaseComObject(slTitleEngine);
                    slTitleEngine = null;
                }
                // The configuration is applied through ISLConfig before the engine is added to the
                // program.
                if (_configuration != null)
                    (slTitleEngine as SLGraphServiceLib.ISLConfig).Set(_configuration);
                slProgram.AddTitleEngine(slTitleEngine);
                // Encoders and output programs bind only after the engine is in the program.
                foreach (Encoder encoder in _encoders)
                    encoder.LoadComponents(slGraph, slMPEG2Enum, slAVCEnum, slTitleEngine);
                foreach (OutputProgram outputProgram in _outputPrograms)
                    outputProgram.LoadComponents(slGraph, slTitleEngine);
            }
            finally
            {
                // Runs on success and on failure, releasing this method's reference to the engine.
                if (slTitleEngine != null)
                    Marshal.ReleaseComObject(slTitleEngine);
            }
        }

        /// <summary>
        /// Drops this engine's programs that sit on the given device, here and in every encoder;
        /// the device's own list is not touched.
        /// </summary>
        public void RemoveOutputProgramsLocal(OutputDevice outputDevice)
        {
            _outputPrograms.RemoveAll(outputProgram => outputProgram.OutputDevice == outputDevice);
            foreach (Encoder encoder in _encoders)
                encoder.RemoveOutputProgramsLocal(outputDevice);
        }

        /// <summary>
        /// The reverse direction: each program of this engine and its encoders is taken off its
        /// device's list while this engine's own lists stay as they are.
        /// </summary>
        public void RemoveOutputProgramsLocal()
        {
            foreach (OutputProgram outputProgram in _outputPrograms)
                outputProgram.OutputDevice.OutputPrograms.Remove(outputProgram);
            foreach (Encoder encoder in _encoders)
                encoder.RemoveOutputProgramsLocal();
        }

        public bool Save(XmlDocument xmlDoc, XmlNode xmlParent)
        {
            lock (_configurationLock)
            {
                XmlNode xmlTitleEngine = xmlParent.AppendChild(xmlDoc.CreateElement("TitleEngine"));
                XmlHelper.AppendAttribute(xmlTitleEngine, "Id", _id);
                XmlHelper.AppendAttribute(xmlTitleEngine, "Type", _type == SLGraphInstanceLib.SLTitleEngineType.SLHDTE ? "HD" : "SD");
                if (!string.IsNullOrEmpty(_configuration))
                {
                    XmlDocument xmlConfig = new XmlDocument();
                    // Wrapping in Root lets a configuration with several top-level elements parse;
                    // example: "<A/><B/>" loads as <Root><A/><B/></Root> and its children are
                    // copied under TitleEngine.
                    xmlConfig.LoadXml("<Root>" + _configuration + "</Root>");
                    XmlHelper.CopyNode(xmlDoc, xmlTitleEngine, xmlConfig.DocumentElement);
                }
                foreach (Encoder encoder in _encoders)
                    encoder.Save(xmlDoc, xmlTitleEngine);
                foreach (OutputProgram outputProgram in _outputPrograms)
                    outputProgram.SaveConfiguration(xmlDoc, xmlTitleEngine);
                return true;
            }
        }
    }
}
