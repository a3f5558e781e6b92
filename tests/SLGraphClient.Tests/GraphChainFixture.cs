/*
 * Starts the wrapper and scheduler services as child processes, waits until each accepts TCP
 * connections, then connects the client and keeps the scheduler and its localhost server for the
 * tests. A byte-range lock on a temp file is taken first and released last, so runs that use the
 * same ports take turns; the scheduler tests lock the same file. A startup failure tears down
 * whatever had already started before the error is rethrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using SLGraphClient;
using Xunit;

namespace SLGraphClient.Tests
{
    /// <summary>
    /// Runs the graph wrapper (018) and the scheduler (017) on this machine, each from its own
    /// build folder, and connects a client to the scheduler. The two services listen on fixed
    /// ports, so a file lock keeps other test runs that start them from overlapping.
    /// </summary>
    public class GraphChainFixture : IDisposable
    {
        const int WrapperPort = 8731;
        const int SchedulerPort = 8732;

        FileStream _lock;
        Process _wrapper;
        Process _scheduler;

        public SLGScheduler Scheduler { get; private set; }
        public SLGServer Server { get; private set; }

        public GraphChainFixture()
        {
            // The lock comes before any process starts, so no other run holding the lock is using
            // the ports meanwhile.
            _lock = TakeLock();
            try
            {
                _wrapper = Start("018_SLGraphWrapper", "SLGraphWrapper.exe", "-console");
                WaitForPort(WrapperPort, _wrapper);
                _scheduler = Start("017_SLGraphScheduler", "SLGraphScheduler.exe", "-console");
                WaitForPort(SchedulerPort, _scheduler);

                Scheduler = new SLGScheduler();
                // An open port doesn't yet mean the scheduler answers, so Connect and GetServer
                // are retried every 500 ms for up to 60 s.
                DateTime deadline = DateTime.Now.AddSeconds(60);
                SLGServer server = null;
                while (true)
                {
                    if (Scheduler.Connect("localhost") == SLGErrorCodes.S_OK &&
                        Scheduler.GetServer("localhost", out server) == SLGErrorCodes.S_OK)
                        break;
                    if (DateTime.Now > deadline)
                        throw new InvalidOperationException("The scheduler did not answer.");
                    Thread.Sleep(500);
                }
                Server = server;
            }
            catch
            {
                // A constructor that throws leaves no object for anyone to dispose later, so
                // started processes and the lock are released here; Dispose copes with members
                // that are still null.
                Dispose();
                throw;
            }
        }

        public void Dispose()
        {
            if (Scheduler != null)
                Scheduler.Disconnect();
            // The scheduler stops before the wrapper it was started after, and the lock is
            // released only once both are gone.
            Stop(_scheduler);
            Stop(_wrapper);
            if (_lock != null)
                _lock.Dispose();
        }

        /// <summary>The schedule's entry of the task with this name, or null.</summary>
        public static SLGScheduleTask Scheduled(SLGScheduler scheduler, string taskName)
        {
            // Refreshes the task list and the schedule first, then returns the first entry whose
            // task has this name.
            scheduler.UpdateTaskList();
            scheduler.Schedule.Update();
            System.Collections.Generic.IEnumerator<SLGScheduleTask> tasks = scheduler.Schedule.GetTaskEnumerator();
            while (tasks.MoveNext())
                if (tasks.Current.Task.Name == taskName)
                    return tasks.Current;
            return null;
        }

        // a byte-range lock: it holds between processes under Mono too, where FileShare doesn't
        static FileStream TakeLock()
        {
            string path = Path.Combine(Path.GetTempPath(), "SLGraphChain.ports.lock");
            // One stream is kept across attempts; Lock throws IOException while another process
            // holds byte 0.
            FileStream file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            DateTime deadline = DateTime.Now.AddMinutes(10);
            while (true)
            {
                try
                {
                    file.Lock(0, 1);
                    return file;
                }
                catch (IOException)
                {
                    // Retries once a second for up to ten minutes, then closes the file and
                    // rethrows the last lock error.
                    if (DateTime.Now > deadline)
                    {
                        file.Dispose();
                        throw;
                    }
                    Thread.Sleep(1000);
                }
            }
        }

        // the service's build folder: <part>/src/bin/<configuration of this test build>/
        static Process Start(string part, string exe, string arguments)
        {
            // Example: run from R/tests/SLGraphClient.Tests/bin/Debug/, the configuration is
            // Debug, the root four levels up is R, and the wrapper starts from
            // R/018_SLGraphWrapper/src/bin/Debug/SLGraphWrapper.exe.
            string testDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            string configuration = Path.GetFileName(testDir);
            string root = Path.GetFullPath(Path.Combine(testDir, "..", "..", "..", ".."));
            string dir = Path.Combine(root, part, "src", "bin", configuration);
            string path = Path.Combine(dir, exe);

            ProcessStartInfo info;
            // Under Mono the executable is started through the mono command, with its path quoted.
            if (Type.GetType("Mono.Runtime") != null)
                info = new ProcessStartInfo("mono", "\"" + path + "\" " + arguments);
            else
                info = new ProcessStartInfo(path, arguments);
            info.WorkingDirectory = dir;
            info.UseShellExecute = false;
            // a console service runs until Enter on its input; its output is read and dropped
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            Process process = Process.Start(info);
            // Reading both streams asynchronously keeps the child from blocking on a full pipe;
            // with no handler attached, the lines are discarded.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        static void WaitForPort(int port, Process process)
        {
            DateTime deadline = DateTime.Now.AddSeconds(60);
            while (true)
            {
                try
                {
                    using (TcpClient client = new TcpClient())
                    {
                        client.Connect("localhost", port);
                        return;
                    }
                }
                catch (SocketException)
                {
                    // Gives up early if the service has exited, since no listener can appear then;
                    // otherwise it tries every 300 ms for up to 60 s.
                    if (process.HasExited || DateTime.Now > deadline)
                        throw new InvalidOperationException("Nothing listens on port " + port + ".");
                    Thread.Sleep(300);
                }
            }
        }

        static void Stop(Process process)
        {
            if (process == null)
                return;
            try
            {
                // HasExited and Kill throw InvalidOperationException when there is no process to
                // act on; that case is ignored so the object is still disposed.
                if (!process.HasExited)
                {
                    process.Kill();
                    process.WaitForExit(10000);
                }
            }
            catch (InvalidOperationException)
            {
            }
            process.Dispose();
        }
    }

    /// <summary>
    /// Tests marked with this collection name share one fixture instance, created before the first
    /// of them runs and disposed after the last.
    /// </summary>
    [CollectionDefinition("Graph chain")]
    public class GraphChainCollection : ICollectionFixture<GraphChainFixture>
    {
    }
}
