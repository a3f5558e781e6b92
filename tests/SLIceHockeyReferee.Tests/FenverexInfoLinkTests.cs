/*
 * Drives the whole link from FenverexInfoMgr to the SLGetFENVEREXInfo service over a local address
 * on a free port. The service is started before the sender's channel, and both are torn down in
 * the finally block, where the service settings are also reloaded. Game state is written into
 * TimeMgr's FenverexInfoInternal under its lock. PrepareFENVEREXInfo snapshots that state, and
 * SendFENVEREXInfo delivers the snapshot. The timer's getters then read it back, and the Ext
 * variants project a running clock to a given tick count.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using SLGetFENVEREXInfoNS;
using SLIceHockeyRefereeNS;
using Xunit;

namespace SLIceHockeyReferee.Tests
{
    public class FenverexInfoLinkTests
    {
        /// <summary>
        /// Port 0 lets the OS pick an unused port. The listener is stopped straight away, so the
        /// port is only known to be free at that moment.
        /// </summary>
        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void SnapshotSentByFenverexInfoMgrIsReadBackThroughTheGetters()
        {
            // Sets the address before the service and channel are initialised, so this test uses
            // its own port.
            SLGetFENVEREXInfoNS.Properties.Settings.Default.FenverexInfoAddress = "http://localhost:" + FreePort() + "/SLGetFENVEREXInfo/";
            SLGetFENVEREXInfo timer = new SLGetFENVEREXInfo();
            FenverexInfoMgr sender = new FenverexInfoMgr();
            timer.InitService();
            sender.InitChannelFactory();
            try
            {
                // DatabaseMgr with a null path: this test needs no game database.
                TimeMgr timeMgr = new TimeMgr(sender, new Settings(), GameDescTests.Load(GameDescTests.IceHockey), new DatabaseMgr(null));
                FenverexInfoInternal info = timeMgr.FenverexInfoInternal;
                lock (info)
                {
                    info.Period = 2;
                    info.ForwardTime = 300;
                    info.IsRunning = false;
                    info.LastUpdateTime = DateTime.Now;
                    info.BackTimerTime = 12;
                    // Penalty of 120 s that began at forward time 200. At forward time 300 it has
                    // 200 + 120 − 300 = 20 s left, which the penalty assert below expects.
                    info.AddPenalty(true, "Home", 17, 120, 200, false);
                    info.ProcessPenaltiesTimes();
                    // Snapshotted inside the lock so no other thread changes info half-way
                    // through. Sending happens outside the lock.
                    sender.PrepareFENVEREXInfo(info);
                }
                sender.SendFENVEREXInfo();

                uint period, penaltyCount;
                double sec, min, max, rest;
                int running, ownTeam, number;
                string name;
                bool hideZero;
                timer.GetPlayTime(out period, out sec, out running);
                Assert.Equal(2u, period);
                // Reverse time in the 20-minute period 2: 1200 − 300 = 900 s shown.
                Assert.Equal(900, sec);
                Assert.Equal(0, running);
                timer.GetDescription(0, out name);
                Assert.Equal("2nd period", name);
                timer.GetDescription(1, out name);
                Assert.Equal("2", name);
                Dictionary<string, string> names = new Dictionary<string, string>();
                ((ISLVHLSportTime3)timer).GetPeriodNames(names, out period);
                Assert.Equal("2-й период", names["Rus"]);
                timer.GetPeriod(out period, out min, out max);
                Assert.Equal(1200, max);
                timer.GetBackTimerInfo(out hideZero, out rest);
                Assert.True(hideZero);
                Assert.Equal(12, rest);
                timer.GetPenaltyCount(out penaltyCount);
                Assert.Equal(1u, penaltyCount);
                timer.GetPenaltyTimeInfo(0, out ownTeam, out number, out rest);
                // An own-team penalty is reported as 1.
                Assert.Equal(1, ownTeam);
                Assert.Equal(17, number);
                Assert.Equal(20, rest);

                // The clock runs: readers count on from the snapshot's update time.
                DateTime updateTime = DateTime.Now;
                lock (info)
                {
                    info.IsRunning = true;
                    info.LastUpdateTime = updateTime;
                    sender.PrepareFENVEREXInfo(info);
                }
                sender.SendFENVEREXInfo();
                // 25,000,000 ticks of 100 ns is 2.5 s after the update time. The running clock
                // gives 900 − 2.5 = 897.5, and the penalty gives 20 − 2.5 = 17.5.
                long currTime = updateTime.Ticks + 25000000;
                timer.GetPlayTimeExt(currTime, out period, out sec, out running);
                Assert.Equal(897.5, sec, 6);
                timer.GetPenaltyTimeInfoExt(currTime, 0, out ownTeam, out number, out rest);
                Assert.Equal(17.5, rest, 6);

                // A penalty sent again with the same time keeps its own update time.
                lock (info)
                {
                    // Same forward time but an update time 1 s later. The play time now counts
                    // only 1.5 s, giving 898.5. The unchanged penalty still counts from the
                    // earlier time.
                    info.LastUpdateTime = updateTime.AddSeconds(1);
                    sender.PrepareFENVEREXInfo(info);
                }
                sender.SendFENVEREXInfo();
                timer.GetPlayTimeExt(currTime, out period, out sec, out running);
                Assert.Equal(898.5, sec, 6);
                timer.GetPenaltyTimeInfoExt(currTime, 0, out ownTeam, out number, out rest);
                Assert.Equal(17.5, rest, 6);
            }
            finally
            {
                // Teardown runs in reverse order of setup. Reload drops the changed address from
                // the settings.
                sender.DeinitChannelFactory();
                timer.ReleaseService();
                SLGetFENVEREXInfoNS.Properties.Settings.Default.Reload();
            }
        }
    }
}
