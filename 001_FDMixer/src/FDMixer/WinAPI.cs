using System;
namespace FDMixer
{
  public class WinAPI
  {
    public enum PROCESS_HEAP_ENTRY_Flags : int
    {
      PROCESS_HEAP_REGION = 0x0001,
      PROCESS_HEAP_UNCOMMITTED_RANGE = 0x0002,
      PROCESS_HEAP_ENTRY_BUSY = 0x0004,
      PROCESS_HEAP_ENTRY_DDESHARE = 0x0020,
      PROCESS_HEAP_ENTRY_MOVEABLE = 0x0010
    }

    public struct PROCESS_HEAP_ENTRY
    {
      public IntPtr lpData;
      public UInt32 cbData;
      public byte cbOverhead;
      public byte iRegionIndex;
      public UInt16 wFlags;
      public UInt32 dwCommittedSize;
      public UInt32 dwUnCommittedSize;
      public IntPtr lpFirstBlock;
      public IntPtr lpLastBlock;

    }
    /// <summary>
    /// Heap handles are declared as Int64 so they keep a full pointer width in both 32- and 64-bit
    /// processes.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("Kernel32.Dll")]
    public static extern Int64 GetProcessHeap();
    [System.Runtime.InteropServices.DllImport("Kernel32.Dll")]
    public static extern Boolean HeapLock(Int64 hHeap);
    [System.Runtime.InteropServices.DllImport("Kernel32.Dll")]
    public static extern Boolean HeapWalk(Int64 hHeap, ref PROCESS_HEAP_ENTRY Entry);
    [System.Runtime.InteropServices.DllImport("Kernel32.Dll")]
    public static extern Boolean HeapUnlock(Int64 hHeap);
    /// <summary>
    /// Sets each public field to its default by reflection. Called on a boxed struct, only the
    /// boxed copy changes, not the caller's variable.
    /// </summary>
    public static void ZeroMem(Object AnyStruct)
    {
      System.Reflection.FieldInfo[] filds = AnyStruct.GetType().GetFields();
      foreach (System.Reflection.FieldInfo fi in filds)
      {
        if (fi.FieldType == typeof(IntPtr))
        {
          fi.SetValue(AnyStruct, IntPtr.Zero);
        }
        else
        {
          fi.SetValue(AnyStruct, fi.FieldType.IsValueType ? Activator.CreateInstance(fi.FieldType) : null);
        }
      }
    }
  }
}
