/*
 * A WPF dialog for choosing a team, a player and a value for each replace key at run time. The
 * constructor builds one labelled combo box per key in the full dictionary and fills the team and
 * player lists from the TablesManager. Each replace selection is written at once into the
 * dictionary the caller passed in. Choosing a team sets the manager's TeamName straight away and
 * refills the player list. Cancel restores only the original team name. After OK, the caller reads
 * the chosen player through Number.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using TablesManagerNS;

namespace ReplacePluginNS
{
  public partial class RunTimeConfigDialog : Window
  {
    public static readonly DependencyProperty UseDataObjectProperty =
      DependencyProperty.Register("UseDataObject", typeof(bool), typeof(RunTimeConfigDialog), new PropertyMetadata(false));


    public static readonly DependencyProperty ShowOnStartProperty =
      DependencyProperty.Register("ShowOnStart", typeof(bool), typeof(RunTimeConfigDialog), new PropertyMetadata(false));

    private TablesManager _tableManager;
    /// <summary>
    /// This holds the team name at construction, because team changes are written to the manager
    /// before OK and Cancel has to put the original back.
    /// </summary>
    private string _originalTeamName = null;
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
    /// OK overwrites this with the chosen player's number; if no player is selected, it keeps the
    /// number passed in.
    /// </summary>
    private string _number = "0";
    public string Number
    {
      get
      {
        return _number;
      }
    }

    public TablesManager TableManager
    {
      get
      {
        return _tableManager;
      }
    }
    
    /// <summary>
    /// The full dictionary maps each key to its allowed values, the replace dictionary holds the
    /// current choice per key, and the design dictionary maps a key to its label text.
    /// </summary>
    private Dictionary<string, List<string>> _replaceFullDict;
    private Dictionary<string, string> _replaceDict;
    private Dictionary<string, string> _designUserDict;
    
    public RunTimeConfigDialog(TablesManager tableManager, string playerNumber, Dictionary<string, List<string>> replaceFullDict, Dictionary<string, string> replaceDict, Dictionary<string, string> designUserDict)
    {
      InitializeComponent();

      // Only the reference is stored, so the selection handler edits the caller's own dictionary.
      _replaceDict = replaceDict;
      _replaceFullDict = replaceFullDict;
      _tableManager = tableManager;
      if (_tableManager != null)
      {
        _originalTeamName = _tableManager.TeamName;
      }
      _number = playerNumber;
      _designUserDict = designUserDict;

      // GenerateGUI runs first; FillPlayerCmb needs _number to be set above so that it can
      // preselect that player.
      GenerateGUI();
      FillTeamCmb();
      FillPlayerCmb();

      cmbPlayer.Focus();
    }

    private void btnOk_Click(object sender, RoutedEventArgs e)
    {
      if (cmbTeam.SelectedItem != null)
      {
        _tableManager.TeamName = cmbTeam.SelectedItem.ToString();
      }
      // The as cast yields null when nothing is selected, and the number then stays unchanged.
      TablesManager.PlayerDesc player = cmbPlayer.SelectedItem as TablesManager.PlayerDesc;
      if (player != null)
      {
        _number = player.Number;
      }

      DialogResult = true;
      this.Close();
    }

    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
      if (_tableManager != null)
      {
        _tableManager.TeamName = _originalTeamName;
      }
      DialogResult = false;
      this.Close();
    }

    private void GenerateGUI()
    {
      // Generated rows start at grid row 4. Two keys take rows 4 and 5, and the button panel then
      // moves to row 6.
      int rowNum = 4;

      foreach (KeyValuePair<string, List<string>> key in _replaceFullDict)
      {
        RowDefinition row = new RowDefinition();
        row.Height = GridLength.Auto;

        gridMain.RowDefinitions.Add(row);

        TextBlock txtBlockKey = new TextBlock();

        // A key without a design entry shows its raw name, so "Team1" appears as "Team1:".
        txtBlockKey.Text = (_designUserDict.ContainsKey(key.Key) ? _designUserDict[key.Key] : key.Key) + ":";
        txtBlockKey.Margin = new Thickness(5);
        txtBlockKey.TextAlignment = TextAlignment.Right;
        Grid.SetRow(txtBlockKey, rowNum);

        gridMain.Children.Add(txtBlockKey);

        ComboBox cmbBox = new ComboBox();
        cmbBox.Margin = new Thickness(5);
        Grid.SetRow(cmbBox, rowNum);
        Grid.SetColumn(cmbBox, 1);

        // The name carries the key for the shared handler, so keys must be valid element names;
        // otherwise the Name setter throws ArgumentException.
        cmbBox.Name = key.Key;
        gridMain.Children.Add(cmbBox);

        // The handler is attached before the initial selection is made, so a key without a stored
        // value gets its first allowed value added to the replace dictionary.
        cmbBox.SelectionChanged += cmbReplaceValue_SelectionChanged;

        foreach (string value in _replaceFullDict[key.Key])
        {
          cmbBox.Items.Add(value); 
        }

        if (_replaceDict.ContainsKey(key.Key))
        {
          cmbBox.SelectedValue = _replaceDict[key.Key];
        }
        else
        {
          cmbBox.SelectedIndex = 0;
        }

        rowNum++;
      }

      Grid.SetRow(gridButtons, rowNum);
    }

    private void cmbReplaceValue_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      ComboBox cmbBox = sender as ComboBox;
      if (cmbBox != null)
      {
        // A cleared selection is ignored, so no null is stored for the key.
        if (cmbBox.SelectedValue != null)
        {
          string key = cmbBox.Name;
          string value = cmbBox.SelectedValue.ToString();

          if (_replaceDict.ContainsKey(key))
          {
            _replaceDict[key] = value;
          }
          else
          {
            _replaceDict.Add(key, value);
          }
        }
      }

    }

    private void FillTeamCmb()
    {
      List<string> teams = new List<string>();
      cmbTeam.Items.Clear();

      if (_tableManager != null)
      {
        // If no database manager is open yet, this method opens and loads one, then frees it in
        // finally, leaving the manager in the state it found it.
        bool created = _tableManager.Created;

        try
        {
          if (!created)
          {
            _tableManager.CreateDatabaseMgr();
            _tableManager.LoadDataBase();
          }

          _tableManager.GetTeams(teams);
          foreach (string team in teams)
          {
            cmbTeam.Items.Add(team);
          }

          // When the current team is not in the list, no item ends up selected.
          cmbTeam.SelectedItem = _tableManager.TeamName;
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

      }

      
    }

    private void FillPlayerCmb()
    {
      List<TablesManager.PlayerDesc> players = new List<TablesManager.PlayerDesc>();
      cmbPlayer.Items.Clear();

      if (_tableManager != null)
      {
        bool created = _tableManager.Created;
        try
        {
          if (!created)
          {
            _tableManager.CreateDatabaseMgr();
            _tableManager.LoadDataBase();
          }

          _tableManager.GetPlayers(players);
          TablesManager.PlayerDesc playerDesc = null;
          foreach (TablesManager.PlayerDesc player in players)
          {
            // The number match ignores case, so "a1" matches "A1"; if several players match, the
            // last one wins.
            if (string.Compare(player.Number, _number, true) == 0)
            {
              playerDesc = player;

            }
            cmbPlayer.Items.Add(player);
          }

          if (playerDesc != null)
          {
            cmbPlayer.SelectedItem = playerDesc;
          }
          else
          {
            // With no matching player, the first one is selected.
            cmbPlayer.SelectedIndex = 0;
          }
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
      }

      
    }

    private void cmbTeam_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (cmbTeam.SelectedItem != null)
      {
        // TeamName is set before the player list is rebuilt; Cancel undoes this through
        // _originalTeamName.
        _tableManager.TeamName = cmbTeam.SelectedItem.ToString();
      }

       FillPlayerCmb();
    }
  }
}
