// Stand-in for the scoreboard device's COM type library SLSportTimeLib, which can't be had. It is
// a plain board: every SLSportTime object talks to the one board of this machine, which keeps the
// period, clock, penalties, info texts (goals) and player statistics that are keyed in on it (the
// Set/Add members, standing for the board's own keypad) and hands them back. A running clock counts
// in its direction from the moment it was set; penalties count down while the clock runs. Only the
// members that the parts call (019 TimeMgr, 003 GoalTitlePlugin) are declared.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SLSportTimeLib
{
    public interface ISLSportTime
    {
        void GetPlayTime(out uint pnPeriod, out double pfPlayTimeInSec, out int pbIsRunning);
    }

    public interface ISLSportTime2
    {
        /// <summary>Play time estimated at a moment given as a FILETIME.</summary>
        void GetEstPlayTime(ulong fileTime, out uint pnPeriod, out double pfPlayTimeInSec);
    }

    public interface ISLSportPenaltyTime
    {
        /// <summary>Penalty slot dwIndex of a team (0 or 1): player number and remaining time; 0/0 is an empty slot.</summary>
        void GetPenaltyTimeInfo(uint dwIndex, int nTeam, out int pnPlayerNumber, out double pfPenaltyTime);
    }

    public interface ISLSportTimeEx
    {
        /// <summary>Info text number nIndex; 5 and 6 are the goals of team 1 and team 2.</summary>
        void GetInfo(int nIndex, out string pstrInfo);
    }

    public interface ISLSportTimeReset
    {
        void Reset(int nMode);
    }

    public interface ISLSportTimeDirection
    {
        /// <summary>0: the clock counts down; 1: it counts up.</summary>
        void GetTimeDirection(out int pnDirection);
    }

    public interface ISLSportPlayerInfo
    {
        void GetMaxNumPlayers(out int maxNumber);
        void GetScoreInfoVersion(int team, out uint version);
        void GetFoulsInfoVersion(int team, out uint version);
        void GetLastPlayerScore(int team, out int buttonInd, out int score, out uint version);
        void GetLastPlayerFoulsPeriod(int team, out int buttonInd, out int fouls, out uint version);
        void GetPlayerFoulsTotal(int team, int buttonInd, out int foulsTotal);
    }

    public interface ISLSportPlayerInfo2 : ISLSportPlayerInfo
    {
        /// <summary>Info of a player button; kind 0 is the player's number.</summary>
        void GetPlayerInfo(int team, int buttonInd, int kind, out string info);
    }

    /// <summary>
    /// Co-class interface of the board object, so that it can be created with new.
    /// </summary>
    [ComImport]
    [Guid("4084B7CB-B2DD-49FC-98B1-BBD364DEF274")]
    [CoClass(typeof(SLSportTimeClass))]
    public interface SLSportTime : ISLSportTime
    {
    }

    public class SLSportTimeClass : SLSportTime, ISLSportTime2, ISLSportPenaltyTime, ISLSportTimeEx,
        ISLSportTimeReset, ISLSportTimeDirection, ISLSportPlayerInfo2
    {
        private class Player
        {
            public string Number = string.Empty;
            public int Score;
            public int FoulsPeriod;
            public int FoulsTotal;
        }

        private class Team
        {
            public readonly Dictionary<int, Player> Players = new Dictionary<int, Player>();
            public int LastScoreButton, LastFoulButton;
            public uint ScoreVersion, FoulsVersion;
            public readonly Dictionary<uint, KeyValuePair<int, double>> Penalties = new Dictionary<uint, KeyValuePair<int, double>>();

            public Player Get(int buttonInd)
            {
                Player p;
                if (!Players.TryGetValue(buttonInd, out p))
                {
                    Players[buttonInd] = p = new Player();
                }
                return p;
            }
        }

        // The one board of this machine.
        private static readonly object s_lock = new object();
        private static uint s_period = 1;
        private static double s_time;
        private static bool s_running;
        private static DateTime s_setTime = DateTime.Now;
        private static int s_direction = 1;
        private static int s_maxNumPlayers;
        private static readonly Dictionary<int, string> s_info = new Dictionary<int, string>();
        private static Team[] s_teams = { new Team(), new Team() };

        #region Keypad of the board

        public void SetPlayTime(uint period, double sec, bool running)
        {
            lock (s_lock)
            {
                Advance(DateTime.Now);
                s_period = period;
                s_time = sec;
                s_running = running;
            }
        }

        public void SetTimeDirection(int direction)
        {
            lock (s_lock) s_direction = direction;
        }

        public void SetPenalty(uint index, int team, int playerNumber, double time)
        {
            lock (s_lock)
            {
                Advance(DateTime.Now);
                s_teams[team].Penalties[index] = new KeyValuePair<int, double>(playerNumber, time);
            }
        }

        public void SetInfo(int index, string info)
        {
            lock (s_lock) s_info[index] = info;
        }

        public void SetMaxNumPlayers(int maxNumber)
        {
            lock (s_lock) s_maxNumPlayers = maxNumber;
        }

        public void SetPlayerNumber(int team, int buttonInd, string number)
        {
            lock (s_lock) s_teams[team].Get(buttonInd).Number = number;
        }

        public void AddPlayerScore(int team, int buttonInd, int points)
        {
            lock (s_lock)
            {
                s_teams[team].Get(buttonInd).Score += points;
                s_teams[team].LastScoreButton = buttonInd;
                s_teams[team].ScoreVersion++;
            }
        }

        public void AddPlayerFoul(int team, int buttonInd)
        {
            lock (s_lock)
            {
                Player p = s_teams[team].Get(buttonInd);
                p.FoulsPeriod++;
                p.FoulsTotal++;
                s_teams[team].LastFoulButton = buttonInd;
                s_teams[team].FoulsVersion++;
            }
        }

        #endregion

        public void GetPlayTime(out uint pnPeriod, out double pfPlayTimeInSec, out int pbIsRunning)
        {
            lock (s_lock)
            {
                Advance(DateTime.Now);
                pnPeriod = s_period;
                pfPlayTimeInSec = s_time;
                pbIsRunning = s_running ? 1 : 0;
            }
        }

        public void GetEstPlayTime(ulong fileTime, out uint pnPeriod, out double pfPlayTimeInSec)
        {
            lock (s_lock)
            {
                Advance(DateTime.FromFileTime((long)fileTime));
                pnPeriod = s_period;
                pfPlayTimeInSec = s_time;
            }
        }

        public void GetPenaltyTimeInfo(uint dwIndex, int nTeam, out int pnPlayerNumber, out double pfPenaltyTime)
        {
            lock (s_lock)
            {
                Advance(DateTime.Now);
                KeyValuePair<int, double> penalty;
                s_teams[nTeam].Penalties.TryGetValue(dwIndex, out penalty);
                pnPlayerNumber = penalty.Key;
                pfPenaltyTime = penalty.Value;
            }
        }

        public void GetInfo(int nIndex, out string pstrInfo)
        {
            lock (s_lock)
            {
                if (!s_info.TryGetValue(nIndex, out pstrInfo))
                {
                    pstrInfo = string.Empty;
                }
            }
        }

        /// <summary>
        /// Back to period 1 at 0, stopped, with no penalties, info texts or player statistics.
        /// </summary>
        public void Reset(int nMode)
        {
            lock (s_lock)
            {
                s_period = 1;
                s_time = 0;
                s_running = false;
                s_setTime = DateTime.Now;
                s_info.Clear();
                s_teams = new[] { new Team(), new Team() };
            }
        }

        public void GetTimeDirection(out int pnDirection)
        {
            lock (s_lock) pnDirection = s_direction;
        }

        public void GetMaxNumPlayers(out int maxNumber)
        {
            lock (s_lock) maxNumber = s_maxNumPlayers;
        }

        public void GetScoreInfoVersion(int team, out uint version)
        {
            lock (s_lock) version = s_teams[team].ScoreVersion;
        }

        public void GetFoulsInfoVersion(int team, out uint version)
        {
            lock (s_lock) version = s_teams[team].FoulsVersion;
        }

        public void GetLastPlayerScore(int team, out int buttonInd, out int score, out uint version)
        {
            lock (s_lock)
            {
                buttonInd = s_teams[team].LastScoreButton;
                score = s_teams[team].Get(buttonInd).Score;
                version = s_teams[team].ScoreVersion;
            }
        }

        public void GetLastPlayerFoulsPeriod(int team, out int buttonInd, out int fouls, out uint version)
        {
            lock (s_lock)
            {
                buttonInd = s_teams[team].LastFoulButton;
                fouls = s_teams[team].Get(buttonInd).FoulsPeriod;
                version = s_teams[team].FoulsVersion;
            }
        }

        public void GetPlayerFoulsTotal(int team, int buttonInd, out int foulsTotal)
        {
            lock (s_lock) foulsTotal = s_teams[team].Get(buttonInd).FoulsTotal;
        }

        public void GetPlayerInfo(int team, int buttonInd, int kind, out string info)
        {
            lock (s_lock) info = s_teams[team].Get(buttonInd).Number;
        }

        /// <summary>
        /// Moves the running clock and the penalties on to the moment 'now': the clock counts in
        /// its direction (down to 0 at most), penalties count down to 0.
        /// </summary>
        private static void Advance(DateTime now)
        {
            double elapsed = (now - s_setTime).TotalSeconds;
            if (elapsed <= 0)
            {
                return;
            }
            s_setTime = now;
            if (!s_running)
            {
                return;
            }
            s_time = s_direction == 0 ? Math.Max(0, s_time - elapsed) : s_time + elapsed;
            foreach (Team team in s_teams)
            {
                foreach (uint index in new List<uint>(team.Penalties.Keys))
                {
                    KeyValuePair<int, double> p = team.Penalties[index];
                    team.Penalties[index] = new KeyValuePair<int, double>(p.Key, Math.Max(0, p.Value - elapsed));
                }
            }
        }
    }
}
