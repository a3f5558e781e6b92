/*
 * A WPF dialog that lets the user pick a team and hold three yes/no options. On load it fills the
 * team combo box from the TablesManager given to the constructor, opening the database for the
 * duration if the manager was not already created. It then preselects the stored team name, or the
 * first team when none is stored. Selection changes and the Ok button copy the chosen item into
 * TeamName, and Ok and Cancel set DialogResult to true or false, so the caller can read TeamName
 * and the flags once the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using TablesManagerNS;

namespace FiveInfoPluginNS
{
    /// <summary>
    /// Interaction logic for RunTimeConfigDialog.xaml
    /// </summary>
    public partial class RunTimeConfigDialog : Window
    {
        #region variables

        private TablesManager m_tableManager;

        #endregion //variables

        #region properties

        /// <summary>
        /// Each of the three flags is a dependency property defaulting to false; the shown code
        /// only stores and returns it.
        /// </summary>
        public static readonly DependencyProperty UseDataObjectProperty =
              DependencyProperty.Register("UseDataObject", typeof(bool),
              typeof(RunTimeConfigDialog), new PropertyMetadata(false));

        public bool UseDataObject
        {
            get { return (bool)GetValue(UseDataObjectProperty); }
            set { SetValue(UseDataObjectProperty, value); }
        }

        public static readonly DependencyProperty UseDefaultTeamProperty =
              DependencyProperty.Register("UseDefaultTeam", typeof(bool),
              typeof(RunTimeConfigDialog), new PropertyMetadata(false));

        public bool UseDefaultTeam
        {
            get { return (bool)GetValue(UseDefaultTeamProperty); }
            set { SetValue(UseDefaultTeamProperty, value); }
        }

        public static readonly DependencyProperty ShowOnStartProperty =
              DependencyProperty.Register("ShowOnStart", typeof(bool),
              typeof(RunTimeConfigDialog), new PropertyMetadata(false));

        public bool ShowOnStart
        {
            get { return (bool)GetValue(ShowOnStartProperty); }
            set { SetValue(ShowOnStartProperty, value); }
        }

        /// <summary>
        /// A plain field rather than a dependency property, so changes raise no binding
        /// notifications; a value set before the dialog loads decides the initial selection in
        /// FillTeamCmb.
        /// </summary>
        private string _teamName = "";
        public string TeamName
        {
            get { return _teamName; }
            set { _teamName = value; }
        }

        public TablesManager TableManager { get { return m_tableManager; } }
        #endregion //properties

        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="tableManager"></param>
        public RunTimeConfigDialog(TablesManager tableManager)
        {
            InitializeComponent();
            m_tableManager = tableManager;
        }

        #region events
        /// <summary>
        /// Click on Ok button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, for example when the team list came back empty, the earlier
            // _teamName is kept.
            if (cmbTeam.SelectedItem != null)
                _teamName = cmbTeam.SelectedItem.ToString();
            this.DialogResult = true;
            Close();
        }

        /// <summary>
        /// Click on Cancel button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void FillTeamCmb()
        {
            List<String> Teams = new List<string>();

            cmbTeam.Items.Clear();

            if (m_tableManager != null)
            {
                // Records whether the manager was already created so the finally block frees only
                // a database manager this method created, leaving one the caller opened untouched.
                bool ManagerCreated = m_tableManager.Created;
                try
                {
                    if (!ManagerCreated)
                    {
                        m_tableManager.CreateDatabaseMgr();
                        m_tableManager.LoadDataBase();

                    }
                    
                    m_tableManager.GetTeams(Teams);
                    foreach (string name in Teams)
                    {
                        cmbTeam.Items.Add(name);
                    }

                    if (String.IsNullOrEmpty(_teamName))
                    {
                        cmbTeam.SelectedIndex = 0;
                    }
                    else
                    {
                        // Matches by string equality against the team names added above.
                        cmbTeam.SelectedItem = _teamName;
                    }
                }
                catch
                { }
                finally
                {
                    // Runs even when loading or reading teams throws, so a temporarily created
                    // manager is always released.
                    if (!ManagerCreated)
                    {
                        m_tableManager.FreeDatabaseMgr();
                    }
                }
            }
        }

        private void cmbTeam_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Setting the selection in FillTeamCmb also fires this handler, so at load _teamName
            // becomes the preselected team, such as the first one when it was empty.
            if (cmbTeam.SelectedItem != null)
                _teamName = cmbTeam.SelectedItem.ToString();
        }


        #endregion //events

        /// <summary>
        /// Filling on Loaded rather than in the constructor lets a TeamName set after construction
        /// still choose the initial selection.
        /// </summary>
        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            FillTeamCmb();
            cmbTeam.Focus();
        }



    }
}
