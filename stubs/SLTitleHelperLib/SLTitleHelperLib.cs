// Stand-in for the maker's SLTitleHelperLib COM type library (the title targets of the video boards
// and their named regions), which can't be had. The targets are the ones configured in the registry,
// HKLM\Software\PrivaDor-Nsk\SLTitleHelper\Targets\<key> (values Name, Software 0/1, Valid 0/1,
// FrameRate, SwitchDelay in ms), each with its named regions under Regions\<key> (values Name, X0,
// Y0, X1, Y1, Z, Flags, VideoInputs and SoundInputs as "name=id;name=id"); a missing Name is the key's
// name (which Mono's registry keeps in lower case), and keys are taken in the order of their names.
// A target keeps what is set on its regions (alpha, volume, mute, inputs, with animations between
// two frames of its clock) and hands it back; its frame clock runs from the first use at its frame
// rate. The lock interface grants no unlock time. Only the members that the parts call are declared.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using TitleSecurity;

namespace SLTitleHelperLib
{
    public struct CTargetParams
    {
        public double m_FrameRate;
    }

    public struct CNamedRegionStats
    {
        public int x0, y0, x1, y1;
        public int z;
        public int alfa;
        public double SoundVolume;
    }

    public enum CTitleShotDataType
    {
        TSDT_BGRA32 = 0,
    }

    [ComImport, Guid("9B1F54D0-3C3E-4C6A-8E57-2D1B7A4C6E01"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLTitleTarget
    {
        void ConnectPearTarget([MarshalAs(UnmanagedType.IUnknown)] object pPearTarget);
        CTargetParams GetTargetParams();
    }

    [ComImport, Guid("9B1F54D0-3C3E-4C6A-8E57-2D1B7A4C6E02"), CoClass(typeof(SLTitleTargetClass))]
    public interface SLTitleTarget : ISLTitleTarget
    {
    }

    [ComImport, Guid("9B1F54D0-3C3E-4C6A-8E57-2D1B7A4C6E03"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLTitleIOSettings
    {
        void GetRegionStatsExt(string RegName, ref uint pRegFlags, ref uint pImgFlags);
        int GetRegionVideoInputsCount(string RegName);
        void GetRegionVideoInputInfo(string RegName, int Index, ref string pName, ref int pID);
        int GetRegionVideoInput(string RegName);
        void SetRegionVideoInput(string RegName, int ID, int Shot);
        /// <summary>Milliseconds a switch from one input to another takes.</summary>
        long GetMaxSwitchVideoInputDelay(string RegName, int FromID, int ToID);
        int GetRegionSoundInputsCount(string RegName);
        void GetRegionSoundInputInfo(string RegName, int Index, ref string pName, ref int pID, ref int pNofAttachedSources);
        void SetRegionSoundInput(string RegName, int ID, int Shot);
        /// <summary>
        /// The names of the named regions as one CoTaskMem block: Count pointers to zero-terminated
        /// UTF-16 strings that lie in the same block, so freeing the block frees them all.
        /// </summary>
        void GetNamedRegionsList(out IntPtr ppNames, out int pCount);
    }

    [ComImport, Guid("9B1F54D0-3C3E-4C6A-8E57-2D1B7A4C6E04"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLTitleNamedRegions2
    {
        void GetRegionStats(string RegName, ref CNamedRegionStats pStats);
        void SetAlfa(string RegName, int Alfa);
        void AnimateRegionAlfa(string RegName, int Alfa, int StartShot, int StopShot);
        void SetVolume(string RegName, double Volume);
        void SetMute(string RegName, int Mute);
        void AnimateRegionVolume(string RegName, double Volume, int StartShot, int StopShot);
        void KeepPictureAlive(string RegName, int Keep, int Shot);
    }

    [ComImport, Guid("9B1F54D0-3C3E-4C6A-8E57-2D1B7A4C6E05"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLTitleTargetTimesEx
    {
        /// <summary>The frame being rendered and the time (FILETIME, UTC).</summary>
        void GetTargetTimes(out ulong pShot, out ulong pTime);
    }

    [ComImport, Guid("9B1F54D0-3C3E-4C6A-8E57-2D1B7A4C6E06"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLTitleSoundTargetLng
    {
    }

    [ComImport, Guid("9B1F54D0-3C3E-4C6A-8E57-2D1B7A4C6E07"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLTitleServerTargetMgr
    {
        void get_TargetsCount(out int pCount);
    }

    [ComImport, Guid("9B1F54D0-3C3E-4C6A-8E57-2D1B7A4C6E08"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLTitleServerTargetMgrExt
    {
        void get_TargetsCount(ref int pCount);
        /// <summary>pValid is 1 for a target that can be used.</summary>
        void get_TargetInfoByIndex(int Index, ref string pName, ref sbyte pValid);
        void get_TargetIndexByName(int Flags, string Name, ref int pIndex);
        void get_TargetByIndex(int Index, [MarshalAs(UnmanagedType.IUnknown)] out object ppTarget);
    }

    /// <summary>
    /// Co-class interface of the board (hardware) target manager, so that it can be created with new.
    /// </summary>
    [ComImport, Guid("9B1F54D0-3C3E-4C6A-8E57-2D1B7A4C6E09"), CoClass(typeof(FDExtTitleTargetMgr_Class))]
    public interface FDExtTitleTargetMgr_ : ISLTitleServerTargetMgr
    {
    }

    /// <summary>One configured region and what has been set on it.</summary>
    internal class Region
    {
        public string Name;
        public int X0, Y0, X1, Y1, Z;
        public uint Flags;
        public List<KeyValuePair<string, int>> VideoInputs, SoundInputs;
        public int VideoInput = -1, SoundInput = -1, Mute, KeepAlive;
        public Ramp Alfa = new Ramp(255), Volume = new Ramp(1);

        public int InputIndex(List<KeyValuePair<string, int>> inputs, int id)
        {
            int i = inputs.FindIndex(p => p.Value == id);
            if (i < 0)
                throw new COMException("No input " + id + " in region " + Name, Target.E_INVALIDARG);
            return i;
        }
    }

    /// <summary>A value that goes linearly from one level to another between two frames.</summary>
    internal class Ramp
    {
        double _from, _to;
        long _start, _stop;
        public Ramp(double v) { _from = _to = v; }
        public void Set(double v) { _from = _to = v; _start = _stop = 0; }
        public void Animate(double now, double to, long start, long stop)
        {
            _from = now; _to = to; _start = start; _stop = Math.Max(start, stop);
        }
        public double At(long shot)
        {
            if (shot >= _stop) return _to;
            if (shot <= _start) return _from;
            return _from + (_to - _from) * (shot - _start) / (_stop - _start);
        }
    }

    /// <summary>One configured target (registry key Targets\name) with its regions and clock.</summary>
    internal class Target
    {
        internal const string Root = @"Software\PrivaDor-Nsk\SLTitleHelper\Targets";
        internal const int E_INVALIDARG = unchecked((int)0x80070057);
        static readonly Dictionary<string, Target> All = new Dictionary<string, Target>();

        public string Name;
        public bool Software, Valid;
        public double FrameRate;
        public long SwitchDelay;
        public DateTime Start = DateTime.UtcNow;
        public List<Region> Regions = new List<Region>();

        /// <summary>
        /// The configured targets of one kind; a target read once keeps its state for the process.
        /// </summary>
        public static List<Target> Load(bool software)
        {
            var list = new List<Target>();
            using (RegistryKey root = Registry.LocalMachine.OpenSubKey(Root))
            {
                if (root == null)
                    return list;
                foreach (string n in root.GetSubKeyNames().OrderBy(s => s, StringComparer.Ordinal))
                    using (RegistryKey k = root.OpenSubKey(n))
                    {
                        if ((Int(k, "Software", 0) != 0) != software)
                            continue;
                        lock (All)
                        {
                            Target t;
                            if (!All.TryGetValue(n, out t))
                                All[n] = t = Read(n, k);
                            list.Add(t);
                        }
                    }
            }
            return list;
        }

        static Target Read(string name, RegistryKey k)
        {
            var t = new Target
            {
                Name = Str(k, "Name", name), Software = Int(k, "Software", 0) != 0, Valid = Int(k, "Valid", 1) != 0,
                FrameRate = double.Parse(Str(k, "FrameRate", "25"), CultureInfo.InvariantCulture),
                SwitchDelay = Int(k, "SwitchDelay", 0)
            };
            using (RegistryKey regs = k.OpenSubKey("Regions"))
                if (regs != null)
                    foreach (string rn in regs.GetSubKeyNames().OrderBy(s => s, StringComparer.Ordinal))
                        using (RegistryKey r = regs.OpenSubKey(rn))
                        {
                            var reg = new Region
                            {
                                Name = Str(r, "Name", rn), X0 = Int(r, "X0", 0), Y0 = Int(r, "Y0", 0), X1 = Int(r, "X1", 720),
                                Y1 = Int(r, "Y1", 576), Z = Int(r, "Z", t.Regions.Count), Flags = (uint)Int(r, "Flags", 0x0C),
                                VideoInputs = Inputs(Str(r, "VideoInputs", "")), SoundInputs = Inputs(Str(r, "SoundInputs", ""))
                            };
                            if (reg.VideoInputs.Count > 0) reg.VideoInput = reg.VideoInputs[0].Value;
                            if (reg.SoundInputs.Count > 0) reg.SoundInput = reg.SoundInputs[0].Value;
                            t.Regions.Add(reg);
                        }
            return t;
        }

        static List<KeyValuePair<string, int>> Inputs(string s)
        {
            return s.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('='))
                .Select(p => new KeyValuePair<string, int>(p[0].Trim(), int.Parse(p[1], CultureInfo.InvariantCulture))).ToList();
        }

        static string Str(RegistryKey k, string name, string def)
        {
            return Convert.ToString(k.GetValue(name, def), CultureInfo.InvariantCulture);
        }

        static int Int(RegistryKey k, string name, int def)
        {
            return Convert.ToInt32(k.GetValue(name, def), CultureInfo.InvariantCulture);
        }

        public long Shot { get { return (long)((DateTime.UtcNow - Start).TotalSeconds * FrameRate); } }

        public Region this[string name]
        {
            get
            {
                Region r = Regions.FirstOrDefault(x => x.Name == name);
                if (r == null)
                    throw new COMException("No region " + name, E_INVALIDARG);
                return r;
            }
        }
    }

    /// <summary>
    /// A title target. One from a manager is bound to its board target; a new one is bound by
    /// ConnectPearTarget to the target it is given.
    /// </summary>
    public class SLTitleTargetClass : SLTitleTarget, ISLTitleIOSettings, ISLTitleNamedRegions2, ISLTitleTargetTimesEx,
        ISLTitleSoundTargetLng, ISLTitleTargetLockSecurity
    {
        private Target _t;

        public SLTitleTargetClass() { }

        internal SLTitleTargetClass(Target t) { _t = t; }

        private Target T
        {
            get
            {
                if (_t == null)
                    throw new COMException("The target is not connected", unchecked((int)0x8000FFFF));
                return _t;
            }
        }

        public void ConnectPearTarget(object pPearTarget)
        {
            SLTitleTargetClass peer = pPearTarget as SLTitleTargetClass;
            if (peer == null || peer._t == null)
                throw new COMException("Not a title target", Target.E_INVALIDARG);
            _t = peer._t;
        }

        public CTargetParams GetTargetParams()
        {
            return new CTargetParams { m_FrameRate = T.FrameRate };
        }

        public void GetTargetTimes(out ulong pShot, out ulong pTime)
        {
            pShot = (ulong)T.Shot;
            pTime = (ulong)DateTime.UtcNow.ToFileTimeUtc();
        }

        public void GetRegionStatsExt(string RegName, ref uint pRegFlags, ref uint pImgFlags)
        {
            pRegFlags = T[RegName].Flags;
            pImgFlags = 0;
        }

        public int GetRegionVideoInputsCount(string RegName)
        {
            return T[RegName].VideoInputs.Count;
        }

        public void GetRegionVideoInputInfo(string RegName, int Index, ref string pName, ref int pID)
        {
            var p = T[RegName].VideoInputs.ElementAtOrDefault(Index);
            if (p.Key == null)
                throw new COMException("No video input " + Index, Target.E_INVALIDARG);
            pName = p.Key;
            pID = p.Value;
        }

        public int GetRegionVideoInput(string RegName)
        {
            return T[RegName].VideoInput;
        }

        public void SetRegionVideoInput(string RegName, int ID, int Shot)
        {
            Region r = T[RegName];
            r.InputIndex(r.VideoInputs, ID);
            r.VideoInput = ID;
        }

        public long GetMaxSwitchVideoInputDelay(string RegName, int FromID, int ToID)
        {
            Region r = T[RegName];
            r.InputIndex(r.VideoInputs, ToID);
            return FromID == ToID ? 0 : T.SwitchDelay;
        }

        public int GetRegionSoundInputsCount(string RegName)
        {
            return T[RegName].SoundInputs.Count;
        }

        /// <summary>A sound input is attached to the regions that list it.</summary>
        public void GetRegionSoundInputInfo(string RegName, int Index, ref string pName, ref int pID, ref int pNofAttachedSources)
        {
            var p = T[RegName].SoundInputs.ElementAtOrDefault(Index);
            if (p.Key == null)
                throw new COMException("No sound input " + Index, Target.E_INVALIDARG);
            pName = p.Key;
            pID = p.Value;
            pNofAttachedSources = T.Regions.Count(r => r.SoundInputs.Any(s => s.Value == p.Value));
        }

        public void SetRegionSoundInput(string RegName, int ID, int Shot)
        {
            Region r = T[RegName];
            r.InputIndex(r.SoundInputs, ID);
            r.SoundInput = ID;
        }

        public void GetNamedRegionsList(out IntPtr ppNames, out int pCount)
        {
            List<Region> regs = T.Regions;
            int head = regs.Count * IntPtr.Size;
            int size = head + regs.Sum(r => (r.Name.Length + 1) * 2);
            IntPtr block = Marshal.AllocCoTaskMem(Math.Max(size, 1));
            int off = head;
            for (int i = 0; i < regs.Count; i++)
            {
                IntPtr s = new IntPtr(block.ToInt64() + off);
                byte[] b = Encoding.Unicode.GetBytes(regs[i].Name + "\0");
                Marshal.Copy(b, 0, s, b.Length);
                Marshal.WriteIntPtr(block, i * IntPtr.Size, s);
                off += b.Length;
            }
            ppNames = block;
            pCount = regs.Count;
        }

        public void GetRegionStats(string RegName, ref CNamedRegionStats pStats)
        {
            Region r = T[RegName];
            long now = T.Shot;
            pStats.x0 = r.X0; pStats.y0 = r.Y0; pStats.x1 = r.X1; pStats.y1 = r.Y1; pStats.z = r.Z;
            pStats.alfa = (int)Math.Round(r.Alfa.At(now));
            pStats.SoundVolume = r.Volume.At(now);
        }

        public void SetAlfa(string RegName, int Alfa)
        {
            T[RegName].Alfa.Set(Alfa);
        }

        public void AnimateRegionAlfa(string RegName, int Alfa, int StartShot, int StopShot)
        {
            Region r = T[RegName];
            r.Alfa.Animate(r.Alfa.At(StartShot), Alfa, StartShot, StopShot);
        }

        public void SetVolume(string RegName, double Volume)
        {
            T[RegName].Volume.Set(Volume);
        }

        public void SetMute(string RegName, int Mute)
        {
            T[RegName].Mute = Mute;
        }

        public void AnimateRegionVolume(string RegName, double Volume, int StartShot, int StopShot)
        {
            Region r = T[RegName];
            r.Volume.Animate(r.Volume.At(StartShot), Volume, StartShot, StopShot);
        }

        public void KeepPictureAlive(string RegName, int Keep, int Shot)
        {
            T[RegName].KeepAlive = Keep;
        }

        /// <summary>
        /// No software is licensed on this target: the lock grants no unlock time (0).
        /// </summary>
        public void LockSoftwareID(uint softwareID, object pUnkResourceHolder, int bExclusive, out int pLocked)
        {
            pLocked = 0;
        }

        /// <summary>Nothing is ever locked, so there is nothing to unlock.</summary>
        public void UnlockSoftwareID(uint softwareID, object pUnkResourceHolder)
        {
        }
    }

    /// <summary>
    /// Lists the configured targets of one kind: board targets (Software 0) or software ones.
    /// </summary>
    public abstract class TitleTargetMgrBase : ISLTitleServerTargetMgr, ISLTitleServerTargetMgrExt
    {
        private readonly List<Target> _targets;

        protected TitleTargetMgrBase(bool software)
        {
            _targets = Target.Load(software);
        }

        private Target At(int Index)
        {
            if (Index < 0 || Index >= _targets.Count)
                throw new COMException("No target " + Index, Target.E_INVALIDARG);
            return _targets[Index];
        }

        public void get_TargetsCount(out int pCount)
        {
            pCount = _targets.Count;
        }

        void ISLTitleServerTargetMgrExt.get_TargetsCount(ref int pCount)
        {
            pCount = _targets.Count;
        }

        public void get_TargetInfoByIndex(int Index, ref string pName, ref sbyte pValid)
        {
            Target t = At(Index);
            pName = t.Name;
            pValid = (sbyte)(t.Valid ? 1 : 0);
        }

        public void get_TargetIndexByName(int Flags, string Name, ref int pIndex)
        {
            int i = _targets.FindIndex(t => t.Name == Name);
            if (i < 0)
                throw new COMException("No target " + Name, Target.E_INVALIDARG);
            pIndex = i;
        }

        public void get_TargetByIndex(int Index, out object ppTarget)
        {
            ppTarget = new SLTitleTargetClass(At(Index));
        }
    }

    /// <summary>The board targets (Software 0).</summary>
    public class FDExtTitleTargetMgr_Class : TitleTargetMgrBase, FDExtTitleTargetMgr_
    {
        public FDExtTitleTargetMgr_Class() : base(false) { }
    }

    /// <summary>
    /// The software targets (Software 1): the manager that is created by CLSID
    /// 73DA552F-4946-4670-8484-958F97A223F2.
    /// </summary>
    [Guid("73DA552F-4946-4670-8484-958F97A223F2")]
    public class SLTitleSoftwareTargetMgrClass : TitleTargetMgrBase
    {
        public SLTitleSoftwareTargetMgrClass() : base(true) { }
    }
}
