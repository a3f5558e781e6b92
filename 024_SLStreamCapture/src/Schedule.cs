/*
 * Holds a list of ScheduleRecord entries. load and save accept an XML element but return true
 * without reading or writing it, and Clone builds a new Schedule holding a clone of each record,
 * in order.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace SLStreamCapture {
    public class Schedule : ICloneable {
        private List<ScheduleRecord> m_records = new List<ScheduleRecord>();
        
        public bool load(XmlElement element) {
            return true;
        }

        public bool save(XmlElement element) {
            return true;
        }

        public List<ScheduleRecord> Records {
            get { return m_records; }
        }

        #region ICloneable Members
        public object Clone() {
            Schedule schedule = new Schedule();
            foreach(ScheduleRecord record in Records) {
                schedule.Records.Add((ScheduleRecord)record.Clone());
            }
            return schedule;
        }
        #endregion
    }
}
