/*
 * Tests TimeMgr's update loop in two modes. With a local clock, it runs until the period's
 * duration and then pauses. With the scoreboard, it copies the period, time, penalties and goals
 * from an SLSportTimeClass board into FenverexInfoInternal. Both tests start the loop, poll the
 * shared info object under its lock through WaitFor, and stop the loop in a finally block. WaitFor
 * is also used by the database tests.
 */
using System;
using System.Diagnostics;
using System.Threading;
using SLIceHockeyRefereeNS;
using SLSportTimeLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SLIceHockeyReferee.Tests
{
    public class TimeMgrTests
    {
        /// <summary>
        /// Checks the condition under the info lock, because TimeMgr writes info from its own
        /// thread. It polls every 50 ms and throws TimeoutException after 10 s.
        /// </summary>
        internal static void WaitFor(FenverexInfoInternal info, Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 10000)
            {
                lock (info)
                {
                    if (condition())
                    {
                        return;
                    }
                }
                Thread.Sleep(50);
            }
            throw new TimeoutException();
        }

        [Fact]
        public void LocalClockStopsAndPausesAtTheEndOfThePeriod()
        {
            // One period of one minute, so the end comes 60 s after the clock starts.
            GameDesc gameDesc = GameDescTests.Load("<GameDesc PeriodsCount='1'><Period Name='Only' Duration='1' /></GameDesc>");
            TimeMgr timeMgr = new TimeMgr(new FenverexInfoMgr(), new Settings(), gameDesc, new DatabaseMgr(null));
            FenverexInfoInternal info = timeMgr.FenverexInfoInternal;
            bool pausedByClock = false;
            // Remembers whether any status change reported started and paused together, as happens
            // when the clock ends the period.
            timeMgr.StatusChanged += (started, paused) => pausedByClock |= started && paused;

            timeMgr.StartTimeUpdate();
            try
            {
                WaitFor(info, () => info.ForwardTime > 0);
                Assert.True(info.IsRunning);
                // 60 s played: the one-minute period is over.
                lock (info)
                {
                    // Moving StartTime 60 s back brings the elapsed time to the period's end on
                    // the next update.
                    info.StartTime = info.StartTime.AddSeconds(-60);
                }
                WaitFor(info, () => timeMgr.Paused);

                // Waits past another second to show that the paused clock stays at 60 and does not
                // count on.
                Thread.Sleep(1200);
                lock (info)
                {
                    Assert.False(info.IsRunning);
                    Assert.Equal(60, info.Time);
                    Assert.Equal(60, info.ForwardTime);
                }
                Assert.True(timeMgr.Started);
                Assert.True(pausedByClock);
            }
            finally
            {
                timeMgr.StopTimeUpdate();
            }
            // StopTimeUpdate also clears Started.
            Assert.False(timeMgr.Started);
        }

        [Fact]
        public void BoardModeReadsTimePenaltiesAndGoalsFromTheBoard()
        {
            // The board is put in a known state: reset, time direction 0, period 2 at 300 s and
            // not running.
            SLSportTimeClass board = new SLSportTimeClass();
            board.Reset(0);
            board.SetTimeDirection(0);
            // The board shows 300 s in a reversed 20-minute period, which the asserts expect as
            // ForwardTime 1200 − 300 = 900.
            board.SetPlayTime(2, 300, false);
            // Board team 1 is the home team (team 1), board team 0 the guests.
            board.SetPenalty(0, 1, 17, 90);
            board.SetPenalty(0, 0, 17, 45);
            // The asserts below read info 5 as the home team's goals and info 6 as the guests',
            // both credited to the current period 2.
            board.SetInfo(5, "3");
            board.SetInfo(6, "1");

            Settings settings = new Settings { UseBoard = true, UseBoardPenalties = true, UseBoardsGoals = true };
            TimeMgr timeMgr = new TimeMgr(new FenverexInfoMgr(), settings, GameDescTests.Load(GameDescTests.IceHockey), new DatabaseMgr(null));
            FenverexInfoInternal info = timeMgr.FenverexInfoInternal;
            // With UseBoard set, TimeMgr finds the board at construction.
            Assert.True(timeMgr.TableExist);

            int guestPenaltyId;
            timeMgr.StartTimeUpdate();
            try
            {
                // Scores arrive only after a board poll, so the test waits for the home goals of
                // period 2.
                WaitFor(info, () => info.Team1PeriodsScore.Count == 2 && info.Team1PeriodsScore[1] == 3);
                lock (info)
                {
                    Assert.Equal(2, info.Period);
                    Assert.Equal(300, info.Time);
                    Assert.Equal(900, info.ForwardTime);
                    Assert.False(info.IsRunning);
                    Assert.Equal(new[] { 17, 17 }, info.Penalties.ConvertAll(p => p.PlayerNumber));
                    Assert.Equal(new[] { 90.0, 45.0 }, info.Penalties.ConvertAll(p => p.Time));
                    Assert.Equal(new[] { true, false }, info.Penalties.ConvertAll(p => p.IsOwn));
                    Assert.Equal(new[] { 0, 1 }, info.Team2PeriodsScore);
                    // Kept to show later that the guests' penalty is updated in place and not
                    // replaced.
                    guestPenaltyId = info.Penalties[1].PenaltyID;
                }

                // The guests' slot shows a new time of the same player, the home slot is cleared
                // and a goal is added: only the home penalty goes, the guests' one takes the time.
                board.SetPenalty(0, 0, 17, 40);
                board.SetPenalty(0, 1, 0, 0);
                board.SetInfo(5, "4");
                WaitFor(info, () => !info.Penalties.Exists(p => p.IsOwn) && info.Team1PeriodsScore[1] == 4);
                lock (info)
                {
                    Assert.Single(info.Penalties);
                    Assert.Equal(guestPenaltyId, info.Penalties[0].PenaltyID);
                    Assert.Equal(40, info.Penalties[0].Time);
                }
            }
            finally
            {
                timeMgr.StopTimeUpdate();
                // Resets the board so the next use starts from an empty board.
                board.Reset(0);
            }
        }
    }
}
