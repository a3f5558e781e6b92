using System;
using System.Collections;
using System.Drawing;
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
            Text = "Add graph";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(380, 110);

            Label lblServer = new Label();
            lblServer.Location = new Point(12, 15);
            lblServer.AutoSize = true;
            lblServer.Text = "Server:";
            cmbServer = new ComboBox();
            cmbServer.Name = "cmbServer";
            cmbServer.Location = new Point(130, 12);
            cmbServer.Size = new Size(238, 21);
            Label lblName = new Label();
            lblName.Location = new Point(12, 44);
            lblName.AutoSize = true;
            lblName.Text = "Schedule name:";
            txtName = new TextBox();
            txtName.Name = "txtName";
            txtName.Location = new Point(130, 41);
            txtName.Size = new Size(238, 20);
            Button btnOk = new Button();
            btnOk.Text = "OK";
            btnOk.Location = new Point(212, 76);
            btnOk.Click += new EventHandler(btnOk_Click);
            Button btnCancel = new Button();
            btnCancel.Text = "Cancel";
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(293, 76);
            Controls.AddRange(new Control[] { lblServer, cmbServer, lblName, txtName, btnOk, btnCancel });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            Load += new EventHandler(AddGraphForm_Load);
        }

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
            set { txtName.Text = value != null && value.StartsWith(Prefix) ? value.Substring(Prefix.Length) : value; }
        }

        private static string Prefix
        {
            get { return Properties.Resources.App_Graph_Prefix + Properties.Resources.Base_Graph_Prefix; }
        }

        private void AddGraphForm_Load(object sender, EventArgs e)
        {
            cmbServer.Enabled = txtName.Enabled = !m_bEditing;
            IEnumerator servers = null;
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
            if (String.IsNullOrEmpty(cmbServer.Text) && cmbServer.Items.Count > 0)
            {
                cmbServer.SelectedIndex = 0;
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(Server))
            {
                MessageBox.Show(Properties.Resources.Err_NoServer, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (String.IsNullOrEmpty(txtName.Text.Trim()))
            {
                MessageBox.Show(Properties.Resources.Err_NoScheduleName, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            DialogResult = DialogResult.OK;
        }
    }
}
