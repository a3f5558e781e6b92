/*
 * Items register themselves through StaticFieldNotify, which records the assembly, defaults Str to
 * type.name and appends the item to AppWork.Items. AppWork.Start later calls Init on each item
 * whose UseItem is set. Init runs InitOverride at most once per instance, and AppModule uses that
 * hook to join AppWork.Modules, the list Start then walks for ModuleInit.
 */
namespace EvveVex
{
    public class AppItem : SaveItem, IStaticFieldNotify
    {
        public bool UseItem;
        public string Assembly;

        bool Initialized;

        public AppItem()
        {
            UseItem = true;
        }

        /// <summary>
        /// Copies identity only; UseItem and Initialized keep their own values.
        /// </summary>
        public void InitFrom(AppItem item)
        {
            Assembly = item.Assembly;
            Str = item.Str;
        }

        public void StaticFieldNotify(string assembly, string type, string name)
        {
            Assembly = assembly;
            if (Str == null) Str = type + "." + name;
            // A repeated call appends the same item again; the Initialized flag in Init still
            // limits InitOverride to one run.
            AppWork.Items.Add(this);
        }

        public void Init()
        {
            if (Initialized) return;
            InitOverride();
            Initialized = true;
        }

        protected virtual void InitOverride()
        {
        }
    }

    public class AppModule : AppItem
    {
        public AppModule()
            : base()
        {
        }

        protected override void InitOverride()
        {
            base.InitOverride();
            AppWork.Modules.Add(this);
        }

        public virtual void ModuleInit()
        { }

        public virtual void ModuleFinish()
        { }
    }
}
