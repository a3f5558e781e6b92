/*
 * The program's About window, a service-type window whose static type and save descriptors let the
 * app's window machinery create or re-show it. ShowAbout re-shows the About view if that view is
 * attached to this window's save info, and otherwise asks the save info to create a new window.
 */
using System;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows;
using Common;
using EvveVex;
namespace EvveVex // appcontrols
{
    /// <summary>
    /// Interaction logic for AboutBox.xaml
    /// </summary>
    public partial class AboutBox : Window
    {
        public static TransString TypeTitle = "#About program";
        public static WindowTypeInfo.Flags TypeFlags = WindowTypeInfo.Flags.Service;

        public static WindowSaveInfo SaveInfo = new WindowSaveInfo<AboutBox>(null);
        public static ViewSaveInfo About = new ViewSaveInfo<AboutView>(null, SaveInfo) { PositionTab = 0 };

        public AboutBox()
        {
            InitializeComponent();
            // Owned by the main window, so it stays above that window in WPF.
            Owner = Application.Current.MainWindow;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Common.WindowStyle.SetNoMinMaxButton(this);
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // The button only closes the window; nothing is returned to the caller.
            Close();
        }

        public static void ShowAbout()
        {
            if (About.WindowInfo == SaveInfo)
                About.Show();
            else
                SaveInfo.Create(true);
        }
    }
}
