/*
 * Runs the scheduler inside the test process and talks to it through session calls and XML
 * requests and responses, as its clients would. A base class takes the chain's shared port lock,
 * deletes the two saved configuration files and offers helpers that start a fresh scheduler, send
 * requests and read task states. The tests check which schedule entries run their tasks, the task
 * and graph lifecycle, saving and reloading of state, and session expiry.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SLGraphScheduler.Tests
{
    /// <summary>
    /// Drives the scheduler in-process through its service contract, with the servers.xml and
    /// configuration files of the test's own folder.
    /// </summary>
    public abstract class SchedulerTestBase : IDisposable
    {
        /// <summary>
        /// The configuration files sit in the test's base directory, where the scheduler saves its
        /// state and loads it back.
        /// </summary>
        internal static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
        internal static readonly string CfgA = Path.Combine(Dir, "configuration_a.xml");
        internal static readonly string CfgB = Path.Combine(Dir, "configuration_b.xml");

        internal SLGraphScheduler _scheduler;
        internal Guid _session;
        FileStream _portLock;

        protected SchedulerTestBase()
        {
            // The lock is held for the whole test, so ports and configuration files aren't used by
            // a concurrent run of the other chain tests.
            _portLock = TakePortLock();
            // Both saved states are deleted so the first Start of each test begins empty;
            // File.Delete doesn't fail on a missing file.
            File.Delete(CfgA);
            File.Delete(CfgB);
        }

        public virtual void Dispose()
        {
            // The scheduler stops before the lock is released, so its port is free by the time
            // another run gets the lock.
            if (_scheduler != null)
                _scheduler.Stop();
            _portLock.Dispose();
        }

        /// <summary>
        /// The graph chain's test projects share port 8731 and the wrapper's graphs: each holds
        /// a byte-range lock on this file while its scheduler or wrapper runs (Mono keeps
        /// FileShare.None within one process only).
        /// </summary>
        static FileStream TakePortLock()
        {
            string path = Path.Combine(Path.GetTempPath(), "SLGraphChain.ports.lock");
            while (true)
            {
                // Each attempt opens a new stream and closes it on failure, retrying every 200 ms
                // with no deadline until byte 0 can be locked.
                FileStream file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                try
                {
                    file.Lock(0, 1);
                    return file;
                }
                catch (IOException)
                {
                    file.Dispose();
                    Thread.Sleep(200);
                }
            }
        }

        internal static string Bin(DateTime time)
        {
            // ToBinary packs the ticks and DateTime kind into one long, written with invariant
            // digits; the tests read it back with DateTime.FromBinary.
            return time.ToBinary().ToString(CultureInfo.InvariantCulture);
        }

        internal void Start()
        {
            // Each Start stops the previous instance first, so calling it twice in a test acts as
            // a restart that reloads the saved files.
            if (_scheduler != null)
                _scheduler.Stop();
            _scheduler = new SLGraphScheduler();
            // The single-session Request overload uses the session opened here.
            Assert.True(_scheduler.OpenSession(out _session, 600));
        }

        internal bool Request(string obj, string request, out XmlElement result)
        {
            return Request(_session, obj, request, out result);
        }

        internal bool Request(Guid session, string obj, string request, out XmlElement result)
        {
            string res;
            bool ok = _scheduler.ProcessRequest(session, obj, request, out res);
            // result stays null when the response is empty; otherwise it is the response's root
            // element, also on failure, where it carries Error/@Code.
            result = null;
            if (!string.IsNullOrEmpty(res))
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(res);
                result = doc.DocumentElement;
            }
            return ok;
        }

        internal XmlElement Ok(string obj, string request)
        {
            XmlElement result;
            // The request text doubles as the assertion message when the call fails.
            Assert.True(Request(obj, request, out result), request);
            return result;
        }

        internal string TaskState(string name)
        {
            // Returns the State attribute of the named task from ListTasks, or null when no task
            // has that name.
            XmlNode task = Ok("<GraphScheduler/>", "<Request Request=\"ListTasks\"/>").SelectSingleNode("Task[@Name='" + name + "']");
            return task == null ? null : task.Attributes["State"].Value;
        }

        internal void AddTaskWithEntry(string name, string entry)
        {
            Ok("<GraphScheduler/>", "<Request Request=\"CreateTask\" Name=\"" + name + "\"/>");
            // {task} in the entry XML is replaced with the task's name before the entry is added
            // to the schedule.
            Ok("<Schedule/>", "<Request Request=\"AddTask\">" + entry.Replace("{task}", name) + "</Request>");
        }

    }

    public class SchedulerTests : SchedulerTestBase
    {
        [Fact]
        public void ScheduleWindowsDecideWhichTasksRun()
        {
            Start();
            DateTime now = DateTime.Now;
            TimeSpan tod = now.TimeOfDay;
            // Two consecutive reference days carry the times of day used by the daily and weekly
            // entries.
            DateTime d1 = new DateTime(2000, 1, 1), d2 = new DateTime(2000, 1, 2);
            // at(m) is the current time of day moved by m minutes and wrapped into one day; adding
            // a day before the modulo keeps negative offsets positive. At 23:30, at(60) gives
            // 00:30; at 00:00:30, at(-1) gives 23:59:30.
            Func<int, TimeSpan> at = minutes => TimeSpan.FromTicks((tod.Ticks + TimeSpan.FromMinutes(minutes).Ticks + TimeSpan.TicksPerDay) % TimeSpan.TicksPerDay);
            // nightOut and weekYesterday use now plus and minus 60 minutes; between 1:30 and 22:30
            // those don't wrap past midnight, so their checks run only then.
            bool midDay = tod > TimeSpan.FromHours(1.5) && tod < TimeSpan.FromHours(22.5);

            AddTaskWithEntry("absNow", "<Task Task=\"{task}\" StartTime=\"" + Bin(now.AddHours(-1)) + "\" StopTime=\"" + Bin(now.AddHours(1)) + "\"/>");
            AddTaskWithEntry("absPast", "<Task Task=\"{task}\" StartTime=\"" + Bin(now.AddHours(-2)) + "\" StopTime=\"" + Bin(now.AddHours(-1)) + "\"/>");
            // An entry that lacks a start or a stop is expected to be open on that side: openStart
            // and openEnd run, while openFuture waits for its start.
            AddTaskWithEntry("openStart", "<Task Task=\"{task}\" StopTime=\"" + Bin(now.AddHours(1)) + "\"/>");
            AddTaskWithEntry("openEnd", "<Task Task=\"{task}\" StartTime=\"" + Bin(now.AddHours(-1)) + "\"/>");
            AddTaskWithEntry("openFuture", "<Task Task=\"{task}\" StartTime=\"" + Bin(now.AddHours(1)) + "\"/>");
            AddTaskWithEntry("alwaysOn", "<Task Task=\"{task}\"/>");
            // Overnight daily windows: the start is later than the stop.
            AddTaskWithEntry("nightIn", "<Task Task=\"{task}\" Daily=\"1\" StartTime=\"" + Bin(d2 + at(-1)) + "\" StopTime=\"" + Bin(d1 + at(-2)) + "\"/>");
            AddTaskWithEntry("nightOut", "<Task Task=\"{task}\" Daily=\"1\" StartTime=\"" + Bin(d2 + at(60)) + "\" StopTime=\"" + Bin(d1 + at(-60)) + "\"/>");
            // Yesterday's weekday window that runs past midnight into today, and one of two days ago.
            string pastMidnight = "<Task Task=\"{task}\" Weekly=\"1\"><TaskTimeDesc DayOfWeek=\"{day}\" StartTime=\"" + Bin(d2 + at(60)) + "\" StopTime=\"" + Bin(d1 + at(60)) + "\"/></Task>";
            AddTaskWithEntry("weekYesterday", pastMidnight.Replace("{day}", now.AddDays(-1).DayOfWeek.ToString()));
            AddTaskWithEntry("weekTwoDaysAgo", pastMidnight.Replace("{day}", now.AddDays(-2).DayOfWeek.ToString()));
            Ok("<GraphScheduler/>", "<Request Request=\"CreateTask\" Name=\"unscheduled\"/>");

            // Waits up to 10 s for a scheduling pass to start absNow, then 300 ms more for the
            // rest.
            for (int i = 0; i < 100 && TaskState("absNow") != "Running"; i++)
                Thread.Sleep(100);
            Thread.Sleep(300);
            Assert.Equal("Running", TaskState("absNow"));
            Assert.Equal("Stopped", TaskState("absPast"));
            Assert.Equal("Running", TaskState("openStart"));
            Assert.Equal("Running", TaskState("openEnd"));
            Assert.Equal("Stopped", TaskState("openFuture"));
            Assert.Equal("Running", TaskState("alwaysOn"));
            Assert.Equal("Running", TaskState("nightIn"));
            Assert.Equal("Stopped", TaskState("weekTwoDaysAgo"));
            Assert.Equal("Stopped", TaskState("unscheduled"));
            if (midDay)
            {
                Assert.Equal("Stopped", TaskState("nightOut"));
                Assert.Equal("Running", TaskState("weekYesterday"));
            }

            // Removing the entry stops the task on the next pass.
            string id = Ok("<Schedule/>", "<Request Request=\"ListTasks\"/>").SelectSingleNode("Task[@Task='alwaysOn']/@Id").Value;
            // RemoveTask identifies the entry by the Id read just above from the schedule's list,
            // matched through the entry's Task attribute.
            Ok("<Schedule/>", "<Request Request=\"RemoveTask\"><Task Id=\"" + id + "\"/></Request>");
            Thread.Sleep(500);
            Assert.Equal("Stopped", TaskState("alwaysOn"));
        }

        [Fact]
        public void TasksAndGraphsAreCreatedListedAndDeleted()
        {
            Start();
            const string server = "<Server Server=\"localhost\"/>";
            XmlElement result;
            Ok("<GraphScheduler/>", "<Request Request=\"CreateTask\" Name=\"T1\"/>");
            // A second task with the same name is refused.
            Assert.False(Request("<GraphScheduler/>", "<Request Request=\"CreateTask\" Name=\"T1\"/>", out result));
            Assert.Equal("T1", Ok("<GraphScheduler/>", "<Request Request=\"ListTasks\"/>").SelectSingleNode("Task/@Name").Value);

            Assert.Equal("G1", Ok(server, "<Request Request=\"CreateGraph\" Name=\"G1\"/>").SelectSingleNode("Graph/@Name").Value);
            // Graph names are expected to clash regardless of case: g1 collides with G1 and yields
            // error code 18.
            Assert.False(Request(server, "<Request Request=\"CreateGraph\" Name=\"g1\"/>", out result));
            Assert.Equal("18", result.SelectSingleNode("Error/@Code").Value);
            // LoadGraph builds a graph from XML; its attribute and device come back through
            // GetConfiguration below.
            Ok(server, "<Request Request=\"LoadGraph\"><Graph Name=\"G2\" ProcessPriority=\"32\"><OutputDevice Id=\"out1\"/></Graph></Request>");
            XmlElement graphs = Ok(server, "<Request Request=\"ListGraphs\"/>");
            Assert.Equal(2, graphs.SelectNodes("Graph[@State='Stopped']").Count);
            XmlElement cfg = Ok("<Graph Server=\"localhost\" Graph=\"G2\"/>", "<Request Request=\"GetConfiguration\"/>");
            Assert.Equal("32", cfg.SelectSingleNode("Graph[@Name='G2']/@ProcessPriority").Value);
            Assert.NotNull(cfg.SelectSingleNode("Graph/OutputDevice[@Id='out1']"));

            Ok("<Task Task=\"T1\"/>", "<Request Request=\"AddGraph\" Server=\"localhost\" Graph=\"G1\"/>");
            // GetState reports the name of the graph's task; adding a missing graph, or adding to
            // a missing task, fails.
            Assert.Equal("T1", Ok("<Graph Server=\"localhost\" Graph=\"G1\"/>", "<Request Request=\"GetState\"/>").GetAttribute("Task"));
            Assert.False(Request("<Task Task=\"T1\"/>", "<Request Request=\"AddGraph\" Server=\"localhost\" Graph=\"none\"/>", out result));
            Assert.False(Request("<Task Task=\"none\"/>", "<Request Request=\"AddGraph\" Server=\"localhost\" Graph=\"G1\"/>", out result));
            // Component requests need a configuration session.
            Assert.False(Request("<InputDevice Server=\"localhost\" Graph=\"G1\" Id=\"x\"/>", "<Request Request=\"GetConfiguration\"/>", out result));
            Assert.Equal("2", result.SelectSingleNode("Error/@Code").Value);

            // A graph whose task is in the schedule can't be deleted.
            Ok("<Schedule/>", "<Request Request=\"AddTask\"><Task Task=\"T1\" StartTime=\"" + Bin(new DateTime(2000, 1, 1)) + "\" StopTime=\"" + Bin(new DateTime(2000, 1, 2)) + "\"/></Request>");
            // The entry's window lies in the past, yet being in the schedule at all blocks the
            // delete.
            Assert.False(Request(server, "<Request Request=\"DeleteGraph\" Name=\"G1\"/>", out result));
            // Deleting the task also removes its schedule entry and clears the graph's Task
            // attribute, after which the graph can be deleted.
            Ok("<GraphScheduler/>", "<Request Request=\"DeleteTask\" Name=\"T1\"/>");
            Assert.Empty(Ok("<Schedule/>", "<Request Request=\"ListTasks\"/>").SelectNodes("Task").Cast());
            Assert.Null(TaskState("T1"));
            Assert.Equal("", Ok("<Graph Server=\"localhost\" Graph=\"G1\"/>", "<Request Request=\"GetState\"/>").GetAttribute("Task"));
            Ok(server, "<Request Request=\"DeleteGraph\" Name=\"G1\"/>");
            Assert.Equal("G2", Ok(server, "<Request Request=\"ListGraphs\"/>").SelectSingleNode("Graph/@Name").Value);
            // ListServers shows localhost with only G2 left.
            Assert.Equal(1, Ok("<GraphScheduler/>", "<Request Request=\"ListServers\"/>").SelectNodes("Server[@Name='localhost']/Graph").Count);
        }

        [Fact]
        public void StateIsSavedAndTheNewerFileLoadedBack()
        {
            Start();
            Ok("<GraphScheduler/>", "<Request Request=\"CreateTask\" Name=\"T\"/>");
            Ok("<Server Server=\"localhost\"/>", "<Request Request=\"LoadGraph\"><Graph Name=\"G\" ProcessPriority=\"32\"><OutputDevice Id=\"out1\"/></Graph></Request>");
            Ok("<Task Task=\"T\"/>", "<Request Request=\"AddGraph\" Server=\"localhost\" Graph=\"G\"/>");
            Ok("<Schedule/>", "<Request Request=\"AddTask\"><Task Task=\"T\" Daily=\"1\" StartTime=\"" + Bin(new DateTime(2000, 1, 1, 3, 0, 0)) + "\" StopTime=\"" + Bin(new DateTime(2000, 1, 1, 4, 0, 0)) + "\"/></Request>");
            // Saves alternate between the two files.
            Assert.True(File.Exists(CfgA) && File.Exists(CfgB));

            // The restart reloads the saved state: the task, its link to G, the graph's
            // configuration and the daily entry all survive.
            Start();
            Assert.Equal("Stopped", TaskState("T"));
            Assert.Equal("T", Ok("<Graph Server=\"localhost\" Graph=\"G\"/>", "<Request Request=\"GetState\"/>").GetAttribute("Task"));
            Assert.NotNull(Ok("<Graph Server=\"localhost\" Graph=\"G\"/>", "<Request Request=\"GetConfiguration\"/>").SelectSingleNode("Graph[@ProcessPriority='32']/OutputDevice[@Id='out1']"));
            XmlNode entry = Ok("<Schedule/>", "<Request Request=\"ListTasks\"/>").SelectSingleNode("Task[@Task='T']");
            Assert.Equal("1", entry.Attributes["Daily"].Value);
            // StartTime must read back through FromBinary as exactly the value written.
            Assert.Equal(new DateTime(2000, 1, 1, 3, 0, 0), DateTime.FromBinary(long.Parse(entry.Attributes["StartTime"].Value)));
            _scheduler.Stop();
            // Cleared after Stop so that neither Start nor Dispose stops it a second time.
            _scheduler = null;

            // Of two files the one with the newer SavingTime is loaded, whichever its name.
            string cfg = "<Configuration SavingTime=\"{0}\"><Tasks><Task Name=\"{1}\"/></Tasks><Servers/><Schedule/></Configuration>";
            // a is an hour old and b two hours old, so a is newer and only its task loads.
            File.WriteAllText(CfgA, string.Format(cfg, Bin(DateTime.Now.AddHours(-1)), "FromA"));
            File.WriteAllText(CfgB, string.Format(cfg, Bin(DateTime.Now.AddHours(-2)), "FromB"));
            Start();
            Assert.Equal("Stopped", TaskState("FromA"));
            Assert.Null(TaskState("FromB"));
            _scheduler.Stop();
            _scheduler = null;
            // Now b is the newer file, so only FromB loads.
            File.WriteAllText(CfgA, string.Format(cfg, Bin(DateTime.Now.AddHours(-3)), "FromA"));
            File.WriteAllText(CfgB, string.Format(cfg, Bin(DateTime.Now.AddHours(-2)), "FromB"));
            Start();
            Assert.Equal("Stopped", TaskState("FromB"));
            Assert.Null(TaskState("FromA"));
            // The next save overwrites the older file (a), keeping b.
            Ok("<GraphScheduler/>", "<Request Request=\"CreateTask\" Name=\"New\"/>");
            Assert.Contains("FromB", File.ReadAllText(CfgB));
            Assert.Contains("\"New\"", File.ReadAllText(CfgA));
        }

        [Fact]
        public void SessionExpiresWithoutUpdates()
        {
            Start();
            Guid shortSession, keptSession;
            // Both sessions are opened with 1; only keptSession is refreshed, every 700 ms, four
            // times.
            Assert.True(_scheduler.OpenSession(out shortSession, 1));
            Assert.True(_scheduler.OpenSession(out keptSession, 1));
            string res;
            Assert.True(_scheduler.ProcessRequest(shortSession, "<GraphScheduler/>", "<Request Request=\"ListTasks\"/>", out res));
            for (int i = 0; i < 4; i++)
            {
                Thread.Sleep(700);
                Assert.True(_scheduler.UpdateSessionState(keptSession, 1));
            }
            // After about 2.8 s without updates the short session is gone: requests, updates and
            // closing it all fail.
            Assert.False(_scheduler.ProcessRequest(shortSession, "<GraphScheduler/>", "<Request Request=\"ListTasks\"/>", out res));
            Assert.False(_scheduler.UpdateSessionState(shortSession, 10));
            Assert.False(_scheduler.CloseSession(shortSession));
            Assert.True(_scheduler.ProcessRequest(keptSession, "<GraphScheduler/>", "<Request Request=\"ListTasks\"/>", out res));
            // Closing a live session succeeds and ends it for later requests.
            Assert.True(_scheduler.CloseSession(keptSession));
            Assert.False(_scheduler.ProcessRequest(keptSession, "<GraphScheduler/>", "<Request Request=\"ListTasks\"/>", out res));
        }
    }

    static class XmlExtensions
    {
        /// <summary>
        /// Yields each node of the untyped XmlNodeList lazily as an IEnumerable&lt;XmlNode&gt;, for
        /// Assert.Empty to check.
        /// </summary>
        internal static System.Collections.Generic.IEnumerable<XmlNode> Cast(this XmlNodeList list)
        {
            foreach (XmlNode node in list)
                yield return node;
        }
    }
}
