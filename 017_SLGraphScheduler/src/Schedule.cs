/*
 * Keeps a list of schedule entries, each tying a scheduler Task to a time window, and drives those
 * Tasks from a background thread. A window is a one-off start/stop range, a daily time-of-day
 * window, or a set of per-weekday TaskTimeDesc windows. XML requests through ProcessRequest list,
 * add, remove or modify entries while holding the scheduler's ModificationLock and then the list's
 * own lock. Start launches a thread running WorkLoop, which every 100 ms works out which Tasks
 * should run now, starts them, and stops every other Task the scheduler enumerates. SaveState and
 * LoadState use the same attribute layout as the requests, with times written as DateTime.ToBinary
 * longs in invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Xml;
using System.Threading;
using System.IO;
using System.Globalization;
using SLStreamCapture;

namespace SLGraphScheduler
{
	/// <summary>
	/// Dispose closes the stop event that WorkLoop waits on, so the worker thread should be stopped
	/// with Stop before the object is disposed.
	/// </summary>
	class Schedule : IDisposable
	{
		// IDisposable pattern
		bool _disposed;

		// back reference to scheduler
		private SLGraphScheduler _scheduler;

		// _tasks, access, modification and iteration are under the lock of the list itself
		private List<ScheduleTask> _tasks;

		// thread related
		private Thread _scheduleThread;
		/// <summary>
		/// Stop sets this event to wake WorkLoop from its 100 ms wait, so the loop sees the cleared
		/// running flag at once instead of after the timeout.
		/// </summary>
		private AutoResetEvent _stopThreadEvent;
		/// <summary>
		/// Declared volatile because it is written by Start and Stop on the caller's thread and
		/// read by the worker thread without a lock.
		/// </summary>
		private volatile bool _bRunning;

		/// <summary>
		/// No thread is created here; nothing is scheduled until Start is called.
		/// </summary>
		internal Schedule(SLGraphScheduler scheduler)
		{
			_scheduler = scheduler;
			_tasks = new List<ScheduleTask>();
			_stopThreadEvent = new AutoResetEvent(false);
			_bRunning = false;
		}

		~Schedule()
		{
			Dispose(false);
		}

		#region IDisposable pattern implementation
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The event is the only resource released, and only on the Dispose path; the finalizer
		/// path just marks the object disposed.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					if (_stopThreadEvent != null)
						_stopThreadEvent.Close();
				}
				_disposed = true;
			}
		}
		#endregion

		#region request processing

		/// <summary>
		/// Returns false with an empty result when xmlObj is not a Schedule node. Only top-level
		/// nodes of the request are scanned, and the first Request element decides the outcome: its
		/// Request attribute picks the action, and the serialized Result document becomes the
		/// result. A missing or unknown action returns false with an empty result. A request with
		/// no Request element returns true with an empty result.
		/// </summary>
		internal bool ProcessRequest(XmlNode xmlObj, string request, out string result)
		{
			result = "";
			if (xmlObj.Name != "Schedule")
				return false;

			XmlDocument doc = new XmlDocument();
			// With no resolver, LoadXml does not fetch external DTDs or entities referenced by the
			// request text.
			doc.XmlResolver = null;
			doc.LoadXml(request);
			foreach (XmlNode node in doc.ChildNodes)
			{
				if (node.NodeType == XmlNodeType.Element && (node.Name == "Request"))
				{
					XmlAttribute attrRequest = XmlHelper.GetAttributeByName(node, "Request");
					if (attrRequest == null)
						return false;

					XmlDocument docResult = new XmlDocument();
					XmlElement elemResult = (XmlElement)docResult.AppendChild(docResult.CreateElement("Result"));

					bool bOK = false;
					if (attrRequest.Value == "ListTasks")
						bOK = ListTasks(elemResult);
					else if (attrRequest.Value == "AddTask")
						bOK = AddTask(node, elemResult);
					else if (attrRequest.Value == "RemoveTask")
						bOK = RemoveTask(node);
					else if (attrRequest.Value == "ModifyTask")
						bOK = ModifyTask(node);
					else
						return false;

					StringBuilder sb = new StringBuilder();
					using (StringWriter sw = new StringWriter(sb, System.Globalization.CultureInfo.InvariantCulture))
					{
						docResult.Save(sw);
						result = sw.ToString();
					}

					// The handlers stop at the first bad Task entry, so a false return can follow
					// changes already made for earlier entries in the same request.
					return bOK;
				}
			}
			return true;
		}

		/// <summary>
		/// For each Task child, the entry is found by its Id attribute and its overall times and
		/// Daily/Weekly flags are overwritten. An omitted attribute becomes MinValue or false
		/// rather than keeping the old value. A missing or unknown Id returns false at once. A
		/// malformed Guid or time string throws to the caller.
		/// </summary>
		private bool ModifyTask(XmlNode xmlRequest)
		{
			lock (_scheduler.ModificationLock)
			{
				lock (_tasks)
				{
					foreach (XmlNode node in xmlRequest)
					{
						if (node.NodeType == XmlNodeType.Element && node.Name == "Task")
						{
							XmlAttribute attr = XmlHelper.GetAttributeByName(node, "Id");
							if (null == attr)
								return false;

							XmlAttribute attrStartTime = XmlHelper.GetAttributeByName(node, "StartTime");
							DateTime startTime = DateTime.MinValue;
							if (attrStartTime != null)
								startTime = DateTime.FromBinary(Convert.ToInt64(attrStartTime.Value, CultureInfo.InvariantCulture));
							XmlAttribute attrStopTime = XmlHelper.GetAttributeByName(node, "StopTime");
							DateTime stopTime = DateTime.MinValue;
							if (attrStopTime != null)
								stopTime = DateTime.FromBinary(Convert.ToInt64(attrStopTime.Value, CultureInfo.InvariantCulture));
							XmlAttribute attrDaily = XmlHelper.GetAttributeByName(node, "Daily");
							bool bDaily = false;
							if (attrDaily != null && attrDaily.Value == "1")
								bDaily = true;
							XmlAttribute attrWeekly = XmlHelper.GetAttributeByName(node, "Weekly");
							bool bWeekly = false;
							if (attrWeekly != null && attrWeekly.Value == "1")
								bWeekly = true;

							ScheduleTask task = FindTask(new Guid(attr.Value));
							if (task == null)
								return false;

							task.SetTime(startTime, stopTime, bDaily, bWeekly);
							// Clearing after SetTime means the TaskTimeDesc children below fully
							// replace the entry's old weekday windows; a Task element with no
							// children leaves none.
							task.RemoveAllTime();

							foreach (XmlNode node2 in node.ChildNodes)
							{
								if (node2.NodeType == XmlNodeType.Element && node2.Name == "TaskTimeDesc")
								{
									attrStartTime = XmlHelper.GetAttributeByName(node2, "StartTime");
									startTime = DateTime.MinValue;
									if (attrStartTime != null)
										startTime = DateTime.FromBinary(Convert.ToInt64(attrStartTime.Value, CultureInfo.InvariantCulture));
									attrStopTime = XmlHelper.GetAttributeByName(node2, "StopTime");
									stopTime = DateTime.MinValue;
									if (attrStopTime != null)
										stopTime = DateTime.FromBinary(Convert.ToInt64(attrStopTime.Value, CultureInfo.InvariantCulture));
									attrDaily = XmlHelper.GetAttributeByName(node2, "DayOfWeek");
									// The day names are compared case-sensitively in English; a
									// missing or unrecognised name falls back to Monday.
									DayOfWeek enDayOfWeek = DayOfWeek.Monday;
									if (attrDaily != null)
									{
										if (attrDaily.Value == "Monday")
											enDayOfWeek = DayOfWeek.Monday;
										else if (attrDaily.Value == "Tuesday")
											enDayOfWeek = DayOfWeek.Tuesday;
										else if (attrDaily.Value == "Wednesday")
											enDayOfWeek = DayOfWeek.Wednesday;
										else if (attrDaily.Value == "Thursday")
											enDayOfWeek = DayOfWeek.Thursday;
										else if (attrDaily.Value == "Friday")
											enDayOfWeek = DayOfWeek.Friday;
										else if (attrDaily.Value == "Saturday")
											enDayOfWeek = DayOfWeek.Saturday;
										else if (attrDaily.Value == "Sunday")
											enDayOfWeek = DayOfWeek.Sunday;
									}
									task.SetTime(enDayOfWeek, startTime, stopTime);
								}
							}
						}
					}
				}
				// Reached only when every Task element was handled, since each failure path
				// returns from inside the locks.
				_scheduler.SetModified();
			}
			return true;
		}

		/// <summary>
		/// Removes the entry for each listed Id; an unknown Id returns false and leaves earlier
		/// removals in place. The Task itself is not stopped here; the next WorkLoop pass stops it
		/// unless another entry still selects it.
		/// </summary>
		private bool RemoveTask(XmlNode xmlRequest)
		{
			lock (_scheduler.ModificationLock)
			{
				lock (_tasks)
				{
					foreach (XmlNode node in xmlRequest)
					{
						if (node.NodeType == XmlNodeType.Element && node.Name == "Task")
						{
							XmlAttribute attr = XmlHelper.GetAttributeByName(node, "Id");
							if (null == attr)
								return false;

							ScheduleTask scheduleTask = FindTask(new Guid(attr.Value));
							if (scheduleTask == null)
								return false;

							_tasks.Remove(scheduleTask);
						}
					}
				}
				_scheduler.SetModified();
			}
			return true;
		}

		/// <summary>
		/// Each Task child names a scheduler Task by its Task attribute and becomes a new entry.
		/// Several entries may point at the same Task, and WorkLoop runs it when any one of them
		/// matches. An unknown name returns false and keeps entries added earlier in the same
		/// request.
		/// </summary>
		private bool AddTask(XmlNode xmlRequest, XmlNode xmlResult)
		{
			lock (_scheduler.ModificationLock)
			{
				lock (_tasks)
				{
					foreach (XmlNode node in xmlRequest)
					{
						if (node.NodeType == XmlNodeType.Element && node.Name == "Task")
						{
							XmlAttribute attr = XmlHelper.GetAttributeByName(node, "Task");
							if (null == attr)
								return false;

							Task task = _scheduler.GetTaskByName(attr.Value);
							if (task == null)
								return false;

							XmlAttribute attrStartTime = XmlHelper.GetAttributeByName(node, "StartTime");
							DateTime startTime = DateTime.MinValue;
							if (attrStartTime != null)
								startTime = DateTime.FromBinary(Convert.ToInt64(attrStartTime.Value, CultureInfo.InvariantCulture));
							XmlAttribute attrStopTime = XmlHelper.GetAttributeByName(node, "StopTime");
							DateTime stopTime = DateTime.MinValue;
							if (attrStopTime != null)
								stopTime = DateTime.FromBinary(Convert.ToInt64(attrStopTime.Value, CultureInfo.InvariantCulture));
							XmlAttribute attrDaily = XmlHelper.GetAttributeByName(node, "Daily");
							bool bDaily = false;
							if (attrDaily != null && attrDaily.Value == "1")
								bDaily = true;
							XmlAttribute attrWeekly = XmlHelper.GetAttributeByName(node, "Weekly");
							bool bWeekly = false;
							if (attrWeekly != null && attrWeekly.Value == "1")
								bWeekly = true;

							ScheduleTask scheduleTask = new ScheduleTask(task, startTime, stopTime, bDaily, bWeekly);

							foreach (XmlNode node2 in node.ChildNodes)
							{
								if (node2.NodeType == XmlNodeType.Element && node2.Name == "TaskTimeDesc")
								{
									attrStartTime = XmlHelper.GetAttributeByName(node2, "StartTime");
									startTime = DateTime.MinValue;
									if (attrStartTime != null)
										startTime = DateTime.FromBinary(Convert.ToInt64(attrStartTime.Value, CultureInfo.InvariantCulture));
									attrStopTime = XmlHelper.GetAttributeByName(node2, "StopTime");
									stopTime = DateTime.MinValue;
									if (attrStopTime != null)
										stopTime = DateTime.FromBinary(Convert.ToInt64(attrStopTime.Value, CultureInfo.InvariantCulture));
									attrDaily = XmlHelper.GetAttributeByName(node2, "DayOfWeek");
									DayOfWeek enDayOfWeek = DayOfWeek.Monday;
									if (attrDaily != null)
									{
										if (attrDaily.Value == "Monday")
											enDayOfWeek = DayOfWeek.Monday;
										else if (attrDaily.Value == "Tuesday")
											enDayOfWeek = DayOfWeek.Tuesday;
										else if (attrDaily.Value == "Wednesday")
											enDayOfWeek = DayOfWeek.Wednesday;
										else if (attrDaily.Value == "Thursday")
											enDayOfWeek = DayOfWeek.Thursday;
										else if (attrDaily.Value == "Friday")
											enDayOfWeek = DayOfWeek.Friday;
										else if (attrDaily.Value == "Saturday")
											enDayOfWeek = DayOfWeek.Saturday;
										else if (attrDaily.Value == "Sunday")
											enDayOfWeek = DayOfWeek.Sunday;
									}
									scheduleTask.SetTime(enDayOfWeek, startTime, stopTime);
								}
							}

							_tasks.Add(scheduleTask);

							// One Task element with the new entry's Id is returned per added
							// entry, in request order, so the caller can later address it in
							// ModifyTask or RemoveTask.
							XmlHelper.AppendAttribute(xmlResult.AppendChild(xmlResult.OwnerDocument.CreateElement("Task")), "Id", scheduleTask.Id.ToString());
						}
					}
				}
				_scheduler.SetModified();
			}
			return true;
		}

		/// <summary>
		/// Writes one Task element per entry, in list order. Any state other than Running or
		/// Stopped is reported as Error. MinValue times and false flags are left out, which is how
		/// AddTask and ModifyTask read absent attributes, so the output can be sent back unchanged.
		/// Always returns true.
		/// </summary>
		private bool ListTasks(XmlNode xmlResult)
		{
			lock (_scheduler.ModificationLock)
			{
				lock (_tasks)
				{
					foreach (ScheduleTask task in _tasks)
					{
						XmlNode xmlTask = xmlResult.AppendChild(xmlResult.OwnerDocument.CreateElement("Task"));
						XmlHelper.AppendAttribute(xmlTask, "Id", task.Id.ToString());
						XmlHelper.AppendAttribute(xmlTask, "Task", task.Task.Name);
						if (task.State == TaskState.Running)
							XmlHelper.AppendAttribute(xmlTask, "State", "Running");
						else if (task.State == TaskState.Stopped)
							XmlHelper.AppendAttribute(xmlTask, "State", "Stopped");
						else
							XmlHelper.AppendAttribute(xmlTask, "State", "Error");

						if (task.StartTime != DateTime.MinValue)
							XmlHelper.AppendAttribute(xmlTask, "StartTime", task.StartTime.ToBinary().ToString(CultureInfo.InvariantCulture));
						if (task.StopTime != DateTime.MinValue)
							XmlHelper.AppendAttribute(xmlTask, "StopTime", task.StopTime.ToBinary().ToString(CultureInfo.InvariantCulture));
						if (task.Daily == true)
							XmlHelper.AppendAttribute(xmlTask, "Daily", "1");
						if (task.Weekly == true)
							XmlHelper.AppendAttribute(xmlTask, "Weekly", "1");

						foreach (TaskTimeDesc desc in task.TaskTimeDescs)
						{
							XmlNode newNode = xmlTask.AppendChild(xmlResult.OwnerDocument.CreateElement("TaskTimeDesc"));
							if (desc.StartTime != DateTime.MinValue)
								XmlHelper.AppendAttribute(newNode, "StartTime", desc.StartTime.ToBinary().ToString(CultureInfo.InvariantCulture));
							if (desc.StopTime != DateTime.MinValue)
								XmlHelper.AppendAttribute(newNode, "StopTime", desc.StopTime.ToBinary().ToString(CultureInfo.InvariantCulture));

							if (desc.DayOfWeek == DayOfWeek.Monday)
								XmlHelper.AppendAttribute(newNode, "DayOfWeek", "Monday");
							else if (desc.DayOfWeek == DayOfWeek.Tuesday)
								XmlHelper.AppendAttribute(newNode, "DayOfWeek", "Tuesday");
							else if (desc.DayOfWeek == DayOfWeek.Wednesday)
								XmlHelper.AppendAttribute(newNode, "DayOfWeek", "Wednesday");
							else if (desc.DayOfWeek == DayOfWeek.Thursday)
								XmlHelper.AppendAttribute(newNode, "DayOfWeek", "Thursday");
							else if (desc.DayOfWeek == DayOfWeek.Friday)
								XmlHelper.AppendAttribute(newNode, "DayOfWeek", "Friday");
							else if (desc.DayOfWeek == DayOfWeek.Saturday)
								XmlHelper.AppendAttribute(newNode, "DayOfWeek", "Saturday");
							else if (desc.DayOfWeek == DayOfWeek.Sunday)
								XmlHelper.AppendAttribute(newNode, "DayOfWeek", "Sunday");
						}
					}
				}
			}
			return true;
		}

		#endregion

		/// <summary>
		/// Linear search returning the first entry with the Id, or null; callers hold the lock on
		/// _tasks while calling it.
		/// </summary>
		private ScheduleTask FindTask(Guid id)
		{
			foreach (ScheduleTask task in _tasks)
			{
				if (task.Id == id)
					return task;
			}
			return null;
		}

		/// <summary>
		/// Clears the running flag and wakes the worker, then calls Stop on the Task of every
		/// entry, once per entry, so a Task shared by two entries is stopped twice. It does not
		/// wait for the worker thread to exit.
		/// </summary>
		internal bool Stop()
		{
			_bRunning = false;
			_stopThreadEvent.Set();

			// stop task
			lock (_tasks)
			{
				foreach (ScheduleTask task in _tasks)
				{
					task.Task.Stop();
				}
			}
			return true;
		}

		/// <summary>
		/// Replacing _scheduleThread also ends any previous worker: its loop condition compares
		/// _scheduleThread with its own thread, which fails even though _bRunning is true again.
		/// The auto-reset event set by Stop may still be signaled and cut the new thread's first
		/// wait short, which only makes its second pass earlier.
		/// </summary>
		internal bool Start()
		{
			// stop previous, we do not wait for the thread to end
			Stop();

			_bRunning = true;
			_scheduleThread = new Thread(new ParameterizedThreadStart(WorkFunc));
			_scheduleThread.Start(this);
			return true;
		}

		/// <summary>
		/// Static thread entry point; any exception escaping WorkLoop is swallowed, so the thread
		/// simply ends.
		/// </summary>
		static void WorkFunc(Object obj)
		{
			try
			{
				Schedule context = obj as Schedule;
				if (context == null)
					return;
				context.WorkLoop();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Steps to the following weekday and wraps Saturday to Sunday and Sunday to Monday; a
		/// value outside the seven days yields Friday.
		/// </summary>
		DayOfWeek GetNextDay(DayOfWeek day)
		{
			if (day == DayOfWeek.Monday)
				return DayOfWeek.Tuesday;
			if (day == DayOfWeek.Tuesday)
				return DayOfWeek.Wednesday;
			if (day == DayOfWeek.Wednesday)
				return DayOfWeek.Thursday;
			if (day == DayOfWeek.Thursday)
				return DayOfWeek.Friday;
			if (day == DayOfWeek.Friday)
				return DayOfWeek.Saturday;
			if (day == DayOfWeek.Saturday)
				return DayOfWeek.Sunday;
			if (day == DayOfWeek.Sunday)
				return DayOfWeek.Monday;
			return DayOfWeek.Friday;
		}


		/// <summary>
		/// Each pass first takes ModificationLock and then _tasks, the same order as the request
		/// handlers. Under the locks it builds toStart from the entries matching the current local
		/// time and fills toStop with every scheduler Task not in toStart. After releasing the
		/// locks it starts and then stops those Tasks and waits up to 100 ms. An exception in a
		/// pass is swallowed and the next pass runs normally.
		/// </summary>
		void WorkLoop()
		{
			List<Task> toStart = new List<Task>();
			List<Task> toStop = new List<Task>();
			Trace.WriteLine("Schedule::WorkLoop() in");
			while (_bRunning && _scheduleThread == Thread.CurrentThread)
			{
				try
				{
					lock (_scheduler.ModificationLock)
					{
						lock (_tasks)
						{
							DateTime now = DateTime.Now;
							foreach (ScheduleTask task in _tasks)
							{
								// Entries in the Error state are skipped, so their Task is stopped
								// unless another entry selects it.
								if (task.State == TaskState.Error)
									continue;

								// When any weekday windows exist they alone decide, and the
								// entry's own start/stop times and Daily flag are ignored.
								if (task.TaskTimeDescs.Count != 0)
								{
									foreach (TaskTimeDesc desc in task.TaskTimeDescs)
									{
										if (desc.DayOfWeek == now.DayOfWeek)
										{
											// Only the hour, minute and second of the window
											// bounds are used, applied to today's date. For
											// example, a Tuesday 09:00 to 17:00 window starts the
											// Task on Tuesday at 12:30. The ordering test compares
											// the full stored DateTime values, date included.
											if (desc.StartTime < desc.StopTime &&
												now >= new DateTime(now.Year, now.Month, now.Day, desc.StartTime.Hour, desc.StartTime.Minute, desc.StartTime.Second) &&
												now < new DateTime(now.Year, now.Month, now.Day, desc.StopTime.Hour, desc.StopTime.Minute, desc.StopTime.Second) &&
												!toStart.Contains(task.Task))
											{
												toStart.Add(task.Task);
												break;
											}
											// A start not before the stop is an overnight window.
											// On its own day only the start bound applies: a
											// Friday 22:00 to 06:00 window runs from Friday 22:00
											// until midnight.
											if (desc.StartTime >= desc.StopTime &&
												(now >= new DateTime(now.Year, now.Month, now.Day, desc.StartTime.Hour, desc.StartTime.Minute, desc.StartTime.Second)) &&
												!toStart.Contains(task.Task))
											{
												toStart.Add(task.Task);
												break;
											}
										}
										else if ((GetNextDay(desc.DayOfWeek) == now.DayOfWeek) &&
											(desc.StopTime < desc.StartTime) &&
											now < new DateTime(now.Year, now.Month, now.Day, desc.StopTime.Hour, desc.StopTime.Minute, desc.StopTime.Second) &&
											!toStart.Contains(task.Task))
										{
											toStart.Add(task.Task);
											break;
										}
									}
								}
								else
								{
									// The Daily window repeats every day using only the time of
									// day. For a 22:00 to 06:00 window, the Task runs at 23:00 and
									// at 05:00 but not at 12:00. Equal start and stop times
									// satisfy the wrap-around branch at every moment, so the Task
									// runs all day.
									if (task.Daily == true)
									{
										if (task.StartTime < task.StopTime)
										{
											if (now >= new DateTime(now.Year, now.Month, now.Day, task.StartTime.Hour, task.StartTime.Minute, task.StartTime.Second) &&
												now < new DateTime(now.Year, now.Month, now.Day, task.StopTime.Hour, task.StopTime.Minute, task.StopTime.Second) &&
												!toStart.Contains(task.Task))
											{
												toStart.Add(task.Task);
											}
										}
										else
										{
											if (now >= new DateTime(now.Year, now.Month, now.Day, task.StartTime.Hour, task.StartTime.Minute, task.StartTime.Second) ||
												now < new DateTime(now.Year, now.Month, now.Day, task.StopTime.Hour, task.StopTime.Minute, task.StopTime.Second))
											{
												if (!toStart.Contains(task.Task))
												{
													toStart.Add(task.Task);
												}
											}
										}
									}
									else
									{
										// The one-off window compares full date and time, and a
										// MinValue bound is treated as open. The Task runs while
										// start is at or before now and now is before stop; with
										// both bounds MinValue it always runs.
										if (!((task.StartTime != DateTime.MinValue && task.StartTime > now) ||
											(task.StopTime != DateTime.MinValue && task.StopTime <= now)))
										{
											if (!toStart.Contains(task.Task))
											{
												toStart.Add(task.Task);
											}
										}
									}
								}
							}

							// stop tasks that are not in the list of tasks to start
							IEnumerator<Task> itor = _scheduler.GetTasksEnumerator();
							itor.Reset();
							while (itor.MoveNext())
							{
								if (!toStart.Contains(itor.Current))
									toStop.Add(itor.Current);
							}
						}
					}

					// this is out of the modification lock context
					// start tasks
					foreach (Task task in toStart)
					{
						task.Start();
					}

					// stop tasks
					foreach (Task task in toStop)
					{
						task.Stop();
					}
				}
				catch
				{
				}
				// The lists are cleared outside the try so that a pass that threw does not carry
				// stale Tasks into the next pass.
				toStart.Clear();
				toStop.Clear();

				// Returns early when Stop sets the event; the loop condition then sees _bRunning
				// false and exits.
				_stopThreadEvent.WaitOne(100, false); // we are at most 100 milliseconds off from the perfect schedule
			}
		}

		#region state saving and loading

		/// <summary>
		/// Takes only the _tasks lock. Entries are saved by Task name, not by Id, so the ids given
		/// out by AddTask do not survive a save and load.
		/// </summary>
		internal void SaveState(XmlNode xmlNode)
		{
			lock (_tasks)
			{
				foreach (ScheduleTask task in _tasks)
				{
					XmlNode newNode = xmlNode.AppendChild(xmlNode.OwnerDocument.CreateElement("Task"));
					XmlHelper.AppendAttribute(newNode, "Name", task.Task.Name);
					if (task.StartTime != DateTime.MinValue)
						XmlHelper.AppendAttribute(newNode, "StartTime", task.StartTime.ToBinary().ToString(CultureInfo.InvariantCulture));
					if (task.StopTime != DateTime.MinValue)
						XmlHelper.AppendAttribute(newNode, "StopTime", task.StopTime.ToBinary().ToString(CultureInfo.InvariantCulture));
					if (task.Daily == true)
						XmlHelper.AppendAttribute(newNode, "Daily", "1");
					if (task.Weekly == true)
						XmlHelper.AppendAttribute(newNode, "Weekly", "1");

					foreach (TaskTimeDesc desc in task.TaskTimeDescs)
					{
						XmlNode subNode = newNode.AppendChild(xmlNode.OwnerDocument.CreateElement("TaskTimeDesc"));
						if (desc.StartTime != DateTime.MinValue)
							XmlHelper.AppendAttribute(subNode, "StartTime", desc.StartTime.ToBinary().ToString(CultureInfo.InvariantCulture));
						if (desc.StopTime != DateTime.MinValue)
							XmlHelper.AppendAttribute(subNode, "StopTime", desc.StopTime.ToBinary().ToString(CultureInfo.InvariantCulture));

						if (desc.DayOfWeek == DayOfWeek.Monday)
							XmlHelper.AppendAttribute(subNode, "DayOfWeek", "Monday");
						else if (desc.DayOfWeek == DayOfWeek.Tuesday)
							XmlHelper.AppendAttribute(subNode, "DayOfWeek", "Tuesday");
						else if (desc.DayOfWeek == DayOfWeek.Wednesday)
							XmlHelper.AppendAttribute(subNode, "DayOfWeek", "Wednesday");
						else if (desc.DayOfWeek == DayOfWeek.Thursday)
							XmlHelper.AppendAttribute(subNode, "DayOfWeek", "Thursday");
						else if (desc.DayOfWeek == DayOfWeek.Friday)
							XmlHelper.AppendAttribute(subNode, "DayOfWeek", "Friday");
						else if (desc.DayOfWeek == DayOfWeek.Saturday)
							XmlHelper.AppendAttribute(subNode, "DayOfWeek", "Saturday");
						else if (desc.DayOfWeek == DayOfWeek.Sunday)
							XmlHelper.AppendAttribute(subNode, "DayOfWeek", "Sunday");
					}
				}
			}
		}

		/// <summary>
		/// Appends to the existing list without clearing it, and does not mark the scheduler
		/// modified. Entries with a missing or unknown Task name are skipped, and an exception
		/// while reading one entry drops only that entry.
		/// </summary>
		internal void LoadState(XmlNode xmlSchedule)
		{
			lock (_tasks)
			{
				foreach (XmlNode node in xmlSchedule.ChildNodes)
				{
					if (node.NodeType == XmlNodeType.Element && node.Name == "Task")
					{
						try
						{
							XmlAttribute attrName = XmlHelper.GetAttributeByName(node, "Name");
							if (attrName == null)
								continue;

							Task task = _scheduler.GetTaskByName(attrName.Value);
							if (task == null)
								continue;

							XmlAttribute attrStartTime = XmlHelper.GetAttributeByName(node, "StartTime");
							DateTime startTime;
							if (attrStartTime != null)
								startTime = DateTime.FromBinary(Convert.ToInt64(attrStartTime.Value, CultureInfo.InvariantCulture));
							else
								startTime = DateTime.MinValue;
							XmlAttribute attrStopTime = XmlHelper.GetAttributeByName(node, "StopTime");
							DateTime stopTime;
							if (attrStopTime != null)
								stopTime = DateTime.FromBinary(Convert.ToInt64(attrStopTime.Value, CultureInfo.InvariantCulture));
							else
								stopTime = DateTime.MinValue;
							XmlAttribute attrDaily = XmlHelper.GetAttributeByName(node, "Daily");
							bool bDaily = false;
							if (attrDaily != null && attrDaily.Value == "1")
								bDaily = true;
							XmlAttribute attrWeekly = XmlHelper.GetAttributeByName(node, "Weekly");
							bool bWeekly = false;
							if (attrWeekly != null && attrWeekly.Value == "1")
								bWeekly = true;

							ScheduleTask scheduleTask = new ScheduleTask(task, startTime, stopTime, bDaily, bWeekly);

							foreach (XmlNode node2 in node.ChildNodes)
							{
								if (node2.NodeType == XmlNodeType.Element && node2.Name == "TaskTimeDesc")
								{
									attrStartTime = XmlHelper.GetAttributeByName(node2, "StartTime");
									startTime = DateTime.MinValue;
									if (attrStartTime != null)
										startTime = DateTime.FromBinary(Convert.ToInt64(attrStartTime.Value, CultureInfo.InvariantCulture));
									attrStopTime = XmlHelper.GetAttributeByName(node2, "StopTime");
									stopTime = DateTime.MinValue;
									if (attrStopTime != null)
										stopTime = DateTime.FromBinary(Convert.ToInt64(attrStopTime.Value, CultureInfo.InvariantCulture));
									attrDaily = XmlHelper.GetAttributeByName(node2, "DayOfWeek");
									DayOfWeek enDayOfWeek = DayOfWeek.Monday;
									if (attrDaily != null)
									{
										if (attrDaily.Value == "Monday")
											enDayOfWeek = DayOfWeek.Monday;
										else if (attrDaily.Value == "Tuesday")
											enDayOfWeek = DayOfWeek.Tuesday;
										else if (attrDaily.Value == "Wednesday")
											enDayOfWeek = DayOfWeek.Wednesday;
										else if (attrDaily.Value == "Thursday")
											enDayOfWeek = DayOfWeek.Thursday;
										else if (attrDaily.Value == "Friday")
											enDayOfWeek = DayOfWeek.Friday;
										else if (attrDaily.Value == "Saturday")
											enDayOfWeek = DayOfWeek.Saturday;
										else if (attrDaily.Value == "Sunday")
											enDayOfWeek = DayOfWeek.Sunday;
									}
									scheduleTask.SetTime(enDayOfWeek, startTime, stopTime);
								}
							}

							_tasks.Add(scheduleTask);
						}
						catch
						{
							// we might fail if the task has changed between versions, we should just silently go on
						}
					}
				}
			}
		}

		#endregion

		/// <summary>
		/// Removes every entry whose Task is the given instance, compared by reference. The scan
		/// restarts after each removal because removing from a List invalidates its foreach
		/// enumerator.
		/// </summary>
		internal void RemoveAllTasks(Task task)
		{
			lock (_tasks)
			{
				bool bFound = true;
				while (bFound == true)
				{
					bFound = false;
					foreach (ScheduleTask scheduleTask in _tasks)
					{
						if (scheduleTask.Task == task)
						{
							_tasks.Remove(scheduleTask);
							bFound = true;
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Reference comparison against each entry's Task, under the list lock; it does not take
		/// ModificationLock.
		/// </summary>
		internal bool ContainsTask(Task task)
		{
			lock (_tasks)
			{
				foreach (ScheduleTask scheduleTask in _tasks)
				{
					if (scheduleTask.Task == task)
						return true;
				}
			}
			return false;
		}
	}
}
