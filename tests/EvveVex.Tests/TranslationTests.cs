/*
 * Drives TranslationManager with language folders. Each test points TranslationManager.Folder at
 * its own temp folder, registers translatable texts as static fields with module, group and field
 * names, switches the language and checks the texts. The German file shipped next to the tests
 * checks real lookups. Generated files check how conflicting entries are settled by place, the
 * untranslated dump, how folders become languages and how a broken file is reported.
 * TransStringTests cover the '#' mark, equality and composed texts.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace EvveVex.Tests
{
    public class TranslationTests : IDisposable
    {
        /// <summary>
        /// A new folder per test instance; Dispose deletes only this folder, even when a test
        /// points TranslationManager.Folder elsewhere.
        /// </summary>
        readonly string Folder = Path.Combine(Path.GetTempPath(), "EvveVexLang" + Guid.NewGuid().ToString("N"));

        public TranslationTests()
        {
            TranslationManager.Folder = Folder;
        }

        public void Dispose()
        {
            // Switches back to the untranslated state so that no language carries over into the
            // next test.
            TranslationManager.SetTranslation("");
            if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
        }

        // A translation file as the Usage dump writes it: module, group, then entries named after
        // their field with Key, Default and Translation.
        void WriteFile(string language, string file, string module, string group, string name, string key, string translation)
        {
            // The language name is the name of a folder under Folder.
            var dir = Path.Combine(Folder, language);
            Directory.CreateDirectory(dir);
            // Values are pasted into attributes unescaped, so arguments must not contain quotes,
            // '<' or '&'; Default is written equal to the key.
            File.WriteAllText(Path.Combine(dir, file),
                "<item value=\"" + module + "\"><item value=\"" + group + "\">" +
                "<item value=\"" + name + "\" Key=\"" + key + "\" Default=\"" + key + "\" Translation=\"" + translation + "\" />" +
                "</item></item>");
        }

        static TransString Field(string text, string module, string group, string name)
        {
            // The implicit conversion from string reads the '#' mark, and StaticFieldNotify
            // registers the text as a use in the given module and group.
            TransString t = text;
            t.StaticFieldNotify(module, group, name);
            return t;
        }

        [Fact]
        public void ChosenLanguageTranslatesRegisteredTexts()
        {
            // the German file shipped with EvveVex
            TranslationManager.Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages");
            var trace = Field("#Trace", "EvveVex", "EvveVex.LogCategory", "Trace");
            var plain = Field("Trace", "EvveVex", "EvveVex.LogCategory", "tPlain");
            var composed = TransString.ConCat(trace, ":");
            int changed = 0;
            // Counts Changed notifications; the handler is removed in finally so it does not
            // outlive the test.
            Action count = () => changed++;
            Translation.Changed.Add(count);
            try
            {
                TranslationManager.SetTranslation("de");
            }
            finally
            {
                Translation.Changed.Remove(count);
            }

            // One language switch raises Changed exactly once.
            Assert.Equal(1, changed);
            // A null error text means the single German file loaded without error.
            Assert.Null(Translation.Dictionary.Files.Single().Error.Str);
            Assert.Equal("de", TranslationManager.CurrentTranslation.Name);
            Assert.Equal("de", AppTranslation.Translation);
            Assert.Equal("Ablaufverfolgung", trace.Translation);
            // The composed text translates its part and keeps ":" as it is.
            Assert.Equal("Ablaufverfolgung:", composed.Translation);
            Assert.Equal("Trace", trace.Default);
            // a text without the mark is never translated
            Assert.Equal("Trace", plain.Translation);
            // a translatable text made later, not registered, still finds the key
            Assert.Equal("Ablaufverfolgung", ((TransString)"#Trace").Translation);

            // The empty name returns to the untranslated texts.
            TranslationManager.SetTranslation("");
            Assert.Equal("Trace", trace.Translation);
        }

        [Fact]
        public void ConflictingDefinitionsAreSettledByPlace()
        {
            // Both files define the key "Save it", each for its own module and group, with
            // different translations.
            WriteFile("fr", "a.xml", "ModA", "ModA.View", "tSave", "Save it", "Enregistrer A");
            WriteFile("fr", "b.xml", "ModB", "ModB.View", "tSave", "Save it", "Sauver B");
            var inA = Field("#Save it", "ModA", "ModA.View", "tSave");
            // Same module as the first file but another group; the assert below shows that the
            // module alone picks file a's text.
            var inAOther = Field("#Save it", "ModA", "ModA.Other", "tSave2");
            var inB = Field("#Save it", "ModB", "ModB.View", "tSave");
            var elsewhere = Field("#Save it", "ModC", "ModC.View", "tSave");

            TranslationManager.SetTranslation("fr");

            Assert.Equal("Enregistrer A", inA.Translation);
            Assert.Equal("Enregistrer A", inAOther.Translation);
            Assert.Equal("Sauver B", inB.Translation);
            // no place matches: the first file's text
            Assert.Equal("Enregistrer A", elsewhere.Translation);
            // The key is held once in the dictionary and flagged as conflicting.
            Assert.True(Translation.Dictionary.Dictionary["Save it"].Conflict);
        }

        [Fact]
        public void UntranslatedDumpListsUsesWithoutTranslation()
        {
            WriteFile("es", "x.xml", "M", "M.G", "tDone", "Done", "Hecho");
            Field("#Done", "M", "M.G", "tDone");
            Field("#Nothing here", "M", "M.G", "tMissing");

            TranslationManager.SetTranslation("es");
            // UntranslatedSource lists registered uses that have no translation in the current
            // language; UsageSource lists all uses together with their translations.
            var dump = Translation.UntranslatedSource.Source;

            Assert.Contains("Nothing here", dump);
            Assert.DoesNotContain("Hecho", dump);
            Assert.Contains("Hecho", Translation.UsageSource.Source);
        }

        [Fact]
        public void LanguagesAreTheCultureFolders()
        {
            // Only names that parse as cultures count: "ru-RU" is kept and "not a culture" is
            // skipped.
            Directory.CreateDirectory(Path.Combine(Folder, "ru-RU"));
            Directory.CreateDirectory(Path.Combine(Folder, "not a culture"));

            TranslationManager.ReBuildTranslations();

            // The empty name comes first, as the untranslated entry.
            Assert.Equal(new[] { "", "ru-RU" }, TranslationManager.Translations.Select(t => t.Name));
            // "ru-RU" names a region, not only a language.
            Assert.True(TranslationManager.Translations[1].Region);
            // A name not found among the translations throws ArgumentException.
            Assert.Throws<ArgumentException>(() => TranslationManager.SetTranslation("xx-unknown"));
        }

        [Fact]
        public void BrokenFileIsListedWithItsError()
        {
            var dir = Path.Combine(Folder, "it");
            Directory.CreateDirectory(dir);
            // Truncated XML; switching to "it" still works, and the file is listed with its error.
            File.WriteAllText(Path.Combine(dir, "bad.xml"), "<item value=");

            TranslationManager.SetTranslation("it");

            var file = Translation.Dictionary.Files.Single();
            Assert.NotNull(file.Error.Str);
        }
    }

    public class TransStringTests
    {
        [Fact]
        public void MarkedLiteralIsTranslatableUnderItsText()
        {
            // The '#' mark is stripped, and the rest serves as both key and default text.
            TransString t = "#Hello";
            Assert.Equal("Hello", t.Key);
            Assert.Equal("Hello", t.Default);
            Assert.Equal("Hello", (string)t);
            TransString plain = "Hello";
            // Without the mark there is no key.
            Assert.Null(plain.Key);
            // Untranslatable keeps the '#' as part of the text.
            Assert.Equal("#x", TransString.Untranslatable("#x").Translation);
            // null converts to null in both directions.
            Assert.Null((TransString)(string)null);
            Assert.Null((string)(TransString)null);
        }

        [Fact]
        public void EqualityComparesTheShownText()
        {
            TransString a = "#Same";
            // Comparison with a string uses the shown text, without the mark.
            Assert.True(a == "Same");
            Assert.True(a.Equals("Same"));
            Assert.False(a == "Other");
            Assert.False(a == null);
            Assert.True((TransString)null == null);
        }

        [Fact]
        public void ComposedTextsFollowTheirParts()
        {
            TransString mb = "#MB";
            var size = TransString.ConCat("12", " ", mb);
            var joined = mb + " free";
            var fmt = TransString.Format("{0} of {1}", "3", mb);
            var inst = ((TransString)"#{0} files").Format(5);
            // TransString.None and null are left out, so the result is two lines, not four.
            var lines = TransString.JoinLines("one", TransString.None, null, "two");
            // TSM builds up a text, with NL adding a line break between the parts.
            TSM tsm = TSM.New + "a" + TSM.NL + mb;

            Assert.Equal("12 MB", size.Translation);
            Assert.Equal("MB free", (string)joined);
            Assert.Equal("3 of MB", fmt.Translation);
            Assert.Equal("5 files", inst.Translation);
            Assert.Equal("one\ntwo", lines.Translation);
            Assert.Equal("a\nMB", ((TransString)tsm).Translation);
        }
    }
}
