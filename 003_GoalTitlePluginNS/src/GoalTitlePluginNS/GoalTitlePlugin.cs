/*
 * Renders an animated score overlay into frame buffers for a region FIFO: goals, period clock,
 * penalty boxes, addition time, empty-net indicators and a last-player score or foul panel. A
 * background update thread polls the table manager and the sport timer and player-info COM
 * interfaces, and turns each detected change into storyboard types in `_storyboardsQueue` or
 * `_storyboardsQueue4LP`. One or more animation threads, serialized by `_nextLock`, each take the
 * next storyboard frame and a free buffer with a sequential shot number. Each thread then fills
 * its own title window with text computed for that shot's timestamp, renders the window to a
 * bitmap and returns the pixels to the FIFO. `StartInternal` resets the state and begins with the
 * appearance storyboard, and `StopInternal` queues the disappearance storyboard whose end switches
 * the plugin to `Stopped`. The configuration dialog edits the settings, and `SaveInternal` and
 * `LoadInternal` store them as XML attributes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Win32;
using TitlePluginsInterfaces;
using TablesManagerNS;
using TitlePluginsInterfaces.Interfaces;
using SLGetFENVEREXInfoNS;

namespace GoalTitlePluginNS
{
    /// <summary>
    /// The plugin works as two cooperating loops. `UpdateThread` detects changes and enqueues
    /// storyboard types. `AnimationThread` consumes those types frame by frame and renders. The
    /// storyboard queues, the penalty snapshot and the last-player state are the data shared
    /// between the two loops, and the locks declared below guard that shared data.
    /// </summary>
    [IsTitlePlugin]
    public class GoalTitlePlugin : TitlePluginBase, ICloneable, IXamlChecker, ITimerUser, ITitleDataObjectUser, ITitlePluginWithShortCut
    {
        #region Constants
        /// <summary>
        /// The string constants from `s_xamlFile` down to `s_showOnStart` are the XML attribute
        /// names that `SaveInternal` writes and `LoadInternal` reads back. Renaming any of them
        /// makes previously saved projects lose that setting, because `GetAttribute` then finds
        /// nothing and the matching `TryParse` falls back to false or 0.
        /// </summary>
        private static readonly string             s_backtimer                  = "BackTimer";
        private static readonly string             s_playerButtonIdParamName    = "ButtonId";
        private static readonly string             s_playerNumberParamName      = "Number";
        private static readonly string             s_xamlFile                   = "XamlFile";
        private static readonly string             s_databaseAddr               = "DataBaseAddr";
        private static readonly string             s_maxPlayersCount            = "MaxPlayersCount";
        private static readonly string             s_useGroups                  = "UseGroups";
        private static readonly string             s_groupsFile                 = "GroupsFile";
        private static readonly string             s_usePlayerSelection         = "UsePlayerSelection";
        private static readonly string             s_title                      = "Title";
        private static readonly string             s_useGoalShortCuts           = "UseGoalShortCuts";
        private static readonly string             s_groupsRoot                 = "PlayerGroups";
        private static readonly string             s_group                      = "Group";
        private static readonly string             s_showPenalty4KHL            = "ShowPenalty4KHL";
        private static readonly string             s_nFifoSize                  = "FifoSize";
        private static readonly string             s_nTimeShift                 = "TimeShift";
        private static readonly string             s_showOnStart                = "ShowOnStart";
        /// <summary>
        /// These two names are compared with the names reported by `ISLVHLSportTimeExt.GetTimeName`
        /// in `GetTimeIndicies`. A match selects the indexed timer API instead of the older
        /// play-time and addition-time interfaces.
        /// </summary>
        private static readonly string             s_timeName                   = "Time";
        private static readonly string             s_addTimeName                = "AdditionTime";
        /// <summary>
        /// Produces XAML parameter names from the team XAML id, the projected player slot and the
        /// player column. For example, team id "A", slot 3 and column "Name" give
        /// "Team_A_Player_3_Name".
        /// </summary>
        private static readonly string             s_playerParamTemplate        = "Team_{0}_Player_{1}_{2}";
        /// <summary>
        /// `UpdateThread` waits this many milliseconds on the stop event between polling rounds.
        /// The value therefore also bounds how quickly a stop request is noticed.
        /// </summary>
        private static readonly int                s_updateTimeout              = 500;
        /// <summary>
        /// The FIFO size chosen in the dialog is clamped to the range 4..10 both when the dialog is
        /// accepted and again in `InitializeTitleWndInternal`. The second clamp matters because
        /// `LoadInternal` can read 0 when the attribute is missing.
        /// </summary>
        private static readonly int                s_nMinFifoSize               = 4;
        private static readonly int                s_nMaxFifoSize               = 10;
        private static readonly int                s_nDefFifoSize               = 4;
        /// <summary>
        /// The time shift is measured in shots. `AnimationThread` subtracts it from the shot number
        /// before converting to a timestamp, so with the default of 2, shot 100 displays the clock
        /// and penalties for shot 98. The dialog clamps the value to -10..10.
        /// </summary>
        private static readonly int                s_nMinTimeShift              = -10;
        private static readonly int                s_nMaxTimeShift              = 10;
        private static readonly int                s_nDefTimeShift              = 2;
        /// <summary>
        /// These team ids are passed directly to the `ISLSportPlayerInfo` calls and also tag queued
        /// last-player storyboards.
        /// </summary>
        public const int                           s_team1Id                    = 0;
        public const int                           s_team2Id                    = 1;
        #endregion

        #region Fields
        /// <summary>
        /// Configured FIFO size. `InitializeTitleWndInternal` clamps it into the base `_fifoSize`
        /// that the FIFO actually uses.
        /// </summary>
        private int                                            _nFifoSize        = s_nDefFifoSize;
        private int                                            _nTimeShift       = s_nDefTimeShift;
        private bool                                           _useGoalShortCuts = false;
        private bool                                           _showPenalty4KHL  = false;
        private bool                                           _bShowOnStart     = false;
        /// <summary>
        /// Set by `StartInternal` and cleared only by `AbortInternal`. While it is set,
        /// `ShowConfigDialogInternal` returns without opening the dialog.
        /// </summary>
        private bool                                           _bStarted         = false;
        /// <summary>
        /// Wall-clock ticks that correspond to shot 0. A shot's time is this anchor plus shot ×
        /// frame duration × 10000, since one millisecond is 10000 `DateTime` ticks.
        /// `AnimationThread` moves the anchor forward when rendering falls behind.
        /// </summary>
        private long                                           _globalShotAncTime;
        /// <summary>
        /// Frame index within the main storyboard, together with that storyboard's duration in
        /// milliseconds. `ProcessFirstStoryboardFrame` rounds the duration up when frame 0 is
        /// reached.
        /// </summary>
        private int                                            _currSbFrame;
        private double                                         _currSbDuration;

        #region Last player section
        /// <summary>
        /// State of the last-player panel: the team and button shown, the storyboard kind, the
        /// current frame and the final frame. A team and player of -1 mean no player is shown.
        /// </summary>
        private int                                            _teamId4LP        = -1;
        private int                                            _playerId4LP      = -1;
        private TitleWindowStoryboardTypes4LP                  _currSbType4LP    = TitleWindowStoryboardTypes4LP.LastPlayerNone;
        private int                                            _currSbFrame4LP;
        private int                                            _lastSbFrame4LP;
        #endregion

        /// <summary>
        /// One title window per processor thread, indexed by the thread number passed to
        /// `AnimationThread`. Storyboard durations are always read from window 0.
        /// </summary>
        private GoalTitleWindow2[]                             _titleWnds;
        /// <summary>
        /// Pending main storyboards. The update thread enqueues to it and the animation path
        /// dequeues from it. The queue object itself is the lock for every access, and callers
        /// check `Contains` before enqueuing so a storyboard type is not queued twice.
        /// </summary>
        private readonly Queue<TitleWindowStoryboardTypes>     _storyboardsQueue = new Queue<TitleWindowStoryboardTypes>();
        /// <summary>
        /// Pending last-player storyboards, filled by `UpdateGameRuntimeInformation` and drained
        /// one item per frame by `NextFrameParams4LP`. The queue object is also its lock.
        /// </summary>
        private readonly Queue<QueuedStoryboard4LP>            _storyboardsQueue4LP = new Queue<QueuedStoryboard4LP>();
        /// <summary>
        /// Holds an array rather than a single value because several penalty-box storyboards of one
        /// family can play in the same frame. Element 0 decides the transitions.
        /// </summary>
        private TitleWindowStoryboardTypes[]                   _currSbType       = new TitleWindowStoryboardTypes[] { TitleWindowStoryboardTypes.AppearanceSb };
        /// <summary>
        /// Goal strings that `UpdateScores` maintains and that `SetGoals` copies into each window.
        /// </summary>
        private readonly GoalTitleWindow2.TitleWindowChangingParam _titleWindowParams = new GoalTitleWindow2.TitleWindowChangingParam();
        private TablesManager                                   _tableManager     = new TablesManager();
        private ISLVHLSportTime                                 _sportTime;
        private ISLVHLSportTime2                                _sportTime2;
        private ISLVHLSportTime4                                _sportTime4;
        private ISLVHLSportPenaltyTime                          _sportTimePenalty;
        private ISLVHLSportPenaltyTime2                         _sportTimePenalty2;
        private ISLVHLSportAdditionTime                         _sportAdditionTime;
        private ISLVHLSportTimeExt                              _sportTimeExt;
        private ISLVHLSportGoalkeeperUsage                      _sportGoalkeeperUsage;
        /// <summary>
        /// Indices of the "Time" and "AdditionTime" timers in `ISLVHLSportTimeExt`. A value of -1
        /// makes `SetTimeParams` use the older interfaces instead.
        /// </summary>
        private int                                             _timeInd          = -1;
        private int                                             _addTimeInd       = -1;
        /// <summary>
        /// Visibility of the addition time on the previous frame. A change against it enqueues an
        /// appearance or disappearance storyboard exactly once per transition.
        /// </summary>
        private bool                                            _bPrevAdditionTime;
        private double                                          _additionTime;
        private double                                          _maxAdditionTime;
        /// <summary>
        /// Last penalty snapshot that was acted on: the counts and `ShowType` written by
        /// `ProcessPenalties`, and the sorted times written by `SetPenaltyParams`. All access to it
        /// is under `_penLock`.
        /// </summary>
        private PenaltiesInfo                                   _penInfo          = new PenaltiesInfo();
        private SLGetFENVEREXInfoNS.enumGoalkeeperUsage              _goalkeeperUsage;

        /// <summary>
        /// Extra goals added by the F5 and F6 shortcuts. `UpdateScores` adds them on top of the
        /// database score, and both start paths reset them to 0.
        /// </summary>
        private int                                             _nFutureGoal4Team1;
        private int                                             _nFutureGoal4Team2;
        /// <summary>
        /// True from the moment a goal storyboard is queued until a `Goal1Sb` or `Goal2Sb`
        /// storyboard finishes. The flag is shared by both teams, so while one goal animation is
        /// pending no second goal storyboard is queued for either team.
        /// </summary>
        private bool                                            _bInGoalProcessing;
        /// <summary>
        /// Set when the disappearance storyboard is dequeued. It stops the penalty and goalkeeper
        /// processing from queuing new storyboards during the fade-out, and it stops the
        /// disappearance path from re-entering itself.
        /// </summary>
        private bool                                            _bStopping;
        /// <summary>
        /// Players and team descriptions keyed by team id as a string, for example "0" or "1".
        /// `LoadPlayers` fills both dictionaries from the table manager.
        /// </summary>
        private readonly Dictionary<string, List<TablesManagerNS.TablesManager.PlayerDesc>> 
                                                                _allPlayers = new Dictionary<string, List<TablesManagerNS.TablesManager.PlayerDesc>>();
        private readonly Dictionary<string, Dictionary<string, string>> 
                                                                _allTeams = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// The shortcut names and keys offered through `GetSupportedShortCuts` and matched in
        /// `ProcessShortCut`.
        /// </summary>
        private readonly string                                 _nameFutureGoal1 = "Add goal for own team";
        private readonly string                                 _nameFutureGoal2 = "Add goal for guest team";
        private readonly ShortCutKey                            _showFutureGoal1 = new ShortCutKey(Key.F5, ModifierKeys.None);
        private readonly ShortCutKey                            _showFutureGoal2 = new ShortCutKey(Key.F6, ModifierKeys.None);
        /// <summary>
        /// Held by `AnimationThread` across the last-player step, the main storyboard step and the
        /// buffer acquisition. This makes frame parameters and shot numbers advance together, in
        /// the same order, across threads.
        /// </summary>
        private readonly object                                 _nextLock         = new object();
        /// <summary>
        /// Guards `_penInfo`. Where it is combined with the storyboard queue lock, the queue lock
        /// is always taken first.
        /// </summary>
        private readonly object                                 _penLock          = new object();

        /// <summary>
        /// Projected players keyed by slot number. Slots come from group ranges, and the slot
        /// number appears in the generated XAML parameter names.
        /// </summary>
        private readonly Dictionary<int, TablesManager.PlayerDesc>
                                                                _team1ProjectedPlayer = new Dictionary<int, TablesManager.PlayerDesc>();
        private readonly Dictionary<int, TablesManager.PlayerDesc>
                                                                _team2ProjectedPlayer = new Dictionary<int, TablesManager.PlayerDesc>();
        private readonly StandartXamlParamsSource              _paramsSource;

        /// <summary>
        /// Index 0 is the FIFO's free-buffer event and index 1 is the animation stop event.
        /// `NextBuffer` relies on this order to tell a free buffer from a stop request.
        /// </summary>
        private WaitHandle[]                                   _waitHandles;
        #region Group support
        private int                                            _nMaxPlayersCount = 1;
        private string                                         _szTitle          = "";
        private string                                         _szGroupsFile     = "";
        private ITitleDataObject                               _titleDataObject;
        /// <summary>
        /// Identifies this plugin's player selection with the data object. Each instance, including
        /// clones, gets a new GUID.
        /// </summary>
        private Guid                                           _guidSelectionID = Guid.NewGuid();
        private bool                                           _bUseGroups       = false;
        private bool                                           _bUsePlayerSelection = false;
        private readonly List<GroupDesc>                       _groups           = new List<GroupDesc>();
        #endregion Group support
        #region Current game runtime information
        /// <summary>
        /// Per-player score and foul figures plus the version counters last seen from
        /// `ISLSportPlayerInfo`. Comparing these versions is how new events are detected.
        /// </summary>
        private readonly GameRuntimeInfo                       _gameRTInfo       = new GameRuntimeInfo();
        /// <summary>
        /// Guards `_slSportPlayerInfo`, which the update thread uses while the animation threads
        /// use it through `GetPlayerByTeamIdAndButtonId`.
        /// </summary>
        private readonly object                                _slSportPlayerInfoLock = new object();
        private SLSportTimeLib.ISLSportPlayerInfo              _slSportPlayerInfo;
        #endregion Current game runtime information

        #endregion Fields

        #region Properties

        public override string Description
        {
            get { return "This plug-in shows a goal title"; }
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
            get { return false; }
        }
        public override string Name
        {
            get { return "Goal title plug-in"; }
        }
        #endregion

        public GoalTitlePlugin()
        {
            // The parameter source reads from this instance's table manager. `_tableManager` is
            // initialized inline, so it already exists when this line runs.
            _paramsSource = new StandartXamlParamsSource(_tableManager, this);
        }

        #region Interface IXamlChecker Members
        /// <summary>
        /// Checks the given XAML for missing elements by loading it into a temporary
        /// `GoalTitleWindow2`, which reports into `elements` and may lower `state`. An empty file
        /// name raises `ArgumentException` and a null list raises `ArgumentNullException`.
        /// </summary>
        public void CheckXAML(string fileName, List<AbsentElementDesc> elements, out PluginState state)
        {
            state = PluginState.Ready;

            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException();
            }

            if (null == elements)
            {
                throw new ArgumentNullException(@"elements");
            }

            GoalTitleWindow2 titleWindow = new GoalTitleWindow2(this);
            titleWindow.CheckXaml(fileName, elements, ref state);
        }
        #endregion Interface IXamlChecker Members

        /// <summary>
        /// Obtains the player-info COM interface once and keeps it. `GetMaxNumPlayers` reporting 0,
        /// or any exception, leaves the field null, and `UpdateGameRuntimeInformation` and
        /// `LoadGameRuntimeInformation` then do nothing.
        /// </summary>
        private void InitSportPlayerInfo()
        {
            try
            {
                lock(_slSportPlayerInfoLock)
                {
                    // The null-coalescing operator keeps an interface that already exists and
                    // creates a new `SLSportTime` object only when none is held. The `as` cast
                    // gives null if the object lacks the interface.
                    _slSportPlayerInfo = _slSportPlayerInfo ?? new SLSportTimeLib.SLSportTime() as SLSportTimeLib.ISLSportPlayerInfo;
                    if (_slSportPlayerInfo != null)
                    {
                        int maxNumber;
                        _slSportPlayerInfo.GetMaxNumPlayers(out maxNumber);
                        if (maxNumber == 0)
                        {
                            if (_logger != null)
                            {
                                _logger.LogText("FIBATimePlugin: Unable to initialize SLSportPlayerInfo");
                            }
                            _slSportPlayerInfo = null;
                        }
                        else
                        {
                            if (_logger != null)
                            {
                                _logger.LogText("FIBATimePlugin: SLSportPlayerInfo is initialized");
                            }
                        }
                    }
                }
            }
            catch
            {
                if (_logger != null)
                {
                    _logger.LogText("FIBATimePlugin: Unable to initialize SLSportPlayerInfo");
                }
                _slSportPlayerInfo = null;
            }
        }

        /// <summary>
        /// Drops the player-info interface under the same lock that its users take, so a concurrent
        /// reader sees either the old interface or null.
        /// </summary>
        private void DeinitSportPlayerInfo()
        {
            lock(_slSportPlayerInfoLock)
            {
                if (_logger != null)
                {
                    _logger.LogText("FIBATimePlugin: SLSportPlayerInfo is deinitialized");
                }
                _slSportPlayerInfo = null;
            }
        }

        /// <summary>
        /// Scans every timer name reported by the extended interface and records the indices of
        /// "Time" and "AdditionTime". If a name appears more than once, the last index wins. If a
        /// name is absent, its index keeps its earlier value.
        /// </summary>
        private void GetTimeIndicies()
        {
            if (null != _sportTimeExt)
            {
                int timeCount;
                _sportTimeExt.GetTimeCount(out timeCount);

                var timeName = default(string);
                int ind;
                for (ind = 0; ind < timeCount; ind++)
                {
                    _sportTimeExt.GetTimeName(ind, out timeName);
                    if (0 == string.Compare(s_timeName, timeName))
                    {
                        _timeInd = ind;
                    }
                    if (0 == string.Compare(s_addTimeName, timeName))
                    {
                        _addTimeInd = ind;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the XAML parameter set from the database, adds the projected player parameters,
        /// and pushes the result into every title window. Window 0 must already exist, because the
        /// parameter source uses it.
        /// </summary>
        private void LoadDataBase()
        {
            Dictionary<string, string> xamlParams = new Dictionary<string, string>();
            _paramsSource.LoadAndPrepareParams(_titleWnds[0], string.Empty, xamlParams);

            LoadPlayers(xamlParams);
            SetXamlParams(xamlParams);
        }

        private void SetXamlParams(Dictionary<string, string> xamlParams)
        {
            foreach (GoalTitleWindow2 titleWnd in _titleWnds)
            {
                if (null != titleWnd)
                {
                    titleWnd.SetSeveralParams(xamlParams);
                }
            }
        }

        /// <summary>
        /// Replaces the contents of `groups` with one `GroupDesc` per `Group` child of the root. A
        /// root element other than `PlayerGroups` raises `TitlePluginException`, which
        /// `StartDataUpdating` catches and logs.
        /// </summary>
        private void LoadGroups(string fileName, List<GroupDesc> groups)
        {
            groups.Clear();
            XDocument doc = XDocument.Load(fileName);
            if (0 != string.Compare(doc.Root.Name.ToString(), s_groupsRoot))
            {
                throw new TitlePluginException("There is no root element '<{0}>'", s_groupsRoot);
            }

            foreach (XElement groupElement in doc.Root.Elements(s_group))
            {
                GroupDesc group = new GroupDesc();
                group.Load(groupElement);
                groups.Add(group);
            }
        }

        #region Penalties part
        /// <summary>
        /// Takes a fresh penalty snapshot from the timer. Team 1 entries are counted as own and
        /// every other team id as guest. Each team's values are kept in ascending order by
        /// insertion sort, so index 0 holds the smallest value.
        /// </summary>
        private void FillPenaltyInfo(long currTime, out PenaltiesInfo info)
        {
            info                 = new PenaltiesInfo();
            info.OwnPenCount     = 0;
            info.GstPenCount     = 0;
            // The new `PenaltiesInfo` arrays are zeroed explicitly, because `SetPenaltyParams`
            // copies and displays whole arrays, and `ProcessPenalties` compares entries.
            for (uint ind = 0; ind < info.OwnTeamTimes.Length; ind++)
            {
                info.OwnTeamTimes[ind] = 0;
            }
            for (uint ind = 0; ind < info.GstTeamTimes.Length; ind++)
            {
                info.GstTeamTimes[ind] = 0;
            }

            uint     penaltyCount;
            _sportTimePenalty.GetPenaltyCount(out penaltyCount);
            for (uint ind = 0; ind < penaltyCount; ind ++)
            {
                int      teamId; 
                int      playerNumber;
                double   startTime;

                // A positive `currTime` asks the timer for the penalty state at that moment, which
                // lets each shot show its own time. `ProcessPenalties` passes 0 and gets the
                // current state.
                if (null != _sportTimePenalty2 && 0 < currTime)
                {
                    _sportTimePenalty2.GetPenaltyTimeInfoExt(currTime, ind, out teamId, out playerNumber, out startTime);
                }
                else
                {
                    _sportTimePenalty.GetPenaltyTimeInfo(ind, out teamId, out playerNumber, out startTime);
                }
                if (1 == teamId)
                {
                    uint insInd;
                    // Finds the first existing value larger than the new one. Equal values stay in
                    // front of the new one, so ties keep their arrival order.
                    for (insInd = 0; insInd   < info.OwnPenCount; insInd ++)
                    {
                        if (startTime < info.OwnTeamTimes[insInd])
                        {
                            break;
                        }
                    }

                    // Shifts the tail one place right to open the insertion slot. For example,
                    // with own values [15, 40] and a new value of 30, the slot index is 1, 40
                    // moves to index 2, and the result is [15, 30, 40].
                    for (int moveInd = (int)info.OwnPenCount; moveInd > insInd; moveInd --)
                    {
                        info.OwnTeamTimes[moveInd] = info.OwnTeamTimes[moveInd - 1];
                    }
                    info.OwnTeamTimes[insInd] = startTime;
                    info.OwnPenCount          ++;
                }
                else
                {
                    uint insInd;
                    for (insInd = 0; insInd < info.GstPenCount; insInd++)
                    {
                        if (startTime < info.GstTeamTimes[insInd])
                        {
                            break;
                        }
                    }

                    for (int moveInd = (int)info.GstPenCount; moveInd > insInd; moveInd--)
                    {
                        info.GstTeamTimes[moveInd] = info.GstTeamTimes[moveInd - 1];
                    }
                    info.GstTeamTimes[insInd] = startTime;
                    info.GstPenCount          ++;
                }
            }
        }

        /// <summary>
        /// Writes penalty text into one window for the shot time `currTime`. It does nothing while
        /// the last decided `ShowType` is `NoPenalty`, so the penalty boxes keep their text until
        /// `ProcessPenalties` has queued them.
        /// </summary>
        private void SetPenaltyParams(GoalTitleWindow2 titleWnd, long currTime)
        {
            if (ShowPenaltyType.NoPenalty == _penInfo.ShowType)
            {
                return;
            }

            // Refreshes only the times under the lock. Counts and `ShowType` are left as
            // `ProcessPenalties` set them, so the text stays consistent with the storyboards that
            // have already been queued.
            lock (_penLock)
            {
                PenaltiesInfo info;
                FillPenaltyInfo(currTime, out info);
                for (uint ind = 0; ind < info.OwnTeamTimes.Length; ind++)
                {
                    _penInfo.OwnTeamTimes[ind] = info.OwnTeamTimes[ind];
                }
                for (uint ind = 0; ind < info.GstTeamTimes.Length; ind++)
                {
                    _penInfo.GstTeamTimes[ind] = info.GstTeamTimes[ind];
                }

                // In the single-box mode only one value is shown. The guest's smallest value is
                // used instead of the own team's when it is nonzero and smaller. For example, own
                // 90 and guest 45 show "0:45", and own 90 with guest 0 shows "1:30".
                if (ShowPenaltyType.OnePenalty_4Own == _penInfo.ShowType)
                {
                    TimeSpan span = TimeSpan.FromMilliseconds(((0 < _penInfo.GstTeamTimes[0] && _penInfo.GstTeamTimes[0] < _penInfo.OwnTeamTimes[0]) ? _penInfo.GstTeamTimes[0] : _penInfo.OwnTeamTimes[0]) * 1000);
                    titleWnd.Team1Delete1 = span.Minutes.ToString("0") + ":" + span.Seconds.ToString("00");
                    // The description key is built from both counts, for example "PenDesc2x1". If
                    // the game info table lacks that key, the raw key text is shown instead.
                    string keyString = string.Format("PenDesc{0}x{1}", _penInfo.OwnPenCount, _penInfo.GstPenCount);
                    if (_tableManager.GameInfoDict.ContainsKey(keyString))
                    {
                        titleWnd.Team1PenDesc = _tableManager.GameInfoDict[keyString];
                    }
                    else
                    {
                        titleWnd.Team1PenDesc = keyString;
                    }
                }
                else if (ShowPenaltyType.OnePenalty_4Gst == _penInfo.ShowType)
                {
                    TimeSpan span = TimeSpan.FromMilliseconds(((0 < _penInfo.OwnTeamTimes[0] && _penInfo.OwnTeamTimes[0] < _penInfo.GstTeamTimes[0]) ? _penInfo.OwnTeamTimes[0] : _penInfo.GstTeamTimes[0]) * 1000);
                    titleWnd.Team2Delete1 = span.Minutes.ToString("0") + ":" + span.Seconds.ToString("00");
                    string keyString = string.Format("PenDesc{0}x{1}", _penInfo.OwnPenCount, _penInfo.GstPenCount);
                    if (_tableManager.GameInfoDict.ContainsKey(keyString))
                    {
                        titleWnd.Team2PenDesc = _tableManager.GameInfoDict[keyString];
                    }
                    else
                    {
                        titleWnd.Team2PenDesc = keyString;
                    }
                }
                else
                {
                    // In the all-penalties mode each team shows up to two boxes: the smallest
                    // value in `Delete1` and the second smallest in `Delete2`. Boxes whose count
                    // dropped keep their old text, and their disappearance storyboards hide them.
                    if (1 == _penInfo.OwnPenCount)
                    {
                        TimeSpan span = TimeSpan.FromMilliseconds(_penInfo.OwnTeamTimes[0]      *1000);
                        titleWnd.Team1Delete1 = span.Minutes.ToString("0") + ":" + span.Seconds.ToString("00");
                    }
                    else if (2 <= _penInfo.OwnPenCount)
                    {
                        TimeSpan span = TimeSpan.FromMilliseconds(_penInfo.OwnTeamTimes[0] * 1000);
                        titleWnd.Team1Delete1 = span.Minutes.ToString("0") + ":" + span.Seconds.ToString("00");
                        span = TimeSpan.FromMilliseconds(_penInfo.OwnTeamTimes[1] * 1000);
                        titleWnd.Team1Delete2 = span.Minutes.ToString("0") + ":" + span.Seconds.ToString("00");
                    }

                    if (1 == _penInfo.GstPenCount)
                    {
                        TimeSpan span = TimeSpan.FromMilliseconds(_penInfo.GstTeamTimes[0] * 1000);
                        titleWnd.Team2Delete1 = span.Minutes.ToString("0") + ":" + span.Seconds.ToString("00");
                    }
                    else if (2 <= _penInfo.GstPenCount)
                    {
                        TimeSpan span = TimeSpan.FromMilliseconds(_penInfo.GstTeamTimes[0] * 1000);
                        titleWnd.Team2Delete1 = span.Minutes.ToString("0") + ":" + span.Seconds.ToString("00");
                        span = TimeSpan.FromMilliseconds(_penInfo.GstTeamTimes[1] * 1000);
                        titleWnd.Team2Delete2 = span.Minutes.ToString("0") + ":" + span.Seconds.ToString("00");
                    }
                }
            }
        }
        #endregion Penalties part

        #region Time part
        /// <summary>
        /// Fills the clock, back timer, addition time, period labels and local time of one window
        /// for the shot time `currTime`. As a side effect it queues addition-time storyboards when
        /// that timer's visibility changes.
        /// </summary>
        private void SetTimeParams(GoalTitleWindow2 titlewnd, long currTime)
        {
            double      PlayTime = 0;
            uint        nPeriod = 0;
            int         nTimerState = 0;
            int         nCountDirect;

            // Without an indexed "Time" timer it uses the time-aware `GetPlayTimeExt` when
            // available, and otherwise the current play time. With an index, the period also comes
            // from the extended interface.
            if (0 > _timeInd)
            {
                if (null != _sportTime2)
                {
                    _sportTime2.GetPlayTimeExt(currTime, out nPeriod, out PlayTime, out nTimerState);
                }
                else
                {
                    _sportTime.GetPlayTime(out nPeriod, out PlayTime, out nTimerState);
                }
            }
            else
            {
                if (null != _sportTimeExt)
                {
                    _sportTimeExt.GetTime(_timeInd, currTime, out PlayTime, out nCountDirect, out nTimerState, out int nTimerVisible);
                    double timeStart;
                    double timeDuration;
                    _sportTimeExt.GetPeriod(out nPeriod, out timeStart, out timeDuration);
                }
            }

            // The back timer text is cleared only when the timer is stopped with 0 seconds left.
            // Otherwise the text shows the whole seconds left, truncated, so 7.9 shows as "7".
            if (null != _sportTime4)
            {
                double     dLeftTime;
                bool       bIsStop;

                _sportTime4.GetBackTimerInfo(out bIsStop, out dLeftTime);

                if (bIsStop && dLeftTime == 0)
                {
                    titlewnd.SetTextBlockText(s_backtimer, string.Empty);
                }
                else
                {
                    titlewnd.SetTextBlockText(s_backtimer, string.Format("{0}", (int)dLeftTime));
                }
            }

            // On the older path, `IsAdditionTime` drives visibility. On the indexed path,
            // visibility is the timer's visible flag. Both paths enqueue `AddTimeAppearance` when
            // the time becomes visible and `AddTimeDisappearance` when it becomes hidden, and only
            // on the frame where it changes.
            if (0 > _addTimeInd)
            {
                if (null != _sportAdditionTime)
                {
                    _sportAdditionTime.IsAdditionTime(out bool bAdditionTime);
                    lock (_storyboardsQueue)
                    {
                        if (true == bAdditionTime && _bPrevAdditionTime != bAdditionTime)
                        {
                            _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.AddTimeAppearance);
                        }
                        if (false == bAdditionTime && _bPrevAdditionTime != bAdditionTime)
                        {
                            _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.AddTimeDisappearance);
                        }
                    }
                    // The addition time is in seconds and is formatted as "mm:ss", so 95 becomes
                    // "01:35". The maximum is stored for `SetAddTime`, which shows it as "+N".
                    _sportAdditionTime.GetAdditionTime(currTime, out _additionTime, out _maxAdditionTime);
                    _bPrevAdditionTime = bAdditionTime;
                    TimeSpan span = TimeSpan.FromMilliseconds(_additionTime * 1000);
                    titlewnd.AdditionTime = span.Minutes.ToString("00") + ":" + span.Seconds.ToString("00");
                }
            }
            else
            {
                if (null != _sportTimeExt)
                {
                    _sportTimeExt.GetTimeRange(_addTimeInd, out _, out _maxAdditionTime);
                    // The range maximum is divided by 60 before `SetAddTime` shows it, so a range
                    // of 300 gives "+5".
                    _maxAdditionTime /= 60.0;
                    _sportTimeExt.GetTime(_addTimeInd, currTime, out _additionTime, out _, out _, out int nTimerVisible);
                    bool bAdditionTime = nTimerVisible != 0;
                    lock (_storyboardsQueue)
                    {
                        if (true == bAdditionTime && _bPrevAdditionTime != bAdditionTime)
                        {
                            _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.AddTimeAppearance);
                        }
                        if (false == bAdditionTime && _bPrevAdditionTime != bAdditionTime)
                        {
                            _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.AddTimeDisappearance);
                        }
                    }
                    _bPrevAdditionTime = bAdditionTime;
                    TimeSpan span = TimeSpan.FromMilliseconds(_additionTime * 1000);
                    titlewnd.AdditionTime = span.Minutes.ToString("00") + ":" + span.Seconds.ToString("00");
                }
            }
            titlewnd.PeriodNum = nPeriod.ToString();
            // For every period label the window declares, it looks up "Period_{number}_{label}" in
            // the game info table and writes the result into the text block "Period_{label}".
            // Labels without an entry keep their text.
            foreach (string period in titlewnd.PeriodNames)
            {
                string keyString = string.Format("Period_{0}_{1}", nPeriod, period);
                string paramName = string.Format("Period_{0}", period);
                if (_tableManager.GameInfoDict.ContainsKey(keyString))
                {
                    titlewnd.SetTextBlockText(paramName, _tableManager.GameInfoDict[keyString]);
                }
            }
            // Hours are folded into minutes, so a play time of 3725 seconds shows as "62:05"
            // rather than wrapping at 60 minutes.
            TimeSpan timeSpan = TimeSpan.FromMilliseconds(PlayTime * 1000);
            int      nHours   = timeSpan.Hours;
            int      nMinutes = timeSpan.Minutes + (60 * nHours);

            titlewnd.PeriodTimer = nMinutes.ToString("00") + ":" + timeSpan.Seconds.ToString("00");

            // `currTime` is in `DateTime` ticks derived from the wall clock, so this shows the
            // local clock time that belongs to the shot being rendered.
            DateTime tm = new DateTime(currTime);
            titlewnd.LocalTime = tm.ToString("HH:mm");
        }
        #endregion Time part

        #region Goals part
        /// <summary>
        /// Copies the goal strings into the window when they differ or when the window has none
        /// yet. This avoids reassigning the same value on every frame.
        /// </summary>
        private void SetGoals(GoalTitleWindow2 titleWnd, TitleWindowStoryboardTypes currSbType)
        {
            bool bNeedSet = string.IsNullOrEmpty(titleWnd.Team1Goals) || titleWnd.Team1Goals != _titleWindowParams.Team1Goals;
            if (bNeedSet)
            {
                titleWnd.Team1Goals = _titleWindowParams.Team1Goals;
            }

            bNeedSet = string.IsNullOrEmpty(titleWnd.Team2Goals) || titleWnd.Team2Goals != _titleWindowParams.Team2Goals;
            if (bNeedSet)
            {
                titleWnd.Team2Goals = _titleWindowParams.Team2Goals;
            }
        }
                
        #endregion Goals part

        #region Add time part
        /// <summary>
        /// Writes the "+N" maximum only on frame 0 of the addition-time appearance, so the value
        /// stays fixed while the storyboard plays.
        /// </summary>
        private void SetAddTime(GoalTitleWindow2 titleWnd, TitleWindowStoryboardTypes currSbType, int frameNum)
        {
            if (TitleWindowStoryboardTypes.AddTimeAppearance == currSbType && 0 == frameNum)
            {
                titleWnd.MaxAdditionTime = string.Format(@"+{0}", _maxAdditionTime);
            }
        }
        #endregion

        #region Goalkeeper usage part
        /// <summary>
        /// Queues empty-net storyboards when the goalkeeper usage changes. The indicator of the
        /// previous state is hidden first and the indicator of the new state is shown next. For
        /// example, a change from team 1 without a goalkeeper to team 2 without a goalkeeper queues
        /// the team 1 disappearance and then the team 2 appearance.
        /// </summary>
        private void UpdateGoalkeeperUsage()
        {
            if (null != _sportGoalkeeperUsage && !_bStopping)
            {
                _sportGoalkeeperUsage.GetGoalkeeperUsage(out enumGoalkeeperUsage goalkeeperUsage);
                lock (_storyboardsQueue)
                {
                    if (goalkeeperUsage != _goalkeeperUsage)
                    {
                        if (enumGoalkeeperUsage.Team1WithoutGoalkeeper == _goalkeeperUsage && !_storyboardsQueue.Contains(TitleWindowStoryboardTypes.Team1WithoutGoalkeeperDisappearance))
                        {
                            _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.Team1WithoutGoalkeeperDisappearance);
                        }
                        if (enumGoalkeeperUsage.Team2WithoutGoalkeeper == _goalkeeperUsage && !_storyboardsQueue.Contains(TitleWindowStoryboardTypes.Team2WithoutGoalkeeperDisappearance))
                        {
                            _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.Team2WithoutGoalkeeperDisappearance);
                        }
                        if (enumGoalkeeperUsage.Team1WithoutGoalkeeper == goalkeeperUsage && !_storyboardsQueue.Contains(TitleWindowStoryboardTypes.Team1WithoutGoalkeeperAppearance))
                        {
                            _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.Team1WithoutGoalkeeperAppearance);
                        }
                        if (enumGoalkeeperUsage.Team2WithoutGoalkeeper == goalkeeperUsage && !_storyboardsQueue.Contains(TitleWindowStoryboardTypes.Team2WithoutGoalkeeperAppearance))
                        {
                            _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.Team2WithoutGoalkeeperAppearance);
                        }
                        _goalkeeperUsage = goalkeeperUsage;
                    }
                }
            }
        }
        #endregion Goalkeeper usage part

        #region Data processing
        /// <summary>
        /// Compares a fresh penalty count with the last acted-on counts and queues the penalty-box
        /// storyboards that move the display from the old layout to the new one. It then stores the
        /// new counts and `ShowType` for `SetPenaltyParams`.
        /// </summary>
        private void ProcessPenalties()
        {
            if (null != _sportTimePenalty && !_bStopping)
            {
                // The queue lock is taken before `_penLock`, which is the same order the animation
                // path uses when it calls `ProcessPenaltiesOnDisappearance`.
                lock (_storyboardsQueue)
                lock (_penLock)
                {
                    PenaltiesInfo info;
                    FillPenaltyInfo(0, out info);
                    // Only count changes matter here. Time changes with equal counts are shown by
                    // `SetPenaltyParams` without any storyboard.
                    if (info.OwnPenCount == _penInfo.OwnPenCount && info.GstPenCount == _penInfo.GstPenCount)
                    {
                        return;
                    }

                    // The single-box mode shows one team's penalty at a time. With no penalties
                    // left, it hides whichever single box was showing.
                    if (_showPenalty4KHL)
                    {
                        if (0 == info.OwnPenCount && 0 == info.GstPenCount)
                        {
                            info.ShowType = ShowPenaltyType.NoPenalty;
                            if (ShowPenaltyType.OnePenalty_4Own == _penInfo.ShowType)
                            {
                                if (!_storyboardsQueue.Contains(TitleWindowStoryboardTypes.DisappearanceDelete1Team1))
                                {
                                    _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.DisappearanceDelete1Team1);
                                }
                            }
                            else if (ShowPenaltyType.OnePenalty_4Gst == _penInfo.ShowType)
                            {
                                if (!_storyboardsQueue.Contains(TitleWindowStoryboardTypes.DisappearanceDelete1Team2))
                                {
                                    _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.DisappearanceDelete1Team2);
                                }
                            }
                        }
                        else
                        {
                            // A team with no penalties yields the box to the other team, and
                            // otherwise the team with more penalties gets the box. On equal counts
                            // the largest values are compared: for example, own [30, 80] against
                            // guest [20, 90] gives the box to the guest, because 80 < 90.
                            if (0 == info.OwnPenCount)
                            {
                                info.ShowType = ShowPenaltyType.OnePenalty_4Gst;
                            }
                            else if (0 == info.GstPenCount)
                            {
                                info.ShowType = ShowPenaltyType.OnePenalty_4Own;
                            }
                            else if (info.OwnPenCount > info.GstPenCount)
                            {
                                info.ShowType = ShowPenaltyType.OnePenalty_4Own;
                            }
                            else if (info.OwnPenCount < info.GstPenCount)
                            {
                                info.ShowType = ShowPenaltyType.OnePenalty_4Gst;
                            }
                            else if (info.OwnTeamTimes[info.OwnPenCount - 1] < info.GstTeamTimes[info.GstPenCount - 1])
                            {
                                info.ShowType = ShowPenaltyType.OnePenalty_4Gst;
                            }
                            else
                            {
                                info.ShowType = ShowPenaltyType.OnePenalty_4Own;
                            }

                            // The old box is hidden before the new one appears, even when the same
                            // team keeps the box, so the box replays with the new value.
                            if (ShowPenaltyType.OnePenalty_4Own == _penInfo.ShowType)
                            {
                                if (!_storyboardsQueue.Contains(TitleWindowStoryboardTypes.DisappearanceDelete1Team1))
                                {
                                    _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.DisappearanceDelete1Team1);
                                }
                            }
                            else if (ShowPenaltyType.OnePenalty_4Gst == _penInfo.ShowType)
                            {
                                if (!_storyboardsQueue.Contains(TitleWindowStoryboardTypes.DisappearanceDelete1Team2))
                                {
                                    _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.DisappearanceDelete1Team2);
                                }
                            }

                            if (ShowPenaltyType.OnePenalty_4Own == info.ShowType)
                            {
                                if (!_storyboardsQueue.Contains(TitleWindowStoryboardTypes.Delete1Team1))
                                {
                                    _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.Delete1Team1);
                                }
                            }
                            else if (ShowPenaltyType.OnePenalty_4Gst == info.ShowType)
                            {
                                if (!_storyboardsQueue.Contains(TitleWindowStoryboardTypes.Delete1Team2))
                                {
                                    _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.Delete1Team2);
                                }
                            }
                        }
                    }
                    else
                    {
                        // In the all-penalties mode each team is handled separately, from the
                        // change in its count.
                        info.ShowType = (0 == info.OwnPenCount && 0 == info.GstPenCount) ?
                            ShowPenaltyType.NoPenalty : ShowPenaltyType.AllPenalty_NxN;

                        // A rise of one shows box 1 when the count reaches 1 and box 2 when it
                        // reaches 2 or more. A fall to 1 hides box 2 and box 1 and then shows box
                        // 1 again with the remaining value. A fall to 0 hides box 1. A change of
                        // two or more shows or hides both boxes.
                        if (info.GstPenCount != _penInfo.GstPenCount)
                        {
                            int diff = (int)(info.GstPenCount - _penInfo.GstPenCount);
                            if (1 == Math.Abs(diff))
                            {
                                if (info.GstPenCount > _penInfo.GstPenCount)
                                {
                                    if (1 == info.GstPenCount)
                                    {
                                        if (!_storyboardsQueue.Contains(TitleWindowStoryboardTypes.Delete1Team2))
                                        {
                                            _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.Delete1Team2);
                                        }
                                    }
                                    else if (2 <= info.GstPenCount)
                                    {
                                        if (!_storyboardsQueue.Contains(TitleWindowStoryboardTypes.Delete2Team2))
                                        {
                                            _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.Delete2Team2);
                                        }
                                    }
                                }
                                else if (info.GstPenCount < _penInfo.GstPenCount)
                                {
                                    // The three storyboards are queued as one sequence, guarded
                                    // only by the first. This keeps the hide-then-show order
                                    // together in the queue.
                                    if (1 == info.GstPenCount)
                                    {
                                        if (!_storyboardsQueue.Contains(TitleWindowStoryboardTypes.DisappearanceDelete2Team2))
                                        {
                                            _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.DisappearanceDelete2Team2);
                                            _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.DisappearanceDelete1Team2);
                                            _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.Delete1Team2);
                                        }
                                    }
                                    else if (0 == info.GstPenCount)
                                    {
                                        if (!_storyboardsQueue.Contains(TitleWindowStoryboardTypes.DisappearanceDelete1Team2))
                                        {
                                            _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.DisappearanceDelete1Team2);
                                        }
                                    }
                                }
                            }
                            else if (2 <= Math.Abs(diff))
                            {
                                if (info.GstPenCount > _penInfo.GstPenCount)
                                {
                                    if (!_storyboardsQueue.Contains(TitleWindowStoryboardTypes.Delete1Team2))
                                    {
                                        _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.Delete1Team2);
                                    }
                                    if (!_storyboardsQueue.Contains(TitleWindowStoryboardTypes.Delete2Team2))
                                    {
                                        _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.Delete2Team2);
                                    }
                                }
                                else if (info.GstPenCount < _penInfo.GstPenCount)
                                {
                                    if (!_storyboardsQueue.Contains(TitleWindowStoryboardTypes.DisappearanceDelete2Team2))
                                    {
                                        _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.DisappearanceDelete2Team2);
                                    }
                                    if (!_storyboardsQueue.Contains(TitleWindowStoryboardTypes.DisappearanceDelete1Team2))
                                    {
                                        _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.DisappearanceDelete1Team2);
                                    }
                                }
                            }
                        }

                        // The own team follows the same rules as the guest above, using the Team1
                        // storyboard types.
                        if (info.OwnPenCount != _penInfo.OwnPenCount)
                        {
                            int diff = (int)(info.OwnPenCount - _penInfo.OwnPenCount);
                            if (1 == Math.Abs(diff))
                            {
                                if (info.OwnPenCount > _penInfo.OwnPenCount)
                                {
                                    if (1 == info.OwnPenCount)
                                    {
                                        if (!_storyboardsQueue.Contains(TitleWindowStoryboardTypes.Delete1Team1))
                                        {
                                            _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.Delete1Team1);
                                        }
                                    }
                                    else if (2 <= info.OwnPenCount)
                                    {
                                        if (!_storyboardsQueue.Contains(TitleWindowStoryboardTypes.Delete2Team1))
                                        {
                                            _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.Delete2Team1);
                                        }
                                    }
                                }
                                else if (info.OwnPenCount < _penInfo.OwnPenCount)
                                {
                                    if (1 == info.OwnPenCount)
                                    {
                                        if (!_storyboardsQueue.Contains(TitleWindowStoryboardTypes.DisappearanceDelete2Team1))
                                        {
                                            _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.DisappearanceDelete2Team1);
                                            _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.DisappearanceDelete1Team1);
                                            _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.Delete1Team1);
                                        }
                                    }
                                    else if (0 == info.OwnPenCount)
                                    {
                                        if (!_storyboardsQueue.Contains(TitleWindowStoryboardTypes.DisappearanceDelete1Team1))
                                        {
                                            _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.DisappearanceDelete1Team1);
                                        }
                                    }
                                }
                            }
                            else if (2 <= Math.Abs(diff))
                            {
                                if (info.OwnPenCount > _penInfo.OwnPenCount)
                                {
                                    if (!_storyboardsQueue.Contains(TitleWindowStoryboardTypes.Delete1Team1))
                                    {
                                        _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.Delete1Team1);
                                    }
                                    if (!_storyboardsQueue.Contains(TitleWindowStoryboardTypes.Delete2Team1))
                                    {
                                        _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.Delete2Team1);
                                    }
                                }
                                else if (info.OwnPenCount < _penInfo.OwnPenCount)
                                {
                                    if (!_storyboardsQueue.Contains(TitleWindowStoryboardTypes.DisappearanceDelete2Team1))
                                    {
                                        _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.DisappearanceDelete2Team1);
                                    }
                                    if (!_storyboardsQueue.Contains(TitleWindowStoryboardTypes.DisappearanceDelete1Team1))
                                    {
                                        _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.DisappearanceDelete1Team1);
                                    }
                                }
                            }
                        }
                    }

                    // Storing the new counts and type makes the next poll compare against this
                    // state. Without it, the same change would be queued again every 500 ms.
                    _penInfo.ShowType   = info.ShowType;
                    _penInfo.GstPenCount = info.GstPenCount;
                    _penInfo.OwnPenCount = info.OwnPenCount;
                }
            }
        }

        /// <summary>
        /// Queues the hiding of every penalty box that is currently visible, based on the last
        /// `ShowType` and counts. The caller must hold the `_storyboardsQueue` lock, which
        /// `AnimationThread` takes around `NextFrameParams`. The check on `_bStopping` makes a
        /// second call during the same disappearance queue nothing.
        /// </summary>
        private void ProcessPenaltiesOnDisappearance(long currTime)
        {
            if (!_bStopping && null != _sportTimePenalty)
            {
                lock (_penLock)
                {
                    if (ShowPenaltyType.OnePenalty_4Own == _penInfo.ShowType)
                    {
                        if (!_storyboardsQueue.Contains(TitleWindowStoryboardTypes.DisappearanceDelete1Team1))
                        {
                            _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.DisappearanceDelete1Team1);
                        }
                    }
                    else if (ShowPenaltyType.OnePenalty_4Gst == _penInfo.ShowType)
                    {
                        if (!_storyboardsQueue.Contains(TitleWindowStoryboardTypes.DisappearanceDelete1Team2))
                        {
                            _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.DisappearanceDelete1Team2);
                        }
                    }
                    else if (ShowPenaltyType.AllPenalty_NxN == _penInfo.ShowType)
                    {
                        // Counts of 3 or more queue nothing in this branch.
                        if (2 == _penInfo.GstPenCount)
                        {
                            if (!_storyboardsQueue.Contains(TitleWindowStoryboardTypes.DisappearanceDelete2Team2))
                            {
                                _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.DisappearanceDelete2Team2);
                            }
                            if (!_storyboardsQueue.Contains(TitleWindowStoryboardTypes.DisappearanceDelete1Team2))
                            {
                                _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.DisappearanceDelete1Team2);
                            }
                        }
                        else if (1 == _penInfo.GstPenCount)
                        {
                            if (!_storyboardsQueue.Contains(TitleWindowStoryboardTypes.DisappearanceDelete1Team2))
                            {
                                _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.DisappearanceDelete1Team2);
                            }
                        }

                        if (2 == _penInfo.OwnPenCount)
                        {
                            if (!_storyboardsQueue.Contains(TitleWindowStoryboardTypes.DisappearanceDelete2Team1))
                            {
                                _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.DisappearanceDelete2Team1);
                            }
                            if (!_storyboardsQueue.Contains(TitleWindowStoryboardTypes.DisappearanceDelete1Team1))
                            {
                                _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.DisappearanceDelete1Team1);
                            }
                        }
                        else if (1 == _penInfo.OwnPenCount)
                        {
                            if (!_storyboardsQueue.Contains(TitleWindowStoryboardTypes.DisappearanceDelete1Team1))
                            {
                                _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.DisappearanceDelete1Team1);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs when a storyboard reaches frame 0. It rounds the duration up to a whole multiple of
        /// two frame durations, with two as the minimum, and raises the running, stopping or run
        /// event for the appearance, disappearance or idle storyboard.
        /// </summary>
        private void ProcessFirstStoryboardFrame()
        {
            if (0 == _currSbFrame)
            {
                if (_currSbDuration < 2 * Constants.s_frameDuration)
                {
                    _currSbDuration = 2 * Constants.s_frameDuration;
                }

                // The integer cast drops fractional milliseconds first. For example, with a frame
                // duration of d, a storyboard of 5d leaves a residue of d and grows to 6d, while
                // 4d stays as it is.
                int residue = (int)_currSbDuration % (2 * Constants.s_frameDuration);
                if (residue != 0)
                {
                    _currSbDuration += 2 * Constants.s_frameDuration - residue;
                }

                if (TitleWindowStoryboardTypes.AppearanceSb == _currSbType[0])
                {
                    RaiseTitleAnimationRunning();
                }
                else if (TitleWindowStoryboardTypes.DisappearanceSb == _currSbType[0])
                {
                    RaiseTitleAnimationStopping();
                }
                else if (TitleWindowStoryboardTypes.IdleSb == _currSbType[0])
                {
                    RaiseTitleAnimationRun();
                }
            }
        }

        /// <summary>
        /// Moves items from the head of the queue into `sbTypeList` for as long as they match the
        /// predicate, and stops at the first item that does not. Later matching items stay queued.
        /// </summary>
        private void DequeueIf(List<TitleWindowStoryboardTypes> sbTypeList, Predicate<TitleWindowStoryboardTypes> pred)
        {
            while (_storyboardsQueue.Count > 0)
            {
                if (!pred(_storyboardsQueue.Peek()))
                {
                    break;
                }
                sbTypeList.Add(_storyboardsQueue.Dequeue());
            }
        }

        /// <summary>
        /// Pushes the panel data for one player into the window: the score and foul figures from
        /// the runtime info, the player's database columns (null if no player is found) and the
        /// team description. A null window is skipped.
        /// </summary>
        private void UpdateLastPlayerScoreFouls(GoalTitleWindow2 titlewnd, int teamId, int playerId)
        {
            _gameRTInfo.GetPlayerInfo(teamId, playerId, out int score, out int fouls, out int foulsTotal);
            TablesManager.PlayerDesc player = GetPlayerByTeamIdAndButtonId(teamId, playerId);
            _allTeams.TryGetValue(teamId.ToString(), out Dictionary<string, string> teamDescDict);
            titlewnd?.SetLastPlayerParams(teamId, playerId, score, fouls, foulsTotal, (null != player) ? player.KeyValueDict : null, teamDescDict);
        }

        /// <summary>
        /// Advances the last-player panel by one frame and returns what to draw. `bUpdatePayerInfo`
        /// is true only when a new queued event has been taken, which tells the caller to refresh
        /// the player data.
        /// </summary>
        private void NextFrameParams4LP(out TitleWindowStoryboardTypes4LP sbType4LP, out int frameNum4LP, out int teamId4LP, out int playerId4LP, out bool bUpdatePayerInfo)
        {
            bUpdatePayerInfo = false;
            if (_bRunning)
            {
                // Only one queued event is taken per frame. A new event interrupts the running
                // storyboard instead of waiting for it to finish.
                if (_storyboardsQueue4LP.Count > 0)
                {
                    QueuedStoryboard4LP qsb4LP = _storyboardsQueue4LP.Dequeue();

                    int frameNum = 0;
                    if (TitleWindowStoryboardTypes4LP.LastPlayerNone != _currSbType4LP &&
                        TitleWindowStoryboardTypes4LP.LastPlayerIdle != _currSbType4LP)
                    {
                        // The new storyboard starts at the current frame, capped at half of the
                        // previous storyboard's last frame. For example, frame 30 of 50 restarts
                        // at 25, and frame 10 restarts at 10. After none or idle, the new
                        // storyboard starts at 0.
                        frameNum = (_currSbFrame4LP < (_lastSbFrame4LP / 2)) ? _currSbFrame4LP : (_lastSbFrame4LP / 2);
                    }

                    _teamId4LP      = qsb4LP.TeamId;
                    _playerId4LP    = qsb4LP.PlayerId;
                    _currSbType4LP  = qsb4LP.SbType;
                    _currSbFrame4LP = frameNum;
                    // Converts the storyboard duration to a last frame index with integer
                    // division, so a duration of 10.5 frame lengths gives 10.
                    _lastSbFrame4LP = (int)_titleWnds[0].GetStoryboardDuration4LP(qsb4LP.SbType).TotalMilliseconds / Constants.s_frameDuration;
                    bUpdatePayerInfo = true;
                }
                else
                {
                    // With nothing queued, the frame advances to the end. A finished score or foul
                    // storyboard then switches to the idle storyboard with no player, and a
                    // finished idle storyboard switches to none, which ends the panel.
                    if (TitleWindowStoryboardTypes4LP.LastPlayerNone != _currSbType4LP)
                    {
                        if (_currSbFrame4LP < _lastSbFrame4LP)
                        {
                            _currSbFrame4LP++;
                        }
                        else if (TitleWindowStoryboardTypes4LP.LastPlayerIdle != _currSbType4LP)
                        {
                            _teamId4LP      = -1;
                            _playerId4LP    = -1;
                            _currSbType4LP  = TitleWindowStoryboardTypes4LP.LastPlayerIdle;
                            _currSbFrame4LP = 0;
                            _lastSbFrame4LP = (int)_titleWnds[0].GetStoryboardDuration4LP(TitleWindowStoryboardTypes4LP.LastPlayerIdle).TotalMilliseconds / Constants.s_frameDuration;
                        }
                        else
                        {
                            _teamId4LP      = -1;
                            _playerId4LP    = -1;
                            _currSbType4LP  = TitleWindowStoryboardTypes4LP.LastPlayerNone;
                            _currSbFrame4LP = 0;
                            _lastSbFrame4LP = 0;
                        }
                    }
                }

                sbType4LP = _currSbType4LP;
                frameNum4LP = _currSbFrame4LP;
                teamId4LP   = _teamId4LP;
                playerId4LP = _playerId4LP;
            }
            else
            {
                // While the plugin is not running, the queue is drained one item per call and the
                // panel reports none.
                if (_storyboardsQueue4LP.Count > 0)
                {
                    _storyboardsQueue4LP.Dequeue();
                }
                sbType4LP    = TitleWindowStoryboardTypes4LP.LastPlayerNone;
                frameNum4LP  = 0;
                teamId4LP    = -1;
                playerId4LP  = -1;
            }
        }

        /// <summary>
        /// Advances the main storyboard by one frame. When the current storyboard ends, it selects
        /// the next one and returns the storyboard type array with the frame number to draw. The
        /// caller must hold the `_storyboardsQueue` lock. In the `Stopped` state nothing advances.
        /// </summary>
        private void NextFrameParams(out TitleWindowStoryboardTypes[] sbType, out int frameNum)
        {
            if (_bRunning)
            {
                ProcessFirstStoryboardFrame();

                if (TitleWindowStoryboardTypes.Stopped != _currSbType[0])
                {
                    // A storyboard ends when the elapsed frames reach its duration. With a
                    // duration of 6d and a frame duration of d, the switch happens on the call
                    // where the frame index is already 6.
                    if (_currSbFrame * Constants.s_frameDuration >= _currSbDuration)
                    {
                        // Clearing the flag when a goal storyboard ends is what allows
                        // `UpdateScores` to queue the next goal animation.
                        if (_bInGoalProcessing)
                        {
                            if (TitleWindowStoryboardTypes.Goal1Sb == _currSbType[0] || TitleWindowStoryboardTypes.Goal2Sb == _currSbType[0])
                            {
                                _bInGoalProcessing = false;
                            }
                        }

                        // The FIFO is signaled once the appearance storyboard has fully played.
                        if (TitleWindowStoryboardTypes.AppearanceSb == _currSbType[0])
                        {
                            m_regionFifo.ReadyToGoEvent.Set();
                        }

                        // Selection order: an ended disappearance always leads to `Stopped`; an
                        // empty queue leads to idle; otherwise the head of the queue is taken.
                        TitleWindowStoryboardTypes nextSbType = TitleWindowStoryboardTypes.IdleSb;
                        if (0 == _storyboardsQueue.Count && _currSbType[0] != TitleWindowStoryboardTypes.DisappearanceSb)
                        {
                            nextSbType = TitleWindowStoryboardTypes.IdleSb;
                        }
                        else if (_currSbType[0] == TitleWindowStoryboardTypes.DisappearanceSb)
                        {
                            nextSbType = TitleWindowStoryboardTypes.Stopped;
                            // The stop frame is always even and two or three shots back. For
                            // example, shot 101 and shot 100 both stop at frame 98.
                            _fifoPlayer?.StopAtFrame((0 == (_globalShot % 2)) ? (_globalShot - 2) : (_globalShot - 3));
                        }
                        else if (_storyboardsQueue.Count > 0)
                        {
                            nextSbType = _storyboardsQueue.Dequeue();
                        }

                        List<TitleWindowStoryboardTypes> deleteSbTypeList = null;
                        switch (nextSbType)
                        {
                            case TitleWindowStoryboardTypes.Stopped:
                            case TitleWindowStoryboardTypes.AppearanceSb:
                            case TitleWindowStoryboardTypes.IdleSb:
                            case TitleWindowStoryboardTypes.Goal1Sb:
                            case TitleWindowStoryboardTypes.Goal2Sb:
                            case TitleWindowStoryboardTypes.AddTimeAppearance:
                            case TitleWindowStoryboardTypes.AddTimeDisappearance:
                                _currSbDuration = _titleWnds[0].GetStoryboardDuration(nextSbType).TotalMilliseconds;
                                break;
                            // On disappearance, every pending storyboard is dropped and the
                            // penalty boxes still visible are queued for hiding instead.
                            case TitleWindowStoryboardTypes.DisappearanceSb:
                                _storyboardsQueue.Clear();
                                long currTime = _globalShotAncTime + ((long)_globalShot) * Constants.s_frameDuration * 10000;
                                ProcessPenaltiesOnDisappearance(currTime);
                                // Setting this before the check makes the recursive call below
                                // reach this case with `ProcessPenaltiesOnDisappearance` queuing
                                // nothing, so the recursion goes only one level deep.
                                _bStopping = true;
                                // If boxes need hiding, the disappearance storyboard is put back
                                // behind them. The method then recurses to start the first hiding
                                // storyboard at once, because the frame counter still says the
                                // previous storyboard has ended.
                                if (_storyboardsQueue.Count > 0)
                                {
                                    _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.DisappearanceSb);
                                    NextFrameParams(out sbType, out frameNum);
                                    return;
                                }
                                _currSbDuration = _titleWnds[0].GetStoryboardDuration(nextSbType).TotalMilliseconds;
                                break;
                            case TitleWindowStoryboardTypes.Delete1Team1:
                            case TitleWindowStoryboardTypes.Delete1Team2:
                            case TitleWindowStoryboardTypes.Delete2Team1:
                            case TitleWindowStoryboardTypes.Delete2Team2:
                                _currSbDuration = _titleWnds[0].GetStoryboardDuration(nextSbType).TotalMilliseconds;
                                // Consecutive queued show-box storyboards are gathered so they
                                // play together as one multi-element `_currSbType`. All of them
                                // use the duration of the first.
                                deleteSbTypeList = new List<TitleWindowStoryboardTypes>();
                                deleteSbTypeList.Add(nextSbType);
                                DequeueIf(deleteSbTypeList, t =>
                                        (t == TitleWindowStoryboardTypes.Delete1Team1) ||
                                    (t == TitleWindowStoryboardTypes.Delete1Team2) ||
                                    (t == TitleWindowStoryboardTypes.Delete2Team1) ||
                                    (t == TitleWindowStoryboardTypes.Delete2Team2));
                                break;
                            case TitleWindowStoryboardTypes.DisappearanceDelete1Team1:
                            case TitleWindowStoryboardTypes.DisappearanceDelete1Team2:
                            case TitleWindowStoryboardTypes.DisappearanceDelete2Team1:
                            case TitleWindowStoryboardTypes.DisappearanceDelete2Team2:
                                // The hide-box storyboards share a single duration taken from the
                                // window.
                                _currSbDuration = _titleWnds[0].DisappearanceDeleteTeamSbDuration.TotalMilliseconds;
                                deleteSbTypeList = new List<TitleWindowStoryboardTypes>();
                                deleteSbTypeList.Add(nextSbType);
                                DequeueIf(deleteSbTypeList, t =>
                                       (t == TitleWindowStoryboardTypes.DisappearanceDelete1Team1) ||
                                       (t == TitleWindowStoryboardTypes.DisappearanceDelete1Team2) ||
                                       (t == TitleWindowStoryboardTypes.DisappearanceDelete2Team1) ||
                                       (t == TitleWindowStoryboardTypes.DisappearanceDelete2Team2));
                                break;
                        }
                        _currSbFrame = 0;
                        // A single storyboard reuses or shrinks the array to length 1. A group
                        // replaces the array with the gathered types.
                        if (null == deleteSbTypeList)
                        {
                            if (_currSbType.Length > 1)
                            {
                                _currSbType = new TitleWindowStoryboardTypes[1];
                            }
                            _currSbType[0] = nextSbType;
                        }
                        else
                        {
                            _currSbType = deleteSbTypeList.ToArray();
                        }
                    }
                    else
                    {
                        _currSbFrame++;
                    }
                }
            }

            frameNum = _currSbFrame;
            sbType   = _currSbType;
        }

        /// <summary>
        /// Waits for a free FIFO buffer and assigns the next shot number. The wait returns when the
        /// free event or the stop event is set, and a stop ends the loop with a null buffer. The
        /// shot number is incremented even then.
        /// </summary>
        private void NextBuffer(out int globalShot, out byte[] buffer)
        {
            // The FIFO lock is held during the wait, so other animation threads block here until a
            // buffer frees up or the stop event is set.
            lock (m_regionFifo)
            {
                buffer = null;
                do
                {
                    m_regionFifo.GetFreeBuffer(out buffer);

                    if (null == buffer)
                    {
                        // `WaitAny` returns the index of the signaled handle. Index 0, a free
                        // buffer, retries `GetFreeBuffer`, and index 1, the stop event, gives up.
                        if (0 != WaitHandle.WaitAny(_waitHandles))
                        {
                            break;
                        }
                    }
                } while (null == buffer);

                globalShot = ++_globalShot;
            }
        }

        /// <summary>
        /// Reloads players and teams from the database. When groups and player selection are both
        /// enabled and a data object is set, it also fetches this plugin's player selection, and
        /// then builds the per-slot player parameters into `xamlParams`.
        /// </summary>
        private void LoadPlayers(Dictionary<string, string> xamlParams)
        {
            List<PlayerDesc> selectedPlayers4CurrentPlugin = new List<PlayerDesc>();
            _tableManager.LoadPlayersInfo();
            _tableManager.GetTeamsInfoWithIDs(_allTeams);
            _tableManager.GetPlayersWithTeamIds(_allPlayers);
            if (_titleDataObject != null && _bUseGroups && _bUsePlayerSelection)
            {
                _titleDataObject.GetSelectedPlayers(selectedPlayers4CurrentPlugin, typeof(GoalTitlePlugin), _guidSelectionID);
            }
            PreparePlayersParams4Xaml(_allPlayers, xamlParams, selectedPlayers4CurrentPlugin);
        }

        private void PreparePlayersParams4Xaml(
            Dictionary<string, List<TablesManager.PlayerDesc>>  allPlayers,
            Dictionary<string, string>                          xamlPlayersParams,
            List<PlayerDesc>                                    selectedPlayers4CurrentPlugin)
        {
            CreatePlayersProjection(allPlayers, selectedPlayers4CurrentPlugin);

            AddPlayerParams4XamlByTeam(Constants.s_team1XamlId, _team1ProjectedPlayer, xamlPlayersParams);
            AddPlayerParams4XamlByTeam(Constants.s_team2XamlId, _team2ProjectedPlayer, xamlPlayersParams);
        }

        /// <summary>
        /// With groups enabled, it rebuilds both team projections from scratch. When groups are
        /// disabled, it leaves the projection dictionaries as they are.
        /// </summary>
        private void CreatePlayersProjection(
             Dictionary<string, List<TablesManager.PlayerDesc>> allPlayers,
             List<PlayerDesc>                                   selectedPlayers4CurrentPlugin)
        {
            if (_bUseGroups)
            {
                _team1ProjectedPlayer.Clear();
                _team2ProjectedPlayer.Clear();

                // Groups are processed in file order. A slot taken by an earlier group is not
                // overwritten by a later one.
                foreach (GroupDesc group in _groups)
                {
                    CreateTeamPlayersProjection4Group(Constants.s_team1BaseId,
                        group, allPlayers, selectedPlayers4CurrentPlugin, _team1ProjectedPlayer);

                    CreateTeamPlayersProjection4Group(Constants.s_team2BaseId,
                        group, allPlayers, selectedPlayers4CurrentPlugin, _team2ProjectedPlayer);
                }
            }
        }

        /// <summary>
        /// Assigns this group's players to consecutive slots from `group.Min` up to `group.Max`.
        /// Teams that are missing from `allPlayers` are skipped.
        /// </summary>
        private void CreateTeamPlayersProjection4Group(
            string                                              teamBaseId,
            GroupDesc                                           group,
            Dictionary<string, List<TablesManager.PlayerDesc>>  allPlayers,
            List<PlayerDesc>                                    selectedPlayers4CurrentPlugin,
            Dictionary<int, TablesManager.PlayerDesc>           projectedPlayers)
        {
            if (allPlayers.TryGetValue(teamBaseId, out List<TablesManager.PlayerDesc> teamPlayers))
            {
                IEnumerable<TablesManager.PlayerDesc> groupPlayers = GetGroupPlayers(
                    teamBaseId, teamPlayers, selectedPlayers4CurrentPlugin, group);
                int playerNum = group.Min;
                // Sorted groups skip the first `SortedStartPos` players of the sorted list.
                // Filtered groups, where `Sorted` is 0, start from the first match.
                foreach (TablesManager.PlayerDesc player in 0 == group.Sorted ? groupPlayers : Enumerable.Skip(groupPlayers, group.SortedStartPos))
                {
                    if (!projectedPlayers.ContainsKey(playerNum))
                    {
                        projectedPlayers.Add(playerNum, player);
                    }

                    // The check uses the slot number before it is incremented. With Min 1 and Max
                    // 3, slots 1, 2 and 3 are filled and the loop stops after slot 3.
                    if (playerNum++ >= group.Max)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Picks a team's candidates for a group. A positive `Sorted` orders them ascending by the
        /// integer value of the group's column, and a negative one orders them descending. A value
        /// of 0 instead keeps players whose column value wholly matches the group's regex. If
        /// selection is enabled, the result is limited to the selected players.
        /// </summary>
        private IEnumerable<TablesManager.PlayerDesc> GetGroupPlayers(
            string                              teamBaseId,
            List<TablesManager.PlayerDesc>      teamPlayers,
            List<PlayerDesc>                    selectedPlayers,
            GroupDesc                           group)
        {
            IEnumerable<TablesManager.PlayerDesc> projectedPlayers;
            if (0 != group.Sorted)
            {
                Func<TablesManager.PlayerDesc, int> functor = (TablesManager.PlayerDesc pd) =>
                {
                    pd.KeyValueDict.TryGetValue(group.ColumnName, out string desc);
                    // A missing or non-numeric column value parses as 0, so such players sort
                    // among the zeros.
                    int.TryParse(desc, out int num);
                    return num;
                };

                projectedPlayers = group.Sorted > 0 ? Enumerable.OrderBy(teamPlayers, functor) : Enumerable.OrderByDescending(teamPlayers, functor);
            }
            else
            {
                projectedPlayers = Enumerable.Where(teamPlayers,
                    (TablesManager.PlayerDesc p) =>
                    {
                        if (p.KeyValueDict.TryGetValue(group.ColumnName, out string value))
                        {
                            Match m = new Regex(group.ColumnValue).Match(value);
                            // The regex must cover the whole value: pattern "1" finds "1" in "12",
                            // but since "1" differs from "12" that player is rejected.
                            if (m.Success && m.Value == value)
                            {
                                return true;
                            }
                        }
                        return false;
                    });
            }

            if (_bUsePlayerSelection)
            {
                projectedPlayers = Enumerable.Where(
                    projectedPlayers,
                    (TablesManager.PlayerDesc p) =>
                    {
                        // Selected players are matched by team base id and by the player's Number
                        // column compared as text.
                        return selectedPlayers.Find(sp => sp.TeamId.ToString() == teamBaseId && sp.PlayerNumber.ToString() == p.Number) != null;
                    });
            }

            return projectedPlayers;
        }

        /// <summary>
        /// Adds one XAML parameter per projected slot and player column. Names that are already
        /// present keep their earlier values.
        /// </summary>
        private void AddPlayerParams4XamlByTeam(
            string                                              teamXamlId,
            Dictionary<int, TablesManager.PlayerDesc>           projectedPlayers,
            Dictionary<string, string>                          xamlPlayersParams)
        {
            foreach (KeyValuePair<int, TablesManager.PlayerDesc> nump in projectedPlayers)
            {
                foreach (KeyValuePair<string, string> kvPlayer in nump.Value.KeyValueDict)
                {
                    string paramName = string.Format(s_playerParamTemplate, teamXamlId, nump.Key, kvPlayer.Key);
                    if (!xamlPlayersParams.ContainsKey(paramName))
                    {
                        TitleWindowHelper.AddXamlParam(this, _titleWnds[0], xamlPlayersParams, paramName, kvPlayer.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the database row for a team and button. The default match is the `ButtonId`
        /// column. When the extended player-info interface is available, it first maps the button
        /// to the player's number and then matches the `Number` column instead. If that mapping
        /// throws, the `ButtonId` match is kept.
        /// </summary>
        private TablesManagerNS.TablesManager.PlayerDesc GetPlayerByTeamIdAndButtonId(int teamId, int playerId)
        {
            List<TablesManager.PlayerDesc> playersByTeam;
            if (!_allPlayers.TryGetValue(teamId.ToString(), out playersByTeam))
            {
                return null;
            }

            string paramName = s_playerButtonIdParamName;
            string paramValue = playerId.ToString();

            lock(_slSportPlayerInfoLock)
            {
                if (_slSportPlayerInfo is SLSportTimeLib.ISLSportPlayerInfo2 slSportPlayerInfo2)
                {
                    // Team 1 is passed as 1, and every other team id is passed as 0.
                    int intTeamId = teamId == 1 ? 1 : 0;
                    try
                    {
                        slSportPlayerInfo2.GetPlayerInfo(intTeamId, playerId, 0, out string numberString);
                        paramName       = s_playerNumberParamName;
                        paramValue      = numberString;
                    }
                    catch
                    {}
                }
            }

            return playersByTeam.Find(pd =>
            {
                return pd.KeyValueDict.TryGetValue(paramName, out string value) && value == paramValue;
            });
        }

        /// <summary>
        /// Adds all numeric parts of an underscore-separated score string to the shortcut goals.
        /// For example, "1_2_0" with 1 future goal gives 4. Parts that are not numbers are ignored,
        /// and a null or empty string gives just the future goals.
        /// </summary>
        private int GetTotalScore(string scoreStr, int nFutureGoals)
        {
            int totalScore = nFutureGoals;
            if (string.IsNullOrEmpty(scoreStr))
            {
                return totalScore;
            }

            string[] scores = scoreStr.Split('_');
            foreach (var score in scores)
            {
                int intScore = 0;
                if (int.TryParse(score, out intScore))
                {
                    totalScore += intScore;
                }
            }
            return totalScore;
        }

        /// <summary>
        /// Recomputes both totals and stores each changed one together with the shot on which it
        /// changed. A goal storyboard is queued only when the score rises, a previous score
        /// existed, the same storyboard is not already queued, and no goal animation is pending.
        /// </summary>
        private void UpdateScores()
        {
            _tableManager.GetTeamsGoals(out string team1Goals, out string team2Goals);

            // A score that cannot be parsed, including the empty string before the first load,
            // becomes -1, so any real total counts as a change.
            if (!int.TryParse(_titleWindowParams.Team1Goals, out int currGoals4Team1))
            {
                currGoals4Team1 = -1;
            }
            if (!int.TryParse(_titleWindowParams.Team2Goals, out int currGoals4Team2))
            {
                currGoals4Team2 = -1;
            }

            int newGoals4Team1 = GetTotalScore(team1Goals, _nFutureGoal4Team1);
            int newGoals4Team2 = GetTotalScore(team2Goals, _nFutureGoal4Team2);

            if (newGoals4Team1 != currGoals4Team1)
            {
                // The flag is true when no score string existed yet. On the first load the score
                // is therefore set without playing a goal animation.
                bool bScoreExist = string.IsNullOrEmpty(_titleWindowParams.Team1Goals);
                _titleWindowParams.Team1Goals = newGoals4Team1.ToString();
                _titleWindowParams.Team1GoalChangedShot = _globalShot;
                lock (_storyboardsQueue)
                {
                    if (!bScoreExist && !_storyboardsQueue.Contains(TitleWindowStoryboardTypes.Goal1Sb) &&
                        newGoals4Team1 > currGoals4Team1 && !_bInGoalProcessing)
                    {
                        _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.Goal1Sb);
                        _bInGoalProcessing = true;
                    }
                }
            }

            if (newGoals4Team2 != currGoals4Team2)
            {
                bool bScoreExist = string.IsNullOrEmpty(_titleWindowParams.Team2Goals);
                _titleWindowParams.Team2Goals = newGoals4Team2.ToString();
                _titleWindowParams.Team2GoalChangedShot = _globalShot;
                lock (_storyboardsQueue)
                {
                    if (!bScoreExist && !_storyboardsQueue.Contains(TitleWindowStoryboardTypes.Goal2Sb) &&
                        newGoals4Team2 > currGoals4Team2 && !_bInGoalProcessing)
                    {
                        _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.Goal2Sb);
                        _bInGoalProcessing = true;
                    }
                }
            }
        }

        private enum enumUpdationType
        {
            None,
            Score,
            Fouls
        }

        /// <summary>
        /// Handles at most one changed counter per call, checked in this order: team 1 score, team
        /// 2 score, team 1 fouls, team 2 fouls. It returns true after handling one, so
        /// `UpdateThread` calls it repeatedly until every counter matches.
        /// </summary>
        private bool UpdateGameRuntimeInformation()
        {
            lock(_slSportPlayerInfoLock)
            {
                if (_slSportPlayerInfo == null)
                {
                    return false;
                }

                // Version counters change whenever the stored info changes. Comparing them with
                // the stored copies avoids reading the full player data on each poll.
                _slSportPlayerInfo.GetScoreInfoVersion(s_team1Id, out uint team1ScoresInfoVersion);
                _slSportPlayerInfo.GetScoreInfoVersion(s_team2Id, out uint team2ScoresInfoVersion);
                _slSportPlayerInfo.GetFoulsInfoVersion(s_team1Id, out uint team1FoulsInfoVersion);
                _slSportPlayerInfo.GetFoulsInfoVersion(s_team2Id, out uint team2FoulsInfoVersion);

                int nButtonInd = 0;
                int nScore     = 0;
                int nFouls     = 0;
                int nFoulsTotal = 0;
                int nTeamId = 0;
                enumUpdationType updationType = enumUpdationType.None;

                // The stored version is taken from the detail call rather than from the query
                // above it. A panel storyboard is queued only when the `GameRuntimeInfo` setter
                // reports a change.
                if (_gameRTInfo.Team1ScoresInfoVersion != team1ScoresInfoVersion)
                {
                    _slSportPlayerInfo.GetLastPlayerScore(s_team1Id, out nButtonInd, out nScore, out uint scoreInfoVersion);
                    _gameRTInfo.Team1ScoresInfoVersion = scoreInfoVersion;
                    nTeamId = s_team1Id;
                    if (_gameRTInfo.SetTeam1PlayerScore(nButtonInd, nScore))
                    {
                        updationType = enumUpdationType.Score;
                    }
                    _logger?.LogText(string.Format("{0}: Team1ScoreInfo has changed. TeamId = {1}, buttonInd = {2}, score = {3}, scoreInfoVersion = {4}",
                                                    GetType().Name, nTeamId, nButtonInd, nScore, scoreInfoVersion));
                }
                else if (_gameRTInfo.Team2ScoresInfoVersion != team2ScoresInfoVersion)
                {
                    _slSportPlayerInfo.GetLastPlayerScore(s_team2Id, out nButtonInd, out nScore, out uint scoreInfoVersion);
                    _gameRTInfo.Team2ScoresInfoVersion = scoreInfoVersion;
                    nTeamId = s_team2Id;
                    if (_gameRTInfo.SetTeam2PlayerScore(nButtonInd, nScore))
                    {
                        updationType = enumUpdationType.Score;
                    }
                    _logger?.LogText(string.Format("{0}: Team2ScoreInfo has changed. TeamId = {1}, buttonInd = {2}, score = {3}, scoreInfoVersion = {4}",
                                                    GetType().Name, nTeamId, nButtonInd, nScore, scoreInfoVersion));
                }
                else if (_gameRTInfo.Team1FoulsInfoVersion != team1FoulsInfoVersion)
                {
                    _slSportPlayerInfo.GetLastPlayerFoulsPeriod(s_team1Id, out nButtonInd, out nFouls, out uint foulsInfoVersion);
                    _slSportPlayerInfo.GetPlayerFoulsTotal(s_team1Id, nButtonInd, out nFoulsTotal);
                    _gameRTInfo.Team1FoulsInfoVersion = foulsInfoVersion;
                    nTeamId = s_team1Id;
                    if (_gameRTInfo.SetTeam1PlayerFoul(nButtonInd, nFouls, nFoulsTotal))
                    {
                        updationType = enumUpdationType.Fouls;
                    }
                    _logger?.LogText(string.Format("{0}: Team1FoulsInfo has changed. TeamId = {1}, buttonInd = {2}, fouls = {3}, foulsTotal = {4}, scoreInfoVersion = {5}",
                                                    GetType().Name, nTeamId, nButtonInd, nFouls, nFoulsTotal, foulsInfoVersion));
                }
                else if (_gameRTInfo.Team2FoulsInfoVersion != team2FoulsInfoVersion)
                {
                    _slSportPlayerInfo.GetLastPlayerFoulsPeriod(s_team2Id, out nButtonInd, out nFouls, out uint foulsInfoVersion);
                    _slSportPlayerInfo.GetPlayerFoulsTotal(s_team2Id, nButtonInd, out nFoulsTotal);
                    _gameRTInfo.Team2FoulsInfoVersion = foulsInfoVersion;
                    nTeamId = s_team2Id;
                    if (_gameRTInfo.SetTeam2PlayerFoul(nButtonInd, nFouls, nFoulsTotal))
                    {
                        updationType = enumUpdationType.Fouls;
                    }
                    _logger?.LogText(string.Format("{0}: Team2FoulsInfo has changed. TeamId = {1}, buttonInd = {2}, fouls = {3}, foulsTotal = {4}, scoreInfoVersion = {5}",
                                                    GetType().Name, nTeamId, nButtonInd, nFouls, nFoulsTotal, foulsInfoVersion));
                }
                else
                {
                    return false;
                }

                // Taking the panel queue's own lock matches the lock that `AnimationThread` holds
                // while draining the queue.
                lock (_storyboardsQueue4LP)
                {
                    if (enumUpdationType.Fouls == updationType)
                    {
                        _storyboardsQueue4LP.Enqueue(new QueuedStoryboard4LP(TitleWindowStoryboardTypes4LP.LastPlayerFouls, nTeamId, nButtonInd));
                    }
                    else if (enumUpdationType.Score == updationType)
                    {
                        _storyboardsQueue4LP.Enqueue(new QueuedStoryboard4LP(TitleWindowStoryboardTypes4LP.LastPlayerScore, nTeamId, nButtonInd));
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Records the current player count and all four version counters without queuing anything.
        /// Events that happened before the start therefore do not appear as new last-player
        /// animations.
        /// </summary>
        private void LoadGameRuntimeInformation()
        {
            lock(_slSportPlayerInfoLock)
            {
                if (_slSportPlayerInfo == null)
                {
                    return;
                }

                _slSportPlayerInfo.GetMaxNumPlayers(out int maxPlayersNumber);
                _gameRTInfo.SetPlayersNumber(maxPlayersNumber);

                _slSportPlayerInfo.GetScoreInfoVersion(s_team1Id, out uint infoVersion);
                _gameRTInfo.Team1ScoresInfoVersion  = infoVersion;

                _slSportPlayerInfo.GetScoreInfoVersion(s_team2Id, out infoVersion);
                _gameRTInfo.Team2ScoresInfoVersion  = infoVersion;

                _slSportPlayerInfo.GetFoulsInfoVersion(s_team1Id, out infoVersion);
                _gameRTInfo.Team1FoulsInfoVersion   = infoVersion;

                _slSportPlayerInfo.GetFoulsInfoVersion(s_team2Id, out infoVersion);
                _gameRTInfo.Team2FoulsInfoVersion   = infoVersion;
            }
        }
        #endregion Data processing

        #region Plugin implementation
        /// <summary>
        /// Allocates one window slot per processor thread. `InitializeTitleWndInternal` fills the
        /// slots later.
        /// </summary>
        protected override void InitializeInternal(int processorsNum, int fifoSize)
        {
            _titleWnds = new GoalTitleWindow2[processorsNum];

            InitSportPlayerInfo();
        }

        protected override void DeinitializeInternal()
        {
            _titleWnds = null;
            DeinitSportPlayerInfo();
        }

        /// <summary>
        /// Renders one frame on this thread's window and then reschedules itself on the thread's
        /// dispatcher until the main storyboard reaches `Stopped` or the plugin stops running.
        /// </summary>
        protected override unsafe void AnimationThread(int threadNum)
        {
            byte[]                          buffer;
            TitleWindowStoryboardTypes[]    sbType;
            int                             globalShot;
            TitleWindowStoryboardTypes4LP   sbType4LP;
            int                             frameNum;
            int                             frameNum4LP; // for last player
            int                             teamId4LP;   // for last player
            int                             playerId4LP; // for last player
            bool                            bUpdatePayerInfo; // for last player

            // The order inside the lock matters: both storyboard states advance before the shot
            // number is taken, so shot numbers and frames stay in one sequence across threads.
            lock(_nextLock)
            {
                lock (_storyboardsQueue4LP)
                {
                    NextFrameParams4LP(out sbType4LP, out frameNum4LP, out teamId4LP, out playerId4LP, out bUpdatePayerInfo);
                }
                lock (_storyboardsQueue)
                {
                    NextFrameParams(out sbType, out frameNum);
                }
                NextBuffer(out globalShot, out buffer);
            }

            // A null buffer means the stop event was set. Nothing is rendered, but the
            // rescheduling check below still runs.
            if (null != buffer)
            {
                m_renderTargerBMPs[threadNum].Clear();
                if (null != _sportTime)
                {
                    // The time shift moves the displayed clock and penalties back or forward by
                    // whole shots, and the result is converted from milliseconds to ticks. For
                    // example, with a shift of 2, shot 100 uses the time of shot 98.
                    long currTime = _globalShotAncTime + (((long)(globalShot - _nTimeShift)) * Constants.s_frameDuration * 10000);
                    SetPenaltyParams(_titleWnds[threadNum], currTime);
                    SetTimeParams(_titleWnds[threadNum], currTime);
                }
                SetAddTime(_titleWnds[threadNum], sbType[0], frameNum);
                SetGoals(_titleWnds[threadNum], sbType[0]);
                // Player data is refreshed for a new event, or when the window currently shows a
                // different player from the one requested.
                if (bUpdatePayerInfo || _titleWnds[threadNum].IsAnotherLastPlayer(teamId4LP, playerId4LP))
                {
                    UpdateLastPlayerScoreFouls(_titleWnds[threadNum], teamId4LP, playerId4LP);
                }
                _titleWnds[threadNum].SetAnimationFrame4LP(sbType4LP, frameNum4LP);
                _titleWnds[threadNum].SetAnimationFrame(sbType, frameNum);
                m_titleWndCtrls[threadNum].UpdateLayout();
                m_renderTargerBMPs[threadNum].Render(m_titleWndCtrls[threadNum]);
                // The buffer is pinned so the bitmap pixels can be copied into it directly. The
                // stride is width × `_bpps` and the total size is width × height × `_bpps`.
                fixed (byte* pBuffer = buffer)
                {
                    m_renderTargerBMPs[threadNum].CopyPixels(new Int32Rect(0, 0, (int)_width, (int)_height), (IntPtr)pBuffer, (int)(_width * _height * _bpps), (int)(_width * _bpps));
                }
                m_regionFifo.AddReadyBuffer(buffer, globalShot);

                // Once every 50 shots (49, 99, ...), the expected time of the shot is compared
                // with the wall clock. A lag of more than two frame lengths moves the anchor
                // forward.
                if ((globalShot % 50) == (50 - 1))
                {
                    long currTime = DateTime.Now.Ticks;
                    long busyTime = _globalShotAncTime + (((long)globalShot)*Constants.s_frameDuration*10000);
                    int  unbusyTime = 2 * Constants.s_frameDuration*10000;
                    if (currTime > busyTime + unbusyTime)
                    {
                        // The anchor moves by whole multiples of two frame lengths. For example, a
                        // lag of 5 frame lengths moves it by 4, and a lag of 3 moves it by 2.
                        _globalShotAncTime += (currTime - busyTime)/ unbusyTime * unbusyTime;
                    }
                }
            }
            if (TitleWindowStoryboardTypes.Stopped != sbType[0] && _bRunning)
            {
                // `BeginInvoke` queues the next frame on the current thread's dispatcher rather
                // than recursing on the stack.
                Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                                                        {
                                                            AnimationThread(threadNum);
                                                        }));
            }
        }

        /// <summary>
        /// Creates and loads one title window from the configured XAML and takes its user control
        /// for rendering. An index outside the window count, a missing XAML file or a missing
        /// control raises an exception.
        /// </summary>
        protected override void InitializeTitleWndInternal(int titleWndNum)
        {
            if (titleWndNum < 0 || titleWndNum >= m_titleWndsCount)
            {
                throw new IndexOutOfRangeException(string.Format(@"{0}::InitializeTitleWndInternal titleWndNum out of range ({1})", GetType().Name, titleWndNum));
            }

            _titleWnds [titleWndNum] = new GoalTitleWindow2(this);
            if (null == _titleWnds[titleWndNum])
            {
                throw new OutOfMemoryException(string.Format(@"{0}::InitializeTitleWndInternal Unable to allocate title window", GetType().Name));
            }
            _titleWnds[titleWndNum].SetLogger(_logger);

            string xamlFile     = GetFullPath(_xamlFile);
            if (string.IsNullOrEmpty(xamlFile))
            {
                throw new InvalidOperationException(string.Format(@"{0}::InitializeTitleWndInternal Xaml file isn't selected", GetType().Name));
            }
            _titleWnds[titleWndNum].LoadXaml(xamlFile);

            _titleWnds[titleWndNum].GetUserControl(ref m_titleWndCtrls[titleWndNum]);
            if (null == m_titleWndCtrls[titleWndNum])
            {
                throw new InvalidOperationException(string.Format(@"{0}::InitializeTitleWndInternal Unable to initialize title window in goal title plug-in.", GetType().Name));
            }

            // The FIFO size is clamped to the range 4..10, so a value of 0 read from an old
            // project becomes 4 and a value of 12 becomes 10.
            if (_nFifoSize < s_nMinFifoSize)
            {
                _fifoSize = s_nMinFifoSize;
            }
            else if (_nFifoSize > s_nMaxFifoSize)
            {
                _fifoSize = s_nMaxFifoSize;
            }
            else
            {
                _fifoSize = _nFifoSize;
            }
        }

        protected override void DeinitializeTitleWndInternal(int titleWndNum)
        {
            _titleWnds[titleWndNum]  = null;
        }

        /// <summary>
        /// Polls the data sources every 500 ms until the stop event is set. Each round updates the
        /// scores, penalties and goalkeeper usage, and then drains all changed player-info
        /// counters. A `TimeoutException` restarts the loop, and other exceptions leave it.
        /// </summary>
        protected override void UpdateThread()
        {
            do
            {
                try
                {
                    UpdateScores();
                    ProcessPenalties();
                    UpdateGoalkeeperUsage();
                    while (UpdateGameRuntimeInformation()) {}

                    if (_updateThreadStopEvent.WaitOne(s_updateTimeout))
                    {
                        break;
                    }
                }
                catch (TimeoutException)
                {}
            } while (true);
        }

        /// <summary>
        /// Prepares the data sources before the update thread starts. Groups are loaded first
        /// because the player projection inside `LoadDataBase` needs them.
        /// </summary>
        protected override void StartDataUpdating()
        {
            // A group file that fails to load is only logged. Loading then continues with whatever
            // is in `_groups`, because `LoadGroups` clears the list before it parses.
            if (!string.IsNullOrEmpty(_szGroupsFile))
            {
                try
                {
                    LoadGroups(GetFullPath(_szGroupsFile), _groups);
                }
                catch (TitlePluginException ex)
                {
                    _logger?.LogText(string.Format("Unable to load group file. File name: {0}.\n Exception: {1}", _szGroupsFile, ex.ToString()));
                }
            }

            _tableManager.DataBaseAddress = m_dataBaseAddress;
            _tableManager.CreateDatabaseMgr();
            _nFutureGoal4Team1 = 0;
            _nFutureGoal4Team2 = 0;
            _bInGoalProcessing = false;
            LoadDataBase();
            // The order matters here: the counter snapshot prevents old events from animating, and
            // the initial `UpdateScores` runs while the scores are still empty, so the current
            // score appears without a goal animation.
            LoadGameRuntimeInformation();
            UpdateScores();
            StartUpdate();
        }

        protected override void StopDataUpdating()
        {
            try
            {
                StopUpdate();
                _tableManager.FreeDatabaseMgr();
            }
            catch
            {}
        }

        /// <summary>
        /// Resets the storyboard and penalty state for a new run and anchors shot 0 to the current
        /// time.
        /// </summary>
        protected override void StartInternal()
        {
            // This array order, with the free-buffer event first and the stop event second, is the
            // one `NextBuffer` expects.
            _waitHandles = new WaitHandle[] { m_regionFifo.HasFreeEvent, m_animationStopEvent };
            GetTimeIndicies();
            _bInGoalProcessing      = false;
            _nFutureGoal4Team1      = 0;
            _nFutureGoal4Team2      = 0;
            _penInfo.ShowType       = ShowPenaltyType.NoPenalty;
            _penInfo.GstPenCount    = 0;
            _penInfo.OwnPenCount    = 0;
            _storyboardsQueue.Clear();
            _storyboardsQueue4LP.Clear();
            _bStopping              = false;
            _globalShotAncTime      = DateTime.Now.Ticks;
            // Window 0 supplies the appearance duration. If it is missing, the storyboard fields
            // keep their previous values.
            if (null != _titleWnds[0])
            {
                _currSbType     = new TitleWindowStoryboardTypes[] { TitleWindowStoryboardTypes.AppearanceSb };
                _currSbFrame    = 0;
                _currSbDuration = _titleWnds[0].AppearanceSbDuration.TotalMilliseconds;
            }
            _bStarted = true;
        }

        /// <summary>
        /// Stopping only queues the disappearance storyboard. `NextFrameParams` plays it after the
        /// queued penalty-box hiding and then moves to `Stopped`.
        /// </summary>
        protected override void StopInternal()
        {
            lock (_storyboardsQueue)
            {
                _storyboardsQueue.Enqueue(TitleWindowStoryboardTypes.DisappearanceSb);
            }
        }

        protected override void AbortInternal()
        {
            _bStarted = false;
        }

        protected override void ShowConfigDialogInternal(Window owner, out bool bOK)
        {
            bOK = true;
            // While the plugin has been started, the dialog is not shown and `bOK` stays true.
            if (_bStarted)
            {
                return;
            }

            GoalTitlePluginConfigDialog dlg = new GoalTitlePluginConfigDialog
            {
                XamlFile            = GetFullPath(_xamlFile),
                DatabaseAddr        = m_dataBaseAddress,
                GroupsFile          = GetFullPath(_szGroupsFile),
                SelectionTitle      = _szTitle,
                UseGroups           = _bUseGroups,
                UsePlayerSelection  = _bUsePlayerSelection,
                MaxPlayersCount     = _nMaxPlayersCount,
                UseGoalShortCuts    = _useGoalShortCuts,
                ShowPenalty4KHL     = _showPenalty4KHL,
                FifoSize            = _nFifoSize,
                TimeShift           = _nTimeShift,
                Plugin              = this,
                Owner               = owner,
            };

            // A null dialog result counts as cancel. On OK, file paths are stored relative to the
            // project path.
            bOK = dlg.ShowDialog() ?? false;
            if (bOK)
            {
                _xamlFile           = MakeRelativePath(m_projectPath, dlg.XamlFile);
                m_bUseDefaultFile   = dlg.UseDefaultXaml;
                m_dataBaseAddress   = dlg.DatabaseAddr;
                _szGroupsFile       = MakeRelativePath(m_projectPath, dlg.GroupsFile);
                _szTitle            = dlg.SelectionTitle;
                _bUseGroups         = dlg.UseGroups;
                _bUsePlayerSelection= dlg.UsePlayerSelection;
                _nMaxPlayersCount   = dlg.MaxPlayersCount;
                _useGoalShortCuts   = dlg.UseGoalShortCuts;
                _showPenalty4KHL    = dlg.ShowPenalty4KHL;
                // The FIFO size is clamped to 4..10 and the time shift to -10..10. For example,
                // entering 15 stores 10 and entering -12 stores -10.
                if (dlg.FifoSize < s_nMinFifoSize)
                {
                    _nFifoSize = s_nMinFifoSize;
                }
                else if (dlg.FifoSize > s_nMaxFifoSize)
                {
                    _nFifoSize = s_nMaxFifoSize;
                }
                else
                {
                    _nFifoSize = dlg.FifoSize;
                }

                if (dlg.TimeShift < s_nMinTimeShift)
                {
                    _nTimeShift =  s_nMinTimeShift;
                }
                else if (dlg.TimeShift > s_nMaxTimeShift)
                {
                    _nTimeShift = s_nMaxTimeShift;
                }
                else
                {
                    _nTimeShift = dlg.TimeShift;
                }
            }
        }

        protected override void ShowRunTimeConfigDialogInternal(Window owner, bool bOnStart, out bool bOk)
        {
            bOk = true;
        }

        /// <summary>
        /// Writes every setting as a string attribute. Booleans use `bool.ToString`, which gives
        /// "True" or "False", and `bool.TryParse` in `LoadInternal` accepts both.
        /// </summary>
        protected override void SaveInternal(XmlElement pluginElement)
        {
            if (null == pluginElement)
            {
                throw new ArgumentNullException("pluginElement");
            }

            pluginElement.SetAttribute(s_xamlFile,              _xamlFile);
            pluginElement.SetAttribute(s_databaseAddr,          m_dataBaseAddress);
            pluginElement.SetAttribute(s_groupsFile,            _szGroupsFile);
            pluginElement.SetAttribute(s_title,                 _szTitle);
            pluginElement.SetAttribute(s_useGroups,             _bUseGroups.ToString());
            pluginElement.SetAttribute(s_usePlayerSelection,    _bUsePlayerSelection.ToString());
            pluginElement.SetAttribute(s_maxPlayersCount,       _nMaxPlayersCount.ToString());
            pluginElement.SetAttribute(s_useGoalShortCuts,      _useGoalShortCuts.ToString());
            pluginElement.SetAttribute(s_showPenalty4KHL,       _showPenalty4KHL.ToString());
            pluginElement.SetAttribute(s_nFifoSize,             _nFifoSize.ToString());
            pluginElement.SetAttribute(s_nTimeShift,            _nTimeShift.ToString());
            pluginElement.SetAttribute(s_showOnStart,           _bShowOnStart.ToString());
        }

        /// <summary>
        /// Reads back the attributes that `SaveInternal` writes. A missing or invalid attribute
        /// makes `TryParse` set its field to false or 0. For example, a missing `TimeShift` gives 0
        /// rather than the default 2.
        /// </summary>
        protected override void LoadInternal(XmlElement pluginElement)
        {
            if (null == pluginElement)
            {
                throw new ArgumentNullException("pluginElement");
            }

            _xamlFile               = pluginElement.GetAttribute(s_xamlFile);
            m_dataBaseAddress       = pluginElement.GetAttribute(s_databaseAddr);
            _tableManager.DataBaseAddress = pluginElement.GetAttribute(s_databaseAddr);
            _szGroupsFile           = pluginElement.GetAttribute(s_groupsFile);
            _szTitle                = pluginElement.GetAttribute(s_title);
            bool.TryParse  (pluginElement.GetAttribute(s_useGroups),            out _bUseGroups);
            bool.TryParse  (pluginElement.GetAttribute(s_usePlayerSelection),   out _bUsePlayerSelection);
            int.TryParse   (pluginElement.GetAttribute(s_maxPlayersCount),      out _nMaxPlayersCount);
            bool.TryParse  (pluginElement.GetAttribute(s_useGoalShortCuts),     out _useGoalShortCuts);
            bool.TryParse  (pluginElement.GetAttribute(s_showPenalty4KHL),      out _showPenalty4KHL);
            var s_nFifoSizeStr  = pluginElement.GetAttribute(s_nFifoSize);
            var s_buffTimeShift = pluginElement.GetAttribute(s_nTimeShift);
            int.TryParse   (s_nFifoSizeStr,     out _nFifoSize);
            int.TryParse   (s_buffTimeShift,    out _nTimeShift);
            bool.TryParse  (pluginElement.GetAttribute(s_showOnStart),          out _bShowOnStart);
        }
        #endregion

        #region Interface ICloneable Members
        /// <summary>
        /// Copies only the configuration. Runtime state, loaded data and timer interfaces are not
        /// copied, and the clone gets its own selection GUID.
        /// </summary>
        public object Clone()
        {
            return new GoalTitlePlugin
            {
                XamlFile                = XamlFile,
                m_dataBaseAddress       = m_dataBaseAddress,
                m_projectPath           = m_projectPath,
                _szGroupsFile           = _szGroupsFile,
                _szTitle                = _szTitle,
                _bUseGroups             = _bUseGroups,
                _bUsePlayerSelection    = _bUsePlayerSelection,
                _nMaxPlayersCount       = _nMaxPlayersCount,
                _useGoalShortCuts       = _useGoalShortCuts,
                _showPenalty4KHL        = _showPenalty4KHL,
                _nFifoSize              = _nFifoSize,
                _nTimeShift             = _nTimeShift,
                _bShowOnStart           = _bShowOnStart,
            };
        }
        #endregion Interface ICloneable Members

        #region Interface ITimerUser Members
        /// <summary>
        /// The timer object must be set before the update thread exists, otherwise
        /// `InvalidOperationException` is raised. Each interface field is null when the object does
        /// not implement that interface, and the code falls back to the older interfaces or skips
        /// the feature.
        /// </summary>
        public void SetTimerObject([In, MarshalAs(UnmanagedType.IUnknown)] object timerObject)
        {
            if (null != _updateThread)
            {
                throw new InvalidOperationException();
            }

            _sportTime            = timerObject as ISLVHLSportTime;
            _sportTime2           = timerObject as ISLVHLSportTime2;
            _sportTime4           = timerObject as ISLVHLSportTime4;
            _sportTimePenalty     = timerObject as ISLVHLSportPenaltyTime;
            _sportTimePenalty2    = timerObject as ISLVHLSportPenaltyTime2;
            _sportAdditionTime    = timerObject as ISLVHLSportAdditionTime;
            _sportTimeExt         = timerObject as ISLVHLSportTimeExt;
            _sportGoalkeeperUsage = timerObject as ISLVHLSportGoalkeeperUsage;
        }
        #endregion Interface ITimerUser Members

        #region Interface ITitleDataObjectUser Members
        /// <summary>
        /// Registers this plugin as a player-selection type only when groups and player selection
        /// are both enabled. The registered GUID is the one `LoadPlayers` later uses to fetch the
        /// selection.
        /// </summary>
        public void SetDataObject(ITitleDataObject obj)
        {
            _titleDataObject = obj;
            if (_bUseGroups && _bUsePlayerSelection && _titleDataObject != null)
            {
                _titleDataObject.RegisterType(new TypeDesc
                {
                    FriendlyName = _szTitle,
                    Type = typeof(GoalTitlePlugin),
                    MaxSelectedPlayers = _nMaxPlayersCount,
                    TypeId = _guidSelectionID
                });
            }
        }
        #endregion Interface ITitleDataObjectUser Members

        #region Interface ITitlePluginWithShortCut Members

        /// <summary>
        /// F5 and F6 add a goal to the own or guest team. `UpdateScores` picks the counters up on
        /// its next poll, and they are reset on start.
        /// </summary>
        public void ProcessShortCut(ShortCutKey key)
        {
            if (_useGoalShortCuts)
            {
                if (key == _showFutureGoal1)
                {
                    _nFutureGoal4Team1++;
                }
                else if (key == _showFutureGoal2)
                {
                    _nFutureGoal4Team2++;
                }
            }
        }

        /// <summary>
        /// The list is cleared and filled only when goal shortcuts are enabled. Otherwise the
        /// caller's list is left unchanged.
        /// </summary>
        public void GetSupportedShortCuts(List<Tuple<string, ShortCutKey>> keys)
        {
            if (_useGoalShortCuts)
            {
                keys.Clear();
                keys.Add(new Tuple<string, ShortCutKey>(_nameFutureGoal1, _showFutureGoal1));
                keys.Add(new Tuple<string, ShortCutKey>(_nameFutureGoal2, _showFutureGoal2));
            }
        }

        #endregion Interface ITitlePluginWithShortCut Members

        #region IXamlChecker Members

        /// <summary>
        /// Checks the configured XAML file after resolving it to a full path. An empty path raises
        /// `ArgumentException` in the overload it calls.
        /// </summary>
        public void CheckXAML(List<AbsentElementDesc> elementDescs, out PluginState state)
        {
            string fileName = GetFullPath(_xamlFile);
            CheckXAML(fileName, elementDescs, out state);
        }

        #endregion IXamlChecker Members
    }
}
