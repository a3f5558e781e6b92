/*
 * Edits a template through three radio buttons, a name mask, a date mask from
 * FileNameTemplateHolder.s_dateFormats and four time-part check boxes, with a live sample name.
 * Each change fills a scratch holder from the controls and shows the name it produces. Setting
 * FileNameTemplateHolder loads a holder into the controls, and only an OK that passes its checks
 * copies the controls back into the stored holder.
 */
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
        /// <summary>
        /// A default holder gives copyTo a target when no holder is ever assigned.
        /// </summary>
        private FileNameTemplateHolder m_holder = new FileNameTemplateHolder();

        public FileNameTemplateForm()
        {
            DialogLayout.SetFixed(this, "File name template", 380, 250);
            // The three radio buttons share the form as parent, so checking one clears the others.
            rbSimple = DialogLayout.Create<RadioButton>("rbSimple", "Keep the record's file name", 12, 12);
            rbConsecutive = DialogLayout.Create<RadioButton>("rbConsecutive", Properties.Resources.FileNameMaskNum, 12, 36);
            rbDateTime = DialogLayout.Create<RadioButton>("rbDateTime", Properties.Resources.FileNameMaskDate, 12, 60);
            txtNameMask = DialogLayout.CreateField<TextBox>("txtNameMask", 100, 90, 268);
            cmbDateMask = DialogLayout.CreateField<ComboBox>("cmbDateMask", 100, 118, 268);
            cmbDateMask.Items.AddRange(FileNameTemplateHolder.s_dateFormats);
            chkDate = DialogLayout.Create<CheckBox>("chkDate", "Date", 12, 150);
            chkHours = DialogLayout.Create<CheckBox>("chkHours", "Hours", 100, 150);
            chkMinutes = DialogLayout.Create<CheckBox>("chkMinutes", "Minutes", 188, 150);
            chkSeconds = DialogLayout.Create<CheckBox>("chkSeconds", "Seconds", 276, 150);
            lblSample = new Label();
            lblSample.Location = new Point(12, 180);
            lblSample.Size = new Size(356, 20);
            Controls.AddRange(new Control[] { rbSimple, rbConsecutive, rbDateTime, DialogLayout.Create<Label>(null, "Name:", 12, 93),
                txtNameMask, cmbDateMask, chkDate, chkHours, chkMinutes, chkSeconds, lblSample });
            DialogLayout.AddOkCancel(this, 212, 216, new EventHandler(btnOk_Click));
            // Runs after every control is added. The type test leaves out the labels and the OK
            // and Cancel buttons, and hooking both TextChanged and Click refreshes the sample on
            // typing as well as on clicking.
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
                // OK later copies the controls back into the holder stored here.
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
                // Refreshes the sample once all controls hold the loaded values.
                updateSample();
            }
        }

        private FileNameTemplateHolder.FileNameTemplateType selectedType
        {
            get
            {
                // Consecutive is tested before DateTime, and Simple is the fallback when neither
                // is checked.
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
            // A scratch holder, so previewing never changes m_holder before OK.
            FileNameTemplateHolder sample = new FileNameTemplateHolder();
            copyTo(sample);
            // DateTime.Now goes into both time arguments, together with the scratch holder's own
            // StartIndex.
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
            // This is -1 when the date mask is typed and matches no listed item.
            holder.DateTemplateIndex = cmbDateMask.SelectedIndex;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Consecutive and DateTime both need a name mask, and DateTime also needs at least one
            // of the four time parts. A failed check shows its message and returns with m_holder
            // unchanged.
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
            // Copies only after both checks pass, so m_holder changes on a valid OK alone.
            copyTo(m_holder);
            DialogResult = DialogResult.OK;
        }
    }
}
