/*
 * A WPF settings dialog whose properties read and write its controls directly; the caller fills
 * them before showing it and reads them after OK. Browsing for a template also checks it through
 * Plugin when one is set.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Win32;
using TitlePluginsInterfaces;

namespace TeamMembersPluginNS
{
    /// <summary>The plug-in's settings: template, database address, player limit, preview.</summary>
    public partial class TeamMembersPluginConfigDialog : Window
    {
        public TeamMembersPluginConfigDialog()
        {
            InitializeComponent();
        }

        public string XamlFile { get { return txtXamlFile.Text; } set { txtXamlFile.Text = value; } }
        /// <summary>
        /// IsChecked is a nullable bool, so only a checked box gives true.
        /// </summary>
        public bool UseDefaultXaml { get { return checkUseDefault.IsChecked == true; } set { checkUseDefault.IsChecked = value; } }
        public string DatabaseAddr { get { return txtDatabaseAddr.Text; } set { txtDatabaseAddr.Text = value; } }
        public bool ShowPreview { get { return checkShowPreview.IsChecked == true; } set { checkShowPreview.IsChecked = value; } }
        /// <summary>Used to check a chosen template.</summary>
        public TeamMembersPlugin Plugin { get; set; }

        private int _playersCount;
        /// <summary>Text that is not a number keeps the previous count.</summary>
        public int PlayersCount
        {
            get { int.TryParse(txtPlayersCount.Text, out _playersCount); return _playersCount; }
            set { _playersCount = value; txtPlayersCount.Text = value.ToString(); }
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The file must exist, and the current template, if any, is preselected.
                OpenFileDialog fileDialog = new OpenFileDialog();
                fileDialog.CheckFileExists = true;
                fileDialog.Filter = "XAML file|*.xaml";
                if (!string.IsNullOrEmpty(XamlFile))
                {
                    fileDialog.FileName = XamlFile;
                }
                if (fileDialog.ShowDialog(this) == true)
                {
                    // XamlFile takes the new path before the check, so it stays even when the
                    // check throws or reports missing elements.
                    XamlFile = fileDialog.FileName;
                    if (Plugin != null)
                    {
                        List<AbsentElementDesc> elements = new List<AbsentElementDesc>();
                        PluginState state;
                        // The returned state is not used here; the result window lists the
                        // elements CheckXAML reported and is shown modally, owned by this dialog.
                        Plugin.CheckXAML(XamlFile, elements, out state);
                        CheckingResultWindow crw = new CheckingResultWindow(elements, XamlFile);
                        crw.Owner = this;
                        crw.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure of the file dialog, the check or the result window is reported here,
                // and the dialog stays open.
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
