/*
 * Keeps a tree of docking panes in which child panes stack in alternating directions by depth and
 * each pane's Length is a relative star weight on a LengthBase scale. At design time,
 * MakeInitialLayout turns the host's PaneProperties into a TopPane, which it stores as
 * host.InitialPanes, and shows a static preview. At run time, TopHostPane.SetLayout runs
 * ValidateLayout, CollectViews, Reduce and MakeGrid in that order. These steps restore or keep the
 * pane tree, assign the window's views to leaf panes, prune and flatten the tree, and build WPF
 * grids with splitters. Any change to the layout (close, float or drop) first calls GetLayout,
 * which turns the measured pixel sizes back into Length weights so that the rebuild keeps the
 * user's resizing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EvveVex
{
    public class Docking
    {
        /// <summary>
        /// Thickness of the gap row or column between panes in the design-time preview built by
        /// MakeInitialElement.
        /// </summary>
        public const double SeparatorWidth = 4;

        /// <summary>
        /// Scale for Length weights. CalcLength and both MakePane overloads keep the sibling
        /// weights of a pane summing to about this value.
        /// </summary>
        public const double LengthBase = 1000;

        /// <summary>
        /// A node of the layout tree. Its items are child panes, Str is the name that views refer
        /// to, and a pane without children (a final pane) shows its views in a DockingTabs.
        /// </summary>
        public class Pane : ItemList<Pane>
        {
            [AutoInit]
            public ItemRange<double> Length;

            [AutoInit]
            public Item<bool> CaptionStyle;

            /// <summary>
            /// Set by CollectFinal to alternate by depth. When true, the children are stacked in
            /// rows, and the pane itself lies along its parent's columns.
            /// </summary>
            public bool Vertical;
            /// <summary>
            /// Used means the pane received any view, even a hidden one, and Visible means it has a
            /// visible tab or a visible descendant. Reserved keeps an empty design-time pane from
            /// being pruned by Reduce.
            /// </summary>
            public bool Used;
            public bool Visible;
            public bool Reserved;
            public DockingTabs Tabs;

            /// <summary>
            /// Grid is set only for visible non-final panes by AddToGrid. ActualLength holds Length
            /// until CalcLength replaces it with the measured pixel size.
            /// </summary>
            public Grid Grid;
            public double ActualLength;

            public Pane()
            {
                Length.SetRange(1, 1, LengthBase);
            }

            public Pane(string name) : this()
            {
                Str = name;
            }

            public bool IsFinal { get { return Count == 0; } }

            /// <summary>
            /// The top pane is never added itself, even when it has no children. Only leaves below
            /// it reach FinalPanes.
            /// </summary>
            public void CollectFinal(TopPane top, bool vertical)
            {
                Vertical = vertical;
                if (this != top && IsFinal)
                    top.FinalPanes.Add(this);
                else
                    foreach (var p in this)
                        p.CollectFinal(top, !vertical);
            }

            public void ResetUsage()
            {
                Used = false;
                Visible = false;
                Tabs = null;
            }

            /// <summary>
            /// A hidden view still marks the pane as Used, but only a visible view creates Tabs and
            /// is added to them. So a pane with only hidden views keeps Tabs null and Visible
            /// false.
            /// </summary>
            public void AddView(ViewSaveInfo view)
            {
                Used = true;
                if (view.Position.TabVisible.Val)
                {
                    Visible = true;
                    if (Tabs == null)
                        Tabs = new DockingTabs(this);
                    Tabs.Add(view);
                }
            }

            /// <summary>
            /// Walks children from the end so that RemoveAt and Insert at n never shift indexes
            /// still to be visited. Unused, unreserved leaves are dropped from this pane and from
            /// top.FinalPanes, and empty subpanes are dropped. Visible is recomputed as the OR of
            /// the children. A final pane returns at once and keeps the Visible set by AddView.
            /// </summary>
            public void Reduce(TopHostPane top)
            {
                if(IsFinal)
                    return;
                Visible = false;
                for (int n = Count - 1; n >= 0; n--)
                {
                    var p = this[n];
                    if (p.IsFinal)
                    {
                        if (!p.Used && !p.Reserved)
                        {
                            RemoveAt(n);
                            top.RemoveFinal(p);
                        }
                        Visible |= p.Visible;
                    }
                    else
                    {
                        p.Reduce(top);
                        if (p.Count == 0)
                            RemoveAt(n);
                        else
                        {
                            // A subpane with one child is flattened. A leaf child takes the
                            // subpane's place and inherits its Length and Vertical, so the leaf
                            // fits its new depth.
                            if (p.Count == 1)
                            {
                                var c = p[0];
                                if (c.IsFinal)
                                {
                                    c.Length.Val = p.Length.Val;
                                    c.Vertical = p.Vertical;
                                    this[n] = c;
                                    Visible |= c.Visible;
                                }
                                else
                                {
                                    // A non-final grandchild stacks in the same direction as this
                                    // pane, so its children are spliced in at n and keep their
                                    // order because j runs backwards. Their weights are scaled by
                                    // the removed subpane's share: with p at 400 and children at
                                    // 600 and 400, they become 240 and 160.
                                    RemoveAt(n);
                                    var rr = p.Length.Val / LengthBase;
                                    for (int j = c.Count - 1; j >= 0; j--)
                                    {
                                        var pp = c[j];
                                        pp.Length.Val *= rr;
                                        Insert(n, pp);
                                        Visible |= pp.Visible;
                                    }
                                }
                            }
                            else
                                Visible |= p.Visible;
                        }
                    }
                }
            }

            /// <summary>
            /// After the first element, each added element is preceded by a 4-pixel splitter row or
            /// column. Because n counts all children, elements land at 0, 2, 4 and splitters at 1,
            /// 3. The weight is clamped to 1..LengthBase, and each element gets a minimum size of
            /// 30 pixels.
            /// </summary>
            public void AddElementToGrid(FrameworkElement element, double length)
            {
                var n = Grid.Children.Count;
                if (n > 0)
                {
                    var sp = new GridSplitter();
                    sp.Background = Brushes.Transparent;
                    sp.Focusable = false;
                    Grid.Children.Add(sp);
                    if (Vertical)
                    {
                        Grid.RowDefinitions.Add(new RowDefinition() { Height=new GridLength(4) });
                        Grid.SetRow(sp, n);
                        sp.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                        sp.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                        sp.Height = 4;
                    }
                    else
                    {
                        Grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(4) });
                        Grid.SetColumn(sp, n);
                        sp.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                        sp.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                        sp.Width = 4;
                    }
                    n++;
                }
                Grid.Children.Add(element);
                var length_ = new GridLength(length.Limit(1, LengthBase), GridUnitType.Star);
                if (Vertical)
                {
                    Grid.RowDefinitions.Add(new RowDefinition() { Height = length_, MinHeight=30 });
                    Grid.SetRow(element, n);
                }
                else
                {
                    Grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = length_, MinWidth=30 });
                    Grid.SetColumn(element, n);
                }
            }

            /// <summary>
            /// ActualLength is preset to Length so that a pane CalcLength skips still has a value.
            /// A hidden pane adds nothing and clears Grid. A visible leaf adds its Tabs, which
            /// AddView created along with Visible, and a container adds a new Grid and recurses.
            /// </summary>
            public void AddToGrid(Pane parent)
            {
                ActualLength = Length.Val;
                if (!Visible)
                {
                    Grid = null;
                    return;
                }
                if (IsFinal)
                {
                    Grid = null;
                    parent.AddElementToGrid(Tabs, Length.Val);
                }
                else
                {
                    Grid = new Grid();
                    parent.AddElementToGrid(Grid, Length.Val);
                    foreach (var p in this)
                        p.AddToGrid(this);
                }
            }

            /// <summary>
            /// Returns the size along the parent's stacking direction, because Vertical is the
            /// opposite of the parent's. Tabs or Grid must be present, so this is only for visible
            /// panes.
            /// </summary>
            public double ActualSize()
            {
                var element = IsFinal ? Tabs as FrameworkElement : Grid as FrameworkElement;
                return Vertical ? element.ActualWidth : element.ActualHeight;
            }

            /// <summary>
            /// Converts measured pixels back to weights. Hidden children keep their Length and hold
            /// that share, while visible children split the rest in proportion to their measured
            /// sizes. The share is limited to between num (at least 1 each) and LengthBase.
            /// Example: with a hidden sibling at 200 and visible sizes of 300 and 100 px, mul is
            /// 800 / 400 = 2, giving 600 and 200.
            /// </summary>
            public void CalcLength()
            {
                if (!Visible)
                    return;
                var size = ActualSize();
                // An element not yet laid out (size under 1) or children with no measured size
                // keep their old weights.
                if (size < 1)
                    return;
                ActualLength = size;
                // sizes for panes
                var invariant = 0.0;
                var sum = 0.0;
                var num = 0.0;
                foreach (var p in this) // visible sizes
                {
                    if (p.Visible)
                    {
                        p.CalcLength();
                        num++;
                        sum += p.ActualLength;
                    }
                    else
                        invariant += p.Length.Val;
                }
                if (sum < 0.1)
                    return;
                // set visible pane.Length
                var mul = (LengthBase - invariant).Limit(num, LengthBase) / sum;
                foreach (var p in this)
                    if (p.Visible)
                    {
                        p.Length.Val = p.ActualLength * mul;
                    }
            }
        }

        /// <summary>
        /// Root of a tree. TopVertical stores the root's direction, from which CollectFinal starts
        /// the alternation, and FinalPanes lists the current leaves.
        /// </summary>
        public class TopPane : Pane
        {
            [AutoInit]
            public Item<bool> TopVertical;
            [AutoInit]
            public List<Pane> FinalPanes;

            public string FreeName()
            {
                return FinalPanes.FreeName("Pane", Incrementor.None);
            }

            /// <summary>
            /// New panes take a name from FreeName so that views can be matched to them by Str.
            /// </summary>
            public Pane MakePane()
            {
                return new Pane(FreeName());
            }

            public void ResetToDefault()
            {
                Clear();
                FinalPanes.Clear();
                TopVertical.Val = false;
                Add(MakePane());
                FinalPanes.Add(this[0]);
            }

            /// <summary>
            /// Hides rather than overrides Pane.Reduce, so only a call made on the root type runs
            /// this extra step. If a single container child remains, its children are lifted to the
            /// root. The root takes that child's direction and stores it in TopVertical, so the
            /// lifted panes keep their orientation when CollectFinal next runs.
            /// </summary>
            public void Reduce(TopHostPane top)
            {
                base.Reduce(top);
                if (Count == 1)
                {
                    var c = this[0];
                    if(!c.IsFinal)
                    {
                        Vertical = c.Vertical;
                        TopVertical.Val = Vertical;
                        RemoveAt(0);
                        foreach (var p in c)
                            Add(p);
                    }
                }
            }
        }

        public class TopHostPane : TopPane
        {
            public DockingHost Host;
            public WindowSaveInfo WindowInfo;
            public List<ViewSaveInfo> Views;

            /// <summary>
            /// Length at MaxValue marks a layout that has never been measured. ValidateLayout tests
            /// for it, and GetLayout clears it. InDesign is set to false, so MakeInitialLayout does
            /// nothing afterwards.
            /// </summary>
            public TopHostPane(DockingHost host, WindowSaveInfo window)
            {
                Views = new List<ViewSaveInfo>();
                Length.Val = Length.MaxValue;
                WindowInfo = window;
                Host = host;
                Host.InDesign = false;
            }

            public void ValidateLayout()
            {
                // check if layout was changed
                if (Length.Val != Length.MaxValue)
                {
                    // refresh
                    FinalPanes.Clear();
                    CollectFinal(this, TopVertical.Val);
                    foreach (var f in Host.InitialPanes.FinalPanes)
                        f.Reserved = false;
                    // set reserved to design-time panes which exists yet
                    var valid = true;
                    foreach (var f in Host.InitialPanes.FinalPanes)
                        if (f.Str != null)
                        {
                            Pane pane = null;
                            // If any named design-time pane has no final pane of the same name,
                            // the current tree is dropped and rebuilt from InitialPanes.
                            if (!FinalPanes.Find(f.Str, out pane))
                            {
                                valid = false;
                                break;
                            }
                            pane.Reserved = true;
                        }
                    if (valid)
                        return;
                }
                // first time or a design-time pane is missing
                SetFrom(Host.InitialPanes); // clone initial panes
                FinalPanes.Clear();
                CollectFinal(this, TopVertical.Val);
                // After cloning, each named leaf is reserved, so that Reduce keeps design-time
                // panes even while they hold no views.
                foreach (var f in FinalPanes)
                    f.Reserved = f.Str != null;
            }

            public void RemoveFinal(Pane p)
            {
                FinalPanes.Remove(p);
            }

            /// <summary>
            /// Each view of the window goes to the final pane whose name matches its Position.Pane.
            /// A view naming a missing pane goes to the first final pane, which is created if none
            /// exists. Its Position.Pane is rewritten so that later layouts place it there
            /// directly.
            /// </summary>
            public void CollectViews()
            {
                foreach (var p in FinalPanes)
                    p.ResetUsage();
                ResetUsage();
                Views.Clear();
                // loop for all views of current window
                foreach (var view in AppViews.GetViews(WindowInfo))
                {
                    Views.Add(view);
                    Used = true;
                    Visible |= view.Position.TabVisible.Val;
                    var pane = FinalPanes.FirstOrDefault(t => t.Str == view.Position.Pane.Str);
                    if (pane != null)
                        pane.AddView(view);
                    else
                    {
                        if (FinalPanes.Count == 0)
                        {
                            var p = MakePane();
                            Add(p);
                            FinalPanes.Add(p);
                        }
                        view.Position.Pane.Str = FinalPanes[0].Str;
                        FinalPanes[0].AddView(view);
                    }
                }
            }

            public void MakeGrid()
            {
                Grid = new DragGrid(this);
                Host.Child = Grid;
                foreach (var pane in this)
                    pane.AddToGrid(this);
            }

            /// <summary>
            /// Order matters: ValidateLayout fixes FinalPanes before CollectViews matches views to
            /// them, and Reduce needs the Used flags from CollectViews. MakeGrid builds only what
            /// survives Reduce, and tabs are built last, once their panes are in the grid.
            /// </summary>
            public void SetLayout()
            {
                Host.CheckInitial();
                Host.Child = null;
                ValidateLayout();
                CollectViews();
                Reduce(this);
                MakeGrid();
                foreach (var pane in FinalPanes)
                    if (pane.Tabs != null)
                    {
                        pane.Tabs.Top = this;
                        pane.Tabs.BuildTabs(pane.CaptionStyle.Val);
                    }
                // A dummy window is titled after its only view when it holds exactly one, and with
                // the default title otherwise.
                if (WindowInfo.TypeInfo.TypeFlags.IsDummy) // dummy window
                {
                    WindowInfo.TitleVal =
                        Views.Count == 1 ? Views[0].TitleVal + " - " + AppInfo.DefaultTitle : AppInfo.DefaultTitle;
                }
            }

            /// <summary>
            /// Must run while the current grid is still shown, before any change that rebuilds it.
            /// Setting Length to 1 clears the MaxValue marker, so ValidateLayout keeps this tree
            /// from then on.
            /// </summary>
            public void GetLayout()
            {
                CalcLength();
                Length.Val = 1;
            }

            /// <summary>
            /// Docks a new pane at an edge of the whole window. The pixel length is measured
            /// against the grid size V along the docking axis, after Minv(V / 2); for example, 200
            /// px of an 800 px grid becomes 200 / 800 * 1000 = 250. Left and Top insert at the
            /// start, and Right and Bottom append.
            /// </summary>
            public Pane MakePane(double length, Dock side, bool caption)
            {
                bool last = side == Dock.Right || side == Dock.Bottom;
                bool h = side == Dock.Top || side == Dock.Bottom;
                var V = (h ? Grid.ActualHeight : Grid.ActualWidth).Maxv(1);
                length = length.Minv(V / 2) / V * LengthBase;

                var p = MakePane();
                p.Length.Val = length;
                p.CaptionStyle.Val = caption;
                // When the docking axis matches the root direction, the existing children shrink
                // by (1000 - 250) / 1000 to make room.
                if ( h == Vertical)
                {
                    var ul2 = (LengthBase - length) / LengthBase;
                    foreach (var u in this)
                        u.Length.Val *= ul2;
                }
                else
                {
                    // Otherwise, the existing children are wrapped in one pane p2 holding the
                    // remaining weight, and the root direction flips through TopVertical. The new
                    // pane and the wrapper then sit side by side, and the flip applies at the next
                    // CollectFinal.
                    TopVertical.Val = !Vertical;
                    var p2 = new Pane();
                    p2.Length.Val = LengthBase - length;
                    p2.CaptionStyle.Val = CaptionStyle.Val;
                    foreach (var u in this)
                        p2.Add(u);
                    Clear();
                    Add(p2);
                }
                if (last)
                    Add(p);
                else
                    Insert(0, p);
                return p;
            }

            /// <summary>
            /// Splits an existing final pane. The pane becomes a container, and its old content
            /// moves to a new leaf ul that keeps the same name and the remaining weight, so its
            /// views still find it by Str. The length is scaled against the size of the final
            /// pane's tabs.
            /// </summary>
            public Pane MakePane(double length, Dock side, Pane final, bool caption)
            {
                bool last = side == Dock.Right || side == Dock.Bottom;
                bool h = side == Dock.Top || side == Dock.Bottom;
                var V = (h ? final.Tabs.ActualHeight : final.Tabs.ActualWidth).Maxv(1);
                length = length.Minv(V / 2) / V * LengthBase;

                var p = MakePane();
                p.Length.Val = length;
                p.CaptionStyle.Val = caption;
                var ul = new Pane(final.Str);
                ul.Length.Val = LengthBase - length;
                ul.CaptionStyle.Val = final.CaptionStyle.Val;
                final.Clear();
                var u = final;
                // The children of final stack against its own direction. When the split axis
                // differs, an extra pane u is inserted so that ul and the new pane lie along the
                // requested axis.
                if (h != final.Vertical)
                {
                    u = new Pane();
                    final.Add(u);
                }
                u.Add(ul);
                if (last)
                    u.Add(p);
                else
                    u.Insert(0, p);
                return p;
            }

            /// <summary>
            /// The layout is captured before the views close so that the rebuild keeps current
            /// sizes.
            /// </summary>
            public void CloseViews(params ViewSaveInfo[] views)
            {
                GetLayout();
                foreach (var v in views)
                {
                    v.CommandClose();
                    v.Position.TabVisible.Val = false;
                }
                SetLayout();
                AppViews.CheckDummyWindows();
            }

            /// <summary>
            /// The views move to a new floating host window under pane name "" at index 0, and then
            /// this host is rebuilt without them.
            /// </summary>
            public void FloatViews(DockingTabs tabs, params ViewSaveInfo[] views)
            {
                GetLayout();
                var h = new DockingHostWindow(tabs);
                AppViews.MoveViews(h.SaveInfo, "", 0, views);
                h.Show();
                SetLayout();
                AppViews.CheckDummyWindows();
            }

            /// <summary>
            /// A TabHeader drop only reorders tabs. Any other drop first captures the layout of
            /// this host and of the source host, which can be another window. The source tabs' size
            /// is used as the requested length of the new pane.
            /// </summary>
            public void DockingDrop(DragSourceInfo source, DragTargetInfo target, DockingDragAction action)
            {
                if (action == DockingDragAction.None)
                    return;
                if (action == DockingDragAction.TabHeader)
                {
                    target.Tabs.MoveHeader(source.Header, target.Header);
                }
                else
                {
                    GetLayout();
                    if (source.Tabs.Top != this)
                        source.Tabs.Top.GetLayout();
                    var w = source.Tabs.ActualWidth;
                    var h = source.Tabs.ActualHeight;
                    var c = source.Tabs.Pane.CaptionStyle.Val;
                    Pane pane = null;

                    switch (action)
                    {
                        case DockingDragAction.HostLeft:
                            pane = MakePane(w, Dock.Left, c);
                            break;
                        case DockingDragAction.HostTop:
                            pane = MakePane(h, Dock.Top, c);
                            break;
                        case DockingDragAction.HostRight:
                            pane = MakePane(w, Dock.Right, c);
                            break;
                        case DockingDragAction.HostBottom:
                            pane = MakePane(h, Dock.Bottom, c);
                            break;
                        case DockingDragAction.PaneLeft:
                            pane = MakePane(w, Dock.Left, target.Tabs.Pane, c);
                            break;
                        case DockingDragAction.PaneTop:
                            pane = MakePane(h, Dock.Top, target.Tabs.Pane, c);
                            break;
                        case DockingDragAction.PaneRight:
                            pane = MakePane(w, Dock.Right, target.Tabs.Pane, c);
                            break;
                        case DockingDragAction.PaneBottom:
                            pane = MakePane(h, Dock.Bottom, target.Tabs.Pane, c);
                            break;
                        case DockingDragAction.PaneCenter:
                            // A center drop with no target uses the first final pane, or creates
                            // one if there is none.
                            if (target == null)
                            {
                                if (FinalPanes.Count > 0)
                                    pane = FinalPanes[0];
                                else
                                {
                                    pane = MakePane();
                                    pane.CaptionStyle.Val = c;
                                    Add(pane);
                                }
                            }
                            else
                            {
                                // Dropping onto the same tabs only selects the dragged view, and
                                // nothing moves.
                                if (source.Tabs == target.Tabs)
                                {
                                    if (source.View != null)
                                        target.Tabs.SetSelected(source.View);
                                    return;
                                }
                                pane = target.Tabs.Pane;
                            }
                            break;
                    }

                    // Views are appended after the target pane's existing tabs, at index 0 when it
                    // has no tabs, and then both hosts are rebuilt.
                    AppViews.MoveViews(WindowInfo, pane.Str, pane.Tabs == null ? 0 : pane.Tabs.Views.Count, source.GetViews());

                    SetLayout();
                    if (source.Tabs.Top != this)
                        source.Tabs.Top.SetLayout();
                    AppViews.CheckDummyWindows();
                }
            }

        }

        /// <summary>
        /// Builds a TopPane from the design-time properties. If no leaf results, for example from
        /// an empty list, it falls back to one default pane.
        /// </summary>
        public static TopPane FromPaneProperties(IEnumerable<PaneProperties> props, bool topvertical)
        {
            var top = new TopPane();
            top.TopVertical.Val = topvertical;
            foreach (var p in props)
                FromPaneProperties(top, top, p);
            if (top.FinalPanes.Count == 0)
                top.ResetToDefault();
            return top;
        }

        /// <summary>
        /// Recurses through the properties, and leaves are added to top.FinalPanes. Vertical is not
        /// set here; CollectFinal or MakeInitialElement supplies the direction later.
        /// </summary>
        private static void FromPaneProperties(TopPane top, Pane parent, PaneProperties prop)
        {
            var pane = new Pane(prop.Name_);
            parent.Add(pane);
            pane.Length.Val = prop.Length;
            pane.CaptionStyle.Val = prop.CaptionStyle;
            if (prop.Panes.Count == 0)
                top.FinalPanes.Add(pane);
            else
                foreach (var x in prop.Panes)
                    FromPaneProperties(top, pane, x);
        }

        /// <summary>
        /// Runs only while the host is in design mode. The tree is kept in host.InitialPanes, which
        /// ValidateLayout clones at run time.
        /// </summary>
        public static void MakeInitialLayout(DockingHost host)
        {
            if (!host.InDesign)
                return;
            var panes = FromPaneProperties(host.DockPanes, host.DockTopOrientation == Orientation.Vertical);
            host.InitialPanes = panes; // save in host for use in run-time
            var el = MakeInitialElement(panes, panes, panes.TopVertical.Val, host);
            el.Margin = host.Padding;
            host.Child = el;
        }

        /// <summary>
        /// Builds the static design-time preview. Leaves become InitialDockingTabs, and containers
        /// become Grids whose separators put children at rows or columns 0, 2, 4. The direction
        /// alternates with each level of depth.
        /// </summary>
        private static FrameworkElement MakeInitialElement(TopPane top, Pane pane, bool vertical, DockingHost host)
        {
            if (pane.IsFinal)
                return new InitialDockingTabs(pane);
            else
            {
                var grid = new Grid();
                int n = 0;
                foreach (var p in pane)
                {
                    if(n > 0)
                    {
                        if (vertical)
                            grid.RowDefinitions.Add(new RowDefinition() { Height= new GridLength(SeparatorWidth) });
                        else
                            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width=new GridLength(SeparatorWidth) });
                        n++;
                    }
                    var el = MakeInitialElement(top, p, !vertical, host);
                    grid.Children.Add(el);
                    var length = new GridLength(p.Length.Val, GridUnitType.Star);
                    if (vertical)
                    {
                        grid.RowDefinitions.Add(new RowDefinition() { Height = length });
                        Grid.SetRow(el, n);
                    }
                    else
                    {
                        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = length });
                        Grid.SetColumn(el, n);
                    }
                    n++;
                }
                return grid;
            }

        }   
    }
}
