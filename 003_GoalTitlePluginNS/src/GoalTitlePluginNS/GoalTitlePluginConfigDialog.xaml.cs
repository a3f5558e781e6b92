/*
 * Lets the user edit the goal title's settings through text boxes and check boxes. Each setting is
 * a property that reads or writes its control directly, so the dialog holds no separate copy of
 * the values except the three numeric fields. Browsing for a template stores the chosen path and,
 * when Plugin is set, checks that file against the plugin at once and shows the result in a modal
 * window. Browsing for a groups file only stores the path. OK closes the dialog with a true
 * result.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Win32;
using TitlePluginsInterfaces;

namespace GoalTitlePluginNS
{
    /// <summary>The goal title's settings; a chosen template is checked at once.</summary>
    public partial class GoalTitlePluginConfigDialog : Window
    {
        /// <summary>
        /// Backing fields of the three numeric properties; every read of a property parses its text
        /// box again into the field before returning it.
        /// </summary>
        private int _maxPlayersCount, _fifoSize, _timeShift;

        public GoalTitlePluginConfigDialog()
        {
            InitializeComponent();
        }

        public string XamlFile { get { return txtXamlFile.Text; } set { txtXamlFile.Text = value; } }
        public bool UseDefaultXaml { get { return checkUseDefault.IsChecked == true; } set { checkUseDefault.IsChecked = value; } }
        public string DatabaseAddr { get { return txtDatabaseAddr.Text; } set { txtDatabaseAddr.Text = value; } }
        public string GroupsFile { get { return txtGroupsFile.Text; } set { txtGroupsFile.Text = value; } }
        public string SelectionTitle { get { return txtSelectionTitle.Text; } set { txtSelectionTitle.Text = value; } }
        public bool UseGroups { get { return checkUseGroups.IsChecked == true; } set { checkUseGroups.IsChecked = value; } }
        public bool UsePlayerSelection { get { return checkUsePlayerSelection.IsChecked == true; } set { checkUsePlayerSelection.IsChecked = value; } }
        public bool UseGoalShortCuts { get { return checkUseGoalShortCuts.IsChecked == true; } set { checkUseGoalShortCuts.IsChecked = value; } }
        public bool ShowPenalty4KHL { get { return checkShowPenalty4KHL.IsChecked == true; } set { checkShowPenalty4KHL.IsChecked = value; } }
        /// <summary>Text that is not a number keeps the previous value.</summary>
        public int MaxPlayersCount { get { int.TryParse(txtMaxPlayersCount.Text, out _maxPlayersCount); return _maxPlayersCount; } set { _maxPlayersCount = value; txtMaxPlayersCount.Text = value.ToString(); } }
        public int FifoSize { get { int.TryParse(txtFifoSize.Text, out _fifoSize); return _fifoSize; } set { _fifoSize = value; txtFifoSize.Text = value.ToString(); } }
        public int TimeShift { get { int.TryParse(txtTimeShift.Text, out _timeShift); return _timeShift; } set { _timeShift = value; txtTimeShift.Text = value.ToString(); } }
        public GoalTitlePlugin Plugin { get; set; }

        /// <summary>
        /// Shows an open-file dialog owned by this window, preselecting current and accepting only
        /// files that exist; returns the chosen path, or null when the user cancels or closes the
        /// dialog (ShowDialog gives false or null).
        /// </summary>
        private string PickFile(string current, string filter)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.CheckFileExists = true;
            dialog.Filter = filter;
            dialog.FileName = current;
            return dialog.ShowDialog(this) == true ? dialog.FileName : null;
        }

        private void btnBrowseXaml_Click(object sender, RoutedEventArgs e)
        {
            // Picking and checking share one try, so a failure in either ends in an error box
            // titled like this dialog instead of leaving the click handler.
            try
            {
                string file = PickFile(XamlFile, "XAML file|*.xaml");
                if (file == null)
                {
                    return;
                }
                XamlFile = file;
                // Without a plugin the new path is only stored; with one, CheckXAML fills the
                // element list, which a result window owned by this dialog then shows until it is
                // closed.
                if (Plugin != null)
                {
                    List<AbsentElementDesc> elements = new List<AbsentElementDesc>();
                    PluginState state;
                    Plugin.CheckXAML(file, elements, out state);
                    CheckingResultWindow crw = new CheckingResultWindow(elements, file);
                    crw.Owner = this;
                    crw.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnBrowseGroups_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling keeps the previous groups file.
            string file = PickFile(GroupsFile, "Groups file|*.xml");
            if (file != null)
            {
                GroupsFile = file;
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and makes that call
            // return true.
            DialogResult = true;
        }
    }
}
