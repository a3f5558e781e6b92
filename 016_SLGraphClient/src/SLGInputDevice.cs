using System;
using System.Collections.Generic;
using System.Xml;
using SLStreamCapture;

namespace SLGraphClient
{
    /// <summary>
    /// An input device of a graph and the programs taken from it.
    /// </summary>
    [System.Runtime.InteropServices.Guid("D961A684-7A26-41FC-BE1E-55086E175C55")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ProgId("SLGraphClient.SLGInputDevice")]
    public class SLGInputDevice : SLGDevice
    {
        List<SLGInputProgram> _inputPrograms = new List<SLGInputProgram>();

        // a device of a graph configuration, with its programs
        internal SLGInputDevice(SLGGraph graph, XmlNode xmlDevice)
            : this(graph, XmlRequest.GetString(xmlDevice, XmlTags.Id),
                XmlRequest.GetString(xmlDevice, XmlTags.DisplayName),
                graph.Server.GetDeviceType(xmlDevice, true),
                XmlHelper.GetChildsXml(xmlDevice, XmlTags.Settings))
        {
            foreach (XmlNode xmlProgram in xmlDevice.ChildNodes)
            {
                if (XmlRequest.IsElement(xmlProgram, XmlTags.Program))
                    _inputPrograms.Add(new SLGInputProgram(this, xmlProgram));
            }
        }

        internal SLGInputDevice(SLGGraph graph, string id, string name, SLGDeviceType deviceType, string configuration)
            : base(graph, XmlTags.InputDevice, id, name, deviceType, configuration)
        {
        }

        public IEnumerator<SLGInputProgram> GetInputProgramsEnumerator()
        {
            return _inputPrograms.GetEnumerator();
        }

        /// <summary>
        /// Takes program number index of this device into the graph: pids[i] is used when use[i]
        /// is set. The streams' types and names come from the last ParseProgram.
        /// </summary>
        public int AddInputProgram(string name, uint index, uint[] pids, bool[] use, out SLGInputProgram inputProgram)
        {
            inputProgram = null;
            if (pids == null || use == null || pids.Length != use.Length)
                return SLGErrorCodes.E_INVALIDARG;

            XmlDocument request = XmlRequest.CreateRequest(XmlTags.AddProgram, XmlTags.Name, name,
                XmlTags.Number, index.ToString());
            SLGInputProgram.AppendStreams(request.DocumentElement, _graph.FindProgram(this, index), pids, use);
            XmlNode xmlResult = Send(request);
            if (xmlResult == null)
                return SLGErrorCodes.E_FAIL;
            XmlNode xmlProgram = XmlHelper.GetFirtsElementByName(xmlResult.ChildNodes, XmlTags.Program);
            if (xmlProgram == null)
                return SLGErrorCodes.E_FAIL;
            inputProgram = new SLGInputProgram(this, xmlProgram);
            _inputPrograms.Add(inputProgram);
            return SLGErrorCodes.S_OK;
        }

        // the server also removes the program's output programs, encoders and splicers
        public int RemoveInputProgram(SLGInputProgram inputProgram)
        {
            if (inputProgram == null)
                return SLGErrorCodes.E_INVALIDARG;
            if (Send(XmlRequest.CreateRequest(XmlTags.RemoveProgram, XmlTags.Id, inputProgram.Id)) == null)
                return SLGErrorCodes.E_FAIL;
            _inputPrograms.Remove(inputProgram);
            return SLGErrorCodes.S_OK;
        }
    }
}
