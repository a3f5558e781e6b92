namespace TellaNex
{
    /// <summary>
    /// Mono mend: the service's calls to Marshal.ReleaseComObject resolve here. A COM object is
    /// released as before; any other object (the stand-ins' managed objects, on which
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
