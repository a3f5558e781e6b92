/*
 * Mirrors one graph of a scheduler server on the client. Each server call builds an XML request
 * and sends it through the scheduler with the graph's object string, treating a null reply as
 * failure and leaving the details in the graph's ErrorInfo. The device lists are rebuilt from the
 * graph's configuration XML by LoadModel: lazily on first use through EnsureModel, and again after
 * Update, BeginConfigure, EndConfigure and SetXmlConfiguration. The program list is filled
 * separately by ParseProgram or ListProgram. Adding and removing devices changes the server first
 * and the local lists only after the server has accepted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using SLStreamCapture;

namespace SLGraphClient
{
    /// <summary>
    /// A graph the scheduler keeps on a server. Its devices and programs are read from the graph's
    /// configuration; between BeginConfigure and EndConfigure they are changed on the server.
    /// </summary>
    [System.Runtime.InteropServices.Guid("B5A6B4D3-8E6B-450E-BC6D-45170120AE97")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ProgId("SLGraphClient.SLGGraph")]
    public class SLGGraph : ISLGSupportErrorInfo
    {
        SLGServer _server;
        string _name;
        string _xmlObjString;
        /// <summary>
        /// Stopped until UpdateState reads the server's state or BeginConfigure sets Configuration.
        /// </summary>
        SLGGraphState _state = SLGGraphState.SLGGraphState_Stopped;
        SLGTask _task;
        /// <summary>
        /// Empty until UpdateLog succeeds; a failed UpdateLog keeps the previous text.
        /// </summary>
        string _log = "";
        /// <summary>
        /// Set only by a successful LoadModel(string); EnsureModel checks it, so a failed load is
        /// retried on the next enumeration.
        /// </summary>
        bool _modelLoaded;
        List<SLGInputDevice> _inputDevices = new List<SLGInputDevice>();
        List<SLGOutputDevice> _outputDevices = new List<SLGOutputDevice>();
        /// <summary>
        /// Filled only by ReadPrograms, never by LoadModel, so reloading the configuration leaves
        /// the parsed programs in place.
        /// </summary>
        List<SLGProgram> _programs = new List<SLGProgram>();
        ErrorInfo _errorInfo = new ErrorInfo();

        internal SLGGraph(SLGServer server, string name)
        {
            _server = server;
            _name = name;
            // Names this graph by server and graph name; every request of the graph carries it,
            // and components build theirs through BuildObject.
            _xmlObjString = XmlRequest.Build(XmlTags.Graph, XmlTags.Server, server.Name, XmlTags.Graph, name);
        }

        public string Name
        {
            get { return _name; }
        }

        public SLGGraphState State
        {
            get { return _state; }
            internal set { _state = value; }
        }

        // the task the graph belongs to, or null
        public SLGTask Task
        {
            get { return _task; }
            internal set { _task = value; }
        }

        public SLGServer Server
        {
            get { return _server; }
        }

        internal SLGScheduler Scheduler
        {
            get { return _server.Scheduler; }
        }

        // the log read by UpdateLog, one line per entry
        public string Log
        {
            get { return _log; }
        }

        public override string ToString()
        {
            return _name;
        }

        /// <summary>
        /// Compares case-insensitively: "running" gives Running, while any unknown text such as
        /// "Paused" falls through to Stopped.
        /// </summary>
        internal static SLGGraphState ParseState(string state)
        {
            if (String.Compare(state, "Running", true) == 0)
                return SLGGraphState.SLGGraphState_Running;
            if (String.Compare(state, "Configuration", true) == 0)
                return SLGGraphState.SLGGraphState_Configuration;
            if (String.Compare(state, "Error", true) == 0)
                return SLGGraphState.SLGGraphState_Error;
            if (String.Compare(state, "WaitRecord", true) == 0)
                return SLGGraphState.SLGGraphState_WaitRecord;
            return SLGGraphState.SLGGraphState_Stopped;
        }

        private XmlNode Send(XmlDocument request)
        {
            return XmlRequest.Send(Scheduler, _xmlObjString, request, _errorInfo);
        }

        // the object string of a component of this graph
        internal string BuildObject(string element, params string[] attributes)
        {
            XmlDocument xmlDoc = XmlRequest.Create(element, attributes);
            // Adding the graph and server names lets the scheduler find a component such as a
            // device or encoder by its Id within this graph.
            XmlHelper.AppendAttribute(xmlDoc.DocumentElement, XmlTags.Graph, _name);
            XmlHelper.AppendAttribute(xmlDoc.DocumentElement, XmlTags.Server, _server.Name);
            return XmlHelper.WriteToString(xmlDoc);
        }

        #region state, log, configuration

        // state and task (GetState)
        internal int UpdateState()
        {
            XmlNode xmlResult = Send(XmlRequest.CreateRequest(XmlTags.GetState));
            if (xmlResult == null)
                return SLGErrorCodes.E_FAIL;
            _state = ParseState(XmlRequest.GetString(xmlResult, XmlTags.State));
            // The task is resolved by name through the scheduler; the graph keeps whatever object
            // that lookup returns.
            _task = Scheduler.GetTaskByName(XmlRequest.GetString(xmlResult, XmlTags.Task));
            return SLGErrorCodes.S_OK;
        }

        /// <summary>
        /// Reads the state, the task and the configuration (devices and programs) again.
        /// </summary>
        public int Update()
        {
            // Clearing first means a stale error from an earlier call is not reported for this
            // one.
            _errorInfo.Clear();
            int hr = UpdateState();
            // A failed state read stops here, so the configuration is not reloaded.
            if (hr != SLGErrorCodes.S_OK)
                return hr;
            return LoadModel();
        }

        public int UpdateLog()
        {
            XmlNode xmlResult = Send(XmlRequest.CreateRequest(XmlTags.GetLog));
            if (xmlResult == null)
                return SLGErrorCodes.E_FAIL;
            StringBuilder log = new StringBuilder();
            // Only Log children are used; each becomes "time: details", separated by '\n' with no
            // trailing newline.
            foreach (XmlNode xmlLine in xmlResult.ChildNodes)
            {
                if (!XmlRequest.IsElement(xmlLine, XmlTags.Log))
                    continue;
                if (log.Length > 0)
                    log.Append('\n');
                // The time is formatted with the current culture, so the log text differs between
                // machines with different settings.
                log.Append(XmlRequest.GetTime(xmlLine, XmlTags.Time).ToString(CultureInfo.CurrentCulture));
                log.Append(": ");
                log.Append(XmlRequest.GetString(xmlLine, XmlTags.Details));
            }
            _log = log.ToString();
            return SLGErrorCodes.S_OK;
        }

        /// <summary>
        /// Opens the graph for changes by this client; the devices and programs are then the
        /// server's live ones.
        /// </summary>
        public int BeginConfigure()
        {
            if (Send(XmlRequest.CreateRequest(XmlTags.BeginConfigure)) == null)
                return SLGErrorCodes.E_FAIL;
            // The state is set locally without asking the server again.
            _state = SLGGraphState.SLGGraphState_Configuration;
            // Reloading makes the device objects reflect the server's live configuration; a failed
            // reload does not change the S_OK result.
            LoadModel();
            return SLGErrorCodes.S_OK;
        }

        // save: keep the changes; else they are dropped
        public int EndConfigure(bool save)
        {
            // The save flag goes to the server as "1" or "0".
            if (Send(XmlRequest.CreateRequest(XmlTags.EndConfigure, XmlTags.Save, save ? "1" : "0")) == null)
                return SLGErrorCodes.E_FAIL;
            // State and model are refreshed after the server accepted; their results don't change
            // the S_OK return.
            UpdateState();
            LoadModel();
            return SLGErrorCodes.S_OK;
        }

        // S_OK when nothing changed since BeginConfigure, S_TRUE when something did
        public int CheckChanges()
        {
            XmlNode xmlResult = Send(XmlRequest.CreateRequest(XmlTags.CheckChanges));
            if (xmlResult == null)
                return SLGErrorCodes.E_FAIL;
            // Changed is compared case-insensitively to "True"; any other value, or no value,
            // counts as unchanged.
            return String.Compare(XmlRequest.GetString(xmlResult, XmlTags.Changed), "True", true) == 0 ?
                SLGErrorCodes.S_TRUE : SLGErrorCodes.S_OK;
        }

        public int GetXmlConfiguration(out string configuration)
        {
            configuration = null;
            XmlNode xmlResult = Send(XmlRequest.CreateRequest(XmlTags.GetConfiguration));
            if (xmlResult == null)
                return SLGErrorCodes.E_FAIL;
            // The reply must hold a Graph child element; its OuterXml, including the Graph element
            // itself, is the configuration.
            XmlNode xmlGraph = XmlHelper.GetFirtsElementByName(xmlResult.ChildNodes, XmlTags.Graph);
            if (xmlGraph == null)
                return SLGErrorCodes.E_FAIL;
            configuration = xmlGraph.OuterXml;
            return SLGErrorCodes.S_OK;
        }

        public int SetXmlConfiguration(string configuration)
        {
            _errorInfo.Clear();
            XmlDocument request = XmlRequest.CreateRequest(XmlTags.SetConfiguration);
            try
            {
                // A configuration that is not well-formed XML is rejected here, before anything is
                // sent.
                XmlRequest.AppendXml(request.DocumentElement, configuration);
            }
            catch (XmlException ex)
            {
                _errorInfo.code = SLGErrorCodes.E_INVALIDARG;
                _errorInfo.details = ex.Message;
                return SLGErrorCodes.E_INVALIDARG;
            }
            if (Send(request) == null)
                return SLGErrorCodes.E_FAIL;
            // The model is built from the text the client sent rather than from a fresh read of
            // the server.
            return LoadModel(configuration);
        }

        // writes the configuration to a file, which LoadGraphFromFile reads back
        public int Save(string path)
        {
            string configuration;
            int hr = GetXmlConfiguration(out configuration);
            if (hr != SLGErrorCodes.S_OK)
                return hr;
            try
            {
                // Errors from writing the file, such as a bad path or missing access, are recorded
                // as E_FAIL with the exception's message.
                File.WriteAllText(path, configuration);
            }
            catch (Exception ex)
            {
                _errorInfo.code = SLGErrorCodes.E_FAIL;
                _errorInfo.details = ex.Message;
                return SLGErrorCodes.E_FAIL;
            }
            return SLGErrorCodes.S_OK;
        }

        private int LoadModel()
        {
            string configuration;
            int hr = GetXmlConfiguration(out configuration);
            if (hr != SLGErrorCodes.S_OK)
                return hr;
            return LoadModel(configuration);
        }

        /// <summary>
        /// Builds the devices, programs and their links from a graph configuration: output
        /// devices first, since the links inside the input devices' programs name them.
        /// </summary>
        private int LoadModel(string configuration)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver the document loads without fetching external DTDs or entities.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(configuration);
            XmlNode xmlGraph = XmlHelper.GetFirtsElementByName(xmlDoc.ChildNodes, XmlTags.Graph);
            // Without a Graph element the old device lists and the loaded flag stay as they were.
            if (xmlGraph == null)
                return SLGErrorCodes.E_FAIL;

            // New lists replace the old ones, so device objects handed out earlier are no longer
            // in them.
            _outputDevices = new List<SLGOutputDevice>();
            foreach (XmlNode xmlDevice in xmlGraph.ChildNodes)
            {
                if (XmlRequest.IsElement(xmlDevice, XmlTags.OutputDevice))
                    _outputDevices.Add(new SLGOutputDevice(this, xmlDevice));
            }
            _inputDevices = new List<SLGInputDevice>();
            foreach (XmlNode xmlDevice in xmlGraph.ChildNodes)
            {
                if (XmlRequest.IsElement(xmlDevice, XmlTags.InputDevice))
                    _inputDevices.Add(new SLGInputDevice(this, xmlDevice));
            }
            // Only a successfully parsed configuration marks the model as loaded.
            _modelLoaded = true;
            return SLGErrorCodes.S_OK;
        }

        private void EnsureModel()
        {
            // Loads once on first use; afterwards only explicit updates reload the model.
            if (!_modelLoaded)
                LoadModel();
        }

        #endregion

        #region programs

        // parses the input streams again and lists their programs
        public int ParseProgram()
        {
            return ReadPrograms(XmlTags.ParseProgram);
        }

        // lists the programs found by the last parse
        public int ListProgram()
        {
            return ReadPrograms(XmlTags.ListProgram);
        }

        private int ReadPrograms(string request)
        {
            XmlNode xmlResult = Send(XmlRequest.CreateRequest(request));
            if (xmlResult == null)
                return SLGErrorCodes.E_FAIL;
            List<SLGProgram> programs = new List<SLGProgram>();
            foreach (XmlNode xmlProgram in xmlResult.ChildNodes)
            {
                if (XmlRequest.IsElement(xmlProgram, XmlTags.Program))
                    programs.Add(new SLGProgram(this, xmlProgram));
            }
            // The list is replaced only after a successful reply, so a failed parse keeps the
            // earlier programs.
            _programs = programs;
            return SLGErrorCodes.S_OK;
        }

        public IEnumerator<SLGProgram> GetProgramsEnumerator()
        {
            return _programs.GetEnumerator();
        }

        // the parsed program of the device with that number, or null
        internal SLGProgram FindProgram(SLGInputDevice device, uint index)
        {
            foreach (SLGProgram program in _programs)
            {
                // Both the program number and the device Id must match; the Id comparison here is
                // exact, while GetInputDeviceById ignores case.
                if (program.Index == index && program.InputDeviceId == device.Id)
                    return program;
            }
            return null;
        }

        #endregion

        #region devices

        public IEnumerator<SLGInputDevice> GetInputDevicesEnumerator()
        {
            EnsureModel();
            return _inputDevices.GetEnumerator();
        }

        // COM version: returns IEnumerator of SLGInputDevice
        public int GetInputDevicesEnumerator(out IEnumerator devicesEnum)
        {
            EnsureModel();
            // The non-generic enumerator serves callers that take IEnumerator through an out
            // parameter.
            devicesEnum = _inputDevices.GetEnumerator();
            return SLGErrorCodes.S_OK;
        }

        public IEnumerator<SLGOutputDevice> GetOutputDevicesEnumerator()
        {
            EnsureModel();
            return _outputDevices.GetEnumerator();
        }

        // COM version: returns IEnumerator of SLGOutputDevice
        public int GetOutputDevicesEnumerator(out IEnumerator devicesEnum)
        {
            EnsureModel();
            devicesEnum = _outputDevices.GetEnumerator();
            return SLGErrorCodes.S_OK;
        }

        internal SLGInputDevice GetInputDeviceById(string id)
        {
            foreach (SLGInputDevice device in _inputDevices)
            {
                // Ids compare case-insensitively, so "dev1" finds "DEV1".
                if (String.Compare(device.Id, id, true) == 0)
                    return device;
            }
            return null;
        }

        internal SLGOutputDevice GetOutputDeviceById(string id)
        {
            foreach (SLGOutputDevice device in _outputDevices)
            {
                if (String.Compare(device.Id, id, true) == 0)
                    return device;
            }
            return null;
        }

        /// <summary>
        /// Adds a device of the given type, named name, with configuration (a Settings element
        /// as the type's GetConfiguration gives it) while the graph is configured.
        /// </summary>
        public int AddInputDevice(SLGDeviceType deviceType, string name, string configuration, out SLGInputDevice device)
        {
            device = null;
            XmlNode xmlDevice = AddDevice(XmlTags.AddInputDevice, XmlTags.InputDevice, deviceType, name, configuration);
            if (xmlDevice == null)
                return _errorInfo.code == SLGErrorCodes.E_INVALIDARG ? SLGErrorCodes.E_INVALIDARG : SLGErrorCodes.E_FAIL;
            // The device is built from the caller's name, type and configuration; only the Id
            // comes from the server's reply.
            device = new SLGInputDevice(this, XmlRequest.GetString(xmlDevice, XmlTags.Id), name, deviceType, configuration);
            _inputDevices.Add(device);
            return SLGErrorCodes.S_OK;
        }

        public int AddOutputDevice(SLGDeviceType deviceType, string name, string configuration, out SLGOutputDevice device)
        {
            device = null;
            XmlNode xmlDevice = AddDevice(XmlTags.AddOutputDevice, XmlTags.OutputDevice, deviceType, name, configuration);
            if (xmlDevice == null)
                return _errorInfo.code == SLGErrorCodes.E_INVALIDARG ? SLGErrorCodes.E_INVALIDARG : SLGErrorCodes.E_FAIL;
            device = new SLGOutputDevice(this, XmlRequest.GetString(xmlDevice, XmlTags.Id), name, deviceType, configuration);
            _outputDevices.Add(device);
            return SLGErrorCodes.S_OK;
        }

        // sends Add*Device; the device element of the reply (holding its Id), or null
        private XmlNode AddDevice(string request, string element, SLGDeviceType deviceType, string name, string configuration)
        {
            // Cleared first, so the code checked by the Add methods comes from this call alone.
            _errorInfo.Clear();
            if (deviceType == null)
            {
                _errorInfo.code = SLGErrorCodes.E_INVALIDARG;
                return null;
            }
            // Loading the model before sending keeps a later lazy load from replacing the list the
            // new device is added to.
            EnsureModel();
            XmlDocument xmlRequest = XmlRequest.CreateRequest(request);
            XmlNode xmlDevice = xmlRequest.DocumentElement.AppendChild(xmlRequest.CreateElement(element));
            // With a null name no DisplayName attribute is sent.
            if (name != null)
                XmlHelper.AppendAttribute(xmlDevice, XmlTags.DisplayName, name);
            deviceType.AppendTo(xmlDevice);
            try
            {
                XmlRequest.AppendXml(xmlDevice, configuration);
            }
            catch (XmlException ex)
            {
                _errorInfo.code = SLGErrorCodes.E_INVALIDARG;
                _errorInfo.details = ex.Message;
                return null;
            }
            XmlNode xmlResult = Send(xmlRequest);
            if (xmlResult == null)
                return null;
            XmlNode xmlNewDevice = XmlHelper.GetFirtsElementByName(xmlResult.ChildNodes, element);
            // The server must echo the device element with an Id; otherwise no local device is
            // created and E_FAIL is recorded.
            if (xmlNewDevice == null || XmlRequest.GetString(xmlNewDevice, XmlTags.Id) == null)
            {
                _errorInfo.code = SLGErrorCodes.E_FAIL;
                return null;
            }
            return xmlNewDevice;
        }

        public int RemoveInputDevice(SLGInputDevice device)
        {
            if (device == null)
                return SLGErrorCodes.E_INVALIDARG;
            // The local list changes only after the server removed the device; a failed request
            // leaves it in place.
            if (!RemoveDevice(XmlTags.RemoveInputDevice, XmlTags.InputDevice, device.Id))
                return SLGErrorCodes.E_FAIL;
            _inputDevices.Remove(device);
            return SLGErrorCodes.S_OK;
        }

        public int RemoveOutputDevice(SLGOutputDevice device)
        {
            if (device == null)
                return SLGErrorCodes.E_INVALIDARG;
            if (!RemoveDevice(XmlTags.RemoveOutputDevice, XmlTags.OutputDevice, device.Id))
                return SLGErrorCodes.E_FAIL;
            _outputDevices.Remove(device);
            return SLGErrorCodes.S_OK;
        }

        private bool RemoveDevice(string request, string element, string id)
        {
            XmlDocument xmlRequest = XmlRequest.CreateRequest(request);
            XmlNode xmlDevice = xmlRequest.DocumentElement.AppendChild(xmlRequest.CreateElement(element));
            XmlHelper.AppendAttribute(xmlDevice, XmlTags.Id, id);
            // Success is judged by the reply alone: any non-null reply counts as removed.
            return Send(xmlRequest) != null;
        }

        #endregion

        public int GetLastErrorInfo(out int code, out string description, out string details)
        {
            // Reports the graph's ErrorInfo through SLGScheduler.GetLastErrorInfo, as each
            // component does with its own.
            return SLGScheduler.GetLastErrorInfo(Scheduler, _errorInfo, out code, out description, out details);
        }
    }
}
