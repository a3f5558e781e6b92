 /*
  * Builds display strings for a schedule task's start and stop times. Tasks with per-day
  * descriptors are tested with IsWeekly: a uniform weekday/weekend pattern is shown as times only,
  * joined with "/" when both parts exist; otherwise the first descriptor is shown. Tasks with a
  * single start/stop pair use the full DateTime text.
  */
 using System;
using System.Collections.Generic;
using SLGraphClient;
using System.Windows.Forms;

namespace SLStreamCapture
{
    public class TaskTimeHelper{
        public static void GetStartStopTimeString(SLGScheduleTask task, out string startTimeStr, out string stopTimeStr)
		{
			startTimeStr = string.Empty;
			stopTimeStr = string.Empty;
			TimeSpan intervalSpan = new TimeSpan();
			if (task.TaskTimeDescs.Count > 0)
			{
				List<DayOfWeek> temp_DayOfWeekList = new List<DayOfWeek>();
				List<DateTime> temp_DateTimeList_Start = new List<DateTime>();
				List<DateTime> temp_DateTimeList_Stop = new List<DateTime>();
				foreach (SLGTaskTimeDesc desc in task.TaskTimeDescs)
				{
					temp_DayOfWeekList.Add(desc.DayOfWeek);
					temp_DateTimeList_Start.Add(desc.StartTime);
					temp_DateTimeList_Stop.Add(desc.StopTime);
				}
				bool b1, b2;
				DateTime time1_Start, time1_Stop, time2_Start, time2_Stop;
				if (IsWeekly(temp_DayOfWeekList, temp_DateTimeList_Start, temp_DateTimeList_Stop, out b1, out b2, out time1_Start, out time1_Stop, out time2_Start, out time2_Stop))
				{
					if (b1 && b2)
					{
						startTimeStr = string.Format("{0}/{1}", time1_Start.ToString("HH:mm:ss"), time2_Start.ToString("HH:mm:ss"));
						stopTimeStr = string.Format("{0}/{1}", time1_Stop.ToString("HH:mm:ss"), time2_Stop.ToString("HH:mm:ss"));
					}
					else if (b1)
					{
						if (time1_Start > time1_Stop)
						{
							intervalSpan = new TimeSpan(1, 0, 0, 0);
						}
						startTimeStr = time1_Start.ToString("HH:mm:ss");
						stopTimeStr = (time1_Stop + intervalSpan).ToString("HH:mm:ss");
					}
					else if (b2)
					{
						if (time2_Start > time2_Stop)
						{
							intervalSpan = new TimeSpan(1, 0, 0, 0);
						}
						startTimeStr = time2_Start.ToString("HH:mm:ss");
						stopTimeStr = (time2_Stop + intervalSpan).ToString("HH:mm:ss");
					}
				}
				else
				{
					if (temp_DateTimeList_Start[0] > temp_DateTimeList_Stop[0])
					{
						intervalSpan = new TimeSpan(1, 0, 0, 0);
					}
					startTimeStr = temp_DateTimeList_Start[0].ToString("HH:mm:ss");
					stopTimeStr = (temp_DateTimeList_Stop[0] + intervalSpan).ToString("HH:mm:ss");
				}
			}
			else
			{
				// A stop earlier than the start means the task runs into the next day. Start 23:00
				// and stop 01:00 on the same date shows the stop on the following date.
				if (task.StartTime > task.StopTime)
				{
					intervalSpan = new TimeSpan(1, 0, 0, 0);
				}
				startTimeStr = task.StartTime.ToString();
				stopTimeStr = (task.StopTime + intervalSpan).ToString();
			}
		}
		
		/// <summary>
		/// Returns true only for 7, 5 or 2 entries where all weekday entries share one start/stop
		/// pair and all Saturday/Sunday entries share another. Mon–Fri at 08:00–17:00 gives true
		/// with bWd set and bWe clear. The days themselves are not checked, so two weekday entries
		/// with equal times also give true. Out times left unset hold DateTime.Now. The time lists
		/// must be at least as long as dayOfWeeks.
		/// </summary>
		public static bool IsWeekly(List<DayOfWeek> dayOfWeeks, List<DateTime> startTimes, List<DateTime> stopTimes, out bool bWd, out bool bWe,
		                            out DateTime wdStartTime, out DateTime wdStopTime, out DateTime weStartTime, out DateTime weStopTime)
		{
			bWd = false;
			bWe = false;
			wdStartTime = DateTime.Now;
			wdStopTime = wdStartTime;
			weStartTime = wdStartTime;
			weStopTime = wdStartTime;
			if (dayOfWeeks.Count == 0)
			{
				return false;
			}
			bool bFirstWd = true;
			bool bFirstWe = true;
			if (dayOfWeeks.Count == 7 || dayOfWeeks.Count == 5 || dayOfWeeks.Count == 2)
			{
				for (int i = 0; i < dayOfWeeks.Count; i++)
				{
					if (dayOfWeeks[i] != DayOfWeek.Saturday && dayOfWeeks[i] != DayOfWeek.Sunday)
					{
						if (bFirstWd)
						{
							wdStartTime = startTimes[i];
							wdStopTime = stopTimes[i];
							bFirstWd = false;
							bWd = true;
						}
						else if(wdStartTime != startTimes[i] || wdStopTime != stopTimes[i])
						{
							// A weekday entry with different times from the first weekday breaks
							// the pattern.
							return false;
						}
					}
					else
					{
						if (bFirstWe)
						{
							weStartTime = startTimes[i];
							weStopTime = stopTimes[i];
							bFirstWe = false;
							bWe = true;
						}
						else if (weStartTime != startTimes[i] || weStopTime != stopTimes[i])
						{
							return false;
						}
					}
				}
				return true;
			}
			return false;
		}
    }
}
