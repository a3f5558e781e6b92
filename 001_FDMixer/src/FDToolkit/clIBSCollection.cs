/*
 * Keeps a list of EvveVex.stIBS entries that are looked up by RegName or by size; AddIBS builds
 * and stores a new entry and returns its bitmap section.
 */
using System.Collections.Generic;

namespace FDToolkit
{
    /// <summary>
    /// Collection of InteropBitmapSection
    /// </summary>
    class clIBSCollection
    {
        public List<EvveVex.stIBS> IBSList = new List<EvveVex.stIBS>();

        public EvveVex.stIBS GetIBS(int H, int W, string RegName = "")
        {
            EvveVex.stIBS obj;

            // A non-empty RegName means H and W are ignored; either branch returns the first match
            // in insertion order, or null if none matches.
            if (RegName != "")
            {
                foreach (var item in IBSList)
                {
                    obj = item;
                    if (RegName == obj.RegName) return obj;
                }
                return null;
            }
            else
            {
                foreach (var item in IBSList)
                {
                    obj = item;
                    if (obj.h == H && obj.w == W) return obj;
                }
                return null;
            }
        }

        public System.Windows.Interop.InteropBitmapSection AddIBS(int w, int h, string RegName = null)
        {
            EvveVex.stIBS ind = new EvveVex.stIBS(w, h, RegName);
            // Duplicates are not checked, so GetIBS never returns a later entry that shares an
            // earlier one's name or size.
            IBSList.Add(ind);
            return ind.ibs;
        }

    }
}
