/*
 * Hosts one WCF service object that keeps a list of client sessions and routes XML requests to
 * graph components. The constructor writes a default registry Timeout value if none is set and
 * starts a background thread. That thread creates the GraphManager, opens the ServiceHost on this
 * instance, and then checks every second for sessions whose IsStillAlive is false, removing them
 * and telling the GraphManager. Clients open, refresh and close sessions; ProcessRequest parses
 * the object XML, chooses a handler by its element name and returns a serialized Result document.
 * The session list is shared by service calls and the checking thread, so access to it is guarded
 * by locking the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ServiceModel;
using System.Xml;
using SLGraphServiceLib;
using SLGraphInstanceLib;
using System.Threading;
using System.ServiceProcess;
using System.Globalization;
using Read64bitRegistryFrom32bitApp;
using SLStreamCapture;

namespace SLGraphWrapper
{
    /// <summary>
    /// One instance serves every call, and calls may run at the same time. That is why _sessions is
    /// locked on each access and why the ServiceHost can be built directly on this object.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
    ConcurrencyMode = ConcurrencyMode.Multiple)]

    public class SLGraphWrapper : ISLGraphWrapper
    {
        /// <summary>
        /// Windows service that owns this wrapper; it is stopped if the GraphManager or the host
        /// cannot be started.
        /// </summary>
        private ServiceBase _service;
        private Thread _checkingThread;
        /// <summary>
        /// Marked volatile so the checking thread sees the false written by Stop without taking a
        /// lock.
        /// </summary>
        private volatile bool _bCheck;
        /// <summary>
        /// Lets Stop wake the checking loop out of its one-second wait so it can exit at once.
        /// </summary>
        private AutoResetEvent _stopCheckEvent;
        /// <summary>
        /// Created on the checking thread just before the host opens, so calls arriving through
        /// that host find it already set.
        /// </summary>
        private GraphManager _graphManager;
        private ServiceHost _serviceHost;
        /// <summary>
        /// Sessions shared by service calls and the checking loop; every read or change in this
        /// class happens under lock on this list.
        /// </summary>
        List<Session> _sessions = new List<Session>();

        public SLGraphWrapper(ServiceBase service)
        {
            // If the Timeout value is missing or empty in the 64-bit registry view, "10" is
            // written as its default. Any failure to write it is ignored and construction
            // continues.
            if (string.IsNullOrEmpty(RegistryWOW6432.GetRegKey64(RegHive.HKEY_LOCAL_MACHINE, @"Software\PrivaDor-NSK\SLGraphWrapper", "Timeout")))
            {
                try
                {
                    RegistryWOW6432.SetRegKey64(RegHive.HKEY_LOCAL_MACHINE, @"Software\PrivaDor-NSK\SLGraphWrapper", RegSAM.WOW64_64Key, "Timeout", "10");
                }
                catch
                {
                }
            }
            _service = service;
            _stopCheckEvent = new AutoResetEvent(false);
            // The thread gets this instance as its start argument, which CheckingThreadFunc casts
            // back.
            _checkingThread = new Thread(CheckingThreadFunc);
            _bCheck = true;
            // Started last, so every field the loop uses is already assigned.
            _checkingThread.Start(this);
        }

        #region Методы, ранее относившиеся к классу с контролом

        /// <summary>
        /// Clears the flag before signalling, so the woken loop sees false and leaves. The thread
        /// is not joined, so this returns before the host is aborted.
        /// </summary>
        internal void Stop()
        {
            _bCheck = false;
            _stopCheckEvent.Set();
        }

        /// <summary>
        /// Static thread entry point. It returns on a wrong argument type and swallows any
        /// exception that escapes the loop, so the thread ends quietly.
        /// </summary>
        private static void CheckingThreadFunc(Object obj)
        {

            try
            {
                SLGraphWrapper wrapper = obj as SLGraphWrapper;
                if (wrapper == null)
                    return;

                wrapper.CheckingLoop();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Performs startup, then polls sessions until Stop. The host is aborted once polling ends.
        /// </summary>
        private void CheckingLoop()
        {
            try
            {
                _graphManager = new GraphManager();
                // -- необходимо, чтобы после создания объекта его можно было 
                // сразу использовать за пределами создавшего потока --
                _serviceHost = new ServiceHost(this);
                // If the GraphManager or the host fails to start, the owning service is stopped
                // and this thread returns without polling.
                _serviceHost.Open();
            }
            catch
            {
                _service.Stop();                
                return;
            }

            // Reused on each pass and cleared at the top of the loop.
            List<Session> deathSessions = new List<Session>();

            while (_bCheck)
            {
                deathSessions.Clear();

                // Dead sessions are collected first and removed in a second pass, because the list
                // cannot be changed while foreach enumerates it.
                lock (_sessions)
                {
                    foreach (Session session in _sessions)
                    {
                        if (!session.IsStillAlive())
                            deathSessions.Add(session);
                    }

                    foreach (Session session in deathSessions)
                    {
                        _sessions.Remove(session);
                    }
                }

                // OnSessionClosed runs after the lock is released, so GraphManager cleanup does
                // not block session calls.
                foreach (Session session in deathSessions)
                {
                    _graphManager.OnSessionClosed(session);
                }

                // Waits up to 1000 ms between checks; Stop's Set ends the wait early.
                _stopCheckEvent.WaitOne(1000, false);
            }
            
            try
            {
                // Reached only after the loop ends. The host is aborted and the field is cleared,
                // and errors are ignored.
                if (_serviceHost != null)
                {
                    _serviceHost.Abort();
                    _serviceHost = null;
                }
            }
            catch
            {
            }
        }

        #endregion

        #region Методы, относившиеся ранее к интерфейсу с контролом

        /// <summary>
		/// Метод используется для для регистрации новой сессии
		/// </summary>
		/// <param name="sessionId">Идентификатор сессии</param>
		public bool OpenSession(string sessionId, int secondsToDeath)
        {
            // Adds without checking for an existing id. With duplicates, GetSessionById finds the
            // one added first. Returns false only if an exception occurs.
            try
            {
                lock (_sessions)
                {
                    Session newSession = new Session(sessionId, secondsToDeath);
                    _sessions.Add(newSession);
                }
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
		/// Метод используется для удаления указанной сессии
		/// </summary>
		/// <param name="sessionId">Идентификатор удаляемой сессии</param>
        public bool CloseSession(string sessionId)
        {           
            // The session is removed under the lock and the GraphManager is told afterwards.
            // Returns false for an unknown id or on any exception.
            try
            {
                Session session = null;
                lock (_sessions)
                {
                    session = GetSessionById(sessionId);
                    if (session == null)
                        return false;
                    _sessions.Remove(session);
                }
                _graphManager.OnSessionClosed(session);
                return true;
            }
            catch
            {
            }
            return false;
        }

        public bool UpdateSessionState(string sessionId, int secondsToDeath)
        {
            // Holds the lock while updating, so the checking loop cannot remove the session during
            // the call. Returns false for an unknown id.
            try
            {
                lock (_sessions)
                {
                    Session session = GetSessionById(sessionId);
                    if (session == null)
                        return false;
                    session.UpdateDeathTime(secondsToDeath);
                }
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// метод для обработки всех запросов
        /// </summary>
        /// <param name="sessionId">Идентификатор сессии, от имени которой идет запрос</param>
        /// <param name="obj">Обрабатываемый объект (Graph\Input\OutputDevice и т.д.)</param>
        /// <param name="request">XML-описание запроса</param>
        /// <param name="result">XML-описание ответа</param>
        /// <returns>false если сессии с переданным идентификатором не существует или xml-описание не корректно
        /// true в противном случае. при этом действия основаны на данных, полученных как в аргументе request так и
        /// в аргументе result</returns>
        public bool ProcessRequest(string sessionId, string obj, string request, out string result)
        {
            // Stays empty on every early return and on any exception; it is filled only by the
            // serialization at the end.
            result = "";
            try
            {
                XmlDocument xmlResult = new XmlDocument();
                // Root Result element; each handler appends its data or error descriptions to it.
                XmlNode xmlRootResult = xmlResult.AppendChild(xmlResult.CreateElement("Result"));

                Session session = null;
                lock (_sessions)
                {
                    session = GetSessionById(sessionId);
                    if (session == null)
                    {
                        // The error is added to xmlRootResult, but the method returns before
                        // serialization, so the caller receives an empty result and false.
                        XmlHelper.AddErrorDescription(xmlRootResult, 2,
                            "Session with specified identifier does not exist.");
                        return false;
                    }
                }

                XmlDocument xmlObject = new XmlDocument();
                // LoadXml throws on malformed obj or request text. The catch below turns that into
                // false with an empty result.
                xmlObject.LoadXml(obj);
                XmlDocument xmlRequest = new XmlDocument();
                xmlRequest.LoadXml(request);

                bool bRes = false;
                // Only the first element child, the document element, picks the handler. Every
                // branch breaks, including the final unmatched case. For example, obj "<Splicer
                // Graph='g1' Id='s1'/>" goes to ProsessSplicerRequest.
                foreach (XmlNode xmlObj in xmlObject.ChildNodes)
                {
                    if (xmlObj.NodeType == XmlNodeType.Element)
                    {
                        if (xmlObj.Name == "GraphManager")
                        {
                            bRes = _graphManager.ProcessRequest(session, xmlObj, xmlRequest, xmlResult, xmlRootResult);
                            break;
                        }
                        
                        if (xmlObj.Name == "LicenceManager")
                        {
                            // LicenceManager and DeviceManager are called statically and receive
                            // no session.
                            bRes = LicenceManager.ProcessRequest(xmlObj, xmlRequest, xmlResult, xmlRootResult);
                            break;
                        }

                        if (xmlObj.Name == "DeviceManager")
                        {
                            bRes = DeviceManager.ProcessRequest(xmlObj, xmlRequest, xmlResult, xmlRootResult);
                            break;
                        }

                        if (xmlObj.Name == "Graph")
                        {
                            bRes = ProsessGraphRequest(xmlObj, xmlRequest, xmlResult, xmlRootResult);
                            break;
                        }

                        if (xmlObj.Name == "InputDevice")
                        {
                            bRes = ProsessInputDeviceRequest(xmlObj, xmlRequest, xmlResult, xmlRootResult);
                            break;
                        }

                        if (xmlObj.Name == "Program")
                        {
                            bRes = ProsessInputProgramRequest(xmlObj, xmlRequest, xmlResult, xmlRootResult);
                            break;
                        }

                        if (xmlObj.Name == "OutputProgram")
                        {
                            bRes = ProsessOutputProgramRequest(xmlObj, xmlRequest, xmlResult, xmlRootResult);
                            break;
                        }

                        if (xmlObj.Name == "OutputDevice")
                        {
                            bRes = ProsessOutputDeviceRequest(xmlObj, xmlRequest, xmlResult, xmlRootResult);
                            break;
                        }

                        if (xmlObj.Name == "TitleEngine")
                        {
                            bRes = ProsessTitleEngineRequest(xmlObj, xmlRequest, xmlResult, xmlRootResult);
                            break;
                        }

                        if (xmlObj.Name == "Encoder")
                        {
                            bRes = ProsessEncoderRequest(xmlObj, xmlRequest, xmlResult, xmlRootResult);
                            break;
                        }

                        if (xmlObj.Name == "Splicer")
                        {
                            bRes = ProsessSplicerRequest(xmlObj, xmlRequest, xmlResult, xmlRootResult);
                            break;
                        }
                        // The element name matched no handler. The loop is left with bRes false,
                        // but the Result document is still serialized.
                        break;
                    }
                }

                // The writer uses the invariant culture; the text it collects becomes the out
                // result.
                using (System.IO.StringWriter writer = new System.IO.StringWriter(CultureInfo.InvariantCulture))
                {
                    xmlResult.Save(writer);
                    result = writer.ToString();
                }

                return bRes;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Here the graph is found by a Guid in the Id attribute, while the other handlers find it
        /// by the Graph attribute name. A non-Guid Id throws, and the catch returns false without
        /// adding an error description.
        /// </summary>
        private bool ProsessGraphRequest(XmlNode xmlObj, XmlDocument xmlDocReq, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            XmlAttribute idAttr = XmlHelper.GetAttributeByName(xmlObj, "Id");
            if (idAttr == null)
            {
                XmlHelper.AddErrorDescription(xmlResult, 2,
                    "Graph identifier was not found.");
                return false;
            }
            try
            {
                Guid guid = new Guid(idAttr.Value);
                Graph graph = _graphManager.GetGraphById(guid);
                if (graph == null)
                {
                    XmlHelper.AddErrorDescription(xmlResult, 2,
                    "Graph with specified identifier does not exist.");
                    return false;
                }
                return graph.ProcessRequest(xmlObj, xmlDocReq, xmlDocRes, xmlResult);
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// GetElement checks the Id and Graph attributes and looks up the graph by name. On failure
        /// it has already appended an error.
        /// </summary>
        private bool ProsessInputDeviceRequest(XmlNode xmlObj, XmlDocument xmlDocReq, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            string strId;
            Graph graph;
            if (!GetElement(xmlObj, xmlDocReq, xmlDocRes, xmlResult, out graph, out strId))
                return false;

            InputDevice inputDevice = graph.GetInputDevice(strId);
            if (inputDevice == null)
            {
                XmlHelper.AddErrorDescription(xmlResult, 2,
                    "Input device with specified identifier does not exist.");
                return false;
            }

            return inputDevice.ProcessRequest(xmlObj, xmlDocReq, xmlDocRes, xmlResult);
        }

        /// <summary>
        /// Three-level lookup from graph name to input device to program Id. Each missing level
        /// appends an error with code 2 and returns false.
        /// </summary>
        private bool ProsessInputProgramRequest(XmlNode xmlObj, XmlDocument xmlDocReq, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            Graph graph = null;
            XmlAttribute idAttr = XmlHelper.GetAttributeByName(xmlObj, "Id");
            XmlAttribute inputDeviceAttr = XmlHelper.GetAttributeByName(xmlObj, "InputDevice");
            XmlAttribute graphAttr = XmlHelper.GetAttributeByName(xmlObj, "Graph");
            if (idAttr == null || inputDeviceAttr == null || graphAttr == null)
            {
                XmlHelper.AddErrorDescription(xmlResult, 2,
                    "Graph identifier, input device identifier or program identifier were not found.");
                return false;
            }
            
            graph = _graphManager.GetGraphByName(graphAttr.Value);
            if (graph == null)
            {
                XmlHelper.AddErrorDescription(xmlResult, 2,
                    "Graph with specified identifier does not exist.");
                return false;
            }

            InputDevice inputDevice = graph.GetInputDevice(inputDeviceAttr.Value);
            if (inputDevice == null)
            {
                XmlHelper.AddErrorDescription(xmlResult, 2,
                    "Device with specified identifier does not exist.");
                return false;
            }

            InputProgram program = inputDevice.GetProgramById(idAttr.Value);
            if (program == null)
            {
                XmlHelper.AddErrorDescription(xmlResult, 2,
                    "Program with specified identifier does not exist.");
                return false;
            }

            return program.ProcessRequest(xmlObj, xmlDocReq, xmlDocRes, xmlResult);
        }

        /// <summary>
        /// The graph resolves the device and program in one call, so a single error covers both a
        /// missing device and a missing program.
        /// </summary>
        private bool ProsessOutputProgramRequest(XmlNode xmlObj, XmlDocument xmlDocReq, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            Graph graph = null;
            XmlAttribute idAttr = XmlHelper.GetAttributeByName(xmlObj, "Id");
            XmlAttribute outputDeviceAttr = XmlHelper.GetAttributeByName(xmlObj, "OutputDevice");
            XmlAttribute graphAttr = XmlHelper.GetAttributeByName(xmlObj, "Graph");
            if (idAttr == null || outputDeviceAttr == null || graphAttr == null)
            {
                XmlHelper.AddErrorDescription(xmlResult, 2,
                    "Graph identifier, output device identifier or program identifier were not found.");
                return false;
            }
            
            graph = _graphManager.GetGraphByName(graphAttr.Value);
            if (graph == null)
            {
                XmlHelper.AddErrorDescription(xmlResult, 2,
                    "Graph with specified identifier does not exist.");
                return false;
            }

            OutputProgram program = graph.GetOutputProgramById(outputDeviceAttr.Value, idAttr.Value);
            if (program == null)
            {
                XmlHelper.AddErrorDescription(xmlResult, 2,
                    "Output device with specified identifier or program with specified identifier does not exist.");
                return false;
            }

            return program.ProcessRequest(xmlObj, xmlDocReq, xmlDocRes, xmlResult);
        }

        /// <summary>
        /// Same pattern as the input device handler, looking up an output device in the graph.
        /// </summary>
        private bool ProsessOutputDeviceRequest(XmlNode xmlObj, XmlDocument xmlDocReq, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            string strId;
            Graph graph;
            if (!GetElement(xmlObj, xmlDocReq, xmlDocRes, xmlResult, out graph, out strId))
                return false;

            OutputDevice outputDevice = graph.GetOutputDevice(strId);
            if (outputDevice == null)
            {
                XmlHelper.AddErrorDescription(xmlResult, 2,
                    "Output device with specified identifier does not exist.");
                return false;
            }

            return outputDevice.ProcessRequest(xmlObj, xmlDocReq, xmlDocRes, xmlResult);
        }

        /// <summary>
        /// Same pattern, looking up a title engine by Id in the named graph.
        /// </summary>
        private bool ProsessTitleEngineRequest(XmlNode xmlObj, XmlDocument xmlDocReq, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            string strId;
            Graph graph;
            if (!GetElement(xmlObj, xmlDocReq, xmlDocRes, xmlResult, out graph, out strId))
                return false;

            TitleEngine titleEngine = graph.GetTitleEngine(strId);
            if (titleEngine == null)
            {
                XmlHelper.AddErrorDescription(xmlResult, 2,
                    "Title engine with specified identifier does not exist.");
                return false;
            }

            return titleEngine.ProcessRequest(xmlObj, xmlDocReq, xmlDocRes, xmlResult);
        }

        /// <summary>
        /// Same pattern, looking up an encoder by Id in the named graph.
        /// </summary>
        private bool ProsessEncoderRequest(XmlNode xmlObj, XmlDocument xmlDocReq, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            string strId;
            Graph graph;
            if (!GetElement(xmlObj, xmlDocReq, xmlDocRes, xmlResult, out graph, out strId))
                return false;

            Encoder encoder = graph.GetEncoder(strId);
            if (encoder == null)
            {
                XmlHelper.AddErrorDescription(xmlResult, 2,
                    "Encoder with specified identifier does not exist.");
                return false;
            }

            return encoder.ProcessRequest(xmlObj, xmlDocReq, xmlDocRes, xmlResult);
        }

        /// <summary>
        /// Same pattern; the found Splicer handles its own request kinds.
        /// </summary>
        private bool ProsessSplicerRequest(XmlNode xmlObj, XmlDocument xmlDocReq, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            string strId;
            Graph graph;
            if (!GetElement(xmlObj, xmlDocReq, xmlDocRes, xmlResult, out graph, out strId))
                return false;

            Splicer splicer = graph.GetSplicer(strId);
            if (splicer == null)
            {
                XmlHelper.AddErrorDescription(xmlResult, 2,
                    "Splicer with specified identifier does not exist.");
                return false;
            }

            return splicer.ProcessRequest(xmlObj, xmlDocReq, xmlDocRes, xmlResult);
        }

        /// <summary>
        /// Shared by the device, title engine, encoder and splicer handlers. It needs both the Id
        /// and Graph attributes. id is set before the graph lookup, so when the graph name is
        /// unknown, id is filled but graph is null and the result is false.
        /// </summary>
        private bool GetElement(XmlNode xmlObj, XmlDocument xmlDocReq, XmlDocument xmlDocRes,
            XmlNode xmlResult, out Graph graph, out string id)
        {
            graph = null;
            id = null;
            XmlAttribute idAttr = XmlHelper.GetAttributeByName(xmlObj, "Id");
            XmlAttribute graphAttr = XmlHelper.GetAttributeByName(xmlObj, "Graph");
            if (idAttr == null || graphAttr == null)
            {
                XmlHelper.AddErrorDescription(xmlResult, 2,
                    "Graph identifier or component identifier were not found.");
                return false;
            }
            id = idAttr.Value;
            graph = _graphManager.GetGraphByName(graphAttr.Value);
            if (graph == null)
            {
                XmlHelper.AddErrorDescription(xmlResult, 2,
                    "Graph with specified identifier does not exist.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Linear search with ordinal string equality that returns the first match. Callers hold
        /// the _sessions lock around it.
        /// </summary>
        private Session GetSessionById(string id)
        {
            foreach (Session session in _sessions)
            {
                if (session.Id == id)
                    return session;
            }
            return null;
        }

        #endregion


    }
}
