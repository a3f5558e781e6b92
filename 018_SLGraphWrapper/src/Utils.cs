/*
 * Frees the unmanaged parts of an AMMediaType: the CoTaskMem format block when formatSize is
 * nonzero, and the COM reference in unkPtr. Each field is zeroed, so a second call does nothing.
 */
using System;

namespace SLGraphWrapper
{
    class Utils
    {
        public static void FreeAMMediaType(AMMediaType mediaType)
        {
            if (mediaType == null)
                return;
            if (mediaType.formatSize != 0)
            {
                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(mediaType.formatPtr);
                mediaType.formatSize = 0;
                mediaType.formatPtr = IntPtr.Zero;
            }
            if (mediaType.unkPtr != IntPtr.Zero)
            {
                System.Runtime.InteropServices.Marshal.Release(mediaType.unkPtr);
                mediaType.unkPtr = IntPtr.Zero;
            }
        }
    }
}
