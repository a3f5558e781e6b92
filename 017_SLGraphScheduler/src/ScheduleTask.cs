/*
 * Holds the schedule for one Task: a single start and stop time with daily and weekly flags, plus
 * an optional list of per-weekday time ranges kept as TaskTimeDesc entries. Each instance gets a
 * fresh Guid as its Id, and State reads through to the task. The per-day list is edited through
 * SetTime(dayOfWeek, …), RemoveTime and RemoveAllTime, or directly through the list that
 * TaskTimeDescs returns.
 */
using System;
using System.Collections.Generic;



namespace SLGraphScheduler
{
    /// <summary>
    /// One weekday with its start and stop times; mutable so SetTime can update an entry in place.
    /// </summary>
    class TaskTimeDesc
    {
        DayOfWeek _dayOfWeek;
        DateTime _startTime;
        DateTime _stopTime;

        internal TaskTimeDesc(DayOfWeek dayOfWeek, DateTime startTime, DateTime stopTime)
        {
            _dayOfWeek = dayOfWeek;
            _startTime = startTime;
            _stopTime = stopTime;
        }

        internal DayOfWeek DayOfWeek
        {
            get
            {
                return _dayOfWeek;
            }
            set
            {
                _dayOfWeek = value;
            }
        }

        internal DateTime StartTime
        {
            get
            {
                return _startTime;
            }
            set
            {
                _startTime = value;
            }
        }

        internal DateTime StopTime
        {
            get
            {
                return _stopTime;
            }
            set
            {
                _stopTime = value;
            }
        }
    }
    class ScheduleTask
    {
        private Task _task;
        private DateTime _startTime;
        private DateTime _stopTime;
        private bool _bDaily;
        private Guid _id;
        private List<TaskTimeDesc> _taskTimeDescs = new List<TaskTimeDesc>();
        private bool _bWeekly;

        internal ScheduleTask(Task task, DateTime startTime, DateTime stopTime, bool bDaily, bool bWeekly)
        {
            _task = task;
            _startTime = startTime;
            _stopTime = stopTime;
            _bWeekly = bWeekly;
            _id = Guid.NewGuid();
            _bDaily = bDaily;
        }

        /// <summary>
        /// Leaves start and stop at default(DateTime) and both flags false until SetTime is called.
        /// </summary>
        internal ScheduleTask(Task task)
        {
            _task = task;
            _id = Guid.NewGuid();
        }
        internal Task Task
        {
            get
            {
                return _task;
            }
        }

        internal DateTime StartTime
        {
            get
            {
                return _startTime;
            }
        }

        internal DateTime StopTime
        {
            get
            {
                return _stopTime;
            }
        }
        internal bool Daily
        {
            get
            { 
                return _bDaily;
            }
        }

        internal Guid Id
        {
            get
            {
                return _id;
            }
        }

        internal TaskState State
        {
            get
            {
                return _task.State;
            }
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes made by callers affect this task.
        /// </summary>
        internal List<TaskTimeDesc> TaskTimeDescs
        {
            get
            {
                return (_taskTimeDescs);
            }
        }

        internal bool Weekly
        {
            get
            {
                return this._bWeekly;
            }
        }

        /// <summary>
        /// Replaces all four values at once and always returns true.
        /// </summary>
        internal bool SetTime(DateTime startTime, DateTime stopTime, bool bDaily, bool bWeekly)
        {
            _startTime = startTime;
            _stopTime = stopTime;
            _bDaily = bDaily;
            _bWeekly = bWeekly;
            return true;
        }

        /// <summary>
        /// Updates the entry for that weekday if one exists and appends one otherwise, so entries
        /// added here stay unique per day. Example: Monday 9–10 followed by Monday 8–9 leaves a
        /// single Monday entry at 8–9. Always returns true.
        /// </summary>
        internal bool SetTime(DayOfWeek dayOfWeek, DateTime startTime, DateTime stopTime)
        {
            foreach (TaskTimeDesc taskTimeDesc in this._taskTimeDescs)
            {
                if (taskTimeDesc.DayOfWeek == dayOfWeek)
                {
                    taskTimeDesc.StartTime = startTime;
                    taskTimeDesc.StopTime = stopTime;

                    return true;
                }
            }
            TaskTimeDesc timeDesc = new TaskTimeDesc(dayOfWeek, startTime, stopTime);
            this._taskTimeDescs.Add(timeDesc);
            return true;
        }

        internal void RemoveAllTime()
        {
            this._taskTimeDescs.Clear();
        }

        /// <summary>
        /// Removes the first entry for that weekday, returning right after RemoveAt so the foreach
        /// never continues over the changed list. Returns false when the day has no entry.
        /// </summary>
        internal bool RemoveTime(DayOfWeek dayOfWeek)
        {
            int i = 0;
            foreach (TaskTimeDesc timeDesc in this._taskTimeDescs)
            {

                if (timeDesc.DayOfWeek == dayOfWeek)
                {
                    this._taskTimeDescs.RemoveAt(i);
                    return true;
                }

                i++;
            }

            return false;
        }
    }
}
