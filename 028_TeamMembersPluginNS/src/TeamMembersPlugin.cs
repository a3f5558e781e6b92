/*
 * Renders a team line-up title. Team, player and game data come from TablesManager and fill one
 * TeamMembersWindow per animation thread, plus an optional preview window. Each animation thread
 * calls Next, which locks on m_regionFifo, to get a storyboard type, a frame number, a global shot
 * number and a free buffer. The thread then renders its window into that buffer, hands the buffer
 * to the FIFO and reschedules itself on its dispatcher. Next runs the sequence Appearance, Idle,
 * Disappearance, Stopped, and StopInternal asks for the Disappearance step through
 * m_storyboardQueue. Settings are stored as XML attributes by LoadInternal and SaveInternal, and
 * are edited in two dialogs that only open while the title is not started.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;
using TitlePluginsInterfaces;
using System.Xml;
using TablesManagerNS;
using System.Threading;

using System.Runtime.InteropServices;
using System.Windows.Threading;

namespace TeamMembersPluginNS
{
    /// <summary>
    /// Title plugin with multithreaded rendering, run-time configuration, a data object for player
    /// selection and a live preview; Clone copies only its configuration, not its windows or
    /// playback state.
    /// </summary>
    [IsTitlePluginAttribute]
    public class TeamMembersPlugin : TitlePluginBase, ICloneable, ITitlePlugin2, ITitlePlugin3, ITitlePlugin4, ITitlePluginWithPreview
    {
        #region constants
        // xml elements
        static string s_xmlFieldTeamName = "TeamName";
        /// <summary>
        /// Names of the attributes on the plugin XML element; LoadInternal and SaveInternal use the
        /// same names, so renaming one breaks reading of saved projects.
        /// </summary>
        static string s_xmlFieldShow = "ShowOnStart";
        static string s_xmlFieldUseDataObject = "UseDataObject";
        static string s_xmlFieldUseDefaultTeam = "UseDefaultTeam";
        static string s_xmlFieldShowPreview = "ShowPreview";
        static string s_xmlFieldMaxSelectedPlayers = "MaxSelectedPlayers";
        static string s_xmlFieldUseStoryboardWithPostfix = "UseStoryboardWithPostfix";
        static string s_xmlFieldStoryboardPostfix = "StoryboardPostfix";
        static string s_xmlFieldDatabaseAddr = "DataBaseAddr";

        /// <summary>
        /// Used when the MaxSelectedPlayers attribute is missing or not an integer, and sent to the
        /// data object as the selection limit.
        /// </summary>
        const int MaxSelectedPlayersDefault = 22;
        #endregion

        #region interface members
        // interface IMultiThreadedTitlePlugin2 members
        public override string Description
        {
            get
            {
                return "This plug-in shows a team members title";
            }
        }
        // interface IMultiThreadedTitlePlugin2 members
        public override bool FullScreenTitle
        {
            get { return false; }
        }
        // interface IMultiThreadedTitlePlugin2 members
        public override bool SupportedMultithreading
        {
            get { return true; }
        }
        // interface IMultiThreadedTitlePlugin2 members
        public override bool SupportedRunTimeConfig
        {
            get { return true; }
        }

        // interface IMultiThreadedTitlePlugin2 members
        public override string Name
        {
            get { return "Team members title plugin"; }
        }

        /// <summary>
        /// Required by the interface; the plugin keeps its own 20 ms frame clock and ignores the
        /// timer object.
        /// </summary>
        public override void SetTimerObject([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(UnmanagedType.IUnknown)] object timerObj)
        {
        }
        #endregion interface members

        #region private and protected members
        /// <summary>
        /// Index of the current frame inside the current storyboard; Next resets it to 0 whenever
        /// the storyboard changes.
        /// </summary>
        int m_currSbFrame;
        /// <summary>
        /// Length of the current storyboard in milliseconds; Next rounds it up to an even number of
        /// frames at frame 0.
        /// </summary>
        double m_currSbDuration;
        /// <summary>
        /// Pending storyboard switches. StopInternal adds DisappearanceSb to it, and so does Next
        /// when it pauses on a short idle; Next takes items off it when a storyboard ends, or at
        /// once while idling.
        /// </summary>
        Queue<TeamMembersWindow.TitleWindowStoryboardTypes> m_storyboardQueue = new Queue<TeamMembersWindow.TitleWindowStoryboardTypes>();
        /// <summary>
        /// Storyboard currently being played; StartInternal resets it to AppearanceSb and Next sets
        /// it to Stopped once the disappearance has finished.
        /// </summary>
        TeamMembersWindow.TitleWindowStoryboardTypes m_currSbType = TeamMembersWindow.TitleWindowStoryboardTypes.AppearanceSb;
        /// <summary>
        /// Milliseconds per rendered frame; every frame count in Next is a duration divided by this
        /// value.
        /// </summary>
        double m_frameDuration = 20;
        /// <summary>
        /// True from StartInternal until the disappearance ends or the title is aborted; while it
        /// is set, both configuration dialogs return without opening.
        /// </summary>
        bool m_bStarted;
        bool m_bShowOnStart;

        /// <summary>
        /// One window per animation thread, indexed by thread number; InitializeInternal replaces
        /// this array with one sized to the processor count.
        /// </summary>
        TeamMembersWindow[] m_titleWnds = new TeamMembersWindow[2];
        TablesManager m_tableManager = new TablesManager();

        int m_animationThreadHangTimeout = 5000; // ms

        bool _bUseDataObject = true;
        bool _bUseDefaultTeam = true;
        string _teamName = string.Empty;
        ITitleDataObject _titleDataObject;
        List<string> _playersNumbers = new List<string>();
        string _teamId;
        string _beginVideoFileName;
        string _idleVideoFileName;
        string _endVideoFileName;
        /// <summary>
        /// Makes sure the pause for a very short idle storyboard is raised once per run; it is
        /// cleared each time an appearance starts.
        /// </summary>
        bool _bPausedOnce;
        MovieListLibraryLib.SLTMMovieReader _movieReader = new MovieListLibraryLib.SLTMMovieReader();

        bool _bShowPreview = true;

        int _maxSelectedPlayers = MaxSelectedPlayersDefault;

        // preview
        TeamMembersWindow _previewWnd;
        UserControl _previewParentWnd;

        bool _bUseStoryboardWithPostfix;
        string _storyboardPostfix = string.Empty;
        /// <summary>
        /// Read-only view of the postfix settings, which are set through the run-time dialog or the
        /// XML element.
        /// </summary>
        public bool UseStoryboardWithPostfix
        {
            get { return _bUseStoryboardWithPostfix; }
        }
        public string StoryboardPostfix
        {
            get { return _storyboardPostfix; }
        }

        /// <summary>
        /// Finds the team and the numbers of its selected players, then pushes the team name, short
        /// name, region, logo and parameters to every existing window. _teamId and _playersNumbers
        /// set here are what LoadPlayersInfo filters on, so this must run first.
        /// </summary>
        void LoadTeamInfo()
        {
            _playersNumbers.Clear();
            string teamLogoFileName = null, teamShortName = null, teamRegion = null;
            List<PlayerDesc> arrPlayers = new List<PlayerDesc>();

            // Team tables are reloaded on every call, so later lookups see current database data.
            m_tableManager.LoadTeamInfo2();

            // When the data object is off or not set, arrPlayers stays empty and no player numbers
            // are collected.
            if (_bUseDataObject && _titleDataObject != null)
            {
                _titleDataObject.GetSelectedPlayers(arrPlayers, typeof(TeamMembersPlugin));
            }

            bool bFoundTeam = false;
            Dictionary<string, string> teamParam = new Dictionary<string, string>();
            // Default-team mode takes the team from the first selected player; otherwise the team
            // comes from the configured name.
            if (_bUseDefaultTeam)
            {
                _teamId = null;

                // Only players of the first player's team are kept; for example, selected players
                // with team ids 3, 3, 5 yield team 3 and the first two player numbers. With no
                // players, _teamId stays null and is passed to the lookup as it is.
                for (int i = 0; i < arrPlayers.Count; i++)
                {
                    if (String.IsNullOrEmpty(_teamId))
                        _teamId = arrPlayers[i].TeamId.ToString();

                    if (String.Compare(_teamId, arrPlayers[i].TeamId.ToString(), true) == 0)
                    {
                        _playersNumbers.Add(arrPlayers[i].PlayerNumber.ToString());
                    }
                }

                // In this mode _teamName is overwritten by the name found for the id, so the saved
                // name follows the selection.
                bFoundTeam = m_tableManager.GetTeamInfoById(_teamId, ref _teamName, ref teamShortName, ref teamLogoFileName, ref teamRegion, teamParam);
            }
            else
            {
                // The name lookup gives the id that the selected players are matched against; if
                // the team is not found, no players are collected.
                bFoundTeam = m_tableManager.GetTeamInfoByName(_teamName, out teamShortName, out _teamId, out teamLogoFileName, out teamRegion, teamParam);

                if (bFoundTeam)
                {
                    for (int i = 0; i < arrPlayers.Count; i++)
                    {
                        if (String.Compare(_teamId, arrPlayers[i].TeamId.ToString(), true) == 0)
                        {
                            _playersNumbers.Add(arrPlayers[i].PlayerNumber.ToString());
                        }
                    }
                }
            }

            // On a failed lookup the windows keep whatever team data they already show.
            if (bFoundTeam)
            {
                foreach (TeamMembersWindow titleWnd in m_titleWnds)
                {
                    if (titleWnd != null)
                    {
                        titleWnd.TeamName = _teamName;
                        titleWnd.TeamShortName = teamShortName;
                        titleWnd.TeamRegion = teamRegion;
                        titleWnd.setTeamLogo(GetFullPath(teamLogoFileName));
                        titleWnd.SetTeamParam(teamParam);
                    }
                }
                if (_previewWnd != null)
                {
                    _previewWnd.TeamName = _teamName;
                    _previewWnd.TeamShortName = teamShortName;
                    _previewWnd.TeamRegion = teamRegion;
                    _previewWnd.setTeamLogo(GetFullPath(teamLogoFileName));
                    _previewWnd.SetTeamParam(teamParam);
                }
            }
        }

        /// <summary>
        /// Linear scan comparing player numbers as text, ignoring case.
        /// </summary>
        bool ContainsPlayer(TablesManager.PlayerDesc playerDesc, List<string> playersNumbers)
        {
            foreach (string number in playersNumbers)
            {
                if (string.Compare(playerDesc.Number, number, true) == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Assigns the selected players of the current team to the windows, position by position (1
        /// to 4). Inside each position, view order counts up from 1 over the matching players only:
        /// if position 2 lists numbers 5, 7, 9 and only 7 and 9 are selected, 7 gets order 1 and 9
        /// gets order 2. Without a team id nothing is done.
        /// </summary>
        void LoadPlayersInfo()
        {
            if (!String.IsNullOrEmpty(_teamId))
            {
                m_tableManager.LoadPlayersInfoByTeamId(_teamId);

                List<TablesManager.PlayerDesc> players = new List<TablesManagerNS.TablesManager.PlayerDesc>();

                // players of the 1st position
                {
                    // The same list is refilled for each position.
                    m_tableManager.GetPlayersByPos(1, players);
                    foreach (TeamMembersWindow titleWnd in m_titleWnds)
                    {
                        if (titleWnd != null)
                        {
                            int viewOrder = 1;
                            for (int i = 0; i < players.Count; i++)
                            {
                                if (ContainsPlayer(players[i], _playersNumbers))
                                {
                                    titleWnd.SetPlayerParam(players[i], viewOrder++);
                                }
                            }
                        }
                    }
                    if (_previewWnd != null)
                    {
                        int viewOrder = 1;
                        for (int i = 0; i < players.Count; i++)
                        {
                            if (ContainsPlayer(players[i], _playersNumbers))
                            {
                                _previewWnd.SetPlayerParam(players[i], viewOrder++);
                            }
                        }
                    }
                }

                // players of the 2nd position
                {
                    m_tableManager.GetPlayersByPos(2, players);
                    foreach (TeamMembersWindow titleWnd in m_titleWnds)
                    {
                        if (titleWnd != null)
                        {
                            int viewOrder = 1;
                            for (int i = 0; i < players.Count; i++)
                            {
                                if (ContainsPlayer(players[i], _playersNumbers))
                                {
                                    titleWnd.SetPlayerParam(players[i], viewOrder++);
                                }
                            }
                        }
                    }
                    if (_previewWnd != null)
                    {
                        int viewOrder = 1;
                        for (int i = 0; i < players.Count; i++)
                        {
                            if (ContainsPlayer(players[i], _playersNumbers))
                            {
                                _previewWnd.SetPlayerParam(players[i], viewOrder++);
                            }
                        }
                    }
                }

                // players of the 3rd position
                {
                    m_tableManager.GetPlayersByPos(3, players);
                    foreach (TeamMembersWindow titleWnd in m_titleWnds)
                    {
                        if (titleWnd != null)
                        {
                            int viewOrder = 1;
                            for (int i = 0; i < players.Count; i++)
                            {
                                if (ContainsPlayer(players[i], _playersNumbers))
                                {
                                    titleWnd.SetPlayerParam(players[i], viewOrder++);
                                }
                            }
                        }
                    }
                    if (_previewWnd != null)
                    {
                        int viewOrder = 1;
                        for (int i = 0; i < players.Count; i++)
                        {
                            if (ContainsPlayer(players[i], _playersNumbers))
                            {
                                _previewWnd.SetPlayerParam(players[i], viewOrder++);
                            }
                        }
                    }
                }

                // players of the 4th position
                {
                    m_tableManager.GetPlayersByPos(4, players);
                    foreach (TeamMembersWindow titleWnd in m_titleWnds)
                    {
                        if (titleWnd != null)
                        {
                            int viewOrder = 1;
                            for (int i = 0; i < players.Count; i++)
                            {
                                if (ContainsPlayer(players[i], _playersNumbers))
                                {
                                    titleWnd.SetPlayerParam(players[i], viewOrder++);
                                }
                            }
                        }
                    }
                    if (_previewWnd != null)
                    {
                        int viewOrder = 1;
                        for (int i = 0; i < players.Count; i++)
                        {
                            if (ContainsPlayer(players[i], _playersNumbers))
                            {
                                _previewWnd.SetPlayerParam(players[i], viewOrder++);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies game information to any text block or image whose name matches a key in
        /// GameInfoDict; names without a matching key are left as they are.
        /// </summary>
        void LoadGameInfo()
        {
            if (m_tableManager != null)
            {
                m_tableManager.LoadGameInfo();
                foreach (TeamMembersWindow titleWnd in m_titleWnds)
                {
                    if (titleWnd != null)
                    {
                        foreach (string name in titleWnd.TextBlocks.Keys)
                        {
                            if (m_tableManager.GameInfoDict.ContainsKey(name))
                            {
                                titleWnd.SetTextBlockText(name, m_tableManager.GameInfoDict[name]);
                            }
                        }
                        foreach (string name in titleWnd.Images.Keys)
                        {
                            if (m_tableManager.GameInfoDict.ContainsKey(name))
                            {
                                // A failure on one image is ignored, so the remaining images are
                                // still set.
                                try
                                {
                                    titleWnd.SetImage(name, GetFullPath(m_tableManager.GameInfoDict[name]));
                                }
                                catch { }
                            }
                        }
                    }
                }
                if (_previewWnd != null)
                {
                    foreach (string name in _previewWnd.TextBlocks.Keys)
                    {
                        if (m_tableManager.GameInfoDict.ContainsKey(name))
                        {
                            _previewWnd.SetTextBlockText(name, m_tableManager.GameInfoDict[name]);
                        }
                    }
                    foreach (string name in _previewWnd.Images.Keys)
                    {
                        if (m_tableManager.GameInfoDict.ContainsKey(name))
                        {
                            try
                            {
                                _previewWnd.SetImage(name, GetFullPath(m_tableManager.GameInfoDict[name]));
                            }
                            catch { }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Order matters: LoadTeamInfo sets the team id and player numbers that LoadPlayersInfo
        /// needs.
        /// </summary>
        void LoadDataBase()
        {
            LoadTeamInfo();
            LoadPlayersInfo();
            LoadGameInfo();
   
        }

        void RaiseOnTitleAnimationPause(object obj, bool bPause, int atFrameNumber)
        {
            if (OnTitleAnimationPaused != null)
            {
                OnTitleAnimationPaused(obj, bPause, atFrameNumber);
            }
        }

        void RaiseOnTitleAnimationStopAtFrame(object obj, int atFrameNumber)
        {
            if (OnTitleAnimationStoppedAtFrame != null)
            {
                OnTitleAnimationStoppedAtFrame(obj, atFrameNumber);
            }
        }

        /// <summary>
        /// Public wrapper that resolves a project-relative path the same way the base class does.
        /// </summary>
        public string GetFullPath(string filePath)
        {
            return base.GetFullPath(filePath);
        }
        #endregion private members

        #region synhronization members
        /// <summary>
        /// Advances the shared playback state by one frame and returns the values for that frame
        /// together with a free FIFO buffer. All animation threads call it, so the lock on
        /// m_regionFifo gives each frame to exactly one thread. buffer stays null when the stop
        /// event is set, when playback is Stopped, or when the stop event ends the wait for a free
        /// buffer.
        /// </summary>
        public void Next(out TeamMembersWindow.TitleWindowStoryboardTypes sbType, out int frameNum, out int globalShot, out byte[] buffer)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(m_regionFifo, ref lockTaken);
                buffer = null;
                if (!m_animationStopEvent.WaitOne(0))
                {
                    if (m_currSbFrame == 0)
                    {
                        // 40 ms, which is two frames.
                        double sbDurationLimit = 2 * m_frameDuration; // frame duration = 20 ms
                        // make storyboard duration (in frames) is even
                        if (m_currSbDuration < sbDurationLimit)
                        {
                            m_currSbDuration = sbDurationLimit;
                        }
                        else
                        {
                            // Example: 100 ms gives r = 100 % 40 = 20, so the duration becomes 100
                            // + 40 - 20 = 120 ms, which is 6 frames. Durations under 40 ms become
                            // 40 ms.
                            int r = ((int)m_currSbDuration) % ((int)sbDurationLimit);
                            if (r != 0)
                                m_currSbDuration = m_currSbDuration + sbDurationLimit - r;
                        }

                        if (m_currSbType == TeamMembersWindow.TitleWindowStoryboardTypes.AppearanceSb)
                        {
                            try
                            {
                                if (!String.IsNullOrEmpty(_beginVideoFileName))
                                {
                                    // A failure to open the intro video is ignored;
                                    // AnimationThread only draws video when the reader reports it
                                    // is initialized.
                                    _movieReader.Initialize(_beginVideoFileName, 720, 576, 25, 1, 25);
                                    _movieReader.StartDecoding();
                                }
                            }
                            catch { }
                            _bPausedOnce = false;
                            RaiseOnTitleAnimationRunning(this);
                        }
                        else if (m_currSbType == TeamMembersWindow.TitleWindowStoryboardTypes.DisappearanceSb)
                        {
                            // A short idle has already been paused and sent Stopping from
                            // StopInternal, so Stopping is raised here only when the idle lasted
                            // longer than two frames.
                            TimeSpan idleDuration = m_titleWnds[0].IdleSbDuration;
                            if (idleDuration.TotalMilliseconds > sbDurationLimit)
                            {
                                RaiseOnTitleAnimationStopping(this);
                            }
                        }
                        else if (m_currSbType == TeamMembersWindow.TitleWindowStoryboardTypes.IdleSb)
                        {
                            RaiseOnTitleAnimationRun(this);
                            // An idle of two frames or less is treated as a hold: the title is
                            // paused once at the current shot and playback jumps to the end of the
                            // idle, with DisappearanceSb queued so the next switch leaves the
                            // idle.
                            if (m_currSbDuration <= sbDurationLimit && !_bPausedOnce)
                            {
                                _bPausedOnce = true;
                                RaiseOnTitleAnimationPause(this, true, m_globalShot);
                                m_currSbFrame = (int)m_currSbDuration / (int)m_frameDuration;
                                m_storyboardQueue.Enqueue(TeamMembersWindow.TitleWindowStoryboardTypes.DisappearanceSb);
                            }
                        }
                    }		

                    if (m_currSbType != TeamMembersWindow.TitleWindowStoryboardTypes.Stopped)
                    {
                        // A storyboard ends when its elapsed time reaches its duration, or at once
                        // when an idle has a queued request, which is how StopInternal cuts an
                        // idle short.
                        if ((double)(m_currSbFrame * m_frameDuration) >= m_currSbDuration ||
                            (m_currSbType == TeamMembersWindow.TitleWindowStoryboardTypes.IdleSb && m_storyboardQueue.Count > 0))
                        {
                            if (m_currSbType == TeamMembersWindow.TitleWindowStoryboardTypes.AppearanceSb)
                            {
                                // Set once the appearance has finished playing.
                                m_regionFifo.ReadyToGoEvent.Set();
                            }

                            // With nothing queued, appearance and idle both continue into another
                            // idle. Disappearance always leads to Stopped. Otherwise the queued
                            // storyboard is taken.
                            if (m_storyboardQueue.Count == 0 && m_currSbType != TeamMembersWindow.TitleWindowStoryboardTypes.DisappearanceSb)
                                m_currSbType = TeamMembersWindow.TitleWindowStoryboardTypes.IdleSb;
                            else
                                if (m_currSbType == TeamMembersWindow.TitleWindowStoryboardTypes.DisappearanceSb)
                                {
                                    m_currSbType = TeamMembersWindow.TitleWindowStoryboardTypes.Stopped;
                                    // The reported frame is always even: shot 10 gives 8 and shot
                                    // 11 gives 8.
                                    RaiseOnTitleAnimationStopAtFrame(this, ((m_globalShot % 2 == 0) ? m_globalShot - 2 : m_globalShot - 3));
                                    m_bStarted = false;
                                }
                                else
                                    if (m_storyboardQueue.Count > 0)
                                        m_currSbType = m_storyboardQueue.Dequeue();

                            // The duration is read from window 0, so every window must define the
                            // same storyboard lengths.
                            switch (m_currSbType)
                            {
                                case TeamMembersWindow.TitleWindowStoryboardTypes.AppearanceSb: m_currSbDuration = m_titleWnds[0].AppearanceSbDuration.TotalMilliseconds; break;
                                case TeamMembersWindow.TitleWindowStoryboardTypes.DisappearanceSb: m_currSbDuration = m_titleWnds[0].DisappearanceSbDuration.TotalMilliseconds; break;
                                case TeamMembersWindow.TitleWindowStoryboardTypes.IdleSb: m_currSbDuration = m_titleWnds[0].IdleSbDuration.TotalMilliseconds; break;
                                case TeamMembersWindow.TitleWindowStoryboardTypes.Stopped: m_currSbDuration = m_titleWnds[0].AppearanceSbDuration.TotalMilliseconds; break;
                            }
                            m_currSbFrame = 0;
                        }
                        else
                        {
                            m_currSbFrame++;
                        }

                        // Counts every frame handed out, including the one on which playback
                        // switches to Stopped.
                        m_globalShot++;

                        if (m_currSbType != TeamMembersWindow.TitleWindowStoryboardTypes.Stopped)
                        {
                            do
                            {
                                m_regionFifo.GetFreeBuffer(out buffer);
                                if (buffer == null)
                                {
                                    // wait for free buffer or stop event
                                    WaitHandle[] handles = new WaitHandle[2];
                                    handles[0] = m_regionFifo.HasFreeEvent;
                                    handles[1] = m_animationStopEvent;
                                    // WaitAny returns the index of the signalled handle; 0 means a
                                    // buffer was freed so the loop tries again, and any other
                                    // value means stop, leaving buffer null.
                                    int i = WaitHandle.WaitAny(handles);
                                    if (i != 0)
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
            }
            finally
            {
                if (lockTaken) Monitor.Exit(m_regionFifo);		// releases exclusive use of the queue object's synchronization object, 
                // allowing other threads to continue execution
            }
        }

        /// <summary>
        /// Checks a XAML file with a temporary window; state is Invalid until the window sets it,
        /// and a null elements list throws.
        /// </summary>
        public void CheckXAML(string fileName,
        List<AbsentElementDesc> elements, out PluginState state)
        {
            state = PluginState.Invalid;
            if (elements == null)
                throw new ArgumentNullException();

            TeamMembersWindow plugin = new TeamMembersWindow(this);
            plugin.CheckXaml(fileName, elements, out state); ;
        }

        /// <summary>
        /// Collects the storyboard postfixes defined in the given XAML through a temporary window;
        /// a null list is ignored.
        /// </summary>
        public void GetStoryboardsPostfixes(string fileName, List<string> animationsPostfixes)
        {
            if (animationsPostfixes == null)
                return;

            TeamMembersWindow plugin = new TeamMembersWindow(this);
            plugin.GetStoryboardsPostfixes(fileName, animationsPostfixes);
        }

        #endregion synhronization members

        #region implementation TitlePluginBase members
        /// <summary>
        /// Stops and releases the intro video decoder in addition to clearing the started flag.
        /// </summary>
        protected override void AbortInternal()
        {
            m_bStarted = false;
            _movieReader.StopDecoding();
            _movieReader.Deinitialize();
        }
        protected override void DeinitializeInternal()
        {
            m_titleWnds = null;
        }
        /// <summary>
        /// Creates the window for one animation thread, loads the selected XAML into it and stores
        /// its user control in m_titleWndCtrls, which AnimationThread renders. An index outside 0
        /// to m_titleWndsCount - 1 throws.
        /// </summary>
        protected override void InitializeTitleWndInternal(int titleWndNum)
        {
            if (titleWndNum < 0 || titleWndNum >= m_titleWndsCount)
                throw new IndexOutOfRangeException(
                    String.Format("TeamMembersPlugin::InitializeTitleWndInternal titleWndNum out of range ({0})", titleWndNum));

            m_titleWnds[titleWndNum] = new TeamMembersWindow(this);
            if (m_titleWnds[titleWndNum] == null)
                throw new OutOfMemoryException("TeamMembersPlugin::InitializeTitleWndInternal Unable to allocate title window");

            string strAbsPath = GetFullPath(m_xamlFile);
            if (String.IsNullOrEmpty(strAbsPath))
                throw new NullReferenceException("TeamMembersPlugin::InitializeTitleWndInternal Xaml file isn't selected");

            m_titleWnds[titleWndNum].LoadXaml(strAbsPath);

            if (m_titleWnds[titleWndNum] == null)
                throw new NullReferenceException("TeamMembersPlugin::InitializeTitleWndInternal Xaml file isn't selected");

            // Video file names are taken only while they are still empty, so the first window that
            // defines them sets the value for the whole run.
            if (String.IsNullOrEmpty(_beginVideoFileName))
            {
                _beginVideoFileName = m_titleWnds[titleWndNum].BeginVideoFileName;
            }
            if (String.IsNullOrEmpty(_idleVideoFileName))
            {
                _idleVideoFileName = m_titleWnds[titleWndNum].IdleVideoFileName;
            }
            if (String.IsNullOrEmpty(_endVideoFileName))
            {
                _endVideoFileName = m_titleWnds[titleWndNum].EndVideoFileName;
            }

            m_titleWnds[titleWndNum].GetUserControl(out m_titleWndCtrls[titleWndNum]);

            if (m_titleWndCtrls[titleWndNum] == null)
                throw new NullReferenceException(
                    "TeamMembersPlugin::InitializeTitleWndInternal Unable to initialize title window in team members info plug-in.");
        }

        /// <summary>
        /// Clearing the video names lets the next initialization read them from the XAML again.
        /// </summary>
        protected override void DeinitializeTitleWndInternal(int titleWndNum)
        {
            m_titleWnds[titleWndNum] = null;

            _beginVideoFileName = null;
            _idleVideoFileName = null;
            _endVideoFileName = null;

        }

        protected override void InitializeInternal(int processorsNum, int fifoSize)
        {
            m_titleWnds = new TeamMembersWindow[processorsNum];
        }

        /// <summary>
        /// Opens the database manager and fills every existing window; ShowPreview also calls this,
        /// after it creates the preview window.
        /// </summary>
        protected override void StartDataUpdating()
        {
            try
            {
                m_tableManager.CreateDatabaseMgr();
                LoadDataBase();
            }
            catch {
                throw;
            }
        }

        protected override void StopDataUpdating()
        {
            m_tableManager.FreeDatabaseMgr();
        }

        /// <summary>
        /// XmlElement.GetAttribute returns an empty string for a missing attribute, and
        /// bool.TryParse then yields false, so ShowOnStart, UseDataObject and UseDefaultTeam
        /// default to false. ShowPreview and UseStoryboardWithPostfix are set back to true instead,
        /// and the player limit falls back to 22.
        /// </summary>
        protected override void LoadInternal(XmlElement pluginElement)
        {
            if (pluginElement == null)
                return;
            m_tableManager.DataBaseAddress = pluginElement.GetAttribute(s_xmlFieldDatabaseAddr);
            _teamName = pluginElement.GetAttribute(s_xmlFieldTeamName);
            bool.TryParse(pluginElement.GetAttribute(s_xmlFieldShow).ToString(), out m_bShowOnStart);
            bool.TryParse(pluginElement.GetAttribute(s_xmlFieldUseDataObject).ToString(), out _bUseDataObject);
            bool.TryParse(pluginElement.GetAttribute(s_xmlFieldUseDefaultTeam).ToString(), out _bUseDefaultTeam);
            // Status: although value not found attribute should have value "true"
            if (!bool.TryParse(pluginElement.GetAttribute(s_xmlFieldShowPreview).ToString(), out _bShowPreview))
            {
                _bShowPreview = true;
            }

            if (!int.TryParse(pluginElement.GetAttribute(s_xmlFieldMaxSelectedPlayers).ToString(), out _maxSelectedPlayers))
            {
                _maxSelectedPlayers = MaxSelectedPlayersDefault;
            }

            if (!bool.TryParse(pluginElement.GetAttribute(s_xmlFieldUseStoryboardWithPostfix).ToString(), out _bUseStoryboardWithPostfix))
            {
                _bUseStoryboardWithPostfix = true;
            }
            _storyboardPostfix = pluginElement.GetAttribute(s_xmlFieldStoryboardPostfix);
        }
        /// <summary>
        /// Writes the same attributes LoadInternal reads; bool.ToString gives "True" or "False",
        /// which bool.TryParse accepts, so values survive a save and load.
        /// </summary>
        protected override void SaveInternal(XmlElement pluginElement)
        {
            if (pluginElement == null)
                return;
            pluginElement.SetAttribute(s_xmlFieldDatabaseAddr, m_tableManager.DataBaseAddress);
            pluginElement.SetAttribute(s_xmlFieldTeamName, _teamName);
            pluginElement.SetAttribute(s_xmlFieldShow, m_bShowOnStart.ToString());
            pluginElement.SetAttribute(s_xmlFieldUseDataObject, _bUseDataObject.ToString());
            pluginElement.SetAttribute(s_xmlFieldUseDefaultTeam, _bUseDefaultTeam.ToString());
            pluginElement.SetAttribute(s_xmlFieldShowPreview, _bShowPreview.ToString());
            pluginElement.SetAttribute(s_xmlFieldMaxSelectedPlayers, _maxSelectedPlayers.ToString());
            pluginElement.SetAttribute(s_xmlFieldUseStoryboardWithPostfix, _bUseStoryboardWithPostfix.ToString());
            pluginElement.SetAttribute(s_xmlFieldStoryboardPostfix, _storyboardPostfix);
        }

        /// <summary>
        /// Design-time settings. Nothing is shown while the title runs, and bOk stays true in that
        /// case. The chosen XAML path is stored relative to the project path.
        /// </summary>
        protected override void ShowConfigDialogInternal(Window owner, out bool bOk)
        {
            bOk = true;
            if (!m_bStarted)
            {
                TeamMembersPluginConfigDialog dlg = new TeamMembersPluginConfigDialog();
                
                dlg.XamlFile = GetFullPath(m_xamlFile);
                dlg.UseDefaultXaml = m_bUseDefaultFile;
                dlg.DatabaseAddr = m_tableManager.DataBaseAddress;
                dlg.ShowPreview = _bShowPreview;
                dlg.Plugin = this;
                dlg.Owner = owner;
                dlg.PlayersCount = _maxSelectedPlayers;

                bOk = dlg.ShowDialog() == true;
                if (bOk)
                {
                    m_xamlFile = MakeRelativePath(m_projectPath, dlg.XamlFile);
                    m_bUseDefaultFile = dlg.UseDefaultXaml;
                    m_tableManager.DataBaseAddress = dlg.DatabaseAddr;
                    _bShowPreview = dlg.ShowPreview;
                    _maxSelectedPlayers = dlg.PlayersCount;
                }
            }
            return;
        }

        /// <summary>
        /// At start the dialog appears only when ShowOnStart is set; when called at another time it
        /// always appears, unless the title is running. The postfix list offered in the dialog is
        /// read from the current XAML.
        /// </summary>
        protected override void ShowRunTimeConfigDialogInternal(Window owner, bool bOnStart, out bool bOk)
        {
            bOk = true;
            if (!m_bStarted)
            {
                if (bOnStart && m_bShowOnStart || !bOnStart)
                {
                    List<string> postfixes = new List<string>();
                    GetStoryboardsPostfixes(GetFullPath(m_xamlFile), postfixes);

                    RunTimeConfigDialog dlg = new RunTimeConfigDialog(m_tableManager);
                    dlg.ShowOnStart = m_bShowOnStart;
                    dlg.UseDataObject = _bUseDataObject;
                    dlg.UseDefaultTeam = _bUseDefaultTeam;
                    dlg.TeamName = _teamName;

                    dlg.UseStoryboardWithPostfix = _bUseStoryboardWithPostfix;
                    dlg.StoryboardsPostfixes = postfixes;
                    dlg.StoryboardPostfix = _storyboardPostfix;

                    dlg.Owner = owner;
                    bOk = dlg.ShowDialog() == true;
                    if (bOk)
                    {
                        m_bShowOnStart = dlg.ShowOnStart;
                        _bUseDataObject = dlg.UseDataObject;
                        _bUseDefaultTeam = dlg.UseDefaultTeam;
                        _teamName = dlg.TeamName;
                        _bUseStoryboardWithPostfix = dlg.UseStoryboardWithPostfix;
                        _storyboardPostfix = dlg.StoryboardPostfix;
                    }
                }
            }
        }


        /// <summary>
        /// Resets playback to the start of the appearance; if window 0 does not exist, the previous
        /// storyboard state is kept. Setting m_bStarted blocks both configuration dialogs.
        /// </summary>
        protected override void StartInternal()
        {
            m_storyboardQueue.Clear();
            if (m_titleWnds[0] != null)
            {
                m_currSbType = TeamMembersWindow.TitleWindowStoryboardTypes.AppearanceSb;
                m_currSbFrame = 0;
                m_currSbDuration = m_titleWnds[0].AppearanceSbDuration.TotalMilliseconds;
            }
            m_bStarted = true;
        }

        /// <summary>
        /// Window 0 must exist here.
        /// </summary>
        protected override void StopInternal()
        {
            // if duration of an Idle storyboard less or equal 2 frame 
            // send the event OnTitleAnimationStopping
            if (m_titleWnds[0].IdleSbDuration.TotalMilliseconds <= 2 * m_frameDuration)
            {
                // A short idle was paused in Next with the disappearance already queued, so
                // stopping only needs to release that pause and report Stopping.
                RaiseOnTitleAnimationPause(this, false, 0);
                RaiseOnTitleAnimationStopping(this);
            }
            else
                m_storyboardQueue.Enqueue(TeamMembersWindow.TitleWindowStoryboardTypes.DisappearanceSb);
        }

        /// <summary>
        /// Renders one frame for one thread and then schedules the next call on the same dispatcher
        /// at Background priority instead of looping, so the dispatcher can do other work between
        /// frames. Scheduling ends once Next reports Stopped or the stop event is set.
        /// </summary>
        protected override unsafe void AnimationThread(int threadNum)
        {
            // The copy rectangle covers the whole frame, so every row of the buffer is
            // rewritten by CopyPixels.
            Int32Rect rect = new Int32Rect(0, 0, (int)m_width, (int)m_height);
            // Buffer size in bytes; the stride passed to CopyPixels is m_width * m_bpps. For
            // example, a width of 1920 with m_bpps 4 gives a stride of 7680.
            uint uiSize = m_width * m_height * m_bpps;

            TeamMembersWindow.TitleWindowStoryboardTypes sbType;
            int frameNum;
            int globalShot;
            byte[] buffer;
            Next(out sbType, out frameNum, out globalShot, out buffer);
            if (buffer != null)
            {
                // Cleared so pixels from the previous frame do not remain when the control is
                // drawn again.
                m_renderTargerBMPs[threadNum].Clear();
                if (_movieReader != null && _movieReader.Initialized
                    && sbType == TeamMembersWindow.TitleWindowStoryboardTypes.AppearanceSb
                    && (m_titleWnds[threadNum].BeginVideoBmp != null))
                {
                    byte[] frame;
                    // Two title frames share one video frame: title frames 6 and 7 both read video
                    // frame 3.
                    _movieReader.Fifo.GetFrame(frameNum/2, out frame);
                    if (frame != null)
                    {
                        m_titleWnds[threadNum].BeginVideoBmp.Lock();
                        int len = m_titleWnds[threadNum].BeginVideoBmp.PixelWidth *
                            m_titleWnds[threadNum].BeginVideoBmp.PixelHeight *
                            m_titleWnds[threadNum].BeginVideoBmp.Format.BitsPerPixel / 8;
                        fixed (byte* buf = frame)
                        {
                            // The copy is limited to the smaller of the bitmap size and the
                            // decoded frame size; for example, a 100 x 50 bitmap at 32 bits per
                            // pixel takes 20000 bytes.
                            NativeMethods.CopyMemory(m_titleWnds[threadNum].BeginVideoBmp.BackBuffer, (IntPtr)buf, (len > frame.Length)
                                ? frame.Length : len);
                        }
                        m_titleWnds[threadNum].BeginVideoBmp.AddDirtyRect(new Int32Rect(0, 0, m_titleWnds[threadNum].BeginVideoBmp.PixelWidth,
                            m_titleWnds[threadNum].BeginVideoBmp.PixelHeight));
                        m_titleWnds[threadNum].BeginVideoBmp.Unlock();

                        // The frame is released only after its pixels have been copied into the
                        // bitmap.
                        _movieReader.Fifo.ReleaseFrame(frameNum/2);
                    }
                }

                // The window seeks its storyboard to this frame before layout and rendering, so
                // the bitmap shows that exact frame.
                m_titleWnds[threadNum].SetAnimationFrame(sbType, frameNum);
                m_titleWndCtrls[threadNum].UpdateLayout();
                m_renderTargerBMPs[threadNum].Render(m_titleWndCtrls[threadNum]);
                fixed (byte* bTemp = buffer)
                {
                    m_renderTargerBMPs[threadNum].CopyPixels(rect, (IntPtr)bTemp, (int)uiSize, (int)(m_width * m_bpps));
                }
                // The global shot number lets the FIFO put frames back in order, whichever thread
                // finishes first.
                m_regionFifo.AddReadyBuffer(buffer, globalShot);
            }

            if (sbType != TeamMembersWindow.TitleWindowStoryboardTypes.Stopped
                  && !m_animationStopEvent.WaitOne(0))
            {
                Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
                int dp = (int)System.Windows.Threading.DispatcherPriority.Background;
                dispatcher.BeginInvoke((System.Windows.Threading.DispatcherPriority)dp,
                    (SendOrPostCallback)delegate(Object state)
                    {
                        AnimationThread(threadNum);
                    }, null);
            }
        }

        /// <summary>
        /// Copies only the saved settings; windows, the data object and playback state start fresh
        /// in the copy.
        /// </summary>
        public object Clone()
        {
            TeamMembersPlugin plugin = new TeamMembersPlugin();
            plugin.XamlFile = base.XamlFile;
            plugin.m_bUseDefaultFile = m_bUseDefaultFile;
            plugin.m_tableManager.DataBaseAddress = m_tableManager.DataBaseAddress;
            plugin._teamName = _teamName;
            plugin.m_bShowOnStart = m_bShowOnStart;
            plugin.m_projectPath = m_projectPath;
            plugin._bUseDataObject = _bUseDataObject;
            plugin._bUseDefaultTeam = _bUseDefaultTeam;
            plugin._bShowPreview = _bShowPreview;
            plugin._maxSelectedPlayers = _maxSelectedPlayers;
            plugin._bUseStoryboardWithPostfix = _bUseStoryboardWithPostfix;
            plugin._storyboardPostfix = _storyboardPostfix;

            return plugin;
        }

        #endregion implementation TitlePluginBase members

        #region implementation ITitlePlugin2 members
        /// <summary>
        /// Same check as the file-name overload, using the plugin's own XAML resolved to a full
        /// path.
        /// </summary>
        public void CheckXAML(
            List<AbsentElementDesc> elements, out PluginState state)
        {
            string strAbsPath = GetFullPath(m_xamlFile);
            CheckXAML(strAbsPath, elements, out state);
        }

        public void GetXamlFile(out string fileName)
        {
            fileName = GetFullPath(m_xamlFile);
        }

        /// <summary>
        /// Registers the plugin type with the data object under a display name and with the player
        /// limit, so that selections can be tied to this plugin; passing null only clears the
        /// reference.
        /// </summary>
        public void SetDataObject(ITitleDataObject obj)
        {
            _titleDataObject = obj;
            if (_titleDataObject != null)
            {
                _titleDataObject.RegisterType(new TypeDesc { FriendlyName = "Состав", Type = typeof(TeamMembersPlugin), MaxSelectedPlayers = _maxSelectedPlayers });
            }
        }
        #endregion implementation ITitlePlugin2 members

        #region implementation ITitlePluginWithPreview members
        public event OnTitleAnimationPauseHandler OnTitleAnimationPaused;
        public event OnTitleAnimationStopAtFrameHandler OnTitleAnimationStoppedAtFrame;

        /// <summary>
        /// Stops database updates and the preview animation, then detaches the preview control from
        /// every Viewbox and from the parent canvas. If ShowPreview never found a Viewbox, it stops
        /// after halting the animation.
        /// </summary>
        public void HidePreview()
        {
            if (_previewWnd == null)
                return;

            StopDataUpdating();
            _previewWnd.StopPreviewAnimation();
            {
                UserControl ctrl;
                _previewWnd.GetUserControl(out ctrl);
                if (_previewParentWnd == null)
                    return;
                Canvas parentCanvas = _previewParentWnd.Content as Canvas;
                if (parentCanvas != null)
                {
                    foreach (UIElement element in parentCanvas.Children)
                    {
                        Viewbox viewbox = element as Viewbox;
                        if (viewbox != null)
                        {
                            viewbox.Child = null;
                        }
                    }
                    parentCanvas.Children.Remove(ctrl);
                }
            }
        }

        /// <summary>
        /// Does nothing when preview is turned off. The preview window is assigned before
        /// StartDataUpdating, so it receives team, player and game data too. It is placed into the
        /// first Viewbox on the parent's Canvas content; when there is no Canvas or Viewbox, the
        /// animation is not started and no parent is stored.
        /// </summary>
        public void ShowPreview(UserControl parent)
        {
            if (_bShowPreview)
            {
                _previewWnd = new TeamMembersWindow(this);
                if (_previewWnd == null)
                    throw new OutOfMemoryException("TeamMembersPlugin::ShowPreview Unalbe to allocate preview window.");

                string strAbsPath = GetFullPath(m_xamlFile);
                if (String.IsNullOrEmpty(strAbsPath))
                    throw new NullReferenceException("TeamMembersPlugin::ShowPreview Preview Xaml file isn't selected");

                _previewWnd.LoadXaml(strAbsPath);

                UserControl userControl;
                _previewWnd.GetUserControl(out userControl);
                if (userControl == null)
                    throw new NullReferenceException("TeamMembersPlugin::ShowPreview Unable to initialize preview title window in team members info plug-in.");

                StartDataUpdating();

                Canvas parentCanvas = parent.Content as Canvas;
                if (parentCanvas != null)
                {
                    foreach (UIElement element in parentCanvas.Children)
                    {
                        Viewbox viewbox = element as Viewbox;
                        if (viewbox != null)
                        {
                            _previewParentWnd = parent;
                            viewbox.Child = userControl;
                            _previewWnd.StartPreviewAnimation();
                            break;
                        }
                    }
                }
            }
        }

        public bool IsShowPreview()
        {
            return _bShowPreview;
        }
        #endregion implementation ITitlePluginWithPreview members
    }
}
