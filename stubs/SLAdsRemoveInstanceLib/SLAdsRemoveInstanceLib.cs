// Stand-in for the maker's SLAdsRemoveInstanceLib COM type library (the ad-removal player that runs
// on a board's title engine), which can't be had. The player holds no licence: GetLicInfo reports
// none free and Init refuses. It keeps what is set on it (name, GPI event lists, task, timeout,
// state) and hands it back; in the Task state the timeout counts down, and at its end the player
// goes back to Live. Only the members that 012_TellaNex calls are declared.
using System;
using System.Runtime.InteropServices;

namespace SLAdsRemoveInstanceLib
{
    public enum eSLAdsRemoverState
    {
        eSLAdsRemState_None = 0,
        eSLAdsRemState_Bypass = 1,
        eSLAdsRemState_Live = 2,
        eSLAdsRemState_Task = 3,
        eSLAdsRemState_Error = 4,
    }

    [ComImport]
    [Guid("3D5C7A21-6E4B-4F0A-9B1C-2A8E5F7D4C01")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLAdsRemPlayer
    {
        void GetLicInfo(ref int pnTotal, ref int pnFree, ref int pnUsed);
        /// <summary>Runs the player on the title engine given by its full and short names.</summary>
        void Init(string Name, string TitleEngineFullName, string TitleEngineShortName);
        eSLAdsRemoverState State { get; set; }
        /// <summary>Name of the title engine's video input; "Undefined" before Init.</summary>
        string InputName { get; }
        /// <summary>GPI event names, each ending in '\n'.</summary>
        string GPIList4Start { get; set; }
        string GPIList4Stop { get; set; }
        string PlayerName { get; set; }
        /// <summary>The clip played in the Task state.</summary>
        string Task { get; set; }
        /// <summary>Longest time of the Task state, in seconds.</summary>
        int Timeout { get; set; }
        /// <summary>The state and, in the Task state, the seconds left of the timeout.</summary>
        void GetState(ref eSLAdsRemoverState pState, ref double pRestTime);
        string ErrorDescription { get; }
    }

    /// <summary>
    /// Co-class interface of the player, so that it can be created with new.
    /// </summary>
    [ComImport]
    [Guid("3D5C7A21-6E4B-4F0A-9B1C-2A8E5F7D4C02")]
    [CoClass(typeof(SLAdsRemPlayerClass))]
    public interface SLAdsRemPlayer : ISLAdsRemPlayer
    {
    }

    public class SLAdsRemPlayerClass : SLAdsRemPlayer
    {
        private const int E_FAIL = unchecked((int)0x80004005);
        private eSLAdsRemoverState _state = eSLAdsRemoverState.eSLAdsRemState_None;
        private DateTime _taskStart;

        public SLAdsRemPlayerClass()
        {
            InputName = "Undefined";
            GPIList4Start = GPIList4Stop = PlayerName = Task = ErrorDescription = "";
        }

        /// <summary>
        /// No licence is installed on this machine: none total, none free, none used.
        /// </summary>
        public void GetLicInfo(ref int pnTotal, ref int pnFree, ref int pnUsed)
        {
            pnTotal = pnFree = pnUsed = 0;
        }

        public void Init(string Name, string TitleEngineFullName, string TitleEngineShortName)
        {
            ErrorDescription = "There is no free license";
            throw new COMException(ErrorDescription, E_FAIL);
        }

        public eSLAdsRemoverState State
        {
            get
            {
                eSLAdsRemoverState state = eSLAdsRemoverState.eSLAdsRemState_None;
                double rest = 0;
                GetState(ref state, ref rest);
                return state;
            }
            set
            {
                if (value < eSLAdsRemoverState.eSLAdsRemState_None || value > eSLAdsRemoverState.eSLAdsRemState_Error)
                    throw new COMException("Bad state " + value, unchecked((int)0x80070057));
                _state = value;
                _taskStart = DateTime.UtcNow;
            }
        }

        public string InputName { get; private set; }
        public string GPIList4Start { get; set; }
        public string GPIList4Stop { get; set; }
        public string PlayerName { get; set; }
        public string Task { get; set; }
        public int Timeout { get; set; }
        public string ErrorDescription { get; private set; }

        public void GetState(ref eSLAdsRemoverState pState, ref double pRestTime)
        {
            pRestTime = 0;
            if (_state == eSLAdsRemoverState.eSLAdsRemState_Task)
            {
                pRestTime = Timeout - (DateTime.UtcNow - _taskStart).TotalSeconds;
                if (pRestTime <= 0)
                {
                    _state = eSLAdsRemoverState.eSLAdsRemState_Live;
                    pRestTime = 0;
                }
            }
            pState = _state;
        }
    }
}
