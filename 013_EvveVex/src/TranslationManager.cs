using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace EvveVex
{
    /// <summary>
    /// The translations on offer: each subfolder of Folder (by default "Languages" beside the
    /// program) named after a culture, such as "de" or "ru-RU", holds translation files (*.xml,
    /// read by Translation.SetTranslation). The first entry, with the empty name, is the texts as
    /// written in the code.
    /// </summary>
    public static class TranslationManager
    {
        public class TranslationInfo
        {
            public string Name;
            public string Native;
            public string English;
            public bool Region;   // a country variant of a language
            public string Folder;
        }

        public static string Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages");

        public static readonly TranslationInfo Default = new TranslationInfo { Name = "", Native = "(default)", English = "(default)" };

        public static List<TranslationInfo> Translations = new List<TranslationInfo> { Default };

        public static TranslationInfo CurrentTranslation = Default;

        /// <summary>
        /// Lists the language folders again; folders whose name is no culture are skipped.
        /// </summary>
        public static void ReBuildTranslations()
        {
            var list = new List<TranslationInfo> { Default };
            if (Directory.Exists(Folder))
                foreach (var dir in Directory.GetDirectories(Folder).OrderBy(t => t, StringComparer.OrdinalIgnoreCase))
                {
                    CultureInfo ci;
                    try
                    {
                        ci = CultureInfo.GetCultureInfo(Path.GetFileName(dir));
                    }
                    catch (CultureNotFoundException)
                    {
                        continue;
                    }
                    var old = Translations.FirstOrDefault(t => t.Name == ci.Name);
                    list.Add(old ?? new TranslationInfo { Name = ci.Name, Native = ci.NativeName, English = ci.EnglishName, Region = !ci.IsNeutralCulture, Folder = dir });
                }
            Translations = list;
            if (!Translations.Contains(CurrentTranslation))
                CurrentTranslation = Translations.FirstOrDefault(t => t.Name == CurrentTranslation.Name) ?? CurrentTranslation;
        }

        /// <summary>
        /// Loads the files of the named translation (null or "" is the default texts) and keeps
        /// the choice as the saved setting; an unknown name throws ArgumentException.
        /// </summary>
        public static void SetTranslation(string name)
        {
            name = name.NotNull();
            var info = Translations.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
            if (info == null)
            {
                ReBuildTranslations();
                info = Translations.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
            }
            if (info == null) throw new ArgumentException("Unknown translation: " + name);
            CurrentTranslation = info;
            AppTranslation.Instance.Name.Val = info.Name;
            Translation.SetTranslation(info.Folder == null ? null : Directory.GetFiles(info.Folder, "*.xml").OrderBy(t => t, StringComparer.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// The chosen translation as a saved setting, applied when the settings are loaded.
    /// </summary>
    public class AppTranslation : AppModule
    {
        public static readonly AppTranslation Instance = new AppTranslation();

        [AutoInit] public ItemString Name;

        public static string Translation
        {
            get { return Instance.Name.Val; }
            set { TranslationManager.SetTranslation(value); }
        }

        protected override void ApplyDataImpl()
        {
            base.ApplyDataImpl();
            if (Name.Val.IsEmpty()) return;
            try
            {
                TranslationManager.SetTranslation(Name.Val);
            }
            catch (ArgumentException)
            {
                // the saved language is no longer installed: keep the default texts
            }
        }
    }
}
