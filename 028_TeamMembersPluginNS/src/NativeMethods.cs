using System;

namespace TeamMembersPluginNS
{
    internal static class NativeMethods
    {
        /// <summary>Copies len bytes from src to dst (the video frame into the bitmap's back buffer).</summary>
        public static unsafe void CopyMemory(IntPtr dst, IntPtr src, int len)
        {
            Buffer.MemoryCopy(src.ToPointer(), dst.ToPointer(), len, len);
        }
    }
}
