/*
 * Implements the host-facing side of the plugin: fixed descriptive properties, cloning, XML
 * persistence of settings, the design-time and run-time dialogs, start, stop and abort, data
 * loading and per-thread window setup. The host sizes the window array in InitializeInternal,
 * fills each slot in InitializeTitleWndInternal, and StartInternal then resets the storyboard
 * state that Next steps. AnimationThread renders one frame per call into a fifo buffer and reposts
 * itself on the thread's dispatcher until the title is Stopped or the stop event is set.
 * StopInternal ends a run by queueing DisappearanceSb, unless the idle storyboard is so short that
 * Next queues it itself.
 */
using System;
using TitlePluginsInterfaces;
using System.Windows;
using System.Xml;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading;
using TablesManagerNS;
namespace PlayerInfoPluginNS
{
    public partial class PlayerInfoPlugin
    {
 
        #region Implementation of TitlePluginBase

        public override string Description
        {
            get { return "This plug-in shows player information"; }
        }

        public override bool FullScreenTitle
        {
            get { return false; }
        }

        public override bool SupportedMultithreading
        {
            get { return true; }
        }

        public override bool SupportedRunTimeConfig
        {
            get { return true; }
        }

        public override string Name
        {
            get { return "Player info title plug-in"; }
        }

        public override void SetXAML(string fileName)
        {
        }


        public override void SetTimerObject([In, MarshalAs(UnmanagedType.IUnknown)] object timerObj)
        {

        }

        /// <summary>
        /// Copies only configuration: XAML path, default-file flag, database address, team name,
        /// player number and flags. Windows, data object and animation state start fresh in the
        /// clone.
        /// </summary>
        public object Clone()
        {
            PlayerInfoPlugin plugin = new PlayerInfoPlugin();
            plugin.XamlFile = XamlFile;
            plugin.m_bUseDefaultFile = m_bUseDefaultFile;
            plugin.m_tableManager.DataBaseAddress = this.m_tableManager.DataBaseAddress;
            plugin.m_tableManager.TeamName = this.m_tableManager.TeamName;
            plugin.m_playerNumber = m_playerNumber;
            plugin.m_bShowOnStart = m_bShowOnStart;
            plugin.m_projectPath = this.m_projectPath;
            plugin._bUseDataObject = _bUseDataObject;
            plugin._bShowPreview = _bShowPreview;
            return plugin;
        }

        /// <summary>
        /// Drops the references to all windows; a later InitializeInternal allocates a new array.
        /// </summary>
        protected override void DeinitializeInternal()
        {
            m_titleWnds = null;
        }

        protected override void DeinitializeTitleWndInternal(int titleWndNum)
        {
            m_titleWnds[titleWndNum] = null;
        }

        /// <summary>
        /// One slot per processor, matching the threadNum that AnimationThread uses as its index.
        /// </summary>
        protected override void InitializeInternal(int processorsNum, int fifoSize)
        {
            // Here we allocate the array of title windows.

            m_titleWnds = new PlayerInfoWindow[processorsNum];
        }

        protected override void LoadInternal(XmlElement pluginElement)
        {
            if (pluginElement == null)
                throw new ArgumentNullException();

            // Here, we should read XML element where we save all the runtime configuration,
            // that we set before, such as when user configuring plugin configuration in runtime.
            m_tableManager.DataBaseAddress = pluginElement.GetAttribute(s_xmlFieldDatabaseAddr);
            m_tableManager.TeamName = pluginElement.GetAttribute(s_xmlFieldTeamName);
            m_playerNumber = pluginElement.GetAttribute(s_xmlFieldPlayerNumber);
            // GetAttribute returns an empty string for a missing attribute, which bool.TryParse
            // rejects while setting false; ShowOnStart and UseDataObject thus default to false,
            // while ShowPreview is put back to true below.
            bool.TryParse(pluginElement.GetAttribute(s_xmlFieldShow).ToString(), out m_bShowOnStart);
            bool.TryParse(pluginElement.GetAttribute(s_xmlFieldUseDataObject).ToString(), out _bUseDataObject);
            if (!bool.TryParse(pluginElement.GetAttribute(s_xmlFieldShowPreview).ToString(), out _bShowPreview))
            {
                _bShowPreview = true;
            }
        }

        /// <summary>
        /// Writes the same attribute names LoadInternal reads, with booleans as True or False text
        /// that bool.TryParse accepts.
        /// </summary>
        protected override void SaveInternal(XmlElement pluginElement)
        {
            if (pluginElement == null)
                throw new ArgumentNullException();

            // Here, we should save XML element with the runtime configuration, that is used by plugin.
            pluginElement.SetAttribute(s_xmlFieldDatabaseAddr, m_tableManager.DataBaseAddress);
            pluginElement.SetAttribute(s_xmlFieldTeamName, m_tableManager.TeamName);
            pluginElement.SetAttribute(s_xmlFieldPlayerNumber, m_playerNumber);
            pluginElement.SetAttribute(s_xmlFieldShow, m_bShowOnStart.ToString());
            pluginElement.SetAttribute(s_xmlFieldUseDataObject, _bUseDataObject.ToString());
            pluginElement.SetAttribute(s_xmlFieldShowPreview, _bShowPreview.ToString());
        }

        protected override void SetTimerObjectInternal(object timerObj)
        {
        }

        protected override void ShowConfigDialogInternal(Window owner, out bool bOk)
        {
            // Here, we should open some modal window and let user configure plugin.
            // All settings should be saved in some internal members. This function is
            // called directly in UI thread, so synchronization isn't necessary here,
            // but if thiese internal members will be used in background worker thread,
            // synchronization will be needed.
            // When we call this function, animation of title isn't started, so we should not
            // worry about synchronizing access to member variables
            bOk = true;
            // While a run is in progress the dialog is skipped and bOk stays true.
            if (!m_bStarted)
            {
                PlayerInfoConfigDialog playerInfoDialog
                    = new PlayerInfoConfigDialog();
                playerInfoDialog.XamlFile = GetFullPath(m_xamlFile);
                playerInfoDialog.UseDefaultXaml = m_bUseDefaultFile;
                playerInfoDialog.DatabaseAddr = m_tableManager.DataBaseAddress;
                playerInfoDialog.ShowPreview = _bShowPreview;
                playerInfoDialog.Plugin = this;
                playerInfoDialog.Owner = owner;
                bool? bDialogRes = playerInfoDialog.ShowDialog();

                // bOk takes the dialog result; only an explicit true applies the changes, while
                // false or null leaves the settings as they were.
                if (bOk = bDialogRes != null && (bool)bDialogRes)
                {
                    // The XAML path is kept relative to the project path; GetFullPath resolves it
                    // again on each use.
                    m_xamlFile = MakeRelativePath(m_projectPath, playerInfoDialog.XamlFile);
                    m_bUseDefaultFile = playerInfoDialog.UseDefaultXaml;
                    m_tableManager.DataBaseAddress = playerInfoDialog.DatabaseAddr;
                    _bShowPreview = playerInfoDialog.ShowPreview;
                }
            }
        }

        protected override void ShowRunTimeConfigDialogInternal(Window owner, bool bOnStart, out bool bOk)
        {
            bOk = true;
            // Open drop-down window and let user configure plug-in

            // When this function is called, animation of title have not been started. So we
            // should not worry about synchronizing access to member variables

            if (!m_bStarted)
            {
                // On start the dialog only appears when ShowOnStart is set; called at any other
                // time it always appears, and when skipped bOk stays true.
                if (bOnStart && m_bShowOnStart ||
                  !bOnStart)
                {

                    RunTimeConfigDialog dlg 
                                    = new RunTimeConfigDialog(m_tableManager, m_playerNumber);
                    dlg.ShowOnStart = m_bShowOnStart;
                    dlg.UseDataObject = _bUseDataObject;
                    dlg.Owner = owner;
                    bool? bRet = dlg.ShowDialog();

                    if (bOk = bRet != null && (bool)bRet)
                    {
                        m_playerNumber = dlg.Number;
                        m_bShowOnStart = dlg.ShowOnStart;
                        _bUseDataObject = dlg.UseDataObject;
                    }
                }
            }
        }

        /// <summary>
        /// The storyboard fields are reset only when window 0 exists, because the appearance
        /// duration is read from it.
        /// </summary>
        protected override void StartInternal()
        {
            // Clears storyboard queue.
            // Initializes animation parameters to run appearance storyboard
            m_storyboardQueue.Clear();
            if (m_titleWnds[0] != null)
            {
                m_currSbType =
                    PlayerInfoWindow.TitleWindowStoryboardTypes.AppearanceSb;
                m_currSbFrame = 0;
                m_currSbDuration = m_titleWnds[0].AppearanceSbDuration.TotalMilliseconds;
            }
            m_bStarted = true;
        }

        protected override void StopInternal()
        {
            // With an idle of at most two frames, Next raises the pause and queues DisappearanceSb
            // itself when Idle starts, so stopping only releases the pause at frame 0 and reports
            // stopping. Otherwise DisappearanceSb is queued and Next switches to it on its next
            // call, since a queued item ends Idle at once.
            if (m_titleWnds[0].IdleSbDuration.TotalMilliseconds <= 2 * m_frameDuration)
            {
                RaiseOnTitleAnimationPause(this, false, 0);
                RaiseOnTitleAnimationStopping(this);
                return;
            }
            m_storyboardQueue.Enqueue(PlayerInfoWindow.TitleWindowStoryboardTypes.DisappearanceSb);
        }

        protected override void AbortInternal()
        {
            // Resets started flag
            m_bStarted = false;
        }

        protected override void UpdateThread()
        {
        }

        /// <summary>
        /// Creates the database manager before LoadDataBase so the loaders have something to query;
        /// any exception is passed on unchanged.
        /// </summary>
        protected override void StartDataUpdating()
        {
            try
            {
                m_tableManager.CreateDatabaseMgr();
                LoadDataBase();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Releases the manager created by StartDataUpdating; HidePreview calls this as well.
        /// </summary>
        protected override void StopDataUpdating()
        {
            m_tableManager.FreeDatabaseMgr();
        }

        /// <summary>
        /// Builds the window for one thread slot: index checked against m_titleWndsCount, XAML
        /// loaded from the resolved path, and its user control stored in m_titleWndCtrls under the
        /// same index for AnimationThread to render. An empty path or a missing control throws.
        /// </summary>
        protected override void InitializeTitleWndInternal(int titleWndNum)
        {
            if (titleWndNum < 0 || titleWndNum >= m_titleWndsCount)
                throw new IndexOutOfRangeException(
                    String.Format(
                    "PlayerInfoPlugin::InitializeTitleWndInternal titleWndNum out of range ({0})",
                    titleWndNum));

            m_titleWnds[titleWndNum] = new PlayerInfoWindow(this);
            if (m_titleWnds[titleWndNum] == null)
                throw new OutOfMemoryException(
                    "PlayerInfoPlugin::InitializeTitleWndInternal Unable to allocate title window");

            String xamlFilePath = GetFullPath(m_xamlFile);
            if (String.IsNullOrEmpty(xamlFilePath))
                throw new NullReferenceException(
                    "PlayerInfoPlugin::InitializeTitleWndInternal Xaml file isn't selected");
            m_titleWnds[titleWndNum].LoadXaml(xamlFilePath);
            if (m_titleWnds[titleWndNum] == null)
                throw new NullReferenceException(
                    "PlayerInfoPlugin::InitializeTitleWndInternal Unable to load xaml file");
            m_titleWnds[titleWndNum].GetUserControl(out m_titleWndCtrls[titleWndNum]);

            if (m_titleWndCtrls[titleWndNum] == null)
                throw new NullReferenceException(
                    "PlayerInfoPlugin::InitializeTitleWndInternal Unable to initialize title window " +
                    "in player info plug-in.");
        }

        /// <summary>
        /// Renders one frame for thread threadNum, with Next choosing storyboard, frame and shot
        /// and supplying the fifo buffer. The frame is drawn into this thread's own render bitmap
        /// and copied with a stride of width * bpps, so bufferSize is width * height * bpps bytes;
        /// 1920 x 1080 at 4 bytes gives 8294400.
        /// </summary>
        unsafe protected override void AnimationThread(int threadNum)
        {
            Int32Rect destRect = new Int32Rect(0, 0, (int)m_width, (int)m_height);
            uint bufferSize = m_width * m_height * m_bpps;

            byte[] buffer;
            int frame;
            int globalShot;
            PlayerInfoWindow.TitleWindowStoryboardTypes sbType;

            Next(out sbType, out frame, out globalShot, out buffer);


            // A null buffer means there is nothing to render this time; the rescheduling check
            // below still runs.
            if (buffer != null)
            {
                // Clear internal render bitmap
                m_renderTargerBMPs[threadNum].Clear();

                // Update animation frame
                m_titleWnds[threadNum].SetAnimationFrame(sbType, frame);

                // Render bitmap
                m_titleWndCtrls[threadNum].UpdateLayout();
                m_renderTargerBMPs[threadNum].Render(m_titleWndCtrls[threadNum]);

                // Copy pixels to local buffer - prepare frame to queue
                fixed (byte* pinnedBuffer = buffer)
                {
                    m_renderTargerBMPs[threadNum].CopyPixels(destRect,
                       (IntPtr)pinnedBuffer, (int)bufferSize,
                       (int)(m_width * m_bpps));
                }

                // Buffer contains frame and we can put to consuming queue
                m_regionFifo.AddReadyBuffer(buffer, globalShot);
            }

            // Instead of looping, the method reposts itself on this thread's dispatcher at
            // Background priority, letting other dispatcher work run between frames; reposting
            // ends once Next reports Stopped or the stop event is set.
            if (sbType != PlayerInfoWindow.TitleWindowStoryboardTypes.Stopped &&
                  !m_animationStopEvent.WaitOne(0))
            {
                Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
                int priority = (int)DispatcherPriority.Background;

                SendOrPostCallback dispatcherDelegate = (e) =>
                {
                    AnimationThread(threadNum);
                };
                dispatcher.BeginInvoke((DispatcherPriority)priority, dispatcherDelegate, null);
            }
        }

        #endregion
    }
}
