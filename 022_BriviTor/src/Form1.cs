/*
 * Edits one game's data in six grids: game info, translations, two team-info grids and two player
 * grids. It keeps them in a SQLite database file that has a CSV template folder beside it. ReadCSV
 * builds each grid's columns from a template, then OpenDB fills the rows from the database, and
 * SaveDB writes every grid into a temporary copy that replaces the file. The CSV import, export
 * and reset handlers are shared by several buttons and pick their grid from the last digit of the
 * sender's Name. Across these paths the code shares dbfile/_olddbf, the Changed flag, the MaxNum
 * player-ID counter and the change column map. In FIBA mode, FIBAScope watches an XML log on a
 * background thread, updates the Players table and reloads the grids on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Community.CsharpSqlite.SQLiteClient;
using SLRegServiceLib;
using System.IO; 
using System.Globalization;
using BriviTor.Properties;
using System.Xml;
using System.Threading;

namespace BriviTor
{
    public partial class Form1 : Form
    {

        #region Свойства и Поля

        /// <summary>
        /// Set by the constructor caller. Form1_Load shows toolStripButton3/4 (log watching and log
        /// import) when it is true and toolStripButton1/2 (ImportOrad dialogs) when it is false,
        /// and settingsToolStripMenuItem_Click picks SettingFIBA or SettingForm by it.
        /// </summary>
        private bool IsFIBA; 

        /// <summary>
        /// The grid and column index of the last column-header click; columnSel_Leave applies the
        /// column picker's checked items to sdgv by column index.
        /// </summary>
        DataGridView sdgv;
        int ColumnIndex;
        /// <summary>
        /// Case cycle for middle-clicking a text column header: 0 makes values upper case, 1 lower
        /// case, 2 capitalised, and then it wraps back to 0. The one counter is shared by all grids
        /// and columns.
        /// </summary>
        int sort = 0;

        /// <summary>
        /// Path of the XML log read by FIBAScope and LoadInfoFromLog. It is set only through the
        /// SettingFIBA dialogs and starts null, so File.Exists fails on it until one is chosen.
        /// </summary>
        string  FibaLogFile;
        /// <summary>
        /// When true, FIBAScope calls toolStripButton3_Click after it detects the first change,
        /// which unchecks the button and clears DoCircle, so the watcher runs one pass and then
        /// stops.
        /// </summary>
        bool SingleCircle = false;

        /// <summary>
        /// True from a language pick that differs from the stored setting until the close it
        /// triggers; Form1_FormClosing skips the unsaved-data prompt while it is set.
        /// </summary>
        bool LangCh;

        int bgvl;

        /// <summary>
        /// Maps each player-template column's TypeOfColumn.Source to its Name. ReadCSV's header
        /// layout and Form1_Load fill it. FIBAScope looks up XML attribute names here to get
        /// Players column names. Duplicate Source keys are skipped, so the first mapping stays.
        /// </summary>
        Dictionary<string, string> change = new Dictionary<string, string>();
        #endregion

        #region Свойства

        /// <summary>
        /// Window bounds in the Normal state only. LocationChanged and Resize update them only
        /// while the state is Normal, so FormClosing saves the restored bounds even when the window
        /// is maximised.
        /// </summary>
        public Point BeginLocation { get; set; }
        public Size BeginSize { get; set; }
        
        /// <summary>
        /// _dbf backs dbfile. _olddbf names the database whose GameEvent schema and rows SaveDB
        /// copies into the new file. OpenDB, Form1_Load and a successful SaveDB set it;
        /// newToolStripMenuItem_Click clears it so a new database starts with an empty GameEvent
        /// table built from the template.
        /// </summary>
        string _dbf = "";
        string _olddbf = "";

        /// <summary>
        /// Current database path; the setter also shows it in the first status label. Form1_Load
        /// fills _dbf directly through FormDeserialize and then assigns dbfile again so the label
        /// catches up.
        /// </summary>
        string dbfile
        {
            get
            {
                return _dbf;
            }
            set
            {
                _dbf = value;
                this.toolStripStatusLabel1.Text = value;
            }

        }

        bool _ch = false;
        /// <summary>
        /// Dirty flag shown in two places: a "*" in the second status label and a " [*]" suffix on
        /// the caption. The suffix is added at most once and removed by dropping the last four
        /// characters, e.g. "Editor [*]" becomes "Editor".
        /// </summary>
        private bool Changed
        {
            get { return _ch; }
            set
            {
                _ch = value;
                if (value)
                {
                    this.toolStripStatusLabel2.Text = "*";
                    if (!this.Text.EndsWith(" [*]"))
                    {
                        this.Text += " [*]";
                    }
                    this.toolStripStatusLabel2.ToolTipText = BriviTor.Properties.Resources.DataWasBeChanged;
                }
                else
                {
                    if (this.Text.EndsWith(" [*]"))
                    {
                        this.Text = this.Text.Substring(0, this.Text.Length-4);
                    }
                    this.toolStripStatusLabel2.Text = " ";
                    this.toolStripStatusLabel2.ToolTipText = "";

                }
            }
        }
        /// <summary>
        /// DoCircle keeps FIBAScope's loop running and is cleared by the watch button and by
        /// FormClosing. Stoped is true whenever no FIBAScope loop is active, and FormClosing waits
        /// on it.
        /// </summary>
        bool DoCircle = true;
        bool Stoped = true;
        /// <summary>
        /// Splitter position as a fraction of splitContainer2's width; it starts at one half and is
        /// kept by SplitterMoved and reapplied by SizeChanged.
        /// </summary>
        double posv = 0.5; 
        double posh = 0.5;

        /// <summary>
        /// Value name under which the database path is read from and written to the
        /// "HockeyDataBase" SLLocalMachineKey entry. A Key other than "DataBaseFileName" is also
        /// shown in the caption, and SaveDB and OpenDB write the path under both names.
        /// </summary>
        string Key = "";

        /// <summary>
        /// Last CSV file loaded into each grid. openToolStripButton_Click sets them after a
        /// successful import and newToolStripButton_Click clears them on a template reset; trFile
        /// also holds the translation template's file name.
        /// </summary>
        string giFile = "";
        string ftiFile = "";
        string stiFile = "";
        string ftpFile = "";
        string stpFile = "";
        string trFile = "";

        /// <summary>
        /// This grid is never shown. It holds the GameEvent schema and rows, with column headers as
        /// names and Tags as SQL types. It has no new-row placeholder: under Mono such a grid throws
        /// when its columns are rebuilt.
        /// </summary>
        DataGridView dgvGameEvent = new DataGridView { AllowUserToAddRows = false };

        int[] cmdprf = { 1000, 2000 };
        #endregion
		

        #region Конструктор

        /// <summary>
        /// Applies the stored Language only when it is 1049 or 1033 (the Russian and US English
        /// LCIDs), setting both the culture and the UI culture before InitializeComponent so
        /// ApplyResources loads the matching localised resources. Any failure leaves the system
        /// cultures. The database path is then looked up under "DataBaseFileName".
        /// </summary>
        public Form1(bool IsFIBA)
        {
            this.IsFIBA = IsFIBA;
            Key = "DataBaseFileName";
            try
            {
                if (BriviTor.Properties.Settings.Default.Language == 1049 || BriviTor.Properties.Settings.Default.Language == 1033)
                {
                    System.Windows.Forms.Application.CurrentCulture =
                                CultureInfo.GetCultureInfo(BriviTor.Properties.Settings.Default.Language);
                    System.Threading.Thread.CurrentThread.CurrentUICulture =
                                CultureInfo.GetCultureInfo(BriviTor.Properties.Settings.Default.Language);               
                }
            }
            catch { }

            InitializeComponent();
            // Captures the designer bounds as the initial Normal-state bounds; Form1_Load replaces
            // them with the saved ones.
            this.BeginLocation = new Point(this.Location.X, this.Location.Y);
            this.BeginSize = new Size(this.Size.Width, this.Size.Height);
        }

        /// <summary>
        /// Same as the other constructor, but the caller chooses the value name used for the
        /// database path; Form1_Load appends it to the caption.
        /// </summary>
        public Form1(string key, bool IsFIBA)
        {
            this.IsFIBA = IsFIBA;
            Key = key;
            try
            {
                if (BriviTor.Properties.Settings.Default.Language == 1049 || BriviTor.Properties.Settings.Default.Language == 1033)
                {
                    System.Windows.Forms.Application.CurrentCulture =
                                CultureInfo.GetCultureInfo(BriviTor.Properties.Settings.Default.Language);
                    System.Threading.Thread.CurrentThread.CurrentUICulture =
                                CultureInfo.GetCultureInfo(BriviTor.Properties.Settings.Default.Language);
                }
            }
            catch { }

            InitializeComponent();
            this.BeginLocation = new Point(this.Location.X, this.Location.Y);
            this.BeginSize = new Size(this.Size.Width, this.Size.Height);
        }

        #endregion
		/// <summary>
		/// Stores the splitter as a ratio, e.g. distance 300 in a 900-pixel-wide container gives
		/// posv 0.333.
		/// </summary>
		private void splitContainer2_SplitterMoved(object sender, SplitterEventArgs e)
		{
			posv = (double)splitContainer2.SplitterDistance / (double)splitContainer2.Width;
		}

        /// <summary>
        /// Restores the same ratio after a resize, e.g. width 1200 × 0.333 rounds to 400.
        /// SplitterDistance throws when the value is outside the range the container allows (such
        /// as while it is very narrow), and that case is ignored.
        /// </summary>
        private void splitContainer2_SizeChanged(object sender, EventArgs e)
        {
			try {
				splitContainer2.SplitterDistance = (int)Math.Round((double)splitContainer2.Width * posv);
			}
			catch {}
        }

        /// <summary>
        /// Imports one grid from a CSV file. The grid is chosen by the last character of the
        /// sender's Name, so toolbar open buttons 0–5 and the "import from CSV" menu items share
        /// this handler. Only senders whose exact type is ToolStripButton or ToolStripMenuItem are
        /// handled; any other sender returns at once.
        /// </summary>
        private void openToolStripButton_Click(object sender, EventArgs e)
        {
            DataGridView dgv = null;
            string pref = "";
            if (sender.GetType() == typeof(ToolStripButton))
                pref = ((ToolStripButton)sender).Name.Substring(((ToolStripButton)sender).Name.Length - 1);
            else if (sender.GetType() == typeof(ToolStripMenuItem)) {
                pref = ((ToolStripMenuItem)sender).Name.Substring(((ToolStripMenuItem)sender).Name.Length - 1);
            } else { return; };
            // Digit to grid: 0 game info, 1 first team info, 2 second team info, 3 first team
            // players, 4 second team players, 5 translations. Any other digit leaves dgv null.
            switch (pref)
            {
                case "0":
                    dgv = this.dgvGameInfo;
                    ofd.Title = BriviTor.Properties.Resources.OpenGameInfo;
                    break;

                case "1":
                    dgv = this.dgvFTeamInfo;
                    ofd.Title = BriviTor.Properties.Resources.OpenFirstTeamInfo;
                    break;

                case "2":
                    dgv = this.dgvSTeamInfo;
                    ofd.Title = BriviTor.Properties.Resources.OpenSecondTeamInfo;
                    break;

                case "3":
                    dgv = this.dgvFTeamPlayers;
                    ofd.Title = BriviTor.Properties.Resources.OpenFPlayers;
                    break;

                case "4":
                    dgv = this.dgvSTeamPlayers;
                    ofd.Title = BriviTor.Properties.Resources.OpenSPlayers;
                    break;

                case "5":
                    dgv = this.dgvTrans;
                    ofd.Title = BriviTor.Properties.Resources.OpenTranslate;
                    break;
            }
            // ReadCSV replaces the grid's columns and rows. Only a successful read records the
            // file and marks the data changed. A missing file returns false before the grid is
            // cleared, so the grid keeps its contents.
            if (ofd.ShowDialog(this) == DialogResult.OK)
            {
                if (ReadCSV(ofd.FileNames[0], dgv))
                {
                    switch (pref)
                    {
                        case "0":
                            this.giFile = ofd.FileNames[0];
                            break;

                        case "1":
                            this.ftiFile = ofd.FileNames[0];
                            break;

                        case "2":
                            this.stiFile = ofd.FileNames[0];
                            break;

                        case "3":
                            this.ftpFile = ofd.FileNames[0];
                            break;

                        case "4":
                            this.stpFile = ofd.FileNames[0];
                            break;

                        case "5":
                            this.trFile = ofd.FileNames[0];
                            break;
                    }
                    this.Changed = true;
                };
            }

        }

        /// <summary>
        /// Resets one grid to its template, with the grid chosen by the same trailing-digit rule as
        /// openToolStripButton_Click. Templates come from the CSV folder beside the current
        /// database when that folder exists, otherwise from the program's folder.
        /// </summary>
        private void newToolStripButton_Click(object sender, EventArgs e)
        {
            DataGridView dgv = null;
            string pref = "";
            if (sender.GetType() == typeof(ToolStripButton))
                pref = ((ToolStripButton)sender).Name.Substring(((ToolStripButton)sender).Name.Length - 1);
            else if (sender.GetType() == typeof(ToolStripMenuItem)) {
                pref = ((ToolStripMenuItem)sender).Name.Substring(((ToolStripMenuItem)sender).Name.Length - 1);
            } else { return; };
            string path = Path.GetDirectoryName(Application.ExecutablePath);
            string tmp = "";
            if (!String.IsNullOrEmpty(this._dbf))
            {
                string pp = Path.Combine(Path.GetDirectoryName(this._dbf), "CSV");
                if (Directory.Exists(pp))
                    path = pp;

            }
            // Both team-info grids share TeamInfo.csv and TeamAppend.sql, and both player grids
            // share TeamPlayers.csv and PlayersAppend.sql. SaveDB relies on this, because it
            // builds the Teams and Players tables from the first team's grids alone.
            switch (pref)
            {
                case "0":
                    dgv = this.dgvGameInfo;
                    this.giFile = "";
                    path = Path.Combine(path, "GameInfo.csv");
                    break;

                case "1":
                    dgv = this.dgvFTeamInfo;
                    this.ftiFile = ""; 
                    tmp = Path.Combine(path, "TeamAppend.sql");
                    path = Path.Combine(path, "TeamInfo.csv");
                    break;

                case "2":
                    dgv = this.dgvSTeamInfo;
                    this.stiFile = "";
                    tmp = Path.Combine(path, "TeamAppend.sql");
                    path = Path.Combine(path, "TeamInfo.csv");
                    break;

                case "3":
                    dgv = this.dgvFTeamPlayers;
                    this.ftpFile = "";
                    tmp = Path.Combine(path, "PlayersAppend.sql");
                    path = Path.Combine(path, "TeamPlayers.csv");
                    break;

                case "4":
                    dgv = this.dgvSTeamPlayers;
                    this.stpFile = "";
                    tmp = Path.Combine(path, "PlayersAppend.sql");
                    path = Path.Combine(path, "TeamPlayers.csv");
                    break;

                case "5":
                    dgv = this.dgvTrans;
                    // The translation template follows the UI culture: LCID 1049 picks
                    // TranslateRus.csv and any other picks TranslateEng.csv.
                    this.trFile = "Translate" + (Thread.CurrentThread.CurrentUICulture.LCID == 1049 ? "Rus.csv" : "Eng.csv");
                    path = Path.Combine(path, trFile);
                    break;

            }
            // A missing template leaves the grid with no columns. Player grids keep the template's
            // columns but drop its rows, so a team starts with no players.
            if (!ReadCSV(path, dgv))
            {
                dgv.Rows.Clear();
                dgv.Columns.Clear();
            }
            else
            {
                if (dgv.Equals(dgvFTeamPlayers) || dgv.Equals(dgvSTeamPlayers))
                {
                    dgv.Rows.Clear();
                }
            }
            // The append SQL text is kept in the grid's Tag, and SaveDB runs it right after
            // creating Teams or Players. If the .sql file is missing, Tag keeps whatever it held
            // before.
            if (!String.IsNullOrEmpty(tmp))
            {
                if (File.Exists(tmp))
                {
                    StreamReader fs = File.OpenText(tmp);
                    dgv.Tag = fs.ReadToEnd();
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// Next free player ID. It is shared by both player grids so that IDs are unique across
        /// teams. ReadCSV and OpenDB recompute it, and addToolStripButton3_Click takes it and
        /// increments it.
        /// </summary>
        int MaxNum = 0;
        /// <summary>
        /// Returns false without touching the grid if the file does not exist. Otherwise it clears
        /// the grid, picks a layout from the first record, rebuilds the columns, and returns true;
        /// CsvReader errors propagate to the caller.
        /// </summary>
        private bool ReadCSV(string FileName, DataGridView dgv)
        {
            if (!File.Exists(FileName)) 
                return false;

            dgv.Rows.Clear();
            dgv.Columns.Clear();

            using (CsvReader cr = new CsvReader(FileName))
            {
                cr.TrimColumns = false;
                cr.ReadNextRecord();

                // Schema layout: each later record becomes one column and no rows are added. The
                // header text is the part of the first field after its first colon, e.g. "a:Time"
                // gives "Time", and the Tag is the raw second field. SaveDB and resetTimeInfo
                // splice that Tag into CREATE TABLE GameEvent.
                if (cr.FieldCount == 2
                    && cr.Fields[0].Equals("Field", StringComparison.InvariantCultureIgnoreCase)
                    && cr.Fields[1].Equals("Type", StringComparison.InvariantCultureIgnoreCase))
                {
                    string[] value = new string[0];
                    while (cr.ReadNextRecord())
                    {
                        string head = "";
                        int n = cr.Fields[0].IndexOf(':');
                        if (n == -1)
                        {
                            head = cr.Fields[0];
                        }
                        else
                        {
                            head = cr.Fields[0].Substring(n + 1);
                        }
                        DataGridViewTextBoxColumn a = new DataGridViewTextBoxColumn();
                        a.Name = dgv.Name + head;
                        a.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
                        a.HeaderText = head;
                        a.Tag = cr.Fields[1];
                        dgv.Columns.Add(a);
                        Array.Resize(ref value, value.Length + 1);
                        value[value.Length-1] = cr.FieldCount < 2 ? "" : cr.Fields[1];
                    }
                }
                else if (cr.FieldCount == 2
                    && cr.Fields[0].Equals("Key", StringComparison.InvariantCultureIgnoreCase)
                    && cr.Fields[1].Equals("Value", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Transposed layout: each later record becomes one column named by
                    // TypeOfColumn from its first field, and its second field goes into the single
                    // row, e.g. records (x,1) and (y,2) give columns x and y with one row [1, 2].
                    // A record with fewer than two fields contributes "".
                    string[] value = new string[0];
                    while (cr.ReadNextRecord())
                    {
                        TypeOfColumn t = new TypeOfColumn(cr.Fields[0], true);
                        DataGridViewTextBoxColumn a = new DataGridViewTextBoxColumn();
                        a.Name = dgv.Name + t.Name;
                        a.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
                        a.Tag = t;
                        a.HeaderText = t.Name;
                        // Columns whose CsvType is "i" are right-aligned and typed by
                        // TypeOfColumn.ColumnType; every other column holds strings.
                        if (t.CsvType == "i") 
                        {
                            a.CellTemplate.Style.Alignment = DataGridViewContentAlignment.MiddleRight;
                            a.ValueType = t.ColumnType;
                        }
                        else
                            a.ValueType = typeof(string);
                        dgv.Columns.Add(a);
                        Array.Resize(ref value, value.Length + 1);
                        value[value.Length-1] = cr.FieldCount < 2 ? "" : cr.Fields[1];
                    }
                    // All values go into one row, which is the only row that WriteCSV and SaveDB
                    // read for these grids.
                    dgv.Rows.Add(value);
                }
                else if (cr.FieldCount == 2
                    && cr.Fields[0].Equals("Term", StringComparison.InvariantCultureIgnoreCase)
                    && cr.Fields[1].Equals("Translate", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Same transposed handling as Key/Value; the only difference is the header
                    // pair, which WriteCSV reproduces for the translations grid.
                    string[] value = new string[0];
                    while (cr.ReadNextRecord())
                    {
                        TypeOfColumn t = new TypeOfColumn(cr.Fields[0], true);
                        DataGridViewTextBoxColumn a = new DataGridViewTextBoxColumn();
                        a.Name = dgv.Name + t.Name;
                        a.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
                        a.Tag = t;
                        a.HeaderText = t.Name;
                        if (t.CsvType == "i")
                        {
                            a.CellTemplate.Style.Alignment = DataGridViewContentAlignment.MiddleRight;
                            a.ValueType = t.ColumnType;
                        }
                        else
                            a.ValueType = typeof(string);
                        dgv.Columns.Add(a);
                        Array.Resize(ref value, value.Length + 1);
                        value[value.Length - 1] = cr.FieldCount < 2 ? "" : cr.Fields[1];
                    }
                    dgv.Rows.Add(value);
                }
                else
                {
                    // Tabular layout: the first record is the header row. A hidden ID column is
                    // always placed at index 0.
                    DataGridViewTextBoxColumn c = new DataGridViewTextBoxColumn();
                    c.Name = dgv.Name + "ID";
                    c.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
                    c.HeaderText = "ID";
                    c.Visible = false;
                    c.Tag = new TypeOfColumn("i:ID", false);
                    dgv.Columns.Add(c);
                    // Player grids also get a hidden TeamID column at index 1 and a visible "#"
                    // order column (ROrd) at index 2, so their CSV data starts at column 3 instead
                    // of column 1.
                    if (dgv.Name.EndsWith("TeamPlayers"))
                    {
                        c = new DataGridViewTextBoxColumn();
                        c.Name = dgv.Name + "TeamID";
                        c.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
                        c.HeaderText = "TeamID";
                        c.Visible = false;
                        c.Tag = new TypeOfColumn("i:TeamID", false); ;
                        dgv.Columns.Add(c);
                        c = new DataGridViewTextBoxColumn();
                        c.Name = dgv.Name + "ROrd";
                        c.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
                        c.ValueType = typeof(Int32);
                        c.HeaderText = "#";
                        c.Visible = true;
                        c.Tag = new TypeOfColumn("i:ROrd", false); 
                        dgv.Columns.Add(c);
                    }
                    for (int i = 0; i < cr.FieldCount; i++)
                    {
                        TypeOfColumn t = new TypeOfColumn(cr.Fields[i], true);
                        DataGridViewTextBoxColumn a = new DataGridViewTextBoxColumn();
                        a.Name = dgv.Name + t.Name;
                        a.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
                        a.Tag = t;
                        a.HeaderText = t.Name;
                        // Records the Source-to-Name pair used by FIBAScope to turn log attribute
                        // names into Players column names.
                        if (!change.ContainsKey(t.Source))
                            change.Add(t.Source, t.Name);
                        if (t.CsvType == "i")
                        {
                            a.CellTemplate.Style.Alignment = DataGridViewContentAlignment.MiddleRight;
                            a.ValueType = t.ColumnType;
                        }
                        else
                            a.ValueType = typeof(string);
                        dgv.Columns.Add(a);
                    }
                    // This grid's rows were cleared above, so only the other player grid counts
                    // here, e.g. if the other grid holds IDs 4 and 9, MaxNum starts at 10. Rows
                    // whose ID cell is not an int make the cast throw.
                    if (dgv.Name.EndsWith("TeamPlayers"))
                    {
                        MaxNum = 0;
                        foreach (DataGridViewRow r in dgvFTeamPlayers.Rows)
                            if ((int)r.Cells[0].Value >= MaxNum)
                                MaxNum = (int)r.Cells[0].Value + 1;
                        foreach (DataGridViewRow r in dgvSTeamPlayers.Rows)
                            if ((int)r.Cells[0].Value >= MaxNum)
                                MaxNum = (int)r.Cells[0].Value + 1;
                    }
                    while (cr.ReadNextRecord())
                    {
                        dgv.Rows.Add();
                        // Team-info rows get ID 0 (first team) or 1 (second team). Player rows
                        // take TeamID from row 0 of the matching team-info grid, so that grid must
                        // already hold a row with an int ID.
                        if (dgv.Equals(dgvFTeamInfo))
                            dgv[0, dgv.RowCount - 1].Value = 0;
                        if (dgv.Equals(dgvSTeamInfo))
                            dgv[0, dgv.RowCount - 1].Value = 1;
                        if (dgv.Equals(dgvFTeamPlayers))
                        {
                            dgv[0, dgv.RowCount - 1].Value = MaxNum;
                            dgv[1, dgv.RowCount - 1].Value = (int)dgvFTeamInfo[0, 0].Value;
                            // ROrd is the row count right after the add, i.e. the row's 1-based
                            // position in file order.
                            dgv[2, dgv.RowCount - 1].Value = dgvFTeamPlayers.RowCount;
                        }
                        if (dgv.Equals(dgvSTeamPlayers))
                        {
                            dgv[0, dgv.RowCount - 1].Value = MaxNum;
                            dgv[1, dgv.RowCount - 1].Value = (int)dgvSTeamInfo[0, 0].Value;
                            dgv[2, dgv.RowCount - 1].Value = dgvSTeamPlayers.RowCount;
                        }
                        // offset is 3 for player grids and 1 otherwise. The loop stops at the last
                        // grid column, so extra CSV fields are dropped; a short record leaves its
                        // trailing cells empty.
                        for (int i = 0; i < cr.FieldCount && (((i + (dgv.Name.EndsWith("TeamPlayers") ? 3 : 1)) < dgv.Columns.Count)); i++)
                        {
                            if (dgv.Columns[i + (dgv.Name.EndsWith("TeamPlayers") ? 3 : 1)].ValueType != null)
                            {
                                // Integer columns are parsed with Convert.ToInt64, e.g. "12" gives
                                // 12 and "x" leaves the cell null.
                                if (dgv.Columns[i + (dgv.Name.EndsWith("TeamPlayers") ? 3 : 1)].ValueType.Equals(typeof(Int32))
                                    || dgv.Columns[i + (dgv.Name.EndsWith("TeamPlayers") ? 3 : 1)].ValueType.Equals(typeof(Int64)))
                                {
                                    try
                                    {
                                        dgv[i + (dgv.Name.EndsWith("TeamPlayers") ? 3 : 1), dgv.RowCount - 1].Value
                                        = Convert.ToInt64(cr.Fields[i]);
                                    }
                                    catch
                                    {
                                        dgv[i + (dgv.Name.EndsWith("TeamPlayers") ? 3 : 1), dgv.RowCount - 1].Value = null;

                                    }
                                    continue;
                                }
                            }
                            try
                            {
                                dgv[i + (dgv.Name.EndsWith("TeamPlayers") ? 3 : 1), dgv.RowCount - 1].Value = cr.Fields[i];
                            }
                            catch
                            {
                                dgv[i + (dgv.Name.EndsWith("TeamPlayers") ? 3 : 1), dgv.RowCount - 1].Value = null;

                            }
                        }
                        // Each imported row uses up one ID, so the next row or added player gets
                        // the next number.
                        MaxNum++;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Writes a grid back in the layout ReadCSV reads. Game info and translations are written
        /// transposed; every other grid is written as a header plus one record per row. It returns
        /// true, and errors from CsvWriter propagate.
        /// </summary>
        private bool WriteCSV(string FileName, DataGridView dgv)
        {
            CsvFile cf = new CsvFile();

            // The header pair matches the one ReadCSV looks for, so the exported file can be
            // imported again.
            if (dgv.Equals(dgvGameInfo) || dgv.Equals(dgvTrans))
            {
                { 
                    CsvRecord r = new CsvRecord();
                    if (dgv.Equals(dgvGameInfo))
                    {
                        r.Fields.AddRange(new string[] { "Key", "Value" });
                    }
                    else
                    {
                        r.Fields.AddRange(new string[] {"Term", "Translate"});
                    }
                    cf.Records.Add(r);
                }
                for (int i = 0; i < dgv.ColumnCount; i++)
                {
                    // Only columns tagged with a visible TypeOfColumn are written, as CsvName plus
                    // the value in row 0; null becomes "".
                    if (dgv.Columns[i] != null && dgv.Columns[i].Tag.GetType().Equals(typeof(TypeOfColumn)) && ((TypeOfColumn)dgv.Columns[i].Tag).Visible)
                    {
                        CsvRecord r = new CsvRecord();
                        r.Fields.AddRange(new string[] { 
                                ((TypeOfColumn)dgv.Columns[i].Tag).CsvName, 
                                (dgv[i,0].Value == null ? "" : dgv[i,0].Value.ToString()) });
                        cf.Records.Add(r);
                    }
                }
            }
            else
            {
                // The header holds the CsvName of every column whose Tag is a visible
                // TypeOfColumn.
                CsvRecord r = new CsvRecord();
                for (int i = 0; i < dgv.ColumnCount; i++)
                    if (dgv.Columns[i].Tag != null && dgv.Columns[i].Tag.GetType().Equals(typeof(TypeOfColumn)) 
                        && ((TypeOfColumn)dgv.Columns[i].Tag).Visible)
                        r.Fields.Add(((TypeOfColumn)dgv.Columns[i].Tag).CsvName);
                // With no such column nothing is added to cf, but the file is still written by
                // CsvWriter.
                if (r.Fields.Count > 0)
                {
                    cf.Records.Add(r);
                    for (int i = 0; i < dgv.RowCount; i++)
                    {
                        r = new CsvRecord();
                        for (int j = 0; j < dgv.ColumnCount; j++)
                            if (dgv.Columns[j].Tag != null && dgv.Columns[j].Tag.GetType().Equals(typeof(TypeOfColumn))
                                && ((TypeOfColumn)dgv.Columns[j].Tag).Visible)
                                r.Fields.Add(dgv[j, i].Value == null || dgv[j, i].Value == DBNull.Value ? "" : dgv[j, i].Value.ToString());
                        cf.Records.Add(r);
                    }
                }
            }

            using (CsvWriter cw = new CsvWriter())
            {
                cw.WriteCsv(cf, FileName);
            }

            return true;
        }

        /// <summary>
        /// Устанавливает свойство Changed при окончацнии редактирования ячейки
        /// </summary>
        private void dgv_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            bgvl = 0;
            this.Changed = true;
        }

        /// <summary>
        /// При загрузке формы считывает данные из файлов шаблонов : 
        /// GameInfo.csv и TeamInfo.csv
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            FormWindowState wst = new FormWindowState();
            Point loc = new Point();
            Size sz = new Size();
            int spv = 0,
                sph = 0;
            bool ch = false;

            // Restores window state, bounds, splitter distance, database path and dirty flag, all
            // saved by FormClosing under this form's Name.
            DataSaver.FormDeserialize(this.Name, out wst, out loc, out sz, out sph, out spv, out _dbf, out ch);
            this.Size = sz;
            this.Location = loc;
            this.WindowState = wst;
            this.dbfile = _dbf;
            this.Changed = ch;
            // Only one pair of team toolbar buttons is shown: ImportOrad for the non-FIBA build,
            // log watch and log import for FIBA.
            toolStripButton1.Visible = toolStripButton2.Visible = !IsFIBA;
            toolStripButton3.Visible = toolStripButton4.Visible = IsFIBA;

            // A saved distance outside the allowed range throws and is ignored.
            try
            {
                this.splitContainer2.SplitterDistance = spv;
            }
            catch{}

            bool loadOK;
            try
            {
                // A stored path for Key overrides the one restored above. If the lookup fails, the
                // restored path stays.
                SLLocalMachineKey kl = new SLLocalMachineKeyClass();
                string path = "";
                kl.Create("HockeyDataBase");
                kl.QueryStringValue(string.IsNullOrEmpty(Key) ? "DataBaseFileName" : Key, out path);
                kl.Close();
                dbfile = path;
            }
            catch { }
            // The next save copies GameEvent rows from the stored database, also when the grids
            // were restored after a language switch and OpenDB did not run.
            _olddbf = _dbf;
            loadOK = false;
            // Each grid is restored from DataSaver if it was stored (a language switch stores them
            // all), otherwise it is reset from its template. loadOK records whether any grid was
            // restored.
            if(DataSaver.CanDeserialize(dgvGameInfo.Name))
            {
                loadOK = true;
                DataSaver.DataGridViewDeserialize(ref dgvGameInfo);
            }
            else
            {
                newToolStripButton_Click(newToolStripButton0, null);
            }
            if (DataSaver.CanDeserialize(dgvTrans.Name))
            {
                loadOK = true;
                DataSaver.DataGridViewDeserialize(ref dgvTrans);
            }
            else
            {
                // Only the sender's last character matters to newToolStripButton_Click, so this
                // resets the translations grid.
                newToolStripButton_Click(openToolStripButton5, null);
            }
            if (DataSaver.CanDeserialize(dgvFTeamInfo.Name))
            {
                loadOK = true;
                DataSaver.DataGridViewDeserialize(ref dgvFTeamInfo);
            }
            else
            {
                newToolStripButton_Click(newToolStripButton1, null);
            }
            if (DataSaver.CanDeserialize(dgvSTeamInfo.Name))
            {
                loadOK = true;
                DataSaver.DataGridViewDeserialize(ref dgvSTeamInfo);
            }
            else
            {
                newToolStripButton_Click(newToolStripButton2, null);
            }
            if (DataSaver.CanDeserialize(dgvFTeamPlayers.Name))
            {
                loadOK = true;
                DataSaver.DataGridViewDeserialize(ref dgvFTeamPlayers);
                // ReadCSV, which did not run, fills the map FIBAScope reads; the restored columns
                // carry the same template names.
                foreach (DataGridViewColumn c in dgvFTeamPlayers.Columns)
                    if (c.Tag is TypeOfColumn && ((TypeOfColumn)c.Tag).Visible && !change.ContainsKey(((TypeOfColumn)c.Tag).Source))
                        change.Add(((TypeOfColumn)c.Tag).Source, ((TypeOfColumn)c.Tag).Name);
            }
            else
            {
                newToolStripButton_Click(newToolStripButton3, null);
            }
            if (DataSaver.CanDeserialize(dgvSTeamPlayers.Name))
            {
                loadOK = true;
                DataSaver.DataGridViewDeserialize(ref dgvSTeamPlayers);
            }
            else
            {
                newToolStripButton_Click(newToolStripButton4, null);
            }

            // Drops the stored grids so that they are restored only once.
            DataSaver.Clear();

            this.toolStripSplitButton1.Text = Application.CurrentCulture.LCID == 1049 ? "RU" : "EN";

            if (!String.IsNullOrEmpty(this.Key))
            {
                this.Text += " -- " + this.Key;
            }

            // No grid was restored, so the database is loaded from disk. If the path lookup
            // throws, the user must pick a file before editing can start.
            if (!loadOK)
			{
				try
				{
					SLLocalMachineKey kl = new SLLocalMachineKeyClass();
					string path = "";
					kl.Create("HockeyDataBase");
					try
					{
						kl.QueryStringValue(String.IsNullOrEmpty(Key) ? "DataBaseFileName" : Key, out path);
					}
					catch 
					{
						string pt;
						// Repeats until the chosen folder exists or can be created. Cancelling the
						// file dialog shows a warning: OK asks again, and Cancel closes the form
						// with LangCh and Changed cleared, so FormClosing neither prompts nor
						// marks data unsaved.
						while (true)
						{
							if (sfd.ShowDialog(this) != DialogResult.OK)
							{
								if (MessageBox.Show(this, BriviTor.Properties.Resources.MastDBPath, this.Text, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.Cancel)
									continue;
								kl.Close();
								LangCh = false;
								this.Changed = false;
								this.Close();
								return;
							}
							path = sfd.FileName;
							pt = Path.GetDirectoryName(path);
							if (Directory.Exists(pt))
								break;
							try
							{
								Directory.CreateDirectory(pt);
								break;
							}
							catch { }
						}
						// A new CSV folder is filled with the program folder's .csv templates; an
						// existing folder is left alone.
						pt = Path.Combine(pt, "CSV");
						if (!Directory.Exists(pt))
						{
							Directory.CreateDirectory(pt);
							foreach (String fl in Directory.GetFiles(Path.GetDirectoryName(Application.ExecutablePath), "*.csv"))
								File.Copy(fl, Path.Combine(pt, Path.GetFileName(fl)));
						}
						kl.SetStringValue(String.IsNullOrEmpty(Key) ? "DataBaseFileName" : Key, path, 1);
					}
					kl.Close();
					dbfile = path; 
					// OpenDB runs only if the file exists; otherwise the template grids stay and
					// are saved to that path on the first save.
					if (File.Exists(path))
					{
						OpenDB(path);
					}
					this.Changed = false;
				}
				catch { }
			}
        }

        /// <summary>
        /// Creates a new database. If data is unsaved it first asks to save: Cancel aborts, No
        /// discards, and Yes saves (asking for a path when none is set) and aborts if the save
        /// fails.
        /// </summary>
        private void newToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.Changed)
            {
                DialogResult ok = MessageBox.Show(this, BriviTor.Properties.Resources.DataNotSaved, BriviTor.Properties.Resources.CreateNew, 
                    MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                if (ok == DialogResult.Cancel) return;
                if (ok == DialogResult.Yes)
                {
                    string path = dbfile;
                    if (String.IsNullOrEmpty(path))
                    {
                        using (SaveFileDialog ofFileDialog1 = new SaveFileDialog()) 
                        {
                            ofFileDialog1.Title = BriviTor.Properties.Resources.SaveTitleDatabase;
                            ofFileDialog1.Filter = BriviTor.Properties.Resources.SaveFilterDB;
                            ofFileDialog1.FilterIndex = 0;
                            ofFileDialog1.DefaultExt = ".TitleDB";
                            SLRegServiceLib.SLDefaultDirectories df = new SLRegServiceLib.SLDefaultDirectoriesClass();
                            ofFileDialog1.InitialDirectory = String.IsNullOrEmpty(dbfile) ? df.GetDefaultDirectory() : Path.GetDirectoryName(dbfile);
                            ofFileDialog1.FileName = String.IsNullOrEmpty(dbfile) ? DateTime.Now.ToString("yyyyMMdd") + ".TitleDB" : Path.GetFileName(dbfile);

                            if (ofFileDialog1.ShowDialog(this) == DialogResult.OK)
                            {
                                path = ofFileDialog1.FileNames[0];
                            }
                            else return;
                        }
                    }
                    if (!SaveDB(path)) return;
                }
            }
            // Asks for the new database file, offering the current file's folder and name or, with
            // none, the default directory and today's date in yyyyMMdd form.
            using (SaveFileDialog ofFileDialog1 = new SaveFileDialog())
            {
                ofFileDialog1.Title = BriviTor.Properties.Resources.SaveTitleDatabase;
                ofFileDialog1.Filter = BriviTor.Properties.Resources.SaveFilterDB;
                ofFileDialog1.FilterIndex = 0;
                ofFileDialog1.DefaultExt = ".TitleDB";
                SLRegServiceLib.SLDefaultDirectories df = new SLRegServiceLib.SLDefaultDirectoriesClass();
                ofFileDialog1.InitialDirectory = String.IsNullOrEmpty(dbfile) ? df.GetDefaultDirectory() : Path.GetDirectoryName(dbfile);
                ofFileDialog1.FileName = String.IsNullOrEmpty(dbfile) ? DateTime.Now.ToString("yyyyMMdd") + ".TitleDB" : Path.GetFileName(dbfile);

                if (ofFileDialog1.ShowDialog(this) == DialogResult.OK)
                {
					dbfile = ofFileDialog1.FileNames[0];
					string pp = Path.Combine(Path.GetDirectoryName(dbfile), "CSV");
					// The new folder gets its own CSV templates copied from the program folder.
					if (!Directory.Exists(pp))
					{
						Directory.CreateDirectory(pp);
						foreach (String fl in Directory.GetFiles(Path.GetDirectoryName(Application.ExecutablePath), "*.csv"))
							File.Copy(fl, Path.Combine(pp, Path.GetFileName(fl)));
					}
                    this.Changed = false;
                    // Resets the GameEvent schema and every grid from the new folder's templates;
                    // newToolStripButton_Click looks beside dbfile, which was just set.
                    ReadCSV(Path.Combine(Path.GetDirectoryName(dbfile), "CSV\\GameEvent.csv"), dgvGameEvent);
                    newToolStripButton_Click(newToolStripButton0, null);
                    newToolStripButton_Click(newToolStripButton1, null);
                    newToolStripButton_Click(newToolStripButton2, null);
					newToolStripButton_Click(newToolStripButton3, null);
					newToolStripButton_Click(newToolStripButton4, null);
					newToolStripButton_Click(newToolStripButton5, null);
                    // With _olddbf empty, SaveDB copies no GameEvent rows and builds that table
                    // from the template schema.
                    _olddbf = "";
                    SaveDB(dbfile);
                    string pp1 = Path.Combine(Path.GetDirectoryName(dbfile), "BASE");
                    if (!Directory.Exists(pp1))
                    {
                        Directory.CreateDirectory(pp1);
                    }
                }
            }
        }

        /// <summary>
        /// Writes all grids to path + ".$$$", then deletes path and moves the temporary file into
        /// its place. Every error shows a message and returns false. On success it also rebases
        /// path columns, makes _olddbf the new file and stores the path in the SLLocalMachineKey
        /// entry.
        /// </summary>
        private bool SaveDB(string path)
        {
            try 
            {
                if (!Directory.Exists(Path.GetDirectoryName(path)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                }
                // A new CSV folder is filled from the current database's CSV folder if that
                // exists, else from the program folder; the two append .sql files are copied with
                // it.
                string s = Path.Combine(Path.GetDirectoryName(path), "CSV");
                if (!Directory.Exists(s))
                {
                    Directory.CreateDirectory(s);
                    string p = String.IsNullOrEmpty(dbfile) ? "" : Path.Combine(Path.GetDirectoryName(dbfile), "CSV");
                    if (!Directory.Exists(p))
                        p = Path.GetDirectoryName(Application.ExecutablePath);
                    foreach (String fl in Directory.GetFiles(p, "*.csv"))
                        File.Copy(fl, Path.Combine(s, Path.GetFileName(fl)));
                    if (File.Exists(Path.Combine(p, "PlayersAppend.sql")))
                        File.Copy(Path.Combine(p, "PlayersAppend.sql"), Path.Combine(s, "PlayersAppend.sql"));
                    if (File.Exists(Path.Combine(p, "TeamAppend.sql")))
                        File.Copy(Path.Combine(p, "TeamAppend.sql"), Path.Combine(s, "TeamAppend.sql"));
                }
                string create = "";
                Dictionary<int, object[]> d = new Dictionary<int, object[]>();
                string insert = "";
                string[,] cinf = new string[0, 0];
                bool ok = true;
                int col = 0;
                // When the database moves to another folder, path ("p") columns are rebased onto
                // the new folder, including the GameEvent grid's.
                string startdir = String.IsNullOrEmpty(dbfile) ? "" : Path.GetDirectoryName(dbfile);
                string enddir = Path.GetDirectoryName(path);
                if (!startdir.Equals(enddir, StringComparison.CurrentCultureIgnoreCase))
                {
                    DgvChangePath(dgvGameEvent, startdir, enddir);
                    DgvChangePath(dgvGameInfo, startdir, enddir);
                    DgvChangePath(dgvFTeamInfo, startdir, enddir);
                    DgvChangePath(dgvSTeamInfo, startdir, enddir);
                    DgvChangePath(dgvFTeamPlayers, startdir, enddir);
                    DgvChangePath(dgvSTeamPlayers, startdir, enddir);
                }
                // Reads the GameEvent CREATE statement and all rows from the previous database.
                // insert collects the parameter list, e.g. columns ID and T give "@ID, @T)", and
                // cinf pairs each parameter name with its upper-cased declared type.
                if (File.Exists(_olddbf))
                {
                    using (SqliteConnection connold = new SqliteConnection(String.Format("Version=3, uri=file:{0}", _olddbf)))
                    {
                        connold.Open();
                        using (SqliteCommand cmdold = (SqliteCommand)connold.CreateCommand())
                        {
                            SqliteDataReader reader = null;
                            try
                            {
                                cmdold.CommandText = "SELECT sql FROM sqlite_master WHERE type=\"table\" and name=\"GameEvent\"";
                                create = cmdold.ExecuteScalar().ToString();

                                cmdold.CommandText = "SELECT * FROM GameEvent ORDER BY ID";
                                reader = cmdold.ExecuteReader();
                                cinf = new string[reader.FieldCount, 2];
                                col = reader.FieldCount;
                                int cc = 0;
                                for (int i = 0; i < reader.FieldCount; i++)
                                {
                                    cinf[cc, 0] = "@" + reader.GetName(i);
                                    cinf[cc++, 1] = reader.GetDataTypeName(i).ToUpper();

                                    insert += "@" + reader.GetName(i) + ( i < reader.FieldCount - 1 ? ", " : ")");
                                }
                            }
                            catch
                            {
                                // If reading fails, no rows are copied; create keeps whatever
                                // schema text was read, and stays empty if even that failed.
                                ok = false;
                                insert = String.Empty;
                            }
                            if (ok)
                            {
                                insert = "INSERT INTO GameEvent VALUES (" + insert;
                                while (reader.Read())
                                {
                                    object[] o = new object[reader.FieldCount];
                                    reader.GetValues(o);
                                    // Rows are keyed by their ID; a repeated ID throws, and the
                                    // outer catch reports it and returns false.
                                    d.Add((int)reader["ID"], o);
                                }
                            }
                        }
                        connold.Close();
                    }
                }
                {
                    using (SqliteConnection sql = new SqliteConnection(String.Format("Version=3, uri=file:{0}", path + ".$$$")))
                    {
                        // Up to five opens, 233 ms apart, stopping as soon as the connection
                        // reports Open.
                        for (int i = 0; i < 5; i++)
                        {
                            if (i > 0)
                            {
                                System.Threading.Thread.Sleep(233);
                            }
                            sql.Open();
                            if (sql.State == ConnectionState.Open) break;
                        }
                        try
                        {
                            string s_teams = "INSERT INTO Teams VALUES (@id, ";
                            string s_player = "INSERT INTO Players VALUES (@id, @teamid, ";
                            using (SqliteCommand cmd = (SqliteCommand)sql.CreateCommand())
                            {
                                // Each DROP ignores errors because the table need not exist in the
                                // temporary file.
                                cmd.CommandText = "DROP TABLE GameEvent";
                                try
                                {
                                    cmd.ExecuteNonQuery();
                                }
                                catch { }
                                if (String.IsNullOrEmpty(create))
                                {
                                    // A database never opened here (first start, language switch) has
                                    // no schema loaded yet; it comes from the CSV folder made above.
                                    if (dgvGameEvent.ColumnCount == 0)
                                        ReadCSV(Path.Combine(s, "GameEvent.csv"), dgvGameEvent);
                                    string ss = "CREATE TABLE GameEvent (";
                                    foreach (DataGridViewColumn c in dgvGameEvent.Columns)
                                    {
                                        ss += c.HeaderText + " " + c.Tag.ToString() + ", ";
                                    }
                                    cmd.CommandText = ss.TrimEnd(", ".ToCharArray()) + ")";
                                }
                                else
                                    cmd.CommandText = create;
                                cmd.ExecuteNonQuery();
                                // Rows are inserted with typed parameters: declared type INTEGER
                                // maps to Int64, everything else to String.
                                if (!String.IsNullOrEmpty(insert) && d.Count > 0)
                                {
                                    cmd.CommandText = insert;
                                    for (int i = 0; i < col; i++)
                                        cmd.Parameters.Add(new SqliteParameter(cinf[i,0], cinf[i, 1] == "INTEGER" ? DbType.Int64 : DbType.String));
                                    foreach(int k in d.Keys)
                                    {
                                        for (int i = 0; i < col; i++)
                                            cmd.Parameters[cinf[i, 0]].Value = d[k][i];
                                        cmd.ExecuteNonQuery();
                                    }
                                }
                                cmd.CommandText = "DROP TABLE GameInfo";
                                try
                                {
                                    cmd.ExecuteNonQuery();
                                }
                                catch { }
                                // GameInfo has a fixed Key/Value schema and holds both the
                                // game-info and the translation values.
                                cmd.CommandText = "CREATE TABLE GameInfo (ID INTEGER PRIMARY KEY,Key VARCHAR(100),Value VARCHAR(100))";
                                cmd.ExecuteNonQuery();
                                cmd.CommandText = "DROP TABLE Teams";
                                try
                                {
                                    cmd.ExecuteNonQuery();
                                }
                                catch { }
                                // Teams gets one column per visible template column of the first
                                // team, e.g. Name ("s") and Score ("i") give "CREATE TABLE Teams
                                // (ID INTEGER PRIMARY KEY, Name VARCHAR(100), Score INTEGER)".
                                s = "CREATE TABLE Teams (ID INTEGER PRIMARY KEY, ";
                                foreach (DataGridViewColumn c in dgvFTeamInfo.Columns)
                                {
                                    if (c.Tag == null || !c.Tag.GetType().Equals(typeof(TypeOfColumn)) || !((TypeOfColumn)c.Tag).Visible)
                                        continue;
                                    s += ((TypeOfColumn)c.Tag).Name + " " + (((TypeOfColumn)c.Tag).CsvType == "i" ? "INTEGER" : "VARCHAR(100)")+ ", ";
                                    s_teams += "@" + ((TypeOfColumn)c.Tag).Name + ", ";
                                }
                                // Cuts the trailing ", " from the parameter list and closes it.
                                s_teams = s_teams.Substring(0,s_teams.Length-2) + ")";
                                cmd.CommandText = s.Substring(0, s.Length - 2) + ")";                            
                                 cmd.ExecuteNonQuery();
                                // TeamAppend SQL, if loaded, runs right after the table is
                                // created; its errors are ignored.
                                if (dgvFTeamInfo.Tag != null && dgvFTeamInfo.Tag.GetType().Equals(typeof(String))
                                    && !String.IsNullOrEmpty((String)dgvFTeamInfo.Tag))
                                {
                                    cmd.CommandText = (string)dgvFTeamInfo.Tag;
                                    try
                                    {
                                        cmd.ExecuteNonQuery();
                                    }
                                    catch { }
                                }
                                cmd.CommandText = "DROP TABLE Players";
                                try
                                {
                                    cmd.ExecuteNonQuery();
                                }
                                catch { }
                                // Players is keyed on (ID, TeamID) and indexed on TeamID; its
                                // columns come from the first team's player grid.
                                s = "CREATE TABLE Players (ID INTEGER, TeamID INTEGER, ";
                                foreach (DataGridViewColumn c in dgvFTeamPlayers.Columns)
                                {
                                    if (c.Tag == null || !c.Tag.GetType().Equals(typeof(TypeOfColumn)) || !((TypeOfColumn)c.Tag).Visible)
                                        continue;
                                    s += ((TypeOfColumn)c.Tag).Name + " " + (((TypeOfColumn)c.Tag).CsvType == "i" ? "INTETGER" : "VARCHAR(100)") + ", ";
                                    s_player += "@" + ((TypeOfColumn)c.Tag).Name + ", ";
                                }
                                s_player = s_player.Substring(0, s_player.Length - 2) + ")";
                                cmd.CommandText = s.Substring(0, s.Length - 2) + ", PRIMARY KEY (ID, TeamID))";
                                cmd.ExecuteNonQuery();
                                cmd.CommandText = "CREATE INDEX pl_team ON Players(TeamID);";
                                cmd.ExecuteNonQuery();
                                if (dgvFTeamPlayers.Tag != null && dgvFTeamPlayers.Tag.GetType().Equals(typeof(String))
                                    && !String.IsNullOrEmpty((String)dgvFTeamPlayers.Tag))
                                {
                                    cmd.CommandText = (string)dgvFTeamPlayers.Tag;
                                    try
                                    {
                                        cmd.ExecuteNonQuery();
                                    }
                                    catch { }
                                }
                            }
                            using (SqliteCommand cmd = (SqliteCommand)sql.CreateCommand())
                            {

                                // One GameInfo row per game-info column, then one per translation
                                // column, with IDs continuing, e.g. five game-info columns take
                                // IDs 0–4 and translations start at 5. Every column of both grids
                                // must carry a TypeOfColumn Tag.
                                cmd.CommandText = "INSERT INTO GameInfo VALUES (@id, @key, @value)";

                                cmd.Parameters.Add(new SqliteParameter("@id", DbType.Int64));
                                cmd.Parameters.Add(new SqliteParameter("@key", DbType.String));
                                cmd.Parameters.Add(new SqliteParameter("@value", DbType.String));
                                int id = 0;
                                for (int j = 0; j < dgvGameInfo.Columns.Count; j++)
                                {
                                    cmd.Parameters["@id"].Value = id++;
                                    cmd.Parameters["@key"].Value = ((TypeOfColumn)dgvGameInfo.Columns[j].Tag).Name;
                                    cmd.Parameters["@value"].Value = dgvGameInfo[j,0].Value == null ? "" : dgvGameInfo[j, 0].Value.ToString();
                                    cmd.ExecuteNonQuery();
                                }
                                for (int j = 0; j < dgvTrans.Columns.Count; j++)
                                {
                                    cmd.Parameters["@id"].Value = id++;
                                    cmd.Parameters["@key"].Value = ((TypeOfColumn)dgvTrans.Columns[j].Tag).Name;
                                    cmd.Parameters["@value"].Value = dgvTrans[j, 0].Value == null ? "" : dgvTrans[j, 0].Value.ToString();
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            // Both teams share one command. The second team sets the parameters
                            // created for the first team's columns by name, so both grids must
                            // have the same column names.
                            using (SqliteCommand cmd = (SqliteCommand)sql.CreateCommand())
                            {
                                cmd.CommandText = s_teams;
                                cmd.Parameters.Add(new SqliteParameter("@id", DbType.Int64));
                                cmd.Parameters["@id"].Value = (int)dgvFTeamInfo[0, 0].Value;
                                for (int i = 1; i < dgvFTeamInfo.Columns.Count; i++)
                                {
                                    cmd.Parameters.Add(new SqliteParameter("@" + ((TypeOfColumn)dgvFTeamInfo.Columns[i].Tag).Name,
                                    ((TypeOfColumn)dgvFTeamInfo.Columns[i].Tag).CsvType == "i" ? DbType.Int64 : DbType.String));
                                    cmd.Parameters["@" + ((TypeOfColumn)dgvFTeamInfo.Columns[i].Tag).Name].Value = 
                                        dgvFTeamInfo[i, 0].Value == null ?
                                        ((TypeOfColumn)dgvFTeamInfo.Columns[i].Tag).CsvType == "i" ? (object)0 : "" :
                                        dgvFTeamInfo[i, 0].Value;
                                }
                                cmd.ExecuteNonQuery();
                                cmd.Parameters["@id"].Value = (int)dgvSTeamInfo[0, 0].Value;
                                for (int i = 1; i < dgvSTeamInfo.Columns.Count; i++)
                                {
                                    cmd.Parameters["@" + ((TypeOfColumn)dgvSTeamInfo.Columns[i].Tag).Name].Value = 
                                        dgvSTeamInfo[i, 0].Value == null ?
                                        ((TypeOfColumn)dgvSTeamInfo.Columns[i].Tag).CsvType == "i" ? (object)0 : "" :
                                        dgvSTeamInfo[i, 0].Value;
                                }
                                cmd.ExecuteNonQuery();
                            }
                            // Player parameters are created from the first team's columns and
                            // reused for the second team; the team ID comes from each team-info
                            // grid's row 0.
                            using (SqliteCommand cmd = (SqliteCommand)sql.CreateCommand())
                            {
                                cmd.CommandText = s_player;
                                cmd.Parameters.Add(new SqliteParameter("@id", DbType.Int64));
                                cmd.Parameters.Add(new SqliteParameter("@teamid", DbType.Int64));
                                cmd.Parameters["@teamid"].Value = (int)dgvFTeamInfo[0, 0].Value;
                                for (int i = 2; i < dgvFTeamPlayers.Columns.Count; i++)
                                {
                                    cmd.Parameters.Add(new SqliteParameter("@" + ((TypeOfColumn)dgvFTeamPlayers.Columns[i].Tag).Name,
                                    ((TypeOfColumn)dgvFTeamPlayers.Columns[i].Tag).CsvType == "i" ? DbType.Int64 : DbType.String));
                                }
                                // Players are written in ROrd order 1..RowCount by scanning for
                                // each number. An order number no row holds is skipped, so a
                                // player whose ROrd is outside that range is not saved.
                                for (int j = 1; j <= dgvFTeamPlayers.RowCount; j++)
                                {
                                    DataGridViewRow r = null;
                                    for (int i = 0; i < dgvFTeamPlayers.RowCount; i++)
                                    {
                                        if ((int)dgvFTeamPlayers[2, i].Value == j)
                                        {
                                            r = dgvFTeamPlayers.Rows[i];
                                            break;
                                        }
                                    }
                                    if (r != null)
                                    {
                                        cmd.Parameters["@id"].Value = r.Cells[0].Value;
                                        for (int i = 3; i < dgvFTeamPlayers.Columns.Count; i++)
                                        {
                                            cmd.Parameters["@" + ((TypeOfColumn)dgvFTeamPlayers.Columns[i].Tag).Name].Value =
                                                r.Cells[i].Value == null ? 
                                                ((TypeOfColumn)dgvFTeamPlayers.Columns[i].Tag).CsvType == "i" ? (object)0 : "" :
                                                r.Cells[i].Value;
                                        }
                                        cmd.ExecuteNonQuery();
                                    }
                                }
                                cmd.Parameters["@teamid"].Value = (int)dgvSTeamInfo[0, 0].Value;
                                for (int j = 1; j <= dgvSTeamPlayers.RowCount; j++)
                                {
                                    DataGridViewRow r = null;
                                    for (int i = 0; i < dgvSTeamPlayers.RowCount; i++)
                                    {
                                        if ((int)dgvSTeamPlayers[2, i].Value == j)
                                        {
                                            r = dgvSTeamPlayers.Rows[i];
                                            break;
                                        }
                                    }
                                    if (r != null)
                                    {
                                        cmd.Parameters["@id"].Value = r.Cells[0].Value;
                                        for (int i = 3; i < dgvSTeamPlayers.Columns.Count; i++)
                                        {
                                            cmd.Parameters["@" + ((TypeOfColumn)dgvSTeamPlayers.Columns[i].Tag).Name].Value =
                                                r.Cells[i].Value == null ?
                                                ((TypeOfColumn)dgvSTeamPlayers.Columns[i].Tag).CsvType == "i" ? (object)0 : "" :
                                                r.Cells[i].Value;
                                        }
                                        cmd.ExecuteNonQuery();
                                    }
                                }
                            }
                            // The temporary file is closed before it replaces the target.
                            sql.Close();
                            // Deleting the old file is tried up to 11 times, 10 ms apart.
                            // File.Delete does not throw when the file is absent, so the first
                            // save of a new path succeeds at once.
                            bool again = true;
                            int max = 10;
                            do
                            {
                                again = false;
                                try
                                {
                                    File.Delete(path);
                                }
                                catch
                                {
                                    again = true;
                                    System.Threading.Thread.Sleep(10);
                                }
                                if (!again) break;
                            }
                            while (max-- > 0);
                            // The exception is caught below, which removes the temporary file and
                            // returns false.
                            if (again) throw new IOException("Can't delete old file.");
                            File.Move(path + ".$$$", path);
                            // The file just written holds the current GameEvent rows, so the next
                            // save copies them from it.
                            _olddbf = path;

                            // The path is always stored as "DataBaseFileName", and also under Key
                            // when Key differs from that ignoring case.
                            SLLocalMachineKey kl = new SLLocalMachineKeyClass();
                            kl.Create("HockeyDataBase");
                            kl.SetStringValue("DataBaseFileName", path, 1);
                            if (Key.ToLower() != "databasefilename")
                                kl.SetStringValue(Key, path, 1);
                            kl.Close();
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(this, ex.Message , BriviTor.Properties.Resources.SaveTitleDatabase,
                                       MessageBoxButtons.OK, MessageBoxIcon.Error);
                            sql.Close();
                            System.IO.File.Delete(path + ".$$$");
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, BriviTor.Properties.Resources.SaveTitleDatabase,
                                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Saves to dbfile, asking for a path if there is none. After a successful save, each
        /// player grid's ROrd is renumbered to its current row order, e.g. rows shown with 2, 1, 3
        /// become 1, 2, 3.
        /// </summary>
        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string path = dbfile;
            if (String.IsNullOrEmpty(path))
            {
                using (SaveFileDialog ofFileDialog1 = new SaveFileDialog()) 
                {
                    ofFileDialog1.Title = BriviTor.Properties.Resources.SaveTitleDatabase;
                    ofFileDialog1.Filter = BriviTor.Properties.Resources.SaveFilterDB;
                    ofFileDialog1.FilterIndex = 0;
                    ofFileDialog1.DefaultExt = ".TitleDB";
                    SLRegServiceLib.SLDefaultDirectories df = new SLRegServiceLib.SLDefaultDirectoriesClass();
                    ofFileDialog1.InitialDirectory = String.IsNullOrEmpty(dbfile) ? df.GetDefaultDirectory() : Path.GetDirectoryName(dbfile);
                    ofFileDialog1.FileName = String.IsNullOrEmpty(dbfile) ? DateTime.Now.ToString("yyyyMMdd") + ".TitleDB" : Path.GetFileName(dbfile);

                    if (ofFileDialog1.ShowDialog(this) == DialogResult.OK)
                    {
                        path = ofFileDialog1.FileNames[0];
                    } else return;
                }
            }
            if (SaveDB(path))
            {
                dbfile = path;
                Changed = false;
                String colname = this.dgvFTeamPlayers.Name + "ROrd";
                for (int i = 0; i < this.dgvFTeamPlayers.RowCount; i++)
                    this.dgvFTeamPlayers[colname, i].Value = i + 1;
                colname = this.dgvSTeamPlayers.Name + "ROrd";
                for (int i = 0; i < this.dgvSTeamPlayers.RowCount; i++)
                    this.dgvSTeamPlayers[colname, i].Value = i + 1;
                this.dgvFTeamPlayers.Refresh();
                this.dgvSTeamPlayers.Refresh();
            }
        }

        /// <summary>
        /// Always asks for a path, even when one is set. A cancelled dialog leaves everything as it
        /// was.
        /// </summary>
        private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string path = dbfile;

            using (SaveFileDialog ofFileDialog1 = new SaveFileDialog())
            {
                ofFileDialog1.Title = BriviTor.Properties.Resources.SaveTitleDatabase;
                ofFileDialog1.Filter = BriviTor.Properties.Resources.SaveFilterDB;
                ofFileDialog1.FilterIndex = 0;
                ofFileDialog1.DefaultExt = ".TitleDB";
                SLRegServiceLib.SLDefaultDirectories df = new SLRegServiceLib.SLDefaultDirectoriesClass();
                ofFileDialog1.InitialDirectory = String.IsNullOrEmpty(dbfile) ? df.GetDefaultDirectory() : Path.GetDirectoryName(dbfile);
                ofFileDialog1.FileName = String.IsNullOrEmpty(dbfile) ? DateTime.Now.ToString("yyyyMMdd") + ".TitleDB" : Path.GetFileName(dbfile);

                if (ofFileDialog1.ShowDialog(this) == DialogResult.OK)
                {
                    path = ofFileDialog1.FileNames[0];
                }
                else
                {
                    return;
                }
            }
            if (SaveDB(path))
            {
                dbfile = path;
                Changed = false;
            }
        }

        /// <summary>
        /// Asks for an existing database file and loads it through OpenDB.
        /// </summary>
        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofFileDialog1 = new OpenFileDialog())
            {
                ofFileDialog1.Multiselect = false;
                ofFileDialog1.Title = BriviTor.Properties.Resources.OpenTitleDatabase;
                ofFileDialog1.Filter = BriviTor.Properties.Resources.SaveFilterDB;
                ofFileDialog1.FilterIndex = 0;
                ofFileDialog1.DefaultExt = ".TitleDB";
                ofFileDialog1.CheckFileExists = true;
                if (ofFileDialog1.ShowDialog(this) == DialogResult.OK)
                {
                    OpenDB(ofFileDialog1.FileNames[0]);
                }
            }
        }

        /// <summary>
        /// Adds a player to the first team, or to the second when the sender's Name ends in "4".
        /// The sender is cast to ToolStripButton, so dgvFTeamPlayers_KeyUp passes the toolbar
        /// buttons.
        /// </summary>
        private void addToolStripButton3_Click(object sender, EventArgs e)
        {
            DataGridView dgv = this.dgvFTeamPlayers;
            if ((((ToolStripButton)sender).Name).EndsWith("4"))
                dgv = this.dgvSTeamPlayers;
            int i = 0;
            if (dgv.Rows.Count == 0 || dgv.SelectedCells.Count == 0)
                i = dgv.Rows.Add();
            else
            {
                // The row is inserted after the first selected cell's row, or appended when the
                // grid is empty or nothing is selected.
                i = dgv.SelectedCells[0].RowIndex + 1;
                dgv.Rows.Insert(i, 1);
            }
            // Takes the next shared ID and gives the row the last order number, even when it is
            // inserted in the middle, e.g. inserting after row 0 of three gives ROrd 4.
            dgv[0, i].Value = MaxNum++;
            dgv[1, i].Value = dgv.Equals(dgvFTeamPlayers) ? (int)dgvFTeamInfo[0, 0].Value : (int)dgvSTeamInfo[0, 0].Value;
            dgv[2, i].Value = dgv.RowCount;

            // Focuses the grid and starts editing the first data column when it is visible.
            dgv.Select();
            if (dgv.Columns[3].Visible)
                dgv.CurrentCell = dgv[3, i];
            dgv.BeginEdit(false);

            Changed = true;
        }

        /// <summary>
        /// Removes the row of the first selected cell from the chosen player grid and closes the
        /// gap in the order numbers. Changed is set even when nothing was selected.
        /// </summary>
        private void removeToolStripButton3_Click(object sender, EventArgs e)
        {
            DataGridView dgv = this.dgvFTeamPlayers;
            if ((((ToolStripButton)sender).Name).EndsWith("4"))
                dgv = this.dgvSTeamPlayers;
            if (dgv.SelectedCells.Count != 0)
            {
                int maxrow = dgv.RowCount;
                int rOrd = (int)dgv[2, dgv.SelectedCells[0].RowIndex].Value;
                int nRow = dgv.SelectedCells[0].RowIndex;
                int nCol = dgv.SelectedCells[0].ColumnIndex;
                dgv.Rows.RemoveAt(nRow);

                // Later order numbers move down one, in ascending order so no row is decremented
                // twice, e.g. removing ROrd 2 of 1..5 turns 3, 4, 5 into 2, 3, 4.
                for (int i = rOrd + 1; i <= maxrow; i++)
                {
                    foreach (DataGridViewRow r in dgv.Rows)
                    {
                        if ((int)r.Cells[2].Value == i)
                        {
                            r.Cells[2].Value = (int)r.Cells[2].Value - 1;
                            break;
                        }
                    }
                }
                // Reselects the same column at the same row index, or the last row if the removed
                // row was the last one.
                if (dgv.Rows.Count != 0)
                {
                    dgv[nCol, (nRow < dgv.Rows.Count ? nRow : dgv.Rows.Count - 1)].Selected = true;
                }

            }
            Changed = true;
        }

        /// <summary>
        /// Stops the log watcher and waits up to 500 × 10 ms for FIBAScope to finish before asking
        /// about unsaved data.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            DoCircle = false;
            int tmo = 500;
            while(!Stoped && tmo-- > 0)
                System.Threading.Thread.Sleep(10);

			e.Cancel = false;
            if (!LangCh)
            {
				if (this.WindowState == FormWindowState.Minimized)
					this.WindowState = FormWindowState.Normal;
                // Yes saves and cancels the close if data is still unsaved (e.g. the save failed),
                // No closes, and any other answer cancels. A language switch skips this prompt,
                // and Form1_Load restores the grids and the flag.
                if (this.Changed)
                {
                    DialogResult res = MessageBox.Show(this, BriviTor.Properties.Resources.DataNotSaved, BriviTor.Properties.Resources.Exit,
                        MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    if (res == DialogResult.Yes)
                    {
                        saveToolStripMenuItem_Click(saveToolStripMenuItem, null);
                        if (this.Changed)
                            e.Cancel = true;
                    }
                    else if (res != DialogResult.No)
                    {
                        e.Cancel = true;
                    }
                }
            }
            // Window state, bounds, splitter and dirty flag are stored even when the close is
            // cancelled. The 0 and the splitter distance land in Form1_Load's sph and spv.
            DataSaver.FormSerialize(this.Name, this.WindowState, this.BeginLocation, this.BeginSize, 0, this.splitContainer2.SplitterDistance, dbfile, this.Changed);
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Fills SLAbout.Dialog with the assembly's product name, when present, and the description
        /// resource.
        /// </summary>
        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (SLAbout.Dialog AboutDialog = new SLAbout.Dialog())
            {
                Object[] Attributes = System.Reflection.Assembly.GetExecutingAssembly()
                    .GetCustomAttributes(typeof(System.Reflection.AssemblyProductAttribute), false);
                if (Attributes.Length > 0)
                    AboutDialog.ProgramName = ((System.Reflection.AssemblyProductAttribute)Attributes[0]).Product;

                AboutDialog.ProgramDescr = 
                    BriviTor.Properties.Resources.AppDescription;

                AboutDialog.Show(this.FindForm().Handle, false);
            }
        }


		/// <summary>
		/// Shared by both language items, whose Tag holds a culture name. It acts only when that
		/// culture's LCID differs from the stored setting: it saves the new setting, stores all six
		/// grids in DataSaver for Form1_Load to restore, and closes the form.
		/// </summary>
		private void englishToolStripMenuItem_Click(object sender, EventArgs e)
		{
			LangCh = Settings.Default.Language != CultureInfo.GetCultureInfo(((ToolStripMenuItem)(sender)).Tag.ToString()).LCID;
			if (LangCh)
			{
				Settings.Default.Language = CultureInfo.GetCultureInfo(((ToolStripMenuItem)(sender)).Tag.ToString()).LCID;
				Settings.Default.Save();
				DataSaver.DataGridViewSerialize(dgvGameInfo);
				DataSaver.DataGridViewSerialize(dgvTrans);
				DataSaver.DataGridViewSerialize(dgvFTeamInfo);
				DataSaver.DataGridViewSerialize(dgvSTeamInfo);
				DataSaver.DataGridViewSerialize(dgvFTeamPlayers);
				DataSaver.DataGridViewSerialize(dgvSTeamPlayers);
				this.Close();
			}
        }

        /// <summary>
        /// Tracks the Normal-state position only, so a maximised or minimised window does not
        /// overwrite it.
        /// </summary>
        private void Form1_LocationChanged(object sender, EventArgs e)
        {
            if (this.WindowState == FormWindowState.Normal)
                this.BeginLocation = new Point(this.Location.X, this.Location.Y);
        }

        /// <summary>
        /// Tracks the Normal-state size only, for the same reason as Form1_LocationChanged.
        /// </summary>
        private void Form1_Resize(object sender, EventArgs e)
        {
            if (this.WindowState == FormWindowState.Normal)
                BeginSize = new Size(this.Size.Width, this.Size.Height);
        }

        /// <summary>
        /// Header clicks on every grid. Middle click changes the case of a text column; right click
        /// opens a checked list for choosing which columns are shown.
        /// </summary>
        private void dgvFTeamInfo_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            sdgv = (DataGridView)sender;
            ColumnIndex = e.ColumnIndex;
            
            if (e.Button == MouseButtons.Middle)
            {
                // Only columns whose CsvType is "s" are changed. Every non-empty cell goes through
                // the current step, e.g. "aBc" becomes "ABC", then "abc" on the next click, then
                // "Abc".
                if (sdgv.Columns[ColumnIndex].Tag != null && ((TypeOfColumn)sdgv.Columns[ColumnIndex].Tag).CsvType == "s")
                {
                    int j;
                    for (j = 0; j < sdgv.RowCount; j++)
                    {
                        if (!String.IsNullOrEmpty((string)sdgv[ColumnIndex, j].Value))
                            sdgv[ColumnIndex, j].Value = sort == 0 ? ((string)sdgv[ColumnIndex, j].Value).ToUpper() :
                                sort == 1 ? ((string)sdgv[ColumnIndex, j].Value).ToLower() :
                                ((string)sdgv[ColumnIndex, j].Value).Substring(0, 1).ToUpper() + ((string)sdgv[ColumnIndex, j].Value).Substring(1).ToLower();
                    }
                    this.sort = (this.sort + 1) % 3;
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                // Builds a column picker on the form. Each column with a visible TypeOfColumn
                // becomes an item, checked when the column is shown.
                sdgv.ContextMenuStrip = null;
                CustomCheckedListBox ccll = new CustomCheckedListBox();

                ccll.Visible = false;
                ccll.Leave += new EventHandler(columnSel_Leave);
                ccll.CheckOnClick = true;
                // The picker opens 2 pixels right of the cursor, or to its left when it would pass
                // the form's width; the screen point is then converted to form coordinates.
                Point p = new Point(Cursor.Position.X + (Cursor.Position.X + 2 + ccll.Width < this.Width ? 2 : -2 - ccll.Width),
                    Cursor.Position.Y + 2);
                this.Controls.Add(ccll);
                ccll.Parent = this;
                p = this.PointToClient(p);
                ccll.BringToFront();
                ccll.Items.Clear();
                foreach (DataGridViewColumn c in sdgv.Columns)
                {
                    if (c.Tag != null && ((TypeOfColumn)c.Tag).Visible)
                         ccll.Items.Add(new ComItem(c.Index, c.HeaderText), c.Visible);
                }
                ccll.Sorted = false;
                ccll.Stretch();
                ccll.Location = p;
                ccll.IntegralHeight = true;
                
                ccll.Enabled = ccll.Visible = true;
                // Focus is needed so that leaving the picker raises Leave, which applies the
                // choice.
                ccll.Focus();
            }
        }

        /// <summary>
        /// Applies the picker's choices and disposes it. If every item is unchecked, the first is
        /// checked again, so at least one listed column stays visible.
        /// </summary>
        void columnSel_Leave(object Sender, EventArgs e)
        {
            CustomCheckedListBox cc = (CustomCheckedListBox)(Sender);
            if (cc.Items.Count > 0 && cc.CheckedItems.Count == 0)
            {
                cc.SetItemChecked(0, true);
            }
            foreach (ComItem co in cc.Items)
                sdgv.Columns[co.Ord].Visible = cc.CheckedItems.Contains(co);
            cc.Leave -= new EventHandler(columnSel_Leave);
            cc.Visible = false;
            this.Controls.Remove(cc);
            cc.Dispose();
            GC.Collect();
        }



        
        private void dgvGameInfo_ColumnHeaderMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            
        }

        /// <summary>
        /// Exports one grid, chosen by the trailing digit of the sender's Name (see
        /// openToolStripButton_Click), to a CSV file. The local sfd hides the designer's sfd field.
        /// </summary>
        private void saveToolStripButtonGame_Click(object sender, EventArgs e)
        {
            string pref = "";
            if (sender.GetType() == typeof(ToolStripButton))
                pref = ((ToolStripButton)sender).Name.Substring(((ToolStripButton)sender).Name.Length - 1);
            else if (sender.GetType() == typeof(ToolStripMenuItem))
            {
                pref = ((ToolStripMenuItem)sender).Name.Substring(((ToolStripMenuItem)sender).Name.Length - 1);
            }
            else { return; };
            SaveFileDialog sfd = new SaveFileDialog();
            DataGridView dgv = null;
            switch (pref)
            {
                case "0":
                    dgv = this.dgvGameInfo;
                    sfd.Title = BriviTor.Properties.Resources.ExportGameInfo;
                    break;

                case "1":
                    dgv = this.dgvFTeamInfo;
                    sfd.Title = BriviTor.Properties.Resources.ExportFirstTeamInfo;
                    break;

                case "2":
                    dgv = this.dgvSTeamInfo;
                    sfd.Title = BriviTor.Properties.Resources.ExportSecondTeamInfo;
                    break;

                case "3":
                    dgv = this.dgvFTeamPlayers;
                    sfd.Title = BriviTor.Properties.Resources.ExportFPlayers;
                    break;

                case "4":
                    dgv = this.dgvSTeamPlayers;
                    sfd.Title = BriviTor.Properties.Resources.ExportSPlayers;
                    break;

                case "5":
                    dgv = this.dgvTrans;
                    sfd.Title = BriviTor.Properties.Resources.ExportTranslate;
                    break;
            }
            sfd.Filter = "File CSV (*.csv)|*.csv||";
            sfd.CheckPathExists = true;
            if (sfd.ShowDialog(this) == DialogResult.OK)
                WriteCSV(sfd.FileNames[0], dgv);

        }

        /// <summary>
        /// Double-clicking a path column picks a file and stores it relative to the database
        /// folder. A cell in edit mode gets its editor refreshed so it shows the new value (CancelEdit:
        /// under Mono EndEdit would write the editor's old text back over it).
        /// </summary>
        private void dgvGameInfo_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            DataGridView dgv = (DataGridView)sender;
            if (e.ColumnIndex >= 0 && e.ColumnIndex < dgv.ColumnCount
                && dgv.Columns[e.ColumnIndex].Tag != null 
                && dgv.Columns[e.ColumnIndex].Tag.GetType().Equals(typeof(TypeOfColumn))
                && ((TypeOfColumn)dgv.Columns[e.ColumnIndex].Tag).CsvType == "p"
                && e.RowIndex >= 0 && e.RowIndex < dgv.RowCount && (ofp.ShowDialog(this) == DialogResult.OK))
            {
                dgv[e.ColumnIndex, e.RowIndex].Value = 
                    LoadFile.RelativePath(Path.GetDirectoryName(dbfile), ofp.FileNames[0]);
                if (dgv[e.ColumnIndex, e.RowIndex].IsInEditMode)
                {
                    dgv.CancelEdit();
                    dgv.BeginEdit(false);
                }
                this.Changed = true;
            }
        }

        private void dgvGameInfo_KeyUp(object sender, KeyEventArgs e)
        {
            
        }


        /// <summary>
        /// Rewrites every non-empty value in "p" columns relative to newpath. With an old folder,
        /// the value is first joined to it, e.g. old "C:\A", value "img\x.png" and new "D:\B" pass
        /// "C:\A\img\x.png" to LoadFile.RelativePath with "D:\B". An empty oldpath passes the value
        /// as it is.
        /// </summary>
        private void DgvChangePath(DataGridView dgv, string oldpath, string newpath)
        {
            if (oldpath.Equals(newpath, StringComparison.CurrentCultureIgnoreCase))
                return;
            for (int i = 0; i < dgv.ColumnCount; i++)
            {
                if (dgv.Columns[i].Tag != null && dgv.Columns[i].Tag.GetType().Equals(typeof(TypeOfColumn))
                    && ((TypeOfColumn)dgv.Columns[i].Tag).CsvType == "p")
                {
                    for (int j = 0; j < dgv.RowCount; j++)
                    {
                        if (dgv[i, j].Value != null && dgv[i, j].Value != DBNull.Value && !String.IsNullOrEmpty(dgv[i, j].Value.ToString()))
                            dgv[i, j].Value = LoadFile.RelativePath(newpath,
                                String.IsNullOrEmpty(oldpath) ? dgv[i,j].Value.ToString() : Path.Combine(oldpath, dgv[i, j].Value.ToString()));
                    }
                }
            }
        }

		/// <summary>
		/// Loads a database into the grids. It first makes sure the folder and its CSV templates
		/// exist, rebuilds every grid's columns from those templates, then fills rows from the
		/// GameEvent, GameInfo, Teams and Players tables. On success it makes the file current,
		/// clears Changed and stores the path; any error is shown in a message box.
		/// </summary>
		void OpenDB(string fileDB)
		{
            string PPP = Path.GetDirectoryName(fileDB);
            if (!Directory.Exists(PPP))
            {
                try
                {
                    Directory.CreateDirectory(PPP);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message, this.Text);
                }
            }
            PPP = Path.Combine(PPP, "CSV");
            if (!Directory.Exists(PPP))
            {
                Directory.CreateDirectory(PPP);
                foreach (String fl in Directory.GetFiles(Path.GetDirectoryName(Application.ExecutablePath), "*.csv"))
                    File.Copy(fl, Path.Combine(PPP, Path.GetFileName(fl)));
            }
            // Append SQL comes only from this database's CSV folder; both teams share one text per
            // table.
            this.dgvFTeamInfo.Tag = null;
            this.dgvSTeamInfo.Tag = null;
            this.dgvFTeamPlayers.Tag = null;
            this.dgvSTeamPlayers.Tag = null;

            string s = Path.Combine(Path.GetDirectoryName(fileDB), "CSV\\PlayersAppend.sql");
            if (File.Exists(s))
            {
                StreamReader fs = File.OpenText(s);
                this.dgvFTeamPlayers.Tag = (string)fs.ReadToEnd();
                this.dgvSTeamPlayers.Tag = (string)this.dgvFTeamPlayers.Tag;
                fs.Close();
            }
            s = Path.Combine(Path.GetDirectoryName(fileDB), "CSV\\TeamAppend.sql");
            if (File.Exists(s))
            {
                StreamReader fs = File.OpenText(s);
                this.dgvFTeamInfo.Tag = (string)fs.ReadToEnd();
                this.dgvSTeamInfo.Tag = (string)this.dgvFTeamInfo.Tag;
                fs.Close();
            }

            // Columns of GameEvent, team-info and player grids come from the templates. Game info
            // and translations keep their current columns, which the GameInfo keys are matched
            // against.
            ReadCSV(Path.Combine(Path.GetDirectoryName(fileDB), "CSV\\GameEvent.csv"), dgvGameEvent);
            ReadCSV(Path.Combine(Path.GetDirectoryName(fileDB), "CSV\\TeamInfo.csv"), dgvFTeamInfo);
            ReadCSV(Path.Combine(Path.GetDirectoryName(fileDB), "CSV\\TeamInfo.csv"), dgvSTeamInfo);
            ReadCSV(Path.Combine(Path.GetDirectoryName(fileDB), "CSV\\TeamPlayers.csv"), dgvFTeamPlayers);
            ReadCSV(Path.Combine(Path.GetDirectoryName(fileDB), "CSV\\TeamPlayers.csv"), dgvSTeamPlayers);

            try
            {
                SLLocalMachineKey kl;

                using (SqliteConnection sql = new SqliteConnection(String.Format("Version=3, uri=file:{0}", fileDB)))
                {
                    sql.Open();
                    using (SqliteCommand cmd = (SqliteCommand)sql.CreateCommand())
                    {

                        // If reading GameEvent fails, the grid is reset to the template, which
                        // leaves it with no rows.
                        try
                        {
                            cmd.CommandText = "SELECT * FROM GameEvent ORDER BY id";
                            this.dgvGameEvent.Rows.Clear();
                            using (SqliteDataReader reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // Each slot is first read by header name, and reader.GetValues
                                    // then refills the array in the table's own column order.
                                    object[] o = new object[this.dgvGameEvent.ColumnCount];
                                    for (int i = 0; i < o.Length; i++)
                                    {
                                        o[i] = reader[this.dgvGameEvent.Columns[i].HeaderText];
                                        reader.GetValues(o);
                                    }
                                    this.dgvGameEvent.Rows.Add(o);
                                }
                            }
                        }
                        catch
                        {
                            ReadCSV(Path.Combine(Path.GetDirectoryName(fileDB), "CSV\\GameEvent.csv"), dgvGameEvent);
                        }

                        // Game info gets a fresh single row. Each Key fills the game-info column
                        // named grid name + key, or failing that the translations column; keys
                        // with neither are skipped.
                        cmd.CommandText = "SELECT Key, Value FROM GameInfo ORDER BY id";
                        dgvGameInfo.Rows.Clear();
                        dgvGameInfo.Rows.Add();
                        using (SqliteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                if (reader["key"] == DBNull.Value) continue;
                                string g = dgvGameInfo.Name + reader["Key"].ToString();
                                if (dgvGameInfo.Columns.Contains(g))
                                {
                                    try
                                    {
                                        dgvGameInfo[g, 0].Value = reader["Value"];
                                        
                                    }
                                    catch { }
                                    continue;
                                }
                                g = dgvTrans.Name + reader["Key"].ToString();
                                if (dgvTrans.Columns.Contains(g))
                                {
                                    try
                                    {
                                        dgvTrans[g, 0].Value = reader["Value"];
                                    }
                                    catch { }
                                }
                            }
                        }

                        // The first Teams row by ID becomes the first team and the second row the
                        // second team. Template columns missing from the table stay empty.
                        int[] g2d = { 0, 1 };
                        cmd.CommandText = "SELECT * FROM Teams WHERE id IS NOT NULL ORDER BY id";
                        dgvFTeamInfo.Rows.Clear();
                        dgvSTeamInfo.Rows.Clear();
                        using (SqliteDataReader reader = cmd.ExecuteReader())
                        {
                            MaxNum = 0;
                            if (reader.Read() && reader["id"] != DBNull.Value)
                            {
                                g2d[0] = (int)reader["id"];
                                Object[] o = new object[dgvFTeamInfo.ColumnCount];
                                o[0] = g2d[0];
                                for (int i = 1; i < o.Length; i++)
                                {
                                    TypeOfColumn col = (TypeOfColumn)dgvFTeamInfo.Columns[i].Tag;
                                    try
                                    {
                                        o[i] = reader[col.Name];
                                    }
                                    catch { };
                                }
                                dgvFTeamInfo.Rows.Add(o);
                            }
                            else
                            {
                                // Without a stored team, IDs default to 0 for the first and first
                                // + 1 for the second, e.g. a stored first team 5 and no second
                                // gives 6.
                                g2d[0] = 0;
                                dgvFTeamInfo.Rows.Add();
                                dgvFTeamInfo[0, 0].Value = g2d[0];
                            }

                            if (reader.Read() && reader["id"] != DBNull.Value)
                            {
                                g2d[1] = (int)reader["id"];
                                Object[] o = new object[dgvSTeamInfo.ColumnCount];
                                o[0] = g2d[1];
                                for (int i = 1; i < o.Length; i++)
                                {
                                    TypeOfColumn col = (TypeOfColumn)dgvSTeamInfo.Columns[i].Tag;
                                    try
                                    {
                                        o[i] = reader[col.Name];
                                    }
                                    catch { }
                                }
                                dgvSTeamInfo.Rows.Add(o);
                            }
                            else
                            {
                                g2d[1] = g2d[0] + 1;
                                dgvSTeamInfo.Rows.Add();
                                dgvSTeamInfo[0, 0].Value = g2d[1];
                            }

                        }
                        // Both teams' players are read with the first team's grid layout, and ROrd
                        // is numbered per team in read order, e.g. team IDs 3 and 7 and rows with
                        // teamid 7, 3, 7 get ROrd 1 (second), 1 (first), 2 (second).
                        cmd.CommandText = String.Format("SELECT * FROM Players WHERE id IS NOT NULL AND (teamid={0} OR teamid={1})", g2d[0], g2d[1]);
                        dgvFTeamPlayers.Rows.Clear();
                        dgvSTeamPlayers.Rows.Clear();
                        using (SqliteDataReader reader = cmd.ExecuteReader())
                        {
                            MaxNum = 0;
                            int nF = 1;
                            int nS = 1;
                            while (reader.Read())
                            {
                                Object[] o = new object[dgvFTeamPlayers.ColumnCount];
                                o[0] = reader["id"];
                                o[1] = (int)reader["teamid"] == g2d[0] ? g2d[0] : g2d[1];
                                o[2] = (int)reader["teamid"] == g2d[0] ? nF++ : nS++;
                                for (int i = 3; i < o.Length; i++)
                                {
                                    TypeOfColumn col = (TypeOfColumn)dgvFTeamPlayers.Columns[i].Tag;
                                    try
                                    {
                                        o[i] = reader[col.Name];
                                    }
                                    catch { };
                                }
                                // MaxNum ends one above the highest player ID read, e.g. IDs 2, 8,
                                // 5 give 9.
                                if ((int)o[0] >= MaxNum)
                                    MaxNum = (int)o[0] + 1;
                                if ((int)reader["TeamID"] == g2d[0])
                                    dgvFTeamPlayers.Rows.Add(o);
                                else if ((int)reader["TeamID"] == g2d[1])
                                    dgvSTeamPlayers.Rows.Add(o);

                            }
                        }
                    }
                    sql.Close();

                }
                // Makes the opened file current and the source of GameEvent rows for the next
                // save, and stores its path as SaveDB does.
                dbfile = fileDB;
                _olddbf = _dbf;
                Changed = false;

                kl = new SLLocalMachineKeyClass();
                kl.Create("HockeyDataBase");
                kl.SetStringValue("DataBaseFileName", dbfile, 1);
                if (Key.ToLower() != "databasefilename")
                    kl.SetStringValue(Key, dbfile, 1);
                kl.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, BriviTor.Properties.Resources.OpenTitleDatabase,
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void importFromOradToolStripMenuItem_Click(object sender, EventArgs e)
        {
            
        }


        /// <summary>
        /// Opens ImportOrad on the first team's grids. On OK it writes both grids as TeamInfo.csv
        /// and TeamPlayers.csv into the dialog's team folder, creating the folder if needed, and
        /// marks the data changed.
        /// </summary>
        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            ImportOrad ior = new ImportOrad("", dbfile, Settings.Default.PathToLog, dgvFTeamInfo, dgvFTeamPlayers);
            if (ior.ShowDialog(this) == DialogResult.OK)
            {
                string path = ior.PathToTeamFolder;
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                WriteCSV(Path.Combine(path, "TeamInfo.csv"), dgvFTeamInfo);
                WriteCSV(Path.Combine(path, "TeamPlayers.csv"), dgvFTeamPlayers);
                Changed = true;
            }
        }

        /// <summary>
        /// Same as toolStripButton1_Click for the second team's grids.
        /// </summary>
        private void toolStripButton2_Click(object sender, EventArgs e)
        {
            ImportOrad ior = new ImportOrad("", dbfile, Settings.Default.PathToLog, dgvSTeamInfo, dgvSTeamPlayers);
            if (ior.ShowDialog(this) == DialogResult.OK)
            {
                string path = ior.PathToTeamFolder;
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                WriteCSV(Path.Combine(path, "TeamInfo.csv"), dgvSTeamInfo);
                WriteCSV(Path.Combine(path, "TeamPlayers.csv"), dgvSTeamPlayers);
                Changed = true;
            }
        }

        /// <summary>
        /// FIBA mode edits the log path and single-pass flag, and reloads teams and players from
        /// the log when that option is ticked; otherwise SettingForm is shown.
        /// </summary>
        private void settingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (IsFIBA)
            {
                SettingFIBA sf = new SettingFIBA();
                sf.FileName = FibaLogFile;
                sf.Single = SingleCircle;
                sf.LoadFromFile = false;
                if (sf.ShowDialog(this) == DialogResult.OK)
                {
                    FibaLogFile = sf.FileName;
                    SingleCircle = sf.Single;
                    if (sf.LoadFromFile) { LoadInfoFromLog(); }
                }
            }
            else
            {
                SettingForm sf = new SettingForm();
                sf.ShowDialog(this);
            }
        }


        /// <summary>
        /// Checks a new order number typed into a player grid's "#" column. Blank, non-numeric or
        /// out-of-range input (below 1 or above the row count) keeps the cell in edit mode. A valid
        /// change moves the other rows to make room.
        /// </summary>
        private void dgvFTeamPlayers_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            e.Cancel = false;
            if (!((DataGridView)(sender)).IsCurrentCellInEditMode)
                return;
            DataGridView dgv = (DataGridView)(sender);
            if (((DataGridView)(sender)).Columns[e.ColumnIndex] == (dgvFTeamPlayers.Equals(sender) ? dgvFTeamPlayers.Columns[dgvFTeamPlayers.Name + "ROrd"] : dgvSTeamPlayers.Columns[dgvSTeamPlayers.Name + "ROrd"]))
            {
                if (e.FormattedValue == null || String.IsNullOrEmpty(e.FormattedValue.ToString().Trim()))
                {
                    e.Cancel = true;
                    return;
                }

                int newOrd = 0;
                try
                {
                    newOrd = Convert.ToInt32(e.FormattedValue.ToString().Trim());
                    if (newOrd<1 || newOrd> dgv.RowCount)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
                catch
                {
                    e.Cancel = true;
                    return;
                }
                int oldOrd = (int)dgv[e.ColumnIndex, e.RowIndex].Value;
                if (oldOrd == newOrd) 
                    return;
                // Moving 2→5 shifts rows 3, 4, 5 to 2, 3, 4; moving 5→2 shifts rows 4, 3, 2 to 5,
                // 4, 3. The edited row still holds oldOrd and the range leaves it out, so it gets
                // newOrd only when the edit commits.
                int delt = -1;
                int startcol = oldOrd - 1;
                int toCol = newOrd;
                int change = 1;
                if (oldOrd < newOrd)
                {
                    delt = 1;
                    startcol = oldOrd + 1;
                    toCol = newOrd;
                    change = -1;
                }
                // The handler is detached while the other rows are renumbered and the grid
                // resorted, and reattached afterwards.
                dgv.CellValidating -= dgvFTeamPlayers_CellValidating;
                for (int i = startcol; delt>0?i <= toCol : i >= toCol; i += delt)
                    foreach (DataGridViewRow r in dgv.Rows)
                    {
                        if ((int)r.Cells[dgv.Name + "ROrd"].Value == i)
                        {
                            r.Cells[dgv.Name + "ROrd"].Value = i + change;
                            break;
                        }
                    }
                // A grid sorted by "#" is resorted in the same direction, and the row holding
                // newOrd, if any, is selected.
                if (dgv.SortedColumn != null && dgv.SortedColumn.Equals(dgv.Columns[dgv.Name + "ROrd"]))
                {
                    dgv.Sort(dgv.Columns[dgv.Name + "ROrd"], dgv.SortOrder == SortOrder.Ascending ?
                        System.ComponentModel.ListSortDirection.Ascending : System.ComponentModel.ListSortDirection.Descending);
                    foreach (DataGridViewRow r in dgv.Rows)
                    {
                        if ((int)r.Cells[e.ColumnIndex].Value == newOrd)
                        {
                            r.Cells[e.ColumnIndex].Selected = true;
                            break;
                        }
                    }
                }
                dgv.CellValidating += dgvFTeamPlayers_CellValidating;
            }
        }

        /// <summary>
        /// Insert and Delete in a player grid add or remove a player, as the toolbar buttons do,
        /// unless a cell is being edited.
        /// </summary>
        private void dgvFTeamPlayers_KeyUp(object sender, KeyEventArgs e)
        {
            {
                e.SuppressKeyPress = true;
                if (((DataGridView)(sender)).IsCurrentCellInEditMode)
                    return;
            }
            if (sender.Equals(dgvFTeamPlayers))
            {
                if (e.KeyCode == Keys.Insert)
                {
                    addToolStripButton3_Click(addToolStripButton3, null);
                    e.SuppressKeyPress = false;
                }
                else if (e.KeyCode == Keys.Delete)
                {
                    removeToolStripButton3_Click(removeToolStripButton3, null);
                    e.SuppressKeyPress = false;
                }
            }
            if (sender.Equals(dgvSTeamPlayers))
            {
                if (e.KeyCode == Keys.Insert)
                {
                    addToolStripButton3_Click(addToolStripButton4, null);
                    e.SuppressKeyPress = false;
                }
                else if (e.KeyCode == Keys.Delete)
                {
                    removeToolStripButton3_Click(removeToolStripButton4, null);
                    e.SuppressKeyPress = false;
                }
            }
        }

        /// <summary>
        /// Adds a string-typed parameter; the log-import code sends every XML value this way.
        /// </summary>
        private static void AddTextParameter(SqliteCommand cmd, string name, string value)
        {
            SqliteParameter p = new SqliteParameter(name, DbType.String);
            p.Value = value;
            cmd.Parameters.Add(p);
        }

        /// <summary>
        /// Background loop that watches the FIBA log. Each time the file's write time or length
        /// changes, it copies player attributes from the log's BOXSCORE into Players and reloads
        /// the grids through SetCell. The status LED shows green while waiting, red while
        /// processing and off when the loop ends.
        /// </summary>
        private void FIBAScope()
        {
            Stoped = false;
            DateTime DT = DateTime.MinValue;
            long FileLen = 0;
            while (DoCircle)
            {
                SetLed(1);
                FileInfo FI = new FileInfo(FibaLogFile);
                int n = 0;
                // Polls every 500 ms. DT and FileLen start empty, so the first pass processes the
                // file at once.
                while (FI.LastWriteTime == DT && FI.Length == FileLen)
                {
                    n = (n++ % 4);
                    System.Threading.Thread.Sleep(500);
                    FI.Refresh();
                    if (!DoCircle) break;
                }
                if (!DoCircle) break;
                // In single-pass mode, toolStripButton3_Click runs on the UI thread, which clears
                // DoCircle, so this is the last pass.
                if (this.SingleCircle)
                {
                    if (this.InvokeRequired)
                        this.Invoke((Action)(() =>
                        {
                            this.toolStripButton3_Click(toolStripButton3, null);
                        }));
                    else
                        toolStripButton3_Click(toolStripButton3, null);
                }
                DT = FI.LastWriteTime;
                FileLen = FI.Length;
                SetLed(2);
                // The log is opened with ReadWrite sharing so another process can keep writing it.
                FileStream fs = new FileStream(FibaLogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                System.Xml.XmlDocument w = new System.Xml.XmlDocument();
                w.Load(fs);
                fs.Close();
                using (SqliteConnection sql = new SqliteConnection(String.Format("Version=3, uri=file:{0}", _dbf)))
                {
                    // Opening is retried until the connection reports Open.
                    do
                    {
                        sql.Open();
                    }
                    while (sql.State != ConnectionState.Open);
                    // Team IDs are taken in the Teams table's row order, so log team 0 updates the
                    // first ID and log team 1 the second.
                    int[] ff = new int[2];
                    using (SqliteCommand tids = new SqliteCommand("SELECT [ID] FROM Teams", sql))
                    {
                        SqliteDataReader r = tids.ExecuteReader();
                        int i = 0;
                        while (r.Read())
                        {
                            if (!r[0].Equals(DBNull.Value))
                                ff[i++] = (int)r[0];
                        }
                    }
                    // Only the first BOXSCORE element and its first two TEAM nodes are used.
                    System.Xml.XmlNodeList xnl = w.GetElementsByTagName("BOXSCORE");

                    if (xnl.Count > 0)
                    {
                        XmlNodeList xnlt = xnl[0].SelectNodes("TEAM");

                        for (int i = 0; i <= 1; i++)
                        {
                            foreach (System.Xml.XmlNode xn in xnlt[i].SelectNodes("PLAYER"))
                            {
                                // For each PLAYER with a non-empty ID, every attribute listed in
                                // change becomes a SET clause, and the row is matched by team and
                                // Number, e.g. with "A"→"Name" it runs "UPDATE Players SET
                                // Name=@p0 WHERE TeamID='3' and Number=@number".
                                string s = "UPDATE Players SET ";
                                if (!String.IsNullOrEmpty(xn.Attributes["ID"].Value))
                                {
                                    using (SqliteCommand cmd = (SqliteCommand)sql.CreateCommand())
                                    {
                                        int k = 0;
                                        foreach (System.Xml.XmlAttribute atr in xn.Attributes)
                                            if (change.ContainsKey(atr.Name))
                                            {
                                                s += String.Format("{0}=@p{1}, ", change[atr.Name], k);
                                                AddTextParameter(cmd, "@p" + k, atr.Value);
                                                k++;
                                            }
                                        s = s.TrimEnd(" ,".ToCharArray()) + String.Format(" WHERE TeamID='{0}' and Number=@number", ff[i]);
                                        AddTextParameter(cmd, "@number", xn.Attributes["Number"].Value);
                                        cmd.CommandText = s;
                                        cmd.ExecuteNonQuery();
                                    }
                                }

                            }
                        }
                    }
                    sql.Close();
                }
                // Reloads all grids from the updated database on the UI thread.
                SetCell();
            }
            SetLed(0);
            Stoped = true;
        }

        /// <summary>
        /// Toggles log watching. When it turns on without an existing log file, it first shows the
        /// settings dialog. If a log then exists, FIBAScope runs on a thread-pool thread; if it
        /// throws, the button is unchecked, the LED switched off and the message shown on the UI
        /// thread.
        /// </summary>
        private void toolStripButton3_Click(object sender, EventArgs e)
        {
            DoCircle = toolStripButton3.Checked = !toolStripButton3.Checked;
            if (DoCircle)
            {
                if (!File.Exists(FibaLogFile))
                {
                    SettingFIBA sf = new SettingFIBA();
                    sf.FileName = FibaLogFile;
                    sf.Single = SingleCircle;
                    sf.LoadFromFile = false;
                    if (sf.ShowDialog(this) == DialogResult.OK)
                    {
                        FibaLogFile = sf.FileName;
                        SingleCircle = sf.Single;
                        if (sf.LoadFromFile) { LoadInfoFromLog(); }
                    }
                }
                if (File.Exists(FibaLogFile))
                    new Action(() =>
                    {
                        try
                        {
                            this.FIBAScope();
                        }
                        catch (Exception ex)
                        {
                            Stoped = true;
                            this.BeginInvoke((Action)(() =>
                            {
                                DoCircle = toolStripButton3.Checked = false;
                                SetLed(0);
                                MessageBox.Show(this, ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }));
                        }
                    }).BeginInvoke(null, null);
            }
        }

        /// <summary>
        /// Asks for the log file if it does not exist, then rebuilds teams and players from it;
        /// LoadInfoFromLog does nothing if the file is still missing.
        /// </summary>
        private void toolStripButton4_Click(object sender, EventArgs e)
        {
            if (!File.Exists(FibaLogFile))
            {
                SettingFIBA sf = new SettingFIBA();
                sf.FileName = FibaLogFile;
                sf.Single = SingleCircle;
                sf.LoadFromFile = false;
                if (sf.ShowDialog(this) == DialogResult.OK)
                {
                    FibaLogFile = sf.FileName;
                    SingleCircle = sf.Single;
                }
            }
            LoadInfoFromLog();
        }

        /// <summary>
        /// Empties the game's events by dropping GameEvent and recreating it. The schema is built
        /// from GameEvent.csv if that template exists, otherwise copied from the database. All
        /// errors are ignored.
        /// </summary>
        private void resetTimeInfoToolStripMenuItem_Click(object sender, EventArgs e)
        {

            try
            {
                bool f = ReadCSV(Path.Combine(Path.GetDirectoryName(dbfile), "CSV\\GameEvent.csv"), dgvGameEvent);
                if (File.Exists(dbfile))
                {
                    string glstr = "";
                    using (SqliteConnection sql = new SqliteConnection(String.Format("Version=3, uri=file:{0}", dbfile)))
                    {
                        for (int i = 0; i < 5; i++)
                        {
                            if (i > 0)
                            {
                                System.Threading.Thread.Sleep(233);
                            }
                            sql.Open();
                            if (sql.State == ConnectionState.Open) break;
                        }
                        // If the template read failed, dgvGameEvent keeps its previous columns,
                        // and those are used only if the stored schema cannot be read either.
                        if (!f)
                        {
                            using (SqliteCommand cmd = (SqliteCommand)sql.CreateCommand())
                            {
                                try
                                {
                                    cmd.CommandText = "SELECT sql FROM sqlite_master WHERE type=\"table\" and name=\"GameEvent\"";
                                    glstr = cmd.ExecuteScalar().ToString();
                                }
                                catch { glstr = ""; }
                            }
                        }
                        using (SqliteCommand cmd = (SqliteCommand)sql.CreateCommand())
                        {
                            cmd.CommandText = "DROP TABLE GameEvent";
                            try
                            {
                                cmd.ExecuteNonQuery();
                            }
                            catch { }
                            if (String.IsNullOrEmpty(glstr))
                            {
                                string ss = "CREATE TABLE GameEvent (";
                                foreach (DataGridViewColumn c in dgvGameEvent.Columns)
                                {
                                    ss += c.HeaderText + " " + c.Tag.ToString() + ", ";
                                }
                                cmd.CommandText = ss.TrimEnd(", ".ToCharArray()) + ")";
                            }
                            else
                                cmd.CommandText = glstr;
                            cmd.ExecuteNonQuery();
                        }
                        sql.Close();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Replaces every team and player in the database with the ones in the log's first
        /// MATCHINFO element, then reloads the grids through OpenDB. Each failed insert shows its
        /// error and the SQL text, and the rest continue.
        /// </summary>
        private void LoadInfoFromLog()
        {
            System.Xml.XmlDocument w = new System.Xml.XmlDocument();
            if (File.Exists(FibaLogFile))
            {
                FileStream fs = new FileStream(FibaLogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                w.Load(fs);
                fs.Close();
                using (SqliteConnection sql = new SqliteConnection(String.Format("Version=3, uri=file:{0}", _dbf)))
                {
                    do
                    {
                        sql.Open();
                    }
                    while (sql.State != ConnectionState.Open);

                    using (SqliteCommand cmd = new SqliteCommand("DELETE FROM Players", sql))
                    {
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = "DELETE FROM Teams";
                        cmd.ExecuteNonQuery();
                        System.Xml.XmlNodeList xnl = w.GetElementsByTagName("MATCHINFO");

                        if (xnl.Count > 0)
                        {
                            XmlNodeList xnlt = xnl[0].SelectNodes("TEAM");

                            for (int i = 0; i <= 1; i++)
                            {
                                try
                                {
                                    cmd.Parameters.Clear();
                                    // The two log teams get IDs 0 and 1 in log order.
                                    cmd.CommandText = String.Format("INSERT INTO Teams ([ID], Name, ShortName, CoachName) VALUES ({0}, @name, @shortname, @coach)", i);
                                    AddTextParameter(cmd, "@name", xnlt[i].Attributes["Name"].Value);
                                    AddTextParameter(cmd, "@shortname", xnlt[i].Attributes["Shortname"].Value);
                                    AddTextParameter(cmd, "@coach", xnlt[i].Attributes["Coach"].Value);
                                    cmd.ExecuteNonQuery();
                                }
                                catch (Exception exx)
                                {
                                    MessageBox.Show(exx.Message + "\r\n" + cmd.CommandText);
                                }
                                int I = i;
                                foreach (System.Xml.XmlNode xn in xnlt[i].SelectNodes("PLAYER"))
                                {
                                    if (!String.IsNullOrEmpty(xn.Attributes["ID"].Value))
                                    {
                                        try
                                        {
                                            cmd.Parameters.Clear();
                                            // Player IDs combine team and shirt number, e.g. team
                                            // index 1 and Number 7 give ID 20007, unique as long
                                            // as numbers stay below 10000.
                                            cmd.CommandText = String.Format("INSERT INTO Players ([ID], TeamID, Number, FirstName, ShortName) VALUES({1}, {0}, @number, @firstname, @shortname)",
                                                I,
                                                ((I + 1) * 10000 + Convert.ToInt32(xn.Attributes["Number"].Value)));
                                            AddTextParameter(cmd, "@number", xn.Attributes["Number"].Value);
                                            AddTextParameter(cmd, "@firstname", xn.Attributes["Name"].Value);
                                            AddTextParameter(cmd, "@shortname", xn.Attributes["Surname"].Value);
                                            cmd.ExecuteNonQuery();
                                        }
                                        catch (Exception exx)
                                        {
                                            MessageBox.Show(exx.Message + "\r\n" + cmd.CommandText);
                                        }
                                    }
                                }

                            }
                        }
                    }
                    sql.Close();
                    // Reloads the grids so they show the imported teams and players.
                    OpenDB(_dbf);
                }
            }
        }

        /// <summary>
        /// Reloads the grids from the current database, marshalled to the UI thread when called
        /// from FIBAScope.
        /// </summary>
        private void SetCell()
        {
            if (this.InvokeRequired)
                this.Invoke((Action)(() => { OpenDB(_dbf); }));
            else
                OpenDB(_dbf);
        }

        /// <summary>
        /// Sets the status LED: 1 green, 0 off, anything else red. Calls from other threads wait
        /// for the UI thread to apply the change.
        /// </summary>
        private void SetLed(int led)
        {
            if (this.InvokeRequired)
                this.Invoke((Action<int>)((a) => { this.SetLed(a); }), led);
            else
            {
                Image i = (led == 1 ? Properties.Resources.ledgreen : (led==0?Properties.Resources.ledoff: Properties.Resources.ledred));
                this.toolStripStatusLabel3.Image = i;
                this.Refresh();
                
            }
        }

        private void ColumnCM_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {

        }

        private void dgvGameInfo_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
        }

        private void dgvFTeamPlayers_RowHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
        }
    }
}
