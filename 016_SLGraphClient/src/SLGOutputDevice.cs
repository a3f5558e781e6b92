/*
 * Represents an output device of a graph, built either from a device element of a graph
 * configuration or from explicit values, with the OutputDevice tag passed to SLGDevice. It reads
 * no program children, so its list of output programs starts empty and is filled from outside.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SLStreamCapture;

namespace SLGraphClient
{
    /// <summary>
    /// An output device of a graph and the output programs that feed it.
    /// </summary>
    [System.Runtime.InteropServices.Guid("5B2695DF-AEB5-47DA-A757-C982F5A27889")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ProgId("SLGraphClient.SLGOutputDevice")]
    public class SLGOutputDevice : SLGDevice
    {
        List<SLGOutputProgram> _outputPrograms = new List<SLGOutputProgram>();

        /// <summary>
        /// Unlike the input device, this passes false to GetDeviceType and does not walk the
        /// element's children.
        /// </summary>
        internal SLGOutputDevice(SLGGraph graph, XmlNode xmlDevice)
            : this(graph, XmlRequest.GetString(xmlDevice, XmlTags.Id),
                XmlRequest.GetString(xmlDevice, XmlTags.DisplayName),
                graph.Server.GetDeviceType(xmlDevice, false),
                XmlHelper.GetChildsXml(xmlDevice, XmlTags.Settings))
        {
        }

        internal SLGOutputDevice(SLGGraph graph, string id, string name, SLGDeviceType deviceType, string configuration)
            : base(graph, XmlTags.OutputDevice, id, name, deviceType, configuration)
        {
        }

        // filled by the output programs themselves as they are made
        public List<SLGOutputProgram> OutputPrograms
        {
            // Hands out the list itself, so any change a caller makes to it changes this device's
            // contents.
            get { return _outputPrograms; }
        }

        public IEnumerator<SLGOutputProgram> GetOutputProgramsEnumerator()
        {
            return _outputPrograms.GetEnumerator();
        }
    }
}
