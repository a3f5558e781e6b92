 /*
  * Snapshot of a graph's schedule task, used to remove and later recreate it. A task is stored
  * either as the per-day TaskTimeDescs list or as one StartTime/StopTime pair with the Daily flag.
  * The unused form stays empty or at the default DateTime.
  */
 using System;
using System.Collections.Generic;
using SLGraphClient;

namespace SLStreamCapture
{
    public class ScheduleTaskDesc
    {
        private bool m_bDaily;

        public bool Daily
        {
            get { return m_bDaily; }
            set { m_bDaily = value; }
        }
        private DateTime m_startTime = new DateTime();

        public DateTime StartTime
        {
            get { return m_startTime; }
            set { m_startTime = value; }
        }

        private DateTime m_stopTime = new DateTime();

        public DateTime StopTime
        {
            get { return m_stopTime; }
            set { m_stopTime = value; }
        }
        private string m_graphName = "";

        public string GraphName
        {
            get { return m_graphName; }
            set { m_graphName = value; }
        }

        List<SLGTaskTimeDesc> _taskTimeDesc = new List<SLGTaskTimeDesc>();
        /// <summary>
        /// Get-only; callers fill the list in place.
        /// </summary>
        public List<SLGTaskTimeDesc> TaskTimeDescs
        {
            get { return _taskTimeDesc; }
        }
    }
}
