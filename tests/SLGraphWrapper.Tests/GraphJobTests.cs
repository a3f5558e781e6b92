/*
 * Contains shared jobs and two test classes that exercise the wrapper's request interface through
 * WrapperClient. GraphJobs builds object and graph XML, finds devices in the DeviceManager lists,
 * and runs ConfigureAndRun, a full pass from configuration graph to running graph and back to
 * nothing. InProcessTests builds a new wrapper inside the test process for each test and polls
 * until its graph manager answers. EndpointTests shares one WrapperProcess fixture across the
 * class and reaches it over net.tcp through Connect. Call is used where a request must succeed and
 * TryCall where a refusal is expected.
 */
using System;
using System.Threading;
using System.Xml;
using Xunit;
using static SLGraphWrapper.Tests.WrapperClient;

namespace SLGraphWrapper.Tests
{
    /// <summary>
    /// The wrapper's jobs, run on the engine stand-in.
    /// </summary>
    public static class GraphJobs
    {
        /// <summary>
        /// Object element for manager-level requests: creating, loading, listing and deleting
        /// graphs.
        /// </summary>
        internal const string GraphManager = "<GraphManager/>";

        /// <summary>
        /// Addresses a graph by the Id the wrapper assigned, unlike device and program objects,
        /// which name the graph.
        /// </summary>
        internal static string GraphObj(string id) { return "<Graph Id=\"" + id + "\"/>"; }

        /// <summary>
        /// request is a list request name such as ListInputDevices; returns the first listed child
        /// whose DisplayName matches, or null if none does.
        /// </summary>
        internal static XmlElement ListedDevice(WrapperClient client, string request, string displayName)
        {
            XmlElement devices = client.Call("<DeviceManager/>", Request(request));
            return (XmlElement)devices.SelectSingleNode("*[@DisplayName='" + displayName + "']");
        }

        /// <summary>
        /// A plain capture graph as a configuration would save it: a raw-TS input with one
        /// program of two streams, sent to a file writer; extra goes inside the program.
        /// </summary>
        internal static string PlainGraph(string name, string extra = "")
        {
            // Both the program's output link and the top-level file writer carry Id "out", which
            // is how the link points at that output device; extra lands after the link, still
            // inside the program.
            return "<Graph Name=\"" + name + "\">" +
                "<InputDevice Id=\"in\" DisplayName=\"Input\" FilterName=\"SLNetSourceRawTS\" TypeDevice=\"7\" SubtypeDevice=\"7\">" +
                "<Settings Id=\"Network\" Name=\"Network\"><Param ParamID=\"{1}\" Name=\"Programs\" Value=\"1=256/Video2 257/Audio1\"/></Settings>" +
                "<Program Id=\"p\" Number=\"1\"><Stream PID=\"256\" Type=\"Video\" Use=\"1\"/><Stream PID=\"257\" Type=\"Audio\" Use=\"1\"/>" +
                "<OutputDevice Id=\"out\" OutputProgram=\"op\" Number=\"1\" PID=\"4096\" Name=\"Out\"><Stream Id=\"256\" PID=\"256\"/></OutputDevice>" +
                extra + "</Program></InputDevice>" +
                "<OutputDevice Id=\"out\" DisplayName=\"Output\" FilterName=\"SLFileWriter\" TypeDevice=\"6\"/>" +
                "</Graph>";
        }

        /// <summary>
        /// Configure a graph through the wrapper, then run it: create a configuration graph, add an
        /// input and an output device, parse and list programs, add an input program and an output
        /// program, end the transaction; load the configuration as a running graph, get its state,
        /// stop and delete it.
        /// </summary>
        internal static void ConfigureAndRun(WrapperClient client, string name)
        {
            // A graph created with only a Name starts empty and in Configuration state.
            XmlElement created = client.Call(GraphManager, Request("CreateGraph", "", "<Graph Name=\"" + name + "\"/>"));
            string graph = GraphObj(created["Graph"].GetAttribute("Id"));
            Assert.Equal("Configuration", created["Graph"].GetAttribute("State"));
            // All device and program changes below happen inside this transaction and are
            // committed by EndTransaction.
            client.Call(graph, Request("BeginTransaction"));

            // Listed devices are renamed before being added, and the Ids the wrapper returns are
            // used for every later reference.
            XmlElement input = ListedDevice(client, "ListInputDevices", "SL UDP/RTP (Raw TS)");
            input.SetAttribute("DisplayName", "Input");
            string inputId = client.Call(graph, Request("AddInputDevice", "", input.OuterXml))["InputDevice"].GetAttribute("Id");
            XmlElement output = ListedDevice(client, "ListOutputDevices", "SL File Writer");
            output.SetAttribute("DisplayName", "Output");
            string outputId = client.Call(graph, Request("AddOutputDevice", "", output.OuterXml))["OutputDevice"].GetAttribute("Id");

            // ParseProgram must report program 1 on the added input with PID 256 as video and 257
            // as audio, and ListProgram must return exactly the same XML afterwards.
            XmlElement programs = client.Call(graph, Request("ParseProgram"));
            XmlElement program = (XmlElement)programs.SelectSingleNode("Program[@Number='1']");
            Assert.Equal(inputId, program.GetAttribute("InputDevice"));
            Assert.Equal("Video", ((XmlElement)program.SelectSingleNode("Stream[@PID='256']")).GetAttribute("Type"));
            Assert.Equal("Audio", ((XmlElement)program.SelectSingleNode("Stream[@PID='257']")).GetAttribute("Type"));
            Assert.Equal(programs.OuterXml, client.Call(graph, Request("ListProgram")).OuterXml);

            // Device and program objects are addressed by graph Name plus the returned Ids; the
            // program Id is chained into programObj.
            string inputObj = "<InputDevice Graph=\"" + name + "\" Id=\"" + inputId + "\"/>";
            string programId = client.Call(inputObj, Request("AddProgram", "Number=\"1\" Name=\"News\"",
                "<Stream PID=\"256\" Type=\"Video\" Use=\"1\"/><Stream PID=\"257\" Type=\"Audio\" Use=\"1\"/>"))["Program"].GetAttribute("Id");
            string programObj = "<Program Graph=\"" + name + "\" InputDevice=\"" + inputId + "\" Id=\"" + programId + "\"/>";
            client.Call(programObj, Request("AddOutputProgram", "OutputDevice=\"" + outputId + "\" Number=\"1\" PID=\"4096\" Name=\"Out\"",
                "<Stream Id=\"256\" PID=\"256\"/><Stream Id=\"257\" PID=\"257\"/>"));
            client.Call(graph, Request("EndTransaction"));

            // The saved configuration must link the input program to the output device with both
            // streams.
            XmlElement configuration = client.Call(graph, Request("GetConfiguration"))["Graph"];
            XmlElement link = (XmlElement)configuration.SelectSingleNode("InputDevice/Program/OutputDevice");
            Assert.Equal(outputId, link.GetAttribute("Id"));
            Assert.Equal(2, link.SelectNodes("Stream").Count);
            // The configuration graph is deleted first, and its saved XML is then loaded as a new
            // graph with a new Id that starts out Running.
            client.Call(GraphManager, Request("DeleteGraph", "", graph));

            XmlElement loaded = client.Call(GraphManager, Request("LoadGraph", "", configuration.OuterXml));
            string running = GraphObj(loaded["Graph"].GetAttribute("Id"));
            Assert.Equal("Running", client.Call(running, Request("GetState")).GetAttribute("State"));
            client.Call(running, Request("Stop"));
            Assert.Equal("Stopped", client.Call(running, Request("GetState")).GetAttribute("State"));
            client.Call(GraphManager, Request("DeleteGraph", "", running));
            // After both deletions no graph with this name is left in ListGraphs.
            Assert.Null(client.Call(GraphManager, Request("ListGraphs")).SelectSingleNode("Graph[@Name='" + name + "']"));
        }
    }

    public class InProcessTests
    {
        /// <summary>
        /// A fresh wrapper per test, since xUnit creates a new class instance for each test.
        /// </summary>
        private readonly WrapperClient _client = new WrapperClient(new SLGraphWrapper(new WrapperService()));

        public InProcessTests()
        {
            // The wrapper creates its graph manager on its own thread after the constructor returns.
            XmlElement result;
            // At most 100 tries 100 ms apart, about 10 seconds; the loop does not fail by itself.
            for (int i = 0; i < 100 && !_client.TryCall(GraphJobs.GraphManager, Request("ListGraphs"), out result); i++)
                Thread.Sleep(100);
        }

        /// <summary>
        /// The licence manager holds no licences, so a graph with an encoder, a title engine or a
        /// splicer fails to load with error 4 and leaves no engine graph behind; the same graph
        /// without the component runs.
        /// </summary>
        [Theory]
        [InlineData("<Encoder Id=\"e\"><Video Type=\"MPEG2\" Preset=\"MPEG2_SD\"/><Audio Type=\"MPEG1\"/></Encoder>")]
        [InlineData("<TitleEngine Id=\"t\" Type=\"HD\"/>")]
        [InlineData("<Splicer Id=\"s\"/>")]
        public void UnlicensedComponentIsRefused(string component)
        {
            // A unique name keeps graphs from other tests or runs from matching.
            string name = "licensed-" + Guid.NewGuid();
            XmlElement result;
            // TryCall is used because a refusal is expected; result then holds the error XML,
            // which is parsed for its code.
            Assert.False(_client.TryCall(GraphJobs.GraphManager, Request("LoadGraph", "", GraphJobs.PlainGraph(name, component)), out result));
            int code;
            string description;
            Assert.True(SLStreamCapture.XmlHelper.GetErrorDescription(result.OuterXml, out code, out description));
            Assert.Equal(4, code);

            // The same name without the component must load and run; the graph is deleted
            // afterwards so it does not outlive the test.
            XmlElement loaded = _client.Call(GraphJobs.GraphManager, Request("LoadGraph", "", GraphJobs.PlainGraph(name)));
            Assert.Equal("Running", loaded["Graph"].GetAttribute("State"));
            _client.Call(GraphJobs.GraphManager, Request("DeleteGraph", "", GraphJobs.GraphObj(loaded["Graph"].GetAttribute("Id"))));
        }

        [Fact]
        public void ListLicencesIsEmpty()
        {
            // An empty Result element, with no child nodes, means no licences are held.
            Assert.False(_client.Call("<LicenceManager/>", Request("ListLicences")).HasChildNodes);
        }

        /// <summary>
        /// A saved configuration loaded again is unchanged; a change inside a transaction shows in
        /// CheckChanges, and cancelling the transaction restores the configuration.
        /// </summary>
        [Fact]
        public void CheckChangesAndCancelTransaction()
        {
            string name = "changes-" + Guid.NewGuid();
            // Creating from PlainGraph, saving and deleting it yields configuration XML in the
            // wrapper's own saved form for the second CreateGraph.
            XmlElement created = _client.Call(GraphJobs.GraphManager, Request("CreateGraph", "", GraphJobs.PlainGraph(name)));
            string graph = GraphJobs.GraphObj(created["Graph"].GetAttribute("Id"));
            string saved = _client.Call(graph, Request("GetConfiguration"))["Graph"].OuterXml;
            _client.Call(GraphJobs.GraphManager, Request("DeleteGraph", "", graph));

            graph = GraphJobs.GraphObj(_client.Call(GraphJobs.GraphManager, Request("CreateGraph", "", saved))["Graph"].GetAttribute("Id"));
            Assert.Equal("False", _client.Call(graph, Request("CheckChanges")).GetAttribute("Changed"));

            _client.Call(graph, Request("BeginTransaction"));
            XmlElement output = GraphJobs.ListedDevice(_client, "ListOutputDevices", "SL RTP/UDP");
            _client.Call(graph, Request("AddOutputDevice", "", output.OuterXml));
            Assert.Equal("True", _client.Call(graph, Request("CheckChanges")).GetAttribute("Changed"));
            // Two outputs: PlainGraph's file writer plus the RTP/UDP device just added.
            Assert.Equal(2, _client.Call(graph, Request("ListOutputDevices")).ChildNodes.Count);

            _client.Call(graph, Request("CancelTransaction"));
            // After cancelling, the count is back to the single file writer.
            Assert.Equal(1, _client.Call(graph, Request("ListOutputDevices")).ChildNodes.Count);
            Assert.Equal("False", _client.Call(graph, Request("CheckChanges")).GetAttribute("Changed"));
            _client.Call(GraphJobs.GraphManager, Request("DeleteGraph", "", graph));
        }
    }

    /// <summary>
    /// xUnit creates one WrapperProcess for the whole class and disposes it after the last test.
    /// </summary>
    public class EndpointTests : IClassFixture<WrapperProcess>
    {
        private readonly WrapperProcess _wrapper;

        public EndpointTests(WrapperProcess wrapper)
        {
            _wrapper = wrapper;
        }

        [Fact]
        public void ConfiguresAndRunsACaptureGraph()
        {
            // Each run gets its own channel, session and unique graph name on the shared wrapper
            // process.
            GraphJobs.ConfigureAndRun(new WrapperClient(_wrapper.Connect()), "capture-" + Guid.NewGuid());
        }

        /// <summary>
        /// When a session expires, the graphs it was configuring go; its running graphs stay, and
        /// another session sees and deletes them with ListOthersGraphs and DeleteOtherGraph. A
        /// session opened again with a live session's id (a restarted scheduler) takes none of the
        /// live session's graphs when it expires.
        /// </summary>
        [Fact]
        public void SessionExpiryDropsItsConfigurationGraphs()
        {
            // shortLived opens its session with a 2-second timeout; other's constructor opens with
            // 60 seconds, and the explicit OpenSession then reopens that same id with 1 second.
            WrapperClient shortLived = new WrapperClient(_wrapper.Connect(), 2);
            ISLGraphWrapper otherChannel = _wrapper.Connect();
            WrapperClient other = new WrapperClient(otherChannel);
            Assert.True(otherChannel.OpenSession(other.SessionId, 1));
            string configured = "configured-" + Guid.NewGuid();
            string running = "running-" + Guid.NewGuid();
            string kept = "kept-" + Guid.NewGuid();
            // configured is a configuration graph of the short-lived session and kept one of the
            // reopened session; running is loaded and so starts Running.
            shortLived.Call(GraphJobs.GraphManager, Request("CreateGraph", "", "<Graph Name=\"" + configured + "\"/>"));
            other.Call(GraphJobs.GraphManager, Request("CreateGraph", "", "<Graph Name=\"" + kept + "\"/>"));
            shortLived.Call(GraphJobs.GraphManager, Request("LoadGraph", "", GraphJobs.PlainGraph(running)));
            // Before expiry, other sees the short-lived session's configuration graph in
            // ListOthersGraphs.
            Assert.NotNull(other.Call(GraphJobs.GraphManager, Request("ListOthersGraphs")).SelectSingleNode("Graph[@Name='" + configured + "']"));

            XmlElement others = null;
            // Polls up to 100 times at 100 ms, about 10 seconds, until the expired session's
            // configuration graph disappears; each poll is also a request made through other's
            // session.
            for (int i = 0; i < 100; i++)
            {
                Thread.Sleep(100);
                others = other.Call(GraphJobs.GraphManager, Request("ListOthersGraphs"));
                if (others.SelectSingleNode("Graph[@Name='" + configured + "']") == null)
                    break;
            }
            Assert.Null(others.SelectSingleNode("Graph[@Name='" + configured + "']"));
            XmlElement left = (XmlElement)others.SelectSingleNode("Graph[@Name='" + running + "']");
            Assert.Equal("Running", left.GetAttribute("State"));
            // The reopened session's own configuration graph is still listed even though that id
            // was opened with a 1-second timeout.
            Assert.NotNull(other.Call(GraphJobs.GraphManager, Request("ListGraphs")).SelectSingleNode("Graph[@Name='" + kept + "']"));

            // The leftover running graph is deleted by its Id from another session.
            other.Call(GraphJobs.GraphManager, Request("DeleteOtherGraph", "", GraphJobs.GraphObj(left.GetAttribute("Id"))));
            Assert.Null(other.Call(GraphJobs.GraphManager, Request("ListOthersGraphs")).SelectSingleNode("Graph[@Name='" + running + "']"));
        }
    }
}
