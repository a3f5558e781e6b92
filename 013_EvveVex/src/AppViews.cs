/*
 * AppViews is the shared factory of pane records (ViewSaveInfo) kept in Saves, and its static
 * helpers forward to Instance. It groups views by host window for menus, keeps one selected tab
 * per window and pane, moves views between panes, and closes or drops IsDummy windows that no
 * longer hold visible panes. Its initialization brings up AppWindows before its own base
 * initialization. After data is applied, it re-translates every created view whenever the
 * translation changes.
 */
using Common;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EvveVex
{
    public class AppViews : AppFactory<FrameworkElement, ViewTypeInfo, ViewSaveInfo>
    {
        public static AppViews Instance = new AppViews();
        public static TransString NoViews = "#(no panes)";

        protected AppViews()
        {
        }

        protected override void InitOverride()
        {
            AppWindows.Instance.Init();
            base.InitOverride();
        }

        protected override void ApplyDataImpl()
        {
            base.ApplyDataImpl();
            Translation.Changed.Add(TranslationChanged);
        }

        /// <summary>
        /// Only views with a created element are refreshed; views opened later get current text
        /// when their tree is checked on creation.
        /// </summary>
        public void TranslationChanged()
        {
            foreach (var v in Saves)
                if (v.CreatedItem != null)
                    TransProxy.RecursiveUpdate(v.CreatedItem);
        }

        public static ViewSaveInfo NewInfo(ViewTypeInfo type, string name = null)
        {
            return Instance.NewSaveInfo(type, name);
        }

        /// <summary>
        /// Builds a type descriptor for T and fills it with GetTypeInfo before asking the factory
        /// for a new record.
        /// </summary>
        public static ViewSaveInfo NewInfo<T>(string name = null) where T : FrameworkElement
        {
            var type = new ViewTypeInfo<T>();
            type.GetTypeInfo();
            return NewInfo(type, name);
        }

        public static ViewSaveInfo GetInfo<T>(FrameworkElement view, string name = null) where T : FrameworkElement
        {
            var type = new ViewTypeInfo<T>();
            type.GetTypeInfo();
            return GetInfo(view, type, name);
        }

        public static ViewSaveInfo GetInfo(ViewTypeInfo type, string name = null)
        {
            return Instance.GetSaveInfo(type, name);
        }

        public static ViewSaveInfo GetInfo(FrameworkElement view, ViewTypeInfo type = null, string name = null)
        {
            return Instance.GetSaveInfo(view, type, name);
        }

        public static bool SetInfo(FrameworkElement view, ViewSaveInfo info)
        {
            return Instance.SetSaveInfo(view, info);
        }

        public static ViewSaveInfo FindView(string name)
        {
            return Instance.Saves.Find(name);
        }

        /// <summary>
        /// Matches WindowInfo by reference, so the result depends on the window object each record
        /// currently holds.
        /// </summary>
        public static IEnumerable<ViewSaveInfo> GetViews(WindowSaveInfo window)
        {
            return Instance.Saves.Where(t => t.WindowInfo == window);
        }

        public class HostInfo
        {
            public WindowSaveInfo Window;
            public List<ViewSaveInfo> Views;

            public HostInfo(WindowSaveInfo win)
            {
                Views = new List<ViewSaveInfo>();
                Window = win;
            }
        }

        /// <summary>
        /// Groups Saves by WindowInfo in first-seen order: views on windows A, B, A give two
        /// HostInfo entries, A holding two views and B one.
        /// </summary>
        public static List<HostInfo> GetHostList()
        {
            var list = new List<HostInfo>();

            foreach (var view in Instance.Saves)
            {
                var info = list.FirstOrDefault(t => t.Window == view.WindowInfo);
                if (info == null)
                {
                    info = new HostInfo(view.WindowInfo);
                    list.Add(info);
                }
                info.Views.Add(view);
            }
            return list;
        }

        /// <summary>
        /// Rebuilds the menu from scratch, listing only hosts whose IsService flag equals that of
        /// the given window, with a separator before every group but the first. Each entry is
        /// tagged with its ViewSaveInfo so the click handler can show it.
        /// </summary>
        public static void MakeAllViewsMenuItems(ItemsControl control, WindowSaveInfo window)
        {
            var isservice = window.TypeInfo.TypeFlags.IsService;
            control.Items.Clear();
            var hosts = GetHostList();
            var hosts2 = hosts.Where(t => t.Window.TypeInfo.TypeFlags.IsService == isservice);
            foreach (var host in hosts2)
            {
                if (control.Items.Count > 0) control.Items.Add(new Separator());

                // A view counts as hidden when its window has no run state or is not visible, even
                // if the tab itself is marked visible.
                var viswin = host.Window.RunInfo != null && host.Window.RunInfo.Wnd.Visibility == Visibility.Visible;

                foreach (var view in host.Views)
                {
                    var item = new MenuItem();
                    item.Tag = view;
                    var content = new ImageContentPresenter()
                    {
                        Header = view.TypeInfo.Icon,
                        Content = view.TitleVal,
                        Spacing = 4,
                    };
                    item.Header = content;
                    item.ToolTip = view.TitleVal;
                    item.IsCheckable = true;
                    // Hidden entries get a text mark as their icon; clicking any entry calls Show,
                    // which makes its tab visible and selected.
                    if (!view.Position.TabVisible.Val || !viswin)
                        item.Icon = "  x";
                    item.Click += ViewItem_Click;
                    control.Items.Add(item);
                }
            }
            // An empty result still shows one disabled entry with the translated no-views text.
            if (control.Items.Count == 0)
                control.Items.Add(new MenuItem { Header = AppViews.NoViews.Translation, IsEnabled = false });
        }

        static void WindowItem_Click(object sender, RoutedEventArgs e)
        {
            var item = (MenuItem)sender;
            var info = (HostInfo)item.Tag;
            info.Window.Create(true);
        }

        static void ViewItem_Click(object sender, RoutedEventArgs e)
        {
            var item = (MenuItem)sender;
            var view = (ViewSaveInfo)item.Tag;
            view.Show();
        }

        /// <summary>
        /// Clears TabSelected on every record with the same window and the same pane string, then
        /// sets it on this view, leaving this view as the only selected tab of that pane.
        /// </summary>
        public static void SetSelected(ViewSaveInfo view)
        {
            foreach (var v in Instance.Saves)
                if (v.WindowInfo == view.WindowInfo && v.Position.Pane.Str == view.Position.Pane.Str)
                    v.Position.TabSelected.Val = false;
            view.Position.TabSelected.Val = true;
        }

        /// <summary>
        /// Assigns consecutive tab indices in argument order: moving three views to tab 2 gives
        /// them 2, 3 and 4. The first view becomes the selected tab, so at least one view must be
        /// passed.
        /// </summary>
        public static void MoveViews(WindowSaveInfo window, string pane, int tab, params ViewSaveInfo[] views)
        {
            foreach (var v in views)
            {
                v.SetPosition(window, pane, tab);
                tab++;
            }
            SetSelected(views[0]);
        }

        public static void CheckDummyWindows()
        {
            // Walks backwards because CheckDummyWindow can remove the current entry from Saves.
            for (int i = AppWindows.Instance.Saves.Count - 1; i >= 0; i--)
                CheckDummyWindow(AppWindows.Instance.Saves[i]);
        }

        public static void CheckDummyWindow(WindowSaveInfo info) //自動で作成したもののチェック
        {
            // Only windows whose type is flagged IsDummy and that are not the main window are
            // handled. found records that some view still names this window, found2 that one of
            // those views has a visible tab.
            if (info.TypeInfo.TypeFlags.IsDummy && !info.MainWindow)
            {
                var found = false;
                var found2 = false;

                foreach (var view in Instance.Saves)
                    if (view.Position.Window.Str == info.Str)
                    {
                        found = true;
                        if (view.Position.TabVisible.Val)
                        {
                            found2 = true;
                            break;
                        }
                    }

                // With no visible tab the window is closed and focus goes back to the main window;
                // the record stays while hidden views still name it.
                if (!found2)
                {
                    info.Close();
                    Application.Current.MainWindow.Activate();
                }

                // Only a window with no views at all is dropped from the window list.
                if (!found)
                    AppWindows.Instance.Saves.Remove(info);
            }
        }
    }

}
