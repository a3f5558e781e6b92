using System;

namespace SLGraphClient
{
    /// <summary>
    /// One weekday window of a scheduled task: from StartTime to StopTime (time of day) on
    /// DayOfWeek; a stop before the start runs past midnight.
    /// </summary>
    [System.Runtime.InteropServices.Guid("148BBE67-305A-4EE9-BC72-CEA2A3665604")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ProgId("SLGraphClient.SLGTaskTimeDesc")]
    public class SLGTaskTimeDesc
    {
        DayOfWeek _dayOfWeek;
        DateTime _startTime;
        DateTime _stopTime;

        public SLGTaskTimeDesc(DayOfWeek dayOfWeek, DateTime startTime, DateTime stopTime)
        {
            _dayOfWeek = dayOfWeek;
            _startTime = startTime;
            _stopTime = stopTime;
        }

        public DayOfWeek DayOfWeek
        {
            get { return _dayOfWeek; }
        }

        public DateTime StartTime
        {
            get { return _startTime; }
        }

        public DateTime StopTime
        {
            get { return _stopTime; }
        }
    }
}
