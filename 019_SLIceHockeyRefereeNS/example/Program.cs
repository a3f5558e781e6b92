// Example of 019 with 015: loads a GameDesc XML, runs TimeMgr on its local clock and reads the
// period, clock and penalties back through SLGetFENVEREXInfo, which receives TimeMgr's snapshots
// over the FenverexInfo endpoint. A penalty is added after 2 s and the next period started after 4 s,
// as the referee would.
using System;
using System.Threading;
using SLGetFENVEREXInfoNS;
using SLIceHockeyRefereeNS;

namespace RefereeExample
{
    internal static class Program
    {
        /// <summary>
        /// The first argument names the game description, else IceHockey.xml; returns 1 when it
        /// cannot be loaded and 0 after the run.
        /// </summary>
        private static int Main(string[] args)
        {
            string fileName = args.Length > 0 ? args[0] : "IceHockey.xml";
            GameDesc gameDesc = new GameDesc();
            gameDesc.Load(fileName);
            if (!gameDesc.Exist)
            {
                Console.Error.WriteLine("Cannot load the game description " + fileName);
                return 1;
            }
            Console.WriteLine("Game description " + fileName + ":" + gameDesc);

            // The service is initialised before TimeMgr starts sending snapshots and released in
            // the finally block after the time updates stop.
            SLGetFENVEREXInfo timer = new SLGetFENVEREXInfo();
            timer.InitService();
            // The default DatabaseMgr takes its file from the registry; without one the scores
            // live only in memory.
            TimeMgr timeMgr = new TimeMgr(new FenverexInfoMgr(), new Settings(), gameDesc, new DatabaseMgr());
            timeMgr.StartTimeUpdate();
            try
            {
                // Six passes of about one second each: a penalty at second 2, the next period at
                // second 4, and a readout every pass.
                for (int second = 1; second <= 6; second++)
                {
                    Thread.Sleep(1000);
                    FenverexInfoInternal info = timeMgr.FenverexInfoInternal;
                    if (second == 2)
                    {
                        // The snapshot object is locked, as DatabaseMgr does, so the change does
                        // not interleave with other users of it.
                        lock (info)
                        {
                            // Starting at the current ForwardTime makes the penalty run down from
                            // now; false marks it as not from the board, so it is always a new
                            // penalty.
                            info.AddPenalty(true, "Home", 17, 2 * Helper.SecondsInMinutes, info.ForwardTime, false);
                        }
                        Console.WriteLine("-- penalty: home #17, 2 min");
                    }
                    if (second == 4)
                    {
                        lock (info)
                        {
                            timeMgr.StartNextPeriod(info.Period + 1, false);
                        }
                        Console.WriteLine("-- next period");
                    }
                    Show(timer);
                }
            }
            finally
            {
                timeMgr.StopTimeUpdate();
                timer.ReleaseService();
            }
            return 0;
        }

        private static void Show(SLGetFENVEREXInfo timer)
        {
            uint period, penaltyCount;
            double time;
            int running;
            string periodName;
            timer.GetPlayTime(out period, out time, out running);
            timer.GetDescription(0, out periodName);
            timer.GetPenaltyCount(out penaltyCount);
            Console.Write("period {0} ({1}) {2} {3}", period, periodName, Clock(time), running != 0 ? "running" : "stopped");
            for (uint i = 0; i < penaltyCount; i++)
            {
                int ownTeam, number;
                double rest;
                timer.GetPenaltyTimeInfo(i, out ownTeam, out number, out rest);
                Console.Write(" | penalty {0} #{1} {2}", ownTeam != 0 ? "home" : "guest", number, Clock(rest));
            }
            Console.WriteLine();
        }

        private static string Clock(double seconds)
        {
            // Minutes and tenths of seconds; example: 125.4 gives 125 / 60 = 2 and 125.4 % 60 =
            // 5.4, so "02:05.4".
            return string.Format("{0:00}:{1:00.0}", (int)seconds / 60, seconds % 60);
        }
    }
}
