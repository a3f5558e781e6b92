using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EvveVex
{
    public enum DockingDragAction
    {
        None,
        TabHeader,
        HostLeft,
        HostTop,
        HostRight,
        HostBottom,
        PaneLeft,
        PaneTop,
        PaneRight,
        PaneBottom,
        PaneCenter,
    }

    /// <summary>
    /// One pane of a design-time docking layout: a final pane (no Panes) holds tabs, Length is
    /// its share of the parent on the scale of Docking.LengthBase.
    /// </summary>
    public class PaneProperties
    {
        public string Name_ { get; set; }
        public double Length { get; set; }
        public bool CaptionStyle { get; set; }
        public List<PaneProperties> Panes { get; private set; }

        public PaneProperties()
        {
            Length = Docking.LengthBase / 2;
            Panes = new List<PaneProperties>();
        }
    }

    /// <summary>
    /// The place of a docking layout in a window. DockPanes describe its panes at design time;
    /// at run time the window's TopHostPane (made by WindowRunInfo) fills Child with the docked
    /// views. Until then (InDesign) it shows the design layout.
    /// </summary>
    public class DockingHost : Border
    {
        public bool InDesign = true;
        public Docking.TopPane InitialPanes;

        public List<PaneProperties> DockPanes { get; private set; }

        public Orientation DockTopOrientation { get; set; }

        public DockingHost()
        {
            DockPanes = new List<PaneProperties>();
            DockTopOrientation = Orientation.Horizontal;
            Loaded += DockingHost_Loaded;
        }

        void DockingHost_Loaded(object sender, RoutedEventArgs e)
        {
            Docking.MakeInitialLayout(this);
        }

        /// <summary>
        /// Makes the initial pane tree from DockPanes once.
        /// </summary>
        public void CheckInitial()
        {
            if (InitialPanes == null)
                InitialPanes = Docking.FromPaneProperties(DockPanes, DockTopOrientation == Orientation.Vertical);
        }
    }

    /// <summary>
    /// The root grid of a docked layout. A tab header or a caption dragged with the mouse (the view
    /// itself with Alt held) is dropped on a pane side or centre, a host edge or another header,
    /// also in another docking window; a hint shows where it will go.
    /// </summary>
    [DesignTimeVisible(false)]
    public class DragGrid : Grid
    {
        public readonly Docking.TopHostPane Top;

        const double EdgeZone = 24;

        readonly Rectangle Hint;
        DragSourceInfo Source;
        Point Start;
        bool Dragging;
        DragGrid TargetGrid;
        DragTargetInfo Target;
        DockingDragAction Action;

        public DragGrid(Docking.TopHostPane top)
        {
            Top = top;
            Hint = new Rectangle
            {
                Fill = new SolidColorBrush(Color.FromArgb(60, 0, 90, 200)),
                Stroke = new SolidColorBrush(Color.FromArgb(160, 0, 90, 200)),
                StrokeThickness = 2,
                IsHitTestVisible = false,
                Visibility = Visibility.Collapsed,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
            };
            Panel.SetZIndex(Hint, 1000);
            Loaded += (s, e) => AddHint();
            PreviewMouseLeftButtonDown += DragGrid_PreviewMouseLeftButtonDown;
            PreviewMouseMove += DragGrid_PreviewMouseMove;
            PreviewMouseLeftButtonUp += DragGrid_PreviewMouseLeftButtonUp;
            LostMouseCapture += (s, e) => EndDrag();
            PreviewKeyDown += (s, e) => { if (e.Key == Key.Escape) EndDrag(); };
        }

        /// <summary>
        /// The hint spans every row and column, above the panes.
        /// </summary>
        void AddHint()
        {
            if (Hint.Parent != null) return;
            Children.Add(Hint);
            SetRowSpan(Hint, Math.Max(1, RowDefinitions.Count));
            SetColumnSpan(Hint, Math.Max(1, ColumnDefinitions.Count));
        }

        IEnumerable<DockingTabs> AllTabs()
        {
            return Top.FinalPanes.Where(t => t.Tabs != null && t.Tabs.IsVisible).Select(t => t.Tabs);
        }

        void DragGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Source = null;
            foreach (var tabs in AllTabs())
            {
                DragSourceInfo info = null;
                if (!tabs.GetDragSourceInfo(ref info, e.GetPosition(tabs))) continue;
                // In the view itself the mouse belongs to the view unless Alt is held.
                var inviewer = IsIn(e.OriginalSource as DependencyObject, tabs.TabPanel.Viewer);
                if (inviewer && (Keyboard.Modifiers & ModifierKeys.Alt) == 0) return;
                Source = info;
                Start = e.GetPosition(this);
                return;
            }
        }

        static bool IsIn(DependencyObject o, DependencyObject parent)
        {
            while (o != null)
            {
                if (o == parent) return true;
                o = o is Visual ? VisualTreeHelper.GetParent(o) : LogicalTreeHelper.GetParent(o);
            }
            return false;
        }

        void DragGrid_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (Source == null || e.LeftButton != MouseButtonState.Pressed) return;
            var p = e.GetPosition(this);
            if (!Dragging)
            {
                if (Math.Abs(p.X - Start.X) < SystemParameters.MinimumHorizontalDragDistance &&
                    Math.Abs(p.Y - Start.Y) < SystemParameters.MinimumVerticalDragDistance) return;
                Dragging = true;
                CaptureMouse();
            }
            Pick(PointToScreen(p));
            e.Handled = true;
        }

        void DragGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!Dragging)
            {
                Source = null;
                return;
            }
            var source = Source;
            var grid = TargetGrid;
            var target = Target;
            var action = Action;
            EndDrag();
            e.Handled = true;
            if (grid != null && action != DockingDragAction.None)
                grid.Top.DockingDrop(source, target, action);
        }

        void EndDrag()
        {
            var wasdragging = Dragging;
            Dragging = false;
            Source = null;
            if (TargetGrid != null) TargetGrid.Hint.Visibility = Visibility.Collapsed;
            TargetGrid = null;
            Target = null;
            Action = DockingDragAction.None;
            if (wasdragging && IsMouseCaptured) ReleaseMouseCapture();
        }

        /// <summary>
        /// Finds the docking grid under the screen point, in any window, and the action there.
        /// </summary>
        void Pick(Point screen)
        {
            DragGrid grid = null;
            foreach (Window w in Application.Current.Windows)
            {
                if (!w.IsVisible) continue;
                var run = AppWindows.Instance.Saves.FirstOrDefault(t => t.CreatedItem == w);
                var g = run == null || run.RunInfo == null || run.RunInfo.Top == null ? null : run.RunInfo.Top.Grid as DragGrid;
                if (g == null || !g.IsVisible) continue;
                var p = g.PointFromScreen(screen);
                if (p.X >= 0 && p.Y >= 0 && p.X < g.ActualWidth && p.Y < g.ActualHeight && (grid == null || w.IsActive)) grid = g;
            }
            if (TargetGrid != null && TargetGrid != grid) TargetGrid.Hint.Visibility = Visibility.Collapsed;
            TargetGrid = grid;
            Target = null;
            Action = DockingDragAction.None;
            if (grid == null) return;
            Rect hint;
            Action = grid.GetAction(grid.PointFromScreen(screen), Source, out Target, out hint);
            if (Action == DockingDragAction.None)
                grid.Hint.Visibility = Visibility.Collapsed;
            else
            {
                grid.Hint.Margin = new Thickness(hint.Left, hint.Top, 0, 0);
                grid.Hint.Width = hint.Width;
                grid.Hint.Height = hint.Height;
                grid.Hint.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Near an edge of the host: dock at that edge. Over another tab header of the same group:
        /// move the tab there. Over a pane: its outer quarters split it, the middle joins it.
        /// </summary>
        DockingDragAction GetAction(Point p, DragSourceInfo source, out DragTargetInfo target, out Rect hint)
        {
            target = null;
            double w = ActualWidth, h = ActualHeight;
            hint = new Rect(0, 0, w, h);
            if (p.X < EdgeZone) { hint.Width = w / 4; return DockingDragAction.HostLeft; }
            if (p.Y < EdgeZone) { hint.Height = h / 4; return DockingDragAction.HostTop; }
            if (p.X > w - EdgeZone) { hint.X = w * 3 / 4; hint.Width = w / 4; return DockingDragAction.HostRight; }
            if (p.Y > h - EdgeZone) { hint.Y = h * 3 / 4; hint.Height = h / 4; return DockingDragAction.HostBottom; }
            foreach (var tabs in AllTabs())
            {
                DragTargetInfo info = null;
                if (!tabs.GetDragTargetInfo(ref info, TranslatePoint(p, tabs))) continue;
                target = info;
                var r = new Rect(tabs.TranslatePoint(new Point(0, 0), this), new Size(tabs.ActualWidth, tabs.ActualHeight));
                if (info.Header != null && tabs == source.Tabs && source.Header != null)
                {
                    if (info.Header == source.Header) return DockingDragAction.None;
                    hint = new Rect(info.Header.TranslatePoint(new Point(0, 0), this), new Size(info.Header.ActualWidth, info.Header.ActualHeight));
                    return DockingDragAction.TabHeader;
                }
                var q = TranslatePoint(p, tabs);
                double fx = q.X / Math.Max(1, r.Width), fy = q.Y / Math.Max(1, r.Height);
                hint = r;
                if (fx < 0.25) { hint.Width = r.Width / 2; return DockingDragAction.PaneLeft; }
                if (fx > 0.75) { hint.X += r.Width / 2; hint.Width = r.Width / 2; return DockingDragAction.PaneRight; }
                if (fy < 0.25) { hint.Height = r.Height / 2; return DockingDragAction.PaneTop; }
                if (fy > 0.75) { hint.Y += r.Height / 2; hint.Height = r.Height / 2; return DockingDragAction.PaneBottom; }
                return DockingDragAction.PaneCenter;
            }
            // an empty host takes the views in its first pane
            return AllTabs().Any() ? DockingDragAction.None : DockingDragAction.PaneCenter;
        }
    }
}
