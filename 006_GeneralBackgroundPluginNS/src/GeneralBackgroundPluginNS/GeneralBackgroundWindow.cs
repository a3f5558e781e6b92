/*
 * Fills a background template's named TextBlocks and Images with game data and drives its three
 * storyboards frame by frame. CheckXamlInternal parses the template file on its own and grades
 * what is present. LoadCtrlsInternal takes the storyboards and period names from a loaded control,
 * and ResetCtrlsInternal empties that state again. SetAnimationFrame is the rendering path: the
 * caller steps one storyboard by frame number, and when the caller switches storyboards, the old
 * one is first settled at its end. Before LoadCtrlsInternal has run, every storyboard is null, so
 * the preview and frame calls do nothing.
 */
namespace GeneralBackgroundPluginNS
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Windows.Controls;
	using System.Windows.Markup;
	using System.Windows.Media.Animation;

	using TitlePluginsInterfaces;

	/// <summary>
	/// The full-screen background window. Template names: Team1Name, Team1ShortName, Team1Region,
	/// Team1Goals and the same for team 2 (TextBlocks), Team1Logo, Team1BigLogo, Team2Logo,
	/// Team2BigLogo (Images), PeriodNum, Timer (the clock), Time (local time), Period_{name}
	/// (filled from the game info key Period_{period}_{name}), Team_{1|2}_{column} for each
	/// column of the team, any game info key, and the storyboards AppearanceStoryboard,
	/// DisappearanceStoryboard and IdleStoryboard, each with a Duration. The root UserControl
	/// needs a Width and a Height: they are the frame size.
	/// </summary>
	public class GeneralBackgroundWindow : TitleWindowBase
	{
		/// <summary>
		/// GetStoryboard maps each value minus one to an index of m_storyboards: AppearanceSb is 0,
		/// DisappearanceSb is 1 and IdleSb is 2. Stopped has no storyboard.
		/// </summary>
		public enum TitleWindowStoryboardTypes
		{
			Stopped,
			AppearanceSb,
			DisappearanceSb,
			IdleSb
		}

		/// <summary>The values that the update thread changes and the animation threads show.</summary>
		public class TitleWindowChangingParam
		{
			public string Team1Goals = "0";
			public string Team2Goals = "0";
			public int Team1GoalChangedShot;
			public int Team2GoalChangedShot;
		}

		/// <summary>
		/// This order must match m_storyboards, the enum and the index passed to GetDuration.
		/// </summary>
		private static readonly string[] s_storyboardNames = { "AppearanceStoryboard", "DisappearanceStoryboard", "IdleStoryboard" };
		private static readonly string[] s_textNames = { "Team1Name", "Team1ShortName", "Team1Region", "Team1Goals",
			"Team2Name", "Team2ShortName", "Team2Region", "Team2Goals", "PeriodNum", "Timer", "Time" };
		private static readonly string[] s_imageNames = { "Team1Logo", "Team1BigLogo", "Team2Logo", "Team2BigLogo" };
		/// <summary>
		/// LoadCtrlsInternal strips this prefix to build PeriodNames.
		/// </summary>
		private const string c_periodPrefix = "Period_";

		private readonly GeneralBackgroundPlugin m_plugin;
		// Appearance, disappearance and idle, in the order of s_storyboardNames.
		private Storyboard[] m_storyboards = new Storyboard[3];
		/// <summary>
		/// Stopped means no storyboard has been started by SetAnimationFrame yet, so the first
		/// switch has nothing to settle.
		/// </summary>
		private TitleWindowStoryboardTypes m_currSbType = TitleWindowStoryboardTypes.Stopped;
		private List<string> m_periodNames = new List<string>();

		public GeneralBackgroundWindow(GeneralBackgroundPlugin plugin)
		{
			m_plugin = plugin;
		}

		/// <summary>
		/// TimeSpan.Zero until the storyboards are loaded.
		/// </summary>
		public TimeSpan AppearanceSbDuration { get { return GetDuration(0); } }
		public TimeSpan DisappearanceSbDuration { get { return GetDuration(1); } }
		public TimeSpan IdleSbDuration { get { return GetDuration(2); } }

		/// <summary>The {name} of each Period_{name} TextBlock of the template.</summary>
		public IEnumerable<string> PeriodNames { get { return m_periodNames; } }

		public string Team1Name { set { SetTextBlockText("Team1Name", value); } }
		public string Team1ShortName { set { SetTextBlockText("Team1ShortName", value); } }
		public string Team1Region { set { SetTextBlockText("Team1Region", value); } }
		public string Team2Name { set { SetTextBlockText("Team2Name", value); } }
		public string Team2ShortName { set { SetTextBlockText("Team2ShortName", value); } }
		public string Team2Region { set { SetTextBlockText("Team2Region", value); } }
		public string Team1Goals { set { SetTextBlockText("Team1Goals", value); } }
		public string Team2Goals { set { SetTextBlockText("Team2Goals", value); } }
		public string PeriodNum { set { SetTextBlockText("PeriodNum", value); } }
		public string Timer { set { SetTextBlockText("Timer", value); } }
		public string Time { set { SetTextBlockText("Time", value); } }

		public void setTeam1Logo(string fileName) { SetImage("Team1Logo", fileName); }
		public void setTeam1BigLogo(string fileName) { SetImage("Team1BigLogo", fileName); }
		public void setTeam2Logo(string fileName) { SetImage("Team2Logo", fileName); }
		public void setTeam2BigLogo(string fileName) { SetImage("Team2BigLogo", fileName); }

		/// <summary>Each column of team teamXamlId ("1" or "2") goes to Team_{teamXamlId}_{column}.</summary>
		public void SetTeamParam(string teamXamlId, Dictionary<string, string> keyValueDict)
		{
			foreach (KeyValuePair<string, string> param in keyValueDict)
			{
				string name = string.Format("Team_{0}_{1}", teamXamlId, param.Key);
				// For teamXamlId "1" and column "Logo", the name is Team_1_Logo. A name that is a
				// template Image gets the plug-in's full path of the file; every other name,
				// including names not in the template, goes to SetTextBlockText.
				if (Images.ContainsKey(name))
				{
					SetImage(name, m_plugin.GetFullPath(param.Value));
				}
				else
				{
					SetTextBlockText(name, param.Value);
				}
			}
		}

		public void StartPreviewAnimation()
		{
			if (m_storyboards[0] != null)
			{
				// The preview plays only the appearance storyboard. It is begun as controllable,
				// which lets StopPreviewAnimation stop it on the same canvas.
				m_storyboards[0].Begin(mainCanvas, true);
			}
		}

		public void StopPreviewAnimation()
		{
			if (m_storyboards[0] != null)
			{
				m_storyboards[0].Stop(mainCanvas);
			}
		}

		/// <summary>Shows frameNum (one frame = Constants.s_frameDuration) of the storyboard of sbType.</summary>
		public void SetAnimationFrame(TitleWindowStoryboardTypes sbType, int frameNum)
		{
			Storyboard sb = GetStoryboard(sbType);
			if (m_currSbType != sbType)
			{
				// The storyboard that ends keeps its last values under the next one.
				Storyboard last = GetStoryboard(m_currSbType);
				if (last != null)
				{
					// Seeking to the full Duration relies on LoadCtrlsInternal having accepted
					// only storyboards whose Duration has a TimeSpan.
					last.SeekAlignedToLastTick(mainCanvas, last.Duration.TimeSpan, TimeSeekOrigin.BeginTime);
				}
				m_currSbType = sbType;
				if (sb != null)
				{
					// SnapshotAndReplace starts from the values as they are on screen.
					// Controllable is needed for Pause and Seek, and the pause stops the clock so
					// that only the seek below moves the animation.
					sb.Begin(mainCanvas, HandoffBehavior.SnapshotAndReplace, true);
					sb.Pause(mainCanvas);
				}
			}
			if (sb != null)
			{
				// If s_frameDuration were 40, frame 25 would seek to 1000 ms from the storyboard's
				// start.
				sb.SeekAlignedToLastTick(mainCanvas, TimeSpan.FromMilliseconds(frameNum * Constants.s_frameDuration), TimeSeekOrigin.BeginTime);
			}
		}

		private Storyboard GetStoryboard(TitleWindowStoryboardTypes sbType)
		{
			return sbType == TitleWindowStoryboardTypes.Stopped ? null : m_storyboards[(int)sbType - 1];
		}

		private TimeSpan GetDuration(int index)
		{
			return m_storyboards[index] != null ? m_storyboards[index].Duration.TimeSpan : TimeSpan.Zero;
		}

		protected override void CheckXamlInternal(string fileName, List<AbsentElementDesc> absentElements, out PluginState state)
		{
			// Clearing the list keeps repeated checks from adding duplicate entries.
			absentElements.Clear();
			UserControl top;
			using (FileStream stream = File.OpenRead(fileName))
				top = XamlReader.Load(stream, new ParserContext { BaseUri = new Uri(Path.GetFullPath(fileName)) }) as UserControl;
			if (top == null)
			{
				// A root that is not a UserControl gives Error with an empty list.
				state = PluginState.Error;
				return;
			}
			// Size, mainCanvas and the storyboards are critical; the TextBlocks and Images below
			// are optional.
			absentElements.Add(new AbsentElementDesc("Width and Height of the <UserControl>", !double.IsNaN(top.Width) && !double.IsNaN(top.Height), true));
			absentElements.Add(new AbsentElementDesc("<Canvas x:Name='mainCanvas' />", top.FindName("mainCanvas") is Canvas, true));
			foreach (string name in s_storyboardNames)
			{
				Storyboard sb = top.TryFindResource(name) as Storyboard;
				// A storyboard whose Duration is Automatic or Forever has no TimeSpan and counts
				// as absent.
				absentElements.Add(new AbsentElementDesc(string.Format("<Storyboard x:Key='{0}' Duration='...' />", name), sb != null && sb.Duration.HasTimeSpan, true));
			}
			foreach (string name in s_textNames)
			{
				absentElements.Add(new AbsentElementDesc(string.Format("<TextBlock x:Name='{0}' />", name), top.FindName(name) is TextBlock, false));
			}
			foreach (string name in s_imageNames)
			{
				absentElements.Add(new AbsentElementDesc(string.Format("<Image x:Name='{0}' />", name), top.FindName(name) is Image, false));
			}

			// Error if any critical entry is absent, Ok if only optional entries are absent, and
			// Good if every entry is present.
			state = absentElements.Exists(e => e.Critical && !e.Present) ? PluginState.Error
				: absentElements.Exists(e => !e.Present) ? PluginState.Ok : PluginState.Good;
		}

		protected override void FillRestrictedNames()
		{
			_restrictedNames.Clear();
		}

		protected override void LoadCtrlsInternal(UserControl ctrl)
		{
			for (int i = 0; i < s_storyboardNames.Length; i++)
			{
				m_storyboards[i] = ctrl.TryFindResource(s_storyboardNames[i]) as Storyboard;
				if (m_storyboards[i] == null || !m_storyboards[i].Duration.HasTimeSpan)
				{
					// Loading fails on the same storyboard conditions that the check marks
					// critical.
					throw new NotSupportedException(string.Format("There is no <Storyboard x:Key='{0}' /> resource with a Duration.", s_storyboardNames[i]));
				}
			}
			// A TextBlock named Period_Score adds "Score" to PeriodNames.
			m_periodNames = TextBlocks.Keys.Where(name => name.StartsWith(c_periodPrefix))
				.Select(name => name.Substring(c_periodPrefix.Length)).ToList();
		}

		protected override void ResetCtrlsInternal()
		{
			// A new array is made, so durations read zero and frames do nothing until the next
			// load.
			m_storyboards = new Storyboard[3];
			m_currSbType = TitleWindowStoryboardTypes.Stopped;
			m_periodNames = new List<string>();
		}
	}
}
