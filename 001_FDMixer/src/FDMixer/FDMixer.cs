/*
 * Wraps one video output device: COM objects for a player, a hardware title target and a target
 * manager, exposed through interface casts. Region data lives in HwRegions.
 * HwRegions_FindAdjacentAreas rebuilds VLinesAndRegions from the regions' video lines, keeps only
 * lines shared by exactly two regions, then appends a blank entry and one entry per region name,
 * optionally choosing an active region. FindActiveRegion reads fresh stats from the hardware and
 * marks the fully opaque region with the highest z as active. stIBS holds an unmanaged pixel
 * buffer, and clIBSCollection reuses buffers by region name or by size.
 */
using System;
using System.IO.Packaging;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using System.Windows.Threading;

using SLRegServiceLib;
using MovieListLibraryLib;

using SLTitleHelperLib;
using FDExtSrvdLib;
using SLTMPlaybackLib;
using SubCOMClass;
using SLTOOLKITLib;
using System.Windows;
using SLGPISERVERDLib;
using SLTrimEditorLib;

using System.Xml.Linq;
using System.Windows.Controls;

using System.Drawing;
using System.Windows.Forms;

namespace FDMixer
{
    public class stVideoDevice
    {
        internal SLTMVideoPlayer4TE_OEM _Device = null;
        internal object _DirectShowMgr = null;
        internal FDExtTitleTargetMgr_ _FDExtMgr = null;
        internal SLTitleTarget _HardwareDevice = null;
        public CTargetParams TargetParams;
        public bool HasRegions = true;
        public bool IsInitialized = false;
        public bool IsLicensed = false;
        public bool IsSoftwareDevice = false;
        public bool IsValid = false;
        public clConvertFromCOM Convert_COM = new clConvertFromCOM();

        public string DeviceName = "";
        internal int Index = -1;
        public List<stLiveParam> LiveParams  = new List<stLiveParam>();
        public List<stRegionInfo> HwRegions = new List<stRegionInfo>();
        public List<stVideoLineInfo> VLinesAndRegions = new List<stVideoLineInfo>();
        private List<stDuplicateVideoLines> DuplicateVideoLines = new List<stDuplicateVideoLines>();

        public stVideoDevice() { } // Empty Constructor
//-----------------------------------------------------------------------
        public SLTMVideoPlayer4TE_OEM Device { get { return _Device; } }
        public ISLTMVideoPlayer4TE IDevice { get { return (ISLTMVideoPlayer4TE)_Device; } }
        public ISLTMLive4VideoPlayer ILive4Device { get { return (ISLTMLive4VideoPlayer)_Device; } }

        /// <summary>
        /// The setter creates a new title target object and connects it to the given value, rather
        /// than storing the value. It then caches the target params and sets ConvertTime.FrameRate
        /// from them. Until it runs, the ITitle* properties below return null.
        /// </summary>
        internal object HardwareDevice
        {
            set
            {
                _HardwareDevice = new SLTitleTargetClass();
                ITitleTarget.ConnectPearTarget(value);
                TargetParams = ITitleTarget.GetTargetParams(); // Get target params
                ConvertTime.FrameRate = TargetParams.m_FrameRate;
            }
            get { return _HardwareDevice; }
        }
        public ISLTitleIOSettings ITitleIOSettings { get { return (ISLTitleIOSettings)_HardwareDevice; } }
        public ISLTitleNamedRegions2 ITitleNamedRegions { get { return (ISLTitleNamedRegions2)_HardwareDevice; } }
        public ISLTitleTarget ITitleTarget { get { return _HardwareDevice; } }
        public ISLTitleTargetTimesEx ITargetTimes { get { return (ISLTitleTargetTimesEx)_HardwareDevice; } }
        public ISLTitleSoundTargetLng ITitleLng { get { return (ISLTitleSoundTargetLng)_HardwareDevice; } }
        /// <summary>
        /// Setting null releases the manager that matches IsSoftwareDevice and clears both fields.
        /// A non-null value is ignored. The getter picks the manager by IsSoftwareDevice, so that
        /// flag must be set before use.
        /// </summary>
        public ISLTitleServerTargetMgrExt ITargetMgr
        {
            set
            {
                if (value == null)
                {
                    Object OB = IsSoftwareDevice? _DirectShowMgr : _FDExtMgr;
                    if (OB != null) { Marshal.FinalReleaseComObject(OB); }
                    _DirectShowMgr = _FDExtMgr = null;
                }
            }
            get
            {
                if (IsSoftwareDevice == false) { return (ISLTitleServerTargetMgrExt)_FDExtMgr; }
                return (ISLTitleServerTargetMgrExt)_DirectShowMgr;
            }
        }

        /// <summary>
        /// Returns the first region flagged active, or null when none is.
        /// </summary>
        public stRegionInfo ActiveRegion
        {
            get
            {
                foreach (stRegionInfo ri in HwRegions) { if (ri.IsActive) { return ri; } }
                return null;
            }
        }

        /// <summary>
        /// Activates every region with this name and deactivates all others, so an unknown name
        /// leaves no region active.
        /// </summary>
        public void SetActiveRegion(string RegName)
        {
            foreach (stRegionInfo ri in HwRegions) { ri.IsActive = (ri.RegName == RegName); }
        }

        public stRegionInfo GetRegionByName(string RegName)
        {
            foreach (stRegionInfo ri in HwRegions) { if (ri.RegName == RegName) { return ri; } }
            return null;
        }

        private bool IsLineAlreadyAdded(stVideoLineInfo new_vli)
        {
            foreach (stVideoLineInfo vli in VLinesAndRegions) { if (vli.ID == new_vli.ID) return true; }
            return false;
        }

        public stVideoLineInfo GetVLineByName(string Name)
        {
            // An entry with an empty VLineName is matched by its RegName instead.
            foreach (stVideoLineInfo vli in VLinesAndRegions) { if ((vli.VLineName == Name) || (vli.VLineName == "" && vli.RegName == Name)) return vli; }
            return null;
        }

        /// <summary>
        /// A new ID starts with a count of 1. Each later call for the same ID adds one link.
        /// </summary>
        private void AddDuplicateVideoLine(stVideoLineInfo vli)
        {
            foreach (stDuplicateVideoLines Dup_VLI in DuplicateVideoLines)
            {
                if(Dup_VLI.ID == vli.ID)
                {
                    Dup_VLI.Count_of_LinksToRegions++;
                    return;
                }
            }
            DuplicateVideoLines.Add(new stDuplicateVideoLines(vli.ID));
        }

        public stVideoLineInfo GetVLI_by_ID_in_VLinesAndRegions(int ID)
        {
            foreach (stVideoLineInfo vli in VLinesAndRegions) { if (vli.ID == ID) { return vli; } }
            return null;
        }

        /// <summary>
        /// Returns early with no regions or when HasRegions is false, leaving the previous
        /// VLinesAndRegions untouched.
        /// </summary>
        internal void HwRegions_FindAdjacentAreas(bool FindActive = false)
        {
            int Reg_Count = HwRegions.Count; if (Reg_Count == 0 || !HasRegions) { return; } // The list is empty.
            VLinesAndRegions.Clear();
            DuplicateVideoLines.Clear();
            
            // First region will have all its lines added.
            foreach (stVideoLineInfo vli in HwRegions[0].VideoLines) { VLinesAndRegions.Add(vli); AddDuplicateVideoLine(vli); }

            for(int R= 1; R< Reg_Count;R++)
            {
                foreach (stVideoLineInfo vli in HwRegions[R].VideoLines)
                {
                    if (IsLineAlreadyAdded(vli) == false) { VLinesAndRegions.Add(vli); }
                    AddDuplicateVideoLine(vli);
                }
            }

            // Keep only the lines shared by exactly two regions.
            foreach (stDuplicateVideoLines Dup_Line in DuplicateVideoLines)
            {
                // Example: a line in regions A and B counts 2 and stays. A line only in A counts 1
                // and is removed, and so is a line in three regions.
                if (Dup_Line.Count_of_LinksToRegions != 2)
                {
                    stVideoLineInfo Real_Dup = GetVLI_by_ID_in_VLinesAndRegions(Dup_Line.ID);
                    if (Real_Dup != null) { VLinesAndRegions.Remove(Real_Dup); }
                }
            }

            // With one region and FindActive, that region is activated and the method returns
            // before the region-name entries are added. Without FindActive it falls through.
            if (Reg_Count == 1)
            {
                // Only one region - first region will be active.
                if (FindActive) { HwRegions[0].IsActive = true; return; }
            }

            // We have to add lines for all regions, with special Line names.
            stVideoLineInfo vli_ = new stVideoLineInfo("",-1);
            // A blank entry with ID -1 goes before the per-region entries.
            VLinesAndRegions.Add(vli_);
            long z_max = Int64.MinValue;
            int z_max_i = -1;
            // Example: stats (alfa 255, z 3), (255, 5), (128, 9) select index 1, because the third
            // region is not fully opaque. On equal z the earlier region wins, because the test is
            // a strict greater-than.
            for (int R = 0; R < Reg_Count;R++)
            {
                stRegionInfo RegInfo = HwRegions[R];
                vli_ = new stVideoLineInfo(RegInfo.RegName);
                VLinesAndRegions.Add(vli_);
                if(FindActive)
                {
                    // Active region has full Alfa and the biggest Z value
                    if (RegInfo.RegStats.alfa == 255 && RegInfo.RegStats.z > z_max)
                    {
                        z_max = RegInfo.RegStats.z;
                        z_max_i = R;
                    }
                }
            }
            if (FindActive)
            {
                if (z_max_i == -1) { z_max_i = 0; } // First region will be selected.
                SetActiveRegion(HwRegions[z_max_i].RegName); // Mark active region.
            }
        }

        /// <summary>
        /// Refreshes each region's RegStats in place from the hardware before comparing. Unlike
        /// HwRegions_FindAdjacentAreas, it has no fallback: if no region has alfa 255, it returns
        /// null and leaves the active flags unchanged.
        /// </summary>
        public stRegionInfo FindActiveRegion()
        {
            long z_max = Int64.MinValue;
            int z_max_i = -1;
            int Reg_Count = HwRegions.Count;
            for (int R = 0; R < Reg_Count; R++)
            {
                ITitleNamedRegions.GetRegionStats(HwRegions[R].RegName, ref HwRegions[R].RegStats);
                if (HwRegions[R].RegStats.alfa == 255 && HwRegions[R].RegStats.z > z_max)
                {
                    z_max = HwRegions[R].RegStats.z;
                    z_max_i = R;
                }
            }
            if (z_max_i < 0) { return null; } // Active region not found.
            SetActiveRegion(HwRegions[z_max_i].RegName); // Mark active region
            return HwRegions[z_max_i];
        }

        /// <summary>
        /// Only the player object is released here; the hardware target and manager fields are not
        /// touched.
        /// </summary>
        ~stVideoDevice()
        {
            if(_Device != null)
            {
                Marshal.FinalReleaseComObject(_Device);
                _Device = null;
            }
        }

        // When creating VLinesAndRegions, count how many regions share each line.
        private class stDuplicateVideoLines
        {
            /// <summary>
            /// The count starts at 1 because an entry is created on the first sighting of an ID.
            /// </summary>
            public int ID;
            public int Count_of_LinksToRegions = 1;
            public stDuplicateVideoLines (int _ID) { ID = _ID; }
        }
    }

    // Image buffer
    internal class stIBS
    {
        public int w, h;
        public string RegName;
        public IntPtr ip_bArr = IntPtr.Zero;
        /// <summary>
        /// Allocates w * h * 4 bytes of unmanaged memory, for example 1920 x 1080 gives 8,294,400
        /// bytes. The memory is freed only by the finalizer.
        /// </summary>
        public stIBS(int width, int height, string RegionName=null)
        {
            w = width; h = height; RegName = RegionName;
            ip_bArr = Marshal.AllocCoTaskMem(w * h * 4);
        }
        ~stIBS()
        {
            if(ip_bArr != IntPtr.Zero)
                Marshal.FreeCoTaskMem(ip_bArr);
        }
    }

    internal class clIBSCollection
    {
        public List<stIBS> IBSList = new List<stIBS>();
        /// <summary>
        /// A non-empty name is looked up by name alone, so the returned buffer may not be W x H.
        /// Without a name, the first buffer of exactly W x H is returned, which may be one created
        /// for a region. On a miss a new buffer is created and kept in IBSList.
        /// </summary>
        public stIBS GetIBS(int W, int H, string RegName="")
        {
            if (RegName != "" && RegName != null)
            {
                foreach (stIBS ibs in IBSList)
                {
                    if (RegName == ibs.RegName)
                    {
                        return ibs;
                    }
                }
            }
            else
            {
                foreach(stIBS ibs in IBSList)
                {
                    if(ibs.h == H && ibs.w == W)
                    {
                        return ibs;
                    }
                }
            }
            
            stIBS new_ibs = new stIBS(W, H,RegName);
            IBSList.Add(new_ibs);
            return new_ibs;
        }

    }
}
