/*
 * Runs end-to-end tests of the in-process scheduler against a separately started wrapper process
 * on net.tcp port 8731. xUnit builds a new instance for each test, so each test gets its own
 * wrapper process. The constructor waits in two stages before a test runs: first until the port
 * accepts connections, then, after the scheduler is started, until a real ListOutputDevices
 * request succeeds. Tests drive the scheduler through the base class's Ok and Request helpers.
 * WrapperGraphs opens its own session to check the wrapper's side directly. Dispose tears down the
 * base before killing the wrapper.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Xml;
using SLGraphWrapper;
using Xunit;

namespace SLGraphScheduler.Tests
{
    /// <summary>
    /// The scheduler in-process against the graph wrapper started from the test's folder
    /// (mono SLGraphWrapper.exe -console), over the wrapper's net.tcp endpoint.
    /// </summary>
    public class WrapperTests : SchedulerTestBase
    {
        /// <summary>
        /// Server object element naming localhost; used as the obj argument for server-level
        /// requests such as listing devices or creating and loading graphs.
        /// </summary>
        const string Server = "<Server Server=\"localhost\"/>";
        Process _wrapper;

        /// <summary>
        /// Each test runs this constructor, so every test gets a wrapper process of its own, and
        /// Dispose ends it again.
        /// </summary>
        public WrapperTests()
        {
            // The relative SLGraphWrapper.exe resolves against WorkingDirectory, so the executable
            // must sit in the base class's Dir.
            ProcessStartInfo info = new ProcessStartInfo("mono", "SLGraphWrapper.exe -console");
            info.WorkingDirectory = Dir;
            // Redirection requires UseShellExecute false; the output and error pipes are drained
            // asynchronously below so a chatty wrapper cannot block on a full pipe.
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            _wrapper = Process.Start(info);
            _wrapper.BeginOutputReadLine();
            _wrapper.BeginErrorReadLine();
            // At most 100 tries 200 ms apart, about 20 seconds; if the port never opens the loop
            // just ends and the test fails later on its first request.
            for (int i = 0; i < 100 && !PortOpen(8731); i++)
                Thread.Sleep(200);
            Start();
            XmlElement result;
            // An open port does not yet mean the wrapper serves requests, so a harmless request is
            // retried (again about 20 seconds at most) and its result ignored.
            for (int i = 0; i < 100 && !Request(Server, "<Request Request=\"ListOutputDevices\"/>", out result); i++)
                Thread.Sleep(200);
        }

        public override void Dispose()
        {
            // The base is disposed before the wrapper goes; WaitForExit makes sure the process is
            // gone before the next test's constructor starts a new one on the same port.
            base.Dispose();
            if (!_wrapper.HasExited)
                _wrapper.Kill();
            _wrapper.WaitForExit();
        }

        /// <summary>
        /// Succeeds only if a TCP connection to the port can be made; the connection is closed at
        /// once, and only SocketException counts as closed.
        /// </summary>
        static bool PortOpen(int port)
        {
            try
            {
                using (TcpClient client = new TcpClient("127.0.0.1", port))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Names of the graphs the wrapper holds for sessions other than a new one (the scheduler's).
        /// </summary>
        static string WrapperGraphs()
        {
            // Uses a session of its own with a fresh GUID, so ListOthersGraphs also reports graphs
            // held by the scheduler's session. Each graph becomes "Name:State " (e.g.
            // "Capture:Running "), so tests match "Capture:Running" or check that "Capture:" is
            // absent in any state.
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            binding.MaxReceivedMessageSize = 1000000;
            ChannelFactory<ISLGraphWrapper> factory = new ChannelFactory<ISLGraphWrapper>(binding, new EndpointAddress("net.tcp://localhost:8731/SLGraphWrapper"));
            ISLGraphWrapper wrapper = factory.CreateChannel();
            string id = Guid.NewGuid().ToString(), result, names = "";
            // Session timeout of 30 seconds; the ProcessRequest status is not checked, only the
            // returned XML is parsed.
            wrapper.OpenSession(id, 30);
            wrapper.ProcessRequest(id, "<GraphManager/>", "<Request Request=\"ListOthersGraphs\"/>", out result);
            wrapper.CloseSession(id);
            factory.Close();
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(result);
            foreach (XmlNode graph in doc.SelectNodes("Result/Graph"))
                names += graph.Attributes["Name"].Value + ":" + graph.Attributes["State"].Value + " ";
            return names;
        }

        string GraphState(string graph)
        {
            // Addresses the graph by name on localhost and reads the State attribute of the result
            // element.
            return Ok("<Graph Server=\"localhost\" Graph=\"" + graph + "\"/>", "<Request Request=\"GetState\"/>").GetAttribute("State");
        }

        void WaitFor(Func<bool> condition)
        {
            // Polls at most 50 times at 200 ms, about 10 seconds, and never fails by itself; the
            // asserts after each call decide.
            for (int i = 0; i < 50 && !condition(); i++)
                Thread.Sleep(200);
        }

        [Fact]
        public void GraphIsConfiguredAndRunOnTheWrapper()
        {
            const string graph = "<Graph Server=\"localhost\" Graph=\"Capture\"/>";
            XmlElement result;
            Guid other;
            // A second scheduler session with a 600-second timeout, used for requests that must be
            // refused and later to show a closing session cancels configuration.
            Assert.True(_scheduler.OpenSession(out other, 600));
            // The first listed input device and the SLFileWriter output device are used as
            // templates for the devices added below.
            XmlNode input = Ok(Server, "<Request Request=\"ListInputDevices\"/>").SelectSingleNode("InputDevice");
            XmlNode output = Ok(Server, "<Request Request=\"ListOutputDevices\"/>").SelectSingleNode("OutputDevice[@FilterName='SLFileWriter']");
            Ok(Server, "<Request Request=\"CreateGraph\" Name=\"Capture\"/>");

            // BeginConfigure moves the graph into Configuration state, which the wrapper also
            // reports as a graph held by another session.
            Ok(graph, "<Request Request=\"BeginConfigure\"/>");
            Assert.Equal("Configuration", GraphState("Capture"));
            Assert.Contains("Capture:Configuration", WrapperGraphs());
            // Only the configuring session reaches the configuration graph.
            Assert.False(Request(other, graph, "<Request Request=\"BeginConfigure\"/>", out result));
            Assert.False(Request(other, graph, "<Request Request=\"AddInputDevice\">" + input.OuterXml + "</Request>", out result));
            string inputId = Ok(graph, "<Request Request=\"AddInputDevice\">" + input.OuterXml + "</Request>").SelectSingleNode("InputDevice/@Id").Value;
            Ok(graph, "<Request Request=\"AddOutputDevice\">" + output.OuterXml + "</Request>");
            // Adding the two devices must count as a change before the configuration is saved.
            Assert.Equal("True", Ok(graph, "<Request Request=\"CheckChanges\"/>").GetAttribute("Changed"));
            Assert.True(Request("<InputDevice Server=\"localhost\" Graph=\"Capture\" Id=\"" + inputId + "\"/>", "<Request Request=\"GetConfiguration\"/>", out result));
            // Ending with Save="1" returns the graph to Stopped and removes the configuration
            // graph from the wrapper.
            Ok(graph, "<Request Request=\"EndConfigure\" Save=\"1\"/>");
            Assert.Equal("Stopped", GraphState("Capture"));
            Assert.DoesNotContain("Capture:", WrapperGraphs());
            XmlElement cfg = Ok(graph, "<Request Request=\"GetConfiguration\"/>");
            // The saved configuration keeps the input device under the same Id it received while
            // configuring.
            Assert.NotNull(cfg.SelectSingleNode("Graph/InputDevice[@Id='" + inputId + "']"));
            Assert.NotNull(cfg.SelectSingleNode("Graph/OutputDevice[@FilterName='SLFileWriter']"));

            // Scheduled always-on, the task runs the graph in the wrapper; unscheduled, it stops it.
            Ok("<GraphScheduler/>", "<Request Request=\"CreateTask\" Name=\"CaptureTask\"/>");
            Ok("<Task Task=\"CaptureTask\"/>", "<Request Request=\"AddGraph\" Server=\"localhost\" Graph=\"Capture\"/>");
            // The Id the schedule assigns to the entry is what RemoveTask needs later.
            string id = Ok("<Schedule/>", "<Request Request=\"AddTask\"><Task Task=\"CaptureTask\"/></Request>").SelectSingleNode("Task/@Id").Value;
            WaitFor(() => GraphState("Capture") == "Running");
            Assert.Equal("Running", GraphState("Capture"));
            Assert.Equal("Running", TaskState("CaptureTask"));
            Assert.Contains("Capture:Running", WrapperGraphs());
            // A running graph refuses a new configuration session.
            Assert.False(Request(graph, "<Request Request=\"BeginConfigure\"/>", out result));
            Ok("<Schedule/>", "<Request Request=\"RemoveTask\"><Task Id=\"" + id + "\"/></Request>");
            WaitFor(() => GraphState("Capture") == "Stopped");
            Assert.Equal("Stopped", TaskState("CaptureTask"));
            Assert.DoesNotContain("Capture:", WrapperGraphs());
            XmlNodeList log = Ok(graph, "<Request Request=\"GetLog\"/>").SelectNodes("Log/@Details");
            // The most recent log entry records the stop caused by removing the task.
            Assert.Equal("Graph was stopped.", log[log.Count - 1].Value);

            // A session that closes while configuring has its configuration cancelled.
            Assert.True(Request(other, graph, "<Request Request=\"BeginConfigure\"/>", out result));
            // Closing the session is enough; no EndConfigure is sent.
            Assert.True(_scheduler.CloseSession(other));
            Assert.Equal("Stopped", GraphState("Capture"));
            Assert.DoesNotContain("Capture:", WrapperGraphs());
        }

        [Fact]
        public void DueTaskRunsAgainAfterTheSchedulerRestarts()
        {
            XmlNode output = Ok(Server, "<Request Request=\"ListOutputDevices\"/>").SelectSingleNode("OutputDevice[@FilterName='SLFileWriter']");
            // Loads a graph holding only the file-writer output device, so it can run without any
            // input.
            Ok(Server, "<Request Request=\"LoadGraph\"><Graph Name=\"Kept\">" + output.OuterXml + "</Graph></Request>");
            AddTaskWithEntry("KeptTask", "<Task Task=\"{task}\"/>");
            Ok("<Task Task=\"KeptTask\"/>", "<Request Request=\"AddGraph\" Server=\"localhost\" Graph=\"Kept\"/>");
            WaitFor(() => GraphState("Kept") == "Running");
            Assert.Contains("Kept:Running", WrapperGraphs());

            // A new scheduler on the saved state, while the wrapper still runs the graph.
            Start();
            // Both the task and the graph must report Running under the new scheduler.
            WaitFor(() => TaskState("KeptTask") == "Running" && GraphState("Kept") == "Running");
            Assert.Equal("Running", GraphState("Kept"));
            Assert.Equal("Running", TaskState("KeptTask"));
            Assert.Contains("Kept:Running", WrapperGraphs());
        }

        [Fact]
        public void TaskWhoseGraphFailsToStartTurnsToError()
        {
            // The input device names a filter that does not exist, so starting the graph cannot
            // succeed.
            Ok(Server, "<Request Request=\"LoadGraph\"><Graph Name=\"Broken\"><InputDevice FilterName=\"NoSuchFilter\" TypeDevice=\"2\" SubtypeDevice=\"0\" DisplayName=\"None\"/></Graph></Request>");
            Ok("<GraphScheduler/>", "<Request Request=\"CreateTask\" Name=\"BrokenTask\"/>");
            Ok("<Task Task=\"BrokenTask\"/>", "<Request Request=\"AddGraph\" Server=\"localhost\" Graph=\"Broken\"/>");
            Ok("<Schedule/>", "<Request Request=\"AddTask\"><Task Task=\"BrokenTask\"/></Request>");
            WaitFor(() => GraphState("Broken") == "Error");
            Assert.Equal("Error", GraphState("Broken"));
            // Reads the first task in the list, relying on BrokenTask being the only one in this
            // fresh setup.
            Assert.Equal("Error", Ok("<Schedule/>", "<Request Request=\"ListTasks\"/>").SelectSingleNode("Task/@State").Value);
            // The failure shows up in the first log entry with MessageCode 4.
            Assert.Equal("4", Ok("<Graph Server=\"localhost\" Graph=\"Broken\"/>", "<Request Request=\"GetLog\"/>").SelectSingleNode("Log/@MessageCode").Value);
            // After the failure the wrapper holds no graph named Broken in any state.
            Assert.DoesNotContain("Broken:", WrapperGraphs());
        }
    }
}
