/*
 * Exercises the client library end to end against the live wrapper and scheduler that the shared
 * fixture starts. Tests build a capture graph through the client and then save and reload it,
 * configure and cancel it, or schedule it; others check weekday windows and duplicate-name errors.
 * Every graph and task gets a unique name and is deleted in a finally block, because the services
 * and their state outlive each test.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using SLGraphClient;
using Xunit;

namespace SLGraphClient.Tests
{
    [Collection("Graph chain")]
    public class SLGraphClientTests
    {
        /// <summary>
        /// Shared with every test class in the collection; its scheduler and server persist between
        /// tests.
        /// </summary>
        readonly GraphChainFixture _chain;

        public SLGraphClientTests(GraphChainFixture chain)
        {
            _chain = chain;
        }

        static string UniqueName(string prefix)
        {
            // Eight hex characters of a new GUID keep names from colliding with graphs or tasks of
            // other tests on the same services.
            return prefix + "_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        static SLGDeviceType FindType(IEnumerator types, string displayName)
        {
            // Consumes the enumerator while searching, and throws when no type has this display
            // name.
            while (types.MoveNext())
            {
                SLGDeviceType type = (SLGDeviceType)types.Current;
                if (type.DisplayName == displayName)
                    return type;
            }
            throw new InvalidOperationException(displayName + " is not offered.");
        }

        static T First<T>(IEnumerator<T> items)
        {
            // Fails the test when the sequence is empty; the enumerator is left on its first item.
            Assert.True(items.MoveNext());
            return items.Current;
        }

        /// <summary>
        /// A capture graph as 024 builds it: UDP input, file writer output, program 1 of the
        /// input sent to the file as output program 1, then renamed and remapped through the
        /// output program's own SetConfiguration.
        /// </summary>
        SLGGraph CreateCaptureGraph(string name, string fileName)
        {
            SLGServer server = _chain.Server;
            SLGGraph graph;
            // BeginConfigure opens the configuration that EndConfigure(true) commits at the end.
            Assert.Equal(SLGErrorCodes.S_OK, server.CreateGraph(name, out graph));
            Assert.Equal(SLGErrorCodes.S_OK, graph.BeginConfigure());

            IEnumerator types;
            Assert.Equal(SLGErrorCodes.S_OK, server.GetInputDevicesEnumenator(out types));
            SLGDeviceType inputType = FindType(types, "SL UDP/RTP");
            Assert.Equal(SLGErrorCodes.S_OK, server.GetOutputDevicesEnumenator(out types));
            SLGDeviceType outputType = FindType(types, "SL File Writer");
            string inputConfig, outputConfig;
            inputType.GetConfiguration(out inputConfig);
            outputType.GetConfiguration(out outputConfig);
            // The file writer's default configuration is expected to contain capture.ts, which is
            // swapped for the test's own file.
            outputConfig = outputConfig.Replace("capture.ts", fileName);

            SLGInputDevice inputDevice;
            SLGOutputDevice outputDevice;
            Assert.Equal(SLGErrorCodes.S_OK, graph.AddInputDevice(inputType, inputType.DisplayName, inputConfig, out inputDevice));
            Assert.Equal(SLGErrorCodes.S_OK, graph.AddOutputDevice(outputType, outputType.DisplayName, outputConfig, out outputDevice));

            // ParseProgram reads the programs of the input; the first program must carry exactly
            // the streams 256 and 257, in that order.
            Assert.Equal(SLGErrorCodes.S_OK, graph.ParseProgram());
            SLGProgram program = First(graph.GetProgramsEnumerator());
            Assert.Same(inputDevice, program.InputDevice);
            List<uint> pids = new List<uint>();
            IEnumerator<SLGStream> streams = program.GetStreamsEnumerator();
            while (streams.MoveNext())
                pids.Add(streams.Current.PID);
            Assert.Equal(new uint[] { 256, 257 }, pids.ToArray());

            SLGInputProgram inputProgram;
            // Both streams are selected on the input program, and the output program first maps
            // them to the same numbers.
            Assert.Equal(SLGErrorCodes.S_OK, inputDevice.AddInputProgram("Input", program.Index, pids.ToArray(),
                new bool[] { true, true }, out inputProgram));
            SLGOutputProgram outputProgram;
            Assert.Equal(SLGErrorCodes.S_OK, inputProgram.AddOutputProgram(outputDevice, 1, 0, "Output",
                pids.ToArray(), pids.ToArray(), out outputProgram));
            // Then it is renamed to Renamed with index 2 and PID 100, and streams 256 and 257 move
            // to 300 and 301; AssertOutputProgram checks these values after reading them back.
            Assert.Equal(SLGErrorCodes.S_OK, outputProgram.SetConfiguration("Renamed", 2, 100,
                new uint[] { 256, 257 }, new uint[] { 300, 301 }));

            // true commits the configuration; the cancel test passes false to discard its changes.
            Assert.Equal(SLGErrorCodes.S_OK, graph.EndConfigure(true));
            return graph;
        }

        // the output program of the graph's configuration, as the client reads it back
        static void AssertOutputProgram(SLGGraph graph)
        {
            SLGOutputDevice outputDevice = First(graph.GetOutputDevicesEnumerator());
            // Exactly one output program must exist; of its streams only the first is checked, by
            // Id and by new PID.
            SLGOutputProgram outputProgram = Assert.Single(outputDevice.OutputPrograms);
            Assert.Equal("Renamed", outputProgram.Name);
            Assert.Equal(2u, outputProgram.Index);
            Assert.Equal(100u, outputProgram.PID);
            SLGStream video = First(outputProgram.GetStreamEnumerator());
            Assert.Equal(256u, video.Id);
            Assert.Equal(300u, video.PID);

            SLGInputDevice inputDevice = First(graph.GetInputDevicesEnumerator());
            Assert.Equal("SL UDP/RTP", inputDevice.Name);
            // The input program is expected to have index 1, the index of the parsed program it
            // was made from.
            Assert.Equal(1u, First(inputDevice.GetInputProgramsEnumerator()).Index);
        }

        static void WaitForState(SLGServer server, SLGGraph graph, SLGGraphState state)
        {
            DateTime deadline = DateTime.Now.AddSeconds(30);
            // Polls every 200 ms for up to 30 s, refreshing graph states through the server; the
            // final assert fails with the last state seen.
            while (graph.State != state && DateTime.Now < deadline)
            {
                Thread.Sleep(200);
                server.UpdateGraphs();
            }
            Assert.Equal(state, graph.State);
        }

        [Fact]
        public void Graph_IsConfiguredSavedAndLoadedBack()
        {
            IEnumerator servers;
            Assert.Equal(SLGErrorCodes.S_OK, _chain.Scheduler.GetServersEnumerator(out servers));
            // The scheduler's server list must start with localhost, the server the fixture
            // connected to.
            Assert.True(servers.MoveNext());
            Assert.Equal("localhost", ((SLGServer)servers.Current).Name);

            string name = UniqueName("Configured");
            string file = Path.Combine(Path.GetTempPath(), name + ".xml");
            SLGServer server = _chain.Server;
            try
            {
                SLGGraph graph = CreateCaptureGraph(name, Path.Combine(Path.GetTempPath(), name + ".ts"));
                // Update refreshes the graph from the service before its state and programs are
                // checked.
                Assert.Equal(SLGErrorCodes.S_OK, graph.Update());
                Assert.Equal(SLGGraphState.Stopped, graph.State);
                AssertOutputProgram(graph);

                Assert.Equal(SLGErrorCodes.S_OK, graph.Save(file));
                // After deletion the name must no longer resolve, so the load below really
                // recreates the graph from the file.
                Assert.Equal(SLGErrorCodes.S_OK, server.DeleteGraph(name));
                SLGGraph missing;
                Assert.NotEqual(SLGErrorCodes.S_OK, server.GetGraphByName(name, out missing));

                SLGGraph loaded;
                Assert.Equal(SLGErrorCodes.S_OK, server.LoadGraphFromFile(file, out loaded));
                Assert.Equal(name, loaded.Name);
                Assert.Equal(SLGErrorCodes.S_OK, loaded.Update());
                AssertOutputProgram(loaded);
            }
            finally
            {
                // Cleanup ignores results: the graph may already be gone or may never have been
                // created.
                server.DeleteGraph(name);
                File.Delete(file);
            }
        }

        [Fact]
        public void Configure_CheckChangesAndCancel_KeepTheSavedConfiguration()
        {
            string name = UniqueName("Cancelled");
            SLGServer server = _chain.Server;
            try
            {
                SLGGraph graph = CreateCaptureGraph(name, Path.Combine(Path.GetTempPath(), name + ".ts"));
                // Reopening configuration on a committed graph moves it to the configuration
                // state; CheckChanges reports S_OK while nothing has changed and S_TRUE once the
                // output device is removed.
                Assert.Equal(SLGErrorCodes.S_OK, graph.BeginConfigure());
                Assert.Equal(SLGGraphState.SLGGraphState_Configuration, graph.State);
                Assert.Equal(SLGErrorCodes.S_OK, graph.CheckChanges());
                Assert.Equal(SLGErrorCodes.S_OK, graph.RemoveOutputDevice(First(graph.GetOutputDevicesEnumerator())));
                Assert.Equal(SLGErrorCodes.S_TRUE, graph.CheckChanges());
                // false discards the removal, so the graph comes back stopped with its saved
                // output program.
                Assert.Equal(SLGErrorCodes.S_OK, graph.EndConfigure(false));

                Assert.Equal(SLGErrorCodes.S_OK, graph.Update());
                Assert.Equal(SLGGraphState.Stopped, graph.State);
                AssertOutputProgram(graph);
            }
            finally
            {
                server.DeleteGraph(name);
            }
        }

        [Fact]
        public void Task_ScheduledAlwaysOn_RunsItsGraphUntilRemoved()
        {
            string name = UniqueName("Scheduled");
            string capture = Path.Combine(Path.GetTempPath(), name + ".ts");
            SLGScheduler scheduler = _chain.Scheduler;
            SLGServer server = _chain.Server;
            try
            {
                SLGGraph graph = CreateCaptureGraph(name, capture);
                SLGTask task;
                Assert.Equal(SLGErrorCodes.S_OK, scheduler.CreateTask(name, out task));
                Assert.Equal(SLGErrorCodes.S_OK, task.AddGraph(graph));
                Assert.Same(task, graph.Task);

                SLGScheduleTask entry;
                // MinValue for both start and stop gives an entry with no time bounds, which the
                // test expects to run the graph right away.
                Assert.Equal(SLGErrorCodes.S_OK, scheduler.Schedule.AddTask(task, DateTime.MinValue, DateTime.MinValue, false, out entry));
                WaitForState(server, graph, SLGGraphState.SLGGraphState_Running);
                Assert.Equal(SLGErrorCodes.S_OK, scheduler.UpdateTaskList());
                Assert.Equal(SLGTaskState.SLGTaskState_Running, task.State);
                // a scheduled graph can't be deleted
                Assert.NotEqual(SLGErrorCodes.S_OK, server.DeleteGraph(name));

                // Cleanup goes in order: removing the schedule entry stops the graph, deleting the
                // task detaches it, and then the graph deletes.
                Assert.Equal(SLGErrorCodes.S_OK, scheduler.Schedule.RemoveTask(entry));
                WaitForState(server, graph, SLGGraphState.Stopped);
                Assert.Equal(SLGErrorCodes.S_OK, scheduler.DeleteTask(name));
                Assert.Null(graph.Task);
                Assert.Equal(SLGErrorCodes.S_OK, server.DeleteGraph(name));
            }
            finally
            {
                // Repeats the cleanup for a test that failed midway; results are ignored.
                scheduler.DeleteTask(name);
                server.DeleteGraph(name);
                File.Delete(capture);
            }
        }

        [Fact]
        public void Schedule_WeekdayAndDailyWindows_AreKeptByTheScheduler()
        {
            string name = UniqueName("Windows");
            SLGScheduler scheduler = _chain.Scheduler;
            try
            {
                SLGTask task;
                Assert.Equal(SLGErrorCodes.S_OK, scheduler.CreateTask(name, out task));
                // The window is one hour long, starts two hours from now and falls on tomorrow's
                // weekday.
                DateTime start = DateTime.Now.AddHours(2);
                DateTime stop = start.AddHours(1);
                DayOfWeek tomorrow = DateTime.Now.AddDays(1).DayOfWeek;

                SLGScheduleTask entry;
                Assert.Equal(SLGErrorCodes.S_OK, scheduler.Schedule.AddTask2(task, new List<DayOfWeek> { tomorrow },
                    new List<DateTime> { start }, new List<DateTime> { stop }, out entry));
                Assert.Equal(SLGErrorCodes.S_OK, scheduler.Schedule.Update());
                // The entry is looked up by Id after Update, so the values checked are the ones
                // the schedule reads back.
                SLGScheduleTask listed = FindEntry(scheduler, entry.Id);
                Assert.Same(task, listed.Task);
                SLGTaskTimeDesc window = Assert.Single(listed.TaskTimeDescs);
                Assert.Equal(tomorrow, window.DayOfWeek);
                Assert.Equal(start, window.StartTime);
                Assert.Equal(stop, window.StopTime);

                // Modifying with true as the last argument is expected to replace the weekday
                // windows: Daily becomes true, the window list empties, and the start time is
                // kept.
                Assert.Equal(SLGErrorCodes.S_OK, scheduler.Schedule.ModifyTask(listed, start, stop, true));
                Assert.Equal(SLGErrorCodes.S_OK, scheduler.Schedule.Update());
                listed = FindEntry(scheduler, entry.Id);
                Assert.True(listed.Daily);
                Assert.Empty(listed.TaskTimeDescs);
                Assert.Equal(start, listed.StartTime);

                Assert.Equal(SLGErrorCodes.S_OK, scheduler.Schedule.RemoveTask(listed));
                Assert.Equal(SLGErrorCodes.S_OK, scheduler.Schedule.Update());
                Assert.Null(FindEntry(scheduler, entry.Id));
            }
            finally
            {
                scheduler.DeleteTask(name);
            }
        }

        static SLGScheduleTask FindEntry(SLGScheduler scheduler, string id)
        {
            IEnumerator<SLGScheduleTask> entries = scheduler.Schedule.GetTaskEnumerator();
            while (entries.MoveNext())
            {
                if (entries.Current.Id == id)
                    return entries.Current;
            }
            return null;
        }

        [Fact]
        public void Graph_DuplicateName_ReportsErrorCode18()
        {
            string name = UniqueName("Duplicate");
            SLGServer server = _chain.Server;
            try
            {
                SLGGraph graph, second;
                Assert.Equal(SLGErrorCodes.S_OK, server.CreateGraph(name, out graph));
                // A second graph with the same name fails, and GetLastErrorInfo reports code 0x12,
                // which is 18, the code the scheduler tests read from Error/@Code for a duplicate
                // graph.
                Assert.NotEqual(SLGErrorCodes.S_OK, server.CreateGraph(name, out second));
                int code;
                string description, details;
                Assert.Equal(SLGErrorCodes.S_OK, server.GetLastErrorInfo(out code, out description, out details));
                Assert.Equal(0x12, code);

                // Loading XML that names the existing graph fails with the same code.
                Assert.NotEqual(SLGErrorCodes.S_OK, server.LoadGraph("<Graph Name=\"" + name + "\"/>", out second));
                server.GetLastErrorInfo(out code, out description, out details);
                Assert.Equal(0x12, code);
            }
            finally
            {
                server.DeleteGraph(name);
            }
        }
    }
}
