/*
 * Code-behind for a WPF dialog that lets the user choose a team and then a player, working through
 * a TablesManager and the starting player number passed in. The constructor remembers the
 * manager's current team name, then fills the team list and the player list from the database.
 * Changing the team writes the new name into the manager at once and refills the players, so
 * Cancel puts the remembered name back. After OK, the caller reads the chosen player's number from
 * Number.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using TablesManagerNS;

namespace PlayerInfoPluginNS
{
    /// <summary>
    /// RunTimeConfigDialog interaction logic
    /// </summary>
    public partial class RunTimeConfigDialog : Window
    {
        public static readonly DependencyProperty UseDataObjectProperty = DependencyProperty.Register("UseDataObject", typeof(bool), typeof(RunTimeConfigDialog), new PropertyMetadata(false));
        public static readonly DependencyProperty ShowOnStartProperty = DependencyProperty.Register("ShowOnStart", typeof(bool), typeof(RunTimeConfigDialog), new PropertyMetadata(false));
        public bool UseDataObject
        {
            get { return (bool)GetValue(UseDataObjectProperty); }
            set { SetValue(UseDataObjectProperty, value); }
        }
        public bool ShowOnStart
        {
            get { return (bool)GetValue(ShowOnStartProperty); }
            set { SetValue(ShowOnStartProperty, value); }
        }

        /// <summary>
        /// Starts as "0" but the constructor overwrites it. After that it changes only when OK is
        /// pressed with a player selected.
        /// </summary>
        private string m_number = "0";
        public string Number
        {
            get { return m_number; }
        }
        
        private TablesManager m_tableManager = null;
        /// <summary>
        /// Captured before any selection change, so that Cancel can undo team switches made while
        /// the dialog was open.
        /// </summary>
        private string m_originalTeamName = null;
        public TablesManager TableManager
        {
            get { return m_tableManager; }
        }
        public RunTimeConfigDialog(TablesManager tableManager, string playerNumber)
        {
            InitializeComponent();
            m_tableManager = tableManager;
            m_number = playerNumber;
            if (m_tableManager != null)
            {
                m_originalTeamName = m_tableManager.TeamName;
            }
            FillTeamCmb();
            FillPlayerCmb();
            cmbPlayer.Focus();
        }
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (cmbTeam.SelectedItem != null)
            {
                m_tableManager.TeamName = cmbTeam.SelectedItem.ToString();
            }
            // If no player is selected, Number keeps the value given to the constructor.
            TablesManager.PlayerDesc pl = cmbPlayer.SelectedItem as TablesManager.PlayerDesc;
            if (pl != null)
            {
                m_number = pl.Number;
            }

            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (m_tableManager != null)
            {
                m_tableManager.TeamName = m_originalTeamName;
            }
            DialogResult = false;
            Close();
        }

        private void FillTeamCmb()
        {
            List<string> teamsColl = new List<string>();
            cmbTeam.Items.Clear();
            if (m_tableManager != null)
            {
                // The database manager is created and loaded here only when it was not already
                // created, and the finally block frees it only in that case. A manager that was
                // already open is left open.
                bool bCreated = m_tableManager.Created;
                try
                {
                    if (!bCreated)
                    {//if DB is not created, create and load it 
                        m_tableManager.CreateDatabaseMgr();
                        m_tableManager.LoadDataBase();
                    }

                    m_tableManager.GetTeams(teamsColl);
                    foreach (string name in teamsColl)
                    {
                        cmbTeam.Items.Add(name);
                    }
                    // Selects the manager's current team among the loaded names. Any exception
                    // while loading is swallowed, which leaves the list filled only as far as it
                    // got.
                    cmbTeam.SelectedItem = m_tableManager.TeamName;
                }
                catch
                { }
                finally
                {
                    if (!bCreated)
                    {
                        m_tableManager.FreeDatabaseMgr();
                    }
                }

            }

        }
        private void FillPlayerCmb()
        {
            List<TablesManager.PlayerDesc> playerColl = new List<TablesManager.PlayerDesc>();
            cmbPlayer.Items.Clear();
            if (m_tableManager != null)
            {
                bool bCreated = m_tableManager.Created;
                try
                {
                    if (!bCreated)
                    {//if DB is not created, create and load it 
                        m_tableManager.CreateDatabaseMgr();
                        m_tableManager.LoadDataBase();
                    }

                    m_tableManager.GetPlayers(playerColl);
                    TablesManager.PlayerDesc currPlayer = null;
                    foreach (TablesManager.PlayerDesc pl in playerColl)
                    {
                        // Numbers are compared case-insensitively. For example, with m_number "7"
                        // and players numbered "3" and "7", the second player ends up selected.
                        // When nothing matches, the first entry is selected instead.
                        if (String.Compare(pl.Number, m_number, true) == 0)
                        {
                            currPlayer = pl;
                        }
                        cmbPlayer.Items.Add(pl);
                    }
                    if (currPlayer != null)
                    {
                        cmbPlayer.SelectedItem = currPlayer;
                    }
                    else
                    {
                        cmbPlayer.SelectedIndex = 0;
                    }
                }
                catch
                { }
                finally
                {
                    if (!bCreated)
                    {
                        m_tableManager.FreeDatabaseMgr();
                    }
                }

            }

        }

        private void cmbTeam_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //change the current team and fill the players again
            if (cmbTeam.SelectedItem != null)
            {
                // This writes straight into the shared manager before the refill, and the change
                // stays in effect after the dialog closes unless Cancel restores
                // m_originalTeamName.
                m_tableManager.TeamName = cmbTeam.SelectedItem.ToString();
            }
            FillPlayerCmb();
        }
    }
}
