/*
 * Tests the shot chart's StatsSuitLoader and CoordinatesTranslator without any window. The loader
 * reads the sample Shots.txt once, then GetPlayerShots filters the shots by team id and player
 * number, both given as strings. The translator is set up with Initialize before
 * TranslateCoordinates maps court points onto a screen quadrilateral.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using PlayerShotsPlugin;
using Xunit;

namespace PlayerShots.Tests
{
    /// <summary>The WPF-free parts of the shot chart: the statistics file and the court-to-screen mapping.</summary>
    public class PlayerShotsTests
    {
        private static string SampleFile
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Shots.txt"); }
        }

        [Fact]
        public void SampleStatisticsGiveThePlayersShots()
        {
            StatsSuitLoader loader = new StatsSuitLoader();
            loader.LoadStatistic(SampleFile);

            var shots = loader.GetPlayerShots("1", "10");

            // Each shot is printed as team;player;made;x;y, giving player 10's three shots in file
            // order.
            Assert.Equal(new[] { "1;10;True;3;7", "1;10;False;6;2", "1;10;True;10;12" },
                shots.Select(s => string.Join(";", s.TeamId, s.PlayerNumber, s.IsMade, s.X, s.Y)));
        }

        [Fact]
        public void WithoutAPlayerNumberTheWholeTeamsShotsAreGiven()
        {
            StatsSuitLoader loader = new StatsSuitLoader();
            loader.LoadStatistic(SampleFile);

            // A null player number returns all of team 1's shots, four in the sample.
            Assert.Equal(4, loader.GetPlayerShots("1", null).Count);
            // Every team 2 shot in the sample belongs to player 5.
            Assert.All(loader.GetPlayerShots("2", null), s => Assert.Equal("5", s.PlayerNumber));
        }

        [Fact]
        public void ARecordThatDoesNotParseNamesItsLine()
        {
            string file = Path.GetTempFileName();
            // The header line is skipped, "1" is read as made, and "maybe" in the made field fails
            // to parse.
            File.WriteAllLines(file, new[] { "# header", "1;10;1;3;7", "1;10;maybe;3;7" });
            try
            {
                FormatException e = Assert.Throws<FormatException>(() => new StatsSuitLoader().LoadStatistic(file));
                Assert.Contains("line 3", e.Message);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void CourtPointsMapOntoTheScreenQuadrilateralLessTheBallOffset()
        {
            CoordinatesTranslator translator = new CoordinatesTranslator();
            // The court is 28 by 15 and the screen corners are given as top-left, top-right,
            // bottom-left and bottom-right, followed by the 8 and 4 offsets for the ball.
            translator.Initialize(28, 15, new Vector(160, 300), new Vector(560, 300), new Vector(60, 520), new Vector(660, 520), 8, 4);

            // Each court corner maps to its screen corner less (8, 4): for example (160, 300)
            // becomes (152, 296).
            Assert.Equal(new Point(152, 296), Translate(translator, 0, 0));
            Assert.Equal(new Point(552, 296), Translate(translator, 28, 0));
            Assert.Equal(new Point(52, 516), Translate(translator, 0, 15));
            Assert.Equal(new Point(652, 516), Translate(translator, 28, 15));
            // Bilinear trace: at y = 3/15 = 0.2 the screen row is 300 + 0.2·220 = 344, and the
            // left and right edges are 140 and 580; x = 7/28 = 0.25 gives 140 + 0.25·440 = 250, so
            // the result is (250 − 8, 344 − 4) = (242, 340).
            Assert.Equal(new Point(242, 340), Translate(translator, 7, 3));
        }

        private static Point Translate(CoordinatesTranslator translator, double x, double y)
        {
            double sx, sy;
            translator.TranslateCoordinates(x, y, out sx, out sy);
            // The coordinates are rounded to 6 decimals so that floating-point noise does not
            // break the exact Point comparison.
            return new Point(Math.Round(sx, 6), Math.Round(sy, 6));
        }
    }
}
