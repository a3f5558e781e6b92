/*
 * Holds one schedule entry: its task, id, time window, daily flag, state and weekday windows. Code
 * outside the assembly can only read it, because the constructor, SetTime and SetState are
 * internal. TaskTimeDescs hands out the live list rather than a copy, so entries added to or
 * removed from it change this object directly.
 */
using System;
using System.Collections.Generic;

namespace SLGraphClient
{
    /// <summary>
    /// One entry of the schedule: a task with its time window, either a date range
    /// (MinValue = open), a daily window, or weekday windows in TaskTimeDescs.
    /// </summary>
    [System.Runtime.InteropServices.Guid("6AAEFF93-C58B-49FC-ADA9-65A58DF23CC0")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ProgId("SLGraphClient.SLGScheduleTask")]
    public class SLGScheduleTask
    {
        /// <summary>
        /// Can be replaced later by SetState, so the task an entry points to is not fixed by the
        /// constructor.
        /// </summary>
        SLGTask _task;
        string _id;
        DateTime _startTime;
        DateTime _stopTime;
        bool _daily;
        SLGTaskState _state;
        /// <summary>
        /// Created empty and never reassigned; only its contents change.
        /// </summary>
        List<SLGTaskTimeDesc> _taskTimeDescs = new List<SLGTaskTimeDesc>();

        internal SLGScheduleTask(SLGTask task, string id)
        {
            _task = task;
            _id = id;
        }

        public SLGTask Task
        {
            get { return _task; }
        }

        // the schedule entry's GUID
        public string Id
        {
            get { return _id; }
        }

        public DateTime StartTime
        {
            get { return _startTime; }
        }

        public DateTime StopTime
        {
            get { return _stopTime; }
        }

        public bool Daily
        {
            get { return _daily; }
        }

        public SLGTaskState State
        {
            get { return _state; }
        }

        public List<SLGTaskTimeDesc> TaskTimeDescs
        {
            get { return _taskTimeDescs; }
        }

        /// <summary>
        /// Stores the three values as given, without checking that start precedes stop, and leaves
        /// TaskTimeDescs untouched.
        /// </summary>
        internal void SetTime(DateTime startTime, DateTime stopTime, bool daily)
        {
            _startTime = startTime;
            _stopTime = stopTime;
            _daily = daily;
        }

        /// <summary>
        /// Replaces the task reference together with the state, so one call can point the entry at
        /// a different task object.
        /// </summary>
        internal void SetState(SLGTask task, SLGTaskState state)
        {
            _task = task;
            _state = state;
        }
    }
}
