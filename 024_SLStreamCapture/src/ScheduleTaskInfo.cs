using System;
using System.Collections.Generic;
using SLStreamCapture;

namespace SLStreamCapture
{
    /// <summary>
    /// Capture schedule task information.
    /// </summary>
    public class ScheduleTaskInfo
    {
        #region Public accessors
        /// <summary>
        /// List of the log records.
        /// </summary>
        public List<string> LogLst
        {
            get
            {
                return m_logLst;
            }
        }
        /// <summary>
        /// Schedule task id.
        /// </summary>
        public string Id
        {
            get
            {
                return m_id;
            }
        }
        #endregion
        #region Inner data
        /// <summary>
        /// Created once and exposed by reference, so callers append log lines straight into this
        /// list.
        /// </summary>
        private List<string> m_logLst = new List<string>();
        private string m_id = "";
        #endregion
        #region Public methods
        /// <summary>
        /// The constructor. Create schedule task info for schedule with schedule id - id.
        /// </summary>
        /// <param name="id"> - schedule task id</param>
        public ScheduleTaskInfo(string id)
        {
            // Rejects null and empty ids so every task info carries a usable id; it throws
            // InvalidOperationException, not ArgumentException, so callers catching argument
            // errors will not see it.
            if (String.IsNullOrEmpty(id))
            {
                throw new InvalidOperationException("Schedule task id mustn't be null or empty.");
            }
            m_id = id;
        }
        #endregion
    }
}
