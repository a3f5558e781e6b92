/*
 * Code-behind for a WPF settings window whose XAML binds to four dependency properties: a XAML
 * file path, a database address and two flags. The constructor makes the window the data context
 * of its main grid, so those bindings read and write these properties. The browse button lets the
 * user pick a .xaml file and stores its path in XamlFile. If a plugin has been assigned, it then
 * runs the plugin's XAML check and shows the collected results in a child window. OK and Cancel
 * only set the dialog result, and the caller reads the properties afterwards.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Microsoft.Win32;
using TitlePluginsInterfaces;

namespace PlayerInfoPluginNS
{
    /// <summary>
    /// PlayerInfoConfigDialog interaction logic
    /// </summary>
    public partial class PlayerInfoConfigDialog : Window
    {
        /// <summary>
        /// The registered defaults are an empty string for the two text values and false for the
        /// two flags, so an untouched dialog reads back empty text rather than null.
        /// </summary>
        public static readonly DependencyProperty XamlFileProperty = DependencyProperty.Register("XamlFile", typeof(string), typeof(PlayerInfoConfigDialog), new PropertyMetadata(""));
        public static readonly DependencyProperty DatabaseAddrProperty = DependencyProperty.Register("DatabaseAddr", typeof(string), typeof(PlayerInfoConfigDialog), new PropertyMetadata(""));
        public static readonly DependencyProperty UseDefaultXamlProperty = DependencyProperty.Register("UseDefaultXaml", typeof(bool), typeof(PlayerInfoConfigDialog), new PropertyMetadata(false));
        public static readonly DependencyProperty ShowPreviewProperty = DependencyProperty.Register("ShowPreview", typeof(bool), typeof(PlayerInfoConfigDialog), new PropertyMetadata(false));

        public string XamlFile
        {
            get { return (string)GetValue(XamlFileProperty); }
            set { SetValue(XamlFileProperty, value); }
        }
        public string DatabaseAddr
        {
            get { return (string)GetValue(DatabaseAddrProperty); }
            set { SetValue(DatabaseAddrProperty, value); }
        }
        public bool UseDefaultXaml
        {
            get { return (bool)GetValue(UseDefaultXamlProperty); }
            set { SetValue(UseDefaultXamlProperty, value); }
        }
        public bool ShowPreview
        {
            get { return (bool)GetValue(ShowPreviewProperty); }
            set { SetValue(ShowPreviewProperty, value); }
        }

        /// <summary>
        /// Optional: when it is left null, picking a file in the browse handler only stores the
        /// path and skips the XAML check.
        /// </summary>
        private PlayerInfoPlugin _plugin = null;
        public PlayerInfoPlugin Plugin
        {
            get { return _plugin; }
            set { _plugin = value; }
        }
        public PlayerInfoConfigDialog()
        {
            InitializeComponent();
            mainGrid.DataContext = this;
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Filter = "XAML file|*.xaml";
                dlg.CheckFileExists = true;
                dlg.CheckPathExists = true;
                if (!String.IsNullOrEmpty(XamlFile))
                {
                    // Pre-selects the current path in the picker, with forward slashes turned into
                    // the platform separator. The start directory comes from resolving the path,
                    // which may be relative, against the current working directory.
                    dlg.FileName = XamlFile.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                    dlg.InitialDirectory = Path.GetDirectoryName(Path.GetFullPath(XamlFile));
                }

                if (dlg.ShowDialog() == true)
                {
                    XamlFile = dlg.FileName;
                    if (Plugin != null)
                    {
                        List<AbsentElementDesc> coll = new List<AbsentElementDesc>();
                        PluginState state;
                        try
                        {
                            // The check's out state is discarded, and only the list handed to the
                            // result window is used. A failure here shows its own message box, but
                            // XamlFile already holds the newly picked path.
                            Plugin.CheckXAML(XamlFile, coll, out state);
                            Window window = new CheckingResultWindow(coll, XamlFile);
                            window.Owner = this;
                            window.ShowDialog();
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult makes ShowDialog return true to the caller, which then reads
            // the bound properties.
            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

    }
}
