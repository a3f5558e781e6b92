/*
 * Tests the goal title's per-player scoreboard statistics and its player groups without any
 * window. Each statistics test builds a fresh GameRuntimeInfo and sizes it with SetPlayersNumber
 * before calling any setter. The setters return true only when a stored value changes, and
 * GetPlayerInfo reads the values back by team id and player index. The group tests parse Group
 * elements from the sample Groups.xml in the test output folder, or expect TitlePluginException
 * for a bad element.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using GoalTitlePluginNS;
using TitlePluginsInterfaces;
using Xunit;

namespace GoalTitle.Tests
{
    /// <summary>The goal title's WPF-free helpers: the scoreboard's player statistics and the player groups.</summary>
    public class GoalTitleTests
    {
        [Fact]
        public void AScoreChangeIsReportedOnceAndKeptPerTeam()
        {
            GameRuntimeInfo info = new GameRuntimeInfo();
            info.SetPlayersNumber(12);

            Assert.True(info.SetTeam1PlayerScore(3, 2));
            // The same score for the same player is not a change, so the setter returns false.
            Assert.False(info.SetTeam1PlayerScore(3, 2));
            // Player 3 of team 2 is stored apart from player 3 of team 1, so each team reads back
            // its own score.
            Assert.True(info.SetTeam2PlayerScore(3, 5));

            int score, fouls, total;
            info.GetPlayerInfo(GoalTitlePlugin.s_team1Id, 3, out score, out fouls, out total);
            Assert.Equal(2, score);
            info.GetPlayerInfo(GoalTitlePlugin.s_team2Id, 3, out score, out fouls, out total);
            Assert.Equal(5, score);
        }

        [Fact]
        public void AFoulChangeCountsWhenEitherThePeriodsOrTheTotalFoulsChange()
        {
            GameRuntimeInfo info = new GameRuntimeInfo();
            info.SetPlayersNumber(12);

            Assert.True(info.SetTeam2PlayerFoul(0, 1, 1));
            Assert.False(info.SetTeam2PlayerFoul(0, 1, 1));
            // Only the third argument differs from the previous call, and that alone counts as a
            // change.
            Assert.True(info.SetTeam2PlayerFoul(0, 1, 2));

            int score, fouls, total;
            info.GetPlayerInfo(GoalTitlePlugin.s_team2Id, 0, out score, out fouls, out total);
            // No score was set, so the result is score 0, fouls 1 and total 2 from the last foul
            // call.
            Assert.Equal(new[] { 0, 1, 2 }, new[] { score, fouls, total });
        }

        [Fact]
        public void AButtonOutsideTheBoardsPlayersChangesNothingAndReadsAsZero()
        {
            GameRuntimeInfo info = new GameRuntimeInfo();
            info.SetPlayersNumber(5);

            // With 5 players the valid indices are 0 to 4, so index 5 is refused, as is -1 below.
            Assert.False(info.SetTeam1PlayerScore(5, 3));
            Assert.False(info.SetTeam1PlayerFoul(-1, 1, 1));

            int score, fouls, total;
            // An unknown team id and player index read as all zeros instead of failing.
            info.GetPlayerInfo(-1, -1, out score, out fouls, out total);
            Assert.Equal(new[] { 0, 0, 0 }, new[] { score, fouls, total });
        }

        [Fact]
        public void TheSampleGroupsFileGivesFilterAndSortedGroups()
        {
            XDocument doc = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Groups.xml"));
            GroupDesc[] groups = doc.Root.Elements("Group").Select(e => { GroupDesc g = new GroupDesc(); g.Load(e); return g; }).ToArray();

            // Each group prints as Min-Max Column=Value Sorted/SortedStartPos: the first has Min
            // 1, Max 1, column Pos with value 1 and Sorted 0; the second has Min 2, Max 4, column
            // Points with no value and Sorted -1.
            Assert.Equal(new[] { "1-1 Pos=1 0/0", "2-4 Points= -1/0" },
                groups.Select(g => string.Format("{0}-{1} {2}={3} {4}/{5}", g.Min, g.Max, g.ColumnName, g.ColumnValue, g.Sorted, g.SortedStartPos)));
        }

        [Theory]
        [InlineData("<Group Min='1' Max='x' ColumnName='Pos' />")]
        [InlineData("<Group Min='1' Max='2' />")]
        public void ABadGroupIsRefusedWithTheTitlePluginError(string group)
        {
            // The first element has a non-numeric Max and the second has no ColumnName; each is
            // refused with TitlePluginException.
            Assert.Throws<TitlePluginException>(() => new GroupDesc().Load(XElement.Parse(group)));
        }
    }
}
