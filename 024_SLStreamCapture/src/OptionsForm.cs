/*
 * A fixed dialog with one check box, read and set through ShowWrnMessage; the caller sets it
 * before showing the dialog and reads it after OK. OK has no click handler of its own here.
 */
using System;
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
            DialogLayout.SetFixed(this, "Options", 380, 80);
            chkShowWrnMessage = DialogLayout.Create<CheckBox>("chkShowWrnMessage",
                "Warn before disconnecting or exiting while records are scheduled", 12, 12);
            Controls.Add(chkShowWrnMessage);
            DialogLayout.AddOkCancel(this, 212, 46, null);
        }

        public bool ShowWrnMessage
        {
            get { return chkShowWrnMessage.Checked; }
            set { chkShowWrnMessage.Checked = value; }
        }
    }
}
