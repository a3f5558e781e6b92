/*
 * Holds the plugin's settings as WPF dependency properties (player count, XAML file path, database
 * address and a preview flag) and lets the user edit them in a modal dialog. The browse button
 * stores the chosen .xaml path in XamlFile. If a plugin object was assigned beforehand, the button
 * then asks that plugin to check the file and shows the missing elements in a result window. OK
 * and Cancel only set DialogResult and close, so the caller reads the properties after ShowDialog
 * returns true.
 */
using PlayersInfoPluginNS;
using System;
using System.Windows;
using System.IO;
using System.Collections.Generic;
using System.Windows.Markup;

namespace PlayersInfoPluginNS
{
    /// <summary>
    /// Interaction logic for PluginConfigDialog.xaml
    /// </summary>
    public partial class PluginConfigDialog : Window
    {
        /// <summary>
        /// Defaults to 2 until a value is set, so a caller that never assigns PlayersCount reads 2.
        /// </summary>
        static public readonly DependencyProperty PlayersCountProperty = DependencyProperty.Register("PlayersCount", typeof(int),
            typeof(PluginConfigDialog), new PropertyMetadata(2));
        public int PlayersCount
        { 
            get { return (int)GetValue(PlayersCountProperty); }
            set { SetValue(PlayersCountProperty, value); } 
        }

        static public readonly DependencyProperty XamlFileProperty = DependencyProperty.Register("XamlFile", typeof(string),
            typeof(PluginConfigDialog), new PropertyMetadata(string.Empty));
        public string XamlFile
        { 
            get { return (string)GetValue(XamlFileProperty); }
            set { SetValue(XamlFileProperty, value); } 
        }

        static public readonly DependencyProperty DatabaseAddrProperty = DependencyProperty.Register("DatabaseAddr", typeof(string),
            typeof(PluginConfigDialog), new PropertyMetadata(string.Empty));
        public string DatabaseAddr
        {
            get { return (string)GetValue(DatabaseAddrProperty); }
            set { SetValue(DatabaseAddrProperty, value); }
        }

        static public readonly DependencyProperty ShowPreviewProperty = DependencyProperty.Register("ShowPreview", typeof(bool),
            typeof(PluginConfigDialog), new PropertyMetadata(false));
        public bool ShowPreview
        {
            get { return (bool)GetValue(ShowPreviewProperty); }
            set { SetValue(ShowPreviewProperty, value); }
        }

        /// <summary>
        /// Stays null unless the caller assigns Plugin; while it is null, a browsed file is stored
        /// but never checked.
        /// </summary>
        PlayersInfoPlugin _plugin = null;
        public PlayersInfoPlugin Plugin
        {
            get { return _plugin; }
            set { _plugin = value; }
        }

        public PluginConfigDialog()
        {
            InitializeComponent();

            // Bindings inside mainGrid that name no source resolve against this window's
            // properties. mainGrid exists only after InitializeComponent, so this assignment must
            // come after it.
            mainGrid.DataContext = this;
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            //Browse for the xaml file to use
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "XAML file|*.xaml";

            //set the initial directory if the file already exists (tha value was already stored)
            if(!string.IsNullOrEmpty(XamlFile))
            {
                // A stored path may use forward slashes, so they are turned into the platform
                // separator before the path is handed to the file dialog.
                dlg.FileName = XamlFile.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                // GetDirectoryName returns an empty string for a bare file name, so the full path
                // is taken first and a name with no folder resolves against the current folder.
                dlg.InitialDirectory = Path.GetDirectoryName(Path.GetFullPath(XamlFile));
            }
            // ShowDialog returns a nullable bool, and only an explicit true means a file was
            // picked; false and null both leave XamlFile unchanged.
            if (dlg.ShowDialog() == true)
            {
                //display the filename in the textbox
                XamlFile = dlg.FileName;

                if (Plugin != null)
                {
                    List<TitlePluginsInterfaces.AbsentElementDesc> absents = new List<TitlePluginsInterfaces.AbsentElementDesc>();

                    TitlePluginsInterfaces.PluginState res;
                    try
                    {
                        // The check fills absents, which the result window then lists for the
                        // chosen file.
                        Plugin.CheckXAML(XamlFile, absents, out res);
                        TitlePluginsInterfaces.CheckingResultWindow wndChkRes = new TitlePluginsInterfaces.CheckingResultWindow(absents, XamlFile);
                        wndChkRes.Owner = this;
                        wndChkRes.ShowDialog();
                    }
                    catch(Exception ex)
                    {
                        // Errors from the check or from the result window are shown under this
                        // dialog's title; the newly chosen path stays in XamlFile either way.
                        MessageBox.Show(ex.Message , Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
