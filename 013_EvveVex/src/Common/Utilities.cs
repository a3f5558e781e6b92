using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace Common
{
    /// <summary>
    /// The numbers 0 to Count - 1 as a collection that tells its viewers when Count changes.
    /// </summary>
    public class IntRangeNotifyCollection : IEnumerable<int>, INotifyCollectionChanged
    {
        int _Count;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public int Count
        {
            get { return _Count; }
            set
            {
                if (value == _Count) return;
                var old = _Count;
                _Count = value;
                if (CollectionChanged == null) return;
                if (value > old)
                    for (int i = old; i < value; i++)
                        CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, i, i));
                else
                    for (int i = old - 1; i >= value; i--)
                        CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, i, i));
            }
        }

        public IEnumerator<int> GetEnumerator()
        {
            return Enumerable.Range(0, _Count).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Imported with "using static" by the SLCommonWork files.
    /// </summary>
    public static class ExceptionEx
    {
    }

    public static class Trace
    {
        public static void WriteLine(string text)
        {
            System.Diagnostics.Trace.WriteLine(text);
        }
    }

    public static class Spin
    {
        /// <summary>
        /// Runs the dispatcher's pending work until the condition holds or timeout seconds pass;
        /// returns the condition.
        /// </summary>
        public static bool SpinUntil(Func<bool> condition, double timeout)
        {
            var end = DateTime.UtcNow + TimeSpan.FromSeconds(timeout);
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                var frame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
                Dispatcher.PushFrame(frame);
                System.Threading.Thread.Sleep(1);
            }
            return true;
        }
    }

    public static class FolderBrowserDialog
    {
        /// <summary>
        /// Lets the user pick a folder, starting at path; true and the new path when confirmed.
        /// </summary>
        public static bool Show(ref string path)
        {
            using (var d = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = path })
            {
                if (d.ShowDialog() != System.Windows.Forms.DialogResult.OK) return false;
                path = d.SelectedPath;
                return true;
            }
        }
    }

    public static class ColorDialog
    {
        public static bool Show(ref System.Windows.Media.Color color)
        {
            using (var d = new System.Windows.Forms.ColorDialog { FullOpen = true, Color = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B) })
            {
                if (d.ShowDialog() != System.Windows.Forms.DialogResult.OK) return false;
                color = System.Windows.Media.Color.FromArgb(d.Color.A, d.Color.R, d.Color.G, d.Color.B);
                return true;
            }
        }
    }

    public static class WindowHandle
    {
        /// <summary>
        /// The active window of the application, else its main window; the parent for dialogs.
        /// </summary>
        public static Window ActiveWindow()
        {
            var app = Application.Current;
            if (app == null) return null;
            return app.Windows.OfType<Window>().FirstOrDefault(t => t.IsActive) ?? app.MainWindow;
        }
    }
}
