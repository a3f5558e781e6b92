// Stand-in for the maker's SLTMPlaybackLib COM type library (the clip player that plays files on a
// title target), which can't be had. The player runs on the clock of the target it is initialised
// with (SLTitleHelperLib): PrepareVideo opens the clip through the MovieListLibraryLib decoder for
// its length, PlayVideo puts it on air from a time of that clock, ShowLive takes it off, and the
// rest duration counts down on that clock. Live settings are the live line enables, kept and
// written to / read from the caller's property bag. Only the members that the parts call are
// declared.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using MovieListLibraryLib;
using SLTitleHelperLib;

namespace SLTMPlaybackLib
{
    public enum SLTMVideoPlayerPrepareState
    {
        SLTMVP_PREPARE_NONE = 0,
        SLTMVP_PREPARE_PREPARING = 1,
        SLTMVP_PREPARE_PREPARED = 2,
    }

    public enum SLTMVideoPlayerState
    {
        SLTMVP_STATE_STOPPED = 0,
        SLTMVP_STATE_PLAYING = 1,
    }

    public enum SLTMVPAudioFileType
    {
        SLTMVPAUDIO_EXTERN = 1,
    }

    public enum SLTMVPVideoLineType
    {
        SLTMVP_VL_NONE = 0,
        SLTMVP_VL_LIVE1 = 1,
        SLTMVP_VL_LIVE2 = 2,
        SLTMVP_VL_LIVE3 = 3,
        SLTMVP_VL_LIVE4 = 4,
    }

    [ComImport, Guid("4C7D2E61-8A0B-4F3C-9D15-6B2E8F0A3C01"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLTMVideoPlayer3
    {
        SLTMVideoPlayerPrepareState PrepareState { get; }
        SLTMVideoPlayerState PlaybackState { get; }
        int AutoScaleImage { get; set; }
        int AutoScaleMovie { get; set; }
        void PrepareVideo(string FileName, double MarkIn, double MarkOut, SLTMVPAudioFileType AudioType, out double pDuration);
        void PlayVideo(double StartTime, double FadeTime);
        void ShowLive(double StartTime, double FadeTime);
        /// <summary>Seconds left of the clip on air, also returned.</summary>
        double get_RestDuration(out double pRest);
    }

    [ComImport, Guid("4C7D2E61-8A0B-4F3C-9D15-6B2E8F0A3C02"), CoClass(typeof(SLTMVideoPlayer4TE_OEMClass))]
    public interface SLTMVideoPlayer4TE_OEM : ISLTMVideoPlayer3
    {
    }

    [ComImport, Guid("4C7D2E61-8A0B-4F3C-9D15-6B2E8F0A3C03"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLTMVideoPlayer4TE
    {
        void Init4TitleEngine([MarshalAs(UnmanagedType.IUnknown)] object pTarget, int MemorySizeMB);
    }

    /// <summary>
    /// The property bag is the caller's IPropertyBag (Read(string, out object, int) and
    /// Write(string, ref object)).
    /// </summary>
    [ComImport, Guid("4C7D2E61-8A0B-4F3C-9D15-6B2E8F0A3C04"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLTMLive4VideoPlayer
    {
        void ResetAllSettings();
        void SaveLiveSet([MarshalAs(UnmanagedType.IUnknown)] object pPropBag);
        void LoadLiveSet([MarshalAs(UnmanagedType.IUnknown)] object pPropBag);
        void set_EnableLive(SLTMVPVideoLineType Line, int Enable);
        void ConfigureLive(SLTMVPVideoLineType Line, int hwndParent);
        void ApplyEnables();
    }

    public class SLTMVideoPlayer4TE_OEMClass : SLTMVideoPlayer4TE_OEM, ISLTMVideoPlayer4TE, ISLTMLive4VideoPlayer
    {
        private const int E_UNEXPECTED = unchecked((int)0x8000FFFF);
        private ISLTitleTargetTimesEx _times;
        private double _rate = 25;
        private double _prepared = -1, _onAirStart, _onAirLength;
        private string _preparedFile, _onAirFile;
        private readonly Dictionary<SLTMVPVideoLineType, int> _enables = new Dictionary<SLTMVPVideoLineType, int>();
        private readonly Dictionary<SLTMVPVideoLineType, int> _pending = new Dictionary<SLTMVPVideoLineType, int>();

        public int AutoScaleImage { get; set; }
        public int AutoScaleMovie { get; set; }

        /// <summary>The file on air, or null.</summary>
        public string OnAirFile { get { return Rest > 0 ? _onAirFile : null; } }

        public void Init4TitleEngine(object pTarget, int MemorySizeMB)
        {
            ISLTitleTarget t = pTarget as ISLTitleTarget;
            _times = pTarget as ISLTitleTargetTimesEx;
            if (t == null || _times == null)
                throw new COMException("Not a title target", unchecked((int)0x80070057));
            _rate = t.GetTargetParams().m_FrameRate;
        }

        private double Now
        {
            get
            {
                if (_times == null)
                    throw new COMException("Not initialised", E_UNEXPECTED);
                ulong shot, time;
                _times.GetTargetTimes(out shot, out time);
                return shot / _rate;
            }
        }

        private double Rest { get { return _onAirFile == null ? 0 : Math.Max(0, _onAirStart + _onAirLength - Now); } }

        public SLTMVideoPlayerPrepareState PrepareState
        {
            get { return _preparedFile != null ? SLTMVideoPlayerPrepareState.SLTMVP_PREPARE_PREPARED : SLTMVideoPlayerPrepareState.SLTMVP_PREPARE_NONE; }
        }

        public SLTMVideoPlayerState PlaybackState
        {
            get { return Rest > 0 ? SLTMVideoPlayerState.SLTMVP_STATE_PLAYING : SLTMVideoPlayerState.SLTMVP_STATE_STOPPED; }
        }

        /// <summary>
        /// The clip is played from MarkIn to MarkOut (to its end when MarkOut is not after MarkIn).
        /// </summary>
        public void PrepareVideo(string FileName, double MarkIn, double MarkOut, SLTMVPAudioFileType AudioType, out double pDuration)
        {
            if (_times == null)
                throw new COMException("Not initialised", E_UNEXPECTED);
            var info = new SLTMMovieInfoEx3();
            string prepared = null;
            var movie = (ISLTMMovie7)new SLTMMovieCreatorClass().CreateMovie(unchecked((SLTMMovieType)(-2)), FileName, (int)Math.Round(_rate), 0, 0);
            movie.GetInfoEx3(ref info, ref prepared);
            double end = MarkOut > MarkIn ? Math.Min(MarkOut, info._fullDuration) : info._fullDuration;
            pDuration = _prepared = Math.Max(0, end - Math.Max(0, MarkIn));
            _preparedFile = FileName;
        }

        public void PlayVideo(double StartTime, double FadeTime)
        {
            if (_preparedFile == null)
                throw new COMException("No video is prepared", E_UNEXPECTED);
            _onAirFile = _preparedFile;
            _onAirStart = StartTime;
            _onAirLength = _prepared;
            _preparedFile = null;
        }

        /// <summary>The file goes off air once the fade has ended.</summary>
        public void ShowLive(double StartTime, double FadeTime)
        {
            if (_onAirFile != null)
                _onAirLength = Math.Min(_onAirLength, Math.Max(0, StartTime + FadeTime - _onAirStart));
        }

        public double get_RestDuration(out double pRest)
        {
            pRest = Rest;
            return pRest;
        }

        public void ResetAllSettings()
        {
            _enables.Clear();
            _pending.Clear();
        }

        private static string Name(SLTMVPVideoLineType l)
        {
            return "EnableLive" + (int)l;
        }

        public void SaveLiveSet(object pPropBag)
        {
            MethodInfo write = BagMethod(pPropBag, "Write");
            foreach (var e in _enables)
                write.Invoke(pPropBag, new object[] { Name(e.Key), e.Value });
        }

        /// <summary>Enables the bag does not hold stay as they are.</summary>
        public void LoadLiveSet(object pPropBag)
        {
            MethodInfo read = BagMethod(pPropBag, "Read");
            foreach (SLTMVPVideoLineType l in Enum.GetValues(typeof(SLTMVPVideoLineType)))
            {
                object[] args = { Name(l), null, 0 };
                try { read.Invoke(pPropBag, args); } catch (TargetInvocationException) { continue; }
                if (args[1] != null)
                    _enables[l] = Convert.ToInt32(args[1]);
            }
        }

        private static MethodInfo BagMethod(object bag, string name)
        {
            MethodInfo m = bag == null ? null : bag.GetType().GetInterfaces().Concat(new[] { bag.GetType() })
                .SelectMany(i => i.GetMethods()).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == (name == "Read" ? 3 : 2));
            if (m == null)
                throw new COMException("Not a property bag", unchecked((int)0x80004002));
            return m;
        }

        public void set_EnableLive(SLTMVPVideoLineType Line, int Enable)
        {
            _pending[Line] = Enable;
        }

        /// <summary>The live line has no settings page here.</summary>
        public void ConfigureLive(SLTMVPVideoLineType Line, int hwndParent)
        {
        }

        public void ApplyEnables()
        {
            foreach (var p in _pending)
                _enables[p.Key] = p.Value;
            _pending.Clear();
        }
    }
}
