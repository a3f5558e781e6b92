/*
 * Describes video devices, their hardware regions and video lines, and the decoding of movie files
 * into bitmap frames for the mixer window. stVideoDevice wraps a COM title target whose interfaces
 * are reached by casting one stored object. HwRegions_FindAdjacentAreas turns its HwRegions into
 * VLinesAndRegions: the video lines shared by exactly two regions, one blank entry, then one entry
 * per region. It also picks the active region, the fully opaque one with the highest z.
 * clMovieFile opens a movie, prepares it, copies each decoded frame into a bitmap section and
 * records per-channel audio peaks. ConvertTime uses a static frame rate that the HardwareDevice
 * setter overwrites, so every conversion follows the target connected last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace FDToolkit {
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        /// <summary>
        /// NotDefined is set to -1, so it sits outside the 0-based values of the other members.
        /// </summary>
        public enum PlayingTypes { Movie, Picture, Line, NotDefined = -1 };
        public enum PanelType { Collection, Directory };
        private enum awPanels { awButtonPanel, awDirectory, awCollection, awPreviewOut, awPreviewIn };
        /// <summary>
        /// Bundles what is needed to show one file on a device: the file name, a flag to show it
        /// regardless, the sender and preview objects involved, a retry counter and the file's
        /// in/out marks.
        /// </summary>
        private struct stShowFileOnDeviceInfo {
            public string sFileName;
            public bool AnywayShow;
            public object VideoReactionSender;
            public object LastPreviewObject;
            public int AttemptsCount;
            public clFileMarks Marks;
        }
        #region DBG
        /// <summary>
        /// Bit flags passed to MainWindow.Trace. Categories can be OR-ed together, and Any (0xFFFF)
        /// covers every defined bit from Invoke (0x1) through InnerDebug (0x100).
        /// </summary>
        [System.Flags]
        public enum DbgType { None = 0, Invoke = 0x1, Timer = 0x2, PlayFile = 0x4, PlayRegion = 0x8, Event = 0x10, Exception = 0x20, FileOperation = 0x40, AppOperation = 0x80, InnerDebug = 0x100, Any = 0xFFFF };
    }
        #endregion DBG
        #region VideoStructs
        #region stVideoDevice
    /// <summary>
    /// Wraps one output target, either a software device or a hardware device. All title interfaces
    /// are casts of the single _HardwareDevice object, and the region and line lists below are the
    /// device's view of its named regions.
    /// </summary>
    public class stVideoDevice {
        // interop incapsulate these objects so don't hold them
        // these objects (_DirectShowMgr and _FDExtMgr) are set in VideoDevice class
        internal object _DirectShowMgr = null; // IDirectShowSLTitleTargetMgr
        /// <summary>
        /// Only one of the two managers is used, chosen by IsSoftwareDevice in ITargetMgr.
        /// </summary>
        internal SLTitleHelperLib.FDExtTitleTargetMgr_ _FDExtMgr = null;
        // --------------- //
        // These are shared variables, so use functions below to get these from single target:
        public SLTitleHelperLib.CTargetParams TargetParams = null;
        /// <summary>
        /// Released through Marshal.FinalReleaseComObject in the finalizer.
        /// </summary>
        internal SLTMPlaybackLib.SLTMVideoPlayer4TE_OEM _Device = null;
        internal SLTitleHelperLib.SLTitleTarget _HardwareDevice = null; // interop incapsulate this object so don't hold it
        public bool IsInitialized = false;
        public bool HasRegions = true; // Multi-channel devices don't have regions
        public bool IsLicensed = false;
        public SubCOMClass.clConvertFromCOM Convert_COM = new SubCOMClass.clConvertFromCOM();
        public bool IsSoftwareDevice = false;
        #region Constructor
        public stVideoDevice() { } // at least for FindHardwareTargets()
        #endregion Constructor
        #region external properties
        public string DeviceName = "";
        public bool IsValid = false;
        /// <summary>
        /// -1 until an index is assigned.
        /// </summary>
        internal int Index = -1;
        public SLTMPlaybackLib.SLTMVideoPlayer4TE_OEM Device { get { return _Device; } }
        public SLTMPlaybackLib.ISLTMVideoPlayer4TE IDevice { get { return (SLTMPlaybackLib.ISLTMVideoPlayer4TE)_Device; } }
        public SLTMPlaybackLib.ISLTMLive4VideoPlayer ILive4Device { get { return (SLTMPlaybackLib.ISLTMLive4VideoPlayer)_Device; } }
        /// <summary>
        /// The getter returns the wrapper created by the setter, not the object that was assigned.
        /// </summary>
        internal object HardwareDevice {
            get { return _HardwareDevice; }
            set {
                // A new target wrapper is created on every assignment and connected to the given
                // object. Its target params then supply the frame rate written into the static
                // ConvertTime.FrameRate, which affects every time conversion in the program.
                _HardwareDevice = new SLTitleHelperLib.SLTitleTargetClass();
                ((SLTitleHelperLib.ISLTitleTarget)_HardwareDevice).ConnectPearTarget(value);
                TargetParams = this.ITitleTarget.GetTargetParams();
                ConvertTime.FrameRate = TargetParams.m_FrameRate;
            }
        }
        /// <summary>
        /// The next three lists hold data gathered from the target. VLinesAndRegions is rebuilt
        /// from HwRegions by HwRegions_FindAdjacentAreas.
        /// </summary>
        public List<stLiveParam> LiveParams = new List<stLiveParam>();
        public List<stRegionInfo> HwRegions = new List<stRegionInfo>();
        public List<stVideoLineInfo> VLinesAndRegions = new List<stVideoLineInfo>();
        // after FindAdjacentAreas()
        public SLTitleHelperLib.ISLTitleIOSettings ITitleIOSettings { get { return (SLTitleHelperLib.ISLTitleIOSettings)_HardwareDevice; } }
        /// <summary>
        /// Each of these properties casts the same COM object to a different interface. A cast to
        /// an interface the object does not support throws InvalidCastException.
        /// </summary>
        public SLTitleHelperLib.ISLTitleNamedRegions2 ITitleNamedRegions { get { return (SLTitleHelperLib.ISLTitleNamedRegions2)_HardwareDevice; } }
        public SLTitleHelperLib.ISLTitleTarget ITitleTarget { get { return _HardwareDevice; } }
        public SLTitleHelperLib.ISLTitleTargetTimesEx ITargetTimes { get { return (SLTitleHelperLib.ISLTitleTargetTimesEx)_HardwareDevice; } }
        public SLTitleHelperLib.ISLTitleSoundTargetLng ITitleLng { get { return (SLTitleHelperLib.ISLTitleSoundTargetLng)_HardwareDevice; } }
        /// <summary>
        /// Reads the DirectShow manager for software devices and the FDExt manager otherwise.
        /// </summary>
        public SLTitleHelperLib.ISLTitleServerTargetMgrExt ITargetMgr {
            get { return IsSoftwareDevice ? (SLTitleHelperLib.ISLTitleServerTargetMgrExt)_DirectShowMgr : (SLTitleHelperLib.ISLTitleServerTargetMgrExt)_FDExtMgr; }
            // Only null is acted on: the manager in use gets a final release, and both fields are
            // cleared so neither can be used again. Assigning a non-null value does nothing.
            set { // Access only for Release target when closing program:
                if(value == null) {
                    object mgr = IsSoftwareDevice ? _DirectShowMgr : _FDExtMgr;
                    if(mgr != null) System.Runtime.InteropServices.Marshal.FinalReleaseComObject(mgr);
                    _DirectShowMgr = _FDExtMgr = null;
                }
            }
        }
        #endregion
        #region duplicate video lines
        /// <summary>
        /// Counts how many regions refer to one video line ID. The count starts at 1 because an
        /// entry is created on the first sighting.
        /// </summary>
        private class stDuplicateVideoLines {
            public int ID;
            public int Count_of_LinksToRegions = 1;
            public stDuplicateVideoLines(int _ID) { ID = _ID; }
        }
        private List<stDuplicateVideoLines> DuplicateVideoLines = new List<stDuplicateVideoLines>();
        /// <summary>
        /// Linear search by ID, so the same line reached through several regions is added to
        /// VLinesAndRegions only once.
        /// </summary>
        private bool IsLineAlreadyAdded(stVideoLineInfo new_vli) {
            foreach(stVideoLineInfo vli in VLinesAndRegions)
                if(vli.ID == new_vli.ID) return true;
            return false;
        }
        /// <summary>
        /// Matches a line by its VLineName. Region entries and the blank entry have an empty
        /// VLineName, so they match by RegName instead. Searching for "" returns the first entry
        /// whose VLineName is empty.
        /// </summary>
        public stVideoLineInfo GetVLineByName(string Name) {
            foreach(var vli in VLinesAndRegions)
                if(vli.VLineName == Name || (vli.VLineName == "" && vli.RegName == Name)) { return vli; }
            return null;
        }
        public stVideoLineInfo GetVLI_by_ID_in_VLinesAndRegions(int ID) {
            foreach(var vli in VLinesAndRegions)
                if(vli.ID == ID) return vli;
            return null;
        }

        /// <summary>
        /// Either increments the count for an ID that is already known or starts a new count at 1.
        /// After a full pass, each count equals the number of regions listing that line.
        /// </summary>
        private void AddDuplicateVideoLine(stVideoLineInfo vli) {
            foreach(stDuplicateVideoLines item in DuplicateVideoLines)
                if(item.ID == vli.ID) { item.Count_of_LinksToRegions++; return; }
            DuplicateVideoLines.Add(new stDuplicateVideoLines(vli.ID));
        }

        #endregion

        internal void HwRegions_FindAdjacentAreas(bool FindActive = false) {
            int HwRegionsCount = HwRegions.Count;
            // Devices without regions, or with no regions yet, keep their current VLinesAndRegions
            // untouched.
            if(HwRegionsCount == 0 || !HasRegions) return; //--->

            // Both lists are cleared together, because the counts must describe exactly the lines
            // being collected.
            VLinesAndRegions.Clear();
            DuplicateVideoLines.Clear();
            //add into VLinesAndRegions all lines from first region
            stVideoLineInfo vli = null;
            // Lines of the first region are added without the duplicate check.
            foreach(stVideoLineInfo t in HwRegions[0].VideoLines) {
                vli = t;
                VLinesAndRegions.Add(vli);
                AddDuplicateVideoLine(vli);
            }

            for(int i = 1; i < HwRegionsCount; i++) {
                foreach(stVideoLineInfo item in HwRegions[i].VideoLines) {
                    vli = item;
                    if(!IsLineAlreadyAdded(vli)) VLinesAndRegions.Add(vli);
                    AddDuplicateVideoLine(vli);
                }
            }
            //remove from VLinesAndRegions lines that link to more than 2 regions (preserve border between "adjacent" regions)
            foreach(var v in DuplicateVideoLines) {
                // Only lines linked to exactly two regions are kept, which are the borders between
                // adjacent regions. Lines seen in one region, or in three or more, are removed.
                if(v.Count_of_LinksToRegions != 2) {
                    vli = GetVLI_by_ID_in_VLinesAndRegions(v.ID);
                    if(vli != null) VLinesAndRegions.Remove(vli);
                }
            }
            // Add regions:
            if(HwRegionsCount == 1 && FindActive) { // automatically switch to the only one region
                HwRegions[0].IsActive = true;
                return; //--->
            }

            // Add 1 clear line
            vli = new stVideoLineInfo("", -1);
            // The blank entry uses ID -1 and empty names, separating the shared lines from the
            // region entries.
            VLinesAndRegions.Add(vli);
            

            // Starts below any possible z, so the first opaque region always becomes the
            // candidate.
            long MaxZ = long.MinValue;
            int MaxZIndex = -1;
            for(int i = 0; i < HwRegionsCount; i++) {
                stRegionInfo curRegion = HwRegions[i];
                vli = new stVideoLineInfo(curRegion.RegName);
                VLinesAndRegions.Add(vli);
                if(FindActive) {
                    // Only fully opaque regions (alfa 255) take part. Among them the highest z
                    // wins, and ties keep the earlier region.
                    if(curRegion.RegStats.alfa == 255) // isn't passive
                        if(curRegion.RegStats.z > MaxZ) { MaxZ = curRegion.RegStats.z; MaxZIndex = i; }
                }
            }
            if(FindActive) {
                // If no region is opaque, the first region becomes active.
                if(MaxZIndex == -1) MaxZIndex = 0; // there is no "Alfa == 255"
                SetActiveRegion(HwRegions[MaxZIndex].RegName);
            }
        }
        /// <summary>
        /// Unlike HwRegions_FindAdjacentAreas, this refreshes each region's RegStats from the
        /// target before comparing. It returns null and leaves the IsActive flags unchanged when no
        /// region is fully opaque.
        /// </summary>
        public stRegionInfo FindActiveRegion() {
            long MaxZ = long.MinValue;
            int MaxZIndex = -1;
            int i, n = HwRegions.Count;
            for(i = 0; i < n; i++) {
                // RegStats is passed by ref, so the stored stats are replaced with the target's
                // current values.
                ITitleNamedRegions.GetRegionStats(HwRegions[i].RegName, ref HwRegions[i].RegStats);
                if(HwRegions[i].RegStats.alfa == 255) // isn't passive
                    if(HwRegions[i].RegStats.z > MaxZ) { MaxZ = HwRegions[i].RegStats.z; MaxZIndex = i; }
            }
            if(MaxZIndex < 0) return null; //--->
            SetActiveRegion(HwRegions[MaxZIndex].RegName);
            return HwRegions[MaxZIndex];
        }
        /// <summary>
        /// Returns the first region flagged active, or null when none is.
        /// </summary>
        public stRegionInfo ActiveRegion {
            get {
                foreach(stRegionInfo t in HwRegions)
                    if(t.IsActive) return t;
                return null;
            }
        }
        /// <summary>
        /// Sets IsActive on every region, so a name that matches no region leaves all regions
        /// inactive.
        /// </summary>
        public void SetActiveRegion(string RegName) {
            foreach(stRegionInfo t in HwRegions)
                t.IsActive = t.RegName == RegName;
        }
        /// <summary>
        /// Exact, case-sensitive name match. Returns null when absent.
        /// </summary>
        public stRegionInfo GetRegionByName(string RegName) {
            foreach(stRegionInfo t in HwRegions)
                if(t.RegName == RegName) return t;
            return null;
        }
        #region destructor
        /// <summary>
        /// Runs on the finalizer thread when the object is collected. It releases only the player;
        /// the managers are released through the ITargetMgr setter.
        /// </summary>
        ~stVideoDevice() {
            if(_Device != null) {
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(_Device);
                _Device = null;
            }
        }
        #endregion
    }
    #endregion
    #region stLineInfo
    /// <summary>
    /// One entry of VLinesAndRegions. It is either a real video line (VLineName and ID set), a
    /// region entry (only RegName set, ID -1) or the blank entry.
    /// </summary>
    public class stVideoLineInfo {
        public string RegName = "";
        public string VLineName = "";
        public int ID = -1;
        public AudioIDs SelectedSLineID = AudioIDs.Stereo1;
        // Properties!
        public MainWindow.clSelfCleaningBool IsPrepared = new MainWindow.clSelfCleaningBool();
        #region VolumeDb and VolumeFloat
        /// <summary>
        /// Floor shared by both volume setters. Silence is stored as this value together with a
        /// float of 0.
        /// </summary>
        public static double MinDecibel = -96;
        private double _VolumeDb = MinDecibel;
        private double _VolumeFloat = 0;
        /// <summary>
        /// The sign of the input is ignored and the level is stored as attenuation. Example: 6 or
        /// -6 both give -6 dB and a float of 10^(-6/20), about 0.501.
        /// </summary>
        public double VolumeDb {
            set {
                // Negative infinity and the floor map exactly to silence. Values below the floor,
                // such as -120, are still converted, giving 10^-6.
                if(value == double.NegativeInfinity || value == MinDecibel) {
                    _VolumeFloat = 0;
                    _VolumeDb = MinDecibel;
                } else {
                    _VolumeFloat = System.Math.Pow(10, -System.Math.Abs(value) / 20.0); // Width of Decibel = 0.5 
                    _VolumeDb = -System.Math.Abs(value);
                }
            }
            get { return _VolumeDb; }
        }
        /// <summary>
        /// 0.0 - 16.0. Values are checked by SL FDMixer
        /// </summary>
        public double VolumeFloat {
            // Zero maps to the -96 floor instead of the negative infinity Log10 would give. Other
            // values convert directly: 0.5 gives about -6.02 dB and 2.0 gives about +6.02 dB.
            // Positive dB values can therefore only be reached through this setter.
            set { _VolumeDb = (value == 0) ? MinDecibel : System.Math.Log10(value) * 20; _VolumeFloat = value; }
            get { return _VolumeFloat; }
        }
        #endregion
        #region constructors
        /// <summary>
        /// The one-argument constructor builds region entries, and the two-argument one builds line
        /// entries.
        /// </summary>
        public stVideoLineInfo() { }
        public stVideoLineInfo(string _RegName) { RegName = _RegName; }
        public stVideoLineInfo(string _VLineName, int _ID) { VLineName = _VLineName; ID = _ID; }
        public stVideoLineInfo(string _RegName, string _VLineName, int _ID) { RegName = _RegName; VLineName = _VLineName; ID = _ID; }
        #endregion
    }
    /// <summary>
    /// Describes a switch between two video lines: their Z values, and the shot and time at which
    /// preparation finished.
    /// </summary>
    public class stSwitchLines {
        private int _from_Z = int.MaxValue;
        private int _to_Z = int.MaxValue;
        /// <summary>
        /// While a file is the last shown video, the getter reports -32767 regardless of the stored
        /// value. The stored value is kept, so it returns once another video type is shown.
        /// </summary>
        public int from_Z {
            // Return minimal, to remove File from LVCollection foreach preview changes, but won't reset Z every switch change.
            get {
                return Playback.LastShownVideo == VideoTypes.lv_File ? -32767 : _from_Z;
            }
            set { _from_Z = value; }
        }
        /// <summary>
        /// Same rule as from_Z, but keyed on the video currently prepared instead of the one last
        /// shown.
        /// </summary>
        public int to_Z {
            get {
                return Playback.PreparedVideo == VideoTypes.lv_File ? -32767 : _to_Z;
            }
            set { _to_Z = value; }
        }
        public stVideoLineInfo from_vli;
        public stVideoLineInfo to_vli;
        public ulong PrepareFinish_Shot = 0; // The Shot when Preparing has been finished
        public DateTime PrepareFinish_Time = new DateTime(); // The Time when Preparing has been finished
        private clPlaybackLib Playback;
        public stSwitchLines(clPlaybackLib _Playback) { Playback = _Playback; }
    }
    #endregion
    #region stCFDObjInfo
    /// <summary>
    /// Managed copy of a device object description. The constructor turns the ushort-array name
    /// fields into strings through clPlaybackLib.UShortArr2String and copies the numeric fields as
    /// they are.
    /// </summary>
    public class stCFDObjectInfo /* FDExtSrvdLib.CFDObjectInfo */ {
        public int BoardIndex;
        public FDExtSrvdLib.CFDObjType FDObjType;
        public int IndexInBoard;
        public int ObjTypeChannel;
        public int SoundChannels;
        public int Valid;
        public string sBoardName;
        public string sBoardType;
        public string sFDObjFriendlyName;
        public string sFDObjName;
        public string sFDObjRegName;
        public FDExtSrvdLib.CBoardSoundParams SoundParams;
        public FDExtSrvdLib.CBoardVideoParams VideoParams;
        public FDExtSrvdLib.IFDCaptureVideoEx ICaptureVideo = null;
        public stCFDObjectInfo(FDExtSrvdLib.CFDObjectInfo Source) {
            this.sBoardName = clPlaybackLib.UShortArr2String(Source.m_BoardName);
            this.sBoardType = clPlaybackLib.UShortArr2String(Source.m_BoardType);
            this.sFDObjFriendlyName = clPlaybackLib.UShortArr2String(Source.m_FDObjFriendlyName);
            this.sFDObjName = clPlaybackLib.UShortArr2String(Source.m_FDObjName);
            this.sFDObjRegName = clPlaybackLib.UShortArr2String(Source.m_FDObjRegName);
            BoardIndex = Source.m_BoardIndex;
            FDObjType = Source.m_FDObjType;
            IndexInBoard = Source.m_IndexInBoard;
            ObjTypeChannel = Source.m_ObjTypeChannel;
            SoundChannels = Source.m_SoundChannels;
            Valid = Source.m_Valid;
        }
    }
    #endregion
    #region stRegionInfo
    /// <summary>
    /// One named hardware region with its statistics and the video and sound lines that belong to
    /// it. RegStats stays null until filled from the target.
    /// </summary>
    public class stRegionInfo {
        public string RegName = "";
        public bool IsActive = false;
        public SLTitleHelperLib.CNamedRegionStats RegStats = null;
        public List<stVideoLineInfo> VideoLines = new List<stVideoLineInfo>();
        public List<stSoundLineInfo> SoundLines = new List<stSoundLineInfo>();

        public stSoundLineInfo GetSoundLine(AudioIDs ID) {
            if(SoundLines == null) return null; //--->
            foreach(stSoundLineInfo si in SoundLines)
                if(si.ID == ID) return si;
            return null;
        }

        /// <summary>
        /// Compares IDName with each public field of AudioIDs through ToString. Matching is exact
        /// and case-sensitive, and NoAudio is returned when nothing matches.
        /// </summary>
        public static AudioIDs GetSoundLineID(string IDName) {
            System.Reflection.FieldInfo[] fields = typeof(AudioIDs).GetFields(); // we can use GetFieldInfo(string)
            int fields_Count = fields.Count();
            foreach(System.Reflection.FieldInfo item in fields) {
                AudioIDs id = (AudioIDs)item.GetValue(AudioIDs.NoAudio);
                if(id.ToString() == IDName) return id;
            }

            return AudioIDs.NoAudio;
        }
        public stSoundLineInfo GetSoundLine(string IDName) { return GetSoundLine(GetSoundLineID(IDName)); }

    }

    public class stSoundLineInfo {
        /// <summary>
        /// Maps each audio ID to a byte mask. Stereo1 (0x3) is Mono1|Mono2, Quadro (0xF) is
        /// Stereo1|Stereo2, and any ID not listed gives 0.
        /// </summary>
        public byte BitMask {
            get {
                switch(ID) {
                    case AudioIDs.Mono1: return 0x1;
                    case AudioIDs.Mono2: return 0x2;
                    case AudioIDs.Mono3: return 0x5;
                    case AudioIDs.Mono4: return 0xA;
                    case AudioIDs.Stereo1: return 0x3;
                    case AudioIDs.Stereo2: return 0xC;
                    case AudioIDs.Quadro: return 0xF;
                }
                return 0;
            }
        }
        public string SLineName = "";
        public AudioIDs ID = AudioIDs.Stereo1;
    }

    #endregion
        #endregion VideoStructs
        #region stMovieConvert
    /// <summary>
    /// Decodes a movie file frame by frame. Init with DoPrepare true must run before the frame
    /// methods, because it assigns movie and audio, the bitmap section and ShotSize. GetCurShot,
    /// GetNextShot and GoToShotNumber all depend on that state.
    /// </summary>
    public class clMovieFile {
        public MovieListLibraryLib.SLTMMovieInfoEx3 m_Movie_Info;
        public MovieListLibraryLib.ShotInfo m_ShotInfo;
        public InteropBitmapSection m_IBitmapSection;
        private IntPtr m_ipShot = IntPtr.Zero;
        public int ShotSize;
        public MovieListLibraryLib.PrepareInfo m_PrepareInfo;
        public MovieListLibraryLib.SLTMMovieCreator MovieCreator = new MovieListLibraryLib.SLTMMovieCreatorClass();
        public MovieListLibraryLib.ISLTMMovie7 movie;
        public MovieListLibraryLib.ISLTMMovieAudioN audio;
        public double FrameRate = 25.0;
        private string sLastExeption;
        public int HResult;
        public short[] ChannelsMaximums;

        #region Init
        /// <summary>
        /// Caches bitmap sections by size for this instance. Re-initialising with a file of the
        /// same dimensions can reuse the existing section.
        /// </summary>
        private clIBSCollection IBSCollection = new clIBSCollection();

        private MainWindow w_Main;
        public clMovieFile(MainWindow _w_Main) {
            w_Main = _w_Main;
        }
        /// <summary>
        /// Unpacks the four bytes lowest first. Example: 0x34333231 gives "1234".
        /// </summary>
        static public string FourCC_to_String(uint fourcc) {
            string s = "";
            uint c;
            int i = 0;
            do {
                c = (fourcc >> (i++ * 8)) & 0xFF;
                s += (char)c;
            } while(i < 4);
            return s;
        }
        /// <summary>
        /// Inverse of FourCC_to_String, packing the first character into the lowest byte. Example:
        /// "ABCD" gives 0x44434241. Each char is truncated to a byte, and a string shorter than 4
        /// chars throws IndexOutOfRangeException.
        /// </summary>
        static public uint String_to_FourCC(string sValue) {
            uint a, n = 0;
            int i = 0;
            do {
                a = (byte)sValue[i];
                a <<= (i++ * 8);
                n |= a;
            } while(i < 4);
            return n;
        }

        /// <summary>
        /// m_ipShot is non-zero only after a successful Init with preparation. Any exception from
        /// disposing the section is swallowed so the finalizer cannot throw.
        /// </summary>
        ~clMovieFile() {
            if(m_ipShot != IntPtr.Zero) {
                try {
                    m_IBitmapSection.Dispose();
                } catch(Exception) { }
            }
        }

        /// <summary>
        /// Opens the file and reads its info. On any exception it stores and traces the error and
        /// returns false. With DoPrepare false it returns after reading the info, leaving movie,
        /// audio and the bitmap section unassigned.
        /// </summary>
        public bool Init(string sFileName, MainWindow.clFileMarks Marks, bool DoPrepare = true) {
            MovieListLibraryLib.SLTMMovieType outputType = (MovieListLibraryLib.SLTMMovieType)(-2); //#define ALLVIDEO (-2)
            MovieListLibraryLib.ISLTMMovie7 _mov;
            string XMLTail = null;
            try {
                ((MovieListLibraryLib.ISLTMMovieCreator)MovieCreator).Init(FrameRate, Convert.ToInt32(FrameRate), 0, 0, 0);
                _mov = (MovieListLibraryLib.ISLTMMovie7)((MovieListLibraryLib.ISLTMMovieCreator)MovieCreator).CreateMovie(outputType, sFileName, Convert.ToInt32(FrameRate), 0, 0);
                // _cb must hold the struct size before GetInfoEx3 fills the struct.
                m_Movie_Info._cb = Marshal.SizeOf(m_Movie_Info);
                _mov.GetInfoEx3(ref m_Movie_Info, ref XMLTail);
            } catch(Exception e) {
                sLastExeption = e.ToString();
                MainWindow.Trace(MainWindow.DbgType.Exception, sLastExeption, 1);
                return false; //--->
            }
            MainWindow.Trace(MainWindow.DbgType.FileOperation, "CreateMovie: " + sFileName, 5);

            if(!DoPrepare) return true; //--->
            
            movie = _mov;
            audio = (MovieListLibraryLib.ISLTMMovieAudioN)_mov;
            //Create IBitmapSection
            #region IBS
            stIBS ibs = IBSCollection.GetIBS(m_Movie_Info._srcCX, m_Movie_Info._srcCY);
            // A section of matching size is reused if one exists. Otherwise a new one is
            // allocated, and failure is reported to the user as out of memory.
            if(ibs != null) m_IBitmapSection = ibs.ibs; else {
                try {
                    m_IBitmapSection = IBSCollection.AddIBS(m_Movie_Info._srcCX, m_Movie_Info._srcCY);
                    MainWindow.Trace(MainWindow.DbgType.AppOperation, "new InteropBitmapSection", 0, m_Movie_Info._srcCX, m_Movie_Info._srcCY);
                } catch(Exception e1) {
                    w_Main.ShowMessageViaInoke(MainWindow.ts_OutOfMemory);
                    MainWindow.Trace(MainWindow.DbgType.Exception, "new InteropBitmapSection: " + e1.Message, 1, m_Movie_Info._srcCX, m_Movie_Info._srcCY);
                    return false; //--->
                }
            }
            #endregion
            //Prepare
            m_ipShot = m_IBitmapSection.Section.Address;
            return PrepareMovie(Marks);
        }
        /// <summary>
        /// Can be called again to re-prepare an open movie. GoToShotNumber does this for long
        /// jumps. It sets ShotSize to -1 when preparation fails.
        /// </summary>
        public bool PrepareMovie(MainWindow.clFileMarks Marks) {
            //Prepare
            m_PrepareInfo._cb = Marshal.SizeOf(m_PrepareInfo);
            // Requested output formats in order of preference. Unused slots are filled with
            // 0xFFFFFFFF.
            m_PrepareInfo._requestedFormatsOrder = new uint[4];
            m_PrepareInfo._requestedFormatsOrder[0] = 8;
            m_PrepareInfo._requestedFormatsOrder[1] = 7;
            m_PrepareInfo._requestedFormatsOrder[2] = 0xFFFFFFFF;
            m_PrepareInfo._requestedFormatsOrder[3] = 0xFFFFFFFF;
            m_PrepareInfo._useSLIni = 1;
            // Audio is requested at the source sample rate with 2 channels. GetCurShot sizes
            // ChannelsMaximums from this channel count.
            if(m_Movie_Info._srcAudioPresent == 1) {
                m_PrepareInfo._useAudio = 1;
                m_PrepareInfo._sampleRate = (uint)m_Movie_Info._srcAudioSampleRate;
                m_PrepareInfo._sampleType = (MovieListLibraryLib.ESoundSampleType)0;
                m_PrepareInfo._channels = 2;
            } else m_PrepareInfo._useAudio = 0;
            try {
                MainWindow.Trace(MainWindow.DbgType.PlayFile, "Unprepare: " + m_Movie_Info._fullDuration.ToString(), 2);
                // Unprepare runs before the marks are set and PrepareEx is called, so a movie that
                // was prepared before starts fresh.
                movie.Unprepare();
                MainWindow.Trace(MainWindow.DbgType.PlayFile, "Prepare: " + m_Movie_Info._fullDuration.ToString(), 2);
                // Marks apply only when an out point is set. An Out of 0 plays the whole file.
                if(Marks != null && Marks.Out != 0) {
                    movie.MarkIn = Marks.In;
                    movie.MarkOut = Marks.Out;
                }
                movie.PrepareEx(ref m_PrepareInfo);
                MainWindow.Trace(MainWindow.DbgType.PlayFile, "End of Prepare: " + m_Movie_Info._fullDuration.ToString(), 2);
            } catch(Exception e) {
                sLastExeption = e.ToString();
                MainWindow.Trace(MainWindow.DbgType.Exception, sLastExeption, 1);
                ShotSize = -1;
                return false; //--->
            }
            int nPixelSize = 4;
            // Format 7 delivers 3 bytes per pixel and any other format 4. Example: 720x576 gives
            // 1,658,880 bytes at 4 bytes per pixel, or 1,244,160 at 3.
            if(m_PrepareInfo._resultFormat == 7) nPixelSize = 3;
            ShotSize = m_Movie_Info._srcCX * m_Movie_Info._srcCY * nPixelSize;
            return true;
        }
        #endregion
        #region Operations with files
        /// <summary>
        /// Copies the current frame into the bitmap section and, when the source has audio, reads
        /// the next audio shot and records the peak absolute sample per channel. It returns false
        /// if anything throws; the error text is kept in sLastExeption.
        /// </summary>
        public unsafe bool GetCurShot() {
            m_ShotInfo._cb = Marshal.SizeOf(m_ShotInfo);
            sLastExeption = "";
            int n, i;
            // Audio
            int nReadBytes = 0;
            IntPtr ipAudioFrame = IntPtr.Zero;
            short sSource;
            ChannelsMaximums = new short[m_PrepareInfo._channels];
            try {
                n = movie.GetCurrShotEx(ref m_ShotInfo);
                //GetAudioFrame
                short* pShortAddress;
                // The audio call writes a pointer into the local pShortAddress through this
                // address.
                IntPtr ipAudioFrame_ByRef = new IntPtr(&pShortAddress);
                byte* pShotSourceAddress = (byte*)m_IBitmapSection.Section.Address.ToPointer();
                byte* pAudioSource = (byte*)m_ShotInfo._pShot.ToPointer();
                int ii;
                // Format 8 is copied 4 bytes at a time with alpha forced to 255. Other formats are
                // expanded from 3 source bytes to 4 destination bytes, so the destination is
                // always 4 bytes per pixel.
                if(m_PrepareInfo._resultFormat == 8) {
                    for(i = 0; i < ShotSize; i += 4) {
                        pShotSourceAddress[i] = pAudioSource[i]; // Blue 
                        pShotSourceAddress[i + 1] = pAudioSource[i + 1]; // Greeen
                        pShotSourceAddress[i + 2] = pAudioSource[i + 2]; // Red
                        pShotSourceAddress[i + 3] = 255;
                    }
                } else {
                    ii = 0;
                    for(i = 0; i < ShotSize; i += 3, ii += 4) {
                        pShotSourceAddress[ii] = pAudioSource[i]; // Blue 
                        pShotSourceAddress[ii + 1] = pAudioSource[i + 1]; // Greeen
                        pShotSourceAddress[ii + 2] = pAudioSource[i + 2]; // Red
                        pShotSourceAddress[ii + 3] = 255; // Alpha
                    }
                }

                if(m_Movie_Info._srcAudioPresent == 1) {
                    // Get Audio Shot
                    nReadBytes = (int)audio.AudioStreamGetNextShot(0, ipAudioFrame_ByRef);
                    ipAudioFrame = new IntPtr(pShortAddress);
                    int nLen = (nReadBytes / (2 * m_PrepareInfo._channels)) - 1;
                    for(i = 0; i <= nLen; i += m_PrepareInfo._channels)
                        for(ii = 0; ii < m_PrepareInfo._channels; ii++) { // Cycle by channels
                            sSource = pShortAddress[i * m_PrepareInfo._channels + ii];
                            // Adding 1 before negating keeps -32768 from overflowing: it becomes
                            // -32767 and then 32767.
                            if(sSource < 0) { sSource++; sSource = (short)-sSource; }
                            if(ChannelsMaximums[ii] < sSource) ChannelsMaximums[ii] = sSource;
                        }
                }
            } catch(Exception e) { sLastExeption = e.ToString(); }

            if(sLastExeption != "") return false; //--->
            return true;
        }

        /// <summary>
        /// Advances one shot and keeps the returned HResult. It returns false only when the call
        /// throws, so callers must check HResult for other failures.
        /// </summary>
        public bool IncrementShot() {
            int ShotNum = 0;
            try {
                HResult = movie.IncrementShotNumberHr(1, ref ShotNum);
            } catch {
                return false; //--->
            }
            return true;
        }

        /// <summary>
        /// Returns false when the movie was never prepared, or when the shot number returned by the
        /// increment is not 0. Otherwise it decodes the new shot.
        /// </summary>
        public bool GetNextShot() {
            if(movie == null) return false; //--->
            int ShotNum = 0;
            sLastExeption = "";

            HResult = movie.IncrementShotNumberHr(1, ref ShotNum);
            if(ShotNum != 0) return false; //--->
            return GetCurShot();
        }

        /// <summary>
        /// Short forward jumps step video and audio in place, and any other jump re-prepares the
        /// movie and seeks. Example: current shot 100 and target 103 advance both by 3, while a
        /// target of 110 or 98 goes through PrepareMovie and SetPos.
        /// </summary>
        public bool GoToShotNumber(int ShotNum, MainWindow.clFileMarks Marks) {
            int ShotDiff = ShotNum - movie.CurrentShot;
            int AudioNum = audio.get_AudioCurrShot(0);
            int AudioDiff = ShotNum - AudioNum;
            // A matching video position returns at once, even if the audio position differs.
            if(ShotDiff == 0) return true; //--->
            int ShotNumber = ShotNum;
            // Stepping is used only when both the video and audio positions are 1 to 5 shots
            // behind the target.
            if(ShotDiff > 0 && ShotDiff <= 5 && AudioDiff > 0 && AudioDiff <= 5) {
                // Advance 
                int HResult = movie.IncrementShotNumberHr(ShotDiff, ref ShotNumber);
                audio.AudioSkipShots(0, AudioDiff);
            } else {
                if(!PrepareMovie(Marks)) return false; //--->
                try {
                    ShotNumber = movie.SetPos(ShotNum);
                } catch(Exception) { MainWindow.Trace(MainWindow.DbgType.Exception, "Error occured while trying to set new preview position: {0} in bounds {1}..{2}", 1, ShotNum, Marks.In, Marks.Out); return false; }
            }
            return true;
        }
        #endregion
    }
    /// <summary>
    /// Holds a bitmap section together with the width and height it was created with, plus an
    /// optional region name.
    /// </summary>
    internal class stIBS {
        public int w;
        public int h;
        public InteropBitmapSection ibs;
        public string RegName;
        public stIBS(int width, int height, string RegionName = null) {
            w = width;
            h = height;
            RegName = RegionName;
            ibs = new InteropBitmapSection(w, h);
        }
    }
        #endregion
        #region TimeConvert
    /// <summary>
    /// Converts between frame counts and time. Every method truncates toward zero.
    /// </summary>
    public class ConvertTime {
        #region static members
        /// <summary>
        /// Overwritten by stVideoDevice.HardwareDevice from the connected target, so results depend
        /// on the last target connected.
        /// </summary>
        public static double FrameRate = 25.0;
        #endregion
        #region static methods
        //--> Frame, ms converting
        public static ulong GetMsCount(ulong ShotsCount, double FrameRate = -1) {
            // -1 means the static FrameRate is used. Example: 50 shots at 25 fps give 2000 ms.
            if(FrameRate == -1) FrameRate = ConvertTime.FrameRate;
            return (ulong)(1000.0 * ShotsCount / FrameRate);
        }
        public static ulong GetShotsCount(ulong MsCount) {
            // Example: 1000 ms at 25 fps gives 25 shots, and 1030 ms gives 25 as well.
            return (ulong)(0.001 * FrameRate * MsCount);
        }
        public static ulong GetShotsCount(double InTime) {
            // The seconds are converted to whole milliseconds first. Example: 1.5 s gives 1500 ms,
            // which gives 37 shots at 25 fps (37.5 truncated).
            TimeSpan span = TimeSpan.FromSeconds(InTime);
            ulong msSpan = (ulong)span.TotalMilliseconds;
            return (ulong)(0.001 * FrameRate * msSpan);
        }
        public static double GetSeconds(int ShotsCount) {
            // Dividing by the double FrameRate keeps the fraction. Example: 50 shots at 25 fps
            // give 2.0 seconds.
            return ShotsCount / FrameRate;
        }
        #endregion
    }
    #endregion TimeConvert

}
