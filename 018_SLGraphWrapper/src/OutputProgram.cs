/*
 * Holds one output program's number, PIDs, name and input-to-output PID map, read from a link
 * element under its source. SetConfiguration requests reread the same attributes from the Request
 * element. SaveConfiguration writes the link element back under its parent. LoadComponents opens
 * the program on the owning device's engine object, so it needs a running graph whose device was
 * matched. Each entry point takes _configurationLock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using SLStreamCapture;

namespace SLGraphWrapper
{
    /// <summary>
    /// A program sent to an output device, fed by an input program, encoder, title engine or
    /// splicer. In the graph XML it is the link element
    /// &lt;OutputDevice Id="device" OutputProgram="id" Number PID PIDPCR Name&gt;&lt;Stream Id="input PID" PID="output PID"/&gt;
    /// under its source; an AddOutputProgram request carries the same attributes (OutputDevice
    /// naming the device).
    /// </summary>
    internal class OutputProgram
    {
        private readonly OutputDevice _outputDevice;
        private readonly string _id;
        private uint _index;
        private uint _pid;
        private uint _pidPCR;
        /// <summary>
        /// Records whether PIDPCR parsed, so SaveConfiguration writes the attribute back only when
        /// one was given.
        /// </summary>
        private bool _hasPidPCR;
        private string _name;
        /// <summary>
        /// Each entry is a pair {input PID, output PID}; for example, &lt;Stream Id="256"
        /// PID="4096"/&gt; becomes {256, 4096}.
        /// </summary>
        private readonly List<uint[]> _streams = new List<uint[]>();
        private readonly object _configurationLock = new object();

        public OutputProgram(OutputDevice outputDevice, XmlNode xmlOutputProgram)
        {
            _outputDevice = outputDevice;
            XmlAttribute attId = XmlHelper.GetAttributeByName(xmlOutputProgram, "OutputProgram");
            // Without an OutputProgram attribute a new GUID is used, and SaveConfiguration then
            // writes that value.
            _id = attId != null ? attId.Value : Guid.NewGuid().ToString();
            LoadConfiguration(xmlOutputProgram);
        }

        public string Id
        {
            get { return _id; }
        }

        public uint Index
        {
            get { return _index; }
        }

        public OutputDevice OutputDevice
        {
            get { return _outputDevice; }
        }

        private void LoadConfiguration(XmlNode xmlNode)
        {
            XmlHelper.GetUintAttribute(xmlNode, "Number", out _index);
            XmlHelper.GetUintAttribute(xmlNode, "PID", out _pid);
            _hasPidPCR = XmlHelper.GetUintAttribute(xmlNode, "PIDPCR", out _pidPCR);
            XmlAttribute attName = XmlHelper.GetAttributeByName(xmlNode, "Name");
            // A missing Name leaves the earlier name in place, so a SetConfiguration request
            // without Name keeps it.
            if (attName != null)
                _name = attName.Value;

            // The stream map is rebuilt from scratch, so a SetConfiguration request with no Stream
            // children empties it.
            _streams.Clear();
            foreach (XmlNode xmlStream in xmlNode.ChildNodes)
            {
                uint inputPid, outputPid;
                // Only child elements named Stream, in any letter case, with both Id and PID
                // parsed as unsigned numbers are kept; others are skipped.
                if (xmlStream.NodeType == XmlNodeType.Element && string.Compare(xmlStream.Name, "Stream", true) == 0 &&
                    XmlHelper.GetUintAttribute(xmlStream, "Id", out inputPid) && XmlHelper.GetUintAttribute(xmlStream, "PID", out outputPid))
                {
                    _streams.Add(new uint[] { inputPid, outputPid });
                }
            }
        }

        /// <summary>
        /// Drops the stream mapping when the input program's streams change.
        /// </summary>
        public void ClearStreams()
        {
            lock (_configurationLock)
                _streams.Clear();
        }

        public bool ProcessRequest(XmlNode xmlObj, XmlDocument xmlDocReq, XmlDocument xmlDocRes, XmlNode xmlResult)
        {
            lock (_configurationLock)
            {
                XmlNode xmlRequest = XmlHelper.GetFirtsElementByName("Request", xmlDocReq.ChildNodes);
                if (xmlRequest == null)
                    return false;
                XmlAttribute attRequest = XmlHelper.GetAttributeByName(xmlRequest, "Request");
                if (attRequest == null)
                    return false;
                if (attRequest.Value == "SetConfiguration")
                {
                    // The Request element itself carries the link's attributes and Stream
                    // children.
                    LoadConfiguration(xmlRequest);
                    return true;
                }
                return false;
            }
        }

        public bool SaveConfiguration(XmlDocument xmlDoc, XmlNode xmlParent)
        {
            lock (_configurationLock)
            {
                XmlNode xmlLink = xmlParent.AppendChild(xmlDoc.CreateElement("OutputDevice"));
                XmlHelper.AppendAttribute(xmlLink, "Id", _outputDevice.Id);
                XmlHelper.AppendAttribute(xmlLink, "OutputProgram", _id);
                XmlHelper.AppendAttribute(xmlLink, "Number", _index.ToString(CultureInfo.InvariantCulture));
                XmlHelper.AppendAttribute(xmlLink, "PID", _pid.ToString(CultureInfo.InvariantCulture));
                if (_hasPidPCR)
                    XmlHelper.AppendAttribute(xmlLink, "PIDPCR", _pidPCR.ToString(CultureInfo.InvariantCulture));
                if (_name != null)
                    XmlHelper.AppendAttribute(xmlLink, "Name", _name);
                foreach (uint[] stream in _streams)
                {
                    XmlNode xmlStream = xmlLink.AppendChild(xmlDoc.CreateElement("Stream"));
                    XmlHelper.AppendAttribute(xmlStream, "Id", stream[0].ToString(CultureInfo.InvariantCulture));
                    XmlHelper.AppendAttribute(xmlStream, "PID", stream[1].ToString(CultureInfo.InvariantCulture));
                }
                return true;
            }
        }

        /// <summary>
        /// Opens this program on the running graph's output device, fed by slParent (the engine's
        /// program, encoder, title engine or splicer); slGraph is the graph as ISLGraph or ISLGraph2.
        /// </summary>
        public void LoadComponents(object slGraph, object slParent)
        {
            // The owning device's engine object is passed, so the device must have matched a
            // device in a running graph.
            SLGraphInstanceLib.SLOutputProgram slOutputProgram = (slGraph as SLGraphInstanceLib.ISLGraph).AddOutputProgram(
                _outputDevice.SLDevice, slParent, _index, _pid, _pidPCR, _name);
            try
            {
                // Each pair is added as input PID then output PID, so {256, 4096} becomes
                // AddStream(256, 4096).
                foreach (uint[] stream in _streams)
                    slOutputProgram.AddStream(stream[0], stream[1]);
            }
            finally
            {
                // The program object is released even when AddStream throws; it was already added
                // to the graph and is not kept here.
                Marshal.ReleaseComObject(slOutputProgram);
            }
        }
    }
}
