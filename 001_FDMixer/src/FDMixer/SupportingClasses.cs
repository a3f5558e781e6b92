/*
 * Describes capture regions and their video and sound lines, and converts between frame counts and
 * time. A region owns lists of video and sound lines, and a sound line can be found either by its
 * AudioIDs value or by that value's name. A video line keeps its volume both in decibels and as a
 * linear factor, and the two setters keep the pair in step. ConvertTime works from one shared
 * static frame rate, which defaults to 25.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Microsoft.Win32;
using SLTitleHelperLib;

namespace FDMixer {
    public class stRegionInfo {
        public string RegName="";
        public List<stVideoLineInfo> VideoLines = new List<stVideoLineInfo>();
        public List<stSoundLineInfo> SoundLines = new List<stSoundLineInfo>();
        public bool IsActive;
        public CNamedRegionStats RegStats;
        /// <summary>
        /// Linear search that returns the first line with a matching ID. It returns null when the
        /// list is null or nothing matches.
        /// </summary>
        public stSoundLineInfo GetSoundLine(AudioIDs ID) {
            if (SoundLines == null)
                return null;
            foreach (stSoundLineInfo sli in SoundLines) {
                if (sli.ID == ID)
                    return sli;
            }
            return null;
        }
        /// <summary>
        /// Walks the fields of AudioIDs by reflection and compares each value's name with IDName,
        /// case-sensitively. Unknown names fall back to NoAudio. The target passed to GetValue does
        /// not matter for static fields.
        /// </summary>
        public static AudioIDs GetSoundLineID(string IDName) {
            Type t = typeof(AudioIDs);

            System.Reflection.FieldInfo[] fi_arr =
                t.GetFields();

            foreach(System.Reflection.FieldInfo fi in fi_arr) {
                AudioIDs pt = (AudioIDs)fi.GetValue(AudioIDs.NoAudio);
                if(pt.ToString() == IDName) {
                    return pt;
                }
            }
            return AudioIDs.NoAudio;
        }
        public stSoundLineInfo GetSoundLine(string IDName) {
            return GetSoundLine(GetSoundLineID(IDName));
        }
    }
    public class stSoundLineInfo {
        public string SLineName="";
        public AudioIDs ID = AudioIDs.Stereo1;
        /// <summary>
        /// Stereo1 (0x03) is Mono1|Mono2, Stereo2 (0x0C) holds the next two bits, and Quadro (0x0F)
        /// is Stereo1|Stereo2. NoAudio and any unlisted ID give 0.
        /// </summary>
        public byte BitMask{
            get {
                switch (ID) {
                    case AudioIDs.Mono1:
                        return 0x01;
                    case AudioIDs.Mono2:
                        return 0x02;
                    case AudioIDs.Mono3:
                        return 0x05;
                    case AudioIDs.Mono4:
                        return 0x0A;
                    case AudioIDs.Stereo1:
                        return 0x03;
                    case AudioIDs.Stereo2:
                        return 0x0C;
                    case AudioIDs.Quadro:
                        return 0x0F;
                    case AudioIDs.NoAudio:
                        return 0x0000;
                    default:
                        return 0x0000;
                }
            }
        }
    }
    public class stVideoLineInfo {
        /// <summary>
        /// Starts at MinDecibel, matching the initial linear value of 0.
        /// </summary>
        private double _VolumeDb = MinDecibel;
        public double VolumeDb {
            get {
                return _VolumeDb;
            }
            // The sign is ignored and the value is always stored as attenuation. Setting 6 or -6
            // stores -6 dB and a linear value of 10^(-0.3) ≈ 0.501. Only -infinity or exactly
            // MinDecibel map to 0. Values such as -100 are kept as -100 and are not clamped.
            set {
                if (value == Double.NegativeInfinity || value == MinDecibel) {
                    _VolumeFloat = 0;
                    _VolumeDb = MinDecibel;
                } else {
                    _VolumeFloat = Math.Pow(10, -Math.Abs(value) / 20);
                    _VolumeDb = -Math.Abs(value);
                }
            }
        }

        private double _VolumeFloat;
        public double VolumeFloat {
            get {
                return _VolumeFloat;
            }
            set {            
                // 0 maps to MinDecibel instead of -infinity. 0.5 gives 20·log10(0.5) ≈ -6.02 dB.
                // Values above 1 give positive dB, which the VolumeDb setter itself never stores.
                _VolumeDb = value == 0 ? MinDecibel : Math.Log10(value) * 20;
                _VolumeFloat = value;
            }
        }

        /// <summary>
        /// A static field, so it is shared by every line and used as the floor in both volume
        /// setters.
        /// </summary>
        public static double MinDecibel = -96;
        public string RegName = "";
        public string VLineName = "";
        public int ID = -1;
        public AudioIDs SelectedSLineID = AudioIDs.Stereo1;
        public MainWindow.clSelfCleaningBool IsPrepared = new MainWindow.clSelfCleaningBool();
        public stVideoLineInfo() { }
        public stVideoLineInfo(string _RegName) {
            RegName = _RegName;
        }
        public stVideoLineInfo(string _VLineName, int _ID) {
            VLineName = _VLineName;
            ID = _ID;
        }
        public stVideoLineInfo(string _RegName, string _VLineName, int _ID) {
            RegName = _RegName;
            VLineName = _VLineName;
            ID = _ID;
        }
    }
    public class ConvertTime {
        /// <summary>
        /// A FrameRate of -1 means "use the shared ConvertTime.FrameRate". The result is truncated:
        /// 50 shots at 25 fps give 2000 ms, and 1 shot at 30 fps gives 33 ms.
        /// </summary>
        public static ulong GetMsCount(ulong ShotsCount, double FrameRate = -1) {
            if(FrameRate == -1) { FrameRate = ConvertTime.FrameRate; }
            return (ulong)(1000.0 * ShotsCount / (double)FrameRate);
        }
        public static ulong GetShotsCount(ulong MsCount) {
            // Truncates toward zero: 1000 ms at 25 fps gives 25 shots, and 39 ms gives 0.975, so 0
            // shots.
            return (ulong)(0.001 * FrameRate * (double)MsCount);
        }
        public static ulong GetShotsCount(double InTime) {
            // Seconds become whole milliseconds first, then shots: 1.5 s gives 1500 ms, then 37.5,
            // which truncates to 37 at 25 fps.
            ulong TotalMcSeconds = (ulong)TimeSpan.FromSeconds(InTime).TotalMilliseconds;
            return (ulong)(0.001 * FrameRate * TotalMcSeconds);
        }
        public static double GetSeconds(int ShotsCount) {
            // Dividing by the double rate makes this a fractional division: 30 shots at 25 fps
            // give 1.2 s.
            return ShotsCount / FrameRate;
        }
        /// <summary>
        /// Shared by every conversion that does not take its own rate, so changing it affects all
        /// callers at once.
        /// </summary>
        public static double FrameRate = 25;
    }
}
