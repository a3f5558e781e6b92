using System.Windows;

namespace RemultiplexerSimple
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The index of this remultiplexer instance (command line: RemultiplexerSimple.exe [index], 0 when absent).
        /// Graph names, task names and the settings key carry it, so several instances can share a server.
        /// </summary>
        public static int s_remuxerInd = 0;

        protected override void OnStartup(StartupEventArgs e)
        {
            if (e.Args.Length > 0)
            {
                int.TryParse(e.Args[0], out s_remuxerInd);
            }
            base.OnStartup(e);
        }
    }
}
