/*
 * The message side of the logger. Each static LogMessage registers under a module, group and name
 * tree. Every tree level carries its own category selection. DoSetTargetMask first lets LogTargets
 * assign target bits to categories, then walks the tree and ORs each level's bits into the
 * message. A message ends up enabled exactly when some target is reachable. Events for enabled
 * messages are queued to the manager's thread, which dispatches them to the matching targets.
 */
using System.Threading;

namespace EvveVex // begin Logger
{
    public static class LogManager
    {
        public static MessageManager Manager = new MessageManager();
    
        public class MessageEntry : Item
        {
            [AutoInit]
            public LogCategories Categories = new LogCategories();

            public LogMessage Message;

            public MessageEntry()
            {
            }

            /// <summary>
            /// The entry's fixed categories are the message's own ones. Setting Str to null
            /// re-parses the selection so that they are applied right away.
            /// </summary>
            public void SetMessage(LogMessage message)
            {
                Message = message;
                Categories.Fixed = message.Categories;
                // Applies the message's own categories; saved settings loaded later add to them.
                Categories.Str = null;
            }

            /// <summary>
            /// The final mask for one message is everything inherited from module and group plus
            /// this entry's own categories.
            /// </summary>
            public void SetMask(long mask, bool urgent)
            {
                Categories.GetMask(ref mask, ref urgent);

                Message.SetMask(mask, urgent);
            }
        }

        public class MessageGroup : ItemMatchList<MessageEntry>
        {
            [AutoInit]
            public LogCategories Categories = new LogCategories();

            public void SetMask(long mask, bool urgent)
            {
                Categories.GetMask(ref mask, ref urgent);

                foreach (var item in this)
                    item.SetMask(mask, urgent);
            }
        }

        public class MessageModule : ItemMatchList<MessageGroup>
        {
            [AutoInit]
            public LogCategories Categories = new LogCategories();

            public void SetMask(long mask, bool urgent)
            {
                Categories.GetMask(ref mask, ref urgent);

                foreach (var item in this)
                    item.SetMask(mask, urgent);
            }
        }

        public class MessageModules : ItemMatchList<MessageModule>
        {
            [AutoInit]
            public LogCategories Categories = new LogCategories();

            public MessageModules()
            {
            }

            /// <summary>
            /// These cache the last module and group used. Consecutive registrations from the same
            /// declaring type skip the lookups.
            /// </summary>
            MessageModule LastModule = null;
            MessageGroup LastGroup = null;

            public MessageEntry GetEntry(
                string module, string group, string name)
            {
                if (LastModule == null || LastModule.Str != module)
                {
                    LastModule = this.FindOrCreate(module);
                    // A new module invalidates the cached group, even when the group name is the
                    // same.
                    LastGroup = null;
                }

                if (LastGroup == null || LastGroup.Str != group)
                {
                    LastGroup = LastModule.FindOrCreate(group);
                }

                // A new entry is created and added on every call, without checking for an existing
                // name.
                MessageEntry entry = new MessageEntry() { Str = name };

                LastGroup.Add(entry);

                return entry;
            }

            /// <summary>
            /// The root level starts from an empty mask and urgent false. Every level below adds to
            /// it.
            /// </summary>
            public void SetMask()
            {
                long mask = 0;
                bool urgent = false;

                Categories.GetMask(ref mask, ref urgent);

                foreach (var item in this)
                    item.SetMask(mask, urgent);
            }
        }


        public class Event : LogEvent
        {
            public LogMessage LogMessage;

            /// <summary>
            /// Copies location, message text and urgency from the message when the event is
            /// created.
            /// </summary>
            public Event(Event parent, LogMessage message)
                : base(parent)
            {
                LogMessage = message;

                Location = LogMessage.Location;

                Message = LogMessage.Message;

                Urgent = LogMessage.Urgent;
            }

            public Event Close()
            {
                // The close event has the open event as its parent, so its ParentDuration is the
                // time the span was open.
                return new Event(this, LogMessage) { Kind = KindEnum.Close };
            }

            public void Dispatch()
            {
                // Goes to every target whose bit appears in the message's current mask.
                LogTargets.Instance.Dispatch(this, LogMessage.TargetMask);
            }
        }

        public class MessageManager : AppModule
        {
            [AutoInit]
            public MessageModules Modules = new MessageModules();

            public Common.QueueThread Thread;

            public long LostCount;

            public MessageManager()
            {
                Thread = new Common.QueueThread(1000, ThreadPriority.Normal, false);
            }

            protected override void InitOverride()
            {
                // inicializace targetů hned na začátku

                LogTargets.Instance.Init();

                base.InitOverride();
            }

            protected override void ApplyDataImpl()
            {
                base.ApplyDataImpl();

                // Masks are computed before the thread starts, so the first queued events already
                // have their targets.
                DoSetTargetMask();

                Thread.Thread.Start(); // nastartování vlákna pro práci s logem
            }

            public override void ModuleFinish()
            {
                base.ModuleFinish();

                Thread.Shutdown();
            }

            public void Add(LogMessage message, string module, string group, string name)
            {
                Modules.GetEntry(module, group, name).SetMessage(message);
            }

            public void Add(Event mevent)
            {
                // Disabled messages never reach the queue.
                if (!mevent.LogMessage.Enabled)
                    return;

                // A null result from Add means the event was not queued, and it is counted as
                // lost.
                if (Thread.Add(mevent.Dispatch) == null)
                    LostCount++;
            }

            public void SetTargetMask()
            {
                // The mask rebuild is handed to the logging thread through Randevous instead of
                // running directly on the caller.
                Thread.Randevous(DoSetTargetMask);
            }

            void DoSetTargetMask()
            {
                // Category bits have to be assigned before Modules.SetMask reads them; in the
                // reverse order, messages would get stale masks.
                LogTargets.Instance.SetTargetMask();

                Modules.SetMask();
            }
        }
    }
}
