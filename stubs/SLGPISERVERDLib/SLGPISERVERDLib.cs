// Stand-in for the maker's SLGPISERVERDLib COM type library (the GPI server), which can't be had.
// The server's signals are the subkeys of HKLM\Software\PrivaDor-Nsk\SLGPIServer\GPIs (taken in
// name order; values Type = the CGPITypes number, Title, Timeout, Valid, and for a handle input
// Min, Max, Default). A signal's level is its value State there (0/1; a handle input's position is
// Value): an output writes it, an input reads it at each poll and counts the changes it sees. No
// signal has property pages. Only the members that the parts call are declared.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

namespace SLGPISERVERDLib
{
    public enum CGPITypes
    {
        CGPIType_Unknown = -1,
        CGPIT_OUT_BOOL = 0,
        CGPIT_IN_BOOL = 1,
        CGPIT_IN_HANDLE = 3,
        CGPIT_OUT_COMMAND = 10,
        CGPIT_IN_COMMAND = 11,
        CGPIT_AUTO_DETECT = 12,
        // The names 001 uses for the same types.
        CGPI_UNKNOWN_GPIO = CGPIType_Unknown,
        CGPI_GPIO_INPUT = CGPIT_IN_BOOL,
        // The name 012 uses.
        SL_GPI_UNKOWN = CGPIType_Unknown,
    }

    public enum CGPIAddInfoType
    {
        CGPIAIT_NAME = 0,
        CGPIAIT_TIMEOUT = 1,
    }

    public interface ISLGPIMgr
    {
        void CreateGPIByIndex(int Index, out object ppIUnkGPI);
        void CreateGPIByName(string GPIName, out object ppIUnkGPI);
        void CreateGPIPropertyLinkByIndex(int Index, out object ppIUnkPropertyLink);
        void GetCountOfGPIs(out int pCountOfGPIs);
        void GetGPIIndexByName(string GPIName, out int pIndex);
        void GetGPIInfoByIndex(int Index, out string pGPIName, out CGPITypes pGPIType, out int pIsValid);
        void GetGPIInfoByName(string GPIName, out CGPITypes pGPIType, out int pIsValid);
        void GetNextValidGPIInfo(ref int pNextIndex, ref string pGPIName, ref CGPITypes pGPIType);
        void GetPropertyPageCLSIDByIndex(int GPIIndex, int PageIndex, out Guid pclsid);
        void GetPropertyPagesCountByIndex(int Index, out int pCount);
        void Rescan(int GPITypes_Mask);
    }

    public interface ISLGPIMgr2
    {
        void ShowConfigPagesByIndex2(int Index, ulong hwnd);
        void ShowConfigPagesByName2(string GPIName, ulong hwnd);
    }

    public interface ISLGPIMgrAddInfo
    {
        void GetAddInfo(int GPIIndex, CGPIAddInfoType AddInfoIndex, out string pVal);
        void GetAddInfoByName(string GPIName, CGPIAddInfoType AddInfoIndex, out string pVal);
    }

    /// <summary>
    /// Co-class interface of the manager, so that it can be created with new.
    /// </summary>
    [ComImport]
    [Guid("DE83AF97-BB62-4532-B2F0-89EADEB1FDD3")]
    [CoClass(typeof(SLGPIMgrClass))]
    public interface SLGPIMgr : ISLGPIMgr
    {
    }

    public interface ISLInputGPI
    {
        void GetEventsNames(out string pUpEventName, out string pDownEventName);
        void GetStats(ref int pCountUp, ref int pCountDown, ref int pCurrentStateUp);
    }

    public interface ISLInputGPITime
    {
        void GetLastChangeTime(out uint pTimeInMsUp, out uint pTimeInMsDown);
    }

    public interface ISLOutputGPI
    {
        void GetState(out int pIsStateUp);
        void PulseState(int TimeInterval);
        void SetState(int StateUp);
    }

    public interface ISLInputHandleGPI
    {
        void GetInputHandleBounds(out int pMinValue, out int pMaxValue, out int pDefValue);
        void GetInputHandleEventName(out string pEventName);
        void GetInputHandleValue(out int pCurrentValue);
    }

    public class SLGPIMgrClass : SLGPIMgr, ISLGPIMgr2, ISLGPIMgrAddInfo
    {
        internal const string Root = @"Software\PrivaDor-Nsk\SLGPIServer\GPIs";
        internal const int E_INVALIDARG = unchecked((int)0x80070057);

        private List<string> _names = new List<string>();

        public SLGPIMgrClass()
        {
            Rescan(-1);
        }

        internal static RegistryKey Open(string name, bool write = false)
        {
            return write ? Registry.LocalMachine.CreateSubKey(Root + "\\" + name) : Registry.LocalMachine.OpenSubKey(Root + "\\" + name);
        }

        internal static int Int(string name, string value, int def)
        {
            using (RegistryKey k = Open(name))
                return k == null ? def : Convert.ToInt32(k.GetValue(value, def), CultureInfo.InvariantCulture);
        }

        private string At(int index)
        {
            if (index < 0 || index >= _names.Count)
                throw new COMException("No GPI " + index, E_INVALIDARG);
            return _names[index];
        }

        private CGPITypes TypeOf(string name)
        {
            return (CGPITypes)Int(name, "Type", (int)CGPITypes.CGPIT_IN_BOOL);
        }

        /// <summary>
        /// Lists the signals whose type bit (1 &lt;&lt; type) is in the mask.
        /// </summary>
        public void Rescan(int GPITypes_Mask)
        {
            using (RegistryKey root = Registry.LocalMachine.OpenSubKey(Root))
            {
                string[] all = root == null ? new string[0] : root.GetSubKeyNames();
                _names = all.Where(n => { int t = (int)TypeOf(n); return t >= 0 && t < 32 && (GPITypes_Mask & (1 << t)) != 0; })
                    .OrderBy(n => n, StringComparer.Ordinal).ToList();
            }
        }

        public void GetCountOfGPIs(out int pCountOfGPIs)
        {
            pCountOfGPIs = _names.Count;
        }

        public void CreateGPIByIndex(int Index, out object ppIUnkGPI)
        {
            string name = At(Index);
            ppIUnkGPI = new SLGPI(name, TypeOf(name));
        }

        public void CreateGPIByName(string GPIName, out object ppIUnkGPI)
        {
            int i;
            GetGPIIndexByName(GPIName, out i);
            CreateGPIByIndex(i, out ppIUnkGPI);
        }

        public void CreateGPIPropertyLinkByIndex(int Index, out object ppIUnkPropertyLink)
        {
            throw new COMException("GPI " + At(Index) + " has no property pages", E_INVALIDARG);
        }

        public void GetGPIIndexByName(string GPIName, out int pIndex)
        {
            pIndex = _names.IndexOf(GPIName);
            if (pIndex < 0)
                throw new COMException("No GPI " + GPIName, E_INVALIDARG);
        }

        public void GetGPIInfoByIndex(int Index, out string pGPIName, out CGPITypes pGPIType, out int pIsValid)
        {
            pGPIName = At(Index);
            pGPIType = TypeOf(pGPIName);
            pIsValid = Int(pGPIName, "Valid", 1);
        }

        public void GetGPIInfoByName(string GPIName, out CGPITypes pGPIType, out int pIsValid)
        {
            int i;
            string name;
            GetGPIIndexByName(GPIName, out i);
            GetGPIInfoByIndex(i, out name, out pGPIType, out pIsValid);
        }

        /// <summary>
        /// The first valid signal from pNextIndex on; pNextIndex moves past it. With none left all
        /// three stay as they are.
        /// </summary>
        public void GetNextValidGPIInfo(ref int pNextIndex, ref string pGPIName, ref CGPITypes pGPIType)
        {
            for (int i = Math.Max(pNextIndex, 0); i < _names.Count; i++)
                if (Int(_names[i], "Valid", 1) > 0)
                {
                    pNextIndex = i + 1;
                    pGPIName = _names[i];
                    pGPIType = TypeOf(pGPIName);
                    return;
                }
        }

        public void GetPropertyPagesCountByIndex(int Index, out int pCount)
        {
            At(Index);
            pCount = 0;
        }

        public void GetPropertyPageCLSIDByIndex(int GPIIndex, int PageIndex, out Guid pclsid)
        {
            throw new COMException("GPI " + At(GPIIndex) + " has no property page " + PageIndex, E_INVALIDARG);
        }

        public void ShowConfigPagesByIndex2(int Index, ulong hwnd)
        {
            throw new COMException("GPI " + At(Index) + " has no property pages", E_INVALIDARG);
        }

        public void ShowConfigPagesByName2(string GPIName, ulong hwnd)
        {
            int i;
            GetGPIIndexByName(GPIName, out i);
            ShowConfigPagesByIndex2(i, hwnd);
        }

        /// <summary>
        /// The title (default: the name) and the timeout in seconds (default 0).
        /// </summary>
        public void GetAddInfo(int GPIIndex, CGPIAddInfoType AddInfoIndex, out string pVal)
        {
            string name = At(GPIIndex);
            using (RegistryKey k = Open(name))
                pVal = Convert.ToString(AddInfoIndex == CGPIAddInfoType.CGPIAIT_NAME ? k.GetValue("Title", name) : k.GetValue("Timeout", "0"), CultureInfo.InvariantCulture);
        }

        public void GetAddInfoByName(string GPIName, CGPIAddInfoType AddInfoIndex, out string pVal)
        {
            int i;
            GetGPIIndexByName(GPIName, out i);
            GetAddInfo(i, AddInfoIndex, out pVal);
        }
    }

    /// <summary>
    /// An opened signal. Its level is the registry value State (Value for a handle input); an input
    /// counts the rising and falling changes it sees from its opening on.
    /// </summary>
    public class SLGPI : ISLInputGPI, ISLInputGPITime, ISLOutputGPI, ISLInputHandleGPI
    {
        private readonly string _name;
        private readonly CGPITypes _type;
        private int _state, _up, _down;
        private uint _upTime, _downTime;
        private Timer _pulse;

        internal SLGPI(string name, CGPITypes type)
        {
            _name = name;
            _type = type;
            _state = Level;
        }

        private int Level { get { return SLGPIMgrClass.Int(_name, "State", 0) != 0 ? 1 : 0; } }

        private void Need(bool input)
        {
            bool isInput = _type != CGPITypes.CGPIT_OUT_BOOL && _type != CGPITypes.CGPIT_OUT_COMMAND;
            if (input != isInput)
                throw new InvalidCastException("GPI " + _name + " is not an " + (input ? "input" : "output"));
        }

        private void Poll()
        {
            int level = Level;
            if (level == _state)
                return;
            _state = level;
            if (level != 0) { _up++; _upTime = (uint)Environment.TickCount; }
            else { _down++; _downTime = (uint)Environment.TickCount; }
        }

        public void GetEventsNames(out string pUpEventName, out string pDownEventName)
        {
            Need(true);
            pUpEventName = "SLGPI." + _name + ".Up";
            pDownEventName = "SLGPI." + _name + ".Down";
        }

        public void GetStats(ref int pCountUp, ref int pCountDown, ref int pCurrentStateUp)
        {
            Need(true);
            Poll();
            pCountUp = _up;
            pCountDown = _down;
            pCurrentStateUp = _state;
        }

        public void GetLastChangeTime(out uint pTimeInMsUp, out uint pTimeInMsDown)
        {
            Need(true);
            Poll();
            pTimeInMsUp = _upTime;
            pTimeInMsDown = _downTime;
        }

        public void GetState(out int pIsStateUp)
        {
            Need(false);
            pIsStateUp = Level;
        }

        public void SetState(int StateUp)
        {
            Need(false);
            using (RegistryKey k = SLGPIMgrClass.Open(_name, true))
                k.SetValue("State", StateUp != 0 ? 1 : 0, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Up now, down after TimeInterval ms.
        /// </summary>
        public void PulseState(int TimeInterval)
        {
            SetState(1);
            _pulse = new Timer(_ => SetState(0), null, Math.Max(TimeInterval, 0), Timeout.Infinite);
        }

        public void GetInputHandleBounds(out int pMinValue, out int pMaxValue, out int pDefValue)
        {
            Need(true);
            pMinValue = SLGPIMgrClass.Int(_name, "Min", 0);
            pMaxValue = SLGPIMgrClass.Int(_name, "Max", 0);
            pDefValue = SLGPIMgrClass.Int(_name, "Default", pMinValue);
        }

        public void GetInputHandleEventName(out string pEventName)
        {
            Need(true);
            pEventName = "SLGPI." + _name + ".Value";
        }

        public void GetInputHandleValue(out int pCurrentValue)
        {
            int min, max, def;
            GetInputHandleBounds(out min, out max, out def);
            pCurrentValue = SLGPIMgrClass.Int(_name, "Value", def);
        }
    }
}
