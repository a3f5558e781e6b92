/*
 * A WPF dialog whose check boxes are read and set through the bool properties and whose two combo
 * boxes are filled on load. The caller sets TeamName, StoryboardsPostfixes and StoryboardPostfix
 * before showing it, and OK copies the selections back into TeamName and StoryboardPostfix.
 */
using System.Collections.Generic;
using System.Windows;
using TablesManagerNS;

namespace TeamMembersPluginNS
{
    /// <summary>Run-time choices: the team (by name, or that of the selected players) and the storyboard postfix.</summary>
    public partial class RunTimeConfigDialog : Window
    {
        private readonly TablesManager _tableManager;

        public RunTimeConfigDialog(TablesManager tableManager)
        {
            InitializeComponent();
            _tableManager = tableManager;
        }

        public bool ShowOnStart { get { return chckShowOnStart.IsChecked == true; } set { chckShowOnStart.IsChecked = value; } }
        public bool UseDataObject { get { return chckUseDataObject.IsChecked == true; } set { chckUseDataObject.IsChecked = value; } }
        public bool UseDefaultTeam { get { return chckUseDefaultTeam.IsChecked == true; } set { chckUseDefaultTeam.IsChecked = value; } }
        public bool UseStoryboardWithPostfix { get { return chckUseStoryboardWithPostfix.IsChecked == true; } set { chckUseStoryboardWithPostfix.IsChecked = value; } }
        public string TeamName { get; set; }
        public List<string> StoryboardsPostfixes { get; set; }
        public string StoryboardPostfix { get; set; }

        /// <summary>Fills the teams (opening the database only when the plug-in has not) and the postfixes.</summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            List<string> teams = new List<string>();
            // Remembered first so the finally block frees the database manager only when this
            // method opened it, leaving one the plug-in opened as it was.
            bool created = _tableManager.Created;
            try
            {
                if (!created)
                {
                    _tableManager.CreateDatabaseMgr();
                    _tableManager.LoadDataBase();
                }
                // Any failure while opening or reading leaves the team list with whatever was
                // added, possibly nothing, and the dialog still opens.
                _tableManager.GetTeams(teams);
            }
            catch
            {
            }
            finally
            {
                if (!created)
                {
                    _tableManager.FreeDatabaseMgr();
                }
            }
            cmbTeam.ItemsSource = teams;
            // A TeamName not in the list leaves nothing selected.
            cmbTeam.SelectedItem = TeamName;
            cmbPostfix.ItemsSource = StoryboardsPostfixes;
            cmbPostfix.SelectedItem = StoryboardPostfix;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // An empty selection keeps the value the caller set.
            if (cmbTeam.SelectedItem != null)
            {
                TeamName = cmbTeam.SelectedItem.ToString();
            }
            if (cmbPostfix.SelectedItem != null)
            {
                StoryboardPostfix = cmbPostfix.SelectedItem.ToString();
            }
            DialogResult = true;
        }
    }
}
