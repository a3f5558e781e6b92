/*
 * Holds the description of one elementary stream: its PID, an info text, language, major type, id
 * and a usage flag, all as plain read-write properties.
 */
namespace RemultiplexerSimpleNS
{
    public class ElementaryStream
    {
        private uint _pid;
        public uint Pid
        {
            get { return _pid; }
            set { _pid = value; }
        }
        private string _info;
        public string Info
        {
            get { return _info; }
            set { _info = value; }
        }
        private string _language;
        public string Language
        {
            get { return _language; }
            set { _language = value; }
        }
        private string _majorType;
        public string MajorType
        {
            get { return _majorType; }
            set { _majorType = value; }
        }
        private uint _id;
        public uint Id
        {
            get { return _id; }
            set { _id = value; }
        }
        private bool _usageFlag;
        public bool UsageFlag
        {
            get { return _usageFlag; }
            set { _usageFlag = value; }
        }

        /// <summary>
        /// Sets only the PID and the info text; Language and MajorType stay null, Id stays 0 and
        /// UsageFlag stays false.
        /// </summary>
        public ElementaryStream(uint pid, string info)
        {
            _pid = pid;
            _info = info;
        }
        /// <summary>
        /// Copies each field from the client library's stream object once, at construction; later
        /// changes on that object are not seen here.
        /// </summary>
        public ElementaryStream(SLGraphClient.SLGStream stream)
        {
            _pid = stream.PID;
            _info = stream.Info;
            _language = stream.Language;
            _majorType = stream.MajorType;
            _id = stream.Id; 
            _usageFlag = stream.UsageFlag;
        }
    }
}
