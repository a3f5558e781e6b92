/*
 * Fills a loaded XAML title template with team and player data and drives its storyboards frame by
 * frame. LoadCtrlsInternal finds the three storyboards, their durations and the clip files when a
 * template is loaded, and ResetCtrlsInternal clears them. SetTeamParam and SetPlayerParam turn
 * table columns into element names and send each value to an image or a text block.
 * SetAnimationFrame moves the current storyboard to a given frame. CheckXamlInternal reports which
 * expected elements a template lacks, and GetStoryboardsPostfixes lists the postfixes a template
 * offers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using TablesManagerNS;
using TitlePluginsInterfaces;

namespace TeamMembersPluginNS
{
    /// <summary>
    /// The team members title window. Template names: TeamName, TeamShortName, TeamRegion, TeamLogo;
    /// Team_{column} for the team's columns; Pos_{pos}_Player_{order}_{column} for the players
    /// (pos is the player's Pos column, order counts the shown players of that position from 1);
    /// the storyboards AppearanceStoryboard, DisappearanceStoryboard and IdleStoryboard, each with
    /// the plug-in's postfix when it uses one; the string resources BeginVideoFile, IdleVideoFile and
    /// EndVideoFile (clip files, relative to the project) and the Image BeginVideo that shows the
    /// intro clip during the appearance.
    /// </summary>
    public class TeamMembersWindow : TitleWindowBase
    {
        #region Nested enums
        /// <summary>
        /// Which storyboard SetAnimationFrame is driving; Stopped means none.
        /// </summary>
        public enum TitleWindowStoryboardTypes
        {
            Stopped,
            AppearanceSb,
            DisappearanceSb,
            IdleSb
        }
        #endregion

        private static readonly string s_appearanceStoryboard = "AppearanceStoryboard";
        private static readonly string s_disappearanceStoryboard = "DisappearanceStoryboard";
        private static readonly string s_idleStoryboard = "IdleStoryboard";
        /// <summary>
        /// For example, a player whose Pos is 2, shown first, with the column Name, gives
        /// Pos_2_Player_1_Name.
        /// </summary>
        private static readonly string s_playerParamTemplate = "Pos_{0}_Player_{1}_{2}";
        private static readonly string s_teamPrefix = "Team_";
        /// <summary>
        /// Size in pixels of BeginVideoBmp.
        /// </summary>
        private static readonly int s_videoWidth = 720;
        private static readonly int s_videoHeight = 576;

        private readonly TeamMembersPlugin _plugin;

        private Storyboard _appearanceSB;
        private Storyboard _disappearanceSB;
        private Storyboard _idleSB;
        private Storyboard _currSB;
        private TitleWindowStoryboardTypes _currSbType = TitleWindowStoryboardTypes.Stopped;

        public TeamMembersWindow(TeamMembersPlugin plugin)
        {
            _plugin = plugin;
        }

        #region Properties
        public TimeSpan AppearanceSbDuration { get; private set; }
        public TimeSpan DisappearanceSbDuration { get; private set; }
        public TimeSpan IdleSbDuration { get; private set; }

        public string BeginVideoFileName { get; private set; }
        public string IdleVideoFileName { get; private set; }
        public string EndVideoFileName { get; private set; }
        /// <summary>The intro clip's frame, shown by the BeginVideo Image; null when there is none.</summary>
        public WriteableBitmap BeginVideoBmp { get; private set; }

        /// <summary>
        /// Write-only; each sends the value to SetTextBlockText under its own element name.
        /// </summary>
        public string TeamName { set { SetTextBlockText("TeamName", value); } }
        public string TeamShortName { set { SetTextBlockText("TeamShortName", value); } }
        public string TeamRegion { set { SetTextBlockText("TeamRegion", value); } }
        #endregion

        #region Parameters
        public void setTeamLogo(string fileName)
        {
            SetImage("TeamLogo", fileName);
        }

        /// <summary>
        /// Each key gets the Team_ prefix, so a column Coach fills the element Team_Coach.
        /// </summary>
        public void SetTeamParam(Dictionary<string, string> keyValueDict)
        {
            foreach (KeyValuePair<string, string> param in keyValueDict)
            {
                SetParam(s_teamPrefix + param.Key, param.Value);
            }
        }

        public void SetPlayerParam(TablesManager.PlayerDesc player, int order)
        {
            string pos;
            // A player without a Pos column is skipped entirely, since its element names cannot be
            // formed; the Pos column itself is also written, as Pos_{pos}_Player_{order}_Pos.
            if (player == null || player.KeyValueDict == null || !player.KeyValueDict.TryGetValue("Pos", out pos))
            {
                return;
            }
            foreach (KeyValuePair<string, string> param in player.KeyValueDict)
            {
                SetParam(string.Format(s_playerParamTemplate, pos, order, param.Key), param.Value);
            }
        }

        /// <summary>
        /// A name found in Images takes its value as a file path passed through the plug-in's
        /// GetFullPath; any other name is set as text.
        /// </summary>
        private void SetParam(string name, string value)
        {
            if (Images.ContainsKey(name))
            {
                SetImage(name, _plugin.GetFullPath(value));
            }
            else
            {
                SetTextBlockText(name, value);
            }
        }
        #endregion

        #region Storyboards
        private string StoryboardName(string name)
        {
            // For example, with the postfix _Home in use, AppearanceStoryboard becomes
            // AppearanceStoryboard_Home; without a plug-in the name is unchanged.
            return _plugin != null && _plugin.UseStoryboardWithPostfix ? name + _plugin.StoryboardPostfix : name;
        }

        /// <summary>The postfixes of the template's appearance storyboards (AppearanceStoryboard{postfix}); none without a template.</summary>
        public void GetStoryboardsPostfixes(string fileName, List<string> postfixes)
        {
            postfixes.Clear();
            if (!File.Exists(fileName))
            {
                return;
            }
            UserControl top = LoadTemplate(fileName);
            foreach (DictionaryEntry entry in top.Resources)
            {
                string key = entry.Key as string;
                // A resource keyed AppearanceStoryboardWide gives the postfix Wide; the bare
                // AppearanceStoryboard key and resources that are not storyboards add nothing.
                if (entry.Value is Storyboard && key != null && key.StartsWith(s_appearanceStoryboard) && key != s_appearanceStoryboard)
                {
                    postfixes.Add(key.Substring(s_appearanceStoryboard.Length));
                }
            }
        }

        public void SetAnimationFrame(TitleWindowStoryboardTypes sbType, int frameNum)
        {
            // Only a change of type switches storyboards; repeated calls for the same type just
            // seek.
            if (_currSbType != sbType)
            {
                // The storyboard that ends keeps its last frame under the next one (Stop would
                // put its properties back to the template's values).
                if (_currSB != null)
                {
                    _currSB.SeekAlignedToLastTick(mainCanvas, _currSB.Duration.TimeSpan, TimeSeekOrigin.BeginTime);
                }
                _currSbType = sbType;
                _currSB = sbType == TitleWindowStoryboardTypes.AppearanceSb ? _appearanceSB
                    : sbType == TitleWindowStoryboardTypes.DisappearanceSb ? _disappearanceSB
                    : sbType == TitleWindowStoryboardTypes.IdleSb ? _idleSB : null;
                if (_currSB != null)
                {
                    // Begun controllable so it can later be paused and sought, then paused at once
                    // so only the seeks below move it; SnapshotAndReplace takes over the
                    // properties the previous storyboard left.
                    _currSB.Begin(mainCanvas, HandoffBehavior.SnapshotAndReplace, true);
                    _currSB.Pause(mainCanvas);
                }
            }
            if (_currSB != null)
            {
                // SeekAlignedToLastTick applies the position at once instead of on the next clock
                // tick; frame 10 goes to ten frame durations from the start. Stopped leaves no
                // storyboard to move.
                _currSB.SeekAlignedToLastTick(mainCanvas, TimeSpan.FromMilliseconds(frameNum * Constants.s_frameDuration), TimeSeekOrigin.BeginTime);
            }
        }

        public void StartPreviewAnimation()
        {
            if (_appearanceSB != null)
            {
                // Begun controllable so the Stop in StopPreviewAnimation can act on it.
                _appearanceSB.Begin(mainCanvas, true);
            }
        }

        public void StopPreviewAnimation()
        {
            if (_appearanceSB != null)
            {
                _appearanceSB.Stop(mainCanvas);
            }
        }
        #endregion

        #region TitleWindowBase members
        protected override void CheckXamlInternal(string fileName, List<AbsentElementDesc> absentElements, out PluginState state)
        {
            absentElements.Clear();
            UserControl top = LoadTemplate(fileName);
            foreach (string name in new[] { "TeamName", "TeamShortName", "TeamRegion" })
            {
                // The last argument is false for the three team texts and TeamLogo and true for
                // mainCanvas and for the storyboards, which are looked up under their postfixed
                // names and need a fixed Duration.
                absentElements.Add(new AbsentElementDesc(string.Format("<TextBlock x:Name='{0}' />", name), top.FindName(name) is TextBlock, false));
            }
            absentElements.Add(new AbsentElementDesc("<Image x:Name='TeamLogo' />", top.FindName("TeamLogo") is Image, false));
            absentElements.Add(new AbsentElementDesc("<Canvas x:Name='mainCanvas' />", top.FindName("mainCanvas") is Canvas, true));
            foreach (string name in new[] { s_appearanceStoryboard, s_disappearanceStoryboard, s_idleStoryboard })
            {
                Storyboard sb = top.TryFindResource(StoryboardName(name)) as Storyboard;
                absentElements.Add(new AbsentElementDesc(string.Format("<Storyboard x:Key='{0}' Duration='...' />", StoryboardName(name)),
                    sb != null && sb.Duration.HasTimeSpan, true));
            }
            // Error when an element marked Critical is missing, Ok when only others are missing,
            // Good when every element is present.
            state = absentElements.Exists(e => e.Critical && !e.Present) ? PluginState.Error
                : absentElements.Exists(e => !e.Present) ? PluginState.Ok : PluginState.Good;
        }

        protected override void FillRestrictedNames()
        {
            _restrictedNames.Clear();
            // BeginVideo is the only restricted name; it is the Image this class gives its own
            // bitmap in LoadCtrlsInternal.
            _restrictedNames.Add("BeginVideo");
        }

        protected override void LoadCtrlsInternal(UserControl ctrl)
        {
            // FindStoryboard throws for a missing storyboard or one without a fixed Duration, so a
            // template lacking any of the three fails to load, and Duration.TimeSpan below always
            // has a value.
            _appearanceSB = FindStoryboard(ctrl, s_appearanceStoryboard);
            _disappearanceSB = FindStoryboard(ctrl, s_disappearanceStoryboard);
            _idleSB = FindStoryboard(ctrl, s_idleStoryboard);
            AppearanceSbDuration = _appearanceSB.Duration.TimeSpan;
            DisappearanceSbDuration = _disappearanceSB.Duration.TimeSpan;
            IdleSbDuration = _idleSB.Duration.TimeSpan;

            BeginVideoFileName = VideoFile(ctrl, "BeginVideoFile");
            IdleVideoFileName = VideoFile(ctrl, "IdleVideoFile");
            EndVideoFileName = VideoFile(ctrl, "EndVideoFile");
            Image beginVideo = ctrl.FindName("BeginVideo") as Image;
            if (beginVideo != null && !string.IsNullOrEmpty(BeginVideoFileName))
            {
                // Bgra32 uses 4 bytes per pixel, so one 720 by 576 frame takes 720 × 4 = 2880
                // bytes a row and 1,658,880 bytes in all. Without the Image or an intro file,
                // BeginVideoBmp keeps its value, which is null after ResetCtrlsInternal.
                BeginVideoBmp = new WriteableBitmap(s_videoWidth, s_videoHeight, 96, 96, PixelFormats.Bgra32, null);
                beginVideo.Source = BeginVideoBmp;
            }
        }

        private Storyboard FindStoryboard(UserControl ctrl, string name)
        {
            Storyboard sb = ctrl.TryFindResource(StoryboardName(name)) as Storyboard;
            if (sb == null || !sb.Duration.HasTimeSpan)
            {
                throw new NotSupportedException(string.Format("There is no <Storyboard x:Key='{0}' /> resource with a Duration.", StoryboardName(name)));
            }
            return sb;
        }

        private string VideoFile(UserControl ctrl, string key)
        {
            // A missing, empty or non-string resource gives null; otherwise the file name is
            // passed through the plug-in's GetFullPath.
            string file = ctrl.TryFindResource(key) as string;
            return string.IsNullOrEmpty(file) ? null : _plugin.GetFullPath(file);
        }

        protected override void ResetCtrlsInternal()
        {
            // Back to Stopped, so the next SetAnimationFrame begins its storyboard afresh instead
            // of seeking one from the previous template.
            _appearanceSB = _disappearanceSB = _idleSB = _currSB = null;
            _currSbType = TitleWindowStoryboardTypes.Stopped;
            BeginVideoFileName = IdleVideoFileName = EndVideoFileName = null;
            BeginVideoBmp = null;
        }
        #endregion
    }
}
