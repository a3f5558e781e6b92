/*
 * Modal dialog that exposes a file path and two check boxes as properties. The Browse button opens
 * a file picker seeded from the current path, and the OK button closes the dialog with
 * DialogResult.OK. Cancel comes from the designer-assigned CancelButton.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace BriviTor
{
    public partial class SettingFIBA : Form
    {
        public string FileName
        {
            get
            {
                return textBox4.Text;
            }
            set
            {
                textBox4.Text = value;
            }
        }
        public bool Single
        {
            get
            {
                return this.checkBox2.Checked;
            }
            set
            {
                this.checkBox2.Checked = value;
            }
        }
        public bool LoadFromFile
        {
            get
            {
                return this.checkBox1.Checked;
            }
            set
            {
                this.checkBox1.Checked = value;
            }
        }
        public SettingFIBA()
        {
            this.InitializeComponent();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog fld = new OpenFileDialog())
            {
                try
                {
                    // GetDirectoryName can throw on an invalid path, and the catch then leaves the
                    // dialog's defaults in place.
                    fld.InitialDirectory = Path.GetDirectoryName(FileName);
                    fld.FileName = FileName;
                }
                catch
                { }
                fld.Multiselect = false;
                // Pipe-separated pairs of display text and pattern; the third entry matches both
                // extensions.
                fld.Filter = @"Log file|*.log|XML file|*.xml|All supported files (*.log;*.xml)|*.log;*.xml||";
                fld.CheckFileExists = true;
                if (fld.ShowDialog(this) == DialogResult.OK)
                {
                    textBox4.Text = fld.FileName;
                }
            }
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // Setting DialogResult on a modal form closes it, and ShowDialog returns OK.
            this.DialogResult = DialogResult.OK;
        }
    }
}
