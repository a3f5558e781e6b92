/*
 * Entry point that migrates settings once, reads the command line and runs the main form. "/FIBA"
 * or "/F" in any case sets the FIBA flag, the first argument not starting with "/" becomes the
 * file name, and other arguments are ignored. The form is run again whenever the Language setting
 * changed while it was open, and an exception escaping the form ends the loop.
 */
using System;
using System.Windows.Forms;

namespace BriviTor
{
    static class Program
    {
        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        [STAThread]
        static void Main(string [] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            LoadFile.DoUpgrade(Properties.Settings.Default);
            int lang;
            do
            {
                // The language is captured before each run so the loop condition can detect a
                // change made inside the form.
                lang = Properties.Settings.Default.Language;
                try
                {
                    string FileName = "";
                    bool FIBA = false;
                    for (int i = 0; i < args.Length; i++)
                    {
                        if (String.Equals(args[i], "/FIBA", StringComparison.InvariantCultureIgnoreCase) || String.Equals(args[i], "/F", StringComparison.InvariantCultureIgnoreCase))
                        {
                            FIBA = true;
                        }
                        else
                        {
                            if (!args[i].StartsWith("/") && String.IsNullOrEmpty(FileName))
                            {
                                FileName = args[i];
                            }
                        }
                    }


                    Application.Run(new Form1(FileName, FIBA));
                }
                catch
                {
                    break;
                }
            }
            while (Properties.Settings.Default.Language != lang);
        }
    }
}
