// Stand-in for the maker's FDExtSrvdLib COM type library (the video server of the capture boards),
// which can't be had. The server lists the capture objects configured for it in the registry,
// HKLM\Software\PrivaDor-Nsk\FDExtSrvd\Objects\<n> (n = 0, 1, ...; values Board, BoardType, Name,
// RegName, FriendlyName, Type, Width, Height, FrameRate, Interlaced, SampleRate, Channels,
// Languages, Input, Signal), and nothing else. Each capture object delivers a test signal of its
// configured format: BGRA frames of the requested size with a moving gradient, the frame number
// and time running from the clock, a 1 kHz tone at -20 dBFS on every channel. Status reports are
// kept per object. The security interface grants no software ID. Only the members that the parts
// call are declared.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace FDExtSrvdLib
{
    [Flags]
    public enum CFDObjType
    {
        FDObject_VIDEOCLIENT = 1,
        FDObject_VIDEOCAPTURE = 2,
        FDObject_VIDEOPREVIEW = 4,
        // The names 001 uses: an input capture, an output client, and both.
        FD_OBJ_ANALOGAUDIOIN_VIDEOIN = FDObject_VIDEOCAPTURE,
        FD_OBJ_ANALOGAUDIOOUT_VIDEOOUT = FDObject_VIDEOCLIENT,
        FD_OBJ_ANALOGAUDIO_VIDEO = FDObject_VIDEOCAPTURE | FDObject_VIDEOCLIENT,
        // The names 012 uses: a board's title engine (registry Type 8), also the devices listed for
        // its players; the output preview; the video input.
        FDOBJ_TITLING = 8,
        VideoInCapture = FDOBJ_TITLING,
        FDOBJ_VIDEO_CAPTURE = FDObject_VIDEOPREVIEW,
        FDOBJ_VIDEO_INPUT = FDObject_VIDEOCAPTURE,
    }

    public enum CFDCaptureVideoFormat
    {
        FDCaptureVideoFormat_BGRA = 0,
    }

    /// <summary>
    /// 16-bit PCM, the channels of the mask interleaved.
    /// </summary>
    public enum CFDCaptureSoundFormat
    {
        FDCaptureSoundFormat_PCM16 = 0,
    }

    public enum CFDCaptureLngFormat
    {
        cfdcLngFormat_HDSDI = 0,
    }

    /// <summary>
    /// Names are zero-terminated UTF-16 in fixed buffers, as the type library declares them.
    /// </summary>
    public struct CFDObjectInfo
    {
        public int m_Valid;
        public CFDObjType m_FDObjType;
        public ushort[] m_BoardType;
        public ushort[] m_BoardName;
        public ushort[] m_FDObjName;
        public ushort[] m_FDObjRegName;
        public ushort[] m_FDObjFriendlyName;
        /// <summary>Index of the board among the boards, and of the object among its board's objects.</summary>
        public int m_BoardIndex;
        public int m_IndexInBoard;
        /// <summary>Channel of the object's type on its board (its place among the board's objects of that type).</summary>
        public int m_ObjTypeChannel;
        public int m_SoundChannels;
    }

    public struct CBoardVideoParams
    {
        public int m_DX;
        public int m_DY;
        public double m_FrameRate;
        /// <summary>Start of each field after the frame start, in 100 ns units.</summary>
        public int m_UpperFieldTimerShift;
        public int m_LowerFieldTimerShift;
    }

    public struct CBoardSoundParams
    {
        public int m_Valid;
        public int m_SampleRate;
        public int m_Channels;
    }

    public interface IFDExtMgr
    {
        void ConnectRemoteHost(string HostName);
        object get_BoardByIndex(int Index);
        int BoardsCount { get; }
        object get_FDObjectByIndex(int Index, CFDObjType FDObjType);
        object get_FDObjectByName(string Name, CFDObjType FDObjType);
        CFDObjectInfo get_FDObjectInfoByIndex(int Index);
        int FDObjectsCount { get; }
        object get_FDRemoteObjectByIndex(int Index, CFDObjType FDObjType);
        object get_FDRemoteObjectByName(string Name, CFDObjType FDObjType);
        CFDObjectInfo get_NextValidFDObjectInfo(ref int pNextIndex, CFDObjType FDObjType);
        void GetObjectFullName(ref CFDObjectInfo pFDObjectInfo, out string pName);
        void GetTitleEngineInfo(ref CFDObjectInfo pFDObjectInfo, out Guid pTitleEngineClsid, out int pTitleEngineIndex);
        void TranslateFDObjectInfo(uint LocaleID, ref CFDObjectInfo pFDObjectInfo);
    }

    /// <summary>
    /// Co-class interface of the manager, so that it can be created with new.
    /// </summary>
    [ComImport]
    [Guid("F897DE54-6581-4B40-A8E8-85607E8FF060")]
    [CoClass(typeof(FDExtMgrClass))]
    public interface FDExtMgr : IFDExtMgr
    {
    }

    public interface IFDExtMgrStatusReporting
    {
        void ClearAlarm(string ObjectName, string SubCategory);
        void SetAlarm(string ObjectName, string SubCategory, string Info, int EventStartTimeInSec, int TimeDurationInSec);
        void SetLabel(string ObjectName, string Label);
        void SetStatus(string ObjectName, string StatusID);
    }

    public interface IFDExtSecurity
    {
        void LockSoftwareID(uint SoftwareID, object pHolder, out int pResult);
        void UnlockSoftwareID(uint SoftwareID, object pHolder);
    }

    public interface IFDCaptureVideo
    {
        void FDGetVideoParams(ref CBoardVideoParams pVideoParams);
        void FDGetVideoTime(out ulong pFrameNumber, out ulong pFrameTime);
    }

    public unsafe interface IFDCaptureVideoEx : IFDCaptureVideo
    {
        void FDGetFifoStats(out uint pMaxFifoSizeInFrames, out uint pFifoSizeInFrames, out ulong pNewestFrameNumber, out ulong pFrameTime);
        void FDGetSoundParams(ref CBoardSoundParams pSoundParams);
        void FDReadSoundData(byte* Buffer, uint cb, out ulong pFrameNumber, out uint prtSize, CFDCaptureSoundFormat DataFormat, uint ChannelMask);
        void FDReadVideoFieldData(byte* Buffer, uint cb, int stride, out ulong pFrameNumber, out ulong pWSSFlags, CFDCaptureVideoFormat DataFormat, sbyte UpperField);
        void FDReadVideoFieldDataEx(byte* Buffer, uint cb, int stride, int x, int y, int dx, int dy, out ulong pFrameNumber, out ulong pWSSFlags, CFDCaptureVideoFormat DataFormat, sbyte UpperField);
        void FDReadVideoFrameData(byte* Buffer, uint cb, int stride, out ulong pFrameNumber, out ulong pWSSFlags, CFDCaptureVideoFormat DataFormat);
        void FDReadVideoFrameDataEx(byte* Buffer, uint cb, int stride, int x, int y, int dx, int dy, out ulong pFrameNumber, out ulong pWSSFlags, CFDCaptureVideoFormat DataFormat);
        void FDReadWSSData(out ulong pWSSFlags);
        void GetSoundLevels(double* pLevels, uint LevelsNumber, out ulong pFrameNumber, uint ChannelMask);
    }

    /// <summary>
    /// The sound side of a capture object.
    /// </summary>
    public interface IFDCaptureAudio
    {
    }

    public interface IFDCaptureState
    {
        void GetInputState(ref int pSignalExist, ref int pDataExist, ref double pFrameRate, ref int pHasWSS);
        void GetLastValidFrameInfo(ref long pSystemTime);
        void GetSelectedInputName(ref string pCurrentInputName);
    }

    public interface IFDCaptureLng
    {
        void GetLngName(int Index, out string pName);
        void GetLngsCount(out int pLngsCount);
        void GetLngSoundFormat(out CFDCaptureLngFormat pFormat);
    }

    /// <summary>
    /// One configured capture object (registry key Objects\n).
    /// </summary>
    internal class FDObject
    {
        internal const string Root = @"Software\PrivaDor-Nsk\FDExtSrvd\Objects";
        private static readonly DateTime Start = DateTime.UtcNow;

        public string Key, Board, BoardType, Name, RegName, FriendlyName, Input;
        public CFDObjType Type;
        public int Width, Height, SampleRate, Channels;
        public double FrameRate;
        public bool Interlaced;
        public string[] Languages;
        public int BoardIndex, IndexInBoard, ObjTypeChannel;

        public static List<FDObject> Load()
        {
            var list = new List<FDObject>();
            using (RegistryKey root = Registry.LocalMachine.OpenSubKey(Root))
            {
                if (root == null)
                    return list;
                foreach (string n in root.GetSubKeyNames().OrderBy(s => s.Length).ThenBy(s => s, StringComparer.Ordinal))
                    using (RegistryKey k = root.OpenSubKey(n))
                    {
                        var o = new FDObject { Key = Root + "\\" + n };
                        o.Board = Str(k, "Board", "Board");
                        o.BoardType = Str(k, "BoardType", o.Board);
                        o.Name = Str(k, "Name", n);
                        o.RegName = Str(k, "RegName", o.Name);
                        o.FriendlyName = Str(k, "FriendlyName", o.Name);
                        o.Input = Str(k, "Input", "SDI");
                        o.Type = (CFDObjType)Int(k, "Type", (int)CFDObjType.FDObject_VIDEOCAPTURE);
                        o.Width = Int(k, "Width", 720);
                        o.Height = Int(k, "Height", 576);
                        o.FrameRate = double.Parse(Str(k, "FrameRate", "25"), CultureInfo.InvariantCulture);
                        o.Interlaced = Int(k, "Interlaced", 1) != 0;
                        o.SampleRate = Int(k, "SampleRate", 48000);
                        o.Channels = Int(k, "Channels", 2);
                        o.Languages = Str(k, "Languages", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        list.Add(o);
                    }
            }
            var boards = list.Select(o => o.Board).Distinct().ToList();
            for (int i = 0; i < list.Count; i++)
            {
                FDObject o = list[i];
                o.BoardIndex = boards.IndexOf(o.Board);
                o.IndexInBoard = list.Take(i).Count(x => x.Board == o.Board);
                o.ObjTypeChannel = list.Take(i).Count(x => x.Board == o.Board && x.Type == o.Type);
            }
            return list;
        }

        static string Str(RegistryKey k, string name, string def)
        {
            return Convert.ToString(k.GetValue(name, def), CultureInfo.InvariantCulture);
        }

        static int Int(RegistryKey k, string name, int def)
        {
            return Convert.ToInt32(k.GetValue(name, def), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Read at each call, so that the signal can be pulled while the server runs.
        /// </summary>
        public bool Signal
        {
            get
            {
                using (RegistryKey k = Registry.LocalMachine.OpenSubKey(Key))
                    return k == null || Int(k, "Signal", 1) != 0;
            }
        }

        public ulong Frame { get { return (ulong)((DateTime.UtcNow - Start).TotalSeconds * FrameRate); } }

        public ulong FrameTime(ulong frame)
        {
            return (ulong)Start.AddSeconds(frame / FrameRate).ToFileTimeUtc();
        }

        public CFDObjectInfo Info()
        {
            return new CFDObjectInfo
            {
                m_Valid = 1, m_FDObjType = Type, m_BoardType = W(BoardType), m_BoardName = W(Board),
                m_FDObjName = W(Name), m_FDObjRegName = W(RegName), m_FDObjFriendlyName = W(FriendlyName),
                m_BoardIndex = BoardIndex, m_IndexInBoard = IndexInBoard, m_ObjTypeChannel = ObjTypeChannel, m_SoundChannels = Channels
            };
        }

        static ushort[] W(string s)
        {
            var r = new ushort[64];
            for (int i = 0; i < s.Length && i < r.Length - 1; i++)
                r[i] = s[i];
            return r;
        }

        public static string S(ushort[] w)
        {
            return w == null ? "" : new string(w.TakeWhile(c => c != 0).Select(c => (char)c).ToArray());
        }
    }

    /// <summary>
    /// A board: the name and type that its objects give.
    /// </summary>
    public class FDBoard
    {
        public string Name;
        public string Type;
    }

    public class FDExtMgrClass : FDExtMgr, IFDExtMgrStatusReporting, IFDExtSecurity
    {
        internal const int E_INVALIDARG = unchecked((int)0x80070057);
        private const int E_FAIL = unchecked((int)0x80004005);
        private const int RPC_S_SERVER_UNAVAILABLE = unchecked((int)0x800706BA);

        private readonly List<FDObject> _objects = FDObject.Load();
        private string _remote;

        /// <summary>Status reports by object name: "Status", "Label" and "Alarm/&lt;sub category&gt;".</summary>
        public static readonly Dictionary<string, Dictionary<string, string>> Reports = new Dictionary<string, Dictionary<string, string>>();

        private FDObject At(int index)
        {
            if (index < 0 || index >= _objects.Count)
                throw new COMException("No object " + index, E_INVALIDARG);
            return _objects[index];
        }

        private FDObject Of(CFDObjectInfo info)
        {
            string board = FDObject.S(info.m_BoardName), reg = FDObject.S(info.m_FDObjRegName);
            FDObject o = _objects.FirstOrDefault(t => t.Board == board && t.RegName == reg);
            if (o == null)
                throw new COMException("Unknown object " + board + " " + reg, E_INVALIDARG);
            return o;
        }

        private static object Open(FDObject o, CFDObjType type)
        {
            if ((type & CFDObjType.FDObject_VIDEOPREVIEW) == 0 && (o.Type & type) == 0)
                throw new COMException(o.Name + " is not an object of type " + type, E_INVALIDARG);
            return new FDCaptureObject(o);
        }

        /// <summary>
        /// Only this machine serves objects.
        /// </summary>
        public void ConnectRemoteHost(string HostName)
        {
            string h = (HostName ?? "").ToLowerInvariant();
            if (h != "localhost" && h != "." && h != "127.0.0.1" && h != Environment.MachineName.ToLowerInvariant())
                throw new COMException("Host not reachable: " + HostName, RPC_S_SERVER_UNAVAILABLE);
            _remote = HostName;
        }

        public object get_BoardByIndex(int Index)
        {
            var boards = _objects.Select(o => o.Board).Distinct().ToList();
            if (Index < 0 || Index >= boards.Count)
                throw new COMException("No board " + Index, E_INVALIDARG);
            return new FDBoard { Name = boards[Index], Type = _objects.First(o => o.Board == boards[Index]).BoardType };
        }

        public int BoardsCount { get { return _objects.Select(o => o.Board).Distinct().Count(); } }

        public int FDObjectsCount { get { return _objects.Count; } }

        public object get_FDObjectByIndex(int Index, CFDObjType FDObjType)
        {
            return Open(At(Index), FDObjType);
        }

        public object get_FDObjectByName(string Name, CFDObjType FDObjType)
        {
            FDObject o = _objects.FirstOrDefault(t => t.RegName == Name || t.Name == Name);
            if (o == null)
                throw new COMException("No object " + Name, E_INVALIDARG);
            return Open(o, FDObjType);
        }

        public CFDObjectInfo get_FDObjectInfoByIndex(int Index)
        {
            return At(Index).Info();
        }

        public object get_FDRemoteObjectByIndex(int Index, CFDObjType FDObjType)
        {
            if (_remote == null)
                throw new COMException("No remote host connected", E_FAIL);
            return get_FDObjectByIndex(Index, FDObjType);
        }

        public object get_FDRemoteObjectByName(string Name, CFDObjType FDObjType)
        {
            if (_remote == null)
                throw new COMException("No remote host connected", E_FAIL);
            return get_FDObjectByName(Name, FDObjType);
        }

        /// <summary>
        /// The first object from pNextIndex on that has one of the requested types; pNextIndex
        /// moves past it. With none left it throws and leaves pNextIndex unchanged.
        /// </summary>
        public CFDObjectInfo get_NextValidFDObjectInfo(ref int pNextIndex, CFDObjType FDObjType)
        {
            for (int i = Math.Max(pNextIndex, 0); i < _objects.Count; i++)
                if ((_objects[i].Type & FDObjType) != 0)
                {
                    pNextIndex = i + 1;
                    return _objects[i].Info();
                }
            throw new COMException("No more objects", E_INVALIDARG);
        }

        public void GetObjectFullName(ref CFDObjectInfo pFDObjectInfo, out string pName)
        {
            FDObject o = Of(pFDObjectInfo);
            pName = o.Board + "\\" + o.RegName;
        }

        /// <summary>
        /// No title engine runs on the objects of this server.
        /// </summary>
        public void GetTitleEngineInfo(ref CFDObjectInfo pFDObjectInfo, out Guid pTitleEngineClsid, out int pTitleEngineIndex)
        {
            FDObject o = Of(pFDObjectInfo);
            throw new COMException("No title engine on " + o.Name, E_INVALIDARG);
        }

        /// <summary>
        /// The configured names are the only language, so a known object keeps its names.
        /// </summary>
        public void TranslateFDObjectInfo(uint LocaleID, ref CFDObjectInfo pFDObjectInfo)
        {
            pFDObjectInfo = Of(pFDObjectInfo).Info();
        }

        private static void Report(string obj, string name, string value)
        {
            lock (Reports)
            {
                Dictionary<string, string> r;
                if (!Reports.TryGetValue(obj ?? "", out r))
                    Reports[obj ?? ""] = r = new Dictionary<string, string>();
                if (value == null)
                    r.Remove(name);
                else
                    r[name] = value;
            }
        }

        public void ClearAlarm(string ObjectName, string SubCategory)
        {
            Report(ObjectName, "Alarm/" + SubCategory, null);
        }

        public void SetAlarm(string ObjectName, string SubCategory, string Info, int EventStartTimeInSec, int TimeDurationInSec)
        {
            Report(ObjectName, "Alarm/" + SubCategory, String.Format(CultureInfo.InvariantCulture, "{0} ({1} s, {2} s)", Info, EventStartTimeInSec, TimeDurationInSec));
        }

        public void SetLabel(string ObjectName, string Label)
        {
            Report(ObjectName, "Label", Label);
        }

        public void SetStatus(string ObjectName, string StatusID)
        {
            Report(ObjectName, "Status", StatusID);
        }

        /// <summary>
        /// No software ID is licensed here: the lock is always refused (result 0).
        /// </summary>
        public void LockSoftwareID(uint SoftwareID, object pHolder, out int pResult)
        {
            pResult = 0;
        }

        /// <summary>
        /// Nothing is ever locked, so there is nothing a holder could unlock.
        /// </summary>
        public void UnlockSoftwareID(uint SoftwareID, object pHolder)
        {
            throw new COMException("Software ID " + SoftwareID + " is not locked by this holder", E_INVALIDARG);
        }
    }

    /// <summary>
    /// A capture object (input, client or its preview) delivering the test signal of its format.
    /// </summary>
    public unsafe class FDCaptureObject : IFDCaptureVideoEx, IFDCaptureAudio, IFDCaptureState, IFDCaptureLng
    {
        private const uint FifoFrames = 8;
        private const double ToneLevel = 0.1;
        private readonly FDObject _o;

        internal FDCaptureObject(FDObject o)
        {
            _o = o;
        }

        private ulong Wss { get { return _o.Width * 9 >= _o.Height * 16 || _o.Height > 576 ? 1UL : 0UL; } }

        public void FDGetVideoParams(ref CBoardVideoParams pVideoParams)
        {
            int field = (int)(1e7 / _o.FrameRate / 2);
            pVideoParams.m_DX = _o.Width;
            pVideoParams.m_DY = _o.Height;
            pVideoParams.m_FrameRate = _o.FrameRate;
            pVideoParams.m_UpperFieldTimerShift = 0;
            pVideoParams.m_LowerFieldTimerShift = _o.Interlaced ? field : 0;
        }

        public void FDGetVideoTime(out ulong pFrameNumber, out ulong pFrameTime)
        {
            pFrameNumber = _o.Frame;
            pFrameTime = _o.FrameTime(pFrameNumber);
        }

        public void FDGetFifoStats(out uint pMaxFifoSizeInFrames, out uint pFifoSizeInFrames, out ulong pNewestFrameNumber, out ulong pFrameTime)
        {
            FDGetVideoTime(out pNewestFrameNumber, out pFrameTime);
            pMaxFifoSizeInFrames = FifoFrames;
            pFifoSizeInFrames = (uint)Math.Min(FifoFrames, pNewestFrameNumber + 1);
        }

        public void FDGetSoundParams(ref CBoardSoundParams pSoundParams)
        {
            pSoundParams.m_Valid = 1;
            pSoundParams.m_SampleRate = _o.SampleRate;
            pSoundParams.m_Channels = _o.Channels;
        }

        private int MaskChannels(uint mask)
        {
            int n = 0;
            for (int c = 0; c < _o.Channels && c < 32; c++)
                if ((mask & (1u << c)) != 0)
                    n++;
            return n;
        }

        /// <summary>
        /// One frame of sound of the newest frame, cut to cb bytes.
        /// </summary>
        public void FDReadSoundData(byte* Buffer, uint cb, out ulong pFrameNumber, out uint prtSize, CFDCaptureSoundFormat DataFormat, uint ChannelMask)
        {
            pFrameNumber = _o.Frame;
            int samples = (int)(_o.SampleRate / _o.FrameRate), chs = MaskChannels(ChannelMask);
            long first = (long)(pFrameNumber * (ulong)samples);
            var p = (short*)Buffer;
            uint n = 0;
            for (int s = 0; s < samples; s++)
            {
                short v = (short)(ToneLevel * short.MaxValue * Math.Sin(2 * Math.PI * 1000 * (first + s) / _o.SampleRate));
                for (int c = 0; c < chs && (n + 1) * 2 <= cb; c++)
                    p[n++] = v;
            }
            prtSize = n * 2;
        }

        private void Read(byte* buffer, uint cb, int stride, int x, int y, int dx, int dy, int height, out ulong frame, out ulong wss)
        {
            if (x < 0 || y < 0 || dx < 0 || dy < 0 || x + dx > _o.Width || y + dy > height || Math.Abs(stride) < dx * 4
                || (dy > 0 && (long)(dy - 1) * Math.Abs(stride) + dx * 4 > cb))
                throw new COMException("Bad area or buffer", FDExtMgrClass.E_INVALIDARG);
            frame = _o.Frame;
            wss = Wss;
            for (int r = 0; r < dy; r++)
            {
                uint* row = (uint*)(buffer + (long)r * stride);
                for (int c = 0; c < dx; c++)
                {
                    uint g = (uint)(x + c + (long)frame * 4) & 0xFF;
                    row[c] = 0xFF000000 | g << 16 | g << 8 | g;
                }
            }
        }

        public void FDReadVideoFieldData(byte* Buffer, uint cb, int stride, out ulong pFrameNumber, out ulong pWSSFlags, CFDCaptureVideoFormat DataFormat, sbyte UpperField)
        {
            Read(Buffer, cb, stride, 0, 0, _o.Width, _o.Height / 2, _o.Height / 2, out pFrameNumber, out pWSSFlags);
        }

        public void FDReadVideoFieldDataEx(byte* Buffer, uint cb, int stride, int x, int y, int dx, int dy, out ulong pFrameNumber, out ulong pWSSFlags, CFDCaptureVideoFormat DataFormat, sbyte UpperField)
        {
            Read(Buffer, cb, stride, x, y, dx, dy, _o.Height / 2, out pFrameNumber, out pWSSFlags);
        }

        public void FDReadVideoFrameData(byte* Buffer, uint cb, int stride, out ulong pFrameNumber, out ulong pWSSFlags, CFDCaptureVideoFormat DataFormat)
        {
            Read(Buffer, cb, stride, 0, 0, _o.Width, _o.Height, _o.Height, out pFrameNumber, out pWSSFlags);
        }

        public void FDReadVideoFrameDataEx(byte* Buffer, uint cb, int stride, int x, int y, int dx, int dy, out ulong pFrameNumber, out ulong pWSSFlags, CFDCaptureVideoFormat DataFormat)
        {
            Read(Buffer, cb, stride, x, y, dx, dy, _o.Height, out pFrameNumber, out pWSSFlags);
        }

        /// <summary>
        /// Bit 0 is set for a 16:9 picture.
        /// </summary>
        public void FDReadWSSData(out ulong pWSSFlags)
        {
            pWSSFlags = Wss;
        }

        /// <summary>
        /// Peak level (0..1 of full scale) of each channel, in mask order; channels beyond the
        /// object's count, or with no signal, are 0.
        /// </summary>
        public void GetSoundLevels(double* pLevels, uint LevelsNumber, out ulong pFrameNumber, uint ChannelMask)
        {
            pFrameNumber = _o.Frame;
            bool signal = _o.Signal;
            for (int i = 0; i < LevelsNumber; i++)
                pLevels[i] = signal && i < _o.Channels && i < 32 && (ChannelMask & (1u << i)) != 0 ? ToneLevel : 0;
        }

        public void GetInputState(ref int pSignalExist, ref int pDataExist, ref double pFrameRate, ref int pHasWSS)
        {
            pSignalExist = pDataExist = _o.Signal ? 1 : 0;
            pFrameRate = _o.FrameRate;
            pHasWSS = 1;
        }

        public void GetLastValidFrameInfo(ref long pSystemTime)
        {
            pSystemTime = (long)_o.FrameTime(_o.Frame);
        }

        public void GetSelectedInputName(ref string pCurrentInputName)
        {
            pCurrentInputName = _o.Input;
        }

        public void GetLngName(int Index, out string pName)
        {
            if (Index < 0 || Index >= _o.Languages.Length)
                throw new COMException("No language " + Index, FDExtMgrClass.E_INVALIDARG);
            pName = _o.Languages[Index].Trim();
        }

        public void GetLngsCount(out int pLngsCount)
        {
            pLngsCount = _o.Languages.Length;
        }

        public void GetLngSoundFormat(out CFDCaptureLngFormat pFormat)
        {
            pFormat = CFDCaptureLngFormat.cfdcLngFormat_HDSDI;
        }
    }
}
