using System;
using System.Windows.Forms;

namespace SLStreamCapture
{
    /// <summary>
    /// Schedule description.
    /// </summary>
    public class ScheduleDesc
    {
        #region Public accessors
        /// <summary>
        /// Template for file name.
        /// 
        /// Provides by <see cref="FileNameTemplateHolder">
        /// </see>
        /// </summary>
        public FileNameTemplateHolder FileNameTemplateHolder
        {
            get
            {
                return m_fileNameTemplateHolder;
            }
            set
            {
                m_fileNameTemplateHolder = value;
            }
        }
        /// <summary>
        /// The schedule task name. User defines it.
        /// </summary>
        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }
        /// <summary>
        /// Folder path.
        /// </summary>
        public string FolderPath
        {
            get
            {
                return m_folderPath;
            }
            set
            {
                m_folderPath = value;
            }
        }
        #endregion
        #region Inner data
        /// <summary>
        /// Each description gets its own template holder, so editing one schedule's template never
        /// changes another's.
        /// </summary>
        private FileNameTemplateHolder m_fileNameTemplateHolder = 
            new FileNameTemplateHolder();
        private string m_name = String.Empty;
        private string m_folderPath;
        #endregion
        #region Constructors
        /// <summary>
        /// Create <see cref="ScheduleDesc">ScheduleDesc</see> object with the default folder path.
        /// </summary>
        public ScheduleDesc()
        {
            SLRegServiceLib.ISLDefaultDirectories dd
                = new SLRegServiceLib.SLDefaultDirectoriesClass();
            // Asks the registration service for the default capture folder; this COM call runs in
            // every constructor, including ones made only for defaults.
            m_folderPath = dd.GetDefaultDirectory();
            // A null or empty folder from the service falls back to the user's Personal (My
            // Documents) folder, so FolderPath is never empty after construction.
            if (String.IsNullOrEmpty(m_folderPath))
            {
                m_folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
        }
        #endregion
    }
    /// <summary>
    /// Represent the one schedule item.
    /// </summary>
    public class ScheduleRecord : ICloneable
    {
        #region Public accessors
        /// <summary>
        /// Schedule Start date time.
        /// </summary>
        public DateTime StartDateTime
        {
            get
            {
                return m_startDateTime;
            }
            set
            {
                m_startDateTime = value;
            }
        }
        /// <summary>
        /// Schedule Stop date time.
        /// </summary>
        public DateTime StopDateTime
        {
            get
            {
                return m_stopDateTime;
            }
            set
            {
                m_stopDateTime = value;
            }
        }
        /// <summary>
        /// Schedule destination file name.
        /// </summary>
        public string FileName
        {
            get
            {
                return m_fileName;
            }
            set
            {
                m_fileName = value;
            }
        }
        /// <summary>
        /// Schedule description.
        /// </summary>
        public string Description
        {
            get
            {
                return m_description;
            }
            set
            {
                m_description = value;
            }
        }
        #endregion
        #region Inner data
        /// <summary>
        /// Current record state.
        /// </summary>
        public enum ScheduleRecordState
        {
            Noncaptured,
            Capturing,
            Captured,
        }
        /// <summary>
        /// The default DateTime is 0001-01-01 00:00, so a record whose times were never set starts
        /// and stops at the minimum date.
        /// </summary>
        private DateTime m_startDateTime = new DateTime();
        private DateTime m_stopDateTime = new DateTime();
        private string m_fileName = "";
        private string m_description = "";
        #endregion
        #region ICloneable Members
        /// <summary>
        /// Gets a new cloned object or the <see cref="ScheduleRecord"/> class.
        /// </summary>
        /// <returns>A new cloned object.</returns>
        public object Clone()
        {
            // Copies only the four stored fields; the record keeps nothing else.
            ScheduleRecord scheduleRecord = new ScheduleRecord();
            scheduleRecord.FileName = FileName;
            scheduleRecord.Description = Description;
            // Rebuilding from Ticks gives the same tick count but resets Kind to Unspecified, so
            // Local or Utc marking is lost in the copy.
            scheduleRecord.StartDateTime 
                = new DateTime(StartDateTime.Ticks);
            scheduleRecord.StopDateTime 
                = new DateTime(StopDateTime.Ticks);
            return scheduleRecord;
        }
        #endregion
    }
}
