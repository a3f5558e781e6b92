/*
 * Drives the game clock on a background thread. Each pass updates the shared FenverexInfoInternal
 * state and hands it to FenverexInfoMgr to prepare and send, then waits 500 ms for the stop event.
 * The time, period, penalties and goals come either from a COM board object or, without a board,
 * from the wall clock relative to an anchor moment. StartTimeUpdate must run first: it initialises
 * the channel factory and starts the thread, and StopTimeUpdate signals, joins or aborts the
 * thread, then deinitialises the factory. The worker thread and the public period and reset calls
 * serialise access by locking the shared state object. DatabaseMgr loads scores when the thread
 * starts, creates them on period changes and updates them after every pass.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;
using SLSportTimeLib;

namespace SLIceHockeyRefereeNS
{
    public class TimeMgr
    {
        #region Nested types

        /// <summary>
        /// Receives the started and paused flags. In board mode the paused argument is true when
        /// the board reports that it is not running.
        /// </summary>
        public delegate void StatusChangedHandler(bool bStarted, bool bPaused);
        public delegate void DataUpdatedHandler();

        #endregion // Nested types


        #region Constructors

        /// <summary>
        /// IsReverseTime and MaxPenaltyCount are copied from the game description only here, while
        /// period and back-timer durations are read from _localGameDesc each time they are needed.
        /// </summary>
        public TimeMgr(FenverexInfoMgr fenverexInfoMgr, Settings settings, GameDesc localGameDesc, DatabaseMgr databaseMgr)
        {
            // Sets the state object's back-reference to this manager before any other setup.
            _fenverexInfoInternal.TimeMgr = this;

            _fenverexInfoMgr = fenverexInfoMgr;
            _settings = settings;
            _localGameDesc = localGameDesc;
            _databaseMgr = databaseMgr;
            _fenverexInfoInternal.IsReverseTime = localGameDesc.IsReverseTime;
            _fenverexInfoInternal.MaxPenaltyCount = localGameDesc.MaxPenaltyCount;

            try
            {
                // Creating the COM board object is attempted once here, and any failure only
                // clears the flag, so a missing board is reported later by StartTimeUpdate when
                // UseBoard is set. Under Mono, where activation by CLSID aborts the runtime, the
                // board's co-class is created with new.
                _sportTime = Type.GetType("Mono.Runtime") != null ? new SLSportTime() : (SLSportTime)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("4084B7CB-B2DD-49FC-98B1-BBD364DEF274")));
                _bTableExist = true;
            }
            catch
            {
                _bTableExist = false;
            }
        }

        #endregion // Constructors


        #region Public members

        /// <summary>
        /// Period is 1-based, so 1 is subtracted before GameDesc clamps the index. The duration is
        /// scaled by Helper.SecondsInMinutes. The lock is on the same object the worker thread
        /// locks, and Monitor locks are reentrant, so the loop can call this while it already holds
        /// the lock.
        /// </summary>
        public double GetCurrentPeriodDuration()
        {
            lock (FenverexInfoInternal)
            {
                return Helper.SecondsInMinutes * _localGameDesc.PeriodDuration(_fenverexInfoInternal.Period - 1);
            }
        }
        /// <summary>
        /// Does nothing if already started. The channel factory is initialised before the thread
        /// starts because every pass of the loop ends with SendFENVEREXInfo. The stop event is
        /// reset so that an earlier stop does not end the new thread at once. The pause event is
        /// set so that the first unpaused pass consumes it.
        /// </summary>
        public void StartTimeUpdate()
        {
            if (_bStarted)
            {
                return;
            }

            if (_fenverexInfoMgr == null)
            {
                throw new InvalidOperationException("FenverexInfoMgr must not be null.");
            }

            // Board mode needs the COM object the constructor tried to create. Without this check
            // the loop would call GetPlayTime on a null reference every pass.
            if (_settings.UseBoard && !_bTableExist)
            {
                throw new InvalidOperationException("Table doesn't exist but supposed to use.");
            }

            _fenverexInfoMgr.InitChannelFactory();

            _timeUpdateThreadStopEvent.Reset();
            _timeUpdateThreadPauseEvent.Set();
            _timeUpdateThread = new Thread(TimeUpdateThreadStart);
            _timeUpdateThread.Start(this);

            _bStarted = true;
            _bPaused = false;

            OnStatusChanged(true, false);
        }

        /// <summary>
        /// Signals the loop to exit at its next wait, waits up to Helper.AbortThreadTimeout for it
        /// to finish, and aborts it otherwise. The channel factory is deinitialised only after the
        /// thread is gone, so the loop cannot send through a factory that is being torn down.
        /// </summary>
        public void StopTimeUpdate()
        {
            if (!_bStarted)
            {
                return;
            }

            _timeUpdateThreadStopEvent.Set();
            _timeUpdateThreadPauseEvent.Reset();
            if (_timeUpdateThread != null && !_timeUpdateThread.Join(Helper.AbortThreadTimeout))
            {
                _timeUpdateThread.Abort();
            }
            _timeUpdateThread = null;

            _bStarted = false;
            _bPaused = true;

            _fenverexInfoMgr.DeinitChannelFactory();

            OnStatusChanged(_bStarted, _bPaused);
        }
        /// <summary>
        /// Runs on the worker thread itself after an unhandled exception. For that reason it
        /// neither joins that thread nor deinitialises the channel factory; it only signals stop
        /// and publishes the stopped state.
        /// </summary>
        private void StopTimeUpdateInternal()
        {
            if (!_bStarted)
            {
                return;
            }

            _timeUpdateThreadStopEvent.Set();
            _timeUpdateThreadPauseEvent.Reset();
            _timeUpdateThread = null;

            _bStarted = false;
            _bPaused = true;

            OnStatusChanged(_bStarted, _bPaused);
        }

        /// <summary>
        /// Only sets the flag. Each later pass of the loop marks the state as not running and still
        /// prepares and sends it. The pause event is left untouched here.
        /// </summary>
        public void PauseTimeUpdate()
        {
            _bPaused = true;
            OnStatusChanged(_bStarted, _bPaused);
        }

        /// <summary>
        /// Undoes PauseTimeUpdate and also signals the pause event so the loop re-anchors.
        /// </summary>
        public void UnpauseTimeUpdate()
        {
            _bPaused = false;
            // Setting the event makes the next pass re-anchor StartTime and StartFenverexTime to the
            // current moment, so local time continues from where it stopped.
            _timeUpdateThreadPauseEvent.Set();
            OnStatusChanged(_bStarted, _bPaused);
        }

        /// <summary>
        /// Polls penalty slots 0..MaxPenaltyCount-1 from the board for one team. The board's team
        /// index is the opposite of bTeam2: 0 for team 2, 1 for team 1. A slot counts only when its
        /// player number is neither -1 nor 0 and its time is non-zero. Times are rounded to whole
        /// values. The collected numbers then go to RemoveNonexistentPenalty, so penalties the
        /// board no longer reports are dropped. If the board lacks the penalty interface, that list
        /// is empty.
        /// </summary>
        private void ProcessTablePenalties(bool bTeam2)
        {
            int nTeamNumber;
            double fPenaltyTime;

            List<Int32> penaltyNumberList = new List<Int32>();
            ISLSportPenaltyTime penaltyInterface = _sportTime as ISLSportPenaltyTime;
            for (uint i = 0; i < FenverexInfoInternal.MaxPenaltyCount; i++)
            {
                if (penaltyInterface != null)
                {
                    penaltyInterface.GetPenaltyTimeInfo(i, bTeam2 ? 0 : 1, out nTeamNumber, out fPenaltyTime);
                    if (nTeamNumber != -1 && nTeamNumber != 0 && fPenaltyTime != 0.0)
                    {
                        penaltyNumberList.Add(nTeamNumber);

                        string team = string.Empty;
                        if (_databaseMgr != null)
                        {
                            // With no database manager, the team name stays empty.
                            team = bTeam2 ? _databaseMgr.Team2TableRowDesc.Name : _databaseMgr.Team1TableRowDesc.Name;
                        }

                        _fenverexInfoInternal.AddPenalty(!bTeam2, team, nTeamNumber, Math.Round(fPenaltyTime), Math.Round(_fenverexInfoInternal.ForwardTime), true);
                    }
                }
            }
            _fenverexInfoInternal.RemoveNonexistentPenalty(!bTeam2, penaltyNumberList);
        }

        /// <summary>
        /// Converts each team's running total from the board into per-period scores. Info index 5
        /// feeds Team1PeriodsScore and index 6 feeds Team2PeriodsScore. A decimal that cannot be
        /// parsed counts as 0, and a fractional value is truncated by the int cast. Each team has
        /// its own try block, so a failure for team 1 does not skip team 2.
        /// </summary>
        private void SetTableGoals()
        {
            string teamRes;

            decimal tableGoals = 0;

            try
            {
                ISLSportTimeEx input = _sportTime as ISLSportTimeEx;
                if (input != null)
                {
                    input.GetInfo(5, out teamRes);
                    if (!decimal.TryParse(teamRes, out tableGoals))
                    {
                        tableGoals = 0;
                    }

                    // Pads or trims the list to exactly Period entries, so the current period is
                    // always its last slot.
                    while (_fenverexInfoInternal.Period > _fenverexInfoInternal.Team1PeriodsScore.Count)
                    {
                        _fenverexInfoInternal.Team1PeriodsScore.Add(0);
                    }

                    while (_fenverexInfoInternal.Period < _fenverexInfoInternal.Team1PeriodsScore.Count)
                    {
                        _fenverexInfoInternal.Team1PeriodsScore.RemoveAt(_fenverexInfoInternal.Team1PeriodsScore.Count - 1);
                    }

                    if (_fenverexInfoInternal.Period == 1)
                    {
                        _fenverexInfoInternal.Team1PeriodsScore[_fenverexInfoInternal.Period - 1] = (int)tableGoals;
                    }
                    else
                    {
                        // Suppose Period is 3 and Helper.GetTotalScoreExcludingLastPeriod returns
                        // 3 for the earlier periods. A board total of 5 puts 2 into period 3. A
                        // board total of 2 is smaller than that earlier total, so all periods are
                        // zeroed and period 3 gets 2, which keeps the overall sum equal to the
                        // board.
                        if (tableGoals < Helper.GetTotalScoreExcludingLastPeriod(_fenverexInfoInternal.Team1PeriodsScore))
                        {
                            for (int i = 0; i < _fenverexInfoInternal.Team1PeriodsScore.Count; i++)
                            {
                                _fenverexInfoInternal.Team1PeriodsScore[i] = 0;
                            }
                            _fenverexInfoInternal.Team1PeriodsScore[_fenverexInfoInternal.Period - 1] = (int)tableGoals;
                        }
                        else
                        {
                            _fenverexInfoInternal.Team1PeriodsScore[_fenverexInfoInternal.Period - 1] = (int)tableGoals - Helper.GetTotalScoreExcludingLastPeriod(_fenverexInfoInternal.Team1PeriodsScore);
                        }
                    }
                }
            }
            catch
            {
                // Nothing to do
            }


            try
            {
                ISLSportTimeEx input = _sportTime as ISLSportTimeEx;
                if (input != null)
                {
                    input.GetInfo(6, out teamRes);
                    if (!decimal.TryParse(teamRes, out tableGoals))
                    {
                        tableGoals = 0;
                    }

                    while (_fenverexInfoInternal.Period > _fenverexInfoInternal.Team2PeriodsScore.Count)
                    {
                        _fenverexInfoInternal.Team2PeriodsScore.Add(0);
                    }

                    while (_fenverexInfoInternal.Period < _fenverexInfoInternal.Team2PeriodsScore.Count)
                    {
                        _fenverexInfoInternal.Team2PeriodsScore.RemoveAt(_fenverexInfoInternal.Team2PeriodsScore.Count - 1);
                    }

                    if (_fenverexInfoInternal.Period == 1)
                    {
                        _fenverexInfoInternal.Team2PeriodsScore[_fenverexInfoInternal.Period - 1] = (int)tableGoals;
                    }
                    else
                    {
                        if (tableGoals < Helper.GetTotalScoreExcludingLastPeriod(_fenverexInfoInternal.Team2PeriodsScore))
                        {
                            for (int i = 0; i < _fenverexInfoInternal.Team2PeriodsScore.Count; i++)
                            {
                                _fenverexInfoInternal.Team2PeriodsScore[i] = 0;
                            }
                            _fenverexInfoInternal.Team2PeriodsScore[_fenverexInfoInternal.Period - 1] = (int)tableGoals;
                        }
                        else
                        {
                            _fenverexInfoInternal.Team2PeriodsScore[_fenverexInfoInternal.Period - 1] = (int)tableGoals - Helper.GetTotalScoreExcludingLastPeriod(_fenverexInfoInternal.Team2PeriodsScore);
                        }
                    }
                }
            }
            catch
            {
                // Nothing to do
            }
        }

        /// <summary>
        /// Restarts the back timer at the game description's BackTimerDuration. The loop counts it
        /// down in seconds from BackTimeStartTime. Callers may already hold the lock; re-entering
        /// it is allowed.
        /// </summary>
        private void ResetBacktimer()
        {
            lock (_fenverexInfoInternal)
            {
                _fenverexInfoInternal.BackTimerTime = _localGameDesc.BackTimerDuration;
                _fenverexInfoInternal.StartBackTimerTime = _localGameDesc.BackTimerDuration;
                _fenverexInfoInternal.BackTimeStartTime = DateTime.Now;
                _fenverexInfoInternal.BackTimerLastUpdateTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Called from the loop, under the lock, when the board reports a new period. Each
        /// penalty's start values are re-anchored to its current remaining time and the current
        /// ForwardTime. Both score lists are then resized to Period entries with the current period
        /// zeroed. Every add and remove is paired, which keeps the two lists the same length, and
        /// the loop clamps period to at least 1, so Period - 1 is a valid index.
        /// </summary>
        private void StartNextTablePeriod(int period)
        {
            _fenverexInfoInternal.Period = period;
            foreach (PenaltyInfoInternal penalty in _fenverexInfoInternal.PenaltiesInternal)
            {
                penalty.StartPenaltyTime = Math.Round(penalty.CurrentPenaltyTime);
                penalty.StartTime = Math.Round(_fenverexInfoInternal.ForwardTime);
            }

            _databaseMgr.CreateScores(_fenverexInfoInternal);

            if (_fenverexInfoInternal.Period == 1)
            {
                _fenverexInfoInternal.Team1PeriodsScore.Clear();
                _fenverexInfoInternal.Team2PeriodsScore.Clear();
            }
            while (_fenverexInfoInternal.Period > _fenverexInfoInternal.Team1PeriodsScore.Count)
            {
                _fenverexInfoInternal.Team1PeriodsScore.Add(0);
                _fenverexInfoInternal.Team2PeriodsScore.Add(0);
            }

            while (_fenverexInfoInternal.Team1PeriodsScore.Count > _fenverexInfoInternal.Period)
            {
                _fenverexInfoInternal.Team1PeriodsScore.RemoveAt(_fenverexInfoInternal.Team1PeriodsScore.Count - 1);
                _fenverexInfoInternal.Team2PeriodsScore.RemoveAt(_fenverexInfoInternal.Team2PeriodsScore.Count - 1);
            }

            _fenverexInfoInternal.Team1PeriodsScore[_fenverexInfoInternal.Period - 1] = 0;
            _fenverexInfoInternal.Team2PeriodsScore[_fenverexInfoInternal.Period - 1] = 0;

            OnDataUpdated();
        }

        /// <summary>
        /// Restarts the clock at 0 for the given period. Because ForwardTime is zeroed first, each
        /// penalty's StartTime becomes 0. With bContinue, CreateScores, padding and zeroing are
        /// skipped and existing scores are kept; only lists longer than Period are trimmed.
        /// DataUpdated is raised after the lock is released.
        /// </summary>
        public void StartNextPeriod(int period, bool bContinue)
        {
            lock (_fenverexInfoInternal)
            {
            _fenverexInfoInternal.StartTime = DateTime.Now;
            _fenverexInfoInternal.StartFenverexTime = 0;
            _fenverexInfoInternal.IsRunning = true;
            _fenverexInfoInternal.Time = 0;
            _fenverexInfoInternal.ForwardTime = 0;
            ResetBacktimer();
            _fenverexInfoInternal.Period = period;
            foreach (PenaltyInfoInternal penalty in _fenverexInfoInternal.PenaltiesInternal)
            {
                penalty.StartPenaltyTime = Math.Round(penalty.CurrentPenaltyTime);
                penalty.StartTime = Math.Round(_fenverexInfoInternal.ForwardTime);
            }

            if (!bContinue)
            {
                _databaseMgr.CreateScores(_fenverexInfoInternal);

                if (_fenverexInfoInternal.Period == 1)
                {
                    _fenverexInfoInternal.Team1PeriodsScore.Clear();
                    _fenverexInfoInternal.Team2PeriodsScore.Clear();
                }
                while (_fenverexInfoInternal.Period > _fenverexInfoInternal.Team1PeriodsScore.Count)
                {
                    _fenverexInfoInternal.Team1PeriodsScore.Add(0);
                    _fenverexInfoInternal.Team2PeriodsScore.Add(0);
                }

                _fenverexInfoInternal.Team1PeriodsScore[_fenverexInfoInternal.Period - 1] = 0;
                _fenverexInfoInternal.Team2PeriodsScore[_fenverexInfoInternal.Period - 1] = 0;
            }

            while (_fenverexInfoInternal.Team1PeriodsScore.Count > _fenverexInfoInternal.Period)
            {
                _fenverexInfoInternal.Team1PeriodsScore.RemoveAt(_fenverexInfoInternal.Team1PeriodsScore.Count - 1);
                _fenverexInfoInternal.Team2PeriodsScore.RemoveAt(_fenverexInfoInternal.Team2PeriodsScore.Count - 1);
            }

            }

            OnDataUpdated();
        }

        /// <summary>
        /// Returns to period 1 with no penalties and a single zero score per team. A board without
        /// the reset interface, or a failing board reset, is ignored so the local reset still
        /// happens. CreateScores runs before the score lists are cleared.
        /// </summary>
        public void Reset()
        {
            lock (_fenverexInfoInternal)
            {
                try
                {
                    ISLSportTimeReset resetIface = _sportTime as ISLSportTimeReset;

                    if (resetIface != null)
                    {
                        resetIface.Reset(0);
                    }
                }
                catch
                {
                    // Nothing to do
                }

                _fenverexInfoInternal.StartTime = DateTime.Now;
                _fenverexInfoInternal.StartFenverexTime = 0;
                _fenverexInfoInternal.IsRunning = true;
                _fenverexInfoInternal.Time = 0;
                ResetBacktimer();
                _fenverexInfoInternal.Period = 1;
                _fenverexInfoInternal.Penalties.Clear();
                _fenverexInfoInternal.PenaltiesInternal.Clear();

                _databaseMgr.CreateScores(_fenverexInfoInternal);
                _fenverexInfoInternal.Team1PeriodsScore.Clear();
                _fenverexInfoInternal.Team2PeriodsScore.Clear();

                _fenverexInfoInternal.Team1PeriodsScore.Add(0);
                _fenverexInfoInternal.Team2PeriodsScore.Add(0);
            }

            OnDataUpdated();
        }

        #endregion // Public members


        #region Public properties

        public bool Started
        {
            get { return _bStarted; }
        }

        public bool Paused
        {
            get { return _bPaused; }
        }

        public bool TableExist
        {
            get { return _bTableExist; }
        }

        public FenverexInfoInternal FenverexInfoInternal
        {
            get { return _fenverexInfoInternal; }
        }

        public GameDesc LocalGameDesc
        {
            get { return _localGameDesc; }
        }

        #endregion // Public properties


        #region Events

        public event StatusChangedHandler StatusChanged;
        /// <summary>
        /// Handlers run on the caller's thread. That includes the worker thread, which raises this
        /// when the board's running state changes and when a local period runs out.
        /// </summary>
        private void OnStatusChanged(bool bStarted, bool bPaused)
        {
            if (StatusChanged != null)
            {
                StatusChanged(bStarted, bPaused);
            }
        }

        public event DataUpdatedHandler DataUpdated;
        private void OnDataUpdated()
        {
            if (DataUpdated != null)
            {
                DataUpdated();
            }
        }

        #endregion // Events


        #region Private members

        /// <summary>
        /// Manual-reset, so once StopTimeUpdate sets it, every later wait in the loop returns true
        /// and the thread exits.
        /// </summary>
        private ManualResetEvent _timeUpdateThreadStopEvent = new ManualResetEvent(false);
        /// <summary>
        /// Auto-reset, so a single WaitOne(0) consumes the signal and the loop re-anchors only once
        /// per unpause.
        /// </summary>
        private AutoResetEvent _timeUpdateThreadPauseEvent = new AutoResetEvent(false);

        private FenverexInfoInternal _fenverexInfoInternal = new FenverexInfoInternal();

        /// <summary>
        /// Restores saved scores first. If the loaded period is not 1, that period continues with
        /// its scores kept; otherwise period 1 starts fresh. nDirection stays -1 when the board
        /// lacks the direction interface, and then IsReverseTime decides how board time is read.
        /// Each pass ends in finally, which updates stored scores and raises DataUpdated even after
        /// an error. The do-while then waits 500 ms on the stop event and leaves once it is set.
        /// </summary>
        private void TimeUpdateThread()
        {
            _databaseMgr.LoadScores(_fenverexInfoInternal);
            bool bContinue = _fenverexInfoInternal.Period != 1;
            StartNextPeriod(bContinue ? _fenverexInfoInternal.Period : 1, bContinue);

            int nDirection = -1;
            ISLSportTimeDirection timeDirection = _sportTime as ISLSportTimeDirection;
            if (timeDirection != null)
            {
                timeDirection.GetTimeDirection(out nDirection);
            }

            do
            {
                try
                {
                    // Get current table time and period
                    if (_bPaused)
                    {
                        // While paused, the shared state is marked not running and is still
                        // prepared and sent every pass.
                        lock (_fenverexInfoInternal)
                        {
                            _fenverexInfoInternal.IsRunning = false;
                            _fenverexInfoMgr.PrepareFENVEREXInfo(_fenverexInfoInternal);
                        }
                    }
                    else
                    {
                        // Returns true only on the first unpaused pass after Start or Unpause.
                        // Board mode consumes the signal without acting on it.
                        if (_timeUpdateThreadPauseEvent.WaitOne(0))
                        {
                            if (!_settings.UseBoard)
                            {
                                lock (_fenverexInfoInternal)
                                {
                                    _fenverexInfoInternal.IsRunning = true;
                                    _fenverexInfoInternal.StartTime = DateTime.Now;
                                    // Local time resumes from the stored Time: the later
                                    // computation adds elapsed seconds since this StartTime to
                                    // StartFenverexTime. The back timer is re-anchored from its
                                    // remaining value in the same way.
                                    _fenverexInfoInternal.StartFenverexTime = _fenverexInfoInternal.Time;
                                    _fenverexInfoInternal.LastUpdateTime = DateTime.Now;
                                    _fenverexInfoInternal.StartBackTimerTime = _fenverexInfoInternal.BackTimerTime;
                                    _fenverexInfoInternal.BackTimeStartTime = DateTime.Now;
                                    _fenverexInfoInternal.BackTimerLastUpdateTime = DateTime.Now;
                                }
                            }
                        }

                        lock (_fenverexInfoInternal)
                        {
                            // Ticks are 100 ns units, so dividing by 10,000,000 gives seconds. For
                            // example, a start value of 15 with 4.5 s elapsed gives 10.5. The
                            // result is floored at 0. This runs on every unpaused pass, with or
                            // without a board.
                            _fenverexInfoInternal.BackTimerTime = _fenverexInfoInternal.StartBackTimerTime - (((double)DateTime.Now.Ticks - _fenverexInfoInternal.BackTimeStartTime.Ticks) / 10000000.0);
                            _fenverexInfoInternal.BackTimerTime = _fenverexInfoInternal.BackTimerTime < 0 ? 0 : _fenverexInfoInternal.BackTimerTime;
                            _fenverexInfoInternal.BackTimerLastUpdateTime = DateTime.Now;
                            _fenverexInfoInternal.LastUpdateTime = DateTime.Now;

                            if (_settings.UseBoard)
                            {
                                UInt32 period;
                                double fSec;
                                int nIsRun;

                                // GetEstPlayTime, when the board offers it, overwrites the period
                                // and seconds with an estimate for LastUpdateTime given as a file
                                // time. The running flag always comes from GetPlayTime.
                                _sportTime.GetPlayTime(out period, out fSec, out nIsRun);
                                ISLSportTime2 sportTimeEx = _sportTime as ISLSportTime2;
                                if (sportTimeEx != null)
                                {
                                    long nFherenceTimeFormat = _fenverexInfoInternal.LastUpdateTime.ToFileTime();
                                    sportTimeEx.GetEstPlayTime((UInt64)nFherenceTimeFormat, out period, out fSec);
                                }

                                // Clamped so that Period - 1 indexing stays valid in period and
                                // score code.
                                if (period < 1)
                                {
                                    period = 1;
                                }


                                _fenverexInfoInternal.Time = fSec;

                                // When the board counts down (direction 0, or unknown direction
                                // with reverse time), elapsed time is the duration minus the board
                                // value. For example, a duration of 1200 with 450 showing gives a
                                // ForwardTime of 750.
                                if (nDirection == 0 || (nDirection == -1 && _fenverexInfoInternal.IsReverseTime))
                                {
                                    _fenverexInfoInternal.ForwardTime = GetCurrentPeriodDuration() - fSec;
                                }
                                else
                                {
                                    _fenverexInfoInternal.ForwardTime = fSec;
                                }

                                // StatusChanged is raised only when the board's running state
                                // changes, not on every pass.
                                if (_fenverexInfoInternal.IsRunning != (nIsRun != 0))
                                {
                                    OnStatusChanged(_bStarted, nIsRun == 0);
                                }
                                _fenverexInfoInternal.IsRunning = nIsRun != 0;

                                // A period change on the board starts the next period locally
                                // without touching the clock fields, which come from the board.
                                if (_fenverexInfoInternal.Period != period)
                                {
                                    StartNextTablePeriod((int)period);
                                }

                                // Board penalties replace local penalty computation. The two calls
                                // cover team 1 and then team 2.
                                if (_settings.UseBoardPenalties)
                                {
                                    ProcessTablePenalties(false);
                                    ProcessTablePenalties(true);
                                }
                                else
                                {
                                    _fenverexInfoInternal.ProcessPenaltiesTimes();
                                }

                                if (_settings.UseBoardsGoals)
                                {
                                    SetTableGoals();
                                }

                                _fenverexInfoMgr.PrepareFENVEREXInfo(_fenverexInfoInternal);
                            }
                            else // Not use board
                            {
                                // Without a board, ForwardTime is the anchored start plus elapsed
                                // seconds. For example, resuming at 300 and polling 12.5 s later
                                // gives 312.5. The check uses Time from the previous pass, so the
                                // pass after Time reaches the duration snaps both values to
                                // exactly the duration.
                                double fPeriodDuration = GetCurrentPeriodDuration();
                                if (_fenverexInfoInternal.Time < fPeriodDuration)
                                {
                                    _fenverexInfoInternal.ForwardTime = _fenverexInfoInternal.StartFenverexTime + (_fenverexInfoInternal.LastUpdateTime.Ticks - _fenverexInfoInternal.StartTime.Ticks) / 10000000.0;
                                    _fenverexInfoInternal.Time = _fenverexInfoInternal.ForwardTime;

                                    _fenverexInfoInternal.ProcessPenaltiesTimes();
                                    _fenverexInfoMgr.PrepareFENVEREXInfo(_fenverexInfoInternal);
                                }
                                else
                                {
                                    _fenverexInfoInternal.IsRunning = false;
                                    _fenverexInfoInternal.ForwardTime = fPeriodDuration;
                                    _fenverexInfoInternal.Time = fPeriodDuration;
                                    // Auto-pauses at the end of the period. StatusChanged is
                                    // raised on this thread while the lock is held.
                                    PauseTimeUpdate();
                                    _fenverexInfoMgr.PrepareFENVEREXInfo(_fenverexInfoInternal);
                                }
                            }
                        }
                    }

                    // Sends outside the lock on every pass, whether paused, running or in board
                    // mode.
                    _fenverexInfoMgr.SendFENVEREXInfo();
                }
                catch
                {
                    // any error should not break cycle: just wait to next giveout
                    if (_timeUpdateThreadStopEvent.WaitOne(_cErrorTimeout))
                    {
                        break;
                    }
                }
                finally
                {
                    // Update the scores and fire the corresponding event
                    _databaseMgr.UpdateScores(_fenverexInfoInternal);
                    OnDataUpdated();
                }
            } while (!_timeUpdateThreadStopEvent.WaitOne(_cWaitTimeout));
        }

        /// <summary>
        /// Entry point for the worker thread, which receives the manager as its start argument. The
        /// ThreadAbortException raised by StopTimeUpdate's Abort is absorbed. Any other exception
        /// that escapes the loop marks the manager stopped through StopTimeUpdateInternal; examples
        /// are one from LoadScores or StartNextPeriod before the loop, or one from the finally
        /// block.
        /// </summary>
        private static void TimeUpdateThreadStart(object obj)
        {
            try
            {
                TimeMgr timeMgr = obj as TimeMgr;
                if (timeMgr != null)
                {
                    timeMgr.TimeUpdateThread();
                }
            }
            catch (ThreadAbortException)
            {
                // This exception is intended to handle aborting of current thread
            }
            catch (Exception)
            {
                TimeMgr timeMgr = obj as TimeMgr;
                if (timeMgr != null)
                {
                    timeMgr.StopTimeUpdateInternal();
                }
            }
        }

        /// <summary>
        /// The flags are plain fields, written by the UI-facing methods and read by the worker
        /// thread each pass.
        /// </summary>
        private bool _bStarted;
        private bool _bPaused;
        /// <summary>
        /// Left null when the constructor could not create the board object. Board interfaces are
        /// obtained with as-casts, so their callers skip null.
        /// </summary>
        private readonly SLSportTime _sportTime;
        private Thread _timeUpdateThread;
        /// <summary>
        /// Delay in milliseconds between passes of the loop; _cErrorTimeout is the extra delay
        /// after a failed pass.
        /// </summary>
        private const int _cWaitTimeout = 500;
        private const int _cErrorTimeout = 1000;
        private readonly bool _bTableExist;
        private FenverexInfoMgr _fenverexInfoMgr;
        private Settings _settings;
        private GameDesc _localGameDesc;
        private readonly DatabaseMgr _databaseMgr;

        #endregion // Private members
    }
}
