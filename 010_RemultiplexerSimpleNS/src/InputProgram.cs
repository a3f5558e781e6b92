using System.Collections.Generic;
using System.Collections.ObjectModel;
using SLGraphClient;

namespace RemultiplexerSimpleNS
{
    /// <summary>
    /// One program of the demultiplexer as the window shows it: its number (Pid), streams, route
    /// (direct to the multiplexer or through processing graphs) and the saved configurations of its
    /// per-program "Receive from" and "Send to" devices.
    /// </summary>
    public class InputProgram
    {
        private uint _pid;
        public uint Pid
        {
            get { return _pid; }
            set { _pid = value; }
        }
        private ObservableCollection<ElementaryStream> _streams = new ObservableCollection<ElementaryStream>();
        public ObservableCollection<ElementaryStream> Streams
        {
            get { return _streams; }
        }
        private string _inputDeviceConfig;
        public string InputDeviceConfig
        {
            get { return _inputDeviceConfig; }
            set { _inputDeviceConfig = value; }
        }
        private string _outputDeviceConfig;
        public string OutputDeviceConfig
        {
            get { return _outputDeviceConfig; }
            set { _outputDeviceConfig = value; }
        }
        private bool _directConnect;
        public bool DirectConnect
        {
            get { return _directConnect; }
            set { _directConnect = value; }
        }
        private bool _connected;
        public bool Connected
        {
            get { return _connected; }
            set { _connected = value; }
        }
        private bool _isSplicing;
        public bool IsSplicing
        {
            get { return _isSplicing; }
            set { _isSplicing = value; }
        }

        /// <summary>
        /// From a program the parser found in the stream.
        /// </summary>
        public InputProgram(SLGProgram program)
            : this(program.Index, program.GetStreamsEnumerator())
        {
        }

        /// <summary>
        /// From a program added to the demultiplexer device.
        /// </summary>
        public InputProgram(SLGInputProgram program)
            : this(program.Index, program.GetStreamsEnumerator())
        {
        }

        private InputProgram(uint pid, IEnumerator<SLGStream> streams)
        {
            _pid = pid;
            while (streams != null && streams.MoveNext())
            {
                _streams.Add(new ElementaryStream(streams.Current));
            }
        }
    }
}
