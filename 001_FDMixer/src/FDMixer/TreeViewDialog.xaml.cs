/*
 * Lets the user pick a folder from a tree of logical drives and network shares, and lists the
 * files in that folder that match a chosen mask. The tree is rebuilt each time the window becomes
 * visible. Nodes with unread subfolders carry a "*" placeholder child, which is replaced by real
 * children when the node is expanded. The Drives and Network roots have a spinning refresh image
 * whose click asks the main window to rescan, or polls until its scan flag is set. The chosen
 * folder, mask and matched files are kept in SelectedDir, which ReadFileList fills and the OK
 * handler replaces with the grid's rows before calling the OK subscribers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using EvveVex;
using Trinet.Networking;

namespace FDMixer
{
    /// <summary>
    /// Interaction logic for TreeView.xaml
    /// </summary>
    public partial class TreeViewDialog : Window
    {
        /// <summary>
        /// Делегат обработки нажатия кнопки
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void ButtonEventHandler(object sender, EventArgs e);

        /// <summary>
        /// Owner window used to load media filters and start drive and share rescans; the tree
        /// items themselves are read from the static MainWindow.w_Main.
        /// </summary>
        public MainWindow w_Main;
        /// <summary>
        /// Called after the window hides on Cancel, Escape or a close attempt.
        /// </summary>
        public Action Cancel_Pressed;

        /// <summary>
        /// Tags of the two root nodes. They also serve as the top entries of the path rebuilt on
        /// show, so roots are matched by Tag and not by their translated header text.
        /// </summary>
        private const string sDrives = "Drives";
        private const string sNet = "Net";

        /// <summary>
        /// Three captions separated by newlines, one per grid column: name, size and creation time.
        /// </summary>
        private static TransString ts_NameSizeCreated = "#Name\nSize\nCreated";
        private static TransString ts_Network = "#Network";
        private static TransString ts_Drives = "#Drives";
        private static TransString ts_Clicktoupdatebranch = "#Click to update this branch";
        private static TransString ts_Cannotreadthecontentsofafolder = "#Cannot read the contents of a folder";

        /// <summary>
        /// структура, описывающая выбранную папку
        /// </summary>
        public stSelectedDirectory SelectedDir = new stSelectedDirectory();
        /// <summary>
        /// Backing delegate for OK_Pressed; the OK handler invokes each subscriber separately.
        /// </summary>
        private ButtonEventHandler OnOK_Pressed;
        /// <summary>
        /// Filter strings in "caption|mask" form. The field stays null until Fill_cb_FileMask loads
        /// them, and it is loaded only once.
        /// </summary>
        public List<String> lFilters = null;

        /// <summary>
        /// Здесь записываются все item у treeview какие мы должны раскрыть
        /// </summary>
        private List<TreeViewItem> TVItemsToOpen = new List<TreeViewItem>();
        /// <summary>
        /// Item handled by the last Expanded event, used to skip the repeated event. It is reset to
        /// null each time the window is shown.
        /// </summary>
        private TreeViewItem OldTreeViewItem = null;

        /// <summary>
        /// Конструктор
        /// </summary>
        public TreeViewDialog()
        {
            this.InitializeComponent();
            new WPFTranslation(this);
            // Starts hidden; the visibility handler does the real setup when the owner shows it.
            Visibility = Visibility.Hidden;
            cg_Files.SetCaptions(ts_NameSizeCreated.Translation);
            // The second column is formatted as a file size, using the KB and MB strings set on
            // show.
            cg_Files.Cols[1].Type = MivaRia.CustomGrid.eColType.FileSize;
        }

        /// <summary>
        /// Обработка нажатия кнопки "OK"
        /// </summary>
        public event ButtonEventHandler OK_Pressed
        {
            add { OnOK_Pressed += value; }
            remove { OnOK_Pressed -= value; }
        }

        /// <summary>
        /// Replaces placeholder children with real subfolders or share roots. Because Expanded is a
        /// routed event, e.OriginalSource is the item that was actually expanded.
        /// </summary>
        private void tv_DirList_Expanded_1(object sender, RoutedEventArgs e)
        {
            try
            {
                TreeViewItem Item = (TreeViewItem)e.OriginalSource;

                //Проверяем на удалённый узел
                if (Item.Tag is string) {
                    string NodeName = Item.Tag as string;
                    // A root node is left alone while its scan is still running; its children come
                    // from UpateDrivesView or UpateNetView.
                    if (NodeName == TreeViewDialog.sDrives && !FDMixer.MainWindow.DrivesIsScanned) return;
                    if (NodeName == TreeViewDialog.sNet && !FDMixer.MainWindow.NetworkIsScanned) return;
                }

                if (OldTreeViewItem == Item) return; //Это событие почемуто возникает два раза
                OldTreeViewItem = Item;
                for (int i = 0; i < Item.Items.Count; i++)
                {
                    // Drops the "*" placeholder so that a node whose Tag matches none of the
                    // branches below keeps only its real children.
                    if (Item.Items[i] is string && (Item.Items[i] as string) == "*")
                        Item.Items.RemoveAt(i);
                }

                if (Item.Tag is DriveInfo)
                {
                    DriveInfo Drive = (DriveInfo)Item.Tag;
                    // A drive node is filled from the drive's root directory.
                    DirectoryInfo dir = Drive.RootDirectory;
                    Item.Items.Clear();
                    CreateDirBranch(Item, dir);
                }
                else if (Item.Tag is DirectoryInfo)
                {
                    DirectoryInfo dir = (DirectoryInfo)Item.Tag;
                    Item.Items.Clear();
                    CreateDirBranch(Item, dir);
                }
                else if (Item.Tag is MainWindow.clLocalNetShare)
                {
                    // A computer node gets one child per share that has a non-null Root. A child
                    // gets a placeholder only if its root has at least one subfolder, and a
                    // failure while counting counts as zero, so an unreadable share shows no
                    // expander.
                    MainWindow.clLocalNetShare LocalShare = Item.Tag as MainWindow.clLocalNetShare;
                    Item.Items.Clear();
                    //Создаём шары в этом компе
                    foreach (Share RemoteShare in LocalShare.Shares)
                    {
                        TreeViewItem item1 = new TreeViewItem();
                        if (RemoteShare.Root != null)
                        {
                            item1.Tag = RemoteShare.Root;
                            item1.Header = RemoteShare.Root.Name;
                            int ItemCount = 0;
                            try
                            {
                                ItemCount = RemoteShare.Root.GetDirectories().Count();
                            }
                            catch {}

                            if (ItemCount != 0)
                                item1.Items.Add("*");
                            Item.Items.Add(item1);
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Adds one child per subfolder, tagged with its DirectoryInfo. The path search on show
        /// compares these headers with DirectoryInfo.Name, so the two must give the same text. Each
        /// child costs one extra directory listing to decide whether it gets a placeholder. If the
        /// listing of dir fails, the children added so far stay.
        /// </summary>
        private static void CreateDirBranch(TreeViewItem item, DirectoryInfo dir)
        {
            try
            {
                foreach (DirectoryInfo subdir in dir.GetDirectories("*.*"))
                {
                    TreeViewItem newItem = new TreeViewItem();
                    newItem.Tag = subdir;
                    newItem.Header = subdir.ToString();

                    int ItemCount = 0;
                    try
                    {
                        ItemCount = subdir.GetDirectories().Count();
                    }
                    catch { }
                    if (ItemCount != 0)
                        newItem.Items.Add("*");
                    item.Items.Add(newItem);
                }
            }
            catch { }
        }

        /// <summary>
        /// обрабатываем нажатие кнопки ОК
        /// </summary>
        private void b_ButtonDialog_OK_Click_2(object sender, RoutedEventArgs e)
        {
            if (SelectedDir.IsFolderRead)
            {
                // When the folder was read, MatchingFiles becomes exactly the grid rows in grid
                // order, each row's Tag being its FileInfo.
                SelectedDir.MatchingFiles.Clear();
                var rCount = cg_Files.Rows.Count;
                for (int i = 0; i < rCount; i++)
                    SelectedDir.MatchingFiles.Add(cg_Files.GetRowByNum(i).Tag as FileInfo);
            }
            // Hides first, so subscribers see a closed dialog. Each subscriber is then called by
            // DynamicInvoke with null EventArgs, and an exception in one stops the later ones.
            this.Hide();
            if (this.OnOK_Pressed != null)
                foreach (ButtonEventHandler a in OnOK_Pressed.GetInvocationList())
                    a.DynamicInvoke(new object[] { this, null });
        }

        private void b_ButtonDialog_Cancel_Click_1(object sender, RoutedEventArgs e)
        {
            // Marks the folder as unread and restores Dir to the value saved when the window was
            // shown; MatchingFiles is not cleared.
            SelectedDir.IsFolderRead = false;
            SelectedDir.Dir = SelectedDir.LastDir;
            this.Hide();
            if(Cancel_Pressed != null)
                Cancel_Pressed();
        }

        public void Fill_cb_FileMask()
        {
            // Each filter is split at its first '|': "Audio|*.mp3;*.wav" gives the caption "Audio"
            // and the Tag "*.mp3;*.wav", which is later split on ';'.
            if (lFilters == null)
            {
                lFilters = w_Main.GetAllMediaFilters();

                tv_cb_FileMask.Items.Clear();
                foreach (string s in lFilters)
                {
                    ComboBoxItem cbb_Item = new ComboBoxItem();
                    cbb_Item.Content = s.Remove(s.IndexOf('|'));
                    cbb_Item.Tag = s.Substring(s.IndexOf('|') + 1);
                    tv_cb_FileMask.Items.Add(cbb_Item);
                }
            }
        }

        /// <summary>
        /// Когда окно дерева становится видимым 
        /// надо обновить файловое дерево управляющего окна
        /// </summary>
        private void Window_IsVisibleChanged_1(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The handler fires on hiding as well; only becoming visible does work.
            if (this.Visibility == System.Windows.Visibility.Hidden) return;
            Common.WindowStyle.SetNoMinMaxButton(this); //Запрет кнопок минимизировать, увеличить
            OldTreeViewItem = null;

            cg_Files.SetCaptions(ts_NameSizeCreated.Translation);
            cg_Files.strMB = MainWindow.ts_Mb;
            cg_Files.strKB = MainWindow.ts_Kb;

            // Snapshot used by Cancel to undo any selection made while the dialog is open.
            SelectedDir.LastDir = SelectedDir.Dir;
            Activate();

            // The whole tree is rebuilt from scratch on every show, inside the action passed to
            // MivaRia.MyApp.RunInSameThread.
            tv_DirList.Items.Clear();
            //Действие по полному переопределению всех областей в которых есть какие-то директории
            MivaRia.MyApp.RunInSameThread( () => {
                //1. Логические диски
                TreeViewItem newItem = new TreeViewItem();
                newItem.Tag = sDrives;

                // Shared with the header's spin timer: setting TimerIsEnabled to false stops the
                // spinning at the timer's next tick.
                clTrigger TriggerDrive = new clTrigger();
                newItem.Header = CreateHeaderGrid(ts_Drives, new Action(delegate()
                {
                    // If a scan has finished, a rescan is started through w_Main and the branch is
                    // filled in its callback. Otherwise a 0.5 s timer polls the flag and fills the
                    // branch once when it turns true.
                    if (MainWindow.DrivesIsScanned) {
                        w_Main.ReadDrives(() => {
                            UpateDrivesView();
                            TriggerDrive.TimerIsEnabled = false;
                        });
                    }
                    else
                    {

                        DispatcherTimer dt = new DispatcherTimer();
                        dt.Interval = TimeSpan.FromSeconds(0.5);
                        dt.Tick += (s, e1) => {
                            if (MainWindow.DrivesIsScanned)
                            {
                                dt.Stop();
                                TriggerDrive.TimerIsEnabled = false;
                                UpateDrivesView();
                            }
                        };
                        dt.Start();
                    }
                }), TriggerDrive);

                tv_DirList.Items.Add(newItem);
                // While the first scan is still pending, a simulated click on the refresh image
                // starts the spinner and the polling. Otherwise the branch is filled at once from
                // the cached Drives list.
                if (!MainWindow.DrivesIsScanned)
                    RaiseMouseLBDownEvent(newItem);
                else
                    UpateDrivesView();

                //2. Сетевое окружение
                TreeViewItem netItem = new TreeViewItem();
                netItem.Tag = sNet;

                clTrigger TriggerNet = new clTrigger();
                netItem.Header = CreateHeaderGrid(ts_Network, new Action(delegate()
                {
                    if (MainWindow.NetworkIsScanned)
                    {
                        w_Main.ReadLocalNetShares(() => {
                            UpateNetView();
                            TriggerNet.TimerIsEnabled = false;
                        });
                    }
                    else {
                        DispatcherTimer dt = new DispatcherTimer();
                        dt.Interval = TimeSpan.FromSeconds(0.5);
                        dt.Tick += (s, e1) => {
                            if (MainWindow.NetworkIsScanned)
                            {
                                dt.Stop();
                                TriggerNet.TimerIsEnabled = false;
                                UpateNetView();
                            }
                        };
                        dt.Start();
                    }
                }), TriggerNet);

                tv_DirList.Items.Add(netItem);
                // Same rule as for drives, except that an already scanned network is filled
                // inline, the same way UpateNetView does it.
                if (MainWindow.NetworkIsScanned)
                {
                    foreach (MainWindow.clLocalNetShare LocalShare in MainWindow.w_Main.LocalShares)
                    {
                        TreeViewItem item1 = new TreeViewItem();
                        item1.Tag = LocalShare;
                        item1.Header = LocalShare.Name;
                        item1.Items.Add("*");
                        netItem.Items.Add(item1);
                    }
                }
                else
                    RaiseMouseLBDownEvent(netItem);

                //3. Обновить комбобокс типов фалйлов
                tv_cb_FileMask.SelectedIndex = 0;

                //Установить выбранный элемент в меню по данным из программы, с открытием всех папок подуровня
                if (tv_DirList.SelectedItem != null)
                    tv_cb_FileMask_SelectionChanged(null, null);
                
                // Builds the folder names from leaf to root. For C:\Music\Rock it adds "Rock",
                // "Music" and "C:\". The parent of "C:\" is null and its root does not start with
                // a backslash, so Dir1 becomes null and "Drives" is added last.
                List<string> FolderStruct = new List<string>();

                DirectoryInfo Dir1 = SelectedDir.Dir;
                while ((Dir1 != null) && (Dir1.Name != ""))
                {
                    FolderStruct.Add(Dir1.Name);
                    // For a UNC root, this adds the text between the leading two backslashes and
                    // the last backslash of the root path, then sNet. A root path of \\srv\music
                    // yields "srv", which is the name of the computer node.
                    if (Dir1.Parent == null && Dir1.Root.FullName.IndexOf("\\") == 0)
                    {
                        FolderStruct.Add(Dir1.Root.FullName.Substring(2, Dir1.Root.FullName.LastIndexOf('\\') - 2));
                        FolderStruct.Add(sNet);
                        break;
                    }
                    Dir1 = Dir1.Parent;
                }
                // A null Dir1 means the loop climbed past a local root. A null SelectedDir.Dir
                // also ends here and gives just "Drives".
                if (Dir1 == null) FolderStruct.Add(sDrives);

                int L = FolderStruct.Count;
                TreeViewItem curItem1 = null;
                TVItemsToOpen.Clear();
                // Walks the names from root to leaf, descending one tree level per name.
                for (int j = L - 1; j >= 0; j--)
                {

                    IEnumerable ListItems = curItem1 == null ? tv_DirList.Items.SourceCollection : curItem1.Items.SourceCollection;

                    foreach (object o1a in ListItems)
                    {
                        if (o1a is TreeViewItem)
                        {
                            TreeViewItem tvi1 = o1a as TreeViewItem;
                            // Key for each node: a root (Grid header) uses its Tag string, a drive
                            // uses DriveInfo.ToString(), which is its root name such as "C:\", and
                            // any other node uses its header text.
                            string sHeader = (tvi1.Header is Grid) ? tvi1.Tag as string : (tvi1.Tag is DriveInfo ? tvi1.Tag.ToString() : tvi1.Header.ToString());
                            if (FolderStruct[j].Equals(sHeader))
                            {
                                curItem1 = o1a as TreeViewItem;
                                break;
                            }
                        }
                    }
                    // curItem1 is null here only when no root matched. At deeper levels an
                    // unmatched name leaves curItem1 on the parent, which is expanded again and,
                    // at the last level, selected.
                    if (curItem1 == null) return;
                    // Expanding raises Expanded, whose handler reads the children from disk, so
                    // the next level can be searched.
                    curItem1.IsExpanded = true;
                    if (j == 0)
                    {
                        curItem1.IsSelected = true;
                        curItem1.BringIntoView();
                    }
                }
            } );
        }

        /// <summary>
        /// Кликает по картинке для обновления ветви
        /// </summary>
        /// <param name="tvi_Root"></param>
        private static void RaiseMouseLBDownEvent(TreeViewItem tvi_Root)
        {
            // Finds the first Image in a root header Grid and raises MouseLeftButtonDown on it.
            // This has the same effect as a user click: the spinner starts and the refresh action
            // runs. It needs a Grid header, which only root nodes have.
            Grid gr = tvi_Root.Header as Grid;
            foreach (UIElement ui in gr.Children)
            {
                if (ui is Image)
                {
                    Image im = ui as Image;
                    MouseButtonEventArgs newEventArgs = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left);
                    newEventArgs.RoutedEvent = MouseLeftButtonDownEvent;
                    im.RaiseEvent(newEventArgs);
                    break;
                }
            }
        }

        /// <summary>
        /// Rebuilds the Drives root's children from MainWindow.w_Main.Drives. A labelled drive
        /// shows as, for example, "C:\ (System)". Every drive gets a placeholder, so it can always
        /// be expanded.
        /// </summary>
        private void UpateDrivesView()
        {
            foreach (TreeViewItem tvi in tv_DirList.Items) {
                if(tvi.Tag is string && (tvi.Tag as string) == TreeViewDialog.sDrives) {
                    tvi.Items.Clear();
                    foreach(MainWindow.stDrive Drive in MainWindow.w_Main.Drives) {
                        TreeViewItem item1 = new TreeViewItem();
                        item1.Tag = Drive.Info;
                        string Name = Drive.Info.ToString();
                        if (Drive.Label != "")
                            Name = Name + " (" + Drive.Label + ")";
                        item1.Header = Name;
                        item1.Items.Add("*");
                        tvi.Items.Add(item1);
                    }
                    break;
                }            
            }
        }

        /// <summary>
        /// Rebuilds the Network root's children, one computer node per local share entry, each with
        /// a placeholder.
        /// </summary>
        private void UpateNetView()
        {
            foreach (TreeViewItem tvi in tv_DirList.Items)
            {
                if (tvi.Tag is string && (tvi.Tag as string) == TreeViewDialog.sNet)
                {
                    tvi.Items.Clear();
                    foreach (MainWindow.clLocalNetShare LocalShare in MainWindow.w_Main.LocalShares)
                    {
                        TreeViewItem item1 = new TreeViewItem();
                        item1.Tag = LocalShare;
                        item1.Header = LocalShare.Name;
                        item1.Items.Add("*");
                        tvi.Items.Add(item1);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// A reference type, so the refresh lambdas and the spin timer all see the same flag.
        /// </summary>
        private class clTrigger {
            public bool TimerIsEnabled = false;
        };

        /// <summary>
        /// Builds a 100 px header with a star-sized text column and a 15 px image column. A click
        /// spins the image once, raises the trigger and starts a 0.5 s timer. The timer spins it
        /// again on each tick while the trigger stays set, so the 0.5 s turns run back to back, and
        /// stops itself once the trigger is cleared. ActOnClick is called with no arguments, so it
        /// must take no parameters.
        /// </summary>
        private Grid CreateHeaderGrid(TransString HeaderName, Delegate ActOnClick, clTrigger Trig)
        {
            Grid gr_Header = new Grid();
            gr_Header.Width = 100;
            gr_Header.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            gr_Header.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(15, GridUnitType.Pixel) });
            TextBlock tx_HeaderName = new TextBlock() { Text = HeaderName.Translation };
            gr_Header.Children.Add(tx_HeaderName);
            Image im_Button = new Image() { ToolTip = ts_Clicktoupdatebranch.Translation };
            BitmapImage bi3 = new BitmapImage();
            bi3.BeginInit();
            bi3.UriSource = new Uri("update.png", UriKind.Relative);
            bi3.EndInit();
            im_Button.Source = bi3;
            Grid.SetColumn(im_Button, 1);

            Storyboard myStory = new Storyboard();
            DoubleAnimation da = new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(0.5)));
            RotateTransform rt = new RotateTransform();

            myStory.Children.Add(da);
            im_Button.RenderTransform = rt;
            im_Button.RenderTransformOrigin = new Point(0.5, 0.5);
            DispatcherTimer dt_WaitForUpdate = new DispatcherTimer();
            dt_WaitForUpdate.Interval = TimeSpan.FromSeconds(0.5);
            dt_WaitForUpdate.Tick += (s1, e1) => {
                if (Trig.TimerIsEnabled)
                    rt.BeginAnimation(RotateTransform.AngleProperty, da);
                else
                    dt_WaitForUpdate.Stop();
            };

            // Keeps the spin timer reachable through the header.
            gr_Header.Tag = dt_WaitForUpdate;
            im_Button.MouseLeftButtonDown += (s,e) => {
                rt.BeginAnimation(RotateTransform.AngleProperty, da);
                Trig.TimerIsEnabled = true;
                dt_WaitForUpdate.Start();
                if (ActOnClick != null)
                    ActOnClick.DynamicInvoke(new Object[] {});
            };
            gr_Header.Children.Add(im_Button);
            return gr_Header;
        }

        private void newItem_Selected(object sender, RoutedEventArgs e)
        {
            tv_cb_FileMask_SelectionChanged(null, null);
        }

        /// <summary>
        /// Keeps the first file with each name and removes later ones, comparing Name with
        /// case-sensitive ==. With masks "*.mp3;*.*", a.mp3 is found twice and the second copy is
        /// removed. mfCount is lowered on each removal so that both loops stay within range.
        /// </summary>
        private void Distinct(ref List<FileInfo> MatchingFiles)
        {
            //Убираем повторяющиеся файлы.
            int mfCount = MatchingFiles.Count;
            if (mfCount == 0) return;
            for (int i = 0; i < mfCount; i++)
            {
                string CurName = MatchingFiles[i].Name;
                int n = i + 1;
                while (n < mfCount)
                {
                    if (MatchingFiles[n].Name == CurName)
                    {
                        MatchingFiles.RemoveAt(n);
                        mfCount--;
                    }
                    else
                        n++;
                }
            }
        }

        /// <summary>
        /// Works on the passed instance and returns true only when a reread succeeds. It returns
        /// false for a null Dir (marked unread), a missing folder (flags unchanged), or, unless
        /// forced, a LastWriteTime equal to the last one read. Refresh is needed so that Exists and
        /// LastWriteTime reflect the disk now and not when the DirectoryInfo was created.
        /// </summary>
        public bool ReadFileList(ref stSelectedDirectory SelectedDir, bool AnyWayRefresh = false)
        {
            if (SelectedDir.Dir == null) { SelectedDir.IsFolderRead = false; return false; }
            SelectedDir.Dir.Refresh();
            if (!SelectedDir.Dir.Exists) return false;
            if (SelectedDir.Dir.LastWriteTime == SelectedDir.LastWriteTime && !AnyWayRefresh) return false;
            SelectedDir.LastWriteTime = SelectedDir.Dir.LastWriteTime;
            SelectedDir.IsFolderRead = false;
            SelectedDir.MatchingFiles.Clear();
            try
            {
                // Each ';'-separated pattern is listed separately and the results are joined. If
                // any listing throws, IsFolderRead stays false, while the files already added
                // remain in the list.
                string[] FMasks = SelectedDir.CurFileMask.Split(new char[] { ';' });
                foreach (string FMask in FMasks)
                    SelectedDir.MatchingFiles.AddRange(SelectedDir.Dir.GetFiles(FMask));

                Distinct(ref SelectedDir.MatchingFiles);
                SelectedDir.IsFolderRead = true;
            }
            catch {}
            return SelectedDir.IsFolderRead;
        }

        /// <summary>
        /// Runs on a mask change and on tree selection. Tags other than DriveInfo or DirectoryInfo,
        /// such as root or computer nodes, leave Dir null, so the grid shows the cannot-read row.
        /// </summary>
        private void tv_cb_FileMask_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tv_DirList.SelectedItem == null) return;
            TreeViewItem tvi = tv_DirList.SelectedItem as TreeViewItem;
            Object o = tvi.Tag;

            DirectoryInfo Dir = null;
            if (o is DriveInfo) Dir = (o as DriveInfo).RootDirectory;
            else if (o is DirectoryInfo) Dir = o as DirectoryInfo;

            while (cg_Files.Rows.Count != 0)
                cg_Files.DelLine(0);

            // Expects a selected ComboBoxItem whose Tag holds the mask string.
            SelectedDir.CurFileMask = (tv_cb_FileMask.SelectedItem as ComboBoxItem).Tag as string;
            SelectedDir.Dir = Dir;

            // Forces a reread even if the folder is unchanged. Each row holds name, length in
            // bytes and creation time, separated by newlines to match the three columns. The row's
            // Tag keeps the FileInfo for the OK handler.
            if (!ReadFileList(ref SelectedDir, true))
                cg_Files.InsertLine(ts_Cannotreadthecontentsofafolder.Translation);
            else
                foreach(var mf in SelectedDir.MatchingFiles)
                    cg_Files.InsertLine(mf.Name + "\n" + mf.Length + "\n" + mf.CreationTime.ToString()).Tag = mf;
            cg_Files.SynchronizeColWidths();
        }


        /// <summary>
        /// Сохранение выбранного состояния
        /// </summary>
        public class stSelectedDirectory
        {
            public DirectoryInfo Dir;
            /// <summary>
            /// Value of Dir saved on show, which Cancel restores.
            /// </summary>
            public DirectoryInfo LastDir;
            public bool IsFolderRead;
            public string CurFileMask
            {
                set { _CurFileMask = value; }
                get { return _CurFileMask; }
            }
            /// <summary>
            /// Starts at MinValue, so an unforced first read is never skipped as unchanged.
            /// </summary>
            public DateTime LastWriteTime = DateTime.MinValue;
            /// <summary>
            /// Default mask, used until a combo entry is chosen.
            /// </summary>
            private string _CurFileMask = "*.*";
            public List<FileInfo> MatchingFiles = new List<FileInfo>();
        }

        private void Window_Closing_1(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is cancelled and turned into Cancel, so the window is only hidden and can be
            // shown again.
            e.Cancel = true;
            b_ButtonDialog_Cancel_Click_1(sender, null);
        }

        /// <summary>
        /// Обработка изменения размера.
        /// </summary>
        private void Canvas_SizeChanged_1(object sender, SizeChangedEventArgs e)
        {
            Canvas cv = sender as Canvas;
            // Assumes a Canvas sender whose first child is a Grid, and stretches that Grid to the
            // new canvas size.
            Grid gr = cv.Children[0] as Grid;
            gr.Width = e.NewSize.Width;
            gr.Height = e.NewSize.Height;
        }

        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape acts like the Cancel button.
            if (e.Key == System.Windows.Input.Key.Escape)
                b_ButtonDialog_Cancel_Click_1(null,null);
        }

    }
}
