/*
 * Ties a window's saved state (open flag, position, values and docking) to the live window it
 * creates. SetCreatedItem builds a WindowRunInfo for the new window, and the other methods reach
 * the window through that RunInfo. Close, saving and the docking calls do nothing while RunInfo is
 * null. The generic subclass also keeps the window under its own type in Instance.
 */
using System;
using System.Windows;

namespace EvveVex
{
    public class WindowSaveInfo : SaveInfo<Window, WindowTypeInfo, WindowSaveInfo>
    {
        [AutoInit] public Item<bool> Open;
        [AutoInit] public ItemWindowPos Position;
        [AutoInit] public ItemCarryNE Values;
        [AutoInit] public ItemCarryNE Docking;

        public WindowRunInfo RunInfo;
        public bool MainWindow;

        public WindowSaveInfo()
        {
        }

        public WindowSaveInfo(Type type, string name)
            : base(type, name)
        {
        }

        public WindowSaveInfo(WindowTypeInfo type, string name)
            : base(type, name)
        {
        }

        protected override void SaveDataImpl()
        {
            if (RunInfo == null) return;
            RunInfo.Save();
        }

        public override void SetCreatedItem(Window item)
        {
            base.SetCreatedItem(item);
            RunInfo = new WindowRunInfo(item, this);
        }

        public void Create(bool activate)
        {
            CreateItem();
            // RunInfo must be set once CreateItem returns, as SetCreatedItem does.
            RunInfo.Wnd.Show();
            if (activate)
            {
                RunInfo.Wnd.Activate();
                // The position is restored only when the window is activated.
                RunInfo.RestorePosition();
            }
        }

        public bool? ShowDialog()
        {
            CreateItem();
            return RunInfo.Wnd.ShowDialog();
        }

        public void Close()
        {
            if (RunInfo == null) return;
            RunInfo.Close();
            CloseItem();
        }

        public void CheckRestore()
        {
            // Reopens without activating, and only when no window exists, the open flag was saved
            // as true and the type allows restore.
            if (RunInfo == null && Open.Val && TypeInfo.TypeFlags.IsRestore) Create(false);
        }

        public void ShowDocking()
        {
            // Checked before Create, so only a window that already existed is re-docked.
            bool c = RunInfo != null;
            Create(true);
            if (c) RunInfo.ReDock();
        }

        public void RefreshDocking()
        {
            if (RunInfo != null) RunInfo.ReDock();
        }

        public void SaveDocking()
        {
            if (RunInfo != null) RunInfo.SaveDock();
        }

        public void SetOpenFalse()
        {
            Open.Val = false;
        }

        public override void SetTitle(TransString title)
        {
            base.SetTitle(title);
            if (CreatedItem == null) return;
            // The live window's title follows; without a live window, only the stored title
            // changes.
            CreatedItem.Trans().Title = title;
        }

        public WindowTypeInfo.Flags TypeFlags { get { return TypeInfo.TypeFlags; } set { TypeInfo.TypeFlags = value; } }
    }

    public class WindowSaveInfo<T> : WindowSaveInfo where T : Window
    {
        public T Instance;
        public WindowSaveInfo(string name)
            : base(typeof(T), name)
        {
        }

        public WindowSaveInfo(WindowTypeInfo type, string name)
            : base(type, name)
        {
        }

        public override void SetCreatedItem(Window item)
        {
            base.SetCreatedItem(item);
            // Throws InvalidCastException if the window is not a T.
            Instance = (T)item;
        }

        public override void CloseItem()
        {
            base.CloseItem();
            Instance = null;
        }
    }
}
