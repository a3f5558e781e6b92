using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace EvveVex
{
    public static class VisualHelper
    {
        /// <summary>
        /// Finds the first descendant of type T, breadth first; true and child set when found.
        /// </summary>
        public static bool FindChild<T>(DependencyObject parent, ref T child) where T : DependencyObject
        {
            var queue = new Queue<DependencyObject>();
            queue.Enqueue(parent);
            while (queue.Count > 0)
            {
                var o = queue.Dequeue();
                if (!(o is Visual || o is System.Windows.Media.Media3D.Visual3D)) continue;
                int n = VisualTreeHelper.GetChildrenCount(o);
                for (int i = 0; i < n; i++)
                {
                    var c = VisualTreeHelper.GetChild(o, i);
                    if (c is T)
                    {
                        child = (T)c;
                        return true;
                    }
                    queue.Enqueue(c);
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the nearest ancestor of type T, visual or logical.
        /// </summary>
        public static bool FindParent<T>(DependencyObject element, ref T parent) where T : DependencyObject
        {
            var o = element;
            while (o != null)
            {
                o = (o is Visual || o is System.Windows.Media.Media3D.Visual3D) ? VisualTreeHelper.GetParent(o) ?? LogicalTreeHelper.GetParent(o) : LogicalTreeHelper.GetParent(o);
                if (o is T)
                {
                    parent = (T)o;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True while the element still waits for its measure or arrange.
        /// </summary>
        public static bool CheckArrange(UIElement element)
        {
            return !element.IsMeasureValid || !element.IsArrangeValid;
        }
    }

    /// <summary>
    /// A monitor in WPF units; FromRect gives the same instance for the same monitor, so screens
    /// compare with ==.
    /// </summary>
    public class Screen
    {
        public readonly System.Windows.Forms.Screen FormsScreen;
        public Rect Bounds;
        public Rect WorkingArea;

        static readonly List<Screen> Screens = new List<Screen>();

        Screen(System.Windows.Forms.Screen screen)
        {
            FormsScreen = screen;
            Update();
        }

        void Update()
        {
            Bounds = ToWpf(FormsScreen.Bounds);
            WorkingArea = ToWpf(FormsScreen.WorkingArea);
        }

        static Rect ToWpf(System.Drawing.Rectangle r)
        {
            double sx, sy;
            Scale(out sx, out sy);
            return new Rect(r.X * sx, r.Y * sy, r.Width * sx, r.Height * sy);
        }

        /// <summary>
        /// Device pixels to WPF units, from the main window's DPI (1 when there is none).
        /// </summary>
        static void Scale(out double sx, out double sy)
        {
            sx = sy = 1;
            var app = Application.Current;
            var w = app == null ? null : app.MainWindow;
            var source = w == null ? null : PresentationSource.FromVisual(w);
            if (source != null && source.CompositionTarget != null)
            {
                var m = source.CompositionTarget.TransformFromDevice;
                sx = m.M11;
                sy = m.M22;
            }
        }

        /// <summary>
        /// The monitor that holds most of the rectangle (in WPF units).
        /// </summary>
        public static Screen FromRect(Rect rect)
        {
            double sx, sy;
            Scale(out sx, out sy);
            var r = rect.IsEmpty ? new System.Drawing.Rectangle() : new System.Drawing.Rectangle((int)(rect.X / sx), (int)(rect.Y / sy), (int)(rect.Width / sx), (int)(rect.Height / sy));
            var fs = System.Windows.Forms.Screen.FromRectangle(r);
            var s = Screens.FirstOrDefault(t => t.FormsScreen.DeviceName == fs.DeviceName);
            if (s == null)
            {
                s = new Screen(fs);
                Screens.Add(s);
            }
            else
                s.Update();
            return s;
        }

        /// <summary>
        /// The element's top left corner on the screen, in WPF units.
        /// </summary>
        public static Point Position(FrameworkElement element)
        {
            var p = element.PointToScreen(new Point(0, 0));
            double sx, sy;
            Scale(out sx, out sy);
            return new Point(p.X * sx, p.Y * sy);
        }
    }
}
