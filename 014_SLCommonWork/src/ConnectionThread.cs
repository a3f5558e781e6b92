/*
 * Worker thread that connects lazily before running queued actions and drops the connection when
 * an action errors or overruns. Call either queues a connect attempt or passes the action on to
 * the base queue. DoConnect and DoDisconnect are queued with Invoke. Connected, Busy and Timeout
 * are updated on the application dispatcher, where ConnectionChanged then fires. Subclasses supply
 * Connect and Disconnect.
 */
using System;
using Common;
using EvveVex;
using ComWrappers = SLCommonWork.ComWrappers;

namespace SLCommonWork
    {
    public class ConnectionThread : NotifyThread
        {
        public bool Connected;
        public bool Active;
        public volatile bool Timeout;
        public volatile string ErrorText;
        public Action ConnectionChanged;
        ComWrappers.IErrInfo Connection;
        public ConnectionThread(string name = null, System.Threading.ThreadPriority priority = System.Threading.ThreadPriority.BelowNormal) : base(name, priority) { }
        protected virtual ComWrappers.IErrInfo Connect() { return new ComWrappers.ErrInfo("Empty"); }
        protected virtual void Disconnect() { }
        void OnConnectionChanged()
            {
            ConnectionChanged?.Invoke();
            }
        /// <summary>
        /// Inactive threads drop calls. While disconnected, the call itself is discarded and only
        /// triggers a connect attempt. At most one attempt is made per 10 seconds, and only when
        /// IsBusy is false.
        /// </summary>
        public void Call(string action, Action execute, Action notify, bool candrop)
            {
            if (!Active)
                return;
            if (!Connected)
                {
                DateTimeOffset now = DateTimeOffset.Now;
                if (now - LastCall < TimeSpan.FromSeconds(10))
                    return;
                if (IsBusy)
                    return;
                LastCall = now;
                Invoke(DoConnect);
                return;
                }
            // If an action has been running more than 2 seconds past LastCall, the call is
            // dropped. Timeout then makes Execute disconnect once the current action returns.
            if (Busy)
                {
                DateTimeOffset now = DateTimeOffset.Now;
                if (now - LastCall > TimeSpan.FromSeconds(2))
                    {
                    Timeout = true;
                    return;
                    }
                }
            base.Call(action, execute, notify, candrop);
            }
        void DoConnect()
            {
            Connection = Connect();
            // On failure Connected stays false, and a Call at least 10 seconds later retries.
            if (!Connection.Valid)
                {
                ErrorText = Connection.ErrorReport();
                return;
                }
            AppDispatcher.BeginInvoke(delegate
                {
                Connected = true;
                LastCall = DateTimeOffset.Now;
                OnConnectionChanged();
                });
            }
        void DoDisconnect()
            {
            // The reason is chosen in order: exit, connection error, timeout, then plain
            // disconnect.
            ErrorText = !Active ? "Exit" : Connection.LastError ? Connection.ErrorReport() : Timeout ? "Timeout" : "Disconnect";
            Disconnect();
            AppDispatcher.BeginInvoke(delegate
                {
                Connected = Busy = Timeout = false;
                Clear();
                OnConnectionChanged();
                });
            }
        protected override void Execute(string action, Action execute)
            {
            base.Execute(action, execute);
            // The disconnect runs right after the action that raised an error or overran, on the
            // same thread.
            if (Connection.LastError || Timeout)
                {
                DoDisconnect();
                }
            }
        protected override void Notify(string action, Action notify)
            {
            // Notifications of a failed or timed-out action are suppressed.
            if (Connection.LastError || Timeout)
                return;
            base.Notify(action, notify);
            }
        public void Exit()
            {
            Active = false;
            if (Connected)
                {
                // A running action cannot be interrupted, so Timeout is set instead and that
                // action's Execute performs the disconnect.
                if (!Busy)
                    Invoke(DoDisconnect);
                else
                    Timeout = true;
                Spin.SpinUntil(() => !Connected, 1);
                }
            base.Exit();
            }
        }
    }
