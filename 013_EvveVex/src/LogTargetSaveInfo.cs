/*
 * The saved configuration and runtime wrapper for one log target. Each target runs on its own
 * below-normal-priority queue thread. Open, Add and Close reach the created target only through
 * that thread. Valid gates event delivery, and any exception is kept in Error instead of being
 * thrown. SetMask receives this target's bit and ORs it into every category the target selects.
 */
using System;
using Common;
using System.Threading;

namespace EvveVex 
{
    public class LogTargetSaveInfo : SaveInfo<LogTarget, LogTargetTypeInfo, LogTargetSaveInfo>
    {
        [AutoInit]
        public LogCategories Categories = new LogCategories();
        
        public long TargetMask = 0; // vysledna maska generovaná z masek jednotlivých log categories a předávaná do logmanager v rámci setTargetMask

        Common.QueueThread Thread;

        public bool Valid = false;

        public Exception Error = null;

        public long LostCount = 0;

        public LogTargetSaveInfo()
        {
            Thread = new Common.QueueThread(1000, ThreadPriority.BelowNormal, false);
        }

        public LogTargetSaveInfo(LogTargetTypeInfo type, string name) : this()
        {
            SetTypeName(type, name);
        }

        protected override void ApplyDataImpl()
        {
            base.ApplyDataImpl();

            // The target item has to exist before the thread can run Open on it.
            CreateItem();

            Thread.Thread.Start();

            SetSettings();
        }

        public void SetSettings()
        {
            Thread.Randevous(DoSetSettings);
        }

        void DoSetSettings()
        {
            // Valid is cleared first, so a failed Open leaves the target disabled while events
            // keep arriving.
            Valid = false;

            try
            {
                CreatedItem.Open(Settings);

                Valid = true;
            }
            catch (Exception e) { Error = e; }
        }

        public void Add(LogEvent e)
        {
            // The event is queued for this target's thread; a null result counts the event as
            // lost.
            if (Thread.Add(() => DoAddEvent(e)) == null)
                LostCount++;
        }

        void DoAddEvent(LogEvent e)
        {
            // Events that arrive while the target is not open are dropped without counting.
            if (!Valid)
                return;

            try
            {
                // An exception while writing disables the target until the settings are applied
                // again.
                CreatedItem.Add(e);
            }
            catch (Exception excp) { Error = excp; Valid = false; }
        }

        public void Close()
        {
            // The close is queued behind pending events, then the thread is shut down, and only
            // then is the item released.
            Thread.Add(DoClose);
            Thread.Shutdown();
            CloseItem();
        }

        void DoClose()
        {
            try
            {
                CreatedItem.Close();
            }
            catch (Exception e) { Error = e; }

            Valid = false;
        }


        /// <summary>
        /// Example: a target with bit 4 that selects Trace sets bit 4 in Trace.TargetMask. OR-ing
        /// keeps bits set earlier by other targets.
        /// </summary>
        public void SetMask(long mask)
        {
            TargetMask = mask;
            // propagace masky k logcategories
            foreach (LogCategory cat in Categories.Categories)
                cat.TargetMask |= TargetMask;
        }
    }

    public class LogTargetSaveInfo<T> : LogTargetSaveInfo where T : LogTarget
    {
        public LogTargetSaveInfo(string name): base(LogTargetTypeInfo<T>.Instance, name)
        {
        }
    }
}
