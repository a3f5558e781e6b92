/*
 * Keeps a live trace of nested work scopes per thread in a fixed-size memory-mapped text file, so
 * the file shows what each thread is inside. DumpFile.Init maps the file and gives the main thread
 * the first of up to five stacks. Each thread class here takes another stack when constructed and
 * binds it to its own thread when its loop starts. A Dump scope calls Start on creation and Finish
 * on dispose. These write and then unmark one line of the thread's stack, and record the scope's
 * duration in a ring that LoopScan reads. Without a mapped file or a stack for the thread, all of
 * these do nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Common;
using EvveVex;
using Win32;

namespace SLCommonWork
    {
    /// <summary>
    /// Using-block scope: the level returned by Start is kept so that Dispose closes exactly that
    /// line and every deeper one.
    /// </summary>
    public class Dump : IDisposable
        {
        int Level;
        public Dump(string title)
            {
            Level = DumpFile.Start(title);
            }
        public void Dispose()
            {
            DumpFile.Finish(Level);
            }
        }
    }

namespace SLCommonWork
    {
    /// <summary>
    /// StepThread whose scopes go to its own stack. GetStack gives null before Init or once five
    /// stacks are taken, and then this thread's scopes are no-ops.
    /// </summary>
    public class DumpStepThread : StepThread
        {
        DumpFile.Stack Stack;
        public DumpStepThread(string name = null, ThreadPriority priority = ThreadPriority.BelowNormal) : base(name, priority)
            {
            Stack = DumpFile.GetStack((SM.New + "Thread " + name));
            }
        protected override void LoopStarted()
            {
            // Current is thread-static and the constructor runs on the creating thread, so the
            // stack is bound here, when the loop starts.
            DumpFile.SetStack(Stack);
            base.LoopStarted();
            }
        }
    }

namespace SLCommonWork
    {
    public class DumpFile
        {
        /// <summary>
        /// Each line is 64 bytes: up to 62 text bytes, then CR LF.
        /// </summary>
        const int strSize = 64;
        const int stackLines = 20;
        const int stackCount = 5;
        const int loopLimit = 50;
        /// <summary>
        /// Each stack spans stackLines + 2 = 22 lines: its name, a time line, up to 19 scope lines
        /// and one blank line. Five stacks therefore take 110 lines and 7040 bytes.
        /// </summary>
        static readonly int allLines = FirstLine(stackCount);
        static readonly int allSize = strSize * allLines;
        /// <summary>
        /// Set only after the mapping succeeds and cleared by Close. Every static entry point
        /// checks it, so Stack objects stop being used once the buffer is unmapped.
        /// </summary>
        static volatile bool Valid;
        public static string Error;
        [ThreadStatic]
        static Stack Current;
        static MemoryMappedFile MMFile;
        /// <summary>
        /// Number of stacks handed out, which is also the block index of the next one.
        /// </summary>
        static int Stacks;
        [StructLayoutAttribute(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct ByteBuffer
            {
            public IntPtr Buffer;
            unsafe byte* LineAddr(int line)
                {
                return (byte*)Buffer.ToPointer() + (line * strSize);
                }
            /// <summary>
            /// Fills a line with 62 spaces and CR LF, so the file reads as plain text lines.
            /// </summary>
            static unsafe void PrepareLine(byte* buf)
                {
                for (int i = 0; i < 62; i++)
                    buf[i] = (byte)' ';
                buf[62] = (byte)'\r';
                buf[63] = (byte)'\n';
                }
            /// <summary>
            /// Writes '# ', at most 56 chars (each cast to its low byte) and four spaces, up to 62
            /// bytes in all. The leading '#' marks an open scope.
            /// </summary>
            static unsafe void WriteLine(byte* buf, string text)
                {
                *buf++ = (byte)'#';
                *buf++ = (byte)' ';
                int count = Math.Min(text.Length, 56);
                for (int i = 0; i < count; i++)
                    buf[i] = (byte)text[i];
                buf += count;
                *buf++ = (byte)' ';
                *buf++ = (byte)' ';
                *buf++ = (byte)' ';
                *buf = (byte)' ';
                }
            /// <summary>
            /// Replaces the leading '#' with a space to mark the scope as finished; the title text
            /// stays.
            /// </summary>
            static unsafe void FinishLine(byte* buf)
                {
                *buf = (byte)' ';
                }
            /// <summary>
            /// Writes yyyy-MM-dd HH:mm:ss.fff and CR LF into the first 25 bytes. DateTime years
            /// never exceed 9999, so four digits always suffice.
            /// </summary>
            static unsafe void WriteTime(byte* buf, DateTime time)
                {
                int value = time.Year;
                *buf++ = (byte)(value / 1000 + '0');
                *buf++ = (byte)(value / 100 % 10 + '0');
                *buf++ = (byte)(value / 10 % 10 + '0');
                *buf++ = (byte)(value % 10 + '0');
                *buf++ = (byte)'-';
                value = time.Month;
                *buf++ = (byte)(value / 10 + '0');
                *buf++ = (byte)(value % 10 + '0');
                *buf++ = (byte)'-';
                value = time.Day;
                *buf++ = (byte)(value / 10 + '0');
                *buf++ = (byte)(value % 10 + '0');
                *buf++ = (byte)' ';
                value = time.Hour;
                *buf++ = (byte)(value / 10 + '0');
                *buf++ = (byte)(value % 10 + '0');
                *buf++ = (byte)':';
                value = time.Minute;
                *buf++ = (byte)(value / 10 + '0');
                *buf++ = (byte)(value % 10 + '0');
                *buf++ = (byte)':';
                value = time.Second;
                *buf++ = (byte)(value / 10 + '0');
                *buf++ = (byte)(value % 10 + '0');
                *buf++ = (byte)'.';
                value = time.Millisecond;
                *buf++ = (byte)(value / 100 + '0');
                *buf++ = (byte)(value / 10 % 10 + '0');
                *buf++ = (byte)(value % 10 + '0');
                *buf++ = (byte)'\r';
                *buf = (byte)'\n';
                }
            /// <summary>
            /// Blanks all 110 lines of the mapping, not just one stack's block.
            /// </summary>
            public unsafe void PrepareBuffer()
                {
                for (int i = 0; i < allLines; i++)
                    PrepareLine(LineAddr(i));
                }
            public unsafe void WriteTime(int line, DateTime time)
                {
                WriteTime(LineAddr(line), time);
                }
            public unsafe void WriteLine(int line, string text)
                {
                WriteLine(LineAddr(line), text);
                }
            public unsafe void FinishLine(int line)
                {
                FinishLine(LineAddr(line));
                }
            }
        static int FirstLine(int stack)
            {
            return (stackLines + 2) * stack;
            }
        public static void SetStack(Stack stack)
            {
            Current = stack;
            }
        public static int Start(string title)
            {
            if (Current == null)
                return 0;
            if (!Valid)
                return 0;
            return Current.Start(title);
            }
        public static void Finish(int level)
            {
            if (Current == null)
                return;
            if (!Valid)
                return;
            Current.Finish(level);
            }
        /// <summary>
        /// One ring slot: the title of a finished scope and its duration in milliseconds from
        /// Environment.TickCount.
        /// </summary>
        public class LoopItem
            {
            public string Title;
            public int StartTick;
            public int Duration;
            public void Start(string title)
                {
                Title = title;
                StartTick = Environment.TickCount;
                Duration = 0;
                }
            public void Finish()
                {
                Duration = Environment.TickCount - StartTick;
                }
            }
        /// <summary>
        /// One thread's block. FirstLine holds its name, FirstLine + 1 the time of the first scope,
        /// and scope level n is written at FirstLine + 1 + n.
        /// </summary>
        public class Stack
            {
            ByteBuffer Buffer;
            int FirstLine;
            int Lines;
            int LoopIndex;
            LoopItem[] Loop;
            bool LoopStarted;
            public Stack(string name, IntPtr buffer, int num)
                {
                Loop = new LoopItem[loopLimit];
                for (int i = 0; i < Loop.Length; i++)
                    Loop[i] = new LoopItem();
                Buffer.Buffer = buffer;
                // Only the first stack, created by Init, blanks the whole buffer.
                if (num == 0)
                    Buffer.PrepareBuffer();
                FirstLine = SLCommonWork.DumpFile.FirstLine(num);
                Buffer.WriteLine(FirstLine, name);
                }
            /// <summary>
            /// Returns the new level, from 1 to 19. With 19 levels open it returns 20, which Finish
            /// ignores, so deeper scopes are timed but not shown. Example: with nothing open, the
            /// first Start writes the time, puts the title at FirstLine + 2 and returns 1.
            /// </summary>
            public int Start(string title)
                {
                // Nested Starts overwrite the same ring slot. The slot therefore ends up holding
                // the scope finished first after it, which is the innermost one.
                Loop[LoopIndex].Start(title);
                LoopStarted = true;
                if (Lines >= stackLines - 1)
                    return stackLines;
                if (Lines == 0)
                    Buffer.WriteTime(FirstLine + 1, DateTime.Now);
                Lines++;
                Buffer.WriteLine(FirstLine + 1 + Lines, title);
                return Lines;
                }
            public void Finish(int level)
                {
                if (LoopStarted)
                    {
                    LoopStarted = false;
                    Loop[LoopIndex].Finish();
                    LoopIndex = (LoopIndex + 1) % Loop.Length;
                    }
                // Closing level n also drops every deeper level, since Lines becomes n - 1. Level
                // 0, such as the result of a no-op Start, and levels above Lines are ignored.
                if (level <= 0 || level > Lines)
                    return;
                Buffer.FinishLine(FirstLine + 1 + level);
                Lines = level - 1;
                }
            /// <summary>
            /// Walks the ring backwards from the newest entry over at most count slots, never more
            /// than 50. It keeps entries whose Duration is at least boundms. Unused slots have
            /// Duration 0, so a boundms of 0 or less includes them.
            /// </summary>
            public string LoopScan(int count, int boundms)
                {
                count = count.Minv(Loop.Length);
                int index = LoopIndex;
                SM sb = SM.New;
                while (count > 0)
                    {
                    index--;
                    if (index < 0)
                        index = Loop.Length - 1;
                    if (Loop[index].Duration >= boundms)
                        {
                        sb = sb + SM.NL + Loop[index].Title - Loop[index].Duration;
                        }
                    count--;
                    }
                return sb;
                }
            }
        public static string LoopScan(int count, int boundms)
            {
            if (Current == null)
                return null;
            if (!Valid)
                return null;
            return Current.LoopScan(count, boundms);
            }
        public static bool Init()
            {
            try
                {
                // A missing save folder is created; if that fails, Error is set and nothing is
                // mapped.
                if (!Directory.Exists(AppWork.SaveFolder))
                    Directory.CreateDirectory(AppWork.SaveFolder);
                }
            catch (Exception ex)
                {
                Error = ex.Message;
                return false;
                }
            // The mapping is sized for all five stacks from the start.
            MMFile = new MemoryMappedFile(NumberedFile.FreeName(AppWork.SaveFolder + "\\Dump.txt"), (uint)allSize);
            Error = MMFile.Error;
            if (!MMFile.Valid)
                return false;
            // Valid is set before GetStack, because GetStack refuses to hand out stacks while it
            // is false.
            Valid = true;
            SetStack(GetStack("Main thread"));
            return true;
            }
        /// <summary>
        /// Clears Valid so that later Start, Finish and LoopScan calls no longer reach the released
        /// buffer.
        /// </summary>
        public static void Close()
            {
            MMFile?.Close();
            Valid = false;
            }
        public static Stack GetStack(string name)
            {
            // Stacks are never handed back, so once five exist, threads created later get null and
            // record nothing.
            if (!Valid || MMFile == null || !MMFile.Valid || Stacks >= stackCount)
                return null;
            Stack stack = new Stack(name, MMFile.Buffer, Stacks);
            Stacks++;
            return stack;
            }
        }
    }

namespace SLCommonWork
    {
    /// <summary>
    /// NotifyThread whose queued actions show up in its own dump stack while they run.
    /// </summary>
    public class DumpNotifyThread : NotifyThread
        {
        DumpFile.Stack Stack;
        public DumpNotifyThread(string name = null, System.Threading.ThreadPriority priority = System.Threading.ThreadPriority.BelowNormal) : base(name, priority)
            {
            Stack = DumpFile.GetStack((SM.New + "Thread " + name));
            }
        protected override void LoopStarted()
            {
            DumpFile.SetStack(Stack);
            base.LoopStarted();
            }
        protected override void Execute(string action, Action execute)
            {
            // Each executed action is an open line titled with the thread name and action for as
            // long as it runs.
            using (new Dump(SM.New + "Thread " + Name + " execute " + action))
                {
                base.Execute(action, execute);
                }
            }
        protected override void Notify(string action, Action notify)
            {
            using (new Dump(SM.New + "Thread " + Name + " notify " + action))
                {
                base.Execute(action, notify);
                }
            }
        }
    }

namespace SLCommonWork
    {
    /// <summary>
    /// Adds the same per-action tracing to ConnectionThread. The notify scope wraps
    /// ConnectionThread.Notify, so notifications after an error or timeout stay suppressed.
    /// </summary>
    public class DumpConnectionThread : ConnectionThread
        {
        DumpFile.Stack Stack;
        public DumpConnectionThread(string name = null, System.Threading.ThreadPriority priority = System.Threading.ThreadPriority.BelowNormal) : base(name, priority)
            {
            Stack = DumpFile.GetStack((SM.New + "Thread " + name));
            }
        protected override void LoopStarted()
            {
            DumpFile.SetStack(Stack);
            base.LoopStarted();
            }
        protected override void Execute(string action, Action execute)
            {
            using (new Dump(SM.New + "Thread " + Name + " execute " + action))
                {
                base.Execute(action, execute);
                }
            }
        protected override void Notify(string action, Action notify)
            {
            using (new Dump(SM.New + "Thread " + Name + " notify " + action))
                {
                base.Notify(action, notify);
                }
            }
        }
    }
