// Stand-in for the maker's MovieListLibraryLib COM type library (the clip decoder), which can't be
// had. It decodes no real media format: a file is read as raw 32-bit BGRA frames of the requested
// size (720x576 when none is requested), so a clip has as many frames as the file holds (at least
// one; an image file is one frame). It hands back frames of that size and count, steps and seeks
// through them and reports no audio. Only the members that the parts call are declared.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace MovieListLibraryLib
{
    /// <summary>
    /// Clip types. Names that callers use for one type have the same value: Image, MT_IMAGE,
    /// mt_Image and SLTM_MOVIE_TYPE_SINGLE_FRAME; Movie and MT_NONE (no type given: the movie
    /// filters). -2 asks CreateMovie to find the type from the file.
    /// </summary>
    public enum SLTMMovieType
    {
        MT_NONE = 0,
        Movie = MT_NONE,
        MT_IMAGE = 1,
        Image = MT_IMAGE,
        mt_Image = MT_IMAGE,
        SLTM_MOVIE_TYPE_SINGLE_FRAME = MT_IMAGE,
        mt_Avi = 2,
        mt_Mpeg2Ts = 3,
        mt_Asf = 4,
        mt_QuickTime = 5,
        mt_Mxf = 6,
        sltmUser_VideoLogo = 0x100,
        sltmUser_VideoTask = 0x101,
    }

    public enum ESoundSampleType
    {
        SST_Int16 = 0,
        SST_Float = 1,
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SLTMMovieInfoEx3
    {
        public int _cb;
        public SLTMMovieType _type;
        public uint _srcFOURCC;
        public int _srcCX;
        public int _srcCY;
        public double _srcFrameRate;
        /// <summary>Length in seconds.</summary>
        public double _fullDuration;
        public int _durationShots;
        public int _srcAspectRatioX;
        public int _srcAspectRatioY;
        public int _srcAudioPresent;
        public int _srcAudioChannels;
        public int _srcAudioSampleRate;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ShotInfo
    {
        public int _cb;
        public IntPtr _pShot;
        public int _cx;
        public int _cy;
        public int _shotFormat;
        public int _withAlpha;
    }

    /// <summary>
    /// Formats (as in _requestedFormatsOrder and _resultFormat): 7 BGR24, 8 BGRA32;
    /// 0xFFFFFFFF marks an unused slot.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PrepareInfo
    {
        public int _cb;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public uint[] _requestedFormatsOrder;
        public int _useSLIni;
        public int _useAudio;
        public uint _sampleRate;
        public ESoundSampleType _sampleType;
        public int _channels;
        public uint _resultFormat;
    }

    [ComImport, Guid("6E0A3C52-1B7D-4E0F-9C43-2F6A5D8B1E01"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLTMMovieCreator
    {
        void Init(double frameRate, int targetFrameRate, int cx, int cy, int flags);
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object CreateMovie(SLTMMovieType type, string fileName, int frameRate, int cx, int cy);
    }

    [ComImport, Guid("6E0A3C52-1B7D-4E0F-9C43-2F6A5D8B1E02"), CoClass(typeof(SLTMMovieCreatorClass))]
    public interface SLTMMovieCreator : ISLTMMovieCreator
    {
    }

    /// <summary>Open-dialog filters: a string for images, a string[] for movies.</summary>
    [ComImport, Guid("6E0A3C52-1B7D-4E0F-9C43-2F6A5D8B1E03"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLTMMovieFilter
    {
        object GetFilters(SLTMMovieType type);
    }

    /// <summary>One filter as "description|pattern".</summary>
    [ComImport, Guid("6E0A3C52-1B7D-4E0F-9C43-2F6A5D8B1E04"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLTMMovieTypes
    {
        string GetFilter(SLTMMovieType type);
    }

    [ComImport, Guid("6E0A3C52-1B7D-4E0F-9C43-2F6A5D8B1E05"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLTMMovie7
    {
        void GetInfoEx3(ref SLTMMovieInfoEx3 info, ref string preparedFileName);
        void Unprepare();
        void PrepareEx(ref PrepareInfo info);
        void GetCurrShotEx(ref ShotInfo shot);
        double MarkIn { get; set; }
        double MarkOut { get; set; }
        double TargetFrameRate { get; }
        int CurrentShot { get; }
        int duration { get; }
        /// <summary>
        /// Steps count frames on; notDone gets how many could not be stepped (past the end), and
        /// the result is then 1 (S_FALSE), else 0.
        /// </summary>
        int IncrementShotNumberHr(int count, ref int notDone);
        int SetPos(int shot);
    }

    [ComImport, Guid("6E0A3C52-1B7D-4E0F-9C43-2F6A5D8B1E06"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLTMMovieAudio
    {
        /// <summary>Writes the address of the frame's samples to *ppBuffer; returns their bytes.</summary>
        int AudioStreamGetNextShot(IntPtr ppBuffer);
        int AudioCurrShot { get; }
        void AudioSkipShots(int count);
    }

    /// <summary>
    /// A file read as raw 32-bit BGRA frames of cx x cy.
    /// </summary>
    internal sealed class RawClip
    {
        public const int DefaultCX = 720, DefaultCY = 576;
        public readonly string FileName;
        public readonly int CX, CY, Count;

        public RawClip(string fileName, int cx, int cy, bool singleFrame)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException("File not found", fileName);
            FileName = fileName;
            CX = cx > 0 ? cx : DefaultCX;
            CY = cy > 0 ? cy : DefaultCY;
            long frames = new FileInfo(fileName).Length / FrameBytes;
            Count = singleFrame ? 1 : (int)Math.Max(1, Math.Min(frames, int.MaxValue));
        }

        public int FrameBytes { get { return CX * CY * 4; } }

        /// <summary>Frame n in BGRA; the part the file does not cover stays zero.</summary>
        public byte[] ReadFrame(int n)
        {
            byte[] frame = new byte[FrameBytes];
            using (FileStream fs = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                long pos = (long)n * FrameBytes;
                if (pos < fs.Length)
                {
                    fs.Position = pos;
                    int got, off = 0;
                    while (off < frame.Length && (got = fs.Read(frame, off, frame.Length - off)) > 0)
                        off += got;
                }
            }
            return frame;
        }
    }

    public class SLTMMovieCreatorClass : SLTMMovieCreator, ISLTMMovieFilter, ISLTMMovieTypes
    {
        internal static readonly string[] ImageExtensions = { ".bmp", ".png", ".jpg", ".jpeg", ".tga", ".tif", ".tiff" };
        internal static readonly string[][] MovieFilters =
        {
            new[] { "AVI", "*.avi" },
            new[] { "MPEG2 TS", "*.ts;*.m2ts;*.mpg" },
            new[] { "ASF", "*.asf;*.wmv" },
            new[] { "QuickTime", "*.mov;*.mp4" },
            new[] { "MXF", "*.mxf" },
        };
        private double _frameRate = 25;

        public void Init(double frameRate, int targetFrameRate, int cx, int cy, int flags)
        {
            if (frameRate > 0)
                _frameRate = frameRate;
        }

        public object CreateMovie(SLTMMovieType type, string fileName, int frameRate, int cx, int cy)
        {
            if ((int)type == -2)
                type = TypeOf(fileName);
            return new SLTMMovieClass(new RawClip(fileName, cx, cy, type == SLTMMovieType.Image), type,
                frameRate > 0 ? frameRate : _frameRate);
        }

        internal static SLTMMovieType TypeOf(string fileName)
        {
            string ext = Path.GetExtension(fileName ?? "").ToLowerInvariant();
            if (ImageExtensions.Contains(ext))
                return SLTMMovieType.Image;
            for (int i = 0; i < MovieFilters.Length; i++)
                if (MovieFilters[i][1].Split(';').Contains("*" + ext))
                    return SLTMMovieType.mt_Avi + i;
            return SLTMMovieType.mt_Avi;
        }

        private static string ImageFilter
        {
            get { return "Images|" + string.Join(";", ImageExtensions.Select(e => "*" + e)); }
        }

        public object GetFilters(SLTMMovieType type)
        {
            if (type == SLTMMovieType.Image)
                return ImageFilter;
            return MovieFilters.Select(f => f[0] + "|" + f[1]).ToArray();
        }

        /// <summary>Logo clips are images, task clips are movies.</summary>
        public string GetFilter(SLTMMovieType type)
        {
            if (type == SLTMMovieType.Image || type == SLTMMovieType.sltmUser_VideoLogo)
                return ImageFilter;
            return "Video|" + string.Join(";", MovieFilters.Select(f => f[1]));
        }
    }

    /// <summary>
    /// One opened clip: position, marks, prepared format and the current frame's pixels.
    /// </summary>
    public class SLTMMovieClass : ISLTMMovie7, ISLTMMovieAudio
    {
        private readonly RawClip _clip;
        private readonly SLTMMovieType _type;
        private readonly double _rate;
        private int _shot, _audioShot;
        private bool _prepared;
        private PrepareInfo _prep;
        private IntPtr _pixels = IntPtr.Zero;
        private IntPtr _samples = IntPtr.Zero;

        internal SLTMMovieClass(RawClip clip, SLTMMovieType type, double rate)
        {
            _clip = clip;
            _type = type;
            _rate = rate;
            MarkOut = (clip.Count - 1) / rate;
        }

        ~SLTMMovieClass()
        {
            if (_pixels != IntPtr.Zero) Marshal.FreeHGlobal(_pixels);
            if (_samples != IntPtr.Zero) Marshal.FreeHGlobal(_samples);
        }

        public double MarkIn { get; set; }
        public double MarkOut { get; set; }
        public double TargetFrameRate { get { return _rate; } }
        public int CurrentShot { get { return _shot; } }
        public int AudioCurrShot { get { return _audioShot; } }

        private int FirstShot { get { return Math.Max(0, Math.Min(_clip.Count - 1, (int)Math.Round(MarkIn * _rate))); } }
        private int LastShot { get { return Math.Max(FirstShot, Math.Min(_clip.Count - 1, (int)Math.Round(MarkOut * _rate))); } }

        /// <summary>Frames between the marks.</summary>
        public int duration { get { return LastShot - FirstShot + 1; } }

        public void GetInfoEx3(ref SLTMMovieInfoEx3 info, ref string preparedFileName)
        {
            info._type = _type;
            info._srcFOURCC = 0x41524742; // "BGRA"
            info._srcCX = _clip.CX;
            info._srcCY = _clip.CY;
            info._srcFrameRate = _rate;
            info._durationShots = _clip.Count;
            info._fullDuration = _clip.Count / _rate;
            info._srcAspectRatioX = 4;
            info._srcAspectRatioY = 3;
            info._srcAudioPresent = 0;
            info._srcAudioChannels = 0;
            info._srcAudioSampleRate = 0;
            preparedFileName = _clip.FileName;
        }

        public void Unprepare()
        {
            _prepared = false;
        }

        /// <summary>Picks the first requested format it makes (BGRA32 or BGR24); goes to the mark in.</summary>
        public void PrepareEx(ref PrepareInfo info)
        {
            uint[] order = info._requestedFormatsOrder ?? new uint[0];
            uint fmt = order.FirstOrDefault(f => f == 7 || f == 8);
            if (fmt == 0)
                throw new COMException("No requested format is supported", unchecked((int)0x80004005));
            info._resultFormat = fmt;
            _prep = info;
            _prepared = true;
            _shot = _audioShot = FirstShot;
        }

        public void GetCurrShotEx(ref ShotInfo shot)
        {
            if (!_prepared)
                throw new COMException("Not prepared", unchecked((int)0x8000FFFF));
            byte[] bgra = _clip.ReadFrame(_shot);
            byte[] pix = bgra;
            if (_prep._resultFormat == 7)
            {
                int stride = (_clip.CX * 3 + 3) & ~3;
                pix = new byte[stride * _clip.CY];
                for (int y = 0; y < _clip.CY; y++)
                    for (int x = 0; x < _clip.CX; x++)
                        for (int c = 0; c < 3; c++)
                            pix[y * stride + x * 3 + c] = bgra[(y * _clip.CX + x) * 4 + c];
            }
            if (_pixels == IntPtr.Zero)
                _pixels = Marshal.AllocHGlobal(_clip.CX * _clip.CY * 4);
            Marshal.Copy(pix, 0, _pixels, pix.Length);
            shot._pShot = _pixels;
            shot._cx = _clip.CX;
            shot._cy = _clip.CY;
            shot._shotFormat = (int)_prep._resultFormat;
            shot._withAlpha = _prep._resultFormat == 8 ? 1 : 0;
        }

        public int IncrementShotNumberHr(int count, ref int notDone)
        {
            int steps = Math.Max(0, Math.Min(count, LastShot - _shot));
            _shot += steps;
            notDone = count - steps;
            return notDone != 0 ? 1 : 0;
        }

        /// <summary>Seeks within the marks; returns the frame reached.</summary>
        public int SetPos(int shot)
        {
            _shot = _audioShot = Math.Max(FirstShot, Math.Min(LastShot, shot));
            return _shot;
        }

        /// <summary>The clip has no sound: one frame of silence in the prepared layout.</summary>
        public int AudioStreamGetNextShot(IntPtr ppBuffer)
        {
            int bytes = _prep._useAudio == 0 || _rate <= 0 ? 0 : (int)(_prep._sampleRate / _rate) * _prep._channels * 2;
            if (_samples != IntPtr.Zero) Marshal.FreeHGlobal(_samples);
            _samples = Marshal.AllocHGlobal(Math.Max(bytes, 1));
            Marshal.Copy(new byte[bytes], 0, _samples, bytes);
            Marshal.WriteIntPtr(ppBuffer, _samples);
            _audioShot++;
            return bytes;
        }

        public void AudioSkipShots(int count)
        {
            _audioShot += count;
        }
    }

    /// <summary>
    /// Clip reader that decodes ahead into a frame FIFO (028's intro video): Initialize opens the
    /// clip at the requested size, StartDecoding lets GetFrame hand out its frames by number until
    /// they are released; at most fifoSize frames are held at once.
    /// </summary>
    public class SLTMMovieReader
    {
        private RawClip _clip;

        public bool Initialized { get; private set; }
        public SLTMFrameFifo Fifo { get; private set; }

        public SLTMMovieReader()
        {
            Fifo = new SLTMFrameFifo();
        }

        public void Initialize(string fileName, int cx, int cy, int frameRate, int frameRateScale, int fifoSize)
        {
            Deinitialize();
            _clip = new RawClip(fileName, cx, cy, false);
            Fifo = new SLTMFrameFifo(_clip, fifoSize);
            Initialized = true;
        }

        public void StartDecoding()
        {
            Fifo.Decoding = Initialized;
        }

        public void StopDecoding()
        {
            Fifo.Decoding = false;
        }

        public void Deinitialize()
        {
            StopDecoding();
            Fifo = new SLTMFrameFifo();
            _clip = null;
            Initialized = false;
        }
    }

    /// <summary>Decoded frames by number; a frame past the clip's end, or asked for while not decoding, is null.</summary>
    public class SLTMFrameFifo
    {
        private readonly RawClip _clip;
        private readonly int _size;
        private readonly System.Collections.Generic.Dictionary<int, byte[]> _frames = new System.Collections.Generic.Dictionary<int, byte[]>();

        internal SLTMFrameFifo(RawClip clip = null, int size = 1)
        {
            _clip = clip;
            _size = Math.Max(1, size);
        }

        internal bool Decoding { get; set; }

        public void GetFrame(int frameNum, out byte[] frame)
        {
            frame = null;
            lock (_frames)
            {
                if (!Decoding || _clip == null || frameNum < 0 || frameNum >= _clip.Count)
                    return;
                if (!_frames.TryGetValue(frameNum, out frame) && _frames.Count < _size)
                    _frames[frameNum] = frame = _clip.ReadFrame(frameNum);
            }
        }

        public void ReleaseFrame(int frameNum)
        {
            lock (_frames)
                _frames.Remove(frameNum);
        }
    }
}
