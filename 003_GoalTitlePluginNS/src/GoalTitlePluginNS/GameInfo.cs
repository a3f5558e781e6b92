using System;
using System.Globalization;
using System.Xml.Linq;
using TitlePluginsInterfaces;

namespace GoalTitlePluginNS
{
    /// <summary>The storyboards of the goal title's main channel.</summary>
    public enum TitleWindowStoryboardTypes
    {
        Stopped,
        AppearanceSb,
        DisappearanceSb,
        IdleSb,
        Goal1Sb,
        Goal2Sb,
        AddTimeAppearance,
        AddTimeDisappearance,
        Delete1Team1,
        Delete1Team2,
        Delete2Team1,
        Delete2Team2,
        DisappearanceDelete1Team1,
        DisappearanceDelete1Team2,
        DisappearanceDelete2Team1,
        DisappearanceDelete2Team2,
        Team1WithoutGoalkeeperAppearance,
        Team1WithoutGoalkeeperDisappearance,
        Team2WithoutGoalkeeperAppearance,
        Team2WithoutGoalkeeperDisappearance
    }

    /// <summary>The storyboards of the "last player" sub-title's channel.</summary>
    public enum TitleWindowStoryboardTypes4LP
    {
        LastPlayerNone,
        LastPlayerIdle,
        LastPlayerScore,
        LastPlayerFouls
    }

    /// <summary>A "last player" storyboard waiting in its queue, with the player it shows.</summary>
    public class QueuedStoryboard4LP
    {
        public QueuedStoryboard4LP(TitleWindowStoryboardTypes4LP sbType, int teamId, int playerId)
        {
            SbType = sbType;
            TeamId = teamId;
            PlayerId = playerId;
        }

        public TitleWindowStoryboardTypes4LP SbType { get; private set; }
        public int TeamId { get; private set; }
        public int PlayerId { get; private set; }
    }

    /// <summary>How the penalties are shown: none, the one of the own (or guest) team with the count "NxM", or up to two per team.</summary>
    public enum ShowPenaltyType
    {
        NoPenalty,
        OnePenalty_4Own,
        OnePenalty_4Gst,
        AllPenalty_NxN
    }

    /// <summary>The running penalties of both teams, each team's remaining times in ascending order.</summary>
    public class PenaltiesInfo
    {
        /// <summary>More than a board keeps for one team.</summary>
        public const int s_maxPenaltiesPerTeam = 16;

        public uint OwnPenCount;
        public uint GstPenCount;
        public double[] OwnTeamTimes = new double[s_maxPenaltiesPerTeam];
        public double[] GstTeamTimes = new double[s_maxPenaltiesPerTeam];
        public ShowPenaltyType ShowType = ShowPenaltyType.NoPenalty;
    }

    /// <summary>
    /// The scoreboard's player statistics as last read: the info versions of each team's scores and
    /// fouls, and per team and player button the score, the fouls of the period and the total fouls.
    /// </summary>
    public class GameRuntimeInfo
    {
        private int[][] _scores = { new int[0], new int[0] };
        private int[][] _fouls = { new int[0], new int[0] };
        private int[][] _foulsTotal = { new int[0], new int[0] };

        public uint Team1ScoresInfoVersion { get; set; }
        public uint Team2ScoresInfoVersion { get; set; }
        public uint Team1FoulsInfoVersion { get; set; }
        public uint Team2FoulsInfoVersion { get; set; }

        /// <summary>Player buttons 0..number-1 per team, all counts zero.</summary>
        public void SetPlayersNumber(int number)
        {
            number = Math.Max(0, number);
            _scores = new[] { new int[number], new int[number] };
            _fouls = new[] { new int[number], new int[number] };
            _foulsTotal = new[] { new int[number], new int[number] };
        }

        public bool SetTeam1PlayerScore(int buttonInd, int score) { return SetPlayerScore(GoalTitlePlugin.s_team1Id, buttonInd, score); }
        public bool SetTeam2PlayerScore(int buttonInd, int score) { return SetPlayerScore(GoalTitlePlugin.s_team2Id, buttonInd, score); }
        public bool SetTeam1PlayerFoul(int buttonInd, int fouls, int foulsTotal) { return SetPlayerFoul(GoalTitlePlugin.s_team1Id, buttonInd, fouls, foulsTotal); }
        public bool SetTeam2PlayerFoul(int buttonInd, int fouls, int foulsTotal) { return SetPlayerFoul(GoalTitlePlugin.s_team2Id, buttonInd, fouls, foulsTotal); }

        /// <summary>True when the player's score changed; a button outside the board's players changes nothing.</summary>
        private bool SetPlayerScore(int team, int buttonInd, int score)
        {
            if (!Valid(team, buttonInd) || _scores[team][buttonInd] == score)
            {
                return false;
            }
            _scores[team][buttonInd] = score;
            return true;
        }

        /// <summary>True when the player's fouls of the period or total fouls changed.</summary>
        private bool SetPlayerFoul(int team, int buttonInd, int fouls, int foulsTotal)
        {
            if (!Valid(team, buttonInd) || (_fouls[team][buttonInd] == fouls && _foulsTotal[team][buttonInd] == foulsTotal))
            {
                return false;
            }
            _fouls[team][buttonInd] = fouls;
            _foulsTotal[team][buttonInd] = foulsTotal;
            return true;
        }

        /// <summary>Zeros for an unknown team or button (no player shown is team -1).</summary>
        public void GetPlayerInfo(int teamId, int playerId, out int score, out int fouls, out int foulsTotal)
        {
            bool valid = Valid(teamId, playerId);
            score = valid ? _scores[teamId][playerId] : 0;
            fouls = valid ? _fouls[teamId][playerId] : 0;
            foulsTotal = valid ? _foulsTotal[teamId][playerId] : 0;
        }

        private bool Valid(int team, int buttonInd)
        {
            return team >= 0 && team < _scores.Length && buttonInd >= 0 && buttonInd < _scores[team].Length;
        }
    }

    /// <summary>
    /// One &lt;Group Min Max ColumnName [ColumnValue] [Sorted] [SortedStartPos]/&gt; of the groups file:
    /// the template's player slots Min..Max take the team's players ordered by the number in column
    /// ColumnName (Sorted &gt; 0 ascending, &lt; 0 descending, skipping the first SortedStartPos), or,
    /// with Sorted 0, the players whose ColumnName value matches the regular expression ColumnValue.
    /// </summary>
    public class GroupDesc
    {
        public int Min { get; private set; }
        public int Max { get; private set; }
        public int Sorted { get; private set; }
        public int SortedStartPos { get; private set; }
        public string ColumnName { get; private set; }
        public string ColumnValue { get; private set; }

        /// <summary>A missing Min, Max or ColumnName, or a number that does not parse, throws TitlePluginException.</summary>
        public void Load(XElement element)
        {
            Min = Number(element, "Min", null);
            Max = Number(element, "Max", null);
            Sorted = Number(element, "Sorted", 0);
            SortedStartPos = Number(element, "SortedStartPos", 0);
            ColumnName = (string)element.Attribute("ColumnName");
            ColumnValue = (string)element.Attribute("ColumnValue") ?? string.Empty;
            if (string.IsNullOrEmpty(ColumnName))
            {
                throw new TitlePluginException("The group has no ColumnName: {0}", element);
            }
        }

        private static int Number(XElement element, string name, int? defaultValue)
        {
            string text = (string)element.Attribute(name);
            int value;
            if (text == null && defaultValue.HasValue)
            {
                return defaultValue.Value;
            }
            if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                throw new TitlePluginException("The group's {0} is not a number: {1}", name, element);
            }
            return value;
        }
    }
}
