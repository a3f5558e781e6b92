/*
 * Holds one program of an input device as the client sees it. The constructor reads the program's
 * id, number, name and Stream children from a Program element, and turns that element's Encoder,
 * Splicer and OutputDevice children into child objects. Every request goes through Send, which
 * targets the graph's scheduler with the object string built in the constructor and passes the
 * shared _errorInfo that GetLastErrorInfo later reads. SetConfiguration and AddOutputProgram
 * change local state only after the request succeeds. AppendStreams is static so that
 * SLGInputDevice.AddInputProgram can build the same Stream list for an AddProgram request.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using SLStreamCapture;

namespace SLGraphClient
{
    /// <summary>
    /// A program taken from an input device into the graph, with the streams it uses and what it
    /// feeds: encoders, splicers and output programs.
    /// </summary>
    [System.Runtime.InteropServices.Guid("5BB9C1D2-EE74-40E6-A2DF-2DE6A5676936")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ProgId("SLGraphClient.SLGInputProgram")]
    public class SLGInputProgram : ISLGSupportErrorInfo
    {
        /// <summary>
        /// Owning device; through it Send reaches the graph's scheduler, and the constructor gets
        /// the device Id used in the object string.
        /// </summary>
        SLGInputDevice _device;
        string _id;
        uint _index;
        string _name;
        /// <summary>
        /// Object address built once from the program id and device id and sent with every request,
        /// so it does not follow later changes to name or number.
        /// </summary>
        string _xmlObjString;
        /// <summary>
        /// Replaced as a whole by LoadStreams; UpdateStreamsInfo and AppendStreams match entries by
        /// their Id against a PID.
        /// </summary>
        List<SLGStream> _streams = new List<SLGStream>();
        List<SLGEncoder> _encoders = new List<SLGEncoder>();
        List<SLGSplicer> _splicers = new List<SLGSplicer>();
        /// <summary>
        /// Filled from OutputDevice children at load and extended by AddOutputProgram;
        /// GetOutputProgram searches it, and SetConfiguration passes this program to each entry.
        /// </summary>
        List<SLGOutputProgram> _outputPrograms = new List<SLGOutputProgram>();
        /// <summary>
        /// Passed to every request this object sends and read back by GetLastErrorInfo.
        /// </summary>
        ErrorInfo _errorInfo = new ErrorInfo();

        // a Program element of a graph configuration or of an AddProgram reply
        internal SLGInputProgram(SLGInputDevice device, XmlNode xmlProgram)
        {
            _device = device;
            _id = XmlRequest.GetString(xmlProgram, XmlTags.Id);
            XmlHelper.GetUintAttribute(xmlProgram, XmlTags.Number, out _index);
            _name = XmlRequest.GetString(xmlProgram, XmlTags.Name);
            // Uses the program id and device Id read above, so it must follow the _id assignment.
            _xmlObjString = device.Graph.BuildObject(XmlTags.Program, XmlTags.Id, _id, XmlTags.InputDevice, device.Id);
            LoadStreams(xmlProgram);

            // Single pass in document order: Stream elements were already taken by LoadStreams,
            // and elements of other names are ignored.
            foreach (XmlNode xmlChild in xmlProgram.ChildNodes)
            {
                if (XmlRequest.IsElement(xmlChild, XmlTags.Encoder))
                    _encoders.Add(new SLGEncoder(this, xmlChild));
                else if (XmlRequest.IsElement(xmlChild, XmlTags.Splicer))
                    _splicers.Add(new SLGSplicer(this, xmlChild));
                else if (XmlRequest.IsElement(xmlChild, XmlTags.OutputDevice))
                    _outputPrograms.Add(new SLGOutputProgram(device.Graph, xmlChild, this));
            }
        }

        private void LoadStreams(XmlNode xmlProgram)
        {
            // Clearing first makes each call a full replacement, so SetConfiguration can reload
            // without duplicating entries.
            _streams.Clear();
            foreach (XmlNode xmlStream in xmlProgram.ChildNodes)
            {
                if (XmlRequest.IsElement(xmlStream, XmlTags.Stream))
                    _streams.Add(new SLGStream(xmlStream));
            }
        }

        internal string Id
        {
            get { return _id; }
        }

        // the program number on the input device
        public uint Index
        {
            get { return _index; }
        }

        public string Name
        {
            get { return _name; }
        }

        public SLGInputDevice InputDevice
        {
            get { return _device; }
        }

        public override string ToString()
        {
            // Examples: name empty and index 5 gives "5"; name "News" and index 5 gives "News, 5".
            if (String.IsNullOrEmpty(_name))
                return _index.ToString();
            return _name + ", " + _index.ToString();
        }

        public IEnumerator<SLGStream> GetStreamsEnumerator()
        {
            return _streams.GetEnumerator();
        }

        public IEnumerator<SLGEncoder> GetEncodersEnumerator()
        {
            return _encoders.GetEnumerator();
        }

        public IEnumerator<SLGSplicer> GetSplicersEnumerator()
        {
            return _splicers.GetEnumerator();
        }

        public IEnumerator<SLGOutputProgram> GetOutputProgramsEnumerator()
        {
            return _outputPrograms.GetEnumerator();
        }

        private XmlNode Send(XmlDocument request)
        {
            // A null reply means the request failed; every caller turns it into E_FAIL.
            return XmlRequest.Send(_device.Graph.Scheduler, _xmlObjString, request, _errorInfo);
        }

        /// <summary>
        /// Appends one Stream element per PID with its Use flag, described as the parsed program
        /// (or, failing that, the program itself) knows the stream.
        /// </summary>
        internal static void AppendStreams(XmlNode request, SLGProgram parsed, uint[] pids, bool[] use,
            List<SLGStream> known = null)
        {
            // Assumes pids and use have the same length; the callers check this before building
            // the request.
            for (int i = 0; i < pids.Length; i++)
            {
                XmlNode xmlStream = request.AppendChild(request.OwnerDocument.CreateElement(XmlTags.Stream));
                XmlHelper.AppendAttribute(xmlStream, XmlTags.PID, pids[i].ToString(CultureInfo.InvariantCulture));
                XmlHelper.AppendAttribute(xmlStream, XmlTags.Use, use[i] ? "1" : "0");

                // Lookup order: the parsed program by PID first, then the known list matched on
                // Id. For example, PID 101 missing from the parse but present in known is still
                // described from the current stream.
                SLGStream stream = parsed == null ? null : parsed.GetStreamByPid(pids[i]);
                if (stream == null && known != null)
                    stream = known.Find(delegate(SLGStream s) { return s.Id == pids[i]; });
                // With no description the element keeps only PID and Use.
                if (stream == null)
                    continue;
                // Null strings are left out, but the three flag values are always written once a
                // stream was found.
                if (stream.MajorType != null)
                    XmlHelper.AppendAttribute(xmlStream, XmlTags.Type, stream.MajorType);
                if (stream.Language != null)
                    XmlHelper.AppendAttribute(xmlStream, XmlTags.Language, stream.Language);
                if (stream.Name != null)
                    XmlHelper.AppendAttribute(xmlStream, XmlTags.Name, stream.Name);
                XmlHelper.AppendAttribute(xmlStream, XmlTags.IsScrambled, stream.IsScrambled.ToString(CultureInfo.InvariantCulture));
                XmlHelper.AppendAttribute(xmlStream, XmlTags.ServiceType, stream.ServiceType.ToString(CultureInfo.InvariantCulture));
                XmlHelper.AppendAttribute(xmlStream, XmlTags.IsRunning, stream.IsRunning.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Changes number, name and streams as AddInputProgram sets them; the output programs
        /// then follow the new stream set.
        /// </summary>
        public int SetConfiguration(string name, uint index, uint[] pids, bool[] use)
        {
            if (pids == null || use == null || pids.Length != use.Length)
                return SLGErrorCodes.E_INVALIDARG;

            XmlDocument request = XmlRequest.CreateRequest(XmlTags.SetConfiguration, XmlTags.Name, name,
                XmlTags.Number, index.ToString(CultureInfo.InvariantCulture));
            // Passing the current streams as known lets streams that the parser no longer reports
            // keep their description.
            AppendStreams(request.DocumentElement, _device.Graph.FindProgram(_device, index), pids, use, _streams);
            // On failure the name, number and streams stay as they were.
            if (Send(request) == null)
                return SLGErrorCodes.E_FAIL;

            _name = name;
            _index = index;
            // The streams are rebuilt from the Stream elements of the request just sent, not from
            // the reply.
            LoadStreams(request.DocumentElement);
            // Runs after the streams were reloaded, so each output program is handed this program
            // with its new stream set.
            foreach (SLGOutputProgram outputProgram in _outputPrograms)
                outputProgram.UpdateStreams(this);
            return SLGErrorCodes.S_OK;
        }

        /// <summary>
        /// Sends the program to an output device as program number index with PID pid; stream
        /// inputPIDs[i] leaves as outputPIDs[i].
        /// </summary>
        public int AddOutputProgram(SLGOutputDevice device, uint index, uint pid, string name,
            uint[] inputPIDs, uint[] outputPIDs, out SLGOutputProgram outputProgram)
        {
            outputProgram = null;
            if (device == null || inputPIDs == null || outputPIDs == null || inputPIDs.Length != outputPIDs.Length)
                return SLGErrorCodes.E_INVALIDARG;

            XmlDocument request = XmlRequest.CreateRequest(XmlTags.AddOutputProgram, XmlTags.OutputDevice, device.Id,
                XmlTags.Name, name, XmlTags.Number, index.ToString(CultureInfo.InvariantCulture),
                XmlTags.PID, pid.ToString(CultureInfo.InvariantCulture));
            // Each pair becomes one Stream element: inputPIDs {101, 102} with outputPIDs {201,
            // 202} gives Id 101 / PID 201 and Id 102 / PID 202.
            for (int i = 0; i < inputPIDs.Length; i++)
            {
                XmlNode xmlStream = request.DocumentElement.AppendChild(request.CreateElement(XmlTags.Stream));
                XmlHelper.AppendAttribute(xmlStream, XmlTags.Id, inputPIDs[i].ToString(CultureInfo.InvariantCulture));
                XmlHelper.AppendAttribute(xmlStream, XmlTags.PID, outputPIDs[i].ToString(CultureInfo.InvariantCulture));
            }
            XmlNode xmlResult = Send(request);
            if (xmlResult == null)
                return SLGErrorCodes.E_FAIL;
            // A reply without an Id yields E_FAIL, and no local output program is made.
            string id = XmlRequest.GetString(xmlResult, XmlTags.Id);
            if (id == null)
                return SLGErrorCodes.E_FAIL;

            // Built from the arguments, with only the Id taken from the reply.
            outputProgram = new SLGOutputProgram(_device.Graph.Scheduler, device, id, index, pid, name, this,
                inputPIDs, outputPIDs);
            _outputPrograms.Add(outputProgram);
            return SLGErrorCodes.S_OK;
        }

        // the output program this program sends to device as number index
        public int GetOutputProgram(SLGOutputDevice device, uint index, out SLGOutputProgram outputProgram)
        {
            outputProgram = null;
            foreach (SLGOutputProgram program in _outputPrograms)
            {
                // Returns the first entry with that device object and that number.
                if (program.Device == device && program.Index == index)
                {
                    outputProgram = program;
                    return SLGErrorCodes.S_OK;
                }
            }
            // Answered from local state only: no request is sent, and outputProgram stays null.
            return SLGErrorCodes.E_FAIL;
        }

        // reads the streams' components (substreams) as the graph now sees them
        public int UpdateStreamsInfo()
        {
            XmlNode xmlResult = Send(XmlRequest.CreateRequest(XmlTags.GetStreamsInfo));
            if (xmlResult == null)
                return SLGErrorCodes.E_FAIL;
            foreach (XmlNode xmlStream in xmlResult.ChildNodes)
            {
                uint pid;
                // Children that are not Stream elements, or that have no readable PID, are
                // skipped.
                if (!XmlRequest.IsElement(xmlStream, XmlTags.Stream) ||
                    !XmlHelper.GetUintAttribute(xmlStream, XmlTags.PID, out pid))
                    continue;
                // Streams in the reply that have no local counterpart are ignored, and S_OK is
                // returned even when nothing matched.
                SLGStream stream = _streams.Find(delegate(SLGStream s) { return s.Id == pid; });
                if (stream != null)
                    stream.UpdateSubstreams(xmlStream);
            }
            return SLGErrorCodes.S_OK;
        }

        public int GetLastErrorInfo(out int code, out string description, out string details)
        {
            return SLGScheduler.GetLastErrorInfo(_device.Graph.Scheduler, _errorInfo, out code, out description, out details);
        }
    }
}
