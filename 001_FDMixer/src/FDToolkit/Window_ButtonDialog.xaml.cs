/*
 * Edits the properties of one mixer button in a window that is hidden rather than closed, so the
 * same instance is reused. Each time the window becomes visible, it reads the clButtonProperty
 * tagged on the button targeted by the main window's context menu and loads that into the
 * controls. On OK it validates the input and writes everything back; Cancel, Escape or closing
 * only hide it. TestRepeatsOfControl compares a hotkey or GPI choice with the other buttons and
 * reports a conflict through the shared static ToolTip, whose open state is its result. The
 * ProgramChange, UserInput and AllowSelectReaction flags keep handlers from reacting to changes
 * made by code.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using MivaRia.ucCustomButton;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Globalization;
using EvveVex;

namespace FDToolkit
{
    /// <summary>
    /// Логика взаимодействия с окном Window_ButtonDialog.xaml
    /// </summary>
    public partial class Window_ButtonDialog : Window
    {
        /// <summary>
        /// Builds, in code, a popup made of an arrow polygon and a bordered four-row text grid.
        /// Setting Sender places the popup to the right of that element and aims the arrow at its
        /// middle. The popup closes on a mouse press or on losing focus, and StaysOpen false also
        /// closes it on clicks outside.
        /// </summary>
        class clAttentionToolTipGrid
        {
            public Popup AttPopup;
            public Grid MainGrid;
            public Grid InnerGrid;
            TextBlock tb_OverlappingObject;
            TextBlock tb_ButtonName;
            Polygon TriangleLeftArrow;

            public string sOverlappingObject { set { tb_OverlappingObject.Text = value; } }
            public string sButtonName { set { tb_ButtonName.Text = value; } }
            /// <summary>
            /// The arrow tip is moved to half the target's ActualHeight. For a target 40 high, H is
            /// 20 and the points are (0,20), (50,30), (50,45), closing back at (0,20). Before
            /// layout ActualHeight is 0, so the tip sits at the top.
            /// </summary>
            public FrameworkElement Sender
            {
                set
                {
                    AttPopup.PlacementTarget = value;
                    TriangleLeftArrow.Points.Clear();
                    double H = value.ActualHeight / 2;
                    TriangleLeftArrow.Points.Add(new Point(0, H));
                    TriangleLeftArrow.Points.Add(new Point(50, H + 10));
                    TriangleLeftArrow.Points.Add(new Point(50, H + 25));
                    TriangleLeftArrow.Points.Add(new Point(0, H));
                }
            }

            public clAttentionToolTipGrid()
            {
                AttPopup = new Popup();
                MainGrid = new Grid();
                InnerGrid = new Grid();
                tb_OverlappingObject = new TextBlock();
                tb_ButtonName = new TextBlock();
                TriangleLeftArrow = new Polygon();

                // The four rows hold, in order, the heading, the overlapping object, the fixed
                // phrase and the bold button name, matching the Grid.SetRow calls below.
                for (int i = 0; i < 4; i++) InnerGrid.RowDefinitions.Add(new RowDefinition());
                TextBlock Attention = new TextBlock();
                TextBlock AlredyUsedForButton = new TextBlock();
                Attention.HorizontalAlignment = tb_OverlappingObject.HorizontalAlignment = AlredyUsedForButton.HorizontalAlignment = tb_ButtonName.HorizontalAlignment = HorizontalAlignment.Center;
                Attention.Margin = tb_OverlappingObject.Margin = AlredyUsedForButton.Margin = tb_ButtonName.Margin = new Thickness(3);
                Attention.Trans().Text = ts_Attention;
                AlredyUsedForButton.Trans().Text = ts_alreadyusedforbutton;
                Grid.SetRow(Attention, 0);
                Grid.SetRow(tb_OverlappingObject, 1);
                Grid.SetRow(AlredyUsedForButton, 2);
                Grid.SetRow(tb_ButtonName, 3);
                tb_ButtonName.FontWeight = FontWeights.Bold;
                InnerGrid.Children.Add(Attention);
                InnerGrid.Children.Add(tb_OverlappingObject);
                InnerGrid.Children.Add(AlredyUsedForButton);
                InnerGrid.Children.Add(tb_ButtonName);

                // Two star-height rows and two columns are added; column 0 is then fixed at 50 so
                // that it exactly fits the arrow, whose x values run from 0 to 50.
                for (int i = 0; i < 2; i++)
                {
                    MainGrid.RowDefinitions.Add(new RowDefinition());
                    MainGrid.RowDefinitions[i].Height = new GridLength(1, GridUnitType.Star);
                    MainGrid.ColumnDefinitions.Add(new ColumnDefinition());
                }
                MainGrid.ColumnDefinitions[0].Width = new GridLength(50);
                TriangleLeftArrow.Stroke = Brushes.Magenta;
                TriangleLeftArrow.StrokeThickness = 2;
                TriangleLeftArrow.Fill = Brushes.Magenta;
                TriangleLeftArrow.FillRule = FillRule.EvenOdd;
                // These starting points only give the arrow a shape until Sender is assigned,
                // which clears and replaces them.
                TriangleLeftArrow.Points.Add(new Point(0, 0));
                TriangleLeftArrow.Points.Add(new Point(50, 10));
                TriangleLeftArrow.Points.Add(new Point(50, 30));
                TriangleLeftArrow.Points.Add(new Point(0, 0));
                TriangleLeftArrow.HorizontalAlignment = HorizontalAlignment.Right;
                TriangleLeftArrow.VerticalAlignment = VerticalAlignment.Top;
                MainGrid.Background = null;
                Grid.SetColumn(TriangleLeftArrow, 0);
                MainGrid.Children.Add(TriangleLeftArrow);
                Border b = new Border();
                b.BorderBrush = Brushes.Magenta;
                b.BorderThickness = new Thickness(5);
                b.CornerRadius = new CornerRadius(4);
                b.Child = InnerGrid;
                Grid.SetColumn(b, 1);
                Grid.SetRowSpan(b, 3);
                MainGrid.Children.Add(b);

                // Transparency is needed so that the area around the arrow, where MainGrid has no
                // background, shows what lies underneath.
                AttPopup.AllowsTransparency = true;
                AttPopup.Child = MainGrid;
                AttPopup.Placement = PlacementMode.Right;
                AttPopup.StaysOpen = false;
                AttPopup.MouseDown += AttPopup_MouseDown;
                AttPopup.LostFocus += AttPopup_LostFocus;
            }

            void AttPopup_LostFocus(object sender, RoutedEventArgs e) { AttPopup.IsOpen = false; }

            void AttPopup_MouseDown(object sender, MouseButtonEventArgs e) { AttPopup.IsOpen = false; }
        }

        public static TransString ts_Hotkey = "#Hot key";
        static TransString ts_alreadyusedfor = "#is already used for";
        static TransString ts_button_Genetive = "#button";
        static TransString ts_Filenameisnotspecified = "#File name is not specified";
        static TransString ts_Specifiedisnotexist = "#Specified file is not exist";
        static TransString ts_Notallthefieldsarefilledin = "#Not all the fields are filled in";
        static TransString ts_Videosourceisnotspecified = "#Video source is not specified";
        static TransString ts_Audiosourceisnotspecified = "#Audio source is not specified";
        static TransString ts_Selectanotherhotkey = "#Select another hotkey";
        static TransString ts_SelectanotherGPI = "#Select another GPI";
        static TransString ts_Select = "#Select";
        static TransString ts_Problemswithactivevideodevice = "#Problems with active video device";
        static TransString ts_Notabletointerviewvideodevice = "#Not able to interview video device";
        static TransString ts_Notdefined = "#<Not defined>";
        static TransString ts_Line = "# (line ";
        static TransString ts_UsingofreservedbuttonF1isnotallowed = "#Using of reserved button F1 is not allowed";
        static TransString ts_GPIevent = "#GPI-event ";
        static TransString ts_Suchkeycombination = "#Such key combination";
        static TransString ts_Keycombination = "#Key combination ";
        static TransString ts_Attention = "#Attention!";
        static TransString ts_alreadyusedforbutton = "#already used for button";
        /// <summary>
        /// Compared with the hotkey box text on focus, so that this placeholder is cleared before
        /// the user types.
        /// </summary>
        public TransString sDefText = Window_ButtonDialog.ts_Hotkey;
        /// <summary>
        /// Shared by every instance. ShowAttentionToolTip fills and opens it, TestRepeatsOfControl
        /// returns its IsOpen state, and the OK handler reuses its Content as the message text.
        /// </summary>
        public static ToolTip tt = new ToolTip { Foreground = Brushes.Purple, Placement = PlacementMode.Bottom };
        clCustomButton sbut_SampleTooltip = new clCustomButton(null) { VerticalAlignment = VerticalAlignment.Center };
        static TransString ts_disabled = "# (disabled)";
        /// <summary>
        /// While false, GPI selection changes run no conflict check; it stays false while the lists
        /// are refilled on showing the window.
        /// </summary>
        public bool AllowSelectReaction = false;
        private List<string> lFilters = null;
        /// <summary>
        /// Kept as a field so that FileName survives between calls of Button_Click_1, which may
        /// also set it from the text box without showing the dialog.
        /// </summary>
        OpenFileDialog ofd = new OpenFileDialog();
        /// <summary>
        /// Set around code-driven changes to the video list so that its SelectionChanged handler
        /// does not check the video radio button.
        /// </summary>
        bool ProgramChange = false;
        /// <summary>
        /// Cleared while the slider writes the volume text so that tb_Volume_TextChanged_1 does not
        /// feed the value back into the slider.
        /// </summary>
        bool UserInput = true;
        clAttentionToolTipGrid AttentionToolTipGrid = new clAttentionToolTipGrid();
        public MainWindow w_Main;
        public clButtonProperty bprop;
        /// <summary>
        /// Working copy of the button's hotkey; it is copied into bprop only on OK, so Cancel
        /// discards edits.
        /// </summary>
        public clHotKey HotKey;

        ImageSource NoSound;
        ImageSource SoundPresent;
        /// <summary>
        /// NaN means the mute button holds no saved volume; any other value is what the next mute
        /// click restores.
        /// </summary>
        double LastValue;

        public Window_ButtonDialog()
        {
            InitializeComponent();
            new WPFTranslation(this);

            // Starts hidden; wbd_IsVisibleChanged does all loading when the window is later shown.
            Visibility = Visibility.Hidden;

            BitmapImage bmp = new BitmapImage();
            bmp.BeginInit();
            bmp.UriSource = new System.Uri("pack://application:,,,/NoSound.png", System.UriKind.Absolute);
            bmp.EndInit();
            NoSound = bmp;

            bmp = new BitmapImage();
            bmp.BeginInit();
            bmp.UriSource = new System.Uri("pack://application:,,,/SoundPresent.png", System.UriKind.Absolute);
            bmp.EndInit();
            SoundPresent = bmp;

            img_Mute.Stretch = Stretch.Fill;
        }

        /// <summary>
        /// Validation runs in a fixed order. A file source needs a non-empty path to an existing
        /// file. A video source needs a selected line, and an audio line only when the audio list
        /// has entries. After that come the hotkey and GPI conflicts. Any failure returns with the
        /// window open and bprop untouched.
        /// </summary>
        private void b_ButtonDialog_OK_Click(object sender, RoutedEventArgs e)
        {
            if (wbd_rb_FileSelected.IsChecked.Value)
            {
                if (wbd_tb_FileName.Text == "")
                {
                    MessageBox.Show(ts_Filenameisnotspecified.Translation, ts_Notallthefieldsarefilledin.Translation);
                    return;
                }
                if (!File.Exists(wbd_tb_FileName.Text))
                {
                    MessageBox.Show(ts_Specifiedisnotexist.Translation, ts_Videosourceisnotspecified.Translation);
                    return;
                }
            }
            else
            {
                if (wbd_cb_VideoDevices.SelectedItem == null)
                {
                    MessageBox.Show(ts_Videosourceisnotspecified.Translation, ts_Notallthefieldsarefilledin.Translation);
                    return;
                }
                if (wbd_cb_AudioDevices.SelectedItem == null && wbd_cb_AudioDevices.Items.Count != 0)
                {
                    MessageBox.Show(ts_Audiosourceisnotspecified.Translation, ts_Notallthefieldsarefilledin.Translation);
                    return;
                }
            }

            // tt.Content was just set by ShowAttentionToolTip inside the test, so it serves as the
            // message body.
            if (TestRepeatsOfControl(tb_Hotkey)) { MessageBox.Show(tt.Content as string, ts_Selectanotherhotkey.Translation); return; }
            if (TestRepeatsOfControl(wbd_cb_GPIEvents)) { MessageBox.Show(tt.Content as string, ts_SelectanotherGPI.Translation); return; }

            bprop.Name = wbd_ButtonName.Text;
            bprop.AlwaysShowName = !wbd_cb_HideName.IsChecked.Value;
            // Stays NotSet when neither radio button is checked; ButtonEnabled is derived from
            // this further down.
            bprop.Source = SourceType.NotSet;
            if (wbd_rb_FileSelected.IsChecked.Value) bprop.Source = SourceType.File;
            if (wbd_rb_VideoSelected.IsChecked.Value) bprop.Source = SourceType.VideoIn;
            bprop.FileName = wbd_tb_FileName.Text;
            // With no keys chosen, modifiers are cleared so that a lone modifier is not stored as
            // a hotkey.
            if (HotKey.HotKeys.Count == 0) HotKey.ModKeys = ModifierKeys.None;
            bprop.HotKey.CopyFrom(HotKey);
            // The slider minimum is stored as negative infinity; the load step maps it back to the
            // minimum.
            bprop.VolumeDb = sld_Volume.Value > sld_Volume.Minimum ? sld_Volume.Value : double.NegativeInfinity;
            if (wbd_cb_VideoDevices.SelectedItem != null)
                bprop.VideoLine = w_Main.Playback.CurrentVideoDevice.GetVLineByName(wbd_cb_VideoDevices.SelectedItem as string);
            if (wbd_cb_AudioDevices.SelectedItem != null)
                bprop.SoundLine = (wbd_cb_AudioDevices.SelectedItem as ComboBoxItem).Tag as stSoundLineInfo;
            // The else belongs to the inner if. The "not defined" entry is a plain string, not a
            // ComboBoxItem, so choosing it stores an empty GPI name. With no selection at all,
            // GPIObjName keeps its old value.
            if (wbd_cb_GPIEvents.SelectedItem != null) 
                if (wbd_cb_GPIEvents.SelectedItem is ComboBoxItem)
                    bprop.GPIObjName = (wbd_cb_GPIEvents.SelectedItem as ComboBoxItem).Content as string;
                else
                    bprop.GPIObjName = "";
            w_Main.GPILibrary.RescanButtonsGPIs();
            bprop.ButtonEnabled = !(bprop.Source == SourceType.NotSet);
            bprop.Descr = tb_Desription.Text;
            Hide();
        }

        private void wbd_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) 
        {
            // Hiding closes both the popup and the tooltip. Loading happens only when the window
            // becomes visible with the main window set.
            if (w_Main == null || Visibility != Visibility.Visible)
            {
                AttentionToolTipGrid.AttPopup.IsOpen = false;
                tt.IsOpen = false;
                return;
            }

            MainWindow.SetPosToMainWinCenter(this);
            Common.WindowStyle.SetNoMinMaxButton(this);
            LastValue = Double.NaN;
            AllowSelectReaction = false;
            // The edited button is taken from the context menu's PlacementTarget, so the window
            // has to be opened from that menu on a Button tagged with a clButtonProperty.
            Button b = w_Main.cm_BtnContextMenu.PlacementTarget as Button;
            bprop = b.Tag as clButtonProperty;
            wbd_ButtonName.Text = (string)bprop.Name;
            tb_Desription.Text = bprop.Descr;
            wbd_cb_HideName.IsChecked = !bprop.AlwaysShowName;
            wbd_tb_FileName.Text = bprop.FileName;
            // Copied so that keyboard edits do not touch bprop.HotKey until OK.
            HotKey = new clHotKey(bprop.HotKey);

            // Leaves Height fixed at the button's previous ActualHeight, passing through h+1 on
            // the way. It is skipped before the first layout, when ActualHeight is 0.
            if (b_Mute.ActualHeight > 0) { double h = b_Mute.ActualHeight; b_Mute.Height = h + 1; b_Mute.Height = h; }
            sld_Volume.Value = bprop.VolumeDb != Double.NegativeInfinity ? bprop.VolumeDb : sld_Volume.Minimum;
            // With no hotkey, the box shows the "not defined" text, and calling the LostFocus
            // handler turns it grey.
            if (HotKey.Count != 0)
            {
                tb_Hotkey.Foreground = Brushes.Black;
                tb_Hotkey.Text = HotKey.sKeys;
            }
            else
            {
                tb_Hotkey.Text = ts_Notdefined;
                tb_Hotkey_LostFocus(tb_Hotkey, null);
            }

            wbd_cb_VideoDevices.Trans().Text = ts_Select;
            wbd_cb_VideoDevices.IsEnabled = true;
            // fail is true when there is no current video device or it is not initialized. In that
            // case the video list is disabled with a message, the GPI list is filled, and
            // selection reactions are enabled at once, with no initial conflict check.
            bool fail = false;
            if (w_Main.Playback.CurrentVideoDevice == null)
                fail = true;
            else 
                if (!w_Main.Playback.CurrentVideoDevice.IsInitialized)
                    fail = true;
            wbd_rb_FileSelected.IsChecked = (bprop.Source == SourceType.File);
            wbd_rb_VideoSelected.IsChecked = (bprop.Source == SourceType.VideoIn);
            if (fail)
            {
                wbd_cb_VideoDevices.Trans().Text = ts_Problemswithactivevideodevice;
                wbd_cb_VideoDevices.IsEnabled = false;
                FillGPIComboBox();
                AllowSelectReaction = true;
            }
            else
            {
                // When FillHwVideoList returns false, the list is disabled with a message, but the
                // GPI list and the deferred check below still run.
                if (!w_Main.Playback.FillHwVideoList())
                {
                    wbd_cb_VideoDevices.Trans().Text = ts_Notabletointerviewvideodevice;
                    wbd_cb_VideoDevices.IsEnabled = false;
                }
                else
                {
                    // Clearing changes the selection and raises SelectionChanged; the flag keeps
                    // that from checking the video radio button.
                    ProgramChange = true;
                    wbd_cb_VideoDevices.Items.Clear();
                    ProgramChange = false;
                    wbd_cb_AudioDevices.Items.Clear();
                    // Entries are added as follows: a line name when VLineName is set, a region
                    // name for region rows, and a disabled separator when both names are empty.
                    foreach (stVideoLineInfo vli in w_Main.Playback.CurrentVideoDevice.VLinesAndRegions)
                    {
                        if (vli.VLineName == "")
                            if (vli.RegName != "")
                                wbd_cb_VideoDevices.Items.Add(vli.RegName);
                            else
                            {
                                Separator sep = new Separator();
                                sep.IsEnabled = false;
                                wbd_cb_VideoDevices.Items.Add(sep);
                            }
                        else
                            wbd_cb_VideoDevices.Items.Add(vli.VLineName);
                        // The entry just added is selected when its ID matches the stored
                        // non-negative ID, or when both are region rows (ID -1) with the same
                        // non-empty RegName. Selecting it raises SelectionChanged, which fills the
                        // audio list and replaces the name text with the line or region name.
                        if ((bprop.VideoLine.ID == vli.ID && vli.ID != -1) ||
                            (bprop.VideoLine.RegName != "" && vli.RegName == bprop.VideoLine.RegName && vli.ID == -1 && bprop.VideoLine.ID == -1))
                        {
                            ProgramChange = true;
                            wbd_cb_VideoDevices.SelectedItem = wbd_cb_VideoDevices.Items[wbd_cb_VideoDevices.Items.Count - 1];
                            ProgramChange = false;
                        }
                    }
                }
                FillGPIComboBox();
                // Queued on the dispatcher so that it runs after this handler returns. The GPI
                // check runs only when the hotkey has no conflict, because both checks share tt.
                // Selection reactions are enabled only after that.
                Application.Current.Dispatcher.BeginInvoke(new Action(() => 
                {
                    MainWindow.Trace(MainWindow.DbgType.Invoke, "wbd_IsVisibleChanged", 2);
                    if (!TestRepeatsOfControl(tb_Hotkey))
                        TestRepeatsOfControl(wbd_cb_GPIEvents);
                    AllowSelectReaction = true;
                }));
            }
        }

        /// <summary>
        /// The first entry is a plain "not defined" string and is selected by default. Each GPI
        /// object becomes a ComboBoxItem tagged with the object, is selected when its name matches
        /// bprop, and is disabled when any other button already uses that name. The work grows with
        /// GPI objects times buttons.
        /// </summary>
        public void FillGPIComboBox(ComboBox cb = null)
        {
            if (cb == null)
                cb = wbd_cb_GPIEvents;
            cb.Items.Clear();
            cb.Items.Add(ts_Notdefined.Translation);
            cb.SelectedIndex = 0;
            ComboBoxItem  cbi;
            foreach (SLGPILibrary.clGPIObject go in w_Main.GPILibrary.GPIObjects) 
            {
                cbi = new ComboBoxItem();
                cbi.Content = go.Name;
                cbi.Tag = go;
                cb.Items.Add(cbi);
                if (bprop.GPIObjName == go.Name) cb.SelectedItem = cbi;
                foreach (clButtonProperty bp in w_Main.ButtonsCollection.ButtonProperties)
                {
                    if ( bp != bprop && bp.GPIObjName == go.Name)
                    {
                        cbi.IsEnabled = false;
                        break;
                    }
                }
            }
        }

        void b_ButtonDialog_Cancel_Click(object sender, RoutedEventArgs e) { Hide(); }

        /// <summary>
        /// A null e means the call came from the file radio button. In that case no dialog is
        /// shown, and the current text box path is run through the same naming steps.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e) 
		{
            if (e != null)
            {
                // The filter list is fetched once and cached; the entries are joined with '|' and
                // the trailing separator is removed.
                if (lFilters == null) lFilters = w_Main.GetAllMediaFilters();
                string s = "";
                foreach (string str in lFilters) s += str + "|";
                ofd.Filter = s.Remove(s.Length - 1);
                ofd.ShowDialog(this);
                if (ofd.FileName == "") return;
            }
            else
                ofd.FileName = wbd_tb_FileName.Text;

            wbd_rb_FileSelected.IsChecked = true;
            wbd_tb_FileName.Text = ofd.FileName;
            if (ofd.FileName != "")
            {
                // The button name becomes the file name without its last extension:
                // "clip.final.mp4" gives "clip.final", and a name with no dot is kept whole.
                string sName = new System.IO.FileInfo(ofd.FileName).Name;
                int iDot = sName.LastIndexOf(".");
                wbd_ButtonName.Text = iDot != -1 ? sName.Remove(iDot) : sName;
            }
		}

        private void wbd_rb_FileSelected_Click(object sender, RoutedEventArgs e) { if (wbd_rb_FileSelected.IsChecked.Value) Button_Click_1(null, null); }
        /// <summary>
        /// Closing is cancelled and the window is hidden, so the instance stays usable for the next
        /// button.
        /// </summary>
        private void Window_Closing_1(object sender, System.ComponentModel.CancelEventArgs e) { Hide(); e.Cancel = true; }

        /// <summary>
        /// The audio list is rebuilt from the hardware region whose name matches the video line. If
        /// there is no such region, the list is only cleared and IsEnabled keeps its old state.
        /// </summary>
        private void FillAudioComboBox(stVideoLineInfo vli)
        {
            wbd_cb_AudioDevices.Items.Clear();
            stRegionInfo reg = null;
            foreach (stRegionInfo ri in w_Main.Playback.CurrentVideoDevice.HwRegions)
                if (ri.RegName == vli.RegName)
                {
                    reg = ri;
                    break;
                }
            if (reg == null) return;
            wbd_cb_AudioDevices.IsEnabled = !(reg.SoundLines.Count == 0);
            ComboBoxItem cbi;
            foreach (stSoundLineInfo sli in reg.SoundLines)
            {
                cbi = new ComboBoxItem();
                cbi.Content = sli.SLineName;
				cbi.Tag = sli;
				wbd_cb_AudioDevices.Items.Add(cbi);
                // When the stored video line has no region name, the line's own SelectedSLineID
                // picks the entry; otherwise the stored sound line's ID does.
                if (bprop.VideoLine.RegName == "")
                {
                    if (vli.SelectedSLineID == sli.ID)
                        wbd_cb_AudioDevices.SelectedItem = cbi;
                }
                else
                {
                    if (bprop.SoundLine.ID == sli.ID)
                        wbd_cb_AudioDevices.SelectedItem = cbi;
                }
            }
            // When the stored sound line is NoAudio, the entry with ID Stereo1 is chosen, or the
            // last entry if there is none. The choice is also written back to bprop. If the list
            // is empty nothing is chosen and bprop is left as it is.
            if (bprop.SoundLine.ID == AudioIDs.NoAudio && wbd_cb_AudioDevices.Items.Count != 0)
            {

                // Defaults to the last entry and is replaced by the first entry tagged Stereo1, if
                // any.
                int index = wbd_cb_AudioDevices.Items.Count - 1;
                foreach (ComboBoxItem temp in wbd_cb_AudioDevices.Items)
                    if ((temp.Tag as stSoundLineInfo).ID == AudioIDs.Stereo1)
                    {
                        index = wbd_cb_AudioDevices.Items.IndexOf(temp);
                        break;
                    }
                wbd_cb_AudioDevices.SelectedIndex = index;
                bprop.SoundLine = (wbd_cb_AudioDevices.SelectedItem as ComboBoxItem).Tag as stSoundLineInfo;
            }
        }

        private void wbd_cb_VideoDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only user changes select the video source; code changes made under ProgramChange
            // leave the radio buttons as they are.
            if (!ProgramChange) wbd_rb_VideoSelected.IsChecked = true;
            stVideoLineInfo VideoInfo = w_Main.Playback.CurrentVideoDevice.GetVLineByName(wbd_cb_VideoDevices.SelectedItem as string);
            // The handler returns when the lookup gives null for the selected item, for example
            // after the list is cleared.
            if (VideoInfo == null) return;
            string sTooltipText = VideoInfo.RegName;
            if (VideoInfo.VLineName != "")
            {
                sTooltipText += ts_Line.Translation + VideoInfo.VLineName + ")";
                wbd_ButtonName.Text = VideoInfo.VLineName;
            }
            else wbd_ButtonName.Text = VideoInfo.RegName;
            FillAudioComboBox(VideoInfo);
        }

        /// <summary>
        /// Escape hides the window except while the hotkey box has focus, where Escape clears the
        /// hotkey instead.
        /// </summary>
        private void Window_PreviewKeyDown_1(object sender, KeyEventArgs e) { if (tb_Hotkey.IsFocused) return; if (e.Key == Key.Escape) Hide(); }

        /// <summary>
        /// InquireKeyboard updates HotKey from the key event. A bare F1 is rejected with a tooltip
        /// that closes after 3 seconds, and a bare Escape clears the hotkey. Any other combination
        /// is shown, checked against other buttons and marked handled so the text box does not
        /// insert the character.
        /// </summary>
        public void tb_Hotkey_PreviewKeyDown_1(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;
            tt.IsOpen = false;
            HotKey.InquireKeyboard(e);
            if (HotKey.sKeys == "F1" && HotKey.ModKeys == ModifierKeys.None)
            {
                HotKey.HotKeys.Clear();
                tt.Content = ts_UsingofreservedbuttonF1isnotallowed.Translation;
                tb.Text = "";
                tt.PlacementTarget = tb;
                tt.IsOpen = true;
                tt.Foreground = Brushes.Purple;
                // A new timer is created for each rejected F1 press, and each one stops itself on
                // its first tick.
                DispatcherTimer dt_CloseToolTip = new DispatcherTimer();
                dt_CloseToolTip.Interval = TimeSpan.FromMilliseconds(3000);
                EventHandler ed = delegate(object s, EventArgs e1)
                {
                    dt_CloseToolTip.Stop();
                    tt.IsOpen = false;
                    tb.ToolTip = null;
                };//делегат ed - обработчик таймера.
                dt_CloseToolTip.Tick += ed;
                dt_CloseToolTip.Start();
            }
            else if (HotKey.sKeys == "Escape" && HotKey.ModKeys == ModifierKeys.None)
            {
                HotKey.HotKeys.Clear();
                tb.Text = "";
                tt.IsOpen = false;
            }
            else
            {
                tb.Foreground = Brushes.Black;
                tb.Text = HotKey.sKeys;
                e.Handled = true;
                TestRepeatsOfControl(tb);
            }
        }

        /// <summary>
        /// The sender's type chooses the check. A ComboBox compares the selected GPI object's name
        /// with other buttons, a TextBox compares its text with their hotkey text, and a Button
        /// compares that button's own property on hotkey first, then GPI. Buttons equal to the
        /// sender's property, and buttons whose AffectedButton is hidden, are skipped. The result
        /// is whether tt ends up open.
        /// </summary>
        public 	bool TestRepeatsOfControl(object sender)
		{
            // Closing the tooltip first keeps an earlier conflict from being reported as the
            // result.
            tt.IsOpen = false;
            SLGPILibrary.clGPIObject goSelected = null;
            // This is the window's bprop unless the sender is a Button, in which case that
            // button's own tag is used.
            clButtonProperty SenderBP = this.bprop;
            if (sender is Button) SenderBP = (sender as Button).Tag as clButtonProperty;
            ComboBox cb = null;
            if (sender is ComboBox) 
            {
                cb = sender as ComboBox;
                // The plain "not defined" string, or an item with no GPI object tag, means nothing
                // can conflict.
                if (!(cb.SelectedItem is ComboBoxItem) || cb.SelectedItem == null) return false;
                goSelected = (cb.SelectedItem as ComboBoxItem).Tag as SLGPILibrary.clGPIObject;
                if (goSelected == null) return false;
            }
			foreach (clButtonProperty bp in w_Main.ButtonsCollection.ButtonProperties)
			{
			    if (bp == SenderBP) continue;
                if (bp.AffectedButton != null && !bp.AffectedButton.IsVisible) continue;
				if (sender is ComboBox)
				{
					if (bp.GPIObjName == "") continue;
					if (bp.GPIObjName == goSelected.Name)
					{
                        ShowAttentionToolTip(cb, bp, ts_GPIevent.Translation + " " + goSelected.Name);
						break;
					}
				}
				if (sender is TextBox)
				{
					TextBox tb = sender as TextBox;
					if (bp.HotKey.Count == 0) continue;
					if (bp.HotKey.sKeys == tb.Text)
					{
                        ShowAttentionToolTip(tb, bp, ts_Suchkeycombination.Translation);
                        break;
					}
				}
                // Button mode does not break, so when several buttons conflict, the last one found
                // sets the tooltip.
                if (sender is Button)
                {
                    if (bp.HotKey.sKeys != "" && bp.HotKey.sKeys == SenderBP.HotKey.sKeys)
                        ShowAttentionToolTip(sender as Button, bp, ts_Keycombination.Translation + SenderBP.HotKey.sKeys);
                    else
                        if (bp.GPIObjName != "" && bp.GPIObjName == SenderBP.GPIObjName)
                            ShowAttentionToolTip(sender as Button, bp, ts_GPIevent.Translation + SenderBP.GPIObjName);
                }
			}
            return tt.IsOpen;
		}

        /// <summary>
        /// When no modifier is held, only digits pass. Editing, navigation, Return and Escape keys
        /// are then let through again. A period, comma or numeric decimal key appends a single
        /// comma at the end instead. A minus sign is blocked, and TextChanged makes positive
        /// numbers negative.
        /// </summary>
        private void tb_Volume_PreviewKeyDown_1(object sender, KeyEventArgs e)
        {
            AttentionToolTipGrid.AttPopup.IsOpen = false;
            if ((e.Key < Key.D0 || e.Key > Key.D9) && (e.Key < Key.NumPad0 || e.Key > Key.NumPad9) && Keyboard.Modifiers == ModifierKeys.None)
                e.Handled = true;
            if (e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Tab || e.Key == Key.Return || e.Key == Key.Escape ||
                e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Down)
                e.Handled = false;
            if (e.Key == Key.OemPeriod || e.Key == Key.OemComma || e.Key == Key.Decimal)
            {
                if (tb_Volume.Text.IndexOf(',') == -1)
                    tb_Volume.Text += ',';
                e.Handled = true;
                tb_Volume.SelectionStart = tb_Volume.Text.Length;
                tb_Volume.SelectionLength = 1;
            }
        }
        /// <summary>
        /// Writes the slider value into the text box with a comma and at most one decimal digit,
        /// cut rather than rounded. For example, -12.345 becomes "-12,345", and with i=3 it is
        /// trimmed to "-12,3". The minimum shows "-Inf" and the mute image.
        /// </summary>
        private void sld_Volume_ValueChanged_1(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            string s;
            if (e.NewValue != sld_Volume.Minimum)
            {
                if (img_Mute.Source != SoundPresent) img_Mute.Source = SoundPresent;
                s = Convert.ToString(e.NewValue, System.Globalization.CultureInfo.InvariantCulture);
                int i = s.IndexOf('.');
                if (i != -1)
                {
                    s = s.Replace('.', ',');
                    if (s.Length > i + 2) s = s.Remove(i + 2);
                }
            }
            else
            {
                s = "-Inf";
                img_Mute.Source = NoSound;
            }
            UserInput = false;
            tb_Volume.Text = s;
            tb_Volume.SelectionStart = tb_Volume.Text.Length;
            tb_Volume.SelectionLength = 1;
            UserInput = true;
        }
        /// <summary>
        /// Reads typed text back into the slider. "-Inf", empty text and unparsable text such as
        /// "," are ignored. A comma is treated as the decimal point, a positive value is negated,
        /// and the result is clamped to the slider range. For example, "6,5" becomes -6.5.
        /// </summary>
        private void tb_Volume_TextChanged_1(object sender, TextChangedEventArgs e)
        {
            if (!UserInput) return;
            if (tb_Volume.Text == "-Inf" || tb_Volume.Text == "") return;
            double d;
            if (!Double.TryParse(tb_Volume.Text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return;
            if (d > 0) d = -d;
            if (d > sld_Volume.Maximum) d = sld_Volume.Maximum;
            if (d < sld_Volume.Minimum) d = sld_Volume.Minimum;
            sld_Volume.Value = d;
        }
        /// <summary>
        /// The first click saves the current volume, but only if the sound image is shown, then
        /// drops the slider to its minimum. The next click restores the saved value and resets
        /// LastValue to NaN. If the volume is already at the minimum, nothing is saved, so the
        /// following click mutes again rather than restoring.
        /// </summary>
        private void b_Mute_Click_1(object sender, RoutedEventArgs e)
        {
            if (Double.IsNaN(LastValue))
            {
                if (img_Mute.Source == SoundPresent) LastValue = sld_Volume.Value;
            }
            else
            {
                this.img_Mute.Source = SoundPresent;
                sld_Volume.Value = LastValue;
                LastValue = Double.NaN;
                return;
            }
            img_Mute.Source = NoSound;
            sld_Volume.Value = sld_Volume.Minimum;
        }
        /// <summary>
        /// Clears the box on focus only when it still shows the placeholder text.
        /// </summary>
        public void tb_Hotkey_GotFocus(object sender, RoutedEventArgs e) { TextBox tb = sender as TextBox; if (tb.Text == (string)sDefText) tb.Text = ""; }
        /// <summary>
        /// Greys the text when no key is held in HotKey, which marks the placeholder state.
        /// </summary>
        public void tb_Hotkey_LostFocus(object sender, RoutedEventArgs e) { TextBox tb = sender as TextBox; tt.IsOpen = false; if (HotKey.HotKeys.Count == 0) { tb.Foreground = Brushes.DarkGray; return; } }

        /// <summary>
        /// Builds the conflict message from the current hotkey and the other button's name, anchors
        /// tt to the sender and opens it. That open state is what TestRepeatsOfControl returns.
        /// </summary>
        public void ShowAttentionToolTip(FrameworkElement sender, clButtonProperty bp, string sOverlappingObject)
        {
            tt.Content = String.Format("{0} {1} {2} {3} {4}", 
                ts_Hotkey.Translation, HotKey.sKeys, 
                ts_alreadyusedfor.Translation, ts_button_Genetive, bp.Name);
            tt.PlacementTarget = sender;
            tt.IsOpen = true;
        }

        public void wbd_cb_GPIEvents_SelectionChanged(object sender, SelectionChangedEventArgs e) 
        {
            // Ignored while the window is loading, so that the programmatic selection in
            // FillGPIComboBox does not show a conflict too early.
            if (AllowSelectReaction)
                TestRepeatsOfControl(sender as ComboBox);
        }

        /// <summary>
        /// Any mouse press in the window closes the attention popup.
        /// </summary>
        private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e) { AttentionToolTipGrid.AttPopup.IsOpen = false; }

        #region wbd_cb_GPIEvents_..

        /// <summary>
        /// Key presses and mouse presses on the GPI list rerun the same gated conflict check as a
        /// selection change.
        /// </summary>
        public void wbd_cb_GPIEvents_KeyDown(object sender, KeyEventArgs e) 
        {
            wbd_cb_GPIEvents_SelectionChanged(sender, null);
        }

        public void wbd_cb_GPIEvents_MouseDown(object sender, MouseButtonEventArgs e)
        {
            wbd_cb_GPIEvents_SelectionChanged(sender, null);
        }

        public void wbd_cb_GPIEvents_DropDownClosed(object sender, EventArgs e) 
        {
        }

        #endregion //wbd_cb_GPIEvents_..
    }
}
