// Stand-in for the maker's about-box COM object (co-class ShowAboutDlgClass of the RaldaRex type
// library, CLSID 92B01CAD-E832-4516-AE94-EB0BD965EDB6), which can't be had. One object serves both
// declarations of its interfaces: SLAbout's (001_FDMixer/src/SLAbout/SLAbout.cs, used through
// SLAbout.Dialog) and RaldaRex's (024_SLStreamCapture/src/RaldaRex/SLAboutDlgDisp.cs). It keeps the
// strings set by index and the add-info, and ShowAboutDlg2 shows them in a plain modal WinForms
// dialog. What the caller leaves unset (name, version, copyright, company) is read from the
// program's entry assembly. The licence part, when asked for, always says "not registered". The
// icon (module handle and icon id) and the locale are not used.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace RaldaRex
{
    public class ShowAboutDlgClass :
        SLAbout.ISLAboutSetString, SLAbout.ISLAboutAddInfo, SLAbout.IShowAboutDlgDispatch, SLAbout.IShowAboutDlg,
        ISLAboutSetString, IShowAboutDlgDispatch
    {
        private readonly Dictionary<int, string> _strings = new Dictionary<int, string>();
        private string _addInfo;
        private string _addInfoButton;
        private string _addInfoCaption;

        /// <summary>lIndex is an eSLAboutInfoType value; a later call replaces the slot.</summary>
        public void SetString(int lIndex, string bstrString)
        {
            _strings[lIndex] = bstrString;
        }

        /// <summary>The text is shown in a message box with this caption when the button is pressed.</summary>
        public void SetAddInfo(string bstrAddInfo, string bstrButton, string bstrCaption)
        {
            _addInfo = bstrAddInfo;
            _addInfoButton = bstrButton;
            _addInfoCaption = bstrCaption;
        }

        public void ShowAboutDlg(int lParentHwnd, int lModuleHandle, int lIconID, int lUserLicenseRequire, int lLocale)
        {
            ShowAboutDlg2(lParentHwnd, lModuleHandle, lIconID, lUserLicenseRequire, lLocale);
        }

        public void ShowAboutDlg2(long lParentHwnd, long lModuleHandle, int lIconID, int lUserLicenseRequire, int lLocale)
        {
            Assembly program = Assembly.GetEntryAssembly();
            string name = Text(eSLAboutInfoType.eSLAInfoProgramName,
                Attribute<AssemblyProductAttribute>(program)?.Product ?? program?.GetName().Name);
            string version = Text(eSLAboutInfoType.eSLAInfoVersionNum,
                Attribute<AssemblyFileVersionAttribute>(program)?.Version ?? program?.GetName().Version.ToString());

            using (Form form = new Form())
            {
                form.Text = Text(eSLAboutInfoType.eSLAInfoAboutDlgTitle, "About " + name);
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.MaximizeBox = false;
                form.MinimizeBox = false;
                form.ShowInTaskbar = false;
                form.StartPosition = FormStartPosition.CenterParent;
                form.AutoSize = true;
                form.AutoSizeMode = AutoSizeMode.GrowAndShrink;

                FlowLayoutPanel lines = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(12) };
                AddLine(lines, name, true);
                AddLine(lines, string.IsNullOrEmpty(version) ? null : "Version " + version, false);
                AddLine(lines, Text(eSLAboutInfoType.eSLAInfoProgramDescr, null), false);
                AddLine(lines, Text(eSLAboutInfoType.eSLAInfoCopyrightStr, Attribute<AssemblyCopyrightAttribute>(program)?.Copyright), false);
                AddLine(lines, Text(eSLAboutInfoType.eSLAInfoCopyrightCompany, Attribute<AssemblyCompanyAttribute>(program)?.Company), false);
                if (lUserLicenseRequire != 0)
                {
                    AddLine(lines, "Licence: not registered", false);
                }

                FlowLayoutPanel buttons = new FlowLayoutPanel { AutoSize = true };
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                buttons.Controls.Add(ok);
                if (!string.IsNullOrEmpty(_addInfoButton))
                {
                    Button more = new Button { Text = _addInfoButton, AutoSize = true };
                    more.Click += (s, e) => MessageBox.Show(form, _addInfo, _addInfoCaption);
                    buttons.Controls.Add(more);
                }
                lines.Controls.Add(buttons);

                form.Controls.Add(lines);
                form.AcceptButton = ok;
                form.CancelButton = ok;
                form.ShowDialog(Control.FromHandle(new IntPtr(lParentHwnd)));
            }
        }

        private string Text(eSLAboutInfoType slot, string fallback)
        {
            string value;
            return _strings.TryGetValue((int)slot, out value) && !string.IsNullOrEmpty(value) ? value : fallback;
        }

        private static T Attribute<T>(Assembly assembly) where T : System.Attribute
        {
            return assembly == null ? null : (T)System.Attribute.GetCustomAttribute(assembly, typeof(T));
        }

        private static void AddLine(Control lines, string text, bool bold)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            Label label = new Label { Text = text, AutoSize = true, MaximumSize = new Size(400, 0) };
            if (bold)
            {
                label.Font = new Font(label.Font, FontStyle.Bold);
            }
            lines.Controls.Add(label);
        }
    }
}
