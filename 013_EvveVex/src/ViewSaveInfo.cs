/*
 * ViewSaveInfo is the persistent record of one pane: window, pane name, tab index and visibility
 * live in Position, and control values in Values. While the view is open, RunInfo links to the
 * created element; SetCreatedItem builds it, and Close saves through it and drops it. Show, Hide,
 * Delete and Clone change the record and then ask the owning window to update its docking layout.
 * ViewSaveInfo<T> adds a typed reference to the created element.
 */
using System;
using System.Windows;

namespace EvveVex
{
    public class ViewSaveInfo : SaveInfo<FrameworkElement, ViewTypeInfo, ViewSaveInfo>
    {
        [AutoInit]
        public ItemViewPos Position;
        [AutoInit]
        public ItemCarryNE Values;
        public DockingTabHeader Header;
        public ViewRunInfo RunInfo;
        public WindowSaveInfo WindowInfo;

        public ViewSaveInfo()
        {
        }

        public ViewSaveInfo(Type type, string name, WindowSaveInfo window) :
            base(type, name)
        {
            // New records start at tab index 900 with no pane name.
            SetPosition(window, null, 900);
            Position.TabVisible.Val = true;
        }

        public ViewSaveInfo(ViewTypeInfo type, string name) :
            base(type, name)
        {
            Position.TabVisible.Val = true;
        }

        /// <summary>
        /// Used by Clone: takes data through SetFrom and shares the type and window, but not
        /// RunInfo or Header.
        /// </summary>
        protected ViewSaveInfo(ViewSaveInfo other)
        {
            SetFrom(other);
            TypeInfo = other.TypeInfo;
            WindowInfo = other.WindowInfo;
        }

        public string PositionPane
        {
            get { return Position.Pane.Str; }
            set { Position.Pane.Str = value; }
        }

        public bool PositionVisible
        {
            get { return Position.TabVisible.Val; }
            set { Position.TabVisible.Val = value; }
        }

        public int PositionTab
        {
            get { return Position.TabIndex.Val; }
            set { Position.TabIndex.Val = value; }
        }

        /// <summary>
        /// WindowInfo must be set before Init, since this initializes that window and writes its
        /// Str into Position.
        /// </summary>
        protected override void InitOverride()
        {
            base.InitOverride();
            WindowInfo.Init();
            Position.Window.Str = WindowInfo.Str;
        }

        /// <summary>
        /// A view that was never opened has no RunInfo, so its stored Values stay as loaded.
        /// </summary>
        protected override void SaveDataImpl()
        {
            if (RunInfo == null) return;
            RunInfo.Save();
        }

        /// <summary>
        /// After loading, the window object is looked up again from the name stored in Position.
        /// </summary>
        protected override void ApplyDataImpl()
        {
            base.ApplyDataImpl();
            WindowInfo = DockingHostWindow.GetWindow(Position.Window.Str);
        }

        public override void SetCreatedItem(FrameworkElement item)
        {
            base.SetCreatedItem(item);
            RunInfo = new ViewRunInfo(item, this);
        }

        public void Create()
        {
            if (RunInfo == null) CreateItem();
        }

        /// <summary>
        /// Values are written back first; RunInfo.Close then clears RunInfo before CloseItem
        /// releases the element.
        /// </summary>
        public void Close()
        {
            SaveData();
            if (RunInfo == null) return;
            RunInfo.Close();
            CloseItem();
        }

        public override void SetTitle(TransString title)
        {
            base.SetTitle(title);
            if (Header != null) Header.ShowViewTitle();
        }

        public void SetPosition(WindowSaveInfo window, string pane, int tab)
        {
            WindowInfo = window;
            Position.Window.Str = window.Str;
            Position.Pane.Str = pane;
            Position.TabIndex.Val = tab;
        }

        public void SetSelected()
        {
            AppViews.SetSelected(this);
        }

        /// <summary>
        /// Show marks the tab visible and selected before the window redraws its docking layout;
        /// Hide only clears visibility.
        /// </summary>
        public void Show()
        {
            Position.TabVisible.Val = true;
            SetSelected();
            WindowInfo.ShowDocking();
        }

        public void Hide()
        {
            Position.TabVisible.Val = false;
            WindowInfo.ShowDocking();
        }

        public void CommandClose()
        {
            Close();
        }

        /// <summary>
        /// Removal from Saves comes before the dummy check, so a dummy window left with no views is
        /// removed too.
        /// </summary>
        public void Delete()
        {
            Close();
            AppViews.Instance.Saves.Remove(this);
            WindowInfo.RefreshDocking();
            AppViews.CheckDummyWindow(WindowInfo);
        }

        /// <summary>
        /// The clone is registered in the factory and appears in the same window once the docking
        /// layout refreshes.
        /// </summary>
        public ViewSaveInfo Clone()
        {
            var nfo = AppViews.Instance.AddSaveInfo(new ViewSaveInfo(this));
            WindowInfo.RefreshDocking();
            return nfo;
        }
    }

    public class ViewSaveInfo<T> : ViewSaveInfo where T : FrameworkElement
    {
        public T Instance;

        public ViewSaveInfo(string name, WindowSaveInfo window) :
            base(typeof(T), name, window)
        {
        }

        public ViewSaveInfo(ViewTypeInfo type, string name) :
            base(type, name)
        {
        }

        /// <summary>
        /// Instance is set after the base builds RunInfo; an element of another type throws
        /// InvalidCastException.
        /// </summary>
        public override void SetCreatedItem(FrameworkElement item)
        {
            base.SetCreatedItem(item);
            Instance = (T)item;
        }

        public override void CloseItem()
        {
            base.CloseItem();
            Instance = null;
        }
    }
}
