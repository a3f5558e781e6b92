/*
 * Provides a 32-bit-per-pixel bitmap whose pixels live in a block of memory that both WPF and
 * native code can address. MemorySection creates an unnamed file mapping backed by the paging file
 * and maps a read/write view of it. InteropBitmapSection sizes that section, wraps it in an
 * InteropBitmap and hands the same view address to Pixels.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Interop;
using System.Windows.Media;
using System.Runtime.InteropServices;

namespace FDToolkit {
    public class MemorySection : IDisposable {
        private IntPtr _Section;
        private IntPtr _Address;
        private uint _Size;
        [DllImport  ("kernel32.dll", SetLastError=true), SuppressMessage("Microsoft.Design", "CA1060:MovePInvokesToNativeMethodsClass")]
        private static extern IntPtr CreateFileMapping(IntPtr hFile,
            IntPtr lpFileMappingAttributes, uint flProtect, uint dwMaximumSizeHigh,
            uint dwMaximumSizeLow, string lpName);

        [DllImport  ("kernel32.dll", SetLastError=true)]
        private static extern IntPtr MapViewOfFile(IntPtr hFileMappingObject,
            uint dwDesiredAccess, uint dwFileOffsetHigh, uint dwFileOffsetLow,
            uint dwNumberOfBytesToMap);

        [DllImport  ("kernel32.dll", SetLastError=true)]
        private static extern bool UnmapViewOfFile(IntPtr hMap);

        [DllImport  ("kernel32.dll", SetLastError=true)]
        private static extern bool CloseHandle(IntPtr hFile);

        private readonly uint FILE_MAP_ALL_ACCESS = 983071;
        private readonly uint PAGE_READWRITE = 4;
        private readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        /// <summary>
        /// The high size word is 0, so the whole size comes from the 32-bit size argument.
        /// </summary>
        public MemorySection(uint size) {
            _Size = size;
            _Section = CreateFileMapping(INVALID_HANDLE_VALUE,
                IntPtr.Zero, PAGE_READWRITE, 0, size, null);
            _Address = MapViewOfFile(this.Section, FILE_MAP_ALL_ACCESS,
                0, 0, size);
        }

        /// <summary>
        /// The view is unmapped before the mapping handle is closed.
        /// </summary>
        public void Dispose() {
            UnmapViewOfFile(this._Address);
            CloseHandle(this._Section);
        }

        public IntPtr Section {
            get { return this._Section; }
        }

        public IntPtr Address {
            get { return this._Address; }
        }

        public uint Size {
            get { return this._Size; }
        }
    }
    public class InteropBitmapSection {
        public MemorySection Section;
        public InteropBitmap IBitmap;
        public Pixels Pixels;
        public InteropBitmapSection() {}
        public InteropBitmapSection(int w, int h) {
            SetSize(w, h);
        }
        public void SetSize(int w, int h) {
            int BufferSize = w * h * 4;
            // The section is replaced only when it is too small. For example, going from 1920x1080
            // (8,294,400 bytes) down to 1280x720 (3,686,400 bytes) keeps the larger section.
            if (Section == null || Section.Size < BufferSize) {
                if (Section != null) Section.Dispose();
                Section = new MemorySection((uint)BufferSize);
            }
            // A new bitmap is made on every call, with a stride of w*4 bytes and offset 0, so rows
            // sit back to back from the start of the section.
            IBitmap = (InteropBitmap)Imaging.CreateBitmapSourceFromMemorySection(
                Section.Section, w, h, PixelFormats.Pbgra32, w*4, 0);
            Pixels = new Pixels(Section.Address, w, h);            
        }

        /// <summary>
        /// Needs SetSize to have run first, since the parameterless constructor leaves Section
        /// null.
        /// </summary>
        public void Dispose() {
            Section.Dispose();
        }
    }
}
