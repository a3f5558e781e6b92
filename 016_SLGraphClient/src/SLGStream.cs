/*
 * Holds one elementary stream of a program and the substreams found in it. It is filled either
 * from explicit values or from a Stream XML element. The XML constructor reads the PID, type,
 * language, use flag, name and the numeric attributes, then rebuilds the substream list from
 * Substream children. Id is fixed at construction, while PID and Language can be changed
 * afterwards. Info and ToString format PID, type and language into one line. SLGSubstream reads
 * its PID, stream-info code, language, average bit rate and encoder Settings from its own element
 * in the same way.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using SLStreamCapture;

namespace SLGraphClient
{
    /// <summary>
    /// An elementary stream of a program: Id is the input PID, PID the PID it leaves with.
    /// </summary>
    [System.Runtime.InteropServices.Guid("DCE5C169-8C5F-4AAF-8138-345424F26E0B")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ProgId("SLGraphClient.SLGStream")]
    public class SLGStream
    {
        uint _id;
        uint _pid;
        string _majorType;
        string _language;
        bool _usageFlag;
        string _name;
        int _isScrambled;
        byte _serviceType;
        byte _isRunning;
        List<SLGSubstream> _substreams = new List<SLGSubstream>();

        /// <summary>
        /// Explicit form, where Id and PID can differ, for example input PID 100 leaving as PID
        /// 200.
        /// </summary>
        internal SLGStream(uint id, uint pid, string majorType, string language, bool usageFlag, string name,
            int isScrambled, byte serviceType, byte isRunning)
        {
            _id = id;
            _pid = pid;
            _majorType = majorType;
            _language = language;
            _usageFlag = usageFlag;
            _name = name;
            _isScrambled = isScrambled;
            _serviceType = serviceType;
            _isRunning = isRunning;
        }

        // a Stream element of a program (ListProgram, a graph configuration)
        internal SLGStream(XmlNode xmlStream)
        {
            // Only the PID attribute is read here. Id then copies it, so a stream built from XML
            // starts with Id equal to PID. Changing PID later through the setter leaves Id
            // unchanged.
            XmlHelper.GetUintAttribute(xmlStream, XmlTags.PID, out _pid);
            _id = _pid;
            _majorType = XmlRequest.GetString(xmlStream, XmlTags.Type);
            _language = XmlRequest.GetString(xmlStream, XmlTags.Language);
            // True only for the exact text "1". Values such as "true", "0", or a missing attribute
            // all give false.
            _usageFlag = XmlRequest.GetString(xmlStream, XmlTags.Use) == "1";
            _name = XmlRequest.GetString(xmlStream, XmlTags.Name);
            // TryParse leaves 0 when the attribute is missing or not a number. The same applies to
            // the two byte fields below, where values over 255 also fail and give 0.
            int.TryParse(XmlRequest.GetString(xmlStream, XmlTags.IsScrambled), out _isScrambled);
            byte.TryParse(XmlRequest.GetString(xmlStream, XmlTags.ServiceType), out _serviceType);
            byte.TryParse(XmlRequest.GetString(xmlStream, XmlTags.IsRunning), out _isRunning);
            UpdateSubstreams(xmlStream);
        }

        internal void UpdateSubstreams(XmlNode xmlStream)
        {
            // Clearing first makes repeated calls replace the list instead of appending
            // duplicates.
            _substreams.Clear();
            foreach (XmlNode xmlSubstream in xmlStream.ChildNodes)
            {
                // Case-insensitive name match. Non-element nodes and other children are ignored.
                if (XmlRequest.IsElement(xmlSubstream, XmlTags.Substream))
                    _substreams.Add(new SLGSubstream(xmlSubstream));
            }
        }

        public uint Id
        {
            get { return _id; }
        }

        public uint PID
        {
            get { return _pid; }
            // Settable so the outgoing PID can be changed. Id keeps the input PID.
            set { _pid = value; }
        }

        // one line: PID, type and language
        public string Info
        {
            get
            {
                // Invariant culture keeps the digits independent of locale. For example, PID 256,
                // type Video and language eng give "PID: 256, Video, eng".
                string info = "PID: " + _pid.ToString(CultureInfo.InvariantCulture) + ", " + _majorType;
                // With a null or empty language, the third part is dropped: "PID: 256, Video".
                if (!String.IsNullOrEmpty(_language))
                    info += ", " + _language;
                return info;
            }
        }

        public string Language
        {
            get { return _language; }
            set { _language = value; }
        }

        // "Video", "Audio", ...
        public string MajorType
        {
            get { return _majorType; }
        }

        public string Name
        {
            get { return _name; }
        }

        public bool UsageFlag
        {
            get { return _usageFlag; }
        }

        public int IsScrambled
        {
            get { return _isScrambled; }
        }

        public byte ServiceType
        {
            get { return _serviceType; }
        }

        public byte IsRunning
        {
            get { return _isRunning; }
        }

        public IEnumerator<SLGSubstream> GetSubstreamsEnumerator()
        {
            return _substreams.GetEnumerator();
        }

        public override string ToString()
        {
            return Info;
        }
    }

    /// <summary>
    /// A component of a stream as the parser found it (a video, audio or subtitle track).
    /// </summary>
    [System.Runtime.InteropServices.Guid("EC86DF89-02B8-4371-AB4C-F011E11DDCE2")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ProgId("SLGraphClient.SLGSubstream")]
    public class SLGSubstream
    {
        uint _pid;
        int _streamInfo;
        string _language;
        int _avrBitRate;
        string _encodeConfig;

        internal SLGSubstream(XmlNode xmlSubstream)
        {
            XmlHelper.GetUintAttribute(xmlSubstream, XmlTags.PID, out _pid);
            // A missing or non-numeric StreamInfo leaves 0, which matches no kind in the high
            // byte.
            int.TryParse(XmlRequest.GetString(xmlSubstream, XmlTags.StreamInfo), out _streamInfo);
            _language = XmlRequest.GetString(xmlSubstream, XmlTags.Language);
            // Average bit rate read from the AvrBitRate attribute, 0 when absent or invalid.
            int.TryParse(XmlRequest.GetString(xmlSubstream, "AvrBitRate"), out _avrBitRate);
            _encodeConfig = XmlHelper.GetChildsXml(xmlSubstream, XmlTags.Settings);
        }

        public uint PID
        {
            get { return _pid; }
        }

        // a StreamInfo code: the kind in the high byte (StreamInfo & 0xFF00)
        public int StreamInfo
        {
            get { return _streamInfo; }
        }

        public string Language
        {
            get { return _language; }
        }

        public int AvrBitRate
        {
            get { return _avrBitRate; }
        }

        // the encoder settings of the source, a Settings element, or null
        public string EncodeConfig
        {
            get { return _encodeConfig; }
        }
    }
}
