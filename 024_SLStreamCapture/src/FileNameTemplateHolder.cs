/*
 * Holds the settings that decide how a recording's output file is named, and turns them into a
 * name through applyTemplate. The template type picks one of three paths: keep the caller's name,
 * append a running index to NameMask, or append the start time formatted with a pattern built from
 * the date and time flags. save and load copy the persisted fields to and from attributes of one
 * XML element. Attribute names come from the resources, so both methods must use the same resource
 * key for each field.
 */
using System;
namespace SLStreamCapture
{
    public class FileNameTemplateHolder
    {
        /// <summary>
        /// Stored in XML by member name through ToString and read back by a case-insensitive name
        /// match in load, so renaming a member stops saved settings of that type from loading.
        /// </summary>
        public enum FileNameTemplateType : int
        {
            Simple = 0,
            Consecutive,
            DateTime
        }
        /// <summary>
        /// Ten date patterns that use '_' as separator, the same form as the DateMask default, so
        /// any of them gives a valid custom format when generateDateNumFileName splices it in.
        /// </summary>
        public static string[] s_dateFormats = new string[] { "yyyy_MM_dd", "yyyy_dd_MM", "yy_MM_dd", "yy_dd_MM", "MM_dd", "dd_MM", "dd_MM_yyyy", "MM_dd_yyyy", "dd_MM_yy", "MM_dd_yy" };
        public static string s_extension = ".wmv";
        /// <summary>
        /// No member assigns this private field, so Extension always reports ".wmv".
        /// </summary>
        private string m_extension = ".wmv";
        public string Extension
        {
            get { return m_extension; }
        }
        /// <summary>
        /// Saved and loaded with the other settings; applyTemplate does not read it.
        /// </summary>
        private int m_dateTemplateIndex;
        public int DateTemplateIndex
        {
            get { return m_dateTemplateIndex; }
            set { m_dateTemplateIndex = value; }
        }
        private string m_currentTemplate = "CURRENT_FILENAME.wmv";
        public string CurrentTemplate
        {
            get { return m_currentTemplate; }
            set { m_currentTemplate = value; }
        }
        /// <summary>
        /// Neither written by save nor read by load, so it keeps whatever value the instance
        /// already had.
        /// </summary>
        private int m_startIndex = 0;
        public int StartIndex
        {
            get { return m_startIndex; }
            set { m_startIndex = value; }
        }
        /// <summary>
        /// Prefix for the Consecutive and DateTime names. It is concatenated, not used as a format,
        /// so characters such as '#' stay literal.
        /// </summary>
        private string m_nameMask = "rec1#";
        public string NameMask
        {
            get { return m_nameMask; }
            set { m_nameMask = value; }
        }
        private FileNameTemplateType m_templateType = FileNameTemplateType.Simple;
        public FileNameTemplateType TemplateType
        {
            get { return m_templateType; }
            set { m_templateType = value; }
        }
        private string m_dateMask = "yyyy_MM_dd";
        public string DateMask
        {
            get { return m_dateMask; }
            set { m_dateMask = value; }
        }
        private bool m_bUseDate = false;
        public bool UseDate
        {
            get { return m_bUseDate; }
            set { m_bUseDate = value; }
        }
        private bool m_bUseHours = false;
        public bool UseHours
        {
            get { return m_bUseHours; }
            set { m_bUseHours = value; }
        }
        private bool m_bUseMinutes = false;
        public bool UseMinutes
        {
            get { return m_bUseMinutes; }
            set { m_bUseMinutes = value; }
        }
        private bool m_bUseSeconds = false;
        public bool UseSeconds
        {
            get { return m_bUseSeconds; }
            set { m_bUseSeconds = value; }
        }
        private bool m_bEveryDay = false;
        public bool EveryDay
        {
            get { return m_bEveryDay; }
            set { m_bEveryDay = value; }
        }
        private int m_numberOfDays = 90;
        public int NumberOfDays
        {
            get { return m_numberOfDays; }
            set { m_numberOfDays = value; }
        }
        public void save(System.Xml.XmlElement objElement)
        {
            // A null element throws NullReferenceException before any attribute is written.
            if (objElement == null)
            {
                throw (new NullReferenceException());
            }
            // Booleans are written through ToString as "True" or "False", which Boolean.Parse in
            // load accepts. StartIndex is not among the eleven attributes written here.
            objElement.SetAttribute(Properties.Resources.XmlAttrUseSec, m_bUseSeconds.ToString());
            objElement.SetAttribute(Properties.Resources.XmlAttrUseMin, m_bUseMinutes.ToString());
            objElement.SetAttribute(Properties.Resources.XmlAttrUseHours, m_bUseHours.ToString());
            objElement.SetAttribute(Properties.Resources.XmlAttrUseDate, m_bUseDate.ToString());
            objElement.SetAttribute(Properties.Resources.XmlAttrDateMask, m_dateMask);
            objElement.SetAttribute(Properties.Resources.XmlAttrTemplateType, m_templateType.ToString());
            objElement.SetAttribute(Properties.Resources.XmlAttrNameMask, m_nameMask);
            objElement.SetAttribute(Properties.Resources.XmlAttrCurrTemplate, m_currentTemplate);
            objElement.SetAttribute(Properties.Resources.XmlAttrDateTemplateIndex, m_dateTemplateIndex.ToString());
            objElement.SetAttribute(Properties.Resources.XmlAttrEveryDay, m_bEveryDay.ToString());
            objElement.SetAttribute(Properties.Resources.XmlAttrNumberOfDays, m_numberOfDays.ToString());
        }
        public void load(System.Xml.XmlNode objNode)
        {

            // A node that is not an XmlElement becomes null here, as a null node does, and both
            // lead to the NullReferenceException below.
            System.Xml.XmlElement objElement = objNode as System.Xml.XmlElement;
            if (objElement == null)
            {
                throw (new NullReferenceException());
            }
            // XmlElement.GetAttribute returns an empty string for a missing attribute, which
            // Boolean.Parse and Int32.Parse reject with FormatException. Fields assigned before
            // the failing attribute keep their new values.
            m_bUseSeconds = Boolean.Parse(objElement.GetAttribute(Properties.Resources.XmlAttrUseSec));
            m_bUseMinutes = Boolean.Parse(objElement.GetAttribute(Properties.Resources.XmlAttrUseMin));
            m_bUseHours = Boolean.Parse(objElement.GetAttribute(Properties.Resources.XmlAttrUseHours));
            m_bUseDate = Boolean.Parse(objElement.GetAttribute(Properties.Resources.XmlAttrUseDate));
            m_bEveryDay = Boolean.Parse(objElement.GetAttribute(Properties.Resources.XmlAttrEveryDay));
            m_numberOfDays = Int32.Parse(objElement.GetAttribute(Properties.Resources.XmlAttrNumberOfDays));
            m_dateMask = objElement.GetAttribute(Properties.Resources.XmlAttrDateMask);
            string templateType = objElement.GetAttribute(Properties.Resources.XmlAttrTemplateType);
            // A missing or unrecognized type name matches none of the three branches and leaves
            // m_templateType as it was.
            if (String.Compare(templateType, FileNameTemplateType.Consecutive.ToString(), true) == 0)
            {
                m_templateType = FileNameTemplateType.Consecutive;
            }
            else if (String.Compare(templateType, FileNameTemplateType.Simple.ToString(), true) == 0)
            {
                m_templateType = FileNameTemplateType.Simple;
            }
            else if (String.Compare(templateType, FileNameTemplateType.DateTime.ToString(), true) == 0)
            {
                m_templateType = FileNameTemplateType.DateTime;
            }
            m_nameMask = objElement.GetAttribute(Properties.Resources.XmlAttrNameMask);
            m_currentTemplate = objElement.GetAttribute(Properties.Resources.XmlAttrCurrTemplate);
            m_dateTemplateIndex = Int32.Parse(objElement.GetAttribute(Properties.Resources.XmlAttrDateTemplateIndex));
        }
        /// <summary>
        /// Builds a .NET custom date format with a leading '_'. For example, date "yy_MM_dd" with
        /// hours gives "_yy_MM_dd_HH" (the 24-hour clock).
        /// </summary>
        private string generateDateNumFileName()
        {
            // Parts are appended in a fixed order: date, hours, minutes, seconds. With no flag
            // set, the result is empty.
            string strResult = "";
            if (UseDate)
            {
                strResult += String.Format("_{0}", DateMask);
            }
            if (UseHours)
            {
                strResult += "_HH";
            }
            if (UseMinutes)
            {
                strResult += "_mm";
            }
            if (UseSeconds)
            {
                strResult += "_ss";
            }
            return strResult;
        }
        /// <summary>
        /// Builds the output file name from the current settings. Only the DateTime path reads
        /// startTime, and only the Consecutive path reads index.
        /// </summary>
        public string applyTemplate(string currFileName, DateTime startTime, DateTime stopTime, int index)
        {
            if (TemplateType == FileNameTemplateType.Simple)
            {
                return currFileName;
            }
            else if (TemplateType == FileNameTemplateType.Consecutive)
            {
                // Example: NameMask "rec1#" and index 3 give "rec1#3.wmv".
                return String.Format("{0}{1}.wmv", NameMask, index);
            }
            else if (TemplateType == FileNameTemplateType.DateTime)
            {
                string template = generateDateNumFileName();
                string strNum = "";
                // DateTime.ToString with an empty format falls back to the general "G" pattern.
                // This guard keeps strNum empty instead, so the name becomes NameMask plus ".wmv".
                if (!String.IsNullOrEmpty(template))
                {
                    // Only the flag-built pattern is used as the format, so NameMask is never
                    // interpreted. Example: with only UseHours and UseMinutes set, the pattern is
                    // "_HH_mm", and a start at 14:07 yields "rec1#_14_07.wmv".
                    strNum = startTime.ToString(template);
                }
                return String.Format("{0}{1}.wmv", NameMask, strNum);
            }
            // Reached only for a TemplateType value outside the three members, such as one cast
            // from an integer.
            return null;
        }
    }
}
