/*
 * Tests CultureMgr.enumExistingCulture, which lists the culture folders beside the program that
 * hold its satellite resources, and setCurrCulture. Each test first stores a culture in HKCU
 * through NewCultureMgr, then checks which culture the new instance settles on. The last test
 * moves the en and ru folders aside and restores them in finally, so a failure does not leave the
 * output folder broken.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;
using ZendeTia;

namespace ZendeTia.Tests
{
    /// <summary>
    /// The start's language choice: the culture folders beside the program (the satellites that
    /// the build ships, en and ru) and the culture saved in the registry.
    /// </summary>
    public class CultureMgrTests
    {
        private const string RegistryPath = @"HKEY_CURRENT_USER\Software\BelnoTia\ZendeTia";
        private readonly string _appDir = Path.GetDirectoryName(typeof(CultureMgr).Assembly.Location);

        private static CultureMgr NewCultureMgr(string savedCulture)
        {
            // Earlier instances write their culture to the registry when they are finalized.
            GC.Collect();
            // Waiting for finalizers makes those writes happen now, before the value is stored, so
            // a late finalizer cannot overwrite it.
            GC.WaitForPendingFinalizers();
            Registry.SetValue(RegistryPath, "Culture", savedCulture);
            return new CultureMgr();
        }

        [Fact]
        public void StartFindsTheShippedLanguagesAndKeepsTheSavedOne()
        {
            CultureMgr cultureMgr = NewCultureMgr("ru");

            Assert.True(cultureMgr.enumExistingCulture());
            // The names are sorted so the result does not depend on folder enumeration order.
            Assert.Equal(new[] { "en", "ru" }, cultureMgr.CultureInfoLst.Select(c => c.Name).OrderBy(n => n));
            Assert.Equal("ru", cultureMgr.CurrCulture.Name);
        }

        [Fact]
        public void SavedLanguageWithoutResourcesGivesWayToTheFirstFound()
        {
            CultureMgr cultureMgr = NewCultureMgr("de");

            Assert.True(cultureMgr.enumExistingCulture());
            // A saved culture with no folder falls back to the very instance at the head of the
            // list.
            Assert.Same(cultureMgr.CultureInfoLst[0], cultureMgr.CurrCulture);
        }

        [Fact]
        public void LanguageIsChosenByNativeNameOnly()
        {
            CultureMgr cultureMgr = NewCultureMgr("en");
            cultureMgr.enumExistingCulture();

            // The short name "ru" is refused and the culture stays en. The upper-cased native name
            // then passes, so the match ignores case.
            Assert.False(cultureMgr.setCurrCulture("ru"));
            Assert.Equal("en", cultureMgr.CurrCulture.Name);

            Assert.True(cultureMgr.setCurrCulture(new CultureInfo("ru").NativeName.ToUpper()));
            Assert.Equal("ru", cultureMgr.CurrCulture.Name);
        }

        [Fact]
        public void FoldersThatAreNoCultureOrLackTheProgramsResourcesDoNotCount()
        {
            string[] cultures = { "en", "ru" };
            string ukDir = Path.Combine(_appDir, "uk");
            foreach (string culture in cultures)
                Directory.Move(Path.Combine(_appDir, culture), Path.Combine(_appDir, culture + ".moved"));
            try
            {
                Directory.CreateDirectory(ukDir);
                // uk is a real culture but holds only another assembly's satellite, and the moved
                // folders named en.moved and ru.moved are not culture names.
                File.WriteAllText(Path.Combine(ukDir, "Other.resources.dll"), "");

                CultureMgr cultureMgr = NewCultureMgr("en");

                // With no valid folder the call returns false and leaves the list empty.
                Assert.False(cultureMgr.enumExistingCulture());
                Assert.Empty(cultureMgr.CultureInfoLst);
            }
            finally
            {
                Directory.Delete(ukDir, true);
                foreach (string culture in cultures)
                    Directory.Move(Path.Combine(_appDir, culture + ".moved"), Path.Combine(_appDir, culture));
            }
        }
    }
}
