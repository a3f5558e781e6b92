/*
 * Panels for the main window: language switching, resize handling for the overlay canvas, and the
 * classes that build, track and prune the view panels. A clPanelGrid nests its CustomGrid under
 * MainGrid, a Canvas and InnerGrid, and CreateAndShowPanel then places MainGrid inside a view
 * pane, so the constructor must run first. clViewPanels keeps all panels in one list and finds the
 * current one through the clPanelGrid stored in InnerGrid.Tag. Each change of CurrentPG clears row
 * highlighting in every panel, except for the preview and playing rows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Xml.Linq;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using FDExtSrvdLib;
using MivaRia;
using System.Drawing.Imaging;
using EvveVex;



namespace FDMixer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Translatable texts shared by the panel code; being static, one set serves every
        /// MainWindow instance.
        /// </summary>
        static TransString ts_Configurationchanged = "#Configuration changed";
        static TransString ts_Saveconfigurationchanges = "#Save configuration changes?";
        static TransString ts_Deletestring = "#Delete string";
        static TransString ts_CantRunTrimEditor = "#Cannot run TrimEditor";
        static TransString ts_Warning = "#Warning";
        static TransString ts_ClearallcollectionAreYousure = "#Clear all collection. Are You sure?";
        static TransString ts_Refreshlist = "#Refresh list";
        static TransString ts_Allfiles = "#All files (*.*) |*.*";
        static TransString ts_Allsupportedimages = "#All supported images |";
        static TransString ts_Allsupportedvideoformats = "#All supported video formats |";
        static TransString ts_Allsupportedtypes = "#All supported types";
        static TransString ts_Confirmpaneldeleting = "#Confirm panel deleting";
        static TransString ts_DoYoureallywanttodelete = "#Do You really want to delete ";
        static TransString ts_collection = "#collection ";
        static TransString ts_directorywindow = "#directory window ";
        static TransString sMenuItem_AnotherName = "#Another name";
        static TransString sMenuItem_EnterName = "#Enter name";
        static TransString ts_Collections = "#Collections";
        static TransString ts_Directorypanels = "#Directory panels";
        static TransString ts_Nocollections = "#No collections";
        static TransString ts_Dirpanelsisnotdefined = "#Dir. panels is not defined";
        static TransString ts_Newcollection = "#Create collection...";
        static TransString ts_Newdirectorywindow = "#Open directory...";
        static TransString ts_Switchtopanel = "#Switch to panel";
        static TransString ts_Rename = "#Rename...";
        static TransString ts_Delete = "#Delete";
        static TransString ts_Changedirectory = "#Change directory";
        static TransString ts_Enterthenameofnewcollection = "#Enter the name of new collection:";
        static TransString ts_Nameofnewdirectorywindow = "#Name:";
        static TransString ts_Selectafolder = "#Select a folder:";
        static TransString ts_Entercollectionname = "#Enter collection name";
        static TransString ts_Enterthepathtoadirectory = "#Enter the correct path to a directory";
        static TransString ts_Videofiles = "#Video files";

        /// <summary>
        /// Handles every language menu item, not only one language: the language id comes from the
        /// item's Tag, and a failing SetTranslation is swallowed so the checkmarks and panel
        /// captions still update.
        /// </summary>
        public void mi_LangRus_Click(object sender, RoutedEventArgs e)
        {
            FuncTrace(true);
            // Quotes are stripped from the Tag; a Tag that is null or not a string makes Replace
            // throw before the try block is reached.
            string sLang = ((sender as MenuItem).Tag as string).Replace("\"", "");
            try
            {
                TranslationManager.SetTranslation(sLang);
            }
            catch (Exception)
            {
            }
            // The object cast makes this a reference comparison, so exactly the clicked item ends
            // up checked.
            foreach (MenuItem mi in mi_Lang.Items)
                mi.IsChecked = (object)mi == sender;

            // Each panel gets size units and column captions for its own type; only directory
            // panels have tb_Files, so it is touched only in the else branch.
            foreach (clPanelGrid pg in ViewPanels.Items)
            {
                UpdateMbKb(pg.CG);
                if (pg.PanType == PanelType.Collection)
                    pg.CG.SetCaptions(ts_CollectionColCaptions.Translation);
                else
                {
                    pg.CG.SetCaptions(ts_FileListColCaptions.Translation);
                    // A string kept in the header's Tag is written back as its text, so that text
                    // is not left replaced by a translated default.
                    if (pg.tb_Files.Tag != null)
                        pg.tb_Files.Text = pg.tb_Files.Tag as string;
                }
            }
            FuncTrace(false);
        }

        /// <summary>
        /// Tracing brackets the handler whether or not the overlay is visible.
        /// </summary>
        private void MainWin_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            FuncTrace(true);
            // Only while the overlay is shown: it is stretched to the window and tbl_MainWinCanv
            // is centred through its left and top margin, e.g. window 800x600 and text 200x40 give
            // margins of 300 and 280.
            if (MainWinCanv.Visibility == Visibility.Visible)
            {
                MainWinCanv.Height = ActualHeight;
                MainWinCanv.Width = ActualWidth;
                tbl_MainWinCanv.Margin = new Thickness((MainWinCanv.Width - tbl_MainWinCanv.ActualWidth) / 2, (MainWinCanv.Height - tbl_MainWinCanv.ActualHeight) / 2, 0, 0);
            }
            FuncTrace(false);
        }

        private void MainWin_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Flag that reports true once: reading SCValue returns the stored value and clears it,
        /// while Value reads without clearing. After Set(), SCValue gives true and then false.
        /// </summary>
        public class clSelfCleaningBool
        {
            public bool Value;
            public bool SCValue
            {
                get
                {
                    if (Value)
                    {
                        Value = false;
                        return true;
                    }
                    return false;
                }
                set { Value = value; }
            }
            public void Set()
            {
                Value = true;
            }
            public clSelfCleaningBool() { }
            public clSelfCleaningBool(bool StartValue)
            {
                Value = StartValue;
            }
        }

        /// <summary>
        /// Holds a property name with two values for comparison; nothing here fills or compares
        /// them.
        /// </summary>
        public class stDiffProperty
        {
            public string Name;
            public object Val1;
            public object Val2;
            public stDiffProperty() { }
        }

        /// <summary>
        /// Controls for one entry in the windows menu; the constructor only loads the Delete_G.png
        /// resource into b_Delete and aligns it right, and the other controls are created empty and
        /// unarranged.
        /// </summary>
        class clWindowsMenuGrid
        {
            public clPanelGrid PG;
            public PanelType PanType;
            public Grid gr_NewMenuItem = new Grid();
            public TextBlock tbl = new TextBlock();
            public TextBox tb = new TextBox();
            public Button b_OK = new Button();
            public Button b_Delete = new Button();
            public clWindowsMenuGrid()
            {
                BitmapImage bm_Del = new BitmapImage();
                bm_Del.BeginInit();
                bm_Del.UriSource = new Uri("pack://application:,,,/Delete_G.png", UriKind.Absolute);
                bm_Del.EndInit();
                Image imDel = new Image();
                imDel.Source = bm_Del;
                b_Delete.HorizontalAlignment = HorizontalAlignment.Right;
                b_Delete.Content = imDel;
            }
        }

        /// <summary>
        /// One view panel, laid out as MainGrid, then a Canvas, then InnerGrid, then the
        /// CustomGrid. For collection panels tb_Files and b_FolderTree stay null.
        /// </summary>
        public class clPanelGrid
        {
            public PanelType PanType;
            public TreeViewDialog.stSelectedDirectory SelectedDir;
            public CustomGrid CG;
            public TextBlock tb_Files;
            public Button b_FolderTree;
            public string PanName = "";
            public Grid MainGrid = new Grid();
            public Grid InnerGrid = new Grid();
            public MainWindow w_Main;
            public ViewSaveInfo VSI;

            /// <summary>
            /// Builds the view pane and inserts MainGrid into it. Any exception is traced and
            /// swallowed, so VSI may be left only partly set up. With DoNotShow the method returns
            /// before Show, and finally still closes the trace.
            /// </summary>
            public void CreateAndShowPanel(string sName, bool DoNotShow = false)
            {
                try
                {
                    MainWindow.FuncTrace(true);
                    VSI = AppViews.NewInfo<Grid>(null);
                    VSI.PositionPane = PanName = sName;
                    VSI.TitleVal = sName;
                    VSI.Create();
                    // Position is recorded under the collection or directory group; comparing the
                    // int casts is the same as comparing the enum values.
                    VSI.SetPosition(MainWindow.SaveInfo, (int)PanType == (int)MainWindow.PanelType.Collection ? awPanels.awCollection.ToString() : awPanels.awDirectory.ToString(), 1);
                    // Settings key is the type and the name with spaces made underscores, e.g. a
                    // Directory panel named "My Videos" gives "Directory_My_Videos".
                    VSI.SettingsStr = PanType.ToString() + "_" + sName.Replace(' ', '_');
                    (VSI.CreatedItem as Grid).Children.Add(MainGrid);
                    if (DoNotShow) return;
                    VSI.Show();
                }
                catch (Exception exc)
                {
                    MainWindow.Trace(MainWindow.DbgT.Exception, "NEW EXCEPTION:" + exc.Message);
                }
                finally
                {
                    MainWindow.FuncTrace(false);
                }
            }

            /// <summary>
            /// Wires the panel to handlers on the main window; CreateAndShowPanel must follow
            /// before the panel appears anywhere.
            /// </summary>
            public clPanelGrid(PanelType _Type, MainWindow _w_Main)
            {
                MainWindow.FuncTrace(true);
                PanType = _Type;
                w_Main = _w_Main;

                Canvas TmpCanvas = new Canvas();
                // Canvas size changes go to the main window's handler, which is expected to size
                // InnerGrid, since a Canvas does not stretch its children.
                TmpCanvas.SizeChanged += new SizeChangedEventHandler(w_Main.Canvas_SizeChanged_1);

                MainGrid.Children.Add(TmpCanvas);
                TmpCanvas.Children.Add(InnerGrid);

                CG = new CustomGrid();
                CG.strMB = ts_Mb;
                CG.strKB = ts_Kb;
                InnerGrid.Children.Add(CG);
                // This back-reference is how the mouse-down handler and SetCurrentPG(Grid) get
                // from a grid to its panel.
                InnerGrid.Tag = this;
                InnerGrid.PreviewMouseDown += new MouseButtonEventHandler(InnerGrid_PreviewMouseDown);

                CG.AutoSetRowColor = false;
                CG.AllowDrop = true;
                // Collection panels route drag-over and drop into main window handlers and share
                // the tvi_ContextMenu.
                if ((int)PanType == (int)PanelType.Collection)
                {
                    CG.actDragOver = w_Main.cg_Collection_DragOver;
                    CG.actDrop = w_Main.cg_Collection_Drop;

                    InnerGrid.Drop += new DragEventHandler(w_Main.gr_Collection_Drop);
                    InnerGrid.MouseLeftButtonUp += new MouseButtonEventHandler(w_Main.gr_Collection_MouseLeftButtonUp);
                    InnerGrid.ContextMenu = w_Main.tvi_ContextMenu;
                }

                // Directory panels get a 30-pixel header row holding tb_Files and the "..." folder
                // button, and the grid fills the star row below; collection panels define no rows,
                // so their grid fills InnerGrid.
                if (PanType == PanelType.Directory)
                {
                    InnerGrid.RowDefinitions.Add(new RowDefinition());
                    InnerGrid.RowDefinitions.Add(new RowDefinition());
                    InnerGrid.RowDefinitions[0].Height = new GridLength(30, GridUnitType.Pixel);
                    InnerGrid.RowDefinitions[1].Height = new GridLength(1.0, GridUnitType.Star);

                    tb_Files = new TextBlock();
                    tb_Files.FontWeight = FontWeights.Bold;
                    tb_Files.Trans().Text = ts_Videofiles;
                    tb_Files.HorizontalAlignment = HorizontalAlignment.Left;
                    tb_Files.VerticalAlignment = VerticalAlignment.Center;

                    b_FolderTree = new Button();
                    b_FolderTree.Content = "...";
                    b_FolderTree.HorizontalAlignment = HorizontalAlignment.Right;
                    b_FolderTree.VerticalAlignment = VerticalAlignment.Top;
                    b_FolderTree.Width = 38;
                    b_FolderTree.Height = 22;
                    b_FolderTree.FontWeight = FontWeights.Bold;
                    b_FolderTree.Click += new RoutedEventHandler(w_Main.b_FolderTree_Click);
                    Grid.SetRow(CG, 1);

                    InnerGrid.Children.Add(tb_Files);
                    InnerGrid.Children.Add(b_FolderTree);

                }

                MainWindow.FuncTrace(false);
            }

            /// <summary>
            /// Tunnelling preview event, so the current panel is set before any child control
            /// handles the click.
            /// </summary>
            void InnerGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
            {
                w_Main.ViewPanels.CurrentPG = ((sender as Grid).Tag as clPanelGrid);
            }
        }

        /// <summary>
        /// Registry of all open panels in creation order, with per-type indexing and tracking of
        /// the current panel.
        /// </summary>
        public class clViewPanels
        {
            MainWindow w_Main;
            clPanelGrid _CurrentPG;
            public List<clPanelGrid> Items = new List<clPanelGrid>();

            public clViewPanels(MainWindow _w_Main)
            {
                w_Main = _w_Main;
            }

            /// <summary>
            /// Walks the list by index and advances only on a kept entry, since Remove shifts the
            /// next item into the same slot. Entries without VSI are dropped uncounted, and entries
            /// whose pane grid still has children are kept. Any other entry has its VSI deleted and
            /// is counted. Example: [no VSI, live, empty pane] returns 1 and leaves [live].
            /// </summary>
            public int DeleteClosedPanels()
            {
                MainWindow.FuncTrace(true);
                int ii = 0;
                int res = 0;
                clPanelGrid pg;
                while (ii < Items.Count)
                    if (Items[ii].VSI == null)
                    {
                        pg = Items[ii];
                        Items.Remove(pg);
                    }
                    else if (Items[ii].VSI.CreatedItem != null && Items[ii].VSI.CreatedItem is Grid && (Items[ii].VSI.CreatedItem as Grid).Children.Count != 0)
                    {
                        ii++;
                    }
                    else
                    {
                        pg = Items[ii];
                        pg.VSI.Delete();
                        Items.Remove(pg);
                        res++;
                    }
                MainWindow.FuncTrace(false);
                return res;
            }

            /// <summary>
            /// Setting the panel, even the same one, clears row backgrounds in all panels except
            /// the current preview and playing rows; the new panel gets no highlight here.
            /// </summary>
            public clPanelGrid CurrentPG
            {
                get { return _CurrentPG; }
                set
                {
                    _CurrentPG = value;
                    int count, i_ndex2;
                    CustomGrid.stRow row;

                    foreach (clPanelGrid pg in Items)
                    {
                        count = pg.CG.Rows.Count;
                        for (i_ndex2 = 0; i_ndex2 < count; i_ndex2++)
                        {
                            row = pg.CG.Rows[i_ndex2];
                            if ((object)row != w_Main.CurPreviewObject && (object)row != w_Main.CurPlayingObject)
                                row.Background = null;
                        }
                    }
                }
            }

            /// <summary>
            /// Climbs from the row to its owner's parent Grid, which for panels is InnerGrid
            /// carrying the clPanelGrid in its Tag. A missing owner or parent returns null and
            /// leaves CurrentPG as it was.
            /// </summary>
            public clPanelGrid SetCurrentPG(CustomGrid.stRow Row)
            {
                if (Row.Owner == null) return null;
                if (Row.Owner.Parent == null) return null;
                // The inner overload already assigns CurrentPG, so the row clearing runs twice on
                // this path.
                CurrentPG = SetCurrentPG(Row.Owner.Parent as Grid);
                return CurrentPG;
            }
            public clPanelGrid SetCurrentPG(Grid gr)
            {
                // A Tag that is not a clPanelGrid sets CurrentPG to null, which still clears the
                // row backgrounds.
                if (gr.Tag == null) return null;
                CurrentPG = gr.Tag as clPanelGrid;
                return CurrentPG;
            }
            /// <summary>
            /// Dispatches on the runtime type; any other object returns null without touching
            /// CurrentPG.
            /// </summary>
            public clPanelGrid SetCurrentPG(object Obj)
            {
                if (Obj is CustomGrid.stRow) return SetCurrentPG(Obj as CustomGrid.stRow);
                else if (Obj is Grid) return SetCurrentPG(Obj as Grid);
                return null;
            }

            /// <summary>
            /// Index counts only panels of the given type, in list order: with Items [Dir, Coll,
            /// Dir], Index 1 for Directory returns the third item. Negative or too large indexes
            /// return null.
            /// </summary>
            clPanelGrid FindItemByIndex(int Index, PanelType panType)
            {
                int res = -1;
                foreach (clPanelGrid pg in Items)
                    if (pg.PanType == panType)
                    {
                        res++;
                        if (res == Index) return pg;
                    }
                return null;
            }

            /// <summary>
            /// Yields lazily, so changing Items while a caller is iterating makes List throw
            /// InvalidOperationException.
            /// </summary>
            public IEnumerable<clPanelGrid> Directories
            {
                get
                {
                    foreach (clPanelGrid pg in Items)
                        if (pg.PanType == PanelType.Directory)
                            yield return pg;
                }
            }

            public clPanelGrid GetDirectory(int Index)
            {
                return FindItemByIndex(Index, PanelType.Directory);
            }
            public clPanelGrid GetCollection(int Index)
            {
                return FindItemByIndex(Index, PanelType.Collection);
            }

            /// <summary>
            /// Linear count; CollectionsCount and DirListsCount recompute it on every access.
            /// </summary>
            int GetCountOfPanels(PanelType panType)
            {
                int res = 0;
                foreach (clPanelGrid pg in Items)
                    if (pg.PanType == panType)
                    {
                        res++;
                    }
                return res;
            }

            public int CollectionsCount
            {
                get
                {
                    return GetCountOfPanels(PanelType.Collection);
                }
            }

            public int DirListsCount
            {
                get
                {
                    return GetCountOfPanels(PanelType.Directory);
                }
            }
        }


    }
}
