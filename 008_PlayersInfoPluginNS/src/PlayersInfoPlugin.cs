/*
 * Renders a customizable title that shows team, player and game data as a sequence of frames: an
 * appearance storyboard, a repeating idle storyboard and a disappearance storyboard. Settings are
 * stored as XML attributes and edited in a design-time dialog and a run-time dialog. When data
 * updating starts, the table manager opens its database and pushes team, player and game values
 * into every title window and into the preview window. Each animation thread calls Next, which
 * holds a lock on the region FIFO, to advance the one shared storyboard state and take a free
 * buffer. The thread then renders its own window into that buffer and queues it under its global
 * shot number, rescheduling itself on the dispatcher until the stopped state is reached.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Runtime.InteropServices;
using System.Xml;
using TitlePluginsInterfaces;

namespace PlayersInfoPluginNS
{
    /// <summary>
    /// Represents player info title plug-in. Shows common game info, teams data, player cards and so on.
    /// </summary>
    /// <remarks>
    /// This customizable title plug-in can be used to display information about tournaments.
    /// </remarks>
    [IsTitlePlugin]
    public class PlayersInfoPlugin : TitlePluginBase, ICloneable, ITitlePlugin2, ITitlePlugin3, ITitlePlugin4, ITitlePluginWithPreview
    {
        #region private data

        /// <summary>
        /// Names of the XML attributes that LoadInternal reads and SaveInternal writes on the
        /// plug-in element; both methods must use the same names for a saved configuration to load
        /// back.
        /// </summary>
        private static string s_xmlFieldTeamName = "TeamName";
        private static string s_xmlFieldShow = "ShowOnStart";
        private static string s_xmlFieldUseDataObject = "UseDataObject";
        private static string s_xmlFieldShowPreview = "ShowPreview";
        private static string s_xmlFieldDatabaseAddr = "DataBaseAddr";
        private static string s_xmlFieldPlayersCount = "PlayersCount";
        /// <summary>
        /// Format string for one attribute per configured player, indexed from zero, so the list is
        /// stored as PlayerNumber0, PlayerNumber1 and so on.
        /// </summary>
        private static string s_xmlFieldPlayerNumber = "PlayerNumber{0}";

        private int m_animationThreadHangTimeout = 20 ;
        /// <summary>
        /// Frame index inside the current storyboard; Next resets it to 0 on every storyboard
        /// switch, and a value of 0 makes Next round the storyboard's duration.
        /// </summary>
        private int m_currSbFrame;
        /// <summary>
        /// Duration of the current storyboard in milliseconds, taken from the first title window's
        /// TimeSpan values and compared against m_currSbFrame * m_frameDuration.
        /// </summary>
        private double m_currSbDuration;
        /// <summary>
        /// True between StartInternal and the end of the disappearance storyboard (or an abort);
        /// both configuration dialogs refuse to open while it is set.
        /// </summary>
        private bool m_bStarted;
        private bool m_bShowOnStart;
        /// <summary>
        /// Storyboard requests waiting to replace the current one; Stop and the short-idle pause in
        /// Next enqueue DisappearanceSb here, and StartInternal clears it.
        /// </summary>
        private Queue<PlayersInfoWindow.TitleWindowStoryboardTypes> m_storyboardQueue = new Queue<PlayersInfoWindow.TitleWindowStoryboardTypes>();
        private PlayersInfoWindow.TitleWindowStoryboardTypes m_currSbType = PlayersInfoWindow.TitleWindowStoryboardTypes.AppearanceSb;
        /// <summary>
        /// Length of one frame in milliseconds; storyboard durations are rounded to multiples of
        /// twice this value.
        /// </summary>
        private double m_frameDuration = 20;
        /// <summary>
        /// One title window per animation thread, indexed by thread number; InitializeInternal
        /// replaces this array with one sized to the processor count.
        /// </summary>
        private PlayersInfoWindow[] m_titleWnds = new PlayersInfoWindow[2];
        private TablesManagerNS.TablesManager _tableManager = new TablesManagerNS.TablesManager();
        private List<string> _playersNumbers = new List<string>();
        private ITitleDataObject _titleDataObject;
        private string _firstPlayerNumber = "0";
        private bool _bPausedOnce;
        /// <summary>
        /// Number of player rows; defaults to 2 and is reset to 2 when the saved attribute is
        /// missing or not an integer.
        /// </summary>
        private int _playersCount = 2;
        /// <summary>
        /// When true and a data object has been set, the team and first player come from the data
        /// object's current selection rather than from the table manager.
        /// </summary>
        private bool _bUseDataObject = true;
        /// <summary>
        /// Team identifier used to look up team info and to load that team's players; LoadTeamInfo
        /// sets it before LoadPlayersInfo reads it.
        /// </summary>
        private string _teamId = string.Empty;
        private PlayersInfoWindow _previewWnd = null;
        private UserControl _previewParentWnd = null;
        private bool _bShowPreview = true;

        #endregion private data

        /// <summary>
        /// Number of players the title shows (the run-time dialog's player rows).
        /// </summary>
        public int PlayersCount
        {
            get { return _playersCount; }
        }

        #region private helpers methods

        /// <summary>
        /// Resolves the team id, fetches that team's parameters into a dictionary and hands the
        /// same dictionary to every title window and to the preview window.
        /// </summary>
        private void LoadTeamInfo()
        {
            _tableManager.LoadTeamInfo();
            string teamName = _tableManager.TeamName;
            string teamLogo = _tableManager.TeamLogo;
            string teamDesc = null;
            string teamColor = String.Empty;

            if (_bUseDataObject == true && _titleDataObject != null)
            {
                // The first selected player decides both the first player number and the team;
                // with an empty selection the previous _teamId and _firstPlayerNumber stay as they
                // were.
                List<PlayerDesc> selectedPlayers = new List<PlayerDesc>();
                _titleDataObject.GetSelectedPlayers(selectedPlayers);
                if (selectedPlayers.Count > 0)
                {
                    _firstPlayerNumber = selectedPlayers[0].PlayerNumber.ToString();
                    _teamId = selectedPlayers[0].TeamId.ToString();
                }
            }
            else
            {
                _teamId = _tableManager.TeamID;
            }

            Dictionary<string, string> paramKeyValues = new Dictionary<string, string>();
            // The name, color, logo and description are passed by ref so the lookup can overwrite
            // the values loaded above; the windows receive only the key/value dictionary.
            bool OK = _tableManager.GetTeamInfoById(_teamId, ref teamName, ref teamColor, ref teamLogo, ref teamDesc, paramKeyValues);
            if (OK == false)
            {
                // On a failed lookup no window is updated, so the windows keep whatever team
                // values they already show.
                return;
            }
            foreach (PlayersInfoWindow wnd in m_titleWnds)
            {
                if (wnd != null)
                {
                    wnd.SetTeamParam(paramKeyValues);
                }
            }

            if(_previewWnd != null)
            {
                _previewWnd.SetTeamParam(paramKeyValues);
            }
        }

        /// <summary>
        /// Loads the current team's players and assigns each configured player number to a slot,
        /// counting slots from 1. Numbers with no matching player are skipped without using a slot,
        /// so the found players stay contiguous: with numbers 7, 99 and 12 where 99 is absent, 7
        /// goes to slot 1 and 12 to slot 2.
        /// </summary>
        private void LoadPlayersInfo()
        {
            _tableManager.LoadPlayersInfoByTeamId(_teamId);
            int playerIndex = 1;
            TablesManagerNS.TablesManager.PlayerDesc playerInfo = null;
            foreach (string numbers in _playersNumbers)
            {
                _tableManager.GetPlayerByNumber(numbers, out playerInfo);
                if (playerInfo != null)
                {
                    foreach (var wnd in m_titleWnds)
                    {
                        if (wnd != null)
                        {
                            wnd.SetPlayerParam(playerInfo, playerIndex);
                        }
                    }
                    if (_previewWnd != null)
                    {
                        _previewWnd.SetPlayerParam(playerInfo, playerIndex);
                    }
                    playerIndex++;
                }
            }
        }

        /// <summary>
        /// Copies game values into text blocks by matching keys. Only text blocks whose key exists
        /// in the game info dictionary are changed; every other block keeps its current text.
        /// </summary>
        private void LoadGameInfo()
        {
            if (_tableManager != null)
            {
                _tableManager.LoadGameInfo();
                foreach (var wnd in m_titleWnds)
                {
                    if (wnd != null)
                    {
                        foreach (string tbKey in wnd.TextBlocks.Keys)
                        {
                            if (_tableManager.GameInfoDict.ContainsKey(tbKey) == true)
                            {
                                wnd.SetTextBlockText(tbKey, _tableManager.GameInfoDict[tbKey]);
                            }
                        }
                    }
                }
                if (_previewWnd != null)
                {
                    foreach (string tbKey in _previewWnd.TextBlocks.Keys)
                    {
                        if (_tableManager.GameInfoDict.ContainsKey(tbKey) == true)
                        {
                            _previewWnd.SetTextBlockText(tbKey, _tableManager.GameInfoDict[tbKey]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The order matters: LoadTeamInfo sets _teamId, which LoadPlayersInfo then uses to load
        /// that team's players.
        /// </summary>
        private void LoadDataBase()
        {
            LoadTeamInfo();
            LoadPlayersInfo();
            LoadGameInfo();
        }   

        public event TitlePluginsInterfaces.OnTitleAnimationPauseHandler OnTitleAnimationPaused;
        /// <summary>
        /// Raises the pause event only when a handler is attached; bPause distinguishes pausing
        /// from resuming at the given frame.
        /// </summary>
        private void RaiseOnTitleAnimationPause(object obj, bool bPause, int atFrameNumber)
        {
            if (OnTitleAnimationPaused != null)
            {
                OnTitleAnimationPaused(obj, bPause, atFrameNumber);
            }
        }
        public event TitlePluginsInterfaces.OnTitleAnimationStopAtFrameHandler OnTitleAnimationStoppedAtFrame;
        private void RaiseOnTitleAnimationStopAtFrame(object obj, int atFrameNumber)
        {
            if (OnTitleAnimationStoppedAtFrame != null)
            {
                OnTitleAnimationStoppedAtFrame(obj, atFrameNumber);
            }
        }

        /// <summary>
        /// Advances the shared storyboard state by one frame for whichever animation thread calls
        /// it and returns the storyboard, its frame, the global shot number and a buffer to render
        /// into. The buffer is null when the stop event is set or the title has stopped. The method
        /// runs while holding a lock on the region FIFO, so only one thread at a time advances the
        /// state and each thread gets its own shot number.
        /// </summary>
        public void Next(out PlayersInfoWindow.TitleWindowStoryboardTypes sbType, out int frameNum, out int globalShot, out byte[] buffer)
        {
            bool lockTaken = false;
            Fifo regionFifo = null;
            try
            {
                // The FIFO reference is copied into a local so that the finally block exits the
                // same object that was entered; lockTaken reports whether Enter actually acquired
                // it.
                Monitor.Enter(regionFifo = m_regionFifo, ref lockTaken);
                {
                    buffer = null;
                    // WaitOne(0) polls the stop event without blocking; once it is signalled, no
                    // state advances and the current values are returned with a null buffer.
                    if (m_animationStopEvent.WaitOne(0) == false)
                    {
                        if (m_currSbFrame == 0)
                        {
                            // At the start of each storyboard its duration is raised to at least
                            // two frames and rounded up to a whole number of frame pairs. With 20
                            // ms frames, 30 ms becomes 40 ms, and 130 ms becomes 160 ms because
                            // 130 % 40 = 10 and 30 is added.
                            if (m_currSbDuration < (2 * m_frameDuration))
                                m_currSbDuration = (2 * m_frameDuration);

                            int modCurrSbDuration = (int)m_currSbDuration % (2 * (int)m_frameDuration);
                            if (modCurrSbDuration != 0)
                            {
                                m_currSbDuration += ((2 * m_frameDuration) - modCurrSbDuration);
                            }
                    
                            // The storyboard type at frame 0 decides which lifecycle event is
                            // raised: running for appearance, stopping for disappearance, and run
                            // for each pass of the idle loop.
                            if (m_currSbType == PlayersInfoWindow.TitleWindowStoryboardTypes.AppearanceSb)
                            {
                                RaiseOnTitleAnimationRunning(this);
                                _bPausedOnce = false;
                            }
                            else if (m_currSbType == PlayersInfoWindow.TitleWindowStoryboardTypes.DisappearanceSb)
                            {
                                RaiseOnTitleAnimationStopping(this);
                            }
                            else if (m_currSbType == PlayersInfoWindow.TitleWindowStoryboardTypes.IdleSb)
                            {
                                RaiseOnTitleAnimationRun(this);
                                // An idle storyboard of at most two frames is treated as a hold.
                                // The pause event is raised once per run, the frame index is
                                // pushed to the end (40 / 20 = 2 at the default frame length) and
                                // a disappearance is queued. In this same call the end check below
                                // then switches straight to the disappearance storyboard.
                                if (m_currSbDuration <= (2 * m_frameDuration) && !_bPausedOnce)
                                {
                                     _bPausedOnce = true;
                                     RaiseOnTitleAnimationPause(this, true, m_globalShot);
                                     m_currSbFrame = (int)m_currSbDuration / (int)m_frameDuration;
                                     m_storyboardQueue.Enqueue(PlayersInfoWindow.TitleWindowStoryboardTypes.DisappearanceSb);                      
                                }
                            }
                        }

                        if (m_currSbType != PlayersInfoWindow.TitleWindowStoryboardTypes.Stopped)
                        {
                            // A storyboard ends when its frames cover its duration; an idle
                            // storyboard also ends early as soon as any request is queued. For
                            // example, a 160 ms storyboard at 20 ms frames ends on the call that
                            // finds m_currSbFrame at 8.
                            if ((m_currSbFrame * m_frameDuration) >= m_currSbDuration ||
                                (m_currSbType == PlayersInfoWindow.TitleWindowStoryboardTypes.IdleSb && m_storyboardQueue.Count > 0))
                            {
                                if (m_currSbType == PlayersInfoWindow.TitleWindowStoryboardTypes.AppearanceSb)
                                {
                                    // The end of the appearance storyboard signals the FIFO's
                                    // ready-to-go event.
                                    m_regionFifo.ReadyToGoEvent.Set();
                                }
                        
                                // With nothing queued, the title falls into idle, and a finished
                                // idle restarts as idle, so idle repeats until a request arrives.
                                // The end of a disappearance always leads to Stopped, whatever is
                                // queued.
                                if (m_storyboardQueue.Count == 0 && m_currSbType!=PlayersInfoWindow.TitleWindowStoryboardTypes.DisappearanceSb)
                                {
                                    m_currSbType = PlayersInfoWindow.TitleWindowStoryboardTypes.IdleSb;
                                }
                                else if (m_currSbType == PlayersInfoWindow.TitleWindowStoryboardTypes.DisappearanceSb)
                                {
                                    m_currSbType = PlayersInfoWindow.TitleWindowStoryboardTypes.Stopped;
                                    // The stop frame reported is an even number two or three shots
                                    // back, for example 10 gives 8 and 11 also gives 8.
                                    RaiseOnTitleAnimationStopAtFrame(this, (m_globalShot % 2 == 0 ? m_globalShot - 2 : m_globalShot - 3));                                
                                    m_bStarted = false;
                                }
                                else
                                {
                                    if (m_storyboardQueue.Count > 0)
                                    {
                                        m_currSbType = m_storyboardQueue.Dequeue();
                                    }
                                }
                                // Loads the duration of the storyboard that has just become
                                // current from the first title window; all windows are driven by
                                // that one window's timings.
                                switch (m_currSbType)
                                {
                                    case PlayersInfoWindow.TitleWindowStoryboardTypes.AppearanceSb:
                                        m_currSbDuration = (m_titleWnds[0].AppearanceSbDuration).TotalMilliseconds;
                                        break;
                                    case PlayersInfoWindow.TitleWindowStoryboardTypes.DisappearanceSb:
                                        m_currSbDuration = (m_titleWnds[0].DisappearanceSbDuration).TotalMilliseconds;
                                        break;
                                    case PlayersInfoWindow.TitleWindowStoryboardTypes.IdleSb:
                                        m_currSbDuration = (m_titleWnds[0].IdleSbDuration).TotalMilliseconds;
                                        break;
                                    case PlayersInfoWindow.TitleWindowStoryboardTypes.Stopped:
                                        m_currSbDuration = (m_titleWnds[0].AppearanceSbDuration).TotalMilliseconds;
                                        break;
                                }
                                m_currSbFrame = 0;
                            }
                            else
                            {
                                m_currSbFrame++;
                            }
                            // The global shot advances on every call that is not in the stopped
                            // state, including the call that switches storyboards, so each
                            // rendered buffer carries a distinct shot number.
                            m_globalShot++;
                            if (m_currSbType != PlayersInfoWindow.TitleWindowStoryboardTypes.Stopped)
                            {
                                do
                                {
                                    // Waits for a free buffer, or for the stop event, while still
                                    // holding the lock. If the stop event wins, the loop exits
                                    // with a null buffer and no frame is produced.
                                    m_regionFifo.GetFreeBuffer(out buffer);
                                    if (buffer == null)
                                    {
                                        WaitHandle[] handles = new WaitHandle[] { m_regionFifo.HasFreeEvent, m_animationStopEvent };
                                        int waitRes = WaitHandle.WaitAny(handles);
                                        if (waitRes != 0)
                                            break;
                                    }
                                }
                                while (buffer == null);
                            }
                        }
                    }
                    frameNum = m_currSbFrame;
                    globalShot = m_globalShot;
                    sbType = m_currSbType;      
                    return;
                }
            }
            finally
            {
                if (lockTaken) Monitor.Exit(regionFifo);
            }
        }

        
        #endregion private helpers methods

        #region implementation of ITitlePlugin

        /// <summary>
        /// Represents the correspongding property of ITitlePlugin implementation.
        /// </summary>
        /// <remarks>
        /// The returned value is used in UI to show the plug-in's description.
        /// </remarks>
        public override string Description
        {
            get { return ("This plug-in shows players information"); }
        }

        /// <summary>
        /// Represents the correspongding property of ITitlePlugin implementation.
        /// </summary>
        /// <remarks>
        /// Plug-in doesn't show full-screen titles. It means that this property returns 'False'.
        /// </remarks>
        public override bool FullScreenTitle
        {
            get { return false; }
        }

        /// <summary>
        /// Represents the correspongding property of ITitlePlugin implementation.
        /// </summary>
        /// <remarks>
        /// Plug-in supports multithreading. It means that this property is 'True';
        /// </remarks>
        public override bool SupportedMultithreading
        {
            get { return true; }
        }

        /// <summary>
        /// Returns 'True' because customized plug-in supports run-time configuration.
        /// </summary>
        public override bool SupportedRunTimeConfig
        {
            get { return true; }
        }

        /// <summary>
        /// Represents the correspongding property of ITitlePlugin implementation.
        /// </summary>
        /// <remarks>
        /// Returns name of this customizable plug-in.
        /// </remarks>
        public override string Name
        {
            get { return "Players info title plug-in"; }
        }

        /// <summary>
        /// Represents the correspongding method of ITitlePlugin implementation.
        /// </summary>
        /// <remarks>
        /// This customizable plug-in doesn't support this method. Implementation is empty.
        /// </remarks>
        /// <param name="fileName">Path to the corresponding *.xaml file.</param>
        public override void SetXAML(string fileName)
        {
        }

        /// <summary>
        /// Represents the correspongding method of ITitlePlugin implementation.
        /// </summary>
        /// <param name="timerObj">
        /// Timer object from corresponding ITitlePlugin instance.
        /// The plug-in hasn't effect from this method because each title window contains this member and uses it for synchronization.
        /// </param>
        public override void SetTimerObject([MarshalAs(UnmanagedType.IUnknown), In] object timerObj)
        {
            /* empty implementation because each title window contains this member and uses it for synchronization */
        }

        /// <summary>
        /// The method is impelemtation of interface ICloneable from System namespace. It's used to make a clone (new instance) of this instance.
        /// </summary>
        /// <returns>
        /// Returns an object that represents a clone of this instance.
        /// </returns>
        public object Clone()
        {
            // Only the configuration is copied. Windows, run state and the data object are not, so
            // a clone must be initialised on its own. The first player number is not copied either.
            PlayersInfoPlugin clone = new PlayersInfoPlugin();
            // Along with the XAML file, the clone gets the flag that selects the default file.
            clone.XamlFile = XamlFile; 
            clone.m_bUseDefaultFile = m_bUseDefaultFile;
            clone._tableManager.DataBaseAddress = _tableManager.DataBaseAddress;
            clone._tableManager.TeamName = _tableManager.TeamName;
            clone._playersCount = _playersCount;
            foreach (string playerNumbr in _playersNumbers)
            {
                clone._playersNumbers.Add(playerNumbr);
            }
            clone.m_bShowOnStart = m_bShowOnStart;
            clone.m_projectPath = m_projectPath;
            clone._bUseDataObject = _bUseDataObject;
            clone._bShowPreview = _bShowPreview;
           return clone;
        }

        #endregion implementation of ITitlePlugin
        
        #region overrides from TitlePluginBase

        protected override void DeinitializeInternal()
        {
            // Drops every title window; InitializeInternal must run again before windows can be
            // created.
            m_titleWnds = null;
        }

        protected override void DeinitializeTitleWndInternal(int titleWndNum)
        {
            m_titleWnds[titleWndNum] = null;
        }

        protected override void InitializeInternal(int processorsNum, int fifoSize)
        {
            // Resizes the window array to one slot per processor, which is the index range
            // InitializeTitleWndInternal and AnimationThread use.
            m_titleWnds = new PlayersInfoWindow[processorsNum];
        }

        /// <summary>
        /// Reads the configuration from the plug-in element's attributes. XmlElement.GetAttribute
        /// returns an empty string for an absent attribute, so missing values fall to the defaults
        /// chosen below.
        /// </summary>
        protected override void LoadInternal(XmlElement pluginElement)
        {
            if (pluginElement == null)
                throw new ArgumentNullException();
            _tableManager.DataBaseAddress = pluginElement.GetAttribute(s_xmlFieldDatabaseAddr);
            _tableManager.TeamName = pluginElement.GetAttribute(s_xmlFieldTeamName);
            // A missing or non-numeric count falls back to 2, because TryParse sets the out field
            // to 0 on failure.
            if (!int.TryParse(pluginElement.GetAttribute(s_xmlFieldPlayersCount), out _playersCount))
                _playersCount = 2;
            _playersNumbers.Clear();
            // Player numbers are read from index 0 upward until the first absent index, so a gap
            // in the numbering ends the list.
            for (int i = 0; pluginElement.HasAttribute(String.Format(s_xmlFieldPlayerNumber, i)); i++)
                _playersNumbers.Add(pluginElement.GetAttribute(String.Format(s_xmlFieldPlayerNumber, i)));
            // A missing or invalid value leaves both flags false, since TryParse writes false on
            // failure; this overrides the initial true of _bUseDataObject.
            bool.TryParse(pluginElement.GetAttribute(s_xmlFieldShow).ToString(), out m_bShowOnStart);
            bool.TryParse(pluginElement.GetAttribute(s_xmlFieldUseDataObject).ToString(), out _bUseDataObject);
            // Unlike the two flags above, a missing or invalid preview flag is set back to true.
            if (!bool.TryParse(pluginElement.GetAttribute(s_xmlFieldShowPreview).ToString(), out _bShowPreview))
            {
                _bShowPreview = true;
            }
            
        }

        /// <summary>
        /// Writes the same attributes that LoadInternal reads; booleans are written with
        /// bool.ToString, which bool.TryParse accepts back.
        /// </summary>
        protected override void SaveInternal(XmlElement pluginElement)
        {
            if (pluginElement == null)
                throw new ArgumentNullException();
            pluginElement.SetAttribute(s_xmlFieldDatabaseAddr, _tableManager.DataBaseAddress);
            pluginElement.SetAttribute(s_xmlFieldTeamName, _tableManager.TeamName);
            pluginElement.SetAttribute(s_xmlFieldPlayersCount, _playersCount.ToString());
            for (int i = 0; i < _playersNumbers.Count; i++)
                pluginElement.SetAttribute(String.Format(s_xmlFieldPlayerNumber, i), _playersNumbers[i]);
            pluginElement.SetAttribute(s_xmlFieldShow, m_bShowOnStart.ToString());
            pluginElement.SetAttribute(s_xmlFieldUseDataObject, _bUseDataObject.ToString());
            pluginElement.SetAttribute(s_xmlFieldShowPreview, _bShowPreview.ToString());
        }

        protected override void SetTimerObjectInternal(object timerObj)
        {
        }

        /// <summary>
        /// The design-time dialog opens only while the title is not running. Otherwise bOk stays
        /// true and nothing changes.
        /// </summary>
        protected override void ShowConfigDialogInternal(Window owner, out bool bOk)
        {
            bOk = true;
            if (m_bStarted==false)
            {
                PluginConfigDialog dlg = new PluginConfigDialog();
                dlg.XamlFile = GetFullPath(m_xamlFile);
                dlg.ShowPreview = _bShowPreview;
                dlg.Plugin = this;
                dlg.Owner = owner;
                dlg.PlayersCount = _playersCount;
                dlg.DatabaseAddr = _tableManager.DataBaseAddress;         
                bOk = dlg.ShowDialog() == true;
                if (bOk)
                {
                    // The dialog returns a full path, but the plug-in stores the XAML file
                    // relative to the project path, and GetFullPath rebuilds the full path when it
                    // is needed.
                    m_xamlFile = MakeRelativePath(m_projectPath, dlg.XamlFile);
                    _tableManager.DataBaseAddress = dlg.DatabaseAddr;
                    _playersCount = dlg.PlayersCount;
                    _bShowPreview = dlg.ShowPreview;
                }
            }
        }

        /// <summary>
        /// Opens the run-time dialog only while the title is not running. The team id is 0 unless
        /// the data object is enabled and has a selected player, in which case that player also
        /// becomes the first player number.
        /// </summary>
        protected override void ShowRunTimeConfigDialogInternal(Window owner, bool bOnStart, out bool bOk)
        {
            bOk = true;
            if (m_bStarted == false)
            {
                int teamID=0;
                if (_bUseDataObject == true && _titleDataObject != null)
                {
                    List<PlayerDesc> selectedPlayers = new List<PlayerDesc>();
                    _titleDataObject.GetSelectedPlayers(selectedPlayers);
                    if (selectedPlayers.Count > 0)
                    {
                        _firstPlayerNumber = selectedPlayers[0].PlayerNumber.ToString();
                        teamID = selectedPlayers[0].TeamId;
                    }
                }
                // The dialog gets the table manager and the player number list itself; only
                // ShowOnStart and UseDataObject are copied back here when it is accepted.
                RunTimeConfigDialog dlg = new RunTimeConfigDialog(_tableManager, _firstPlayerNumber, _playersNumbers, _playersCount, teamID);
                dlg.UseDataObject = _bUseDataObject;
                dlg.Owner = owner;
                bOk = dlg.ShowDialog() == true;
                if (bOk)
                {
                    m_bShowOnStart = dlg.ShowOnStart;
                    _bUseDataObject = dlg.UseDataObject;
                }
            }
        }
     
        /// <summary>
        /// Prepares the shared state read by Next. The queue is emptied and the appearance
        /// storyboard starts at frame 0 with the first window's duration, if that window exists.
        /// </summary>
        protected override void StartInternal()
        {
            m_storyboardQueue.Clear();
            if (m_titleWnds[0] != null)
            {
                m_currSbType = PlayersInfoWindow.TitleWindowStoryboardTypes.AppearanceSb;
                m_currSbFrame = 0;
                m_currSbDuration = (m_titleWnds[0].AppearanceSbDuration).TotalMilliseconds;
            }
            m_bStarted = true;
        }

        protected override void StopInternal()
        {
            // For a short idle, Next has already queued the disappearance when it raised the
            // pause, so stopping only releases the pause and reports stopping. A longer idle is
            // ended by queuing the disappearance, which Next picks up at once because queued
            // requests cut idle short.
            if ((m_titleWnds[0].IdleSbDuration).TotalMilliseconds <= (2 * m_frameDuration))
            {
                RaiseOnTitleAnimationPause(this, false, 0);
                RaiseOnTitleAnimationStopping(this);
            }
            else
            {
                m_storyboardQueue.Enqueue(PlayersInfoWindow.TitleWindowStoryboardTypes.DisappearanceSb);
            }
        }

        protected override void AbortInternal()
        {
            // Clears only the running flag, which lets the configuration dialogs open again.
            m_bStarted = false;
        }

        protected override void UpdateThread()
        {
        }

        /// <summary>
        /// Opens the database manager and loads team, player and game data into whatever windows
        /// exist at that moment, including the preview window.
        /// </summary>
        protected override void StartDataUpdating()
        {
            try
            {
                _tableManager.CreateDatabaseMgr();
                LoadDataBase();
            }
            catch
            {
                throw;
            }
        }

        protected override void StopDataUpdating()
        {
            _tableManager.FreeDatabaseMgr();
        }

        protected override void InitializeTitleWndInternal(int titleWndNum)
        {
            // The index must fall inside the slot count known to the base class; the window, its
            // user control and the render target all share this index.
            if (titleWndNum < 0 || titleWndNum >= this.m_titleWndsCount)
                throw new IndexOutOfRangeException(String.Format("PlayerInfoPlugin::InitializeTitleWndInternal titleWndNum out of range ({0})", titleWndNum));
            
            // Builds the title window for one slot, loads the configured XAML into it and stores
            // its user control in the base class's control array, where AnimationThread renders it
            // from.
            m_titleWnds[titleWndNum] = new PlayersInfoWindow(this);
            if (m_titleWnds[titleWndNum] == null)
                throw new OutOfMemoryException("PlayerInfoPlugin::InitializeTitleWndInternal Unable to allocate title window");
            
            //Parsing xaml
            
            string fullPath = GetFullPath(m_xamlFile);
            if (String.IsNullOrEmpty(fullPath))
                throw new NullReferenceException("PlayerInfoPlugin::InitializeTitleWndInternal Xaml file isn't selected");
            m_titleWnds[titleWndNum].LoadXaml(fullPath);
            if (m_titleWnds[titleWndNum] == null)
                throw new NullReferenceException("PlayerInfoPlugin::InitializeTitleWndInternal Unable to load xaml file");
            
            m_titleWnds[titleWndNum].GetUserControl(out m_titleWndCtrls[titleWndNum]);
            if (m_titleWndCtrls[titleWndNum] == null)
                throw new NullReferenceException("PlayerInfoPlugin::InitializeTitleWndInternal Unable to initialize title window in player info plug-in.");
        }

        /// <summary>
        /// Produces at most one frame per call. It takes the next state and buffer from Next,
        /// renders this thread's control into its render target bitmap and copies the pixels into
        /// the buffer with a stride of width * bytes per pixel. It then hands the buffer to the
        /// FIFO under its global shot number.
        /// </summary>
        protected override unsafe void AnimationThread(int threadNum)
        {
            // The copied rectangle, the buffer size and the stride use the full width and height.
            Int32Rect fullRect = new Int32Rect(0, 0, (int)m_width, (int)m_height);
            uint bufferSize = m_width * m_height * m_bpps;
            byte[] buffer;

            int currSbFrame = 0;
            int globalShot = 0;
            PlayersInfoWindow.TitleWindowStoryboardTypes currSb = PlayersInfoWindow.TitleWindowStoryboardTypes.AppearanceSb;

                Next(out currSb, out currSbFrame, out globalShot, out buffer);
                if (buffer != null)
                {
                    m_renderTargerBMPs[threadNum].Clear();
                    m_titleWnds[threadNum].SetAnimationFrame(currSb, currSbFrame);
                    m_titleWndCtrls[threadNum].UpdateLayout();
                    m_renderTargerBMPs[threadNum].Render(m_titleWndCtrls[threadNum]);
                    fixed (byte* newBuf = buffer)
                    {
                        m_renderTargerBMPs[threadNum].CopyPixels(fullRect, new IntPtr(newBuf), (int)bufferSize, (int)(m_width * m_bpps));
                    }
                    m_regionFifo.AddReadyBuffer(buffer, globalShot);
                    
                }
                // Instead of looping, the method queues another call of itself on the current
                // dispatcher at background priority. The chain ends once Next reports Stopped or
                // the stop event is set.
                if (currSb != PlayersInfoWindow.TitleWindowStoryboardTypes.Stopped)
                {
                    if (!m_animationStopEvent.WaitOne(0))
                    {
                        Dispatcher disp = Dispatcher.CurrentDispatcher;
                        disp.BeginInvoke(DispatcherPriority.Background, new SendOrPostCallback((o) => { AnimationThread(threadNum); }), null);
                    }
                }
    }

        #endregion overrides from TitlePluginBase

        #region ITitlePlugin3 impl

        /// <summary>
        /// Checks a XAML file with a temporary window that is used only for this check; elements
        /// that cannot be found are added to the caller's list, and the window sets the resulting
        /// state.
        /// </summary>
        public void CheckXAML(string fileName, List<AbsentElementDesc> elements, out PluginState state)
        {
            state = PluginState.Ready;
            if (elements == null)
                throw new ArgumentNullException();
            PlayersInfoWindow wnd = new PlayersInfoWindow(this);         
            wnd.CheckXaml(fileName, elements, out state);
        }

        /// <summary>
        /// Checks the configured XAML file, resolved to a full path the same way
        /// InitializeTitleWndInternal resolves it.
        /// </summary>
        public void CheckXAML(List<AbsentElementDesc> elements, out PluginState state)
        {
            string fullPath = GetFullPath(m_xamlFile);
            CheckXAML(fullPath, elements, out state);
        }

        #endregion ITitlePlugin3 impl

        #region ITitlePlugin4

        public void GetXamlFile(out string fileName)
        {
            fileName = GetFullPath(m_xamlFile);
        }

        /// <summary>
        /// The data object is read only when team info loads or the run-time dialog opens, so the
        /// selection in effect at those moments is what counts.
        /// </summary>
        public void SetDataObject(ITitleDataObject obj)
        {
            _titleDataObject = obj;
        }

        #endregion ITitlePlugin4

        #region ITitlePluginWithPreview impl

        /// <summary>
        /// Undoes ShowPreview: it stops data updating and the preview animation, clears the child
        /// of every Viewbox in the parent's canvas and removes the preview control from the
        /// canvas's children.
        /// </summary>
        public void HidePreview()
        {
            if (_previewWnd == null)
                return;
            StopDataUpdating();
            _previewWnd.StopPreviewAnimation();
            UserControl wndCtrl;
            _previewWnd.GetUserControl(out wndCtrl);
            if (_previewParentWnd != null)
            {
                Canvas canv = _previewParentWnd.Content as Canvas;
                if (canv != null)
                {
                    foreach (UIElement el in canv.Children)
                    {
                        Viewbox viewBox = el as Viewbox;
                        if (viewBox != null)
                        {
                            viewBox.Child = null;
                        }
                    }
                    canv.Children.Remove(wndCtrl);
                }
            }
        }

        /// <summary>
        /// Builds a preview window from the configured XAML and starts data updating. Because
        /// _previewWnd is already set at that point, the loaded team, player and game data also
        /// reach the preview. The preview is placed in the first Viewbox found in the parent's
        /// Canvas content, and the parent is remembered only when such a Viewbox exists.
        /// </summary>
        public void ShowPreview(UserControl parent)
        {
            _previewWnd = new PlayersInfoWindow(this);
            if (_previewWnd == null)
                throw new OutOfMemoryException("PlayerInfoPlugin::ShowPreview Unalbe to allocate preview window.");

            string fullPath = GetFullPath(m_xamlFile);
            if (String.IsNullOrEmpty(fullPath))
                throw new NullReferenceException("PlayerInfoPlugin::ShowPreview Preview Xaml file isn't selected");
            _previewWnd.LoadXaml(fullPath);
            UserControl wndCtrl;
            
            _previewWnd.GetUserControl(out wndCtrl);
            if (wndCtrl == null)
                throw new NullReferenceException("PlayerInfoPlugin::ShowPreview Unable to initialize preview title window in team members info plug-in.");
            
            StartDataUpdating();
            Canvas canv = parent.Content as Canvas;
            if (canv != null)
            {
                foreach (UIElement el in canv.Children)
                {
                    Viewbox viewBox = el as Viewbox;
                    if (viewBox != null)
                    {
                        _previewParentWnd = parent;
                        viewBox.Child = wndCtrl;
                        _previewWnd.StartPreviewAnimation();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Reports the stored preview flag, which LoadInternal defaults to true and the design-time
        /// dialog can change.
        /// </summary>
        public bool IsShowPreview()
        {
            return _bShowPreview;
        }

        #endregion
    }
}
