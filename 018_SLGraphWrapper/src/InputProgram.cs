/*
 * Represents one program of an input device: it holds that program's streams, each with a Use
 * flag, and the title engines, encoders, splicers and output programs attached to it. The
 * constructor reads the streams from saved XML, and LoadLinks later rebuilds the attached objects
 * from the same Program element. ProcessRequest runs add, remove, SetConfiguration and
 * GetStreamsInfo requests one at a time under a lock. CheckStreams, UpdateStreams and
 * GetStreamsInfo look up the live graph by name and the program by _index, read its streams
 * through COM, and release every COM object they obtain in finally blocks. LoadComponents and
 * LoadComponents2 push the stored Use flags and languages onto the live streams, then hand the
 * same live program to each attached object.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Xml;
using System.Globalization;
using System.Runtime.InteropServices;
using SLStreamCapture;


namespace SLGraphWrapper
{
    /// <summary>
    /// Each instance is bound to the Graph and InputDevice passed to its constructor. Every live
    /// lookup goes through those two objects plus _index, so _index must name the right program
    /// before CheckStreams, UpdateStreams or LoadComponents runs.
    /// </summary>
    internal class InputProgram
    {
        #region Data Members
        /// <summary>
        /// Taken from the Id attribute when it is present, otherwise set to a new GUID string, so
        /// Save and SaveConfiguration always have an Id to write.
        /// </summary>
        private string _id;
        /// <summary>
        /// Stays null when no Name attribute was given; both save methods then omit the Name
        /// attribute.
        /// </summary>
        private string _name;

        private InputDevice _inputDevice;
        private Graph _graph;

        /// <summary>
        /// Zero is a valid program number, so _index alone cannot show whether a Number was ever
        /// supplied. Live lookups still use the default 0 when none was given.
        /// </summary>
        private uint _index;
        /// <summary>
        /// Cleared once a Number is read, either by the constructor or by SetConfiguration. Save
        /// and SaveConfiguration write Number only after it has been cleared.
        /// </summary>
        private bool _indexNotSet = true;

        /// <summary>
        /// Maps each stream to its Use flag. Lookups by PID scan the entries in order instead of
        /// hashing. CheckStreams copies matched entries by their existing key instance, which is
        /// what lets its ContainsKey test find them.
        /// </summary>
        private Dictionary<ProgramStream, bool> _streams = new Dictionary<ProgramStream, bool>();

        /// <summary>
        /// Every output program added here by AddOutputProgram or LoadLinks is also added to its
        /// OutputDevice.OutputPrograms. The remove paths touch one list, the other, or both, as
        /// each method shows.
        /// </summary>
        private List<OutputProgram> _outputPrograms = new List<OutputProgram>();
        private List<TitleEngine> _titleEngines = new List<TitleEngine>();
        private List<Encoder> _encoders = new List<Encoder>();
        private List<Splicer> _splicers = new List<Splicer>();

        // lock for setconfiguration operations
        private object _configurationLock = new object();

        #endregion //Data Members

        #region Constructors

        /// <summary>
        /// The constructor reads only XML and makes no graph or COM calls, so it works before the
        /// live graph exists.
        /// </summary>
        public InputProgram(Graph graph, InputDevice inputDevice, XmlNode xmlInputProgram)
        {
            _graph = graph;
            _inputDevice = inputDevice;

            // The index flag is cleared only when Number parses as an unsigned integer. Otherwise
            // it stays set and Number is left out when saving.
            if (XmlHelper.GetUintAttribute(xmlInputProgram, "Number", out _index))
                _indexNotSet = false;

            if (XmlHelper.GetAttributeByName(xmlInputProgram, "Id") != null)
                _id = XmlHelper.GetAttributeByName(xmlInputProgram, "Id").Value;
            else
                _id = Guid.NewGuid().ToString();

            XmlAttribute attName = XmlHelper.GetAttributeByName(xmlInputProgram, "Name");
            if (attName != null)
                _name = attName.Value;

            // Streams are appended to the dictionary, which is still empty at this point during
            // construction.
            LoadStreams(xmlInputProgram);
        }

        /// <summary>
        /// Reads the direct Stream children of the node (name matched case-insensitively) into
        /// _streams. An element without a parseable PID is skipped together with its substreams.
        /// Because entries are appended, SetConfiguration clears the dictionary before calling
        /// this.
        /// </summary>
        private void LoadStreams(XmlNode xmlInputProgram)
        {
            foreach (XmlNode xmlStream in xmlInputProgram)
            {
                // Comment, text and whitespace nodes are skipped by the NodeType test, so only
                // real Stream elements count.
                if (xmlStream.NodeType == XmlNodeType.Element && string.Compare(xmlStream.Name, "Stream", true) == 0)
                {
                    string type = null;
                    XmlAttribute attType = XmlHelper.GetAttributeByName(xmlStream, "Type");
                    if (attType != null)
                        type = attType.Value;

                    string language = null;
                    XmlAttribute attLanguage = XmlHelper.GetAttributeByName(xmlStream, "Language");
                    if (attLanguage != null)
                        language = attLanguage.Value;

                    bool use = false;
                    XmlAttribute attUse = XmlHelper.GetAttributeByName(xmlStream, "Use");
                    // Only the exact text "1" marks a stream as used. Values such as "true" or "
                    // 1" leave it unused.
                    if (attUse != null && attUse.Value == "1")
                        use = true;

                    string name = string.Empty;
                    XmlAttribute attName = XmlHelper.GetAttributeByName(xmlStream, "Name");
                    if (attName != null)
                        name = attName.Value;

                    // int.TryParse sets the out value to 0 when it fails, so a malformed
                    // IsScrambled reads the same as a missing one. ServiceType and IsRunning below
                    // behave the same way, and a value above 255 also gives 0 for those bytes.
                    int isScrambled = 0;
                    attName = XmlHelper.GetAttributeByName(xmlStream, "IsScrambled");
                    if (attName != null)
                        int.TryParse(attName.Value, out isScrambled);

                    byte serviceType = 0;
                    attName = XmlHelper.GetAttributeByName(xmlStream, "ServiceType");
                    if (attName != null)
                        byte.TryParse(attName.Value, out serviceType);

                    byte isRunning = 0;
                    attName = XmlHelper.GetAttributeByName(xmlStream, "IsRunning");
                    if (attName != null)
                        byte.TryParse(attName.Value, out isRunning);

                    uint id;
                    if (XmlHelper.GetUintAttribute(xmlStream, "PID", out id))
                    {
                        // The Use flag is stored as the dictionary value rather than in
                        // ProgramStream. This is why Save reads it from the pair.
                        ProgramStream streamByPID = new ProgramStream(id, type, language, name, isScrambled, serviceType, isRunning);
                        _streams.Add(streamByPID, use);

                        // Substreams are added to the instance already stored as a key, so they
                        // show up through the dictionary entry.
                        LoadSubstreams(streamByPID, xmlStream);
                    }
                }
            }
        }

        /// <summary>
        /// Only Substream elements that have both PID and StreamInfo are kept. AvrBitRate defaults
        /// to 0 when it is absent. Language defaults to an empty string when it is absent.
        /// </summary>
        private void LoadSubstreams(ProgramStream stream, XmlNode xmlStream)
        {
            foreach (XmlNode xmlSubstream in xmlStream)
            {
                if (xmlSubstream.NodeType == XmlNodeType.Element && string.Compare(xmlSubstream.Name, "Substream", true) == 0)
                {
                    uint streamInfo;
                    uint streamPID;

                    string language = string.Empty;
                    uint avrBitRate = 0;
                    string settings = string.Empty;

                    // Settings is read before the PID and StreamInfo test, so it is fetched even
                    // for substreams that are then dropped.
                    settings = XmlHelper.GetChildsXml(xmlSubstream, "Settings");

                    if (XmlHelper.GetUintAttribute(xmlSubstream, "PID", out streamPID) &&
                        XmlHelper.GetUintAttribute(xmlSubstream, "StreamInfo", out streamInfo))
                    {
                        XmlHelper.GetUintAttribute(xmlSubstream, "AvrBitRate", out avrBitRate);

                        XmlAttribute attLanguage = XmlHelper.GetAttributeByName(xmlSubstream, "Language");
                        if (attLanguage != null)
                            language = attLanguage.Value;

                        // The uint values are cast to int. In the default unchecked context, a
                        // StreamInfo or AvrBitRate above int.MaxValue becomes negative.
                        stream.Substreams.Add(new ProgramSubstream(
                            streamPID, (int)streamInfo, language, (int)avrBitRate, settings));
                    }
                }
            }
        }

        #endregion //Constructors

       #region Properties

        internal string Id
        {
            get { return _id; }
        }

        /// <summary>
        /// Returns 0 when no Number has been set. Callers cannot tell this apart from a real
        /// program 0.
        /// </summary>
        internal uint Index
        {
            get { return _index; }
        }

        #endregion //Properties

        #region Methods

        /// <summary>
        /// List&lt;T&gt;.GetEnumerator returns a struct, and the as cast boxes it. The caller then
        /// advances one shared boxed copy, which is what lets UpdateOutputStreams call Reset and
        /// MoveNext through the interface. Changing _encoders while the enumerator is in use makes
        /// MoveNext throw InvalidOperationException. The other Get...Enumerator methods below work
        /// the same way.
        /// </summary>
        public IEnumerator<Encoder> GetEncodersEnumerator()
        {
            return _encoders.GetEnumerator() as IEnumerator<Encoder>;
        }

        /// <summary>
        /// List.Contains uses Encoder's Equals, which is reference equality unless Encoder
        /// overrides it.
        /// </summary>
        public bool ContainsEncoder(Encoder encoder)
        {
            return _encoders.Contains(encoder);
        }

        public IEnumerator<Splicer> GetSplicersEnumerator()
        {
            return _splicers.GetEnumerator() as IEnumerator<Splicer>;
        }
        
        public bool ContainsSplicer(Splicer splicer)
        {
            return _splicers.Contains(splicer);
        }

        public IEnumerator<TitleEngine> GetTitleEnginesEnumerator()
        {
            return _titleEngines.GetEnumerator() as IEnumerator<TitleEngine>;
        }

        public bool ContainsTitleEngine(TitleEngine titleEngine)
        {
            return _titleEngines.Contains(titleEngine);
        }

        public IEnumerator<OutputProgram> GetOutputProgramsEnumerator()
        {
            return _outputPrograms.GetEnumerator() as IEnumerator<OutputProgram>;
        }

        public bool ContainsOutputProgram(OutputProgram outputProgram)
        {
            return _outputPrograms.Contains(outputProgram);
        }
        
        /// <summary>
        /// Unlike the methods above, this returns Dictionary's struct enumerator unboxed. A caller
        /// must keep it in a local variable, because advancing a copy leaves the original at its
        /// start.
        /// </summary>
        public Dictionary<ProgramStream, bool>.Enumerator GetStreamsEnumerator()
        {
            return _streams.GetEnumerator();
        }
        
        /// <summary>
        /// A linear scan that returns the first title engine whose Id matches case-insensitively,
        /// or null when none does. GetEncoder and GetSplicer search their lists the same way.
        /// </summary>
        public TitleEngine GetTitleEngine(string id)
        {
            foreach (TitleEngine titleEngine in _titleEngines)
                if (string.Compare(titleEngine.Id, id, true) == 0)
                    return titleEngine;

            return null;
        }

        public Encoder GetEncoder(string id)
        {
            foreach (Encoder encoder in _encoders)
                if (string.Compare(encoder.Id, id, true) == 0)
                    return encoder;

            return null;
        }

        public Splicer GetSplicer(string id)
        {
            foreach (Splicer splicer in _splicers)
                if (string.Compare(splicer.Id, id, true) == 0)
                    return splicer;

            return null;
        }

        /// <summary>
        /// The lock makes requests on this instance run one at a time. If a handler throws, the
        /// exception leaves this method, and the lock statement still releases the lock. The result
        /// node is filled only by the handlers that write to it.
        /// </summary>
        public bool ProcessRequest(XmlNode xmlObj, XmlDocument xmlDocReq, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            lock (_configurationLock)
            {
                // The request is read from the first Request element among the request document's
                // top-level nodes, not from xmlObj.
                XmlNode xmlRequest = XmlHelper.GetFirtsElementByName("Request", xmlDocReq.ChildNodes);
                if (xmlRequest == null)
                    return false;

                XmlAttribute attRequest = XmlHelper.GetAttributeByName(xmlRequest, "Request");
                if (attRequest == null)
                    return false;

                // Request names are compared with ==, which is case-sensitive. A name that matches
                // none of these branches returns false and leaves xmlResult unchanged.
                if (attRequest.Value == "AddTitleEngine")
                    return AddTitleEngine(xmlRequest, xmlDocRes, xmlResult);

                if (attRequest.Value == "RemoveTitleEngine")
                    return RemoveTitleEngine(xmlRequest, xmlDocRes, xmlResult);

                if (attRequest.Value == "AddEncoder")
                    return AddEncoder(xmlRequest, xmlDocRes, xmlResult);

                if (attRequest.Value == "RemoveEncoder")
                    return RemoveEncoder(xmlRequest, xmlDocRes, xmlResult);

                if (attRequest.Value == "AddSplicer")
                    return AddSplicer(xmlRequest, xmlDocRes, xmlResult);

                if (attRequest.Value == "RemoveSplicer")
                    return RemoveSplicer(xmlRequest, xmlDocRes, xmlResult);

                if (attRequest.Value == "AddOutputProgram")
                    return AddOutputProgram(xmlRequest, xmlDocRes, xmlResult);

                if (attRequest.Value == "RemoveOutputProgram")
                    return RemoveOutputProgram(xmlRequest, xmlDocRes, xmlResult);

                if (attRequest.Value == "SetConfiguration")
                    return SetConfiguration(xmlRequest, xmlDocRes, xmlResult);

                if (attRequest.Value == "GetStreamsInfo")
                    return GetStreamsInfo(xmlResult);

                return false;
            }
        }
        
        /// <summary>
        /// Replaces this program's number, name and stream list with the values in the request,
        /// then checks them against the live graph. The returned bool is the result of
        /// CheckStreams.
        /// </summary>
        private bool SetConfiguration(XmlNode xmlRequest, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            XmlAttribute attNum = XmlHelper.GetAttributeByName(xmlRequest, "Number");
            if (attNum != null)
            {
                // Convert.ToUInt32 throws on a negative or non-numeric value. This happens before
                // the try below, so such a request leaves ProcessRequest as an exception instead
                // of returning false with an error description.
                _index = Convert.ToUInt32(attNum.Value, CultureInfo.InvariantCulture);
                _indexNotSet = false;
            }

            XmlAttribute attName = XmlHelper.GetAttributeByName(xmlRequest, "Name");
            if (attName != null)
                _name = attName.Value;

            // Clearing first means any stream left out of the request is dropped. Its Use flag
            // survives only if CheckStreams finds the stream live and it is listed again here.
            _streams.Clear();

            LoadStreams(xmlRequest);

            try
            {
                if (CheckStreams())
                    return true;
                else
                    return false;
            }
            catch (Exception e)
            {
                // Any exception from the live check is turned into error code 1 with the exception
                // message in the result node. The cleared and reloaded stream list is kept as it
                // is.
                XmlHelper.AddErrorDescription(xmlResult, 1, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Rebuilds a stream's substreams from live COM data. A null info object returns before the
        /// Clear, so the existing substreams are kept as they are. Otherwise every substream is
        /// replaced, in the order the COM index gives them.
        /// </summary>
        private void LoadSubstreams(ProgramStream stream, SLGraphInstanceLib.ISLDSDProgramInfo2 dsdProgInfo2)
        {
            if (dsdProgInfo2 == null)
                return;

            int countStream = dsdProgInfo2.GetCountStream();

            stream.Substreams.Clear();
            for (int i = 0; i < countStream; i++)
            {
                ushort pid = 0;
                int streamInfo = 0;
                string lang = string.Empty;
                int avrBitRate = 0;

                string xml = "";

                dsdProgInfo2.GetStreamInfoByIndexEx(i, ref pid, ref streamInfo, ref lang, ref avrBitRate);

                // ISLDSDProgramInfo3 is optional. When the object does not implement it, the
                // settings XML stays an empty string for each substream.
                SLGraphInstanceLib.ISLDSDProgramInfo3 dsdProgInfo3 = dsdProgInfo2 as SLGraphInstanceLib.ISLDSDProgramInfo3;
                if (dsdProgInfo3 != null)
                    dsdProgInfo3.GetEncoderConfigByPid(pid, ref xml);

                stream.Substreams.Add(new ProgramSubstream(pid, streamInfo, lang, avrBitRate, xml));
            }
        }

        /// <summary>
        /// Appends one Substream element per COM index to xmlStream, each with PID, StreamInfo,
        /// Language and AvrBitRate attributes. It returns false only when the info object is null.
        /// Its one caller ignores the result.
        /// </summary>
        private bool GetSubstreamsInfo(XmlNode xmlStream, SLGraphInstanceLib.ISLDSDProgramInfo2 dsdProgInfo2)
        {
            if (dsdProgInfo2 == null)
                return false;

            int countStream = dsdProgInfo2.GetCountStream();
            for (int i = 0; i < countStream; i++)
            {
                // The element is appended before its data is read, so it is already in the result
                // tree even if a later call fails.
                XmlNode xmlSubstream = xmlStream.AppendChild(xmlStream.OwnerDocument.CreateElement("Substream"));

                ushort pid = 0;
                int streamInfo = 0;
                string lang = string.Empty;
                int avrBitRate = 0;

                dsdProgInfo2.GetStreamInfoByIndexEx(i, ref pid, ref streamInfo, ref lang, ref avrBitRate);

                XmlHelper.AppendAttribute(xmlSubstream, "PID", pid.ToString(CultureInfo.InvariantCulture));
                XmlHelper.AppendAttribute(xmlSubstream, "StreamInfo", streamInfo.ToString(CultureInfo.InvariantCulture));
                XmlHelper.AppendAttribute(xmlSubstream, "Language", lang);
                XmlHelper.AppendAttribute(xmlSubstream, "AvrBitRate", avrBitRate.ToString(CultureInfo.InvariantCulture));

                SLGraphInstanceLib.ISLDSDProgramInfo3 dsdProgInfo3 = dsdProgInfo2 as SLGraphInstanceLib.ISLDSDProgramInfo3;
                if (dsdProgInfo3 != null)
                {
                    try
                    {
                        string settings = string.Empty;
                        dsdProgInfo3.GetEncoderConfigByPid(pid, ref settings);

                        // Wraps the fragment so it parses as one document. For example, "<A/>"
                        // becomes "<Settings><A/></Settings>", and an empty string becomes
                        // "<Settings></Settings>".
                        settings = String.Format("<{0}>{1}</{2}>", "Settings", settings, "Settings");

                        XmlDocument xmlSettings = new XmlDocument();
                        // With a null XmlResolver, LoadXml does not fetch external DTDs or
                        // entities while parsing the settings text.
                        xmlSettings.XmlResolver = null;
                        xmlSettings.LoadXml(settings);

                        // A node from another XmlDocument cannot be appended directly, because
                        // XmlNode.AppendChild throws ArgumentException for it, so it is imported
                        // deep into the response document first. A parse failure only drops the
                        // Settings child; the Substream attributes stay.
                        XmlNode xmlImported = xmlSubstream.OwnerDocument.ImportNode(xmlSettings.DocumentElement, true);
                        xmlSubstream.AppendChild(xmlImported);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Writes one Stream element per live stream into xmlResult. It returns false when the
        /// graph or program cannot be found, and true otherwise, even when every stream failed to
        /// read. It reads the live graph only and does not change _streams.
        /// </summary>
        private bool GetStreamsInfo(XmlNode xmlResult)
        {
            SLGraphServiceLib.SLGraphMgrClass opMgr = new SLGraphServiceLib.SLGraphMgrClass();
            SLGraphInstanceLib.ISLGraph graph = null;
            SLGraphInstanceLib.SLProgram program = null;

            try
            {
                graph = opMgr.GetGraphByName(_graph.GraphName) as SLGraphInstanceLib.ISLGraph;
                if (graph == null)
                    return false;

                program = _inputDevice.GetProgramByIndex(graph, _index);
                if (program == null)
                    return false;

                uint countStream = program.GetCountStream();
                for (uint i = 0; i < countStream; i++)
                {
                    // The Stream element is appended before the stream is queried. If a later call
                    // throws and the outer catch swallows it, an empty or partly filled Stream
                    // element stays in the result.
                    XmlNode xmlStream = xmlResult.AppendChild(xmlResult.OwnerDocument.CreateElement("Stream"));

                    SLGraphInstanceLib.SLStream stream = program.GetStreamByIndex(i);
                    try
                    {
                        // If the object does not implement ISLStream, the cast gives null and the
                        // next call throws. The outer catch then skips this stream, and the
                        // finally still releases it.
                        ISLStream ipSLStream = stream as ISLStream;

                        uint pid = ipSLStream.GetStreamPID();
                        XmlHelper.AppendAttribute(xmlStream, "PID", pid.ToString(CultureInfo.InvariantCulture));

                        // try to get stream info
                        AMMediaType aMType = null;
                        try
                        {
                            aMType = ipSLStream.GetMediaType();

                            // Video details are tried first. Audio details are read only when the
                            // video helper returns false, so a stream gets one kind of
                            // description, not both.
                            if (!StreamInfoHelper.GetVideoStreamInfo(xmlStream, aMType))
                                StreamInfoHelper.GetAudioStreamInfo(xmlStream, aMType);
                        }
                        catch
                        {
                        }

                        // Freed after the catch, so the native media type is released whether or
                        // not the helpers threw. It is skipped only when GetMediaType itself
                        // failed.
                        if (aMType != null)
                            Utils.FreeAMMediaType(aMType);

                        SLGraphInstanceLib.ISLDSDProgramInfo2 dsdProgInfo2 = stream as SLGraphInstanceLib.ISLDSDProgramInfo2;

                        if (dsdProgInfo2 != null)
                        {
                            string name = String.Empty;
                            int isScrambled = 0;
                            byte serviceType = 0;
                            // Live queries start IsRunning at 1, while LoadStreams starts it at 0
                            // when the attribute is missing. A stream whose object lacks the DSD
                            // interface therefore reports 1 here.
                            byte isRunning = 1;
                            int predNumber = 0;
                            ushort videoPid = 0;
                            ushort pcrPid = 0;

                            dsdProgInfo2.GetProgramInfoEx(ref predNumber, ref videoPid, ref pcrPid, ref name, ref isScrambled, ref serviceType, ref isRunning);

                            XmlHelper.AppendAttribute(xmlStream, "Name", name);
                            XmlHelper.AppendAttribute(xmlStream, "IsScrambled", isScrambled.ToString(CultureInfo.InvariantCulture));
                            XmlHelper.AppendAttribute(xmlStream, "ServiceType", serviceType.ToString(CultureInfo.InvariantCulture));
                            XmlHelper.AppendAttribute(xmlStream, "IsRunning", isRunning.ToString(CultureInfo.InvariantCulture));

                            GetSubstreamsInfo(xmlStream, dsdProgInfo2);
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(stream);
                    }
                }

                return true;
            }
            finally
            {
                Marshal.ReleaseComObject(opMgr);
                if (program != null)
                    Marshal.ReleaseComObject(program);
                if (graph != null)
                    Marshal.ReleaseComObject(graph);
            }
        }

        /// <summary>
        /// Compares the stored streams with the live program and builds a new dictionary from the
        /// live streams. Matched streams keep their key instance and Use flag. New streams are
        /// added with Use set to false. If a stream that was marked used is no longer present,
        /// every flag is reset and the method returns false.
        /// </summary>
        public bool CheckStreams()
        {
            SLGraphServiceLib.SLGraphMgrClass opMgr = new SLGraphServiceLib.SLGraphMgrClass();
            SLGraphInstanceLib.ISLGraph graph = null;
            SLGraphInstanceLib.SLProgram program = null;

            try
            {
                graph = opMgr.GetGraphByName(_graph.GraphName) as SLGraphInstanceLib.ISLGraph;
                // A missing graph returns false and leaves _streams and the output programs
                // untouched, unlike a missing program below.
                if (graph == null)
                    return false;

                program = _inputDevice.GetProgramByIndex(graph, _index);
                // The program index no longer resolves, so all streams are dropped and every
                // reachable output program's streams are cleared before returning false.
                if (program == null)
                {
                    _streams.Clear();
                    UpdateOutputStreams();
                    return false;
                }

                // make new ProgramStream's collection
                Dictionary<ProgramStream, bool> tmpStreams = new Dictionary<ProgramStream, bool>();

                uint countStream = program.GetCountStream();
                for (uint i = 0; i < countStream; i++)
                {
                    SLGraphInstanceLib.SLStream stream = program.GetStreamByIndex(i);
                    try
                    {
                        ISLStream ipSLStream = stream as ISLStream;
                        SLGraphInstanceLib.ISLDSDProgramInfo2 dsdProgInfo2 = stream as SLGraphInstanceLib.ISLDSDProgramInfo2;

                        string type = null;
                        AMMediaType mType = null;
                        string language = null;
                        try
                        {
                            // Language and media type are each read on a best-effort basis. If
                            // GetMediaType or the name lookup fails, type stays null and can then
                            // match only a stored stream whose Type is also null.
                            language = stream.GetLang();
                        }
                        catch
                        {
                        }
                        try
                        {
                            mType = ipSLStream.GetMediaType();
                            type = MediaType.GetNameByGuid(mType.majorType, mType.subType);
                        }
                        catch
                        {
                        }

                        if (mType != null)
                            Utils.FreeAMMediaType(mType);

                        // This call is outside the inner try blocks. If it throws, the outer catch
                        // skips the stream, so it is missing from the new dictionary and counts as
                        // gone in the check below.
                        uint id = ipSLStream.GetStreamPID();

                        bool streamFound = false;
                        foreach (KeyValuePair<ProgramStream, bool> pair in _streams)
                        {
                            // A stream matches only on both PID and Type (ordinal string
                            // equality). The same PID with a changed media type is therefore
                            // treated as a new, unused stream, and the old entry counts as gone.
                            if (pair.Key.PID == id && pair.Key.Type == type)
                            {
                                // The old key instance is reused, so its stored language and name
                                // are kept. Only its substreams are refreshed from the live
                                // stream.
                                tmpStreams.Add(pair.Key, pair.Value);

                                LoadSubstreams(pair.Key, dsdProgInfo2);

                                streamFound = true;
                                break;
                            }
                        }
                        if (!streamFound)
                        {
                            string name = string.Empty;
                            int isScrambled = 0;
                            byte serviceType = 0;
                            byte isRunning = 1;

                            if (dsdProgInfo2 != null)
                            {
                                int predNumber = 0;
                                ushort videoPid = 0;
                                ushort pcrPid = 0;

                                dsdProgInfo2.GetProgramInfoEx(ref predNumber, ref videoPid, ref pcrPid, ref name, ref isScrambled, ref serviceType, ref isRunning);
                            }

                            ProgramStream streamByPID = new ProgramStream(id, type, language, name, isScrambled, serviceType, isRunning);

                            LoadSubstreams(streamByPID, dsdProgInfo2);

                            // New streams always start unused. They are used only after a later
                            // SetConfiguration marks them.
                            tmpStreams.Add(streamByPID, false);
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(stream);
                    }
                }

                // Example: the stored streams are PID 256 video (used) and PID 257 audio (unused),
                // and live has PID 256 video and PID 258 audio. Nothing used is missing, so the
                // new dictionary holds 256 as used and 258 as unused, and the method returns true.
                // If live lacked 256, this loop would reset all flags and return false.
                foreach (KeyValuePair<ProgramStream, bool> pair in _streams)
                {
                    if (pair.Value)
                    {
                        // ContainsKey finds matched entries because they reuse the old key
                        // instances. Any other ProgramStream is found only through its own
                        // equality.
                        if (!tmpStreams.ContainsKey(pair.Key))
                        {
                            // Clearing _streams inside this foreach does not throw, because the
                            // method returns before the enumerator advances again.
                            _streams.Clear();
                            foreach (KeyValuePair<ProgramStream, bool> newPair in tmpStreams)
                                _streams.Add(newPair.Key, false);

                            UpdateOutputStreams();
                            return false;
                        }
                    }
                }

                // The old dictionary is replaced as a whole, so unused streams that are no longer
                // live disappear.
                _streams = tmpStreams;

                return true;
            }
            finally
            {
                Marshal.ReleaseComObject(opMgr);
                if (program != null)
                    Marshal.ReleaseComObject(program);
                if (graph != null)
                    Marshal.ReleaseComObject(graph);
            }
        }

        /// <summary>
        /// Rebuilds _streams from the live program with every stream unused, discarding all stored
        /// Use flags. It returns false only when the graph cannot be found. A missing program
        /// leaves the streams empty, clears the output streams, and returns true.
        /// </summary>
        public bool UpdateStreams()
        {
            // The streams are cleared before the graph lookup, so a missing graph still leaves
            // _streams empty, while the output programs' streams are left untouched.
            _streams.Clear();

            SLGraphServiceLib.SLGraphMgrClass opMgr = new SLGraphServiceLib.SLGraphMgrClass();
            SLGraphInstanceLib.ISLGraph graph = null;
            SLGraphInstanceLib.SLProgram program = null;

            try
            {
                graph = opMgr.GetGraphByName(_graph.GraphName) as SLGraphInstanceLib.ISLGraph;
                if (graph == null)
                    return false;

                program = _inputDevice.GetProgramByIndex(graph, _index);
                if (program != null)
                {
                    uint countStream = program.GetCountStream();
                    for (uint i = 0; i < countStream; i++)
                    {
                        SLGraphInstanceLib.SLStream stream = program.GetStreamByIndex(i);
                        ISLStream ipSLStream = stream as ISLStream;

                        AMMediaType mType = null;

                        string language = null;
                        try
                        {
                            language = stream.GetLang();
                        }
                        catch
                        {
                        }

                        try
                        {
                            mType = ipSLStream.GetMediaType();

                            uint id = ipSLStream.GetStreamPID();
                            // The type lookup sits inside the try. A stream whose media type
                            // cannot be read or named is left out entirely, whereas CheckStreams
                            // keeps it with a null Type.
                            string type = MediaType.GetNameByGuid(mType.majorType, mType.subType);
                            string name = string.Empty;
                            int isScrambled = 0;
                            byte serviceType = 0;
                            byte isRunning = 1;

                            SLGraphInstanceLib.ISLDSDProgramInfo2 dsdProgInfo2 = stream as SLGraphInstanceLib.ISLDSDProgramInfo2;

                            if (dsdProgInfo2 != null)
                            {
                                int predNumber = 0;
                                ushort videoPid = 0;
                                ushort pcrPid = 0;

                                dsdProgInfo2.GetProgramInfoEx(ref predNumber, ref videoPid, ref pcrPid, ref name, ref isScrambled, ref serviceType, ref isRunning);
                            }

                            ProgramStream streamByPID = new ProgramStream(id, type, language, name, isScrambled, serviceType, isRunning);
                            // The entry is added before its substreams load. If LoadSubstreams
                            // throws, the stream stays with whatever substreams were added before
                            // the exception.
                            _streams.Add(streamByPID, false);

                            LoadSubstreams(streamByPID, dsdProgInfo2);
                        }
                        catch
                        {
                        }

                        if (mType != null)
                            Utils.FreeAMMediaType(mType);

                        Marshal.ReleaseComObject(stream);
                    }
                }

                UpdateOutputStreams();

                return true;
            }
            finally
            {
                Marshal.ReleaseComObject(opMgr);
                if (program != null)
                    Marshal.ReleaseComObject(program);
                if (graph != null)
                    Marshal.ReleaseComObject(graph);
            }
        }

        /// <summary>
        /// Clears the streams of every output program this object reaches: its own, those of each
        /// title engine and of each title engine's encoders, and those under its encoders and
        /// splicers. Called whenever the stored streams were dropped or rebuilt.
        /// </summary>
        private void UpdateOutputStreams()
        {
            foreach (OutputProgram outputProgram in _outputPrograms)
                outputProgram.ClearStreams();

            foreach (TitleEngine titleEngine in _titleEngines)
            {
                IEnumerator<OutputProgram> enumator1 = titleEngine.GetOutputProgramsEnumerator();
                // Reset works here because the enumerators are boxed List enumerators, whose
                // IEnumerator.Reset moves back to the start.
                enumator1.Reset();
                while (enumator1.MoveNext())
                    enumator1.Current.ClearStreams();

                IEnumerator<Encoder> enumator2 = titleEngine.GetEncodersEnumerator();
                enumator2.Reset();
                while (enumator2.MoveNext())
                {
                    IEnumerator<OutputProgram> enumator4 = enumator2.Current.GetOutputProgramsEnumerator();
                    enumator4.Reset();
                    while (enumator4.MoveNext())
                        enumator4.Current.ClearStreams();                }
            }

            foreach (Encoder encoder in _encoders)
            {
                IEnumerator<OutputProgram> enumator3 = encoder.GetOutputProgramsEnumerator();
                enumator3.Reset();
                while (enumator3.MoveNext())
                    enumator3.Current.ClearStreams();
            }

            foreach (Splicer splicer in _splicers)
            {
                IEnumerator<OutputProgram> enumator5 = splicer.GetOutputProgramsEnumerator();
                enumator5.Reset();
                while (enumator5.MoveNext())
                    enumator5.Current.ClearStreams();
            }
        }

        /// <summary>
        /// Empties only this dictionary. Unlike the paths in CheckStreams and UpdateStreams, it
        /// leaves the output programs' streams untouched.
        /// </summary>
        public void ClearStreams()
        {
            _streams.Clear();
        }

        /// <summary>
        /// Creates a title engine from the request's Type and Configuration attributes and reports
        /// the new Id in a TitleEngine child of the result node.
        /// </summary>
        private bool AddTitleEngine(XmlNode xmlRequest, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            XmlAttribute attType = XmlHelper.GetAttributeByName(xmlRequest, "Type");

            // Any Type other than the exact text "HD", including a missing Type, gives the SD
            // engine type.
            SLGraphInstanceLib.SLTitleEngineType type = SLGraphInstanceLib.SLTitleEngineType.SLSDTE;
            if (attType != null && attType.Value == "HD")
                type = SLGraphInstanceLib.SLTitleEngineType.SLHDTE;

            // The Configuration attribute must be present. When it is missing, reading .Value on
            // null throws NullReferenceException, which leaves ProcessRequest.
            TitleEngine titleEngine = new TitleEngine(_graph, type, XmlHelper.GetAttributeByName(xmlRequest, "Configuration").Value);
            _titleEngines.Add(titleEngine);

            XmlHelper.AppendAttribute(xmlResult.AppendChild(xmlDocRes.CreateElement("TitleEngine")), "Id", titleEngine.Id);

            return true;
        }

        /// <summary>
        /// Finds the engine by the TitleEngine attribute (case-insensitive), detaches its output
        /// programs, then drops it from the list. It returns false when the attribute or the engine
        /// is missing, and writes nothing to the response.
        /// </summary>
        private bool RemoveTitleEngine(XmlNode xmlRequest, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            XmlAttribute attName = XmlHelper.GetAttributeByName(xmlRequest, "TitleEngine");
            if (attName == null)
                return false;

            TitleEngine titleEngine = GetTitleEngine(attName.Value);
            if (titleEngine == null)
                return false;

            titleEngine.RemoveOutputProgramsLocal();
            _titleEngines.Remove(titleEngine);

            return true;
        }

        private bool AddEncoder(XmlNode xmlRequest, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            // The whole request node is passed to the constructor with true. LoadLinks passes
            // false when it rebuilds encoders from saved XML.
            Encoder encoder = new Encoder(_graph, xmlRequest, true);
            _encoders.Add(encoder);

            XmlHelper.AppendAttribute(xmlResult.AppendChild(xmlDocRes.CreateElement("Encoder")), "Id", encoder.Id);

            return true;
        }

        /// <summary>
        /// Removes an encoder in the same order as RemoveTitleEngine: it detaches the encoder's
        /// output programs, then drops it from the list.
        /// </summary>
        private bool RemoveEncoder(XmlNode xmlRequest, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            XmlAttribute attName = XmlHelper.GetAttributeByName(xmlRequest, "Encoder");
            if (attName == null)
                return false;

            Encoder encoder = GetEncoder(attName.Value);
            if (encoder == null)
                return false;

            encoder.RemoveOutputProgramsLocal();
            _encoders.Remove(encoder);

            return true;
        }

        /// <summary>
        /// Built from the whole request with true, like AddEncoder, and reported in a Splicer child
        /// of the result node.
        /// </summary>
        private bool AddSplicer(XmlNode xmlRequest, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            Splicer splicer = new Splicer(_graph, xmlRequest, true);
            _splicers.Add(splicer);

            XmlHelper.AppendAttribute(xmlResult.AppendChild(xmlDocRes.CreateElement("Splicer")), "Id", splicer.Id);

            return true;
        }

        /// <summary>
        /// Removes a splicer in the same order as RemoveTitleEngine, looking it up by the Splicer
        /// attribute.
        /// </summary>
        private bool RemoveSplicer(XmlNode xmlRequest, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            XmlAttribute attName = XmlHelper.GetAttributeByName(xmlRequest, "Splicer");
            if (attName == null)
                return false;

            Splicer splicer = GetSplicer(attName.Value);
            if (splicer == null)
                return false;

            splicer.RemoveOutputProgramsLocal();
            _splicers.Remove(splicer);

            return true;
        }

        /// <summary>
        /// Registers a new output program with both its device and this program. Unlike the other
        /// Add handlers, it writes the Id as an attribute directly on the result node, not on a
        /// child element.
        /// </summary>
        private bool AddOutputProgram(XmlNode xmlRequest, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            XmlAttribute attOutputDeviceId = XmlHelper.GetAttributeByName(xmlRequest, "OutputDevice");
            if (attOutputDeviceId == null)
                return false;

            OutputDevice outputDevice = _graph.GetOutputDevice(attOutputDeviceId.Value);
            if (outputDevice == null)
                return false;

            OutputProgram outputProgram = new OutputProgram(outputDevice, xmlRequest);
            outputDevice.OutputPrograms.Add(outputProgram);

            _outputPrograms.Add(outputProgram);

            XmlHelper.AppendAttribute(xmlResult, "Id", outputProgram.Id);

            return true;
        }

        /// <summary>
        /// Finds the output program by device Id and by its Number on that device. It removes the
        /// program from the device's list and from this program's list; List.Remove on an absent
        /// item just returns false, so the result is still true.
        /// </summary>
        private bool RemoveOutputProgram(XmlNode xmlRequest, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            XmlAttribute attOutputDeviceId = XmlHelper.GetAttributeByName(xmlRequest, "OutputDevice");
            if (attOutputDeviceId == null)
                return false;

            uint outputProgramIndex = 0;
            if (!XmlHelper.GetUintAttribute(xmlRequest, "Number", out outputProgramIndex))
                return false;

            OutputDevice outputDevice = _graph.GetOutputDevice(attOutputDeviceId.Value);
            if (outputDevice == null)
                return false;

            OutputProgram outputProgram = outputDevice.GetOutputProgramByIndex(outputProgramIndex);
            if (outputProgram == null)
                return false;

            outputDevice.OutputPrograms.Remove(outputProgram);
            _outputPrograms.Remove(outputProgram);

            return true;
        }

        /// <summary>
        /// Writes this program and all of its streams under the input device node. It adds no
        /// substreams and no attached objects, which SaveConfiguration covers.
        /// </summary>
        public void Save(XmlDocument xmlDoc, XmlNode xmlInputDevice)
        {
            XmlNode xmlProgram = xmlInputDevice.AppendChild(xmlDoc.CreateElement("Program"));
            XmlHelper.AppendAttribute(xmlProgram, "Id", _id);
            if (!_indexNotSet)
                XmlHelper.AppendAttribute(xmlProgram, "Number", _index.ToString(CultureInfo.InvariantCulture));
            if (_name != null)
                XmlHelper.AppendAttribute(xmlProgram, "Name", _name);

            // The attributes written here are those LoadStreams reads, so the constructor can
            // rebuild the same stream list from this element.
            foreach (KeyValuePair<ProgramStream, bool> pair in _streams)
            {
                XmlNode xmlStream = xmlProgram.AppendChild(xmlDoc.CreateElement("Stream"));

                XmlHelper.AppendAttribute(xmlStream, "PID", pair.Key.PID.ToString(CultureInfo.InvariantCulture));
                if (pair.Key.Type != null)
                    XmlHelper.AppendAttribute(xmlStream, "Type", pair.Key.Type);
                if (pair.Key.Language != null)
                    XmlHelper.AppendAttribute(xmlStream, "Language", pair.Key.Language);
                if (pair.Value)
                    XmlHelper.AppendAttribute(xmlStream, "Use", "1");
                else
                    XmlHelper.AppendAttribute(xmlStream, "Use", "0");

                if (pair.Key.Name != null)
                    XmlHelper.AppendAttribute(xmlStream, "Name", pair.Key.Name);
                XmlHelper.AppendAttribute(xmlStream, "IsScrambled", pair.Key.IsScrambled.ToString());
                XmlHelper.AppendAttribute(xmlStream, "ServiceType", pair.Key.ServiceType.ToString());
                XmlHelper.AppendAttribute(xmlStream, "IsRunning", pair.Key.IsRunning.ToString());

                XmlHelper.AppendAttribute(xmlStream, "Use", pair.Value ? "1" : "0");
            }
        }

        /// <summary>
        /// Writes a Program element only when an attached object saves something. The attached
        /// objects are written in the order LoadLinks recognizes them: title engines, encoders,
        /// splicers, then output programs.
        /// </summary>
        public void SaveConfiguration(XmlDocument xmlDoc, XmlNode xmlInputDevice)
        {
            // Without any attached objects there is nothing to save, so not even the stream list
            // is built.
            if (_outputPrograms.Count + _encoders.Count + _titleEngines.Count + _splicers.Count < 1)
                return ;

            // The element is created detached and attached only at the end, so an empty result
            // adds nothing to the document.
            XmlNode xmlProgram = xmlDoc.CreateElement("Program");
            XmlHelper.AppendAttribute(xmlProgram, "Id", _id);
            if (!_indexNotSet)
                XmlHelper.AppendAttribute(xmlProgram, "Number", _index.ToString(CultureInfo.InvariantCulture));
            if (_name != null)
                XmlHelper.AppendAttribute(xmlProgram, "Name", _name);

            foreach (KeyValuePair<ProgramStream, bool> pair in _streams)
            {
                XmlNode xmlStream = xmlProgram.AppendChild(xmlDoc.CreateElement("Stream"));

                XmlHelper.AppendAttribute(xmlStream, "PID", pair.Key.PID.ToString(CultureInfo.InvariantCulture));
                if (pair.Key.Type != null)
                    XmlHelper.AppendAttribute(xmlStream, "Type", pair.Key.Type);
                if (pair.Key.Language != null)
                    XmlHelper.AppendAttribute(xmlStream, "Language", pair.Key.Language);
                if (pair.Key.Name != null)
                    XmlHelper.AppendAttribute(xmlStream, "Name", pair.Key.Name);
                XmlHelper.AppendAttribute(xmlStream, "IsScrambled", pair.Key.IsScrambled.ToString());
                XmlHelper.AppendAttribute(xmlStream, "ServiceType", pair.Key.ServiceType.ToString());
                XmlHelper.AppendAttribute(xmlStream, "IsRunning", pair.Key.IsRunning.ToString());

                XmlHelper.AppendAttribute(xmlStream, "Use", pair.Value ? "1" : "0");
            }

            //save encoders, splicers, titleengines and outputprograms
            bool saveInputProgram = false;

            foreach (TitleEngine titleEngine in _titleEngines)
                if (titleEngine.Save(xmlDoc, xmlProgram))
                    saveInputProgram = true;

            foreach (Encoder encoder in _encoders)
                if (encoder.Save(xmlDoc, xmlProgram))
                    saveInputProgram = true;

            foreach (Splicer splicer in _splicers)
                if (splicer.Save(xmlDoc, xmlProgram))
                    saveInputProgram = true;

            // Output programs use SaveConfiguration, not Save. Its result decides whether the
            // element is kept, the same way the other Save results do.
            foreach (OutputProgram outputProgram in _outputPrograms)
                if (outputProgram.SaveConfiguration(xmlDoc, xmlProgram))
                    saveInputProgram = true;

            //save inputprogram node if we have anything to save
            if (saveInputProgram)
                xmlInputDevice.AppendChild(xmlProgram);
        }

        /// <summary>
        /// Rebuilds the attached objects from the child elements of a saved Program element.
        /// Element names are matched case-sensitively here, unlike Stream in LoadStreams. Stream
        /// and unknown elements are ignored. Objects are appended, so calling this twice duplicates
        /// them.
        /// </summary>
        public void LoadLinks(XmlNode xmlInputProgram)
        {
            foreach (XmlNode xmlObject in xmlInputProgram)
            {
                if (xmlObject.NodeType == XmlNodeType.Element)
                {
                    // Each title engine, encoder and splicer loads its own links before it is
                    // added to the list.
                    if (xmlObject.Name == "TitleEngine")
                    {
                        TitleEngine titleEngine = new TitleEngine(_graph, xmlObject);
                        titleEngine.LoadLinks(xmlObject);

                        _titleEngines.Add(titleEngine);
                    }
                    else if (xmlObject.Name == "Encoder")
                    {
                        Encoder encoder = new Encoder(_graph, xmlObject, false);
                        if (encoder != null)
                        {
                            encoder.LoadLinks(xmlObject);

                            _encoders.Add(encoder);
                        }
                    }
                    else if (xmlObject.Name == "Splicer")
                    {
                        Splicer splicer = new Splicer(_graph, xmlObject, false);
                        if (splicer != null)
                        {
                            splicer.LoadLinks(xmlObject);

                            _splicers.Add(splicer);
                        }
                    }
                    else if (string.Compare(xmlObject.Name, "OutputDevice") == 0)
                    {
                        XmlAttribute attId = XmlHelper.GetAttributeByName(xmlObject, "Id");
                        if (attId != null)
                        {
                            OutputDevice outputDevice = _graph.GetOutputDevice(attId.Value);
                            if (outputDevice != null)
                            {
                                OutputProgram outputProgram = new OutputProgram(outputDevice, xmlObject);
                                _outputPrograms.Add(outputProgram);

                                // It is added to the device as well as to this program, matching
                                // AddOutputProgram, so the device-wide removal paths can find it.
                                outputDevice.OutputPrograms.Add(outputProgram);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the stored configuration to the live program found through slDevice and _index.
        /// The COM program object is shared with every attached object and released only after all
        /// of them are done.
        /// </summary>
        internal void LoadComponents(
            SLGraphInstanceLib.ISLGraph slGraph,
            SLGraphInstanceLib.SLEnumTitleEngine slSDTEEnum,
            SLGraphInstanceLib.SLEnumTitleEngine slHDTEEnum,
            SLGraphInstanceLib.SLEnumEncoder slMPEG2Enum,
            SLGraphInstanceLib.SLEnumEncoder slAVCEnum,
            SLGraphServiceLib.ISLInputDevice slDevice)
        {

            SLGraphInstanceLib.SLProgram program = null;

            try
            {
                program = InputDevice.GetProgramByIndex(slGraph, slDevice, _index);

                uint countStream = program.GetCountStream();
                for (uint streamIndex = 0; streamIndex < countStream; streamIndex++)
                {
                    SLGraphInstanceLib.SLStream stream = null;
                    try
                    {
                        stream = program.GetStreamByIndex(streamIndex);

                        uint pid = stream.GetStreamPID();

                        bool use = false;
                        string language = null;

                        // Matches on PID alone, ignoring Type unlike CheckStreams, and stops at
                        // the first entry. A live stream with no stored entry is set unused.
                        foreach (KeyValuePair<ProgramStream, bool> keyPair in _streams)
                        {
                            if (keyPair.Key.PID == pid)
                            {
                                use = keyPair.Value;
                                language = keyPair.Key.Language;

                                break;
                            }
                        }

                        // The Use flag is always written. The language is written only when
                        // non-empty, so a stream without a stored language keeps its live one.
                        stream.SetUsed(use ? 1 : 0);
                        if (!string.IsNullOrEmpty(language))
                            stream.SetLang(language);
                    }
                    finally
                    {
                        // Exceptions from a stream are not caught here. They leave the method
                        // after the stream and, in the outer finally, the program are released.
                        if (stream != null)
                            Marshal.ReleaseComObject(stream);
                    }
                }

                // load title engines configuration
                foreach (TitleEngine titleEngine in _titleEngines)
                    titleEngine.LoadComponents(
                        slGraph,
                        slSDTEEnum,
                        slHDTEEnum,
                        slMPEG2Enum,
                        slAVCEnum, program);

                // load encoders configuration
                foreach (Encoder encoder in _encoders)
                    encoder.LoadComponents(slGraph, slMPEG2Enum, slAVCEnum, program);

                // load output programs configuration
                foreach (OutputProgram outputProgram in _outputPrograms)
                    outputProgram.LoadComponents(slGraph, program);
            }
            finally
            {
                if (program != null)
                    Marshal.ReleaseComObject(program);
            }
        }

        /// <summary>
        /// Does the same as LoadComponents and also configures splicers, which run after the title
        /// engines and before the encoders.
        /// </summary>
        internal void LoadComponents2(
            SLGraphInstanceLib.ISLGraph slGraph,
            SLGraphInstanceLib.SLEnumTitleEngine slSDTEEnum,
            SLGraphInstanceLib.SLEnumTitleEngine slHDTEEnum,
            SLGraphInstanceLib.SLEnumEncoder slMPEG2Enum,
            SLGraphInstanceLib.SLEnumEncoder slAVCEnum,
            SLGraphInstanceLib.SLEnumSplicer slSplicerEnum,
            SLGraphServiceLib.ISLInputDevice slDevice)
        {

            SLGraphInstanceLib.SLProgram program = null;

            try
            {
                program = InputDevice.GetProgramByIndex(slGraph, slDevice, _index);

                uint countStream = program.GetCountStream();
                for (uint streamIndex = 0; streamIndex < countStream; streamIndex++)
                {
                    SLGraphInstanceLib.SLStream stream = null;
                    try
                    {
                        stream = program.GetStreamByIndex(streamIndex);

                        uint pid = stream.GetStreamPID();

                        bool use = false;
                        string language = null;

                        foreach (KeyValuePair<ProgramStream, bool> keyPair in _streams)
                        {
                            if (keyPair.Key.PID == pid)
                            {
                                use = keyPair.Value;
                                language = keyPair.Key.Language;

                                break;
                            }
                        }

                        stream.SetUsed(use ? 1 : 0);
                        if (!string.IsNullOrEmpty(language))
                            stream.SetLang(language);
                    }
                    finally
                    {
                        if (stream != null)
                            Marshal.ReleaseComObject(stream);
                    }
                }

                // load title engines configuration
                foreach (TitleEngine titleEngine in _titleEngines)
                    titleEngine.LoadComponents(
                        slGraph,
                        slSDTEEnum,
                        slHDTEEnum,
                        slMPEG2Enum,
                        slAVCEnum, program);

                // load splicers configuration
                SLGraphInstanceLib.ISLGraph2 slGraph2 = slGraph as SLGraphInstanceLib.ISLGraph2;
                foreach (Splicer splicer in _splicers)
                    splicer.LoadComponents(slGraph2, slSplicerEnum, program);

                // load encoders configuration
                foreach (Encoder encoder in _encoders)
                    encoder.LoadComponents(slGraph, slMPEG2Enum, slAVCEnum, program);

                // load output programs configuration
                foreach (OutputProgram outputProgram in _outputPrograms)
                    outputProgram.LoadComponents(slGraph, program);
            }
            finally
            {
                if (program != null)
                    Marshal.ReleaseComObject(program);
            }
        }

        /// <summary>
        /// Drops from this program, and from everything attached to it, the output programs that
        /// belong to the given device. The device's own OutputPrograms list is left untouched here.
        /// </summary>
        internal void RemoveOutputProgramsLocal(OutputDevice outputDevice)
        {
            // Matches are collected first and removed afterwards, because removing from a List
            // while enumerating it makes the enumerator throw.
            List<OutputProgram> list = new List<OutputProgram>();
            foreach (OutputProgram output in _outputPrograms)
                if (output.OutputDevice == outputDevice)
                    list.Add(output);

            foreach (OutputProgram output in list)
                _outputPrograms.Remove(output);

            foreach (TitleEngine te in _titleEngines)
                te.RemoveOutputProgramsLocal(outputDevice);

            foreach (Encoder encoder in _encoders)
                encoder.RemoveOutputProgramsLocal(outputDevice);

            foreach (Splicer splicer in _splicers)
                splicer.RemoveOutputProgramsLocal(outputDevice);
        }

        /// <summary>
        /// The opposite direction to the overload above: this removes each of this program's output
        /// programs from its device's list but keeps _outputPrograms unchanged, then asks every
        /// attached object to do the same.
        /// </summary>
        internal void RemoveOutputProgramsLocal()
        {
            foreach (OutputProgram output in _outputPrograms)
                output.OutputDevice.OutputPrograms.Remove(output);

            foreach (TitleEngine te in _titleEngines)
                te.RemoveOutputProgramsLocal();

            foreach (Encoder encoder in _encoders)
                encoder.RemoveOutputProgramsLocal();

            foreach (Splicer splicer in _splicers)
                splicer.RemoveOutputProgramsLocal();
        }
        #endregion //Methods
    }
}
