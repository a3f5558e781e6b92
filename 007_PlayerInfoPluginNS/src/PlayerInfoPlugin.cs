/*
 * Drives a player-information title. It pulls team, player and game data through a TablesManager
 * into every title window and the optional preview window. It also steps a storyboard state
 * machine that hands out frame numbers and free buffers to the rendering threads. LoadDataBase
 * runs the three loaders in order, because the team step picks the team id and player number that
 * the player step looks up. Next is the shared per-frame step: under a lock on m_regionFifo it
 * moves through Appearance, Idle, Disappearance and Stopped, raises the host animation events and
 * waits for a free buffer, while stop requests reach it through m_storyboardQueue.
 */
using System;
using System.Collections.Generic;
using TitlePluginsInterfaces;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using TablesManagerNS;

namespace PlayerInfoPluginNS
{
    [IsTitlePlugin]
    public partial class PlayerInfoPlugin : TitlePluginBase, ICloneable, ITitlePlugin2, ITitlePlugin3, ITitlePlugin4,
        ITitlePluginWithPreview
    {
        #region Fields
        private int m_animationThreadHangTimeout = 20; // milliseconds
        private static string s_xmlFieldPlayerNumber = "PlayerNumber";
        private static string s_xmlFieldTeamName = "TeamName";
        private static string s_xmlFieldShow = "ShowOnStart";
        private static string s_xmlFieldUseDataObject = "UseDataObject";
        private static string s_xmlFieldShowPreview = "ShowPreview";
        private static string s_xmlFieldDatabaseAddr = "DataBaseAddr";
        /// <summary>
        /// Storyboards waiting to play after the current one. Next dequeues from it when the
        /// current storyboard ends, or at once while idling, so a queued DisappearanceSb cuts Idle
        /// short.
        /// </summary>
        private Queue<PlayerInfoWindow.TitleWindowStoryboardTypes> m_storyboardQueue =
            new Queue<PlayerInfoWindow.TitleWindowStoryboardTypes>();

        /// <summary>
        /// Storyboard that Next is currently stepping; StartInternal resets it to AppearanceSb and
        /// Next sets Stopped after Disappearance ends.
        /// </summary>
        private PlayerInfoWindow.TitleWindowStoryboardTypes m_currSbType =
            PlayerInfoWindow.TitleWindowStoryboardTypes.AppearanceSb;

        /// <summary>
        /// Frame index within the current storyboard; Next treats 0 as the start of a storyboard,
        /// normalising its duration and raising events then.
        /// </summary>
        private int m_currSbFrame;
        /// <summary>
        /// Length in milliseconds of the current storyboard, read from window 0 and rounded up by
        /// Next to an even number of frames.
        /// </summary>
        private double m_currSbDuration;
        /// <summary>
        /// Time per frame, compared against storyboard durations taken from TotalMilliseconds, so
        /// 20 gives 50 frames per second of storyboard.
        /// </summary>
        private double m_frameDuration = 20;
        /// <summary>
        /// Set by StartInternal and cleared by Next when Disappearance ends or by AbortInternal;
        /// both config dialogs only open while it is false.
        /// </summary>
        private bool m_bStarted;
        private bool m_bShowOnStart = false;
        /// <summary>
        /// One title window per rendering thread, indexed by thread number; InitializeInternal
        /// replaces this two-slot array with one sized to the processor count.
        /// </summary>
        private PlayerInfoWindow[] m_titleWnds = new PlayerInfoWindow[2];
        /// <summary>
        /// Host-supplied source of selected players; LoadTeamInfo only consults it when
        /// _bUseDataObject is true.
        /// </summary>
        private ITitleDataObject _titleDataObject = null;
        /// <summary>
        /// Makes the short-idle pause in Next happen once per run; cleared each time AppearanceSb
        /// starts.
        /// </summary>
        private bool _bPausedOnce = false;
        private TablesManager m_tableManager = new TablesManager();
        /// <summary>
        /// Player number looked up by LoadPlayersInfo; loaded from XML, set by the run-time dialog,
        /// or overwritten from the data object's first selected player.
        /// </summary>
        private string m_playerNumber = "0";
        private bool _bUseDataObject = true;
        /// <summary>
        /// Team id chosen in LoadTeamInfo and reused by LoadPlayersInfo, which is why LoadTeamInfo
        /// must run first.
        /// </summary>
        private string _teamId = string.Empty;
        /// <summary>
        /// Preview window created by ShowPreview; when it exists the loaders fill it alongside the
        /// title windows.
        /// </summary>
        private PlayerInfoWindow _previewWnd = null;
        private UserControl _previewParentWnd = null;
        private bool _bShowPreview = true;
        #endregion
        #region Methods

        /// <summary>
        /// Chooses the team and pushes its name, short name, logo and extra parameters to every
        /// existing title window and the preview. The name and logo read right after LoadTeamInfo
        /// are only defaults passed by ref, which GetTeamInfoById can overwrite.
        /// </summary>
        private void LoadTeamInfo()
        {
            m_tableManager.LoadTeamInfo();
            string teamName = m_tableManager.TeamName;
            string teamLogo = m_tableManager.TeamLogo;
            string country = null;
            string shortName = "";

            // With the data object in use, the first selected player decides both the player
            // number and the team; if nothing is selected, both keep their earlier values.
            if (_bUseDataObject && _titleDataObject != null)
            {
                List<PlayerDesc> list = new List<PlayerDesc>();
                _titleDataObject.GetSelectedPlayers(list);
                if (list.Count > 0)
                {
                    m_playerNumber = list[0].PlayerNumber.ToString();
                    _teamId = list[0].TeamId.ToString();
                }
            }
            else
            {
                // Without the data object, the team id comes from the tables manager.
                _teamId = m_tableManager.TeamID;
            }

            Dictionary<string, string> teamParams = new Dictionary<string, string>();
            bool bRet = m_tableManager.GetTeamInfoById(_teamId,
                                                        ref teamName,
                                                        ref shortName,
                                                        ref teamLogo,
                                                        ref country,
                                                        teamParams);
            // When the lookup fails, no window is touched and each keeps whatever team data it
            // showed before.
            if (bRet)
            {

                foreach (var titleWnd in m_titleWnds)
                {
                    // Slots are null before InitializeTitleWndInternal fills them or after
                    // DeinitializeTitleWndInternal clears them.
                    if (titleWnd != null)
                    {
                        titleWnd.TeamShortName = shortName;
                        titleWnd.TeamName = teamName;
                        titleWnd.setTeamLogo(GetFullPath(teamLogo));
                        titleWnd.SetTeamParam(teamParams);
                    }
                }
                if (_previewWnd != null)
                {
                    _previewWnd.TeamShortName = shortName;
                    _previewWnd.TeamName = teamName;
                    _previewWnd.setTeamLogo(GetFullPath(teamLogo));
                    _previewWnd.SetTeamParam(teamParams);
                }
            }
        }

        /// <summary>
        /// Loads the roster of _teamId and finds the player with m_playerNumber. Each key/value
        /// pair of that player is written to the text block of the same key before name, short
        /// name, number, role and resolved photo path are set. If no player matches, the windows
        /// are left unchanged.
        /// </summary>
        private void LoadPlayersInfo()
        {
            m_tableManager.LoadPlayersInfoByTeamId(_teamId);
            TablesManagerNS.TablesManager.PlayerDesc playerDesc;
            m_tableManager.GetPlayerByNumber(m_playerNumber, out playerDesc);
            if (playerDesc != null)
            {
                foreach (var titleWnd in m_titleWnds)
                {
                    if (titleWnd != null)
                    {
                        foreach (var param in playerDesc.KeyValueDict)
                        {
                            titleWnd.SetTextBlockText(param.Key, param.Value);
                        }
                        titleWnd.setPlayersParams(playerDesc.Name, playerDesc.ShortName,
                                                  playerDesc.Number, playerDesc.Role, GetFullPath(playerDesc.Photo));
                    }
                }
                if (_previewWnd != null)
                {
                    foreach (var param in playerDesc.KeyValueDict)
                    {
                        _previewWnd.SetTextBlockText(param.Key, param.Value);
                    }
                    _previewWnd.setPlayersParams(playerDesc.Name, playerDesc.ShortName, 
                                                playerDesc.Number, playerDesc.Role, 
                                                 GetFullPath(playerDesc.Photo));
                }
            }
        }

        /// <summary>
        /// Copies game-wide values into each window, but only for text block keys that GameInfoDict
        /// also contains; keys missing from either side are skipped.
        /// </summary>
        private void LoadGameInfo()
        {
            if (m_tableManager != null)
            {
                m_tableManager.LoadGameInfo();
                foreach (var titleWnd in m_titleWnds)
                {
                    if (titleWnd != null)
                    {
                        foreach (var param in titleWnd.TextBlocks.Keys)
                        {
                            if (m_tableManager.GameInfoDict.ContainsKey(param))
                            {
                                titleWnd.SetTextBlockText(param, m_tableManager.GameInfoDict[param]);
                            }
                        }
                    }
                }
                if (_previewWnd != null)
                {
                    foreach (var param in _previewWnd.TextBlocks.Keys)
                    {
                        if (m_tableManager.GameInfoDict.ContainsKey(param))
                        {
                            _previewWnd.SetTextBlockText(param, m_tableManager.GameInfoDict[param]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Order matters: LoadTeamInfo sets _teamId and possibly m_playerNumber, which
        /// LoadPlayersInfo then uses; LoadGameInfo depends on neither.
        /// </summary>
        private void LoadDataBase()
        {
            LoadTeamInfo();
            LoadPlayersInfo();
            LoadGameInfo();
        }

        /// <summary>
        /// Forwards to OnTitleAnimationPaused subscribers; with none attached the call does
        /// nothing.
        /// </summary>
        private void RaiseOnTitleAnimationPause(object obj, bool bPause, int atFrameNumber)
        {
            if (OnTitleAnimationPaused != null)
              OnTitleAnimationPaused.Invoke(obj, bPause, atFrameNumber);
        }

        /// <summary>
        /// Same null-guarded forwarding for OnTitleAnimationStoppedAtFrame.
        /// </summary>
        private void RaiseOnTitleAnimationStopAtFrame(object obj, int atFrameNumber)
        {
            if (OnTitleAnimationStoppedAtFrame != null)
              OnTitleAnimationStoppedAtFrame.Invoke(obj, atFrameNumber);
        }

        #endregion

        #region Others

        /// <summary>
        /// Advances the shared animation state by one frame and reports the storyboard, its frame
        /// index and the global shot number for the caller to render. The lock on m_regionFifo
        /// serialises the animation threads, so each advancing call gets its own shot number.
        /// buffer stays null when the stop event is set, when the title is Stopped, or when the
        /// stop event fires during the wait for a free buffer; callers must then skip rendering.
        /// </summary>
        public void Next(
            out PlayerInfoWindow.TitleWindowStoryboardTypes sbType,
            out int frameNum, out int globalShot, out byte[] buffer)
        {
            lock (m_regionFifo)
            {
                buffer = null;
                if (!m_animationStopEvent.WaitOne(0))
                {
                    // Storyboard start block, run on the call that finds frame 0, including the
                    // first call after StartInternal.
                    if (m_currSbFrame == 0)
                    {
                        // Animation must contain at least 2 frames

                        if (m_currSbDuration < 2 * m_frameDuration)
                            m_currSbDuration = 2 * m_frameDuration;

                        // Frames number must be even

                        int frameNumTmp = (int)m_currSbDuration % (2 * (int)m_frameDuration);
                        // Round up to a multiple of two frames: with 20 ms frames a 50 ms
                        // storyboard gives 50 % 40 = 10, so the duration becomes 50 + 40 - 10 = 80
                        // ms, four frames; a 30 ms one was already raised to 40 ms above and
                        // stays.
                        if (frameNumTmp != 0)
                        {
                            m_currSbDuration = m_currSbDuration + 2 * m_frameDuration - frameNumTmp;
                        }

                        if (m_currSbType == PlayerInfoWindow.TitleWindowStoryboardTypes.AppearanceSb)
                        {
                            RaiseOnTitleAnimationRunning(this);
                            _bPausedOnce = false;
                        }
                        else if (m_currSbType == PlayerInfoWindow.TitleWindowStoryboardTypes.DisappearanceSb)
                        {
                            RaiseOnTitleAnimationStopping(this);
                        }
                        else if (m_currSbType == PlayerInfoWindow.TitleWindowStoryboardTypes.IdleSb)
                        {
                            RaiseOnTitleAnimationRun(this);
                            // An idle storyboard of at most two frames becomes a hold: the host is
                            // asked to pause at the current shot, the frame index jumps to the end
                            // so the check below ends Idle in this same call, and the queued
                            // DisappearanceSb becomes the next storyboard.
                            if (m_currSbDuration <= 2 * m_frameDuration && !_bPausedOnce)
                            {
                                _bPausedOnce = true;
                                RaiseOnTitleAnimationPause(this, true, m_globalShot);
                                m_currSbFrame = (int)m_currSbDuration / (int)m_frameDuration;

                                m_storyboardQueue.Enqueue(
                                    PlayerInfoWindow.TitleWindowStoryboardTypes.DisappearanceSb);
                            }
                        }
                    }

                    if (m_currSbType != PlayerInfoWindow.TitleWindowStoryboardTypes.Stopped)
                    {
                        // A storyboard ends when its frames cover its duration, or, while idling,
                        // as soon as anything is queued, which is how StopInternal's
                        // DisappearanceSb interrupts Idle.
                        if (m_currSbFrame * m_frameDuration >= m_currSbDuration ||
                            m_currSbType == PlayerInfoWindow.TitleWindowStoryboardTypes.IdleSb &&
                            m_storyboardQueue.Count > 0)
                        {
                            if (m_currSbType ==
                                PlayerInfoWindow.TitleWindowStoryboardTypes.AppearanceSb)
                            {
                                // The fifo's ReadyToGoEvent is set only when the appearance has
                                // been fully stepped through.
                                m_regionFifo.ReadyToGoEvent.Set();
                            }
                            // Transitions: Appearance or Idle with nothing queued goes to Idle,
                            // Disappearance goes to Stopped, anything else takes the next queued
                            // storyboard.
                            if (m_storyboardQueue.Count == 0 && m_currSbType !=
                                PlayerInfoWindow.TitleWindowStoryboardTypes.DisappearanceSb)
                            {
                                m_currSbType = PlayerInfoWindow.TitleWindowStoryboardTypes.IdleSb;
                            }
                            else if (m_currSbType == PlayerInfoWindow.TitleWindowStoryboardTypes.DisappearanceSb)
                            {
                                m_currSbType = PlayerInfoWindow.TitleWindowStoryboardTypes.Stopped;
                                // The reported stop frame is always even and two or three shots
                                // back: shot 10 gives 8, and shot 11 also gives 8.
                                RaiseOnTitleAnimationStopAtFrame(this, m_globalShot % 2 == 0 ? m_globalShot - 2 : m_globalShot - 3);
                                m_bStarted = false;// Rewind to stop animation thread
                            }
                            else if (m_storyboardQueue.Count > 0)
                            {
                                m_currSbType = m_storyboardQueue.Dequeue();
                            }
                            // Durations come from window 0 alone, whichever thread is calling.
                            switch (m_currSbType)
                            {
                                case PlayerInfoWindow.TitleWindowStoryboardTypes.AppearanceSb:
                                    m_currSbDuration = m_titleWnds[0].AppearanceSbDuration.TotalMilliseconds;
                                    break;
                                case PlayerInfoWindow.TitleWindowStoryboardTypes.DisappearanceSb:
                                    m_currSbDuration = m_titleWnds[0].DisappearanceSbDuration.TotalMilliseconds;
                                    break;
                                case PlayerInfoWindow.TitleWindowStoryboardTypes.IdleSb:
                                    m_currSbDuration = m_titleWnds[0].IdleSbDuration.TotalMilliseconds;
                                    break;
                                case PlayerInfoWindow.TitleWindowStoryboardTypes.Stopped:
                                    // If "zero" storyboard is being played, continue to grab 
                                    // frames for show
                                    m_currSbDuration = m_titleWnds[0].AppearanceSbDuration.TotalMilliseconds;
                                    break;
                            }
                            // This call produces frame 0 of the new storyboard; its start block
                            // runs on the following call, which still sees frame 0.
                            m_currSbFrame = 0;
                        }
                        else
                        {
                            m_currSbFrame++;
                        }
                        // The global shot advances on every call past the Stopped check, including
                        // the one that switches to Stopped.
                        m_globalShot++;
                        if (m_currSbType != PlayerInfoWindow.TitleWindowStoryboardTypes.Stopped)
                        {
                            do
                            {
                                // WaitAny returns 0 for HasFreeEvent, so the loop tries again, and
                                // 1 for the stop event, which abandons the wait with a null
                                // buffer.
                                m_regionFifo.GetFreeBuffer(out buffer);
                                if (buffer == null)
                                {
                                    WaitHandle[] waits = new WaitHandle[] { m_regionFifo.HasFreeEvent, m_animationStopEvent };
                                    if (WaitHandle.WaitAny(waits) != 0)
                                        break;
                                }
                            } while (buffer == null);
                        }
                    }
                }

                // Reported even when nothing advanced, so callers always see the current state.
                frameNum = m_currSbFrame;
                globalShot = m_globalShot;
                sbType = m_currSbType;
            }
        }

        #endregion

        #region Methods for ITitlePlugin2 implementations

        /// <summary>
        /// Validates a given XAML file by loading it into a throwaway PlayerInfoWindow, which lists
        /// what is missing in elements and sets the final state; a null list throws after state has
        /// already been set to Ready.
        /// </summary>
        public void CheckXAML(string fileName, List<AbsentElementDesc> elements,
                              out PluginState state)
        {
            // Plugin's state pretends to be Ready, otherwise there will be an error
            // when title group will load state of each containing plug-in.
            state = PluginState.Ready;
            if (elements == null)
                throw new ArgumentNullException();

            PlayerInfoWindow titleWnd = new PlayerInfoWindow(this);

            titleWnd.CheckXaml(fileName, elements, out state);
        }

        #endregion

        #region Methods for ITitlePlugin3 Members

        /// <summary>
        /// Checks the plugin's own XAML file, resolved through GetFullPath.
        /// </summary>
        public void CheckXAML(List<AbsentElementDesc> elements, out PluginState state)
        {
            string fullPath = GetFullPath(m_xamlFile);
            CheckXAML(fullPath, elements, out state);
        }

        public void GetXamlFile(out string fileName)
        {
            fileName = GetFullPath(m_xamlFile);
        }

        /// <summary>
        /// Only stored here; LoadTeamInfo reads it on the next data load.
        /// </summary>
        public void SetDataObject(ITitleDataObject obj)
        {
            _titleDataObject = obj;
        }

        /// <summary>
        /// Raised by Next for the short-idle pause and by StopInternal to release it.
        /// </summary>
        public event OnTitleAnimationPauseHandler OnTitleAnimationPaused;

        /// <summary>
        /// Raised by Next when Disappearance ends, with the even stop frame.
        /// </summary>
        public event OnTitleAnimationStopAtFrameHandler OnTitleAnimationStoppedAtFrame;

        #endregion
    }

}
