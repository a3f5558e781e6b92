using System;
using System.Collections.Generic;
using System.Threading;
using EvveVex;

namespace SLCommonWork
    {
    /// <summary>
    /// A worker thread for calls that may block (COM servers, devices): Call runs execute on the
    /// worker, then notify on the UI thread. While a call is busy, a call that can be dropped is
    /// dropped.
    /// </summary>
    public class NotifyThread
        {
        public readonly string Name;
        public DateTimeOffset LastCall;
        /// <summary>
        /// A call was started and its notify has not run yet.
        /// </summary>
        public volatile bool Busy;
        readonly Queue<Action> Queue = new Queue<Action>();
        readonly Thread Thread;
        bool Running;
        bool Exiting;
        /// <summary>
        /// Work is queued or running on the worker.
        /// </summary>
        public bool IsBusy { get { lock (Queue) return Running || Queue.Count > 0; } }
        public NotifyThread(string name = null, ThreadPriority priority = ThreadPriority.BelowNormal)
            {
            Name = name;
            Thread = new Thread(Loop) { Name = name, Priority = priority, IsBackground = true };
            }
        /// <summary>
        /// Runs first on the worker, which starts with the first queued work (after the derived
        /// constructors).
        /// </summary>
        protected virtual void LoopStarted() { }
        void Loop()
            {
            LoopStarted();
            while (true)
                {
                Action action;
                lock (Queue)
                    {
                    Running = false;
                    while (Queue.Count == 0 && !Exiting)
                        Monitor.Wait(Queue);
                    if (Queue.Count == 0)
                        return;
                    action = Queue.Dequeue();
                    Running = true;
                    }
                action();
                }
            }
        /// <summary>
        /// Queues the action on the worker.
        /// </summary>
        public void Invoke(Action action)
            {
            lock (Queue)
                {
                Queue.Enqueue(action);
                Monitor.Pulse(Queue);
                if (Thread.ThreadState.HasFlag(ThreadState.Unstarted))
                    Thread.Start();
                }
            }
        /// <summary>
        /// Drops the work not started yet.
        /// </summary>
        public void Clear()
            {
            lock (Queue)
                Queue.Clear();
            }
        public void Call(string action, Action execute, Action notify, bool canDrop)
            {
            if (canDrop && Busy)
                return;
            Busy = true;
            LastCall = DateTimeOffset.Now;
            Invoke(() =>
                {
                Execute(action, execute);
                if (notify == null)
                    Busy = false;
                else
                    AppDispatcher.BeginInvoke(() =>
                        {
                        Notify(action, notify);
                        Busy = false;
                        });
                });
            }
        /// <summary>
        /// Runs the execute part of a call, on the worker.
        /// </summary>
        protected virtual void Execute(string action, Action execute)
            {
            execute?.Invoke();
            }
        /// <summary>
        /// Runs the notify part of a call, on the UI thread.
        /// </summary>
        protected virtual void Notify(string action, Action notify)
            {
            notify();
            }
        /// <summary>
        /// Ends the worker once the queued work is done, and waits for it.
        /// </summary>
        public void Exit()
            {
            lock (Queue)
                {
                Exiting = true;
                Monitor.Pulse(Queue);
                }
            if (Thread != Thread.CurrentThread && !Thread.ThreadState.HasFlag(ThreadState.Unstarted))
                Thread.Join();
            }
        }

    /// <summary>
    /// A worker thread that runs Step every interval milliseconds until Exit; a step is skipped
    /// while work is still queued or running.
    /// </summary>
    public class StepThread : NotifyThread
        {
        public Action Step;
        readonly Timer Timer;
        public StepThread(string name = null, ThreadPriority priority = ThreadPriority.BelowNormal, int interval = 100) : base(name, priority)
            {
            Timer = new Timer(_ => { if (!IsBusy) Invoke(() => Step?.Invoke()); }, null, interval, interval);
            }
        public new void Exit()
            {
            Timer.Dispose();
            base.Exit();
            }
        }
    }
