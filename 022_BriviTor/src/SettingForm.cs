/*
 * Builds a fixed settings dialog in code. It fills four labelled text boxes from LoadFile.Decode
 * while it is constructed, and on OK passes their text to LoadFile.Encode before closing with
 * DialogResult.OK. Cancel closes without writing, because only the OK handler calls Encode.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BriviTor
{
    /// <summary>
    /// Settings outside FIBA mode: the team database or dump URI with its login and password,
    /// and the photo folder, kept encrypted by LoadFile.Encode and read back by Decode.
    /// </summary>
    public class SettingForm : Form
    {
        private readonly TextBox tbPath = new TextBox();
        private readonly TextBox tbLogin = new TextBox();
        private readonly TextBox tbPassword = new TextBox();
        private readonly TextBox tbPhoto = new TextBox();

        public SettingForm()
        {
            Text = "Settings";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(460, 170);
            tbPassword.UseSystemPasswordChar = true;
            string[] labels = { "Team dump (URI or file)", "Login", "Password", "Photo folder" };
            TextBox[] boxes = { tbPath, tbLogin, tbPassword, tbPhoto };
            // labels and boxes are parallel arrays, so entry i pairs a caption with its box. Each
            // row sits 30 pixels lower, which puts the boxes at y 10, 40, 70 and 100, and each
            // label 4 pixels below its box.
            for (int i = 0; i < boxes.Length; i++)
            {
                Controls.Add(new Label { Text = labels[i], Location = new Point(10, 14 + i * 30), Size = new Size(190, 20) });
                boxes[i].Location = new Point(200, 10 + i * 30);
                boxes[i].Size = new Size(250, 20);
                Controls.Add(boxes[i]);
            }
            // OK has no DialogResult of its own, so a click or Enter runs ok_Click, which saves
            // first and then closes.
            Button ok = new Button { Text = "OK", Location = new Point(290, 136), Size = new Size(75, 25) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(375, 136), Size = new Size(75, 25) };
            ok.Click += ok_Click;
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;

            // Entries 0 to 3 are read as path, login, password and photo folder, the same order
            // ok_Click passes to Encode; fewer than four entries would throw here.
            string[] data = LoadFile.Decode();
            tbPath.Text = data[0];
            tbLogin.Text = data[1];
            tbPassword.Text = data[2];
            tbPhoto.Text = data[3];
        }

        private void ok_Click(object sender, EventArgs e)
        {
            // Path and photo folder are trimmed, while login and password are stored exactly as
            // typed.
            LoadFile.Encode(tbPath.Text.Trim(), tbLogin.Text, tbPassword.Text, tbPhoto.Text.Trim());
            DialogResult = DialogResult.OK;
        }
    }
}
