using System;
using System.IO;
using MMF = System.IO.MemoryMappedFiles;

namespace Win32
    {
    /// <summary>
    /// A file of a fixed size mapped into memory for writing: what is written at Buffer reaches
    /// the file even when the process dies.
    /// </summary>
    public class MemoryMappedFile
        {
        MMF.MemoryMappedFile File;
        MMF.MemoryMappedViewAccessor View;
        public string Error;
        public bool Valid;
        public IntPtr Buffer;
        public unsafe MemoryMappedFile(string file, uint size)
            {
            try
                {
                File = MMF.MemoryMappedFile.CreateFromFile(file, FileMode.Create, null, size);
                View = File.CreateViewAccessor(0, size);
                byte* ptr = null;
                View.SafeMemoryMappedViewHandle.AcquirePointer(ref ptr);
                Buffer = new IntPtr(ptr);
                Valid = true;
                }
            catch (Exception ex)
                {
                Error = ex.Message;
                Close();
                }
            }
        public void Close()
            {
            if (Valid)
                {
                View.Flush();
                View.SafeMemoryMappedViewHandle.ReleasePointer();
                }
            Valid = false;
            Buffer = IntPtr.Zero;
            View?.Dispose();
            File?.Dispose();
            View = null;
            File = null;
            }
        }

    public static class NumberedFile
        {
        /// <summary>
        /// The first of "name1.ext", "name2.ext", ... (Common.PathInfo.IncName) that does not exist yet.
        /// </summary>
        public static string FreeName(string file)
            {
            Common.PathInfo path = file;
            for (int n = 1; ; n++)
                {
                string name = path.IncName(n);
                if (!System.IO.File.Exists(name))
                    return name;
                }
            }
        }
    }
