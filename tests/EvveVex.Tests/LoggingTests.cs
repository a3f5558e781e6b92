/*
 * Checks the logging pipeline end to end. Static categories and messages are registered with
 * module and group names, a target saved against one category is applied, and events sent to
 * LogManager.Manager are delivered off the test thread to RecordingTarget, whose static list the
 * test polls. A second test restores a saved target whose type is not named and expects the debug
 * target type. The QueueThread tests cover in-order execution, rendezvous, draining on Shutdown, a
 * full queue that rejects actions, and an action that throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Common;
using Xunit;

namespace EvveVex.Tests
{
    /// <summary>
    /// Log target that keeps every delivered event so the test thread can inspect what the manager
    /// handed on.
    /// </summary>
    public class RecordingTarget : LogTarget
    {
        /// <summary>
        /// Static, so it lives for the whole test process and collects events from every
        /// RecordingTarget instance; all access goes through lock(Events) because Add runs off the
        /// test thread.
        /// </summary>
        public static readonly List<LogEvent> Events = new List<LogEvent>();
        public static string OpenedWith;

        public override void Open(IItem settings)
        {
            base.Open(settings);
            // Keeps the settings as XML text so the test can check that the "File" member set on
            // the save info reached Open.
            OpenedWith = ItemToXml.ToXmlString(settings);
        }

        public override void Add(LogEvent e)
        {
            lock (Events) Events.Add(e);
        }
    }

    public class LoggingTests
    {
        static readonly LogCategory Network = new LogCategory("#Network");
        static readonly LogMessage Connected = new LogMessage("#Connected", Network);
        static readonly LogMessage Urgent = new LogMessage("#Failure", LogCategory.Urgent);

        static bool WaitFor(Func<bool> condition)
        {
            // Polls up to 200 times with 10 ms sleeps, about two seconds, then checks once more so
            // the result reflects the last state and not the loop counter.
            for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(10);
            return condition();
        }

        [Fact]
        public void MessagesReachTheTargetsOfTheirCategories()
        {
            // what AppInfo's scan does for the static fields
            LogCategory.Urgent.StaticFieldNotify("EvveVex", "EvveVex.LogCategory", "Urgent");
            Network.StaticFieldNotify("Tests", "Tests.Log", "Network");
            Connected.StaticFieldNotify("Tests", "Tests.Log", "Connected");
            Urgent.StaticFieldNotify("Tests", "Tests.Log", "Urgent");
            AppLogCategories.Instance.ApplyData();

            var save = new LogTargetSaveInfo<RecordingTarget>("Recorder 1");
            // "Unknown.Category" names nothing registered; the assert below shows it is dropped,
            // leaving only the network category.
            save.Categories.Str = "Tests.Log.Network, Unknown.Category";
            save.Settings.FindOrCreateMember("File").Str = "log.txt";
            Assert.Equal("Tests.Log.Network", save.Categories.Str);
            LogTargets.Instance.AddSaveInfo(save);
            save.ApplyData();
            LogManager.Manager.ApplyData();

            // Connected is enabled because the recorder lists its category; no target lists
            // Urgent's category, so Urgent stays disabled.
            Assert.True(Connected.Enabled);
            Assert.False(Urgent.Enabled);
            Assert.Equal("Tests/Tests.Log.Connected", Connected.Location);

            // The Urgent event is sent anyway; the count of exactly two recorded events below
            // shows it is not delivered.
            LogManager.Manager.Add(new LogManager.Event(null, Urgent));
            // The Connected event is kept so that its Close() can be sent as a second event that
            // refers back to it.
            var open = new LogManager.Event(null, Connected);
            LogManager.Manager.Add(open);
            LogManager.Manager.Add(open.Close());

            Assert.True(WaitFor(() => { lock (RecordingTarget.Events) return RecordingTarget.Events.Count == 2; }));
            // Extra wait after the count reaches two, so that a late third event would still show
            // up in the count check.
            Thread.Sleep(50);
            lock (RecordingTarget.Events)
            {
                Assert.Equal(2, RecordingTarget.Events.Count);
                Assert.Equal(LogEvent.KindEnum.Close, RecordingTarget.Events[1].Kind);
                // The close event carries the opening event's Id as its ParentId.
                Assert.Equal(open.Id, RecordingTarget.Events[1].ParentId);
                Assert.Equal("Connected", RecordingTarget.Events[0].Message.Default);
            }
            Assert.Contains("log.txt", RecordingTarget.OpenedWith);
            Assert.True(save.Valid);
            // A LostCount of zero shows that no event was dropped on the way.
            Assert.Equal(0, LogManager.Manager.LostCount);
        }
    }

    public class LogTargetRestoreTests
    {
        [Fact]
        public void SavedTargetOfUnknownTypeBecomesTheDebugTarget()
        {
            Assert.NotNull(LogTargets.Instance);
            // Saved XML with one target entry that names no type, only its value "Gone 2" and a
            // category.
            var saved = ItemToXml.Parse("<item><item value=\"Gone 2\" Categories=\"EvveVex.LogCategory.Urgent\" /></item>");
            var list = new SaveInfoList<LogTarget, LogTargetTypeInfo, LogTargetSaveInfo>();

            list.SetFrom(saved);

            var target = Assert.Single(list);
            Assert.Equal("Gone 2", target.Str);
            // The unnamed type falls back to the OutDebugLogTarget type info, while the saved name
            // is kept.
            Assert.Same(LogTargetTypeInfo<OutDebugLogTarget>.Instance, target.TypeInfo);
        }
    }

    public class QueueThreadTests
    {
        [Fact]
        public void ActionsRunInOrderAndShutdownDrains()
        {
            // Capacity is 100 and the thread is not started yet, so the first 50 actions only
            // queue up.
            var q = new QueueThread(100, ThreadPriority.Normal, true);
            var list = new List<int>();
            for (int i = 0; i < 50; i++)
            {
                int n = i;
                // Each action sleeps 0, 1 or 2 ms (n % 3) so that uneven run times would expose
                // any reordering; n copies i so each closure keeps its own value.
                Assert.NotNull(q.Add(() => { Thread.Sleep(n % 3); list.Add(n); }));
            }
            q.Thread.Start();
            int count = -1;
            // Randevous runs count = list.Count on the queue thread after the earlier actions, so
            // count reads 50 only once all of them have run.
            q.Randevous(() => count = list.Count);
            Assert.Equal(50, count);
            for (int i = 50; i < 80; i++)
            {
                int n = i;
                q.Add(() => list.Add(n));
            }
            // Shutdown returns only after the 30 actions added last have run and the thread has
            // stopped, as the next two asserts check.
            q.Shutdown();
            Assert.False(q.Thread.IsAlive);
            Assert.Equal(Enumerable.Range(0, 80), list);
        }

        [Fact]
        public void FullQueueLosesTheActionAndAFailingActionDoesNotStopIt()
        {
            // Capacity is 2: the first two Add calls return non-null and the third returns null,
            // because the thread has not started and nothing has been taken off the queue.
            var q = new QueueThread(2, ThreadPriority.Normal, true);
            Assert.NotNull(q.Add(() => { throw new InvalidOperationException("x"); }));
            bool ran = false;
            Assert.NotNull(q.Add(() => ran = true));
            Assert.Null(q.Add(() => { }));
            q.Thread.Start();
            // The throwing action runs first; the second still runs, and the exception is kept in
            // LastException instead of ending the thread.
            q.Shutdown();
            Assert.True(ran);
            Assert.IsType<InvalidOperationException>(q.LastException);
        }
    }
}
