/*
 * Startup routine: registers this assembly with AppInfo and resolves the default and settings
 * directories from a COM wrapper, with fallbacks. It then starts AppWork on the product's save
 * folder and merges the library's style dictionary into the running WPF application.
 */
using EvveVex;

namespace SLCommonWork
    {
    public static class CommonWork
        {
        public static string DefaultDirectory;
        public static string SettingsDirectory;
        public static void Start()
            {
            AppInfo.RegAssembly(typeof(CommonWork));
            ComWrappers.Com_SLDefaultDirectories dirs = new ComWrappers.Com_SLDefaultDirectories();
            // A null from the COM wrapper falls back to the C drive root.
            DefaultDirectory = dirs.GetDefaultDirectory() ?? "c:\\";
            SettingsDirectory = dirs.GetSettingsDirectory() ?? (AppInfo.AppUserDataFolder + "\\" + AppInfo.Company);
            string savefolder = SettingsDirectory + "\\" + AppInfo.ProductVariant;
            AppWork.Start(savefolder);
            // The library's styles (Style_BeamsButton of PropFile) for every window of the program.
            System.Windows.Application.Current?.Resources.MergedDictionaries.Add(new System.Windows.ResourceDictionary { Source = new System.Uri("/SLCommonWork;component/Styles.xaml", System.UriKind.Relative) });
            }
        }
    }
