using System;
using System.Threading;

namespace Common
{
    /// <summary>
    /// A worker thread that runs queued actions in order. The caller starts Thread; Add returns
    /// null when the queue is full and the action is lost.
    /// </summary>
    public class QueueThread
    {
        public readonly Thread Thread;
        public Exception LastException;

        readonly SemaphoreQueue<Action> Queue;
        volatile bool Stop;

        public QueueThread(int limit, ThreadPriority priority, bool background)
        {
            Queue = new SemaphoreQueue<Action>(limit);
            Thread = new Thread(Loop) { Priority = priority, IsBackground = background };
        }

        public object Add(Action action)
        {
            return Queue.Add(action) ? action : null;
        }

        /// <summary>
        /// Runs the action on the queue thread after everything queued before it, and waits for
        /// it. On the queue thread itself, or before the thread is started, it runs at once.
        /// </summary>
        public void Randevous(Action action)
        {
            if (Thread == System.Threading.Thread.CurrentThread || (Thread.ThreadState & ThreadState.Unstarted) != 0)
            {
                action();
                return;
            }
            using (var done = new ManualResetEvent(false))
            {
                Action run = () => { try { action(); } finally { done.Set(); } };
                while (Queue.Add(run) == false)
                    System.Threading.Thread.Sleep(1);
                done.WaitOne();
            }
        }

        /// <summary>
        /// Lets the thread run what is queued, then waits for it to end.
        /// </summary>
        public void Shutdown()
        {
            Stop = true;
            if ((Thread.ThreadState & ThreadState.Unstarted) == 0 && Thread != System.Threading.Thread.CurrentThread)
                Thread.Join();
        }

        void Loop()
        {
            Action action;
            while (true)
            {
                if (Queue.WaitForItem(out action, 50))
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        LastException = e;
                    }
                }
                else if (Stop)
                    return;
            }
        }
    }
}
