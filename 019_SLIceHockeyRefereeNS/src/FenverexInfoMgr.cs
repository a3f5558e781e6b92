/*
 * Builds a FenverexInfo snapshot from the referee's internal state and pushes it to a WCF receiver
 * through a channel that is created on first use. InitChannelFactory must run before sending;
 * until then, and until a snapshot has been prepared, SendFENVEREXInfo returns without doing
 * anything. One lock guards the factory, the channel and the stored snapshot. The snapshot is
 * built outside the lock, and only its swap into the field is locked. DeinitChannelFactory closes
 * the channel and then the factory, after which sends do nothing until InitChannelFactory runs
 * again.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using SLGetFENVEREXInfoNS;

namespace SLIceHockeyRefereeNS
{
    /// <summary>
    /// Sends the referee's state to the SLGetFENVEREXInfo receiver: PrepareFENVEREXInfo turns the
    /// internal state and the game description into a FenverexInfo snapshot (called under the
    /// state's lock), SendFENVEREXInfo sends the last prepared snapshot over the shared endpoint.
    /// </summary>
    public class FenverexInfoMgr
    {
        /// <summary>
        /// Guards _channelFactory, _channel and _fenverexInfo together, so a send never overlaps a
        /// teardown or a half-done swap of the snapshot.
        /// </summary>
        private readonly object _lock = new object();
        private ChannelFactory<IFenverexInfoReceiver> _channelFactory;
        /// <summary>
        /// Null until the first send, and again after a failed send or DeinitChannelFactory;
        /// otherwise it is reused for every send.
        /// </summary>
        private IFenverexInfoReceiver _channel;
        /// <summary>
        /// Replaced whole by each PrepareFENVEREXInfo call, so a send always sees one complete
        /// snapshot; null until the first prepare.
        /// </summary>
        private FenverexInfo _fenverexInfo;

        public void InitChannelFactory()
        {
            lock (_lock)
            {
                // A second call keeps the existing factory.
                if (_channelFactory == null)
                {
                    _channelFactory = new ChannelFactory<IFenverexInfoReceiver>(FenverexInfoEndpoint.CreateBinding(), new EndpointAddress(FenverexInfoEndpoint.Address));
                }
            }
        }

        public void DeinitChannelFactory()
        {
            lock (_lock)
            {
                // The channel comes from the factory, so it is closed first.
                CloseChannel();
                if (_channelFactory != null)
                {
                    try
                    {
                        _channelFactory.Close();
                    }
                    catch
                    {
                        // Close can throw, for instance on a faulted factory; Abort then tears it
                        // down without the graceful close.
                        _channelFactory.Abort();
                    }
                    // With the factory null, SendFENVEREXInfo returns early.
                    _channelFactory = null;
                }
            }
        }

        public void PrepareFENVEREXInfo(FenverexInfoInternal info)
        {
            GameDesc gameDesc = info.TimeMgr.LocalGameDesc;
            double periodDuration = info.TimeMgr.GetCurrentPeriodDuration();
            // Period counts from 1 here, so Period 2 passes index 1 to LimitPeriod; the result
            // indexes the name arrays and the names dictionary below.
            int periodIndex = gameDesc.LimitPeriod(info.Period - 1);

            Dictionary<string, string> periodNames;
            // With no entry for the index, periodNames stays null and the snapshot gets an empty
            // dictionary.
            gameDesc.PeriodsNames.TryGetValue(periodIndex, out periodNames);

            // New PenaltyInfo objects, so later changes to the internal items do not reach a
            // snapshot already stored.
            List<PenaltyInfo> penalties = new List<PenaltyInfo>();
            foreach (PenaltyInfo penalty in info.Penalties)
            {
                penalties.Add(new PenaltyInfo { IsOwn = penalty.IsOwn, Time = penalty.Time, PlayerNumber = penalty.PlayerNumber, PenaltyID = penalty.PenaltyID });
            }

            // For a countdown with a 1200 s period and ForwardTime 450, Time is 750; without name
            // arrays, period 2 is named "2".
            FenverexInfo fenverexInfo = new FenverexInfo
            {
                IsReverseTime = info.IsReverseTime,
                IsRunning = info.IsRunning,
                Period = info.Period,
                // A countdown clock shows what is left of the period.
                Time = info.IsReverseTime ? periodDuration - info.ForwardTime : info.ForwardTime,
                LastUpdateTime = info.LastUpdateTime,
                MinPeriodTime = 0,
                MaxPeriodTime = periodDuration,
                PeriodName = gameDesc.PeriodsName != null ? gameDesc.PeriodsName[periodIndex] : info.Period.ToString(),
                PeriodShortName = gameDesc.PeriodsShortNames != null ? gameDesc.PeriodsShortNames[periodIndex] : info.Period.ToString(),
                PeriodNames = periodNames != null ? new Dictionary<string, string>(periodNames) : new Dictionary<string, string>(),
                Penalties = penalties.ToArray(),
                PenaltyCount = penalties.Count,
                MinPenaltyTime = 0,
                Team1Shootouts = new ShootoutState[0],
                Team2Shootouts = new ShootoutState[0],
                BackTimerTime = info.BackTimerTime,
                BackTimerLastUpdateTime = info.BackTimerLastUpdateTime,
                MinBackTimerTime = 0,
                HideZero = gameDesc.HideZero,
                AdditionTimeLastUpdateTime = info.LastUpdateTime
            };

            // Only the assignment is locked, so building the snapshot never holds up a send.
            lock (_lock)
            {
                _fenverexInfo = fenverexInfo;
            }
        }

        /// <summary>
        /// A failed send drops the channel, so the next send opens a new one; the error goes on to
        /// the caller.
        /// </summary>
        public void SendFENVEREXInfo()
        {
            lock (_lock)
            {
                if (_fenverexInfo == null || _channelFactory == null)
                {
                    return;
                }
                try
                {
                    if (_channel == null)
                    {
                        _channel = _channelFactory.CreateChannel();
                    }
                    _channel.SetFenverexInfo(_fenverexInfo);
                }
                catch
                {
                    CloseChannel();
                    throw;
                }
            }
        }

        private void CloseChannel()
        {
            // The proxy is cast to ICommunicationObject to be closed, and the field is cleared
            // first so it is null even if Close throws.
            ICommunicationObject channel = _channel as ICommunicationObject;
            _channel = null;
            if (channel == null)
            {
                return;
            }
            try
            {
                // Close throws on a faulted channel, so Abort is used for it, and Abort is the
                // fallback when Close fails.
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
            catch
            {
                channel.Abort();
            }
        }
    }
}
