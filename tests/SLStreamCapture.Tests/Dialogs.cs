using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SLStreamCapture.Tests
{
    /// <summary>
    /// Answers the modal dialogs that the program's code opens, in order, from a timer on the
    /// form's own thread; a dialog beyond the given steps is closed and its text kept in
    /// Unexpected. Reaches the form's private members the way its events do.
    /// </summary>
    internal static class Dialogs
    {
        public static readonly List<string> Unexpected = new List<string>();

        public static IDisposable Answer(Form main, params Action<Form>[] steps)
        {
            int next = 0;
            HashSet<Form> answered = new HashSet<Form>();
            Answerer answerer = new Answerer();
            answerer.Timer = new System.Threading.Timer(_ =>
            {
                if (!main.IsHandleCreated)
                    return;
                main.BeginInvoke((Action)(() =>
                {
                    // a call queued before the end of the answered code is dropped
                    if (answerer.Stopped)
                        return;
                    Form top = Application.OpenForms.Cast<Form>().LastOrDefault(w => w != main && w.Visible && !answered.Contains(w));
                    if (top == null)
                        return;
                    answered.Add(top);
                    if (next < steps.Length)
                        steps[next++](top);
                    else
                    {
                        Unexpected.Add(top.Text + " | " + string.Join(" | ", All(top).Select(c => c.Text)));
                        top.Close();
                    }
                }));
            }, null, 500, 500);
            return answerer;
        }

        class Answerer : IDisposable
        {
            public System.Threading.Timer Timer;
            public volatile bool Stopped;

            public void Dispose()
            {
                Stopped = true;
                Timer.Dispose();
            }
        }

        /// <summary>Presses the button with this text, after the given changes to the dialog.</summary>
        public static Action<Form> Press(string button, Action<Form> change = null)
        {
            return w =>
            {
                if (change != null)
                    change(w);
                ((IButtonControl)All(w).First(c => c is IButtonControl && c.Text.Replace("&", "") == button)).PerformClick();
            };
        }

        public static T Find<T>(Form w, string name) where T : Control
        {
            return (T)w.Controls.Find(name, true)[0];
        }

        public static IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control d in All(c))
                    yield return d;
            }
        }

        public static object Call(object o, string name, params object[] args)
        {
            return typeof(MainForm).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args);
        }

        public static T Get<T>(object o, string name)
        {
            return (T)typeof(MainForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        }
    }
}
