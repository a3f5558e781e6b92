// Stand-in for the graph engine's device manager (COM SLGraphServiceLib.SLDeviceMgrClass): a few
// network and transport-stream input kinds and output kinds plus a file writer. Each call hands
// out a new device object with its own id and its kind's default settings. The input kinds carry
// a "Programs" parameter that the stand-in parser reads (see SLGraphInstanceLib's SLGraphClass):
// programs separated by ';', each "number[:name]=stream stream ...", a stream "pid/kind[/language]",
// kind one of Video1, Video2, Audio1, Audio2, EAC3, Subtitle1, Subtitle2, Scte35.
using System;

namespace SLGraphServiceLib
{
    public class SLDeviceMgrClass : ISLDeviceMgr
    {
        private const string ProgramsParam =
            "<Param ParamID=\"{3C1B5F0E-7A61-4D4B-9C39-6E0F8D5A2B11}\" Name=\"Programs\" Value=\"1:Program 1=256/Video2/eng 257/Audio1/eng\"/>";

        private static string Network(string ipId, string portId, string ip, string port, bool programs)
        {
            return "<Settings Id=\"Network\" Name=\"Network\">" +
                "<Param ParamID=\"" + ipId + "\" Name=\"IP Address\" Value=\"" + ip + "\"/>" +
                "<Param ParamID=\"" + portId + "\" Name=\"Port\" Value=\"" + port + "\"/>" +
                "<Param ParamID=\"{5E2A4C73-0F1D-4B8A-A6E2-2D7B9C31F4A0}\" Name=\"Interface\" Value=\"\"><Enum Name=\"Loopback\" Value=\"127.0.0.1\"/></Param>" +
                (programs ? ProgramsParam : "") +
                "</Settings>";
        }

        private static readonly string InputNet = Network("{ED452CD2-D540-4555-B58E-9F2AF67BA21C}", "{756BB21C-4732-4eb5-99B6-35D67E95073A}", "127.0.0.1", "1234", true);
        private static readonly string OutputNet = Network("{16A8E6D3-6A4A-4b26-8677-125BC1EFF983}", "{D8202100-0F52-49a7-A033-14E4F1BB896A}", "127.0.0.1", "1235", false);

        private static readonly object[][] _inputKinds =
        {
            new object[] { "SLNetSource", "SL UDP/RTP", SLTypeDevice.SLTypeDevice_UDPInput, SLSubtypeDevice.SLSubtypeDevice_None, InputNet },
            new object[] { "SLNetSourceRawTS", "SL UDP/RTP (Raw TS)", SLTypeDevice.SLTypeDevice_TSInput, SLSubtypeDevice.SLSubtypeDevice_RawTSInput, InputNet },
            new object[] { "SLNetDemux", "SL UDP/RTP (MPTS to SPTS)", SLTypeDevice.SLTypeDevice_TSInput, SLSubtypeDevice.SLSubtypeDevice_Demux, InputNet },
        };

        private static readonly object[][] _outputKinds =
        {
            new object[] { "SLNetRenderer", "SL RTP/UDP", SLTypeDevice.SLTypeDevice_UDPOutput, SLSubtypeDevice.SLSubtypeDevice_None, OutputNet },
            new object[] { "SLNetRendererRawTS", "SL RTP/UDP (Raw TS)", SLTypeDevice.SLTypeDevice_TSOutput, SLSubtypeDevice.SLSubtypeDevice_RawTSOutput, OutputNet },
            new object[] { "SLNetMux", "SL RTP/UDP (SPTS to MPTS)", SLTypeDevice.SLTypeDevice_TSOutput, SLSubtypeDevice.SLSubtypeDevice_Mux, OutputNet },
            new object[] { "SLFileWriter", "SL File Writer", SLTypeDevice.SLTypeDevice_FileWriter, SLSubtypeDevice.SLSubtypeDevice_None,
                "<Settings Id=\"File\" Name=\"File\"><Param ParamID=\"{8F0C2D44-61B7-4E0A-9D3F-B52A7E6C1D90}\" Name=\"FileName\" Value=\"capture.ts\"/></Settings>" },
        };

        public int GetCountInputDevice()
        {
            return _inputKinds.Length;
        }

        public SLInputDevice GetInputDeviceByIndex(int index)
        {
            object[] kind = _inputKinds[index];
            return new SLDeviceClass((string)kind[0], (string)kind[1], (SLTypeDevice)kind[2], (SLSubtypeDevice)kind[3], (string)kind[4]);
        }

        public int GetCountOutputDevice()
        {
            return _outputKinds.Length;
        }

        public SLOutputDevice GetOutputDeviceByIndex(int index)
        {
            object[] kind = _outputKinds[index];
            return new SLDeviceClass((string)kind[0], (string)kind[1], (SLTypeDevice)kind[2], (SLSubtypeDevice)kind[3], (string)kind[4]);
        }
    }

    /// <summary>
    /// One device instance (input or output) with its own id and settings.
    /// </summary>
    public class SLDeviceClass : SLInputDevice, ISLInputDeviceEx, SLOutputDevice, ISLPersist, ISLConfig
    {
        private readonly Guid _id = Guid.NewGuid();
        private readonly string _internalName;
        private readonly string _physicalName;
        private readonly SLTypeDevice _type;
        private readonly SLSubtypeDevice _subtype;
        private string _settings;

        public SLDeviceClass(string internalName, string physicalName, SLTypeDevice type, SLSubtypeDevice subtype, string settings)
        {
            _internalName = internalName;
            _physicalName = physicalName;
            _type = type;
            _subtype = subtype;
            _settings = settings;
        }

        public void GetDeviceInfo(ref string internalName, ref string physicalName, ref SLTypeDevice type)
        {
            internalName = _internalName;
            physicalName = _physicalName;
            type = _type;
        }

        public void GetSubtypeDevice(ref SLSubtypeDevice subtype)
        {
            subtype = _subtype;
        }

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
            _settings = xml;
        }
    }
}
