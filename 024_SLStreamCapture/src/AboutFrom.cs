/*
 * Builds a fixed about box in code: the application icon beside a label holding the product name,
 * an about caption and a version line. The version line is formatted from the file and product
 * versions that FileVersionInfo reads from this assembly's file.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace SLStreamCapture
{
    /// <summary>
    /// The program's own about box, shown when neither the about component nor SLAboutNet can be.
    /// </summary>
    public class AboutFrom : Form
    {
        public AboutFrom()
        {
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(typeof(AboutFrom).Assembly.Location);
            DialogLayout.SetFixed(this, "About " + Application.ProductName, 380, 130);
            Icon = Properties.Resources.App;

            PictureBox picIcon = new PictureBox();
            picIcon.Location = new Point(12, 12);
            picIcon.Size = new Size(32, 32);
            // Reads Icon, so it must come after the Icon assignment above.
            picIcon.Image = Icon.ToBitmap();
            Label lblText = new Label();
            lblText.Location = new Point(56, 12);
            lblText.Size = new Size(312, 76);
            lblText.Text = Application.ProductName + Environment.NewLine + Properties.Resources.Cap_About + Environment.NewLine +
                String.Format(Properties.Resources.Txt_About_Version, info.FileVersion, info.ProductVersion);
            Button btnOk = new Button();
            btnOk.Text = "OK";
            btnOk.DialogResult = DialogResult.OK;
            btnOk.Location = new Point(293, 96);
            Controls.AddRange(new Control[] { picIcon, lblText, btnOk });
            AcceptButton = btnOk;
            // OK is both the accept and the cancel button, so Enter and Escape each close the box.
            CancelButton = btnOk;
        }
    }
}
