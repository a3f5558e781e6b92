using System;
using System.Drawing;
using System.Windows.Forms;

namespace SLStreamCapture
{
    /// <summary>
    /// Program options: whether to warn before disconnecting or closing while records are
    /// scheduled.
    /// </summary>
    public class OptionsForm : Form
    {
        private CheckBox chkShowWrnMessage;

        public OptionsForm()
        {
            Text = "Options";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(380, 80);

            chkShowWrnMessage = new CheckBox();
            chkShowWrnMessage.Name = "chkShowWrnMessage";
            chkShowWrnMessage.Location = new Point(12, 12);
            chkShowWrnMessage.AutoSize = true;
            chkShowWrnMessage.Text = "Warn before disconnecting or exiting while records are scheduled";
            Button btnOk = new Button();
            btnOk.Text = "OK";
            btnOk.DialogResult = DialogResult.OK;
            btnOk.Location = new Point(212, 46);
            Button btnCancel = new Button();
            btnCancel.Text = "Cancel";
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(293, 46);
            Controls.AddRange(new Control[] { chkShowWrnMessage, btnOk, btnCancel });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
        }

        public bool ShowWrnMessage
        {
            get { return chkShowWrnMessage.Checked; }
            set { chkShowWrnMessage.Checked = value; }
        }
    }
}
