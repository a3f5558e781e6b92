using System;
using System.Threading;
using System.Windows;
using System.Security.Principal;
using Microsoft.Win32;

namespace ZendeTia
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public CultureMgr CultureMgr
        {
            get { return m_cultureMgr; }
        }
        private CultureMgr m_cultureMgr = new CultureMgr();

        public App()
        {
            System.Windows.Forms.Application.EnableVisualStyles();
        }

        [STAThread]
        static void Main()
        {
            App application = new App();

            // The culture list must be filled before the UI culture is set, so that an unavailable
            // saved culture has already been replaced by the first one found.
            if (!application.CultureMgr.enumExistingCulture())
            {
                MessageBox.Show("There is no any culture. The application will be closed", 
                                "RemoteOnAir", 
                                MessageBoxButton.OK, 
                                MessageBoxImage.Hand);
                return;
            }

            // Must be set before InitializeComponent and Run so that resources load in the chosen
            // language.
            Thread.CurrentThread.CurrentUICulture = application.CultureMgr.CurrCulture;
            // Error texts are also made on the communicators' worker threads, which keep the
            // system's UI culture.
            StringResources.Culture = application.CultureMgr.CurrCulture;
            
            application.InitializeComponent();            

            try
            {
                application.Run();
            }
            catch (Exception exc)
            {
                // If the exception comes before a main window exists, MainWindow is null and the
                // default caption is used instead.
                MessageBox.Show(exc.Message, application.MainWindow != null ? application.MainWindow.Title : "RemoteOnAir", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
    }
}
