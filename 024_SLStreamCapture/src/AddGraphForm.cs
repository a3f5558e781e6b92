/*
 * Collects a server and a schedule name for a base graph. Loading fills the server list from the
 * scheduler, and OK closes with DialogResult.OK only once its checks pass. ScheduleName adds the
 * combined prefix on read and strips it on write, so the text box shows only the part after the
 * prefix.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using SLGraphClient;

namespace SLStreamCapture
{
    /// <summary>
    /// Names a new capture format (base graph) and picks the server it runs on. The graph's name
    /// is the schedule name behind the App_Graph_Prefix and Base_Graph_Prefix prefixes, the form
    /// that MainForm recognises as a base graph.
    /// </summary>
    public class AddGraphForm : Form
    {
        private ComboBox cmbServer;
        private TextBox txtName;
        private SLGScheduler m_scheduler;
        private bool m_bEditing;

        public AddGraphForm()
        {
            DialogLayout.SetFixed(this, "Add graph", 380, 110);
            cmbServer = DialogLayout.CreateField<ComboBox>("cmbServer", 130, 12, 238);
            txtName = DialogLayout.CreateField<TextBox>("txtName", 130, 41, 238);
            Controls.AddRange(new Control[] { DialogLayout.Create<Label>(null, "Server:", 12, 15), cmbServer,
                DialogLayout.Create<Label>(null, "Schedule name:", 12, 44), txtName });
            DialogLayout.AddOkCancel(this, 212, 76, new EventHandler(btnOk_Click));
            Load += new EventHandler(AddGraphForm_Load);
        }

        /// <summary>
        /// Must be set before the form loads, or the server list stays empty.
        /// </summary>
        public SLGScheduler Scheduler
        {
            get { return m_scheduler; }
            set { m_scheduler = value; }
        }

        /// <summary>An existing graph keeps its name and server.</summary>
        public bool Editing
        {
            get { return m_bEditing; }
            set { m_bEditing = value; }
        }

        public string Server
        {
            get { return cmbServer.Text.Trim(); }
            set { cmbServer.Text = value; }
        }

        public string ScheduleName
        {
            get { return Prefix + txtName.Text.Trim(); }
            // For example, a typed name of Cam1 reads back as the prefix plus Cam1; a value set
            // without the prefix is shown as given.
            set { txtName.Text = value != null && value.StartsWith(Prefix) ? value.Substring(Prefix.Length) : value; }
        }

        private static string Prefix
        {
            get { return Properties.Resources.App_Graph_Prefix + Properties.Resources.Base_Graph_Prefix; }
        }

        private void AddGraphForm_Load(object sender, EventArgs e)
        {
            // While editing, both fields are disabled, so the name and server set through the
            // properties stay as they are.
            cmbServer.Enabled = txtName.Enabled = !m_bEditing;
            IEnumerator servers = null;
            // No scheduler, a nonzero result or a null enumerator leaves the list empty, keeping
            // only text already in the box.
            if (m_scheduler == null || m_scheduler.GetServersEnumerator(out servers) != 0 || servers == null)
            {
                return;
            }
            while (servers.MoveNext())
            {
                SLGServer server = servers.Current as SLGServer;
                if (server != null)
                {
                    cmbServer.Items.Add(server.Name);
                }
            }
            // A server already set through Server is kept; otherwise the first listed one is
            // selected.
            if (String.IsNullOrEmpty(cmbServer.Text) && cmbServer.Items.Count > 0)
            {
                cmbServer.SelectedIndex = 0;
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Each failed check shows its message and returns, which leaves the dialog open.
            if (String.IsNullOrEmpty(Server))
            {
                MessageBox.Show(Properties.Resources.Err_NoServer, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Tests the bare name, since ScheduleName always carries the prefix and so would never
            // be empty.
            if (String.IsNullOrEmpty(txtName.Text.Trim()))
            {
                MessageBox.Show(Properties.Resources.Err_NoScheduleName, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Sub-graphs are named "<base>_<n>", so MainForm shows no base graph whose name holds '_'.
            if (txtName.Text.IndexOf('_') >= 0)
            {
                MessageBox.Show(Properties.Resources.Err_Graph_InvalidChar, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            DialogResult = DialogResult.OK;
        }
    }
}
