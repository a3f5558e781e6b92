using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using RemultiplexerSimple;
using RemultiplexerSimpleNS;
using SLGraphClient;
using SLGraphClient.Tests;
using SLStreamCapture;
using Xunit;

namespace RemultiplexerSimple.Tests
{
    /// <summary>
    /// The remultiplexer's DeviceManager and graph templates against the running graph chain (the
    /// windows and dialogs are WPF and don't run under Mono).
    /// </summary>
    [Collection("Graph chain")]
    public class RemultiplexerTests
    {
        readonly GraphChainFixture _chain;

        public RemultiplexerTests(GraphChainFixture chain)
        {
            _chain = chain;
        }

        static string UniqueName(string prefix)
        {
            return "SLMultiplexer" + prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        // the device type the window accepts under that name, with DeviceManager's type and subtype
        static SLGDeviceType FindType(IEnumerator types, string displayName, string type, string subtype)
        {
            while (types.MoveNext())
            {
                SLGDeviceType deviceType = (SLGDeviceType)types.Current;
                if (deviceType.DisplayName == displayName && deviceType.DeviceType == type && deviceType.DeviceSubtype == subtype)
                    return deviceType;
            }
            throw new InvalidOperationException(displayName + " is not offered.");
        }

        static void AssertStreams(InputProgram program)
        {
            Assert.Equal(1u, program.Pid);
            Assert.Equal(2, program.Streams.Count);
            Assert.Equal(256u, program.Streams[0].Pid);
            Assert.Equal("Video", program.Streams[0].MajorType);
            Assert.Equal(257u, program.Streams[1].Pid);
            Assert.Equal("Audio", program.Streams[1].MajorType);
        }

        /// <summary>
        /// The remultiplexer's job through DeviceManager, as MainWindow drives it: load the saved
        /// mux and demux, connect and pick the server, make the working graph, load it, Begin
        /// configure (the program is parsed and sent straight to the multiplexer), End configure,
        /// Start and Stop. Only the mux-type and device dialogs (WPF) are done by the test: it
        /// saves their choice and adds the two devices with their default settings.
        /// </summary>
        [Fact]
        public void RemultiplexerJob_RunsThroughDeviceManager()
        {
            // instance 7, as "RemultiplexerSimple.exe 7" starts it; what its mux-type dialog saved
            App.s_remuxerInd = 7;
            string settingsKey = @"Software\BelnoTia\RemultiplexerSimple\DeviceManager7";
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(settingsKey))
            {
                key.SetValue("MuxType", "NET");
                key.SetValue("DemuxType", "NET");
                key.SetValue("MuxName", DeviceManager._cOutputNETMuxDeviceName);
                key.SetValue("DemuxName", DeviceManager._cInputNETDemuxDeviceName);
            }
            // made on a thread with a dispatcher, as on the program's UI thread
            Assert.NotNull(System.Windows.Threading.Dispatcher.CurrentDispatcher);
            DeviceManager manager = new DeviceManager();
            SLGServer server = _chain.Server;
            try
            {
                manager.Load();
                Assert.Equal(DeviceManager.eMuxDemuxType.NET, manager.MuxType);
                manager.Connect();
                manager.FillServersList();
                Assert.Contains("localhost", manager.ServerNames);
                manager.WorkingServerName = "localhost";

                manager.CreateWorkingGraph();
                Assert.Equal("SLMultiplexer7_Graph", manager.WorkingGraphName);
                SLGGraph graph;
                server.UpdateGraphs();
                Assert.Equal(HR.S_OK, server.GetGraphByName(manager.WorkingGraphName, out graph));
                Assert.Equal(HR.S_OK, server.UpdateInputDevices());
                Assert.Equal(HR.S_OK, server.UpdateOutputDevices());
                IEnumerator types;
                server.GetInputDevicesEnumenator(out types);
                SLGDeviceType demuxType = FindType(types, manager.DemuxName, DeviceManager._cInputDemuxDeviceType, DeviceManager._cInputDemuxDeviceSubtype);
                server.GetOutputDevicesEnumenator(out types);
                SLGDeviceType muxType = FindType(types, manager.MuxName, DeviceManager._cOutputMuxDeviceType, DeviceManager._cOutputMuxDeviceSubtype);
                Assert.Equal(HR.S_OK, graph.BeginConfigure());
                string config;
                SLGInputDevice demux;
                SLGOutputDevice mux;
                demuxType.GetConfiguration(out config);
                Assert.Equal(HR.S_OK, graph.AddInputDevice(demuxType, demuxType.DisplayName, config, out demux));
                muxType.GetConfiguration(out config);
                Assert.Equal(HR.S_OK, graph.AddOutputDevice(muxType, muxType.DisplayName, config, out mux));
                Assert.Equal(HR.S_OK, graph.EndConfigure(true));

                // Connect: the graph is valid, its task made, its (still empty) routes read
                Assert.True(manager.LoadGraph());
                Assert.Empty(manager.Programs);

                // Begin configure: the program is parsed and sent straight to the multiplexer
                manager.StopWorkingTask();
                manager.BeginConfigure();
                Assert.True(manager.IsEditMode);
                manager.ParseProgram();
                manager.UpdatePrograms();
                InputProgram program = Assert.Single(manager.Programs);
                Assert.True(program.DirectConnect);
                AssertStreams(program);
                manager.EndConfigure(true);
                Assert.False(manager.IsEditMode);

                // saved on the server: read back as a direct route when the graph is loaded again
                Assert.True(manager.LoadGraph());
                program = Assert.Single(manager.Programs);
                Assert.True(program.DirectConnect);
                AssertStreams(program);

                // Start puts the working task in the schedule "always on", Stop takes it out
                manager.StartWorkingTask();
                manager.StartAllProcessingTasks();
                Assert.NotNull(GraphChainFixture.Scheduled(_chain.Scheduler, manager.WorkingGraphName));
                manager.StopWorkingTask();
                manager.StopAllProcessingTasks();
                Assert.Null(GraphChainFixture.Scheduled(_chain.Scheduler, manager.WorkingGraphName));

                // Deleting the processing graphs leaves another instance's alone
                SLGGraph other;
                Assert.Equal(HR.S_OK, server.CreateGraph("SLMultiplexer8_NR_5", out other));
                manager.DeleteAllProcessingGraphs();
                server.UpdateGraphs();
                Assert.Equal(HR.S_OK, server.GetGraphByName("SLMultiplexer8_NR_5", out other));
                server.DeleteGraph("SLMultiplexer8_NR_5");
            }
            finally
            {
                if (manager.WorkingGraphName != null)
                {
                    manager.DeleteWorkingTask();
                    manager.DeleteWorkingGraph();
                }
                manager.Disconnect();
                Registry.CurrentUser.DeleteSubKeyTree(settingsKey, false);
            }
            server.UpdateGraphs();
            SLGGraph deleted;
            server.GetGraphByName("SLMultiplexer7_Graph", out deleted);
            Assert.Null(deleted);
        }

        /// <summary>
        /// Each processing-graph template, edited as DeviceManager edits it (graph name, program
        /// number and streams), loads on the server and holds the devices, encoder and splicer that
        /// DeviceManager configures by name.
        /// </summary>
        [Fact]
        public void ProcessingGraphTemplates_LoadWithTheNamedDevices()
        {
            AssertTemplate("NRGraphTemplate.xml", "Input: IP", "NR", false, false);
            AssertTemplate("VPGraphTemplate.xml", DeviceManager._cInputVideoprocessorName, "Output: IP", true, false);
            AssertTemplate("SplicerGraphTemplate.xml", "Input: IP", "Output: IP", false, true);
        }

        void AssertTemplate(string file, string inputName, string outputName, bool encoder, bool splicer)
        {
            SLGGraphTemplate template = new SLGGraphTemplate();
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            Assert.Equal(HR.S_OK, template.Load(Path.Combine(folder, file)));
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(template.Configuration);
            string name = UniqueName("0_T_");
            XmlHelper.AppendAttribute(xmlDoc, XmlHelper.GetFirtsElementByName(xmlDoc.ChildNodes, "Graph"), "Name", name);
            XmlNode program = xmlDoc.SelectSingleNode("Graph/InputDevice/Program");
            XmlHelper.AppendAttribute(xmlDoc, program, "Number", "5");
            if (program.SelectSingleNode("Stream") == null)
            {
                XmlNode stream = program.AppendChild(xmlDoc.CreateElement("Stream"));
                XmlHelper.AppendAttribute(xmlDoc, stream, "PID", "256");
                XmlHelper.AppendAttribute(xmlDoc, stream, "Type", "Video");
                XmlHelper.AppendAttribute(xmlDoc, stream, "Use", "1");
            }

            SLGServer server = _chain.Server;
            SLGGraph graph;
            Assert.Equal(HR.S_OK, server.LoadGraph(XmlHelper.WriteToString(xmlDoc), out graph));
            try
            {
                Assert.Equal(HR.S_OK, graph.Update());
                Assert.Equal(HR.S_OK, graph.BeginConfigure());
                SLGInputDevice input = null;
                IEnumerator<SLGInputDevice> inputs = graph.GetInputDevicesEnumerator();
                while (inputs.MoveNext())
                    if (inputs.Current.Name == inputName)
                        input = inputs.Current;
                Assert.NotNull(input);
                Assert.NotNull(input.DeviceType);
                SLGOutputDevice output = null;
                IEnumerator<SLGOutputDevice> outputs = graph.GetOutputDevicesEnumerator();
                while (outputs.MoveNext())
                    if (outputs.Current.Name == outputName)
                        output = outputs.Current;
                Assert.NotNull(output);
                Assert.NotNull(output.DeviceType);

                IEnumerator<SLGInputProgram> programs = input.GetInputProgramsEnumerator();
                Assert.True(programs.MoveNext());
                Assert.Equal(5u, programs.Current.Index);
                IEnumerator<SLGEncoder> encoders = programs.Current.GetEncodersEnumerator();
                Assert.Equal(encoder, encoders.MoveNext());
                if (encoder)
                    Assert.True(encoders.Current.GetOutputProgramsEnumerator().MoveNext());
                IEnumerator<SLGSplicer> splicers = programs.Current.GetSplicersEnumerator();
                Assert.Equal(splicer, splicers.MoveNext());
                if (splicer)
                    Assert.True(splicers.Current.GetOutputProgramsEnumerator().MoveNext());
                Assert.Equal(HR.S_OK, graph.EndConfigure(false));
            }
            finally
            {
                server.DeleteGraph(name);
            }
        }
    }
}
