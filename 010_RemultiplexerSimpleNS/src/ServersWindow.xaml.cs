/*
 * Modal dialog for picking one server name from the DeviceManager's list. A double-click on a
 * selection with a non-empty name stores it in ServerName and closes the dialog with DialogResult
 * true. Escape closes it with false. An empty server list closes the dialog as soon as it loads,
 * which ShowDialog reports as false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace RemultiplexerSimpleNS
{
    /// <summary>
    /// Interaction logic for ServersWindow.xaml
    /// </summary>
    public partial class ServersWindow : Window
    {
        private DeviceManager _deviceMgr;

        private string _serverName;
        public string ServerName
        {
            get
            {
                return _serverName;
            }
            set
            {
                _serverName = value;
            }
        }

        public ServersWindow(DeviceManager deviceMgr)
        {
            InitializeComponent();
            _deviceMgr = deviceMgr;
            // The list's bindings resolve against the manager.
            ServerList.DataContext = deviceMgr;
            if (!string.IsNullOrEmpty(_serverName))
            {
                ServerList.SelectedItem = _serverName;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (_deviceMgr.ServerNames.Count == 0)
            {
                this.Close();
            }
        }

        private void ServerList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ServerList.SelectedItem != null)
            {
                // The selected item's ToString is taken as the name; an empty name keeps the
                // dialog open.
                _serverName = ServerList.SelectedItem.ToString();
                if (!string.IsNullOrEmpty(_serverName))
                {
                    this.DialogResult = true;
                    this.Close();
                }
            }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.DialogResult = false;
                this.Close();
            }
        }
    }
}
