/*
 * Holds what a graph's input and output devices share and sends their requests to the server. Each
 * request goes through XmlRequest.Send with the graph's scheduler, an object string naming this
 * device, and this device's own ErrorInfo, which GetLastErrorInfo later reports; a null reply
 * counts as failure. Name, type and configuration are cached locally: GetConfiguration answers
 * from the cache without a server call, UpdateConfiguration refreshes it, and SetConfiguration
 * changes it only after the server has accepted the change.
 */
using System;
using System.Xml;

namespace SLGraphClient
{
    /// <summary>
    /// What the input and output devices of a graph share: name, type and configuration, kept
    /// on the server and changed through it.
    /// </summary>
    public abstract class SLGDevice : ISLGSupportErrorInfo, ISLGComponent
    {
        protected SLGGraph _graph;
        string _id;
        string _name;
        SLGDeviceType _deviceType;
        string _configuration;
        /// <summary>
        /// Built once in the constructor and never rebuilt; every Send identifies the device to the
        /// scheduler by this string.
        /// </summary>
        string _xmlObjString;
        ErrorInfo _errorInfo = new ErrorInfo();

        internal SLGDevice(SLGGraph graph, string element, string id, string name, SLGDeviceType deviceType, string configuration)
        {
            _graph = graph;
            _id = id;
            _name = name;
            _deviceType = deviceType;
            _configuration = configuration;
            // element is the tag the subclass passes; BuildObject adds the graph's and the
            // server's names to the Id attribute.
            _xmlObjString = graph.BuildObject(element, XmlTags.Id, id);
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
            // With name "Cam1" and a null type this gives "Name: Cam1\nType: ", the type part left
            // empty.
            get { return "Name: " + _name + "\nType: " + (_deviceType == null ? "" : _deviceType.DisplayName); }
        }

        public override string ToString()
        {
            return _name;
        }

        internal XmlNode Send(XmlDocument request)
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
            // On a null reply nothing local is touched, so the cached name, type and configuration
            // stay as they were.
            if (Send(request) == null)
                return SLGErrorCodes.E_FAIL;
            // Only arguments that were given replace cached values; a null argument keeps the old
            // one.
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
            // Only the configuration is refreshed; the cached name and type are left as they were.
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
            // Reports this device's ErrorInfo, filled by its last failed request, through
            // SLGScheduler.GetLastErrorInfo.
            return SLGScheduler.GetLastErrorInfo(_graph.Scheduler, _errorInfo, out code, out description, out details);
        }
    }
}
