/*
 * Drives the editor form end to end. Each test shows a Form1 through TestEnv.Show, which stores a
 * fresh database path in the test registry under a per-test key, then edits grid cells and invokes
 * the form's private click handlers by reflection, as its events would. Where it matters, results
 * are checked twice: in the grids, and by reading the saved database file through a separate
 * SQLite connection in Scalar. Dialogs the form opens are either answered in order by
 * TestEnv.Answer or, under TestEnv.NoDialogs, closed and recorded in TestEnv.LastDialog, which the
 * tests expect to stay null. Most tests end with TestEnv.Close, which clears Changed first so no
 * save prompt blocks them.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Community.CsharpSqlite.SQLiteClient;
using Microsoft.Win32;
using Xunit;

namespace BriviTor.Tests
{
    /// <summary>
    /// The jobs of the editor, run through Form1's own handlers on a shown form (xvfb).
    /// </summary>
    public class Form1Tests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every one. Init forces
        /// TestEnv's static constructor, which points the registry and user settings at the temp
        /// folder before any Form1 exists. LastDialog is static and would otherwise carry a
        /// previous test's dialog, so it is cleared here.
        /// </summary>
        public Form1Tests()
        {
            TestEnv.Init();
            TestEnv.LastDialog = null;
        }

        private static DataGridView Grid(Form1 f, string name)
        {
            return TestEnv.Get<DataGridView>(f, name);
        }

        /// <summary>
        /// Opens its own connection to the database file, so what it returns is what the form
        /// actually wrote to disk, not what the grids show. The tests also use it for INSERT
        /// statements and ignore the result.
        /// </summary>
        private static object Scalar(string db, string sql)
        {
            using (SqliteConnection c = new SqliteConnection("Version=3, uri=file:" + db))
            {
                c.Open();
                using (SqliteCommand cmd = new SqliteCommand(sql, c))
                    return cmd.ExecuteScalar();
            }
        }

        [Fact]
        public void SavedDatabaseOpensAgainWithTheSameData()
        {
            string db = Path.Combine(TestEnv.NewDir("save"), "game.TitleDB");
            Form1 f = TestEnv.Show("SaveTest", db);
            using (TestEnv.NoDialogs(f))
            {
                Grid(f, "dgvGameInfo")["dgvGameInfoTournament", 0].Value = "Cup";
                Grid(f, "dgvTrans")["dgvTransPeriod", 0].Value = "Period!";
                Grid(f, "dgvFTeamInfo")["dgvFTeamInfoName", 0].Value = "Dynamo";
                DataGridView p1 = Grid(f, "dgvFTeamPlayers");
                ToolStripButton add3 = TestEnv.Get<ToolStripButton>(f, "addToolStripButton3");
                // Two clicks add two rows to the first team's players grid; their IDs and "#"
                // values come from the handler.
                TestEnv.Call(f, "addToolStripButton3_Click", add3, EventArgs.Empty);
                TestEnv.Call(f, "addToolStripButton3_Click", add3, EventArgs.Empty);
                // The add button leaves a cell in edit mode.
                p1.CancelEdit();
                p1["dgvFTeamPlayersNumber", 0].Value = 7L;
                p1["dgvFTeamPlayersFirstName", 0].Value = "Ivan";
                p1["dgvFTeamPlayersNumber", 1].Value = 9L;
                p1["dgvFTeamPlayersFirstName", 1].Value = "Oleg";
                // "#" puts Oleg first.
                p1[2, 0].Value = 2;
                p1[2, 1].Value = 1;
                // The same handler serves the second team. Passing addToolStripButton4 as the
                // sender is expected to add the row to dgvSTeamPlayers, which the reload check
                // expects to hold one row.
                TestEnv.Call(f, "addToolStripButton3_Click", TestEnv.Get<ToolStripButton>(f, "addToolStripButton4"), EventArgs.Empty);
                Grid(f, "dgvSTeamPlayers").CancelEdit();
                Grid(f, "dgvSTeamPlayers")["dgvSTeamPlayersNumber", 0].Value = 5L;

                // Save writes to the path stored under this test's key; no dialog may appear and
                // the Changed flag must be cleared afterwards.
                TestEnv.Call(f, "saveToolStripMenuItem_Click", null, EventArgs.Empty);
                Assert.Null(TestEnv.LastDialog);
                Assert.False(TestEnv.Get<bool>(f, "Changed"));
            }
            TestEnv.Close(f);

            // 002's database service finds the file under this value.
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(@"Software\PrivaDor-Nsk\HockeyDataBase"))
                Assert.Equal(db, k.GetValue("DataBaseFileName"));

            // A new form with the same key reads the same file, so every value below comes back
            // from the database and not from the closed form.
            Form1 g = TestEnv.Show("SaveTest", db);
            try
            {
                Assert.Equal("Cup", Grid(g, "dgvGameInfo")["dgvGameInfoTournament", 0].Value);
                Assert.Equal("Period!", Grid(g, "dgvTrans")["dgvTransPeriod", 0].Value);
                Assert.Equal("Dynamo", Grid(g, "dgvFTeamInfo")["dgvFTeamInfoName", 0].Value);
                DataGridView p1 = Grid(g, "dgvFTeamPlayers");
                Assert.Equal(2, p1.RowCount);
                // Worked through: the second player had "#" 1 and number 9, so row 0 now holds
                // that player with 1 and 9L.
                Assert.Equal(new object[] { "Oleg", 1, 9L }, new[] { p1["dgvFTeamPlayersFirstName", 0].Value, p1[2, 0].Value, p1["dgvFTeamPlayersNumber", 0].Value });
                Assert.Equal("Ivan", p1["dgvFTeamPlayersFirstName", 1].Value);
                DataGridView p2 = Grid(g, "dgvSTeamPlayers");
                Assert.Equal(1, p2.RowCount);
                // Column 1 holds 1 for the second team's player, the same value the CSV import
                // test expects for a second-team row.
                Assert.Equal(1, p2[1, 0].Value);
                // Player IDs in column 0 must differ across the two teams, not just within one
                // grid.
                Assert.NotEqual(p1[0, 0].Value, p2[0, 0].Value);
            }
            finally
            {
                TestEnv.Close(g);
            }
        }

        [Fact]
        public void SaveKeepsGameEventRowsAndResetTimeInfoEmptiesThem()
        {
            string db = Path.Combine(TestEnv.NewDir("events"), "game.TitleDB");
            Form1 f = TestEnv.Show("EventTest", db);
            using (TestEnv.NoDialogs(f))
            {
                // The first save creates the database file, so the GameEvent table exists for the
                // direct insert below.
                TestEnv.Call(f, "saveToolStripMenuItem_Click", null, EventArgs.Empty);
                Scalar(db, "INSERT INTO GameEvent (ID, Period, Type, Player1, Player2) VALUES (1, 2, 1, 0, '1_0')");

                // A second save must leave GameEvent rows written outside the form untouched, so
                // Player2 is still '1_0'.
                TestEnv.Call(f, "saveToolStripMenuItem_Click", null, EventArgs.Empty);
                Assert.Equal("1_0", Scalar(db, "SELECT Player2 FROM GameEvent WHERE ID = 1"));

                // Reset time info, by contrast, deletes every GameEvent row: count(*) drops from 1
                // to 0.
                TestEnv.Call(f, "resetTimeInfoToolStripMenuItem_Click", null, EventArgs.Empty);
                Assert.Equal(0L, Scalar(db, "SELECT count(*) FROM GameEvent"));
                Assert.Null(TestEnv.LastDialog);
            }
            TestEnv.Close(f);
        }

        [Fact]
        public void FibaLogLoadsTeamsAndPollingUpdatesPlayers()
        {
            string dir = TestEnv.NewDir("fiba");
            string db = Path.Combine(dir, "game.TitleDB");
            string log = Path.Combine(dir, "live.xml");
            // The sample log is copied beside the database so the settings dialog can point at it.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Samples", "fiba-sample.xml"), log);
            // The third argument opens the form in its FIBA mode.
            Form1 f = TestEnv.Show("FibaTest", db, true);
            using (TestEnv.NoDialogs(f))
            {
                // Saving first makes the database file exist before the settings dialog and
                // polling write to it.
                TestEnv.Call(f, "saveToolStripMenuItem_Click", null, EventArgs.Empty);
                // The settings dialog gets the log path typed into its first text field and is
                // confirmed with OK.
                using (TestEnv.Answer(f, TestEnv.Press("OK", log)))
                    TestEnv.Call(f, "settingsToolStripMenuItem_Click", null, EventArgs.Empty);

                // Loading from the log fills both teams: the second team's name, and five
                // first-team players whose IDs and short names come from the sample file.
                TestEnv.Call(f, "toolStripButton4_Click", null, EventArgs.Empty);
                Assert.Equal("River City", Grid(f, "dgvSTeamInfo")["dgvSTeamInfoName", 0].Value);
                DataGridView p1 = Grid(f, "dgvFTeamPlayers");
                Assert.Equal(5, p1.RowCount);
                Assert.Equal(10004, p1[0, 0].Value);
                Assert.Equal("Lund", p1["dgvFTeamPlayersShortName", 0].Value);

                // One pass: the log's BOXSCORE statistics go into the players of both teams.
                TestEnv.Set(f, "SingleCircle", true);
                // With SingleCircle set, the polling button is expected to uncheck itself after
                // one pass.
                ToolStripButton poll = TestEnv.Get<ToolStripButton>(f, "toolStripButton3");
                TestEnv.Call(f, "toolStripButton3_Click", poll, EventArgs.Empty);
                // Waits at most 20 seconds for the button to uncheck and Stoped to become true.
                // DoEvents pumps messages so the form can keep handling its events while the test
                // waits; without it the loop would hold the form's thread for the whole timeout.
                DateTime end = DateTime.Now.AddSeconds(20);
                while ((poll.Checked || !TestEnv.Get<bool>(f, "Stoped")) && DateTime.Now < end)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
                // Checks the statistics both in the database (Points as an integer, PlayTime as
                // the text "16:25") and in the first team's grid, so polling must write to both.
                Assert.False(poll.Checked);
                Assert.Equal(12L, Scalar(db, "SELECT Points FROM Players WHERE TeamID = 0 AND Number = 4"));
                Assert.Equal("16:25", Scalar(db, "SELECT PlayTime FROM Players WHERE TeamID = 1 AND Number = 33"));
                Assert.Equal(12L, Grid(f, "dgvFTeamPlayers")["dgvFTeamPlayersPoints", 0].Value);
                Assert.Null(TestEnv.LastDialog);
            }
            TestEnv.Close(f);
        }

        [Fact]
        public void LanguageSwitchRebuildsTheFormAndKeepsTheData()
        {
            // The culture and the Language setting are process-wide, so they are saved here and
            // restored in finally even when an assertion fails.
            CultureInfo ui = Thread.CurrentThread.CurrentUICulture, culture = Application.CurrentCulture;
            // Starting from 1033 makes the switch to the Russian item a real change; the handler
            // is expected to set Language to 1049 and close the form.
            Properties.Settings.Default.Language = 1033;
            string db = Path.Combine(TestEnv.NewDir("lang"), "game.TitleDB");
            Form1 f = TestEnv.Show("LangTest", db);
            try
            {
                Grid(f, "dgvFTeamInfo")["dgvFTeamInfoName", 0].Value = "Dynamo";
                TestEnv.Set(f, "Changed", true);
                // The sender is the Russian menu item while the handler belongs to the English
                // item, so the test expects the handler to take the language from its sender.
                TestEnv.Call(f, "englishToolStripMenuItem_Click", TestEnv.Get<ToolStripMenuItem>(f, "русскийToolStripMenuItem"), EventArgs.Empty);
                Assert.True(f.IsDisposed || !f.Visible);
                Assert.Equal(1049, Properties.Settings.Default.Language);

                // What Program.Main does when Language changed: the form is built again.
                Form1 g = TestEnv.Show("LangTest", db);
                Assert.Equal("Первая команда", TestEnv.Get<Label>(g, "label4").Text);
                Assert.Equal("Dynamo", Grid(g, "dgvFTeamInfo")["dgvFTeamInfoName", 0].Value);
                // Changed survives the rebuild, so the unsaved edit is still marked as unsaved on
                // the new form.
                Assert.True(TestEnv.Get<bool>(g, "Changed"));
                // FIBA polling still knows which log attribute fills which column.
                Assert.Equal("Points", TestEnv.Get<System.Collections.Generic.Dictionary<string, string>>(g, "change")["PTS"]);
                TestEnv.Close(g);
            }
            finally
            {
                // Restores the setting and saves it, so later tests start from 1033 again.
                Properties.Settings.Default.Language = 1033;
                Properties.Settings.Default.Save();
                Thread.CurrentThread.CurrentUICulture = ui;
                Application.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AddedPlayersTakeNewIdsAndRemovingOneClosesTheGapInTheOrder()
        {
            string db = Path.Combine(TestEnv.NewDir("order"), "game.TitleDB");
            Form1 f = TestEnv.Show("OrderTest", db);
            ToolStripButton add = TestEnv.Get<ToolStripButton>(f, "addToolStripButton3");
            DataGridView p1 = Grid(f, "dgvFTeamPlayers");
            for (int i = 0; i < 3; i++)
            {
                // Each click adds a row and starts editing it; CancelEdit ends that edit before
                // the next click.
                TestEnv.Call(f, "addToolStripButton3_Click", add, EventArgs.Empty);
                // Editing starts in the new row's first template column (Number).
                Assert.Equal(new[] { 3, i }, new[] { p1.CurrentCell.ColumnIndex, p1.CurrentCell.RowIndex });
                p1.CancelEdit();
            }
            // IDs count up from 0 and "#" from 1: three clicks give IDs 0, 1, 2 and order values
            // 1, 2, 3.
            Assert.Equal(new object[] { 0, 1, 2 }, new[] { p1[0, 0].Value, p1[0, 1].Value, p1[0, 2].Value });
            Assert.Equal(new object[] { 1, 2, 3 }, new[] { p1[2, 0].Value, p1[2, 1].Value, p1[2, 2].Value });

            // Typing 3 into the first "#" moves the others up; a number past the row count is refused.
            Assert.True(EditOrder(p1, 0, "3"));
            // Worked through: "#" was 1, 2, 3. Row 0 takes 3, and the rows that held 2 and 3 each
            // move up by one, giving 3, 1, 2.
            Assert.Equal(new object[] { 3, 1, 2 }, new[] { p1[2, 0].Value, p1[2, 1].Value, p1[2, 2].Value });
            // With three rows, 4 is out of range, so validation refuses the edit and EndEdit
            // returns false; CancelEdit then restores the old value 1.
            Assert.False(EditOrder(p1, 1, "4"));
            p1.CancelEdit();
            Assert.Equal(1, p1[2, 1].Value);

            // Selects row 1 (ID 1, "#" 1) so the remove handler deletes it.
            p1.CurrentCell = p1[3, 1];
            TestEnv.Call(f, "removeToolStripButton3_Click", TestEnv.Get<ToolStripButton>(f, "removeToolStripButton3"), EventArgs.Empty);
            // Worked through: the remaining rows keep IDs 0 and 2, and their "#" values 3 and 2
            // close the gap left by 1, becoming 2 and 1.
            Assert.Equal(new object[] { 0, 2 }, new[] { p1[0, 0].Value, p1[0, 1].Value });
            Assert.Equal(new object[] { 2, 1 }, new[] { p1[2, 0].Value, p1[2, 1].Value });
            TestEnv.Close(f);
        }

        /// <summary>
        /// Types into the grid's editing control rather than setting Value, so the form's cell
        /// validation runs. EndEdit returns false when validation cancels the edit.
        /// </summary>
        private static bool EditOrder(DataGridView dgv, int row, string text)
        {
            dgv.CurrentCell = dgv[2, row];
            dgv.BeginEdit(true);
            dgv.EditingControl.Text = text;
            return dgv.EndEdit();
        }

        [Fact]
        public void FirstStartAsksWhereToCreateTheDatabase()
        {
            string db = Path.Combine(TestEnv.NewDir("first"), "game.TitleDB");
            // Constructed but not yet shown: no path is stored under this key, so Form1_Load asks
            // for one when the form is shown. The dialog's initial directory must therefore be set
            // before Show.
            Form1 f = new Form1("FirstStart", false);
            TestEnv.Get<SaveFileDialog>(f, "sfd").InitialDirectory = Path.GetDirectoryName(db);
            // While Show runs the load handler, the Answer timer types the path into the save
            // dialog and presses Save.
            using (TestEnv.Answer(f, TestEnv.Press("Save", db)))
            {
                f.Show();
                Application.DoEvents();
            }
            // The chosen path becomes the form's database file and is also stored in the registry
            // under the same key.
            Assert.Equal(db, TestEnv.Get<string>(f, "dbfile"));
            // The CSV folder gets the templates beside the executable (the test host has none).
            Assert.True(Directory.Exists(Path.Combine(Path.GetDirectoryName(db), "CSV")));
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(@"Software\PrivaDor-Nsk\HockeyDataBase"))
                Assert.Equal(db, k.GetValue("FirstStart"));
            TestEnv.Close(f);
        }

        [Fact]
        public void NewStartsAnEmptyDatabaseAndSaveAsWritesACopy()
        {
            // Starts from an existing database with an unsaved edit, so New has something to ask
            // about.
            Form1 f = TestEnv.Show("NewTest", Path.Combine(TestEnv.NewDir("old"), "old.TitleDB"));
            Grid(f, "dgvFTeamInfo")["dgvFTeamInfoName", 0].Value = "Dynamo";
            TestEnv.Set(f, "Changed", true);
            string db = Path.Combine(TestEnv.NewDir("new"), "new.TitleDB");
            // Puts the CSV templates into the new file's folder before New is run, as Show does
            // for the databases it opens.
            TestEnv.Seed(db);
            // Two dialogs in order: No declines saving the old edit, then Save picks the new
            // file's path.
            using (TestEnv.Answer(f, TestEnv.Press("No"), TestEnv.Press("Save", db)))
                TestEnv.Call(f, "newToolStripMenuItem_Click", null, EventArgs.Empty);
            // The grids start empty, the new file has an empty GameEvent table, and a BASE folder
            // is made beside it.
            Assert.Equal("", Grid(f, "dgvFTeamInfo")["dgvFTeamInfoName", 0].Value);
            Assert.Equal(0L, Scalar(db, "SELECT count(*) FROM GameEvent"));
            Assert.True(Directory.Exists(Path.Combine(Path.GetDirectoryName(db), "BASE")));

            Grid(f, "dgvGameInfo")["dgvGameInfoTournament", 0].Value = "Cup";
            string copy = Path.Combine(TestEnv.NewDir("saveas"), "copy.TitleDB");
            // Save As writes the current grids, including the new tournament value, into the copy
            // and makes the copy the current file.
            using (TestEnv.Answer(f, TestEnv.Press("Save", copy)))
                TestEnv.Call(f, "saveAsToolStripMenuItem_Click", null, EventArgs.Empty);
            Assert.Equal("Cup", Scalar(copy, "SELECT Value FROM GameInfo WHERE Key = 'Tournament'"));
            Assert.Equal(copy, TestEnv.Get<string>(f, "dbfile"));

            // The next save keeps the copy's own GameEvent rows.
            Scalar(copy, "INSERT INTO GameEvent (ID, Period, Type, Player1, Player2) VALUES (1, 2, 1, 0, '1_0')");
            TestEnv.Call(f, "saveToolStripMenuItem_Click", null, EventArgs.Empty);
            Assert.Equal(1L, Scalar(copy, "SELECT count(*) FROM GameEvent"));
            TestEnv.Close(f);
        }

        [Fact]
        public void ClearResetsOneGridAndReloadsItsAppendScript()
        {
            string db = Path.Combine(TestEnv.NewDir("clear"), "game.TitleDB");
            Form1 f = TestEnv.Show("ClearTest", db);
            // Writes TeamAppend.sql into the CSV folder before clearing, so the clear can be seen
            // to reload it.
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(db), "CSV", "TeamAppend.sql"), "CREATE INDEX t_name ON Teams(Name)");
            DataGridView t = Grid(f, "dgvSTeamInfo");
            t["dgvSTeamInfoName", 0].Value = "Dynamo";
            // The test expects this sender to clear dgvSTeamInfo: its row gets ID 1 and an empty
            // name, and the script text goes into the grid's Tag.
            TestEnv.Call(f, "newToolStripButton_Click", TestEnv.Get<ToolStripButton>(f, "newToolStripButton2"), EventArgs.Empty);
            Assert.Equal(new object[] { 1, "", "CREATE INDEX t_name ON Teams(Name)" }, new[] { t[0, 0].Value, t["dgvSTeamInfoName", 0].Value, t.Tag });
            TestEnv.Close(f);
        }

        [Fact]
        public void HeaderClicksCycleCaseAndHideColumns()
        {
            Form1 f = TestEnv.Show("HeaderTest", Path.Combine(TestEnv.NewDir("header"), "game.TitleDB"));
            DataGridView t = Grid(f, "dgvFTeamInfo");
            t["dgvFTeamInfoName", 0].Value = "dynamo MOSCOW";
            int col = t.Columns["dgvFTeamInfoName"].Index;
            string seen = "";
            // Three middle clicks, then one right click, on the Name header; the cell text is
            // recorded after each click.
            foreach (MouseButtons b in new[] { MouseButtons.Middle, MouseButtons.Middle, MouseButtons.Middle, MouseButtons.Right })
            {
                TestEnv.Call(f, "dgvFTeamInfo_ColumnHeaderMouseClick", t, new DataGridViewCellMouseEventArgs(col, -1, 0, 0, new MouseEventArgs(b, 1, 0, 0, 0)));
                seen += t[col, 0].Value + ";";
            }
            // Worked through: "dynamo MOSCOW" becomes all capitals, then all small letters, then
            // only the first letter capital; the right click leaves the text as it was.
            Assert.Equal("DYNAMO MOSCOW;dynamo moscow;Dynamo moscow;Dynamo moscow;", seen);

            // The right click opened the column list; unchecking Name hides that column only.
            CustomCheckedListBox list = (CustomCheckedListBox)TestEnv.Find(f, c => c is CustomCheckedListBox);
            // Item 0 of the column list stands for the Name column. The change takes effect when
            // the list loses focus, which columnSel_Leave handles.
            list.SetItemChecked(0, false);
            TestEnv.Call(f, "columnSel_Leave", list, EventArgs.Empty);
            Assert.False(t.Columns[col].Visible);
            Assert.True(t.Columns["dgvFTeamInfoShortName"].Visible);
            TestEnv.Close(f);
        }

        [Fact]
        public void PathColumnTakesThePickedFileRelativeToTheDatabase()
        {
            string dir = TestEnv.NewDir("path");
            Form1 f = TestEnv.Show("PathTest", Path.Combine(dir, "game.TitleDB"));
            string logo = Path.Combine(dir, "img", "logo.png");
            Directory.CreateDirectory(Path.GetDirectoryName(logo));
            File.WriteAllText(logo, "");
            DataGridView t = Grid(f, "dgvFTeamInfo");
            int col = t.Columns["dgvFTeamInfoLogo"].Index;
            // The file dialog starts in the database folder, and Answer types the logo's full path
            // and presses Open.
            TestEnv.Get<OpenFileDialog>(f, "ofp").InitialDirectory = dir;
            using (TestEnv.Answer(f, TestEnv.Press("Open", logo)))
                TestEnv.Call(f, "dgvGameInfo_CellMouseDoubleClick", t, new DataGridViewCellMouseEventArgs(col, 0, 0, 0, new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0)));
            // The stored value is the logo path made relative to the database folder by
            // LoadFile.RelativePath, and the form is marked as changed.
            Assert.Equal(LoadFile.RelativePath(dir, logo), t[col, 0].Value);
            Assert.True(TestEnv.Get<bool>(f, "Changed"));
            TestEnv.Close(f);
        }

        [Fact]
        public void ClosingWithChangesAsksAndYesSaves()
        {
            string db = Path.Combine(TestEnv.NewDir("close"), "game.TitleDB");
            Form1 f = TestEnv.Show("CloseTest", db);
            Grid(f, "dgvFTeamInfo")["dgvFTeamInfoName", 0].Value = "Dynamo";
            TestEnv.Set(f, "Changed", true);
            // Closing with Changed set shows a save prompt. Pressing Yes saves before the form
            // closes, so the first team's name reaches the Teams row with ID 0.
            using (TestEnv.Answer(f, TestEnv.Press("Yes")))
                f.Close();
            Assert.True(f.IsDisposed || !f.Visible);
            Assert.Equal("Dynamo", Scalar(db, "SELECT Name FROM Teams WHERE ID = 0"));
            // TestEnv.Close is not used here because it clears Changed and would skip the prompt
            // under test.
            f.Dispose();
        }

        [Fact]
        public void PlayersExportedToCsvImportIntoTheOtherTeam()
        {
            string dir = TestEnv.NewDir("csvjob");
            Form1 f = TestEnv.Show("CsvTest", Path.Combine(dir, "game.TitleDB"));
            DataGridView p1 = Grid(f, "dgvFTeamPlayers"), p2 = Grid(f, "dgvSTeamPlayers");
            TestEnv.Call(f, "addToolStripButton3_Click", TestEnv.Get<ToolStripButton>(f, "addToolStripButton3"), EventArgs.Empty);
            p1.CancelEdit();
            p1["dgvFTeamPlayersNumber", 0].Value = 23L;
            p1["dgvFTeamPlayersShortName", 0].Value = "Holm, S.";
            string csv = Path.Combine(dir, "players.csv");
            // WriteCSV and ReadCSV are private, so they are reached by reflection; the test
            // expects the bool that ReadCSV returns to be true.
            TestEnv.Call(f, "WriteCSV", csv, p1);

            Assert.True((bool)TestEnv.Call(f, "ReadCSV", csv, p2));
            Assert.Equal(1, p2.RowCount);
            // Number and short name, including the comma in "Holm, S.", survive the round trip
            // through the file.
            Assert.Equal(23L, p2["dgvSTeamPlayersNumber", 0].Value);
            Assert.Equal("Holm, S.", p2["dgvSTeamPlayersShortName", 0].Value);
            // The imported row belongs to the second team and gets a new ID and "#" 1.
            Assert.Equal(new object[] { 1, 1, 1 }, new[] { p2[0, 0].Value, p2[1, 0].Value, p2[2, 0].Value });
            TestEnv.Close(f);
        }
    }
}
