// Stand-in for the graph engine's COM type library SLGraphServiceLib: the interfaces and enums
// that 018_SLGraphWrapper calls, declared as the wrapper uses them.
using System;

namespace SLGraphServiceLib
{
    public enum SLTypeDevice
    {
        SLTypeDevice_Videoprocessor = 0,
        SLTypeDevice_UDPInput = 2,
        SLTypeDevice_NamedRegion = 3,
        SLTypeDevice_UDPOutput = 5,
        SLTypeDevice_FileWriter = 6,
        SLTypeDevice_TSInput = 7,
        SLTypeDevice_TSOutput = 8
    }

    public enum SLSubtypeDevice
    {
        SLSubtypeDevice_None = 0,
        SLSubtypeDevice_RawTSInput = 7,
        SLSubtypeDevice_RawTSOutput = 8,
        SLSubtypeDevice_Demux = 11,
        SLSubtypeDevice_Mux = 13
    }

    /// <summary>
    /// Two versions of the type library name the licence types differently; both names are kept,
    /// with the same values.
    /// </summary>
    public enum SLTypeLicence
    {
        SLTYPELICENCE_ENCODERAVC = 1,
        SLTYPELICENCE_ENCODERMPEG2 = 2,
        SLTYPELICENCE_TITLEENGINE = 3,
        SLTYPELICENCE_TITLEHD = 4,
        SLTYPELICENCEEX_SPLICER = 5,
        SLTYPELICENCEEX_HEVC = 6,
        SLTYPELICENCEEX_HEVC_INTELQS = 7,
        SLTYPELICENCEEX_AVC_INTELQS = 8,
        SLTYPELICENCEEX_MPEG2_INTELQS = 9,
        SLTYPELICENCEEX_AVC_BC = 10,
        SLTYPELICENCEEX_HEVC_NVIDIA = 11,
        SLTYPELICENCEEX_AVC_NVIDIA = 12,

        SLTypeLicence_Software_AVC_Encoder = 1,
        SLTypeLicence_Software_MPEG2_Encoder = 2,
        SLTypeLicence_TitleEngine_SD = 3,
        SLTypeLicence_TitleEngine_HD = 4,
        SLTypeLicence_Software_Splicer = 5,
        SLTypeLicence_Software_HEVC_Encoder = 6,
        SLTypeLicence_Hardware_HEVC_Encoder = 7,
        SLTypeLicence_Hardware_AVC_Encoder = 8,
        SLTypeLicence_Hardware_MPEG2_Encoder = 9,
        SLTypeLicence_Hardware_BeamCuda_AVC_Encoder = 10,
        SLTypeLicence_NvidiaHardware_HEVC_Encoder = 11,
        SLTypeLicence_NvidiaHardware_AM_AVC_Encoder = 12
    }

    /// <summary>Component identity: each engine object answers its own id.</summary>
    public interface ISLPersist
    {
        Guid GetClassID();
    }

    /// <summary>A component's settings as an XML fragment of &lt;Settings&gt; elements.</summary>
    public interface ISLConfig
    {
        string Get();
        void Set(string xml);
    }

    public interface ISLGraphMgr
    {
        object CreateGraphByName(string name);
        object GetGraphByName(string name);
        void DeleteGraph(object graph);
        void DeleteGraphByName(string name);
    }

    public interface SLGraphMgr : ISLGraphMgr
    {
    }

    public interface ISLInputDevice
    {
        void GetDeviceInfo(ref string internalName, ref string physicalName, ref SLTypeDevice type);
    }

    public interface ISLInputDeviceEx
    {
        void GetSubtypeDevice(ref SLSubtypeDevice subtype);
    }

    public interface SLInputDevice : ISLInputDevice
    {
    }

    public interface ISLOutputDevice
    {
        void GetDeviceInfo(ref string internalName, ref string physicalName, ref SLTypeDevice type);
        void GetSubtypeDevice(ref SLSubtypeDevice subtype);
    }

    public interface SLOutputDevice : ISLOutputDevice
    {
    }

    public interface ISLDeviceMgr
    {
        int GetCountInputDevice();
        SLInputDevice GetInputDeviceByIndex(int index);
        int GetCountOutputDevice();
        SLOutputDevice GetOutputDeviceByIndex(int index);
    }

    public interface ISLLicence
    {
        string GetLicenceName();
        SLTypeLicence GetLicenceType();
    }

    public interface ISLLicenceMgr
    {
        int GetCountLicence();
        ISLLicence GetLicenceByIndex(int index);
    }
}
