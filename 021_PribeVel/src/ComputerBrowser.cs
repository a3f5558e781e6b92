/*
 * Opens the shell's folder browser limited to computers, starting at the network folder, and
 * returns the name of the computer the user picks. GetComputerName looks up the root item list and
 * allocates the buffer that the shell writes the display name into. It then runs the modal dialog
 * and frees each shell allocation in a finally block, whether the user picks a computer or
 * cancels.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace PribeVel
{
    /// <summary>
    /// The shell's "browse for computer" dialog, rooted at the network neighbourhood.
    /// </summary>
    public static class ComputerBrowser
    {
        private const int CSIDL_NETWORK = 0x0012;
        private const uint BIF_BROWSEFORCOMPUTER = 0x1000;
        private const int MAX_PATH = 260;

        /// <summary>
        /// Mirrors the shell's wide-character BROWSEINFO, so the field order must stay as it is;
        /// the Unicode charset marshals lpszTitle as a wide string.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct BROWSEINFO
        {
            public IntPtr hwndOwner;
            public IntPtr pidlRoot;
            public IntPtr pszDisplayName;
            public string lpszTitle;
            public uint ulFlags;
            public IntPtr lpfn;
            public IntPtr lParam;
            public int iImage;
        }

        [DllImport("shell32.dll")]
        private static extern int SHGetSpecialFolderLocation(IntPtr hwndOwner, int nFolder, out IntPtr ppidl);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHBrowseForFolder(ref BROWSEINFO lpbi);

        [DllImport("user32.dll")]
        private static extern IntPtr GetActiveWindow();

        /// <summary>
        /// Shows the dialog with the given title over the active window and returns the chosen
        /// computer's name, or "" when the user cancels.
        /// </summary>
        public static string GetComputerName(string title)
        {
            IntPtr pidlRoot;
            // If the lookup fails, a zero root makes the dialog start at the desktop.
            if (SHGetSpecialFolderLocation(IntPtr.Zero, CSIDL_NETWORK, out pidlRoot) != 0)
                pidlRoot = IntPtr.Zero;

            // 260 characters × 2 bytes = 520 bytes, the MAX_PATH-sized buffer the shell needs for
            // pszDisplayName.
            IntPtr displayName = Marshal.AllocCoTaskMem(MAX_PATH * sizeof(char));
            try
            {
                BROWSEINFO browseInfo = new BROWSEINFO();
                browseInfo.hwndOwner = GetActiveWindow();
                browseInfo.pidlRoot = pidlRoot;
                browseInfo.pszDisplayName = displayName;
                browseInfo.lpszTitle = title;
                browseInfo.ulFlags = BIF_BROWSEFORCOMPUTER;

                IntPtr pidl = SHBrowseForFolder(ref browseInfo);
                if (pidl == IntPtr.Zero)
                    return string.Empty;

                // Only the display name is needed. The returned item list is freed with the COM
                // task allocator, as are the root and the buffer.
                Marshal.FreeCoTaskMem(pidl);
                return Marshal.PtrToStringUni(displayName);
            }
            finally
            {
                Marshal.FreeCoTaskMem(displayName);
                if (pidlRoot != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(pidlRoot);
            }
        }
    }
}
