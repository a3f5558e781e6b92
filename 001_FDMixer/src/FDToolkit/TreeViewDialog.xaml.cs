/*
 * Shows a hidden, reusable dialog for picking a folder from a drive tree and listing the files in
 * it that match a chosen mask. It also defines a hot-key type built from modifier flags plus a
 * list of keys. Each time the dialog is shown, it adds any drives it has not listed yet, remembers
 * the current folder in LastDir and re-expands the tree down to SelectedDir.Dir. Selecting a
 * folder or a mask reloads SelectedDir.MatchingFiles through ReadFileList and shows one grid row
 * per file. OK copies the grid rows back into MatchingFiles and calls every OK_Pressed handler.
 * Cancel, Escape and the close button restore Dir and call Cancel_Pressed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Common;
using MivaRia;
using System.Windows.Input;
using EvveVex;










namespace FDToolkit
{
    #region Свойства окна
    public partial class TreeViewDialog : Window
    {
        /// <summary>
        /// Must be assigned before Fill_cb_FileMask runs, because that method gets its filter list
        /// from it.
        /// </summary>
        public MainWindow               w_Main;
        /// <summary>
        /// One caption per grid column, separated by newlines, in the same order as the row text
        /// built in tv_cb_FileMask_SelectionChanged.
        /// </summary>
        private readonly static TransString ts_NameSizeCreated = "#Name\nSize\nCreated";
        private readonly static TransString ts_Cannotreadthecontentsofafolder = "#Cannot read the contents of a folder";
        public delegate void ButtonEventHandler(object sender, EventArgs e);
        /// <summary>
        /// State shared with callers: the folder being viewed, the folder it held when the dialog
        /// opened, a cached write time, a read flag, the current mask and the files found.
        /// </summary>
        public class stSelectedDirectory
        {
            public DirectoryInfo Dir;
            public DirectoryInfo LastDir;
            public DateTime      LastWriteTime = DateTime.MinValue;
            public Boolean       IsFolderRead = false;
            /// <summary>
            /// Several patterns may be joined with ';'. ReadFileList runs each of them separately.
            /// </summary>
            public string        CurFileMask = "*.*";
            public List<FileInfo> MatchingFiles = new List<FileInfo>();
        }

        /// <summary>
        /// Backing delegate for OK_Pressed. The OK handler calls each subscriber in turn and passes
        /// null event args.
        /// </summary>
        private ButtonEventHandler bt;
        public event ButtonEventHandler OK_Pressed { add { bt += value; } remove { bt -= value; } }

        public TreeViewDialog()
        {
            this.InitializeComponent();
            new WPFTranslation(this);
            Visibility = Visibility.Hidden;
            cg_Files.SetCaptions(ts_NameSizeCreated.Translation);
            // Column 1 holds the file length, so it is typed as a number.
            cg_Files.Cols[1].Type = MivaRia.CustomGrid.eColType.Number;
        }

        public stSelectedDirectory SelectedDir = new stSelectedDirectory();
        public System.Action Cancel_Pressed=null;
        public List<string>  lFilters= null;
        #endregion

        /// <summary>
        /// The event bubbles, so OriginalSource is the item that was actually expanded, which may
        /// be a nested one. Its "*" placeholder and any earlier children are replaced by a fresh
        /// list of subfolders.
        /// </summary>
        private void tv_DirList_Expanded_1(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = (TreeViewItem)e.OriginalSource;
            item.Items.Clear();
            DirectoryInfo dir;
            if (item.Tag is DriveInfo) {
                DriveInfo di = (DriveInfo)item.Tag;
                dir = di.RootDirectory;
            } else dir = (DirectoryInfo)item.Tag;
            try {
                foreach (DirectoryInfo subDir in dir.GetDirectories("*.*")) {
                    TreeViewItem newItem = new TreeViewItem();
                    newItem.Tag = subDir;
                    newItem.Header = subDir.ToString();
                    int count = 0;
                    try { count = subDir.GetDirectories().Count(); } catch { }
                    // A subfolder gets a "*" placeholder only if it has subfolders of its own, so
                    // that only those show an expander. If counting them throws, the count stays
                    // 0.
                    if (count > 0)  newItem.Items.Add("*");
                    item.Items.Add(newItem);
                }
            } catch { }
        }

        private void b_ButtonDialog_OK_Click_2(object sender, RoutedEventArgs e)
        {
            // The grid is copied only when the last read succeeded. The rows are taken in grid
            // order, and each row's Tag holds its FileInfo.
            if (SelectedDir.IsFolderRead) {
                SelectedDir.MatchingFiles.Clear();
                for (int i = cg_Files.Rows.Count, j = 0; j < i; j++) SelectedDir.MatchingFiles.Add(cg_Files.GetRowByNum(j).Tag as FileInfo);
            }
            // The dialog hides before the handlers run, so they can show it again.
            Hide();
            if (bt != null)
                foreach (ButtonEventHandler d in bt.GetInvocationList()) d(this, null);
        }

        private void b_ButtonDialog_Cancel_Click_1(object sender, RoutedEventArgs e)
        {
            // Clearing IsFolderRead and restoring Dir from LastDir undoes any browsing done while
            // the dialog was open.
            SelectedDir.IsFolderRead = false;
            SelectedDir.Dir = SelectedDir.LastDir;
            Hide();
            if (Cancel_Pressed != null) Cancel_Pressed();
        }

        /// <summary>
        /// Fills the combo box only once: later calls do nothing while lFilters is non-null. Each
        /// entry is split at its first '|'. For example, "Audio|*.mp3;*.wav" shows "Audio" and
        /// stores "*.mp3;*.wav" as the Tag that becomes CurFileMask.
        /// </summary>
        public void Fill_cb_FileMask()
        {
            if (lFilters == null) {
                lFilters = w_Main.GetAllMediaFilters();
                tv_cb_FileMask.Items.Clear();
                foreach (string s in lFilters) {
                    ComboBoxItem newItem = new ComboBoxItem();
                    newItem.Content = s.Remove(s.IndexOf('|'));
                    newItem.Tag = s.Substring(s.IndexOf('|') + 1);
                    tv_cb_FileMask.Items.Add(newItem);
                }
            }
        }

        private void Window_IsVisibleChanged_1(object sender, DependencyPropertyChangedEventArgs e)
        {
            // This handler also fires when the window is hidden, and all the work below is for
            // showing it.
            if (Visibility == Visibility.Hidden) return;
            Common.WindowStyle.SetNoMinMaxButton(this);
            cg_Files.SetCaptions(ts_NameSizeCreated.Translation);
            cg_Files.strMB = MainWindow.ts_Mb;
            cg_Files.strKB = MainWindow.ts_Kb;
            // Snapshot used by Cancel to undo folder changes.
            SelectedDir.LastDir = SelectedDir.Dir;
            Activate();
            // Drives are matched by Name, so nodes that already exist keep their children and
            // expansion state across showings.
            foreach (DriveInfo di in DriveInfo.GetDrives()) {
                bool bAdd = false;
                foreach (TreeViewItem newItem in tv_DirList.Items)
                    if ((newItem.Tag as DriveInfo).Name == di.Name) {
                        bAdd = true;
                        break;
                    }
                if (bAdd) continue;
                TreeViewItem item = new TreeViewItem();
                item.Tag = di;
                string s = di.ToString();
                try {
                    // Reading the label can throw, for example for a drive that is not ready. The
                    // header is then just the drive name.
                    if (di.VolumeLabel != "") s += " (" + di.VolumeLabel + ")";
                } catch { }
                item.Header = s;
                item.Items.Add("*");
                tv_DirList.Items.Add(item);
            }
            tv_cb_FileMask.SelectedIndex = 0;
            // If index 0 was already selected, setting it raises no SelectionChanged, so the file
            // list is refreshed explicitly.
            if (tv_DirList.SelectedItem!=null) tv_cb_FileMask_SelectionChanged(null,null);
            List<string> lName = new List<string>();
            DirectoryInfo dir=SelectedDir.Dir;
            // Collects folder names from leaf to root. For C:\Music\Rock this gives ["Rock",
            // "Music", "C:\"]. The root's Name matches DriveInfo.Name, and the loop stops once
            // Parent is null.
            for (;dir!=null &&dir.Name !="" ;dir = dir.Parent) {
                lName.Add(dir.Name);
            }
            int nCount=lName.Count;
            TreeViewItem newItem1 = null;
            for (int l = nCount-1; l >= 0; l--) {
                System.Collections.IEnumerable IC = newItem1 == null ? tv_DirList.Items.SourceCollection : newItem1.Items.SourceCollection;
                foreach (TreeViewItem I in IC)
                    if (lName[l].CompareTo(newItem1 == null ? (I.Tag as DriveInfo).Name : (I).Header) == 0) {
                        newItem1 = I;
                        break;
                    }
                if (newItem1 == null) return;
                // Setting IsExpanded raises Expanded, which fills Items, so the next level has
                // children to search.
                newItem1.IsExpanded = true;
                if (l != 0) continue;
                newItem1.IsSelected = true;
                newItem1.BringIntoView();
            }
        }

        private void newItem_Selected(object sender, RoutedEventArgs e)
        {
            // Reloads the file list for the newly selected folder using the current mask.
            tv_cb_FileMask_SelectionChanged(null,null);
        }

        /// <summary>
        /// Removes entries whose Name repeats an earlier one and keeps the first occurrence in
        /// place. Overlapping patterns such as "*.mp3;*.*" return the same file twice.
        /// </summary>
        private void Distinct(ref List<FileInfo> MatchingFiles)
        {
            int nCount=MatchingFiles.Count;
            if (nCount ==0) return;
            for (int i = 0; i < nCount;i++ ) {
                string name = MatchingFiles[i].Name;
                for (int j = i + 1; j < nCount;) {
                    if (MatchingFiles[j].Name == name) {
                        MatchingFiles.RemoveAt(j);
                        nCount--;
                    } else j++;
                }
            }
        }

        public bool ReadFileList(ref stSelectedDirectory SelectedDir, bool AnyWayRefresh=false)
        {
            // Refresh drops cached metadata so that LastWriteTime reflects the disk.
            SelectedDir.Dir.Refresh();
            // If the folder is unchanged and the read is not forced, it returns false without
            // touching the list. False here means "not reread", not a failure.
            if (SelectedDir.Dir.LastWriteTime == SelectedDir.LastWriteTime &&!AnyWayRefresh) return false;
            SelectedDir.LastWriteTime = SelectedDir.Dir.LastWriteTime;
            SelectedDir.IsFolderRead = false;
            SelectedDir.MatchingFiles.Clear();
            try {
                string[] sFilter = SelectedDir.CurFileMask.Split(';');
                foreach (string MediaFilter in sFilter) {
                    SelectedDir.MatchingFiles.AddRange(SelectedDir.Dir.GetFiles(MediaFilter));
                }
                Distinct(ref SelectedDir.MatchingFiles);
                SelectedDir.IsFolderRead = true;
            } catch { }
            return SelectedDir.IsFolderRead;
        }

        private void tv_cb_FileMask_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With nothing selected, the grid and SelectedDir are left as they were.
            if (tv_DirList.SelectedItem == null) return;
            object o = (tv_DirList.SelectedItem as TreeViewItem).Tag;
            DirectoryInfo dir = null;
            if (o is DriveInfo) dir = (o as DriveInfo).RootDirectory;
            if (o is DirectoryInfo) dir = o as DirectoryInfo;
            while (cg_Files.Rows.Count != 0) cg_Files.DelLine(0);
            // Reads the Tag set by Fill_cb_FileMask, so the combo box must be filled and have a
            // selection.
            SelectedDir.CurFileMask = (tv_cb_FileMask.SelectedItem as ComboBoxItem).Tag as string;
            SelectedDir.Dir = dir;
            // The read is forced so that changing the mask always rereads, even if the folder's
            // write time is unchanged.
            if (!ReadFileList(ref SelectedDir, true)) {
                cg_Files.InsertLine(ts_Cannotreadthecontentsofafolder.Translation);
            } else
                foreach (FileInfo fi in SelectedDir.MatchingFiles) {
                    // Row text is the name, the length in bytes and the creation time, one column
                    // each. The Tag keeps the FileInfo for the OK handler.
                    cg_Files.InsertLine(fi.Name+ "\n" + fi.Length + "\n" + fi.CreationTime.ToString()).Tag = fi;
                }
            cg_Files.SynchronizeColWidths();
        }

        private void Window_Closing_1(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is cancelled so the same window instance can be shown again. It is handled
            // as Cancel.
            e.Cancel = true;
            b_ButtonDialog_Cancel_Click_1(sender, null);
        }

        private void Canvas_SizeChanged_1(object sender, SizeChangedEventArgs e)
        {
            Canvas cnvs=sender as Canvas;
            // A Canvas does not size its children, so its first child, a Grid, is stretched to the
            // canvas size by hand.
            Grid grid = cnvs.Children[0] as Grid;
            grid.Width = e.NewSize.Width;
            grid.Height = e.NewSize.Height;
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) b_ButtonDialog_Cancel_Click_1(null, null);
        }
    }
    #region Hot Key Settings

    /// <summary>
    /// A shortcut made of an exact modifier set plus any number of non-modifier keys, which can be
    /// saved and restored as text.
    /// </summary>
    public class clHotKey
    {
        public int Count { get { return HotKeys.Count; } }
        public List<Key> HotKeys = new List<Key>();
        public ModifierKeys ModKeys = ModifierKeys.None;
        public clHotKey() { }
        public void CopyFrom(clHotKey Source)
        {
            HotKeys.Clear();
            HotKeys.AddRange(Source.HotKeys);
            ModKeys = Source.ModKeys;
        }
        public clHotKey(clHotKey Source)
        {
            CopyFrom(Source);
        }
        public Boolean IsPressed
        {
            get
            {
                // The modifiers must match exactly, so Ctrl+S is not reported while Ctrl+Shift is
                // held. With an empty key list, matching modifiers alone give true.
                if (Keyboard.Modifiers != ModKeys) return false;
                foreach (Key k in HotKeys)
                    if (!Keyboard.IsKeyDown(k)) return false;
                return true;
            }
        }
        #region Save/Restore

        public string sKeys
        {
            get
            {
                // ModifierKeys flags print as "Control, Shift", which becomes "Control+Shift".
                // Adding Key.S then gives "Control+Shift+S". Without modifiers, the leading '+' is
                // removed, so Key.F5 alone gives "F5".
                string s = ModKeys != ModifierKeys.None ? ModKeys.ToString() : "";
                s = s.Replace(", ", "+");
                foreach (Key key in HotKeys) s += "+" + key.ToString();
                if (ModKeys == ModifierKeys.None && s!="") s = s.Remove(0, 1);
                return s;
            }
            set
            {
                ModKeys = ModifierKeys.None;
                string[] Keys = value.Split('+');
                // Tokens that are not modifier names are looked up among the Key enum field names.
                // GetValue ignores its argument for these static fields, and unknown tokens add
                // nothing.
                System.Reflection.FieldInfo[] Fields = typeof(Key).GetFields();
                foreach (string s in Keys) {
                    if (s == "Control") ModKeys |= ModifierKeys.Control;
                    else if (s == "Alt") ModKeys |= ModifierKeys.Alt;
                    else if (s == "Shift") ModKeys |= ModifierKeys.Shift;
                    else
                        foreach (System.Reflection.FieldInfo Fi in Fields) {
                            if (s == Fi.Name) HotKeys.Add((Key)Fi.GetValue(Key.Zoom));
                        }
                }
            }
        }
        #endregion
        /// <summary>
        /// Records the combination from a key event. With Alt held, the event carries Key.System
        /// and the real key is in SystemKey. Pressing Alt alone returns with only ModKeys set.
        /// </summary>
        public void InquireKeyboard(KeyEventArgs e)
        {
            HotKeys.Clear();
            ModKeys = Keyboard.Modifiers;
            Key k = e.Key;
            if (e.Key == Key.System) {
                if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt) return;
                k = e.SystemKey;
            }
            switch (k) {
                // Pressing a modifier or Windows key alone records the modifiers with an empty key
                // list. Ctrl+Alt+F records Control|Alt and [F].
                case Key.RightCtrl: case Key.LeftCtrl: case Key.LeftShift: case Key.RightShift:
                case Key.LeftAlt: case Key.RightAlt: case Key.LWin: case Key.RWin: break;
                default:
                    HotKeys.Add(k);
                    break;
            }
        }
    }

    #endregion
}
