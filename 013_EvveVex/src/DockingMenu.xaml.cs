/*
 * Builds and pops up the context menu for a docking tab group. GetMenu stores the group and the
 * view the menu acts on and prepares the menu defined in the XAML: it hides the view and group
 * items when there is no view, ticks the caption item from the pane's saved setting and fills the
 * views submenu. The static Show overloads create a fresh DockingMenu each time and open the menu
 * either under an element or at the mouse pointer. ShowNull builds a plain menu with only the view
 * entries. The click handlers forward to DockingTabs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvveVex
{
  /// <summary>
  /// Interaction logic for DockingMenu.xaml
  /// </summary>
  [System.ComponentModel.DesignTimeVisible(false)]
  public partial class DockingMenu : UserControl
  {
    /// <summary>
    /// Set by GetMenu and possibly null; the click handlers read View and Tabs, so GetMenu must run
    /// before the menu is shown.
    /// </summary>
    ViewSaveInfo View;
    DockingTabs Tabs;

    public DockingMenu()
    {
      InitializeComponent();
      new WPFTranslation(this);
    }

    public ContextMenu GetMenu(ViewSaveInfo view, DockingTabs tabs)
    {
      View = view;
      Tabs = tabs;
      // With no view, both the single-view items and the group items are collapsed, not just the
      // view items.
      var vis = View == null ? Visibility.Collapsed : Visibility.Visible;
      menuItemViewClose.Visibility = vis;
      menuItemViewFloat.Visibility = vis;
      menuItemGroupClose.Visibility = vis;
      menuItemGroupFloat.Visibility = vis;
      // Reads the pane's persisted flag rather than Tabs.CaptionStyle; ChangeCaptionStyle writes
      // both, so they normally agree.
      menuItemCaption.IsChecked = Tabs.Pane.CaptionStyle.Val;
      AppViews.MakeAllViewsMenuItems(menuItemViews, Tabs.Top.WindowInfo);
      // Binds the menu's style to the resource keyed by the ContextMenu type, so it follows
      // whatever style the resources hold for context menus.
      DockingContextMenu.SetResourceReference(FrameworkElement.StyleProperty, typeof(ContextMenu));
      return DockingContextMenu;
    }

    public static void Show(ViewSaveInfo view, DockingTabs tabs, UIElement elem)
    {
      // Each call builds a new DockingMenu, so the View and Tabs fields are never shared between
      // two open menus.
      var menu = new DockingMenu().GetMenu(view, tabs);
      menu.PlacementTarget = elem;
      menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
      menu.IsOpen = true;
    }

    public static void Show(ViewSaveInfo view, DockingTabs tabs)
    {
      var menu = new DockingMenu().GetMenu(view, tabs);
      menu.IsOpen = false;
      menu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
      menu.IsOpen = true;
    }

    /// <summary>
    /// Used when there is no tab group; the menu holds only the entries MakeAllViewsMenuItems adds
    /// for the window.
    /// </summary>
    public static void ShowNull(WindowSaveInfo window)
    {
      var menu = new ContextMenu();
      AppViews.MakeAllViewsMenuItems(menu, window);
      menu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
      menu.IsOpen = true;
    }

    /// <summary>
    /// While the menu has focus, WPF can report Alt as Key.System with the real key in SystemKey,
    /// so both forms are checked.
    /// </summary>
    private void DockingContextMenu_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
      // prevent menu open
      if (e.Key == Key.LeftAlt || e.Key == Key.RightAlt || (e.Key == Key.System && (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt)))
      {
        e.Handled = true;
      }
    }

    /// <summary>
    /// Flips the caption style and rebuilds the tabs; the checkbox state is refreshed the next time
    /// GetMenu runs.
    /// </summary>
    private void menuItemCaption_Click(object sender, RoutedEventArgs e)
    {
      Tabs.ChangeCaptionStyle();
    }

    private void menuItemViewClose_Click(object sender, RoutedEventArgs e)
    {
      Tabs.CloseView(View);
    }

    private void menuItemViewFloat_Click(object sender, RoutedEventArgs e)
    {
      Tabs.FloatView(View);
    }

    private void menuItemGroupClose_Click(object sender, RoutedEventArgs e)
    {
      // Closes or floats every view in the group, including views whose tabs are hidden.
      Tabs.CloseGroup();
    }

    private void menuItemGroupFloat_Click(object sender, RoutedEventArgs e)
    {
      Tabs.FloatGroup();
    }
  }
}
