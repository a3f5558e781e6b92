/*
 * A named log category. Each static LogCategory field is notified of its declaring type and field
 * name. Its Str then becomes "Type.Field", and it joins the static Fixed list as a built-in
 * category. TargetMask gathers the bits of the log targets that select this category.
 */
using System.Collections.Generic;
using System.Linq;

namespace EvveVex // begin Logger
{
    // log categories
    public class LogCategory : Item, IStaticFieldNotify
    {
        [AutoInit]
        public Item<TransString> Title = new Item<TransString>();

        public bool IsFixed = false;
        public bool IsLocked = false;
        public bool Matched = false;

        internal long TargetMask = 0; // set directly from LogTargets 

        public LogCategory()
        {
        }

        public LogCategory(TransString title)
        {
            Title.Val = title;
        }

        /// <summary>
        /// Str becomes the declaring type and field joined by a dot, for example
        /// "LogCategory.Trace". The title gets the same notification.
        /// </summary>
        public void StaticFieldNotify(string assembly, string type, string name)
        {
            Str = type + '.' + name;

            Title.Val.StaticFieldNotify(assembly, type, name);

            Fixed.Add(this);
            IsFixed = true;
        }

        public static List<LogCategory> Fixed = new List<LogCategory>();

        /// <summary>
        /// Matched starts true because AppLogCategories places Urgent first itself.
        /// </summary>
        public static readonly LogCategory Urgent = new LogCategory("#Urgent") { Matched = true };
        public static readonly LogCategory Trace = new LogCategory("#Trace");
    }
}
