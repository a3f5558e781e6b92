// Stand-in for the wrapper's own interop declarations of the engine stream interface and the
// DirectShow media type it returns. They live here, in namespace SLGraphWrapper as the wrapper
// names them, so that the stand-in's streams implement the same type the wrapper casts to.
using System;
using System.Runtime.InteropServices;

namespace SLGraphWrapper
{
    public interface ISLStream
    {
        uint GetStreamPID();
        AMMediaType GetMediaType();
    }

    /// <summary>
    /// DirectShow AM_MEDIA_TYPE; the format block (formatPtr, formatSize) is CoTaskMem memory that
    /// the receiver frees.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class AMMediaType
    {
        public Guid majorType;
        public Guid subType;
        [MarshalAs(UnmanagedType.Bool)] public bool fixedSizeSamples;
        [MarshalAs(UnmanagedType.Bool)] public bool temporalCompression;
        public int sampleSize;
        public Guid formatType;
        public IntPtr unkPtr;
        public int formatSize;
        public IntPtr formatPtr;
    }
}
