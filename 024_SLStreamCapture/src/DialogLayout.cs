using System;
using System.Drawing;
using System.Windows.Forms;

namespace SLStreamCapture
{
    /// <summary>
    /// The set-up that the program's code-built dialogs share: the fixed frame, auto-sized labels
    /// and check boxes, text and combo boxes, and the OK and Cancel buttons.
    /// </summary>
    internal static class DialogLayout
    {
        /// <summary>A fixed-size dialog without minimise and maximise boxes, centred on its owner.</summary>
        public static void SetFixed(Form form, string text, int width, int height)
        {
            form.Text = text;
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.MaximizeBox = form.MinimizeBox = form.ShowInTaskbar = false;
            form.StartPosition = FormStartPosition.CenterParent;
            form.ClientSize = new Size(width, height);
        }

        /// <summary>An auto-sized label, check box or radio button at x, y; a null name leaves it unnamed.</summary>
        public static T Create<T>(string name, string text, int x, int y) where T : Control, new()
        {
            T control = new T();
            if (name != null)
            {
                control.Name = name;
            }
            control.Location = new Point(x, y);
            control.AutoSize = true;
            control.Text = text;
            return control;
        }

        /// <summary>A named text box or combo box at x, y of the given width.</summary>
        public static T CreateField<T>(string name, int x, int y, int width) where T : Control, new()
        {
            T control = new T();
            control.Name = name;
            control.Location = new Point(x, y);
            control.Size = new Size(width, control is ComboBox ? 21 : 20);
            return control;
        }

        /// <summary>
        /// Adds OK at x, y and Cancel beside it, as the form's accept and cancel buttons. OK closes
        /// the dialog unless onOk is given to check the input first.
        /// </summary>
        public static void AddOkCancel(Form form, int x, int y, EventHandler onOk)
        {
            Button btnOk = new Button();
            btnOk.Text = "OK";
            btnOk.Location = new Point(x, y);
            if (onOk != null)
            {
                btnOk.Click += onOk;
            }
            else
            {
                btnOk.DialogResult = DialogResult.OK;
            }
            Button btnCancel = new Button();
            btnCancel.Text = "Cancel";
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(x + 81, y);
            form.Controls.AddRange(new Control[] { btnOk, btnCancel });
            form.AcceptButton = btnOk;
            form.CancelButton = btnCancel;
        }
    }
}
