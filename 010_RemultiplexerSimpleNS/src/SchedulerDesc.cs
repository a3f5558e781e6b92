using System;
using SLGraphClient;

namespace RemultiplexerSimpleNS
{
    /// <summary>
    /// The graph scheduler this program works with: its address and the client's connection to it.
    /// </summary>
    public class SchedulerDesc
    {
        private SLGScheduler _scheduler = new SLGScheduler();
        private string _address;

        /// <summary>
        /// A local scheduler is reached at "localhost" (the only one the program asks for).
        /// </summary>
        public SchedulerDesc(bool isLocal)
        {
            _address = isLocal ? "localhost" : string.Empty;
        }

        public SLGScheduler Scheduler
        {
            get { return _scheduler; }
        }

        /// <summary>
        /// Throws with the Scheduler_UnableToConnect text when the scheduler can't be reached.
        /// </summary>
        public void Connect()
        {
            if (_scheduler.Connect(_address) != HR.S_OK)
            {
                throw new InvalidOperationException(StringResources.Scheduler_UnableToConnect);
            }
        }

        public void Disconnect()
        {
            if (_scheduler.IsConnected)
            {
                _scheduler.Disconnect();
            }
        }
    }
}
