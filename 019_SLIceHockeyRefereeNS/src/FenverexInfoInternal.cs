using System;
using System.Collections.Generic;
using SLGetFENVEREXInfoNS;

namespace SLIceHockeyRefereeNS
{
    /// <summary>
    /// One penalty: Info is what is sent (team, player, remaining time, id); the remaining time is
    /// StartPenaltyTime at the forward game time StartTime and runs down with the game clock.
    /// </summary>
    public class PenaltyInfoInternal
    {
        public PenaltyInfo Info;
        public string Team;
        public double StartPenaltyTime;
        public double CurrentPenaltyTime;
        public double StartTime;
    }

    /// <summary>
    /// The referee's state that TimeMgr keeps up to date and FenverexInfoMgr sends. Time is the clock
    /// as read (from the board, or elapsed time locally); ForwardTime is always the elapsed time of
    /// the period. Scores are kept per period, the current period last.
    /// </summary>
    public class FenverexInfoInternal
    {
        public TimeMgr TimeMgr;

        public bool IsReverseTime;
        public uint MaxPenaltyCount;
        public int Period = 1;
        public double Time;
        public double ForwardTime;
        public double StartFenverexTime;
        public DateTime StartTime = DateTime.Now;
        public DateTime LastUpdateTime = DateTime.Now;
        public bool IsRunning;

        public double BackTimerTime;
        public double StartBackTimerTime;
        public DateTime BackTimeStartTime = DateTime.Now;
        public DateTime BackTimerLastUpdateTime = DateTime.Now;

        public readonly List<int> Team1PeriodsScore = new List<int>();
        public readonly List<int> Team2PeriodsScore = new List<int>();

        public readonly List<PenaltyInfo> Penalties = new List<PenaltyInfo>();
        public readonly List<PenaltyInfoInternal> PenaltiesInternal = new List<PenaltyInfoInternal>();

        private int _nextPenaltyId = 1;

        /// <summary>
        /// Adds a penalty of penaltyTime seconds starting at the forward game time forwardTime. A
        /// penalty read from the board replaces the time of the same player's penalty already kept,
        /// so the board's slots are followed pass by pass; any other penalty is a new one.
        /// </summary>
        public void AddPenalty(bool bTeam1, string team, int number, double penaltyTime, double forwardTime, bool bFromBoard)
        {
            PenaltyInfoInternal penalty = bFromBoard ? PenaltiesInternal.Find(p => p.Info.IsOwn == bTeam1 && p.Info.PlayerNumber == number) : null;
            if (penalty == null)
            {
                penalty = new PenaltyInfoInternal { Info = new PenaltyInfo { IsOwn = bTeam1, PlayerNumber = number, PenaltyID = _nextPenaltyId++ }, Team = team };
                PenaltiesInternal.Add(penalty);
                Penalties.Add(penalty.Info);
            }
            penalty.StartPenaltyTime = penaltyTime;
            penalty.CurrentPenaltyTime = penaltyTime;
            penalty.StartTime = forwardTime;
            penalty.Info.Time = penaltyTime;
        }

        /// <summary>
        /// Drops the penalties of one team whose player numbers are not in the list.
        /// </summary>
        public void RemoveNonexistentPenalty(bool bTeam1, List<int> numbers)
        {
            foreach (PenaltyInfoInternal penalty in PenaltiesInternal.ToArray())
            {
                if (penalty.Info.IsOwn == bTeam1 && !numbers.Contains(penalty.Info.PlayerNumber))
                {
                    RemovePenalty(penalty);
                }
            }
        }

        /// <summary>
        /// Counts every penalty down by the game time played since its start and drops the expired ones.
        /// </summary>
        public void ProcessPenaltiesTimes()
        {
            foreach (PenaltyInfoInternal penalty in PenaltiesInternal.ToArray())
            {
                penalty.CurrentPenaltyTime = penalty.StartPenaltyTime - (ForwardTime - penalty.StartTime);
                penalty.Info.Time = penalty.CurrentPenaltyTime;
                if (penalty.CurrentPenaltyTime <= 0)
                {
                    RemovePenalty(penalty);
                }
            }
        }

        private void RemovePenalty(PenaltyInfoInternal penalty)
        {
            PenaltiesInternal.Remove(penalty);
            Penalties.Remove(penalty.Info);
        }
    }
}
