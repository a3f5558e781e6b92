/*
 * Renders a team-information title: for each output channel, a WPF window loaded from XAML is
 * drawn frame by frame into buffers taken from a shared region FIFO. Next runs a storyboard state
 * machine under a lock. It plays Appearance, then Idle repeatedly, then Disappearance once
 * StopInternal has queued it, and ends in Stopped, raising the base-class events as it goes.
 * AnimationThread renders one frame per call, copies the pixels into the buffer, hands the buffer
 * back to the FIFO, and re-posts itself to the current dispatcher until Stopped is reached or the
 * stop event is set. Team and game data come from one TablesManager, which StartDataUpdating opens
 * and fills and which RunTimeConfigDialog also writes the chosen team name into. Settings are kept
 * as attributes on the plug-in's XML element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;
using TitlePluginsInterfaces;
using System.Runtime.InteropServices;
using System.Threading;
using System.Collections;
using System.Windows.Interop;
using System.Windows.Media.Effects;
using System.Xaml;
using System.ServiceModel;
using TablesManagerNS;
using System.Windows.Threading;
namespace TeamInfoPluginNS
{
    [IsTitlePluginAttribute]
    public class TeamInfoPlugin : TitlePluginBase, ICloneable, ITitlePlugin2
    {
        /// <summary>
        /// XML attribute names used by both LoadInternal and SaveInternal, so values written by one
        /// are read back by the other.
        /// </summary>
        private static string s_xmlFieldTeamName = "TeamName";
        private static string s_xmlFieldShow = "ShowOnStart";
        private static string s_xmlFieldDatabaseAddr = "DataBaseAddr";

        /// <summary>
        /// Milliseconds Next waits for a free FIFO buffer; when it elapses WaitAny returns
        /// WaitTimeout, which is not 0, so the frame is given up.
        /// </summary>
        int m_animationThreadHangTimeout = 10000; // 10 seconds timeout
        /// <summary>
        /// Storyboards requested during playback. Next takes the next one when the current
        /// storyboard ends, or at once while idling; StopInternal adds DisappearanceSb here.
        /// </summary>
        Queue<TeamInfoWindow.TitleWindowStoryboardTypes> m_storyboardQueue = new Queue<TeamInfoWindow.TitleWindowStoryboardTypes>();
        TeamInfoWindow.TitleWindowStoryboardTypes m_currSbType = TeamInfoWindow.TitleWindowStoryboardTypes.AppearanceSb;
        /// <summary>
        /// Milliseconds per frame. A storyboard ends once m_currSbFrame * 20 reaches its duration,
        /// e.g. a 1000 ms storyboard switches when the frame index reaches 50.
        /// </summary>
        double m_frameDuration = 20;
        /// <summary>
        /// Frame index within the current storyboard. It is reset to 0 at each switch, and a value
        /// of 0 is what makes Next raise the storyboard's event.
        /// </summary>
        int m_currSbFrame;
        double m_currSbDuration;
        /// <summary>
        /// Set by StartInternal and cleared on reaching Stopped or on abort; both configuration
        /// dialogs open only while this is false.
        /// </summary>
        bool m_bStarted;
        /// <summary>
        /// Whether the run-time dialog appears when it is requested with bOnStart true.
        /// </summary>
        bool m_bShowOnStart = false;

        /// <summary>
        /// One window per channel. InitializeInternal replaces this array with one sized by
        /// processorsNum, and slots stay null until InitializeTitleWndInternal fills them.
        /// </summary>
        TeamInfoWindow[] m_titleWnds = new TeamInfoWindow[2];
        /// <summary>
        /// Shared with RunTimeConfigDialog, which writes the chosen TeamName straight into this
        /// instance.
        /// </summary>
        TablesManager m_tableManager = new TablesManager();

        /// <summary>
        /// Reload team info.
        /// </summary>
        private void LoadTeamInfo()
        {            
            // The manager reloads first, so every window receives the same fresh values; null
            // slots belong to channels whose window has not been created.
            m_tableManager.LoadTeamInfo();
            foreach (TeamInfoWindow titleWnd in m_titleWnds)
            {
                if (titleWnd != null)
                {
                    titleWnd.TeamName = m_tableManager.TeamName;
                    titleWnd.TeamShortName = m_tableManager.TeamShortName;
                    titleWnd.setTeamLogo(GetFullPath(m_tableManager.TeamLogo));

                }
            }
        }
        /// <summary>
        /// Updates all game info data in all title windows
        /// </summary>
        private void LoadGameInfo()
        {
            if (m_tableManager!=null)
            {
                // Only text blocks whose names are keys in GameInfoDict get new text; other blocks
                // keep their text, and dictionary entries with no matching block are ignored.
                m_tableManager.LoadGameInfo();

                foreach (TeamInfoWindow titleWnd in m_titleWnds)
                {
                    foreach (string txtBlkName in titleWnd.TextBlocks.Keys)
                    {
                        if (m_tableManager.GameInfoDict.ContainsKey(txtBlkName))
                        {
                            titleWnd.SetTextBlockText(txtBlkName, m_tableManager.GameInfoDict[txtBlkName]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Load full data from database
        /// </summary>
        private void LoadDataBase()
        {
            // Team info is loaded before game info; both read from the manager that
            // StartDataUpdating created.
            LoadTeamInfo();
            LoadGameInfo();
        }
        /// <summary>
        /// Get next frame in animation.
        /// </summary>
        /// <param name="sbType">Determines storyboard type for animation.</param>
        /// <param name="frameNum">Determines frame number for current animation.</param>
        /// <param name="globalShot">Determines global shot num for current animation.</param>
        /// <param name="buffer">Buffer with rendered data.</param>
        public void Next(out TeamInfoWindow.TitleWindowStoryboardTypes sbType,
            out int frameNum, out int globalShot, out byte[] buffer)
        {
            // Locking on m_regionFifo serialises the state machine across animation threads, so
            // each call advances exactly one frame and receives its own global shot number.
            lock (m_regionFifo)
            {
                buffer = null;

                // After a switch, or after StartInternal, m_currSbFrame is 0, so the new
                // storyboard's event is raised on the next call; that call then moves to frame 1.
                if (m_currSbFrame == 0)
                { // It works only once at the beginning of new storyboard 
                    if (m_currSbType == TeamInfoWindow.TitleWindowStoryboardTypes.AppearanceSb)
                    {
                        RaiseOnTitleAnimationRunning(this);
                    }
                    else if (m_currSbType == TeamInfoWindow.TitleWindowStoryboardTypes.DisappearanceSb)
                    {
                        RaiseOnTitleAnimationStopping(this);
                    }
                    else if (m_currSbType == TeamInfoWindow.TitleWindowStoryboardTypes.IdleSb)
                    {
                        RaiseOnTitleAnimationRun(this);
                    }
                    else if (m_currSbType == TeamInfoWindow.TitleWindowStoryboardTypes.Stopped)
                    {
                        RaiseOnTitleAnimationStopped(this);
                        m_bStarted = false;
                    }
                }

                if (m_currSbType != TeamInfoWindow.TitleWindowStoryboardTypes.Stopped)
                {
                    // Switch when the storyboard's time is used up, or at once when idling with a
                    // request pending. Example: with a 2000 ms idle, Idle restarts every 100
                    // frames until StopInternal queues DisappearanceSb, which is then taken on the
                    // very next call.
                    if ((m_currSbFrame * m_frameDuration >= m_currSbDuration) ||
                        (m_currSbType == TeamInfoWindow.TitleWindowStoryboardTypes.IdleSb &&
                            m_storyboardQueue.Count > 0))
                    { // If it is time for a new storyboard
                        // The order of the branches matters. With an empty queue, a finished
                        // Appearance or Idle becomes Idle. A finished Disappearance becomes
                        // Stopped even if more items are queued. Otherwise the head of the queue
                        // is taken, so a stop queued during Appearance waits until Appearance
                        // ends.
                        if (m_storyboardQueue.Count == 0 &&
                                m_currSbType != TeamInfoWindow.TitleWindowStoryboardTypes.DisappearanceSb)
                        {
                            m_currSbType = TeamInfoWindow.TitleWindowStoryboardTypes.IdleSb;
                        }
                        else if (m_currSbType == TeamInfoWindow.TitleWindowStoryboardTypes.DisappearanceSb)
                        {
                            m_currSbType = TeamInfoWindow.TitleWindowStoryboardTypes.Stopped;
                            RaiseOnTitleAnimationStopped(this);
                            m_bStarted = false;
                        }
                        else if (m_storyboardQueue.Count > 0)
                        {
                            m_currSbType = m_storyboardQueue.Dequeue();
                        }
                        // Determining storyboard duration
                        switch (m_currSbType)
                        {
                            // Durations are read from window 0 only, so every channel follows
                            // window 0's storyboard lengths.
                            case TeamInfoWindow.TitleWindowStoryboardTypes.AppearanceSb:
                                m_currSbDuration = m_titleWnds[0].AppearanceSbDuration.TotalMilliseconds;
                                break;
                            case TeamInfoWindow.TitleWindowStoryboardTypes.DisappearanceSb:
                                m_currSbDuration = m_titleWnds[0].DisappearanceSbDuration.TotalMilliseconds;
                                break;
                            case TeamInfoWindow.TitleWindowStoryboardTypes.IdleSb:
                                m_currSbDuration = m_titleWnds[0].IdleSbDuration.TotalMilliseconds;
                                break;
                            case TeamInfoWindow.TitleWindowStoryboardTypes.Stopped:
                                m_currSbDuration = m_titleWnds[0].AppearanceSbDuration.TotalMilliseconds;
                                break;
                        }
                        // The new storyboard begins at frame 0, and that value is returned as
                        // frameNum for this call.
                        m_currSbFrame = 0;
                    }
                    else
                    { // If there is no need to change storyboard
                        m_currSbFrame++;
                    }

                    // Incremented on every call that is not stopped, including calls whose buffer
                    // wait fails, so the numbers order frames in the FIFO.
                    m_globalShot++;
                    if (m_currSbType != TeamInfoWindow.TitleWindowStoryboardTypes.Stopped)
                    {
                        // Try to get free buffer
                        do
                        {
                            // GetFreeBuffer yields null when no buffer is free. The wait wakes on
                            // HasFreeEvent (index 0) or the stop event (index 1). Any result other
                            // than 0, whether stop or timeout, leaves buffer null, and
                            // AnimationThread then skips the frame.
                            m_regionFifo.GetFreeBuffer(out buffer);
                            if (buffer == null)
                            { // Wait for free buffers
                                WaitHandle[] waitHndls = new WaitHandle[]{m_regionFifo.HasFreeEvent,
                            m_animationStopEvent};
                                int res = WaitHandle.WaitAny(waitHndls, m_animationThreadHangTimeout);
                                if (res != 0)
                                { // Animation is aborted or timeout is out.
                                    break;
                                }
                            }
                        } while (buffer == null);
                    }
                }

                // The outputs are read inside the lock, so they match the state this call
                // produced.
                frameNum = m_currSbFrame;
                globalShot = m_globalShot;
                sbType = m_currSbType;
            }
        }
        /// <summary>
        /// Checks if defiten storyboards on XAML file
        /// </summary>
        public void CheckXAML(string fileName, List<AbsentElementDesc> elements, out PluginState state)
        {
            // state starts as Error and is overwritten by the window's check. The window built
            // here exists only for the check and is not stored in m_titleWnds.
            state = PluginState.Error;
            if (elements == null)
                throw new ArgumentNullException();

            //Check if two enough storyboards in file
            TeamInfoWindow titleWnd = new TeamInfoWindow(this);
            titleWnd.CheckXaml(fileName, elements, out state);
        }
        #region Plugin specific methods and properties
        /// <summary>
        /// Short plug-in description
        /// </summary>
        public override string Description
        {
            get { return "This plug-in shows team information"; }
        }
        /// <summary>
        /// Determines whether the title occupies the full screen.
        /// </summary>
        public override bool FullScreenTitle
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Supports multithread (No for timer; yes for clock).
        /// </summary>
        public override bool SupportedMultithreading
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Supports configuration during title animation.
        /// </summary>
        public override bool SupportedRunTimeConfig
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Plug-in name
        /// </summary>
        public override string Name
        {
            get { return "Team info title plug-in"; }
        }
        /// <summary>
        /// The timer object is ignored; this plug-in keeps no reference to it.
        /// </summary>
        public override void SetTimerObject([In, MarshalAs(UnmanagedType.IUnknown)]Object timerObj)
        {            
        }
        public object Clone()
        {
            // Only configuration is copied: XAML path, default-file flag, database address, team
            // name, show-on-start flag and project path. The nested initializer sets properties on
            // the clone's own TablesManager from its field initializer. Windows, storyboard state
            // and the started flag are not copied.
            TeamInfoPlugin clone = new TeamInfoPlugin()
            {
                XamlFile = base.XamlFile,
                m_bUseDefaultFile = this.m_bUseDefaultFile,
                m_tableManager = {
                    DataBaseAddress = this.m_tableManager.DataBaseAddress,
                    TeamName = this.m_tableManager.TeamName},
                m_bShowOnStart = this.m_bShowOnStart,
                m_projectPath = this.m_projectPath
            };
            return clone;
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Releases all allocated resources
        /// </summary>
        protected override void DeinitializeInternal()
        {
            // Drops the reference to every window at once; a new array comes from
            // InitializeInternal.
            m_titleWnds = null;
        }
        /// <summary>
        /// Closes and releases title window
        /// </summary>
        /// <param name="titleWndNum">number of title window</param>
        protected override void DeinitializeTitleWndInternal(int titleWndNum)
        {
            // After this, LoadTeamInfo skips the channel because its slot is null.
            m_titleWnds[titleWndNum] = null;
        }
        /// <summary>
        /// Initializes title window
        /// </summary>
        /// <param name="processorsNum">Number of processing cards.</param>
        /// <param name="fifoSize">Number of buffers in Fifo.</param>
        protected override void InitializeInternal(int processorsNum, int fifoSize)
        {
            // Make window for each channel
            m_titleWnds = new TeamInfoWindow[processorsNum];
        }
        /// <summary>
        /// Load properties from plug-in element in proxy document.
        /// </summary>
        /// <param name="pluginElement">Plug-in element.</param>
        protected override void LoadInternal(XmlElement pluginElement)
        {
            if (pluginElement == null)
                throw new ArgumentNullException();

            // GetAttribute returns an empty string for a missing attribute, so absent values
            // become empty strings. Boolean.Parse throws on empty or unknown text, and the empty
            // catch then keeps the previous flag.
            m_tableManager.DataBaseAddress = pluginElement.GetAttribute(s_xmlFieldDatabaseAddr);
            m_tableManager.TeamName = pluginElement.GetAttribute(s_xmlFieldTeamName);
            try { m_bShowOnStart = Boolean.Parse(pluginElement.GetAttribute(s_xmlFieldShow).ToString()); }
            catch { }
        }
        /// <summary>
        /// Saves properties to the plug-in element in proxy document.
        /// </summary>
        /// <param name="pluginElement">Plug-in element.</param>
        protected override void SaveInternal(XmlElement pluginElement)
        {
            if (pluginElement == null)
                throw new ArgumentNullException();

            // bool.ToString writes "True" or "False", which Boolean.Parse in LoadInternal accepts.
            pluginElement.SetAttribute(s_xmlFieldDatabaseAddr, m_tableManager.DataBaseAddress);
            pluginElement.SetAttribute(s_xmlFieldTeamName, m_tableManager.TeamName);
            pluginElement.SetAttribute(s_xmlFieldShow, this.m_bShowOnStart.ToString());
        }
        /// <summary>
        /// Shows and hadles configuration window if it is not showing
        /// and not generating.
        /// </summary>
        /// <param name="bOk">Out parameter. True,if configuration changes are OK.</param>
        protected override void ShowConfigDialogInternal(out bool bOk)
        {
            // While animation runs no dialog is shown, yet bOk stays true. The dialog is given the
            // full XAML path, and the chosen path is stored relative to m_projectPath again.
            bOk = true;
            if (!m_bStarted)
            {                
                TeamInfoConfigDialog configDialog = new TeamInfoConfigDialog()
                {
                    XamlFile = GetFullPath(m_xamlFile),
                    UseDefaultXaml = m_bUseDefaultFile,
                    DatabaseAddr = m_tableManager.DataBaseAddress,
                    Plugin = this
                };

                // The assignment inside the condition records the result. ShowDialog returns
                // bool?, so both null and false count as a cancel and leave the settings
                // unchanged.
                if (bOk = (configDialog.ShowDialog() == true))
                { // Setup new data
                    m_xamlFile = TitlePluginBase.MakeRelativePath(m_projectPath, configDialog.XamlFile);
                    m_bUseDefaultFile = configDialog.UseDefaultXaml;
                    m_tableManager.DataBaseAddress = configDialog.DatabaseAddr;
                }
            }
        }
        /// <summary>
        /// Shows and handles configuration dialog if it is not showing and
        /// not generating.
        /// </summary>
        /// <param name="bOk">True if configuration changes are Ok.</param>
        protected override void ShowRunTimeConfigDialogInternal(bool bOnStart, out bool bOk)
        {
            bOk = true;
            if (!m_bStarted)
            {
                // A call made at start shows the dialog only when m_bShowOnStart is set; any other
                // call always shows it.
                if ((bOnStart && m_bShowOnStart) || (!bOnStart))
                {
                    // The dialog writes the team name into the shared manager itself when OK is
                    // pressed; only the show-on-start flag is copied back here.
                    RunTimeConfigDialog configDialog = new RunTimeConfigDialog(m_tableManager)
                    {
                        ShowOnStart = this.m_bShowOnStart
                    };
                    if (bOk = (configDialog.ShowDialog() == true))
                    {// Setup new data here
                        m_bShowOnStart = configDialog.ShowOnStart;              
                    }
                }
            }
        }
        /// <summary>
        /// Runs animation.
        /// </summary>
        protected override void StartInternal()
        {
            // The storyboard is reset only when window 0 exists, because its Appearance duration
            // is needed; m_bStarted is set in either case.
            if (m_titleWnds[0] != null)
            {
                m_currSbType = TeamInfoWindow.TitleWindowStoryboardTypes.AppearanceSb;
                m_currSbFrame = 0;
                m_currSbDuration = m_titleWnds[0].AppearanceSbDuration.TotalMilliseconds;
            }
            m_bStarted = true;
        }
        /// <summary>
        /// Stops animation.
        /// </summary>
        protected override void StopInternal()
        {
            // Stopping is only a request. Next acts on it at once if idling, or after the current
            // Appearance finishes, then plays Disappearance before Stopped.
            m_storyboardQueue.Enqueue(TeamInfoWindow.TitleWindowStoryboardTypes.DisappearanceSb);
        }
        /// <summary>
        /// Aborts animation.
        /// </summary>
        protected override void AbortInternal()
        {
            // Only the flag is cleared; storyboard state and the queue are left as they are.
            m_bStarted = false;
        }
        /// <summary>
        /// Start receiving new data from data sources that are used in title
        /// </summary>
        protected override void StartDataUpdating()
        {
            try
            {
                // The database manager must exist before LoadDataBase reads from it;
                // StopDataUpdating frees it.
                m_tableManager.CreateDatabaseMgr();
                LoadDataBase();
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Stop receiving new data from data sources that are used in title
        /// </summary>        
        protected override void StopDataUpdating()
        {
            m_tableManager.FreeDatabaseMgr();
        }
        protected override void InitializeTitleWndInternal(int titleWndNum)
        {
            // m_titleWndsCount comes from the base class; any index outside 0 to count-1 is
            // refused before the array is touched.
            if (titleWndNum < 0 || titleWndNum >= m_titleWndsCount)
            {
                throw new IndexOutOfRangeException();
            }

            // Make window for channel
            m_titleWnds[titleWndNum] = new TeamInfoWindow(this);
            if (m_titleWnds[titleWndNum] == null)
            {
                throw new OutOfMemoryException();
            }
            // Load user content from Xaml
            string sXamlFile = GetFullPath(m_xamlFile);

            if (string.IsNullOrEmpty(sXamlFile))
            {
                throw new ArgumentNullException("Xaml file is not selected");
            }

            m_titleWnds[titleWndNum].LoadXaml(sXamlFile);
            if (m_titleWnds[titleWndNum] == null)
            {
                throw new NullReferenceException();
            }

            // The user control obtained here is what AnimationThread lays out and renders for this
            // channel.
            m_titleWnds[titleWndNum].GetUserControl(out m_titleWndCtrls[titleWndNum]);
            if (m_titleWndCtrls[titleWndNum] == null)
            {
                throw new NullReferenceException("Unable to initialize title window in team info plug-in.");
            }
        }
        /// <summary>
        /// Renders a single frame per call, then re-posts itself to the dispatcher rather than
        /// looping, so the dispatcher handles other queued work between frames.
        /// </summary>
        protected override unsafe void AnimationThread(int threadNum)
        {            
            // The copy rectangle covers the whole frame. The stride is width times bytes per
            // pixel, and the destination size given is the full frame.
            Int32Rect rect = new Int32Rect(0, 0, (int)m_width, (int)m_height);
            // Example: with m_width 1920, m_height 1080 and m_bpps 4, frameSize is 8,294,400 bytes
            // and the stride passed below is 7,680.
            uint frameSize = m_width * m_height * m_bpps;            
            TeamInfoWindow.TitleWindowStoryboardTypes sbType;
            byte[] buffer;
            int currFrame, globalShot;
            Next(out sbType, out currFrame, out globalShot, out buffer);
            // A null buffer means stop or timeout: nothing is rendered or returned to the FIFO,
            // though Next has already used up a global shot number.
            if (buffer != null)
            {
                // Clear render target
                m_renderTargerBMPs[threadNum].Clear();

                // The window is moved to the storyboard frame first, and UpdateLayout then runs so
                // the render shows that frame.
                m_titleWnds[threadNum].SetAnimationFrame(sbType, currFrame);
                m_titleWndCtrls[threadNum].UpdateLayout();

                // Render a frame
                m_renderTargerBMPs[threadNum].Render(m_titleWndCtrls[threadNum]);
                                
                // Copy frame
                fixed(byte* pBuffer = buffer)
                {
                    m_renderTargerBMPs[threadNum].CopyPixels(
                        rect, (IntPtr)pBuffer, (int)frameSize,(int)(m_width*m_bpps));
                }

                // The buffer goes back with its global shot number, which places the frame in
                // order.
                m_regionFifo.AddReadyBuffer(buffer, globalShot);
            }
            // Run next thread
            if (sbType != TeamInfoWindow.TitleWindowStoryboardTypes.Stopped && !m_animationStopEvent.WaitOne(0))
            {
                Dispatcher disp = Dispatcher.CurrentDispatcher;
                int priority = 4;
                SendOrPostCallback call = (g) =>
                {
                    AnimationThread(threadNum);
                };
                disp.BeginInvoke((DispatcherPriority)priority, call, null);           
            }
        }
        #endregion
        #region Properties and methods needed by the configuration dialog.

        /// <summary>
        /// Resolves the stored, possibly relative, XAML path before checking; used by the
        /// configuration dialog.
        /// </summary>
        public void CheckXAML(List<AbsentElementDesc> elements, out PluginState state)
        {
            string xamlFile = GetFullPath(m_xamlFile);
            CheckXAML(xamlFile, elements, out state);
        }

        public void GetXamlFile(out string fileName)
        {
            // Returns the full path, built by GetFullPath, not the relative m_xamlFile stored in
            // settings.
            fileName = GetFullPath(m_xamlFile);
        }

        #endregion
    }

    /// <summary>
    /// Interaction logic for RunTimeConfigDialog.xaml
    /// </summary>
    public partial class RunTimeConfigDialog : Window
    {
        /// <summary>
        /// Backed by a dependency property so the dialog's XAML can bind to it; the plugin reads it
        /// back only after OK.
        /// </summary>
        public  bool ShowOnStart
        {
            get { return (bool)GetValue(ShowOnStartProperty); }
            set { SetValue(ShowOnStartProperty, value); }
        }
        
        // Using a DependencyProperty as the backing store for ShowOnStart.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ShowOnStartProperty =
            DependencyProperty.Register("ShowOnStart", typeof(bool), typeof(RunTimeConfigDialog), new PropertyMetadata(false));

        public TablesManager TableManager
        {
            get
            {
                return m_tableManager;
            }
        }

        /// <summary>
        /// The plugin's own manager, not a copy, so a team chosen here is visible to the plugin
        /// right away.
        /// </summary>
        TablesManager m_tableManager;

        public RunTimeConfigDialog(TablesManager tableManager)
        {
            InitializeComponent();
            m_tableManager = tableManager;
            // The team list is filled before the window is shown, and focus then goes to the combo
            // box.
            FillTeamCmb();
            cmbTeam.Focus();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected the previous team name is kept, yet the dialog still reports
            // OK.
            if (cmbTeam.SelectedItem != null)
            {
                m_tableManager.TeamName = cmbTeam.SelectedItem.ToString();
            }
            this.DialogResult = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel returns false and leaves the manager unchanged.
            this.DialogResult = false;
            this.Close();
        }

        private void FillTeamCmb()
        {
            List<string> tourNames = new List<string>();
            cmbTeam.Items.Clear();
            if (m_tableManager!=null)
            {
                // Records whether a database manager already exists. If not, the dialog opens and
                // loads one only to list the teams and frees it in finally, so a connection opened
                // by StartDataUpdating is left alone.
                bool bCreate = m_tableManager.Created;

                // Any failure is swallowed, and the combo box keeps whatever teams were added
                // before it.
                try
                {
                    if (!bCreate)
                    {
                        m_tableManager.CreateDatabaseMgr();
                        m_tableManager.LoadDataBase();
                    }
                    m_tableManager.GetTeams(tourNames);
                    foreach (string tourName in tourNames)
                    {
                        cmbTeam.Items.Add(tourName);
                    }
                    // Preselects the current team; a name not in the list leaves nothing selected.
                    cmbTeam.SelectedItem = m_tableManager.TeamName;
                }
                catch
                {
                }
                finally
                {
                    if (!bCreate)
                    {
                        m_tableManager.FreeDatabaseMgr();
                    }
                }
            }
        }
    }
}
