/*
 * Describes a window type with flags for restore, service and dummy windows. For a given window
 * class it creates save infos that are registered with AppWindows.
 */
using System;
using System.Windows;

namespace EvveVex
{
    public class WindowTypeInfo : TypeInfo<Window, WindowTypeInfo>
    {
        public Flags TypeFlags;

        public struct Flags
        {
            public bool IsRestore;
            public bool IsService;
            public bool IsDummy;

            public static readonly Flags None = new Flags();
            public static readonly Flags Restore = new Flags() { IsRestore = true };
            /// <summary>
            /// Dummy also sets IsRestore.
            /// </summary>
            public static readonly Flags Dummy = new Flags() { IsRestore = true, IsDummy = true };
            public static readonly Flags Service = new Flags() { IsService = true };
        }
    }

    public class WindowTypeInfo<T> : WindowTypeInfo where T : Window
    {
        public WindowTypeInfo()
        {
            SetType(typeof(T));
        }

        public WindowSaveInfo<T> NewWindow(string name = null)
        {
            var wsi = new WindowSaveInfo<T>(this, name);
            // Registered before it is returned, so the caller gets an entry that AppWindows
            // already knows.
            AppWindows.Instance.AddSaveInfo(wsi);
            return wsi;
        }
    }
}
