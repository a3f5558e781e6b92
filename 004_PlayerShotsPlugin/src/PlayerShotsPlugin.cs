/*
 * Draws one player's shot chart as a title. Starting data updating opens the tables database,
 * builds XAML parameters from the first selected player and team, and loads shot statistics. Each
 * shot is mapped to the screen with CoordinatesTranslator, and the balls go to every title window
 * and the preview. A single storyboard slot at index 0 drives output: StartInternal arms
 * appearance, and NextFrameParams advances it under _nextLock through idle and disappearance to
 * stopped. Each AnimationThread call renders one frame into a FIFO buffer and reposts itself.
 * Settings live in a view model whose replacement also pushes the XAML file and database address.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml;
using PlayerShotsPlugin.ViewModels;
using PlayerShotsPlugin.Views;
using TablesManagerNS;
using TitlePluginsInterfaces;

namespace PlayerShotsPlugin
{
    [IsTitlePlugin]
    public class PlayerShotsPlugin : TitlePluginBaseExt<PlayerShotsWindow, TitleWindowStoryboardTypes>, ITitlePluginWithPreview, ICloneable, ITitleDataObjectUser
    {
        #region Constants

        /// <summary>
        /// Prefix for XAML keys built from the selected player's fields; for example, a field Name
        /// becomes Player_Name.
        /// </summary>
        private static readonly string s_selectedPlayerParamTemplate = "Player_{0}";

        /// <summary>
        /// The plug-in uses one storyboard slot: s_sbTypesCount is passed to the base constructor,
        /// and s_simpleSbIndex is the only index used.
        /// </summary>
        private static readonly int s_simpleSbIndex = 0;

        public const int s_sbTypesCount = 1;

        #endregion
        /// <summary>
        /// Set by ShowPreview. When present, it is the window given to parameter helpers ahead of
        /// the first title window.
        /// </summary>
        private PlayerShotsWindow _previewWnd = null;
        private UserControl _previewParentWnd = null;

        /// <summary>
        /// True from StartInternal until disappearance ends or the title is aborted; while true,
        /// ShowConfigDialog changes nothing.
        /// </summary>
        private bool _bStarted = false;

        private PluginConfigViewModel _configModel;

        /// <summary>
        /// The setter pushes legacy fields only when the reference changes. The constructor assigns
        /// the field directly, so nothing is pushed there, and Load edits the same instance, so it
        /// calls SetLegacyParamsFromModel itself.
        /// </summary>
        private PluginConfigViewModel ConfigModel
        {
            get
            {
                return _configModel;
            }
            set
            {
                if (_configModel != value)
                {
                    _configModel = value;
                    SetLegacyParamsFromModel();
                }
            }
        }

        // Managers.
        private readonly object _nextLock = new object();

        /// <summary>
        /// StartDataUpdating creates this manager's database manager and StopDataUpdating frees it;
        /// in between it supplies game and player data.
        /// </summary>
        private readonly TablesManager _tableManager = new TablesManager();

        /// <summary>
        /// Team 1 is the default until LoadAndPreparePlayersParams reads the selection. The stat id
        /// is the matching XAML team id passed to the statistics loader.
        /// </summary>
        private string _selectedTeamBaseId = Constants.s_team1BaseId;
        private string _selectedTeamStatId = Constants.s_team1XamlId;

        private readonly StandartXamlParamsSource _standartParamsSource;

        private ITitleDataObject _titleDataObject;

        /// <summary>
        /// Both are set by LoadDataBase and cleared by StopDataUpdating, so LoadStatistic has to
        /// run between those two.
        /// </summary>
        private TablesManager.PlayerDesc _selectedPlayerFromBase;
        private PlayerDesc _selectedPlayer;

        public PlayerShotsPlugin()
            : base(s_sbTypesCount)
        {
            _configModel = new PluginConfigViewModel(this);

            _standartParamsSource = new StandartXamlParamsSource(_tableManager, this);
        }

        #region Options

        /// <summary>
        /// Copies the config's XAML file into the base XamlFile and its database address into the
        /// tables manager.
        /// </summary>
        private void SetLegacyParamsFromModel()
        {
            XamlFile = ConfigModel.XamlFile;

            _tableManager.DataBaseAddress = ConfigModel.DatabaseAddr;
        }

        #endregion

        #region Load Data Base

        /// <summary>
        /// Builds one fresh parameter dictionary, adding player keys before standard ones, and
        /// sends it to all windows. As a side effect it sets the selected team and player that
        /// LoadStatistic reads.
        /// </summary>
        private void LoadDataBase()
        {
            var param = new Dictionary<string, string>();

            LoadAndPreparePlayersParams(param);

            PrepareStandartParams(param);

            SetXamlParams(param);
        }

        /// <summary>
        /// Builds a translator from the configured court size, four screen corners and ball offset.
        /// It then loads the statistics file and turns each of the selected player's shots into a
        /// made or missed ball image at its translated position.
        /// </summary>
        private void LoadStatistic()
        {
            CoordinatesTranslator translator = new CoordinatesTranslator();
            translator.Initialize(ConfigModel.CourtWidth, ConfigModel.CourtHeight,
                new Vector(ConfigModel.ULX, ConfigModel.ULY),
                new Vector(ConfigModel.URX, ConfigModel.URY),
                new Vector(ConfigModel.DLX, ConfigModel.DLY),
                new Vector(ConfigModel.DRX, ConfigModel.DRY),
                ConfigModel.BallDx,
                ConfigModel.BallDy);

            var balls = new List<BallDesc>();

            StatsSuitLoader statsSuitLoader = new StatsSuitLoader();
            statsSuitLoader.LoadStatistic(GetFullPath(ConfigModel.StatFile));

            // With no selected player the number passed is null; the team id comes from the last
            // LoadAndPreparePlayersParams.
            List<ShotDesc> shotDescs = statsSuitLoader.GetPlayerShots(_selectedTeamStatId, _selectedPlayer?.PlayerNumber.ToString());

            var madeBallImage = GetFullPath(ConfigModel.MadeFile);
            var missBallImage = GetFullPath(ConfigModel.MissFile);

            foreach (var shot in shotDescs)
            {
                double screenX;
                double screenY;
                translator.TranslateCoordinates(shot.X, shot.Y, out screenX, out screenY);
                var ball = new BallDesc(shot.IsMade ? madeBallImage : missBallImage, screenX, screenY);
                balls.Add(ball);
            }

            // Sorting by Top puts balls lower on the screen later in the canvas children, so they
            // are drawn above higher balls where they overlap.
            balls = balls.OrderBy(b => b.Top).ToList();

            // The same list instance goes to every title window and the preview; SetBalls may read
            // it later on a dispatcher.
            foreach (var w in _titleWnds)
            {
                w?.SetBalls(balls);
            }

            _previewWnd?.SetBalls(balls);
        }

        private void LoadAndPreparePlayersParams(Dictionary<string, string> xamlParams)
        {
            var selectedPlayersCommon = new List<PlayerDesc>();

            // Without a data object the list stays empty, which selects team 1 and no player.
            _titleDataObject?.GetSelectedPlayers(selectedPlayersCommon);

            _selectedTeamBaseId = GetSelectedTeamBaseId(selectedPlayersCommon);
            // Any base id other than team 1's maps to team 2's XAML id.
            _selectedTeamStatId = _selectedTeamBaseId == Constants.s_team1BaseId
                ? Constants.s_team1XamlId
                : Constants.s_team2XamlId;

            var allPlayers = new Dictionary<string, List<TablesManager.PlayerDesc>>();

            // Players are reloaded from the database on each call and grouped by team id string.
            _tableManager.LoadPlayersInfo();
            _tableManager.GetPlayersWithTeamIds(allPlayers);
            PreparePlayersParams4Xaml(allPlayers, xamlParams, selectedPlayersCommon);
        }

        private string GetSelectedTeamBaseId(List<PlayerDesc> selectedPlayers)
        {
            if (selectedPlayers?.Count > 0)
            {
                // Only the first selected player's team counts, even when players from several
                // teams are selected.
                return selectedPlayers[0].TeamId.ToString();
            }
            else
            {
                return Constants.s_team1BaseId;
            }
        }

        private void PreparePlayersParams4Xaml(
            Dictionary<string, List<TablesManager.PlayerDesc>> allPlayers,
            Dictionary<string, string> xamlPlayersParams,
            List<PlayerDesc> selectedPlayersCommon)
        {
            // The first selected player is resolved to its database record; that record's fields
            // become the Player_ parameters.
            _selectedPlayer = GetFirstSelectedPlayer(selectedPlayersCommon);
            _selectedPlayerFromBase = GetPlayerFromBaseByLocalOne(allPlayers, _selectedPlayer);
            AddFirstSelectedPlayerParams4Xaml(_selectedPlayerFromBase, xamlPlayersParams);
        }

        private PlayerDesc GetFirstSelectedPlayer(List<PlayerDesc> selectedPlayersCommon)
        {
            return selectedPlayersCommon?.Count > 0 ? selectedPlayersCommon[0] : null;
        }

        /// <summary>
        /// Looks up the team list by the local TeamId as a string and matches the number as a
        /// string. Returns null when the player, the team or the number is missing; for example,
        /// team 3 player 7 finds the entry with Number "7" in list "3".
        /// </summary>
        private TablesManager.PlayerDesc GetPlayerFromBaseByLocalOne(Dictionary<string, List<TablesManager.PlayerDesc>> allPlayers, PlayerDesc playerDesc)
        {
            if (playerDesc == null)
            {
                return null;
            }
            List<TablesManager.PlayerDesc> tmp;
            if (allPlayers.TryGetValue(playerDesc.TeamId.ToString(), out tmp))
            {
                return tmp.Find(tp => tp.Number == playerDesc.PlayerNumber.ToString());
            }
            return null;
        }

        private void AddFirstSelectedPlayerParams4Xaml(TablesManager.PlayerDesc selectedPlayer, Dictionary<string, string> xamlPlayersParams)
        {
            if (selectedPlayer == null)
            {
                return;
            }
            foreach (KeyValuePair<string, string> item in selectedPlayer.KeyValueDict)
            {
                var key = string.Format(s_selectedPlayerParamTemplate, item.Key);
                // Keys already present in the dictionary are not overwritten.
                if (!xamlPlayersParams.ContainsKey(key))
                {
                    // The preview window is passed to AddXamlParam if there is one, otherwise the
                    // first title window.
                    TitleWindowHelper.AddXamlParam(this, _previewWnd ?? _titleWnds?[0], xamlPlayersParams, key, item.Value);
                }
            }
        }

        private void PrepareStandartParams(Dictionary<string, string> xamlParams)
        {
            // Runs after the player parameters are added and uses the team base id chosen from the
            // selection.
            _standartParamsSource.LoadAndPrepareParams(_previewWnd ?? _titleWnds?[0], _selectedTeamBaseId, xamlParams);
        }

        private void SetXamlParams(Dictionary<string, string> xamlParams)
        {
            foreach (var w in _titleWnds)
            {
                w?.SetSeveralParams(xamlParams);
            }

            _previewWnd?.SetSeveralParams(xamlParams);
        }

        #endregion

        #region StoryBoards

        /// <summary>
        /// Advances the single storyboard slot by one frame and reports its type, frame and length;
        /// when not running, it only reports the current state. With DurationInFrames 4 after a
        /// start, successive calls return frames 1, 2, 3 and 4. The fifth call switches storyboard
        /// and returns frame 0 of the next one.
        /// </summary>
        private void NextFrameParams(out TitleWindowStoryboardTypes sbType, out int frameNum, out int frameMax)
        {
            int index = s_simpleSbIndex;
            if (_bRunning)
            {
                ProcessFirstStoryboardFrame(index);

                if (_sbStates[index].SbType != TitleWindowStoryboardTypes.Stopped)
                {
                    if (_sbStates[index].CurrFrame >= _sbStates[index].DurationInFrames)
                    {
                        // Goto the next storyboard.

                        if (_sbStates[index].SbType == TitleWindowStoryboardTypes.AppearanceSb)
                        {
                            m_regionFifo.ReadyToGoEvent.Set();
                            RaiseTitleAnimationRun();
                        }

                        // The branches chain the stages. After appearance, an empty queue leads to
                        // idle and a nonempty one is dequeued. Idle leads to the disappearance
                        // queued when idle began, and disappearance leads to Stopped.
                        if (_storyboardsQueues[index].Count == 0 && _sbStates[index].SbType != TitleWindowStoryboardTypes.DisappearanceSb)
                        {
                            _sbStates[index].SbType = TitleWindowStoryboardTypes.IdleSb;
                            _sbStates[index].Tag = null;
                        }
                        else if (_sbStates[index].SbType == TitleWindowStoryboardTypes.DisappearanceSb)
                        {
                            _sbStates[index].SbType = TitleWindowStoryboardTypes.Stopped;
                            _sbStates[index].Tag = null;

                            // Stops the FIFO player on an even frame two or three behind
                            // _globalShot; for example, both 10 and 11 give 8.
                            _fifoPlayer.StopAtFrame(_globalShot % 2 == 0 ? _globalShot - 2 : _globalShot - 3);
                            _bStarted = false;
                        }
                        else if (_storyboardsQueues[index].Count > 0)
                        {
                            QueuedStoryboard<TitleWindowStoryboardTypes> queuedSb = _storyboardsQueues[index].Dequeue();
                            _sbStates[index].SbType = queuedSb.SbType;
                            _sbStates[index].Tag = queuedSb.Tag;
                        }

                        // The new storyboard's length comes from the first title window, truncated
                        // to whole frames. Setting CurrFrame to 0 makes the next call apply
                        // ProcessFirstStoryboardFrame's rounding and events to it.
                        _sbStates[index].DurationInFrames =
                            (int)_titleWnds[0].GetStoryboardDuration(_sbStates[index].SbType).TotalMilliseconds / Constants.s_frameDuration;
                        _sbStates[index].CurrFrame = 0;
                    }
                    else
                    {
                        ++_sbStates[index].CurrFrame;
                    }
                }
            }

            frameMax = _sbStates[index].DurationInFrames;
            frameNum = _sbStates[index].CurrFrame;
            sbType = _sbStates[index].SbType;
        }

        /// <summary>
        /// Runs on frame 0 of each storyboard. It forces an even length of at least 2 frames (0 or
        /// 1 becomes 2, 25 becomes 26) and raises the event for the stage that is starting. A null
        /// slot is ignored.
        /// </summary>
        private void ProcessFirstStoryboardFrame(int index)
        {
            if (_sbStates[index] == null)
            {
                return;
            }

            if (_sbStates[index].CurrFrame == 0)
            {
                if (_sbStates[index].DurationInFrames < 2)
                {
                    _sbStates[index].DurationInFrames = 2;
                }

                int mod = _sbStates[index].DurationInFrames % 2;
                if (mod != 0)
                {
                    _sbStates[index].DurationInFrames += 2 - mod;
                }

                if (_sbStates[index].SbType == TitleWindowStoryboardTypes.AppearanceSb)
                {
                    RaiseTitleAnimationRunning();
                }
                else if (_sbStates[index].SbType == TitleWindowStoryboardTypes.DisappearanceSb)
                {
                    // Stopping is announced only when idle lasts longer than two frames.
                    if (_titleWnds[0].GetStoryboardDuration(TitleWindowStoryboardTypes.IdleSb).TotalMilliseconds >
                            Constants.s_frameDuration * 2) /* If idle sb is infinity, don't stop here. */
                    {
                        RaiseTitleAnimationStopping();
                    }
                }
                else if (_sbStates[index].SbType == TitleWindowStoryboardTypes.IdleSb)
                {
                    // Starting idle pauses the FIFO player at the current shot and queues
                    // disappearance, so idle hands over to disappearance when it ends.
                    RaiseTitleAnimationRun();
                    _fifoPlayer.PauseAtFrame(_globalShot);

                    _storyboardsQueues[s_simpleSbIndex].Enqueue(
                        new QueuedStoryboard<TitleWindowStoryboardTypes>(TitleWindowStoryboardTypes.DisappearanceSb, null));
                }
            }
        }

        #endregion

        /// <summary>
        /// Builds a preview window from the configured XAML, fills it through one start/stop data
        /// update, and hosts its control in the first Viewbox of the parent's Canvas. Without a
        /// Canvas or Viewbox, nothing is hosted and the preview animation does not start.
        /// </summary>
        public void ShowPreview(UserControl parent)
        {
            _previewWnd = new PlayerShotsWindow();
            if (_previewWnd == null)
            {
                throw new OutOfMemoryException("Unable to allocate preview window.");
            }

            var fullXamlFilePath = GetFullPath(XamlFile);
            // Throws when GetFullPath returns null or empty.
            if (string.IsNullOrEmpty(fullXamlFilePath))
            {
                throw new TitlePluginException("Preview XAML file isn't selected");
            }
            _previewWnd.LoadXaml(fullXamlFilePath);

            UserControl ctrl;
            _previewWnd.GetUserControl(out ctrl);
            if (null == ctrl)
            {
                throw new TitlePluginException("Unable to initialize preview title window in five info plug-in.");
            }

            // Данные. Полистать.
            StartDataUpdating();
            // Balls and parameters have already been pushed to the preview window, so stopping at
            // once only frees the database and clears the selection.
            StopDataUpdating();

            // Отображаем.

            var c = parent.Content as Canvas;
            if (c != null)
            {
                foreach (var child in c.Children)
                {
                    var viewbox = child as Viewbox;
                    if (viewbox != null)
                    {
                        _previewParentWnd = parent;
                        viewbox.Child = ctrl;
                        _previewWnd.StartPreviewAnimation();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Stops data updating and the preview animation, then detaches the control on the parent's
        /// dispatcher, posting asynchronously when called from another thread. It does nothing
        /// without a preview, and stops after the animation when the preview was never hosted.
        /// </summary>
        public void HidePreview()
        {
            if (_previewWnd == null)
            {
                return;
            }

            StopDataUpdating();

            _previewWnd.StopPreviewAnimation();
            if (_previewParentWnd == null)
            {
                return;
            }
            if (!_previewParentWnd.Dispatcher.CheckAccess())
            {
                _previewParentWnd.Dispatcher.BeginInvoke(new Action(() =>
                {
                    HidePreviewInternal();
                }));
            }
            else
            {
                HidePreviewInternal();
            }
        }

        /// <summary>
        /// Clears the child of every Viewbox in the parent's Canvas, not just the first, and also
        /// removes the control from the Canvas children.
        /// </summary>
        private void HidePreviewInternal()
        {
            UserControl ctrl;
            _previewWnd.GetUserControl(out ctrl);

            if (_previewParentWnd == null)
            {
                return;
            }
            var c = _previewParentWnd.Content as Canvas;
            if (c != null)
            {
                foreach (var child in c.Children)
                {
                    var viewbox = child as Viewbox;
                    if (viewbox != null)
                    {
                        viewbox.Child = null;
                    }
                }

                c.Children.Remove(ctrl);
            }
        }

        public bool IsShowPreview()
        {
            return ConfigModel.ShowPreview;
        }

        public void SetDataObject(ITitleDataObject obj)
        {
            _titleDataObject = obj;
        }

        #region ICloneable

        /// <summary>
        /// The object initializer goes through the ConfigModel setter, so the cloned model's XAML
        /// file and database address are applied to the copy. The copy starts with its own tables
        /// manager and has no data object or preview.
        /// </summary>
        public object Clone()
        {
            return new PlayerShotsPlugin()
            {
                ConfigModel = (PluginConfigViewModel) ConfigModel.Clone(),
                m_projectPath = m_projectPath,
            };
        }

        #endregion

        #region TitlePlugin abstract members

        public override string Description
        {
            get { return "This plug-in shows player's shots chart"; }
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
            get { return "PlayerShots title plug-in"; }
        }

        /// <summary>
        /// While started, it returns bOk true without showing a dialog. The dialog edits a clone,
        /// so cancelling leaves the current model untouched; on OK the setter swaps it in and
        /// pushes the legacy fields.
        /// </summary>
        public override void ShowConfigDialog(Window owner, out bool bOk)
        {
            bOk = true;
            if (_bStarted)
            {
                /* Disallow to change if started. */
                return;
            }

            var configView = new PluginConfigView(this, (PluginConfigViewModel)ConfigModel.Clone());
            configView.Owner = owner;

            bOk = configView.ShowDialog() ?? false;
            if (bOk)
            {
                ConfigModel = configView.ViewModel;
            }
        }

        public override void ShowRunTimeConfigDialog(Window owner, bool bOnStart, out bool bOk)
        {
            bOk = true;
        }

        public override void Load(XmlElement pluginElement)
        {
            // ConfigModel.Load changes the existing instance, which the setter would not notice,
            // hence the explicit legacy push before the base loads its part.
            ConfigModel.Load(pluginElement);
            SetLegacyParamsFromModel();

            base.Load(pluginElement);
        }

        public override void Save(XmlElement pluginElement)
        {
            ConfigModel.Save(pluginElement);

            base.Save(pluginElement);
        }

        /// <summary>
        /// Order matters: LoadDataBase sets the selected team and player that LoadStatistic then
        /// reads.
        /// </summary>
        protected override void StartDataUpdating()
        {
            _tableManager.CreateDatabaseMgr();
            _tableManager.LoadGameInfo(false); /* For adding new overlays to DB. */
            LoadDataBase();
            LoadStatistic();
        }

        /// <summary>
        /// A failure while freeing the database is only logged; the selection is cleared either
        /// way.
        /// </summary>
        protected override void StopDataUpdating()
        {
            try
            {
                _tableManager.FreeDatabaseMgr();
            }
            catch (Exception ex)
            {
                _logger?.LogText($"Exception during stop data updating. {ex}");
            }

            _selectedPlayer = null;
            _selectedPlayerFromBase = null;
        }

        protected override void UpdateThread()
        {
        }

        /// <summary>
        /// Produces one frame per call. Under _nextLock it advances the storyboard, copies the
        /// state into this thread's own slot and takes a FIFO buffer, so concurrent threads get
        /// distinct frames. Rendering and the pixel copy then run outside the lock. The method
        /// reposts itself on the current dispatcher until the storyboard stops or running ends.
        /// </summary>
        protected override unsafe void AnimationThread(int threadNum)
        {
            byte[] nextBuffer = null;
            TitleWindowStoryboardTypes sbType;
            int frameNum, frameMax;
            int region = 0;

            lock (_nextLock)
            {
                NextFrameParams(out sbType, out frameNum, out frameMax);

                _sbStatesForAnimationThread[threadNum][s_simpleSbIndex].SbType = sbType;
                _sbStatesForAnimationThread[threadNum][s_simpleSbIndex].CurrFrame = frameNum;
                _sbStatesForAnimationThread[threadNum][s_simpleSbIndex].Behavior = HandoffBehavior.Compose;

                // The last argument is the number of appearance frames left; for example, frame 20
                // of 26 gives 6. Outside appearance, or at its last frame, it is 0.
                NextBuffer(ref region, ref nextBuffer,
                    TitleWindowStoryboardTypes.AppearanceSb == sbType && frameNum < frameMax
                        ? frameMax - frameNum
                        : 0);
            }

            // Without a buffer nothing is rendered this call, but the method still reposts itself
            // while running.
            if (null != nextBuffer)
            {
                m_renderTargerBMPs[threadNum].Clear();

                _titleWnds[threadNum].SetAnimationFrames(_sbStatesForAnimationThread[threadNum]);

                m_titleWndCtrls[threadNum].UpdateLayout();
                m_renderTargerBMPs[threadNum].Render(m_titleWndCtrls[threadNum]);

                // For a 1920×1080 frame at 4 bytes per pixel, the stride is 7680 and the copy size
                // 8,294,400 bytes.
                fixed (byte* ptr = nextBuffer)
                {
                    // The whole frame is copied. The buffer size and stride assume _bpps bytes per
                    // pixel.
                    m_renderTargerBMPs[threadNum].CopyPixels(new Int32Rect(0, 0, (int)_width, (int)_height),
                        new IntPtr(ptr),
                        (int)(_width * _height * _bpps), (int)(_width * _bpps));
                }

                m_regionFifo.AddReadyBuffer(nextBuffer, region);
            }

            var currSbType = _sbStatesForAnimationThread[threadNum][s_simpleSbIndex].SbType;
            if (currSbType != TitleWindowStoryboardTypes.Stopped && _bRunning)
            {
                Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() => { AnimationThread(threadNum); }));
            }
            else
            {
                // Clearing the flag set by StartInternal means calls that later find it cleared
                // skip the FIFO stop notification.
                if (_bShowFIFOStopBalloon)
                {
                    _bShowFIFOStopBalloon = false;
                    RaiseTitleAnimationFIFOStop(false, 0);
                }
            }
        }

        protected override void StartInternal()
        {
            // Turn-off autonomous animation.
            _sbStates[s_simpleSbIndex] = null;

            _storyboardsQueues[s_simpleSbIndex].Clear();
            // The slot was just nulled, so ?? always builds a fresh state with no leftover frame
            // counter or tag; without a first title window the slot stays null.
            if (_titleWnds[0] != null)
            {
                _sbStates[s_simpleSbIndex] = _sbStates[s_simpleSbIndex] ?? new StoryboardState<TitleWindowStoryboardTypes>();

                _sbStates[s_simpleSbIndex].SbType = TitleWindowStoryboardTypes.AppearanceSb;
                _sbStates[s_simpleSbIndex].Tag = null;
                _sbStates[s_simpleSbIndex].CurrFrame = 0;
                // Integer division truncates to whole frames; ProcessFirstStoryboardFrame later
                // rounds the count up to an even number.
                _sbStates[s_simpleSbIndex].DurationInFrames =
                    (int)_titleWnds[0].GetStoryboardDuration(TitleWindowStoryboardTypes.AppearanceSb).TotalMilliseconds / Constants.s_frameDuration;
            }

            _bShowFIFOStopBalloon = true;

            _bStarted = true;
        }

        protected override void TakeInternal()
        {
            RaiseTitleAnimationFIFOStop(true, 0);
        }

        protected override void StopInternal()
        {
            // Unpauses the FIFO player, which idle paused, at frame 0 before announcing the stop.
            _fifoPlayer.UnpausedAtFrame(0);

            RaiseTitleAnimationStopping();
        }

        protected override void AbortInternal()
        {
            // Clearing _bStarted lets the config dialog change settings again.
            _bStarted = false;
        }

        protected override void OnFifoPlayerPaused()
        {
        }

        protected override void OnFifoPlayerUnpaused()
        {
        }

        #endregion
    }
}
