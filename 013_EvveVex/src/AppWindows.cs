using System.Linq;
using System.Windows;

namespace EvveVex
{
    /// <summary>
    /// Factory and registry of all window records; mirrors AppViews. Windows that were open are
    /// opened again once the application runs, and the main window's record is marked.
    /// </summary>
    public class AppWindows : AppFactory<Window, WindowTypeInfo, WindowSaveInfo>
    {
        public static AppWindows Instance = new AppWindows();

        protected AppWindows()
        {
        }

        protected override void ApplyDataImpl()
        {
            base.ApplyDataImpl();
            AppDispatcher.BeginInvoke(RestoreWindows);
        }

        void RestoreWindows()
        {
            foreach (var info in Saves.ToList())
                info.CheckRestore();
        }

        public static WindowSaveInfo GetInfo(WindowTypeInfo type, string name)
        {
            return Instance.GetSaveInfo(type, name);
        }

        /// <summary>
        /// The record of a window being made; the application's main window marks its record.
        /// </summary>
        public static WindowSaveInfo GetInfo(Window window, WindowTypeInfo type)
        {
            var info = Instance.GetSaveInfo(window, type, null);
            if (Application.Current != null && Application.Current.MainWindow == window)
                info.MainWindow = true;
            return info;
        }
    }

    /// <summary>
    /// Live state of a created window: its named controls' saved values, its position, and the
    /// docking layout of its DockingHost. Mirrors ViewRunInfo.
    /// </summary>
    public class WindowRunInfo
    {
        public Window Wnd;
        public WindowSaveInfo SaveInfo;
        public ItemSaveValuesList Values;
        public Docking.TopHostPane Top;

        bool Closed;
        bool ClosingByCode;

        /// <summary>
        /// True from the moment the main window starts closing: windows closed after it stay
        /// marked open, so they come back at the next start.
        /// </summary>
        static bool MainClosing;

        public WindowRunInfo(Window window, WindowSaveInfo saveinfo)
        {
            Wnd = window;
            SaveInfo = saveinfo;
            var trans = new WPFTranslation(window);
            Values = new ItemSaveValuesList();
            Values.AddElements(trans.Elements);
            Values.SetFrom(SaveInfo.Values);
            Values.ApplyValues();
            if (Wnd.Title.IsEmpty()) Wnd.Trans().Title = SaveInfo.TitleVal;
            if (trans.DockingHost != null)
            {
                Top = new Docking.TopHostPane(trans.DockingHost, SaveInfo);
                Top.SetFrom(SaveInfo.Docking);
            }
            // the saved place, before the window first shows (also for windows reopened at start)
            Wnd.SourceInitialized += (s, e) => RestorePosition();
            Wnd.Loaded += Wnd_Loaded;
            Wnd.Closing += Wnd_Closing;
            Wnd.Closed += Wnd_Closed;
        }

        void Wnd_Loaded(object sender, RoutedEventArgs e)
        {
            SaveInfo.Open.Val = true;
            ReDock();
        }

        void Wnd_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (e.Cancel) return;
            if (SaveInfo.MainWindow) MainClosing = true;
            Save();
            SaveInfo.Open.Val = SaveInfo.MainWindow || MainClosing || AppWork.IsFinishing;
        }

        void Wnd_Closed(object sender, System.EventArgs e)
        {
            Closed = true;
            if (!ClosingByCode) SaveInfo.Close();
        }

        public void Save()
        {
            if (Closed) return;
            SaveInfo.Position.GetPosition(Wnd);
            Values.GetValues();
            SaveInfo.Values.SetFrom(Values);
            SaveDock();
        }

        /// <summary>
        /// Saves, closes the window's views and the window, and breaks the links, so that the
        /// record can create a new window later.
        /// </summary>
        public void Close()
        {
            Save();
            foreach (var view in AppViews.GetViews(SaveInfo).ToList())
                view.Close();
            if (!Closed)
            {
                Closed = ClosingByCode = true;
                Wnd.Close();
            }
            Values.Clear();
            SaveInfo.RunInfo = null;
        }

        /// <summary>
        /// Builds the docking layout again from the views' positions.
        /// </summary>
        public void ReDock()
        {
            if (Top != null && !Closed) Top.SetLayout();
        }

        public void SaveDock()
        {
            if (Top == null) return;
            Top.GetLayout();
            SaveInfo.Docking.SetFrom(Top);
        }

        public void RestorePosition()
        {
            SaveInfo.Position.SetPosition(Wnd);
        }
    }
}
