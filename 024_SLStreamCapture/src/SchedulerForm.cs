using System;
using System.Drawing;
using System.Windows.Forms;

namespace SLStreamCapture
{
    /// <summary>
    /// Chooses the scheduler's host, and whether to connect now and at every start.
    /// </summary>
    public class SchedulerForm : Form
    {
        private TextBox txtAddress;
        private CheckBox chkAutoConnect;

        public SchedulerForm()
        {
            Text = "Select scheduler";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(380, 110);

            Label lblAddress = new Label();
            lblAddress.Location = new Point(12, 15);
            lblAddress.AutoSize = true;
            lblAddress.Text = "Scheduler address:";
            txtAddress = new TextBox();
            txtAddress.Name = "txtAddress";
            txtAddress.Location = new Point(130, 12);
            txtAddress.Size = new Size(238, 20);
            txtAddress.Text = "localhost";
            chkAutoConnect = new CheckBox();
            chkAutoConnect.Name = "chkAutoConnect";
            chkAutoConnect.Location = new Point(12, 44);
            chkAutoConnect.AutoSize = true;
            chkAutoConnect.Text = "Connect now and at start";
            Button btnOk = new Button();
            btnOk.Text = "OK";
            btnOk.Location = new Point(212, 76);
            btnOk.Click += new EventHandler(btnOk_Click);
            Button btnCancel = new Button();
            btnCancel.Text = "Cancel";
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(293, 76);
            Controls.AddRange(new Control[] { lblAddress, txtAddress, chkAutoConnect, btnOk, btnCancel });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
        }

        public string Address
        {
            get { return txtAddress.Text.Trim(); }
            set { txtAddress.Text = value; }
        }

        public bool AutoConnect
        {
            get { return chkAutoConnect.Checked; }
            set { chkAutoConnect.Checked = value; }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(Address))
            {
                MessageBox.Show(Properties.Resources.Err_NoServer, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            DialogResult = DialogResult.OK;
        }
    }
}
