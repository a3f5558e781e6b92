/*
 * Declares the interfaces the client's objects implement: last-error reporting, a statistics text,
 * and output programs with their PIDs, streams and configuration. ISLGOutputProgram2 also takes
 * the PCR PID when configuring. Methods return HRESULT-style int codes and pass their results
 * through out parameters.
 */
using System;
using System.Collections;

namespace SLGraphClient
{
    public interface ISLGSupportErrorInfo
    {
        int GetLastErrorInfo(out int code, out string description, out string details);
    }

    public interface ISLGComponent
    {
        int GetStatistics(out string statistics);
    }

    public interface ISLGOutputProgram
    {
        SLGOutputDevice Device { get; }
        string Name { get; }
        uint PidPCR { get; set; }
        uint PID { get; set; }
        uint Index { get; }
        bool IsInitialized { get; }
        string BriefInfo { get; }
        int GetStreamEnumerator(out IEnumerator streamEnum);
        int SetConfiguration(string name, uint index, uint pid, uint[] inputPIDs, uint[] outputPIDs);
    }

    public interface ISLGOutputProgram2 : ISLGOutputProgram
    {
        int SetConfiguration2(string name, uint index, uint pid, uint pidPCR, uint[] inputPIDs, uint[] outputPIDs);
    }
}
