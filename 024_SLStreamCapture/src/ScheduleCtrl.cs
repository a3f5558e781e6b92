/*
 * Shows, in a four-column ListView, the scheduled tasks of the sub-graphs that belong to one named
 * graph on one named server, and keeps those rows in step with the scheduler. fillSchedule and
 * updateSchedule walk the server's graphs and hand each sub-graph to addGraphIntoSchedule. That
 * method adds one row per schedule entry of the sub-graph's task and tags the row with the entry's
 * Id, which updateGraphState and updateLog later use to find the entry again. Scheduler,
 * ServerName and GraphName must be set before these calls. fillSchedule, updateSchedule and
 * updateLog walk the graphs while holding a lock on the scheduler object, and calls from other
 * threads are passed to the UI thread with Invoke or BeginInvoke.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SLGraphClient;
using System.Collections.Generic;
using SLRegServiceLib;
namespace SLStreamCapture
{
    public class ScheduleCtrl : UserControl
    {
        /// <summary>
        /// Only stored and exposed through FileNameTemplateHolder; nothing in this control reads
        /// its settings.
        /// </summary>
        private FileNameTemplateHolder m_fileNameTemplateHolder = new FileNameTemplateHolder();

        /// Designer
        #region Designer
        private System.ComponentModel.IContainer components = null;
        private ListView scheduleView;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// MultiSelect is off, so at most one row is selected, which the code reading
        /// SelectedItems[0] relies on. The columns themselves are added later, in the Load handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.scheduleView = new System.Windows.Forms.ListView();
            this.SuspendLayout();
            // 
            // scheduleView
            // 
            this.scheduleView.Activation = System.Windows.Forms.ItemActivation.OneClick;
            this.scheduleView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scheduleView.FullRowSelect = true;
            this.scheduleView.GridLines = true;
            this.scheduleView.HideSelection = false;
            this.scheduleView.Location = new System.Drawing.Point(0, 0);
            this.scheduleView.MultiSelect = false;
            this.scheduleView.Name = "scheduleView";
            this.scheduleView.Size = new System.Drawing.Size(150, 150);
            this.scheduleView.TabIndex = 0;
            this.scheduleView.UseCompatibleStateImageBehavior = false;
            this.scheduleView.View = System.Windows.Forms.View.Details;
            this.scheduleView.MouseClick += new System.Windows.Forms.MouseEventHandler(this.scheduleView_MouseClick);
            // 
            // ScheduleCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.scheduleView);
            this.Name = "ScheduleCtrl";
            this.Load += new System.EventHandler(this.GraphTabPage_Load);
            this.ResumeLayout(false);
        }
        #endregion
        /// Initializer
        #region C'tor
        public ScheduleCtrl()
        {
            // Must run first, because it creates scheduleView, which every other member uses.
            InitializeComponent();
            // The default directory comes from the default-directories COM object. When that returns
            // null or empty, the user's Personal folder is used instead.
            ISLDefaultDirectories objDefDirs = new SLDefaultDirectoriesClass();
            m_prevFolder = objDefDirs.GetDefaultDirectory();
            if (String.IsNullOrEmpty(m_prevFolder))
            {
                m_prevFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
        }
        #endregion
        /// Implementation
        #region Implementation
        private MainForm m_mainForm;
        public MainForm MainForm
        {
            get { return m_mainForm; }
            set { m_mainForm = value; }
        }
        private SLGScheduler m_scheduler;
        public SLGScheduler Scheduler
        {
            get { return m_scheduler; }
            set { m_scheduler = value; }
        }
        public FileNameTemplateHolder FileNameTemplateHolder
        {
            get { return m_fileNameTemplateHolder; }
            set { m_fileNameTemplateHolder = value; }
        }
        /// <summary>
        /// Columns are added in the order name, start, stop, description. SubItems[3] in
        /// updateGraphState and the fixed indexes in updateColumnSize depend on this order. Until
        /// this handler has run, updateColumnSize finds no columns and does nothing.
        /// </summary>
        private void GraphTabPage_Load(object sender, EventArgs e)
        {
            // Here we add event handlers that we don't want to remove and that we want to be called first.
            scheduleView.ItemSelectionChanged += SLStreamCapture.MainForm.This.scheduleView_ItemSelectionChanged;
            scheduleView.MouseDoubleClick += SLStreamCapture.MainForm.This.scheduleView_MouseButtonEventHandler;
            scheduleView.KeyDown += SLStreamCapture.MainForm.This.scheduleView_KeyDown;
            scheduleView.Columns.Add(Properties.Resources.ResourceManager.GetString("ScheduleNameColumn"));
            scheduleView.Columns.Add(Properties.Resources.ResourceManager.GetString("ScheduleStartColumn"));
            scheduleView.Columns.Add(Properties.Resources.ResourceManager.GetString("ScheduleStopColumn"));
            scheduleView.Columns.Add(Properties.Resources.ResourceManager.GetString("ScheduleDescColumn"));
            updateColumnSize();
        }
        private bool m_bEditable = true;
        public bool Editable
        {
            get { return m_bEditable; }
            set { m_bEditable = value; }
        }
        private string m_graphName = "";
        public string GraphName
        {
            get { return m_graphName; }
            set { m_graphName = value; }
        }
        private string m_serverName = "";
        public string ServerName
        {
            get { return m_serverName; }
            set { m_serverName = value; }
        }
        public ListView ScheduleView
        {
            get { return scheduleView; }
        }
        private List<String> m_logLst = new List<String>();

        public List<String> LogLst
        {
            // With no selection this returns the control's own list. Otherwise it returns the
            // selected row's ScheduleTaskInfo list, which assumes every row's Tag is a
            // ScheduleTaskInfo, as addGraphIntoSchedule sets it.
            get { return scheduleView.SelectedItems.Count == 0 ? m_logLst : (scheduleView.SelectedItems[0].Tag as ScheduleTaskInfo).LogLst; }
        }
        private bool m_bSelected = false;
        public bool Selected
        {
            get { return m_bSelected; }
            set
            {
                m_bSelected = value;
            }
        }
        private void scheduleView_MouseClick(object sender, MouseEventArgs e)
        {
        }
        private string m_prevFolder;
        public string PrevFolder
        {
            get { return m_prevFolder; }
            set { m_prevFolder = value; }
        }
        public bool updateFileNameTemplate()
        {
            return true;
        }
        /// <summary>
        /// Adds rows only when the graph has a task whose name equals the graph's name and a
        /// non-empty XML configuration can be read. Otherwise it returns false without touching the
        /// list.
        /// </summary>
        public bool addGraphIntoSchedule(SLGGraph graph, string baseGraphName)
        {
            string shortTaskName = graph.Name.Substring(baseGraphName.Length + 1);
            if (graph.Task == null)
                return false;
            if (graph.Name != graph.Task.Name)
            {
                return false;
            }
            graph.Update();
            string strConfig = null;
            graph.GetXmlConfiguration(out strConfig);
            string deviceName;
            if (String.IsNullOrEmpty(strConfig))
                return false;
            // The first column shows the string getDeviceFileName returns from the configuration.
            deviceName = XmlGraphConfigParser.getDeviceFileName(strConfig, Properties.Resources.ResourceManager.GetString("DeviceName"));
            // The task list and schedule are refreshed on every call, so the enumeration below
            // sees current entries.
            this.m_scheduler.UpdateTaskList();
            this.m_scheduler.Schedule.Update();
            IEnumerator<SLGScheduleTask> enumScheduleInner = m_scheduler.Schedule.GetTaskEnumerator();
            enumScheduleInner.Reset();
            while (enumScheduleInner.MoveNext())
            {
                // Tasks are compared by reference. Each schedule entry of this task gets its own
                // row, so one task can produce several rows.
                if (enumScheduleInner.Current.Task == graph.Task)
                {
                    // The second argument is the image index, set to the row's position.
                    ListViewItem item = new ListViewItem(deviceName, ScheduleView.Items.Count);
                    String startTime, stopTime;
                    TaskTimeHelper.GetStartStopTimeString(enumScheduleInner.Current, out startTime, out stopTime);
                    item.SubItems.Add(startTime);
                    item.SubItems.Add(stopTime);
                    // The fourth column starts with the schedule entry's State; updateGraphState
                    // later overwrites it with the State of the entry's task.
                    item.SubItems.Add(enumScheduleInner.Current.State.ToString());
                    item.Tag = new ScheduleTaskInfo(enumScheduleInner.Current.Id);
                    // The first row added to an empty list is selected, so a selection exists as
                    // soon as rows appear.
                    if (ScheduleView.Items.Count == 0)
                    {
                        item.Selected = true;
                    }
                    ScheduleView.Items.Add(item);
                }
            }
            // Also true when no schedule entry referred to the task.
            return true;
        }

        /// <summary>
        /// Unlike updateSchedule, this does not clear the list first, so calling it twice adds
        /// every row twice.
        /// </summary>
        public int fillSchedule()
        {
            if (m_scheduler == null)
                return unchecked((int)0x80004005); // E_FAIL
            int nResult = 0;
            SLGServer objServer = null;
            // A success code with a null server still shows the error, and the method returns that
            // code, which is then 0.
            if ((nResult = m_scheduler.GetServer(m_serverName, out objServer)) != 0 || objServer == null)
            {
                MessageBox.Show(String.Format(Properties.Resources.Err_Server_Get, m_serverName), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return nResult;
            }
            SLGGraph objGraph = null;
            // A missing base graph returns without a message.
            if ((nResult = objServer.GetGraphByName(m_graphName, out objGraph)) != 0 || objGraph == null)
            {
                return nResult;
            }
            IEnumerator enumGraph = null;
            // Graph list holder
            lock (m_scheduler)
            {
                // The lock on the scheduler serializes this walk with the ones in updateSchedule
                // and updateLog.
                objServer.GetGraphsEnumerator(out enumGraph);
                enumGraph.Reset();
                while (enumGraph.MoveNext())
                {
                    // Name.Contains is a case-sensitive substring test of GraphName plus
                    // SpecSymbol, as the sub-graphs are named.
                    SLGGraph currGraph = enumGraph.Current as SLGGraph;
                    // The base graph itself is skipped, even though its name may pass the Contains
                    // test.
                    if (currGraph != null
                        && currGraph != objGraph
                        && currGraph.Name.Contains(m_graphName + GraphOperationHelper.SpecSymbol))
                    {
                        addGraphIntoSchedule(currGraph, m_graphName);
                    }
                }
            }

            updateColumnSize();
            return 0;
        }
        /// <summary>
        /// Indexes 0 to 3 assume exactly the four columns added on Load. With rows present, columns
        /// fit their content. With no rows, they fit the header text, so the headings stay
        /// readable.
        /// </summary>
        private void updateColumnSize()
        {
            if (scheduleView.Columns.Count > 0)
            {
                if (ScheduleView.Items.Count > 0)
                {
                    scheduleView.Columns[0].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                    scheduleView.Columns[1].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                    scheduleView.Columns[2].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                    scheduleView.Columns[3].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                }
                else
                {
                    scheduleView.Columns[0].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
                    scheduleView.Columns[1].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
                    scheduleView.Columns[2].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
                    scheduleView.Columns[3].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
                }
            }
        }
        ////////////////////////////////////////////////////////////
        /// This function request update becomes thread safe
        ///
        private delegate ScheduleTaskInfo getSelectedListViewItemTagDelegate();
        /// <summary>
        /// Shared by updateGraphState and updateSchedule, which both take no arguments and return
        /// int.
        /// </summary>
        private delegate int updateScheduleDelegate();
        public ScheduleTaskInfo getSelectedListViewItemTag()
        {
            // InvokeRequired required compares the thread ID of the
            // calling thread to the thread ID of the creating thread.
            // If these threads are different, it returns true.
            if (!this.InvokeRequired)
            {
                if (scheduleView.SelectedItems.Count > 0)
                {
                    return scheduleView.SelectedItems[0].Tag as ScheduleTaskInfo;
                }
            }
            else
            {
                // Without a window handle the call cannot be marshalled, so null is returned.
                if (IsHandleCreated)
                {
                    // Invoke blocks until the UI thread has run this same method, then returns its
                    // result.
                    return Invoke(new getSelectedListViewItemTagDelegate(getSelectedListViewItemTag)) as ScheduleTaskInfo;
                }
            }
            return null;
        }

        /// <summary>
        /// Copies the log of the selected row's sub-graph into that row's LogLst. It returns true
        /// only when a non-empty log was copied.
        /// </summary>
        public bool updateLog()
        {
            if (m_scheduler == null)
                return false;
            try
            {
                // Goes through getSelectedListViewItemTag, so this method may run on any thread. A
                // null result, from no selection or no handle, falls through to false.
                ScheduleTaskInfo info = getSelectedListViewItemTag();
                if (info != null)
                {
                    SLGServer objServer = null;
                    if (m_scheduler.GetServer(m_serverName, out objServer) != 0)
                    {
                        return false;
                    }
                    bool result = false;
                    lock (m_scheduler)
                    {
                        SLGGraph objGraph = null;
                        if (objServer.GetGraphByName(m_graphName, out objGraph) != 0)
                        {
                            return false;
                        }
                        IEnumerator<SLGScheduleTask> enumSchedule = m_scheduler.Schedule.GetTaskEnumerator();
                        enumSchedule.Reset();
                        // Stays empty when no schedule entry has the row's Id.
                        string taskName = "";
                        while (enumSchedule.MoveNext())
                        {
                            if (enumSchedule.Current.Id == info.Id)
                            {
                                taskName = enumSchedule.Current.Task.Name;
                                break;
                            }
                        }
                        IEnumerator<SLGGraph> enumGraph = objServer.GetGraphsEnumerator();
                        enumGraph.Reset();
                        while (enumGraph.MoveNext())
                        {
                            SLGGraph currGraph = enumGraph.Current;
                            // The sub-graph whose name equals the task name, ignoring case, is the
                            // one whose log is read.
                            if (currGraph != null
                                && currGraph != objGraph
                                && currGraph.Name.Contains(m_graphName + GraphOperationHelper.SpecSymbol)
                                && String.Compare(currGraph.Name, taskName, true) == 0)
                            {
                                currGraph.UpdateLog();
                                if (!String.IsNullOrEmpty(currGraph.Log))
                                {
                                    // An empty log leaves the previous lines in place and result
                                    // false.
                                    info.LogLst.Clear();
                                    // Splitting on the newline character alone leaves a carriage
                                    // return at the end of each line when the log has Windows line
                                    // ends.
                                    info.LogLst.AddRange(currGraph.Log.Split(new char[] { '\n' }));
                                    result = true;
                                }
                            }
                        }
                    } // lock
                    return result;
                }
            }
            catch (System.InvalidOperationException)
            {
                // do nothing - collection was changed
                return false;
            }
            catch (System.Exception) // all others just ignore
            {
                // Any other failure is also reported only as false.
                return false;
            }
            return false;
        }
        /// <summary>
        /// On the UI thread this refreshes the scheduler and rewrites each row's state column. From
        /// another thread it queues itself with BeginInvoke and returns 0 at once, so the caller
        /// never sees the outcome.
        /// </summary>
        public int updateGraphState()
        {
            // InvokeRequired required compares the thread ID of the
            // calling thread to the thread ID of the creating thread.
            // If these threads are different, it returns true.
            if (!this.InvokeRequired)
            {
                if (m_scheduler == null)
                    return unchecked((int)0x80004005); // E_FAIL
                try
                {
                    m_scheduler.UpdateTaskList();
                    m_scheduler.Schedule.Update();
                    int nRunState = 0;
                    foreach (ListViewItem item in this.scheduleView.Items)
                    {
                        ScheduleTaskInfo info = item.Tag as ScheduleTaskInfo;
                        if (info != null)
                        {
                            string taskId = info.Id;
                            IEnumerator<SLGScheduleTask> enumSchedule = m_scheduler.Schedule.GetTaskEnumerator();
                            enumSchedule.Reset();
                            while (enumSchedule.MoveNext())
                            {
                                if (enumSchedule.Current.Id == taskId)
                                {
                                    // Column 3 gets the state of the entry's task, matched through
                                    // the Id stored in the row's Tag.
                                    item.SubItems[3].Text = enumSchedule.Current.Task.State.ToString();
                                    if (enumSchedule.Current.Task.State == SLGTaskState.SLGTaskState_Paused)
                                    {
                                        break;
                                    }
                                    nRunState++;
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (System.InvalidOperationException)
                {
                    // Raised when the scheduler's collections change during enumeration. Like any
                    // other error, it is shown to the user, and the method still returns 0.
                    MessageBox.Show(Properties.Resources.Err_Exception_GraphState_Update_Enumerator, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show(String.Format(Properties.Resources.Err_Exception_GraphState_Update_Unknown, ex.Message), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                if (this.IsHandleCreated)
                {
                    this.BeginInvoke(new updateScheduleDelegate(updateGraphState));
                }
            }
            return 0;
        }
        /// <summary>
        /// Rebuilds all rows on the UI thread, keeping the selection at the same position where
        /// possible. Other threads queue the call with BeginInvoke and get 0 immediately.
        /// </summary>
        public int updateSchedule()
        {
            if (!this.InvokeRequired)
            {
                if (m_scheduler == null)
                    return unchecked((int)0x80004005); // E_FAIL
                // Defaults to the first row when nothing is selected.
                int nSelectedIndex = 0;
                if (scheduleView.SelectedItems.Count > 0)
                {
                    nSelectedIndex = scheduleView.SelectedItems[0].Index;
                }
                int nResult = 0;
                SLGServer objServer = null;
                if ((nResult = m_scheduler.GetServer(m_serverName, out objServer)) != 0 || objServer == null)
                {
                    MessageBox.Show(String.Format(Properties.Resources.Err_Server_Get, m_serverName), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return nResult;
                }
                SLGGraph objGraph = null;
                if ((nResult = objServer.GetGraphByName(m_graphName, out objGraph)) != 0 || objGraph == null)
                {
                    MessageBox.Show(String.Format(Properties.Resources.Err_Graph_Get, m_graphName), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return nResult;
                }

                // Reached only after both lookups succeed, so a failed lookup leaves the old rows
                // in place.
                scheduleView.Items.Clear();
                IEnumerator enumGraph = null;
                m_scheduler.UpdateTaskList();
                m_scheduler.Schedule.Update();
                lock (m_scheduler)
                {
                    objServer.GetGraphsEnumerator(out enumGraph);
                    enumGraph.Reset();
                    while (enumGraph.MoveNext())
                    {
                        SLGGraph currGraph = enumGraph.Current as SLGGraph;
                        if (currGraph != null
                            && currGraph != objGraph
                            && currGraph.Name.Contains(m_graphName + GraphOperationHelper.SpecSymbol))
                        {
                            addGraphIntoSchedule(currGraph, m_graphName);
                            // Each matching sub-graph overwrites Editable, so the last one
                            // enumerated decides. It is true only if that graph is in the
                            // WaitRecord state; with no matching sub-graph, the old value stays.
                            m_bEditable = currGraph.State == SLGGraphState.SLGGraphState_WaitRecord;
                        }
                    }
                    // Clamps the old index to the new row count. Example: index 4 with 3 rows
                    // becomes 2. With no rows it becomes -1, but the check below then selects
                    // nothing.
                    if (scheduleView.Items.Count <= nSelectedIndex)
                    {
                        nSelectedIndex = scheduleView.Items.Count - 1;
                    }
                    if (scheduleView.Items.Count > 0)
                    {
                        scheduleView.Items[nSelectedIndex].Selected = true;
                    }
                } // lock
                updateColumnSize();
            }
            else
            {
                if (this.IsHandleCreated)
                {
                    this.BeginInvoke(new updateScheduleDelegate(updateSchedule));
                }
            }
            return 0;
        } // Updating of schedule
        #endregion
    }
}
