/*
 * One log record, either opening, adding to or closing a span. Each record gets a process-wide
 * sequential Id and a UTC timestamp and may link to a parent record.
 */
using System;
using System.Threading;

namespace EvveVex // begin Logger
{
    public class LogEvent
    {
      public enum KindEnum
      {
          Open,
          Add,
          Close,
      }
    
        static long IdCount = 0;

        public long Id;

        public KindEnum Kind;

        public DateTime Time;

        public LogEvent Parent;

        public TransString Message;

        public string Location;

        public bool Urgent;

        public LogEvent(LogEvent parent)
        {
            // Interlocked makes Ids unique across threads. The first record gets 1.
            Id = Interlocked.Increment(ref IdCount);

            // obvykle UTC vždy
            Time = DateTime.UtcNow;

            Parent = parent;
        }

        /// <summary>
        /// -1 means the event has no parent.
        /// </summary>
        public long ParentId { get { return Parent == null ? -1 : Parent.Id; } }

        /// <summary>
        /// Example: parent at 12:00:00.000 and this event at 12:00:00.250 gives 250 ms. With no
        /// parent the value is -1 s.
        /// </summary>
        public TimeSpan ParentDuration { get { return Parent == null ? TimeSpan.FromSeconds(-1) : Time - Parent.Time; } }
    }
}
