using System;

namespace SLGraphWrapper
{
    /// <summary>
    /// A client session named by the caller (the scheduler passes its own Id); it expires when
    /// secondsToDeath pass without UpdateDeathTime.
    /// </summary>
    internal class Session
    {
        private string _id;
        private DateTime _deathTime;

        internal Session(string id, int secondsToDeath)
        {
            _id = id;
            _deathTime = DateTime.Now + new TimeSpan(0, 0, secondsToDeath);
        }

        public string Id
        {
            get { return _id; }
        }

        internal void UpdateDeathTime(int secondsToDeath)
        {
            _deathTime = DateTime.Now + new TimeSpan(0, 0, secondsToDeath);
        }

        internal bool IsStillAlive()
        {
            if (DateTime.Now > _deathTime)
                return false;
            return true;
        }
    }
}
