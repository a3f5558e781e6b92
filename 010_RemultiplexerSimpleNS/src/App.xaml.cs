using System.Windows;

namespace RemultiplexerSimple
{
    /// <summary>
    /// The index of this remultiplexer instance (command line: RemultiplexerSimple.exe [index], 0 when absent).
    /// Graph names, task names and the settings key carry it, so several instances can share a server.
    /// Kept apart from the WPF application class, so that DeviceManager's graph work loads without WPF (Mono).
    /// </summary>
    public static class App
    {
        public static int s_remuxerInd = 0;
    }

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class RemultiplexerApp : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            if (e.Args.Length > 0)
            {
                int.TryParse(e.Args[0], out App.s_remuxerInd);
            }
            base.OnStartup(e);
        }
    }
}
