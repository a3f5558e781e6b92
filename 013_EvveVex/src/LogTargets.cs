/*
 * The factory and registry of log targets. It gives each target one bit in Saves order and routes
 * events by those bits. Before its own initialization it initializes the category list, and on
 * finish it closes every target.
 */
using Common;
using System.Security;

namespace EvveVex // begin Logger
{
    // Rozhraní pro výstupy (Targets) z logování pouad a kam bude log sáhat (Debug, soubory)

    public class LogTargets : AppFactory<LogTarget, LogTargetTypeInfo, LogTargetSaveInfo>
    {
        protected LogTargets()
            : base()
        {
            // Sets the OutDebug target type as the factory's dummy type info.
            TypeInfo<LogTarget, LogTargetTypeInfo>.Dummy = LogTargetTypeInfo<OutDebugLogTarget>.Instance;
        }

        protected override void InitOverride()
        {
            AppLogCategories.Instance.Init();

            base.InitOverride();
        }

        public override void ModuleFinish()
        {
            base.ModuleFinish();

            foreach (LogTargetSaveInfo save in Saves)
                save.Close();
        }

        public static LogTargetSaveInfo OutDebug = new LogTargetSaveInfo<OutDebugLogTarget>(null);

        public static LogTargets Instance = new LogTargets();

        public void SetTargetMask()
        {
            AppLogCategories.Instance.ClearTargetMask();

            // Bits are given out in Saves order. The first target gets 1, the second 2, the third
            // 4.
            long mask = 1;

            foreach(LogTargetSaveInfo save in Saves)
            { 
                save.SetMask(mask);
                mask <<= 1;
            }
        }

        public void Dispatch(LogEvent e, long targetmask)
        {
            foreach (LogTargetSaveInfo save in Saves)
                if ((save.TargetMask & targetmask) != 0)
                    save.Add(e);
        }
    }
}
