using System;

namespace SLGraphClient
{
    /// <summary>
    /// State of a graph as the scheduler reports it. The stopped state is written under several
    /// names by the programs; they are one value.
    /// </summary>
    public enum SLGGraphState
    {
        SLGGraphState_Stopped = 0,
        SLGGraphState_Running = 1,
        SLGGraphState_Configuration = 2,
        SLGGraphState_Error = 3,
        SLGGraphState_WaitRecord = 4,
        Stopped = SLGGraphState_Stopped,
        STOPPED = SLGGraphState_Stopped,
        csGSTOP = SLGGraphState_Stopped
    }

    public enum SLGTaskState
    {
        SLGTaskState_Stopped = 0,
        SLGTaskState_Running = 1,
        SLGTaskState_Paused = 2
    }
}
