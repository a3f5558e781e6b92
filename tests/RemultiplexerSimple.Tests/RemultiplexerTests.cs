using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using RemultiplexerSimpleNS;
using SLGraphClient;
using SLGraphClient.Tests;
using SLStreamCapture;
using Xunit;

namespace RemultiplexerSimple.Tests
{
    /// <summary>
    /// The remultiplexer's WPF-free classes and graph templates against the running graph chain
    /// (the window and DeviceManager are WPF and don't load under Mono).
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
        /// The working graph as DeviceManager builds it over SchedulerDesc's connection: the network
        /// demultiplexer and multiplexer, programs parsed, each sent straight to the multiplexer
        /// (ConnectDirect); the window's program model is built from the parsed program and from the
        /// demultiplexer's input program alike.
        /// </summary>
        [Fact]
        public void WorkingGraph_IsBuiltOverTheSchedulerConnection()
        {
            SchedulerDesc desc = new SchedulerDesc(true);
            desc.Connect();
            string name = UniqueName("0_");
            SLGServer server = null;
            try
            {
                Assert.True(desc.Scheduler.IsConnected);
                Assert.Equal(HR.S_OK, desc.Scheduler.GetServer("localhost", out server));
                Assert.Equal(HR.S_OK, server.UpdateInputDevices());
                Assert.Equal(HR.S_OK, server.UpdateOutputDevices());
                IEnumerator types;
                server.GetInputDevicesEnumenator(out types);
                SLGDeviceType demuxType = FindType(types, DeviceManager._cInputNETDemuxDeviceName,
                    DeviceManager._cInputDemuxDeviceType, DeviceManager._cInputDemuxDeviceSubtype);
                server.GetOutputDevicesEnumenator(out types);
                SLGDeviceType muxType = FindType(types, DeviceManager._cOutputNETMuxDeviceName,
                    DeviceManager._cOutputMuxDeviceType, DeviceManager._cOutputMuxDeviceSubtype);

                SLGGraph graph;
                Assert.Equal(HR.S_OK, server.CreateGraph(name, out graph));
                Assert.Equal(HR.S_OK, graph.BeginConfigure());
                string config;
                SLGInputDevice demux;
                SLGOutputDevice mux;
                demuxType.GetConfiguration(out config);
                Assert.Equal(HR.S_OK, graph.AddInputDevice(demuxType, demuxType.DisplayName, config, out demux));
                muxType.GetConfiguration(out config);
                Assert.Equal(HR.S_OK, graph.AddOutputDevice(muxType, muxType.DisplayName, config, out mux));
                Assert.Equal(HR.S_OK, graph.ParseProgram());

                IEnumerator<SLGProgram> programs = graph.GetProgramsEnumerator();
                Assert.True(programs.MoveNext());
                SLGProgram program = programs.Current;
                Assert.Same(demux, program.InputDevice);
                InputProgram parsed = new InputProgram(program);
                AssertStreams(parsed);

                uint[] pids = { parsed.Streams[0].Pid, parsed.Streams[1].Pid };
                SLGInputProgram inputProgram;
                Assert.Equal(HR.S_OK, demux.AddInputProgram("Program" + program.Index, program.Index, pids, new[] { true, true }, out inputProgram));
                SLGOutputProgram outputProgram;
                Assert.Equal(HR.S_OK, inputProgram.AddOutputProgram(mux, program.Index, pids[0], "OutProgram" + program.Index, pids, pids, out outputProgram));
                Assert.Equal(HR.S_OK, graph.EndConfigure(true));

                Assert.Equal(HR.S_OK, graph.Update());
                IEnumerator<SLGInputDevice> devices = graph.GetInputDevicesEnumerator();
                Assert.True(devices.MoveNext());
                IEnumerator<SLGInputProgram> saved = devices.Current.GetInputProgramsEnumerator();
                Assert.True(saved.MoveNext());
                AssertStreams(new InputProgram(saved.Current));
            }
            finally
            {
                if (server != null)
                    server.DeleteGraph(name);
                desc.Disconnect();
            }
            Assert.False(desc.Scheduler.IsConnected);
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
