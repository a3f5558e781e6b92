/*
 * Declares the COM-visible contracts through which a scoreboard's state is read: play and other
 * clocks, periods, penalties, shootouts, extra time, fouls, timeouts, volleyball serving and
 * goalkeeper use. Each interface carries its own fixed Guid, so a COM client must query each one
 * separately, including the numbered variants. Every value comes back through out parameters; some
 * flags are int while others are bool, which COM interop marshals differently. Several methods
 * take a currTime argument alongside the calls that have none.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SLGetFENVEREXInfoNS
{
  /// <summary>
  /// Shootout attempt of one player.
  /// </summary>
  [ComVisible(true)]
  public enum ShootoutState
  {
    /// <summary>
    /// Values are implicit: None is 0, Goal 1 and Miss 2, and COM clients see these numbers, so
    /// reordering the members changes their meaning.
    /// </summary>
    None,
    Goal,
    Miss
  }

  [ComVisible(true)]
  public enum enumGoalkeeperUsage
  {
    /// <summary>
    /// None is 0, Team1WithoutGoalkeeper 1 and Team2WithoutGoalkeeper 2 as seen by COM clients.
    /// </summary>
    None,
    Team1WithoutGoalkeeper,
    Team2WithoutGoalkeeper
  }

  [ComVisible(true)]
  public enum enumVolleyballGameState
  {
    /// <summary>
    /// None is 0, Playing 1 and Stopped 2.
    /// </summary>
    None,
    Playing,
    Stopped
  }

  /// <summary>
  /// Starts and stops the receiver of the scoreboard snapshots.
  /// </summary>
  [ComVisible(true), Guid("20A77EDC-06A9-49AE-96EB-50D4C9C0F2BC")]
  public interface ISLGetFENVEREXInfo
  {
    void InitService();
    void ReleaseService();
  }

  [ComVisible(true), Guid("343F77C6-E64C-493A-9894-CE2748E659C8")]
  public interface ISLVHLSportTime
  {
    /// <summary>
    /// The running and playing flags come out as 32-bit integers, unlike the bool outputs
    /// elsewhere, which COM interop marshals as VARIANT_BOOL by default.
    /// </summary>
    void GetPlayTime(out uint pnPeriod, out double pfPlayTimeInSec, out int pbIsRunning);
    void GetAnyTime(out int pbPlaying, out double pfCurrentTimeInSec, out int pbIsRunning);
    void GetDescription(int nIndex, out string pstrInfo);
  }

  [ComVisible(true), Guid("CD09578A-81E2-4C49-BA50-6AD5541C069B")]
  public interface ISLVHLSportTime2
  {
    /// <summary>
    /// Returns the same values as GetPlayTime, but for the given currTime.
    /// </summary>
    void GetPlayTimeExt(long currTime, out uint pnPeriod, out double pfPlayTimeInSec, out int pbIsRunning);
  }

  [ComVisible(true), Guid("5F41C7C4-5490-4EE0-8007-E694E753BBEF")]
  public interface ISLVHLSportTime3
  {
    /// <summary>
    /// The dictionary is an input parameter, so period names can reach the caller only by being
    /// added to the caller's own instance.
    /// </summary>
    void GetPeriodNames(Dictionary<string, string> periodNames, out uint period);
  }

  [ComVisible(true), Guid("EADE5780-9932-43CF-B907-5393001BFCDA")]
  public interface ISLVHLSportTime4
  {
    void GetBackTimerInfo(out bool bHideZero, out double restBackTimerTime);
  }

  [ComVisible(true), Guid("E9B8F748-D5C7-4289-A964-3E041424ED6C")]
  public interface ISLVHLSportTime5
  {
    void GetTeamFouls(out int team1FoulsCount, out int team2FoulsCount);
    void GetTeamTimeouts(out int team1TimeoutsCount, out int team2TimeoutsCount);
    void GetTeamTimeoutsMax(out int teamTimeoutsMax);
  }

  [ComVisible(true), Guid("28A51A18-419B-4E02-956A-F0AB810F2330")]
  public interface ISLVHLSportPenaltyTime
  {
    void GetPenaltyCount(out uint pdwCnt);
    void GetPenaltyTimeInfo(uint dwIndex, out int pbOwnTeam, out int pnPlayerNumber, out double pfRestPenaltyTime);
  }

  [ComVisible(true), Guid("2B9BBBA9-8A18-413D-BE9E-85082F4247D6")]
  public interface ISLVHLSportPenaltyTime2
  {
    /// <summary>
    /// Returns the same values as GetPenaltyTimeInfo, with the extra currTime argument.
    /// </summary>
    void GetPenaltyTimeInfoExt(long currTime, uint dwIndex, out int pbOwnTeam, out int pnPlayerNumber, out double pfRestPenaltyTime);
  }

  [ComVisible(true), Guid("BF2645A5-4FE8-40FE-92BC-F880EBFF52F4")]
  public interface ISLVHLSportShootouts
  {
    void IsShootouts(out bool bShootouts);
    void GetMaxShootoutsCount(out uint count);
    void GetShootoutState(uint team, uint index, out ShootoutState state);
  }

  [ComVisible(true), Guid("3F03A89A-7822-45C8-B742-9DA693087E54")]
  public interface ISLVHLSportAdditionTime
  {
    void IsAdditionTime(out bool bAdditionTime);
    void GetAdditionTime(long currTime, out double addTime, out double maxAdditionTime);
  }

  [ComVisible(true), Guid("CF0FC311-891D-4E38-8A6E-4C4FA9D9A3FD")]
  public interface ISLVHLSportTimeExt
  {
    void GetTimeCount(out int timeCount);
    /// <summary>
    /// Every per-clock query here takes the same timeInd, so the index chooses one clock across
    /// GetTime, GetTimeRange and GetTimeName.
    /// </summary>
    void GetTime(int timeInd, long currTime, out double timeInSec, out int isReverseTime, out int isRunning, out int isShow);
    void GetTimeRange(int timeInd, out double minInSec, out double maxInSec);
    void GetTimeName(int timeInd, out string name);
    void GetPeriod(out uint period, out double minPeriodTime, out double maxPeriodTime);
  }

  [ComVisible(true), Guid("12E66799-A9D7-4BEE-BE6C-C88C523DC9AA")]
  public interface ISLVHLSportVolleyball
  {
    void GetFeedingTeam(out bool bUseFeeding, out int feedingTeam);
    void GetGameState(out enumVolleyballGameState gameState);
  }

  [ComVisible(true), Guid("FB327B8D-9A42-4406-8EB4-D50AAD73B08C")]
  public interface ISLVHLSportGoalkeeperUsage
  {
    void GetGoalkeeperUsage(out enumGoalkeeperUsage goalkeeperUsage);
  }
}
