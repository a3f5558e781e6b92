/*
 * Picks the UI culture among those that have satellite resource folders next to the program. The
 * constructor reads the last used culture from the registry, enumExistingCulture lists the usable
 * cultures and falls back to the first of them when the stored one is not among them, and the
 * finalizer writes the current culture back. App calls enumExistingCulture before reading
 * CurrCulture and exits when it returns false.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using System.Windows;

namespace ZendeTia
{
    public class CultureMgr
    {
        private static string s_registryConfigPath = @"HKEY_CURRENT_USER\Software\BelnoTia\ZendeTia";
        
        public List<CultureInfo> CultureInfoLst
        {
            get { return m_cultureInfoLst; }
        }
        private List<CultureInfo> m_cultureInfoLst = new List<CultureInfo>();
        
        public CultureInfo CurrCulture
        {
            get { return m_currCulture; }
        }       
        /// <summary>
        /// Default kept when the registry holds no culture or holds "en".
        /// </summary>
        private CultureInfo m_currCulture = new CultureInfo("en");

        /// <summary>
        /// Selects by NativeName, ignoring case, and only among the enumerated cultures; when
        /// nothing matches it returns false and the current culture stays.
        /// </summary>
        public bool setCurrCulture(string culture)
        {
            foreach (CultureInfo cultureInfo in m_cultureInfoLst)
            {
                if (String.Compare(cultureInfo.NativeName, culture, true) == 0)
                {
                    m_currCulture = cultureInfo;
                    return true;
                }
            }
            return false;
        }

        public CultureMgr()
        {
            // Registry.GetValue returns null when the key is missing and "en" when only the value
            // is missing; a name CultureInfo does not know makes its constructor throw here.
            string culture = (string)Registry.GetValue(s_registryConfigPath, "Culture", "en");
            if (culture != null && string.Compare(culture, m_currCulture.Name) != 0)
            { 
                m_currCulture = new CultureInfo(culture);
            }            
        }

        /// <summary>
        /// Stores the current culture's name for the next start when the object is finalised.
        /// </summary>
        ~CultureMgr()
        {
            Registry.SetValue(s_registryConfigPath, "Culture", m_currCulture.Name);
        }  
      
        //Enumerate existed culture in sub folders of current application
        public bool enumExistingCulture()
        {
            m_cultureInfoLst.Clear();

            // Changing the extension to "" leaves a trailing dot, which the next line removes,
            // giving the executable's path without its extension.
            // Under Mono the main module is the runtime itself, so the program's own file is used.
            string exeFullPath = Path.ChangeExtension(Type.GetType("Mono.Runtime") == null ? Process.GetCurrentProcess().MainModule.FileName : typeof(CultureMgr).Assembly.Location, "");
            exeFullPath = exeFullPath.Substring(0,exeFullPath.Length - 1);
            string appPath = Path.GetDirectoryName( exeFullPath );

            // A subfolder counts when its name is a valid culture name, such as "de", and it holds
            // exactly one file named after the program with ".resources.dll" appended. Folders
            // whose names are not cultures throw in the CultureInfo constructor and are passed
            // over by the empty catch.
            foreach (var appSubFolder in Directory.GetDirectories(appPath))
            {
                try
                {
                    DirectoryInfo directoryInfo = new DirectoryInfo(appSubFolder);
                    CultureInfo cultureInfo = new CultureInfo(directoryInfo.Name);
                    FileInfo[] localCultureFiles = directoryInfo.GetFiles(Path.GetFileNameWithoutExtension(exeFullPath) + ".resources.dll");
                    if (localCultureFiles.Length == 1)
                    {
                        m_cultureInfoLst.Add(cultureInfo);
                    }
                }
                catch { }
            }
            if (m_cultureInfoLst.Count == 0)
                return false;

            foreach(var cultureInfo in m_cultureInfoLst)
            {
                if(String.Compare(cultureInfo.Name, m_currCulture.Name) == 0)
                {
                    return true;
                }
            }
            // The stored culture has no folder, so the culture of the first folder found, in
            // GetDirectories order, is used.
            m_currCulture = m_cultureInfoLst[0];

            return true;
        }                     
    }        
}
