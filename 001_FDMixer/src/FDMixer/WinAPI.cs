/*
 * Wraps the Kernel32 process-heap calls GetProcessHeap, HeapLock, HeapWalk and HeapUnlock. Heap
 * handles pass to callers as Int64 and are converted to IntPtr for each native call. Under Win32,
 * HeapWalk starts a walk when the entry's lpData is zero and otherwise continues from the entry
 * passed in, so one entry is reused across calls, usually between HeapLock and HeapUnlock. ZeroMem
 * resets an object's public fields through reflection.
 */
using System;
namespace FDMixer
{
  public class WinAPI
  {
    /// <summary>
    /// The values are Win32 bit flags that are tested against wFlags, so check them with a bitwise
    /// AND rather than equality.
    /// </summary>
    public enum PROCESS_HEAP_ENTRY_Flags : int
    {
      PROCESS_HEAP_REGION = 0x0001,
      PROCESS_HEAP_UNCOMMITTED_RANGE = 0x0002,
      PROCESS_HEAP_ENTRY_BUSY = 0x0004,
      PROCESS_HEAP_ENTRY_DDESHARE = 0x0020,
      PROCESS_HEAP_ENTRY_MOVEABLE = 0x0010
    }

    /// <summary>
    /// HeapWalk fills these fields through the ref parameter, so their order and widths set the
    /// layout that is marshalled to Kernel32.
    /// </summary>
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
    /// Heap handles are passed to Kernel32 as IntPtr; the wrappers keep Int64 for their callers.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("Kernel32.Dll", EntryPoint = "GetProcessHeap")]
    private static extern IntPtr GetProcessHeapNative();
    [System.Runtime.InteropServices.DllImport("Kernel32.Dll", EntryPoint = "HeapLock")]
    private static extern Boolean HeapLockNative(IntPtr hHeap);
    [System.Runtime.InteropServices.DllImport("Kernel32.Dll", EntryPoint = "HeapWalk")]
    private static extern Boolean HeapWalkNative(IntPtr hHeap, ref PROCESS_HEAP_ENTRY Entry);
    [System.Runtime.InteropServices.DllImport("Kernel32.Dll", EntryPoint = "HeapUnlock")]
    private static extern Boolean HeapUnlockNative(IntPtr hHeap);
    public static Int64 GetProcessHeap()
    {
      return GetProcessHeapNative().ToInt64();
    }
    public static Boolean HeapLock(Int64 hHeap)
    {
      // In a 32-bit process, new IntPtr(Int64) throws OverflowException when the value does not
      // fit, so the handle should come from GetProcessHeap in the same process.
      return HeapLockNative(new IntPtr(hHeap));
    }
    public static Boolean HeapWalk(Int64 hHeap, ref PROCESS_HEAP_ENTRY Entry)
    {
      return HeapWalkNative(new IntPtr(hHeap), ref Entry);
    }
    public static Boolean HeapUnlock(Int64 hHeap)
    {
      return HeapUnlockNative(new IntPtr(hHeap));
    }
    /// <summary>
    /// Sets each field returned by GetFields to its type's default: IntPtr.Zero, a fresh default
    /// value-type instance, or null for reference types.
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
