/*
 * Builds, at run time, one labelled combo box per player, each filled with one team's roster read
 * through a TablesManager. The constructor stores its arguments and then calls GenerateGUI, which
 * loads the roster and preselects an entry in each combo. The caller's selectedPlayers list is
 * kept as the same object, so on OK its contents are replaced with the chosen player numbers in
 * row order. On Cancel that list is left as it was.
 */
using System.Windows;
using System.Windows.Controls;
using TablesManagerNS;
using System.Collections.Generic;

namespace PlayersInfoPluginNS
{
    /// <summary>
    /// Interaction logic for RunTimeConfigDialog.xaml
    /// </summary>
    public partial class RunTimeConfigDialog : Window
    {
        static public readonly DependencyProperty UseDataObjectProperty = DependencyProperty.Register("UseDataObject", typeof(bool),
            typeof(RunTimeConfigDialog), new PropertyMetadata(false));
        public bool UseDataObject
        {
            get { return (bool)GetValue(UseDataObjectProperty); }
            set { SetValue(UseDataObjectProperty, value); }
        }

        static public readonly DependencyProperty ShowOnStartProperty = DependencyProperty.Register("ShowOnStart", typeof(bool),
            typeof(RunTimeConfigDialog), new PropertyMetadata(false));
        public bool ShowOnStart
        {
            get { return (bool)GetValue(ShowOnStartProperty); }
            set { SetValue(ShowOnStartProperty, value); }
        }

        /// <summary>
        /// Turned into a string when the roster is loaded by team id.
        /// </summary>
        int _teamId;
        TablesManager _tableManager;
        public string Number
        {
            get { return _firstPlayerNumber; }
        }
        List<string> _players;
        public TablesManager TableManager
        {
            get { return _tableManager; }
        }

        private int _playersCount = 2;
        private string _firstPlayerNumber = "0"; //the player that will be represented in the body of the player control
        List<System.Windows.Controls.ComboBox> _cmbsPlayers = new List<System.Windows.Controls.ComboBox>();
        /// <summary>
        /// selectedPlayers is held by reference and rewritten by btnOk_Click; its entries also seed
        /// the initial selections.
        /// </summary>
        public RunTimeConfigDialog(TablesManager tableManager, string firstPlayerNumber, List<string> selectedPlayers, int playersCount, 
                                   int teamId)
        {
            InitializeComponent();
            _teamId = teamId;
            _playersCount = playersCount;
            _tableManager = tableManager;
            _players = selectedPlayers;
            _firstPlayerNumber = firstPlayerNumber;
            // Must come after the fields are assigned, because GenerateGUI reads all of them.
            GenerateGUI();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            //create the list of selected players
            _players.Clear();
            foreach (System.Windows.Controls.ComboBox cmb in _cmbsPlayers)
            {
                TablesManager.PlayerDesc selectedPlayer = cmb.SelectedItem as TablesManager.PlayerDesc;
                // A combo with nothing selected adds no number, so the resulting list can be
                // shorter than the number of rows.
                if (selectedPlayer != null)
                {
                    _players.Add(selectedPlayer.Number);
                }
            }

            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Adds every roster entry in order and picks an index. For the first combo, the index is
        /// the last entry whose Number equals _firstPlayerNumber; for any other combo it is 0. With
        /// numbers "7", "10", "23" and _firstPlayerNumber "10", the first combo gets index 1, and
        /// with no match it falls back to 0.
        /// </summary>
        void FillPlayerCmb(System.Windows.Controls.ComboBox cmb, List<TablesManager.PlayerDesc> players, bool bFirstPlayer)
        {
            //fill the combo and select the current player
            cmb.Items.Clear();
            int pos = 0;
            int selectedPos = 0;
            foreach (TablesManager.PlayerDesc p in players)
            {
                cmb.Items.Add(p);
                if (bFirstPlayer && (string.Compare(p.Number, _firstPlayerNumber) == 0))
                {
                    selectedPos = pos;
                }
                pos++;
            }
            cmb.SelectedIndex = selectedPos;
        }

        void GenerateGUI()
        {
            int row = 0;
            List<TablesManager.PlayerDesc> teamPlayers = new List<TablesManager.PlayerDesc>();
            if (_tableManager != null)
            {
                // Created tells whether the manager was already set up. This method creates and
                // loads the database only when it was not, and the finally block frees it only in
                // that same case, so a manager the caller already opened stays open.
                bool bInitTM = _tableManager.Created;
                // Any failure while loading is swallowed, and the rows are still built from
                // whatever teamPlayers holds, possibly nothing.
                try
                {
                    if (!bInitTM)
                    {
                        _tableManager.CreateDatabaseMgr();
                        _tableManager.LoadDataBase();
                    }

                    _tableManager.LoadPlayersInfoByTeamId(_teamId.ToString());
                    _tableManager.GetPlayers(teamPlayers);
                }
                catch
                { }
                finally
                {
                    if (!bInitTM)
                    {
                        _tableManager.FreeDatabaseMgr();
                    }
                }
            }

            _cmbsPlayers.Clear();
            // Each pass adds one grid row holding a label in column 0 and a combo in column 1.
            for (int i = 0; i < _playersCount; i++)
            {
                //create row
                RowDefinition rd = new RowDefinition();
                rd.Height = GridLength.Auto;
                gridMain.RowDefinitions.Add(rd);

                //text block
                TextBlock txtBlock = new TextBlock();
                // Labels are numbered from 1, so with three players they read "Player 1:" to
                // "Player 3:".
                txtBlock.Text = string.Format("Player {0}:", i+1);
                txtBlock.Margin = new Thickness(5.0);
                txtBlock.TextAlignment = TextAlignment.Right;
                Grid.SetRow(txtBlock, row);
                gridMain.Children.Add(txtBlock);
                
                //player selector
                System.Windows.Controls.ComboBox cmb = new System.Windows.Controls.ComboBox();
                cmb.Margin = new Thickness(5.0);
                Grid.SetRow(cmb, row);
                Grid.SetColumn(cmb, 1);
                gridMain.Children.Add(cmb);

                // After the loop, row equals _playersCount, which is the first free row and the
                // one the button panel is moved to.
                row++;

                // The first combo starts on _firstPlayerNumber's player when the roster holds one;
                // every other combo starts on its own entry in _players.
                FillPlayerCmb(cmb, teamPlayers, i == 0);
                // With _firstPlayerNumber "10" present in the roster and _players ["10", "23"],
                // row 0 keeps player 10 and row 1 switches to 23. If "10" is absent, row 0 uses
                // _players[0] instead. A number not found in the roster leaves the combo on its
                // index-0 entry.
                if (i < _players.Count && (i > 0 || !teamPlayers.Exists(p => string.Compare(p.Number, _firstPlayerNumber) == 0)))
                {
                    foreach (TablesManager.PlayerDesc p in teamPlayers)
                    {
                        if (string.Compare(p.Number, _players[i]) == 0)
                        {
                            cmb.SelectedItem = p;
                            break;
                        }
                    }
                }
                // The combos are kept in row order so btnOk_Click can read them back in that same
                // order.
                _cmbsPlayers.Add(cmb);
            }

            //change the row of the buttons
            Grid.SetRow(gridButtons, row);
        }
    }
}
