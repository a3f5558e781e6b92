/*
 * Holds what the configuration says about an input program's streams. The constructor sets each
 * property once, and the private setters keep them fixed after that. Only the Substreams list
 * changes, as owners add entries to it.
 */
using System.Collections.Generic;

namespace SLGraphWrapper
{
    /// <summary>
    /// One stream of an input program as the configuration names it; InputProgram keys its
    /// dictionary by reference, so two streams with the same PID stay distinct.
    /// </summary>
    internal class ProgramStream
    {
        /// <summary>
        /// Created empty with the stream and filled by its owner.
        /// </summary>
        private readonly List<ProgramSubstream> _substreams = new List<ProgramSubstream>();

        public ProgramStream(uint pid, string type, string language, string name, int isScrambled, byte serviceType, byte isRunning)
        {
            PID = pid;
            Type = type;
            Language = language;
            Name = name;
            IsScrambled = isScrambled;
            ServiceType = serviceType;
            IsRunning = isRunning;
        }

        public uint PID { get; private set; }
        public string Type { get; private set; }
        public string Language { get; private set; }
        public string Name { get; private set; }
        public int IsScrambled { get; private set; }
        public byte ServiceType { get; private set; }
        public byte IsRunning { get; private set; }

        public List<ProgramSubstream> Substreams
        {
            get { return _substreams; }
        }
    }

    /// <summary>
    /// One substream of a ProgramStream, holding its PID, stream info, language, average bit rate
    /// and settings text, each set only here.
    /// </summary>
    internal class ProgramSubstream
    {
        public ProgramSubstream(uint pid, int streamInfo, string language, int avrBitRate, string settings)
        {
            PID = pid;
            StreamInfo = streamInfo;
            Language = language;
            AvrBitRate = avrBitRate;
            Settings = settings;
        }

        public uint PID { get; private set; }
        public int StreamInfo { get; private set; }
        public string Language { get; private set; }
        public int AvrBitRate { get; private set; }
        public string Settings { get; private set; }
    }
}
