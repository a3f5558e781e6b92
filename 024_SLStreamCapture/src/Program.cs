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
            MainForm.This = new MainForm();
            Application.Run(MainForm.This);
        }
    }
}
