// Stand-in for the graph engine's licence manager (COM SLGraphServiceLib.SLLicenceMgrClass).
// It holds no licences: nothing can be claimed, so components that need a licence never start.
using System;

namespace SLGraphServiceLib
{
    public class SLLicenceMgrClass : ISLLicenceMgr
    {
        public int GetCountLicence()
        {
            return 0;
        }

        public ISLLicence GetLicenceByIndex(int index)
        {
            throw new ArgumentOutOfRangeException("index", "No licence is installed.");
        }
    }
}
