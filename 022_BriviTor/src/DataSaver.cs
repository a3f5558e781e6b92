/*
 * Keeps two kinds of state. Grids are snapshotted into an in-memory dictionary keyed by the grid's
 * Name: their columns, the column layout and the cell values. DataGridViewDeserialize rebuilds a
 * grid from that snapshot, and CanDeserialize must be checked first because an unknown name
 * throws. Clear drops every snapshot. The window values are written as text with the invariant
 * culture. They are read back with a default for any line that is missing or cannot be parsed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace BriviTor
{
    /// <summary>
    /// Keeps the grids over the language switch, which builds the form again in the same process,
    /// and the window placement between runs in a per-user file
    /// (ApplicationData\BriviTor\&lt;form name&gt;.txt, one "Name=Value" a line).
    /// </summary>
    public static class DataSaver
    {
        private class ColumnData
        {
            public string Name, HeaderText;
            public object Tag;
            public Type ValueType;
            public bool Visible;
            public DataGridViewAutoSizeColumnMode AutoSizeMode;
            public DataGridViewContentAlignment Alignment;
        }

        private class GridData
        {
            public object Tag;
            public List<ColumnData> Columns = new List<ColumnData>();
            public List<object[]> Rows = new List<object[]>();
        }

        /// <summary>
        /// Static, so snapshots last for the whole process; a later serialize of a grid with the
        /// same Name overwrites the earlier one.
        /// </summary>
        private static readonly Dictionary<string, GridData> grids = new Dictionary<string, GridData>();

        public static void DataGridViewSerialize(DataGridView dgv)
        {
            GridData g = new GridData();
            g.Tag = dgv.Tag;
            foreach (DataGridViewColumn c in dgv.Columns)
            {
                g.Columns.Add(new ColumnData
                {
                    Name = c.Name,
                    HeaderText = c.HeaderText,
                    Tag = c.Tag,
                    ValueType = c.ValueType,
                    Visible = c.Visible,
                    AutoSizeMode = c.AutoSizeMode,
                    Alignment = c.CellTemplate.Style.Alignment
                });
            }
            foreach (DataGridViewRow r in dgv.Rows)
            {
                // Values are kept in column-index order, which is what Rows.Add(object[]) expects
                // when the grid is rebuilt.
                object[] o = new object[dgv.ColumnCount];
                for (int i = 0; i < o.Length; i++)
                    o[i] = r.Cells[i].Value;
                g.Rows.Add(o);
            }
            grids[dgv.Name] = g;
        }

        public static bool CanDeserialize(string gridName)
        {
            return grids.ContainsKey(gridName);
        }

        public static void DataGridViewDeserialize(ref DataGridView dgv)
        {
            // Throws KeyNotFoundException if nothing was saved under this name.
            GridData g = grids[dgv.Name];
            // Old rows and columns are removed so the rebuilt ones are not appended to them.
            dgv.Rows.Clear();
            dgv.Columns.Clear();
            dgv.Tag = g.Tag;
            foreach (ColumnData cd in g.Columns)
            {
                // Each column comes back as a text box column, with the saved ValueType and
                // layout.
                DataGridViewTextBoxColumn c = new DataGridViewTextBoxColumn();
                c.Name = cd.Name;
                c.HeaderText = cd.HeaderText;
                c.Tag = cd.Tag;
                c.ValueType = cd.ValueType;
                c.Visible = cd.Visible;
                c.AutoSizeMode = cd.AutoSizeMode;
                // Set on the cell template, so the cells added below take the saved alignment.
                c.CellTemplate.Style.Alignment = cd.Alignment;
                dgv.Columns.Add(c);
            }
            foreach (object[] o in g.Rows)
                dgv.Rows.Add(o);
        }

        public static void Clear()
        {
            grids.Clear();
        }

        private static string FormFile(string formName)
        {
            // For formName "Main" the path is <ApplicationData>\BriviTor\Main.txt.
            return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BriviTor"), formName + ".txt");
        }

        public static void FormSerialize(string formName, FormWindowState state, Point location, Size size, int sph, int spv, string dbfile, bool changed)
        {
            string f = FormFile(formName);
            // Creates the folder on first run; it does nothing if the folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(f));
            // The state is written as its enum name, for example "State=Maximized", and changed as
            // "True" or "False".
            File.WriteAllLines(f, new string[]
            {
                "State=" + state,
                "X=" + location.X.ToString(CultureInfo.InvariantCulture),
                "Y=" + location.Y.ToString(CultureInfo.InvariantCulture),
                "Width=" + size.Width.ToString(CultureInfo.InvariantCulture),
                "Height=" + size.Height.ToString(CultureInfo.InvariantCulture),
                "SplitH=" + sph.ToString(CultureInfo.InvariantCulture),
                "SplitV=" + spv.ToString(CultureInfo.InvariantCulture),
                "DataBase=" + (dbfile ?? ""),
                "Changed=" + changed
            });
        }

        /// <summary>
        /// Without a saved file (first run) or with unreadable values, gives a normal 1000×700
        /// window at 40,40 with the team splitter at 500, no database and no changes.
        /// </summary>
        public static void FormDeserialize(string formName, out FormWindowState state, out Point location, out Size size, out int sph, out int spv, out string dbfile, out bool changed)
        {
            Dictionary<string, string> v = new Dictionary<string, string>();
            string f = FormFile(formName);
            if (File.Exists(f))
            {
                foreach (string line in File.ReadAllLines(f))
                {
                    // The line is split at the first '=', so a value may itself contain '='; lines
                    // with no key are skipped, and a repeated key keeps its last value.
                    int n = line.IndexOf('=');
                    if (n > 0)
                        v[line.Substring(0, n)] = line.Substring(n + 1);
                }
            }
            state = FormWindowState.Normal;
            FormWindowState st;
            // A saved Minimized state is ignored, so the window opens Normal rather than
            // minimized.
            if (v.ContainsKey("State") && Enum.TryParse(v["State"], out st) && st != FormWindowState.Minimized)
                state = st;
            location = new Point(Int(v, "X", 40), Int(v, "Y", 40));
            size = new Size(Int(v, "Width", 1000), Int(v, "Height", 700));
            sph = Int(v, "SplitH", 0);
            spv = Int(v, "SplitV", 500);
            dbfile = v.ContainsKey("DataBase") ? v["DataBase"] : "";
            // Only the exact text "True", as Boolean.ToString writes it, gives true; "true" gives
            // false.
            changed = v.ContainsKey("Changed") && v["Changed"] == Boolean.TrueString;
        }

        private static int Int(Dictionary<string, string> v, string name, int def)
        {
            int i;
            // Parses with the invariant culture to match the writer; "abc" or a missing key gives
            // def.
            return v.ContainsKey(name) && Int32.TryParse(v[name], NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : def;
        }
    }
}
