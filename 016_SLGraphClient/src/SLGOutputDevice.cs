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
    public class SLGOutputDevice : ISLGSupportErrorInfo, ISLGComponent
    {
        SLGGraph _graph;
        string _id;
        string _name;
        SLGDeviceType _deviceType;
        string _configuration;
        string _xmlObjString;
        List<SLGOutputProgram> _outputPrograms = new List<SLGOutputProgram>();
        ErrorInfo _errorInfo = new ErrorInfo();

        internal SLGOutputDevice(SLGGraph graph, XmlNode xmlDevice)
            : this(graph, XmlRequest.GetString(xmlDevice, XmlTags.Id),
                XmlRequest.GetString(xmlDevice, XmlTags.DisplayName),
                graph.Server.GetDeviceType(xmlDevice, false),
                XmlHelper.GetChildsXml(xmlDevice, XmlTags.Settings))
        {
        }

        internal SLGOutputDevice(SLGGraph graph, string id, string name, SLGDeviceType deviceType, string configuration)
        {
            _graph = graph;
            _id = id;
            _name = name;
            _deviceType = deviceType;
            _configuration = configuration;
            _xmlObjString = graph.BuildObject(XmlTags.OutputDevice, XmlTags.Id, id);
        }

        public string Name
        {
            get { return _name; }
        }

        public string Id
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

        // filled by the output programs themselves as they are made
        public List<SLGOutputProgram> OutputPrograms
        {
            get { return _outputPrograms; }
        }

        public IEnumerator<SLGOutputProgram> GetOutputProgramsEnumerator()
        {
            return _outputPrograms.GetEnumerator();
        }

        public override string ToString()
        {
            return _name;
        }

        private XmlNode Send(XmlDocument request)
        {
            return XmlRequest.Send(_graph.Scheduler, _xmlObjString, request, _errorInfo);
        }

        public int GetConfiguration(out string configuration)
        {
            configuration = _configuration;
            return SLGErrorCodes.S_OK;
        }

        // a null type keeps the type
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

        public int GetLastErrorInfo(out int code, out string description, out string details)
        {
            return SLGScheduler.GetLastErrorInfo(_graph.Scheduler, _errorInfo, out code, out description, out details);
        }
    }
}
