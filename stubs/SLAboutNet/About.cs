// Stand-in for the maker's .NET about assembly SLAboutNet, which can't be had: a plain about form
// that shows the calling program's icon, product name, version and copyright from its assembly.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace SLAboutNet
{
    public class About : Form
    {
        PictureBox _icon;

        public About()
        {
            Assembly program = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(program.Location);

            Text = "About " + info.ProductName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 120);

            _icon = new PictureBox { Location = new Point(12, 12), Size = new Size(32, 32) };
            Label text = new Label
            {
                Location = new Point(56, 12),
                Size = new Size(292, 60),
                Text = info.ProductName + Environment.NewLine + "Version " + info.ProductVersion + Environment.NewLine + info.LegalCopyright
            };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(273, 85) };
            AcceptButton = ok;
            CancelButton = ok;
            Controls.AddRange(new Control[] { _icon, text, ok });
        }

        /// <summary>The program's icon, shown in the form and its title bar.</summary>
        public Icon ProgramIcon
        {
            get { return Icon; }
            set
            {
                Icon = value;
                _icon.Image = value == null ? null : value.ToBitmap();
            }
        }
    }
}
