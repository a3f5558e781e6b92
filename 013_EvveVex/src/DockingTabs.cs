/*
 * DockingTabs is a tab group inside a docking pane. It holds the views, builds a header for each
 * visible one from the position data saved with the view, and shows the selected view inside the
 * viewer. BuildTabs sorts and renumbers the views, creates the headers, picks the selected one,
 * lays everything out with Configure and then calls SetSelected. Selecting and reordering write
 * back to each view's Position and rebuild through BuildTabs. The group also answers hit tests for
 * dragging and hands close and float requests to Top.
 */
namespace EvveVex
{
  using System.Collections.Generic;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Media;

  [System.ComponentModel.DesignTimeVisible(false)]
  public class DockingTabs : StarPanel
  {

    public DockingTabPanel TabPanel;
    public DockingTabHeadersPanel Headers;
    public Docking.Pane Pane;
    /// <summary>
    /// Not set by the constructor; it must be assigned before CloseView, FloatView, CloseGroup or
    /// FloatGroup run.
    /// </summary>
    public Docking.TopHostPane Top;
    public List<ViewSaveInfo> Views;
    public DockingTabHeader Selected;
    /// <summary>
    /// True puts the tab panel first and the headers after it and shows the caption; false puts the
    /// headers above the panel and hides the caption.
    /// </summary>
    public bool CaptionStyle;

    public DockingTabs(Docking.Pane pane)
    {
      Orientation = Orientation.Vertical;
      Pane = pane;
      Views = new List<ViewSaveInfo>();
      TabPanel = new DockingTabPanel(this);
      Headers = new DockingTabHeadersPanel(this);
      TabPanel.Viewer.PreviewMouseRightButtonUp += Viewer_PreviewMouseRightButtonUp;
      TabPanel.Caption.ButtonDrop.Click += ButtonDrop_Click;
      TabPanel.Caption.MouseRightButtonUp += Caption_MouseRightButtonUp;
    }

    /// <summary>
    /// While true, Header_Checked ignores Checked events, so setting IsChecked inside SetSelected
    /// does not call SetSelected again. It starts true and only SetSelected clears it.
    /// </summary>
    bool inset = true;

    ViewSaveInfo SelectedView { get { return Selected == null ? null : Selected.View; } }

    /// <summary>
    /// Without Alt, the right-click is left to the view's own content; with Alt it is marked
    /// handled so only this menu reacts.
    /// </summary>
    void Viewer_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e) { if ((Keyboard.Modifiers & ModifierKeys.Alt) == 0) return; e.Handled = true; DockingMenu.Show(SelectedView, this); }
    void Caption_MouseRightButtonUp(object sender, MouseButtonEventArgs e) { DockingMenu.Show(SelectedView, this); }
    void ButtonDrop_Click(object sender, RoutedEventArgs e) { DockingMenu.Show(SelectedView, this, (UIElement)sender); }
    public void Add(ViewSaveInfo view) { Views.Add(view); }

    public void Configure(bool tabs)
    {
      Children.Clear();
      if (CaptionStyle)
      {
        Add(TabPanel, 1, double.NaN);
        if (tabs) Add(Headers, double.NaN, double.NaN);
      }
      else
      {
        if (tabs) Add(Headers, double.NaN, double.NaN);
        Add(TabPanel, 1, double.NaN);
      }
      TabPanel.Caption.Visibility = CaptionStyle ? Visibility.Visible : Visibility.Collapsed;
      // Runs even when the headers are not placed, so their shrink values stay current.
      Headers.Configure();
    }

    public void BuildTabs(bool caption)
    {
      CaptionStyle = caption;
      inset = true;
      Headers.Items.Clear();
      // Sorts by the saved index and then renumbers from zero. For example, indices 3, 1000, 1000
      // become 0, 1, 2. A new view starts at 1000, so it lands after the existing ones.
      Views.InsertionSortBy(item => item.Position.TabIndex.Val);

      // update indexes
      { int k = 0; foreach (var item in Views) { item.Position.TabIndex.Val = k; k++; } }
      // create tabs
      DockingTabHeader selected = null;
      foreach (var view in Views)
      {
        // Hidden views stay in Views and keep their index, but get no header.
        if (view.Position.TabVisible.Val)
        {
          var header = new DockingTabHeader(this, view);
          header.Checked += Header_Checked;
          header.MouseRightButtonUp += Header_MouseRightButtonUp;
          Headers.Items.Add(header);
          // The last visible view flagged as selected wins, and with no flag the first visible
          // view is used. For A, B, C with only C flagged the result is C; with none flagged it is
          // A.
          if (view.Position.TabSelected.Val || selected == null) selected = header;
        }
      }
      // The header strip is placed only when more than one header exists, so a group with one
      // visible view shows no tabs.
      Configure(Headers.Items.Count > 1);
      // selected is null when no view is visible; SetSelected then just clears the caption title.
      SetSelected(selected);
    }
    void Header_MouseRightButtonUp(object sender, MouseButtonEventArgs e) { DockingMenu.Show(((DockingTabHeader)sender).View, this); }
    void Header_Checked(object sender, RoutedEventArgs e) { if (inset) return; SetSelected((DockingTabHeader)sender); }

    public void SetSelected(DockingTabHeader header)
    {
      inset = true;
      Selected = header;
      // All flags are cleared first, so at most one view is marked selected afterwards.
      foreach (var view in Views) view.Position.TabSelected.Val = false;
      TabPanel.Caption.Title.Trans().Text = null;
      if (header != null)
      {
        TabPanel.Caption.Title.Trans().Text = header.Trans().Text;
        header.IsChecked = true;
        // Headers without a view, as in InitialDockingTabs, skip this. Otherwise the view is
        // created and its content attached to the shared viewer border.
        if (header.View != null) { header.View.Position.TabSelected.Val = true; header.View.Create(); header.View.RunInfo.SetViewer(TabPanel.Viewer); }
      }
      Headers.ConfigureTabs();
      inset = false;
    }

    /// <summary>
    /// Rebuilds every header instead of only checking one, so the sort and the selection are
    /// recomputed from the saved flags.
    /// </summary>
    public void SetSelected(ViewSaveInfo view) { foreach (var entry in Views) entry.Position.TabSelected.Val = false; view.Position.TabSelected.Val = true; BuildTabs(CaptionStyle); }
    /// <summary>
    /// Persists the flipped style to the pane first, then rebuilds using it.
    /// </summary>
    public void ChangeCaptionStyle() { Pane.CaptionStyle.Val = !CaptionStyle; BuildTabs(!CaptionStyle); }

    public void CloseView(ViewSaveInfo view) { Top.CloseViews(new ViewSaveInfo[] { view }); }
    public void FloatView(ViewSaveInfo view) { Top.FloatViews(this, new ViewSaveInfo[] { view }); }
    public void CloseGroup() { Top.CloseViews(Views.ToArray()); }
    public void FloatGroup() { Top.FloatViews(this, Views.ToArray()); }

    /// <summary>
    /// Converts p from this control's coordinates into el's. The left and top edges count as
    /// inside, the right and bottom edges do not.
    /// </summary>
    bool MouseIn(FrameworkElement el, Point p) { p = TranslatePoint(p, el); return p.X >= 0 && p.Y >= 0 && p.X < el.ActualWidth && p.Y < el.ActualHeight; }

    /// <summary>
    /// Checks in order: the caption, only when shown (drag the whole group), the viewer (drag the
    /// selected view), then each header (drag that header's view). It returns false if the point is
    /// outside the group or in a gap between these parts.
    /// </summary>
    public bool GetDragSourceInfo(ref DragSourceInfo info, Point p)
    {
      if (!MouseIn(this, p)) return false;
      if (CaptionStyle && MouseIn(TabPanel.Caption, p)) { info = new DragSourceInfo(this, null, null); return true; }
      if (MouseIn(TabPanel.Viewer, p)) { info = new DragSourceInfo(this, SelectedView, null); return true; }
      foreach (var header in Headers.Items) if (MouseIn(header, p)) { info = new DragSourceInfo(this, header.View, header); return true; }
      return false;
    }

    /// <summary>
    /// Any point inside the group is a valid target; a null Header means the drop is on the group
    /// itself rather than on a tab.
    /// </summary>
    public bool GetDragTargetInfo(ref DragTargetInfo info, Point p)
    {
      if (!MouseIn(this, p)) return false;
      foreach (var header in Headers.Items) if (MouseIn(header, p)) { info = new DragTargetInfo(this, header); return true; }
      info = new DragTargetInfo(this, null);
      return true;
    }

    /// <summary>
    /// Assumes each view's TabIndex equals its position in Views, as BuildTabs leaves it. Moving
    /// index 1 to 3 sets Views[2] to 1, Views[3] to 2 and the moved view to 3. Moving 3 to 1 sets
    /// Views[2] to 3, Views[1] to 2 and the moved view to 1. SetSelected then re-sorts and selects
    /// the moved view.
    /// </summary>
    public void MoveHeader(DockingTabHeader from, DockingTabHeader to)
    {
      if (from == null || to == null) return;
      var i = Views.IndexOf(from.View); var j = Views.IndexOf(to.View);
      if (i < 0 || j < 0 || i == j) return;
      if (i < j) { for (int k = i + 1; k <= j; k++) Views[k].Position.TabIndex.Val = k - 1; }
      else { for (int k = i - 1; k >= j; k--) Views[k].Position.TabIndex.Val = k + 1; }
      from.View.Position.TabIndex.Val = j;
      SetSelected(from.View);
    }

    /// <summary>
    /// Returns the full offered size instead of the children's desired size, so the group asks for
    /// all the space it is given.
    /// </summary>
    protected override System.Windows.Size MeasureOverride(Size availableSize) { base.MeasureOverride(availableSize); return availableSize; }
  }

  [System.ComponentModel.DesignTimeVisible(false)]
  public class InitialDockingTabs : DockingTabs
  {
    /// <summary>
    /// Placeholder group with two fixed headers that have no views, plus a centered label with the
    /// pane name or a red "Not named". Because these headers have no view, SetSelected only sets
    /// the title and check state.
    /// </summary>
    public InitialDockingTabs(Docking.Pane pane) : base(pane)
    {
      CaptionStyle = pane.CaptionStyle.Val;
      // Configure runs before the headers exist, so Headers.Configure is called again below once
      // they are added.
      Configure(true);
      Headers.Items.Add(new DockingTabHeader(this, "Tab1"));
      Headers.Items.Add(new DockingTabHeader(this, "Tab2"));
      Headers.Configure();
      SetSelected(Headers.Items[0]);
      var label = new Label { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Background = Brushes.Silver }; if (!pane.Str.IsEmpty()) label.Content = pane.Str; else { label.Content = "Not named"; label.Foreground = Brushes.Red; }
      TabPanel.Viewer.Child = label;
    }
  }
}
