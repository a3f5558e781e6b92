/*
 * Declares view type information that creates and registers saved view records, a floating window
 * that hosts a DockingHost, and the position data saved for each view.
 */
namespace EvveVex
{
  using System.Windows;

  /// type information
  public class ViewTypeInfo : TypeInfo<FrameworkElement, ViewTypeInfo> { }

  public class ViewTypeInfo<T> : ViewTypeInfo where T : FrameworkElement
  {
    public ViewTypeInfo() { SetType(typeof(T)); }
    /// <summary>
    /// Each new view record is registered with AppViews.Instance before it is returned.
    /// </summary>
    public ViewSaveInfo<T> NewView(string name = null) { var info = new ViewSaveInfo<T>(this, name); AppViews.Instance.AddSaveInfo(info); return info; }
  }

  [System.ComponentModel.DesignTimeVisible(false)]
  public class DockingHostWindow : FloatWindow
  {
    public DockingHost Host;
    public WindowSaveInfo SaveInfo;

    /// <summary>
    /// A single static type info for all such windows, flagged Dummy.
    /// </summary>
    public static WindowTypeInfo TypeInfo = new WindowTypeInfo<DockingHostWindow>() { TypeFlags = WindowTypeInfo.Flags.Dummy };
    public static WindowSaveInfo GetWindow(string name) { return AppWindows.GetInfo(TypeInfo, name); }

    public DockingHostWindow() : this(null) { }
    public DockingHostWindow(FrameworkElement target) : base(target)
    {
      Host = new DockingHost();
      Content = Host;
      // SaveInfo is fetched after the host has been set as the window's content.
      SaveInfo = AppWindows.GetInfo(this, TypeInfo);
    }
  }

  public class ItemViewPos : Item
  {
    [AutoInit] public Item Window;
    [AutoInit] public Item Pane;
    [AutoInit] public Item<int> TabIndex;
    [AutoInit] public Item<bool> TabSelected;
    [AutoInit] public Item<bool> TabVisible;

    /// <summary>
    /// TabIndex 1000 puts a new view after existing ones once BuildTabs sorts and renumbers; views
    /// start visible.
    /// </summary>
    public ItemViewPos() { TabIndex.Val = 1000; TabVisible.Val = true; }
  }
}
