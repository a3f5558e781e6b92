using System.Runtime.CompilerServices;
using Common;

namespace EvveVex // begin Logger
{
    public class LogMessage : IStaticFieldNotify
    {
        public readonly TransString Message; // typ zprávy a přeložené texty v různých jazycích
        public readonly LogCategory[] Categories;

        public string Location = null;

        /// <summary>
        /// Maska cílů k nimž má vést zpráva.
        /// </summary>
        public long TargetMask = 0; 

        public bool Enabled = false;

        public bool Urgent = false;

        public LogMessage(TransString message, params LogCategory[] categories)
        {
            Message = message;
            Categories = categories;
        }

        public void StaticFieldNotify(string assembly, string type, string name)
        {
            // Location reads as assembly/type.name.
            Location = assembly + '/' + type + '.' + name;

            Message.StaticFieldNotify(assembly, type, name);

            // Static message fields register themselves in the module/group tree under their
            // assembly, type and field name.
            LogManager.Manager.Add(this, assembly, type, name);
        }

        public void SetMask(long mask, bool urgent)
        {
            TargetMask = mask;

            // Any non-zero mask enables the message; zero disables it.
            Enabled = mask != 0;

            Urgent = urgent;
        }

        // vytvoří formátovaný log z dodaných dat
        public TransString Format(params TransString[] list)
        {
            return TransString.Format(Message, list);
        }
    }
}
