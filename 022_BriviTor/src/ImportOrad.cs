using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace BriviTor
{
    /// <summary>
    /// Imports one team from the external team dump into a team grid and its player grid.
    /// The dump (URI, login and password from the encrypted settings, read with LoadFile.Decode)
    /// is UTF-8 text, one record a line, tab-separated, the first field being the kind:
    ///   TEAM    Key=DYN  Name=Dynamo  ShortName=DYN  CoachName=Ivanov
    ///   PLAYER  Team=DYN Number=7     FirstName=Ivan ShortName=Petrov Photo=http://host/7.png
    /// Every other field fills the grid column of that name. A value for a "p" column is a URI,
    /// downloaded into &lt;database folder&gt;\&lt;photo folder&gt;\&lt;team key&gt; and stored relative to the
    /// database folder.
    /// </summary>
    public class ImportOrad : Form
    {
        private readonly string dbPath;
        private readonly DataGridView teamInfo;
        private readonly DataGridView players;
        private readonly ListBox lbTeams = new ListBox();
        private readonly List<Dictionary<string, string>> teams = new List<Dictionary<string, string>>();
        private readonly List<Dictionary<string, string>> members = new List<Dictionary<string, string>>();
        private string[] access;

        /// <summary>
        /// team preselects a team by key ("" selects the first). pathToLog is the encrypted
        /// setting that Decode reads.
        /// </summary>
        public ImportOrad(string team, string dbPath, string pathToLog, DataGridView teamInfo, DataGridView players)
        {
            this.dbPath = dbPath;
            this.teamInfo = teamInfo;
            this.players = players;
            Text = BriviTor.Properties.Resources.ImportOrad;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = ShowInTaskbar = false;
            ClientSize = new Size(360, 300);
            lbTeams.SetBounds(10, 10, 340, 245);
            lbTeams.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            Button ok = new Button { Text = "OK", Location = new Point(194, 265), Size = new Size(75, 25), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(275, 265), Size = new Size(75, 25), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            ok.Click += ok_Click;
            lbTeams.DoubleClick += ok_Click;
            Controls.AddRange(new Control[] { lbTeams, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;

            access = LoadFile.Decode();
            PathToPhoto = Path.Combine(String.IsNullOrEmpty(dbPath) ? "" : Path.GetDirectoryName(dbPath), access[3]);
            foreach (string line in LoadFile.GetDump(access[0], access[1], access[2]))
            {
                string[] f = line.Split('\t');
                Dictionary<string, string> d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                for (int i = 1; i < f.Length; i++)
                {
                    int n = f[i].IndexOf('=');
                    if (n > 0)
                        d[f[i].Substring(0, n).Trim()] = f[i].Substring(n + 1).Trim();
                }
                if (f[0] == "TEAM" && d.ContainsKey("Key"))
                {
                    teams.Add(d);
                    lbTeams.Items.Add((d.ContainsKey("Name") ? d["Name"] : "") + " (" + d["Key"] + ")");
                    if (d["Key"] == team)
                        lbTeams.SelectedIndex = teams.Count - 1;
                }
                else if (f[0] == "PLAYER" && d.ContainsKey("Team"))
                {
                    members.Add(d);
                }
            }
            if (lbTeams.SelectedIndex < 0 && teams.Count > 0)
                lbTeams.SelectedIndex = 0;
        }

        /// <summary>
        /// The folder photos go to: &lt;database folder&gt;\&lt;photo folder&gt;.
        /// </summary>
        public string PathToPhoto { get; private set; }

        /// <summary>
        /// The imported team's folder below PathToPhoto, holding its photos.
        /// </summary>
        public string PathToTeamFolder { get; private set; }

        /// <summary>
        /// Fills row 0 of the team grid (its ID stays) and replaces the player rows: ID
        /// (team ID + 1) * 10000 + row, the team's ID, and "#" 1..n in dump order.
        /// </summary>
        private void ok_Click(object sender, EventArgs e)
        {
            if (lbTeams.SelectedIndex < 0)
                return;
            Dictionary<string, string> t = teams[lbTeams.SelectedIndex];
            PathToTeamFolder = Path.Combine(PathToPhoto, t["Key"]);
            if (teamInfo.RowCount == 0)
                teamInfo.Rows.Add();
            Fill(teamInfo, 0, 1, t);
            int teamId = (int)teamInfo[0, 0].Value;
            players.Rows.Clear();
            foreach (Dictionary<string, string> p in members)
            {
                if (p["Team"] != t["Key"])
                    continue;
                int r = players.Rows.Add();
                players[0, r].Value = (teamId + 1) * 10000 + r + 1;
                players[1, r].Value = teamId;
                players[2, r].Value = r + 1;
                Fill(players, r, 3, p);
            }
            DialogResult = DialogResult.OK;
        }

        private void Fill(DataGridView dgv, int row, int first, Dictionary<string, string> values)
        {
            for (int i = first; i < dgv.ColumnCount; i++)
            {
                TypeOfColumn col = dgv.Columns[i].Tag as TypeOfColumn;
                string v;
                if (col == null || !values.TryGetValue(col.Name, out v))
                    continue;
                if (col.CsvType == "i")
                {
                    long l;
                    dgv[i, row].Value = Int64.TryParse(v, out l) ? (object)l : null;
                }
                else if (col.CsvType == "p" && v.Length > 0)
                {
                    Directory.CreateDirectory(PathToTeamFolder);
                    string name = Path.GetFileName(new Uri(v, UriKind.RelativeOrAbsolute).IsAbsoluteUri ? new Uri(v).LocalPath : v);
                    if (LoadFile.GetFile(v, Path.Combine(PathToTeamFolder, name), access[1], access[2]))
                        dgv[i, row].Value = Path.Combine(Path.Combine(access[3], Path.GetFileName(PathToTeamFolder)), name);
                }
                else
                {
                    dgv[i, row].Value = v;
                }
            }
        }
    }
}
