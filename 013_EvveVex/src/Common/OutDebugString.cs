/*
 * Sends text to the Windows debug output through kernel32 OutputDebugString, where an attached
 * debugger can read it. Format applies string.Format first.
 */
using System.Runtime.InteropServices;

namespace Common
{
    static public class OutDebugString
    {
        [DllImport("kernel32.dll")]
        static extern void OutputDebugString(string lpOutputString);

        static public void Write(string output)
        {
            OutputDebugString(output);
        }

        static public void Format(string format, params string[] args)
        {
            OutputDebugString(string.Format(format, args));
        }
    }
}
