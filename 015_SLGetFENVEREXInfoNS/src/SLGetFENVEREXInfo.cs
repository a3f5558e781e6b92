/*
 * Exposes a shared game-clock snapshot (`FenverexInfo`) to COM clients through a set of sport-time
 * interfaces covering periods, penalties, shootouts, extra clocks, fouls, timeouts and volleyball
 * state. The class owns one `SLGetFENVEREXInfoService`, and `InitService` and `ReleaseService`
 * forward to its `Init` and `Release`. Every getter reads the service's `FenverexInfo` while
 * holding a lock on that same object. Running clocks are not stored ticking: a getter takes the
 * stored seconds, adds or subtracts the elapsed ticks since the matching last-update time
 * multiplied by 0.0000001 (100 ns ticks to seconds), then clamps the result. The `Ext` variants
 * and several others take the current tick count from the caller instead of reading
 * `DateTime.Now`.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace SLGetFENVEREXInfoNS
{
  /// <summary>
  /// One penalty entry. `Time` is the remaining penalty in seconds as of that penalty's last
  /// update, which the getters obtain from the service's `LastPenUpdateTime(index)` rather than
  /// from a field here.
  /// </summary>
  [DataContract]
  public class PenaltyInfo
  {
    [DataMember] public bool IsOwn;
    [DataMember] public double Time;
    [DataMember] public int PlayerNumber;
    [DataMember] public int PenaltyID;
  }

  /// <summary>
  /// One extra clock read by `GetTime`. `Time` is its value in seconds at `LastUpdateTime`; it
  /// counts down when `IsReverse` is set, and it is clamped to `MinTime`..`MaxTime` only when
  /// `RangedTime` is set.
  /// </summary>
  [DataContract]
  public class TimeInfo
  {
    [DataMember] public double MinTime;
    [DataMember] public double MaxTime;
    [DataMember] public bool IsReverse;
    [DataMember] public double Time;
    [DataMember] public DateTime LastUpdateTime;
    [DataMember] public bool IsRunning;
    [DataMember] public string Name;
    [DataMember] public bool IsShow;
    [DataMember] public bool RangedTime;
  }

  /// <summary>
  /// The snapshot that every getter reads. The object itself is also the lock target, so the fields
  /// returned by one call are read together under one lock.
  /// </summary>
  [DataContract]
  public class FenverexInfo
  {
    [DataMember] public bool IsReverseTime;
    [DataMember] public bool IsRunning;
    [DataMember] public int Period;
    /// <summary>
    /// Period clock in seconds at `LastUpdateTime`; while `IsRunning` is set, getters extrapolate
    /// from it in the direction given by `IsReverseTime`.
    /// </summary>
    [DataMember] public double Time;

    [DataMember] public PenaltyInfo[] Penalties;
    /// <summary>
    /// Penalty getters check indexes against this count, not against `Penalties.Length`, so every
    /// index below it must exist in `Penalties`.
    /// </summary>
    [DataMember] public int PenaltyCount;

    [DataMember] public string PeriodName;
    [DataMember] public string PeriodShortName;

    [DataMember] public DateTime LastUpdateTime;

    [DataMember] public double MaxPeriodTime;
    [DataMember] public double MinPeriodTime;

    [DataMember] public double MaxPenaltyTime;
    [DataMember] public double MinPenaltyTime;

    /// <summary>
    /// `GetMaxShootoutsCount` reports only the length of `Team1Shootouts`; `GetShootoutState`
    /// checks each team's array against its own length.
    /// </summary>
    [DataMember] public ShootoutState[] Team1Shootouts;
    [DataMember] public ShootoutState[] Team2Shootouts;

    [DataMember] public bool IsShootouts;

    [DataMember] public Dictionary<string, string> PeriodNames;

    /// <summary>
    /// The back timer always counts down from `BackTimerLastUpdateTime` while the main `IsRunning`
    /// flag is set, and it is floored at `MinBackTimerTime`.
    /// </summary>
    [DataMember] public double BackTimerTime;
    [DataMember] public DateTime BackTimerLastUpdateTime;
    [DataMember] public double MinBackTimerTime;
    [DataMember] public bool HideZero;

    /// <summary>
    /// Addition time counts up only while both `IsRunning` and `IsAdditionTime` are set. It is not
    /// clamped to `MaxAdditionTime`; that limit is returned separately.
    /// </summary>
    [DataMember] public bool IsAdditionTime;
    [DataMember] public double AdditionTime;
    [DataMember] public double MaxAdditionTime;
    [DataMember] public DateTime AdditionTimeLastUpdateTime;
    [DataMember] public bool IsStopTimeDuringAdditionTime;

    [DataMember] public TimeInfo[] Times;

    [DataMember] public int Team1FoulsCount;
    [DataMember] public int Team2FoulsCount;
    [DataMember] public int Team1TimeoutsCount;
    [DataMember] public int Team2TimeoutsCount;
    [DataMember] public int TeamTimoutsCountMax;

    [DataMember] public int FeedingTeam;
    [DataMember] public bool UseFeeding;

    [DataMember] public enumVolleyballGameState VolleyballGameState;
    [DataMember] public enumGoalkeeperUsage GoalkeeperUsage;
  }

  /// <summary>
  /// Get FENVEREX info implements properties that are defined in interfaces for different sport types.
  /// </summary>
  [GuidAttribute("9F6EE0BB-FD3A-4f64-A6A3-6AE10A789167")]
  [ClassInterface(ClassInterfaceType.None)]
  [ProgId("SLGetFENVEREXInfo.SLGetFENVEREXInfo")]
  public class SLGetFENVEREXInfo :
      ISLGetFENVEREXInfo,
      ISLVHLSportTime,
      ISLVHLSportPenaltyTime,
      ISLVHLSportTime2,
      ISLVHLSportPenaltyTime2,
      ISLVHLSportShootouts,
      ISLVHLSportTime3,
      ISLVHLSportTime4,
      ISLVHLSportAdditionTime,
      ISLVHLSportTimeExt,
      ISLVHLSportTime5,
      ISLVHLSportVolleyball,
      ISLVHLSportGoalkeeperUsage
  {
    #region Public
    /// <summary>
    /// Forwards to the service's `Init`. Every getter locks `_infoService.FenverexInfo`, and
    /// locking a null reference throws, so that object must exist before any getter is called.
    /// </summary>
    public void InitService()
    {
      _infoService.Init();
    }

    public void ReleaseService()
    {
      _infoService.Release();
    }

    /// <summary>
    /// Always reports playing as 1 and returns the period clock computed by `GetPlayTime`,
    /// discarding the period number.
    /// </summary>
    public void GetAnyTime(out int pbPlaying, out double pfCurrentTimeInSec, out int pbIsRunning)
    {
      pbPlaying = 1;
      uint dummy;
      GetPlayTime(out dummy, out pfCurrentTimeInSec, out pbIsRunning);
    }

    public void GetDescription(int nIndex, out string pstrInfo)
    {
      // Every getter locks the shared FenverexInfo object so the fields read together come from
      // one consistent update.
      lock (_infoService.FenverexInfo)
      {
        // Index 0 returns the full period name; any other value, including a negative one, returns
        // the short name.
        switch (nIndex)
        {
          case 0:
            pstrInfo = _infoService.FenverexInfo.PeriodName;
            break;
          default:
            pstrInfo = _infoService.FenverexInfo.PeriodShortName;
            break;
        }
      }
    }

    /// <summary>
    /// Example: `Time` = 600, reverse, running, last updated 25,000,000 ticks ago gives 600 - 2.5 =
    /// 597.5 seconds. The minimum is applied before the maximum, so if `MinPeriodTime` exceeds
    /// `MaxPeriodTime` the result is `MaxPeriodTime`.
    /// </summary>
    public void GetPlayTime(out uint pnPeriod, out double pfPlayTimeInSec, out int pbIsRunning)
    {
      lock (_infoService.FenverexInfo)
      {
        pnPeriod = (uint)_infoService.FenverexInfo.Period;
        pbIsRunning = _infoService.FenverexInfo.IsRunning ? 1 : 0;
        if (_infoService.FenverexInfo.IsRunning)
          pfPlayTimeInSec = _infoService.FenverexInfo.IsReverseTime ?
            _infoService.FenverexInfo.Time - (DateTime.Now.Ticks - _infoService.FenverexInfo.LastUpdateTime.Ticks) * 0.0000001 :
            _infoService.FenverexInfo.Time + (DateTime.Now.Ticks - _infoService.FenverexInfo.LastUpdateTime.Ticks) * 0.0000001;
        else
          pfPlayTimeInSec = _infoService.FenverexInfo.Time;
        pfPlayTimeInSec = pfPlayTimeInSec < _infoService.FenverexInfo.MinPeriodTime ? _infoService.FenverexInfo.MinPeriodTime : pfPlayTimeInSec;
        pfPlayTimeInSec = pfPlayTimeInSec > _infoService.FenverexInfo.MaxPeriodTime ? _infoService.FenverexInfo.MaxPeriodTime : pfPlayTimeInSec;
      }
    }

    /// <summary>
    /// Same as `GetPlayTime`, but elapsed time is measured up to `currTime`, given in `DateTime`
    /// ticks. This lets several reads share one instant instead of each sampling `DateTime.Now`.
    /// </summary>
    public void GetPlayTimeExt(long currTime, out uint pnPeriod, out double pfPlayTimeInSec, out int pbIsRunning)
    {
      lock (_infoService.FenverexInfo)
      {
        pnPeriod = (uint)_infoService.FenverexInfo.Period;
        pbIsRunning = _infoService.FenverexInfo.IsRunning ? 1 : 0;
        if (_infoService.FenverexInfo.IsRunning)
          pfPlayTimeInSec = _infoService.FenverexInfo.IsReverseTime ?
            _infoService.FenverexInfo.Time - (currTime - _infoService.FenverexInfo.LastUpdateTime.Ticks) * 0.0000001 :
            _infoService.FenverexInfo.Time + (currTime - _infoService.FenverexInfo.LastUpdateTime.Ticks) * 0.0000001;
        else
          pfPlayTimeInSec = _infoService.FenverexInfo.Time;
        pfPlayTimeInSec = pfPlayTimeInSec < _infoService.FenverexInfo.MinPeriodTime ? _infoService.FenverexInfo.MinPeriodTime : pfPlayTimeInSec;
        pfPlayTimeInSec = pfPlayTimeInSec > _infoService.FenverexInfo.MaxPeriodTime ? _infoService.FenverexInfo.MaxPeriodTime : pfPlayTimeInSec;
      }
    }

    /// <summary>
    /// Throws `IndexOutOfRangeException` when the index is at or past `PenaltyCount`. While the
    /// main clock runs, the remaining time shrinks from that penalty's own update time. Example:
    /// `Time` = 120 and 30 s elapsed gives 90. Only the lower bound `MinPenaltyTime` is applied.
    /// </summary>
    public void GetPenaltyTimeInfo(uint dwIndex, out int pbOwnTeam, out int pnPlayerNumber, out double pfRestPenaltyTime)
    {
      lock (_infoService.FenverexInfo)
      {
        if (dwIndex >= (uint)_infoService.FenverexInfo.PenaltyCount)
          throw new IndexOutOfRangeException("Penalty index out of range (GetPenaltyTimeInfo).");

        pbOwnTeam = _infoService.FenverexInfo.Penalties[dwIndex].IsOwn ? 1 : 0;
        pnPlayerNumber = _infoService.FenverexInfo.Penalties[dwIndex].PlayerNumber;
        if (_infoService.FenverexInfo.IsRunning)
          pfRestPenaltyTime = _infoService.FenverexInfo.Penalties[dwIndex].Time -
            (DateTime.Now.Ticks - _infoService.LastPenUpdateTime((int)dwIndex).Ticks) *
            0.0000001;
        else
          pfRestPenaltyTime = _infoService.FenverexInfo.Penalties[dwIndex].Time;
        pfRestPenaltyTime = pfRestPenaltyTime < _infoService.FenverexInfo.MinPenaltyTime ? _infoService.FenverexInfo.MinPenaltyTime : pfRestPenaltyTime;
      }
    }

    /// <summary>
    /// Same as `GetPenaltyTimeInfo`, with elapsed time measured up to the caller's `currTime` in
    /// `DateTime` ticks.
    /// </summary>
    public void GetPenaltyTimeInfoExt(long currTime, uint dwIndex, out int pbOwnTeam, out int pnPlayerNumber, out double pfRestPenaltyTime)
    {
      lock (_infoService.FenverexInfo)
      {
        if (dwIndex >= (uint)_infoService.FenverexInfo.PenaltyCount)
          throw new IndexOutOfRangeException("Penalty index out of range (GetPenaltyTimeInfoExt).");

        pbOwnTeam = _infoService.FenverexInfo.Penalties[dwIndex].IsOwn ? 1 : 0;
        pnPlayerNumber = _infoService.FenverexInfo.Penalties[dwIndex].PlayerNumber;
        if (_infoService.FenverexInfo.IsRunning)
          pfRestPenaltyTime = _infoService.FenverexInfo.Penalties[dwIndex].Time -
            (currTime - _infoService.LastPenUpdateTime((int)dwIndex).Ticks) *
            0.0000001;
        else
          pfRestPenaltyTime = _infoService.FenverexInfo.Penalties[dwIndex].Time;
        pfRestPenaltyTime = pfRestPenaltyTime < _infoService.FenverexInfo.MinPenaltyTime ? _infoService.FenverexInfo.MinPenaltyTime : pfRestPenaltyTime;
      }
    }

    public void GetPenaltyCount(out uint pdwCnt)
    {
      lock (_infoService.FenverexInfo)
      {
        // `PenaltyCount` is the value the penalty getters use as their index bound.
        pdwCnt = (uint)_infoService.FenverexInfo.PenaltyCount;
      }
    }

    public void IsShootouts(out bool bShootouts)
    {
      lock (_infoService.FenverexInfo)
      {
        bShootouts = _infoService.FenverexInfo.IsShootouts;
      }
    }

    /// <summary>
    /// Uses the length of `Team1Shootouts` only, which throws if that array is null.
    /// </summary>
    public void GetMaxShootoutsCount(out uint count)
    {
      lock (_infoService.FenverexInfo)
      {
        count = (uint)_infoService.FenverexInfo.Team1Shootouts.Length;
      }
    }

    /// <summary>
    /// `team` must be 0 or 1, and `index` must be below that team's array length; otherwise
    /// `IndexOutOfRangeException` is thrown and `state` is never assigned.
    /// </summary>
    public void GetShootoutState(uint team, uint index, out ShootoutState state)
    {
      lock (_infoService.FenverexInfo)
      {
        if (team == 0) // Team1
        {
          if (index < 0 || index >= (uint)_infoService.FenverexInfo.Team1Shootouts.Length)
            throw new IndexOutOfRangeException("Shootout index for team1 out of range (GetShootoutState).");
          state = _infoService.FenverexInfo.Team1Shootouts[index];
        }
        else if (team == 1) // Team2
        {
          if (index < 0 || index >= (uint)_infoService.FenverexInfo.Team2Shootouts.Length)
            throw new IndexOutOfRangeException("Shootout index for team2 out of range (GetShootoutState).");
          state = _infoService.FenverexInfo.Team2Shootouts[index];
        }
        else
          throw new IndexOutOfRangeException("Shootout team index out of range - must be 0 or 1 (GetShootoutState).");
      }
    }

    /// <summary>
    /// `period` is set even when `periodNames` is null. Otherwise the caller's dictionary is
    /// cleared and refilled with the entries, so the caller never holds a reference to the shared
    /// dictionary.
    /// </summary>
    public void GetPeriodNames(Dictionary<string, string> periodNames, out uint period)
    {
      lock (_infoService.FenverexInfo)
      {
        period = (uint)_infoService.FenverexInfo.Period;
        if (periodNames == null) return;
        periodNames.Clear();
        foreach (var periodName in _infoService.FenverexInfo.PeriodNames)
        {
          periodNames.Add(periodName.Key, periodName.Value);
        }
      }
    }

    /// <summary>
    /// Example: `BackTimerTime` = 30 and 12 s elapsed while running gives 18; a result below
    /// `MinBackTimerTime` is raised to it.
    /// </summary>
    public void GetBackTimerInfo(out bool bHideZero, out double restBackTimerTime)
    {
      lock (_infoService.FenverexInfo)
      {
        bHideZero = _infoService.FenverexInfo.HideZero;
        if (_infoService.FenverexInfo.IsRunning)
          restBackTimerTime = _infoService.FenverexInfo.BackTimerTime -
            (DateTime.Now.Ticks - _infoService.FenverexInfo.BackTimerLastUpdateTime.Ticks) *
            0.0000001;
        else
          restBackTimerTime = _infoService.FenverexInfo.BackTimerTime;
        restBackTimerTime = restBackTimerTime < _infoService.FenverexInfo.MinBackTimerTime ? _infoService.FenverexInfo.MinBackTimerTime : restBackTimerTime;
      }
    }

    public void IsAdditionTime(out bool bAdditionTime)
    {
      lock (_infoService.FenverexInfo)
      {
        bAdditionTime = _infoService.FenverexInfo.IsAdditionTime;
      }
    }

    /// <summary>
    /// Example: `AdditionTime` = 60 and `currTime` 5 s (50,000,000 ticks) past
    /// `AdditionTimeLastUpdateTime` gives 65. A stopped main clock, or addition time off, returns
    /// the stored value unchanged.
    /// </summary>
    public void GetAdditionTime(long currTime, out double addTime, out double maxAdditionTime)
    {
      lock (_infoService.FenverexInfo)
      {
        if (_infoService.FenverexInfo.IsRunning && _infoService.FenverexInfo.IsAdditionTime)
          addTime = _infoService.FenverexInfo.AdditionTime + (currTime - _infoService.FenverexInfo.AdditionTimeLastUpdateTime.Ticks) * 0.0000001;
        else
          addTime = _infoService.FenverexInfo.AdditionTime;
        maxAdditionTime = _infoService.FenverexInfo.MaxAdditionTime;
      }
    }

    public void GetTimeCount(out int timeCount)
    {
      lock (_infoService.FenverexInfo)
      {
        // A null `Times` array counts as zero clocks, matching the null guards in the per-clock
        // getters.
        timeCount = _infoService.FenverexInfo.Times == null ? 0 : _infoService.FenverexInfo.Times.Length;
      }
    }

    /// <summary>
    /// A null `Times` or an out-of-range index returns all zeros instead of throwing, unlike the
    /// penalty and shootout getters. This check reads `Times` before the lock is taken.
    /// </summary>
    public void GetTime(int timeInd, long currTime, out double timeInSec, out int isReverseTime, out int isRunning, out int isShow)
    {
      if ((_infoService.FenverexInfo.Times == null) || (timeInd < 0) || (timeInd >= _infoService.FenverexInfo.Times.Length))
      {
        isReverseTime = 0;
        timeInSec = 0;
        isRunning = 0;
        isShow = 0;
        return;
      }

      lock (_infoService.FenverexInfo)
      {
        isReverseTime = _infoService.FenverexInfo.Times[timeInd].IsReverse ? 1 : 0;
        isRunning = _infoService.FenverexInfo.Times[timeInd].IsRunning ? 1 : 0;
        isShow = _infoService.FenverexInfo.Times[timeInd].IsShow ? 1 : 0;
        if (_infoService.FenverexInfo.Times[timeInd].IsRunning)
          timeInSec = _infoService.FenverexInfo.Times[timeInd].IsReverse ?
              _infoService.FenverexInfo.Times[timeInd].Time - (currTime - _infoService.FenverexInfo.Times[timeInd].LastUpdateTime.Ticks) * 0.0000001 :
              _infoService.FenverexInfo.Times[timeInd].Time + (currTime - _infoService.FenverexInfo.Times[timeInd].LastUpdateTime.Ticks) * 0.0000001;
        else
          timeInSec = _infoService.FenverexInfo.Times[timeInd].Time;
        // Without `RangedTime` the value is unbounded; for example, a reverse clock at 10 s
        // running for 15 s returns -5.
        if (_infoService.FenverexInfo.Times[timeInd].RangedTime)
        {
          timeInSec = timeInSec < _infoService.FenverexInfo.Times[timeInd].MinTime ? _infoService.FenverexInfo.Times[timeInd].MinTime : timeInSec;
          timeInSec = timeInSec > _infoService.FenverexInfo.Times[timeInd].MaxTime ? _infoService.FenverexInfo.Times[timeInd].MaxTime : timeInSec;
        }
      }
    }

    public void GetTimeRange(int timeInd, out double minInSec, out double maxInSec)
    {
      // A null `Times` or an out-of-range index yields 0..0 rather than an exception.
      if ((_infoService.FenverexInfo.Times == null) || (timeInd < 0) || (timeInd >= _infoService.FenverexInfo.Times.Length))
      {
        minInSec = 0;
        maxInSec = 0;
        return;
      }
      
      lock (_infoService.FenverexInfo)
      {
        minInSec = _infoService.FenverexInfo.Times[timeInd].MinTime;
        maxInSec = _infoService.FenverexInfo.Times[timeInd].MaxTime;
      }
    }

    public void GetTimeName(int timeInd, out string name)
    {
      // A null `Times` or an out-of-range index yields an empty name; a valid index returns `Name`
      // as stored, which may itself be null.
      if ((_infoService.FenverexInfo.Times == null) || (timeInd < 0) || (timeInd >= _infoService.FenverexInfo.Times.Length))
      {
        name = string.Empty;
        return;
      }
      
      lock (_infoService.FenverexInfo)
      {
        name = _infoService.FenverexInfo.Times[timeInd].Name;
      }
    }

    /// <summary>
    /// Returns the limits that `GetPlayTime` clamps against, together with the period number,
    /// without computing any current time.
    /// </summary>
    public void GetPeriod(out uint period, out double minPeriodTime, out double maxPeriodTime)
    {
      lock (_infoService.FenverexInfo)
      {
        period = (uint)_infoService.FenverexInfo.Period;
        minPeriodTime = _infoService.FenverexInfo.MinPeriodTime;
        maxPeriodTime = _infoService.FenverexInfo.MaxPeriodTime;
      }
    }

    public void GetTeamFouls(out int team1FoulsCount, out int team2FoulsCount)
    {
      lock (_infoService.FenverexInfo)
      {
        team1FoulsCount = _infoService.FenverexInfo.Team1FoulsCount;
        team2FoulsCount = _infoService.FenverexInfo.Team2FoulsCount;
      }
    }

    public void GetTeamTimeouts(out int team1TimeoutsCount, out int team2TimeoutsCount)
    {
      lock (_infoService.FenverexInfo)
      {
        team1TimeoutsCount = _infoService.FenverexInfo.Team1TimeoutsCount;
        team2TimeoutsCount = _infoService.FenverexInfo.Team2TimeoutsCount;
      }
    }

    /// <summary>
    /// A single maximum is shared by both teams.
    /// </summary>
    public void GetTeamTimeoutsMax(out int teamTimeoutsMax)
    {
      lock (_infoService.FenverexInfo)
      {
        teamTimeoutsMax = _infoService.FenverexInfo.TeamTimoutsCountMax;
      }
    }

    /// <summary>
    /// `feedingTeam` is returned regardless of `bUseFeeding`; the caller decides whether it
    /// applies.
    /// </summary>
    public void GetFeedingTeam(out bool bUseFeeding, out int feedingTeam)
    {
      lock (_infoService.FenverexInfo)
      {
        bUseFeeding = _infoService.FenverexInfo.UseFeeding;
        feedingTeam = _infoService.FenverexInfo.FeedingTeam;
      }
    }

    public void GetGameState(out enumVolleyballGameState gameState)
    {
      lock (_infoService.FenverexInfo)
      {
        gameState = _infoService.FenverexInfo.VolleyballGameState;
      }
    }

    public void GetGoalkeeperUsage(out enumGoalkeeperUsage goalkeeperUsage)
    {
      lock (_infoService.FenverexInfo)
      {
        goalkeeperUsage = _infoService.FenverexInfo.GoalkeeperUsage;
      }
    }
    #endregion

    #region Private
    /// <summary>
    /// Created with this object and shared by every getter. Its `FenverexInfo` is both the data
    /// source and the lock object.
    /// </summary>
    private SLGetFENVEREXInfoService _infoService = new SLGetFENVEREXInfoService();

    #endregion
	}
}
