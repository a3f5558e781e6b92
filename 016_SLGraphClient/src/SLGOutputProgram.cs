/*
 * Represents one output program of a device and exposes it through COM interfaces. It copies the
 * used streams of an input program and remaps their PIDs to output PIDs. Both constructors build
 * the stream list first, then the brief info and an XML identity string, and only then add the
 * object to its device's OutputPrograms. The SetConfiguration methods send an XML request through
 * the scheduler, addressed by that identity string, and change local state only when the scheduler
 * reports success. The shared _errorInfo is cleared at the start of each configuration call and is
 * read back by GetLastErrorInfo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using SLStreamCapture;

namespace SLGraphClient
{
   	[System.Runtime.InteropServices.Guid("23DFAAFE-BC8C-41fb-A27B-35A1D3EAB2A4")]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	[System.Runtime.InteropServices.ProgId("SLGraphClient.SLGOutputProgram")]
    public class SLGOutputProgram : ISLGOutputProgram,
        ISLGOutputProgram2,
        ISLGSupportErrorInfo,
        ISLGComponent
    {
        SLGScheduler _scheduler;
        string _id;
        /// <summary>
        /// XML identity built by UpdateObjectString and passed as the target of every scheduler
        /// request; it is not rebuilt after a successful SetConfiguration.
        /// </summary>
        string _xmlObjString;
        SLGOutputDevice _device;
        /// <summary>
        /// Default kept by the XML constructor when the node has no name attribute; the argument
        /// constructor always overwrites it.
        /// </summary>
        string _name = "Program";
        uint _pidPCR;
        uint _pid;
        uint _index;
        bool _isInitialized;
        /// <summary>
        /// Each stream starts with both its identifiers set to the input stream's PID; matching is
        /// always done on Id, and only PID is rewritten to the output value.
        /// </summary>
        List<SLGStream> _streams = new List<SLGStream>();
        string _briefInfo;
        ErrorInfo _errorInfo = new ErrorInfo();

        /// <summary>
        /// Order matters: _device is set before UpdateObjectString reads its Id, Graph and Server,
        /// and the object is added to the device list only after its streams and strings are
        /// complete.
        /// </summary>
        internal SLGOutputProgram(SLGScheduler scheduler, SLGOutputDevice device, 
            string id, uint index, uint pid, string name, SLGInputProgram inputProgram,
            uint[] inputPIDs, uint[] outputPIDs)
        {
            _device = device;
            _id = id;
            _name = name;
            _index = index;
            _pid = pid;

            // With no input program the stream list stays empty, and inputPIDs and outputPIDs are
            // never read; otherwise outputPIDs must be at least as long as inputPIDs.
            if (inputProgram != null)
            {
                IEnumerator<SLGStream> enumerator = inputProgram.GetStreamsEnumerator();
                // Rewinds the enumerator so the copy starts from the first stream.
                enumerator.Reset();
                while (enumerator.MoveNext())
                {
                    // Streams whose UsageFlag is false are not carried into the output program.
                    if (enumerator.Current.UsageFlag)
                        _streams.Add(new SLGStream(
                            enumerator.Current.PID,
                            enumerator.Current.PID,
                            enumerator.Current.MajorType,
                            null, 
                            enumerator.Current.UsageFlag,
                            enumerator.Current.Name,
                            enumerator.Current.IsScrambled,
                            enumerator.Current.ServiceType,
                            enumerator.Current.IsRunning)
                            );
                }

                // update output PIDs
                for (int i = 0; i < inputPIDs.Length; ++i)
                {
                    // Example: inputPIDs {100, 200} and outputPIDs {300, 400} give the stream with
                    // Id 100 the PID 300 and the stream with Id 200 the PID 400; an input PID that
                    // matches no stream is ignored, and the break stops at the first match.
                    foreach (SLGStream stream in _streams)
                    {
                        if (stream.Id == inputPIDs[i])
                        {
                            stream.PID = outputPIDs[i];
                            break;
                        }
                    }
                }
            }

            _scheduler = scheduler;
            _isInitialized = true;
            UpdateBriefInfo();
            UpdateObjectString();
            _device.OutputPrograms.Add(this);
        }

        /// <summary>
        /// Delegates everything to the first constructor, so the program is already in the device
        /// list when _pidPCR is assigned here.
        /// </summary>
        internal SLGOutputProgram(SLGScheduler scheduler, SLGOutputDevice device, 
            string id, uint index, uint pid, uint pidPCR, string name, SLGInputProgram inputProgram,
            uint[] inputPIDs, uint[] outputPIDs)
            : this(scheduler, device, id, index, pid, name, inputProgram, inputPIDs, outputPIDs)
        {
            _pidPCR = pidPCR;
        }

        internal SLGOutputProgram(SLGGraph graph, XmlNode xmlOutputProgram, SLGInputProgram inputProgram)
        {
            _scheduler = graph.Scheduler;

            // The program's own id is read from the attribute named by XmlTags.OutputProgram,
            // while XmlTags.Id names the device to look up below.
            _id = XmlHelper.GetAttributeByName(xmlOutputProgram, XmlTags.OutputProgram).Value;
            XmlAttribute attrName = XmlHelper.GetAttributeByName(xmlOutputProgram, XmlTags.Name);
            if (attrName != null)
                _name = attrName.Value;
            XmlHelper.GetUintAttribute(xmlOutputProgram, XmlTags.PID, out _pid);
            XmlHelper.GetUintAttribute(xmlOutputProgram, XmlTags.PIDPCR, out _pidPCR);
            // The program counts as initialized only when the Number attribute can be read as an
            // unsigned integer.
            _isInitialized = XmlHelper.GetUintAttribute(xmlOutputProgram, XmlTags.Number, out _index);
            // The device must be resolved here, because UpdateObjectString and the registration at
            // the end both use it.
            _device = graph.GetOutputDeviceById(XmlHelper.GetAttributeByName(xmlOutputProgram, XmlTags.Id).Value);

            if (inputProgram != null)
            {
                IEnumerator<SLGStream> enumerator = inputProgram.GetStreamsEnumerator();
                enumerator.Reset();
                while (enumerator.MoveNext())
                {
                    if (enumerator.Current.UsageFlag)
                        _streams.Add(new SLGStream(
                            enumerator.Current.PID,
                            enumerator.Current.PID,
                            enumerator.Current.MajorType,
                            null,
                            enumerator.Current.UsageFlag,
                            enumerator.Current.Name,
                            enumerator.Current.IsScrambled,
                            enumerator.Current.ServiceType,
                            enumerator.Current.IsRunning)
                            );
                }

                // update output PIDs
                foreach (XmlNode xmlOutputStream in xmlOutputProgram.ChildNodes)
                {
                    // Only element children whose name equals XmlTags.Stream, compared
                    // case-insensitively, describe PID remappings.
                    if (xmlOutputStream.NodeType == XmlNodeType.Element && 
                        String.Compare(xmlOutputStream.Name, XmlTags.Stream, true) == 0)
                    {
                        uint id;
                        uint pid;
                        // A Stream element is skipped unless both its Id and PID attributes parse.
                        if (XmlHelper.GetUintAttribute(xmlOutputStream, XmlTags.Id, out id) &&
                            XmlHelper.GetUintAttribute(xmlOutputStream, XmlTags.PID, out pid))
                        {
                            // There is no break here, so every stream with a matching Id receives
                            // the new PID.
                            foreach (SLGStream stream in _streams)
                            {
                                if (stream.Id == id)
                                {
                                    stream.PID = pid;
                                }
                            }
                        }
                    }
                }
            }

            UpdateBriefInfo();
            UpdateObjectString();
            _device.OutputPrograms.Add(this);
        }

        internal void UpdateObjectString()
        {
            // Builds a single OutputProgram element whose attributes identify the program, its
            // device, the device's graph and that graph's server, and stores it as a string.
            XmlDocument xmlDoc = new XmlDocument();

            XmlNode outputProgram = xmlDoc.AppendChild(xmlDoc.CreateElement(XmlTags.OutputProgram));
            XmlHelper.AppendAttribute(outputProgram, XmlTags.Id, _id);
            XmlHelper.AppendAttribute(outputProgram, XmlTags.OutputDevice, _device.Id);
            XmlHelper.AppendAttribute(outputProgram, XmlTags.Graph, _device.Graph.Name);
            XmlHelper.AppendAttribute(outputProgram, XmlTags.Server, _device.Graph.Server.Name);

            _xmlObjString = XmlHelper.WriteToString(xmlDoc);
        }

        private void UpdateBriefInfo()
        {
            // Example: name "News" and index 5 give "Name: News\nNumber: 5". It is rebuilt only by
            // the constructors and after a successful SetConfiguration.
            _briefInfo = "Name: " + _name + "\nNumber: " + _index.ToString();
        }

        #region ISLGOutputProgram
        // returns device to which this program belongs
        public SLGOutputDevice Device
        {
            get
            {
                return _device;
            }
        }

        // returns program's name
        public string Name
        {
            get
            {
                return _name;
            }
        }

        // returns Id of the output PCR PID
        public uint PidPCR
        {
            get
            {
                return _pidPCR;
            }
            set
            {
                // Changes only the local value; no request is sent to the scheduler.
                _pidPCR = value;
            }
        }

        public uint PID
        {
            get
            {
                return _pid;
            }
            set
            {
                // Changes only the local value; no request is sent to the scheduler.
                _pid = value;
            }
        }

        // the unique program number
        public uint Index
        {
            get
            {
                return _index;
            }
        }

        public bool IsInitialized
        {
            get
            {
                return _isInitialized;
            }
        }

        // outputs string with program number and name
        public string BriefInfo
        {
            get
            {
                return _briefInfo;
            }
        }
        #endregion

        public IEnumerator<SLGStream> GetStreamEnumerator()
        {
            // Enumerates the live list; after SetUninitialized clears it, an enumerator obtained
            // earlier throws on its next MoveNext.
            return _streams.GetEnumerator();
        }

        // in the form: name, number
        // if the name isn't specified then only the number
        public override string ToString()
        {
            // Example: name "News" and index 5 give "News, 5"; an empty name gives "5".
            if (String.IsNullOrEmpty(_name))
                return _index.ToString();
            else
                return _name + ", " + _index.ToString();
        }

        // COM version
        // returns IEnumerator<SLGStream>
        public int GetStreamEnumerator(out IEnumerator streamEnum)
        {
            // Returns the non-generic view of the same live list enumerator.
            streamEnum = _streams.GetEnumerator();
            return SLGErrorCodes.S_OK;
        }

        // Method is used to change program parameters.
        // Method changes inputs/outputs for the program.
        public int SetConfiguration(string name, uint index, uint pid, uint[] inputPIDs, uint[] outputPIDs)
        {
            try
            {
                // Clears the previous error first so GetLastErrorInfo reports only this call's
                // outcome.
                _errorInfo.Clear();

                // Requires a non-empty name and two non-null arrays of the same non-zero length.
                if (String.IsNullOrEmpty(name) || inputPIDs == null || outputPIDs == null ||
                    inputPIDs.Length < 1 || inputPIDs.Length != outputPIDs.Length)
                    return SLGErrorCodes.E_INVALIDARG;

                XmlDocument xmlDoc = new XmlDocument();
                XmlNode request = xmlDoc.AppendChild(xmlDoc.CreateElement(XmlTags.Request));
                XmlHelper.AppendAttribute(request, XmlTags.Request, XmlTags.SetConfiguration);
                XmlHelper.AppendAttribute(request, XmlTags.Name, name);
                XmlHelper.AppendAttribute(request, XmlTags.Number, index.ToString());
                XmlHelper.AppendAttribute(request, XmlTags.PID, pid.ToString());

                // Each pair becomes a Stream child with the input PID as Id and the output PID as
                // PID, the same shape the XML constructor reads back.
                for (int i = 0; i < inputPIDs.Length; ++i)
                {
                    XmlNode outputStream = request.AppendChild(xmlDoc.CreateElement(XmlTags.Stream));
                    XmlHelper.AppendAttribute(outputStream, XmlTags.Id, inputPIDs[i].ToString());
                    XmlHelper.AppendAttribute(outputStream, XmlTags.PID, outputPIDs[i].ToString());
                }

                // The scheduler's response text is not used.
                string dummy = "";
                string xmlRequest = XmlHelper.WriteToString(xmlDoc);

                // Local fields change only after the scheduler accepts the request; on refusal the
                // method falls through to E_FAIL.
                if (_scheduler.ProcessRequest(_xmlObjString, xmlRequest, out dummy, _errorInfo))
                {
                    _name = name;
                    _index = index;
                    _pid = pid;
                    // update stream infos
                    for (int i = 0; i < inputPIDs.Length; ++i)
                    {
                        // Remaps as the first constructor does: the first stream whose Id equals
                        // inputPIDs[i] gets outputPIDs[i].
                        foreach (SLGStream stream in _streams)
                        {
                            if (stream.Id == inputPIDs[i])
                            {
                                stream.PID = outputPIDs[i];
                                break;
                            }
                        }
                    }

                    // A successful configuration marks the program initialized again, even after
                    // SetUninitialized or UpdateStreams cleared the flag.
                    _isInitialized = true;
                    UpdateBriefInfo();
                    return SLGErrorCodes.S_OK;
                }
            }
            catch { }

            return SLGErrorCodes.E_FAIL;
        }

        public int SetConfiguration2(string name, uint index, uint pid, uint pidPCR, 
            uint[] inputPIDs, uint[] outputPIDs)
        {
            try
            {
                _errorInfo.Clear();

                // Uses the same argument rules as SetConfiguration.
                if (String.IsNullOrEmpty(name) || inputPIDs == null || outputPIDs == null ||
                    inputPIDs.Length < 1 || inputPIDs.Length != outputPIDs.Length)
                    return SLGErrorCodes.E_INVALIDARG;

                XmlDocument xmlDoc = new XmlDocument();
                XmlNode request = xmlDoc.AppendChild(xmlDoc.CreateElement(XmlTags.Request));
                XmlHelper.AppendAttribute(request, XmlTags.Request, XmlTags.SetConfiguration);
                XmlHelper.AppendAttribute(request, XmlTags.Name, name);
                XmlHelper.AppendAttribute(request, XmlTags.Number, index.ToString());
                XmlHelper.AppendAttribute(request, XmlTags.PID, pid.ToString());
                // The only change from SetConfiguration is this extra PIDPCR attribute and the
                // matching update of _pidPCR on success.
                XmlHelper.AppendAttribute(request, XmlTags.PIDPCR, pidPCR.ToString());

                for (int i = 0; i < inputPIDs.Length; ++i)
                {
                    XmlNode outputStream = request.AppendChild(xmlDoc.CreateElement(XmlTags.Stream));
                    XmlHelper.AppendAttribute(outputStream, XmlTags.Id, inputPIDs[i].ToString());
                    XmlHelper.AppendAttribute(outputStream, XmlTags.PID, outputPIDs[i].ToString());
                }

                string dummy = "";
                string xmlRequest = XmlHelper.WriteToString(xmlDoc);

                // As in SetConfiguration, local state changes only when the scheduler accepts the
                // request.
                if (_scheduler.ProcessRequest(_xmlObjString, xmlRequest, out dummy, _errorInfo))
                {
                    _name = name;
                    _index = index;
                    _pid = pid;
                    _pidPCR = pidPCR;
                    // update stream infos
                    for (int i = 0; i < inputPIDs.Length; ++i)
                    {
                        foreach (SLGStream stream in _streams)
                        {
                            if (stream.Id == inputPIDs[i])
                            {
                                stream.PID = outputPIDs[i];
                                break;
                            }
                        }
                    }

                    _isInitialized = true;
                    UpdateBriefInfo();
                    return SLGErrorCodes.S_OK;
                }
            }
            catch { }

            // Reached on refused requests and on swallowed exceptions.
            return SLGErrorCodes.E_FAIL;
        }

        // returns last error information in code, description and datails
        public int GetLastErrorInfo(out int code, out string description, out string details)
        {
            // The description text comes from the scheduler for the stored code rather than from
            // _errorInfo itself.
            code = _errorInfo.code;
            description = _scheduler.GetErrorString(_errorInfo.code);
            details = _errorInfo.details;

            // error was happen successfull too to return true; false is reserved for method failures
            if (_errorInfo.code == SLGErrorCodes.S_OK)
                return SLGErrorCodes.S_TRUE;
            else
                return SLGErrorCodes.S_OK;
        }

        public int GetStatistics(out string statistics)
        {
            _errorInfo.Clear();
            statistics = null;
            return SLGErrorCodes.E_FAIL;
        }

        // NON COM interface

        internal void SetUninitialized()
        {
            // Drops all streams; the list is refilled only by UpdateStreams, and the flag is set
            // again only by a successful SetConfiguration.
            _isInitialized = false;
            _streams.Clear();
        }

        internal void UpdateStreams(SLGInputProgram program)
        {
            // The replacement list is built separately so that _streams stays intact while
            // existing streams are looked up.
            List<SLGStream> newStreams = new List<SLGStream>();

            IEnumerator<SLGStream> enumerator = program.GetStreamsEnumerator();
            enumerator.Reset();
            while (enumerator.MoveNext())
            {
                // Streams that are no longer used, or have left the input program, are simply not
                // copied, which removes them.
                if (enumerator.Current.UsageFlag)
                {
                    bool isStreamPresent = false;

                    foreach (SLGStream stream in _streams)
                    {
                        // A stream already present keeps its object and so keeps any output PID it
                        // was remapped to.
                        if (stream.Id == enumerator.Current.PID)
                        {
                            newStreams.Add(stream);
                            isStreamPresent = true;
                            break;
                        }
                    }

                    // new stream was added
                    if (!isStreamPresent)
                    {
                        // Example: if the input program gains a used stream with PID 500, a new
                        // entry with both identifiers 500 is added and the program is marked
                        // uninitialized, since the new stream has no output mapping yet.
                        newStreams.Add(new SLGStream(
                            enumerator.Current.PID,
                            enumerator.Current.PID,
                            enumerator.Current.MajorType,
                            null,
                            enumerator.Current.UsageFlag,
                            enumerator.Current.Name,
                            enumerator.Current.IsScrambled,
                            enumerator.Current.ServiceType,
                            enumerator.Current.IsRunning)
                            );
                        _isInitialized = false;
                    }
                }
            }

            // The new list follows the input program's stream order; removing streams alone does
            // not clear _isInitialized.
            _streams = newStreams; 
        }
    }
}
