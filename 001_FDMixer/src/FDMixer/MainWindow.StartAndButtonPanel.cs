/*
 * Builds the main window, runs its start-up and shutdown, and draws the button panel and the
 * directory panels' file lists. The constructor creates the helper objects, dialogs and timers. It
 * moves the panes written in XAML into docking views and shows a splash window. MainWin_Loaded
 * then reads the configuration, draws the button panel, fills every directory panel, picks a video
 * device and starts GPI polling, and it closes the splash whatever happens. The CurPlayingObject
 * and CurPreviewObject setters share one colouring state, which DrawButtonPanel reapplies after
 * every rebuild. Skins come from a Key=Value file, and drives and shares are scanned on a
 * background thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using EvveVex;
using MivaRia;
using Trinet.Networking;
using static MivaRia.ucCustomButton;

namespace FDMixer
{
    /// <summary>
    /// The window's start (constructor, Loaded, Closing), its dialogs and timers, the button panel,
    /// skins and the directory panels' file lists.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Stack depths handed to Trace for the kinds of messages.
        /// </summary>
        public static class DbgC
        {
            public const int Error = 3;
        }

        public CommonSettingsWindow w_CommonSettings;
        public SelectDeviceWindow w_SelectDevice;
        public SoundIndicator_ControlWindow w_si_ControlWindow;
        public QuestionWindow w_RenamePanel, w_NewFileList, w_NewCollection;
        /// <summary>
        /// Splash window shown at the end of the constructor and closed in MainWin_Loaded's finally
        /// block, so it goes away even when loading throws.
        /// </summary>
        FirstWindow w_FirstWindow;

        /// <summary>
        /// Timers built without an Interval keep DispatcherTimer's zero default until one is set;
        /// the constructor attaches Tick handlers only to dt_PreviewFile,
        /// dt_WaitForEndOfTransition, dt_RepeatAfter_E_Pending and MouseTimer.
        /// </summary>
        public DispatcherTimer dt_PreviewFile = new DispatcherTimer();
        public DispatcherTimer dt_Slider = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(200) };
        public DispatcherTimer dt_WaitForPreviewStarts = new DispatcherTimer();
        public DispatcherTimer dt_WaitForEndOfTransition = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(50) };
        public DispatcherTimer dt_RepeatAfter_E_Pending = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(500) };
        public DispatcherTimer dt_FailInputSwitch = new DispatcherTimer();
        public DispatcherTimer MouseTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(50) };

        public List<TransString> ShownMessages = new List<TransString>();
        public bool AllowSliderSet = true;
        public DateTime dtmLastShot, dtm_LastStart;
        public clSelfCleaningBool EnterPressed = new clSelfCleaningBool();
        clPlay Play;
        public clDraggedItem DraggedItem = new clDraggedItem();
        public int CollectionColCount, FileListColCount;
        /// <summary>
        /// false until the closing question is answered; null once it is (see mi_SaveConfig_Click).
        /// </summary>
        public bool? AnswerAboutSaveConfigIsReceived = false;
        /// <summary>
        /// Filled by SetDefaultSkinLayers in the constructor; DrawButtonPanel falls back to it
        /// whenever ButtonLayers is null, which is the case for the default skin.
        /// </summary>
        public List<stLayerDefinition> DefaultButtonLayers = new List<stLayerDefinition>();
        /// <summary>
        /// Either sDefaultSkin or the full path of the skin file last loaded successfully through
        /// the skin menu.
        /// </summary>
        public string CurrentSkin = sDefaultSkin;
        /// <summary>
        /// Caption colour for newly drawn buttons; null leaves each button's own caption colour.
        /// </summary>
        Brush SkinTextBrush;
        /// <summary>
        /// Buttons per row (columns) and number of rows that DrawButtonPanel lays out.
        /// </summary>
        public int m_ButtonsPerChain = DEFAULT_ButtonsPerChain, m_ButtonsChainsCount = DEFAULT_ButtonsChainsCount;
        /// <summary>
        /// Its position -1,-1 lies outside the 0-based slots DrawButtonPanel looks up, so no drawn
        /// button takes this entry.
        /// </summary>
        public clButtonProperty bp_b_Take;
        /// <summary>
        /// Both lists are replaced whole by the background scans rather than changed in place, so a
        /// reader sees either the old list or the new one.
        /// </summary>
        public List<stDrive> Drives = new List<stDrive>();
        public List<clLocalNetShare> LocalShares = new List<clLocalNetShare>();
        clObjectsColors ObjectsColors = new clObjectsColors();
        /// <summary>
        /// ColorObject compares against PlayingBrush by reference; any other non-null brush counts
        /// as preview.
        /// </summary>
        static Brush PlayingBrush = System.Windows.Media.Brushes.LightCoral, PreviewBrush = System.Windows.Media.Brushes.LightGreen;

        public MainWindow()
        {
            // Set before anything else, so the objects built below and SetPosToMainWinCenter can
            // reach the window through the static field.
            w_Main = this;
            InitializeComponent();
            windowHwnd = new WindowInteropHelper(this);
            CommandLineArgs = Environment.GetCommandLineArgs();
            SessionName = AppInfo.CmdArg(1);

            Movie = new clMovieFile();
            Playback = new clPlaybackLib(this);
            ButtonsCollection = new clButtonsCollection(this);
            ViewPanels = new clViewPanels(this);
            Play = new clPlay();
            bp_b_Take = new clButtonProperty() { w_Main = this, ButtonPosX = -1, ButtonPosY = -1 };
            GPILibrary = new SLGPILibrary(this);
            // GPI objects are only set up here; polling starts at the end of MainWin_Loaded and
            // stops in MainWin_Closing before the objects are closed.
            GPILibrary.InitGPIObjects();

            w_CommonSettings = new CommonSettingsWindow() { w_Main = this };
            w_SelectDevice = new SelectDeviceWindow();
            w_si_ControlWindow = new SoundIndicator_ControlWindow(null);
            w_RenamePanel = new QuestionWindow() { WinType = QuestionWindow.eWindowType.Rename };
            w_NewFileList = new QuestionWindow() { WinType = QuestionWindow.eWindowType.FileList };
            w_NewCollection = new QuestionWindow() { WinType = QuestionWindow.eWindowType.Collection };

            dt_PreviewFile.Tick += dt_PreviewFile_Tick;
            dt_WaitForEndOfTransition.Tick += WaitForEndOfTransitionTimer_Tick;
            dt_RepeatAfter_E_Pending.Tick += dt_RepeatAfter_E_Pending_Tick;
            MouseTimer.Tick += OnMouseTimedEvent;

            // One state for the shown Auto-take box and the one the configuration reads into.
            cb_AutoTake.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsChecked") { Source = cb_AutoTake_Hidden, Mode = BindingMode.TwoWay });
            tbl_Take.Trans().Text = ts_Take;
            cb_AutoTake.Trans().Text = ts_Autotake;
            tbl_MainWinCanv.Trans().Text = ts_Loading;

            // The window and its three fixed panes are EvveVex docking views; the pane contents
            // written in MainWindow.xaml move into them.
            dh_Panes.DockPanes.Add(NewPanes(600, new PaneProperties() { Name_ = awPanels.awButtonPanel.ToString(), Length = 650 },
                                                 new PaneProperties() { Name_ = awPanels.awCollection.ToString(), Length = 350 }));
            dh_Panes.DockPanes.Add(NewPanes(400, new PaneProperties() { Name_ = awPanels.awPreviewOut.ToString(), Length = 350 },
                                                 new PaneProperties() { Name_ = awPanels.awPreviewIn.ToString(), Length = 350 },
                                                 new PaneProperties() { Name_ = awPanels.awDirectory.ToString(), Length = 300 }));
            AppWindows.Instance.SetSaveInfo(this, SaveInfo);
            SaveInfo.MainWindow = true;
            PutIntoView(v1, gr_ButtonPane, ts_Buttons);
            PutIntoView(v2, gr_PreviewOutPane, ts_Outputsignal);
            PutIntoView(v3, gr_PreviewInPane, ts_Preview);

            // Runs before Loaded, so the first DrawButtonPanel has layers even when no skin file
            // is loaded.
            SetDefaultSkinLayers();

            w_FirstWindow = new FirstWindow();
            w_FirstWindow.Show();
        }

        /// <summary>
        /// Wraps the given panes in one parent entry of the given Length.
        /// </summary>
        static PaneProperties NewPanes(double Length, params PaneProperties[] Panes)
        {
            var p = new PaneProperties() { Length = Length };
            p.Panes.AddRange(Panes);
            return p;
        }

        /// <summary>
        /// Creates the view and keeps a title restored from saved state, falling back to the given
        /// one. A WPF element can have only one parent, so the content must leave its XAML panel
        /// before it joins the view's grid; adding it first would throw. The content's parent has
        /// to be a Panel and the view's item a Grid, or the casts give null and the call throws.
        /// </summary>
        static void PutIntoView(ViewSaveInfo v, FrameworkElement content, TransString title)
        {
            v.Create();
            if (v.Title.Val == null) v.SetTitle(title);
            (content.Parent as Panel).Children.Remove(content);
            (v.CreatedItem as Grid).Children.Add(content);
        }

        private void MainWin_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                FuncTrace(true);
                // The loading canvas is shown and sized for the time of loading; the finally block
                // collapses it again.
                MainWinCanv.Visibility = Visibility.Visible;
                MainWin_SizeChanged(this, null);

                // Panels left in the docking records by the last run are dropped; the
                // configuration file builds them again.
                ClearOldVSIs();
                OpenXMLResult res = ButtonsCollection.ReadXML();
                // Only oxr_OK counts as loaded; a result not named in the switch below shows no
                // message.
                ConfigLoaded = res == OpenXMLResult.oxr_OK;
                switch (res)
                {
                    case OpenXMLResult.oxr_FileNotFound: ShowMessageViaInoke(ts_Configurationfilenotfound); break;
                    case OpenXMLResult.oxr_ElemNotFound: ShowMessageViaInoke(ts_Wrongdatainconfigurationfile); break;
                    case OpenXMLResult.oxr_BadFormat: ShowMessageViaInoke(ts_Wrongformatofconfigurationfile); break;
                    case OpenXMLResult.oxr_InitFailed: ShowMessageViaInoke(ts_Errorreadingconfiguration); break;
                }
                if (!ConfigLoaded) FindSkinDirs("");
                ChangeSILocation(si_PreviewOutRegion, true);
                ChangeSILocation(si_PreviewRegion, true);

                // Drawn after ReadXML, so each grid slot finds the button properties the
                // configuration saved for its position.
                DrawButtonPanel(null, null);
                // Iterates over a copy, so the loop is not broken if the collection changes while
                // a panel is filled.
                foreach (clPanelGrid pg in ViewPanels.Directories.ToList())
                    Fill_tv_FileList(pg, true);

                // A device named in the configuration is chosen by ReadXML through the device
                // menu; otherwise the current (none) is checked now, which tells the user.
                XElement xSettings = ButtonsCollection.xdoc.Root.Element("Settings");
                string dev = xSettings == null ? null : (string)xSettings.Element("CurrentVideoOutDevice");
                if (!Playback.VideoOutDevices.Any(vd => vd.DeviceName == dev) && CheckAndInitCurVideoDevice(true))
                {
                    tbl_DeviceName.Text = Playback.CurrentVideoDevice.DeviceName;
                    Playback.StartOutputPreview();
                }

                // Runs after the panel is drawn, so the rescan sees every button property, the
                // Take entry included.
                GPILibrary.RescanButtonsGPIs();
                GPILibrary.dt_QueryGPIState.Start();
            }
            catch (Exception ex)
            {
                // Failures are only logged; the window still opens with whatever loaded before the
                // exception.
                Trace(DbgT.Exception, "NEW EXCEPTION:" + ex.Message);
            }
            finally
            {
                MainWinCanv.Visibility = Visibility.Collapsed;
                w_FirstWindow.Close();
                FuncTrace(false);
            }
        }

        private void MainWin_Closing(object sender, CancelEventArgs e)
        {
            // AnswerAboutSaveConfigIsReceived has three states. False means the question has not
            // been asked, so it is asked now. Null means it was answered, so closing goes on.
            // DoNotSave skips the question entirely. After the call, any value other than false
            // lets the close continue in the same pass.
            if (!DoNotSave && AnswerAboutSaveConfigIsReceived != null)
            {
                mi_SaveConfig_Click(this, null);
                // The question is pending: its answer closes the window again.
                if (AnswerAboutSaveConfigIsReceived == false)
                {
                    e.Cancel = true;
                    return;
                }
            }
            // Timers stop first, so no tick runs against the devices freed below.
            GPILibrary.dt_QueryGPIState.Stop();
            Playback.dt_PreviewOutput.Stop();
            dt_PreviewFile.Stop();
            // Device errors are caught and logged, so the GPI objects are still closed and the
            // window still closes.
            try
            {
                Playback.UnlockVideoDevice();
                Playback.FreeAnyDevices();
            }
            catch (Exception ex)
            {
                Trace(DbgT.Exception, "NEW EXCEPTION:" + ex.Message);
            }
            GPILibrary.CloseGPIObjects();
        }

        private void mi_Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #region Dialogs
        /// <summary>
        /// Created on first use and then kept; every get assigns w_Main again. The three dialog
        /// properties below follow the same pattern.
        /// </summary>
        public TreeViewDialog w_TreeViewDialog
        {
            get
            {
                if (_w_TreeViewDialog == null) _w_TreeViewDialog = new TreeViewDialog();
                _w_TreeViewDialog.w_Main = this;
                return _w_TreeViewDialog;
            }
        }

        public Window_ButtonDialog w_ButtonDialog
        {
            get
            {
                if (_w_ButtonDialog == null) _w_ButtonDialog = new Window_ButtonDialog();
                _w_ButtonDialog.w_Main = this;
                return _w_ButtonDialog;
            }
        }

        public ButtonLayoutDialog w_ButtonLayoutDialog
        {
            get
            {
                if (_w_ButtonLayoutDialog == null) _w_ButtonLayoutDialog = new ButtonLayoutDialog();
                _w_ButtonLayoutDialog.w_Main = this;
                return _w_ButtonLayoutDialog;
            }
        }

        public DragTextWindow w_DragTextWindow
        {
            get
            {
                if (_w_DragTextWindow == null) _w_DragTextWindow = new DragTextWindow();
                _w_DragTextWindow.w_Main = this;
                return _w_DragTextWindow;
            }
        }

        /// <summary>
        /// Places a dialog over the main window.
        /// </summary>
        void SetWindowPos(Window w)
        {
            SetPosToMainWinCenter(w);
        }

        /// <summary>
        /// A NaN Width or Height means automatic size, so the rendered size is used instead; that
        /// size is 0 before the window has been laid out. Example: the main window has Left 100 and
        /// ActualWidth 1200, and the dialog has Width 400, so Left = 100 + (1200 - 400) / 2 = 500.
        /// Top is computed the same way.
        /// </summary>
        public static void SetPosToMainWinCenter(Window w)
        {
            double width = double.IsNaN(w.Width) ? w.ActualWidth : w.Width;
            double height = double.IsNaN(w.Height) ? w.ActualHeight : w.Height;
            w.Left = w_Main.Left + (w_Main.ActualWidth - width) / 2;
            w.Top = w_Main.Top + (w_Main.ActualHeight - height) / 2;
        }

        private void mi_ButtonLayout_Click(object sender, RoutedEventArgs e)
        {
            TransProxy.RecursiveUpdate(w_ButtonLayoutDialog);
            // Owner keeps the modeless dialog above the main window and minimizes it along with
            // the main window.
            w_ButtonLayoutDialog.Owner = this;
            SetWindowPos(w_ButtonLayoutDialog);
            w_ButtonLayoutDialog.Show();
        }

        private void cm_BtnContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Every drawn button shares this one menu. PlacementTarget tells which button opened
            // it, and that button's Tag holds its clButtonProperty, which DrawButtonPanel sets for
            // saved entries.
            clButtonProperty bp = (cm_BtnContextMenu.PlacementTarget as FrameworkElement).Tag as clButtonProperty;
            mi_ButtonActive.Trans().Title = bp.ButtonEnabled ? ts_Makebuttoninactive : ts_Makebuttonactive;
            // A button without a source has nothing to play.
            mi_ButtonActive.IsEnabled = bp.Source != SourceType.NotSet;
        }

        private void mi_ButtonSettings_Click(object sender, RoutedEventArgs e)
        {
            TransProxy.RecursiveUpdate(w_ButtonDialog);
            w_ButtonDialog.Owner = this;
            w_ButtonDialog.Show();
        }

        private void mi_ButtonActive_Click(object sender, RoutedEventArgs e)
        {
            clButtonProperty bp = (cm_BtnContextMenu.PlacementTarget as FrameworkElement).Tag as clButtonProperty;
            // Hidden rather than Collapsed keeps the button's grid slot, so the other buttons do
            // not move.
            bp.ButtonEnabled = !bp.ButtonEnabled;
            bp.AffectedButton.Visibility = HideDisabledButtons && !bp.ButtonEnabled ? Visibility.Hidden : Visibility.Visible;
        }
        #endregion

        #region Objects on air and in preview
        public object CurPlayingObject
        {
            get { return _CurPlayingObject; }
            // The old object loses its colour, unless it is still in preview, in which case it
            // goes back to the preview brush. The new object always gets the on-air colour, even
            // when it is also the preview object. Example: button A is in preview and on air, then
            // B goes on air, so A turns back to green. Assigning the current value again only
            // recolours the object.
            set
            {
                object old = _CurPlayingObject;
                _CurPlayingObject = value;
                if (old != null && old != value)
                    ColorObject(old, old == _CurPreviewObject ? PreviewBrush : null);
                ColorObject(value, PlayingBrush);
            }
        }

        public object CurPreviewObject
        {
            get { return _CurPreviewObject; }
            // LastPreviewObject records the object being replaced. The old object is uncoloured
            // unless it is on air, and the new one gets the preview colour only when it is not on
            // air, so the on-air colour always wins.
            set
            {
                object old = _CurPreviewObject;
                LastPreviewObject = old;
                _CurPreviewObject = value;
                if (old != null && old != value && old != _CurPlayingObject)
                    ColorObject(old, null);
                if (value != _CurPlayingObject)
                    ColorObject(value, PreviewBrush);
            }
        }

        /// <summary>
        /// A custom button shows its on-air or preview background layer; rows and other controls
        /// take the brush. Null restores the object's own look.
        /// </summary>
        void ColorObject(object o, Brush b)
        {
            // A null brush sends custom buttons to ObjectsColors as well; only a non-null brush
            // switches a button's bottom layer.
            if (o is clCustomButton && b != null)
                (o as clCustomButton).BottomLayer = b == PlayingBrush ? LayerType.BgndPlay : LayerType.BgndSelect;
            else
                ObjectsColors.SetColor(o, b);
        }
        #endregion

        #region Button panel
        public bool HideDisabledButtons
        {
            get { return _HideDisabledButtons; }
            // Applies to every entry bound to a drawn button: each disabled button is hidden when
            // the flag is set and shown again when it is cleared.
            set
            {
                _HideDisabledButtons = value;
                foreach (clButtonProperty bp in ButtonsCollection.ButtonProperties)
                {
                    // Entries not bound to a drawn button are skipped.
                    if (bp.AffectedButton == null) continue;
                    bp.AffectedButton.Visibility = value && !bp.ButtonEnabled ? Visibility.Hidden : Visibility.Visible;
                    // Assigning Name to itself runs its setter again, so whatever that setter
                    // updates on the button is redone.
                    bp.Name = bp.Name;
                }
            }
        }
        bool _HideDisabledButtons;

        public double m_BtnPanelWidth
        {
            get { return _m_BtnPanelWidth; }
            // Zero or a negative value is stored but leaves the grid's size as it is. The same
            // holds for the height below.
            set { _m_BtnPanelWidth = value; if (value > 0) gr_ButtonPanel.Width = value; }
        }

        public double m_BtnPanelHeight
        {
            get { return _m_BtnPanelHeight; }
            set { _m_BtnPanelHeight = value; if (value > 0) gr_ButtonPanel.Height = value; }
        }

        /// <summary>
        /// Fills gr_ButtonPanel with m_ButtonsChainsCount rows of m_ButtonsPerChain buttons. A
        /// button sits at column 1+3x, row 1+3y (clButtonsCollection.AddButton reads the slot back
        /// from there); the two tracks after it and track 0 are the gaps. Each slot takes its
        /// saved properties, or new ones.
        /// </summary>
        public void DrawButtonPanel(object sender, RoutedEventArgs e)
        {
            try
            {
                FuncTrace(true);
                // The Take button's hotkey and GPI are an entry without a button in the list (the
                // key handler and the GPI poll take such an entry for Take).
                if (!ButtonsCollection.ButtonProperties.Contains(bp_b_Take))
                    ButtonsCollection.ButtonProperties.Add(bp_b_Take);
                // Old buttons are dropped; each property entry is bound again below to the new
                // button in its slot.
                gr_ButtonPanel.Children.Clear();
                gr_ButtonPanel.ColumnDefinitions.Clear();
                gr_ButtonPanel.RowDefinitions.Clear();
                // The grid has 1 + 3N tracks per axis: a 2-pixel leading gap, then for each button
                // a star-sized track and two 1-pixel gaps. Example: with 4 buttons per chain there
                // are 13 columns, and button x = 2 sits in column 1 + 3*2 = 7.
                gr_ButtonPanel.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2) });
                gr_ButtonPanel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(2) });
                for (int x = 0; x < m_ButtonsPerChain; x++)
                {
                    gr_ButtonPanel.ColumnDefinitions.Add(new ColumnDefinition());
                    gr_ButtonPanel.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1) });
                    gr_ButtonPanel.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1) });
                }
                for (int y = 0; y < m_ButtonsChainsCount; y++)
                {
                    gr_ButtonPanel.RowDefinitions.Add(new RowDefinition());
                    gr_ButtonPanel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1) });
                    gr_ButtonPanel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1) });
                }
                // A null ButtonLayers means the default skin.
                List<stLayerDefinition> layers = ButtonLayers ?? DefaultButtonLayers;
                for (int y = 0; y < m_ButtonsChainsCount; y++)
                    for (int x = 0; x < m_ButtonsPerChain; x++)
                    {
                        var b = new clCustomButton();
                        Grid.SetColumn(b, 1 + 3 * x);
                        Grid.SetRow(b, 1 + 3 * y);
                        gr_ButtonPanel.Children.Add(b);
                        b.LoadMultiplyFiles(layers);
                        if (SkinTextBrush != null) b.tb_Caption.Foreground = SkinTextBrush;
                        b.Click = button_Click;
                        b.MouseUp += button_MouseUp;
                        b.ContextMenu = cm_BtnContextMenu;

                        // A slot with saved properties reuses them; an empty slot gets a fresh
                        // entry from AddButton with the collection's tooltip settings.
                        clButtonProperty bp = ButtonsCollection.GetButtonPropertyByPos(x, y);
                        if (bp == null)
                        {
                            bp = ButtonsCollection.AddButton(b);
                            bp.w_Main = this;
                            bp.TooltipFlags = ButtonsCollection.ButtonsShowFlags;
                            bp.IsToolTipEnabled = ButtonsCollection.ShowTooltips;
                        }
                        else
                        {
                            b.Tag = bp;
                            bp.AffectedButton = b;
                        }
                        if (HideDisabledButtons && !bp.ButtonEnabled) b.Visibility = Visibility.Hidden;
                    }
                // Colours of the objects on air and in preview go onto the new buttons too.
                foreach (clButtonProperty bp in ButtonsCollection.ButtonProperties)
                {
                    if (bp.AffectedButton == null) continue;
                    // The stored objects still point to removed buttons. They are swapped for the
                    // new button whose Tag is the same property entry, and the fields are written
                    // directly so the removed button is not recoloured.
                    if (_CurPlayingObject is clCustomButton && (_CurPlayingObject as clCustomButton).Tag == bp) _CurPlayingObject = bp.AffectedButton;
                    if (_CurPreviewObject is clCustomButton && (_CurPreviewObject as clCustomButton).Tag == bp) _CurPreviewObject = bp.AffectedButton;
                }
                // Reassigning the same values leaves nothing to uncolour and colours the new
                // buttons. Preview goes first so that the on-air colour wins when one object is
                // both.
                CurPreviewObject = _CurPreviewObject;
                CurPlayingObject = _CurPlayingObject;
            }
            catch (Exception ex)
            {
                Trace(DbgT.Exception, "NEW EXCEPTION:" + ex.Message);
            }
            finally
            {
                FuncTrace(false);
            }
        }
        #endregion

        #region Skins
        /// <summary>
        /// Each name without ".png" must parse as a LayerType; SetDefaultSkinLayers uses Enum.Parse
        /// and throws otherwise. LoadSkinFile checks each skin file against this list as well.
        /// </summary>
        static readonly string[] SkinLayerFiles = { "Button.png", "ButtonDisabled.png", "BgndPlay.png", "BgndNormal.png", "BgndSelect.png", "BorderNormal.png", "BorderReject.png", "BorderAllow.png" };

        /// <summary>
        /// The default skin is built into the program (resources under Skins/Default/).
        /// </summary>
        void SetDefaultSkinLayers()
        {
            // Cleared first, so a second call does not add duplicates. Example: "BgndPlay.png"
            // becomes layer BgndPlay with path sDefaultSkin + "BgndPlay.png".
            DefaultButtonLayers.Clear();
            foreach (string f in SkinLayerFiles)
                DefaultButtonLayers.Add(new stLayerDefinition(sDefaultSkin + f, (LayerType)Enum.Parse(typeof(LayerType), Path.GetFileNameWithoutExtension(f))));
        }

        private void mi_SkinSelect_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            // Only the clicked item stays checked, so the skin items act like radio buttons.
            foreach (object o in mi_Skins.Items)
                if (o is MenuItem) (o as MenuItem).IsChecked = o == mi;
            if (mi.Tag is FileInfo)
            {
                // When loading fails, the current skin and the panel stay as they are and nothing
                // is redrawn.
                if (!LoadSkinFile(mi.Tag as FileInfo)) return;
                CurrentSkin = (mi.Tag as FileInfo).FullName;
            }
            else
            {
                CurrentSkin = sDefaultSkin;
                ButtonLayers = null;
                SkinTextBrush = null;
                gr_ButtonPanelUnderfloor.Background = null;
            }
            // Redrawing puts the chosen layers and caption colour on new buttons.
            DrawButtonPanel(null, null);
        }

        /// <summary>
        /// Reads a skin file (README, "Skin files"): lines "Key=Value", empty lines and lines
        /// starting with ';' are skipped. Keys are the eight layer names (Button, ButtonDisabled,
        /// BgndPlay, BgndNormal, BgndSelect, BorderNormal, BorderReject, BorderAllow), Background
        /// (a tile under the buttons) with file names relative to the skin file, and TextColor /
        /// BackgroundColor as #AARRGGBB or #RRGGBB. Every layer must be named. On success the
        /// layers become ButtonLayers; on failure the skin stays as it was and the user is told.
        /// </summary>
        public bool LoadSkinFile(FileInfo SkinFile)
        {
            TransString error = null;
            string detail = "";
            try
            {
                var layers = new List<stLayerDefinition>();
                Brush textBrush = null, background = null;
                string tile = null;
                foreach (string raw in File.ReadAllLines(SkinFile.FullName))
                {
                    string line = raw.Trim();
                    if (line == "" || line.StartsWith(";")) continue;
                    // A line without '=', or one starting with it, gives an empty key and ends
                    // with the wrong-format error. A line such as "Button=" has an empty value, so
                    // it fails the layer test and ends the same way.
                    int eq = line.IndexOf('=');
                    string key = eq > 0 ? line.Substring(0, eq).Trim() : "";
                    string value = eq > 0 ? line.Substring(eq + 1).Trim() : "";
                    LayerType lt;
                    if (key == "TextColor" || key == "BackgroundColor")
                    {
                        Brush br;
                        // ColorConverter also accepts named colours; any failure stops reading and
                        // reports the bad value. A key given twice keeps its last value.
                        try { br = new SolidColorBrush((Color)ColorConverter.ConvertFromString(value)); }
                        catch { error = ts_Colorformatnotsupported; detail = value; break; }
                        if (key == "TextColor") textBrush = br; else background = br;
                    }
                    else if (key == "Background")
                    {
                        // The path is relative to the skin file's folder; an absolute value is
                        // used as it is, because Path.Combine returns it unchanged.
                        tile = Path.Combine(SkinFile.DirectoryName, value);
                        if (!File.Exists(tile)) { error = ts_Backgroundtilefileisnotfound; detail = tile; break; }
                    }
                    else if (key != "" && Enum.TryParse(key, out lt) && lt != LayerType.NotDefined && value != "")
                    {
                        string file = Path.Combine(SkinFile.DirectoryName, value);
                        if (!File.Exists(file)) { error = ts_Layerfileisnotfound; detail = file; break; }
                        layers.Add(new stLayerDefinition(file, lt));
                    }
                    else { error = ts_Wrongformatofskinfile; detail = line; break; }
                }
                // Runs only when every line was accepted, and reports the first of the eight
                // layers that no line named.
                if (error == null)
                    foreach (string f in SkinLayerFiles)
                        if (!layers.Any(l => l.LrType.ToString() + ".png" == f)) { error = ts_Layerisnotdefined; detail = Path.GetFileNameWithoutExtension(f); break; }
                if (error == null)
                {
                    ButtonLayers = layers;
                    SkinTextBrush = textBrush;
                    // A Background tile replaces any BackgroundColor. The image repeats in 64 by
                    // 64 pixel cells without being stretched.
                    if (tile != null)
                        background = new ImageBrush(new BitmapImage(new Uri(tile, UriKind.Absolute)))
                        {
                            TileMode = TileMode.Tile,
                            Stretch = Stretch.None,
                            ViewportUnits = BrushMappingMode.Absolute,
                            Viewport = new Rect(0, 0, 64, 64)
                        };
                    // With neither key given this is null, which clears a tile left by the
                    // previous skin.
                    gr_ButtonPanelUnderfloor.Background = background;
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Covers unreadable files and images that fail to load; nothing has been assigned
                // yet in that case, because assignment starts only after every check passed.
                error = ts_Skinloaderror;
                detail = ex.Message;
            }
            ShowMessageViaInoke(error + ": " + detail, SkinFile.Name, null, true);
            return false;
        }
        #endregion

        #region Drives, network shares and directory panels
        /// <summary>
        /// Scans the drives in the background; after runs on the UI thread.
        /// </summary>
        public void ReadDrives(Action after)
        {
            MyApp.RunInBackground(new Action(() =>
            {
                var list = new List<stDrive>();
                foreach (DriveInfo di in DriveInfo.GetDrives())
                {
                    string label = "";
                    // IsReady or VolumeLabel can throw, for example for a drive that is not ready;
                    // that drive is still listed, with an empty label.
                    try { if (di.IsReady) label = di.VolumeLabel; }
                    catch { }
                    list.Add(new stDrive() { Info = di, Label = label });
                }
                // Written from the background thread; the after action reads the result once the
                // scan has ended.
                Drives = list;
                DrivesIsScanned = true;
            }), after);
        }

        /// <summary>
        /// Lists this computer's shared folders in the background; after runs on the UI thread.
        /// </summary>
        public void ReadLocalNetShares(Action after)
        {
            MyApp.RunInBackground(new Action(() =>
            {
                var list = new List<clLocalNetShare>();
                var share = new clLocalNetShare() { Name = Environment.MachineName };
                // A failure is logged, and the machine is then left out of the list because its
                // share list is empty or null. At most one entry, this machine, is listed.
                try { share.Shares = ShareCollection.LocalShares; }
                catch (Exception ex) { Trace(DbgT.Exception, "ReadLocalNetShares: " + ex.Message); }
                if (share.Shares != null && share.Shares.Count > 0) list.Add(share);
                LocalShares = list;
                NetworkIsScanned = true;
            }), after);
        }

        /// <summary>
        /// Lists the folder of a directory panel (Obj, or the current panel) in its grid, read
        /// again when AnyWayRefresh is set or the folder changed.
        /// </summary>
        public void Fill_tv_FileList(object Obj, bool AnyWayRefresh)
        {
            try
            {
                FuncTrace(true);
                // An Obj that is not a panel falls back to the current panel; non-directory panels
                // and panels without a chosen folder are left unchanged.
                clPanelGrid pg = Obj as clPanelGrid ?? ViewPanels.CurrentPG;
                if (pg == null || pg.PanType != PanelType.Directory || pg.SelectedDir == null) return;
                TreeViewDialog.stSelectedDirectory sd = pg.SelectedDir;
                // A property can't be passed by ref, so the value goes through a local;
                // ReadFileList fills it, and its MatchingFiles are listed below.
                w_TreeViewDialog.ReadFileList(ref sd, AnyWayRefresh);
                pg.CG.Clear();
                foreach (FileInfo fi in sd.MatchingFiles)
                    AddFileToCustomGrid(pg.CG, fi);
                pg.CG.SynchronizeColWidths();
                string s = sd.Dir.FullName + ": " + GetWordWithInflexion(sd.MatchingFiles.Count, "файл");
                pg.tb_Files.Text = s;
                pg.tb_Files.Tag = s;
            }
            catch (Exception ex)
            {
                Trace(DbgT.Exception, "NEW EXCEPTION:" + ex.Message);
            }
            finally
            {
                FuncTrace(false);
            }
        }

        /// <summary>
        /// In a directory panel with double-click-to-play set, a double click plays the row.
        /// </summary>
        private void item_MouseDoubleClick(CustomGrid.stRow Row, MouseButtonEventArgs e)
        {
            // IsChecked is a nullable bool, so an undetermined box counts as off.
            if (w_CommonSettings.cb_DblClickToPlay.IsChecked == true)
                button_Click(Row, null);
        }
        #endregion
    }
}
