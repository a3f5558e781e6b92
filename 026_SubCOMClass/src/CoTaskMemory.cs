using System;
using System.Runtime.InteropServices;

namespace SubCOMClass
{
    internal static class CoTaskMemory
    {
        // The name array comes from a COM method, so it goes back to the COM task allocator.
        public static unsafe void free(char** names)
        {
            Marshal.FreeCoTaskMem((IntPtr)names);
        }
    }
}
