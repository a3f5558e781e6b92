/*
 * Keeps a requested processor mask and applies the part of it that falls on CPUs this process may
 * use. Stored holds the full requested mask, including bits outside the usable set. Setting Stored
 * writes Actual to the process affinity. Actual falls back to the first usable CPU when the
 * overlap is empty.
 */
using System.Diagnostics;
using System;
using System.Runtime.ConstrainedExecution;
using Common;
using Win32;

namespace SLCommonWork
    {
    public class CPUAffinity
        {
        public static readonly int CPUCount = Environment.ProcessorCount;
        /// <summary>
        /// Example: with 4 processors the mask is 0b1111. At 64 or more, -1 is used, because a long
        /// shift by 64 wraps to a shift of 0.
        /// </summary>
        public static readonly long SysMask = Process.GetCurrentProcess().ProcessorAffinity.ToInt64() & (CPUCount >= 64 ? -1L : (1L << CPUCount) - 1);
        public static readonly long SysFirst=FirstBit(SysMask);
        /// <summary>
        /// -1 requests every CPU, so Actual starts out equal to SysMask.
        /// </summary>
        static long _Stored = -1;
        static long FirstBit(long value)
            {
            for (long bit = 1; bit != 0; bit <<= 1)
                {
                if ((bit & value) != 0)
                    return bit;
                }
            return 0;
            }
        public static long Stored
            {
            set
                {
                _Stored = value;
                Process.GetCurrentProcess().ProcessorAffinity = (IntPtr)Actual;
                }
            get
                {
                return _Stored;
                }
            }
        public static long Actual
            {
            set
                {
                // Replaces only the usable bits and keeps the rest. With SysMask 0b1111 and Stored
                // -1, setting 0b0010 stores ...11110010.
                Stored = (value & SysMask) | _Stored & ~SysMask;
                }
            get
                {
                long a= _Stored & SysMask;
                return a == 0 ? SysFirst : a;
                }
            }
        }
    }
