/*
 * Provides the tab headers of a tab group. Each DockingTabHeader is a radio button tied to one
 * view; it shows the view's title and icon and mirrors the title into the group caption while it
 * is selected. DockingTabHeadersPanel keeps the ordered Items list that DockingTabs fills,
 * rebuilds its children from that list and gives the checked header a larger shrink value than the
 * rest.
 */
namespace EvveVex
{
  using System.Collections.Generic;
  using System.Windows;
  using System.Windows.Controls;

  [System.ComponentModel.DesignTimeVisible(false)]
  public class DockingTabHeader : RadioButton
  {
    DockingTabs Tabs;
    public ViewSaveInfo View;
    public DockingTabHeader(DockingTabs tabs) { Tabs = tabs; }
    public DockingTabHeader(DockingTabs tabs, string title) : this(tabs) { Content = title; }
    /// <summary>
    /// Links the view back to this header through View.Header, so a view always points at its
    /// current header; requires a non-null view.
    /// </summary>
    public DockingTabHeader(DockingTabs tabs, ViewSaveInfo view) : this(tabs) { View = view; View.Header = this; ShowViewTitle(); Rich.SetImageContent(this, View.TypeInfo.Icon); }
    /// <summary>
    /// The caption title is updated only for the selected header, so renaming a background view
    /// leaves the caption alone.
    /// </summary>
    public void ShowViewTitle() { this.Trans().Text = View.TitleVal; this.Trans().ToolTip = View.TitleVal; if (Tabs.Selected == this) { Tabs.TabPanel.Caption.Title.Trans().Text = View.TitleVal; Tabs.TabPanel.Caption.Title.Trans().ToolTip = View.TitleVal; } }
  }

  [System.ComponentModel.DesignTimeVisible(false)]
  public class DockingTabHeadersPanel : StarPanel
  {
    DockingTabs Tabs;

    /// <summary>
    /// Items is the source list; Children is rebuilt from it by Configure, so add headers here and
    /// then call Configure.
    /// </summary>
    public List<DockingTabHeader> Items;

    public DockingTabHeadersPanel(DockingTabs tabs) { Orientation = Orientation.Horizontal; Spacing = -1; Items = new List<DockingTabHeader>(); Tabs = tabs; }

    public void Configure()
    {
      // Clearing first means the child order always matches Items, with no leftover headers from
      // an earlier build.
      Children.Clear();
      // add shrinking
      foreach (var header in Items) Add(header, double.NaN, 1);
      ConfigureTabs();
    }

    public void ConfigureTabs()
    {
      // The checked header gets shrink 5 and every other header 1, e.g. with three headers and the
      // second checked: 1, 5, 1. This must run again after the check changes, which
      // DockingTabs.SetSelected does.
      for (int i = 0; i < Items.Count; i++) { var header = Items[i]; StarPanel.SetShrink(header, (header.IsChecked.IsTrue() ? 5 : 1)); }
    }

    public void ShowViewTitles() { foreach (var header in Items) header.ShowViewTitle(); }
  }
}
