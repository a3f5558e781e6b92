using System;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace SLGetFENVEREXInfoNS
{
  /// <summary>
  /// The one operation between the sender of the scoreboard state (019's FenverexInfoMgr) and its
  /// receiver (SLGetFENVEREXInfoService): a whole FenverexInfo snapshot.
  /// </summary>
  [ServiceContract(Namespace = "http://SLGetFENVEREXInfoNS")]
  public interface IFenverexInfoReceiver
  {
    [OperationContract]
    void SetFenverexInfo(FenverexInfo info);
  }

  /// <summary>
  /// Binding and address of the snapshot endpoint, used on both sides: basic HTTP at the
  /// FenverexInfoAddress setting.
  /// </summary>
  public static class FenverexInfoEndpoint
  {
    public static string Address
    {
      get { return Properties.Settings.Default.FenverexInfoAddress; }
    }

    public static Binding CreateBinding()
    {
      return new BasicHttpBinding();
    }
  }

  /// <summary>
  /// Receives the snapshots and keeps one FenverexInfo up to date in place, under its own lock,
  /// which the getters of SLGetFENVEREXInfo take too. Each penalty keeps the time at which its
  /// remaining time last changed, so a penalty sent again with the same value goes on counting
  /// down from its own update.
  /// </summary>
  [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
  public class SLGetFENVEREXInfoService : IFenverexInfoReceiver
  {
    private readonly FenverexInfo _info = new FenverexInfo
    {
      Penalties = new PenaltyInfo[0],
      Team1Shootouts = new ShootoutState[0],
      Team2Shootouts = new ShootoutState[0],
      PeriodNames = new Dictionary<string, string>(),
      LastUpdateTime = DateTime.Now,
      BackTimerLastUpdateTime = DateTime.Now,
      AdditionTimeLastUpdateTime = DateTime.Now
    };
    private Dictionary<int, PenaltyInfo> _penalties = new Dictionary<int, PenaltyInfo>();
    private Dictionary<int, DateTime> _penaltyUpdateTimes = new Dictionary<int, DateTime>();
    private ServiceHost _host;

    public FenverexInfo FenverexInfo
    {
      get { return _info; }
    }

    public void Init()
    {
      if (_host != null)
        return;
      ServiceHost host = new ServiceHost(this);
      host.AddServiceEndpoint(typeof(IFenverexInfoReceiver), FenverexInfoEndpoint.CreateBinding(), FenverexInfoEndpoint.Address);
      host.Open();
      _host = host;
    }

    public void Release()
    {
      if (_host == null)
        return;
      try
      {
        _host.Close();
      }
      catch
      {
        _host.Abort();
      }
      _host = null;
    }

    /// <summary>
    /// Update time of the penalty at penaltyIndex of the current snapshot; callers hold the lock.
    /// </summary>
    public DateTime LastPenUpdateTime(int penaltyIndex)
    {
      return _penaltyUpdateTimes[_info.Penalties[penaltyIndex].PenaltyID];
    }

    public void SetFenverexInfo(FenverexInfo info)
    {
      lock (_info)
      {
        var penalties = new Dictionary<int, PenaltyInfo>();
        var updateTimes = new Dictionary<int, DateTime>();
        foreach (PenaltyInfo penalty in info.Penalties ?? new PenaltyInfo[0])
        {
          PenaltyInfo old;
          // A stopped clock or a new or changed value starts the penalty's countdown afresh.
          if (_info.IsRunning && _penalties.TryGetValue(penalty.PenaltyID, out old) && old.Time == penalty.Time)
            updateTimes[penalty.PenaltyID] = _penaltyUpdateTimes[penalty.PenaltyID];
          else
            updateTimes[penalty.PenaltyID] = info.LastUpdateTime;
          penalties[penalty.PenaltyID] = penalty;
        }
        _penalties = penalties;
        _penaltyUpdateTimes = updateTimes;

        foreach (FieldInfo field in typeof(FenverexInfo).GetFields())
          field.SetValue(_info, field.GetValue(info));
      }
    }
  }
}
