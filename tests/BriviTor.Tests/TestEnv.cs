using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BriviTor.Tests
{
    /// <summary>
    /// Gives the tests their own registry (MONO_REGISTRY_PATH), user settings and per-user files,
    /// so they neither read nor overwrite the machine's database path; and reaches Form1's handlers
    /// and fields the way the form's events do.
    /// </summary>
    internal static class TestEnv
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "BriviTorTests");

        /// <summary>
        /// The previous run's files are removed first.
        /// </summary>
        static TestEnv()
        {
            if (Directory.Exists(Root))
                Directory.Delete(Root, true);
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            Environment.SetEnvironmentVariable("HOME", Path.Combine(Root, "home"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "home", ".config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "home", ".local", "share"));
        }

        public static void Init()
        {
        }

        public static string NewDir(string name)
        {
            string d = Path.Combine(Root, name + "-" + Guid.NewGuid().ToString("N").Substring(0, 6));
            Directory.CreateDirectory(d);
            return d;
        }

        public static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args);
        }

        public static T Get<T>(object o, string name)
        {
            FieldInfo f = o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
            if (f != null)
                return (T)f.GetValue(o);
            return (T)o.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        }

        public static void Set(object o, string name, object value)
        {
            FieldInfo f = o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
            if (f != null)
                f.SetValue(o, value);
            else
                o.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(o, value);
        }

        /// <summary>
        /// Stores the database path under HockeyDataBase\key and seeds &lt;db dir&gt;\CSV with the
        /// templates, as a first start does (the test host is not the program's folder), then shows
        /// the form so that Form1_Load runs.
        /// </summary>
        public static Form1 Show(string key, string dbPath, bool fiba = false)
        {
            Seed(dbPath);
            SLRegServiceLib.SLLocalMachineKey k = new SLRegServiceLib.SLLocalMachineKey();
            k.Create("HockeyDataBase");
            k.SetStringValue(key, dbPath, 1);
            k.Close();
            Form1 f = new Form1(key, fiba);
            f.Show();
            Application.DoEvents();
            return f;
        }

        public static void Seed(string dbPath)
        {
            string csv = Path.Combine(Path.GetDirectoryName(dbPath), "CSV");
            if (!Directory.Exists(csv))
            {
                Directory.CreateDirectory(csv);
                foreach (string t in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.csv"))
                    File.Copy(t, Path.Combine(csv, Path.GetFileName(t)));
            }
        }

        /// <summary>
        /// Closes without the save prompt.
        /// </summary>
        public static void Close(Form1 f)
        {
            Set(f, "Changed", false);
            f.Close();
            f.Dispose();
        }

        /// <summary>
        /// A message box shown by the form's code would block the test; this closes any other open
        /// window after a few seconds and reports its text.
        /// </summary>
        public static IDisposable NoDialogs(Form main)
        {
            return new System.Threading.Timer(_ =>
            {
                main.BeginInvoke((Action)(() =>
                {
                    foreach (Form w in Application.OpenForms)
                    {
                        if (w != main && w.Visible)
                        {
                            string text = w.Text;
                            foreach (Control c in w.Controls)
                                text += " | " + c.Text;
                            Console.WriteLine("Unexpected dialog: " + text);
                            LastDialog = text;
                            w.Close();
                            return;
                        }
                    }
                }));
            }, null, 4000, 2000);
        }

        public static string LastDialog;

        /// <summary>
        /// Answers the dialogs the form's code opens, one step per dialog in order; a dialog
        /// beyond them is closed and its text kept in LastDialog.
        /// </summary>
        public static IDisposable Answer(Form main, params Action<Form>[] steps)
        {
            int next = 0;
            return new System.Threading.Timer(_ =>
            {
                if (!main.IsHandleCreated)
                    return;
                main.BeginInvoke((Action)(() =>
                {
                    // The last open form is the modal one on top.
                    foreach (Form w in Application.OpenForms.Cast<Form>().Reverse())
                    {
                        if (w != main && w.Visible)
                        {
                            if (next < steps.Length)
                                steps[next++](w);
                            else
                            {
                                LastDialog = w.Text + " | " + string.Join(" | ", w.Controls.Cast<Control>().Select(c => c.Text));
                                w.Close();
                            }
                            return;
                        }
                    }
                }));
            }, null, 700, 700);
        }

        /// <summary>
        /// Types text (if any) into the dialog's file name or text box, then presses the button.
        /// </summary>
        public static Action<Form> Press(string button, string text = null)
        {
            return w =>
            {
                if (text != null)
                    (Find(w, c => c is ComboBox && ((ComboBox)c).DropDownStyle == ComboBoxStyle.DropDown) ?? Find(w, c => c is TextBox)).Text = text;
                ((IButtonControl)Find(w, c => c is IButtonControl && c.Text.Replace("&", "") == button)).PerformClick();
            };
        }

        public static Control Find(Control parent, Func<Control, bool> match)
        {
            foreach (Control c in parent.Controls)
            {
                if (match(c))
                    return c;
                Control d = Find(c, match);
                if (d != null)
                    return d;
            }
            return null;
        }
    }
}
