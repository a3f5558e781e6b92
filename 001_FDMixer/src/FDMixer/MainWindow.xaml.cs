/*
 * Handles part of the main mixer window: saving the button configuration, seeking and playing the
 * file preview, the collection grid's context menu and external trim editor, the video output
 * device menu, building file-dialog filters from the movie library, and a reflection-based value
 * diff. The preview path runs through CurPreviewObject, which holds either a Button tagged with
 * clButtonProperty or a CustomGrid.stRow tagged with clRowOfCollection, plus Movie and the
 * dt_Slider and dt_PreviewFile timers. Slider moves are not applied right away; dt_Slider_Tick
 * does the seek. Device changes go through Playback: the device list is freed, rescanned and the
 * chosen device initialised.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Interop;
using System.Xml.Linq;
using MovieListLibraryLib;
using EvveVex;
using MivaRia;
using SoundIndicator = MivaRia.SoundIndicator;
using SLGPISERVERDLib;
using SLTOOLKITLib;
using System.Windows.Resources;
using SLTMPlaybackLib;
using SLTrimEditorLib;
using CustomGrid = MivaRia.CustomGrid;
using System.Windows.Forms;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using Color = System.Windows.Media.Color;
using ContextMenu = System.Windows.Controls.ContextMenu;
using Grid = System.Windows.Controls.Grid;
using ListBox = System.Windows.Controls.ListBox;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using Orientation = System.Windows.Controls.Orientation;
using TextBox = System.Windows.Controls.TextBox;
using ToolTip = System.Windows.Controls.ToolTip;
using CultureInfo = System.Globalization.CultureInfo;
using TextBlock = System.Windows.Controls.TextBlock;

namespace FDMixer
    {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
        {
        const int DEFAULT_ButtonsPerChain = 4, DEFAULT_ButtonsChainsCount = 3;
        public clViewPanels ViewPanels;
        public List<MivaRia.ucCustomButton.stLayerDefinition> ButtonLayers;
        static TransString ts_DefaultSkin = "#Default skin";
        public static string sDefaultSkin = "pack://application:,,,/Skins/Default/";
        static TransString ts_Wrongformatofskinfile = "#Wrong format of skin file";
        static TransString ts_Layerisnotdefined = "#Layer is not defined";
        static TransString ts_Layerfileisnotfound = "#Layer file is not found";
        static TransString ts_Backgroundtilefileisnotfound = "#Background tile file is not found";
        static TransString ts_Colorformatnotsupported = "#Color format not supported";
        static TransString ts_Skinloaderror = "#Skin load error";
        public static DbgT DefaultDebugTypes = DbgT.Exception;
        public bool bFirstRun = true;
        static WindowTypeInfo.Flags TypeFlags;
        /// <summary>
        /// One save record for this window, with three views registered under their awPanels names;
        /// each name also serves as PositionPane and SettingsStr, and mi_VideoDeviceChanged_Checked
        /// finds the output preview view by matching SettingsStr to
        /// awPanels.awPreviewOut.ToString().
        /// </summary>
        static WindowSaveInfo SaveInfo = new WindowSaveInfo<MainWindow>(null);
        static ViewSaveInfo v1 = new ViewSaveInfo<Grid>(awPanels.awButtonPanel.ToString(), SaveInfo) { PositionPane = awPanels.awButtonPanel.ToString(), SettingsStr = awPanels.awButtonPanel.ToString() };
        static ViewSaveInfo v2 = new ViewSaveInfo<Grid>(awPanels.awPreviewOut.ToString(), SaveInfo) { PositionPane = awPanels.awPreviewOut.ToString(), SettingsStr = awPanels.awPreviewOut.ToString() };
        static ViewSaveInfo v3 = new ViewSaveInfo<Grid>(awPanels.awPreviewIn.ToString(), SaveInfo) { PositionPane = awPanels.awPreviewIn.ToString(), SettingsStr = awPanels.awPreviewIn.ToString() };
        static public bool DoNotSave = false;
        bool ConfigLoaded;

        public clMovieFile Movie;
        public clPlaybackLib Playback;
        private static TransString ts_videoformats = "#video formats";
        private static TransString ts_images = "#images";
        /// <summary>
        /// Holds either a Button whose Tag is a clButtonProperty or a CustomGrid.stRow whose Tag is
        /// a clRowOfCollection; dt_Slider_Tick handles both cases and falls back to no marks for
        /// anything else.
        /// </summary>
        private object _CurPlayingObject;
        private object _CurPreviewObject;
        object LastPreviewObject = null;
        public bool IsSettingsChanged;
        DragTextWindow _w_DragTextWindow;
        static DefaultTraceListener DefTrace = new DefaultTraceListener();
        double si_DefaultHeight;
        public SLGPILibrary GPILibrary;
        static int ArrPos;
        static TransString ts_Buttons = "#Buttons";
        static TransString ts_Preview = "#Preview";
        static TransString ts_Outputsignal = "#Output signal";
        object WaitingForEndOfAnimation;
        DoubleAnimation myDoubleAnimation;
        static TransString ts_Loading = "#Loading...";
        static TransString ts_Error_LineInit = "#Error of line initialization: ";
        static TransString ts_Multichannel_Videomixer = "#Multichannel Videomixer";
        static TransString ts_Aboutprogram = "#About program";
        static TransString ts_Version = "#Version";
        static TransString ts_Allrightsreserved = "#All rights reserved";
        WindowInteropHelper windowHwnd;
        public static bool NetworkIsScanned;
        public static bool DrivesIsScanned;
        public static string SessionName;
        public String[] CommandLineArgs;
        public static MainWindow w_Main;
        ButtonLayoutDialog _w_ButtonLayoutDialog;
        Window_ButtonDialog _w_ButtonDialog;
        TreeViewDialog _w_TreeViewDialog;
       
        public clButtonsCollection ButtonsCollection;

        bool m_IsDragging = false;
        double m_MouseDragPosX;
        double m_MouseDragPosY;
        double _m_BtnPanelWidth;
        double _m_BtnPanelHeight;
        public bool m_WidthAndHeightFixed = false;
        static TransString ts_Wrongdatainconfigurationfile = "#Wrong data in configuration file";
        static TransString ts_Wrongformatofconfigurationfile = "#Wrong format of configuration file";
        static TransString ts_Configurationfilenotfound = "#Configuration file not found";
        static TransString ts_Errorreadingconfiguration = "#Error reading configuration";
        public static TransString ts_OutOfMemory = "#Out of memory";

        static TransString ts_Take = "#Take";
        static TransString ts_Autotake = "#Auto take";
        static TransString ts_Makebuttonactive = "#Make button active";
        static TransString ts_Makebuttoninactive = "#Make button inactive";

        DirectoryInfo LastSelectedDir;

        static FileInfo LogFile;
        static StreamWriter LogWrite;
        static bool LoggingUnavailable;

        static TransString ts_Image = "#Image";
        public static TransString ts_Mb = "#Mb";
        public static TransString ts_Kb = "#Kb";
        /// <summary>
        /// Twelve column captions joined by newlines for the collection grid, and three for the
        /// file list.
        /// </summary>
        static TransString ts_CollectionColCaptions = "#Name\nType\nFrame size\nFourCC\nFps\nDuration\nIn\nOut\nAspect\nAudio ch.\nSize\nDate";
        static TransString ts_FileListColCaptions = "#Name\nSize\nDate";
        double SliderStep;
        double SliderStepLen;
        static TransString ts_CannotInitVideodevice = "#Cannot init video device";
        static TransString ts_BecauseItNotDefined = "# because it is not defined";
        static TransString ts_BecauseItHasNoLicense = "# because it has no license";
        static TransString ts_Cannotopenfile = "#Cannot open file";
        static TransString ts_Hasnoavailablevideolines = "# has no available video lines";
        static TransString ts_Device = "#Device";
        static TransString ts_hasnolicenseforFDMixerapplication = "#has no license for FDMixer application";
        static TransString ts_SourceFileNotDefined = "#Source file is not defined";

        /// <summary>
        /// Rebuilds the whole configuration XML from the current buttons, panels and settings, then
        /// compares it with the loaded copy. It saves right away when auto-save is on or a menu
        /// item called it. Otherwise it asks only if something changed.
        /// AnswerAboutSaveConfigIsReceived ends as true when the question is settled, false while
        /// the dialog waits, and null once a dialog button was pressed and Close was called.
        /// </summary>
        private void mi_SaveConfig_Click(object sender, RoutedEventArgs e)
            {
            FuncTrace(true);
            // Drops the earlier built document so that the Add…ToXML calls below start from an
            // empty one.
            ButtonsCollection.xdoc = null;

            foreach (clButtonProperty cd in ButtonsCollection.ButtonProperties)
                {
                // Only properties bound to an on-screen button are written; unbound entries are
                // left out of the file.
                if (cd.AffectedButton != null)
                    {
                    ButtonsCollection.AddButtonToXML(cd);
                    }
                }
            ButtonsCollection.AddPanelPlacementToXML();
            ButtonsCollection.AddFilePanelsToXML();
            ButtonsCollection.AddSettingsToXML();
            // Both documents are serialised without formatting, so indentation differences do not
            // count as changes. Different lengths mean a change. Equal lengths are compared
            // character by character: "<a/>" and "<b/>" both have length 4 and differ at index 1,
            // so IsChanged becomes true.
            string m1 = ButtonsCollection.LoadedConfFile.ToString(SaveOptions.DisableFormatting);
            string m2 = ButtonsCollection.xdoc.ToString(SaveOptions.DisableFormatting);
            bool IsChanged = (m1.Length != m2.Length);
            if (!IsChanged)
                {
                for (int j = 0; j < m1.Length; j++)
                    {
                    if (m1[j] != m2[j])
                        {
                        IsChanged = true;
                        break;
                        }
                    }
                }
            // A MenuItem sender is an explicit save command and saves even when nothing changed;
            // other callers only save here with auto-save on.
            if (w_CommonSettings.AutoSave || sender is MenuItem)
                {
                ButtonsCollection.SaveXML();
                // The saved document becomes the new baseline, so the next comparison is made
                // against what is on disk.
                ButtonsCollection.LoadedConfFile = ButtonsCollection.xdoc;
                AnswerAboutSaveConfigIsReceived = true;
                }
            else if (IsChanged)
                {
                // Yes saves and then closes; No closes without saving. Both set the flag to null
                // before Close, so the closing code can tell that the user answered.
                var db = new DialogBox(ts_Configurationchanged.Translation, ts_Saveconfigurationchanges.Translation, this)
                   {
                    Buttons = MessageBoxButton.YesNo,
                    OK_Pressed = () =>
                        {
                        ButtonsCollection.SaveXML();
                        AnswerAboutSaveConfigIsReceived = null;
                        Close();
                        },
                    Cancel_Pressed = () =>
                        {
                        AnswerAboutSaveConfigIsReceived = null;
                        Close();
                        }
                   };
                // False marks the question as pending until one of the dialog buttons runs.
                AnswerAboutSaveConfigIsReceived = false;
                db.Topmost = true;
                db.ShowInTaskbar = true;
                // The dialog is shown through MyApp.RunInSameThread, and any exception from
                // ShowDialog is swallowed so that the close path goes on.
                MyApp.RunInSameThread(new Action(() =>
                    {
                    try
                        {
                        db.ShowDialog();
                        }
                    catch
                        {
                        }
                    }));
                }
            else AnswerAboutSaveConfigIsReceived = true;
            FuncTrace(false);
            }

        /// <summary>
        /// Turns every user move of the preview slider into a whole-frame step and defers the
        /// actual seek to dt_Slider_Tick. AllowSliderSet is cleared while this handler sets the
        /// slider itself, so the nested ValueChanged returns at once instead of stepping again.
        /// </summary>
        private void Slider_ValueChanged_1(object sender, RoutedPropertyChangedEventArgs<double> e)
            {
            try
                {
                FuncTrace(true);
                if (!AllowSliderSet) return;

                // A change smaller than one is widened to a full step in the same direction. Old
                // 10, new 10.4 gives Diff -0.4, so Diff becomes +1 and the slider is set to 11.
                // Old 10, new 9.7 gives Diff 0.3 and the slider is set to 9.
                double Diff = e.OldValue - e.NewValue;
                if (Math.Abs(Diff) < 1)
                    {
                    Diff = Diff > 0 ? -1 : 1;
                    AllowSliderSet = false;
                    sld_PreviewSlider.Value = Math.Round(e.OldValue + Diff);
                    AllowSliderSet = true;
                    }
                Trace(DbgT.AppOperation, "Слайдер: новое значение {0}", 1, sld_PreviewSlider.Value);
                // A null Tag marks a user-driven change. Code that sets a non-null Tag before
                // moving the slider skips the seek for that one change; the Tag is then cleared.
                // Removing the handler before adding it keeps exactly one Tick handler attached.
                if (sld_PreviewSlider.Tag == null)
                    {
                    dt_Slider.Tick -= dt_Slider_Tick;
                    dt_Slider.Tick += dt_Slider_Tick;
                    dt_Slider.Start();
                    }
                sld_PreviewSlider.Tag = null;
                }
            catch (Exception exc)
                {
                Trace(DbgT.Exception, "NEW EXCEPTION:" + exc.Message);
                }
            finally
                {
                FuncTrace(false);
                }
            }

        /// <summary>
        /// Stops itself, so each slider burst gives a single seek. It picks the marks of the
        /// current preview object, updates the play/pause figure and moves the movie to a shot
        /// counted from the slider minimum, then draws that shot if it can be fetched.
        /// </summary>
        private void dt_Slider_Tick(object sender, EventArgs e)
            {
            FuncTrace(true);
            dt_Slider.Stop();
            clFileMarks m = null;
            if (CurPreviewObject is Button)
                {
                clButtonProperty p = ((CurPreviewObject as Button).Tag as clButtonProperty);
                m = p.Marks;
                }
            if (CurPreviewObject is CustomGrid.stRow)
                {
                clRowOfCollection p = (CurPreviewObject as CustomGrid.stRow).Tag as clRowOfCollection;
                if (p != null) m = p.Marks;
                }
            // The figure shows Wait while the playback timer runs and Play while it is stopped.
            if (dt_PreviewFile.IsEnabled)
                {
                ucss_PlayPause.Figure = ucServerStatus.FigureType.Wait;
                }
            else
                {
                ucss_PlayPause.Figure = ucServerStatus.FigureType.Play;
                }
            // The shot index is relative to the slider's minimum: with Minimum 100 and Value 150,
            // shot 50 is requested, clipped by the marks if any.
            Movie.GoToShotNumber((int) sld_PreviewSlider.Value - (int) sld_PreviewSlider.Minimum, m);
            BitmapSource b;
            bool bOK = Movie.GetCurShot(out b);
            if (bOK)
                {
                DrawPreviewFrame(img_PreviewFile, b, Movie.movie.CurrentShot, true);
                }
            FuncTrace(false);
            }

        /// <summary>
        /// Toggles preview playback. In the Repeat state, which StopVideoTimer sets when the last
        /// shot was reached, CurPreviewObject is cleared first and the same object is passed to
        /// VideoReaction again before the timer starts.
        /// </summary>
        private void b_PreviewPlay_Click_1(object sender, RoutedEventArgs e)
            {
            FuncTrace(true);
            if (dt_PreviewFile.IsEnabled)
                {
                StopVideoTimer();
                }
            else
                {
                if (ucss_PlayPause.Figure == ucServerStatus.FigureType.Repeat)
                    {
                    object To = CurPreviewObject;
                    CurPreviewObject = null;
                    VideoReaction(To, true);
                    }
                StartVideoTimer();
                }
            FuncTrace(false);
            }

        /// <summary>
        /// Runs the preview timer every 10 ms. dtmLastShot is reset to DateTime.MinValue so that
        /// the first tick starts timing afresh.
        /// </summary>
        void StartVideoTimer()
            {
            dt_PreviewFile.Interval = TimeSpan.FromMilliseconds(10);
            dtmLastShot = new DateTime();
            dt_PreviewFile.Start();
            ucss_PlayPause.Figure = ucServerStatus.FigureType.Wait;
            }

        /// <summary>
        /// Shows Repeat when playback stopped on the last shot (CurrentShot equal to
        /// _durationShots), otherwise Play. With no movie loaded the figure is left as it is.
        /// </summary>
        public void StopVideoTimer()
            {
            dt_PreviewFile.Stop();
            if (Movie.movie != null)
                {
                if (Movie.movie.CurrentShot == Movie.m_Movie_Info._durationShots)
                    {
                    ucss_PlayPause.Figure = ucServerStatus.FigureType.Repeat;
                    }
                else
                    {
                    ucss_PlayPause.Figure = ucServerStatus.FigureType.Play;
                    }
                }
            }

        /// <summary>
        /// Sets up the collection grid's context menu. On Directory panels the menu is closed and
        /// the event marked handled. The code relies on item order: item 0 is the delete entry and
        /// item 2 is enabled only when the grid has rows.
        /// </summary>
        private void tvi_ContextMenu_Opened_1(object sender, RoutedEventArgs e)
            {
            try
                {
                FuncTrace(true);
                if (ViewPanels.CurrentPG.PanType == PanelType.Directory)
                    {
                    tvi_ContextMenu.IsOpen = false;
                    e.Handled = true;
                    return;
                    }
                MenuItem mi = tvi_ContextMenu.Items[0] as MenuItem;
                MenuItem mi3 = tvi_ContextMenu.Items[2] as MenuItem;
                // Delete and trim editor start disabled, and the delete header is reset to the
                // plain text so that file names from earlier openings do not pile up.
                mi.IsEnabled = mi_TrimEditor.IsEnabled = false;
                mi.Header = ts_Deletestring;
                mi3.IsEnabled = (ViewPanels.CurrentPG.CG.Rows.Count != 0);

                // Only the row under the mouse pointer enables both entries. Its file name is
                // appended to the delete header, and the row is stored in mi_TrimEditor.Tag for
                // mi_TrimEditor_Click.
                foreach (CustomGrid.stRow r in ViewPanels.CurrentPG.CG.Rows)
                    {
                    if (r.IsMouseOver)
                        {
                        mi.IsEnabled = mi_TrimEditor.IsEnabled = true;
                        clRowOfCollection rc = r.Tag as clRowOfCollection;
                        mi_TrimEditor.Tag = rc;
                        mi.Header += " " + new FileInfo(rc.sFullName).Name;
                        Trace(DbgT.AppOperation, "tvi_ContextMenu_Opened_1: row.sFullName", 1, rc.sFullName);
                        break;
                        }
                    }
                }
            catch (Exception exc)
                {
                Trace(DbgT.Exception, "NEW EXCEPTION:" + exc.Message);
                }
            finally
                {
                FuncTrace(false);
                }
            }

        /// <summary>
        /// Opens the external trim editor for a button's file or a collection row's file. In and
        /// Out marks are passed by reference, so the editor writes the edited values straight back
        /// into the marks.
        /// </summary>
        private void mi_TrimEditor_Click(object sender, RoutedEventArgs e)
            {
            bool Started = false;
            try
                {
                FuncTrace(true);
                var tEditor = new SLTrimEditorAdapterClass();
                // LCID 127 is the invariant culture; a language is passed to the editor only for a
                // specific culture.
                if (CultureInfo.CurrentCulture.LCID != 127)
                    {
                    tEditor.SetLanguage(CultureInfo.CurrentCulture.LCID);
                    }

                // Started is set only after the adapter is created, so only a failure to create or
                // configure the editor shows a message box; later failures are only traced.
                Started = true;
                // A context menu opened on a Button has that button as PlacementTarget; otherwise
                // the row is taken from the Tag set in tvi_ContextMenu_Opened_1.
                var btn = ((((sender as MenuItem).Parent as ContextMenu).PlacementTarget)) as Button;
                if (btn != null)
                    {
                    clButtonProperty bp = btn.Tag as clButtonProperty;
                    // Empty marks get an Out of 2^31, that is 2147483648, before the editor opens,
                    // so the editor receives a non-empty range.
                    if (bp.Marks.IsEmpty)
                        {
                        bp.Marks.Out = Math.Pow(2,31);
                        }
                    tEditor.ShowTrimEditor(SLTEFileType.SLTE_FT_FILE, (int)(windowHwnd.Handle), bp.FileName, ref bp.Marks.In,
                                           ref bp.Marks.Out);
                    bp.Name = bp.Name;
                    }
                else
                    {
                    clRowOfCollection rc = mi_TrimEditor.Tag as clRowOfCollection;
                    tEditor.ShowTrimEditor(SLTEFileType.SLTE_FT_FILE, (int)(windowHwnd.Handle), rc.sFullName, ref rc.Marks.In,
                                           ref rc.Marks.Out);
                    // Clearing IsGotInfo and restarting the view update makes the grid read the
                    // row's info again with the new marks.
                    rc.IsGotInfo = false;
                    StartUpdatingCollectionView();
                    }
                }
            catch (Exception exc)
                {
                if (!Started) MessageBox.Show(ts_CantRunTrimEditor + " (" + exc.Message + ")");
                Trace(DbgT.Exception, "mi_TrimEditor_Click ", 1, exc.Message);
                }
            finally
                {
                FuncTrace(false);
                }
            }

        /// <summary>
        /// Walks from the clicked item up through its ContextMenu and Popup to the grid cell the
        /// menu was opened on. The cell's stColAndRow tag gives the row number to delete; an
        /// untagged cell does nothing.
        /// </summary>
        private void MenuItem_Click_5(object sender, RoutedEventArgs e)
            {
            Grid gr = (((((sender as MenuItem).Parent as ContextMenu).Parent) as Popup).PlacementTarget) as Grid;
            if (gr.Tag == null) return;
            int num = ((gr.Tag as CustomGrid.stColAndRow).Row).RowNum;
            ViewPanels.CurrentPG.CG.DelLine(num);
            }
        
        /// <summary>
        /// Asks before clearing the current panel's grid. OK is bound to the Clear method of the
        /// grid that is current when this runs, so switching panels before answering does not
        /// change which grid is cleared. The dialog is shown non-modally through the dispatcher.
        /// </summary>
        private void mi_ClearCollection_Click(object sender, RoutedEventArgs e)
            {
            DialogBox dbox = new DialogBox(ts_Warning, ts_ClearallcollectionAreYousure);
            dbox.Owner = this;
            dbox.OK_Pressed = ViewPanels.CurrentPG.CG.Clear;
            Application.Current.Dispatcher.BeginInvoke((Action) (() =>
                    {
                    FuncTrace(true);
                    dbox.Show();
                    FuncTrace(false);
                    }));
            }

        /// <summary>
        /// Fills the video devices submenu. A mouse press with the menu already filled returns at
        /// once; a null sender, as from mi_Click, forces a rebuild. Devices are scanned only when
        /// the device list is empty.
        /// </summary>
        public void MenuItem_PreviewMouseDown_1(object sender, MouseButtonEventArgs e)
            {
            try
                {
                FuncTrace(true);
                if (mi_VideoDevices.Items.Count != 0 && sender != null) return;
                if (w_Main.Playback.VideoOutDevices.Count == 0)
                    {
                    Playback.FindDevices();
                    }
                mi_VideoDevices.Items.Clear();
                bool IsSoftwareDeviceAdded = false;
                foreach (stVideoDevice cd in Playback.VideoOutDevices)
                    {
                    if (cd.IsValid)
                        {
                        // A separator goes in front of a hardware device that follows a software
                        // one, which splits the menu into groups. The check IndexOf > 0 keeps the
                        // first entry from getting a separator.
                        if (IsSoftwareDeviceAdded && !cd.IsSoftwareDevice && Playback.VideoOutDevices.IndexOf(cd) > 0)
                            {
                            var sep = new Separator();
                            mi_VideoDevices.Items.Add(sep);
                            }
                        IsSoftwareDeviceAdded = cd.IsSoftwareDevice;
                        var mi = new MenuItem();
                        mi.Header = cd.DeviceName;
                        mi.Tag = cd;
                        mi.IsCheckable = true;
                        mi_VideoDevices.Items.Add(mi);
                        // The current device is found by name and checked before the Checked
                        // handler is attached, so this initial check does not trigger a device
                        // switch.
                        if (Playback.CurrentVideoDevice != null && Playback.CurrentVideoDevice.DeviceName == cd.DeviceName)
                            {
                            mi.IsChecked = true;
                            }
                        mi.AddHandler(MenuItem.CheckedEvent, new RoutedEventHandler(mi_VideoDeviceChanged_Checked));
                        }
                    }
                var mi1 = new MenuItem();
                mi1.Trans().Title = ts_Refreshlist;
                mi1.Click += mi_Click;
                mi_VideoDevices.Items.Add(mi1);
                }
            catch (Exception exc)
                {
                Trace(DbgT.Exception, "NEW EXCEPTION:" + exc.Message);
                }
            finally
                {
                FuncTrace(false);
                }
            }

        /// <summary>
        /// Refresh: stops the output preview, empties the device list so that the rebuild rescans,
        /// then rebuilds the menu. With more than two items, checking the first device raises
        /// mi_VideoDeviceChanged_Checked and switches to it; the preview timer is then restarted.
        /// </summary>
        void mi_Click(object sender, RoutedEventArgs e)
            {
            FuncTrace(true);
            Playback.dt_PreviewOutput.Stop();
            w_Main.Playback.VideoOutDevices.Clear();
            MenuItem_PreviewMouseDown_1(null, null);
            if (mi_VideoDevices.Items.Count > 2)
                {
                (mi_VideoDevices.Items[0] as MenuItem).IsChecked = true;
                }
            Playback.dt_PreviewOutput.Start();
            FuncTrace(false);
            }

        /// <summary>
        /// Switches output to the device of the checked item. The old device is unlocked and all
        /// devices freed, the list is rescanned, the output preview view is renamed, and playback
        /// state is reset so that nothing counts as prepared or shown. If
        /// CheckAndInitCurVideoDevice fails, the item is unchecked again.
        /// </summary>
        public void mi_VideoDeviceChanged_Checked(object sender, RoutedEventArgs e)
            {
            FuncTrace(true);
            ShownMessages.Clear();
            Playback.dt_PreviewOutput.Stop();
            Playback.UnlockVideoDevice();
            // The device object comes from the menu item before the list is cleared and rescanned,
            // so CurrentVideoDevice keeps the object from the earlier scan.
            Playback.CurrentVideoDevice = (sender as MenuItem).Tag as stVideoDevice;
            // Only one device stays checked. Unchecking raises Unchecked, not Checked, so this
            // loop does not run the handler again.
            foreach (var mi in mi_VideoDevices.Items)
                {
                MenuItem m = mi as MenuItem;
                if (m != null && m.IsChecked && m != sender)
                    {
                    m.IsChecked = false;
                    }
                }
            Playback.FreeAnyDevices();
            Playback.VideoOutDevices.Clear();
            Playback.FindDevices();
            foreach (var v in AppViews.Instance.Saves)
                {
                if (v.WindowInfo.MainWindow && v.SettingsStr == awPanels.awPreviewOut.ToString())
                    {
                    // Установка имени окна предварительного просмотра такая же, как имя Device
                    v.SetTitle(Playback.CurrentVideoDevice.DeviceName);
                    break;
                    }
                }
            // Resetting both video markers and the current objects makes the next take or preview
            // load its content onto the new device from scratch.
            Playback.PreparedVideo = Playback.LastShownVideo = VideoTypes.lv_NoVideo;
            CurPlayingObject = null;
            CurPreviewObject = null;
            if (CheckAndInitCurVideoDevice(true))
                {
                tbl_DeviceName.Text = Playback.CurrentVideoDevice.DeviceName;
                Playback.StartOutputPreview();
                }
            else
                {
                (sender as MenuItem).IsChecked = false;
                }
            FuncTrace(false);
            }

        /// <summary>
        /// Compares two objects of the same runtime type member by member through reflection and
        /// lists the public fields and properties whose values differ. It returns null when the
        /// types differ. Values are compared by GetHashCode only: 5 and 7 as Int32 have different
        /// hashes and are listed, while two different values with equal hashes are not. A null
        /// value throws inside the try, and that member is skipped.
        /// </summary>
        public List<stDiffProperty> GetDifferentProperties(Object o1, Object o2)
            {
            Type type1 = o1.GetType();
            Type type2 = o2.GetType();
            if (type1 != type2) return null;
            MemberInfo[] members1 = type1.GetMembers();
            List<stDiffProperty> diff = new List<stDiffProperty>();
            foreach (MemberInfo m in members1)
                {
                if (m.MemberType == MemberTypes.Field || m.MemberType == MemberTypes.Property)
                    {
                    stDiffProperty d = new stDiffProperty();
                    d.Name = m.Name;
                    if (m.MemberType == MemberTypes.Property)
                        {
                        d.Val1 = type1.GetProperty(m.Name).GetGetMethod().Invoke(o1, null);
                        d.Val2 = type1.GetProperty(m.Name).GetGetMethod().Invoke(o2, null);
                        }
                    if (m.MemberType == MemberTypes.Field)
                        {
                        d.Val1 = type1.GetField(m.Name).GetValue(o1);
                        d.Val2 = type1.GetField(m.Name).GetValue(o2);
                        }
                    try
                        {
                        if (d.Val1.GetHashCode() != d.Val2.GetHashCode())
                            {
                            diff.Add(d);
                            }
                        }
                    catch
                        {
                        }
                    }
                }
            return diff;
            }

        /// <summary>
        /// Merges the video and image filter lists into one dialog filter list. A failed video
        /// lookup falls back to a single "All files" entry, and a failed image lookup to an empty
        /// list. When both lists carry a summary entry, a combined "all supported types" entry is
        /// put in front, the image summary goes second and the video summary third.
        /// </summary>
        public List<string> GetAllMediaFilters()
            {
            FuncTrace(true);
            List<string> lsWithoutStream = w_Main.GetMediaFilters(false) ?? new List<string>(new string[] {ts_Allfiles});
            List<string> lsImages = w_Main.GetMediaFilters(true) ?? new List<string>();
            if (lsImages.Count > 1)
                {
                string sImages = lsImages[0];
                if (lsWithoutStream.Count > 1)
                    {
                    lsWithoutStream.Insert(1, sImages);
                    // The image patterns are the text after the image summary's first '|' and are
                    // appended to the video summary. Then the label before the first '|' is
                    // replaced. Example: "V|*.avi" and "I|*.png" give "V|*.avi;*.png", then
                    // ts_Allsupportedtypes + "|*.avi;*.png".
                    string sAllSupType = lsWithoutStream[0] + ";" + sImages.Remove(0, sImages.IndexOf("|") + 1);
                    sAllSupType = ts_Allsupportedtypes + sAllSupType.Remove(0, sAllSupType.IndexOf("|"));
                    lsWithoutStream.Insert(0, sAllSupType);
                    }
                else
                    {
                    // With no more than one video entry there is nothing to combine, so the image
                    // summary is just appended.
                    lsWithoutStream.Add(sImages);
                    }
                }
            FuncTrace(false);
            return lsWithoutStream;
            }

        /// <summary>
        /// Asks the movie creator's ISLTMMovieFilter for its filters: one string for images, an
        /// array of strings for all other types. It returns null if that call fails or returns
        /// nothing. Otherwise the list holds a summary entry, then "All files", then one
        /// "description|pattern" entry per pair. An exception after that returns whatever had been
        /// collected so far.
        /// </summary>
        public List<string> GetMediaFilters(bool Images = false)
            {
            List<string> Returned = new List<string>(new string[] {ts_Allfiles});
            try
                {
                FuncTrace(true);
                bool OK = true;
                var pVideoMovieFilter = (ISLTMMovieFilter) Movie.MovieCreator;
                string[] afilters = null;
                string sfilter = "";
                try
                    {
                    if (Images)
                        {
                        sfilter = pVideoMovieFilter.GetFilters(SLTMMovieType.MT_IMAGE) as string;
                        afilters = new string[] {sfilter};
                        }
                    else
                        {
                        afilters = pVideoMovieFilter.GetFilters(SLTMMovieType.MT_NONE) as string[];
                        }
                    }
                catch
                    {
                    OK = false;
                    }
                if (afilters == null) OK = false;
                if (OK)
                    {
                    string sFiltersList = "";
                    foreach (string f in afilters)
                        {
                        string s = f;
                        // Split parts are taken in pairs; an odd trailing part has no partner and
                        // is dropped. "AVI (*.avi)|*.avi|MP4 (*.mp4)|*.mp4" gives two entries.
                        string[] sArr = f.Split(new char[] {'|'});
                        int nLen = sArr.Count();
                        for (int j = 0; j < nLen - 1; j += 2)
                            {
                            Returned.Add(sArr[j] + "|" + sArr[j + 1]);
                            }
                        // Collects the text inside each pair of parentheses, joined by ';'. The
                        // example above gives "*.avi;*.mp4", which the summary label is then
                        // prefixed to.
                        while (true)
                            {
                            int i1 = s.IndexOf("(");
                            if (i1 == -1) break;
                            int i2 = s.IndexOf(")");
                            // A ';' is added only between items, never at the start and never
                            // twice in a row.
                            if (sFiltersList != "" && sFiltersList[sFiltersList.Length - 1] != ';')
                                {
                                sFiltersList += ';';
                                }

                            sFiltersList += s.Substring(i1 + 1, i2 - i1 - 1);
                            s = s.Substring(i2 + 1);
                            }
                        }
                    string s1 = Images ? ts_Allsupportedimages : ts_Allsupportedvideoformats;
                    Returned.Insert(0, s1 + sFiltersList);
                    }
                else return null;
                return Returned;
                }
            catch (Exception e)
                {
                Trace(DbgT.Exception, "NEW EXCEPTION:" + e.Message);
                }
            finally
                {
                FuncTrace(false);
                }
            return Returned;
            }

        /// <summary>
        /// Reuses the single control window for the clicked sound indicator. Each click replaces
        /// the indicator it works on and its OK callback, refreshes its translated texts, and shows
        /// it non-modally.
        /// </summary>
        public void si_PreviewOutRegion_MouseDown(object sender, MouseButtonEventArgs e)
            {
            FuncTrace(true);
            SoundIndicator si = sender as SoundIndicator;
            w_si_ControlWindow.si_Worked = si;
            w_si_ControlWindow.OK_Pressed = ChangeSILocation;
            TransProxy.RecursiveUpdate(w_si_ControlWindow);
            w_si_ControlWindow.Show();
            FuncTrace(false);
            }
        }
    }
