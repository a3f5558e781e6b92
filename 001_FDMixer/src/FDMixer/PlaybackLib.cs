/*
 * Drives a playout device through COM playback and title-engine interfaces. It finds output
 * targets, initializes one, and reads its hardware regions with their video and sound inputs. It
 * then prepares either a media file or a hardware input line and switches to it with timed alpha
 * and volume animations. State is shared through CurrentVideoDevice, SwitchLines (the from and to
 * lines with their z values), PreparedVideo and LastShownVideo. The expected order is FindDevices,
 * InitDevice (which sets CurrentVideoDevice and so enumerates capture objects), FillHwVideoList,
 * then PreparePlayback or PrepareTargetLayer, and finally ShowPreparedVideo. Dispatcher timers
 * poll capture boards for preview frames and sound levels, restore a faded region's volume after a
 * switch, and auto-start the next preview item when the file on air is about to end.
 */
using FDExtSrvdLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Diagnostics;
using TitleSecurity;               //ISLTitleTargetLockSecurity
using SLTOOLKITLib;
using EvveVex;
using System.Windows.Media.Imaging;
using MivaRia;
using Pixels = SLCommonWork.Pixels;

namespace FDMixer {
    /// <summary>
    /// lv_File is a media file played by the player object, lv_Input is a hardware input line in a
    /// named region, and lv_NoVideo means nothing. PreparedVideo and LastShownVideo both use this
    /// type, and ShowPreparedVideo chooses its transition from their pair.
    /// </summary>
    public enum VideoTypes { lv_NoVideo, lv_Input, lv_File };
    public partial class clPlaybackLib {
        /// <summary>
        /// Used when ShowPreparedVideo is called with nothing prepared: its Translation is shown to
        /// the user and the value itself is stored in sLastException.
        /// </summary>
        static TransString ts_Videonotprepared = "#Video is not prepared";
        /// <summary>
        /// The same ID is passed to LockSoftwareID in CheckLocking and to UnlockSoftwareID in
        /// UnlockVideoDevice, so both calls refer to one lock.
        /// </summary>
        const uint TitleSoftwareID = 12322;
        /// <summary>
        /// Message of the last failure. InitDevice, FindDevices, PreparePlayback and
        /// PrepareTargetLayer clear it on entry. PrepareTargetLayer sets it to "SAME_INPUT" when no
        /// matching line is found, and PreparePlayback treats any non-empty value as failure.
        /// </summary>
        public String sLastException;
        /// <summary>
        /// HRESULT of the last failed PreparePlayback (E_PENDING: the file is not ready yet).
        /// </summary>
        public long LastHResult;
        /// <summary>
        /// The unchecked int cast makes the constant negative, so it equals a 32-bit HRESULT with
        /// the high bit set once that HRESULT is widened to long with its sign.
        /// </summary>
        public const long E_PENDING = unchecked((int)0x8000000A);
        /// <summary>
        /// Holds the LastStopShot for which the auto-start timer was last armed, so the output
        /// preview tick arms it at most once per transition.
        /// </summary>
        ulong? AutoStartShot = null;
        /// <summary>
        /// Set by FillFDDevices to the first capture object whose name ends the current device name
        /// and whose capture interface opened; StartOutputPreview binds the on-air preview to it.
        /// </summary>
        public stCFDObjectInfo CurFDOutDevice;
        /// <summary>
        /// Looks up FDInDevices by the region name of SwitchLines.to_vli, so to_vli must be set
        /// first (PreviewLayer checks this). The capture interface and its sound and video
        /// parameters are opened lazily on the first lookup. Returns null when no friendly name
        /// matches.
        /// </summary>
        public stCFDObjectInfo CurFDInDevice {
            get {
                foreach( stCFDObjectInfo fd in FDInDevices ) {
                    if( SwitchLines.to_vli.RegName != fd.sFDObjFriendlyName )
                        continue;
                    if( fd.ICaptureVideo == null ) {
                        try {
                            // Any failure here is swallowed, so the entry is still returned even
                            // if its capture interface or parameters could not be read;
                            // FillPreviewShot then binds whatever interface it holds.
                            fd.ICaptureVideo = FDMgr.get_FDObjectByIndex(fd.IndexInBoard, CFDObjType.FD_OBJ_ANALOGAUDIOIN_VIDEOIN | CFDObjType.FD_OBJ_ANALOGAUDIOOUT_VIDEOOUT) as IFDCaptureVideoEx;
                            fd.ICaptureVideo.FDGetSoundParams(ref fd.SoundParams);
                            fd.ICaptureVideo.FDGetVideoParams(ref fd.VideoParams);
                        } catch { };
                    }
                    return fd;
                }
                return null;
            }
        }
        /// <summary>
        /// Carries live settings for SaveLiveSet and LoadLiveSet; its vd field is pointed at the
        /// target device before each call.
        /// </summary>
        private clPropertyBag propBag = new clPropertyBag();

        MainWindow w_Main;
        /// <summary>
        /// Reassigned on every lock or unlock to the device's HardwareDevice cast to the lock
        /// interface.
        /// </summary>
        ISLTitleTargetLockSecurity LockSecurity;
        /// <summary>
        /// In seconds. When the rest of the playing file is shorter than this, ShowPreparedVideo
        /// raises NextStartShotMin and the output preview tick arms the auto-start timer.
        /// </summary>
        private double dMinDuration = 1.0;

        /// <summary>
        /// The input and output preview timers share one Tick handler, which tells them apart by
        /// sender.
        /// </summary>
        private DispatcherTimer dt_PreviewInput = new DispatcherTimer();
        public DispatcherTimer dt_PreviewOutput = new DispatcherTimer();

        public List<stVideoDevice> VideoOutDevices = new List<stVideoDevice>();
        public List<stCFDObjectInfo> FDInDevices = new List<stCFDObjectInfo>();
        /// <summary>
        /// Passed to both LockSoftwareID and UnlockSoftwareID.
        /// </summary>
        ISLResourceHolder ResHolder = new SLResourceHolderClass();

        /// <summary>
        /// Assign through CurrentVideoDevice so that setting a device also refills the capture
        /// object lists.
        /// </summary>
        private stVideoDevice _CurrentVideoDevice = null;       //не трогать напрямую!!!
        /// <summary>
        /// Transition length in frames (shots); ShowPreparedVideo sets StopShot to StartShot +
        /// TransitionShots for alpha and volume animations.
        /// </summary>
        public int TransitionShots = 20;
        IFDExtMgr FDMgr = new FDExtMgrClass();
        /// <summary>
        /// Name of the last prepared file without its directory, written by PreparePlayback and
        /// only used in trace output.
        /// </summary>
        String sCurFileName = "";
        TransString ts_Nolicense = "No license";
        /// <summary>
        /// What is on air now; ShowPreparedVideo copies PreparedVideo into it after a switch.
        /// </summary>
        public VideoTypes LastShownVideo = VideoTypes.lv_NoVideo;
        /// <summary>
        /// What the next ShowPreparedVideo will put on air; PreparePlayback sets lv_File and
        /// PrepareTargetLayer sets lv_Input.
        /// </summary>
        public VideoTypes PreparedVideo = VideoTypes.lv_NoVideo;
        public stSwitchLines SwitchLines;
        /// <summary>
        /// Lower bound for the next StartShot, set when a switch happens while the file has less
        /// than dMinDuration left; 0 means no bound.
        /// </summary>
        int NextStartShotMin = 0;
        /// <summary>
        /// Fade length used when the source and target share a z value. PreparePlayback sets it to
        /// TransitionShots, or to one less than the file's frame count when the file is not longer
        /// than that.
        /// </summary>
        private int FileTransitionShots = 20;
        /// <summary>
        /// True when the prepared file has no more frames than TransitionShots.
        /// </summary>
        public bool IsTooShortFile = false;
        DispatcherTimer dt_RestoreVolume = new DispatcherTimer();
        /// <summary>
        /// Region whose volume was faded out by the last switch, together with the volume it had
        /// before, so dt_RestoreVolume_Tick can put that volume back.
        /// </summary>
        stVideoLineInfo VLI_to_Mute = new stVideoLineInfo();
        /// <summary>
        /// StopShot of the last switch; the output preview tick uses it to arm the auto-start at
        /// most once per switch.
        /// </summary>
        ulong? LastStopShot = null;

        /// <summary>
        /// Per-pane preview state: the input pane follows SwitchLines.to_vli, and the output pane
        /// follows CurFDOutDevice.
        /// </summary>
        stPreviewRegionShot s_PreviewInShot = new stPreviewRegionShot();
        stPreviewRegionShot s_PreviewOutShot = new stPreviewRegionShot();
        /// <summary>
        /// Supplies a bitmap section for a given width, height and region name, which is then
        /// wrapped as the preview pixel buffer.
        /// </summary>
        clIBSCollection IBSCollection = new clIBSCollection();
        public DispatcherTimer dt_AutoStartPlayingPreview = new DispatcherTimer();

        /// <summary>
        /// Only wires the timer handlers; no timer starts here. Both preview timers get the same
        /// handler on purpose.
        /// </summary>
        public clPlaybackLib( MainWindow win ) {
            w_Main = win;
            SwitchLines = new stSwitchLines(this);
            dt_PreviewInput.Tick += new EventHandler( dt_PreviewInput_Tick );
            dt_PreviewOutput.Tick += new EventHandler( dt_PreviewInput_Tick );
            dt_AutoStartPlayingPreview.Tick += new EventHandler( dt_AutoStartPlayingPreview_Tick );
            dt_RestoreVolume.Tick += new EventHandler( dt_RestoreVolume_Tick );
        }
        /// <summary>
        /// Releases the software-ID lock taken by CheckLocking on vd, or on the current device when
        /// vd is null. Casting a device with no hardware object gives null and is skipped. An
        /// exception, such as the object lacking the lock interface, is only traced.
        /// </summary>
        public void UnlockVideoDevice( stVideoDevice vd = null ) {
            if( vd == null )
                vd = CurrentVideoDevice;
            if( vd == null )
                return;
            try {
                LockSecurity = (ISLTitleTargetLockSecurity)vd.HardwareDevice;
                if( LockSecurity != null )
                    LockSecurity.UnlockSoftwareID( TitleSoftwareID, ResHolder );
            } catch( Exception Ex ) {
                MainWindow.Trace( MainWindow.DbgT.Exception, Ex.Message, 2 );
            }
        }
        /// <summary>
        /// Takes the software-ID lock on the hardware device with 15 as the lock argument. It
        /// returns false only when the call reports zero unlock time left; every other path returns
        /// true.
        /// </summary>
        public bool CheckLocking( stVideoDevice vd = null ) {
            try {
                MainWindow.FuncTrace( true );
                MainWindow.Trace( MainWindow.DbgT.AppOperation, "Entering CheckLocking", 4 );
                if( vd == null )
                    vd = CurrentVideoDevice;
                //т.к. определение видеоустройства асинхронное, для малых задержек нет и вd==null 
                try {
                    LockSecurity = (ISLTitleTargetLockSecurity)vd.HardwareDevice;

                    // Out parameter; the call replaces the initial 30.
                    int UnlockTimeLeft = 30;
                    LockSecurity.LockSoftwareID( TitleSoftwareID, ResHolder, 15, out UnlockTimeLeft );
                    if( UnlockTimeLeft == 0 )
                        return false;
                } catch( Exception Ex ) {
                    MainWindow.Trace( MainWindow.DbgT.Exception, Ex.Message, 2 );
                }
                MainWindow.Trace( MainWindow.DbgT.AppOperation, "Exiting from CheckLocking", 4 );
                return true;
            } catch( Exception ex ) {
                MainWindow.Trace( MainWindow.DbgT.Exception, "NEW EXCEPTION:" + ex.Message );
            } finally {
                MainWindow.FuncTrace( false );
            }
            return true;
        }
        public stVideoDevice CurrentVideoDevice {
            get { return _CurrentVideoDevice; }
            // Setting a non-null device reruns FillFDDevices, which rebuilds FDInDevices and
            // resets CurFDOutDevice. Setting null only clears the field and leaves the capture
            // lists as they were.
            set {
                _CurrentVideoDevice = value;
                if( _CurrentVideoDevice == null )
                    return;
                FillFDDevices();
            }
        }
        /// <summary>
        /// FinalReleaseComObject drops every runtime reference to the COM objects. The fields are
        /// nulled and IsInitialized cleared so InitDevice builds the player again instead of
        /// reusing a released one.
        /// </summary>
        public void FreeDevice( stVideoDevice vd ) {
            if( vd._Device != null ) {
                Marshal.FinalReleaseComObject( vd._Device );
                vd._Device = null;
            }
            if( vd._HardwareDevice != null ) {
                Marshal.FinalReleaseComObject( vd._HardwareDevice );
                vd._HardwareDevice = null;
            }
            vd.IsInitialized = false;
        }
        /// <summary>
        /// Called by FindDevices before the list is cleared. Every entry holding a player is
        /// released and loses its target manager, and every entry is marked valid again.
        /// </summary>
        public void FreeAnyDevices() {
            foreach( stVideoDevice vd in VideoOutDevices ) {
                if( vd._Device != null ) {
                    FreeDevice( vd );
                    vd.ITargetMgr = null;
                }
                vd.IsValid = true;
            }
        }
        /// <summary>
        /// An empty DevName means the current device's name. An already initialized device returns
        /// true at once. Otherwise a new player is created, the target is looked up by name on the
        /// manager FindDevices attached, and the engine is initialized with MemorySize and its live
        /// settings reset. Any failure releases the device, stores the message in sLastException
        /// and returns false.
        /// </summary>
        public bool InitDevice( String DevName = "", int MemorySize = 60 ) {
            sLastException = "";
            if( DevName == "" ) {
                if( CurrentVideoDevice == null )
                    return false;
                DevName = CurrentVideoDevice.DeviceName;
            }
            if( VideoOutDevices.Count == 0 )
                return false;
            foreach( stVideoDevice vd in VideoOutDevices ) {
                if( vd.DeviceName == DevName ) {
                    if( !vd.IsValid )
                        return false;
                    if( vd.IsInitialized )
                        return true;
                    FreeDevice( vd );
                    String Stage = "";
                    object HardwareDevice;
                    try {
                        vd._Device = new SLTMPlaybackLib.SLTMVideoPlayer4TE_OEMClass();
                        Stage += "new SLTMVideoPlayer4TE_OEM();";
                        // Resolves the index by name on whichever manager, software or hardware,
                        // FindDevices attached to this entry.
                        vd.ITargetMgr.get_TargetIndexByName( 0, DevName, ref vd.Index );
                        Stage += "get_TargetIndexByName ";
                        vd.ITargetMgr.get_TargetByIndex( vd.Index, out HardwareDevice );
                        Stage += "get_TargetByIndex ";
                        vd.IDevice.Init4TitleEngine( HardwareDevice, MemorySize );
                        Stage += "Init4TitleEngine ";
                        // The hardware object is stored only after Init4TitleEngine has accepted
                        // it.
                        vd.HardwareDevice = HardwareDevice;
                        vd.ILive4Device.ResetAllSettings();
                        Stage += "ResetAllSettings ";
                    } catch( System.Exception Ex ) {
                        FreeDevice( vd );
                        sLastException = Ex.Message;
                        vd.IsInitialized = false;
                        return false;
                    }

                    // Making the device current runs FillFDDevices before IsInitialized is set.
                    CurrentVideoDevice = vd;
                    vd.IsInitialized = true;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the named regions of the device and, for each region kept, its sound and video
        /// inputs, then calls HwRegions_FindAdjacentAreas. Returns false when there is no usable
        /// device. The region list is cleared and rebuilt on every call.
        /// </summary>
        public bool FillHwVideoList( stVideoDevice vd = null, bool FindActiveRegion = false ) {
            try {
                MainWindow.FuncTrace( true );
                if( vd == null )
                    vd = CurrentVideoDevice;
                if( vd == null )
                    return false;
                if( !vd.IsInitialized || !vd.IsValid )
                    return false;
                int RegCount = 0;
                // The interface GUID comes from the interop type so QueryInterface can fetch the
                // raw settings pointer that Convert_COM needs to list the regions.
                Type InterfaceType = typeof( SLTitleHelperLib.ISLTitleIOSettings );
                Guid Interface_guid = InterfaceType.GUID;
                try {
                    MainWindow.Trace( MainWindow.DbgT.AppOperation, "GetIUnknownForObject: vd._HardwareDevice = ", 1, vd._HardwareDevice );
                    var pUnk = Marshal.GetIUnknownForObject( vd._HardwareDevice );
                    IntPtr pInterface;
                    MainWindow.Trace( MainWindow.DbgT.AppOperation, "QueryInterface: pUnk, ref guid", 1, pUnk, Interface_guid );
                    Marshal.QueryInterface( pUnk, ref Interface_guid, out pInterface );
                    MainWindow.Trace( MainWindow.DbgT.AppOperation, "GetNamedRegionsList: pInterface", 1, pInterface );
                    vd.Convert_COM.GetNamedRegionsList( pInterface );
                    // If the query fails, RegCount stays 0, no names are read and HwRegions ends
                    // up empty with HasRegions false.
                    RegCount = vd.Convert_COM.RegCount;
                } catch( Exception Ex ) {
                    Console.WriteLine( Ex.Message );
                }


                vd.HwRegions.Clear();
                for( int i = 0; i < RegCount; i++ ) {
                    stRegionInfo ri = new stRegionInfo();
                    // Names are pulled one per iteration from Convert_COM, RegCount times.
                    ri.RegName = vd.Convert_COM.GetNextName();
                    MainWindow.Trace( MainWindow.DbgT.AppOperation, "IsGUID(ri.RegName)", 1, ri.RegName );
                    // Regions named by a GUID are skipped; only regions with readable names are
                    // listed.
                    if( !IsGUID( ri.RegName ) ) {
                        uint RegFlags = 0, ImgFlags = 0;
                        MainWindow.Trace( MainWindow.DbgT.AppOperation, "GetRegionStatsExt(ri.RegName)", 1, ri.RegName );
                        vd.ITitleIOSettings.GetRegionStatsExt( ri.RegName, ref RegFlags, ref ImgFlags );
                        // Both bits must be set. For example, RegFlags 0x0C passes, while 0x04 or
                        // 0x08 alone does not.
                        uint mask = (0x0004 + 0x0008);
                        if( ( RegFlags & mask ) == mask ) {
                            MainWindow.Trace( MainWindow.DbgT.AppOperation, "GetRegionStats(ri.RegName)", 1, ri.RegName );
                            vd.ITitleNamedRegions.GetRegionStats( ri.RegName, ref ri.RegStats );
                            vd.HwRegions.Add( ri );
                        }
                    }
                }

                vd.HasRegions = true;
                if( vd.HwRegions.Count == 0 )
                    vd.HasRegions = false;
                foreach( stRegionInfo ri in vd.HwRegions ) {
                    int VideoCount = 0;
                    try {
                        MainWindow.Trace( MainWindow.DbgT.AppOperation, "GetRegionVideoInputsCount(ri.RegName)", 1, ri.RegName );
                        // If the video input count cannot be read it stays 0, and the region is
                        // kept with no video lines.
                        VideoCount = vd.ITitleIOSettings.GetRegionVideoInputsCount( ri.RegName );
                    } catch {
                    };
                    MainWindow.Trace( MainWindow.DbgT.AppOperation, "GetRegionSoundInputsCount(ri.RegName)", 1, ri.RegName );
                    int AudioCount = vd.ITitleIOSettings.GetRegionSoundInputsCount( ri.RegName );
                    int NofAttachedSources = 0;
                    int SoundLineID = 0;
                    for( int j = 0; j < AudioCount; j++ ) {
                        stSoundLineInfo si = new stSoundLineInfo();
                        MainWindow.Trace( MainWindow.DbgT.AppOperation, "GetRegionSoundInputInfo(ri.RegName, j)", 1, ri.RegName, j );
                        vd.ITitleIOSettings.GetRegionSoundInputInfo( ri.RegName, j,
                            ref si.SLineName, ref SoundLineID, ref NofAttachedSources );
                        // The numeric line ID from the settings interface is stored as an AudioIDs
                        // value.
                        si.ID = (AudioIDs)SoundLineID;
                        ri.SoundLines.Add( si );
                    }


                    for( int i = 0; i < VideoCount; i++ ) {
                        // Each line is created with its region name, which CurFDInDevice and
                        // PrepareTargetLayer later read from to_vli.
                        stVideoLineInfo vi = new stVideoLineInfo(ri.RegName);
                        MainWindow.Trace( MainWindow.DbgT.AppOperation, "GetRegionVideoInputInfo(ri.RegName, i)", 1, ri.RegName, i );
                        vd.ITitleIOSettings.GetRegionVideoInputInfo( ri.RegName, i, ref vi.VLineName, ref vi.ID );
                        ri.VideoLines.Add( vi );
                    }
                }
                vd.HwRegions_FindAdjacentAreas( FindActiveRegion );
                return true;
            } catch( Exception ex ) {
                MainWindow.Trace( MainWindow.DbgT.Exception, "NEW EXCEPTION:" + ex.Message );
            } finally {
                MainWindow.FuncTrace( false );
            }
            return true;
        }
        /// <summary>
        /// Accepts 8-4-4-4-12 hex groups, optionally inside braces. Each brace is optional on its
        /// own, so a string with only one brace also matches. Null returns false.
        /// </summary>
        public static Boolean IsGUID( string str ) {
            if( str == null )
                return false;
            var regexGUID = new System.Text.RegularExpressions.Regex(
                "^(\\{{0,1}([0-9a-fA-F]){8}-" +
                "([0-9a-fA-F]){4}-([0-9a-fA-F]){4}-" +
                "([0-9a-fA-F]){4}-([0-9a-fA-F]){12}\\}{0,1})$" );
            return regexGUID.IsMatch( str );
        }

        public bool SaveDeviceSettings( stVideoDevice vd = null ) {
            if( vd == null )
                vd = CurrentVideoDevice;
            if( vd == null )
                return false;
            if( !vd.IsValid )
                return false;

            // Points the bag at vd and empties CurrentVideoDevice.LiveParams, then asks vd to
            // write its live set into the bag.
            propBag.vd = vd;
            CurrentVideoDevice.LiveParams.Clear();
            vd.ILive4Device.SaveLiveSet( propBag );
            return true;
        }
        public bool LoadDeviceSettings( stVideoDevice vd = null ) {
            if( vd == null )
                vd = CurrentVideoDevice;
            if( vd == null )
                return false;
            if( !vd.IsValid )
                return false;
            // With nothing in vd.LiveParams there is nothing to load, so false is returned before
            // the device is touched.
            if( vd.LiveParams.Count == 0 )
                return false;
            propBag.vd = vd;
            vd.ILive4Device.LoadLiveSet( propBag );
            return true;
        }
        /// <summary>
        /// Enables the given video line (a zero line is rejected). When ParentWin is given, the
        /// device's configuration dialog opens owned by that window's handle. ApplyEnables is then
        /// called. An exception from these calls returns false.
        /// </summary>
        public bool ConfigureLive( SLTMPlaybackLib.SLTMVPVideoLineType VLine, Window ParentWin = null, stVideoDevice vd = null ) {
            try {
                MainWindow.FuncTrace( true );
                if( vd == null )
                    vd = CurrentVideoDevice;
                if( vd == null )
                    return false;
                if( !vd.IsValid )
                    return false;
                if( vd.ILive4Device == null || VLine == 0 )
                    return false;

                try {
                    vd.ILive4Device.set_EnableLive( VLine, 1 );

                    if( ParentWin != null ) {
                        WindowInteropHelper W2 = new WindowInteropHelper( ParentWin );
                        vd.ILive4Device.ConfigureLive( VLine, W2.Handle.ToInt32() );
                    }
                    vd.ILive4Device.ApplyEnables();
                } catch( System.Exception ex ) {
                    String s = ex.Message;
                    return false;
                }
                return true;
            } catch( Exception ex ) {
                MainWindow.Trace( MainWindow.DbgT.Exception, "NEW EXCEPTION:" + ex.Message );
            } finally {
                MainWindow.FuncTrace( false );
            }
            return true;
        }

        /// <summary>
        /// Rebuilds VideoOutDevices from two target managers without initializing any device.
        /// Entries from the first manager are marked software devices and those from the second
        /// hardware devices. Index counts from 0 within each manager, so the same index can appear
        /// twice; InitDevice finds devices by DeviceName instead.
        /// </summary>
        public void FindDevices() {
            MainWindow.FuncTrace( true );
            int Cnt = 0;
            sLastException = "";
            FreeAnyDevices();
            VideoOutDevices.Clear();
            GuidConverter guidConvert = new GuidConverter();
            // The CLSID is written in the hex-group form that Guid parsing accepts and is
            // activated by type, since this manager is created from its CLSID.
            Guid CLSID_FDExtTitleTargetMgr_ = (Guid)guidConvert.ConvertFromString( "{0x73DA552F,0x4946,0x4670,{0x84,0x84,0x95,0x8F,0x97,0xA2,0x23,0xF2}}" );
            Type pType = Type.GetTypeFromCLSID( CLSID_FDExtTitleTargetMgr_ );
            Object IDirectShowMgr = Activator.CreateInstance( pType );
            ( (SLTitleHelperLib.ISLTitleServerTargetMgrExt)IDirectShowMgr ).get_TargetsCount( ref Cnt );
            String Name = null;
            sbyte Valid = 0;
            for( int i = 0; i < Cnt; i++ ) {
                stVideoDevice vd = new stVideoDevice();
                vd.IsSoftwareDevice = true;
                vd._DirectShowMgr = IDirectShowMgr;
                vd.ITargetMgr.get_TargetInfoByIndex( i, ref Name, ref Valid );
                vd.DeviceName = Name;
                // Only a reported 1 counts as valid; Name and Valid are reused by ref across
                // entries.
                vd.IsValid = (Valid == 1);
                vd.Index = i;
                VideoOutDevices.Add( vd );
            }

            SLTitleHelperLib.FDExtTitleTargetMgr_ ITimi = new SLTitleHelperLib.FDExtTitleTargetMgr_Class();
            ( (SLTitleHelperLib.ISLTitleServerTargetMgr)ITimi ).get_TargetsCount( out Cnt );
            for( int i = 0; i < Cnt; i++ ) {
                stVideoDevice vd = new stVideoDevice();
                vd.IsSoftwareDevice = false;
                vd._FDExtMgr = ITimi;
                vd.ITargetMgr.get_TargetInfoByIndex( i, ref Name, ref Valid );
                vd.DeviceName = Name;
                vd.IsValid = (Valid == 1);
                vd.Index = i;
                VideoOutDevices.Add( vd );
            }
            MainWindow.FuncTrace( false );
        }
        /// <summary>
        /// Scans the capture objects twice with the same index variable. While CurFDOutDevice is
        /// null it asks for input-type objects, and every valid object whose board name starts the
        /// device name is added to FDInDevices. When an object's name ends the device name and its
        /// capture interface opens, that object becomes CurFDOutDevice and the scan restarts from 0
        /// with the output type, appending further matches. The loop ends once the index stops
        /// advancing and has reached ObjCount. CurrentVideoDevice must be set.
        /// </summary>
        public bool FillFDDevices( string InputRegionName = "" ) {
            MainWindow.FuncTrace( true );
            CFDObjectInfo OI;
            CFDObjType ObjType;
            int li_Copy_FDIndex = 0;
            int li_Copy_FDIndex_old = 0;
            int ObjCount = FDMgr.FDObjectsCount;

            FDInDevices.Clear();
            CurFDOutDevice = null;

            do {
                li_Copy_FDIndex_old = li_Copy_FDIndex;
                // The type mask depends on whether the output object has been found yet, so the
                // second pass after the reset walks output objects.
                ObjType = (CurFDOutDevice == null ? CFDObjType.FD_OBJ_ANALOGAUDIOIN_VIDEOIN | CFDObjType.FD_OBJ_ANALOGAUDIO_VIDEO : CFDObjType.FD_OBJ_ANALOGAUDIOOUT_VIDEOOUT);
                OI = FDMgr.get_NextValidFDObjectInfo( ref li_Copy_FDIndex, ObjType );
                if( OI.m_Valid != 1 )
                    continue;
                stCFDObjectInfo FDObjInfo = new stCFDObjectInfo( OI );
                // The board name must be a prefix of the device name. An empty board name matches
                // any device because IndexOf of an empty string is 0.
                if( CurrentVideoDevice.DeviceName.IndexOf( FDObjInfo.sBoardName ) != 0 )
                    continue;
                int Len = FDObjInfo.sFDObjName.Length;
                FDInDevices.Add( FDObjInfo );
                // Checks that the object name sits at the very end of the device name. For
                // example, device "BoardA Out1" with object "Out1" of length 4 gives IndexOf 7,
                // which equals 11 - 4.
                if( CurrentVideoDevice.DeviceName.IndexOf( FDObjInfo.sFDObjName ) == CurrentVideoDevice.DeviceName.Length - Len ) {
                    try {
                        // The lookup uses li_Copy_FDIndex - 1, because get_NextValidFDObjectInfo
                        // has already moved the index past the object it returned.
                        FDObjInfo.ICaptureVideo = FDMgr.get_FDObjectByIndex( li_Copy_FDIndex - 1, (CFDObjType.FD_OBJ_ANALOGAUDIOIN_VIDEOIN | CFDObjType.FD_OBJ_ANALOGAUDIOOUT_VIDEOOUT) ) as IFDCaptureVideoEx;
                        FDObjInfo.ICaptureVideo.FDGetSoundParams( ref FDObjInfo.SoundParams );
                        FDObjInfo.ICaptureVideo.FDGetVideoParams( ref FDObjInfo.VideoParams );
                    } catch( Exception ) {
                    }
                    if( FDObjInfo.ICaptureVideo != null && CurFDOutDevice == null ) {
                        CurFDOutDevice = FDObjInfo;
                        // Resetting the index to 0 and the old index to -1 makes the while
                        // condition true, so the scan starts over with the output type.
                        li_Copy_FDIndex = 0;
                        li_Copy_FDIndex_old = -1;
                        CurrentVideoDevice.IsLicensed = true;
                    }
                }
            }
            while( li_Copy_FDIndex_old != li_Copy_FDIndex || li_Copy_FDIndex < ObjCount );
            MainWindow.FuncTrace( false );
            return true;
        }
        /// <summary>
        /// Converts UTF-16 code units to a string and stops at the first zero, so a fixed buffer's
        /// padding is dropped. For example, {72,105,0,65} gives "Hi".
        /// </summary>
        public static string UShortArr2String( ushort[] uArr ) {
            string ret = "";
            int Count = uArr.Count();
            for( int i = 0; i < Count; i++ ) {
                char ch = (char)uArr[i];
                if( ch == 0 )
                    break;
                ret += ch;
            }
            return ret;
        }
        public bool IsPlayerInTransition {
            // True while the player's prepare state is PREPARING.
            get { return CurrentVideoDevice.Device.PrepareState == SLTMPlaybackLib.SLTMVideoPlayerPrepareState.SLTMVP_PREPARE_PREPARING; }
        }
        /// <summary>
        /// Loads sFileName between MarkIn and MarkOut into the player with auto scaling and
        /// external audio, records the current on-air source through FillSourceLine, and sets
        /// PreparedVideo to lv_File. Failure means an exception message was stored or Duration is
        /// still -1. A COM failure also keeps its HRESULT in LastHResult, so E_PENDING can be told
        /// apart.
        /// </summary>
        public bool PreparePlayback( String sFileName, double MarkIn, double MarkOut, out double Duration ) {
            Duration = -1.0f;
            try {
                MainWindow.FuncTrace( true );
                stVideoDevice vd = CurrentVideoDevice;
                sLastException = "";
                LastHResult = 0;
                if( vd == null || sFileName == "" )
                    return false;
                if( vd.Device == null )
                    return false;

                try {
                    SLTMPlaybackLib.SLTMVideoPlayerState test = vd.Device.PlaybackState;
                    SLTMPlaybackLib.SLTMVideoPlayerPrepareState prTest = vd.Device.PrepareState;
                    vd.Device.AutoScaleImage = 1;
                    vd.Device.AutoScaleMovie = 1;
                    vd.Device.PrepareVideo( sFileName, MarkIn, MarkOut, SLTMPlaybackLib.SLTMVPAudioFileType.SLTMVPAUDIO_EXTERN, out Duration );

                    sCurFileName = new System.IO.FileInfo( sFileName ).Name;
                    // Captures the current on-air region and line as SwitchLines.from_vli and
                    // from_Z, which ShowPreparedVideo compares with the target.
                    FillSourceLine( vd );
                } catch( Exception err ) {
                    string errText = err.Message;
                    if( err is System.Runtime.InteropServices.COMException ) {
                        COMException oEx = (COMException)err;
                        errText = oEx.Message;
                    }
                    MainWindow.Trace( MainWindow.DbgT.Exception, errText, 3 );
                    sLastException = errText;
                    LastHResult = MyApp.GetHResult( err );
                }
                if( sLastException != "" || Duration == -1.0f )
                    return false;
                PreparedVideo = VideoTypes.lv_File;
                ulong Shots = ConvertTime.GetShotsCount( Duration ) + 0;
                // With TransitionShots 20: a 50-frame file gets 20 and IsTooShortFile false; a
                // 20-frame file gets 19 and true, since 20 > 20 fails; a 12-frame file gets 11 and
                // true.
                FileTransitionShots = (int)Shots > TransitionShots ? TransitionShots : (int)Shots - 1;
                IsTooShortFile = (int)Shots <= TransitionShots;
                return true;
            } catch( Exception ex ) {
                MainWindow.Trace( MainWindow.DbgT.Exception, "NEW EXCEPTION:" + ex.Message );
            } finally {
                MainWindow.FuncTrace( false );
            }
            return true;
        }

        /// <summary>
        /// Records what is on air as the switch source: the active region's name, its current video
        /// input ID (-1 when there is no active region or it has no inputs), and its z value. With
        /// no active region from_Z is int.MinValue, which puts the source below every region in the
        /// z comparisons of ShowPreparedVideo.
        /// </summary>
        private void FillSourceLine( stVideoDevice vd = null ) {
            try {
                MainWindow.FuncTrace( true );
                if( vd == null )
                    vd = CurrentVideoDevice;
                if( vd == null )
                    return;
                String RegName = vd.ActiveRegion == null ? "" : vd.ActiveRegion.RegName;
                int LineID = -1;
                int VideoInputsCount = 0;
                if( RegName != "" ) {
                    try {
                        VideoInputsCount = vd.ITitleIOSettings.GetRegionVideoInputsCount( RegName );
                    } catch( Exception ) {
                    };
                }
                // GetRegionVideoInput is only called when the region reports at least one video
                // input.
                if( VideoInputsCount != 0 )
                    LineID = vd.ITitleIOSettings.GetRegionVideoInput( RegName );
                SwitchLines.from_vli = new stVideoLineInfo( RegName, "", LineID );
                SwitchLines.from_Z = RegName == "" ? int.MinValue : vd.GetRegionByName( RegName ).RegStats.z;
                MainWindow.Trace( MainWindow.DbgT.PlayRegion, "from_vli = " + RegName + "; from_Z = " + SwitchLines.from_Z, 2 );
            } catch( Exception ex ) {
                MainWindow.Trace( MainWindow.DbgT.Exception, "NEW EXCEPTION:" + ex.Message );
            } finally {
                MainWindow.FuncTrace( false );
            }
        }

        /// <summary>
        /// Chooses the line to switch to. A line with an ID is looked up in the regions that are
        /// not active, so it always comes from a region other than the one on air, and the first
        /// region holding that ID wins. An ID of -1 uses vli as given. The target region is
        /// switched to the new input here, and PrepareFinish_Shot records the frame by which that
        /// switch should be complete.
        /// </summary>
        public bool PrepareTargetLayer( stVideoLineInfo vli, stVideoDevice vd = null ) {
            try {
                MainWindow.FuncTrace( true );
                if( vd == null )
                    vd = CurrentVideoDevice;
                if( vd == null )
                    return false;
                ulong currentShot = 0, currentTime = 0;
                sLastException = "";
                // Cleared first so that a failed search leaves to_vli null, which PreviewLayer and
                // ShowPreparedVideo treat as nothing prepared.
                SwitchLines.to_vli = null;
                if( !vd.IsValid ) {
                    sLastException = ts_Nolicense;
                    return false;
                }

                try {
                    FillSourceLine( vd );

                    //ищем соотвествующий vli.ID  в другом HwRegions
                    bool Find;
                    if( vli.ID != -1 ) {
                        Find = false;
                        foreach( stRegionInfo RegInfo in vd.HwRegions ) {
                            if( RegInfo.IsActive )
                                continue;
                            foreach( stVideoLineInfo li in RegInfo.VideoLines ) {
                                if( li.ID == vli.ID ) {
                                    SwitchLines.to_vli = li;
                                    Find = true;
                                    break;
                                }
                            }
                            if( Find )
                                break;
                        }
                    } else
                        SwitchLines.to_vli = vli;

                    if( SwitchLines.to_vli == null ) {
                        sLastException = "SAME_INPUT";
                        return false;
                    }

                    SwitchLines.to_Z = vd.GetRegionByName( SwitchLines.to_vli.RegName ).RegStats.z;

                    // Same line in the same region: nothing to switch, so the method returns early
                    // without changing PreparedVideo or copying VolumeDb.
                    if( SwitchLines.to_vli.ID == SwitchLines.from_vli.ID && SwitchLines.to_vli.RegName == SwitchLines.from_vli.RegName && SwitchLines.to_vli.ID != -1 )
                        return true;

                    if( SwitchLines.to_vli.ID != -1 ) {
                        // The region's current input is used as the "from" line when querying the
                        // switch delay.
                        int LineID = vd.ITitleIOSettings.GetRegionVideoInput( SwitchLines.to_vli.RegName );
                        long Delay = vd.ITitleIOSettings.GetMaxSwitchVideoInputDelay( SwitchLines.to_vli.RegName, LineID, SwitchLines.to_vli.ID );
                        // The input switches immediately, ahead of the visual transition
                        // ShowPreparedVideo later schedules.
                        vd.ITitleIOSettings.SetRegionVideoInput( SwitchLines.to_vli.RegName, SwitchLines.to_vli.ID, 0 );
                        vd.ITargetTimes.GetTargetTimes( out currentShot, out currentTime );
                        // For example, if currentShot is 1000 and the delay converts to 5 shots,
                        // the switch is taken as finished at 1006, and ShowPreparedVideo will not
                        // start before it.
                        SwitchLines.PrepareFinish_Shot = currentShot + ConvertTime.GetShotsCount( (ulong)Delay ) + 1;
                    } else
                        SwitchLines.PrepareFinish_Shot = 0;

                    // to_vli refers to the line object stored in vd.HwRegions, so this writes the
                    // requested volume into the stored line.
                    SwitchLines.to_vli.VolumeDb = vli.VolumeDb;

                } catch( System.Exception err ) {
                    sLastException = err.Message;
                    return false;
                }
                PreparedVideo = VideoTypes.lv_Input;
                return true;
            } catch( Exception ex ) {
                MainWindow.Trace( MainWindow.DbgT.Exception, "NEW EXCEPTION:" + ex.Message );
            } finally {
                MainWindow.FuncTrace( false );
            }
            return true;
        }
        public bool ShowPreparedVideo( stVideoDevice vd = null ) {
            int v;
            return ShowPreparedVideo( out v, vd );
        }
        /// <summary>
        /// Schedules the switch from the on-air source to the prepared target in frame time.
        /// StartShot is the current frame plus 2, but no earlier than PrepareFinish_Shot for an
        /// input or than NextStartShotMin. StopShot is StartShot plus the transition length. The
        /// source fades out and the target fades in depending on which has the higher z. RestMs
        /// returns the milliseconds until StopShot, and PrepareFinish_Time gives the same moment in
        /// wall-clock time.
        /// </summary>
        public bool ShowPreparedVideo( out int RestMs, stVideoDevice vd = null ) {
            RestMs = -1;
            SLTitleHelperLib.CNamedRegionStats RegionStats = new SLTitleHelperLib.CNamedRegionStats();
            try {
                MainWindow.FuncTrace( true );
                if( vd == null )
                    vd = CurrentVideoDevice;
                // An input needs to_vli; a file only needs PreparedVideo set to lv_File.
                if( vd == null || ( SwitchLines.to_vli == null && PreparedVideo != VideoTypes.lv_File ) )
                    return false;
                ulong currentShot, currentTime;
                vd.ITargetTimes.GetTargetTimes( out currentShot, out currentTime );
                int StartShot = (int)(currentShot + 2);
                if( PreparedVideo == VideoTypes.lv_Input && StartShot < (int)SwitchLines.PrepareFinish_Shot )
                    StartShot = (int)SwitchLines.PrepareFinish_Shot;
                double RestDuration;
                // The rest duration is read before the nothing-prepared check below, so that check
                // runs only after the player has been asked.
                vd.Device.get_RestDuration( out RestDuration );
                if( StartShot < NextStartShotMin )
                    StartShot = NextStartShotMin + 1;
                // For example, if GetShotsCount(dMinDuration) returns 25 and StartShot is 1000,
                // the next switch cannot start before frame 1026 while this file is within
                // dMinDuration of its end.
                if( RestDuration < dMinDuration )
                    NextStartShotMin = StartShot + (int)ConvertTime.GetShotsCount( dMinDuration );
                else
                    NextStartShotMin = 0;
                //StartShot - стартовый кадр для анимации
                int StopShot = StartShot + TransitionShots;
                if( PreparedVideo == VideoTypes.lv_NoVideo ) {
                    w_Main.ShowMessageViaInoke( ts_Videonotprepared.Translation );
                    sLastException = ts_Videonotprepared;
                    return false;
                }
                // The first switch treats the empty screen as a file on air.
                if( LastShownVideo == VideoTypes.lv_NoVideo )
                    LastShownVideo = VideoTypes.lv_File;
                // An input on the region already on air, when no file is showing, needs no
                // animation: PrepareTargetLayer has already switched that region's input.
                if( PreparedVideo == VideoTypes.lv_Input && SwitchLines.from_vli.RegName == SwitchLines.to_vli.RegName
                    && LastShownVideo != VideoTypes.lv_File ) {
                    LastShownVideo = PreparedVideo;
                    return true;
                }

                if( PreparedVideo == VideoTypes.lv_Input && SwitchLines.to_vli.SelectedSLineID != AudioIDs.NoAudio ) {
                    try {
                        // The chosen sound line is switched at StartShot, in step with the
                        // picture.
                        vd.ITitleIOSettings.SetRegionSoundInput( SwitchLines.to_vli.RegName, (int)SwitchLines.to_vli.SelectedSLineID, StartShot );
                    } catch( Exception ex ) {
                        MainWindow.Trace( MainWindow.DbgT.Exception, PreparedVideo.ToString(), 1, ex.Message );
                    }
                }

                // When the source and target share a z value, the player's PlayVideo runs at
                // StartShot with a FileTransitionShots fade, and StopShot is moved to match that
                // shorter fade.
                if( SwitchLines.from_Z == SwitchLines.to_Z ) {
                    try {
                        MainWindow.Trace( MainWindow.DbgT.PlayFile, "Зажигаем файл" );
                        vd.Device.PlayVideo( ConvertTime.GetSeconds( StartShot ), ConvertTime.GetSeconds( FileTransitionShots ) );
                        StopShot = StartShot + FileTransitionShots;
                    } catch( System.Exception Ex ) {
                        MainWindow.Trace( MainWindow.DbgT.Exception, PreparedVideo.ToString(), 1, Ex.Message );
                        sLastException = Ex.Message;
                    }
                } else {
                    // The outgoing input region's volume is first saved into VLI_to_Mute and then
                    // faded to 0 over the transition. dt_RestoreVolume fires after the frames
                    // remaining to StopShot, converted to seconds, and mutes the region and puts
                    // the saved volume back.
                    if( LastShownVideo == VideoTypes.lv_Input && SwitchLines.from_vli.RegName != "" ) {
                        vd.ITitleNamedRegions.GetRegionStats( SwitchLines.from_vli.RegName, ref RegionStats );
                        VLI_to_Mute.VolumeFloat = RegionStats.SoundVolume;
                        VLI_to_Mute.RegName = SwitchLines.from_vli.RegName;
                        vd.ITitleNamedRegions.AnimateRegionVolume( SwitchLines.from_vli.RegName, 0, StartShot, StopShot );

                        MainWindow.Trace( MainWindow.DbgT.AppOperation, "From: " + SwitchLines.from_vli.RegName + ": Volume = " +
                            SwitchLines.from_vli.VolumeFloat + ", StartShot = " + StartShot + ", StopShot = " + StopShot +
                            ", LineID = " + SwitchLines.from_vli.ID );
                        dt_RestoreVolume.Interval = TimeSpan.FromSeconds( ConvertTime.GetSeconds( StopShot - (int)currentShot ) );
                        dt_RestoreVolume.Start();
                    }

                    if( PreparedVideo == VideoTypes.lv_Input ) {
                        // The target region starts silent but unmuted, then its volume ramps to
                        // the line's volume over the transition.
                        vd.ITitleNamedRegions.SetVolume( SwitchLines.to_vli.RegName, 0 );
                        vd.ITitleNamedRegions.SetMute( SwitchLines.to_vli.RegName, 0 );
                        vd.ITitleNamedRegions.AnimateRegionVolume( SwitchLines.to_vli.RegName, SwitchLines.to_vli.VolumeFloat, StartShot, StopShot );
                        MainWindow.Trace( MainWindow.DbgT.AppOperation, "To : " + SwitchLines.to_vli.RegName + ": Volume = " +
                            SwitchLines.to_vli.VolumeFloat + ", StartShot = " + StartShot + ", StopShot = " + StopShot +
                            ", LineID = " + SwitchLines.to_vli.ID );
                    }

                    // The source is above the target, so the source fades out over the transition
                    // to reveal the target. A file is handed back through ShowLive, and an input
                    // region's alpha animates to 0. The target, already underneath, becomes fully
                    // opaque at StartShot.
                    if( SwitchLines.from_Z > SwitchLines.to_Z ) {
                        if( LastShownVideo == VideoTypes.lv_File ) {
                            vd.Device.ShowLive( ConvertTime.GetSeconds( StartShot ), ConvertTime.GetSeconds( TransitionShots ) );
                            MainWindow.Trace( MainWindow.DbgT.PlayFile, "Гасим файл", 3, SwitchLines.from_Z );
                        } else if( SwitchLines.from_vli.RegName != "" )
                            vd.ITitleNamedRegions.AnimateRegionAlfa( SwitchLines.from_vli.RegName, 0, StartShot, StopShot );

                        if( PreparedVideo == VideoTypes.lv_Input ) {
                            vd.ITitleNamedRegions.KeepPictureAlive( SwitchLines.to_vli.RegName, 1, StartShot );
                            vd.ITitleNamedRegions.AnimateRegionAlfa( SwitchLines.to_vli.RegName, 255, StartShot, StartShot );
                        } else
                            vd.Device.PlayVideo( ConvertTime.GetSeconds( StartShot ), 0 );

                    } else {
                        // The target is above the source, so it fades in over the transition, and
                        // the source is removed at once at StopShot when it is fully covered.
                        if( LastShownVideo == VideoTypes.lv_File )
                            vd.Device.ShowLive( ConvertTime.GetSeconds( StopShot ), 0 );
                        else if( SwitchLines.from_vli.RegName != "" )
                            vd.ITitleNamedRegions.AnimateRegionAlfa( SwitchLines.from_vli.RegName, 0, StopShot, StopShot );

                        if( PreparedVideo == VideoTypes.lv_Input ) {
                            vd.ITitleNamedRegions.KeepPictureAlive( SwitchLines.to_vli.RegName, 1, StartShot );
                            vd.ITitleNamedRegions.AnimateRegionAlfa( SwitchLines.to_vli.RegName, 255, StartShot, StopShot );
                        } else
                            vd.Device.PlayVideo( ConvertTime.GetSeconds( StartShot ), ConvertTime.GetSeconds( TransitionShots ) );
                    }
                }//else
                // After an input switch the target's region becomes the active one; later calls to
                // FillSourceLine and PrepareTargetLayer read this.
                if( PreparedVideo == VideoTypes.lv_Input )
                    vd.SetActiveRegion( SwitchLines.to_vli.RegName );

                // The frames left from the current frame to StopShot are converted to
                // milliseconds.
                RestMs = (int)ConvertTime.GetMsCount( ( (ulong)StopShot - currentShot ), -1 );
                LastStopShot = (ulong)StopShot;
                MainWindow.Trace( MainWindow.DbgT.PlayFile, "RESTMS = ", 1, RestMs, sCurFileName );
                SwitchLines.PrepareFinish_Time = DateTime.Now.Add( TimeSpan.FromMilliseconds( RestMs ) );

                LastShownVideo = PreparedVideo;
                MainWindow.Trace( MainWindow.DbgT.PlayFile | MainWindow.DbgT.PlayRegion, "StartShot = " + StartShot + "; StopShot = " + StopShot + "; RenderGlobalShot = " + currentShot );
                return true;
            } catch( Exception ex ) {
                MainWindow.Trace( MainWindow.DbgT.Exception, "NEW EXCEPTION:" + ex.Message );
                sLastException = ex.Message;
                return false;
            } finally {
                MainWindow.FuncTrace( false );
            }
        }

        /// <summary>
        /// Runs once: the timer stops itself first. It mutes the region faded out by the last
        /// switch and puts back the volume it had before the fade, so the region keeps its level
        /// while silent.
        /// </summary>
        void dt_RestoreVolume_Tick( object sender, EventArgs e ) {
            try {
                MainWindow.FuncTrace( true );

                dt_RestoreVolume.Stop();
                if( VLI_to_Mute == null )
                    return;
                CurrentVideoDevice.ITitleNamedRegions.SetMute( VLI_to_Mute.RegName, 1 );
                CurrentVideoDevice.ITitleNamedRegions.SetVolume( VLI_to_Mute.RegName, VLI_to_Mute.VolumeFloat );
            } catch( Exception Ex ) {
                MainWindow.Trace( MainWindow.DbgT.Exception, "NEW EXCEPTION:" + Ex.Message );
            } finally {
                MainWindow.FuncTrace( false );
            }
        }

        /// <summary>
        /// Runs once, when the file on air is about to end. If auto-play is enabled in the
        /// settings, it signals EnterPressed and clicks the preview object, or the playing object
        /// when nothing is previewed.
        /// </summary>
        void dt_AutoStartPlayingPreview_Tick( object sender, EventArgs e ) {
            try {
                MainWindow.FuncTrace( true );
                dt_AutoStartPlayingPreview.Stop();
                if( !w_Main.w_CommonSettings.cb_AutoPlayPreview.IsChecked.Value )
                    return;
                w_Main.EnterPressed.Set();
                if( w_Main.CurPreviewObject != null )
                    w_Main.button_Click( w_Main.CurPreviewObject, null );
                else
                    w_Main.button_Click( w_Main.CurPlayingObject, null );
            } catch( Exception Ex ) {
                MainWindow.Trace( MainWindow.DbgT.Exception, "NEW EXCEPTION:" + Ex.Message );
            } finally {
                MainWindow.FuncTrace( false );
            }
        }

        /// <summary>
        /// Stops only the input preview; the output preview keeps running.
        /// </summary>
        public void StopLayerPreview() {
            dt_PreviewInput.Stop();
        }
        /// <summary>
        /// The returned time is read as a Windows file time. A null capture gives frame 0 and the
        /// file-time epoch.
        /// </summary>
        public void FDGetVideoTime( IFDCaptureVideoEx Capture, out long frame, out DateTime time ) {
            MainWindow.FuncTrace( true );
            ulong l_frame = 0, l_time = 0;
            if( Capture != null )
                Capture.FDGetVideoTime( out l_frame, out l_time );
            frame = (long)l_frame;
            time = DateTime.FromFileTime( (long)l_time );
            MainWindow.FuncTrace( false );
        }
        /// <summary>
        /// Per-pane preview state. LastFrame lets a tick skip a frame it has already drawn, and
        /// AttemptsToFail counts failures in a row. CaptureAudio casts the same COM object as
        /// CaptureVideo.
        /// </summary>
        private class stPreviewRegionShot {
            public String RegName;
            public int dx, dy;
            public SLTitleHelperLib.CTitleShotDataType DataType;
            public int BufSize;
            public DateTime dt_LastTime_ShotPreview = new DateTime( 0 );
            public DateTime dt_LastAttempt_PreviewRegionShot = new DateTime( 0 );
            public int AttemptsToFail = 0;
            public Pixels Pix;
            public stIBS ibs;
            public IFDCaptureVideoEx CaptureVideo;
            public IFDCaptureAudio CaptureAudio {
                get {
                    return (IFDCaptureAudio)CaptureVideo;
                }
            }
            public long LastFrame = 0;
            public CBoardSoundParams SoundParams;
            public double[] SoundLevels;

        }
        /// <summary>
        /// Size comes from the capture object's video parameters when NewFD is set or a dimension
        /// is 0; otherwise the size PreviewLayer set from the region is kept. The buffer takes 4
        /// bytes per pixel, so 720x576 gives 1,658,880. A zero size, or a failure to get a bitmap
        /// section, leaves the pane unchanged.
        /// </summary>
        private void FillPreviewShot( ref stPreviewRegionShot PreviewShot, stCFDObjectInfo CurFD, bool NewFD = false ) {
            if( CurFD != null ) {
                if( NewFD || PreviewShot.dx == 0 || PreviewShot.dy == 0 ) {
                    PreviewShot.dx = CurFD.VideoParams.m_DX;
                    PreviewShot.dy = CurFD.VideoParams.m_DY;
                }
            }
            PreviewShot.BufSize = PreviewShot.dx * PreviewShot.dy * 4;
            if( PreviewShot.BufSize == 0 ) {
                MainWindow.Trace( MainWindow.DbgT.Exception, "PreviewShot.BufSize == 0" );
                return;
            }

            try {
                PreviewShot.ibs = IBSCollection.GetIBS( PreviewShot.dx, PreviewShot.dy, PreviewShot.RegName );

                MainWindow.Trace( MainWindow.DbgT.AppOperation, "new InteropBitmapSection", 1, PreviewShot.RegName );
            } catch( Exception ex ) {
                w_Main.ShowMessageViaInoke( MainWindow.ts_OutOfMemory );
                MainWindow.Trace( MainWindow.DbgT.Exception, "new InteropBitmapSection: " + ex.Message, 1, PreviewShot.BufSize );
                return;
            }
            stRegionInfo ri = CurrentVideoDevice.GetRegionByName( PreviewShot.RegName );
            // The name is emptied when it is not a region of the current device, so a stale name
            // is not kept.
            PreviewShot.RegName = ri == null ? "" : ri.RegName;
            if( CurFD != null ) {
                PreviewShot.CaptureVideo = CurFD.ICaptureVideo;
                if( PreviewShot.ibs == null )
                    PreviewShot.ibs = IBSCollection.GetIBS( PreviewShot.dx, PreviewShot.dy, PreviewShot.RegName );
                // Pix wraps the section's bytes, so frames read into Pix land in the bitmap
                // section.
                PreviewShot.Pix = new Pixels( PreviewShot.ibs.ip_bArr, PreviewShot.dx, PreviewShot.dy );
                // Resetting LastFrame makes the first tick draw whatever frame is there.
                PreviewShot.LastFrame = 0;
                PreviewShot.SoundParams = CurFD.SoundParams;
            } else
                PreviewShot.CaptureVideo = null;
            PreviewShot.AttemptsToFail = 0;
        }
        /// <summary>
        /// Previews SwitchLines.to_vli, so PrepareTargetLayer must have set it. Any running input
        /// preview and the main window's video timer are stopped. The pane is sized from the
        /// region's rectangle and bound to CurFDInDevice, and the timer then polls every 10 ms with
        /// the device in Tag.
        /// </summary>
        public bool PreviewLayer( stVideoDevice vd = null ) {
            if( vd == null )
                vd = CurrentVideoDevice;
            if( vd == null || SwitchLines.to_vli == null )
                return false;
            dt_PreviewInput.Stop();
            w_Main.StopVideoTimer();
            stRegionInfo RegInfo = vd.GetRegionByName( SwitchLines.to_vli.RegName );
            if( RegInfo == null )
                return false;
            s_PreviewInShot.RegName = RegInfo.RegName;
            s_PreviewInShot.dx = RegInfo.RegStats.x1 - RegInfo.RegStats.x0;
            s_PreviewInShot.dy = RegInfo.RegStats.y1 - RegInfo.RegStats.y0;
            // CurFDInDevice searches FDInDevices, so the list is filled first when it is empty.
            if( FDInDevices.Count == 0 )
                FillFDDevices();
            FillPreviewShot( ref s_PreviewInShot, CurFDInDevice );

            dt_PreviewInput.Interval = TimeSpan.FromMilliseconds( 10 );
            dt_PreviewInput.Tag = vd;
            dt_PreviewInput.Start();
            return true;
        }
        /// <summary>
        /// Every inactive region becomes transparent and muted. The output capture is bound with
        /// NewFD set, so its size comes from the board's video parameters, and the timer then polls
        /// every 10 ms.
        /// </summary>
        public void StartOutputPreview() {
            if( CurrentVideoDevice != null )
                foreach( stRegionInfo ri in CurrentVideoDevice.HwRegions )
                    if( !ri.IsActive ) {
                        CurrentVideoDevice.ITitleNamedRegions.SetAlfa( ri.RegName, 0 );
                        CurrentVideoDevice.ITitleNamedRegions.SetMute( ri.RegName, 1 );
                    }
            FillPreviewShot( ref s_PreviewOutShot, CurFDOutDevice, true );
            dt_PreviewOutput.Interval = TimeSpan.FromMilliseconds( 10 );
            dt_PreviewOutput.Tag = CurrentVideoDevice;
            dt_PreviewOutput.Start();
        }

        /// <summary>
        /// Shared tick of dt_PreviewInput (a board input in the preview pane) and
        /// dt_PreviewOutput (the output in the on-air pane); Tag is the device. A new board frame
        /// is read into the region's buffer and drawn, the sound levels go to the pane's meter.
        /// The output tick also arms the auto-start of the preview object when the file on air
        /// is about to end. Reading gives up after 50 failures in a row.
        /// </summary>
        unsafe void dt_PreviewInput_Tick( object sender, EventArgs e ) {
            DispatcherTimer dt = sender as DispatcherTimer;
            bool output = dt == dt_PreviewOutput;
            stPreviewRegionShot shot = output ? s_PreviewOutShot : s_PreviewInShot;
            stVideoDevice vd = dt.Tag as stVideoDevice;
            try {
                MainWindow.FuncTrace( true );
                // Only the output pane does this, and only while a file is on air, a switch has
                // set LastStopShot, the timer was not already armed for that switch, and the timer
                // is not running.
                if( output && vd != null && vd.Device != null && LastShownVideo == VideoTypes.lv_File
                    && LastStopShot != null && AutoStartShot != LastStopShot && !dt_AutoStartPlayingPreview.IsEnabled ) {
                    double rest;
                    vd.Device.get_RestDuration( out rest );
                    if( rest < dMinDuration ) {
                        AutoStartShot = LastStopShot;
                        // The remaining time is clamped at 0, so a file already past its end fires
                        // the auto-start on the next dispatcher pass.
                        dt_AutoStartPlayingPreview.Interval = TimeSpan.FromSeconds( Math.Max( rest, 0 ) );
                        dt_AutoStartPlayingPreview.Start();
                    }
                }
                if( shot.CaptureVideo == null || shot.Pix == null )
                    return;
                shot.dt_LastAttempt_PreviewRegionShot = DateTime.Now;
                long frame;
                DateTime time;
                FDGetVideoTime( shot.CaptureVideo, out frame, out time );
                // An unchanged board frame counter means no new picture, so nothing is read or
                // drawn.
                if( frame == shot.LastFrame )
                    return;
                ulong readFrame, wss;
                // Reads the whole W by H frame as BGRA into the pinned Pix buffer, then the same
                // memory is turned into a bitmap for the pane.
                shot.CaptureVideo.FDReadVideoFrameDataEx( (byte*)shot.Pix.Ptr.ToPointer(), (uint)shot.Pix.BufferSize(), shot.Pix.Stride,
                    0, 0, shot.Pix.W, shot.Pix.H, out readFrame, out wss, CFDCaptureVideoFormat.FDCaptureVideoFormat_BGRA );
                shot.LastFrame = (long)readFrame;
                shot.dt_LastTime_ShotPreview = DateTime.Now;
                BitmapSource bmp = clMovieFile.CreateBmp( shot.Pix.Ptr, shot.Pix.W, shot.Pix.H, MovieFormats.MF_BGRA, false );
                w_Main.DrawPreviewFrame( output ? w_Main.img_PreviewOut : w_Main.img_PreviewFile, bmp );

                // Invalid sound parameters count as zero channels, which skips the level meter.
                int channels = shot.SoundParams.m_Valid != 0 ? shot.SoundParams.m_Channels : 0;
                if( channels > 0 ) {
                    // The level array is reused across ticks and reallocated only when the channel
                    // count changes.
                    if( shot.SoundLevels == null || shot.SoundLevels.Length != channels )
                        shot.SoundLevels = new double[channels];
                    ulong soundFrame;
                    // Pins the array so the capture object can write one level per channel into
                    // it.
                    fixed( double* levels = shot.SoundLevels )
                        shot.CaptureVideo.GetSoundLevels( levels, (uint)channels, out soundFrame, uint.MaxValue );
                    ( output ? w_Main.si_PreviewOutRegion : w_Main.si_PreviewRegion ).FillDecibels( shot.SoundLevels );
                }
                // A successful tick resets the failure count, so only 50 failures in a row stop
                // the timer.
                shot.AttemptsToFail = 0;
            } catch( Exception ex ) {
                MainWindow.Trace( MainWindow.DbgT.Exception, "NEW EXCEPTION:" + ex.Message );
                // Once stopped, the pane is restarted by PreviewLayer or StartOutputPreview, which
                // also reset the count through FillPreviewShot.
                if( ++shot.AttemptsToFail >= 50 )
                    dt.Stop();
            } finally {
                MainWindow.FuncTrace( false );
            }
        }

        /// <summary>
        /// Holds interleaved sound samples with their board parameters.
        /// </summary>
        public class stSoundFrame {
            public short[] shArr;
            public CBoardSoundParams Params;
            public int BufSize;
            private short[] _MaxLevels = null;
            /// <summary>
            /// Sample i belongs to channel i % m_Channels. The per-channel maximum is computed on
            /// first access and cached, so later changes to shArr are not reflected. Null is
            /// returned when there are no samples or the parameters are invalid or have zero
            /// channels. Maxima start at 0, so a channel with only negative samples reports 0. For
            /// example, 2 channels and {3,-1,5,7} give {5,7}.
            /// </summary>
            public short[] MaxLevels {
                get {
                    if( _MaxLevels != null )
                        return _MaxLevels;

                    if( shArr == null || Params.m_Valid == 0 || Params.m_Channels == 0 )
                        return null;

                    _MaxLevels = new short[Params.m_Channels];
                    int Count = shArr.Length;
                    for( int i = 0; i < Count; i++ ) {
                        int ch_num = i % Params.m_Channels;
                        if( _MaxLevels[ch_num] < shArr[i] )
                            _MaxLevels[ch_num] = shArr[i];
                    }

                    return _MaxLevels;
                }
            }
        }
    }
}
