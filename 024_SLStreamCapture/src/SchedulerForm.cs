/*
 * A fixed dialog asking for the scheduler address, prefilled with localhost, and the auto-connect
 * choice. The caller reads Address and AutoConnect after OK, and OK is refused while the address
 * is blank.
 */
using System;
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
            DialogLayout.SetFixed(this, "Select scheduler", 380, 110);
            txtAddress = DialogLayout.CreateField<TextBox>("txtAddress", 130, 12, 238);
            txtAddress.Text = "localhost";
            chkAutoConnect = DialogLayout.Create<CheckBox>("chkAutoConnect", "Connect now and at start", 12, 44);
            Controls.AddRange(new Control[] { DialogLayout.Create<Label>(null, "Scheduler address:", 12, 15), txtAddress, chkAutoConnect });
            DialogLayout.AddOkCancel(this, 212, 76, new EventHandler(btnOk_Click));
        }

        public string Address
        {
            // Trimmed on read, so an address of only spaces counts as empty and the caller gets no
            // surrounding blanks.
            get { return txtAddress.Text.Trim(); }
            set { txtAddress.Text = value; }
        }

        public bool AutoConnect
        {
            get { return chkAutoConnect.Checked; }
            set { chkAutoConnect.Checked = value; }
        }

        /// <summary>
        /// Without DialogResult set the dialog stays open, so the user can correct the address.
        /// </summary>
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
