using System;
using System.Drawing;
using System.Windows.Forms;

namespace SLStreamCapture
{
    /// <summary>
    /// Asked before disconnecting or closing while records are scheduled: they stay on the
    /// scheduler and run without this program. OK goes on, Cancel stays.
    /// </summary>
    public class WarningForm : Form
    {
        private CheckBox chkDontShow;

        public WarningForm()
        {
            Text = "SLStreamCapture";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(380, 120);

            Label lblMessage = new Label();
            lblMessage.Location = new Point(12, 12);
            lblMessage.Size = new Size(356, 40);
            lblMessage.Text = "The scheduled records stay on the scheduler and are recorded without this program. Continue?";
            chkDontShow = new CheckBox();
            chkDontShow.Name = "chkDontShow";
            chkDontShow.Location = new Point(12, 56);
            chkDontShow.AutoSize = true;
            chkDontShow.Text = "Don't show this message again";
            Button btnOk = new Button();
            btnOk.Text = "OK";
            btnOk.DialogResult = DialogResult.OK;
            btnOk.Location = new Point(212, 86);
            Button btnCancel = new Button();
            btnCancel.Text = "Cancel";
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(293, 86);
            Controls.AddRange(new Control[] { lblMessage, chkDontShow, btnOk, btnCancel });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
        }

        public bool DontShowMsg
        {
            get { return chkDontShow.Checked; }
        }
    }
}
