/*
 * Represents one splicer under an input program and relays its configuration and statistics
 * requests to the graph's scheduler. The constructor reads the splicer's Id and Settings from its
 * XML node, builds the object string that addresses it, and creates an output program for each
 * OutputDevice child. Every request goes through Send using that object string and the splicer's
 * own ErrorInfo, which GetLastErrorInfo later reads. The cached configuration changes only after
 * the scheduler accepts a request.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SLStreamCapture;

namespace SLGraphClient
{
    /// <summary>
    /// A splicer of an input program: its settings and the output programs it feeds.
    /// </summary>
    [System.Runtime.InteropServices.Guid("C2DF95DC-53FD-4DDA-A378-2CF24046160A")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ProgId("SLGraphClient.SLGSplicer")]
    public class SLGSplicer : ISLGSupportErrorInfo, ISLGComponent
    {
        /// <summary>
        /// The owning program. Send and GetLastErrorInfo reach the scheduler through its
        /// InputDevice.Graph.
        /// </summary>
        SLGInputProgram _program;
        string _id;
        /// <summary>
        /// Object string naming this splicer by Id, passed with every request so the scheduler
        /// knows which object the request is for.
        /// </summary>
        string _xmlObjString;
        string _configuration;
        List<SLGOutputProgram> _outputPrograms = new List<SLGOutputProgram>();
        /// <summary>
        /// Filled only by this splicer's own requests, so errors from other objects do not
        /// overwrite it.
        /// </summary>
        ErrorInfo _errorInfo = new ErrorInfo();

        /// <summary>
        /// The program's InputDevice.Graph is dereferenced here, so it must already be set up when
        /// the splicer is built.
        /// </summary>
        internal SLGSplicer(SLGInputProgram program, XmlNode xmlSplicer)
        {
            _program = program;
            _id = XmlRequest.GetString(xmlSplicer, XmlTags.Id);
            SLGGraph graph = program.InputDevice.Graph;
            _xmlObjString = graph.BuildObject(XmlTags.Splicer, XmlTags.Id, _id);
            _configuration = XmlHelper.GetChildsXml(xmlSplicer, XmlTags.Settings);
            // Only child elements named OutputDevice, compared case-insensitively by IsElement,
            // become output programs. Other children, such as Settings, are skipped.
            foreach (XmlNode xmlOutput in xmlSplicer.ChildNodes)
            {
                if (XmlRequest.IsElement(xmlOutput, XmlTags.OutputDevice))
                    _outputPrograms.Add(new SLGOutputProgram(graph, xmlOutput, program));
            }
        }

        // the settings, a Settings element
        public string Configuration
        {
            get { return _configuration; }
        }

        internal List<SLGOutputProgram> OutputPrograms
        {
            get { return _outputPrograms; }
        }

        public IEnumerator<SLGOutputProgram> GetOutputProgramsEnumerator()
        {
            return _outputPrograms.GetEnumerator();
        }

        private XmlNode Send(XmlDocument request)
        {
            // Returns null when the scheduler refuses the request. On success it returns a Result
            // element, which may be empty when the reply holds none.
            return XmlRequest.Send(_program.InputDevice.Graph.Scheduler, _xmlObjString, request, _errorInfo);
        }

        public int GetConfiguration(out string configuration)
        {
            // Returns the cached value without contacting the scheduler, so it may be stale until
            // UpdateConfiguration runs.
            configuration = _configuration;
            return SLGErrorCodes.S_OK;
        }

        public int SetConfiguration(string configuration)
        {
            // The cache is written only after the scheduler accepts the new settings, so a failed
            // set keeps the old value.
            if (Send(XmlRequest.CreateRequest(XmlTags.SetConfiguration, XmlTags.Configuration, configuration)) == null)
                return SLGErrorCodes.E_FAIL;
            _configuration = configuration;
            return SLGErrorCodes.S_OK;
        }

        public int UpdateConfiguration()
        {
            XmlNode xmlResult = Send(XmlRequest.CreateRequest(XmlTags.GetConfiguration));
            if (xmlResult == null)
                return SLGErrorCodes.E_FAIL;
            // If the reply has no Configuration attribute, GetString yields null and the cache
            // becomes null.
            _configuration = XmlRequest.GetString(xmlResult, XmlTags.Configuration);
            return SLGErrorCodes.S_OK;
        }

        public int GetStatistics(out string statistics)
        {
            // Set first so the out value is null whenever E_FAIL is returned.
            statistics = null;
            XmlNode xmlResult = Send(XmlRequest.CreateRequest(XmlTags.GetStatistics));
            if (xmlResult == null)
                return SLGErrorCodes.E_FAIL;
            statistics = XmlRequest.GetString(xmlResult, XmlTags.Statistics);
            return SLGErrorCodes.S_OK;
        }

        public int GetLastErrorInfo(out int code, out string description, out string details)
        {
            return SLGScheduler.GetLastErrorInfo(_program.InputDevice.Graph.Scheduler, _errorInfo, out code, out description, out details);
        }
    }
}
