/*
 * Wraps one named graph, reached through the graph manager's COM objects, behind an XML request
 * interface whose creation purpose decides which requests it accepts. LoadConfiguration builds the
 * graph from a Graph element. It creates output devices and then input devices, and for a Running
 * graph it also attaches licences, parses the input streams, wires components and starts it. Later
 * requests go through ProcessRequest, which holds one lock while it dispatches the request name to
 * a handler. Handlers that need the graph fetch it again by name, and most of them release their
 * COM references in a finally block. The Add* counters are zeroed by LoadConfiguration and used up
 * by LoadComponents. A transaction snapshots the configuration so that CancelTransaction can
 * delete the graph and rebuild it from that snapshot.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using System.Threading;
using SLStreamCapture;

namespace SLGraphWrapper
{
    internal class Graph
    {
        /// <summary>
        /// Set by BeginTransaction and cleared by EndTransaction and CancelTransaction. While it is
        /// set, a second BeginTransaction returns false, and End or Cancel is accepted only while
        /// it is set. Handlers reach it through ProcessRequest, under _configurationLock.
        /// </summary>
        private volatile bool _bTransaction = false;
        /// <summary>
        /// Snapshot made by BeginTransaction: a Request root holding the Graph element that
        /// GetConfiguration writes. CancelTransaction reloads the graph from it, and both
        /// EndTransaction and CancelTransaction drop it by setting it to null.
        /// </summary>
        private XmlDocument _xmlTransactionDoc;

        /// <summary>
        /// Serialized copy of the Graph element last given to LoadConfiguration. CheckChanges
        /// rebuilds the current configuration and compares it with this text. It is only assigned
        /// in LoadConfiguration, so after a CancelTransaction reload it holds the snapshot
        /// configuration.
        /// </summary>
        private string _initialConfiguration;

        /// <summary>
        /// Per-type counts of components that need a licence. Each Add* method raises one count,
        /// LoadConfiguration zeroes them all, and LoadComponents adds one licence per unit while
        /// counting each matching counter down to zero.
        /// </summary>
        private uint _cSDTitleEngines = 0;
        private uint _cHDTitleEngines = 0;
        private uint _cMPEG2Encoders = 0;
        private uint _cAVCEncoders = 0;
        private uint _cHEVCEncoders = 0;
        private uint _cAVCIntelQSEncoders = 0;
        private uint _cMPEG2IntelQSEncoders = 0;
        private uint _cHEVCIntelQSEncoders = 0;
        private uint _cHEVCNVIDIAEncoders = 0;
        private uint _cAVCBCEncoders = 0;
        private uint _cSplicers = 0;
        private uint _cAVCNVIDIAEncoder = 0;

        /// <summary>
        /// Created once per instance with Guid.NewGuid, so it differs from GraphName and from any
        /// other instance built for the same graph name.
        /// </summary>
        public Guid Id
        {
            get
            {
                return _id;
            }
        }

        public string GraphName
        {
            get
            {
                return _graphName;
            }
        }

        public GraphManager GraphManager
        {
            get
            {
                return _graphManager;
            }
        }

        public string OwnerSessionId
        {
            get
            {
                return _ownerSessionId;
            }
        }

        /// <summary>
        /// Fixed at construction. Handlers compare it with GraphCreationPurpose.Running or
        /// GraphCreationPurpose.Configuration and return false when it does not fit the request.
        /// </summary>
        public GraphCreationPurpose CreationPurporse
        {
            get
            {
                return _creationPurporse;
            }
        }

        /// <summary>
        /// Device used as the clock source. Loading sets it to the last device whose HasClocks
        /// attribute is exactly "True", and callers may replace it through the setter.
        /// </summary>
        public object DeviceWithClocks
        {
            get
            {
                return _deviceWithClocks;
            }
            set
            {
                _deviceWithClocks = value;
            }
        }

        /// <summary>
        /// Local models of the graph's input devices, kept in load or add order. Every lookup below
        /// walks this list from the start, so on duplicate ids the earliest device wins.
        /// </summary>
        private readonly List<InputDevice> _inputDevices = new List<InputDevice>();
        private readonly List<OutputDevice> _outputDevices = new List<OutputDevice>();
        /// <summary>
        /// Dispatch table filled in the constructor. ProcessRequest scans it in insertion order and
        /// calls the first entry whose Name equals the request name.
        /// </summary>
        private readonly List<RequestHandler> _requestHandlers = new List<RequestHandler>();
        /// <summary>
        /// Taken by ProcessRequest so that only one request at a time touches the device lists,
        /// counters and transaction state.
        /// </summary>
        private readonly Object _configurationLock = new object();
        private string _graphName;
        private readonly GraphManager _graphManager;
        private readonly Guid _id = Guid.NewGuid();
        private readonly string _ownerSessionId;
        private readonly GraphCreationPurpose _creationPurporse;
        private object _deviceWithClocks;
        /// <summary>
        /// Number of 100 ms polls that ParseProgram allows for the parser to become ready. The
        /// default 100 gives about 10 seconds, and the constructor recomputes it from the registry
        /// Timeout value.
        /// </summary>
        private int _parsingLoopCount = 100;

        /// <summary>
        /// Registers 17 handlers under the exact, case-sensitive names a request's Request
        /// attribute must carry. ParseProgram, GetCPUUsage and SetCPUUsage have overloads, so the
        /// delegate conversion binds the (XmlNode, XmlDocument, XmlNode) overload of each. The
        /// constructor then reads the parse timeout in seconds from the registry.
        /// </summary>
        public Graph(GraphManager graphManager, string ownerSessionId, GraphCreationPurpose purpose)
        {
            _graphManager = graphManager;
            _ownerSessionId = ownerSessionId;
            _creationPurporse = purpose;
            _requestHandlers.Add(new RequestHandler("GetConfiguration", GetConfiguration));
            _requestHandlers.Add(new RequestHandler("Stop", Stop));
            _requestHandlers.Add(new RequestHandler("GetState", GetState));
            _requestHandlers.Add(new RequestHandler("ListInputDevices", ListInputDevices));
            _requestHandlers.Add(new RequestHandler("AddInputDevice", AddInputDevice));
            _requestHandlers.Add(new RequestHandler("RemoveInputDevice", RemoveInputDevice));
            _requestHandlers.Add(new RequestHandler("ListOutputDevices", ListOutputDevices));
            _requestHandlers.Add(new RequestHandler("AddOutputDevice", AddOutputDevice));
            _requestHandlers.Add(new RequestHandler("RemoveOutputDevice", RemoveOutputDevice));
            _requestHandlers.Add(new RequestHandler("ListProgram", ListProgram));
            _requestHandlers.Add(new RequestHandler("ParseProgram", ParseProgram));
            _requestHandlers.Add(new RequestHandler("GetCPUUsage", GetCPUUsage));
            _requestHandlers.Add(new RequestHandler("SetCPUUsage", SetCPUUsage));
            _requestHandlers.Add(new RequestHandler("BeginTransaction", BeginTransaction));
            _requestHandlers.Add(new RequestHandler("EndTransaction", EndTransaction));
            _requestHandlers.Add(new RequestHandler("CancelTransaction", CancelTransaction));
            _requestHandlers.Add(new RequestHandler("CheckChanges", CheckChanges));

            // The value is read from the 64-bit registry view through the helper. Any failure
            // here, including a value that is not an integer, falls to the catch and leaves the
            // 100-poll default.
            try
            {
                // Read in seconds
                string value = Read64bitRegistryFrom32bitApp.RegistryWOW6432.GetRegKey64(Read64bitRegistryFrom32bitApp.RegHive.HKEY_LOCAL_MACHINE, "Software\\PrivaDor-NSK\\SLGraphWrapper", "Timeout");

                // When the value is missing or empty, a default of "10" is written back, and
                // failures to write are ignored. The local value stays empty, so int.Parse throws
                // and the catch sets 100 polls, which is the same 10 seconds.
                if (string.IsNullOrEmpty(value))
                {
                    try
                    {
                        Read64bitRegistryFrom32bitApp.RegistryWOW6432.SetRegKey64(Read64bitRegistryFrom32bitApp.RegHive.HKEY_LOCAL_MACHINE, "Software\\PrivaDor-NSK\\SLGraphWrapper", Read64bitRegistryFrom32bitApp.RegSAM.WOW64_64Key, "Timeout", "10");
                    }
                    catch
                    {
                    }
                }

                // The timeout is in seconds and each poll sleeps 100 ms. For example "25" gives 25
                // * 1000 / 100 = 250 polls, and "0" gives 0 polls, so ParseProgram checks
                // readiness once without waiting.
                int timeout = int.Parse(value);
                // Convert to loop count. Wait for 100 milliseconds every loop
                _parsingLoopCount = timeout * 1000 / 100;
            }
            catch
            {
                _parsingLoopCount = 100;
            }
        }

        /// <summary>
        /// Each Add* method counts one more component of its type. LoadComponents is the only
        /// reader of these counts, and it attaches one licence per counted component.
        /// </summary>
        internal void AddSDTitleEngine()
        {
            _cSDTitleEngines++;
        }

        internal void AddHDTitleEngine()
        {
            _cHDTitleEngines++;
        }

        internal void AddMPEG2Encoder()
        {
            _cMPEG2Encoders++;
        }

        internal void AddAVCEncoder()
        {
            _cAVCEncoders++;
        }

        internal void AddHEVCEncoder()
        {
            _cHEVCEncoders++;
        }

        /// <summary>
        /// The IntelQS counters are paired with the SLTypeLicence_Hardware_* licence types in
        /// LoadComponents; no licence type carries the IntelQS name.
        /// </summary>
        internal void AddAVCIntelQSEncoder()
        {
            _cAVCIntelQSEncoders++;
        }

        internal void AddMPEG2IntelQSEncoder()
        {
            _cMPEG2IntelQSEncoders++;
        }

        internal void AddHEVCIntelQSEncoder()
        {
            _cHEVCIntelQSEncoders++;
        }

        /// <summary>
        /// Paired with the SLTypeLicence_Hardware_BeamCuda_AVC_Encoder licence type in
        /// LoadComponents.
        /// </summary>
        internal void AddAVCBCEncoder()
        {
            _cAVCBCEncoders++;
        }

        /// <summary>
        /// The two NVIDIA counters are paired with the NvidiaHardware_HEVC and
        /// NvidiaHardware_AM_AVC licence types.
        /// </summary>
        internal void AddHEVCNVIDIAEncoder()
        {
            _cHEVCNVIDIAEncoders++;
        }

        internal void AddSplicer()
        {
            _cSplicers++;
        }

        internal void AddAVCNVIDIAEncoder()
        {
            _cAVCNVIDIAEncoder++;
        }

        /// <summary>
        /// Creates the named graph through the manager and builds the local device models from
        /// xmlGraph. For a Running graph it also licenses, parses, wires and starts the graph. It
        /// returns true on success. On an exception it writes error 4 with the message into
        /// xmlResult, deletes the graph from the manager and returns false. A missing Name
        /// attribute returns false with no error description.
        /// </summary>
        public bool LoadConfiguration(XmlNode xmlGraph, XmlNode xmlResult)
        {
            // Zeroed first so that a reload, such as the one CancelTransaction performs, does not
            // add to counts left over from an earlier load.
            _cSDTitleEngines = 0;
            _cHDTitleEngines = 0;
            _cMPEG2Encoders = 0;
            _cAVCEncoders = 0;
            _cHEVCEncoders = 0;
            _cMPEG2IntelQSEncoders = 0;
            _cAVCIntelQSEncoders = 0;
            _cHEVCIntelQSEncoders = 0;
            _cHEVCNVIDIAEncoders = 0;
            _cAVCBCEncoders = 0;
            _cSplicers = 0;
            _cAVCNVIDIAEncoder = 0;

            SLGraphInstanceLib.ISLGraph slGraph = null;
            // Created before the try so that the finally block can release it on every path.
            SLGraphServiceLib.ISLGraphMgr slGraphMgr = new SLGraphServiceLib.SLGraphMgrClass();
            try
            {
                XmlAttribute attribute = XmlHelper.GetAttributeByName(xmlGraph, "Name");
                if (attribute == null)
                {
                    return false;
                }
                // The name is stored before the graph is created. Every later handler uses it to
                // fetch the graph again from the manager.
                _graphName = attribute.Value;

                // The incoming Graph node is copied through XmlHelper.CopyNode under a new Graph
                // root in a separate document, then serialized as the baseline that CheckChanges
                // compares against.
                XmlDocument xmlDocRes = new XmlDocument();
                XmlNode xmlGraphResult = xmlDocRes.AppendChild(xmlDocRes.CreateElement("Graph"));
                XmlHelper.CopyNode(xmlDocRes, xmlGraphResult, xmlGraph);
                _initialConfiguration = XmlHelper.WriteToString(xmlDocRes);

                // Create and start graph
                slGraph = slGraphMgr.CreateGraphByName(_graphName) as SLGraphInstanceLib.ISLGraph;

                // Set CPU parameters
                SetCPUUsage(xmlGraph, slGraph as SLGraphInstanceLib.ISLAffinityMaskEx);

                // Output devices are loaded before input devices, so _outputDevices is already
                // filled when each InputDevice is constructed with this graph. Only a Running
                // graph passes the COM graph to output devices. The other overload builds them
                // from XML alone and also records HasClocks.
                if (_creationPurporse == GraphCreationPurpose.Running)
                {
                    LoadOutputDevices(xmlGraph, slGraph);
                }
                else
                {
                    LoadOutputDevices(xmlGraph);
                }

                // Input devices are built with the COM graph for every purpose, and they are the
                // only place HasClocks is read for a Running graph.
                LoadInputDevices(xmlGraph, slGraph);
 
                // Only a Running graph gets licences, stream parsing, component wiring and Start.
                // A graph built for any other purpose is left unstarted for configuration
                // requests.
                if (_creationPurporse == GraphCreationPurpose.Running)
                {
                    LoadComponents(slGraph);
                }

                // The process id is reported only when the graph object also implements
                // ISLSystemInfo; otherwise the ProcessId attribute is omitted.
                SLGraphInstanceLib.ISLSystemInfo info = slGraph as SLGraphInstanceLib.ISLSystemInfo;
                if (info != null)
                {
                    uint processId = info.GetCurrentProcessId();
                    XmlHelper.AppendAttribute(xmlResult, "ProcessId", processId.ToString());
                }

                return true;

            }
            catch (Exception ex)
            {
                // Error code 4 marks a load failure. Deleting the graph keeps a failed load from
                // leaving a partly built graph registered under this name.
                XmlHelper.AddErrorDescription(xmlResult, 4, ex.Message);
                if (slGraphMgr != null && slGraph != null)
                {
                    slGraphMgr.DeleteGraph(slGraph);
                }
            }
            finally
            {
                // Releasing these references does not delete the graph; it stays with the manager,
                // and handlers fetch it again through GetGraphByName.
                if (slGraph != null)
                {
                    Marshal.ReleaseComObject(slGraph);
                }
                Marshal.ReleaseComObject(slGraphMgr);
            }
            return false;
        }

        /// <summary>
        /// Runs four steps in order: attach licences from the counters, parse streams and require
        /// every input stream to be found, create components through the input devices, and start
        /// the graph. Any exception propagates to LoadConfiguration, which then deletes the graph.
        /// </summary>
        private void LoadComponents(SLGraphInstanceLib.ISLGraph slGraph)
        {
            // Adding licences
            SLGraphServiceLib.ISLLicenceMgr licenceManager = new SLGraphServiceLib.SLLicenceMgrClass();
            try
            {
                // Walks every licence the licence manager holds. Each licence object is released
                // in the inner finally, even if AddLicence throws.
                int count = licenceManager.GetCountLicence();
                for (int i = 0; i < count; i++)
                {
                    SLGraphServiceLib.ISLLicence licence = licenceManager.GetLicenceByIndex(i);
                    try
                    {
                        // The same licence object is added once per counted component. For
                        // example, with two HD title engines counted, AddLicence runs twice with
                        // that licence and the counter drops to 0, so a second HD licence found
                        // later adds nothing.
                        switch (licence.GetLicenceType())
                        {
                            case SLGraphServiceLib.SLTypeLicence.SLTypeLicence_TitleEngine_SD:
                                if (_cSDTitleEngines > 0)
                                {
                                    while (_cSDTitleEngines > 0)
                                    {
                                        slGraph.AddLicence(licence);
                                        _cSDTitleEngines--;
                                    }
                                }
                                break;
                            case SLGraphServiceLib.SLTypeLicence.SLTypeLicence_TitleEngine_HD:
                                if (_cHDTitleEngines > 0)
                                {
                                    while (_cHDTitleEngines > 0)
                                    {
                                        slGraph.AddLicence(licence);
                                        _cHDTitleEngines--;
                                    }
                                }
                                break;
                            case SLGraphServiceLib.SLTypeLicence.SLTypeLicence_Software_MPEG2_Encoder:
                                if (_cMPEG2Encoders > 0)
                                {
                                    while (_cMPEG2Encoders > 0)
                                    {
                                        slGraph.AddLicence(licence);
                                        _cMPEG2Encoders--;
                                    }
                                }
                                break;
                            case SLGraphServiceLib.SLTypeLicence.SLTypeLicence_Software_AVC_Encoder:
                                if (_cAVCEncoders > 0)
                                {
                                    while (_cAVCEncoders > 0)
                                    {
                                        slGraph.AddLicence(licence);
                                        _cAVCEncoders--;
                                    }
                                }
                                break;
                            case SLGraphServiceLib.SLTypeLicence.SLTypeLicence_Software_HEVC_Encoder:
                                if (_cHEVCEncoders > 0)
                                {
                                    while (_cHEVCEncoders > 0)
                                    {
                                        slGraph.AddLicence(licence);
                                        _cHEVCEncoders--;
                                    }
                                }
                                break;
                            case SLGraphServiceLib.SLTypeLicence.SLTypeLicence_Hardware_MPEG2_Encoder:
                                if (_cMPEG2IntelQSEncoders > 0)
                                {
                                    while (_cMPEG2IntelQSEncoders > 0)
                                    {
                                        slGraph.AddLicence(licence);
                                        _cMPEG2IntelQSEncoders--;
                                    }
                                }
                                break;
                            case SLGraphServiceLib.SLTypeLicence.SLTypeLicence_Hardware_AVC_Encoder:
                                if (_cAVCIntelQSEncoders > 0)
                                {
                                    while (_cAVCIntelQSEncoders > 0)
                                    {
                                        slGraph.AddLicence(licence);
                                        _cAVCIntelQSEncoders--;
                                    }
                                }
                                break;
                            case SLGraphServiceLib.SLTypeLicence.SLTypeLicence_Hardware_HEVC_Encoder:
                                if (_cHEVCIntelQSEncoders > 0)
                                {
                                    while (_cHEVCIntelQSEncoders > 0)
                                    {
                                        slGraph.AddLicence(licence);
                                        _cHEVCIntelQSEncoders--;
                                    }
                                }
                                break;
                            case SLGraphServiceLib.SLTypeLicence.SLTypeLicence_Hardware_BeamCuda_AVC_Encoder:
                                if (_cAVCBCEncoders > 0)
                                {
                                    while (_cAVCBCEncoders > 0)
                                    {
                                        slGraph.AddLicence(licence);
                                        _cAVCBCEncoders--;
                                    }
                                }
                                break;
                            case SLGraphServiceLib.SLTypeLicence.SLTypeLicence_NvidiaHardware_HEVC_Encoder:
                                if (_cHEVCNVIDIAEncoders > 0)
                                {
                                    while (_cHEVCNVIDIAEncoders > 0)
                                    {
                                        slGraph.AddLicence(licence);
                                        _cHEVCNVIDIAEncoders--;
                                    }
                                }
                                break;
                            case SLGraphServiceLib.SLTypeLicence.SLTypeLicence_Software_Splicer:
                                if (_cSplicers > 0)
                                {
                                    while (_cSplicers > 0)
                                    {
                                        slGraph.AddLicence(licence);
                                        _cSplicers--;
                                    }
                                }
                                break;
                            case SLGraphServiceLib.SLTypeLicence.SLTypeLicence_NvidiaHardware_AM_AVC_Encoder:
                                if (_cAVCNVIDIAEncoder > 0)
                                {
                                    while (_cAVCNVIDIAEncoder > 0)
                                    {
                                        slGraph.AddLicence(licence);
                                        _cAVCNVIDIAEncoder--;
                                    }
                                }
                                break;
                            // Licence types without a counter are skipped, and the licence is
                            // still released.
                            default:
                                break;
                        }
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(licence);
                    }
                }
            }
            finally
            {
                // The licence manager is released before parsing starts, because everything after
                // this point works on the graph alone.
                Marshal.ReleaseComObject(licenceManager);
            }

            bool bCheckStreamsRes;
            // The readiness value that ParseProgram returns is ignored here. Only the stream check
            // decides whether loading continues, and a failed check throws so LoadConfiguration
            // reports error 4 and deletes the graph.
            ParseProgram(slGraph, out bCheckStreamsRes);
            if( ! bCheckStreamsRes)
            {
                throw new Exception("Some streams were not found.");
            }

            // Every enumerator starts as null so that the finally block releases only those that
            // were actually obtained.
            SLGraphInstanceLib.SLEnumTitleEngine enumTitleEngine = null;
            SLGraphInstanceLib.SLEnumTitleEngine enumTitleEngineBackUp = null;
            SLGraphInstanceLib.SLEnumEncoder enumEncoder = null;
            SLGraphInstanceLib.SLEnumEncoder enumEncoderBackup = null;
            SLGraphInstanceLib.SLEnumSplicer enumSplicer = null;
            try
            {
                // Two independent enumerators are taken for title engines and two for encoders,
                // and each is reset. They are passed to every input device in turn, so devices
                // share their positions across the loop.
                enumTitleEngine = slGraph.GetEnumTitleEngine();
                enumTitleEngine.Reset();

                enumTitleEngineBackUp = slGraph.GetEnumTitleEngine();
                enumTitleEngineBackUp.Reset();

                enumEncoder = slGraph.GetEnumEncoder();
                enumEncoder.Reset();

                enumEncoderBackup = slGraph.GetEnumEncoder();
                enumEncoderBackup.Reset();

                // The splicer enumerator exists only through ISLGraph2. Without that interface the
                // older LoadComponents overload runs and no splicer enumerator is passed.
                SLGraphInstanceLib.ISLGraph2 slGraph2 = slGraph as SLGraphInstanceLib.ISLGraph2;
                if (slGraph2 != null)
                {
                    enumSplicer = slGraph2.GetEnumSplicer();
                    enumSplicer.Reset();

                    foreach( InputDevice inpDevice in _inputDevices)
                    {
                        inpDevice.LoadComponents2(slGraph, enumTitleEngine, enumTitleEngineBackUp, enumEncoder, enumEncoderBackup, enumSplicer);
                    }
                }
                else
                {
                    foreach( InputDevice inpDevice in _inputDevices)
                    {
                        inpDevice.LoadComponents(slGraph, enumTitleEngine, enumTitleEngineBackUp, enumEncoder, enumEncoderBackup);
                    }
                }
            }
            finally
            {
                if (enumTitleEngine != null)
                {
                    Marshal.ReleaseComObject(enumTitleEngine);
                }
                if (enumTitleEngineBackUp != null)
                {
                    Marshal.ReleaseComObject(enumTitleEngineBackUp);
                }
                if (enumEncoder != null)
                {
                    Marshal.ReleaseComObject(enumEncoder);
                }
                if (enumEncoderBackup != null)
                {
                    Marshal.ReleaseComObject(enumEncoderBackup);
                }
                if (enumSplicer != null)
                {
                    Marshal.ReleaseComObject(enumSplicer);
                }
            }

            // Reached only when licensing, parsing, the stream check and component loading all
            // finished without an exception.
            slGraph.Start();
        }

        /// <summary>
        /// Considers only direct child elements named exactly "InputDevice"; text, comments and
        /// other elements are skipped. For example, with two devices marked HasClocks="True", the
        /// second one becomes _deviceWithClocks, and it also replaces an output device chosen
        /// earlier.
        /// </summary>
        private void LoadInputDevices(XmlNode xmlSection, SLGraphInstanceLib.ISLGraph slGraph)
        {
            foreach (XmlNode xmlInputDevice in xmlSection.ChildNodes)
            {
                if (xmlInputDevice.NodeType == XmlNodeType.Element && xmlInputDevice.Name == "InputDevice")
                {
                    InputDevice inputDevice = new InputDevice(this, slGraph, xmlInputDevice);
                    _inputDevices.Add(inputDevice);

                    XmlAttribute attribute = XmlHelper.GetAttributeByName(xmlInputDevice, "HasClocks");
                    if (attribute != null)
                    {
                        if (attribute.Value == "True")
                        {
                            _deviceWithClocks = inputDevice;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds output devices from XML only; this overload is used when the graph is not
        /// Running. A device with HasClocks exactly "True" becomes _deviceWithClocks, and a later
        /// input device with the same flag replaces it.
        /// </summary>
        private void LoadOutputDevices(XmlNode xmlSection)
        {
            foreach (XmlNode xmlOutputDevice in xmlSection.ChildNodes)
            {
                if (xmlOutputDevice.NodeType == XmlNodeType.Element && xmlOutputDevice.Name == "OutputDevice")
                {
                    OutputDevice outputDevice = new OutputDevice(this, xmlOutputDevice);
                    _outputDevices.Add(outputDevice);

                    XmlAttribute attribute = XmlHelper.GetAttributeByName(xmlOutputDevice, "HasClocks");
                    if (attribute != null)
                    {
                        if (attribute.Value == "True")
                        {
                            _deviceWithClocks = outputDevice;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Used for a Running graph. Each output device is constructed with the COM graph, and
        /// HasClocks is not read here.
        /// </summary>
        private void LoadOutputDevices(XmlNode xmlSection, SLGraphInstanceLib.ISLGraph slGraph)
        {
            foreach (XmlNode xmlOutputDevice in xmlSection.ChildNodes)
            {
                if (xmlOutputDevice.NodeType == XmlNodeType.Element && xmlOutputDevice.Name == "OutputDevice")
                {
                    _outputDevices.Add(new OutputDevice(this, slGraph, xmlOutputDevice));
                }
            }
        }

        /// <summary>
        /// Exact Guid equality against each device's ComponentId. ListPrograms uses it to map the
        /// class id of a parsed program's COM device back to the local model.
        /// </summary>
        public InputDevice GetInputDeviceByComponentId(Guid componentId)
        {
            foreach (InputDevice inputDevice in _inputDevices)
            {
                if (inputDevice.ComponentId == componentId)
                {
                    return inputDevice;
                }
            }
            return null;
        }

        /// <summary>
        /// Case-insensitive match using the current culture. A null id matches only a device whose
        /// Id is also null.
        /// </summary>
        public InputDevice GetInputDevice(string id)
        {
            foreach (InputDevice inputDevice in _inputDevices)
            {
                if (String.Compare(inputDevice.Id, id, true) == 0)
                {
                    return inputDevice;
                }
            }
            return null;
        }

        public OutputDevice GetOutputDevice(string id)
        {
            foreach (OutputDevice outputDevice in _outputDevices)
            {
                if (string.Compare(outputDevice.Id, id, true) == 0)
                {
                    return outputDevice;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds an output program by both its output device id and its own id, compared
        /// case-insensitively. For each input program it searches, in order: the program's own
        /// outputs, each title engine's outputs, the outputs of that title engine's encoders, the
        /// program's encoders' outputs, and its splicers' outputs. The first match is returned, and
        /// null means none matched.
        /// </summary>
        public OutputProgram GetOutputProgramById(string deviceId, string id)
        {
            foreach (InputDevice inputDevice in _inputDevices)
            {
                System.Collections.Generic.IEnumerator<InputProgram> itEnum_2 = inputDevice.GetProgramEnumerator();
                itEnum_2.Reset();
                while (itEnum_2.MoveNext())
                {
                    System.Collections.Generic.IEnumerator<OutputProgram> itEnum_3 = itEnum_2.Current.GetOutputProgramsEnumerator();
                    itEnum_3.Reset();
                    while (itEnum_3.MoveNext())
                    {
                        // Both the output device id and the program id must match; the same id
                        // under another device is skipped.
                        if (( string.Compare(itEnum_3.Current.OutputDevice.Id, deviceId, true) == 0) &&
                            ( string.Compare(itEnum_3.Current.Id, id, true) == 0))
                        {
                            return itEnum_3.Current;
                        }
                    }

                    System.Collections.Generic.IEnumerator<TitleEngine> itEnum_6 = itEnum_2.Current.GetTitleEnginesEnumerator();
                    itEnum_6.Reset();
                    while (itEnum_6.MoveNext())
                    {
                        itEnum_3 = itEnum_6.Current.GetOutputProgramsEnumerator();
                        itEnum_3.Reset();
                        while (itEnum_3.MoveNext())
                        {
                            if (( string.Compare(itEnum_3.Current.OutputDevice.Id, deviceId, true) == 0) &&
                                ( string.Compare(itEnum_3.Current.Id, id, true) == 0))
                            {
                                return itEnum_3.Current;
                            }
                        }

                        System.Collections.Generic.IEnumerator<Encoder> itEnum_7 = itEnum_6.Current.GetEncodersEnumerator();
                        while (itEnum_7.MoveNext())
                        {
                            itEnum_3 = itEnum_7.Current.GetOutputProgramsEnumerator();
                            itEnum_3.Reset();
                            while (itEnum_3.MoveNext())
                            {
                                if (( string.Compare(itEnum_3.Current.OutputDevice.Id, deviceId, true) == 0) &&
                                    ( string.Compare(itEnum_3.Current.Id, id, true) == 0))
                                {
                                    return itEnum_3.Current;
                                }
                            }
                        }
                    }

                    System.Collections.Generic.IEnumerator<Encoder> itEnum_7_2 = itEnum_2.Current.GetEncodersEnumerator();
                    itEnum_7_2.Reset();
                    while (itEnum_7_2.MoveNext())
                    {
                        itEnum_3 = itEnum_7_2.Current.GetOutputProgramsEnumerator();
                        itEnum_3.Reset();
                        while (itEnum_3.MoveNext())
                        {
                            if (( string.Compare(itEnum_3.Current.OutputDevice.Id, deviceId, true) == 0 ) &&
                                ( string.Compare(itEnum_3.Current.Id, id, true) == 0 ))
                            {
                                return itEnum_3.Current;
                            }
                        }
                    }

                    System.Collections.Generic.IEnumerator<Splicer> itEnum_4 = itEnum_2.Current.GetSplicersEnumerator();
                    itEnum_4.Reset();
                    while (itEnum_4.MoveNext())
                    {
                        itEnum_3 = itEnum_4.Current.GetOutputProgramsEnumerator();
                        itEnum_3.Reset();
                        while (itEnum_3.MoveNext())
                        {
                            if (( string.Compare(itEnum_3.Current.OutputDevice.Id, deviceId, true) == 0 ) &&
                                ( string.Compare(itEnum_3.Current.Id, id, true) == 0 ))
                            {
                                return itEnum_3.Current;
                            }
                        }
                    }
                } //while (itEnum_2.MoveNext())
            }
            return null;
        }

        /// <summary>
        /// Same search order as GetOutputProgramById, but it matches on the output device id and
        /// the numeric Index instead of the program id.
        /// </summary>
        public OutputProgram GetOutputProgram(string deviceId, uint index)
        {
            foreach (InputDevice inputDevice in _inputDevices)
            {
                System.Collections.Generic.IEnumerator<InputProgram> itEnum_2 = inputDevice.GetProgramEnumerator();
                itEnum_2.Reset();
                while (itEnum_2.MoveNext())
                {
                    System.Collections.Generic.IEnumerator<OutputProgram> itEnum_3 = itEnum_2.Current.GetOutputProgramsEnumerator();
                    itEnum_3.Reset();
                    while (itEnum_3.MoveNext())
                    {
                        if (( string.Compare(itEnum_3.Current.OutputDevice.Id, deviceId, true) == 0) &&
                            ( itEnum_3.Current.Index == index ) )
                        {
                            return itEnum_3.Current;
                        }
                    }

                    System.Collections.Generic.IEnumerator<TitleEngine> itEnum_6 = itEnum_2.Current.GetTitleEnginesEnumerator();
                    itEnum_6.Reset();
                    while (itEnum_6.MoveNext())
                    {
                        itEnum_3 = itEnum_6.Current.GetOutputProgramsEnumerator();
                        while (itEnum_3.MoveNext())
                        {
                            if (( string.Compare(itEnum_3.Current.OutputDevice.Id, deviceId, true) == 0) &&
                                ( itEnum_3.Current.Index == index ))
                            {
                                return itEnum_3.Current;
                            }
                        }

                        System.Collections.Generic.IEnumerator<Encoder> itEnum_7 = itEnum_6.Current.GetEncodersEnumerator();
                        itEnum_7.Reset();
                        while (itEnum_7.MoveNext())
                        {
                            itEnum_3 = itEnum_7.Current.GetOutputProgramsEnumerator();
                            itEnum_3.Reset();
                            while (itEnum_3.MoveNext())
                            {
                                if (( string.Compare(itEnum_3.Current.OutputDevice.Id, deviceId, true) == 0) &&
                                    ( itEnum_3.Current.Index == index ))
                                {
                                    return itEnum_3.Current;
                                }
                            }
                        }
                    }

                    System.Collections.Generic.IEnumerator<Encoder> itEnum_7_2 = itEnum_2.Current.GetEncodersEnumerator();
                    itEnum_7_2.Reset();
                    while (itEnum_7_2.MoveNext())
                    {
                        itEnum_3 = itEnum_7_2.Current.GetOutputProgramsEnumerator();
                        itEnum_3.Reset();
                        while (itEnum_3.MoveNext())
                        {
                            if (( string.Compare(itEnum_3.Current.OutputDevice.Id, deviceId, true) == 0) &&
                                ( itEnum_3.Current.Index == index ))
                            {
                                return itEnum_3.Current;
                            }
                        }
                    }

                    System.Collections.Generic.IEnumerator<Splicer> itEnum_4 = itEnum_2.Current.GetSplicersEnumerator();
                    itEnum_4.Reset();
                    while (itEnum_4.MoveNext())
                    {
                        itEnum_3 = itEnum_4.Current.GetOutputProgramsEnumerator();
                        itEnum_3.Reset();
                        while (itEnum_3.MoveNext())
                        {
                            if (( string.Compare(itEnum_3.Current.OutputDevice.Id, deviceId, true) == 0) &&
                                ( itEnum_3.Current.Index == index ))
                            {
                                return itEnum_3.Current;
                            }
                        }
                    }
                } //while (itEnum_2.MoveNext())
            }

            return null;
        }

        /// <summary>
        /// Asks each input program of each device in turn and returns the first title engine found.
        /// The id comparison happens inside InputProgram.GetTitleEngine.
        /// </summary>
        public TitleEngine GetTitleEngine(string id)
        {
            foreach (InputDevice current in _inputDevices)
            {
                System.Collections.Generic.IEnumerator<InputProgram> enumerator = current.GetProgramEnumerator();
                enumerator.Reset();
                while (enumerator.MoveNext())
                {
                    TitleEngine titleEngine = enumerator.Current.GetTitleEngine(id);
                    if (titleEngine != null)
                    {
                        return titleEngine;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Checks encoders attached directly to each input program before those under the program's
        /// title engines. Splicers are not searched.
        /// </summary>
        public Encoder GetEncoder(string id)
        {
            foreach (InputDevice current in _inputDevices)
            {
                System.Collections.Generic.IEnumerator<InputProgram> enumerator = current.GetProgramEnumerator();
                enumerator.Reset();
                while (enumerator.MoveNext())
                {
                    Encoder encoder = enumerator.Current.GetEncoder(id);
                    if (encoder != null)
                    {
                        return encoder;
                    }
                    System.Collections.Generic.IEnumerator<TitleEngine> enumerator2 = enumerator.Current.GetTitleEnginesEnumerator();
                    enumerator2.Reset();
                    while (enumerator2.MoveNext())
                    {
                        encoder = enumerator2.Current.GetEncoder(id);
                        if (encoder != null)
                        {
                            return encoder;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first splicer that any input program reports for the id, or null.
        /// </summary>
        public Splicer GetSplicer(string id)
        {
            foreach (InputDevice current in _inputDevices)
            {
                System.Collections.Generic.IEnumerator<InputProgram> enumerator = current.GetProgramEnumerator();
                enumerator.Reset();
                while (enumerator.MoveNext())
                {
                    Splicer splicer = enumerator.Current.GetSplicer(id);
                    if (splicer != null)
                    {
                        return splicer;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The four GetInputProgram overloads return the owning program from the first device that
        /// recognizes the component; how a device matches is up to InputDevice.
        /// </summary>
        public InputProgram GetInputProgram(TitleEngine titleEngine)
        {
            foreach (InputDevice current in _inputDevices)
            {
                InputProgram inputProgram = current.GetInputProgram(titleEngine);
                if (inputProgram != null)
                {
                    return inputProgram;
                }
            }
            return null;
        }

        public InputProgram GetInputProgram(Encoder encoder)
        {
            foreach (InputDevice current in _inputDevices)
            {
                InputProgram inputProgram = current.GetInputProgram(encoder);
                if (inputProgram != null)
                {
                    return inputProgram;
                }
            }
            return null;
        }

        public InputProgram GetInputProgram(Splicer splicer)
        {
            foreach (InputDevice current in _inputDevices)
            {
                InputProgram inputProgram = current.GetInputProgram(splicer);
                if (inputProgram != null)
                {
                    return inputProgram;
                }
            }
            return null;
        }

        public InputProgram GetInputProgram(OutputProgram outputProgram)
        {
            foreach (InputDevice current in _inputDevices)
            {
                InputProgram inputProgram = current.GetInputProgram(outputProgram);
                if (inputProgram != null)
                {
                    return inputProgram;
                }
            }
            return null;
        }

        /// <summary>
        /// Entry point for every request. Under _configurationLock it reads the top-level Request
        /// element of the request document and its Request attribute, then runs the handler whose
        /// name equals that value. It returns false when the element, the attribute or a matching
        /// handler is missing. Otherwise it returns the handler's own result.
        /// </summary>
        public bool ProcessRequest(XmlNode xmlObj, XmlDocument xmlDocReq, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            lock (_configurationLock)
            {
                XmlNode xmlRequestNode = XmlHelper.GetFirtsElementByName("Request", xmlDocReq.ChildNodes);
                if (xmlRequestNode == null)
                {
                    return false;
                }

                XmlAttribute attribute = XmlHelper.GetAttributeByName(xmlRequestNode, "Request");
                if (attribute == null)
                {
                    return false;
                }
                foreach (RequestHandler current in _requestHandlers)
                {
                    if (current.Name == attribute.Value)
                    {
                        // The handler receives the Request element itself, so child elements such
                        // as InputDevice or OutputDevice are looked up beneath it.
                        return current.Function(xmlRequestNode, xmlDocRes, xmlResult);
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Refused for a Running graph. It appends a Graph element named after the graph to
        /// xmlResult, holding the CPU settings and then each input and each output device's saved
        /// configuration. BeginTransaction calls it to build its snapshot.
        /// </summary>
        private bool GetConfiguration(XmlNode xmlRequest, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            if (_creationPurporse == GraphCreationPurpose.Running)
            {
                return false;
            }

            SLGraphServiceLib.SLGraphMgr slGraphMgr = new SLGraphServiceLib.SLGraphMgrClass();
            SLGraphInstanceLib.ISLGraph slGraph = null;
            try
            {
                slGraph = slGraphMgr.GetGraphByName(_graphName) as SLGraphInstanceLib.ISLGraph;
                if (slGraph == null)
                {
                    return false;
                }


                // The output mirrors the Graph element that LoadConfiguration accepts, which lets
                // CancelTransaction feed the snapshot straight back into it.
                var xmlGraphInfo = xmlResult.AppendChild(xmlDocRes.CreateElement("Graph"));
                XmlHelper.AppendAttribute(xmlGraphInfo, "Name", _graphName);

                GetCPUUsage(xmlDocRes, xmlGraphInfo, slGraph as SLGraphInstanceLib.ISLAffinityMaskEx);
                foreach (InputDevice inputDevice in _inputDevices)
                {
                    inputDevice.SaveConfiguration(slGraph, xmlDocRes, xmlGraphInfo);
                }

                foreach (OutputDevice outputDevice in _outputDevices)
                {
                    outputDevice.SaveConfiguration(xmlDocRes, xmlGraphInfo);
                }
            }
            finally
            {
                Marshal.ReleaseComObject(slGraphMgr);
                if (slGraph != null)
                {
                    Marshal.ReleaseComObject(slGraph);
                }
            }
            return true;
        }

        /// <summary>
        /// Accepted only for a Running graph. It stops the graph held by the manager; the graph
        /// stays registered under its name.
        /// </summary>
        private bool Stop(XmlNode xmlRequest, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            if (_creationPurporse != GraphCreationPurpose.Running)
            {
                return false;
            }

            SLGraphServiceLib.SLGraphMgr slGraphMgr = new SLGraphServiceLib.SLGraphMgrClass();
            SLGraphInstanceLib.ISLGraph slGraph = null;
            try
            {
                slGraph = slGraphMgr.GetGraphByName(_graphName) as SLGraphInstanceLib.ISLGraph;
                if (slGraph == null)
                {
                    return false;
                }
                slGraph.Stop();
            }
            finally
            {
                Marshal.ReleaseComObject(slGraphMgr);
                if (slGraph != null)
                {
                    Marshal.ReleaseComObject(slGraph);
                }
            }
            return true;
        }

        /// <summary>
        /// Accepted only for a Running graph. It writes a State attribute of "Stopped", "Running"
        /// or, for any other state value, "None".
        /// </summary>
        private bool GetState(XmlNode xmlRequest, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            if (_creationPurporse != GraphCreationPurpose.Running)
            {
                return false;
            }

            SLGraphServiceLib.SLGraphMgr slGraphMgr = new SLGraphServiceLib.SLGraphMgrClass();
            SLGraphInstanceLib.ISLGraph slGraph = null;
            try
            {
                slGraph = slGraphMgr.GetGraphByName(_graphName) as SLGraphInstanceLib.ISLGraph;
                if (slGraph == null)
                {
                    return false;
                }

                var state = slGraph.GetState();
                switch (state)
                {
                    case SLGraphInstanceLib.SLGraphState.SLStopped:
                    {
                        XmlHelper.AppendAttribute(xmlResult, "State", "Stopped");
                        break;
                    }
                    case SLGraphInstanceLib.SLGraphState.SLRunning:
                    {
                        XmlHelper.AppendAttribute(xmlResult, "State", "Running");
                        break;
                    }
                    default:
                    {
                        XmlHelper.AppendAttribute(xmlResult, "State", "None");
                        break;
                    }
                }
            }
            finally
            {
                Marshal.ReleaseComObject(slGraphMgr);
                if (slGraph != null)
                {
                    Marshal.ReleaseComObject(slGraph);
                }
            }
            return true;
        }

        /// <summary>
        /// Writes one Program element per parsed program, each with its input number, the Id of its
        /// local input device, and one Stream element per stream carrying the class id, PID, media
        /// type name, video or audio details and optional language. When the stream exposes program
        /// information, it also adds service attributes and Substream children with encoder
        /// settings. Errors inside a stream or a program are swallowed, so the listing goes on with
        /// the next one.
        /// </summary>
        private bool ListPrograms(SLGraphInstanceLib.ISLParser slGraph, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            uint num = 0;
            SLGraphInstanceLib.SLProgram prog = null;
            ushort pmtPID = 0, pcrPID = 0, streamPID = 0;
            int streamInfo = 0, bitrate = 0;
            string strname = string.Empty, strLang = null;
            SLGraphInstanceLib.SLEnumProgram slEnumProgram = null;

            try
            {
                slEnumProgram = slGraph.GetEnumProgram();
                slEnumProgram.Reset();
                while (true)
                {
                    // Programs are fetched one at a time until the enumerator hands back null.
                    slEnumProgram.Next(1, ref prog, ref num);
                    if (prog == null)
                    {
                        break;
                    }

                    SLGraphServiceLib.ISLPersist persistDevice = null;
                    try
                    {
                        XmlNode xmlProgram =  xmlResult.AppendChild(xmlDocRes.CreateElement("Program"));
                        XmlHelper.AppendAttribute(xmlProgram, "Number", prog.GetInputNumber().ToString(CultureInfo.InvariantCulture));

                        persistDevice = prog.GetInputDevice() as SLGraphServiceLib.ISLPersist;
                        // The COM input device's class id is mapped to the local model. If no
                        // local device matches, reading its Id throws and the catch skips the rest
                        // of that program.
                        InputDevice inputDevice = GetInputDeviceByComponentId(persistDevice.GetClassID());

                        XmlHelper.AppendAttribute(xmlProgram, "InputDevice", inputDevice.Id);

                        uint count = prog.GetCountStream();
                        for (uint i = 0; i < count; i++)
                        {
                            SLGraphInstanceLib.SLStream slStream = prog.GetStreamByIndex(i);
                            ISLStream stream = slStream as ISLStream;
                            SLGraphInstanceLib.ISLDSDProgramInfo2 programInfo = slStream as SLGraphInstanceLib.ISLDSDProgramInfo2;

                            AMMediaType pMediaType = null;
                            string strStreamLang = null;

                            // Language is optional: a failing GetLang leaves it null, and no
                            // Language attribute is written.
                            try
                            {
                                strStreamLang = slStream.GetLang();
                            }
                            catch
                            {
                            }

                            try
                            {
                                XmlNode xmlStream = xmlProgram.AppendChild(xmlDocRes.CreateElement("Stream"));

                                SLGraphServiceLib.ISLPersist persistDevice2 = stream as SLGraphServiceLib.ISLPersist;
                                XmlHelper.AppendAttribute(xmlStream, "Id", persistDevice2.GetClassID().ToString());
                                XmlHelper.AppendAttribute(xmlStream, "PID", stream.GetStreamPID().ToString(CultureInfo.InvariantCulture));

                                pMediaType = stream.GetMediaType();
                                // The major and sub type Guids are turned into a name by
                                // MediaType.GetNameByGuid.
                                XmlHelper.AppendAttribute(xmlStream, "Type", MediaType.GetNameByGuid(pMediaType.majorType, pMediaType.subType));

                                // Both helpers are called for every stream; which attributes each
                                // adds is decided inside StreamInfoHelper.
                                StreamInfoHelper.GetVideoStreamInfo(xmlStream, pMediaType);
                                StreamInfoHelper.GetAudioStreamInfo(xmlStream, pMediaType);

                                if (strStreamLang != null)
                                {
                                    XmlHelper.AppendAttribute(xmlStream, "Language", strStreamLang);
                                }

                                // Present only for streams that implement ISLDSDProgramInfo2.
                                // Other streams get no service attributes and no Substream
                                // children.
                                if (programInfo != null)
                                {
                                    try
                                    {
                                        int isScrambled = 0;
                                        byte ServiceType = 0;
                                        byte isRunning = 1;
                                        int iSIDEx = 0;
                                        strname = string.Empty;
                                        // If this call throws, the exception is swallowed and the
                                        // Name, IsScrambled, ServiceType and IsRunning attributes
                                        // are not written. Substreams are still listed.
                                        programInfo.GetProgramInfoEx(ref iSIDEx, ref pmtPID, ref pcrPID, ref strname, ref isScrambled, ref ServiceType, ref isRunning);

                                        XmlHelper.AppendAttribute(xmlStream, "Name", strname);
                                        XmlHelper.AppendAttribute(xmlStream, "IsScrambled", isScrambled.ToString(CultureInfo.InvariantCulture));
                                        XmlHelper.AppendAttribute(xmlStream, "ServiceType", ServiceType.ToString(CultureInfo.InvariantCulture));
                                        XmlHelper.AppendAttribute(xmlStream, "IsRunning", isRunning.ToString(CultureInfo.InvariantCulture));
                                    }
                                    catch (Exception ex)
                                    {
                                        string str = ex.Message;
                                    }

                                    int countStream = programInfo.GetCountStream();
                                    for (int j = 0; j < countStream; j++)
                                    {
                                        try
                                        {
                                            // The Substream element is appended before its data is
                                            // read, so a failure below leaves an empty or partial
                                            // Substream in the result.
                                            XmlNode xmlSubstream = xmlStream.AppendChild(xmlStream.OwnerDocument.CreateElement("Substream"));
                                            programInfo.GetStreamInfoByIndexEx(j, ref streamPID, ref streamInfo, ref strLang, ref bitrate);

                                            XmlHelper.AppendAttribute(xmlSubstream, "PID", streamPID.ToString(CultureInfo.InvariantCulture));
                                            XmlHelper.AppendAttribute(xmlSubstream, "StreamInfo", streamInfo.ToString(CultureInfo.InvariantCulture));
                                            XmlHelper.AppendAttribute(xmlSubstream, "Language", strLang);
                                            XmlHelper.AppendAttribute(xmlSubstream, "AvrBitRate", bitrate.ToString(CultureInfo.InvariantCulture));

                                            SLGraphInstanceLib.ISLDSDProgramInfo3 programInfo2 = programInfo as SLGraphInstanceLib.ISLDSDProgramInfo3;
                                            if (programInfo2 != null)
                                            {
                                                string strSetting = string.Empty;
                                                // Encoder settings come only through
                                                // ISLDSDProgramInfo3 and are looked up by the
                                                // substream PID.
                                                programInfo2.GetEncoderConfigByPid(streamPID, ref strSetting);

                                                // The returned fragment is wrapped to give it a
                                                // single root. For example "<A/>" becomes
                                                // "<Settings><A/></Settings>". If the text is not
                                                // well-formed, LoadXml throws and the catch drops
                                                // the settings for that substream.
                                                strSetting = string.Format("<{0}>{1}</{2}>", "Settings", strSetting, "Settings");

                                                XmlDocument xmlDocument = new XmlDocument();
                                                xmlDocument.LoadXml(strSetting);

                                                // The parsed element is imported because it belongs
                                                // to a different document than the response.
                                                xmlSubstream.AppendChild(xmlSubstream.OwnerDocument.ImportNode(xmlDocument.DocumentElement, true));
                                            }
                                        }
                                        catch (Exception ex2)
                                        {
                                            string str2 = ex2.Message;
                                        }
                                    }
                                }
                            }
                            catch
                            { }

                            // Runs after the stream's try/catch, so the media type is freed and
                            // the stream released even when writing its XML failed.
                            if (pMediaType != null )
                            {
                                Utils.FreeAMMediaType(pMediaType);
                            }
                            Marshal.ReleaseComObject(stream);
                        }
                    }
                    catch
                    {}
                    // The program and its device reference are released after each program,
                    // whether or not its listing succeeded.
                    Marshal.ReleaseComObject(prog);
                    if (persistDevice != null)
                    {
                        Marshal.ReleaseComObject(persistDevice);
                    }
                }
            }
            finally
            {
                if (slEnumProgram != null)
                {
                    Marshal.ReleaseComObject(slEnumProgram);
                }
            }
            return true;
        }

        /// <summary>
        /// Accepted only for a Configuration graph. It lists the programs currently known to the
        /// parser without parsing again. An exception is reported as error 11.
        /// </summary>
        private bool ListProgram(XmlNode xmlRequest, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            if (_creationPurporse != GraphCreationPurpose.Configuration)
            {
                return false;
            }

            SLGraphServiceLib.SLGraphMgr slGraphMgr = new SLGraphServiceLib.SLGraphMgrClass();
            SLGraphInstanceLib.ISLGraph slGraph = null;
            try
            {
                slGraph = slGraphMgr.GetGraphByName(_graphName) as SLGraphInstanceLib.ISLGraph;
                if (slGraph == null)
                {
                    return false;
                }
                return ListPrograms(slGraph as SLGraphInstanceLib.ISLParser, xmlDocRes, xmlResult);
            }
            catch (Exception ex)
            {
                XmlHelper.AddErrorDescription(xmlResult, 11, ex.Message);
                return false;
            }
            finally
            {
                Marshal.ReleaseComObject(slGraphMgr);
                if (slGraph != null)
                {
                    Marshal.ReleaseComObject(slGraph);
                }
            }
        }

        /// <summary>
        /// Accepted only for a Configuration graph. It runs a fresh parse and then lists the
        /// programs. The stream check result is ignored here, so the listing shows whatever the
        /// parser found. An exception is reported as error 10.
        /// </summary>
        private bool ParseProgram(XmlNode xmlRequest, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            if (_creationPurporse != GraphCreationPurpose.Configuration)
            {
                return false;
            }

            SLGraphServiceLib.SLGraphMgr slGraphMgr = new SLGraphServiceLib.SLGraphMgrClass();
            SLGraphInstanceLib.ISLGraph slGraph = null;
            try
            {
                slGraph = slGraphMgr.GetGraphByName(_graphName) as SLGraphInstanceLib.ISLGraph;
                if (slGraph == null)
                {
                    return false;
                }

                bool bCheckStreamRes;
                ParseProgram(slGraph, out bCheckStreamRes);
                return ListPrograms(slGraph as SLGraphInstanceLib.ISLParser, xmlDocRes, xmlResult);
            }
            catch (Exception ex)
            {
                XmlHelper.AddErrorDescription(xmlResult, 10, ex.Message);
                return false;
            }
            finally
            {
                Marshal.ReleaseComObject(slGraphMgr);
                if (slGraph != null)
                {
                    Marshal.ReleaseComObject(slGraph);
                }
            }
        }

        /// <summary>
        /// Runs the parser over the graph's inputs and waits for it to report ready. It returns
        /// whether the parser became ready before the polls ran out, and sets bCheckStreamsRes to
        /// false if any input device's CheckProgramsStreams fails. Any exception returns false. In
        /// that case bCheckStreamsRes keeps its value, which is still true unless a device check
        /// had already set it to false.
        /// </summary>
        private bool ParseProgram(SLGraphInstanceLib.ISLGraph slGraph, out bool bCheckStreamsRes)
        {
            bCheckStreamsRes = true;
            
            try
            {
                SLGraphInstanceLib.ISLParser slParser = slGraph as SLGraphInstanceLib.ISLParser;
                slParser.InitParser();
                slParser.Begin();

                bool isReady = false;
                // Polls every 100 ms while the parser is not ready. With the default 100 polls
                // that is at most about 10 seconds.
                for (int i = 0; i < _parsingLoopCount && slParser.IsReady() == 0; i++)
                {
                    System.Threading.Thread.Sleep(100);
                }

                // Readiness is read once more after the loop, so a parser that becomes ready
                // during the last sleep still counts as ready.
                isReady = (slParser.IsReady() != 0);
                slParser.End();

                // Check all input streams
                foreach( InputDevice inpDevice in _inputDevices )
                {
                    // Every device is checked even after one fails, so each device's check runs
                    // once per parse.
                    if (inpDevice.CheckProgramsStreams() == false)
                    {
                        bCheckStreamsRes = false;
                    }
                }

                return isReady;    
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Accepted only for a Configuration graph. It returns false if the named graph does not
        /// implement ISLAffinityMaskEx, and otherwise writes the priority and affinity attributes
        /// into xmlResult.
        /// </summary>
        private bool GetCPUUsage(XmlNode xmlRequest, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            if (_creationPurporse != GraphCreationPurpose.Configuration)
            {
                return false;
            }

            SLGraphServiceLib.SLGraphMgr slGraphMgr = new SLGraphServiceLib.SLGraphMgrClass();
            SLGraphInstanceLib.ISLAffinityMaskEx slGraph = null;
            try
            {
                slGraph = slGraphMgr.GetGraphByName(_graphName) as SLGraphInstanceLib.ISLAffinityMaskEx;
                if (slGraph == null)
                {
                    return false;
                }

                return GetCPUUsage(xmlDocRes, xmlResult, slGraph);
            }
            finally
            {
                Marshal.ReleaseComObject(slGraphMgr);
                if (slGraph != null)
                {
                    Marshal.ReleaseComObject(slGraph);
                }
            }
        }

        /// <summary>
        /// Accepted only for a Configuration graph. It applies ProcessPriority and
        /// ProcessAffinityMask from the request element to the named graph.
        /// </summary>
        private bool SetCPUUsage(XmlNode xmlRequest, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            if (_creationPurporse != GraphCreationPurpose.Configuration)
            {
                return false;
            }

            SLGraphServiceLib.SLGraphMgr slGraphMgr = new SLGraphServiceLib.SLGraphMgrClass();
            SLGraphInstanceLib.ISLAffinityMaskEx slGraph = null;
            try
            {
                slGraph = slGraphMgr.GetGraphByName(_graphName) as SLGraphInstanceLib.ISLAffinityMaskEx;
                if (slGraph == null)
                {
                    return false;
                }
                return SetCPUUsage(xmlRequest, slGraph);
            }
            finally
            {
                Marshal.ReleaseComObject(slGraphMgr);
                if (slGraph != null)
                {
                    Marshal.ReleaseComObject(slGraph);
                }
            }
        }

        /// <summary>
        /// Writes ProcessPriority, ProcessAffinityMask and SystemAffinityMask as invariant-culture
        /// decimal numbers. These are the attribute names that SetCPUUsage reads back.
        /// </summary>
        private bool GetCPUUsage(XmlDocument xmlDocRes, XmlNode xmlResult, SLGraphInstanceLib.ISLAffinityMaskEx slGraph)
        {
            uint value = 0;
            ulong proccessMask = 0;
            ulong systemMask = 0;
            slGraph.GetPriorityClass(ref value);
            slGraph.GetProcessAffinityMask64(ref proccessMask, ref systemMask);

            XmlHelper.AppendAttribute(xmlResult, "ProcessPriority", value.ToString(CultureInfo.InvariantCulture));
            XmlHelper.AppendAttribute(xmlResult, "ProcessAffinityMask", proccessMask.ToString(CultureInfo.InvariantCulture));
            XmlHelper.AppendAttribute(xmlResult, "SystemAffinityMask", systemMask.ToString(CultureInfo.InvariantCulture));

            return true;
        }

        /// <summary>
        /// Each attribute is optional, and one that is absent leaves that setting unchanged.
        /// LoadConfiguration also calls this on the Graph element, so the CPU settings in a loaded
        /// configuration take effect at load time.
        /// </summary>
        private bool SetCPUUsage(XmlNode xmlRequest, SLGraphInstanceLib.ISLAffinityMaskEx slGraph)
        {
            uint value = 0;
            ulong proccessMask = 0;
            ulong systemMask = 0;
            if (XmlHelper.GetUintAttribute(xmlRequest, "ProcessPriority", out value))
            {
                slGraph.SetPriorityClass(value);
            }

            if (XmlHelper.GetUlongAttribute(xmlRequest, "ProcessAffinityMask", out proccessMask))
            {
                ulong tmp = 0;
                slGraph.GetProcessAffinityMask64(ref tmp, ref systemMask);
                // The requested mask is limited to the system mask. For example, a requested mask
                // of 15 (binary 1111) with a system mask of 3 (binary 0011) sets 3.
                slGraph.SetProcessAffinityMask64(proccessMask & systemMask);
            }

            return true;
        }

        /// <summary>
        /// Refused for a Running graph or when a transaction is already open. It marks the
        /// transaction open and stores the current configuration, from GetConfiguration, under a
        /// Request root in _xmlTransactionDoc.
        /// </summary>
        private bool BeginTransaction(XmlNode xmlRequest, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            if (_creationPurporse == GraphCreationPurpose.Running || _bTransaction)
            {
                return false;
            }

            _bTransaction = true;
            _xmlTransactionDoc = new XmlDocument();
            // The Request root gives the snapshot the same shape as an incoming request, which is
            // the shape CancelTransaction expects when it looks for Request and then Graph.
            XmlNode xmlGraphInfo = _xmlTransactionDoc.AppendChild(_xmlTransactionDoc.CreateElement("Request"));

            return GetConfiguration(null, _xmlTransactionDoc, xmlGraphInfo);
        }

        /// <summary>
        /// Commits by simply dropping the snapshot. Changes already made to the graph and the
        /// device lists stay as they are.
        /// </summary>
        private bool EndTransaction(XmlNode xmlRequest, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            if (_creationPurporse == GraphCreationPurpose.Running || _bTransaction == false)
            {
                return false;
            }

            _bTransaction = false;
            _xmlTransactionDoc = null;
            return true;
        }

        /// <summary>
        /// Rolls back by deleting the named graph, clearing both device lists and calling
        /// LoadConfiguration with the snapshot's Graph element, which recreates the graph and the
        /// devices. The transaction flag is cleared first, so a failed rebuild still leaves no
        /// transaction open.
        /// </summary>
        private bool CancelTransaction(XmlNode xmlRequest, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            if (_creationPurporse == GraphCreationPurpose.Running || _bTransaction == false)
            {
                return false;
            }

            _bTransaction = false;
            SLGraphServiceLib.ISLGraphMgr mgr = null;
            try
            {
                mgr = new SLGraphServiceLib.SLGraphMgrClass();
                // Deletion failures are ignored so that the rebuild below is still attempted.
                mgr.DeleteGraphByName(_graphName);

            }
            catch
            {
            }
            if (mgr != null)
            {
                Marshal.ReleaseComObject(mgr);
            }

            // The lists are cleared before reloading, because LoadConfiguration appends devices
            // and does not remove existing ones.
            _inputDevices.Clear();
            _outputDevices.Clear();

            if (_xmlTransactionDoc == null)
            {
                return false;
            }
            XmlNode xmlRequestNode = XmlHelper.GetFirtsElementByName("Request", _xmlTransactionDoc.ChildNodes);
            if (xmlRequestNode == null)
            {
                return false;
            }

            XmlNode xmlGraph = XmlHelper.GetFirtsElementByName("Graph", xmlRequestNode.ChildNodes);
            // LoadConfiguration also replaces _initialConfiguration, so after a rollback
            // CheckChanges compares against the snapshot.
            bool res = LoadConfiguration(xmlGraph, xmlResult);
            
            _xmlTransactionDoc = null;

            return res;
        }

        /// <summary>
        /// Accepted only for a Configuration graph. It builds an output device from the first
        /// OutputDevice child of the request, writes it into the response through Save, and then
        /// adds it to the list.
        /// </summary>
        private bool AddOutputDevice(XmlNode xmlRequest, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            if (_creationPurporse != GraphCreationPurpose.Configuration)
            {
                return false;
            }

            XmlNode xmlOutputDevice = XmlHelper.GetFirtsElementByName("OutputDevice", xmlRequest.ChildNodes);
            if (xmlOutputDevice == null)
            {
                return false;
            }

            OutputDevice outputDevice = new OutputDevice(this, xmlOutputDevice);
            outputDevice.Save(xmlDocRes, xmlResult);
            _outputDevices.Add(outputDevice);

            return true;
        }

        /// <summary>
        /// Accepted only for a Configuration graph. It finds the output device by the Id attribute,
        /// case-insensitively, and first removes the output programs that refer to it from every
        /// input device. Only then is it removed from _outputDevices, so no program is left
        /// pointing at a device that is no longer in the list.
        /// </summary>
        private bool RemoveOutputDevice(XmlNode xmlRequest, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            if (_creationPurporse != GraphCreationPurpose.Configuration)
            {
                return false;
            }

            XmlNode xmlOutputDevice = XmlHelper.GetFirtsElementByName("OutputDevice", xmlRequest.ChildNodes);
            if (xmlOutputDevice == null)
            {
                return false;
            }

            XmlAttribute attribute = XmlHelper.GetAttributeByName(xmlOutputDevice, "Id");
            if (attribute == null)
            {
                return false;
            }

            OutputDevice outputDevice = GetOutputDevice(attribute.Value);
            if (outputDevice == null)
            {
                return false;
            }

            foreach (InputDevice inputDevice in _inputDevices)
            {
                inputDevice.RemoveOutputProgramsLocal(outputDevice);
            }
            _outputDevices.Remove(outputDevice);

            return true;
        }

        /// <summary>
        /// Accepted only for a Configuration graph. It writes every output device into the response
        /// in list order.
        /// </summary>
        private bool ListOutputDevices(XmlNode xmlRequest, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            if (_creationPurporse != GraphCreationPurpose.Configuration)
            {
                return false;
            }

            // Section list
            foreach (OutputDevice outputDevice in _outputDevices)
            {
                outputDevice.Save(xmlDocRes, xmlResult);
            }

            return true;
        }

        /// <summary>
        /// Accepted only for a Configuration graph. It constructs the input device with the named
        /// graph from the first InputDevice child of the request. Save writes it to the response
        /// before it is added to the list, so an exception in construction or Save leaves the list
        /// unchanged.
        /// </summary>
        private bool AddInputDevice(XmlNode xmlRequest, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            if (_creationPurporse != GraphCreationPurpose.Configuration)
            {
                return false;
            }

            SLGraphServiceLib.SLGraphMgr slGraphMgr = new SLGraphServiceLib.SLGraphMgrClass();
            SLGraphInstanceLib.ISLGraph slGraph = null;
            try
            {
                slGraph = slGraphMgr.GetGraphByName(_graphName) as SLGraphInstanceLib.ISLGraph;
                if (slGraph == null)
                {
                    return false;
                }

                XmlNode xmlInputDevice = XmlHelper.GetFirtsElementByName("InputDevice", xmlRequest.ChildNodes);
                if (xmlInputDevice == null)
                {
                    return false;
                }

                InputDevice inputDevice = new InputDevice(this, slGraph, xmlInputDevice);
                inputDevice.Save(slGraph, xmlDocRes, xmlResult);
                _inputDevices.Add(inputDevice);
            }
            finally
            {
                Marshal.ReleaseComObject(slGraphMgr);
                if (slGraph != null)
                {
                    Marshal.ReleaseComObject(slGraph);
                }
            }
            return true;
        }

        /// <summary>
        /// Accepted only for a Configuration graph. It looks up the input device by the Id
        /// attribute, case-insensitively. It drops that device's output programs and removes it
        /// from the list, then removes the matching COM input device, found by ComponentId, from
        /// the graph.
        /// </summary>
        private bool RemoveInputDevice(XmlNode xmlRequest, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            if (_creationPurporse != GraphCreationPurpose.Configuration)
            {
                return false;
            }

            SLGraphServiceLib.SLGraphMgr slGraphMgr = new SLGraphServiceLib.SLGraphMgrClass();
            SLGraphInstanceLib.ISLGraph slGraph = null;
            SLGraphServiceLib.ISLInputDevice slInputDevice = null;
            try
            {
                slGraph = slGraphMgr.GetGraphByName(_graphName) as SLGraphInstanceLib.ISLGraph;
                if (slGraph == null)
                {
                    return false;
                }

                XmlNode xmlInputDevice = XmlHelper.GetFirtsElementByName("InputDevice", xmlRequest.ChildNodes);
                if (xmlInputDevice == null)
                {
                    return false;
                }

                XmlAttribute attribute = XmlHelper.GetAttributeByName(xmlInputDevice, "Id");
                if (attribute == null)
                {
                    return false;
                }

                InputDevice inputDevice = GetInputDevice(attribute.Value);
                if (inputDevice == null)
                {
                    return false;
                }

                inputDevice.RemoveOutputProgramsLocal();

                _inputDevices.Remove(inputDevice);

                // The COM device is looked up after the local removal. If no COM device matches,
                // the local model is still gone and the method returns true.
                slInputDevice = InputDevice.GetInputDevice(slGraph, inputDevice.ComponentId);
                if (slInputDevice != null)
                {
                    slGraph.RemoveInputDevice(slInputDevice);
                }
            }
            finally
            {
                Marshal.ReleaseComObject(slGraphMgr);
                if (slGraph != null)
                {
                    Marshal.ReleaseComObject(slGraph);
                }
                if (slInputDevice != null)
                {
                    Marshal.ReleaseComObject(slInputDevice);
                }
            }
            return true;
        }

        /// <summary>
        /// Accepted only for a Configuration graph. Each input device writes itself into the
        /// response using the named graph; the method returns false if the graph cannot be found.
        /// </summary>
        private bool ListInputDevices(XmlNode xmlRequest, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            if (_creationPurporse != GraphCreationPurpose.Configuration)
            {
                return false;
            }

            SLGraphServiceLib.ISLGraphMgr slGraphMgr = new SLGraphServiceLib.SLGraphMgrClass();
            SLGraphInstanceLib.ISLGraph slGraph = slGraphMgr.GetGraphByName(_graphName) as SLGraphInstanceLib.ISLGraph;

            // Section list
            if (slGraph == null)
            {
                return false;
            }

            foreach (InputDevice inputDevice in _inputDevices)
            {
                inputDevice.Save(slGraph, xmlDocRes, xmlResult);
            }

            return true;
        }

        /// <summary>
        /// Accepted for every purpose. It rebuilds the configuration just as GetConfiguration does,
        /// but in a private document, and compares it with _initialConfiguration through
        /// XmlHelper.CompareXml. It writes Changed="False" when they compare equal and
        /// Changed="True" otherwise.
        /// </summary>
        private bool CheckChanges(XmlNode xmlRequest, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            SLGraphServiceLib.SLGraphMgr slGraphMgr = new SLGraphServiceLib.SLGraphMgrClass();
            SLGraphInstanceLib.ISLGraph slGraph = null;
            try
            {
                slGraph = slGraphMgr.GetGraphByName(_graphName) as SLGraphInstanceLib.ISLGraph;
                if (slGraph == null)
                {
                    return false;
                }

                var tempDoc = new System.Xml.XmlDocument();
                XmlNode xmlNewGraph = tempDoc.AppendChild(tempDoc.CreateElement("Graph"));
                XmlHelper.AppendAttribute(xmlNewGraph, "Name", _graphName);

                GetCPUUsage(tempDoc, xmlNewGraph, slGraph as SLGraphInstanceLib.ISLAffinityMaskEx);
                foreach (var inputDevice in _inputDevices)
                {
                    inputDevice.SaveConfiguration(slGraph, tempDoc, xmlNewGraph);
                }

                foreach (var outputDevice in _outputDevices)
                {
                    outputDevice.SaveConfiguration(tempDoc, xmlNewGraph);
                }

                var tempDoc2 = new XmlDocument();
                tempDoc2.LoadXml(_initialConfiguration);
                // The extra argument passes the element and attribute name pairs Settings/Name,
                // Param/Name and Enum/Name to CompareXml; how they affect the comparison is
                // decided inside XmlHelper.
                if (XmlHelper.CompareXml(tempDoc.ChildNodes, tempDoc2.ChildNodes, new string[][] {
                                                                                                    new string[] {"Settings", "Name"},
                                                                                                    new string[] {"Param", "Name"},
                                                                                                    new string[] {"Enum", "Name"}
                                                                                                }))
                {
                    XmlHelper.AppendAttribute(xmlResult, "Changed", "False");
                }
                else
                {
                    XmlHelper.AppendAttribute(xmlResult, "Changed", "True");
                }
            }
            finally
            {
                Marshal.ReleaseComObject(slGraphMgr);
                if (slGraph != null)
                {
                    Marshal.ReleaseComObject(slGraph);
                }
            }

            return true;
        }

        /// <summary>
        /// Pairs a request name with the method that handles it. Both values are set once in the
        /// constructor and cannot be changed from outside.
        /// </summary>
        private class RequestHandler
        {
            public string Name
            {
                get;
                private set;
            }

            public RequestProcessingDelegate Function
            {
                get;
                private set;
            }

            public RequestHandler(string name, RequestProcessingDelegate function)
            {
                Name = name;
                Function = function;
            }
        }
    }
}
