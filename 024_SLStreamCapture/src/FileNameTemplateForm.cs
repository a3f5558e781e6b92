using System;
using System.Drawing;
using System.Windows.Forms;

namespace SLStreamCapture
{
    /// <summary>
    /// Edits a schedule's file-name template: keep each record's name, or name the files from a
    /// mask with a running index or with the record's start date and time. OK writes the choice
    /// into FileNameTemplateHolder; Cancel leaves it as it was.
    /// </summary>
    public class FileNameTemplateForm : Form
    {
        private RadioButton rbSimple;
        private RadioButton rbConsecutive;
        private RadioButton rbDateTime;
        private TextBox txtNameMask;
        private ComboBox cmbDateMask;
        private CheckBox chkDate;
        private CheckBox chkHours;
        private CheckBox chkMinutes;
        private CheckBox chkSeconds;
        private Label lblSample;
        private FileNameTemplateHolder m_holder = new FileNameTemplateHolder();

        public FileNameTemplateForm()
        {
            Text = "File name template";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(380, 250);

            rbSimple = createRadio("rbSimple", "Keep the record's file name", 12);
            rbConsecutive = createRadio("rbConsecutive", Properties.Resources.FileNameMaskNum, 36);
            rbDateTime = createRadio("rbDateTime", Properties.Resources.FileNameMaskDate, 60);
            Label lblNameMask = new Label();
            lblNameMask.Location = new Point(12, 93);
            lblNameMask.AutoSize = true;
            lblNameMask.Text = "Name:";
            txtNameMask = new TextBox();
            txtNameMask.Name = "txtNameMask";
            txtNameMask.Location = new Point(100, 90);
            txtNameMask.Size = new Size(268, 20);
            cmbDateMask = new ComboBox();
            cmbDateMask.Name = "cmbDateMask";
            cmbDateMask.Location = new Point(100, 118);
            cmbDateMask.Size = new Size(268, 21);
            cmbDateMask.Items.AddRange(FileNameTemplateHolder.s_dateFormats);
            chkDate = createCheck("chkDate", "Date", 12);
            chkHours = createCheck("chkHours", "Hours", 100);
            chkMinutes = createCheck("chkMinutes", "Minutes", 188);
            chkSeconds = createCheck("chkSeconds", "Seconds", 276);
            lblSample = new Label();
            lblSample.Location = new Point(12, 180);
            lblSample.Size = new Size(356, 20);
            Button btnOk = new Button();
            btnOk.Text = "OK";
            btnOk.Location = new Point(212, 216);
            btnOk.Click += new EventHandler(btnOk_Click);
            Button btnCancel = new Button();
            btnCancel.Text = "Cancel";
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(293, 216);
            Controls.AddRange(new Control[] { rbSimple, rbConsecutive, rbDateTime, lblNameMask, txtNameMask, cmbDateMask,
                chkDate, chkHours, chkMinutes, chkSeconds, lblSample, btnOk, btnCancel });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            foreach (Control c in Controls)
            {
                if (c is RadioButton || c is CheckBox || c is TextBox || c is ComboBox)
                {
                    c.TextChanged += delegate { updateSample(); };
                    c.Click += delegate { updateSample(); };
                }
            }
        }

        public FileNameTemplateHolder FileNameTemplateHolder
        {
            get { return m_holder; }
            set
            {
                m_holder = value;
                rbSimple.Checked = value.TemplateType == FileNameTemplateHolder.FileNameTemplateType.Simple;
                rbConsecutive.Checked = value.TemplateType == FileNameTemplateHolder.FileNameTemplateType.Consecutive;
                rbDateTime.Checked = value.TemplateType == FileNameTemplateHolder.FileNameTemplateType.DateTime;
                txtNameMask.Text = value.NameMask;
                cmbDateMask.Text = value.DateMask;
                chkDate.Checked = value.UseDate;
                chkHours.Checked = value.UseHours;
                chkMinutes.Checked = value.UseMinutes;
                chkSeconds.Checked = value.UseSeconds;
                updateSample();
            }
        }

        private RadioButton createRadio(string name, string text, int y)
        {
            RadioButton rb = new RadioButton();
            rb.Name = name;
            rb.Text = text;
            rb.Location = new Point(12, y);
            rb.AutoSize = true;
            return rb;
        }

        private CheckBox createCheck(string name, string text, int x)
        {
            CheckBox chk = new CheckBox();
            chk.Name = name;
            chk.Text = text;
            chk.Location = new Point(x, 150);
            chk.AutoSize = true;
            return chk;
        }

        private FileNameTemplateHolder.FileNameTemplateType selectedType
        {
            get
            {
                return rbConsecutive.Checked ? FileNameTemplateHolder.FileNameTemplateType.Consecutive
                    : rbDateTime.Checked ? FileNameTemplateHolder.FileNameTemplateType.DateTime
                    : FileNameTemplateHolder.FileNameTemplateType.Simple;
            }
        }

        private void updateSample()
        {
            if (lblSample == null)
            {
                return;
            }
            FileNameTemplateHolder sample = new FileNameTemplateHolder();
            copyTo(sample);
            lblSample.Text = Properties.Resources.CurrentFileName + " " + sample.applyTemplate(sample.CurrentTemplate, DateTime.Now, DateTime.Now, sample.StartIndex);
        }

        private void copyTo(FileNameTemplateHolder holder)
        {
            holder.TemplateType = selectedType;
            holder.NameMask = txtNameMask.Text.Trim();
            holder.DateMask = cmbDateMask.Text.Trim();
            holder.UseDate = chkDate.Checked;
            holder.UseHours = chkHours.Checked;
            holder.UseMinutes = chkMinutes.Checked;
            holder.UseSeconds = chkSeconds.Checked;
            holder.DateTemplateIndex = cmbDateMask.SelectedIndex;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            if (selectedType != FileNameTemplateHolder.FileNameTemplateType.Simple && String.IsNullOrEmpty(txtNameMask.Text.Trim()))
            {
                MessageBox.Show(Properties.Resources.Err_Exception_InvalidFileName, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (selectedType == FileNameTemplateHolder.FileNameTemplateType.DateTime &&
                !chkDate.Checked && !chkHours.Checked && !chkMinutes.Checked && !chkSeconds.Checked)
            {
                MessageBox.Show(Properties.Resources.Err_NoDateTimeTemplate, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            copyTo(m_holder);
            DialogResult = DialogResult.OK;
        }
    }
}
