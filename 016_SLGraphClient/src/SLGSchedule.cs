/*
 * Keeps the client's copy of the scheduler's schedule as a list of SLGScheduleTask entries, all
 * addressed through one Schedule object string. Update rebuilds the list from a ListTasks reply
 * and reuses each object whose Id matches, ignoring case. The add, modify and remove methods send
 * their request first and change local entries only when the scheduler accepts it. Every request
 * clears _errorInfo first, so GetLastErrorInfo reports the latest call. DateTime.MinValue means
 * "no time" throughout, and such times are left out of requests.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SLStreamCapture;

namespace SLGraphClient
{
    /// <summary>
    /// The scheduler's schedule: the entries that say when each task runs.
    /// </summary>
    [System.Runtime.InteropServices.Guid("4A53ADEB-7C3B-425F-9593-8A90B873E31D")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ProgId("SLGraphClient.SLGSchedule")]
    public class SLGSchedule : ISLGSupportErrorInfo
    {
        SLGScheduler _scheduler;
        /// <summary>
        /// Rebuilt by Update, extended by AddTask and AddTask2, and pruned by RemoveTask,
        /// RemoveLocal and Clear.
        /// </summary>
        List<SLGScheduleTask> _tasks = new List<SLGScheduleTask>();
        string _xmlObjString;
        ErrorInfo _errorInfo = new ErrorInfo();

        internal SLGSchedule(SLGScheduler scheduler)
        {
            _scheduler = scheduler;
            _xmlObjString = XmlRequest.Build(XmlTags.Schedule);
        }

        public IEnumerator<SLGScheduleTask> GetTaskEnumerator()
        {
            return _tasks.GetEnumerator();
        }

        /// <summary>
        /// Refreshes the entries (ListTasks), keeping the objects of entries still listed.
        /// </summary>
        public int Update()
        {
            // Clearing first means a later GetLastErrorInfo describes only this request.
            _errorInfo.Clear();
            string result;
            if (!_scheduler.ProcessRequest(_xmlObjString, XmlRequest.BuildRequest(XmlTags.ListTasks), out result, _errorInfo))
                return SLGErrorCodes.E_FAIL;

            // Collects into a fresh list so that entries no longer listed drop out. FindTask still
            // searches the old list during the loop, and _tasks is unchanged if an exception
            // escapes midway.
            List<SLGScheduleTask> tasks = new List<SLGScheduleTask>();
            foreach (XmlNode xmlTask in XmlRequest.GetResult(result).ChildNodes)
            {
                if (!XmlRequest.IsElement(xmlTask, XmlTags.Task))
                    continue;
                string id = XmlRequest.GetString(xmlTask, XmlTags.Id);
                // An entry is skipped when it has no Id, or when its task name does not resolve to
                // a known task.
                SLGTask task = _scheduler.GetTaskByName(XmlRequest.GetString(xmlTask, XmlTags.Task));
                if (id == null || task == null)
                    continue;

                // Reusing the existing object keeps references held by callers valid, and these
                // are updated in place.
                SLGScheduleTask scheduleTask = FindTask(id);
                if (scheduleTask == null)
                    scheduleTask = new SLGScheduleTask(task, id);
                scheduleTask.SetState(task, SLGScheduler.ParseTaskState(XmlRequest.GetString(xmlTask, XmlTags.State)));
                scheduleTask.SetTime(XmlRequest.GetTime(xmlTask, XmlTags.StartTime),
                    XmlRequest.GetTime(xmlTask, XmlTags.StopTime),
                    XmlRequest.GetString(xmlTask, XmlTags.Daily) == "1");
                // Weekday windows are rebuilt from the reply each time, so windows that were
                // removed on the scheduler disappear here too.
                scheduleTask.TaskTimeDescs.Clear();
                foreach (XmlNode xmlDesc in xmlTask.ChildNodes)
                {
                    if (XmlRequest.IsElement(xmlDesc, XmlTags.TaskTimeDesc))
                    {
                        // A missing DayOfWeek attribute falls back to Monday. Enum.Parse throws on
                        // an unknown name, which ends Update before _tasks is replaced.
                        DayOfWeek day = DayOfWeek.Monday;
                        string dayName = XmlRequest.GetString(xmlDesc, XmlTags.DayOfWeek);
                        if (dayName != null)
                            day = (DayOfWeek)Enum.Parse(typeof(DayOfWeek), dayName);
                        scheduleTask.TaskTimeDescs.Add(new SLGTaskTimeDesc(day,
                            XmlRequest.GetTime(xmlDesc, XmlTags.StartTime),
                            XmlRequest.GetTime(xmlDesc, XmlTags.StopTime)));
                    }
                }
                tasks.Add(scheduleTask);
            }
            // Replaced only after the whole reply was processed.
            _tasks.Clear();
            _tasks.AddRange(tasks);
            return SLGErrorCodes.S_OK;
        }

        private SLGScheduleTask FindTask(string id)
        {
            foreach (SLGScheduleTask task in _tasks)
            {
                // String.Compare with ignoreCase true, so Ids differing only in letter case count
                // as the same entry.
                if (String.Compare(task.Id, id, true) == 0)
                    return task;
            }
            return null;
        }

        /// <summary>
        /// Schedules the task from start to stop; MinValue leaves that side open, so
        /// MinValue..MinValue runs the task at once and until it is removed. With daily set only
        /// the times of day count, every day.
        /// </summary>
        public int AddTask(SLGTask task, DateTime startTime, DateTime stopTime, bool daily, out SLGScheduleTask scheduleTask)
        {
            scheduleTask = null;
            if (task == null)
                return SLGErrorCodes.E_INVALIDARG;

            XmlDocument request = XmlRequest.CreateRequest(XmlTags.AddTask);
            // Null lists make AppendTime write neither Weekly nor any TaskTimeDesc.
            AppendTime(request, XmlTags.Task, task.Name, startTime, stopTime, daily, null, null, null);
            // Null both when the scheduler refuses and when its reply carries no Task Id.
            string id = SendAddTask(request);
            if (id == null)
                return SLGErrorCodes.E_FAIL;

            scheduleTask = new SLGScheduleTask(task, id);
            // The local entry takes the requested times, not times read back from the reply.
            scheduleTask.SetTime(startTime, stopTime, daily);
            _tasks.Add(scheduleTask);
            return SLGErrorCodes.S_OK;
        }

        /// <summary>
        /// Schedules the task on weekdays: entry i runs on dayOfWeeks[i] from startTimes[i] to
        /// stopTimes[i].
        /// </summary>
        public int AddTask2(SLGTask task, List<DayOfWeek> dayOfWeeks, List<DateTime> startTimes,
            List<DateTime> stopTimes, out SLGScheduleTask scheduleTask)
        {
            scheduleTask = null;
            // CheckTimes needs three non-null lists of equal length, and empty lists pass. For
            // example, 2 days, 2 start times and 1 stop time give E_INVALIDARG.
            if (task == null || !CheckTimes(dayOfWeeks, startTimes, stopTimes))
                return SLGErrorCodes.E_INVALIDARG;

            XmlDocument request = XmlRequest.CreateRequest(XmlTags.AddTask);
            // With MinValue start and stop and daily false, the Task element carries only the task
            // name, Weekly and the windows.
            AppendTime(request, XmlTags.Task, task.Name, DateTime.MinValue, DateTime.MinValue, false,
                dayOfWeeks, startTimes, stopTimes);
            string id = SendAddTask(request);
            if (id == null)
                return SLGErrorCodes.E_FAIL;

            scheduleTask = new SLGScheduleTask(task, id);
            SetTimeDescs(scheduleTask, dayOfWeeks, startTimes, stopTimes);
            _tasks.Add(scheduleTask);
            return SLGErrorCodes.S_OK;
        }

        public int ModifyTask(SLGScheduleTask scheduleTask, DateTime startTime, DateTime stopTime, bool daily)
        {
            if (scheduleTask == null)
                return SLGErrorCodes.E_INVALIDARG;

            XmlDocument request = XmlRequest.CreateRequest(XmlTags.ModifyTask);
            // Keyed by the entry Id, where AddTask uses the task name.
            AppendTime(request, XmlTags.Id, scheduleTask.Id, startTime, stopTime, daily, null, null, null);
            if (!Send(request))
                return SLGErrorCodes.E_FAIL;

            scheduleTask.SetTime(startTime, stopTime, daily);
            // A plain time change also drops any weekday windows, turning a weekly entry into a
            // single window.
            scheduleTask.TaskTimeDescs.Clear();
            return SLGErrorCodes.S_OK;
        }

        public int ModifyTask2(SLGScheduleTask scheduleTask, List<DayOfWeek> dayOfWeeks, List<DateTime> startTimes,
            List<DateTime> stopTimes)
        {
            if (scheduleTask == null || !CheckTimes(dayOfWeeks, startTimes, stopTimes))
                return SLGErrorCodes.E_INVALIDARG;

            XmlDocument request = XmlRequest.CreateRequest(XmlTags.ModifyTask);
            AppendTime(request, XmlTags.Id, scheduleTask.Id, DateTime.MinValue, DateTime.MinValue, false,
                dayOfWeeks, startTimes, stopTimes);
            if (!Send(request))
                return SLGErrorCodes.E_FAIL;

            SetTimeDescs(scheduleTask, dayOfWeeks, startTimes, stopTimes);
            return SLGErrorCodes.S_OK;
        }

        public int RemoveTask(SLGScheduleTask scheduleTask)
        {
            if (scheduleTask == null)
                return SLGErrorCodes.E_INVALIDARG;

            XmlDocument request = XmlRequest.CreateRequest(XmlTags.RemoveTask);
            // Only the Id is needed, so the element is built directly instead of through
            // AppendTime.
            XmlNode xmlTask = request.DocumentElement.AppendChild(request.CreateElement(XmlTags.Task));
            XmlHelper.AppendAttribute(xmlTask, XmlTags.Id, scheduleTask.Id);
            if (!Send(request))
                return SLGErrorCodes.E_FAIL;

            // Removed locally only after the scheduler accepted.
            _tasks.Remove(scheduleTask);
            return SLGErrorCodes.S_OK;
        }

        public int GetLastErrorInfo(out int code, out string description, out string details)
        {
            return SLGScheduler.GetLastErrorInfo(_scheduler, _errorInfo, out code, out description, out details);
        }

        // the scheduler deleted the task together with its entries
        internal void RemoveLocal(SLGTask task)
        {
            // Drops every entry of that task with no request sent, since the scheduler already
            // removed them.
            _tasks.RemoveAll(delegate(SLGScheduleTask scheduleTask) { return scheduleTask.Task == task; });
        }

        /// <summary>
        /// Local only; no request is sent.
        /// </summary>
        internal void Clear()
        {
            _tasks.Clear();
        }

        private static bool CheckTimes(List<DayOfWeek> dayOfWeeks, List<DateTime> startTimes, List<DateTime> stopTimes)
        {
            return dayOfWeeks != null && startTimes != null && stopTimes != null &&
                dayOfWeeks.Count == startTimes.Count && dayOfWeeks.Count == stopTimes.Count;
        }

        private static void SetTimeDescs(SLGScheduleTask scheduleTask, List<DayOfWeek> dayOfWeeks,
            List<DateTime> startTimes, List<DateTime> stopTimes)
        {
            // Clears the single start and stop window before adding the weekday windows, the same
            // shape Update reads back for weekly entries.
            scheduleTask.SetTime(DateTime.MinValue, DateTime.MinValue, false);
            scheduleTask.TaskTimeDescs.Clear();
            for (int i = 0; i < dayOfWeeks.Count; i++)
                scheduleTask.TaskTimeDescs.Add(new SLGTaskTimeDesc(dayOfWeeks[i], startTimes[i], stopTimes[i]));
        }

        /// <summary>
        /// Appends &lt;Task key="value" StartTime StopTime Daily Weekly&gt; with one TaskTimeDesc
        /// per weekday window to the request.
        /// </summary>
        private static void AppendTime(XmlDocument request, string keyName, string keyValue,
            DateTime startTime, DateTime stopTime, bool daily,
            List<DayOfWeek> dayOfWeeks, List<DateTime> startTimes, List<DateTime> stopTimes)
        {
            XmlNode xmlTask = request.DocumentElement.AppendChild(request.CreateElement(XmlTags.Task));
            XmlHelper.AppendAttribute(xmlTask, keyName, keyValue);
            // A MinValue side is left out, which leaves that side of the window open.
            if (startTime != DateTime.MinValue)
                XmlHelper.AppendAttribute(xmlTask, XmlTags.StartTime, XmlRequest.TimeToString(startTime));
            if (stopTime != DateTime.MinValue)
                XmlHelper.AppendAttribute(xmlTask, XmlTags.StopTime, XmlRequest.TimeToString(stopTime));
            if (daily)
                XmlHelper.AppendAttribute(xmlTask, XmlTags.Daily, "1");
            // The Weekly flag and windows are written only when lists are given; both weekly
            // callers pass lists of equal length.
            if (dayOfWeeks == null)
                return;

            XmlHelper.AppendAttribute(xmlTask, XmlTags.Weekly, "1");
            for (int i = 0; i < dayOfWeeks.Count; i++)
            {
                XmlNode xmlDesc = xmlTask.AppendChild(request.CreateElement(XmlTags.TaskTimeDesc));
                // Enum names such as "Tuesday" are written here, the same form Update parses back.
                XmlHelper.AppendAttribute(xmlDesc, XmlTags.DayOfWeek, dayOfWeeks[i].ToString());
                if (startTimes[i] != DateTime.MinValue)
                    XmlHelper.AppendAttribute(xmlDesc, XmlTags.StartTime, XmlRequest.TimeToString(startTimes[i]));
                if (stopTimes[i] != DateTime.MinValue)
                    XmlHelper.AppendAttribute(xmlDesc, XmlTags.StopTime, XmlRequest.TimeToString(stopTimes[i]));
            }
        }

        private bool Send(XmlDocument request)
        {
            _errorInfo.Clear();
            string result;
            // The reply text is discarded; only success matters to these callers.
            return _scheduler.ProcessRequest(_xmlObjString, XmlHelper.WriteToString(request), out result, _errorInfo);
        }

        // returns the new entry's Id, or null when the scheduler refused
        private string SendAddTask(XmlDocument request)
        {
            _errorInfo.Clear();
            string result;
            if (!_scheduler.ProcessRequest(_xmlObjString, XmlHelper.WriteToString(request), out result, _errorInfo))
                return null;
            // The new Id is read from the first Task element of the result.
            XmlNode xmlTask = XmlHelper.GetFirtsElementByName(XmlRequest.GetResult(result).ChildNodes, XmlTags.Task);
            return xmlTask == null ? null : XmlRequest.GetString(xmlTask, XmlTags.Id);
        }
    }
}
