/*
 * Checks how GameDesc reads a game description from XML. It covers period names, short names,
 * durations and localized names, the header attributes, the defaults for missing values, a wrong
 * root element, and the text summary from ToString. Load here is a helper that the other test
 * classes also use to build a GameDesc from an inline XML string.
 */
using System.IO;
using SLIceHockeyRefereeNS;
using Xunit;

namespace SLIceHockeyReferee.Tests
{
    public class GameDescTests
    {
        /// <summary>
        /// GameDesc.Load takes a file path, so the XML goes to a temp file. The file is deleted
        /// only after Load has returned.
        /// </summary>
        internal static GameDesc Load(string xml)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, xml);
            try
            {
                GameDesc gameDesc = new GameDesc();
                gameDesc.Load(file);
                return gameDesc;
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Three periods of 20, 20 and 5 minutes, running backward, with at most 3 penalties. Every
        /// TimeMgr test that needs a real game uses it.
        /// </summary>
        internal const string IceHockey =
            "<GameDesc ShortCut='32' PeriodsCount='3' BackTimerDuration='30' HideZero='true' ReverseTime='true' MaxPenaltyCnt='3'>" +
            "<Period Name='1st period' ShortName='1' Duration='20' Rus='1-й период' />" +
            "<Period Name='2nd period' ShortName='2' Duration='20' Rus='2-й период' />" +
            "<Period Name='Overtime' ShortName='OT' Duration='5' Rus='Овертайм' />" +
            "</GameDesc>";

        [Fact]
        public void Load_ReadsPeriodsNamesDurationsAndSummary()
        {
            GameDesc gameDesc = Load(IceHockey);

            Assert.True(gameDesc.Exist);
            Assert.Equal(new[] { "1st period", "2nd period", "Overtime" }, gameDesc.PeriodsName);
            Assert.Equal(new[] { "1", "2", "OT" }, gameDesc.PeriodsShortNames);
            Assert.Equal(new[] { 20, 20, 5 }, gameDesc.PeriodsDuration);
            Assert.Equal("Овертайм", gameDesc.PeriodsNames[2]["Rus"]);
            Assert.Equal(32, gameDesc.StartStopShortCut);
            Assert.Equal(30, gameDesc.BackTimerDuration);
            Assert.True(gameDesc.HideZero);
            Assert.True(gameDesc.IsReverseTime);
            Assert.Equal(3u, gameDesc.MaxPenaltyCount);
            // Periods after the last one take its duration.
            Assert.Equal(5, gameDesc.PeriodDuration(6));

            string summary = gameDesc.ToString();
            Assert.Contains("Game time runs backward; at most 3 penalties", summary);
            Assert.Contains("Period 3: 5 min.", summary);
        }

        [Fact]
        public void Load_ForwardTimeAndDefaultsOfMissingValues()
        {
            GameDesc gameDesc = Load("<GameDesc PeriodsCount='2' ReverseTime='false'><Period Name='First' /></GameDesc>");

            Assert.True(gameDesc.Exist);
            Assert.False(gameDesc.IsReverseTime);
            // A period without a duration gets 20 minutes; one missing from the file gets 0.
            Assert.Equal(new[] { 20, 0 }, gameDesc.PeriodsDuration);
            Assert.Null(gameDesc.PeriodsName[1]);
            // With no MaxPenaltyCnt or BackTimerDuration attribute, the defaults are 2 and 15.
            Assert.Equal(2u, gameDesc.MaxPenaltyCount);
            Assert.Equal(15, gameDesc.BackTimerDuration);
            Assert.Contains("Game time runs forward", gameDesc.ToString());
        }

        [Fact]
        public void Load_WrongRootLeavesNoPeriodsAndTheDefaultDuration()
        {
            // The root is not GameDesc, so nothing is read: Exist is false, and PeriodDuration
            // falls back to DefaultPeriodDuration.
            GameDesc gameDesc = Load("<Game PeriodsCount='3'><Period Duration='20' /></Game>");

            Assert.False(gameDesc.Exist);
            Assert.Null(gameDesc.PeriodsDuration);
            Assert.Equal(gameDesc.DefaultPeriodDuration, gameDesc.PeriodDuration(0));

            // A failed reload after a good load lists no periods.
            GameDesc reloaded = Load(IceHockey);
            // A random path that does not exist makes the reload fail. The periods from the
            // earlier good load must not survive in the summary.
            reloaded.Load(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            Assert.DoesNotContain("Period 1", reloaded.ToString());
        }
    }
}
