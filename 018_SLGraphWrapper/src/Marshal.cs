namespace SLGraphWrapper
{
    /// <summary>
    /// Mono mend: the wrapper's calls to Marshal.ReleaseComObject resolve here. A COM object is
    /// released as before; any other object (the engine stand-in's managed objects, on which
    /// Marshal.ReleaseComObject throws) is left to the garbage collector.
    /// </summary>
    internal static class Marshal
    {
        public static int ReleaseComObject(object o)
        {
            if (!System.Runtime.InteropServices.Marshal.IsComObject(o))
                return 0;
            return System.Runtime.InteropServices.Marshal.ReleaseComObject(o);
        }
    }
}
