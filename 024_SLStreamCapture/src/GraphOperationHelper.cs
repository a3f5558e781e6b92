 /*
  * Manages the subgraphs of a base graph, meaning every server graph whose name contains the base
  * graph's name followed by SpecSymbol, other than the base graph itself. Before changing
  * subgraphs, saveScheduleTasks copies each subgraph's schedule task into m_taskList, removes it
  * from the scheduler and waits for the graph to stop. restoreScheduleTasks then re-adds the saved
  * tasks, so calls come in save/change/restore pairs. The changes are either a new output file
  * name built from a template and the saved start/stop times, or a copy of the base graph's XML
  * configuration. Server and schedule access is serialized by locking m_scheduler.
  */
 using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using SLGraphClient;
using System.IO;

namespace SLStreamCapture
{
    public class GraphOperationHelper
    {
        /// <summary>
        /// Separator between the base graph name and a subgraph suffix; every subgraph filter here
        /// matches on base name + this symbol.
        /// </summary>
        static string s_specSymbol = "_";
        public static string SpecSymbol
        {
            get { return s_specSymbol; }
        }

        /// <summary>
        /// Schedule snapshots taken by saveScheduleTasks, one per subgraph that had a task; read by
        /// restoreScheduleTasks and getGraphTask.
        /// </summary>
        List<ScheduleTaskDesc> m_taskList = new List<ScheduleTaskDesc>();
        public GraphOperationHelper(SLGScheduler scheduler,SLGServer server, SLGGraph graph, FileNameTemplateHolder templateHolder)
        {
            m_scheduler = scheduler;
            m_server = server;
            m_baseGraph = graph;
            m_fileNameTemaplteHolder = templateHolder;
        }

        /// <summary>
        /// Clears m_taskList first, so a second save before a restore discards the earlier
        /// snapshot. Subgraphs with no matching schedule task are not recorded but are still waited
        /// on.
        /// </summary>
        void saveScheduleTasks()
        {
            m_taskList.Clear();
            lock (m_scheduler)
            {
                IEnumerator<SLGGraph> enumer = m_server.GetGraphsEnumerator();
                enumer.Reset();
                while (enumer.MoveNext())
                {
                    // Contains, not a prefix test: for base "cam" the graph "cam_1" matches, and
                    // so does "xcam_1".
                    if (enumer.Current.Name.Contains(m_baseGraph.Name + s_specSymbol) && enumer.Current != m_baseGraph)
                    {
                        IEnumerator<SLGScheduleTask> taskEnumer = m_scheduler.Schedule.GetTaskEnumerator();
                        taskEnumer.Reset();
                        SLGScheduleTask currTask = null;
                        while (taskEnumer.MoveNext())
                        {
                            // The schedule task belongs to this graph when both refer to the same
                            // Task object; only the first such task is taken.
                            if (taskEnumer.Current.Task == enumer.Current.Task)
                            {
                                currTask = taskEnumer.Current;
                                break;
                            }
                        }
                        if (null != currTask)
                        {
                            ScheduleTaskDesc taskdesc = new ScheduleTaskDesc();
                            // A task carries either per-day time descriptors or one start/stop
                            // pair with a Daily flag; the snapshot keeps only the form in use.
                            if (currTask.TaskTimeDescs.Count > 0)
                            {
                                foreach (var taskdescitem in currTask.TaskTimeDescs)
                                {
                                    taskdesc.TaskTimeDescs.Add(taskdescitem);
                                }
                            }
                            else
                            {
                                taskdesc.Daily = currTask.Daily;
                                taskdesc.StartTime = currTask.StartTime;
                                taskdesc.StopTime = currTask.StopTime;
                            }
                            taskdesc.GraphName = enumer.Current.Name;
                            m_taskList.Add(taskdesc);
                            // Removing the task lets the graph stop so its configuration can be
                            // changed without the scheduler restarting it.
                            m_scheduler.Schedule.RemoveTask(currTask);
                        }

                        // Polls up to 60 times at 500 ms, about 30 seconds per graph, then
                        // continues whether or not the graph reached STOPPED. The lock stays held
                        // while waiting.
                        int k = 0;
                        while (enumer.Current.State != SLGGraphState.STOPPED && k < 60)
                        {
                            k++;
                            Thread.Sleep(500);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Recreates one schedule task per snapshot. m_taskList is not cleared here, so restoring
        /// twice without a save adds the tasks twice.
        /// </summary>
        void restoreScheduleTasks()
        {
            List<DayOfWeek> dayOfWeeks = new List<DayOfWeek>();
            List<DateTime> startTimes = new List<DateTime>();
            List<DateTime> stopTimes = new List<DateTime>();
            foreach (ScheduleTaskDesc taskdesc in m_taskList)
            {
                dayOfWeeks.Clear();
                startTimes.Clear();
                stopTimes.Clear();
                SLGGraph graph = null;
                // A return value of 0 means the graph was found; snapshots whose graph no longer
                // exists are skipped.
                if (0 == m_server.GetGraphByName(taskdesc.GraphName, out graph))
                {
                    if (taskdesc.TaskTimeDescs.Count > 0)
                    {
                        foreach (SLGTaskTimeDesc desc in taskdesc.TaskTimeDescs)
                        {
                            dayOfWeeks.Add(desc.DayOfWeek);
                            startTimes.Add(desc.StartTime);
                            stopTimes.Add(desc.StopTime);
                        }
                        SLGScheduleTask newTask;
                        // Parallel lists: entry i of each list comes from the same time
                        // descriptor.
                        m_scheduler.Schedule.AddTask2(graph.Task, dayOfWeeks, startTimes, stopTimes, out newTask);
                    }
                    else
                    {
                        SLGScheduleTask newTask;
                        m_scheduler.Schedule.AddTask(graph.Task, taskdesc.StartTime, taskdesc.StopTime,
                                                     taskdesc.Daily, out newTask);
                    }
                }
            }
        }
        /// <summary>
        /// Case-sensitive exact name match; returns the first snapshot found, or null.
        /// </summary>
        private ScheduleTaskDesc getGraphTask(string graphName)
        {
            foreach (ScheduleTaskDesc task in m_taskList)
            {
                if (0 == string.Compare(task.GraphName, graphName, false))
                {
                    return task;
                }
            }
            return null;
        }


        /// <summary>
        /// Save, rename, restore: tasks are removed and graphs stopped before any configuration is
        /// rewritten. Always returns true.
        /// </summary>
        public bool applyFileNameTemplate()
        {
            saveScheduleTasks();
            lock (m_scheduler)
            {
                IEnumerator<SLGGraph> graphEnumer = m_server.GetGraphsEnumerator();
                graphEnumer.Reset();
                // Numbers only the subgraphs that have a saved task, in enumeration order from 0,
                // so the third scheduled subgraph gets 2.
                int counter = 0;
                while (graphEnumer.MoveNext())
                {
                    if (graphEnumer.Current.Name.Contains(m_baseGraph.Name + s_specSymbol) && graphEnumer.Current != m_baseGraph)
                    {
                        string graphConfig;
                        graphEnumer.Current.GetXmlConfiguration(out graphConfig);
                        string filename = XmlGraphConfigParser.getDeviceFileName(graphConfig,
                          Properties.Resources.ResourceManager.GetString("DeviceName"));
                        ScheduleTaskDesc graphtask = getGraphTask(graphEnumer.Current.Name);
                        // Subgraphs without a saved schedule task keep their current file name.
                        if (null != graphtask)
                        {
                            // Only the file name part goes through the template; the directory is
                            // kept. For "C:\cap\rec.ts" the template gets "rec.ts" and the result
                            // is combined with "C:\cap". Snapshots saved with per-day descriptors
                            // still hold the default StartTime and StopTime.
                            string newPath = Path.Combine(Path.GetDirectoryName(filename),
                                                          m_fileNameTemaplteHolder.applyTemplate(
                                                              Path.GetFileName(filename), graphtask.StartTime,
                                                              graphtask.StopTime, counter++));
                            string newConfig = XmlGraphConfigParser.setDeviceFileName(graphConfig,
                                                           Properties.Resources.ResourceManager.GetString("DeviceName"),
                                                           newPath);
                            graphEnumer.Current.SetXmlConfiguration(newConfig);
                        }
                    }
                }
            }
            restoreScheduleTasks();
            return true;
        }

        /// <summary>
        /// First half of a split applyFileNameTemplate: saves and removes tasks so the caller can
        /// change subgraphs before calling endFileNameTemplateApply.
        /// </summary>
        public bool beginFileNameTemplateApply()
        {
            saveScheduleTasks();
            return true;
        }
        public bool endFileNameTemplateApply()
        {
            restoreScheduleTasks();
            return true;
        }
        
        /// <summary>
        /// Refreshes the server's graph list, then each subgraph's state and log, and joins the
        /// logs without a separator; returns "" when no subgraph matches.
        /// </summary>
        public string getLog()
        {
            string allLog = "";
            lock (m_scheduler)
            {
                m_server.UpdateGraphs();
                IEnumerator<SLGGraph> enumer = m_server.GetGraphsEnumerator();
                enumer.Reset();
                while (enumer.MoveNext())
                {
                    if (enumer.Current.Name.Contains(m_baseGraph.Name + s_specSymbol) && enumer.Current != m_baseGraph)
                    {
                        SLGGraph graph = enumer.Current;
                        graph.Update();
                        graph.UpdateLog();
                        allLog += graph.Log;
                    }
                }
            }
            return allLog;
        }

        /// <summary>
        /// Copies the base configuration to all subgraphs while their tasks are removed.
        /// </summary>
        public void updateSubgraphsConfiguration()
        {
            saveScheduleTasks();
            setConfigurationToSubgraphs();
            restoreScheduleTasks();
        }

        /// <summary>
        /// Same as beginBaseGraphConfigure but leaves schedule tasks untouched; pair it with
        /// endBaseGraphConfigure2. BeginConfigure runs before the m_bConfigurating check, so a
        /// second call starts it again and then returns false.
        /// </summary>
        public bool beginBaseGraphConfigure2()
        {
            if (0 != m_baseGraph.BeginConfigure())
            {
                return false;
            }
            if (m_bConfigurating)
            {
                return false;
            }
            m_bConfigurating = true;
            return true;
        }

        public bool endBaseGraphConfigure2(bool bSave)
        {
            if (!m_bConfigurating)
            {
                return false;
            }
            // Read before EndConfigure, because the pending changes are checked on the open
            // configuration session.
            bool bNoChange = (0 == m_baseGraph.CheckChanges());
            m_baseGraph.EndConfigure(bSave);
            if (bSave)
            {
                if (bNoChange)
                {
                    // The base graph is updated only when saving and CheckChanges returned 0.
                    m_baseGraph.Update();
                }
            }
            m_bConfigurating = false;
            return true;
        }

        /// <summary>
        /// Pairs with endBaseGraphConfigure, which restores the tasks saved here.
        /// </summary>
        public bool beginBaseGraphConfigure()
        {
            if (0 != m_baseGraph.BeginConfigure())
            {
                return false;
            }
            if (m_bConfigurating)
            {
                return false;
            }
            m_bConfigurating = true;
            saveScheduleTasks();
            return true;
        }

        public bool endBaseGraphConfigure(bool bSave)
        {
            if (!m_bConfigurating)
            {
                return false;
            }
            
            bool bNoChange = (0 == m_baseGraph.CheckChanges());
            m_baseGraph.EndConfigure(bSave);
            if (bSave)
            {
                if (bNoChange)
                {
                    m_baseGraph.Update();
                    // Subgraphs receive the base configuration only in this branch, when saving
                    // and CheckChanges returned 0.
                    setConfigurationToSubgraphs();
                }
            }
            // Runs whether or not the changes are saved, so tasks removed in
            // beginBaseGraphConfigure are always put back.
            restoreScheduleTasks();

            m_bConfigurating = false;
            return true;
        }

        /// <summary>
        /// Makes each subgraph a copy of the base graph's XML configuration, except for its own
        /// device file name and graph name, which are read back from the subgraph and written into
        /// the copy.
        /// </summary>
        void setConfigurationToSubgraphs()
        {
            string mainGraphConfig;
            m_baseGraph.GetXmlConfiguration(out mainGraphConfig);
            lock (m_scheduler)
            {
                IEnumerator<SLGGraph> graphEnumer = m_server.GetGraphsEnumerator();
                graphEnumer.Reset();

                while (graphEnumer.MoveNext())
                {
                    if (graphEnumer.Current.Name.Contains(m_baseGraph.Name + s_specSymbol) && graphEnumer.Current != m_baseGraph)
                    {
                        SLGGraph graph = graphEnumer.Current;
                        string graphConfig;
                        graph.GetXmlConfiguration(out graphConfig);
                        string filename = XmlGraphConfigParser.getDeviceFileName(graphConfig,
                          Properties.Resources.ResourceManager.GetString("DeviceName"));
                        string tmpStr = XmlGraphConfigParser.setDeviceFileName(mainGraphConfig,
                                                           Properties.Resources.ResourceManager.GetString("DeviceName"),
                                                           filename);
                        tmpStr = XmlGraphConfigParser.setGraphName(tmpStr, graph.Name);
                        graph.SetXmlConfiguration(tmpStr);
                    }
                }
            }
        }
        FileNameTemplateHolder m_fileNameTemaplteHolder;
        /// <summary>
        /// Set by a successful begin call and cleared by the matching end call; end calls return
        /// false while it is unset.
        /// </summary>
        bool m_bConfigurating;
        SLGGraph m_baseGraph;
        SLGServer m_server;
        SLGScheduler m_scheduler;
    }
}
