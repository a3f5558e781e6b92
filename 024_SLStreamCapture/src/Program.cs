using System;
using System.Windows.Forms;

namespace SLStreamCapture
{
    static class Program
    {
        /// <summary>
        /// The main window is kept in MainForm.This: each schedule tab's control attaches its list
        /// handlers to it when it loads.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The graph client's WCF calls are made on this thread. Under Mono they get no reply
            // while WinForms' synchronization context is installed on it (they time out). The code
            // posts its own work with Invoke/BeginInvoke, so nothing else uses the context.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            MainForm.This = new MainForm();
            Application.Run(MainForm.This);
        }
    }
}
