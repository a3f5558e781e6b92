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
    public class SLGInputDevice : ISLGSupportErrorInfo, ISLGComponent
    {
        SLGGraph _graph;
        string _id;
        string _name;
        SLGDeviceType _deviceType;
        string _configuration;
        string _xmlObjString;
        List<SLGInputProgram> _inputPrograms = new List<SLGInputProgram>();
        ErrorInfo _errorInfo = new ErrorInfo();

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
        {
            _graph = graph;
            _id = id;
            _name = name;
            _deviceType = deviceType;
            _configuration = configuration;
            _xmlObjString = graph.BuildObject(XmlTags.InputDevice, XmlTags.Id, id);
        }

        public string Name
        {
            get { return _name; }
        }

        internal string Id
        {
            get { return _id; }
        }

        public SLGGraph Graph
        {
            get { return _graph; }
        }

        public SLGDeviceType DeviceType
        {
            get { return _deviceType; }
        }

        public string BriefInfo
        {
            get { return "Name: " + _name + "\nType: " + (_deviceType == null ? "" : _deviceType.DisplayName); }
        }

        public override string ToString()
        {
            return _name;
        }

        private XmlNode Send(XmlDocument request)
        {
            return XmlRequest.Send(_graph.Scheduler, _xmlObjString, request, _errorInfo);
        }

        // the device's configuration (a Settings element)
        public int GetConfiguration(out string configuration)
        {
            configuration = _configuration;
            return SLGErrorCodes.S_OK;
        }

        /// <summary>
        /// Changes name, type and configuration; a null type keeps the type.
        /// </summary>
        public int SetConfiguration(string name, SLGDeviceType deviceType, string configuration)
        {
            XmlDocument request = XmlRequest.CreateRequest(XmlTags.SetConfiguration,
                XmlTags.DisplayName, name, XmlTags.Configuration, configuration);
            if (deviceType != null)
                deviceType.AppendTo(request.DocumentElement);
            if (Send(request) == null)
                return SLGErrorCodes.E_FAIL;
            if (name != null)
                _name = name;
            if (deviceType != null)
                _deviceType = deviceType;
            if (configuration != null)
                _configuration = configuration;
            return SLGErrorCodes.S_OK;
        }

        // reads the configuration the device has on the server
        public int UpdateConfiguration()
        {
            XmlNode xmlResult = Send(XmlRequest.CreateRequest(XmlTags.GetConfiguration));
            if (xmlResult == null)
                return SLGErrorCodes.E_FAIL;
            _configuration = XmlRequest.GetString(xmlResult, XmlTags.Configuration);
            return SLGErrorCodes.S_OK;
        }

        public int GetStatistics(out string statistics)
        {
            statistics = null;
            XmlNode xmlResult = Send(XmlRequest.CreateRequest(XmlTags.GetStatistics));
            if (xmlResult == null)
                return SLGErrorCodes.E_FAIL;
            statistics = XmlRequest.GetString(xmlResult, XmlTags.Statistics);
            return SLGErrorCodes.S_OK;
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

        public int GetLastErrorInfo(out int code, out string description, out string details)
        {
            return SLGScheduler.GetLastErrorInfo(_graph.Scheduler, _errorInfo, out code, out description, out details);
        }
    }
}
