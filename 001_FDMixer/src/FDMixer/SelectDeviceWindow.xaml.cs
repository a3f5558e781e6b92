/*
 * Window for selecting a device that Cancel and the close button both only hide; closing is
 * cancelled so the same instance can be shown again.
 */
using System.Windows;
using System.Windows.Controls;

namespace FDMixer
{
    /// <summary>
    /// Interaction logic for SelectDeviceWindow.xaml
    /// </summary>
    public partial class SelectDeviceWindow : Window
    {
        public SelectDeviceWindow()
        {
            InitializeComponent();
            new EvveVex.WPFTranslation(this);
        }

        private void b_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Hide();
            e.Cancel = true;
        }
    }
}
