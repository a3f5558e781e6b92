/*
 * Enumerates the capture server's video inputs, wraps each as a capture stream, and drives live
 * field previews with sound levels into WPF image controls. FDExtFace.Create fills the input list
 * from the server, and FDExtPreview.Create builds one Entry per input and starts a timer. The
 * timer's Tick pulls the newest field into a shared-memory bitmap, reads audio levels and signal
 * state, then fires the entry's OnFrame and OnSignal lists. PreviewBindEntry and PreviewBindName
 * attach those entries to preview controls and count their users; when the last user leaves, the
 * bitmap is released. MemorySection, InteropBitmapSection and Pixels supply the pagefile-backed
 * pixel buffer that both the capture reads and the WPF bitmap share.
 */
using FDExtSrvdLib;
using EvveVex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Interop;
using System.Windows.Media;

namespace SLCommonWork
{
    public class FDExtFace
    {
        /// <summary>
        /// Captured in Create before any ObjectInfo is built, because each ObjectInfo constructor
        /// passes it to TranslateFDObjectInfo.
        /// </summary>
        public uint LocaleId;
        public ComWrappers.Com_FDExtMgr Mgr;
        public ComWrappers.Com_IFDExtSecurity Security;

        /// <summary>
        /// Holds only objects that report valid and are of the video client or video capture type;
        /// other server objects are skipped.
        /// </summary>
        public List<ObjectInfo> Inputs;

        public bool Valid;
        /// <summary>
        /// Reads a fixed-size UTF-16 buffer up to its first zero element, so trailing garbage after
        /// the terminator is ignored, then trims surrounding whitespace.
        /// </summary>
        public static string Str(ushort[] value)
        {
            var b = new StringBuilder();
            foreach (var c in value)
            {
                if (c == 0)
                {
                    break;
                }

                b.Append((char)c);
            }
            return b.ToString().Trim();
        }

        public static readonly FDExtFace Instance = new FDExtFace();
        public FDExtFace()
        {
            Inputs = new List<ObjectInfo>();
        }

        /// <summary>
        /// Calling it again is idempotent: once Valid is set, it returns true without touching the
        /// server. If the manager wrapper fails, it returns false and leaves Valid false, so a
        /// later call retries.
        /// </summary>
        public bool Create()
        {
            if (Valid)
                return true;

            // create instance of server
            Mgr = new ComWrappers.Com_FDExtMgr();
            if (!Mgr.Valid) return false;
            Security = new ComWrappers.Com_IFDExtSecurity(Mgr.ComObject);

            // Must precede the loop below; ObjectInfo reads Face.LocaleId when it translates
            // names.
            LocaleId = (uint)Thread.CurrentThread.CurrentUICulture.LCID;

            var mobjs = Mgr.get_FDObjectsCount();
            // Server indexes run 0 to count-1; the same index is kept in ObjectInfo and later used
            // to open the preview object.
            for (int i = 0; i < mobjs; i++)
            {
                var info = new ObjectInfo(this, i);

                if (info.Info.m_Valid != 0 &&
                    (info.Info.m_FDObjType == CFDObjType.FDObject_VIDEOCLIENT
                    || info.Info.m_FDObjType == CFDObjType.FDObject_VIDEOCAPTURE))
                {
                    Inputs.Add(info);
                }
            }

            Valid = true;
            return true;
        }

        /// <summary>
        /// Only drops references and clears the list; nothing is explicitly released here.
        /// </summary>
        public void Close()
        {
            if (!Valid)
                return;

            Inputs.Clear();

            Security = null;
            Mgr = null;

            Valid = false;
        }

        /// <summary>
        /// Snapshot of one server object's descriptive strings, taken once when it is constructed.
        /// </summary>
        public class ObjectInfo
        {
            public FDExtFace Face;
            public int ObjectIndex;
            public CFDObjectInfo Info;

            public string BoardName;
            public string BoardType;
            public string Name;
            public string RegName;

            public string FriendlyName;

            /// <summary>
            /// Built from untranslated names, so it stays the same across UI languages and serves
            /// as the lookup key in FDExtPreview.Find.
            /// </summary>
            public string UniqueName;

            public string PreviewError;

            /// <summary>
            /// Reads raw names first, then translates Info in place. Because of that order,
            /// UniqueName uses the raw board name, while BoardName and FriendlyName end up
            /// localized.
            /// </summary>
            public ObjectInfo(FDExtFace face, int index)
            {
                Face = face;
                ObjectIndex = index;

                Info = Face.Mgr.get_FDObjectInfoByIndex(index);

                BoardType = FDExtFace.Str(Info.m_BoardType);
                BoardName = FDExtFace.Str(Info.m_BoardName);
                Name = FDExtFace.Str(Info.m_FDObjName);
                RegName = FDExtFace.Str(Info.m_FDObjRegName);
                // For example, board "B1" with registry name "in0" gives "B1/in0".
                UniqueName = BoardName + "/" + RegName;

                Face.Mgr.TranslateFDObjectInfo(Face.LocaleId, ref Info);
                BoardName = FDExtFace.Str(Info.m_BoardName);
                FriendlyName = BoardName + " " + FDExtFace.Str(Info.m_FDObjFriendlyName);
            }

            /// <summary>
            /// PreviewError is cleared before each attempt, so it reflects only the latest call.
            /// The returned object may still be passed on when an error was recorded.
            /// </summary>
            public object GetPreview()
            {
                PreviewError = null;
                var o = Face.Mgr.get_FDObjectByIndex(ObjectIndex, CFDObjType.FDObject_VIDEOPREVIEW);
                if (Face.Mgr.LastError)
                    PreviewError = Face.Mgr.ErrorReport();
                return o;
            }
        }

        public enum Fields
        {
            Undefined,
            TopFirst,
            BottomFirst,
            Progressive
        }

        public struct LngParams
        {
            public CFDCaptureLngFormat LngFormat;
            public string[] Lngs;
        }

        /// <summary>
        /// One open capture stream for an input, with its format, field order and language data
        /// read once in the constructor.
        /// </summary>
        public class VideoInput : ComWrappers.Com_IFDCaptureVideoEx
        {
            public CBoardSoundParams SoundParams;
            public CBoardVideoParams VideoParams;
            
            public Fields Fields;

            public LngParams LngParams;

            public bool IsHD;

            ComWrappers.Com_IFDCaptureState State;
            /// <summary>
            /// The base wrapper is built from the preview object, so its validity and ErrorText
            /// come from that call; a recorded preview error overrides ErrorText.
            /// </summary>
            public VideoInput(ObjectInfo info)
                : base(info.GetPreview()) 
            {
                if (info.PreviewError != null)
                    ErrorText = info.PreviewError;

                FDGetSoundParams(out SoundParams);
                FDGetVideoParams(out VideoParams);

                // Field order is taken from the timer shifts. If the lower shift is smaller, the
                // bottom field comes first; if larger, the top field comes first; if they are
                // equal, the video is progressive.
                var cmp = VideoParams.m_LowerFieldTimerShift.CompareTo(VideoParams.m_UpperFieldTimerShift);
                Fields = cmp < 0 ? Fields.BottomFirst : cmp > 0 ? Fields.TopFirst : Fields.Progressive;

                // Frame heights above 576 lines count as HD. This decides the default 16:9 versus
                // 4:3 preview width in Entry.
                IsHD = VideoParams.m_DY > 576;

                State = new ComWrappers.Com_IFDCaptureState(ComObject);

                var lng = new ComWrappers.Com_IFDCaptureLng(ComObject);
                // If the language interface is missing or reports zero languages, LngParams.Lngs
                // stays null; LngInfo and InputInfo treat null as no languages.
                if (!lng.Valid)
                    return;

                lng.GetLngSoundFormat(out LngParams.LngFormat);
                int count = 0;
                lng.GetLngsCount(out count);
                if (count == 0)
                    return;
                LngParams.Lngs = new string[count];
                for (int i = 0; i < count; i++)
                {
                    string s;
                    lng.GetLngName(i, out s);
                    LngParams.Lngs[i] = s;
                }
            }

            /// <summary>
            /// The server's time value is read as a Windows file time and converted by
            /// DateTime.FromFileTime to local time.
            /// </summary>
            public void GetVideoTime(out long frame, out DateTime time)
            {
                ulong framecount = 0;
                ulong datetime = 0;

                FDGetVideoTime(out framecount, out datetime);

                frame = (long)framecount;
                time = DateTime.FromFileTime((long)datetime);
            }

            /// <summary>
            /// Reads a whole frame as BGRA directly into the caller's buffer, using its stride and
            /// size. On input, frame is the requested frame number; on output, resultframe is the
            /// frame actually delivered. Bit 0 of the returned WSS value is reported as the 16:9
            /// flag.
            /// </summary>
            public unsafe  void GetVideoFrame(long frame, Pixels pixels, out long resultframe, out bool wss16x9)
            {
                ulong resframe = (ulong)frame;
                ulong wss = 0;

                FDReadVideoFrameDataEx( 
                    (byte*)(pixels.Ptr).ToPointer(), 
                    (uint)pixels.BufferSize(),
                    pixels.Stride,
                    0,0,pixels.W, pixels.H, 
                    ref resframe, 
                    out wss, 
                    CFDCaptureVideoFormat.FDCaptureVideoFormat_BGRA);

                resultframe = (long)resframe;
                wss16x9 = (wss & 0x01) != 0;
            }

            /// <summary>
            /// Same as GetVideoFrame, but reads a single field; upperfield selects which one. The
            /// buffer height should therefore be half the frame height.
            /// </summary>
            public unsafe void GetVideoField(long frame, Pixels pixels, out long resultframe, out bool wss16x9, sbyte upperfield)
            {
                ulong resframe = (ulong)frame;
                ulong wss = 0;

                FDReadVideoFieldDataEx( 
                    (byte*)(pixels.Ptr).ToPointer(), 
                    (uint)pixels.BufferSize(),
                    pixels.Stride,
                    0,0,pixels.W, pixels.H, 
                    ref resframe, 
                    out wss, 
                    CFDCaptureVideoFormat.FDCaptureVideoFormat_BGRA,
                    upperfield);

                resultframe = (long)resframe;
                wss16x9 = (wss & 0x01) != 0;
            }

            /// <summary>
            /// Pins the array so the native call can write one level per element; levels.Length
            /// tells it how many to fill.
            /// </summary>
            public unsafe void GetSoundLevels(double[] levels, out long pFrameNumber)
            {
                ulong framenumber = 0;

                fixed (double* ptr = levels)
                {
                    GetSoundLevels(ptr, (uint)levels.Length, out framenumber, uint.MaxValue);
                }

                pFrameNumber = (long)framenumber;

            }

            /// <summary>
            /// When the state interface is unavailable, it reports signal and data as present but
            /// returns false, so Tick leaves its flags unchanged. Otherwise it returns false only
            /// if the state call set LastError.
            /// </summary>
            public bool GetInputState(out bool signal, out bool data)
            {
                if (!State.Valid)
                {
                    signal = true;
                    data = true;
                    return false;
                }

                int inputsignal = 0, inputdata = 0, signalhz = 0;
                double signalrate = 0;

                State.GetInputState(out inputsignal, out inputdata, out signalrate, out signalhz);

                signal = inputsignal != 0;
                data = inputdata != 0;

                return !State.LastError;
            }
        }
    }

    public class FDExtPreview
    {
        /// <summary>
        /// Single shared instance. Its timer ticks on the WPF dispatcher of the thread that first
        /// touches the class.
        /// </summary>
        public static readonly FDExtPreview Instance = new FDExtPreview();

        public List<Entry> Entries;
        public System.Windows.Threading.DispatcherTimer Timer;
        public bool Valid;

        public FDExtPreview()
        {
            Entries = new List<Entry>();
            Timer = new System.Windows.Threading.DispatcherTimer();
            Timer.Tick += Timer_Tick;
            // Polls every 5 ms; each Tick returns early when no new frame has arrived, so most
            // ticks do little work.
            Timer.Interval = new TimeSpan(0, 0, 0, 0, 5);
        }

        
        /// <summary>
        /// Builds the capture interface first, then one Entry per input in the same order. It
        /// returns false without starting the timer if the interface fails.
        /// </summary>
        public bool Create()
        {
            if (Valid)
                return true;

            if (!FDExtFace.Instance.Create())
                return false;

            foreach (var input in FDExtFace.Instance.Inputs)
                Entries.Add(new Entry(input));

            Valid = true;
            Timer.Start();

            return true;
        }

        /// <summary>
        /// Stops the timer before closing entries, so Tick never runs against a released bitmap.
        /// </summary>
        public void Close()
        {
            if (!Valid)
                return;

            Timer.Stop();

            foreach (var e in Entries)
                e.Close();

            Entries.Clear();
            Valid = false;
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            foreach (var entry in Entries)
            {
                entry.Tick();
            }
        }

        /// <summary>
        /// Matches on ObjectInfo.UniqueName and returns null when no entry matches.
        /// </summary>
        public Entry Find(string name)
        {
            return Entries.FirstOrDefault(t => t.Info.UniqueName == name);
        }

        /// <summary>
        /// Returns the entry with the fewest users; ties keep the earlier entry because the
        /// comparison is strict. Returns null when the list is empty.
        /// </summary>
        public Entry FindLeastUsed()
        {
            Entry r = null;

            foreach (var e in Entries)
            {
                if (r == null || r.Used.Count > e.Used.Count)
                    r = e;
            }

            return r;
        }

        /// <summary>
        /// Applies the same skip count to every entry. A higher value makes Tick fetch a field less
        /// often.
        /// </summary>
        public void SetSkip(int skip)
        {
            foreach (var e in Entries)
                e.Skip = skip;
        }

        public static TransString VFormat = "#Video {0}x{1}, {2} fps";
        public static TransString AFormat = "#Audio {0} Hz, {1} stereo channels";
        public static TransString LFormat = "#Languages {0}";
        public static TransString FFormat = "#Fields order: {0}";
        public static TransString MProgressive = "#progressive (none)";
        public static TransString MUpperFirst = "#upper field first";
        public static TransString MLowerFirst = "#lower field first";

        public static TransString VideoInfo(int w, int h, double fps)
        {
            return VFormat.Format(w, h, fps.ToFixed(-2));
        }
        public static TransString FieldsString(FDExtFace.Fields fields)
        {
            // Returns null for Undefined; FieldsInfo and InputInfo check for Undefined before
            // calling this.
            return 
                fields == FDExtFace.Fields.TopFirst ? MUpperFirst :
                fields == FDExtFace.Fields.BottomFirst ? MLowerFirst :
                fields == FDExtFace.Fields.Progressive ? MProgressive :
                null;
        }

        public static TransString FieldsInfo(FDExtFace.Fields fields)
        {
            return fields == FDExtFace.Fields.Undefined ? TransString.None :
                FFormat.Format(FieldsString(fields));
        }

        public static TransString AudioInfo(int hz, int chs)
        {
            return AFormat.Format(hz, chs);
        }

        public static TransString LngInfo(string[] lngs)
        {
            return lngs == null || lngs.Length == 0 ? null :
                LFormat.Format(string.Join(", ", lngs));

        }

        /// <summary>
        /// Always starts with the video line, then adds lines only when there is data. Fields are
        /// skipped when Undefined, audio when hz is 0, and languages when the list is null or
        /// empty.
        /// </summary>
        public static TransString InputInfo(int w, int h, double fps, FDExtFace.Fields fields, int hz, int chs, string[] lngs)
        {
            var s = TSM.New + VideoInfo(w, h, fps);

            if (fields != FDExtFace.Fields.Undefined)
                s = s + TSM.NL + FieldsInfo(fields);

            if (hz != 0)
                s = s + TSM.NL + AudioInfo(hz, chs);

            if (lngs != null && lngs.Length > 0)
                s = s + TSM.NL + LngInfo(lngs);

            return s;
        }

        public static TransString NotSet = "#Source is not set";
        public static TransString NotFound = "#Source name not found";
        /// <summary>
        /// Reports NotSet for a null name and NotFound for an unknown one; on success, error stays
        /// None.
        /// </summary>
        public bool FindInput(string name, out Entry input, out TransString error)
        {
            input = null;
            error = TransString.None;

            if (name == null)
            {
                error = NotSet;
                return false;
            }

            input = Find(name);

            if (input == null)
            {
                error = NotFound;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens the found entry, then replaces info with the entry's description or error text,
        /// whether or not the open succeeded.
        /// </summary>
        public bool CheckInputOpened(string name, out TransString info)
        {
            Entry input;
            if (!FindInput(name, out input, out info))
                return false;

            var s = input.Open();

            info = input.TextInfo;

            return s;
        }

        /// <summary>
        /// Shared per-input preview state. Several bindings can use it at once, and the bitmap
        /// exists only while Open has been called and users remain.
        /// </summary>
        public class Entry
        {
            public FDExtFace.ObjectInfo Info;
            public FDExtFace.VideoInput Input;
            public InteropBitmapSection Bitmap;
            public ImageSource ImageSource;
            public TransString TextInfo;
            public double[] Levels;
            public List<object> Used;
            public ActionList OnFrame, OnSignal;

            /// <summary>
            /// Number of the last field copied into the bitmap; compared with Frame plus Skip to
            /// decide when to copy again.
            /// </summary>
            public long VideoFrame;
            /// <summary>
            /// Frame number seen on the previous tick; an unchanged value means nothing new has
            /// arrived.
            /// </summary>
            public long LastFrame;
            public long Frame;
            public DateTime FrameTime;

            public int FrameWidth, FrameHeight;

            public int Skip;

            public bool NoSignal, NoData;

            /// <summary>
            /// On a failed input, only TextInfo is set, and Levels stays null. Open refuses such
            /// entries, so Tick never runs for them.
            /// </summary>
            public Entry(FDExtFace.ObjectInfo info)
            {
                Info = info;
                OnFrame = new ActionList();
                OnSignal = new ActionList();
                Used = new List<object>();
                ImageSource = ErrorImage.Instance;

                Input = new FDExtFace.VideoInput(Info);

                if (!Input.Valid)
                    TextInfo = Input.ErrorText;
                else
                {
                    TextInfo = InputInfo(Input.VideoParams.m_DX, Input.VideoParams.m_DY, Input.VideoParams.m_FrameRate,
                    Input.Fields, Input.SoundParams.m_SampleRate, Input.SoundParams.m_Channels / 2, Input.LngParams.Lngs);

                    // Preview size is one field high. For example, m_DY 576 gives a height of 288,
                    // and width 384 at 4:3 or 512 at 16:9.
                    FrameHeight = Input.VideoParams.m_DY / 2;
                    FrameWidth = Input.IsHD ? FrameHeight * 16 / 9 : FrameHeight * 4 / 3;
                    Levels = new double[Input.SoundParams.m_Channels];
                }

            }

            /// <summary>
            /// Allocates a bitmap one field high (m_DX by m_DY/2) to match GetVideoField. Repeated
            /// calls reuse it.
            /// </summary>
            public bool Open()
            {
                if (Bitmap != null)
                    return true;

                if (!Input.Valid)
                    return false;

                Bitmap = new InteropBitmapSection(Input.VideoParams.m_DX, Input.VideoParams.m_DY / 2);
                ImageSource = Bitmap.IBitmap;

                return true;
            }

            /// <summary>
            /// Returns the entry to the error image; Tick then skips it until Open is called again.
            /// </summary>
            public void Close()
            {
                if (Bitmap != null)
                    Bitmap.Dispose();

                Bitmap = null;
                ImageSource = ErrorImage.Instance;
            }

            public void AddUse(object obj)
            {
                Used.Include(obj);
            }

            /// <summary>
            /// Closing on the last removal frees the shared-memory bitmap once no binding shows
            /// this input.
            /// </summary>
            public void RemoveUse(object obj)
            {
                Used.Remove(obj);

                if (Used.Count == 0)
                    Close();
            }

            public void Tick()
            {
                if (Bitmap == null)
                    return;

                bool signal, data;

                if (Input.GetInputState(out signal, out data))
                {
                    // NoSignal and NoData store the inverse of the last reported states. Equality
                    // means a state flipped; for example, signal false while NoSignal is false
                    // means the signal was just lost.
                    if (signal == NoSignal || data == NoData)
                    {
                        NoSignal = !signal;
                        NoData = !data;
                        OnSignal.Invoke();
                    }
                }

                Input.GetVideoTime(out Frame, out FrameTime);

                if (Frame == LastFrame)
                    return;

                long frame;
                // Copies only when the source is more than Skip frames ahead. For example, with
                // Skip 2 and VideoFrame 10, a copy happens at Frame 13.
                if (Frame > VideoFrame + Skip)
                {
                    bool wss = true;
                    Input.GetVideoField(Frame, Bitmap.Pixels, out VideoFrame, out wss, 1);
                    // The WSS flag from each field read overrides the IsHD guess made in the
                    // constructor.
                    FrameWidth = wss ? FrameHeight * 16 / 9 : FrameHeight * 4 / 3;
                    // Tells WPF that the shared memory changed, so the new pixels are shown.
                    Bitmap.IBitmap.Invalidate();
                }

                // Levels are read on every new frame, even when the image copy was skipped.
                Input.GetSoundLevels(Levels, out frame);

                LastFrame = Frame;
                OnFrame.Invoke();
            }
        }
	}

    /// <summary>
    /// Binds one preview control to an entry. It registers as a user so the entry keeps its bitmap
    /// alive while shown.
    /// </summary>
    public class PreviewBindEntry
    {
        public PreviewWithSoundIndicator Preview;
        public FDExtPreview.Entry Entry;
        public bool Opened;
        public PreviewBindEntry(PreviewWithSoundIndicator preview, FDExtPreview.Entry entry)
        {
            Preview = preview;
            var scale = new ScaleTransform(1, -1);
            // Mirrors the image vertically through the layout transform.
            Preview.Image.LayoutTransform = scale;

            Entry = entry;
            Entry.AddUse(this);
            Opened = Entry.Open();
            Preview.Image.Source = Entry.ImageSource;
            Preview.Image.Trans().ToolTip = Entry.Info.FriendlyName + "\n" + (string)Entry.TextInfo;

            if (Opened)
            {
                Entry.OnFrame.Add(OnFrame);
                Entry.OnSignal.Add(OnSignal);

                // Aspect ratio comes from the entry's computed preview size; oldwidth records it
                // so OnFrame only updates on a change.
                Preview.ImageRatio = (double)Entry.FrameWidth / Entry.FrameHeight;
                oldwidth = Entry.FrameWidth;
                OnSignal();
            }
        }

        /// <summary>
        /// Unregisters the callbacks before releasing the use, then clears the control. Entry is
        /// set to null, so the binding must not be used afterwards.
        /// </summary>
        public void Close()
        {
            Entry.OnFrame.Remove(this);
            Entry.OnSignal.Remove(this);
            Entry.RemoveUse(this);

            Preview.Image.Source = null;
            Preview.ShowState(false, false);

            Entry = null;
        }

        private int oldwidth;
        void OnFrame()
        {
            if (oldwidth != Entry.FrameWidth)
            {
                Preview.ImageRatio = (double)Entry.FrameWidth / Entry.FrameHeight;
                oldwidth = Entry.FrameWidth;
            }

            Preview.Indicator.Bars.SetLevels(Entry.Levels);
        }

        void OnSignal()
        {
            Preview.ShowState(Entry.NoSignal, Entry.NoData);
        }
    }

    public class PreviewBindName
    {
        public string Name;
        public FDExtPreview.Entry Entry;
        public PreviewBindEntry Bind;

        /// <summary>
        /// On lookup failure, shows the error image with a tooltip of the friendly name and error,
        /// and creates no binding.
        /// </summary>
        public PreviewBindName(string name, string friendly, PreviewWithSoundIndicator preview)
        {
            Name = name;

            TransString error;
            if (FDExtPreview.Instance.FindInput(name, out Entry, out error))
            {
                Bind = new PreviewBindEntry(preview, Entry);
            }
            else
            {
                preview.Image.Trans().ToolTip = TransString.JoinLines(friendly, error);
                preview.Image.Source = ErrorImage.Instance;
            }

            // Resets the sound indicator to a single zero level in both cases.
            preview.Indicator.Bars.SetLevels(new double[1]);
        }

        public void Close()
        {
            if (Bind != null)
                Bind.Close();
        }
    }

    /// <summary>
    /// Anonymous, pagefile-backed memory section mapped into this process. Its handle backs the WPF
    /// bitmap, and its address is written by the capture reads.
    /// </summary>
    public class MemorySection
    {
        private IntPtr _Section;
        private IntPtr _Address;
        private uint _Size;

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr CreateFileMapping(IntPtr hFile, IntPtr lpFileMappingAttributes, 
            uint flProtect, uint dwMaximumSizeHigh, uint dwMaximumSizeLow, 
            string lpName);


        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr MapViewOfFile(IntPtr hFileMappingObject, uint dwDesiredAccess,
            uint dwFileOffsetHigh, uint dwFileOffsetLow, uint dwNumberOfBytesToMap);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool UnmapViewOfFile(IntPtr hMap);


        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool CloseHandle(IntPtr hFile);

        private uint FILE_MAP_ALL_ACCESS = 0xF001F;
        private uint PAGE_READWRITE = 0x04;
        private IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        public MemorySection(uint size)
        {
            _Size = size;
            // Passing INVALID_HANDLE_VALUE creates a section not tied to a file. The high size
            // word is 0, so size is limited to a uint.
            _Section = CreateFileMapping(INVALID_HANDLE_VALUE, IntPtr.Zero, PAGE_READWRITE, 0, size, null);
            _Address = MapViewOfFile(Section, FILE_MAP_ALL_ACCESS, 0, 0, size);
        }

        /// <summary>
        /// Unmaps the view before closing the section handle.
        /// </summary>
        public void Dispose()
        {
            UnmapViewOfFile(_Address);
            CloseHandle(_Section);
        }

        public IntPtr Section { get { return _Section; } }
        public IntPtr Address { get { return _Address; } }
        public uint Size { get { return _Size; } }
    }

    public class InteropBitmapSection
    {
        public MemorySection Section;
        public System.Windows.Interop.InteropBitmap IBitmap;
        public Pixels Pixels;

        public InteropBitmapSection()
        {
        }

        public InteropBitmapSection(int w, int h)
        {
            SetSize(w, h);
        }

        /// <summary>
        /// The section is reused when it is already large enough, and only replaced when it grows.
        /// For example, 720 by 288 needs 829,440 bytes. A new bitmap and Pixels view are always
        /// built for the new size.
        /// </summary>
        public void SetSize(int w, int h)
        {
            var size = w * h * 4;
            if (Section == null || Section.Size < size)
            {
                if (Section != null)
                    Section.Dispose();
                Section = new MemorySection((uint)size);
            }

            // Pbgra32 with a stride of w*4 matches the BGRA layout that the capture reads write
            // into Pixels.
            IBitmap = (InteropBitmap)Imaging.CreateBitmapSourceFromMemorySection(Section.Section, w, h, PixelFormats.Pbgra32, w * 4, 0);
            Pixels = new Pixels(Section.Address, w, h);
        }

        public void Dispose()
        {
            Section.Dispose();
        }
    }

    public class Pixels
    {
        public enum Format
        {
            ARGB32,
            RGB32,
            RGB24,
            AYUV,
            YUY2,
            UYVY,
            NV12,
            YV12,
            IMC1,
            IMC3,
            IMC2,
            IMC4,
        }

        /// <summary>
        /// Bits per pixel, indexed by the Format value; the entries must stay in the same order as
        /// the enum.
        /// </summary>
        static int[] pBits =
        {
            32,32,24,32,
            16,16,
            12,12,
            16,16,
            12,12
        };

        public static int PixelBits(Format format)
        {
            return pBits[(int)format];
        }
        
        /// <summary>
        /// Packed formats up to UYVY get w times bits over 8; the rest get w, the luma row width.
        /// For example, 640 wide gives 1920 for RGB24 and 640 for NV12.
        /// </summary>
        public static int CalcStride(int w, Format format)
        {
            return format <= Format.UYVY ? w * PixelBits(format) / 8 : w;
        }
        /// <summary>
        /// For example, NV12 at 640 by 480 gives 640*480*12/8 = 460,800 bytes.
        /// </summary>
        public static int CalcSize(int w, int h, Format format)
        {
            return w * h * PixelBits(format) / 8;
        }


        private static IntPtr Add(IntPtr ptr, int add)
        {
            return new IntPtr(ptr.ToInt64()+add);
        }
        /// <summary>
        /// Clamps v into 0..max.
        /// </summary>
        private static int Bnd(int v, int max)
        {
            return Math.Max(0, Math.Min(max, v));
        } 


        /// <summary>
        /// View onto existing memory; Pixels never allocates or frees it.
        /// </summary>
        public IntPtr Ptr;
        public int W, H, Stride;

        public Pixels(IntPtr ptr, int w, int h, int stride)
        {
            Ptr = ptr;
            W = w;
            H = h;
            Stride = stride;
        }

        public Pixels(IntPtr ptr, int w, int h)
        {
            Ptr = ptr;
            W = w;
            H = h;
            Stride = W * 4;
        }

        public Pixels(IntPtr ptr, int w, int h, Format format)
        {
            Ptr = ptr;
            W = w;
            H = h;
            Stride = CalcStride(W, format);
        }

        /// <summary>
        /// Uses the absolute stride so that views with a negative stride, such as TopDown, still
        /// report a positive size.
        /// </summary>
        public int BufferSize()
        {
            return H * Math.Abs(Stride);
        }
        public IntPtr RowPtr(int y)
        {
            return Add(Ptr, y * Stride);
        }
        /// <summary>
        /// Assumes 4 bytes per pixel whatever format the stride came from.
        /// </summary>
        public IntPtr PixelPtr(int x, int y)
        {
            return Add(Ptr, y * Stride + x * 4);
        }
        /// <summary>
        /// Every other row from row 0, done by doubling the stride. For example, with H 576, the
        /// result has 288 rows.
        /// </summary>
        public Pixels UpperField()
        {
            return new Pixels(Ptr, W, H / 2, Stride * 2);
        }
        /// <summary>
        /// Same as UpperField but starting one row down.
        /// </summary>
        public Pixels LowerField()
        {
            return new Pixels(Add(Ptr, Stride), W, H / 2, Stride * 2);
        }
        /// <summary>
        /// Starts at the last row and steps backwards, which flips row order without copying.
        /// </summary>
        public Pixels TopDown()
        {
            return new Pixels(Add(Ptr, Stride*(H-1)), W, H, -Stride);
        }
        /// <summary>
        /// Clamps the rectangle into bounds. For example, with W 100, x 120 becomes 100 and w
        /// becomes 0, so an out-of-range request yields an empty view.
        /// </summary>
        public Pixels Rect(int x, int y, int w, int h)
        {
            x = Bnd(x, W);
            y = Bnd(y, H);
            w = Bnd(w, W - x);
            h = Bnd(h, H - y);
            return new Pixels(PixelPtr(x, y), w, h, Stride);
        }
        public Pixels LeftHalf()
        {
            return Rect(0, 0, W / 2, H);
        }
        public Pixels RightHalf()
        {
            // Uses W/2 for both the start and the width, so for an odd W the last column is left
            // out.
            return Rect(W / 2, 0, W / 2, H);
        }
        public Pixels TopHalf()
        {
            return Rect(0, 0, W, H / 2);
        }
        public Pixels BottomHalf()
        {
            return Rect(0, H / 2, W, H / 2);
        }


    }
}
