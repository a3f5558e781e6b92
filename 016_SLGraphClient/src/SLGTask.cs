/*
 * Represents a named task of the scheduler that graphs can join. The constructor builds the object
 * string that names the task. AddGraph sends it to the scheduler with an AddGraph request carrying
 * the graph's name and its server's name. Only after the scheduler accepts does the graph's Task
 * point to this task. State starts as Stopped and only internal code changes it. Errors are kept
 * in the task's own ErrorInfo.
 */
using System;
using System.Xml;

namespace SLGraphClient
{
    /// <summary>
    /// A named task of the scheduler: the graphs it starts and stops together.
    /// </summary>
    [System.Runtime.InteropServices.Guid("39816DF2-66B1-4D16-8FED-8165BD7B5131")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ProgId("SLGraphClient.SLGTask")]
    public class SLGTask : ISLGSupportErrorInfo
    {
        SLGScheduler _scheduler;
        string _name;
        SLGTaskState _state = SLGTaskState.SLGTaskState_Stopped;
        string _xmlObjString;
        ErrorInfo _errorInfo = new ErrorInfo();

        internal SLGTask(SLGScheduler scheduler, string name)
        {
            _scheduler = scheduler;
            _name = name;
            // A Task element whose Task attribute holds the name. The same tag serves as both
            // element and attribute.
            _xmlObjString = XmlRequest.Build(XmlTags.Task, XmlTags.Task, name);
        }

        public string Name
        {
            get { return _name; }
        }

        public SLGTaskState State
        {
            get { return _state; }
            internal set { _state = value; }
        }

        /// <summary>
        /// Makes the graph part of this task; the graph's Task is this task afterwards.
        /// </summary>
        public int AddGraph(SLGGraph graph)
        {
            // Cleared before the argument check, so after E_INVALIDARG GetLastErrorInfo reports no
            // stale error.
            _errorInfo.Clear();
            if (graph == null)
                return SLGErrorCodes.E_INVALIDARG;

            string result;
            string request = XmlRequest.BuildRequest(XmlTags.AddGraph,
                XmlTags.Graph, graph.Name, XmlTags.Server, graph.Server.Name);
            if (!_scheduler.ProcessRequest(_xmlObjString, request, out result, _errorInfo))
                return SLGErrorCodes.E_FAIL;

            // Linked only after the scheduler accepted, so a refused request leaves the graph's
            // Task unchanged.
            graph.Task = this;
            return SLGErrorCodes.S_OK;
        }

        public int GetLastErrorInfo(out int code, out string description, out string details)
        {
            return SLGScheduler.GetLastErrorInfo(_scheduler, _errorInfo, out code, out description, out details);
        }

        public override string ToString()
        {
            return _name;
        }
    }
}
