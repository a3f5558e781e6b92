/*
 * Creates, on first use, a manual-reset event whose name is built from the application title and a
 * GUID chosen once per process. If the named event cannot be created, an unnamed one is kept
 * instead, but the same name is still returned. The static field keeps the handle alive.
 */
using System;
using System.Threading;

using EvveVex;
using Win32;

namespace SLCommonWork
    {
    public class GuardEvent
        {
        static string _Name = SM.New + AppInfo.DefaultTitle - Guid.NewGuid();
        static EventWaitHandle Event;
        public static string Name
            {
            get
                {
                if (Event == null)
                    {
                    try
                        {
                        Event=new EventWaitHandle(false, EventResetMode.ManualReset, _Name);
                        }
                    catch
                        {
                        Event=new EventWaitHandle(false, EventResetMode.ManualReset);
                        }
                    }
                return _Name;
                }
            }
        }
    }
