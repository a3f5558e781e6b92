/*
 * Builds the inner layout of a tab group: a caption strip holding a title label, a separator and a
 * drop-down button, stacked above a Border that hosts the selected view's content. DockingTabs
 * subscribes to the button click and to right-clicks on the caption and the viewer, and fills in
 * the title.
 */
namespace EvveVex
{
  using System.Windows;
  using System.Windows.Media;
  using System.Windows.Controls;
  using WinForms = System.Windows.Forms;

  [System.ComponentModel.DesignTimeVisible(false)]
  public class DockingTabCaptionPanel : ControlStarPanel
  {
    public DockingTabs Tabs;
    public Label Title;
    public Button ButtonDrop;

    public DockingTabCaptionPanel(DockingTabs tabs)
    {
      Tabs = tabs;
      Title = new Label();
      Panel.Add(Title, double.NaN, 1);
      Panel.AddSeparator(0, 1);
      // FindResource throws if the application resources lack this key, so the style must be
      // defined there.
      ButtonDrop = new Button { Style = (Style)Application.Current.FindResource("Style_CaptionButtonDrop") };
      Panel.Add(ButtonDrop, double.NaN, double.NaN);
    }

  }

  [System.ComponentModel.DesignTimeVisible(false)]
  public class DockingTabPanel : ControlStarPanel
  {
    public DockingTabCaptionPanel Caption;
    public Border Viewer;

    public DockingTabPanel(DockingTabs tabs)
    {
      Caption = new DockingTabCaptionPanel(tabs);
      // A transparent, non-null background lets the border receive mouse events over its whole
      // area, which the right-click handler on the viewer depends on.
      Viewer = new Border { Background = Brushes.Transparent };
      Panel.Orientation = Orientation.Vertical;
      Panel.Add(Caption, double.NaN, double.NaN);
      // The viewer comes after the caption, so the caption sits on top.
      Panel.Add(Viewer, 1, double.NaN);
    }
  }
}
