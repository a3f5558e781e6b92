/*
 * Runs the main window for scheduling capture recordings against a graph scheduler. Each base
 * graph found on the scheduler's servers becomes a tab that hosts a ScheduleCtrl. Each record in
 * that tab is a subgraph cloned from the base graph, with its own output file name, wrapped in a
 * task and added to the schedule. The call order is fixed: initialize runs on Load, then connect
 * fills the tabs and starts a polling thread, and disconnect saves each tab's settings and stops
 * the thread. The UI handlers and the polling thread take the schedulesTabCtrl lock around tab
 * access, and scheduler changes run under the m_scheduler lock. Window size and per-graph folder
 * and template settings are read from an XML config on Load and written back on close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

using SLGraphClient;
using SLMessageQueue2Lib;
using RaldaRex;

namespace SLStreamCapture
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Milliseconds that stopGraphStateUpdate waits in Join for the polling thread to end
        /// before it calls Abort on that thread.
        /// </summary>
        public static int s_threadWaitTime = 1000;
        /// <summary>
        /// Milliseconds between polling passes. graphStateUpdateThread runs one pass and then waits
        /// this long on m_updateThreadStopEvent, so a stop request is seen within one interval.
        /// </summary>
        public static int s_updateThreadWaitTime = 1000;

        /// <summary>
        /// Identifier passed with a host name to CheckSoftwareId. checkSoftwareID treats any
        /// nonzero returned state as a pass.
        /// </summary>
        private const uint _cStreamCaptureId = 12337;

        /// <summary>
        /// Static form reference. It is never assigned in this class.
        /// </summary>
        public static MainForm This;

        /// <summary>
        /// Message-server connection created in initialize. It stays null when creation throws a
        /// COMException, and checkSoftwareID then passes every host. Each FileNameForm also
        /// receives it along with a server address.
        /// </summary>
        private ISLMSConnection m_msConnecton;

        /// <summary>
        /// Address that connect passes to m_scheduler.Connect. SchedulerForm can replace it, and
        /// toolBtnConnect_Click does nothing while it is null or empty.
        /// </summary>
        private String m_schedulerAddress = "localhost";
        /// <summary>
        /// Scheduler created in initialize. It is null before Load has run and again after
        /// deinitialize runs during close.
        /// </summary>
        public SLGScheduler Scheduler
        {
            get { return m_scheduler; }
        }
        /// <summary>
        /// Counter appended to a base graph name to build subgraph names. Both createSubGraph
        /// overloads post-increment it and skip numbers whose name already exists, so it only grows
        /// during a session and is never saved. Example: for base "X" with "X_0" already on the
        /// server and the counter at 0, the loop tries X_0 (taken), then X_1 (free), and leaves the
        /// counter at 2.
        /// </summary>
        private int m_graphNum = 0;

        /// <summary>
        /// When true, disconnecting or closing while any tab holds at least one record shows
        /// WarningForm first. The "don't show" box and OptionsForm change it, and it is saved in
        /// the config file.
        /// </summary>
        private bool m_bShowWrnMessage = true;
        /// <summary>
        /// Read from and written back to the config file. When true, MainForm_Load connects right
        /// after it has read the configuration.
        /// </summary>
        private bool m_bAutoConnect = false;
        public string SchedulerAddress
        {
            get { return m_schedulerAddress; }
            set { m_schedulerAddress = value; }
        }

        /// <summary>
        /// Per-graph settings keyed by graph name: last used folder and file name template. Filled
        /// from the config file on Load, refilled from the open tabs on every disconnect, applied
        /// to new tabs in processBaseGraph, and written out on close. Dictionary.Add throws on a
        /// repeated key, so names must be unique.
        /// </summary>
        private Dictionary<string, ScheduleDesc> m_schedulesDescDict = null;

        /// <summary>
        /// Signature getSelectedTab uses to marshal itself onto the UI thread with a blocking
        /// Invoke.
        /// </summary>
        private delegate TabPage getSelectedTabDelegate();
        /// <summary>
        /// Polling thread started by startGraphStateUpdate. stopGraphStateUpdate resets it to null,
        /// and so does the thread entry point when the loop throws.
        /// </summary>
        private Thread m_graphStateUpdateThread = null;
        /// <summary>
        /// Manual-reset event that ends the poll loop: Reset before each start, Set to stop. It
        /// stays signalled until the next Reset, so every later WaitOne in the loop returns at
        /// once.
        /// </summary>
        private ManualResetEvent m_updateThreadStopEvent = null;

        private SLGScheduler m_scheduler = null;

        /// <summary>
        /// Starting folder for the load and save graph dialogs. The constructor seeds it from the
        /// default directory service, and each confirmed dialog replaces it with the folder of the
        /// chosen file.
        /// </summary>
        private string _initDirectory = string.Empty;
        /// <summary>
        /// Builds the designer controls, then asks the registration service's COM class for the
        /// default directory to seed _initDirectory. Any exception is swallowed; _initDirectory
        /// then stays empty and the file dialogs open wherever they default.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
            try
            {
                SLRegServiceLib.ISLDefaultDirectories defaultDirectories = new SLRegServiceLib.SLDefaultDirectoriesClass();
                if (defaultDirectories != null)
                {
                    _initDirectory = defaultDirectories.GetDefaultDirectory();
                    string settingsDir = defaultDirectories.GetSettingsDirectory();
                }
            }
            catch (Exception ex)
            {
                string s = ex.Message;
            }   
        }

        /// <summary>
        /// Creates the scheduler, the unsignalled stop event, the empty settings dictionary, and
        /// then the message-server connection. It shows an error and returns false only when one of
        /// the first three steps throws or yields null. A missing message server is reported but
        /// still returns true, with m_msConnecton left null.
        /// </summary>
        private bool initialize()
        {
            try
            {
                m_scheduler = new SLGScheduler();
                if (m_scheduler == null)
                {
                    MessageBox.Show(Properties.Resources.Err_Scheduler_UnableToCreate, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;                    
                }

                m_updateThreadStopEvent = new ManualResetEvent(false);
                if (m_updateThreadStopEvent == null)
                {
                    MessageBox.Show(Properties.Resources.Err_Initialization_CriticalFail, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                m_schedulesDescDict = new Dictionary<String, ScheduleDesc>();
                if (m_schedulesDescDict == null)
                {
                    MessageBox.Show(Properties.Resources.Err_Initialization_CriticalFail, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // The message-server connection is optional. Only a COMException is caught here, and
            // any other exception from this constructor propagates to MainForm_Load.
            try 
            {                
                m_msConnecton = new SLMSConnectionClass();
            }
            catch (COMException ex) 
            {
                m_msConnecton = null;
                MessageBox.Show(String.Format("{0}. {1}", Properties.Resources.Err_MessageServer_Absent, ex.Message), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return true;
            }

            return true;
        }

        /// <summary>
        /// Undoes initialize during close: empties and drops the settings dictionary, closes the
        /// stop event, drops the scheduler and releases the connection. It must come after
        /// disconnect and the config save, because both of those read m_schedulesDescDict and
        /// disconnect also needs m_scheduler.
        /// </summary>
        private void deinitialize()
        {
            if (m_schedulesDescDict != null)
            {
                m_schedulesDescDict.Clear();
                m_schedulesDescDict = null;
            }

            if (m_updateThreadStopEvent != null)
            {
                m_updateThreadStopEvent.Close();
                m_updateThreadStopEvent = null;
            }

            m_scheduler = null;

            if (m_msConnecton != null) 
            {
                // Only a COM object is released; Mono's stand-in is a managed one.
                if (Marshal.IsComObject(m_msConnecton))
                    Marshal.ReleaseComObject(m_msConnecton);
                m_msConnecton = null;
            }
        }


        /// <summary>
        /// Asks the message server whether hostName is registered for _cStreamCaptureId. Returns
        /// true when there is no connection or when the check throws. Returns false when the
        /// connection lacks the security interface or reports a state of zero. Example: state 5
        /// gives true, state 0 gives false.
        /// </summary>
        private bool checkSoftwareID(string hostName)
        {
            try 
            {
                if (m_msConnecton == null) 
                {
                    return true;
                }

                // The as cast queries the COM object for its remote security interface; null means
                // the object does not offer it.
                ISLRemoteSecurity security = m_msConnecton as ISLRemoteSecurity;

                if (security == null) 
                {
                    return false;
                }

                Int32 state;
                security.CheckSoftwareId(hostName, MainForm._cStreamCaptureId, out state);
                return (state != 0);        
            }
            catch 
            {
            }            
            return true;
        }

        /// <summary>
        /// Startup sequence: initialize, check localhost registration, read the XML config, then
        /// optionally auto-connect. Auto-connect runs only after the schedule entries are in
        /// m_schedulesDescDict, so the tabs it creates pick up their saved folder and template.
        /// Errors while reading the file are shown as information, and the form keeps its designer
        /// defaults.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            if (!initialize())
            {
                Close();                
            }

            if (!checkSoftwareID("localhost"))
            {
                MessageBox.Show(Properties.Resources.Err_No_RegistrationLocalhost, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Close();
            }

            SLRegServiceLib.ISLDefaultDirectories defaultDirectories = new SLRegServiceLib.SLDefaultDirectoriesClass();
            
            // Falls back to the local application data folder. The settings segment, product name
            // and extension are joined with no separator, exactly as MainForm_FormClosing joins
            // them when saving, so load and save use the same path.
            String configPath = String.Format("{0}\\{1}{2}{3}",
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                Properties.Resources.Path_ApplSettings, Application.ProductName,
                Properties.Resources.ConfigFile_Ext);
            // When the registration service object exists, its settings directory replaces the
            // local-application-data fallback.
            if (defaultDirectories != null)
            {
                configPath = String.Format("{0}\\{1}{2}{3}",
                defaultDirectories.GetSettingsDirectory(),
                Properties.Resources.Path_ApplSettings, Application.ProductName,
                Properties.Resources.ConfigFile_Ext);
            }

            try
            {
                XmlDocument configureDoc = new XmlDocument();
                // With no resolver, the document does not fetch external resources such as DTDs
                // while parsing.
                configureDoc.XmlResolver = null;
                configureDoc.Load(configPath);                
                XmlElement rootElem = configureDoc.DocumentElement;
                // Case-insensitive root check. A file with a different root is skipped silently,
                // which also skips auto-connect.
                if (String.Compare(rootElem.Name, Properties.Resources.XmlRootElement, true) == 0)
                {
                    // Each attribute is parsed strictly. A missing attribute reads as an empty
                    // string, which Boolean.Parse or Int32.Parse rejects with FormatException, and
                    // that ends the load before any schedule entries are read or auto-connect
                    // runs.
                    m_bAutoConnect = Boolean.Parse(rootElem.GetAttribute(Properties.Resources.XmlAttrAutoConnect));
                    this.Width = Int32.Parse(rootElem.GetAttribute(Properties.Resources.XmlAttrMainWidth));
                    this.Height = Int32.Parse(rootElem.GetAttribute(Properties.Resources.XmlAttrMainHeight));
                    // Restores the divider between the schedule tabs and the log list from the
                    // value saved from the same property on close.
                    splitContainerMain.SplitterDistance = Int32.Parse(rootElem.GetAttribute(Properties.Resources.XmlAttrInfoHeight));
                    m_bShowWrnMessage = Boolean.Parse(rootElem.GetAttribute(Properties.Resources.XmlAttrShowWrnMsg));

                    // GetElementsByTagName matches schedule elements at any depth below the root,
                    // in document order.
                    XmlNodeList scheduleNodesList = rootElem.GetElementsByTagName(Properties.Resources.XmlElementSchedule);
                    foreach (var node in scheduleNodesList)
                    {
                        ScheduleDesc scheduleDesc = new ScheduleDesc();

                        XmlElement scheduleElem = node as XmlElement;
                        if (scheduleElem != null)
                        {
                            scheduleDesc.Name = scheduleElem.GetAttribute(Properties.Resources.XmlAttrName);
                            scheduleDesc.FolderPath = scheduleElem.GetAttribute(Properties.Resources.XmlAttrFolderPath);
                        }
                        // Only the first file name template child is used; the holder's load reads
                        // that node's content.
                        XmlNodeList filenameTemplateNodesList = scheduleElem.GetElementsByTagName(Properties.Resources.XmlElementFileNameTemplate);
                        if (filenameTemplateNodesList.Count > 0)
                        {
                            XmlNode filenameTemplateNode = filenameTemplateNodesList.Item(0);
                            scheduleDesc.FileNameTemplateHolder.load(filenameTemplateNode); 
                        }
                        
                        // A repeated graph name makes Add throw ArgumentException. The handler
                        // below reports it with the invalid-file-name message, and the remaining
                        // entries and auto-connect are skipped.
                        m_schedulesDescDict.Add(scheduleDesc.Name, scheduleDesc);
                    }

                    if (m_bAutoConnect)
                    {
                        // connect only runs when the scheduler exists; its result is not checked,
                        // so a failed auto-connect leaves the form disconnected without a message
                        // here.
                        connect();
                    }
                }
            }
            catch (XmlException ex)
            {
                // Each handler maps one kind of load failure to its own resource message. All of
                // them use an information icon and leave the form open with the values applied so
                // far.
                MessageBox.Show(String.Format(Properties.Resources.Err_Exception_Xml, ex.Message), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (ArgumentException ex)
            {
                MessageBox.Show(String.Format(Properties.Resources.Err_Exception_InvalidFileName, ex.Message), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (PathTooLongException ex)
            {
                MessageBox.Show(String.Format(Properties.Resources.Err_Exception_FileNameTooLong, ex.Message), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (DirectoryNotFoundException ex)
            {
                MessageBox.Show(String.Format(Properties.Resources.Err_Exception_Directory_NotFound, ex.Message), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (UnauthorizedAccessException ex)
            {
                MessageBox.Show(String.Format(Properties.Resources.Err_Exception_UnAuth_Access, ex.Message), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (NotSupportedException)
            {
                MessageBox.Show(Properties.Resources.Err_Exception_NotSupported, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }             
            catch (SecurityException ex)
            {
                MessageBox.Show(String.Format(Properties.Resources.Err_Exception_Security, ex.Message), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (System.FormatException ex)
            {
                // FormatException covers the strict Parse calls above. OverflowException, raised
                // for numbers outside the Int32 range, and any other exception end the load with
                // no message.
                MessageBox.Show(String.Format(Properties.Resources.Err_Exception_Format_Wrong, ex.Message), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }	
            catch (OverflowException)
            {
            }	
            catch (Exception)
            {
            }			
        }

        /// <summary>
        /// Close sequence: optional warning (Cancel keeps the form open), disconnect, config write,
        /// deinitialize. A failure while writing the file is shown but does not block closing. The
        /// outer catch swallows anything else, such as failing to create the settings directory,
        /// and deinitialize is skipped in that case.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // getTotalItemCount sums rows over every tab. With no records, or with warnings turned
            // off, no dialog is shown.
            if (m_bShowWrnMessage && getTotalItemCount() != 0)
            {
                WarningForm messageForm = new WarningForm();
                if (messageForm.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }

                // The "don't show" box is inverted into the flag, so ticking it turns the warning
                // off, and the new value is saved below.
                m_bShowWrnMessage = !messageForm.DontShowMsg;
            }

            // disconnect must run before the save. It rebuilds m_schedulesDescDict from the open
            // tabs, so the file records current folders and templates. When disconnect returns
            // early, the dictionary keeps the entries read at Load.
            disconnect();

            try
            {
                SLRegServiceLib.ISLDefaultDirectories defaultDirectories = new SLRegServiceLib.SLDefaultDirectoriesClass();

                String configDirectory = String.Format("{0}\\{1}",
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                Properties.Resources.Path_ApplSettings);
                if (defaultDirectories != null)
                {
                    configDirectory = String.Format("{0}\\{1}",
                    defaultDirectories.GetSettingsDirectory(),
                    Properties.Resources.Path_ApplSettings);
                }
                 
                // Creates the settings folder the first time the application is closed.
                if (!Directory.Exists(configDirectory)) 
                {
                    Directory.CreateDirectory(configDirectory);    
                }

                // Same concatenation as on Load, so the file is written where MainForm_Load will
                // look for it.
                String configFilePath = configDirectory + Application.ProductName + Properties.Resources.ConfigFile_Ext;

                try
                { 
                    // A fresh document replaces the whole file. Values are written with ToString,
                    // which produces the forms Boolean.Parse and Int32.Parse accept on the next
                    // Load.
                    XmlDocument configDoc = new XmlDocument();
                    XmlElement rootElem = configDoc.CreateElement(Properties.Resources.XmlRootElement);
                    
                    rootElem.SetAttribute(Properties.Resources.XmlAttrAutoConnect, m_bAutoConnect.ToString());
                    rootElem.SetAttribute(Properties.Resources.XmlAttrMainWidth, this.Width.ToString());
                    rootElem.SetAttribute(Properties.Resources.XmlAttrMainHeight, this.Height.ToString());
                    rootElem.SetAttribute(Properties.Resources.XmlAttrInfoHeight, splitContainerMain.SplitterDistance.ToString());
                    rootElem.SetAttribute(Properties.Resources.XmlAttrShowWrnMsg, m_bShowWrnMessage.ToString());
                    configDoc.AppendChild(rootElem);                    
                    // One schedule element per dictionary entry, holding name, folder and a
                    // template child filled by the holder's save.
                    foreach (var keyValue in m_schedulesDescDict)
                    {
                        XmlElement scheduleRootElem = configDoc.CreateElement(Properties.Resources.XmlElementSchedule);
                        scheduleRootElem.SetAttribute(Properties.Resources.XmlAttrName, keyValue.Value.Name);
                        scheduleRootElem.SetAttribute(Properties.Resources.XmlAttrFolderPath, keyValue.Value.FolderPath);

                        XmlElement scheduleFileNameTemplateElem = configDoc.CreateElement(Properties.Resources.XmlElementFileNameTemplate);
                        keyValue.Value.FileNameTemplateHolder.save(scheduleFileNameTemplateElem);
                        scheduleRootElem.AppendChild(scheduleFileNameTemplateElem);

                        rootElem.AppendChild(scheduleRootElem);
                    }
                    configDoc.Save(configFilePath);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(String.Format(Properties.Resources.Err_Exception_Config_Save, ex.Message), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }


                // Runs whether or not the save succeeded, since the inner catch handles save
                // failures.
                deinitialize();               
            }
            catch 
            {
            }
        }

        /// <summary>
        /// Starts a new poll thread. Reset clears the stop signal left by a previous disconnect;
        /// otherwise WaitOne would return true at once and the loop would exit after one pass. The
        /// form is passed as the thread argument. If the thread cannot be created or started, the
        /// error is shown and the field is left null.
        /// </summary>
        private void startGraphStateUpdate()
        {
            try
            {
                m_updateThreadStopEvent.Reset();
                m_graphStateUpdateThread = new Thread(GraphStateUpdateThreadStart);
                m_graphStateUpdateThread.Start(this);
            }
            catch (OutOfMemoryException ex)
            {
                MessageBox.Show(String.Format(Properties.Resources.Err_Exception_Thread_OutofMem, ex.Message), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                m_graphStateUpdateThread = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                m_graphStateUpdateThread = null;
            }
        }

        /// <summary>
        /// Signals the loop, waits up to s_threadWaitTime milliseconds, then aborts a thread that
        /// is still running. The field is cleared in finally whatever happens. Join blocks the UI
        /// thread, so a poll pass waiting in getSelectedTab's Invoke cannot complete until the
        /// timeout, and it then ends through Abort.
        /// </summary>
        private void stopGraphStateUpdate()
        {
            try
            {
                m_updateThreadStopEvent.Set();
                // wait for thread is close:
                if (m_graphStateUpdateThread != null)
                {
                    if (!m_graphStateUpdateThread.Join(s_threadWaitTime))
                    {
                        m_graphStateUpdateThread.Abort();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }	
            finally
            {
                m_graphStateUpdateThread = null;
            }
        }

        /// <summary>
        /// Thread entry point. It runs the loop on the passed form. The ThreadAbortException raised
        /// by stopGraphStateUpdate is absorbed; any other exception ends the thread and clears the
        /// form's thread field.
        /// </summary>
        private static void GraphStateUpdateThreadStart(object obj)
        {
            MainForm form = obj as MainForm;
            try
            {
                if (form != null)
                {
                    form.graphStateUpdateThread();
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception)
            {
                form.m_graphStateUpdateThread = null;
            }
        }

        /// <summary>
        /// Poll loop. Each pass gets the selected tab on the UI thread, refreshes that tab's graph
        /// state under the tab lock, and posts a log refresh when updateLog reports a change. The
        /// do-while runs at least once. WaitOne returning true means stop was signalled; a timeout
        /// returns false and starts the next pass.
        /// </summary>
        private void graphStateUpdateThread()
        {
            do 
            {
                // Fetched before taking the lock. getSelectedTab blocks on Invoke, and UI handlers
                // take the same lock, so calling it while holding the lock could leave each thread
                // waiting for the other.
                TabPage selectedTab = getSelectedTab();
                ScheduleCtrl ctrl = null;
                // While held, UI handlers that also lock schedulesTabCtrl cannot add, remove or
                // clear tabs under updateGraphState.
                lock (schedulesTabCtrl)
                {
                    if (selectedTab != null && selectedTab.Controls.Count > 0)
                    {
                        ctrl = selectedTab.Controls[0] as ScheduleCtrl;
                        if (ctrl != null)
                        {
                            ctrl.updateGraphState();
                        }
                    }
                }
                // updateLog reads the selected row with a blocking Invoke too, so it runs after the
                // lock is left; updateScheduleLog posts the refresh with BeginInvoke from here.
                if (ctrl != null && ctrl.updateLog())
                {
                    updateScheduleLog(ctrl);
                }
            } while (!m_updateThreadStopEvent.WaitOne(s_updateThreadWaitTime, false));
        }

        private delegate void updateScheduleLogDelegate(ScheduleCtrl ctrl);
        /// <summary>
        /// Rebuilds the log list. Item 0, if it is a non-empty string, is kept as the first line;
        /// this is where schedulesTabCtrl_SelectedIndexChanged puts the graph parameter summary.
        /// Then every ctrl.LogLst entry is appended. Example: items ["info","a"] with LogLst
        /// ["a","b"] gives ["info","a","b"]. From another thread the call posts itself with
        /// BeginInvoke and returns at once.
        /// </summary>
        public void updateScheduleLog(ScheduleCtrl ctrl)
        {
            if (!InvokeRequired)
            {
                try
                {
                    String infoMsg = null;
                    if (listBoxGraphParam.Items.Count > 0)
                    {
                        infoMsg = listBoxGraphParam.Items[0] as String;
                    }

                    listBoxGraphParam.Items.Clear();

                    if (!String.IsNullOrEmpty(infoMsg))
                    {
                        listBoxGraphParam.Items.Add(infoMsg);
                    }

                    foreach (String s in ctrl.LogLst)
                    {
                        listBoxGraphParam.Items.Add(s);
                    }
                }
                catch (SystemException ex)
                {
                    MessageBox.Show(String.Format(Properties.Resources.Err_Exception_Log_Update, ex.Message), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }				
            }
            else
            {
                // Without a window handle, for example before the form is shown or after it is
                // destroyed, the refresh is dropped instead of posted.
                if (IsHandleCreated)
                {
                    Object[] args = { ctrl };
                    BeginInvoke(new updateScheduleLogDelegate(updateScheduleLog), args);
                }
            }
        }

        /// <summary>
        /// Returns the selected tab. From the poll thread it marshals itself with a blocking
        /// Invoke. It returns null off the UI thread when no handle exists, and the poll loop then
        /// skips that pass.
        /// </summary>
        public TabPage getSelectedTab()
        {
            if (!InvokeRequired)
            {
                return schedulesTabCtrl.SelectedTab;
            }
            else
            {
                if (IsHandleCreated)
                {
                    return Invoke(new getSelectedTabDelegate(getSelectedTab)) as TabPage;
                }            
            }
            return null;
        }

        /// <summary>
        /// Counts schedule rows across all tabs. A tab whose first control is not a ScheduleCtrl
        /// adds nothing. The close and disconnect handlers use the count to decide whether to warn.
        /// </summary>
        private int getTotalItemCount()
        {
            int totalItemCount = 0;
            lock (schedulesTabCtrl)
            {
                foreach (TabPage tabPage in schedulesTabCtrl.TabPages)
                {
                    if (tabPage.Controls.Count > 0)
                    {
                        ScheduleCtrl ctrl = tabPage.Controls[0] as ScheduleCtrl;
                        if (ctrl != null)
                        {
                            totalItemCount += ctrl.ScheduleView.Items.Count;
                        }
                    }                        
                }
            }				
            return totalItemCount;
        }
        
        /// <summary>
        /// A left-button mouse event opens the editor for the first selected row of the current
        /// tab; other buttons are ignored.
        /// </summary>
        public void scheduleView_MouseButtonEventHandler(Object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                editRecord();
            }
        }

        /// <summary>
        /// The Delete key goes through removeRecord, which still asks for confirmation before
        /// deleting anything.
        /// </summary>
        public void scheduleView_KeyDown(Object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                removeRecord();
            }
        }

        /// <summary>
        /// Refreshes the log list for the current tab, then sets the record commands from the
        /// ListView that raised the event. Remove and modify need a selection; remove-all needs at
        /// least one row. Example: 3 rows with none selected turns remove and modify off and leaves
        /// remove-all on.
        /// </summary>
        public void scheduleView_ItemSelectionChanged(Object sender, ListViewItemSelectionChangedEventArgs e) 
        {
            ListView view = sender as ListView;            

            if (schedulesTabCtrl.SelectedTab != null &&
                schedulesTabCtrl.SelectedTab.Controls.Count > 0)
            {
                ScheduleCtrl ctrl = schedulesTabCtrl.SelectedTab.Controls[0] as ScheduleCtrl;
                if (ctrl != null)
                {
                    ctrl.updateLog();
                    updateScheduleLog(ctrl);
                }
            }
                         
            if (view != null)
            {
                toolBtnRemoveRecord.Enabled = (view.SelectedItems.Count != 0);
                toolBtnRemoveAllRecords.Enabled = (view.Items.Count != 0);
                toolBtnModifyRecord.Enabled = toolBtnRemoveRecord.Enabled;
                removeRecordToolStripMenuItem.Enabled = toolBtnRemoveRecord.Enabled;
                removeAllRecordsToolStripMenuItem.Enabled = toolBtnRemoveAllRecords.Enabled;
                modifyRecordToolStripMenuItem.Enabled = toolBtnRemoveRecord.Enabled;
                toolBtnModifyRecord.Enabled = toolBtnRemoveRecord.Enabled;
            }				
        }

        /// <summary>
        /// Looks up the server and then the graph by name, shows an error and stops when either
        /// lookup fails, and otherwise hands both objects to the overload below.
        /// </summary>
        private void addScheduleTab(String serverName, String graphName)
        {
            if (m_scheduler == null) 
            {
                return;
            }

            SLGServer server = null;
            if (m_scheduler.GetServer(serverName, out server) != 0 || server == null)
            {
                MessageBox.Show(String.Format(Properties.Resources.Err_Server_Get, serverName), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            SLGGraph graph = null;
            if (server.GetGraphByName(graphName, out graph) != 0 || graph == null)
            {
                MessageBox.Show(String.Format(Properties.Resources.Err_Graph_Get, graphName), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            addScheduleTab(server, graph);
        }

        /// <summary>
        /// Adds a tab only for graphs whose name contains Graph_Prefix. The tab text drops as many
        /// leading characters as the prefix has. Example: with a 4-character prefix, "abcdNews"
        /// becomes "News".
        /// </summary>
        private void addScheduleTab(SLGServer server, SLGGraph graph)
        {
            try
            {
                 String graphPrefix = Properties.Resources.ResourceManager.GetString("Graph_Prefix");
                 if (graph.Name.Contains(graphPrefix))
                 {
                     TabPage tabPage = new TabPage();
                     ScheduleCtrl ctrl = new ScheduleCtrl();
                     ctrl.MainForm = this;

                     tabPage.Text = graph.Name.Substring(Properties.Resources.ResourceManager.GetString("Graph_Prefix").Length);
                     tabPage.Controls.Add(ctrl);
                     ctrl.Dock = DockStyle.Fill;
                     ctrl.Scheduler = m_scheduler;
                     ctrl.ServerName = server.Name;
                     ctrl.GraphName = graph.Name;
                     // The page joins the tab control only when updateSchedule returns 0;
                     // otherwise the new page and control are dropped.
                     if (ctrl.updateSchedule() == 0)
                     {                        
                         lock (schedulesTabCtrl)
                         {
                            schedulesTabCtrl.TabPages.Add(tabPage);                            
                         }
                     }                   
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }		
        }

        /// <summary>
        /// Checks every server address with checkSoftwareID and shows one message listing the
        /// failing addresses, one per line. Nothing is shown when all pass. The scheduler lock is
        /// held for the whole walk.
        /// </summary>
        private void checkAllServersSoftwareId()
        {

            try
            {
                System.Collections.IEnumerator servers = null;
                lock (m_scheduler)
                {
                    if (m_scheduler.GetServersEnumerator(out servers) != 0 || servers == null)
                    {
                        return;
                    }

                    servers.Reset();
                    StringBuilder serversList = new StringBuilder();
                    while (servers.MoveNext())
                    {
                        SLGServer server = servers.Current as SLGServer;
                        if (server != null)
                        {
                            if (!checkSoftwareID(server.Address))
                            {
                                serversList.AppendLine(server.Address);
                            }
                         }
                    }

                    if (!String.IsNullOrEmpty(serversList.ToString()))
                    {
                        MessageBox.Show(String.Format(Properties.Resources.Err_No_Registration, serversList.ToString()), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    
                 }
            }
            catch (InvalidOperationException ex)
            {
                MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }		
        }

        /// <summary>
        /// Rebuilds every tab from the scheduler. It clears the tabs, refreshes each server's
        /// graphs, the task list and the schedule, then refreshes each server's devices and passes
        /// each graph to processGraph. If either enumerator cannot be obtained, the tabs are
        /// cleared and an error is shown. At the end the selection handler sets the record buttons
        /// and log for the tab that is now selected.
        /// </summary>
        private void fillSchedulesTabCtrl()
        {
            if (m_scheduler == null) 
            {
                return;
            }

            System.Collections.IEnumerator servers = null;
            System.Collections.IEnumerator graphs = null;

            lock (schedulesTabCtrl)
            {
                schedulesTabCtrl.TabPages.Clear();
            }

            try
            {
                lock (m_scheduler)
                {
                    if (m_scheduler.GetServersEnumerator(out servers) != 0 || servers == null)
                    {
                        MessageBox.Show(Properties.Resources.ResourceManager.GetString("Err_CantFillSchedulesTabCtrl"), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    // Two passes: the graphs of all servers are refreshed before the task list and
                    // schedule update, and tabs are built only in the second pass.
                    servers.Reset();
                    while (servers.MoveNext())
                    {
                        SLGServer server = servers.Current as SLGServer;
                        if (server != null)
                        {
                             server.UpdateGraphs();
                        }
                    }

                    m_scheduler.UpdateTaskList();
                    m_scheduler.Schedule.Update();

                    servers.Reset();
                    while (servers.MoveNext())
                    {
                        SLGServer server = servers.Current as SLGServer;
                        if (server != null)
                        {
                            server.UpdateInputDevices();
                            server.UpdateOutputDevices();

                            if (server.GetGraphsEnumerator(out graphs) != 0 || graphs == null)
                            {
                                lock (schedulesTabCtrl)
                                {
                                    schedulesTabCtrl.TabPages.Clear();
                                }
                                MessageBox.Show(Properties.Resources.ResourceManager.GetString("Err_CantFillSchedulesTabCtrl"), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }

                            graphs.Reset();

                            while (graphs.MoveNext())
                            {
                                SLGGraph graph = graphs.Current as SLGGraph;
                                if (graph != null)
                                {
                                    // Refreshing the graph before processGraph means fillSchedule
                                    // and the name checks work on current data.
                                    graph.Update();
                                    processGraph(server, graph);
                                }
                            }
                        }
                    }
                }
            }
            catch (InvalidOperationException ex)
            {
                MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }	

            // Null arguments are safe here because the handler reads neither of them.
            schedulesTabCtrl_SelectedIndexChanged(null, null);
        }

        /// <summary>
        /// Only names that pass isBaseGraph get a tab. Subgraphs and unrelated graphs are ignored.
        /// </summary>
        private void processGraph(SLGServer server, SLGGraph graph)
        {
            String appGraphPrefix = Properties.Resources.ResourceManager.GetString("App_Graph_Prefix");
            String baseGraphPrefix = Properties.Resources.ResourceManager.GetString("Base_Graph_Prefix");
            String appBaseGraphPrefix = appGraphPrefix + baseGraphPrefix;
            if (isBaseGraph(graph.Name))
            {
                processBaseGraph(server, graph);
            }
        }

        /// <summary>
        /// Creates a tab for a base graph unless a tab already shows that name. The tab text drops
        /// the combined app and base prefix length from the front. Saved folder and template are
        /// applied before fillSchedule, so the control starts with them. The tab is kept only when
        /// fillSchedule returns 0.
        /// </summary>
        private void processBaseGraph(SLGServer server, SLGGraph graph)
        {
            if (containsBaseGraph(graph.Name))
            {
                return;
            }

            String appBaseGraphPrefix = Properties.Resources.ResourceManager.GetString("App_Graph_Prefix") + Properties.Resources.ResourceManager.GetString("Base_Graph_Prefix");

            try
            {
                TabPage tabPage = new TabPage();
                ScheduleCtrl ctrl = new ScheduleCtrl();
                ctrl.MainForm = this;
                tabPage.Controls.Add(ctrl);

                tabPage.Text = graph.Name.Substring(appBaseGraphPrefix.Length);
                ctrl.Dock = DockStyle.Fill;
                ctrl.Scheduler = m_scheduler;
                ctrl.ServerName = server.Name;
                ctrl.GraphName = graph.Name;

                // The default dictionary comparer is case-sensitive, so a saved entry is applied
                // only when its stored name matches exactly.
                if (m_schedulesDescDict.ContainsKey(ctrl.GraphName))
                {
                    ctrl.PrevFolder = m_schedulesDescDict[ctrl.GraphName].FolderPath;
                    ctrl.FileNameTemplateHolder = m_schedulesDescDict[ctrl.GraphName].FileNameTemplateHolder;
                }

                if (ctrl.fillSchedule() == 0)
                {                        
                    lock (schedulesTabCtrl)
                    {
                        schedulesTabCtrl.TabPages.Add(tabPage);
                    }

                    // Loads the log lines for the new tab so its list can be shown as soon as it
                    // is selected.
                    ctrl.updateLog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }		
        }

        /// <summary>
        /// Returns true for a null or empty name, so such graphs never get a tab. Otherwise it
        /// compares the name case-insensitively against the graph name of each existing tab's
        /// control.
        /// </summary>
        private bool containsBaseGraph(String graphName)
        {
            if (String.IsNullOrEmpty(graphName)) 
            {
                return true;
            }

            lock (schedulesTabCtrl)
            {
                foreach (TabPage tabPage in schedulesTabCtrl.TabPages)
                {
                    if (tabPage.Controls.Count > 0)
                    {
                        ScheduleCtrl ctrl = tabPage.Controls[0] as ScheduleCtrl;
                        if (String.Compare(graphName, ctrl.GraphName, true) == 0)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A base graph's name contains the app prefix followed by the base prefix, and the rest
        /// after that many leading characters contains no underscore. createSubGraph names clones
        /// base_N, so clones fail this test. Example with an 8-character combined prefix:
        /// "abcdefghNews" passes, "abcdefghNews_3" fails.
        /// </summary>
        private bool isBaseGraph(String graphName)
        {
            if (String.IsNullOrEmpty(graphName)) 
            {
                return false;
            }

            String appBaseGraphPrefix = Properties.Resources.ResourceManager.GetString("App_Graph_Prefix") + Properties.Resources.ResourceManager.GetString("Base_Graph_Prefix");
            if (!graphName.Contains(appBaseGraphPrefix)) 
            {
                return false;
            }

            String spliterSubgraphPostfix = graphName.Substring(appBaseGraphPrefix.Length);

            if (spliterSubgraphPostfix.IndexOf('_') != -1) 
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Edit graph is on only when connected with at least one tab, and then it follows bEnable.
        /// The menu item mirrors the button.
        /// </summary>
        public void enableEditButtons(bool bEnable)
        {
            toolBtnEditGraph.Enabled = (!m_scheduler.IsConnected || 
                                                    schedulesTabCtrl.TabPages.Count <= 0) ? false : bEnable;
            editGraphToolStripMenuItem.Enabled = toolBtnEditGraph.Enabled;
        }

        /// <summary>
        /// Sets every command from connection state and tab count. Connect and disconnect are
        /// mutually exclusive; add graph and load graph need only a connection; the rest need a
        /// connection and at least one tab. The final call to the selection handler narrows the
        /// record commands to the selected tab's rows and selection.
        /// </summary>
        private void enableCtrlsOnConnect()
        {
            lock (schedulesTabCtrl)
            {
                if (m_scheduler == null) 
                {
                    return;
                }

                toolBtnConnect.Enabled = !m_scheduler.IsConnected;
                toolBtnDisconnect.Enabled = m_scheduler.IsConnected;
                connectToolStripMenuItem.Enabled = toolBtnConnect.Enabled;
                disconnectToolStripMenuItem.Enabled = toolBtnDisconnect.Enabled;

                addRecordToolStripMenuItem.Enabled = m_scheduler.IsConnected && schedulesTabCtrl.TabPages.Count > 0;
                removeRecordToolStripMenuItem.Enabled = m_scheduler.IsConnected && schedulesTabCtrl.TabPages.Count > 0;
                modifyRecordToolStripMenuItem.Enabled = m_scheduler.IsConnected && schedulesTabCtrl.TabPages.Count > 0;
                removeAllRecordsToolStripMenuItem.Enabled = m_scheduler.IsConnected && schedulesTabCtrl.TabPages.Count > 0;
                toolBtnModifyRecord.Enabled = toolBtnRemoveRecord.Enabled;


                toolBtnAddGraph.Enabled = m_scheduler.IsConnected;
                addGraphToolStripMenuItem.Enabled = toolBtnAddGraph.Enabled;
                toolBtnEditGraph.Enabled = m_scheduler.IsConnected && schedulesTabCtrl.TabPages.Count > 0;
                editGraphToolStripMenuItem.Enabled = toolBtnEditGraph.Enabled;
                toolBtnRemoveGraph.Enabled = m_scheduler.IsConnected && schedulesTabCtrl.TabPages.Count > 0;
                removeGraphToolStripMenuItem.Enabled = toolBtnRemoveGraph.Enabled;

                toolBtnAddRecord.Enabled = m_scheduler.IsConnected && schedulesTabCtrl.TabPages.Count > 0;
                toolBtnRemoveRecord.Enabled = m_scheduler.IsConnected && schedulesTabCtrl.TabPages.Count > 0;
                toolBtnRemoveAllRecords.Enabled = m_scheduler.IsConnected && schedulesTabCtrl.TabPages.Count > 0;
                removeRecordToolStripMenuItem.Enabled = toolBtnRemoveRecord.Enabled;
                removeAllRecordsToolStripMenuItem.Enabled = toolBtnRemoveAllRecords.Enabled;
                modifyRecordToolStripMenuItem.Enabled = toolBtnRemoveRecord.Enabled;
                toolBtnModifyRecord.Enabled = toolBtnRemoveRecord.Enabled;

                // Chained assignments set the button and its menu item together. Save follows the
                // remove-record state, and load follows add graph.
                toolBtnSaveGraph.Enabled = saveGraphToolStripMenuItem.Enabled = toolBtnRemoveRecord.Enabled;
                toolBtnLoadGraph.Enabled = loadGraphToolStripMenuItem.Enabled = toolBtnAddGraph.Enabled;
            }
            schedulesTabCtrl_SelectedIndexChanged(null, null);
        }

        /// <summary>
        /// Connect sequence. It disconnects first so a repeated connect starts clean, and a failing
        /// Disconnect aborts with a message. A failing Connect returns false silently. On success
        /// it builds the tabs, updates the commands, starts polling and then checks registration.
        /// Polling starts after the tabs exist, so the first pass already sees a selected tab.
        /// </summary>
        private bool connect()
        {
            if (m_scheduler == null)
            {
                return false;
            }
            
            if (m_scheduler.Disconnect() != 0)
            {
                MessageBox.Show(Properties.Resources.ResourceManager.GetString("Err_CantDisconnect"), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            if (m_scheduler.Connect(SchedulerAddress) != 0)
            {                
                return false;
            }

            fillSchedulesTabCtrl();
            enableCtrlsOnConnect();
            
            startGraphStateUpdate();
            checkAllServersSoftwareId();

            return true;
        }

        /// <summary>
        /// Returns false if initialize has not run or Disconnect fails. Otherwise it copies each
        /// tab's graph name, folder and template into the emptied dictionary, so a reconnect or the
        /// close-time save keeps them. Then it clears the tabs, updates the commands, stops polling
        /// and empties the log list.
        /// </summary>
        private bool disconnect()
        {
            if (m_scheduler == null || m_schedulesDescDict == null)
            {
                return false;
            }

            if (m_scheduler.Disconnect() != 0)
            {
                MessageBox.Show(Properties.Resources.ResourceManager.GetString("Err_CantDisconnect"), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            m_schedulesDescDict.Clear();
            lock (schedulesTabCtrl)
            {
                foreach (TabPage tabPage in schedulesTabCtrl.TabPages)
                {
                    if (tabPage.Controls.Count > 0)
                    {
                        ScheduleCtrl ctrl = tabPage.Controls[0] as ScheduleCtrl;
                        if (ctrl != null)
                        {
                            ScheduleDesc scheduleDesc = new ScheduleDesc();
                            scheduleDesc.Name = ctrl.GraphName;
                            scheduleDesc.FolderPath = ctrl.PrevFolder;
                            scheduleDesc.FileNameTemplateHolder = ctrl.FileNameTemplateHolder;
                            // Add would throw if two tabs shared an exact graph name.
                            // containsBaseGraph prevents that by refusing duplicates
                            // case-insensitively.
                            m_schedulesDescDict.Add(scheduleDesc.Name, scheduleDesc);
                        }
                    }                    
                }
                schedulesTabCtrl.TabPages.Clear();
            }

            enableCtrlsOnConnect();

            stopGraphStateUpdate();
            listBoxGraphParam.Items.Clear();

            return true;
        }

        /// <summary>
        /// Makes the input device carry one input program with the given pids, flags and
        /// programIndex, plus an output program with index 1 on outputDevice that uses the same pid
        /// array for both lists. An existing program is reconfigured; a missing one is added.
        /// Returns 0, the failing call's code, or a fixed failure code when an add returns no
        /// object. Null arguments return another fixed code.
        /// </summary>
        private int configPrograms(SLGGraph graph, SLGInputDevice inputDevice, SLGOutputDevice outputDevice, List<UInt32> pids, List<bool> usageFlags, UInt32 programIndex)
        {
            if (graph == null || inputDevice == null || outputDevice == null ||
                pids == null || usageFlags == null)
                return unchecked((int)0x80004003);

            int hr = 0;

            SLGInputProgram inputProgram;

            UInt32[] pidsArray = pids.ToArray();
            getInputProgram(inputDevice, out inputProgram);
            if (inputProgram == null)
            {
                if ((hr = inputDevice.AddInputProgram(Properties.Resources.ResourceManager.GetString("InputProgramName"), programIndex, pidsArray, usageFlags.ToArray(), out inputProgram)) != 0 || inputProgram == null)
                {
                    // When the add fails and returns no program object, the fixed failure code is
                    // returned in place of hr. hr is returned only when an object came back.
                    return (inputProgram != null)? hr : unchecked((int)0x80004005);
                }
            }
            else
            {
                if ((hr = inputProgram.SetConfiguration(Properties.Resources.ResourceManager.GetString("InputProgramName"), programIndex, pidsArray, usageFlags.ToArray())) != 0)
                {
                    return hr;
                }
            }
            SLGOutputProgram outputProgram = null;
            // Looks up the output program on outputDevice with index 1. The call's own result is
            // ignored; only a null program leads to the add below.
            inputProgram.GetOutputProgram(outputDevice, 1, out outputProgram);
            if (outputProgram == null)
            {
                if ((hr = inputProgram.AddOutputProgram(outputDevice, 1, 0, Properties.Resources.ResourceManager.GetString("OutputProgramName"), pidsArray, pidsArray, out outputProgram)) != 0 || outputProgram == null)
                {
                    return (outputProgram != null)? hr : unchecked((int)0x80004005);
                }
            }
            else
            {
                if ((hr = outputProgram.SetConfiguration(Properties.Resources.ResourceManager.GetString("OutputProgramName"), 1, 0, pidsArray, pidsArray)) != 0)
                {
                    return hr;
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns the first input program of the device, or null when the device is null or has
        /// none.
        /// </summary>
        private void getInputProgram(SLGInputDevice inputDevice, out SLGInputProgram inputProgram)
        {
            inputProgram = null;
            if (inputDevice == null)
                return;

            IEnumerator<SLGInputProgram> inputs = inputDevice.GetInputProgramsEnumerator();
            inputs.Reset();
            if (inputs.MoveNext())
            {
                inputProgram = inputs.Current;
            }
        }
        /// <summary>
        /// Returns the graph's first input and first output device, each null when absent. Only the
        /// first device of each kind is considered.
        /// </summary>
        private void getGraphDevices(SLGGraph graph, out SLGInputDevice inputDevice, out SLGOutputDevice outputDevice)
        {
            inputDevice = null;
            outputDevice = null;
            if (graph == null)
                return;

            IEnumerator<SLGInputDevice> inputs = graph.GetInputDevicesEnumerator();
            inputDevice = null;
            inputs.Reset();
            if (inputs.MoveNext())
            {
                inputDevice = inputs.Current;
            }

            IEnumerator<SLGOutputDevice> outputs = graph.GetOutputDevicesEnumerator();
            outputDevice = null;
            outputs.Reset();
            if (outputs.MoveNext())
            {
                outputDevice = outputs.Current;
            }
        }
        /// <summary>
        /// Deletes a base graph together with every graph whose name contains graphName followed by
        /// SpecSymbol, other than the base itself. Each dependent's task and graph are deleted
        /// before the base graph. Only the base deletion's code is returned; dependent deletions
        /// are not checked. Returns a fixed code when either name is empty.
        /// </summary>
        private int removeBaseGraph(String serverName, String graphName)
        {
            if (String.IsNullOrEmpty(serverName) || String.IsNullOrEmpty(graphName))
            {   
                return unchecked((int)0x80070057);
            }

            int hr = 0;

            lock (m_scheduler)
            {
                SLGServer server = null;
                if ((hr = m_scheduler.GetServer(serverName, out server)) != 0)
                {
                    MessageBox.Show(String.Format(Properties.Resources.Err_Server_Get, serverName), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return hr;
                }

                // Refreshes the server's graph list before the lookup so recently created
                // subgraphs are included.
                server.UpdateGraphs();

                SLGGraph graphToRemove = null;
                if ((hr = server.GetGraphByName(graphName, out graphToRemove)) != 0)
                {
                    MessageBox.Show(String.Format(Properties.Resources.Err_Graph_Get, graphName), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return hr;
                }

                // Dependent names are collected first and deleted after the enumeration ends, so
                // the server's graph list is not changed while it is being walked.
                List<String> childGraphs = new List<string>();

                IEnumerator<SLGGraph> graphs = server.GetGraphsEnumerator();
                graphs.Reset();
                while (graphs.MoveNext())
                {
                    if (graphs.Current.Name.Contains(graphName + GraphOperationHelper.SpecSymbol) &&     
                        graphs.Current != graphToRemove)
                    {
                        childGraphs.Add(graphs.Current.Name);
                    }
                }

                foreach (String childGraph in childGraphs)
                {
                    m_scheduler.DeleteTask(childGraph);
                    server.DeleteGraph(childGraph);
                }

                hr = server.DeleteGraph(graphName);
                server.UpdateGraphs();
            }

            return hr;
        }

        /// <summary>
        /// Puts the graph into configure mode through the helper and shows GraphConfigForm
        /// prefilled from the first input and output devices. On OK it resolves the chosen device
        /// types by display name, then replaces or reconfigures each device. After that it shows
        /// the program dialog and commits with endBaseGraphConfigure2(true). A COMException rolls
        /// back with false and returns its code. Cancelling the device dialog commits anyway, with
        /// nothing changed.
        /// </summary>
        private int editGraph(String serverName, String graphName)
        {
            if (String.IsNullOrEmpty(serverName) || String.IsNullOrEmpty(graphName))
            {   
                return unchecked((int)0x80070057);
            }

            if (m_scheduler == null)
            {
                return unchecked((int)0x80004005);
            }

            int hr = 0;
            
            SLGServer server = null;
            if ((hr = m_scheduler.GetServer(serverName, out server)) != 0)
            {
                MessageBox.Show(String.Format(Properties.Resources.Err_Server_Get, serverName), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return hr;
            }
            
            SLGGraph graph = null;
            if ((hr = server.GetGraphByName(graphName, out graph)) != 0)
            {
                MessageBox.Show(String.Format(Properties.Resources.Err_Graph_Get, graphName), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return hr;
            }

            if (graph != null)
            {
                GraphOperationHelper operationHelper = new GraphOperationHelper(m_scheduler, server, graph, null);

                // If configure mode cannot be entered, a fixed failure code is returned and the
                // graph is left untouched.
                if (!operationHelper.beginBaseGraphConfigure2())
                {
                    return unchecked((int)0x80004005);
                }

                SLGOutputDevice outputDevice;
                SLGInputDevice inputDevice;
                getGraphDevices(graph, out inputDevice, out outputDevice);

                GraphConfigForm graphConfigForm = new GraphConfigForm();
                graphConfigForm.Scheduler = m_scheduler;
                graphConfigForm.Server = serverName;

                if (inputDevice != null)
                {
                    graphConfigForm.InputDeviceName = inputDevice.Name;
                    String config = null;
                    inputDevice.GetConfiguration(out config);
                    graphConfigForm.InputDeviceConfig = config;
                }
                   
                if (outputDevice != null)
                {
                    graphConfigForm.OutputDeviceName = outputDevice.Name;
                    String config = null;
                    outputDevice.GetConfiguration(out config);
                    graphConfigForm.OutputDeviceConfig = config;
                }

                if (graphConfigForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    SLGDeviceType inputDeviceType = null;
                    SLGDeviceType outputDeviceType = null;

                    System.Collections.IEnumerator inputDevices = null;
                    // Device types are matched by DisplayName against the name picked in the form,
                    // and the first match wins.
                    server.GetInputDevicesEnumenator(out inputDevices);
                    inputDevices.Reset();
                    while (inputDevices.MoveNext())
                    {
                        var deviceType = inputDevices.Current as SLGDeviceType;
                        if (deviceType != null && deviceType.DisplayName == graphConfigForm.InputDeviceName)
                        {
                            inputDeviceType = deviceType;
                            break;
                        }
                     }

                     System.Collections.IEnumerator outputDevices = null;
                     server.GetOutputDevicesEnumenator(out outputDevices);
                     outputDevices.Reset();
                     while (outputDevices.MoveNext())
                     {
                        var deviceType = outputDevices.Current as SLGDeviceType;
                        if (deviceType != null && deviceType.DisplayName == graphConfigForm.OutputDeviceName)
                        {
                            outputDeviceType = deviceType;
                            break;
                        }
                    }
                        

                    try
                    {
                        if (inputDeviceType == null || outputDeviceType == null)
                        {
                            // An unmatched type becomes a COMException so the single catch below
                            // handles rollback.
                            throw new COMException("", unchecked((int)0x80004005));
                        }

                        // The device is replaced only when its name differs from the chosen type's
                        // DisplayName. AddInputDevice receives the form's name, which equals that
                        // DisplayName by the lookup above, so a device that keeps its type is only
                        // reconfigured.
                        if (inputDevice.Name != inputDeviceType.DisplayName)
                        {
                            graph.RemoveInputDevice(inputDevice);
                            inputDevice = null;
                            hr = graph.AddInputDevice(inputDeviceType, graphConfigForm.InputDeviceName, graphConfigForm.InputDeviceConfig, out inputDevice);
                            if (hr != 0)
                            {
                                throw new COMException("", hr);
                            }
                        }
                        else
                        {
                            hr = inputDevice.SetConfiguration(inputDeviceType.DisplayName, null, graphConfigForm.InputDeviceConfig);
                            if (hr != 0)
                            {
                                throw new COMException("", hr);
                            }
                        }

                        if (outputDevice.Name != outputDeviceType.DisplayName)
                        {
                            graph.RemoveOutputDevice(outputDevice);
                            outputDevice = null;
                            hr = graph.AddOutputDevice(outputDeviceType, graphConfigForm.OutputDeviceName, graphConfigForm.OutputDeviceConfig, out outputDevice);
                            if (hr != 0)
                            {
                                throw new COMException("", hr);
                            }
                        }
                        else
                        {
                            String deviceConfig = null;
                            outputDevice.GetConfiguration(out deviceConfig);
                            hr = outputDevice.SetConfiguration(outputDeviceType.DisplayName, null, graphConfigForm.OutputDeviceConfig);
                            if (hr != 0)
                            {
                                throw new COMException("", hr);
                            }

                            deviceConfig = null;
                            outputDevice.GetConfiguration(out deviceConfig);
                        }

                        // The program dialog is prefilled with the existing program and its index.
                        // Cancelling keeps the device changes, and the result of configPrograms is
                        // not checked.
                        SLGInputProgram inputProgram = null;
                        getInputProgram(inputDevice, out inputProgram);
                        InputProgramConfigForm inputProgramConfigForm = new InputProgramConfigForm();
                        inputProgramConfigForm.Graph = graph;
                        inputProgramConfigForm.InputDevice = inputDevice;
                        if (inputProgram != null)
                        {
                            inputProgramConfigForm.InputProgram = inputProgram;
                            inputProgramConfigForm.ProgramIndex = inputProgram.Index;
                        }
                        if (inputProgramConfigForm.ShowDialog() == DialogResult.OK)
                        {
                            configPrograms(graph, inputDevice, outputDevice, inputProgramConfigForm.Pids, inputProgramConfigForm.UsageFlags, inputProgramConfigForm.ProgramIndex);
                        }
                    }
                    catch (COMException ex)
                    {
                        operationHelper.endBaseGraphConfigure2(false);
                        return ex.ErrorCode;
                    }																                              
                }


                // Commits the configuration, reloads the graph, and then has the helper update the
                // subgraph configurations.
                operationHelper.endBaseGraphConfigure2(true);
                graph.Update();
                operationHelper.updateSubgraphsConfiguration();               
            }

            return 0;
        }

        /// <summary>
        /// Creates a graph under the scheduler lock. It calls BeginConfigure, shows the device
        /// dialog, adds the devices, shows the program dialog and ends with EndConfigure(true).
        /// Every cancel or failure calls EndConfigure(false) and deletes the graph. A cancel
        /// returns 0, while a COMException returns its code.
        /// </summary>
        private int createGraph(String serverName, String graphName, out SLGGraph graph)
        {
            graph = null;

            if (String.IsNullOrEmpty(serverName) || String.IsNullOrEmpty(graphName))
            {   
                return unchecked((int)0x80070057);
            }

            if (m_scheduler == null)
            {
                return unchecked((int)0x80004005);
            }

            int hr = 0;

            lock (m_scheduler)
            {
                SLGServer server = null;
                if ((hr = m_scheduler.GetServer(serverName, out server)) != 0)
                {
                    return hr;
                }

                if ((hr = server.CreateGraph(graphName, out graph)) != 0 || graph == null)
                {
                    return hr;
                }

                if ((hr = graph.BeginConfigure()) != 0)
                {
                    server.DeleteGraph(graphName);
                    return hr;
                }

                GraphConfigForm graphConfigForm = new GraphConfigForm();
                graphConfigForm.Scheduler = m_scheduler;
                graphConfigForm.Server = serverName;
                if (graphConfigForm.ShowDialog() == DialogResult.OK)
                {
                    SLGDeviceType inputDeviceType = null;
                    SLGDeviceType outputDeviceType = null;

                    System.Collections.IEnumerator inputDevices = null;
                    server.GetInputDevicesEnumenator(out inputDevices);
                    inputDevices.Reset();
                    while (inputDevices.MoveNext())
                    {
                        var deviceType = inputDevices.Current as SLGDeviceType;
                        if (deviceType != null && deviceType.DisplayName == graphConfigForm.InputDeviceName)
                        {
                            inputDeviceType = deviceType;
                            break;
                        }
                     }

                     System.Collections.IEnumerator outputDevices = null;
                     server.GetOutputDevicesEnumenator(out outputDevices);
                     outputDevices.Reset();
                     while (outputDevices.MoveNext())
                     {
                        var deviceType = outputDevices.Current as SLGDeviceType;
                        if (deviceType != null && deviceType.DisplayName == graphConfigForm.OutputDeviceName)
                        {
                            outputDeviceType = deviceType;
                            break;
                        }
                    }

                    try
                    {
                        if (inputDeviceType == null || outputDeviceType == null)
                        {
                            throw new COMException("", unchecked((int)0x80004005));
                        }
                        SLGInputDevice inputDevice = null;
                        hr = graph.AddInputDevice(inputDeviceType, graphConfigForm.InputDeviceName, graphConfigForm.InputDeviceConfig, out inputDevice);
                        if (hr != 0)
                        {
                            throw new COMException("", hr);
                        }

                        SLGOutputDevice outputDevice = null;
                        hr = graph.AddOutputDevice(outputDeviceType, graphConfigForm.OutputDeviceName, graphConfigForm.OutputDeviceConfig, out outputDevice);
                        if (hr != 0)
                        {
                            throw new COMException("", hr);
                        }
                        // After the add, the output device is configured again with the form's
                        // name, the type and the configuration; the result is not checked.
                        outputDevice.SetConfiguration(graphConfigForm.OutputDeviceName, outputDeviceType, graphConfigForm.OutputDeviceConfig);

                        InputProgramConfigForm inputProgramConfigForm = new InputProgramConfigForm();
                        inputProgramConfigForm.Graph = graph;
                        inputProgramConfigForm.InputDevice = inputDevice;
                        if (inputProgramConfigForm.ShowDialog() == DialogResult.OK)
                        {
                            configPrograms(graph, inputDevice, outputDevice, inputProgramConfigForm.Pids, inputProgramConfigForm.UsageFlags, inputProgramConfigForm.ProgramIndex);
                        }
                        else
                        {
                            graph.EndConfigure(false);
                            server.DeleteGraph(graphName);
                            return 0;
                        }
                    }
                    catch (COMException ex)
                    {
                        graph.EndConfigure(false);
                        server.DeleteGraph(graphName);
                        return ex.ErrorCode;
                    }									
                }
                else
                {
                    graph.EndConfigure(false);
                    server.DeleteGraph(graphName);
                    return 0;
                }

                graph.EndConfigure(true);
                graph.Update();
            }
            
            return 0;
        }
        
        /// <summary>
        /// Builds a record subgraph. It picks a free base_N name, creates the graph and deletes any
        /// task with that name. It copies the base graph's XML, sets the output file name on the
        /// device named by Txt_FilterName and the new graph name, applies the configuration,
        /// creates a task and adds the graph. Steps after the XML is applied delete what they
        /// created before returning the failing code.
        /// </summary>
        public int createSubGraph(SLGServer server, SLGGraph baseGraph, String fileName, out SLGGraph subGraph)
        {
            subGraph = null;

            if (String.IsNullOrEmpty(fileName))
            {   
                return unchecked((int)0x80070057);
            }

            if (server == null || baseGraph == null)
            {
                return unchecked((int)0x80004003);
            }

            if (m_scheduler == null)
            {
                return unchecked((int)0x80004005);
            }

            lock (m_scheduler)
            {
                int hr = 0;
                String subGraphName = "";
                do
                {
                    // Each try consumes a number even when the name is taken, so the counter ends
                    // one past the name actually used.
                    subGraphName = String.Format("{0}_{1}", baseGraph.Name, m_graphNum++);
                    subGraph = null;
                    server.GetGraphByName(subGraphName, out subGraph);
                } while(subGraph != null);

                if ((hr = server.CreateGraph(subGraphName, out subGraph)) != 0)
                {
                    return hr;
                }

                // Clears any task left over under the new name before CreateTask below; the result
                // is ignored.
                m_scheduler.DeleteTask(subGraphName);

                String xmlData = null;
                if ((hr = baseGraph.GetXmlConfiguration(out xmlData)) != 0)
                {
                    return hr;
                }

                String subGraphConfig = XmlGraphConfigParser.setDeviceFileName(xmlData,
                                                          Properties.Resources.Txt_FilterName,
                                                          fileName);

                subGraphConfig = XmlGraphConfigParser.setGraphName(subGraphConfig, subGraphName);
                if ((hr = subGraph.SetXmlConfiguration(subGraphConfig)) != 0)
                {
                    server.DeleteGraph(subGraphName);
                    return hr;
                }

                SLGTask task = null;
                if ((hr = m_scheduler.CreateTask(subGraphName, out task)) != 0)
                {
                    server.DeleteGraph(subGraphName);
                    return hr;
                }                

                if ((hr = task.AddGraph(subGraph)) != 0)
                {
                    m_scheduler.DeleteTask(subGraphName);
                    server.DeleteGraph(subGraphName);
                    return hr;
                }
            }
 
            return 0;
        }

        /// <summary>
        /// Same steps as the overload above, except that the device's file template type and time
        /// template are also set, after the file name and before the graph name. addRecord calls it
        /// with type 0 and an empty template.
        /// </summary>
        public int createSubGraph(SLGServer server, SLGGraph baseGraph, String fileName, int templateType, String timeTemplate, out SLGGraph subGraph)
        {
            subGraph = null;

            if (String.IsNullOrEmpty(fileName))
            {   
                return unchecked((int)0x80070057);
            }

            if (server == null || baseGraph == null)
            {
                return unchecked((int)0x80004003);
            }

            if (m_scheduler == null)
            {
                return unchecked((int)0x80004005);
            }

            lock (m_scheduler)
            {
                int hr = 0;
                String subGraphName = "";
                do
                {
                    subGraphName = String.Format("{0}_{1}", baseGraph.Name, m_graphNum++);
                    subGraph = null;
                    server.GetGraphByName(subGraphName, out subGraph);
                } while(subGraph != null);

                if ((hr = server.CreateGraph(subGraphName, out subGraph)) != 0)
                {
                    return hr;
                }

                m_scheduler.DeleteTask(subGraphName);

                String xmlData = null;
                if ((hr = baseGraph.GetXmlConfiguration(out xmlData)) != 0)
                {
                    return hr;
                }

                String subGraphConfig = XmlGraphConfigParser.setDeviceFileName(xmlData, Properties.Resources.Txt_FilterName, fileName);

                // Each setter returns a new XML string that the next one reads, so the three edits
                // accumulate in order.
                subGraphConfig = XmlGraphConfigParser.setDeviceFileTemplate(subGraphConfig, Properties.Resources.Txt_FilterName, templateType, timeTemplate);

                subGraphConfig = XmlGraphConfigParser.setGraphName(subGraphConfig, subGraphName);
                if ((hr = subGraph.SetXmlConfiguration(subGraphConfig)) != 0)
                {
                    server.DeleteGraph(subGraphName);
                    return hr;
                }

                SLGTask task = null;
                if ((hr = m_scheduler.CreateTask(subGraphName, out task)) != 0)
                {
                    server.DeleteGraph(subGraphName);
                    return hr;
                }                

                if ((hr = task.AddGraph(subGraph)) != 0)
                {
                    m_scheduler.DeleteTask(subGraphName);
                    server.DeleteGraph(subGraphName);
                    return hr;
                }
            }
 
            return 0;
        }


        /// <summary>
        /// Shows AddGraphForm for a server and name, creates the graph, warns when the server is
        /// not registered while keeping the graph, adds a tab if the name is a base graph's, and
        /// refreshes the commands.
        /// </summary>
        private void toolBtnAddGraph_Click(object sender, EventArgs e)
        {
            AddGraphForm addGraphForm = new AddGraphForm();
            addGraphForm.Scheduler = m_scheduler;
            addGraphForm.Editing = false;
            SLGGraph graph = null;
            SLGServer slgServer = null;
            if (addGraphForm.ShowDialog(this) == DialogResult.OK)
            {
                if (createGraph(addGraphForm.Server, addGraphForm.ScheduleName, out graph) != 0 || graph == null)
                {
                    MessageBox.Show(Properties.Resources.ResourceManager.GetString("Err_CantCreateGraph"), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                m_scheduler.GetServer(addGraphForm.Server, out slgServer);
                if (!checkSoftwareID(slgServer.Address))
                {
                    MessageBox.Show(String.Format(Properties.Resources.Err_No_Registration, addGraphForm.Server), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                // Only names that pass isBaseGraph get a tab here, so a graph whose name lacks the
                // prefixes is created but not shown.
                processGraph(slgServer, graph);

                enableCtrlsOnConnect();
            }		
        }

        /// <summary>
        /// Edits the selected tab's graph. A registration failure only warns. editGraph's result is
        /// not checked, and the schedule and commands are refreshed anyway. The tab lock is held
        /// across the modal dialogs, so the poll thread waits at its lock and graph state polling
        /// pauses until they close.
        /// </summary>
        private void toolBtnEditGraph_Click(object sender, EventArgs e)
        {
            lock (schedulesTabCtrl)
            {
                if (schedulesTabCtrl.SelectedTab != null)
                {
                    ScheduleCtrl ctrl = schedulesTabCtrl.SelectedTab.Controls[0] as ScheduleCtrl;
                    if (ctrl != null)
                    {
                        SLGServer slgServer = null;
                        m_scheduler.GetServer(ctrl.ServerName, out slgServer);
                        if (!checkSoftwareID(slgServer.Address))
                        {
                            MessageBox.Show(String.Format(Properties.Resources.Err_No_Registration, ctrl.ServerName), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }

                        editGraph(ctrl.ServerName, ctrl.GraphName);
                        ctrl.updateSchedule();
                        enableCtrlsOnConnect();
                    }
                }
            }
        }

        /// <summary>
        /// Asks for confirmation and then calls removeBaseGraph. The tab is removed and the
        /// commands updated only when removal returns 0.
        /// </summary>
        private void toolBtnRemoveGraph_Click(object sender, EventArgs e)
        {
            lock (schedulesTabCtrl)
            {
                if (schedulesTabCtrl.SelectedTab != null)
                {
                    ScheduleCtrl ctrl = schedulesTabCtrl.SelectedTab.Controls[0] as ScheduleCtrl;
                    if (ctrl != null)
                    {
                        if (MessageBox.Show(Properties.Resources.ResourceManager.GetString("Qst_RemoveGraph"), Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes &&
                            removeBaseGraph(ctrl.ServerName, ctrl.GraphName) == 0)
                        {
                            schedulesTabCtrl.TabPages.Remove(schedulesTabCtrl.SelectedTab);
                            enableCtrlsOnConnect();
                        }
                    }
                }
            }		
        }

        /// <summary>
        /// Connects only when an address is set; connect reports its own failures.
        /// </summary>
        private void toolBtnConnect_Click(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(SchedulerAddress))
            {
                connect();
            }
        }

        /// <summary>
        /// Shows the same warning as closing. Cancel keeps the connection, and the "don't show"
        /// choice is stored before disconnecting.
        /// </summary>
        private void toolBtnDisconnect_Click(object sender, EventArgs e)
        {
            if (m_bShowWrnMessage && getTotalItemCount() != 0)
            {
                WarningForm messageForm = new WarningForm();
                if (messageForm.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
                {
                    return;
                }

                m_bShowWrnMessage = !messageForm.DontShowMsg;
            }

            disconnect();
        }


        /// <summary>
        /// Finds the schedule task for the first selected row by Id and requires its graph to be
        /// stopped. It shows the time dialog prefilled from the task, then the file name dialog. On
        /// OK it writes the file name into the graph XML with the template reset, then calls
        /// ModifyTask or ModifyTask2, refreshes the task list and schedule, and reloads the view.
        /// Any cancel or missing item returns without changes.
        /// </summary>
        private void editRecord()
        {
            lock (schedulesTabCtrl)
            {
                if (schedulesTabCtrl.SelectedTab != null)
                {
                    ScheduleCtrl ctrl = schedulesTabCtrl.SelectedTab.Controls[0] as ScheduleCtrl;
                    if (ctrl != null)
                    {
                        if (ctrl.ScheduleView.SelectedItems.Count > 0)
                        {
                            ScheduleTaskInfo taskInfo = ctrl.ScheduleView.SelectedItems[0].Tag as ScheduleTaskInfo;
                            if (taskInfo != null)
                            {
                                lock (m_scheduler)
                                {        
                                    SLGServer server = null;
                                    if (m_scheduler.GetServer(ctrl.ServerName, out server) != 0)
                                    {
                                        MessageBox.Show(String.Format(Properties.Resources.Err_Server_Get, ctrl.ServerName), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        return;
                                    }
                                    IEnumerator<SLGScheduleTask> tasks = m_scheduler.Schedule.GetTaskEnumerator();
                                    tasks.Reset();
                                    SLGScheduleTask scheduleTask = null;
                                
                                        while (tasks.MoveNext())
                                        {
                                            if (tasks.Current.Id == taskInfo.Id) 
                                            {
                                                scheduleTask = tasks.Current;
                                                break;
                                            }
                                        }

                                    if (scheduleTask == null)
                                    {
                                        return;
                                    }

                                    SLGGraph taskGraph = null;
                                    // The graph is found through the task's name, because
                                    // createSubGraph gives the subgraph and its task the same
                                    // name.
                                    server.GetGraphByName(scheduleTask.Task.Name, out taskGraph);
                                    server.UpdateGraphs();
                                    // Records can be edited only while their graph is in the stop
                                    // state.
                                    if (taskGraph.State != SLGGraphState.csGSTOP)
                                    {
                                        MessageBox.Show(Properties.Resources.Err_EditInStopMode, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        return;
                                    }

                                    TaskTimeForm taskTimeForm = new TaskTimeForm();

                                    // A task without time descriptors uses one start/stop pair and
                                    // the daily flag. Otherwise the form receives parallel lists
                                    // of start times, stop times and weekdays, one entry per
                                    // descriptor.
                                    if (scheduleTask.TaskTimeDescs.Count == 0)
                                    {
                                        taskTimeForm.TaskTimeType = (scheduleTask.Daily) ? TaskTimeType.EveryDay : TaskTimeType.OneTime;
                                        taskTimeForm.StartDateTime = scheduleTask.StartTime;
                                        taskTimeForm.StopDateTime = scheduleTask.StopTime;
                                    }
                                    else
                                    {
                                        taskTimeForm.StartTimes.Clear();
                                        taskTimeForm.StopTimes.Clear();
                                        taskTimeForm.DayOfWeeks.Clear();
                                        foreach (SLGTaskTimeDesc taskTimeDesc in scheduleTask.TaskTimeDescs)
                                        {
                                            taskTimeForm.StartTimes.Add(taskTimeDesc.StartTime);
                                            taskTimeForm.StopTimes.Add(taskTimeDesc.StopTime);
                                            taskTimeForm.DayOfWeeks.Add(taskTimeDesc.DayOfWeek);
                                        }
                                    }

                                    if (taskTimeForm.ShowDialog() == DialogResult.OK)
                                    {
                                        String xmlData = null;
                                        taskGraph.GetXmlConfiguration(out xmlData);
                                        int templateType;
                                        String templateValue;
                                        XmlGraphConfigParser.getDeviceFileTemplate(xmlData, Properties.Resources.ResourceManager.GetString("DeviceName"),
                                                                                   out templateType, out templateValue);
                                        String fileName = XmlGraphConfigParser.getDeviceFileName(xmlData, Properties.Resources.ResourceManager.GetString("DeviceName"));
                                        FileNameForm fileNameForm = new FileNameForm(m_msConnecton, server.Address);                                        
                                        // An existing file name is split into its folder and its
                                        // name without extension; otherwise the tab's last folder
                                        // is offered.
                                        if (!String.IsNullOrEmpty(fileName))
                                        {
                                            fileNameForm.Folder = Path.GetDirectoryName(fileName);
                                            fileNameForm.FileName = Path.GetFileNameWithoutExtension(fileName);
                                        }
                                        else
                                        {
                                            fileNameForm.Folder = ctrl.PrevFolder;
                                        }

                                        if (fileNameForm.ShowDialog() == DialogResult.OK)
                                        {
                                            xmlData = XmlGraphConfigParser.setDeviceFileName(xmlData, Properties.Resources.ResourceManager.GetString("DeviceName"), fileNameForm.FileName);
                                            // The template is reset to type 0 with an empty value,
                                            // so an edited record writes to the plain file name.
                                            xmlData = XmlGraphConfigParser.setDeviceFileTemplate(xmlData, Properties.Resources.ResourceManager.GetString("DeviceName"), 0, String.Empty);
                                            taskGraph.SetXmlConfiguration(xmlData);
                                            // One-time and every-day types use ModifyTask with a
                                            // daily flag. Any other type uses ModifyTask2 with the
                                            // weekday and time lists.
                                            if (taskTimeForm.TaskTimeType == TaskTimeType.OneTime ||
                                                taskTimeForm.TaskTimeType == TaskTimeType.EveryDay)
                                            {
                                                if (m_scheduler.Schedule.ModifyTask(scheduleTask, taskTimeForm.StartDateTime, taskTimeForm.StopDateTime,
                                                        taskTimeForm.TaskTimeType == TaskTimeType.EveryDay) != 0)
                                                {
                                                    MessageBox.Show(String.Format(Properties.Resources.Err_Graph_Modify, fileName), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                    return;
                                                }
                                            }
                                            else 
                                            {
                                                if (m_scheduler.Schedule.ModifyTask2(scheduleTask, taskTimeForm.DayOfWeeks, taskTimeForm.StartTimes, taskTimeForm.StopTimes) != 0)
                                                {
                                                    MessageBox.Show(String.Format(Properties.Resources.Err_Graph_Modify, fileName), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                    return;
                                                }
                                            }

                                            m_scheduler.UpdateTaskList();
                                            m_scheduler.Schedule.Update();
                                            ctrl.updateSchedule();
                                        }
                                    }
                                }                            
                            }  
                        }
                    }
                }
            }		
        }

        /// <summary>
        /// Shows the time dialog, resolves the server, then shows the file name dialog. It then
        /// clones the base graph into a subgraph with template type 0 and schedules its task with
        /// AddTask or AddTask2. When scheduling fails, the new task and subgraph are deleted.
        /// Cancelling either dialog stops without changes.
        /// </summary>
        private void addRecord()
        {
            lock (schedulesTabCtrl)
            {
                if (schedulesTabCtrl.SelectedTab != null)
                {
                    ScheduleCtrl ctrl = schedulesTabCtrl.SelectedTab.Controls[0] as ScheduleCtrl;
                    if (ctrl != null)
                    {
                        TaskTimeForm taskTimeForm = new TaskTimeForm();
                        if (taskTimeForm.ShowDialog() == DialogResult.OK)
                        {
                            SLGServer server = null;
                            if (m_scheduler.GetServer(ctrl.ServerName, out server) != 0 || server == null)
                            {
                                MessageBox.Show(String.Format(Properties.Resources.Err_Server_Get, ctrl.ServerName), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }

                            FileNameForm fileNameForm = new FileNameForm(m_msConnecton, server.Address);
                            fileNameForm.Folder = ctrl.PrevFolder;
                            if (fileNameForm.ShowDialog() == DialogResult.OK)
                            {
                                // The folder is remembered as soon as the dialog is confirmed, so
                                // it is offered next time even if creating the record fails.
                                ctrl.PrevFolder = fileNameForm.Folder;
                                SLGGraph graphToAdd = null;
                                if (server.GetGraphByName(ctrl.GraphName, out graphToAdd) != 0 || graphToAdd == null)
                                {
                                    MessageBox.Show(String.Format(Properties.Resources.Err_Graph_Get, ctrl.GraphName), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    return;
                                }

                                // createSubGraph takes this lock again. Monitor locks can be
                                // re-entered by the same thread, so the nesting does not block.
                                lock (m_scheduler)
                                {
                                    SLGGraph subGraph;
                                    if (createSubGraph(server, graphToAdd, fileNameForm.FileName, 0, String.Empty, out subGraph) != 0 || subGraph == null)
                                    {
                                        MessageBox.Show(String.Format(Properties.Resources.Err_Graph_CreateForFile, fileNameForm.FileName), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        return;
                                    }

                                    SLGScheduleTask scheduleTask = null;
                                    if (taskTimeForm.TaskTimeType == TaskTimeType.OneTime || 
                                        taskTimeForm.TaskTimeType == TaskTimeType.EveryDay)
                                    {
                                        // Schedules the task that createSubGraph attached to the
                                        // new subgraph, using either the single start/stop pair or
                                        // the weekday lists.
                                        if (m_scheduler.Schedule.AddTask(subGraph.Task, taskTimeForm.StartDateTime, 
                                                        taskTimeForm.StopDateTime, taskTimeForm.TaskTimeType == TaskTimeType.EveryDay, out scheduleTask) != 0 || scheduleTask == null)
                                        {
                                            m_scheduler.DeleteTask(subGraph.Name);
                                            server.DeleteGraph(subGraph.Name);
                                            MessageBox.Show(String.Format(Properties.Resources.Err_Graph_CreateForFile, fileNameForm.FileName), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        if (m_scheduler.Schedule.AddTask2(subGraph.Task, taskTimeForm.DayOfWeeks, taskTimeForm.StartTimes, taskTimeForm.StopTimes, out scheduleTask) != 0 || scheduleTask == null)
                                        {
                                            m_scheduler.DeleteTask(subGraph.Name);
                                            server.DeleteGraph(subGraph.Name);
                                            MessageBox.Show(String.Format(Properties.Resources.Err_Graph_CreateForFile, fileNameForm.FileName), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            return;
                                        }
                                    }
                                }

                                ctrl.updateSchedule();
                            }
                        }
                    }
                }
            }		
        }

        private void addRecordToolStripMenuItem_Click(object sender, EventArgs e)
        {
            addRecord();
        }


        /// <summary>
        /// Finds the schedule task for the first selected row and asks for confirmation. It removes
        /// the task from the schedule, waits for the graph to stop, then deletes the graph and its
        /// task and refreshes the view and record commands. The graph and task are deleted even if
        /// the wait runs out.
        /// </summary>
        private void removeRecord()
        {
            lock (schedulesTabCtrl)
            {
                if (schedulesTabCtrl.SelectedTab != null)
                {
                    ScheduleCtrl ctrl = schedulesTabCtrl.SelectedTab.Controls[0] as ScheduleCtrl;
                    if (ctrl != null)
                    {
                        if (ctrl.ScheduleView.SelectedItems.Count > 0)
                        {
                            lock (m_scheduler)
                            {
                                // Each row's Tag carries the task info whose Id identifies the
                                // schedule task.
                                String taskId = (ctrl.ScheduleView.SelectedItems[0].Tag as ScheduleTaskInfo).Id;
                                IEnumerator<SLGScheduleTask> tasks = m_scheduler.Schedule.GetTaskEnumerator();
                                tasks.Reset();
                                SLGScheduleTask scheduleTask = null;
                                {
                                    while (tasks.MoveNext())
                                    {
                                        if (tasks.Current.Id == taskId) 
                                        {
                                            scheduleTask = tasks.Current;
                                            break;
                                        }
                                    }
                                }
                                tasks = null;
                                if (scheduleTask != null)
                                {
                                    SLGServer server = null;
                                    if (m_scheduler.GetServer(ctrl.ServerName, out server) != 0)
                                    {
                                        MessageBox.Show(String.Format(Properties.Resources.Err_Server_Get, ctrl.ServerName), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        return;
                                    }
                                    if (MessageBox.Show(Properties.Resources.ResourceManager.GetString("Qst_RemoveRecord"), Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                                    {
                                        SLGTask task = scheduleTask.Task;
                                        m_scheduler.Schedule.RemoveTask(scheduleTask);
                                        Int32 errorNumber = 0;
                                        String errorSource = null;
                                        String errorDescription = null;
                                        m_scheduler.Schedule.GetLastErrorInfo(out errorNumber, out errorSource, out errorDescription);
                                        SLGGraph graph = null;
                                        server.GetGraphByName(task.Name, out graph);
                                        server.UpdateGraphs();
                                        Int32 attempts = 0;
                                        // Because of the pre-increment, the body runs at most 19
                                        // times, so the wait is at most 19 × 500 = 9500 ms before
                                        // deletion goes ahead.
                                        while (graph != null && graph.State != SLGGraphState.csGSTOP && (++attempts) < 20) 
                                        {
                                            Thread.Sleep(500);
                                            server.UpdateGraphs();
                                        }
                                        server.DeleteGraph(task.Name);                                    
                                        m_scheduler.DeleteTask(task.Name);
                                        ctrl.updateSchedule();
                                        toolBtnRemoveRecord.Enabled = (ctrl.ScheduleView.SelectedItems.Count != 0);
                                        toolBtnRemoveAllRecords.Enabled = (ctrl.ScheduleView.Items.Count != 0);				   
                                        removeRecordToolStripMenuItem.Enabled = toolBtnRemoveRecord.Enabled;
                                        removeAllRecordsToolStripMenuItem.Enabled = toolBtnRemoveAllRecords.Enabled;
                                        modifyRecordToolStripMenuItem.Enabled = toolBtnRemoveRecord.Enabled;
                                        toolBtnModifyRecord.Enabled = toolBtnRemoveRecord.Enabled;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private void removeRecordToolStripMenuItem_Click(object sender, EventArgs e)
        {
            removeRecord();
        }

        /// <summary>
        /// Asks for confirmation, resolves the server, and runs RemoveGraphProgressForm modally
        /// under the scheduler lock to remove the tab's records. It then refreshes the view and
        /// sets the record commands from the remaining rows. The toolbar button calls this handler
        /// with null arguments, which it never reads.
        /// </summary>
        private void removeAllRecordsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            lock (schedulesTabCtrl)
            {
                if (schedulesTabCtrl.SelectedTab != null)
                {
                    ScheduleCtrl ctrl = schedulesTabCtrl.SelectedTab.Controls[0] as ScheduleCtrl;
                    if (ctrl != null)
                    {
                        if (MessageBox.Show(Properties.Resources.ResourceManager.GetString("Qst_RemoveAllRecords"), Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                        {
                            SLGServer server = null;
                            if (m_scheduler.GetServer(ctrl.ServerName, out server) != 0)
                            {
                                MessageBox.Show(String.Format(Properties.Resources.Err_Server_Get, ctrl.ServerName), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }
                            lock (m_scheduler)
                            {
                                RemoveGraphProgressForm removeGraphProgressForm = new RemoveGraphProgressForm(this, server, ctrl.GraphName);
                                removeGraphProgressForm.ShowDialog();
                            }

                            ctrl.updateSchedule();
                            toolBtnRemoveRecord.Enabled = (ctrl.ScheduleView.SelectedItems.Count != 0);
                            toolBtnRemoveAllRecords.Enabled = (ctrl.ScheduleView.Items.Count != 0);				   
                            removeRecordToolStripMenuItem.Enabled = toolBtnRemoveRecord.Enabled;
                            removeAllRecordsToolStripMenuItem.Enabled = toolBtnRemoveAllRecords.Enabled;
                            modifyRecordToolStripMenuItem.Enabled = toolBtnRemoveRecord.Enabled;
                            toolBtnModifyRecord.Enabled = toolBtnRemoveRecord.Enabled;
                        }
                    }
                }
            }		
        }

        /// <summary>
        /// Gives FileNameTemplateForm the tab's holder object. On OK it resolves the graph and has
        /// GraphOperationHelper apply that holder's template, then reloads the schedule. A missing
        /// server or graph stops with an error.
        /// </summary>
        private void setFileNameTemplateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            lock (schedulesTabCtrl)
            {
                if (schedulesTabCtrl.SelectedTab != null)
                {
                    ScheduleCtrl ctrl = schedulesTabCtrl.SelectedTab.Controls[0] as ScheduleCtrl;
                    if (ctrl != null)
                    {
                        FileNameTemplateForm templateForm = new FileNameTemplateForm();
                        templateForm.FileNameTemplateHolder = ctrl.FileNameTemplateHolder;
                        if (templateForm.ShowDialog() == DialogResult.OK)
                        {
                            SLGServer server = null;
                            m_scheduler.GetServer(ctrl.ServerName, out server);
                            if (server == null)
                            {
                                MessageBox.Show(String.Format(Properties.Resources.Err_Server_Get, ctrl.ServerName), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }
                            SLGGraph graph = null;
                            server.GetGraphByName(ctrl.GraphName, out graph);
                            if (graph == null)
                            {
                                MessageBox.Show(String.Format(Properties.Resources.Err_Graph_Get, ctrl.GraphName), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }
                            GraphOperationHelper graphOps = new GraphOperationHelper(m_scheduler, server, graph, ctrl.FileNameTemplateHolder);
                            graphOps.applyFileNameTemplate();
                            ctrl.updateSchedule();
                        }
                    }
                }
            }		
        }

        /// <summary>
        /// On OK it stores the chosen address, connects immediately only when auto-connect was
        /// ticked, and keeps the flag so the close-time save writes it.
        /// </summary>
        private void toolBtnScheduler_Click(object sender, EventArgs e)
        {
            SchedulerForm scheduleForm = new SchedulerForm();
            scheduleForm.AutoConnect = m_bAutoConnect;
            if (scheduleForm.ShowDialog(this) == DialogResult.OK)
            {
                SchedulerAddress = scheduleForm.Address;
                if (scheduleForm.AutoConnect)
                {
                    connect();
                }
                m_bAutoConnect = scheduleForm.AutoConnect;
            }		
        }

        /// <summary>
        /// Empties the log list. When connected with a control on the selected tab, it sets the
        /// record commands from that view and edit graph from ctrl.Editable. Then it reads the
        /// split interval, file name template and year, month and day folder options from the graph
        /// XML. A summary line is added only when all five are non-empty, and it becomes item 0,
        /// the line updateScheduleLog keeps. The log lines follow.
        /// </summary>
        private void schedulesTabCtrl_SelectedIndexChanged(Object sender, EventArgs e)
        {
            listBoxGraphParam.Items.Clear();

            lock (schedulesTabCtrl)
            {
                if (schedulesTabCtrl.SelectedTab != null &&
                    (schedulesTabCtrl.SelectedTab.Controls.Count > 0) &&
                    m_scheduler.IsConnected)
                {
                    ScheduleCtrl ctrl = schedulesTabCtrl.SelectedTab.Controls[0] as ScheduleCtrl;
                    toolBtnRemoveRecord.Enabled = (ctrl.ScheduleView.SelectedItems.Count != 0);
                    toolBtnRemoveAllRecords.Enabled = (ctrl.ScheduleView.Items.Count != 0);
                    removeRecordToolStripMenuItem.Enabled = toolBtnRemoveRecord.Enabled;
                    removeAllRecordsToolStripMenuItem.Enabled = toolBtnRemoveAllRecords.Enabled;
                    modifyRecordToolStripMenuItem.Enabled = toolBtnRemoveRecord.Enabled;
                    toolBtnModifyRecord.Enabled = toolBtnRemoveRecord.Enabled;
                    toolBtnEditGraph.Enabled = ctrl.Editable;                    

                    SLGServer server = null;
                    m_scheduler.GetServer(ctrl.ServerName, out server);
                    if (server != null)
                    {
                        SLGGraph graph = null;
                        server.GetGraphByName(ctrl.GraphName, out graph);
                        if (graph != null)
                        {
                            String xml = null;
                            graph.GetXmlConfiguration(out xml);
                            String splitInterval = XmlGraphConfigParser.getDeviceParam(xml, Properties.Resources.Txt_FilterName, Properties.Resources.Txt_ParamName_SplitInterval);
                            String outputDeviceFileNameTemplate = XmlGraphConfigParser.getDeviceEnumParamValue(xml, Properties.Resources.Txt_FilterName, Properties.Resources.Txt_ParamName_FileNameTemplate);
                            String createYearFolder = XmlGraphConfigParser.getDeviceEnumParamValue(xml, Properties.Resources.Txt_FilterName, Properties.Resources.Txt_ParamName_CreateYearFolder);
                            String createMonthFolder = XmlGraphConfigParser.getDeviceEnumParamValue(xml, Properties.Resources.Txt_FilterName, Properties.Resources.Txt_ParamName_CreateMonthFolder);
                            String createDayFolder = XmlGraphConfigParser.getDeviceEnumParamValue(xml, Properties.Resources.Txt_FilterName, Properties.Resources.Txt_ParamName_CreateDayFolder);
                            if (!String.IsNullOrEmpty(splitInterval) && !String.IsNullOrEmpty(outputDeviceFileNameTemplate) &&
                                !String.IsNullOrEmpty(createYearFolder) && !String.IsNullOrEmpty(createMonthFolder) && !String.IsNullOrEmpty(createDayFolder))
                            {
                                listBoxGraphParam.Items.Add(String.Format(Properties.Resources.GraphParamInfo, splitInterval, outputDeviceFileNameTemplate, createYearFolder, createMonthFolder, createDayFolder));
                            }
                            ctrl.updateLog();
                            updateScheduleLog(ctrl);
                        }
                    }                
                }
            }		
        }

        /// <summary>
        /// Close triggers MainForm_FormClosing, so the warning, disconnect and config save still
        /// run.
        /// </summary>
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Tries the COM about dialog with the program description and the window and module
        /// handles. Any exception falls back to the managed About dialog showing the App icon.
        /// </summary>
        private void ShowAboutDialog()
        {
            try
            {
                RaldaRex.IShowAboutDlgDispatch aboutDialog = new RaldaRex.ShowAboutDlgClass();

                RaldaRex.ISLAboutSetString setString = aboutDialog as RaldaRex.ISLAboutSetString;
                if (setString != null)
                {
                    setString.SetString(3, Properties.Resources.ProgramDescription);
                }

                Int32 showFlags = 1;
                aboutDialog.ShowAboutDlg2(this.Handle.ToInt64(), Marshal.GetHINSTANCE(this.GetType().Module).ToInt64(), 0x00007F00, showFlags, 0);
            }
            catch
            {
                SLAboutNet.About about = new SLAboutNet.About();
                about.ProgramIcon = Properties.Resources.ResourceManager.GetObject("App") as Icon;
                about.ShowDialog();
            }
        }

        /// <summary>
        /// A last fallback for when the managed About dialog in ShowAboutDialog's own catch also
        /// throws.
        /// </summary>
        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                ShowAboutDialog();
            }
            catch
            {
                AboutFrom about = new AboutFrom();
                about.ShowDialog();
            }
        }

        private void toolBtnAddRecord_Click(object sender, EventArgs e)
        {
            addRecord();
        }

        private void toolBtnRemoveRecord_Click(object sender, EventArgs e)
        {
            removeRecord();
        }

        private void toolBtnRemoveAllRecords_Click(object sender, EventArgs e)
        {
            removeAllRecordsToolStripMenuItem_Click(null, null);
        }

        /// <summary>
        /// Edits only the warning flag; Cancel leaves it unchanged.
        /// </summary>
        private void optionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OptionsForm optionsForm = new OptionsForm();
            optionsForm.ShowWrnMessage = m_bShowWrnMessage;
            if (optionsForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                m_bShowWrnMessage = optionsForm.ShowWrnMessage;
            }
        }

        /// <summary>
        /// Empties the tab's log entries and rebuilds the list. updateScheduleLog keeps item 0, so
        /// the parameter summary survives.
        /// </summary>
        private void clearAllToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            lock (schedulesTabCtrl)
            {
                if (schedulesTabCtrl.SelectedTab == null || schedulesTabCtrl.SelectedTab.Controls.Count == 0)
                {
                    return;
                }
                ScheduleCtrl ctrl = (schedulesTabCtrl.SelectedTab.Controls[0] as ScheduleCtrl);
                if (ctrl != null)
                {
                    ctrl.LogLst.Clear();
                    updateScheduleLog(ctrl);
                }
            }
        }

        /// <summary>
        /// Copies the selected lines, one per line. Clipboard.SetText throws on an empty string, so
        /// with nothing selected the catch shows that exception's message.
        /// </summary>
        private void copyToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            try
            {
                lock (schedulesTabCtrl)
                {
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < listBoxGraphParam.Items.Count; i++)
                    {
                        if (listBoxGraphParam.GetSelected(i))
                        {
                            sb.AppendLine(listBoxGraphParam.Items[i].ToString());
                        }
                    }

                    Clipboard.SetText(sb.ToString());
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
        }

        /// <summary>
        /// Selects every line. The MultiExtended selection mode set in the designer allows several
        /// selected items.
        /// </summary>
        private void selectAlToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            try
            {
                lock (schedulesTabCtrl)
                {
                    for (int i = 0; i < listBoxGraphParam.Items.Count; i++)
                    {
                            listBoxGraphParam.SetSelected(i, true);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
        }

        private void toolBtnModifyRecord_Click(object sender, System.EventArgs e)
        {
            editRecord();
        }

        private void modifyRecordToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            editRecord();
        }

        /// <summary>
        /// Loads a graph from an XML file onto the first server the scheduler lists. On failure it
        /// reads the server's last error, and one specific error number is reported as a name
        /// clash. A graph whose name fails isBaseGraph is deleted again with a notice; otherwise it
        /// gets a tab and the commands are refreshed.
        /// </summary>
        private void toolBtnLoadGraph_Click(object sender, EventArgs e)
        {
            System.Collections.IEnumerator servers = null;
            m_scheduler.GetServersEnumerator(out servers);
            if (servers == null)
            {
                return;
            }

            SLGServer server = null;
            servers.Reset();

            while (servers.MoveNext())
            {
                server = servers.Current as SLGServer;
                break;
            }

            if (server == null)
            {
                return;
            }

            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.AddExtension = true;
            fileDialog.DefaultExt = "xml";
            fileDialog.Filter = "XML Files (*.xml)|*.xml";
            fileDialog.Title = "Select file";
            fileDialog.InitialDirectory = _initDirectory;
            if (fileDialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }
            // Only a confirmed dialog updates the remembered folder.
            _initDirectory = Path.GetDirectoryName(fileDialog.FileName);

            SLGGraph graph = null;

            if (server.LoadGraphFromFile(fileDialog.FileName, out graph) != 0 || graph == null)
            {   
                int errNumber = 0;
                String errSource = null, errDescription = null;
                server.GetLastErrorInfo(out errNumber, out errSource, out errDescription);
                if (errNumber == 0x12)
                {
                    MessageBox.Show(this, "Graph with such name already exists.", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    MessageBox.Show(this, "Failed to load graph.", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return;
            }

            if (isBaseGraph(graph.Name))
            {
                processGraph(server, graph);
                graph.Update();
                enableCtrlsOnConnect();
            }
            else
            {
                server.DeleteGraph(graph.Name);
                MessageBox.Show(this, String.Format("Graph {0} isn't a graph for SLStreamCapture.", graph.Name), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Saves the selected tab's graph to an XML file chosen in a save dialog, which suggests
        /// the graph name and the remembered folder. A lookup or save failure shows an error.
        /// </summary>
        private void toolBtnSaveGraph_Click(object sender, EventArgs e)
        {
            lock (schedulesTabCtrl)
            {
                if (schedulesTabCtrl.SelectedTab != null)
                {
                    ScheduleCtrl ctrl = schedulesTabCtrl.SelectedTab.Controls[0] as ScheduleCtrl;
                    if (ctrl != null)
                    {
                        SLGServer server = null;
                        m_scheduler.GetServer(ctrl.ServerName, out server);

                        SLGGraph graph = null;
                        if (server.GetGraphByName(ctrl.GraphName, out graph) != 0)
                        {                            
                            MessageBox.Show(String.Format(Properties.Resources.Err_Graph_Get, ctrl.GraphName), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }

                        if (graph != null)
                        {
                            SaveFileDialog fileDialog = new SaveFileDialog();
                            fileDialog.AddExtension = true;
                            fileDialog.DefaultExt = "xml";
                            fileDialog.Filter = "XML Files (*.xml)|*.xml";
                            fileDialog.Title = "Select file";
                            fileDialog.FileName = graph.Name;
                            fileDialog.InitialDirectory = _initDirectory;
                            if (fileDialog.ShowDialog(this) != DialogResult.OK)
                            {
                                return;
                            }
                            _initDirectory = Path.GetDirectoryName(fileDialog.FileName);

                            if (graph.Save(fileDialog.FileName) != 0)
                            {                            
                                MessageBox.Show(this, "Failed to save graph.", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }
                        }
                    }
                }
            }
        }        
    }
}
