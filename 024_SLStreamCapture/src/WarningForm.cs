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
            DialogLayout.SetFixed(this, "SLStreamCapture", 380, 120);

            Label lblMessage = new Label();
            lblMessage.Location = new Point(12, 12);
            lblMessage.Size = new Size(356, 40);
            lblMessage.Text = "The scheduled records stay on the scheduler and are recorded without this program. Continue?";
            chkDontShow = DialogLayout.Create<CheckBox>("chkDontShow", "Don't show this message again", 12, 56);
            Controls.AddRange(new Control[] { lblMessage, chkDontShow });
            DialogLayout.AddOkCancel(this, 212, 86, null);
        }

        public bool DontShowMsg
        {
            get { return chkDontShow.Checked; }
        }
    }
}
