/*
 * Holds one output device's settings and, in a running graph, the engine device chosen for them.
 * The XML-only constructor reads Id, names and the Settings children. The running-graph
 * constructor then scans the engine's device manager, configures and adds the first match, and
 * keeps it in _slDevice. Requests and saving share _configurationLock: GetConfiguration and
 * SetConfiguration use the live device when there is one and the stored string otherwise, while
 * statistics need the running graph, looked up by the owning Graph's name. OutputProgram reads
 * SLDevice when it opens its program on the device.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SLGraphServiceLib;
using SLGraphInstanceLib;
using SLStreamCapture;

namespace SLGraphWrapper
{
    /// <summary>
    /// An output device of a graph, found in the engine's device manager by FilterName, TypeDevice
    /// and SubtypeDevice like InputDevice. A configuration graph keeps it as XML only; a running
    /// graph adds the engine's device to the graph.
    /// </summary>
    internal class OutputDevice
    {
        private readonly Graph _graph;
        private readonly string _id;
        private string _displayName;
        private string _filterName;
        private string _type;
        private string _subtype;
        private string _configuration;
        private object _slDevice;
        private readonly List<OutputProgram> _outputPrograms = new List<OutputProgram>();
        /// <summary>
        /// Guards the name, type and configuration fields between ProcessRequest and
        /// Save/SaveConfiguration, which may run on different threads.
        /// </summary>
        private readonly object _configurationLock = new object();

        public OutputDevice(Graph graph, XmlNode xmlOutputDevice)
        {
            _graph = graph;
            XmlAttribute xmlAttr = XmlHelper.GetAttributeByName(xmlOutputDevice, "Id");
            // A device without an Id gets a fresh GUID, so saving and reloading keeps that new
            // value.
            _id = xmlAttr == null ? Guid.NewGuid().ToString() : xmlAttr.Value;
            xmlAttr = XmlHelper.GetAttributeByName(xmlOutputDevice, "DisplayName");
            if (xmlAttr != null)
                _displayName = xmlAttr.Value;
            xmlAttr = XmlHelper.GetAttributeByName(xmlOutputDevice, "FilterName");
            XmlAttribute xmlAttr2 = XmlHelper.GetAttributeByName(xmlOutputDevice, "TypeDevice");
            // FilterName and TypeDevice are taken only as a pair; with either one missing both
            // stay null, and the running-graph constructor then adds no engine device.
            if (xmlAttr != null && xmlAttr2 != null)
            {
                _filterName = xmlAttr.Value;
                _type = xmlAttr2.Value;
            }
            xmlAttr = XmlHelper.GetAttributeByName(xmlOutputDevice, "SubtypeDevice");
            if (xmlAttr != null)
                _subtype = xmlAttr.Value;
            _configuration = XmlHelper.GetChildsXml(xmlOutputDevice, "Settings");
        }

        public OutputDevice(Graph graph, ISLGraph slGraph, XmlNode xmlOutputDevice)
            : this(graph, xmlOutputDevice)
        {
            // Without a FilterName there is nothing to match, so the device manager is never
            // created and SLDevice stays null.
            if (_filterName == null)
                return;

            ISLDeviceMgr slDevMgr = new SLDeviceMgrClass();
            try
            {
                int devCount = slDevMgr.GetCountOutputDevice();
                for (int i = 0; i < devCount; i++)
                {
                    SLOutputDevice slOutputDevice = slDevMgr.GetOutputDeviceByIndex(i);
                    string internalName = null, physicalName = null;
                    SLTypeDevice typeDevice = 0;
                    SLSubtypeDevice subtypeDevice = 0;
                    slOutputDevice.GetDeviceInfo(ref internalName, ref physicalName, ref typeDevice);
                    slOutputDevice.GetSubtypeDevice(ref subtypeDevice);
                    // A device matches when its internal name equals FilterName and its type,
                    // written as a decimal number, equals TypeDevice; the subtype is compared only
                    // when SubtypeDevice is non-empty. For example, TypeDevice="2" matches a
                    // device whose type has the value 2.
                    if (internalName != _filterName || _type != ((int)typeDevice).ToString() ||
                        (!String.IsNullOrEmpty(_subtype) && _subtype != ((int)subtypeDevice).ToString()))
                    {
                        // Devices that do not match are released at once, so only the chosen one
                        // stays referenced.
                        Marshal.ReleaseComObject(slOutputDevice);
                        continue;
                    }

                    // The stored Settings are applied before the device joins the graph. If no
                    // device matches, the loop ends and _slDevice stays null.
                    if (_configuration != null)
                        ((ISLConfig)slOutputDevice).Set(_configuration);
                    slGraph.AddOutputDevice(slOutputDevice);
                    _slDevice = slOutputDevice;
                    break;
                }
            }
            finally
            {
                // Runs on every exit, including an exception thrown from the device scan.
                Marshal.ReleaseComObject(slDevMgr);
            }
        }

        public string Id
        {
            get { return _id; }
        }

        /// <summary>
        /// The engine's device in a running graph; null in a configuration graph.
        /// </summary>
        internal object SLDevice
        {
            get { return _slDevice; }
        }

        public List<OutputProgram> OutputPrograms
        {
            get { return _outputPrograms; }
        }

        public OutputProgram GetOutputProgramByIndex(uint index)
        {
            foreach (OutputProgram outputProgram in _outputPrograms)
            {
                if (outputProgram.Index == index)
                    return outputProgram;
            }
            return null;
        }

        public bool ProcessRequest(XmlNode xmlObj, XmlDocument xmlDocReq, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            lock (_configurationLock)
            {
                // The request document must contain a Request element with a Request attribute;
                // anything else returns false without changing state.
                XmlNode xmlRequest = XmlHelper.GetFirtsElementByName("Request", xmlDocReq.ChildNodes);
                if (xmlRequest == null)
                    return false;
                XmlAttribute xmlAttr = XmlHelper.GetAttributeByName(xmlRequest, "Request");
                if (xmlAttr == null)
                    return false;
                if (xmlAttr.Value == "GetConfiguration")
                {
                    // A running device reports its own current configuration; otherwise the stored
                    // string is returned, or "" when none was loaded.
                    XmlHelper.AppendAttribute(xmlResult, "Configuration", _slDevice != null ? ((ISLConfig)_slDevice).Get() : (_configuration ?? ""));
                    return true;
                }
                if (xmlAttr.Value == "SetConfiguration")
                    return SetConfiguration(xmlRequest);
                if (xmlAttr.Value == "GetStatistics")
                    return GetStatistics(xmlResult);
                return false;
            }
        }

        /// <summary>
        /// Takes DisplayName, FilterName with TypeDevice, SubtypeDevice and Configuration, each when
        /// present; the output programs stay.
        /// </summary>
        private bool SetConfiguration(XmlNode xmlRequest)
        {
            XmlAttribute xmlAttr = XmlHelper.GetAttributeByName(xmlRequest, "DisplayName");
            if (xmlAttr != null)
                _displayName = xmlAttr.Value;
            xmlAttr = XmlHelper.GetAttributeByName(xmlRequest, "FilterName");
            XmlAttribute xmlAttr2 = XmlHelper.GetAttributeByName(xmlRequest, "TypeDevice");
            if (xmlAttr != null && xmlAttr2 != null)
            {
                // Changing FilterName or TypeDevice here changes only what Save writes; any engine
                // device already chosen stays in place.
                _filterName = xmlAttr.Value;
                _type = xmlAttr2.Value;
            }
            xmlAttr = XmlHelper.GetAttributeByName(xmlRequest, "SubtypeDevice");
            if (xmlAttr != null)
                _subtype = xmlAttr.Value;
            xmlAttr = XmlHelper.GetAttributeByName(xmlRequest, "Configuration");
            if (xmlAttr != null)
            {
                _configuration = xmlAttr.Value;
                // A new configuration is pushed to the live device at once, as well as kept for
                // SaveConfiguration.
                if (_slDevice != null)
                    ((ISLConfig)_slDevice).Set(_configuration);
            }
            return true;
        }

        private bool GetStatistics(XmlNode xmlResult)
        {
            // Statistics exist only for a running graph's device.
            if (_slDevice == null)
                return false;
            ISLGraphMgr slGraphMgr = new SLGraphMgrClass();
            ISLDeviceStatistics slDevStats = null;
            try
            {
                // The engine graph is looked up by the owning Graph's name and must also implement
                // ISLDeviceStatistics; if it does not, the request fails with false.
                slDevStats = slGraphMgr.GetGraphByName(_graph.GraphName) as ISLDeviceStatistics;
                if (slDevStats == null)
                    return false;
                XmlHelper.AppendAttribute(xmlResult, "Statistics", slDevStats.GetStatistics(_slDevice));
                return true;
            }
            finally
            {
                // slDevStats is the graph object itself, so releasing it in the finally block also
                // releases the looked-up graph.
                if (slDevStats != null)
                    Marshal.ReleaseComObject(slDevStats);
                Marshal.ReleaseComObject(slGraphMgr);
            }
        }

        internal void Save(XmlDocument xmlDoc, XmlNode xmlOutputDevices)
        {
            lock (_configurationLock)
            {
                XmlNode xmlOutputDevice = xmlOutputDevices.AppendChild(xmlDoc.CreateElement("OutputDevice"));
                XmlHelper.AppendAttribute(xmlOutputDevice, "Id", _id);
                if (_displayName != null)
                    XmlHelper.AppendAttribute(xmlOutputDevice, "DisplayName", _displayName);
                if (_filterName != null && _type != null)
                {
                    XmlHelper.AppendAttribute(xmlOutputDevice, "FilterName", _filterName);
                    XmlHelper.AppendAttribute(xmlOutputDevice, "TypeDevice", _type);
                }
                if (!String.IsNullOrEmpty(_subtype))
                    XmlHelper.AppendAttribute(xmlOutputDevice, "SubtypeDevice", _subtype);
                // Compared by reference, so only the instance the graph holds as its clock device
                // is marked.
                if (_graph.DeviceWithClocks == this)
                    XmlHelper.AppendAttribute(xmlOutputDevice, "HasClocks", "True");
            }
        }

        internal void SaveConfiguration(XmlDocument xmlDoc, XmlNode xmlOutputDevices)
        {
            // Save appends the OutputDevice element, which is why the copy below targets
            // xmlOutputDevices.LastChild; nothing else may append there between the two steps.
            Save(xmlDoc, xmlOutputDevices);
            lock (_configurationLock)
            {
                if (_configuration == null)
                    return;
                XmlDocument xmlTmpDoc = new XmlDocument();
                // Wrapping in Root lets a configuration made of several sibling elements parse as
                // one document; malformed text makes LoadXml throw XmlException.
                xmlTmpDoc.LoadXml("<Root>" + _configuration + "</Root>");
                XmlHelper.CopyNode(xmlDoc, xmlOutputDevices.LastChild, xmlTmpDoc.DocumentElement);
            }
        }
    }
}
