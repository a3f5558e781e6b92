/*
 * The app-wide list of log categories, kept in a saved list. When saved data is applied, the list
 * is rebuilt in a fixed order. Urgent always comes first, then the built-in categories the saved
 * data mentioned, in saved order. Next come the built-in categories it did not mention, and last
 * any saved names that match no built-in category.
 */
using System.Collections.Generic;
using System.Linq;

namespace EvveVex // begin Logger
{
    public class AppLogCategories : AppModule
    {
        public static AppLogCategories Instance = new AppLogCategories();

        [AutoInit]
        public SaveItemList<LogCategory> Categories = new SaveItemList<LogCategory>();

        public AppLogCategories()
        {
        }

        protected override void ApplyDataImpl()
        {
            List<LogCategory> add = new List<LogCategory>();
            List<LogCategory> save = new List<LogCategory>();

            foreach (LogCategory cat in Categories)
            {
                LogCategory cfix;

                if (LogCategory.Fixed.Find(cat.Str, out cfix))
                {
                    // Matched marks a built-in category that is already placed, so a duplicate
                    // saved name adds it only once. Urgent starts out matched, so it is never
                    // appended after being put first.
                    if (!cfix.Matched)
                    {
                        cfix.Matched = true;
                        add.Add(cfix);
                    }
                }
                else
                {
                    save.Add(cat);
                }
            }

            Categories.Clear();

            Categories.Add(LogCategory.Urgent);

            Categories.AddRange(add);
            // Built-in categories absent from the saved data go after the saved ones, so new
            // categories appear even with old settings.
            Categories.AddRange(LogCategory.Fixed.Where(t => !t.Matched));

            Categories.AddRange(save);
        }

        /// <summary>
        /// Resets every category's target bits. LogTargets.SetTargetMask calls this before OR-ing
        /// in fresh bits.
        /// </summary>
        public void ClearTargetMask()
        {
            foreach (LogCategory cat in Categories)
                cat.TargetMask = 0;
        }

        public static LogCategory GetCategory(string name)
        {
            return Instance.Categories.Find(name);
        }
    }
}
