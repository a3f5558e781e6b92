using System;
using System.Runtime.InteropServices;
using SLTitleHelperLib;

namespace SubCOMClass
{
    public sealed class clConvertFromCOM : IDisposable
    {
        int Index;                            //The next index in the array

        // Public declarations
        public int RegCount;

        unsafe char** pNames;

        public unsafe clConvertFromCOM()
        {
            pNames = null;
            Index = 0;
        }

        /// <summary>
        /// Takes the named regions of the ISLTitleIOSettings object behind the interface pointer:
        /// RegCount gets their count and GetNextName hands them out from the first; a list taken
        /// before is freed.
        /// </summary>
        public void GetNamedRegionsList(IntPtr pISLTitleIOSettings)
        {
            ReleaseNames();
            RegCount = 0;
            Index = 0;
            var settings = (ISLTitleIOSettings)Marshal.GetObjectForIUnknown(pISLTitleIOSettings);
            IntPtr names;
            int count;
            settings.GetNamedRegionsList(out names, out count);
            unsafe { pNames = (char**)names; }
            RegCount = count;
        }

        private void ReleaseNames() { unsafe { if (pNames != null) { CoTaskMemory.free(pNames); pNames = null; } } }

        public string GetNextName()
        {
            unsafe
            {
                int i;
                // RegCount must not exceed the entries in pNames; with no list, or once used up,
                // "" is returned.
                if ((pNames != null) && (Index < RegCount))
                {
                    i = Index;
                    Index = Index + 1;
                    // Each entry must be a null-terminated UTF-16 string; the copy stops at its
                    // first null char.
                    return new string(pNames[i]);
                }
                return "";
            }
        }

        protected void Dispose(bool disposing)
        {
            // Nulling pNames makes a second Dispose do nothing.
            if (disposing) { unsafe { if (pNames != null) { CoTaskMemory.free(pNames); pNames = null; } } }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
