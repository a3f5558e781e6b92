/*
 * Keeps one splicer component of a Graph: its id, an XML configuration string, and the output
 * programs linked to it. It is built either new (a fresh Guid id and configuration from an
 * attribute) or from saved XML (the Id attribute and the Settings children); saved links are
 * restored afterwards by LoadLinks. Requests read or replace the configuration, read statistics
 * from the live COM graph, and add or remove output programs, which are recorded both here and in
 * the device's OutputPrograms. LoadComponents places the COM splicer in the live graph and records
 * its class ID for later statistics lookups. ProcessRequest and Save share a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SLGraphInstanceLib;
using SLGraphServiceLib;
using System.Runtime.InteropServices;
using SLStreamCapture;

namespace SLGraphWrapper
{
    class Splicer
    {
        /// <summary>
        /// Owning graph wrapper, used to find output devices and to get the graph name for
        /// statistics.
        /// </summary>
        private Graph _graph;
        /// <summary>
        /// XML fragment text. It is passed to the COM ISLConfig in LoadComponents and wrapped in a
        /// Root element when saved.
        /// </summary>
        private string _configuration;
        private string _id;
        /// <summary>
        /// Serializes ProcessRequest and Save against each other.
        /// </summary>
        private Object _configurationLock = new Object();
        /// <summary>
        /// Class ID of the COM splicer, recorded in LoadComponents and used by GetStatistics to
        /// find that splicer again.
        /// </summary>
        private Guid _componentId = Guid.Empty;
        /// <summary>
        /// Programs linked to this splicer; AddOutputProgram and LoadLinks also add each one to its
        /// device's OutputPrograms.
        /// </summary>
        private List<OutputProgram> _outputPrograms = new List<OutputProgram>();

        /// <summary>
        /// If a needed attribute is missing, reading .Value on null throws and the catch ignores
        /// it. The fields after that point stay unset, and AddSplicer is not called.
        /// </summary>
        public Splicer(Graph graph, XmlNode xmlSplicer, bool createNew)
        {
            try
            {
                _graph = graph;

                if (createNew)
                {
                    _id = Guid.NewGuid().ToString();
                    _configuration = XmlHelper.GetAttributeByName(xmlSplicer, "Configuration").Value;
                }
                else
                {
                    _configuration = XmlHelper.GetChildsXml(xmlSplicer, "Settings");
                    _id = XmlHelper.GetAttributeByName(xmlSplicer, "Id").Value;
                }
                graph.AddSplicer();
            }
            catch
            {
            }
        }

        public string Id
        {
            get { return _id; }
        }

        /// <summary>
        /// Walks the enumerator from Reset one item at a time until Next yields null. It returns
        /// the first splicer whose ISLPersist class ID equals componentId and releases the others.
        /// The returned object is not released here, so the caller must release it. A GetClassID
        /// failure skips that item.
        /// </summary>
        public static SLSplicer GetSplicer(ISLGraph2 slGraph, Guid componentId)
        {
            if (slGraph == null)
                return null;

            SLEnumSplicer slEnum = slGraph.GetEnumSplicer();
            uint fetched = 0;
            try
            {
                slEnum.Reset();
                SLSplicer splicer;
                while(true)
                {                    
                    slEnum.Next(1, out splicer, out fetched);
                    if (splicer == null)
                        break;

                    ISLPersist persist = splicer as ISLPersist;
                    try
                    {
                        if (persist != null && persist.GetClassID() == componentId)
                            return splicer;
                    }
                    catch
                    {
                    }
                    Marshal.ReleaseComObject(splicer);
                }
            }
            finally
            {
                Marshal.ReleaseComObject(slEnum);
            }
            return null;
        }

        /// <summary>
        /// The operation is named by the Request attribute of the first Request element in the
        /// request document. A missing element or attribute, or an unknown name, returns false with
        /// nothing appended.
        /// </summary>
        public bool ProcessRequest(XmlNode xmlObj, XmlDocument xmlDocReq, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            lock (_configurationLock)
            {
                XmlNode xmlRequest = XmlHelper.GetFirtsElementByName("Request", xmlDocReq.ChildNodes);
                if (xmlRequest == null)
                    return false;
                XmlAttribute requestAttr = XmlHelper.GetAttributeByName(xmlRequest, "Request");
                if (requestAttr == null)
                    return false;


                if (requestAttr.Value == "GetConfiguration")
                    return GetConfiguration(xmlResult);
                if (requestAttr.Value == "SetConfiguration")
                    return SetConfiguration(xmlRequest);
                if (requestAttr.Value == "GetStatistics")
                    return GetStatistics(xmlResult);
                if (requestAttr.Value == "AddOutputProgram")
                    return AddOutputProgram(xmlRequest, xmlDocRes, xmlResult);
                if (requestAttr.Value == "RemoveOutputProgram")
                    return RemoveOutputProgram(xmlRequest, xmlDocRes, xmlResult);
            }
            return false;
        }

        /// <summary>
        /// Returns the stored text as it is; it is not read back from the COM component.
        /// </summary>
        private bool GetConfiguration(XmlNode xmlResult)
        {
            XmlHelper.AppendAttribute(xmlResult, "Configuration", _configuration);
            return true;
        }

        /// <summary>
        /// A missing Configuration attribute leaves the value unchanged and still returns true. The
        /// new text reaches the COM splicer only at the next LoadComponents.
        /// </summary>
        private bool SetConfiguration(XmlNode xmlRequest)
        {
            XmlAttribute attrConfig = null;
            if ((attrConfig = XmlHelper.GetAttributeByName(xmlRequest, "Configuration")) != null)
            {
                _configuration = attrConfig.Value;
            }
            return true;
        }

        /// <summary>
        /// Each call creates a new graph manager COM object, finds the live graph by name and the
        /// splicer by _componentId, and asks the graph's ISLDeviceStatistics for that splicer. The
        /// finally block releases all three references, even on early returns.
        /// </summary>
        private bool GetStatistics(XmlNode xmlResult)
        {
            ISLGraphMgr pMgr = new SLGraphMgrClass();
            ISLGraph2 graph = null;
            SLSplicer splicer = null;
            try
            {
                graph = pMgr.GetGraphByName(_graph.GraphName) as ISLGraph2;
                if (graph == null)
                    return false;

                splicer = GetSplicer(graph, _componentId);
                if (splicer == null)
                    return false;

                string statistics = (graph as ISLDeviceStatistics).GetStatistics(splicer);
                XmlHelper.AppendAttribute(xmlResult, "Statistics", statistics);
                return true;
            }
            finally
            {
                if (splicer != null)
                {
                    Marshal.ReleaseComObject(splicer);
                }
                if (graph != null)
                {
                    Marshal.ReleaseComObject(graph);
                }
                Marshal.ReleaseComObject(pMgr);
            }
        }

        /// <summary>
        /// Builds the program from the request XML, records it on both the device and this splicer,
        /// and returns its new Id in the result.
        /// </summary>
        private bool AddOutputProgram(XmlNode xmlRequest, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            XmlAttribute attrId = XmlHelper.GetAttributeByName(xmlRequest, "OutputDevice");
            if (attrId == null)
                return false;

            OutputDevice outputDevice = _graph.GetOutputDevice(attrId.Value);
            if (outputDevice == null)
                return false;

            OutputProgram outputProgram = new OutputProgram(outputDevice, xmlRequest);
            outputDevice.OutputPrograms.Add(outputProgram);
            _outputPrograms.Add(outputProgram);

            XmlHelper.AppendAttribute(xmlResult, "Id", outputProgram.Id);
            //по-хорошему, хотелось бы чтобы фактическое добавление в граф происходило бы здесь,
            //но фактическое добавление в граф производится только при запуске граф графа,
            //по-этому просто складируем программы во временном контейнере (OutputPrograms),
            //а непосредственное добавление в graph при старте возложим на класс Splicer

            return true;
        }

        /// <summary>
        /// Number is an index passed to the device's GetOutputProgramByIndex. The program found is
        /// removed from both the device list and this splicer's list.
        /// </summary>
        private bool RemoveOutputProgram(XmlNode xmlRequest, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            XmlAttribute attrId = XmlHelper.GetAttributeByName(xmlRequest, "OutputDevice");
            if (attrId == null)
                return false;

            uint number = 0;
            if (!XmlHelper.GetUintAttribute(xmlRequest, "Number", out number))
                return false;

            OutputDevice outputDevice = _graph.GetOutputDevice(attrId.Value);
            if (outputDevice == null)
                return false;

            OutputProgram outputProgram = outputDevice.GetOutputProgramByIndex(number);
            if (outputProgram == null)
                return false;

            outputDevice.OutputPrograms.Remove(outputProgram);
            _outputPrograms.Remove(outputProgram);

            //по-хорошему, хотелось бы чтобы фактическое удаление произошло бы здесь,
            //но фактическое добавление в граф производится только при запуске граф графа,
            //по-этому просто складируем программы во временном контейнере (OutputPrograms),
            //а непосредственное добавление в graph при старте возложим на класс Splicer

            return true;
        }
        /// <summary>
        /// Enumerates the live list, so adding or removing programs during enumeration throws.
        /// </summary>
        public IEnumerator<OutputProgram> GetOutputProgramsEnumerator()
        {
            return _outputPrograms.GetEnumerator();
        }
        public bool ContainsOutputPrograms(OutputProgram outputProgram)
        {
            return _outputPrograms.Contains(outputProgram);
        }
        /// <summary>
        /// Matches OutputDevice children without regard to case and skips Ids of devices not in the
        /// graph. Each match builds a program from that child element and registers it on both
        /// sides.
        /// </summary>
        public void LoadLinks(XmlNode xmlSplicer)
        {
            foreach (XmlNode xmlChild in xmlSplicer)
            {
                if (xmlChild.NodeType == XmlNodeType.Element && string.Compare(xmlChild.Name, "OutputDevice", true) == 0)
                {
                    XmlAttribute attrDevId = XmlHelper.GetAttributeByName(xmlChild, "Id");
                    if (attrDevId != null)
                    {
                        OutputDevice outputDevice = _graph.GetOutputDevice(attrDevId.Value);
                        if (outputDevice != null)
                        {
                            OutputProgram outputProgram = new OutputProgram(outputDevice, xmlChild);
                            _outputPrograms.Add(outputProgram);
                            outputDevice.OutputPrograms.Add(outputProgram);
                        }
                    }
                }
            }
        }

        #region методы непосредственного добавления/удаления компонентов в/из графа

        /// <summary>
        /// Each call takes the next item from the caller's enumerator, so the order of calls
        /// follows the enumerator order. If slParent is not an ISLProgram2, the splicer is
        /// configured but not added, and no output programs are loaded.
        /// </summary>
        public void LoadComponents(ISLGraph2 slGraph, SLEnumSplicer slSplicerEnum, Object slParent)
        {
            //считываем первую доступную сплайсер-компоненту
            uint fetched = 0;
            SLSplicer splicer = null;
            try
            {

                slSplicerEnum.Next(1, out splicer, out fetched);
                _componentId = (splicer as ISLPersist).GetClassID();
                (splicer as ISLConfig).Set(_configuration);
                ISLProgram2 slProgram = slParent as ISLProgram2;

                if (slProgram == null)
                    return;

                slProgram.AddSplicer(splicer);

                foreach (OutputProgram outputProgram in _outputPrograms)
                {
                    outputProgram.LoadComponents(slGraph, splicer);
                }
            }
            finally
            {
                if (splicer != null)
                {
                    Marshal.ReleaseComObject(splicer);
                }
            }
        }

        #endregion

        /// <summary>
        /// Writes a Splicer element with the Id, the configuration children and then each linked
        /// program.
        /// </summary>
        public bool Save(XmlDocument xmlDoc, XmlNode xmlSplicers)
        {
            lock (_configurationLock)
            {
                XmlNode xmlSplicer = xmlSplicers.AppendChild(xmlDoc.CreateElement("Splicer"));

                XmlHelper.AppendAttribute(xmlSplicer, "Id", _id);
                if (_configuration != null)
                {
                    XmlDocument xmlConfigurationDoc = new XmlDocument();
                    // Wrapping in Root lets a fragment with several top-level elements load as one
                    // document; the children of Root are then copied under the Splicer element.
                    xmlConfigurationDoc.LoadXml("<Root>" + _configuration + "</Root>");
                    XmlNode xmlConfigSplicer = XmlHelper.GetFirtsElementByName("Root", xmlConfigurationDoc.ChildNodes);
                    XmlHelper.CopyNode(xmlDoc, xmlSplicer, xmlConfigurationDoc.DocumentElement);
                }

                foreach (OutputProgram outputProgram in _outputPrograms)
                {
                    outputProgram.SaveConfiguration(xmlDoc, xmlSplicer);
                }

                return true;
            }
        }

        /// <summary>
        /// удаляем все линки локально
        /// </summary>
        public void RemoveOutputProgramsLocal(OutputDevice outputDevice)
        {
            // Collected first and removed in a second pass, because List cannot change during
            // foreach. Only this splicer's list changes; the device's list is left as it is.
            List<OutputProgram> outputProgramsForRemove = new List<OutputProgram>();
            foreach(OutputProgram outputProgram in _outputPrograms)
            {
                if (outputProgram.OutputDevice == outputDevice)
                    outputProgramsForRemove.Add(outputProgram);
            }
            foreach (OutputProgram outputProgram in outputProgramsForRemove)
            {
                _outputPrograms.Remove(outputProgram);
            }
        }
        /// <summary>
        /// The reverse case: each program is removed from its device's OutputPrograms, while this
        /// splicer's own list is kept.
        /// </summary>
        public void RemoveOutputProgramsLocal()
        {
            foreach (OutputProgram outputProgram in _outputPrograms)
            {
                outputProgram.OutputDevice.OutputPrograms.Remove(outputProgram);
            }
        }
    }
}
