// Stand-in for the graph engine's graph object (COM SLGraphInstanceLib graph, created by the
// SLGraphServiceLib stand-in's graph manager). It keeps the devices, programs and components that
// the wrapper gives it and hands them back; its parser reads each input device's "Programs"
// setting (format in SLGraphServiceLib's SLDeviceMgrClass). Encoders, title engines and splicers
// exist only as the licences added with AddLicence provide them, so without a licence none can
// be bound; a graph of input and output devices runs.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Xml;
using SLGraphServiceLib;
using SLGraphWrapper;

namespace SLGraphInstanceLib
{
    public class SLGraphClass : ISLGraph, ISLGraph2, ISLParser, ISLAffinityMaskEx, ISLSystemInfo, ISLClockOwner, ISLDeviceStatistics
    {
        private readonly object _lock = new object();
        private readonly List<object> _inputDevices = new List<object>();
        private readonly List<object> _outputDevices = new List<object>();
        private readonly List<SLEncoder> _encoders = new List<SLEncoder>();
        private readonly List<SLTitleEngine> _titleEngines = new List<SLTitleEngine>();
        private readonly List<SLSplicer> _splicers = new List<SLSplicer>();
        private readonly List<SLOutputProgramClass> _outputPrograms = new List<SLOutputProgramClass>();
        private List<SLProgram> _programs = new List<SLProgram>();
        private bool _parsed;
        private SLGraphState _state = SLGraphState.SLStopped;
        private object _clockOwner;
        private uint _priorityClass = 0x20; // NORMAL_PRIORITY_CLASS
        private ulong _processMask = SystemMask();

        private static ulong SystemMask()
        {
            int count = Math.Min(Environment.ProcessorCount, 64);
            return count == 64 ? ulong.MaxValue : (1UL << count) - 1;
        }

        public void AddInputDevice(object device)
        {
            lock (_lock)
                _inputDevices.Add(device);
        }

        public void RemoveInputDevice(object device)
        {
            lock (_lock)
            {
                if (!_inputDevices.Remove(device))
                    throw new ArgumentException("The device is not in the graph.");
                if (_clockOwner == device)
                    _clockOwner = null;
            }
        }

        public void AddOutputDevice(object device)
        {
            lock (_lock)
                _outputDevices.Add(device);
        }

        /// <summary>
        /// Each licence added makes one component of its type available to the graph.
        /// </summary>
        public void AddLicence(ISLLicence licence)
        {
            lock (_lock)
            {
                switch (licence.GetLicenceType())
                {
                    case SLTypeLicence.SLTypeLicence_TitleEngine_SD:
                        _titleEngines.Add(new SLTitleEngineClass(SLTitleEngineType.SLSDTE));
                        break;
                    case SLTypeLicence.SLTypeLicence_TitleEngine_HD:
                        _titleEngines.Add(new SLTitleEngineClass(SLTitleEngineType.SLHDTE));
                        break;
                    case SLTypeLicence.SLTypeLicence_Software_Splicer:
                        _splicers.Add(new SLSplicerClass());
                        break;
                    case SLTypeLicence.SLTypeLicence_Software_MPEG2_Encoder:
                        _encoders.Add(new SLEncoderClass(SLTypeEncoder.SLTypeEncoderMPEG2));
                        break;
                    case SLTypeLicence.SLTypeLicence_Software_AVC_Encoder:
                        _encoders.Add(new SLEncoderClass(SLTypeEncoder.SLTypeEncoderAVC));
                        break;
                    case SLTypeLicence.SLTypeLicence_Software_HEVC_Encoder:
                        _encoders.Add(new SLEncoderClass(SLTypeEncoder.SLTypeEncoderHEVC));
                        break;
                    case SLTypeLicence.SLTypeLicence_Hardware_AVC_Encoder:
                        _encoders.Add(new SLEncoderClass(SLTypeEncoder.SLTypeEncoderAVCIntelQS));
                        break;
                    case SLTypeLicence.SLTypeLicence_Hardware_MPEG2_Encoder:
                        _encoders.Add(new SLEncoderClass(SLTypeEncoder.SLTypeEncoderMPEG2IntelQS));
                        break;
                    case SLTypeLicence.SLTypeLicence_Hardware_HEVC_Encoder:
                        _encoders.Add(new SLEncoderClass(SLTypeEncoder.SLTypeEncoderHEVCIntelQS));
                        break;
                    case SLTypeLicence.SLTypeLicence_Hardware_BeamCuda_AVC_Encoder:
                        _encoders.Add(new SLEncoderClass(SLTypeEncoder.SLTypeEncoderAVCBC));
                        break;
                    case SLTypeLicence.SLTypeLicence_NvidiaHardware_HEVC_Encoder:
                        _encoders.Add(new SLEncoderClass(SLTypeEncoder.SLTypeEncoderHEVCNVIDIA));
                        break;
                    case SLTypeLicence.SLTypeLicence_NvidiaHardware_AM_AVC_Encoder:
                        _encoders.Add(new SLEncoderClass(SLTypeEncoder.SLTypeEncoderAVCNVIDIA));
                        break;
                    default:
                        throw new ArgumentException("Unknown licence type.");
                }
            }
        }

        public SLEnumEncoder GetEnumEncoder()
        {
            lock (_lock)
                return new Enumerator<SLEncoder>(_encoders);
        }

        public SLEnumTitleEngine GetEnumTitleEngine()
        {
            lock (_lock)
                return new Enumerator<SLTitleEngine>(_titleEngines);
        }

        public SLEnumSplicer GetEnumSplicer()
        {
            lock (_lock)
                return new Enumerator<SLSplicer>(_splicers);
        }

        public SLEnumInputDevice GetEnumInputDevice()
        {
            lock (_lock)
                return new Enumerator<object>(_inputDevices);
        }

        /// <summary>
        /// Opens an output program on one of the graph's output devices, fed by source (a parsed
        /// program, an encoder, a title engine or a splicer of this graph).
        /// </summary>
        public SLOutputProgram AddOutputProgram(object outputDevice, object source, uint number, uint pid, uint pidPcr, string name)
        {
            lock (_lock)
            {
                if (!_outputDevices.Contains(outputDevice))
                    throw new ArgumentException("The output device is not in the graph.");
                Component component = source as Component;
                if (component == null)
                    throw new ArgumentException("The source is not a component of the graph.");
                SLOutputProgramClass outputProgram = new SLOutputProgramClass(outputDevice, number, pid, pidPcr, name);
                component.OutputPrograms.Add(outputProgram);
                _outputPrograms.Add(outputProgram);
                return outputProgram;
            }
        }

        public SLGraphState GetState()
        {
            lock (_lock)
                return _state;
        }

        /// <summary>
        /// A graph needs at least one device to run.
        /// </summary>
        public void Start()
        {
            lock (_lock)
            {
                if (_inputDevices.Count == 0 && _outputDevices.Count == 0)
                    throw new InvalidOperationException("The graph has no devices.");
                _state = SLGraphState.SLRunning;
            }
        }

        public void Stop()
        {
            lock (_lock)
                _state = SLGraphState.SLStopped;
        }

        public void InitParser()
        {
            lock (_lock)
            {
                _programs = new List<SLProgram>();
                _parsed = false;
            }
        }

        /// <summary>
        /// Reads the programs that each input device's "Programs" setting announces.
        /// </summary>
        public void Begin()
        {
            lock (_lock)
            {
                List<SLProgram> programs = new List<SLProgram>();
                foreach (object device in _inputDevices)
                {
                    ISLConfig config = device as ISLConfig;
                    if (config != null)
                        programs.AddRange(SLProgramClass.Parse(device, config.Get()));
                }
                _programs = programs;
                _parsed = true;
            }
        }

        public void End()
        {
        }

        public int IsReady()
        {
            lock (_lock)
                return _parsed ? 1 : 0;
        }

        public SLEnumProgram GetEnumProgram()
        {
            lock (_lock)
                return new Enumerator<SLProgram>(_programs);
        }

        public void GetPriorityClass(ref uint priorityClass)
        {
            priorityClass = _priorityClass;
        }

        public void SetPriorityClass(uint priorityClass)
        {
            _priorityClass = priorityClass;
        }

        public void GetProcessAffinityMask64(ref ulong processMask, ref ulong systemMask)
        {
            processMask = _processMask;
            systemMask = SystemMask();
        }

        public void SetProcessAffinityMask64(ulong processMask)
        {
            if (processMask == 0)
                throw new ArgumentException("The affinity mask is empty.");
            _processMask = processMask;
        }

        public uint GetCurrentProcessId()
        {
            return (uint)Process.GetCurrentProcess().Id;
        }

        public void SetOwner(object device)
        {
            lock (_lock)
                _clockOwner = device;
        }

        public string GetStatistics(object component)
        {
            lock (_lock)
            {
                string state = _state == SLGraphState.SLRunning ? "Running" : "Stopped";
                int count = 0;
                if (_inputDevices.Contains(component))
                {
                    foreach (SLProgram program in _programs)
                        if (program.GetInputDevice() == component)
                            count++;
                    return "State=" + state + "; Programs=" + count.ToString(CultureInfo.InvariantCulture);
                }
                Component owner = component as Component;
                if (owner == null)
                    throw new ArgumentException("The component is not in the graph.");
                return "State=" + state + "; OutputPrograms=" + owner.OutputPrograms.Count.ToString(CultureInfo.InvariantCulture);
            }
        }
    }

    /// <summary>
    /// Engine object with its own id, settings and the output programs it feeds.
    /// </summary>
    public abstract class Component : ISLPersist, ISLConfig
    {
        private readonly Guid _id = Guid.NewGuid();
        private string _settings = "";
        internal readonly List<SLOutputProgram> OutputPrograms = new List<SLOutputProgram>();

        public Guid GetClassID()
        {
            return _id;
        }

        public string Get()
        {
            return _settings;
        }

        public void Set(string xml)
        {
            _settings = xml ?? "";
        }

        public SLEnumOutputProgram GetEnumOutputProgram()
        {
            return new Enumerator<SLOutputProgram>(OutputPrograms);
        }
    }

    public class SLEncoderClass : Component, SLEncoder
    {
        private readonly SLTypeEncoder _type;

        public SLEncoderClass(SLTypeEncoder type)
        {
            _type = type;
        }

        public SLTypeEncoder GetEcoderType()
        {
            return _type;
        }
    }

    public class SLTitleEngineClass : Component, SLTitleEngine
    {
        private readonly SLTitleEngineType _type;
        private readonly List<SLEncoder> _encoders = new List<SLEncoder>();

        public SLTitleEngineClass(SLTitleEngineType type)
        {
            _type = type;
        }

        public SLTitleEngineType GetTitleEngineType()
        {
            return _type;
        }

        public void AddEncoder(SLEncoder encoder)
        {
            _encoders.Add(encoder);
        }
    }

    public class SLSplicerClass : Component, SLSplicer
    {
    }

    public class SLOutputProgramClass : SLOutputProgram
    {
        private readonly List<uint[]> _streams = new List<uint[]>();

        public SLOutputProgramClass(object outputDevice, uint number, uint pid, uint pidPcr, string name)
        {
            OutputDevice = outputDevice;
            Number = number;
            Pid = pid;
            PidPcr = pidPcr;
            Name = name;
        }

        public object OutputDevice { get; private set; }
        public uint Number { get; private set; }
        public uint Pid { get; private set; }
        public uint PidPcr { get; private set; }
        public string Name { get; private set; }

        public void AddStream(uint inputPid, uint outputPid)
        {
            _streams.Add(new uint[] { inputPid, outputPid });
        }
    }

    /// <summary>
    /// One program found by the parser, with its elementary streams.
    /// </summary>
    public class SLProgramClass : Component, SLProgram, ISLProgram2
    {
        private readonly object _inputDevice;
        private readonly uint _number;
        private readonly string _name;
        private readonly List<SLStreamClass> _streams = new List<SLStreamClass>();
        private readonly List<object> _components = new List<object>();

        private SLProgramClass(object inputDevice, uint number, string name)
        {
            _inputDevice = inputDevice;
            _number = number;
            _name = name;
        }

        /// <summary>
        /// Reads "number[:name]=pid/kind[/language] ...;..." from the Param named "Programs" in the
        /// device settings; a device without it carries no programs.
        /// </summary>
        internal static List<SLProgram> Parse(object inputDevice, string settings)
        {
            List<SLProgram> programs = new List<SLProgram>();
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<Root>" + settings + "</Root>");
            foreach (XmlElement param in doc.GetElementsByTagName("Param"))
            {
                if (param.GetAttribute("Name") != "Programs")
                    continue;
                foreach (string entry in param.GetAttribute("Value").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] headAndStreams = entry.Split(new char[] { '=' }, 2);
                    string[] head = headAndStreams[0].Split(new char[] { ':' }, 2);
                    SLProgramClass program = new SLProgramClass(inputDevice,
                        uint.Parse(head[0].Trim(), CultureInfo.InvariantCulture), head.Length > 1 ? head[1].Trim() : "");
                    if (headAndStreams.Length > 1)
                    {
                        foreach (string stream in headAndStreams[1].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            string[] parts = stream.Split('/');
                            program._streams.Add(new SLStreamClass(program, uint.Parse(parts[0], CultureInfo.InvariantCulture),
                                (StreamKind)Enum.Parse(typeof(StreamKind), parts[1], true), parts.Length > 2 ? parts[2] : ""));
                        }
                    }
                    programs.Add(program);
                }
            }
            return programs;
        }

        internal uint Number { get { return _number; } }
        internal string Name { get { return _name; } }
        internal List<SLStreamClass> Streams { get { return _streams; } }

        public uint GetCountStream()
        {
            return (uint)_streams.Count;
        }

        public SLStream GetStreamByIndex(uint index)
        {
            return _streams[(int)index];
        }

        public object GetInputDevice()
        {
            return _inputDevice;
        }

        public uint GetInputNumber()
        {
            return _number;
        }

        public void AddEncoder(SLEncoder encoder)
        {
            _components.Add(encoder);
        }

        public void AddTitleEngine(SLTitleEngine titleEngine)
        {
            _components.Add(titleEngine);
        }

        public void AddSplicer(SLSplicer splicer)
        {
            _components.Add(splicer);
        }
    }

    /// <summary>
    /// Stream kinds of the "Programs" setting; the value is the stream-info code that the program
    /// information reports (high byte the kind).
    /// </summary>
    public enum StreamKind
    {
        Video1 = 0x0100,
        Video2 = 0x0200,
        Audio1 = 0x0300,
        Audio2 = 0x0400,
        EAC3 = 0x0500,
        Subtitle1 = 0x0600,
        Subtitle2 = 0x0700,
        Scte35 = 0x0800
    }

    /// <summary>
    /// One elementary stream; its program information (ISLDSDProgramInfo2) describes the program
    /// it belongs to and lists that program's streams.
    /// </summary>
    public class SLStreamClass : Component, SLStream, ISLStream, ISLDSDProgramInfo2
    {
        private static readonly Guid MediaTypeVideo = new Guid("73646976-0000-0010-8000-00AA00389B71");
        private static readonly Guid MediaTypeAudio = new Guid("73647561-0000-0010-8000-00AA00389B71");
        private static readonly Guid MediaTypeSubtitle = new Guid("E487EB08-6B26-4BE9-9DD3-993434D313FD");
        private static readonly Guid MediaTypeSections = new Guid("455F176C-4B06-47CE-9AEF-8CAEF73DF7B5");

        private readonly SLProgramClass _program;
        private readonly uint _pid;
        private readonly StreamKind _kind;
        private string _language;
        private int _used;

        internal SLStreamClass(SLProgramClass program, uint pid, StreamKind kind, string language)
        {
            _program = program;
            _pid = pid;
            _kind = kind;
            _language = language;
        }

        public uint GetStreamPID()
        {
            return _pid;
        }

        public string GetLang()
        {
            return _language;
        }

        public void SetLang(string language)
        {
            _language = language;
        }

        public void SetUsed(int used)
        {
            _used = used;
        }

        public AMMediaType GetMediaType()
        {
            AMMediaType mediaType = new AMMediaType();
            switch (_kind)
            {
                case StreamKind.Video1:
                case StreamKind.Video2:
                    mediaType.majorType = MediaTypeVideo;
                    break;
                case StreamKind.Audio1:
                case StreamKind.Audio2:
                case StreamKind.EAC3:
                    mediaType.majorType = MediaTypeAudio;
                    break;
                case StreamKind.Subtitle1:
                case StreamKind.Subtitle2:
                    mediaType.majorType = MediaTypeSubtitle;
                    break;
                default:
                    mediaType.majorType = MediaTypeSections;
                    break;
            }
            return mediaType;
        }

        public void GetProgramInfoEx(ref int serviceId, ref ushort pmtPid, ref ushort pcrPid, ref string name, ref int isScrambled, ref byte serviceType, ref byte isRunning)
        {
            serviceId = (int)_program.Number;
            pmtPid = (ushort)(0x1000 + _program.Number);
            pcrPid = _program.Streams.Count > 0 ? (ushort)_program.Streams[0].GetStreamPID() : (ushort)0x1FFF;
            name = _program.Name;
            isScrambled = 0;
            serviceType = (byte)(_program.Streams.Exists(s => s._kind == StreamKind.Video1 || s._kind == StreamKind.Video2) ? 1 : 2);
            isRunning = 1;
        }

        public int GetCountStream()
        {
            return _program.Streams.Count;
        }

        public void GetStreamInfoByIndexEx(int index, ref ushort pid, ref int streamInfo, ref string language, ref int avrBitRate)
        {
            SLStreamClass stream = _program.Streams[index];
            pid = (ushort)stream._pid;
            streamInfo = (int)stream._kind;
            language = stream._language;
            avrBitRate = 0;
        }
    }

    /// <summary>
    /// Snapshot enumerator: Next hands out the items present when it was created, then null.
    /// </summary>
    internal class Enumerator<T> : SLEnumProgram, SLEnumEncoder, SLEnumOutputProgram, SLEnumTitleEngine, SLEnumSplicer, SLEnumInputDevice
    {
        private readonly List<T> _items;
        private int _position;

        public Enumerator(IEnumerable<T> items)
        {
            _items = new List<T>(items);
        }

        public void Reset()
        {
            _position = 0;
        }

        private object Take(out uint fetched)
        {
            fetched = _position < _items.Count ? 1u : 0u;
            return _position < _items.Count ? (object)_items[_position++] : null;
        }

        public void Next(uint count, ref SLProgram item, ref uint fetched) { item = (SLProgram)Take(out fetched); }
        public void Next(uint count, ref SLEncoder item, ref uint fetched) { item = (SLEncoder)Take(out fetched); }
        public void Next(uint count, out SLOutputProgram item, out uint fetched) { item = (SLOutputProgram)Take(out fetched); }
        public void Next(uint count, ref SLTitleEngine item, ref uint fetched) { item = (SLTitleEngine)Take(out fetched); }
        public void Next(uint count, out SLSplicer item, out uint fetched) { item = (SLSplicer)Take(out fetched); }
        public void Next(uint count, ref object item, ref uint fetched) { item = Take(out fetched); }
    }
}
