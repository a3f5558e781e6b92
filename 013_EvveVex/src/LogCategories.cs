/*
 * A category selection that is saved as a comma-joined list of names. Parsing puts the Fixed
 * categories first, then adds the named categories that AppLogCategories can resolve. The list is
 * then written back, so the stored string is normalized.
 */
using System.Collections.Generic;
using System.Linq;

namespace EvveVex // begin Logger;
{
    public class LogCategories : Item
    {
        [AutoInit]
        public List<LogCategory> Categories = new List<LogCategory>();
        public LogCategory[] Fixed;

        public LogCategories()
        {
        }

        public void UpdateStr()
        {
            // This calls the base setter directly, because the override below would rebuild the
            // list and call back here without end.
            base.SetStr(Categories.Select(t => t.Str).CommaJoin());
        }

        protected override void SetStr(string value)
        {
            Categories.Clear();

            // Fixed categories are always part of the selection, even when the parsed string is
            // empty.
            if (Fixed != null) Categories.AddRange(Fixed);

            foreach (string name in value.CommaSplit())
            {
                LogCategory cat = AppLogCategories.GetCategory(name);

                // Names unknown to AppLogCategories are dropped silently.
                if (cat != null) Categories.Include(cat);
            }

            UpdateStr();
        }


        /// <summary>
        /// This only ever adds: target bits are OR-ed into mask and urgent is only ever set to
        /// true. Callers pass in the parent level's result, so selections accumulate down a
        /// hierarchy.
        /// </summary>
        public void GetMask(ref long mask, ref bool urgent)
        {
            foreach (LogCategory cat in Categories)
            {
                mask |= cat.TargetMask;

                if (cat == LogCategory.Urgent)
                    urgent = true;
            }
        }
    }
}
