/*
 * Drives the goal title's template through two animation channels and a set of named texts. The
 * template's storyboards are found by name: the main ones through the descriptors built from
 * TitleWindowStoryboardTypes, with only Appearance, Disappearance and Idle required, and the
 * last-player ones through a resource lookup made while loading, which also collects the Period_
 * block names. Texts are cached by name and pushed to the template through SetSeveralParams, one
 * or many at a time. SetAnimationFrame starts a whole set of main storyboards together and seeks
 * them, while SetAnimationFrame4LP runs the single last-player storyboard; the base class's frame
 * hooks are left empty. ResetCtrlsInternal must clear the loaded state before another template is
 * loaded, since loading only adds to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using TitlePluginsInterfaces;

namespace GoalTitlePluginNS
{
    /// <summary>
    /// The goal title window. Template names: the TextBlocks Team1Goals, Team2Goals, Team1Delete1,
    /// Team1Delete2, Team2Delete1, Team2Delete2, Team1PenDesc, Team2PenDesc, AdditionTime,
    /// MaxAdditionTime, PeriodNum, PeriodTimer, LocalTime, BackTimer and Period_{name} (the game info
    /// key Period_{n}_{name} of the current period); the standard and player parameters by name; the
    /// last player's LastPlayer_Score, LastPlayer_Fouls, LastPlayer_FoulsTotal, LastPlayer_{column}
    /// and LastPlayer_Team_{column}. Storyboards: {type}Storyboard for each TitleWindowStoryboardTypes
    /// and TitleWindowStoryboardTypes4LP value (AppearanceSb is AppearanceStoryboard); Appearance,
    /// Disappearance and Idle are required.
    /// </summary>
    public class GoalTitleWindow2 : TitleWindowBase<TitleWindowStoryboardTypes>
    {
        /// <summary>What the animation threads hand to the windows between frames.</summary>
        public class TitleWindowChangingParam
        {
            /// <summary>
            /// Goal texts of both teams, plus one number per team kept with them.
            /// </summary>
            public string Team1Goals;
            public string Team2Goals;
            public int Team1GoalChangedShot;
            public int Team2GoalChangedShot;
        }

        /// <summary>
        /// Template names starting with Period_ give PeriodNames with the prefix stripped;
        /// LastPlayer_ is put before every last-player parameter name.
        /// </summary>
        private static readonly string s_periodPrefix = "Period_";
        private static readonly string s_lastPlayerPrefix = "LastPlayer_";

        /// <summary>
        /// Each descriptor gets its resource name from SbName, e.g. AppearanceSb becomes
        /// AppearanceStoryboard and Delete1Team1 becomes Delete1Team1Storyboard; only these first
        /// three are marked required.
        /// </summary>
        private readonly StoryboardDesc<TitleWindowStoryboardTypes> _appearanceSb = Sb(TitleWindowStoryboardTypes.AppearanceSb, true);
        private readonly StoryboardDesc<TitleWindowStoryboardTypes> _disappearanceSb = Sb(TitleWindowStoryboardTypes.DisappearanceSb, true);
        private readonly StoryboardDesc<TitleWindowStoryboardTypes> _idleSb = Sb(TitleWindowStoryboardTypes.IdleSb, true);
        private readonly StoryboardDesc<TitleWindowStoryboardTypes> _goal1Sb = Sb(TitleWindowStoryboardTypes.Goal1Sb, false);
        private readonly StoryboardDesc<TitleWindowStoryboardTypes> _goal2Sb = Sb(TitleWindowStoryboardTypes.Goal2Sb, false);
        private readonly StoryboardDesc<TitleWindowStoryboardTypes> _addTimeAppearanceSb = Sb(TitleWindowStoryboardTypes.AddTimeAppearance, false);
        private readonly StoryboardDesc<TitleWindowStoryboardTypes> _addTimeDisappearanceSb = Sb(TitleWindowStoryboardTypes.AddTimeDisappearance, false);
        private readonly StoryboardDesc<TitleWindowStoryboardTypes> _delete1Team1Sb = Sb(TitleWindowStoryboardTypes.Delete1Team1, false);
        private readonly StoryboardDesc<TitleWindowStoryboardTypes> _delete1Team2Sb = Sb(TitleWindowStoryboardTypes.Delete1Team2, false);
        private readonly StoryboardDesc<TitleWindowStoryboardTypes> _delete2Team1Sb = Sb(TitleWindowStoryboardTypes.Delete2Team1, false);
        private readonly StoryboardDesc<TitleWindowStoryboardTypes> _delete2Team2Sb = Sb(TitleWindowStoryboardTypes.Delete2Team2, false);
        private readonly StoryboardDesc<TitleWindowStoryboardTypes> _disappearanceDelete1Team1Sb = Sb(TitleWindowStoryboardTypes.DisappearanceDelete1Team1, false);
        private readonly StoryboardDesc<TitleWindowStoryboardTypes> _disappearanceDelete1Team2Sb = Sb(TitleWindowStoryboardTypes.DisappearanceDelete1Team2, false);
        private readonly StoryboardDesc<TitleWindowStoryboardTypes> _disappearanceDelete2Team1Sb = Sb(TitleWindowStoryboardTypes.DisappearanceDelete2Team1, false);
        private readonly StoryboardDesc<TitleWindowStoryboardTypes> _disappearanceDelete2Team2Sb = Sb(TitleWindowStoryboardTypes.DisappearanceDelete2Team2, false);
        private readonly StoryboardDesc<TitleWindowStoryboardTypes> _team1WithoutGoalkeeperAppearanceSb = Sb(TitleWindowStoryboardTypes.Team1WithoutGoalkeeperAppearance, false);
        private readonly StoryboardDesc<TitleWindowStoryboardTypes> _team1WithoutGoalkeeperDisappearanceSb = Sb(TitleWindowStoryboardTypes.Team1WithoutGoalkeeperDisappearance, false);
        private readonly StoryboardDesc<TitleWindowStoryboardTypes> _team2WithoutGoalkeeperAppearanceSb = Sb(TitleWindowStoryboardTypes.Team2WithoutGoalkeeperAppearance, false);
        private readonly StoryboardDesc<TitleWindowStoryboardTypes> _team2WithoutGoalkeeperDisappearanceSb = Sb(TitleWindowStoryboardTypes.Team2WithoutGoalkeeperDisappearance, false);

        /// <summary>
        /// Holds only the last-player storyboards that the template defines; a type with no entry
        /// plays nothing.
        /// </summary>
        private readonly Dictionary<TitleWindowStoryboardTypes4LP, Storyboard> _sbs4LP = new Dictionary<TitleWindowStoryboardTypes4LP, Storyboard>();
        /// <summary>
        /// Last text set for each name since the last reset; the text properties read this cache,
        /// not the TextBlocks.
        /// </summary>
        private readonly Dictionary<string, string> _texts = new Dictionary<string, string>();
        private readonly List<string> _periodNames = new List<string>();
        private readonly GoalTitlePlugin _plugin;
        private ITitleLogger _logger;

        /// <summary>
        /// Parallel arrays: the types of the main storyboards now playing and their storyboards,
        /// with null where the template has none. Both are empty until the first SetAnimationFrame
        /// with a non-empty set.
        /// </summary>
        private TitleWindowStoryboardTypes[] _currTypes = new TitleWindowStoryboardTypes[0];
        private Storyboard[] _currSbs = new Storyboard[0];
        /// <summary>
        /// The last-player type now playing and its storyboard, null when the template lacks it.
        /// </summary>
        private TitleWindowStoryboardTypes4LP _currType4LP = TitleWindowStoryboardTypes4LP.LastPlayerNone;
        private Storyboard _currSb4LP;
        /// <summary>
        /// Team and player of the last player shown; -1 means none, so any real player counts as
        /// another one.
        /// </summary>
        private int _lastPlayerTeamId = -1;
        private int _lastPlayerId = -1;

        public GoalTitleWindow2(GoalTitlePlugin plugin)
        {
            _plugin = plugin;
        }

        private static StoryboardDesc<TitleWindowStoryboardTypes> Sb(TitleWindowStoryboardTypes type, bool required)
        {
            return new StoryboardDesc<TitleWindowStoryboardTypes>(SbName(type.ToString()), type, required);
        }

        /// <summary>
        /// Only a trailing "Sb" is removed: "IdleSb" gives "IdleStoryboard", "LastPlayerScore"
        /// gives "LastPlayerScoreStoryboard".
        /// </summary>
        private static string SbName(string type)
        {
            return (type.EndsWith("Sb") ? type.Substring(0, type.Length - 2) : type) + "Storyboard";
        }

        public void SetLogger(ITitleLogger logger)
        {
            _logger = logger;
        }

        #region Loading and checking
        /// <summary>
        /// Ref form of the base class's out overload; whatever the caller passed in is replaced.
        /// </summary>
        public void GetUserControl(ref UserControl ctrl)
        {
            GetUserControl(out ctrl);
        }

        /// <summary>
        /// Ref form of the out overload; the incoming state is overwritten.
        /// </summary>
        public void CheckXaml(string fileName, List<AbsentElementDesc> absentElements, ref PluginState state)
        {
            CheckXaml(fileName, absentElements, out state);
        }

        /// <summary>
        /// TryFindResource searches the control's resources and those above it and returns null
        /// when a name is missing; a resource that is not a Storyboard is skipped by the cast.
        /// Neither this map nor the period list is cleared here, which leaves that to
        /// ResetCtrlsInternal.
        /// </summary>
        protected override void LoadCtrlsInternal(UserControl ctrl, List<StoryboardDesc<TitleWindowStoryboardTypes>> storyboards)
        {
            foreach (TitleWindowStoryboardTypes4LP type in Enum.GetValues(typeof(TitleWindowStoryboardTypes4LP)))
            {
                Storyboard sb = ctrl.TryFindResource(SbName(type.ToString())) as Storyboard;
                if (sb != null)
                {
                    _sbs4LP[type] = sb;
                }
            }
            foreach (TextBlock block in TextBlocksOf(ctrl))
            {
                // A block named "Period_Score" adds "Score"; names come in logical-tree order, and
                // two blocks with the same suffix add it twice.
                if (block.Name.StartsWith(s_periodPrefix))
                {
                    _periodNames.Add(block.Name.Substring(s_periodPrefix.Length));
                }
            }
            if (_logger != null)
            {
                _logger.LogText(string.Format("GoalTitleWindow2: template loaded, period names: {0}", string.Join(", ", _periodNames)));
            }
        }

        /// <summary>
        /// Walks the logical tree depth first, yielding each named TextBlock before its
        /// descendants. Children that are not DependencyObjects, such as plain string content, are
        /// skipped, and unnamed TextBlocks are not yielded but are still searched.
        /// </summary>
        private static IEnumerable<TextBlock> TextBlocksOf(DependencyObject root)
        {
            foreach (object child in LogicalTreeHelper.GetChildren(root))
            {
                DependencyObject element = child as DependencyObject;
                if (element == null)
                {
                    continue;
                }
                TextBlock block = element as TextBlock;
                if (block != null && !string.IsNullOrEmpty(block.Name))
                {
                    yield return block;
                }
                foreach (TextBlock inner in TextBlocksOf(element))
                {
                    yield return inner;
                }
            }
        }

        /// <summary>
        /// Returns every loaded or playing value to that of a new window; the plugin and the logger
        /// stay.
        /// </summary>
        protected override void ResetCtrlsInternal()
        {
            _sbs4LP.Clear();
            _texts.Clear();
            _periodNames.Clear();
            _currTypes = new TitleWindowStoryboardTypes[0];
            _currSbs = new Storyboard[0];
            _currType4LP = TitleWindowStoryboardTypes4LP.LastPlayerNone;
            _currSb4LP = null;
            _lastPlayerTeamId = _lastPlayerId = -1;
        }

        /// <summary>
        /// Checks only these four names and adds one entry per name whether found or not; an
        /// element of that name that is not a TextBlock counts as not found.
        /// </summary>
        protected override void CheckXamlInternal(UserControl ctrl, List<AbsentElementDesc> absentElements)
        {
            foreach (string name in new[] { "Team1Goals", "Team2Goals", "PeriodNum", "PeriodTimer" })
            {
                absentElements.Add(new AbsentElementDesc(string.Format("<TextBlock x:Name='{0}' />", name), ctrl.FindName(name) is TextBlock, false));
            }
        }
        #endregion

        #region Texts
        /// <summary>
        /// The cache is written before the push, so the getter returns the new text even if the
        /// template has no block of that name.
        /// </summary>
        public void SetTextBlockText(string name, string text)
        {
            _texts[name] = text;
            SetSeveralParams(new Dictionary<string, string> { { name, text } });
        }

        /// <summary>
        /// Null for a name never set since the last reset.
        /// </summary>
        private string GetText(string name)
        {
            string text;
            return _texts.TryGetValue(name, out text) ? text : null;
        }

        public string Team1Goals { get { return GetText("Team1Goals"); } set { SetTextBlockText("Team1Goals", value); } }
        public string Team2Goals { get { return GetText("Team2Goals"); } set { SetTextBlockText("Team2Goals", value); } }
        public string Team1Delete1 { get { return GetText("Team1Delete1"); } set { SetTextBlockText("Team1Delete1", value); } }
        public string Team1Delete2 { get { return GetText("Team1Delete2"); } set { SetTextBlockText("Team1Delete2", value); } }
        public string Team2Delete1 { get { return GetText("Team2Delete1"); } set { SetTextBlockText("Team2Delete1", value); } }
        public string Team2Delete2 { get { return GetText("Team2Delete2"); } set { SetTextBlockText("Team2Delete2", value); } }
        public string Team1PenDesc { get { return GetText("Team1PenDesc"); } set { SetTextBlockText("Team1PenDesc", value); } }
        public string Team2PenDesc { get { return GetText("Team2PenDesc"); } set { SetTextBlockText("Team2PenDesc", value); } }
        public string AdditionTime { get { return GetText("AdditionTime"); } set { SetTextBlockText("AdditionTime", value); } }
        public string MaxAdditionTime { get { return GetText("MaxAdditionTime"); } set { SetTextBlockText("MaxAdditionTime", value); } }
        public string PeriodNum { get { return GetText("PeriodNum"); } set { SetTextBlockText("PeriodNum", value); } }
        public string PeriodTimer { get { return GetText("PeriodTimer"); } set { SetTextBlockText("PeriodTimer", value); } }
        public string LocalTime { get { return GetText("LocalTime"); } set { SetTextBlockText("LocalTime", value); } }

        /// <summary>The names of the template's Period_{name} blocks.</summary>
        public IEnumerable<string> PeriodNames { get { return _periodNames; } }

        /// <summary>True when the window shows another last player than this one.</summary>
        public bool IsAnotherLastPlayer(int teamId, int playerId)
        {
            return teamId != _lastPlayerTeamId || playerId != _lastPlayerId;
        }

        /// <summary>Shows the last player's score and fouls, with the player's and the team's columns.</summary>
        public void SetLastPlayerParams(int teamId, int playerId, int score, int fouls, int foulsTotal,
            Dictionary<string, string> playerCols, Dictionary<string, string> teamCols)
        {
            // The ids are stored first, so IsAnotherLastPlayer is false for this player from now
            // on. Null column dictionaries count as empty. With playerCols {"Number": "7"} and
            // teamCols {"Name": "X"}, the keys become LastPlayer_Number and LastPlayer_Team_Name,
            // and all parameters go out in one SetSeveralParams call.
            _lastPlayerTeamId = teamId;
            _lastPlayerId = playerId;
            Dictionary<string, string> xamlParams = new Dictionary<string, string>();
            xamlParams[s_lastPlayerPrefix + "Score"] = score.ToString();
            xamlParams[s_lastPlayerPrefix + "Fouls"] = fouls.ToString();
            xamlParams[s_lastPlayerPrefix + "FoulsTotal"] = foulsTotal.ToString();
            foreach (KeyValuePair<string, string> col in playerCols ?? new Dictionary<string, string>())
            {
                TitleWindowHelper.AddXamlParam(_plugin, this, xamlParams, s_lastPlayerPrefix + col.Key, col.Value);
            }
            foreach (KeyValuePair<string, string> col in teamCols ?? new Dictionary<string, string>())
            {
                TitleWindowHelper.AddXamlParam(_plugin, this, xamlParams, s_lastPlayerPrefix + "Team_" + col.Key, col.Value);
            }
            SetSeveralParams(xamlParams);
        }
        #endregion

        #region Storyboards
        public TimeSpan AppearanceSbDuration { get { return GetStoryboardDuration(TitleWindowStoryboardTypes.AppearanceSb); } }

        /// <summary>The longest of the four DisappearanceDelete storyboards; they are played together.</summary>
        public TimeSpan DisappearanceDeleteTeamSbDuration
        {
            get
            {
                // Each duration comes from the base class's GetStoryboardDuration, and the largest
                // of the four is returned.
                return new[] { TitleWindowStoryboardTypes.DisappearanceDelete1Team1, TitleWindowStoryboardTypes.DisappearanceDelete1Team2,
                    TitleWindowStoryboardTypes.DisappearanceDelete2Team1, TitleWindowStoryboardTypes.DisappearanceDelete2Team2 }
                    .Select(GetStoryboardDuration).Max();
            }
        }

        public TimeSpan GetStoryboardDuration4LP(TitleWindowStoryboardTypes4LP sbType)
        {
            Storyboard sb;
            // Zero when the template has no such storyboard or its Duration is Automatic or
            // Forever, which have no TimeSpan.
            return _sbs4LP.TryGetValue(sbType, out sb) && sb.Duration.HasTimeSpan ? sb.Duration.TimeSpan : TimeSpan.Zero;
        }

        /// <summary>
        /// Plays the storyboards of the given types together at frameNum. A storyboard that is no
        /// longer played keeps its last frame (a shown penalty stays until its disappearance).
        /// </summary>
        public void SetAnimationFrame(TitleWindowStoryboardTypes[] sbTypes, int frameNum)
        {
            // The comparison keeps order, so the same types given in another order also restart
            // the set. The array is cloned so that later changes to the caller's array cannot
            // affect this comparison.
            if (!sbTypes.SequenceEqual(_currTypes))
            {
                _currTypes = (TitleWindowStoryboardTypes[])sbTypes.Clone();
                // Each type takes the first matching descriptor of the base class's Storyboards; a
                // type with none gives null and is skipped below.
                _currSbs = sbTypes.Select(t => Storyboards.Where(d => d.Type == t).Select(d => d.Sb).FirstOrDefault()).ToArray();
                foreach (Storyboard sb in _currSbs.Where(s => s != null))
                {
                    // Begun as controllable on mainCanvas and paused at once, so that from now on
                    // only the seeks below move it.
                    sb.Begin(mainCanvas, HandoffBehavior.SnapshotAndReplace, true);
                    sb.Pause(mainCanvas);
                }
            }
            foreach (Storyboard sb in _currSbs.Where(s => s != null))
            {
                // Frame n is shown at n × Constants.s_frameDuration milliseconds from the start,
                // e.g. frame 25 at 25 × s_frameDuration ms; the aligned seek takes effect on the
                // current tick.
                sb.SeekAlignedToLastTick(mainCanvas, TimeSpan.FromMilliseconds(frameNum * Constants.s_frameDuration), TimeSeekOrigin.BeginTime);
            }
        }

        /// <summary>Plays the last-player channel; LastPlayerNone removes what it showed.</summary>
        public void SetAnimationFrame4LP(TitleWindowStoryboardTypes4LP sbType, int frameNum)
        {
            // Only a switch to LastPlayerNone stops the old storyboard and removes what it showed;
            // a switch between two other types leaves the old one in place, and the new one starts
            // with SnapshotAndReplace.
            if (sbType != _currType4LP)
            {
                _currType4LP = sbType;
                if (_currSb4LP != null && sbType == TitleWindowStoryboardTypes4LP.LastPlayerNone)
                {
                    _currSb4LP.Stop(mainCanvas);
                }
                // Sets _currSb4LP to null when the new type has no storyboard, so the seek below
                // is skipped.
                _sbs4LP.TryGetValue(sbType, out _currSb4LP);
                if (_currSb4LP != null)
                {
                    _currSb4LP.Begin(mainCanvas, HandoffBehavior.SnapshotAndReplace, true);
                    _currSb4LP.Pause(mainCanvas);
                }
            }
            if (_currSb4LP != null)
            {
                _currSb4LP.SeekAlignedToLastTick(mainCanvas, TimeSpan.FromMilliseconds(frameNum * Constants.s_frameDuration), TimeSeekOrigin.BeginTime);
            }
        }

        /// <summary>
        /// The base class's frame hooks do nothing here; frames reach this window only through
        /// SetAnimationFrame and SetAnimationFrame4LP.
        /// </summary>
        protected override void SetAnimationFramesInternal(StoryboardState<TitleWindowStoryboardTypes>[] sbStates)
        {
        }

        protected override void SetAnimationFrameInternal(int index, StoryboardState<TitleWindowStoryboardTypes> sbState)
        {
        }

        protected override void OnSbTypeChangedInternal(int index)
        {
        }
        #endregion
    }
}
