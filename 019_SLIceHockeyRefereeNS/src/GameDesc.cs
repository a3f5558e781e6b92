/*
 * Reads a game format from an XML file whose root element must be GameDesc. Root attributes give
 * the start/stop shortcut, period count, back-timer length, zero hiding, clock direction and
 * penalty limit, and each Period child gives a name, a short name, a duration and any extra
 * attributes. Load rebuilds the per-period arrays from scratch and sets Exist only when the whole
 * parse succeeds. On any exception it clears the period data and leaves Exist false.
 * PeriodDuration and LimitPeriod then answer period-length queries by zero-based index, falling
 * back to DefaultPeriodDuration when nothing was loaded.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace SLIceHockeyRefereeNS
{
    public class GameDesc
    {
        static public readonly string s_gameDescFileExt = ".xml";

        /// <summary>
        /// The root name is compared ignoring case. GetAttribute and SelectNodes match names
        /// exactly, but the extra-attribute filter in Load ignores case.
        /// </summary>
        static private readonly string s_gameDesc = "GameDesc";
        static private readonly string s_shortCut = "ShortCut";
        static private readonly string s_backTimerDuration = "BackTimerDuration";
        static private readonly string s_hideZero = "HideZero";
        static private readonly string s_maxPenaltyCnt = "MaxPenaltyCnt";
        static private readonly string s_reverseTime = "ReverseTime";
        static private readonly string s_periodsCnt = "PeriodsCount";
        static private readonly string s_period = "Period";
        static private readonly string s_name = "Name";
        static private readonly string s_shortName = "ShortName";
        static private readonly string s_duration = "Duration";

        /// <summary>
        /// PeriodDuration returns this value whenever no description has loaded or no durations
        /// exist.
        /// </summary>
        private int _defaultPeriodDuration = 1;
        private bool _bExist;
        /// <summary>
        /// The period count read from the file. ToString and LimitPeriod rely on it, while
        /// PeriodDuration checks the array instead.
        /// </summary>
        private int _nPeriodCount;
        private int[] _periodsDuration;
        private string[] _periodsName;
        private string[] _periodsShortName;
        private int _startStopShortCut = -1;
        private bool _bHideZero;
        private int _backTimerDuration = 15;
        private bool _bReverseTime = true;
        private uint _nMaxPenaltyCount = 2;
        private bool _bTableTimeForward;
        /// <summary>
        /// Maps a zero-based period index to that Period element's attributes other than Name,
        /// ShortName and Duration, keyed by attribute name. Periods with no such attributes have no
        /// entry.
        /// </summary>
        private readonly Dictionary<int, Dictionary<string, string>> _periodsNames = new Dictionary<int, Dictionary<string, string>>();
        private bool _bPenaltyImpl = true;

        public int DefaultPeriodDuration
        {
            get { return _defaultPeriodDuration; }
            set { _defaultPeriodDuration = value; }
        }

        public bool Exist
        {
            get { return _bExist; }
            set { _bExist = value; }
        }

        /// <summary>
        /// Clamps a zero-based index into 0.._nPeriodCount-1. With three periods, -1 gives 0, 5
        /// gives 2 and 1 stays 1. With zero periods it returns -1 for any non-negative index, and
        /// PeriodDuration avoids using that by checking the array length first.
        /// </summary>
        public int LimitPeriod(int nPeriodIndex)
        {
            if (nPeriodIndex < 0)
            {
                return 0;
            }
            if (nPeriodIndex >= _nPeriodCount)
            {
                return _nPeriodCount - 1;
            }
            return nPeriodIndex;
        }

        public int[] PeriodsDuration
        {
            get { return _periodsDuration; }
            set { _periodsDuration = value; }
        }

        /// <summary>
        /// Callers pass a zero-based index; TimeMgr passes Period - 1. An out-of-range index takes
        /// the nearest period's duration, so with durations {20, 20, 5}, index 7 yields 5. Slots
        /// for Period elements the file did not supply hold 0.
        /// </summary>
        public int PeriodDuration(int nPeriodIndex)
        {
            if (!Exist || PeriodsDuration == null || PeriodsDuration.Length == 0)
            {
                return DefaultPeriodDuration;
            }
            return PeriodsDuration[LimitPeriod(nPeriodIndex)];
        }

        public string[] PeriodsName
        {
            get { return _periodsName; }
            set { _periodsName = value; }
        }

        public string[] PeriodsShortNames
        {
            get { return _periodsShortName; }
            set { _periodsShortName = value; }
        }

        public int StartStopShortCut
        {
            get { return _startStopShortCut; }
            set { _startStopShortCut = value; }
        }

        public bool HideZero
        {
            get { return _bHideZero; }
            set { _bHideZero = value; }
        }

        public int BackTimerDuration
        {
            get { return _backTimerDuration; }
            set { _backTimerDuration = value; }
        }

        public bool IsReverseTime
        {
            get { return _bReverseTime; }
            set { _bReverseTime = value; }
        }

        /// <summary>
        /// The setter clamps to 1..3, so 0 becomes 1 and 7 becomes 3. Load writes the field
        /// directly, so a value from the file stays as parsed.
        /// </summary>
        public uint MaxPenaltyCount
        {
            get { return _nMaxPenaltyCount; }
            set
            {
                if (value < 1)
                {
                    _nMaxPenaltyCount = 1;
                }
                else if (value > 3)
                {
                    _nMaxPenaltyCount = 3;
                }
                else
                {
                    _nMaxPenaltyCount = value;
                }
            }
        }

        public Dictionary<int, Dictionary<string, string>> PeriodsNames
        {
            get { return _periodsNames; }
        }

        public bool TablePenaltyImplemented
        {
            get { return _bPenaltyImpl; }
            set { _bPenaltyImpl = value; }
        }

        public bool TableTimeForward
        {
            get { return _bTableTimeForward; }
            set { _bTableTimeForward = value; }
        }

        /// <summary>
        /// Produces two blank lines, then a header filled with the resolved direction text and the
        /// penalty limit, then one line per period with its 1-based number and duration. After a
        /// failed Load, _nPeriodCount is 0, so no period lines appear.
        /// </summary>
        public override string ToString()
        {
            StringBuilder msg = new StringBuilder();

            msg.AppendLine();
            msg.AppendLine();

            string sGameTimerDirection = IsReverseTime ? Helper.ResolveString("SLIceHockeyReferee:Strings:Msg_Info_GameDesc_Backward") : Helper.ResolveString("SLIceHockeyReferee:Strings:Msg_Info_GameDesc_Forward");
            msg.AppendFormat(Helper.ResolveString("SLIceHockeyReferee:Strings:Msg_Info_GameDesc_Header"), sGameTimerDirection, MaxPenaltyCount);
            msg.AppendLine();

            for (int i = 0; i < _nPeriodCount; i++)
            {
                msg.AppendFormat(Helper.ResolveString("SLIceHockeyReferee:Strings:Msg_Info_GameDesc_PeriodInfo"), i + 1, PeriodsDuration[i]);
                msg.AppendLine();
            }
            return msg.ToString();
        }

        public void Load(string fileName)
        {
            try
            {
                // Cleared first so that a failure partway through cannot leave an earlier file's
                // period data marked as existing.
                _bExist = false;
                _periodsDuration = null;
                _periodsName = null;
                _periodsShortName = null;

                XmlDocument fileDoc = new XmlDocument();
                fileDoc.Load(fileName);

                XmlElement curElement = fileDoc.DocumentElement;
                if (string.Compare(curElement.Name, s_gameDesc, StringComparison.CurrentCultureIgnoreCase) != 0)
                {
                    // Any other root name aborts the load through the catch below.
                    throw new NotSupportedException();
                }
                // TryParse writes 0 on failure, so a missing or non-numeric shortcut becomes 0,
                // not the initial -1.
                Int32.TryParse(curElement.GetAttribute(s_shortCut), out _startStopShortCut);

                int periodsCnt;
                if (!Int32.TryParse(curElement.GetAttribute(s_periodsCnt), out periodsCnt))
                {
                    // A missing or bad count means one period. A negative count makes the array
                    // allocation below throw and ends in the catch. A zero count gives empty
                    // arrays with Exist true.
                    periodsCnt = 1;
                }

                if (!Int32.TryParse(curElement.GetAttribute(s_backTimerDuration), out _backTimerDuration))
                {
                    _backTimerDuration = 15;
                }

                if (!Boolean.TryParse(curElement.GetAttribute(s_hideZero), out _bHideZero))
                {
                    _bHideZero = false;
                }

                if (!Boolean.TryParse(curElement.GetAttribute(s_reverseTime), out _bReverseTime))
                {
                    _bReverseTime = true;
                }

                if (!UInt32.TryParse(curElement.GetAttribute(s_maxPenaltyCnt), out _nMaxPenaltyCount))
                {
                    _nMaxPenaltyCount = 2;
                }
                _nPeriodCount = periodsCnt;
                _periodsDuration = new Int32[periodsCnt];
                _periodsName = new string[periodsCnt];
                _periodsShortName = new string[periodsCnt];
                _periodsNames.Clear();

                // Only direct Period children are read, in document order. The break ignores any
                // beyond the declared count, and if there are fewer, the remaining slots keep a
                // duration of 0 and null names.
                XmlNodeList periodsList = curElement.SelectNodes(s_period);
                Int32 nPeriodsCount = 0;

                foreach (XmlNode node in periodsList)
                {
                    if (nPeriodsCount >= periodsCnt)
                    {
                        break;
                    }
                    XmlElement period = node as XmlElement;
                    if (period != null)
                    {
                        _periodsName[nPeriodsCount] = period.GetAttribute(s_name);
                        _periodsShortName[nPeriodsCount] = period.GetAttribute(s_shortName);
                        Int32 dur;
                        if (!Int32.TryParse(period.GetAttribute(s_duration), out dur))
                        {
                            // A Period without a numeric Duration gets 20.
                            dur = 20;
                        }
                        _periodsDuration[nPeriodsCount] = dur;

                        foreach (XmlAttribute attr in period.Attributes)
                        {
                            if ((string.Compare(attr.Name, s_name, StringComparison.CurrentCultureIgnoreCase) != 0)
                                 && (string.Compare(attr.Name, s_shortName, StringComparison.CurrentCultureIgnoreCase) != 0)
                                 && (string.Compare(attr.Name, s_duration, StringComparison.CurrentCultureIgnoreCase) != 0))
                            {
                                if (!_periodsNames.ContainsKey(nPeriodsCount))
                                {
                                    _periodsNames.Add(nPeriodsCount, new Dictionary<string, string>());
                                }
                                // Attribute names are unique within an XML element, so Add cannot
                                // meet a duplicate key for one period.
                                _periodsNames[nPeriodsCount].Add(attr.Name, attr.Value);
                            }
                        }
                        nPeriodsCount++;
                    }
                }
                _bExist = true;
            }
            catch
            {
                // The shortcut, back-timer, zero-hiding, direction and penalty fields keep
                // whatever was parsed before the failure. Only the period data is reset here.
                _nPeriodCount = 0;
                _periodsDuration = null;
                _periodsName = null;
                _periodsShortName = null;
                _periodsNames.Clear();
            }
        }
    }
}
