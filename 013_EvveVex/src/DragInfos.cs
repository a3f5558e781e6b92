/*
 * Describes the two ends of a tab drag: the group and the view or header being dragged, and the
 * group and header being dropped onto.
 */
namespace EvveVex
{
  public class DragSourceInfo
  {
    public DockingTabs Tabs;
    public ViewSaveInfo View;
    public DockingTabHeader Header;

    /// <summary>
    /// When the group has fewer than two headers, View is cleared so the whole group is dragged. In
    /// that case GetViews returns every view in Views, hidden ones included.
    /// </summary>
    public DragSourceInfo(DockingTabs tabs, ViewSaveInfo view, DockingTabHeader header) { Tabs = tabs; View = view; Header = header; if (Tabs.Headers.Items.Count < 2) View = null; }
    public ViewSaveInfo[] GetViews() { return View == null ? Tabs.Views.ToArray() : new ViewSaveInfo[] { View }; }
  }

  public class DragTargetInfo
  {
    public DockingTabs Tabs;
    public DockingTabHeader Header;
    public DragTargetInfo(DockingTabs tabs, DockingTabHeader header)
    {
      Tabs = tabs; Header = header;
    }
  }
}
