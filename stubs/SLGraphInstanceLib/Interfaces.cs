// Stand-in for the graph engine's COM type library SLGraphInstanceLib: the interfaces and enums
// that 018_SLGraphWrapper calls, declared as the wrapper uses them (Next takes ref or out per
// enumerator, as the callers write it).
using System;
using SLGraphServiceLib;

namespace SLGraphInstanceLib
{
    public enum SLGraphState
    {
        SLStopped = 0,
        SLRunning = 1
    }

    public enum SLTypeEncoder
    {
        SLTypeEncoderMPEG2,
        SLTypeEncoderAVC,
        SLTypeEncoderHEVC,
        SLTypeEncoderAVCIntelQS,
        SLTypeEncoderMPEG2IntelQS,
        SLTypeEncoderHEVCIntelQS,
        SLTypeEncoderAVCBC,
        SLTypeEncoderHEVCNVIDIA,
        SLTypeEncoderAVCNVIDIA
    }

    public enum SLTitleEngineType
    {
        SLSDTE,
        SLHDTE
    }

    public interface ISLGraph
    {
        void AddInputDevice(object device);
        void RemoveInputDevice(object device);
        void AddOutputDevice(object device);
        void AddLicence(ISLLicence licence);
        SLEnumEncoder GetEnumEncoder();
        SLEnumTitleEngine GetEnumTitleEngine();
        SLEnumInputDevice GetEnumInputDevice();
        SLOutputProgram AddOutputProgram(object outputDevice, object source, uint number, uint pid, uint pidPcr, string name);
        SLGraphState GetState();
        void Start();
        void Stop();
    }

    public interface ISLGraph2
    {
        SLEnumSplicer GetEnumSplicer();
    }

    public interface ISLAffinityMaskEx
    {
        void GetPriorityClass(ref uint priorityClass);
        void SetPriorityClass(uint priorityClass);
        void GetProcessAffinityMask64(ref ulong processMask, ref ulong systemMask);
        void SetProcessAffinityMask64(ulong processMask);
    }

    public interface ISLSystemInfo
    {
        uint GetCurrentProcessId();
    }

    public interface ISLClockOwner
    {
        void SetOwner(object device);
    }

    public interface ISLDeviceStatistics
    {
        string GetStatistics(object component);
    }

    public interface ISLParser
    {
        void InitParser();
        void Begin();
        void End();
        int IsReady();
        SLEnumProgram GetEnumProgram();
    }

    public interface SLEnumProgram
    {
        void Reset();
        void Next(uint count, ref SLProgram program, ref uint fetched);
    }

    public interface SLProgram
    {
        uint GetCountStream();
        SLStream GetStreamByIndex(uint index);
        object GetInputDevice();
        uint GetInputNumber();
        void AddEncoder(SLEncoder encoder);
        void AddTitleEngine(SLTitleEngine titleEngine);
    }

    public interface ISLProgram2
    {
        void AddSplicer(SLSplicer splicer);
    }

    public interface SLStream
    {
        uint GetStreamPID();
        string GetLang();
        void SetLang(string language);
        void SetUsed(int used);
    }

    public interface ISLDSDProgramInfo2
    {
        void GetProgramInfoEx(ref int serviceId, ref ushort pmtPid, ref ushort pcrPid, ref string name, ref int isScrambled, ref byte serviceType, ref byte isRunning);
        int GetCountStream();
        void GetStreamInfoByIndexEx(int index, ref ushort pid, ref int streamInfo, ref string language, ref int avrBitRate);
    }

    public interface ISLDSDProgramInfo3
    {
        void GetEncoderConfigByPid(ushort pid, ref string settings);
    }

    public interface SLEnumEncoder
    {
        void Reset();
        void Next(uint count, ref SLEncoder encoder, ref uint fetched);
    }

    public interface SLEncoder
    {
        SLTypeEncoder GetEcoderType();
        SLEnumOutputProgram GetEnumOutputProgram();
    }

    public interface SLEnumOutputProgram
    {
        void Reset();
        void Next(uint count, out SLOutputProgram outputProgram, out uint fetched);
    }

    public interface SLOutputProgram
    {
        void AddStream(uint inputPid, uint outputPid);
    }

    public interface SLEnumTitleEngine
    {
        void Reset();
        void Next(uint count, ref SLTitleEngine titleEngine, ref uint fetched);
    }

    public interface SLTitleEngine
    {
        SLTitleEngineType GetTitleEngineType();
        void AddEncoder(SLEncoder encoder);
    }

    public interface SLEnumSplicer
    {
        void Reset();
        void Next(uint count, out SLSplicer splicer, out uint fetched);
    }

    public interface SLSplicer
    {
    }

    public interface SLEnumInputDevice
    {
        void Reset();
        void Next(uint count, ref object device, ref uint fetched);
    }
}
