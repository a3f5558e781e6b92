/*
 * Checks FenverexInfoInternal penalty bookkeeping. Each AddPenalty makes a new penalty with its
 * own ID. ProcessPenaltiesTimes recomputes what is left from the current ForwardTime and drops
 * expired ones. A running penalty carries across TimeMgr.StartNextPeriod into the next period.
 */
using System.Collections.Generic;
using SLIceHockeyRefereeNS;
using Xunit;

namespace SLIceHockeyReferee.Tests
{
    public class PenaltyTests
    {
        [Fact]
        public void PenaltiesRunDownWithTheGameTimeAndExpire()
        {
            FenverexInfoInternal info = new FenverexInfoInternal();
            // The last two numbers are the duration and the forward time at which the penalty
            // began. At ForwardTime 100 this one has 10 + 120 − 100 = 30 s left.
            info.AddPenalty(true, "Home", 17, 120, 10, false);
            // A second penalty of the same player is a new one.
            info.AddPenalty(true, "Home", 17, 120, 30, false);
            info.AddPenalty(false, "Guest", 4, 300, 30, false);
            Assert.Equal(3, info.PenaltiesInternal.Count);
            Assert.Equal(3, info.Penalties.Count);
            Assert.Equal(3, new HashSet<int>(info.Penalties.ConvertAll(p => p.PenaltyID)).Count);

            info.ForwardTime = 100;
            info.ProcessPenaltiesTimes();
            Assert.Equal(new[] { 30.0, 50.0, 230.0 }, info.Penalties.ConvertAll(p => p.Time));

            // At 140, the first penalty ran out at 130 and is dropped. The others drop to 170 −
            // 140 = 10 and 330 − 140 = 190.
            info.ForwardTime = 140;
            info.ProcessPenaltiesTimes();
            Assert.Equal(2, info.PenaltiesInternal.Count);
            Assert.Equal(new[] { 10.0, 190.0 }, info.Penalties.ConvertAll(p => p.Time));
            Assert.Equal(new[] { true, false }, info.Penalties.ConvertAll(p => p.IsOwn));
        }

        [Fact]
        public void PenaltyCarriesOverIntoTheNextPeriod()
        {
            TimeMgr timeMgr = new TimeMgr(new FenverexInfoMgr(), new Settings(), GameDescTests.Load(GameDescTests.IceHockey), new DatabaseMgr(null));
            FenverexInfoInternal info = timeMgr.FenverexInfoInternal;
            // Starting at 1150 with 120 s, the penalty has 70 s left at the 1200 s end of period
            // 1.
            info.AddPenalty(true, "Home", 17, 120, 1150, false);
            info.ForwardTime = 1200;
            info.ProcessPenaltiesTimes();
            Assert.Equal(70, info.Penalties[0].Time);

            // In period 2, the 70 s left are counted from the new period's clock, so at
            // ForwardTime 10 it shows 60. The new period also adds a 0 score entry for each team.
            timeMgr.StartNextPeriod(2, false);
            info.ForwardTime = 10;
            info.ProcessPenaltiesTimes();

            Assert.Equal(2, info.Period);
            Assert.Equal(60, info.Penalties[0].Time);
            Assert.Equal(new[] { 0, 0 }, info.Team1PeriodsScore);
        }
    }
}
