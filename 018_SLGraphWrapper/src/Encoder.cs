/*
 * Holds one encoder's video and audio settings, parsed from XML, together with the output programs
 * fed by it. The constructor and SetConfiguration check the type and preset ids against the graph
 * manager, and the constructor also registers the matching encoder kind on the graph.
 * LoadComponents later claims a free native encoder of that kind, records its class id, pushes the
 * combined settings to it, attaches it to the parent and loads each output program. GetStatistics
 * relies on that class id to find the native encoder again. ProcessRequest and Save share one lock
 * so requests and serialization don't interleave. EncoderPreset reads a preset file's id and
 * serves its configuration, optionally in a localized form.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Runtime.InteropServices;
using SLStreamCapture;

namespace SLGraphWrapper
{
    internal class Encoder
    {
        /// <summary>
        /// Owning graph. It supplies the encoder type lookup through GraphManager, resolves output
        /// devices by id, and gives the graph name used to find the native graph.
        /// </summary>
        Graph _graph;
        /// <summary>
        /// Output programs linked to this encoder. AddOutputProgram and LoadLinks also add each one
        /// to its device's OutputPrograms list, so removals have to keep both lists in step.
        /// </summary>
        List<OutputProgram> _outputPrograms = new List<OutputProgram>();

        /// <summary>
        /// Class id of the native encoder claimed in LoadComponents. It stays Guid.Empty until
        /// then, and GetStatistics passes it to GetEncoder.
        /// </summary>
        Guid _componentId = Guid.Empty;

        string _id;
        EncoderType _videoEncoderType;
        EncoderPreset _videoEncoderPreset;
        /// <summary>
        /// Markup returned by XmlHelper.GetChildsXml for the Settings part of the Video element. It
        /// is null-checked before use and wrapped in a Root element whenever it is reparsed.
        /// </summary>
        string _videoEncoderConfiguration;

        EncoderType _audioEncoderType;
        EncoderPreset _audioEncoderPreset;
        string _audioEncoderConfiguration;

        /// <summary>
        /// When createNew is true the id is a fresh GUID, otherwise it is read from the Id
        /// attribute. The Type attribute is required, because its Value is read without a null
        /// check, while Preset is optional.
        /// </summary>
        public Encoder(Graph graph, XmlNode xmlEncoder, bool createNew)
        {
            _graph = graph;
            _id = createNew == true ? Guid.NewGuid().ToString() : XmlHelper.GetAttributeByName(xmlEncoder, "Id").Value;

            try
            {
                XmlNode xmlEncoderConfigVideo = XmlHelper.GetFirtsElementByName("Video", xmlEncoder.ChildNodes);
                _videoEncoderType = _graph.GraphManager.getEncoderTypeById(XmlHelper.GetAttributeByName(xmlEncoderConfigVideo, "Type").Value);
                // The type must be known and of Video data type, so an audio type id placed under
                // Video is rejected here.
                if (_videoEncoderType == null || _videoEncoderType.DataType != EncoderDataType.Video)
                    throw new Exception("Unknown video encoder type.");

                // The preset stays null when the attribute is absent. If the attribute is present,
                // it must name one of this type's presets.
                _videoEncoderPreset = null;
                XmlAttribute xmlAttr = XmlHelper.GetAttributeByName(xmlEncoderConfigVideo, "Preset");
                if (xmlAttr != null)
                {
                    _videoEncoderPreset = _videoEncoderType.getPresetsById(xmlAttr.Value);
                    if (_videoEncoderPreset == null)
                        throw new Exception("Unknown video encoder preset.");
                }

                _videoEncoderConfiguration = XmlHelper.GetChildsXml(xmlEncoderConfigVideo, "Settings");

                XmlNode xmlEncoderConfigAudio = XmlHelper.GetFirtsElementByName("Audio", xmlEncoder.ChildNodes);
                _audioEncoderType = _graph.GraphManager.getEncoderTypeById(XmlHelper.GetAttributeByName(xmlEncoderConfigAudio, "Type").Value);
                if (_audioEncoderType == null || _audioEncoderType.DataType != EncoderDataType.Audio)
                    throw new Exception("Unknown audio encoder type.");

                _audioEncoderPreset = null;
                xmlAttr = XmlHelper.GetAttributeByName(xmlEncoderConfigAudio, "Preset");
                if (xmlAttr != null)
                {
                    _audioEncoderPreset = _audioEncoderType.getPresetsById(xmlAttr.Value);
                    if (_audioEncoderPreset == null)
                        throw new Exception("Unknown audio encoder preset.");
                }

                _audioEncoderConfiguration = XmlHelper.GetChildsXml(xmlEncoderConfigAudio, "Settings");

                // Maps the video type id to the graph's matching Add call. Ids are compared
                // case-sensitively here but case-insensitively in LoadComponents. A type the
                // manager accepts but this list lacks still throws. The audio type plays no part
                // in this choice.
                if (_videoEncoderType.Id == "MPEG2" || _videoEncoderType.Id == "SL_MPEG2")
                    graph.AddMPEG2Encoder();
                else if (_videoEncoderType.Id == "AVC" || _videoEncoderType.Id == "SL_AVC")
                    graph.AddAVCEncoder();
                else if (_videoEncoderType.Id == "HEVC")
                    graph.AddHEVCEncoder();
                else if (_videoEncoderType.Id == "AVC_INTEL_QS")
                    graph.AddAVCIntelQSEncoder();
                else if (_videoEncoderType.Id == "MPEG2_INTEL_QS")
                    graph.AddMPEG2IntelQSEncoder();
                else if (_videoEncoderType.Id == "HEVC_INTEL_QS")
                    graph.AddHEVCIntelQSEncoder();
                else if (_videoEncoderType.Id == "AVC_BC")
                    graph.AddAVCBCEncoder();
                else if (_videoEncoderType.Id == "HEVC_NVIDIA")
                    graph.AddHEVCNVIDIAEncoder();
                else if (_videoEncoderType.Id == "AVC_NVIDIA")
                    graph.AddAVCNVIDIAEncoder();
                else
                    throw new Exception("Unknown encoder type.");
            }
            catch { throw; }
        }

        /// <summary>
        /// Taken by ProcessRequest and Save so that SetConfiguration cannot change fields while
        /// Save is writing them.
        /// </summary>
        private readonly object _configurationLock = new object();

        public string Id
        {
            get
            {
                return _id;
            }
        }

        public EncoderType VideoEncoderType
        {
            get
            {
                return _videoEncoderType;
            }
        }

        public EncoderType AudioEncoderType
        {
            get
            {
                return _audioEncoderType;
            }
        }

        /// <summary>
        /// Walks the native encoders from the first and returns the first one whose ISLPersist
        /// class id equals componentId, or null when the enumeration ends. Each non-matching
        /// encoder is released here, but the returned one belongs to the caller, who must release
        /// it. An exception from GetClassID counts as no match.
        /// </summary>
        public static SLGraphInstanceLib.SLEncoder GetEncoder(SLGraphInstanceLib.ISLGraph slGraph, Guid componentId)
        {
            SLGraphInstanceLib.SLEnumEncoder enumEncoder = slGraph.GetEnumEncoder();

            try
            {
                uint fetched = 0;
                SLGraphInstanceLib.SLEncoder encoder = null;

                // Resets the enumerator so the search covers every encoder whatever its earlier
                // position.
                enumEncoder.Reset();
                while (true)
                {
                    enumEncoder.Next(1, ref encoder, ref fetched);
                    // The end of the enumeration is detected by a null encoder, not by the fetched
                    // count.
                    if (encoder == null)
                        break;
                    SLGraphServiceLib.ISLPersist persist = encoder as SLGraphServiceLib.ISLPersist;
                    try
                    {
                        if (persist != null && persist.GetClassID() == componentId)
                        {
                            return encoder;
                        }
                    }
                    catch { }
                    Marshal.ReleaseComObject(encoder);
                }
                return null;
            }
            finally
            {
                Marshal.ReleaseComObject(enumEncoder);
            }
        }

        /// <summary>
        /// Reads the Request attribute of the first Request element and dispatches on its exact
        /// value. It returns false when the element or attribute is missing or the name is unknown.
        /// Exceptions from SetConfiguration propagate to the caller.
        /// </summary>
        public bool ProcessRequest(XmlNode xmlObj, XmlDocument xmlDocReq, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            lock (_configurationLock)
            {
                XmlNode xmlRequest = XmlHelper.GetFirtsElementByName("Request", xmlDocReq.ChildNodes);
                if (xmlRequest == null)
                    return false;
                XmlAttribute xmlRet = XmlHelper.GetAttributeByName(xmlRequest, "Request");
                if (xmlRet == null)
                    return false;
                if (xmlRet.Value == "GetConfiguration")
                    return GetConfiguration(xmlResult);
                else if (xmlRet.Value == "SetConfiguration")
                    return SetConfiguration(xmlRequest);
                else if (xmlRet.Value == "GetStatistics")
                    return GetStatistics(xmlResult);
                else if (xmlRet.Value == "AddOutputProgram")
                    return AddOutputProgram(xmlRequest, xmlDocRes, xmlResult);
                else if (xmlRet.Value == "RemoveOutputProgram")
                    return RemoveOutputProgram(xmlRequest, xmlDocRes, xmlResult);
                return false;
            }
        }

        /// <summary>
        /// Writes a Video and an Audio child, each with Type, an optional Preset and the stored
        /// settings copied in. This is the same shape as Save, without the Id and the output
        /// programs.
        /// </summary>
        private bool GetConfiguration(XmlNode xmlResult)
        {
            XmlNode xmlVideo = xmlResult.AppendChild(xmlResult.OwnerDocument.CreateElement("Video"));
            XmlHelper.AppendAttribute(xmlVideo, "Type", _videoEncoderType.Id);
            if (_videoEncoderPreset != null)
                XmlHelper.AppendAttribute(xmlVideo, "Preset", _videoEncoderPreset.Id);
            if (_videoEncoderConfiguration != null)
            {
                XmlDocument videoConfig = new XmlDocument();
                // The settings string may hold several sibling elements, which LoadXml would
                // reject without one enclosing root.
                videoConfig.LoadXml("<Root>" + _videoEncoderConfiguration + "</Root>");
                XmlHelper.CopyNode(xmlVideo.OwnerDocument, xmlVideo, videoConfig.DocumentElement);
            }

            XmlNode xmlAudio = xmlResult.AppendChild(xmlResult.OwnerDocument.CreateElement("Audio"));
            XmlHelper.AppendAttribute(xmlAudio, "Type", _audioEncoderType.Id);
            if (_audioEncoderPreset != null)
                XmlHelper.AppendAttribute(xmlAudio, "Preset", _audioEncoderPreset.Id);
            if (_audioEncoderConfiguration != null)
            {
                XmlDocument videoConfig = new XmlDocument();
                videoConfig.LoadXml("<Root>" + _audioEncoderConfiguration + "</Root>");
                XmlHelper.CopyNode(xmlAudio.OwnerDocument, xmlAudio, videoConfig.DocumentElement);
            }

            return true;
        }

        /// <summary>
        /// Checks the video and audio parts into locals first, using the same rules as the
        /// constructor. Unlike the constructor, it adds nothing to the graph.
        /// </summary>
        private bool SetConfiguration(XmlNode xmlRequest)
        {
            XmlNode xmlEncoderConfigVideo = XmlHelper.GetFirtsElementByName("Video", xmlRequest.ChildNodes);
            EncoderType videoEncoderType = _graph.GraphManager.getEncoderTypeById(XmlHelper.GetAttributeByName(xmlEncoderConfigVideo, "Type").Value);
            if (videoEncoderType == null || videoEncoderType.DataType != EncoderDataType.Video)
                throw new Exception("Unknown video encoder type.");

            EncoderPreset videoEncoderPreset = null;
            XmlAttribute xmlAttr = XmlHelper.GetAttributeByName(xmlEncoderConfigVideo, "Preset");
            if (xmlAttr != null)
            {
                videoEncoderPreset = videoEncoderType.getPresetsById(xmlAttr.Value);
                if (videoEncoderPreset == null)
                    throw new Exception("Unknown video encoder preset.");
            }

            XmlNode xmlEncoderConfigAudio = XmlHelper.GetFirtsElementByName("Audio", xmlRequest.ChildNodes);
            EncoderType audioEncoderType = _graph.GraphManager.getEncoderTypeById(XmlHelper.GetAttributeByName(xmlEncoderConfigAudio, "Type").Value);
            if (audioEncoderType == null || audioEncoderType.DataType != EncoderDataType.Audio)
                throw new Exception("Unknown audio encoder type.");

            EncoderPreset audioEncoderPreset = null;
            xmlAttr = XmlHelper.GetAttributeByName(xmlEncoderConfigAudio, "Preset");
            if (xmlAttr != null)
            {
                audioEncoderPreset = audioEncoderType.getPresetsById(xmlAttr.Value);
                if (audioEncoderPreset == null)
                    throw new Exception("Unknown audio encoder preset.");
            }

            // Fields are assigned only after both parts pass, so a rejected request leaves the
            // previous configuration unchanged.
            _videoEncoderType = videoEncoderType;
            _videoEncoderPreset = videoEncoderPreset;
            _videoEncoderConfiguration = XmlHelper.GetChildsXml(xmlEncoderConfigVideo, "Settings");

            _audioEncoderType = audioEncoderType;
            _audioEncoderPreset = audioEncoderPreset;
            _audioEncoderConfiguration = XmlHelper.GetChildsXml(xmlEncoderConfigAudio, "Settings");

            return true;
        }

        /// <summary>
        /// Creates a graph manager, finds the graph by name, finds the encoder by _componentId and
        /// stores the string from ISLDeviceStatistics as the Statistics attribute. It returns false
        /// if the graph or encoder is not found. The finally block releases each COM reference it
        /// got, on every path.
        /// </summary>
        private bool GetStatistics(XmlNode xmlResult)
        {
            SLGraphServiceLib.ISLGraphMgr mgr = new SLGraphServiceLib.SLGraphMgrClass();
            SLGraphInstanceLib.ISLGraph slGraph = null;
            SLGraphInstanceLib.SLEncoder encoder = null;

            try
            {
                slGraph = mgr.GetGraphByName(_graph.GraphName) as SLGraphInstanceLib.ISLGraph;
                if (slGraph == null)
                    return false;
                encoder = GetEncoder(slGraph, _componentId);
                if (encoder == null)
                    return false;
                string statistics = (slGraph as SLGraphInstanceLib.ISLDeviceStatistics).GetStatistics(encoder);
                XmlHelper.AppendAttribute(xmlResult, "Statistics", statistics);
                return true;
            }
            finally
            {
                if (encoder != null)
                    Marshal.ReleaseComObject(encoder);
                if (slGraph != null)
                    Marshal.ReleaseComObject(slGraph);
                Marshal.ReleaseComObject(mgr);
            }
        }

        /// <summary>
        /// The OutputDevice attribute names the target device. A new program built from the request
        /// goes into both the device's list and this encoder's list, and its id is returned in the
        /// Id attribute. It returns false if the attribute or device is missing.
        /// </summary>
        private bool AddOutputProgram(XmlNode xmlRequest, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            XmlAttribute xmlAttOD = XmlHelper.GetAttributeByName(xmlRequest, "OutputDevice");
            if (xmlAttOD == null)
                return false;
            OutputDevice outputDevice = _graph.GetOutputDevice(xmlAttOD.Value);
            if (outputDevice == null)
                return false;
            OutputProgram outputProgram = new OutputProgram(outputDevice, xmlRequest);
            outputDevice.OutputPrograms.Add(outputProgram);
            _outputPrograms.Add(outputProgram);
            XmlHelper.AppendAttribute(xmlResult, "Id", outputProgram.Id);
            return true;
        }

        /// <summary>
        /// Number is the index passed to GetOutputProgramByIndex. It returns false if the attribute
        /// is missing, Number is missing or not a uint, the device is unknown or there is no
        /// program at that index. Otherwise the program is removed from both lists.
        /// </summary>
        private bool RemoveOutputProgram(XmlNode xmlRequest, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            XmlAttribute xmlAttOD = XmlHelper.GetAttributeByName(xmlRequest, "OutputDevice");
            if (xmlAttOD == null)
                return false;
            uint number = 0;
            if (XmlHelper.GetUintAttribute(xmlRequest, "Number", out number) == false)
                return false;
            OutputDevice outputDevice = _graph.GetOutputDevice(xmlAttOD.Value);
            if (outputDevice == null)
                return false;
            OutputProgram outputProgram = outputDevice.GetOutputProgramByIndex(number);
            if (outputProgram == null)
                return false;
            outputDevice.OutputPrograms.Remove(outputProgram);
            _outputPrograms.Remove(outputProgram);
            return true;
        }

        /// <summary>
        /// Returns a live enumerator over the list. Changing the list during enumeration makes
        /// MoveNext throw InvalidOperationException.
        /// </summary>
        public IEnumerator<OutputProgram> GetOutputProgramsEnumerator()
        {
            return _outputPrograms.GetEnumerator();
        }

        public bool ContainsOutputPrograms(OutputProgram outputProgram)
        {
            return _outputPrograms.Contains(outputProgram);
        }

        /// <summary>
        /// Creates one program for each OutputDevice child element, matched by name
        /// case-insensitively, and links it into both lists. Children without an Id, or whose
        /// device the graph cannot resolve, are skipped silently, so their links are kept only if
        /// the devices already exist.
        /// </summary>
        public void LoadLinks(XmlNode xmlEncoder)
        {
            foreach (XmlNode xmlObj in xmlEncoder)
            {
                if (xmlObj.NodeType != XmlNodeType.Element)
                    continue;
                if (string.Compare(xmlObj.Name, "OutputDevice", true) == 0)
                {
                    XmlAttribute xmlAttId = XmlHelper.GetAttributeByName(xmlObj, "Id");
                    if (xmlAttId == null)
                        continue;
                    OutputDevice outputDevice = _graph.GetOutputDevice(xmlAttId.Value);
                    if (outputDevice == null)
                        continue;
                    OutputProgram outputProgram = new OutputProgram(outputDevice, xmlObj);
                    _outputPrograms.Add(outputProgram);
                    outputDevice.OutputPrograms.Add(outputProgram);
                }
            }
        }

        /// <summary>
        /// Maps the video type id to the native encoder type, case-insensitively. It then takes the
        /// first native encoder of that type with no output programs and records its class id. Next
        /// it sends the video settings followed by the audio settings to it as one string through
        /// ISLConfig.Set, and attaches it to slParent. Finally it has each output program load its
        /// components with this encoder.
        /// </summary>
        public void LoadComponents(SLGraphInstanceLib.ISLGraph slGraph, SLGraphInstanceLib.SLEnumEncoder slMPEG2Enum, SLGraphInstanceLib.SLEnumEncoder slAVCEnum, object slParent)
        {
            uint fetched = 0;
            SLGraphInstanceLib.SLEncoder slEncoder = null;
            SLGraphInstanceLib.SLEnumEncoder slEnumEncoder = null;
            try
            {
                SLGraphInstanceLib.SLTypeEncoder slEncoderType;

                slEnumEncoder = slGraph.GetEnumEncoder();

                if (string.Compare(_videoEncoderType.Id, "MPEG2", true) == 0 || string.Compare(_videoEncoderType.Id, "SL_MPEG2", true) == 0)
                    slEncoderType = SLGraphInstanceLib.SLTypeEncoder.SLTypeEncoderMPEG2;
                else if (string.Compare(_videoEncoderType.Id, "AVC", true) == 0 || string.Compare(_videoEncoderType.Id, "SL_AVC", true) == 0)
                    slEncoderType = SLGraphInstanceLib.SLTypeEncoder.SLTypeEncoderAVC;
                else if (string.Compare(_videoEncoderType.Id, "HEVC", true) == 0)
                    slEncoderType = SLGraphInstanceLib.SLTypeEncoder.SLTypeEncoderHEVC;
                else if (string.Compare(_videoEncoderType.Id, "AVC_INTEL_QS", true) == 0)
                    slEncoderType = SLGraphInstanceLib.SLTypeEncoder.SLTypeEncoderAVCIntelQS;
                else if (string.Compare(_videoEncoderType.Id, "MPEG2_INTEL_QS", true) == 0)
                    slEncoderType = SLGraphInstanceLib.SLTypeEncoder.SLTypeEncoderMPEG2IntelQS;
                else if (string.Compare(_videoEncoderType.Id, "HEVC_INTEL_QS", true) == 0)
                    slEncoderType = SLGraphInstanceLib.SLTypeEncoder.SLTypeEncoderHEVCIntelQS;
                else if (string.Compare(_videoEncoderType.Id, "AVC_BC", true) == 0)
                    slEncoderType = SLGraphInstanceLib.SLTypeEncoder.SLTypeEncoderAVCBC;
                else if (string.Compare(_videoEncoderType.Id, "HEVC_NVIDIA", true) == 0)
                    slEncoderType = SLGraphInstanceLib.SLTypeEncoder.SLTypeEncoderHEVCNVIDIA;
                else if (string.Compare(_videoEncoderType.Id, "AVC_NVIDIA", true) == 0)
                    slEncoderType = SLGraphInstanceLib.SLTypeEncoder.SLTypeEncoderAVCNVIDIA;
                else
                    throw new Exception("Unknown encoder type: " + _videoEncoderType.Id + ".");

                // Throws if the enumeration ends without a match. Each rejected encoder is
                // released and set to null so the finally block doesn't release it a second time.
                while (true)
                {
                    slEnumEncoder.Next(1, ref slEncoder, ref fetched);
                    if (slEncoder == null)
                        throw new Exception("There is no required encoder");
                    if (IsEncoderUsed(slEncoder) == false && slEncoder.GetEcoderType() == slEncoderType)
                    {
                        _componentId = (slEncoder as SLGraphServiceLib.ISLPersist).GetClassID();
                        break;
                    }
                    Marshal.ReleaseComObject(slEncoder);
                    slEncoder = null;
                }

                (slEncoder as SLGraphServiceLib.ISLConfig).Set(_videoEncoderConfiguration + _audioEncoderConfiguration);

                // The parent is used as an SLProgram if possible, otherwise as an SLTitleEngine.
                // If it is neither, the encoder is not attached, but the output programs are still
                // loaded.
                SLGraphInstanceLib.SLProgram slProgEnc = slParent as SLGraphInstanceLib.SLProgram;
                if (slProgEnc != null)
                {
                    slProgEnc.AddEncoder(slEncoder);
                }
                else
                {
                    SLGraphInstanceLib.SLTitleEngine slTitFactory = slParent as SLGraphInstanceLib.SLTitleEngine;
                    if (slTitFactory != null)
                        slTitFactory.AddEncoder(slEncoder);
                }

                foreach (OutputProgram outputProgram in _outputPrograms)
                    outputProgram.LoadComponents(slGraph, slEncoder);
            }
            finally
            {
                // Releases this method's references to the enumerator and the chosen encoder on
                // every path, including after a throw.
                if (slEnumEncoder != null)
                    Marshal.ReleaseComObject(slEnumEncoder);
                if (slEncoder != null)
                    Marshal.ReleaseComObject(slEncoder);
            }
        }

        /// <summary>
        /// Reports used when the encoder's output program enumeration yields at least one program.
        /// Any exception also counts as used, so an encoder that fails this check is never claimed.
        /// </summary>
        private bool IsEncoderUsed(SLGraphInstanceLib.SLEncoder slEncoder)
        {
            try
            {
                uint outputProgramFetched;
                SLGraphInstanceLib.SLOutputProgram outputProgram;
                SLGraphInstanceLib.SLEnumOutputProgram enumOutputProgram = slEncoder.GetEnumOutputProgram();
                enumOutputProgram.Next(1, out outputProgram, out outputProgramFetched);
                return outputProgram != null;
            }
            catch { }
            return true;
        }

        /// <summary>
        /// Appends an Encoder element with Id, Video and Audio, built like GetConfiguration, then
        /// lets each output program save itself under it. It always returns true.
        /// </summary>
        public bool Save(XmlDocument xmlDoc, XmlNode xmlEncoders)
        {
            lock (_configurationLock)
            {
                XmlNode xmlEncoder = xmlEncoders.AppendChild(xmlDoc.CreateElement("Encoder"));
                XmlHelper.AppendAttribute(xmlEncoder, "Id", _id);
                XmlNode xmlVideo = xmlEncoder.AppendChild(xmlEncoder.OwnerDocument.CreateElement("Video"));
                XmlHelper.AppendAttribute(xmlVideo, "Type", _videoEncoderType.Id);
                if (_videoEncoderPreset != null)
                    XmlHelper.AppendAttribute(xmlVideo, "Preset", _videoEncoderPreset.Id);
                if (_videoEncoderConfiguration != null)
                {
                    XmlDocument videoConfig = new XmlDocument();
                    videoConfig.LoadXml("<Root>" + _videoEncoderConfiguration + "</Root>");
                    XmlHelper.CopyNode(xmlDoc, xmlVideo, videoConfig.DocumentElement);
                }

                XmlNode xmlAudio = xmlEncoder.AppendChild(xmlEncoder.OwnerDocument.CreateElement("Audio"));
                XmlHelper.AppendAttribute(xmlAudio, "Type", _audioEncoderType.Id);
                if (_audioEncoderPreset != null)
                    XmlHelper.AppendAttribute(xmlAudio, "Preset", _audioEncoderPreset.Id);
                if (_audioEncoderConfiguration != null)
                {
                    XmlDocument videoConfig = new XmlDocument();
                    videoConfig.LoadXml("<Root>" + _audioEncoderConfiguration + "</Root>");
                    XmlHelper.CopyNode(xmlDoc, xmlAudio, videoConfig.DocumentElement);
                }

                foreach (OutputProgram outputProgram in _outputPrograms)
                    outputProgram.SaveConfiguration(xmlDoc, xmlEncoder);

                return true;
            }
        }

        /// <summary>
        /// Drops this device's programs from this encoder's list only, leaving the device's own
        /// list untouched. It collects them first because removing inside a foreach over the same
        /// list would throw.
        /// </summary>
        public void RemoveOutputProgramsLocal(OutputDevice outputDevice)
        {
            List<OutputProgram> removeOutputPrograms = new List<OutputProgram>();
            foreach (OutputProgram outputProgram in _outputPrograms)
            {
                if (outputProgram.OutputDevice == outputDevice)
                    removeOutputPrograms.Add(outputProgram);
            }
            foreach (OutputProgram outputProgram in removeOutputPrograms)
                _outputPrograms.Remove(outputProgram);
        }

        /// <summary>
        /// The converse of the overload above: it removes each of this encoder's programs from its
        /// device's list but keeps them in this encoder's list.
        /// </summary>
        public void RemoveOutputProgramsLocal()
        {
            foreach (OutputProgram outputProgram in _outputPrograms)
            {
                outputProgram.OutputDevice.OutputPrograms.Remove(outputProgram);
            }
        }
    }

    /// <summary>
    /// The constructor loads the preset file at once to read the required Id attribute of its root
    /// element.
    /// </summary>
    internal class EncoderPreset
    {
        string _configFile;
        string _id;

        public EncoderPreset(string configFile)
        {
            _configFile = configFile;
            XmlDocument configDoc = new XmlDocument();
            configDoc.Load(configFile);
            _id = XmlHelper.GetAttributeByName(configDoc.DocumentElement, "Id").Value;
        }

        public string Id
        {
            get
            {
                return _id;
            }
        }

        /// <summary>
        /// When a language is given, it tries a file of the same name in a language subfolder, for
        /// example presets/x.xml with de giving presets/de/x.xml. That file is used only if its
        /// root element is named Preset, compared case-insensitively. Any failure while loading it
        /// is ignored and falls back to the default file.
        /// </summary>
        public void getConfig(string language, XmlNode xmlResult)
        {
            bool isPreset = false;

            if (language != null)
            {
                try
                {
                    string presetLang = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(_configFile), language, System.IO.Path.GetFileName(_configFile));
                    XmlDocument configDoc = new XmlDocument();
                    configDoc.Load(presetLang);
                    if (string.Compare(configDoc.DocumentElement.Name, "Preset", true) == 0)
                    {
                        XmlHelper.CopyNode(xmlResult.OwnerDocument, xmlResult, configDoc.DocumentElement);
                        isPreset = true;
                    }
                }
                catch { }
            }

            XmlDocument doc = new XmlDocument();
            doc.Load(_configFile);
            // Transformation always comes from the default file, even when the localized file
            // supplied the rest of the configuration.
            XmlNode xmlTms = XmlHelper.GetFirtsElementByName("Transformation", doc.DocumentElement.ChildNodes);

            if (!isPreset)
                XmlHelper.CopyNode(xmlResult.OwnerDocument, xmlResult, doc.DocumentElement);
            XmlHelper.AppendNode(xmlResult.OwnerDocument, xmlResult, xmlTms);
        }
    }
}
