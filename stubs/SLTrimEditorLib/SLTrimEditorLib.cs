// Stand-in for the maker's SLTrimEditorLib COM type library (the trim editor that sets the in and
// out points of a clip), which can't be had. The editor is a plain dialog with the file name and
// the in and out points in seconds; OK writes them back, Cancel leaves them. Only the members that
// the parts call are declared.
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SLTrimEditorLib
{
    public enum SLTEFileType
    {
        SLTE_FT_FILE = 0,
    }

    [ComImport, Guid("2D6A9F14-7E3B-4B58-A1C0-5F8E2B7D9A01"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISLTrimEditorAdapter
    {
        void SetLanguage(int LCID);
        void ShowTrimEditor(SLTEFileType FileType, int hwndParent, string FileName, ref double MarkIn, ref double MarkOut);
    }

    public class SLTrimEditorAdapterClass : ISLTrimEditorAdapter
    {
        /// <summary>Language of the editor's texts; the dialog has English texts only.</summary>
        public int LCID { get; private set; }

        public void SetLanguage(int LCID)
        {
            this.LCID = LCID;
        }

        public void ShowTrimEditor(SLTEFileType FileType, int hwndParent, string FileName, ref double MarkIn, ref double MarkOut)
        {
            using (Form f = new Form { Text = "Trim editor", FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false,
                MaximizeBox = false, StartPosition = FormStartPosition.CenterScreen, ClientSize = new System.Drawing.Size(360, 130) })
            {
                NumericUpDown nIn = Number(f, "In, s", 40, MarkIn), nOut = Number(f, "Out, s", 70, MarkOut);
                f.Controls.Add(new Label { Text = FileName, Left = 10, Top = 10, Width = 340, AutoEllipsis = true });
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 190, Top = 100 };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 275, Top = 100 };
                f.Controls.Add(ok);
                f.Controls.Add(cancel);
                f.AcceptButton = ok;
                f.CancelButton = cancel;
                if (f.ShowDialog() != DialogResult.OK)
                    return;
                MarkIn = (double)nIn.Value;
                MarkOut = (double)nOut.Value;
            }
        }

        private static NumericUpDown Number(Form f, string caption, int top, double value)
        {
            f.Controls.Add(new Label { Text = caption, Left = 10, Top = top + 3, Width = 60 });
            NumericUpDown n = new NumericUpDown { Left = 80, Top = top, Width = 150, DecimalPlaces = 2, Maximum = decimal.MaxValue };
            n.Value = (decimal)Math.Max(0, value);
            f.Controls.Add(n);
            return n;
        }
    }
}
