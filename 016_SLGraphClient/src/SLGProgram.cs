/*
 * Holds one program reported for an input device: its number, the id of that device and its
 * streams, all read once from a Program element. The device object is looked up in the graph on
 * every access instead of being stored. SLGInputProgram.AppendStreams calls GetStreamByPid to copy
 * a stream's type, language, name and flags into a request.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SLStreamCapture;

namespace SLGraphClient
{
    /// <summary>
    /// A program the parser found on an input device of the graph.
    /// </summary>
    [System.Runtime.InteropServices.Guid("BD1CE73D-BB36-4953-9C09-7C3CB2289118")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ProgId("SLGraphClient.SLGProgram")]
    public class SLGProgram
    {
        SLGGraph _graph;
        uint _index;
        string _inputDeviceId;
        List<SLGStream> _streams = new List<SLGStream>();

        internal SLGProgram(SLGGraph graph, XmlNode xmlProgram)
        {
            _graph = graph;
            XmlHelper.GetUintAttribute(xmlProgram, XmlTags.Number, out _index);
            _inputDeviceId = XmlRequest.GetString(xmlProgram, XmlTags.InputDevice);
            foreach (XmlNode xmlStream in xmlProgram.ChildNodes)
            {
                if (XmlRequest.IsElement(xmlStream, XmlTags.Stream))
                    _streams.Add(new SLGStream(xmlStream));
            }
        }

        // the program number
        public uint Index
        {
            get { return _index; }
        }

        internal string InputDeviceId
        {
            get { return _inputDeviceId; }
        }

        public SLGInputDevice InputDevice
        {
            // Resolved by id on each read, so the result follows the graph's current device list.
            get { return _graph.GetInputDeviceById(_inputDeviceId); }
        }

        public IEnumerator<SLGStream> GetStreamsEnumerator()
        {
            return _streams.GetEnumerator();
        }

        /// <summary>
        /// Linear search on PID that returns the first match, or null when no stream has that PID.
        /// </summary>
        internal SLGStream GetStreamByPid(uint pid)
        {
            foreach (SLGStream stream in _streams)
            {
                if (stream.PID == pid)
                    return stream;
            }
            return null;
        }

        // "name, number" as the output programs show it; the number alone when the service has no name
        public override string ToString()
        {
            // The name comes from the first stream. For example, a first stream named "News" with
            // number 3 gives "News, 3"; with no streams, or an empty name, the result is "3".
            string name = _streams.Count > 0 ? _streams[0].Name : null;
            if (String.IsNullOrEmpty(name))
                return _index.ToString();
            return name + ", " + _index.ToString();
        }
    }
}
