/*
 * Edits the properties of one mixer button, a clButtonProperty taken from the Tag of the button on
 * which the main window's context menu was opened. Each time the window becomes visible,
 * wbd_IsVisibleChanged copies those properties into the controls. It also fills the video list
 * from the current video device and the GPI list from the main window's GPI library, then queues a
 * duplicate check for the hot key and GPI event. The OK handler validates the source, rejects
 * duplicates, writes everything back and hides the window; Cancel, Escape and closing only hide
 * it, so the one instance is reused and reloaded on the next show. The volume slider and text box
 * mirror each other through the UserInput flag, and the mute button remembers the previous level
 * in LastValue. The shared static tooltip tt carries the last duplicate warning, and its IsOpen
 * state is the result of TestRepeatsOfControl.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Brushes = System.Windows.Media.Brushes;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.IO;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using EvveVex;
using MivaRia;
using System.ComponentModel;
using Common;

namespace FDMixer
{
    /// <summary>
    /// Логика взаимодействия для Window_ButtonDialog.xaml
    /// </summary>
    public partial class Window_ButtonDialog : Window
    {
        /// <summary>
        /// Translation:
        ///     Hot key
        /// </summary>
        public static TransString ts_Hotkey = "#Hot key";
        /// <summary>
        /// Translation:
        ///     already used for
        /// </summary>
        private static TransString ts_alreadyusedfor = "#is already used for";
        /// <summary>
        /// Translation:
        ///     button
        /// </summary>
        private static TransString ts_button_Genetive = "#button";

        ucCustomButton.clCustomButton sbut_SampleTooltip = new ucCustomButton.clCustomButton(null)
                                         { VerticalAlignment= System.Windows.VerticalAlignment.Center};

        /// <summary>
        /// One dialog is kept for the window's lifetime, so its FileName survives between uses;
        /// Button_Click_1 also writes the typed path into it when called from code.
        /// </summary>
        private OpenFileDialog ofd = new OpenFileDialog();

        /// <summary>
        /// Placeholder text compared in tb_Hotkey_GotFocus; when the box shows exactly this, it is
        /// emptied on focus.
        /// </summary>
        public TransString sDefText = ts_Hotkey;
        /// <summary>
        /// Must be assigned before the window is shown; wbd_IsVisibleChanged does nothing but close
        /// popups while this is null.
        /// </summary>
        public MainWindow w_Main;
        /// <summary>
        /// The property object being edited, replaced on every show; apart from the default sound
        /// line chosen in FillAudioComboBox, it is only written by the OK handler.
        /// </summary>
        public clButtonProperty bprop;
        /// <summary>
        /// Working copy built from bprop.HotKey on each show and copied back only on OK, so Cancel
        /// discards key edits.
        /// </summary>
        public clHotKey HotKey;

        /// <summary>
        /// Cleared while sld_Volume_ValueChanged_1 writes the text box, so tb_Volume_TextChanged_1
        /// does not parse that text back into the slider.
        /// </summary>
        private bool UserInput = true;
        /// <summary>
        /// False while the dialog loads, so selection changes made while filling the GPI list do
        /// not trigger duplicate checks; set true after loading finishes.
        /// </summary>
        public bool AllowSelectReaction;


        /// <summary>
        /// Media filters fetched from the main window the first time the file picker opens, then
        /// reused.
        /// </summary>
        List<string> lFilters;

        private clAttentionToolTipGrid AttentionToolTipGrid = new clAttentionToolTipGrid();
        /// <summary>
        /// Builds a popup with a magenta arrow in a 50-wide left column and a magenta-bordered
        /// block of four text rows: the attention title, the overlapping object, the "already used
        /// for button" text and the button name in bold. A mouse press on the popup or loss of
        /// focus closes it, and StaysOpen false also closes it on an outside click.
        /// </summary>
        private class clAttentionToolTipGrid
        {
            /// <summary>
            /// Write-only; the value goes straight into the second text row.
            /// </summary>
            public string sOverlappingObject { set { tb_OverlappingObject.Text = value; } }
            /// <summary>
            /// Write-only; the value goes into the bold fourth row.
            /// </summary>
            public string sButtonName { set { tb_ButtonName.Text = value; } }
            /// <summary>
            /// Sets the popup's target and redraws the arrow so its tip sits at the target's
            /// vertical middle. For a target 40 high, d is 20 and the points are (0,20), (50,30),
            /// (50,45), (0,20); the repeated first point closes the polygon.
            /// </summary>
            public FrameworkElement Sender
            {
                set
                {
                    AttPopup.PlacementTarget= value;
                    TriangleLeftArrow.Points.Clear();
                    double d = value.ActualHeight/2;
                    TriangleLeftArrow.Points.Add(new Point(0, d));
                    TriangleLeftArrow.Points.Add(new Point(50, d+10));
                    TriangleLeftArrow.Points.Add(new Point(50, d+25));
                    TriangleLeftArrow.Points.Add(new Point(0, d));
                }
            }

            public System.Windows.Controls.Primitives.Popup AttPopup = new System.Windows.Controls.Primitives.Popup();
            public Grid MainGrid = new Grid();
            public Grid InnerGrid = new Grid();
            private TextBlock tb_OverlappingObject = new TextBlock();
            private TextBlock tb_ButtonName = new TextBlock();
            private Polygon TriangleLeftArrow = new Polygon();

            public clAttentionToolTipGrid()
            {
                // One row for each of the four text blocks added below.
                for (int i = 0; i < 4; i++)
                {
                    InnerGrid.RowDefinitions.Add(new RowDefinition());
                }
                TextBlock tb_Attention = new TextBlock();
                TextBlock tb_alreadyusedfor = new TextBlock();
                // Chained assignments give all four text blocks the same centring and the same
                // 3-pixel margin.
                tb_Attention.HorizontalAlignment = tb_alreadyusedfor.HorizontalAlignment = tb_OverlappingObject.HorizontalAlignment = tb_ButtonName.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                tb_Attention.Margin = tb_alreadyusedfor.Margin = tb_OverlappingObject.Margin = tb_ButtonName.Margin = new Thickness(3);
                tb_Attention.Trans().Text = ts_Attention;
                tb_alreadyusedfor.Trans().Text= ts_alreadyusedforbutton;
                
                Grid.SetRow(tb_Attention, 0);
                Grid.SetRow(tb_OverlappingObject, 1);
                Grid.SetRow(tb_alreadyusedfor, 2);
                Grid.SetRow(tb_ButtonName, 3);
                tb_ButtonName.FontWeight = FontWeights.Bold;

                InnerGrid.Children.Add(tb_Attention);
                InnerGrid.Children.Add(tb_OverlappingObject);
                InnerGrid.Children.Add(tb_alreadyusedfor);
                InnerGrid.Children.Add(tb_ButtonName);
                // Two equal star rows and two columns; the first column is fixed at 50 to match
                // the arrow, whose x coordinates run from 0 to 50.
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
                // Initial arrow with its tip at the top-left corner, used until the Sender setter
                // recomputes it for a real target.
                TriangleLeftArrow.Points.Add(new Point(0, 0));
                TriangleLeftArrow.Points.Add(new Point(50, 10));
                TriangleLeftArrow.Points.Add(new Point(50, 30));
                TriangleLeftArrow.Points.Add(new Point(0, 0));
                // Right and top alignment keep the arrow against the bordered block, at the top of
                // its column.
                TriangleLeftArrow.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                TriangleLeftArrow.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                Grid.SetColumn(TriangleLeftArrow, 0);
                MainGrid.Background = null;
                MainGrid.Children.Add(TriangleLeftArrow);
                Border b = new Border();
                b.BorderBrush = Brushes.Magenta;
                b.BorderThickness = new Thickness(5);
                b.CornerRadius = new CornerRadius(4);
                b.Child = InnerGrid;
                // The bordered text block fills the second column.
                Grid.SetColumn(b, 1);
                Grid.SetRowSpan(b, 3);
                MainGrid.Children.Add(b);

                // Transparency lets the null-background grid show nothing around the arrow and
                // border.
                AttPopup.AllowsTransparency = true;
                AttPopup.Child = MainGrid;
                // The popup opens to the right of its target, so the left-pointing arrow faces the
                // target.
                AttPopup.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
                AttPopup.StaysOpen = false;      
                AttPopup.MouseDown += new MouseButtonEventHandler(AttPopup_MouseDown);
                AttPopup.LostFocus += new RoutedEventHandler(AttPopup_LostFocus);
            }

            /// <summary>
            /// Focus leaving the popup closes it.
            /// </summary>
            private void AttPopup_LostFocus(object sender, RoutedEventArgs e)
            {
                AttPopup.IsOpen = false;
            }

            /// <summary>
            /// Any mouse press on the popup closes it.
            /// </summary>
            void AttPopup_MouseDown(object sender, MouseButtonEventArgs e)
            {
                AttPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// Static, so every instance shares it. ShowAttentionToolTip fills Content with the
        /// duplicate warning that the OK handler shows in its message box, and IsOpen is what
        /// TestRepeatsOfControl returns.
        /// </summary>
        public static ToolTip tt = new ToolTip()
        {
            Foreground = Brushes.Purple,
            Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
        };

        /// <summary>
        /// Set around programmatic changes to the video list, so
        /// wbd_cb_VideoDevices_SelectionChanged ignores them instead of checking the video radio
        /// button and renaming the button.
        /// </summary>
        private bool ProgramChange;
        //Предыдущее значение регулятора громкости
        private double LastValue;

        /// <summary>
        /// Both icons are loaded once in the constructor and compared by reference in
        /// b_Mute_Click_1 and sld_Volume_ValueChanged_1.
        /// </summary>
        ImageSource NoSound;
        ImageSource SoundPresent;

        public Window_ButtonDialog()
        {
            InitializeComponent();
            new WPFTranslation(this);

            // The window starts hidden; it is shown later by setting visibility, which runs
            // wbd_IsVisibleChanged.
            Visibility = System.Windows.Visibility.Hidden;
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new Uri("pack://application:,,,/NoSound.png", UriKind.Absolute);
            bitmap.EndInit();
            NoSound = bitmap;
            bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new Uri("pack://application:,,,/SoundPresent.png", UriKind.Absolute);
            bitmap.EndInit();
            SoundPresent = bitmap;
            img_Mute.Stretch=Stretch.Fill;
        }

        /// <summary>
        /// Translation:
        ///     File name is not specified
        /// </summary>
        private static TransString ts_Filenameisnotspecified = "#File name is not specified";
        /// <summary>
        /// Translation:
        ///     Specified file is not exist
        /// </summary>
        private static TransString ts_Specifiedisnotexist = "#Specified file is not exist";
        /// <summary>
        /// Translation:
        ///     Not all the fields are filled in
        /// </summary>
        private static TransString ts_Notallthefieldsarefilledin = "#Not all the fields are filled in";
        /// <summary>
        /// Translation:
        ///     Video source is not specified
        /// </summary>
        private static TransString ts_Videosourceisnotspecified = "#Video source is not specified";
        /// <summary>
        /// Translation:
        ///     Audio source is not specified
        /// </summary>
        private static TransString ts_Audiosourceisnotspecified = "#Audio source is not specified";
        /// <summary>
        /// Translation:
        ///     Select another hotkey
        /// </summary>
        private static TransString ts_Selectanotherhotkey = "#Select another hotkey";
        /// <summary>
        /// Translation:
        ///     Select another GPI
        /// </summary>
        private static TransString ts_SelectanotherGPI = "#Select another GPI";
        /// <summary>
        /// Translation:
        ///     Select
        /// </summary>
        private static TransString ts_Select = "#Select";
        /// <summary>
        /// Translation:
        ///     Problems with active video device
        /// </summary>
        private static TransString ts_Problemswithactivevideodevice = "#Problems with active video device";
        /// <summary>
        /// Translation:
        ///     Not able to interview video device
        /// </summary>
        private static TransString ts_Notabletointerviewvideodevice = "#Not able to interview video device";
        /// <summary>
        /// Translation:
        ///     &lt;Not defined&gt;
        /// </summary>
        private static TransString ts_Notdefined = "#<Not defined>";
        /// <summary>
        /// Translation:
        ///     (line
        /// </summary>
        private static TransString ts_Line = "# (line ";

        /// <summary>
        /// OK button Click event
        /// </summary>
        private void b_ButtonDialog_OK_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in this order: source, then hot key duplicates, then GPI duplicates. Any
            // failure shows a message and returns with bprop unchanged and the dialog still open.
            if (wbd_rb_FileSelected.IsChecked == true)
            {
                // A file source needs a non-empty path that exists on disk.
                if (wbd_tb_FileName.Text == "") { MessageBox.Show(ts_Filenameisnotspecified.Translation, ts_Notallthefieldsarefilledin.Translation); return; }
                if (!File.Exists(wbd_tb_FileName.Text))
                { MessageBox.Show(ts_Specifiedisnotexist.Translation, ts_Videosourceisnotspecified.Translation); return; }
            }
            else
            {
                // A device source needs a video entry. Audio is required only when the audio list
                // has entries, so a region without sound lines passes.
                if (wbd_cb_VideoDevices.SelectedItem == null)
                { MessageBox.Show(ts_Videosourceisnotspecified.Translation, ts_Notallthefieldsarefilledin.Translation); return; }
                if (wbd_cb_AudioDevices.SelectedItem == null && wbd_cb_AudioDevices.Items.Count != 0)
                { MessageBox.Show(ts_Audiosourceisnotspecified.Translation, ts_Notallthefieldsarefilledin.Translation); return; }
            }
            // With a TextBox, its text is compared with the hot keys of other visible buttons; the
            // message text is the warning ShowAttentionToolTip put into tt.Content.
            if (TestRepeatsOfControl(tb_Hotkey)) 
            { 
                MessageBox.Show(tt.Content as string, ts_Selectanotherhotkey.Translation); return; 
            }

            // With the GPI combo box, the selected event is compared with the GPI events of other
            // visible buttons.
            if (TestRepeatsOfControl(wbd_cb_GPIEvents))
            { 
                MessageBox.Show(tt.Content as string, ts_SelectanotherGPI.Translation); return; 
            }

            // Only after every check passes are values written into bprop.
            bprop.Name = wbd_ButtonName.Text;
            // A checked "hide name" box means the name is not always shown.
            bprop.AlwaysShowName = !(bool)wbd_cb_HideName.IsChecked;
            // The source is reset and then set from whichever radio button is checked; with
            // neither checked it stays NotSet, and the button is disabled below.
            bprop.Source = SourceType.NotSet;

            if (wbd_rb_FileSelected.IsChecked == true) { bprop.Source = SourceType.File; }
            if (wbd_rb_VideoSelected.IsChecked == true) { bprop.Source = SourceType.VideoIn; }
            // The file name is stored even when the source is a video line.
            bprop.FileName = wbd_tb_FileName.Text;
            
            // With no keys recorded, the modifiers are reset so that a modifier alone is not
            // stored as a hot key.
            if (HotKey.HotKeys.Count == 0) { HotKey.ModKeys = ModifierKeys.None; }
            bprop.HotKey.CopyFrom(HotKey);
            // The slider at its Minimum is stored as negative infinity; the load path at 346 maps
            // it back to Minimum.
            bprop.VolumeDb = sld_Volume.Value > sld_Volume.Minimum ? sld_Volume.Value : double.NegativeInfinity;
            if( this.wbd_cb_VideoDevices.SelectedItem!=null){
                // The video line is looked up by the text shown in the list.
                bprop.VideoLine = w_Main.Playback.CurrentVideoDevice.GetVLineByName(wbd_cb_VideoDevices.SelectedItem as string); }
            if (wbd_cb_AudioDevices.SelectedItem != null) {
                // The Tag of each audio item is the stSoundLineInfo set in FillAudioComboBox.
                bprop.SoundLine = (wbd_cb_AudioDevices.SelectedItem as ComboBoxItem).Tag as stSoundLineInfo; }
            if (this.wbd_cb_GPIEvents.SelectedItem != null)
            {
                // The first GPI entry is the plain "<Not defined>" string, not a ComboBoxItem, so
                // choosing it stores an empty GPI name.
                if (wbd_cb_GPIEvents.SelectedItem is ComboBoxItem)
                { bprop.GPIObjName = (wbd_cb_GPIEvents.SelectedItem as ComboBoxItem).Content as string; }
                else
                { bprop.GPIObjName = ""; }
            }
            // Rescanned after GPIObjName may have changed, so the GPI library sees the new
            // assignment.
            w_Main.GPILibrary.RescanButtonsGPIs();

            bprop.ButtonEnabled = bprop.Source != SourceType.NotSet;
            bprop.Descr = tb_Desription.Text;

            // Hidden rather than closed, so the same instance is reused.
            this.Hide();
            return;
        }

        /// <summary>
        /// Выполняется после прорисовки окна
        /// </summary>
        private void wbd_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs on both showing and hiding; when hiding, or when w_Main is not yet set, it only
            // closes the warning popups.
            if (w_Main == null || this.Visibility != System.Windows.Visibility.Visible)
            {
                AttentionToolTipGrid.AttPopup.IsOpen = false;
                tt.IsOpen = false;
                return;
            }

            //Перемещение окна диалога в центр главного окна
            MainWindow.SetPosToMainWinCenter(this);
            Common.WindowStyle.SetNoMinMaxButton(this);
            
            // The mute memory is reset on each opening, and GPI reactions stay off until the
            // deferred check at the end.
            LastValue = double.NaN;
            AllowSelectReaction = false;

            // The button under the main window's context menu identifies what is edited; its Tag
            // must hold a clButtonProperty.
            Button b = w_Main.cm_BtnContextMenu.PlacementTarget as Button;
            //Текущий рассматриваемый объект. В окне диалога подставляются его значения:
            bprop = b.Tag as clButtonProperty;
            wbd_ButtonName.Text = bprop.Name;
            tb_Desription.Text = bprop.Descr;
            wbd_cb_HideName.IsChecked = !bprop.AlwaysShowName;
            wbd_tb_FileName.Text = bprop.FileName;
            
            //Hot key в виде текста
            HotKey = new clHotKey(bprop.HotKey);

            // Once the mute button has been laid out, this gives it an explicit Height equal to
            // its current ActualHeight by setting one more and then back.
            if (b_Mute.ActualHeight > 0)
            {
                double h = b_Mute.ActualHeight;
                b_Mute.Height = h + 1;
                b_Mute.Height = h;
            }
            // Setting the slider raises its ValueChanged, which rewrites the volume text and the
            // mute icon.
            sld_Volume.Value = bprop.VolumeDb != double.NegativeInfinity ? bprop.VolumeDb : sld_Volume.Minimum;

            if (HotKey.Count != 0)
            {
                tb_Hotkey.Foreground = Brushes.Black;
                tb_Hotkey.Text = HotKey.sKeys;
            }
            else
            {
                // With no hot key, the box shows "<Not defined>" and the LostFocus handler turns
                // its text grey.
                tb_Hotkey.Text = ts_Notdefined;
                tb_Hotkey_LostFocus(tb_Hotkey, null);
            }
            wbd_cb_VideoDevices.Trans().Text = ts_Select;
            wbd_cb_VideoDevices.IsEnabled = true;
            bool Problems = false;
            // Problems is true when there is no current video device or it is not initialised.
            if (w_Main.Playback.CurrentVideoDevice == null) { Problems = true; }
            else if (!w_Main.Playback.CurrentVideoDevice.IsInitialized) { Problems = true; }

            // A NotSet source leaves both radio buttons unchecked.
            wbd_rb_FileSelected.IsChecked = bprop.Source == SourceType.File;
            wbd_rb_VideoSelected.IsChecked = bprop.Source == SourceType.VideoIn;
            // When the video device is missing or not initialised, the method returns here after
            // refilling the GPI list, so the deferred repeat check is skipped.
            if (Problems)
            {
                wbd_cb_VideoDevices.Trans().Text = ts_Problemswithactivevideodevice;
                wbd_cb_VideoDevices.IsEnabled = false;
                this.FillGPIComboBox();
                AllowSelectReaction = true;
                return;
            }
            else if (!w_Main.Playback.FillHwVideoList(null, false))
            {
                wbd_cb_VideoDevices.Trans().Text = ts_Notabletointerviewvideodevice;
                wbd_cb_VideoDevices.IsEnabled = false;
            }
            else
            {
                // Clearing changes the selection, so the flag keeps the selection handler from
                // treating it as a user pick.
                ProgramChange = true;
                this.wbd_cb_VideoDevices.Items.Clear();
                ProgramChange = false;
                this.wbd_cb_AudioDevices.Items.Clear();

                //Заполним список видео-устройств, найдя активное в программе видео-устройство
                //и перебрав его линии и регионы
                foreach (var vi in w_Main.Playback.CurrentVideoDevice.VLinesAndRegions)
                {
                    // An entry with no line name is a region: it is listed by region name, or as a
                    // disabled separator when the region name is empty too; otherwise the line
                    // name is listed.
                    if (vi.VLineName == "")
                    {
                        if (vi.RegName != "")
                        {
                            this.wbd_cb_VideoDevices.Items.Add(vi.RegName);
                        }
                        else
                        {
                            Separator sep = new Separator();
                            sep.IsEnabled = false;
                            wbd_cb_VideoDevices.Items.Add(sep);
                        }
                    }
                    else
                    {
                        this.wbd_cb_VideoDevices.Items.Add(vi.VLineName);
                    }
                    // The just-added entry is selected when it is the same line, matched by ID
                    // other than -1, or when both are regions (ID -1) with the same non-empty
                    // region name. Because this runs under ProgramChange, the audio list is not
                    // filled here and stays empty until the user picks a video entry.
                    if (bprop.VideoLine.ID == vi.ID && vi.ID != -1
                        || bprop.VideoLine.RegName != "" && vi.RegName == bprop.VideoLine.RegName && vi.ID == -1 && bprop.VideoLine.ID == -1)
                    {
                        ProgramChange = true;
                        wbd_cb_VideoDevices.SelectedItem = wbd_cb_VideoDevices.Items[wbd_cb_VideoDevices.Items.Count - 1];
                        ProgramChange = false;
                    }
                }
            }
            // The GPI list is filled on this path as well as on the Problems path.
            this.FillGPIComboBox();

            // Queued on the dispatcher so it runs after this handler returns. The GPI check runs
            // only when the hot key check found nothing, so at most one warning is shown, and GPI
            // reactions are switched on only after that.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                MainWindow.Trace(MainWindow.DbgT.Invoke, "wbd_IsVisibleChanged", 2);
                if (!TestRepeatsOfControl(tb_Hotkey))
                {
                    TestRepeatsOfControl(wbd_cb_GPIEvents);
                }
                AllowSelectReaction = true;
            }));
        }
        /// <summary>
        /// Defaults to the dialog's own GPI combo box, and needs bprop and w_Main set. The first
        /// item is the plain "&lt;Not defined&gt;" string, selected by default. Each GPI object
        /// becomes an item tagged with the object; the one whose name matches bprop is selected,
        /// and any already assigned to another button stays listed but disabled.
        /// </summary>
        public void FillGPIComboBox(ComboBox cb = null)
        {
            if (cb == null)
            {
                cb = this.wbd_cb_GPIEvents;
            }
            cb.Items.Clear();
            cb.Items.Add(ts_Notdefined.Translation);
            cb.SelectedIndex = 0;
            ComboBoxItem ti;
            //Добавим имеющиеся события
            foreach (SLGPILibrary.clGPIObject gpio in w_Main.GPILibrary.GPIObjects)
            {
                ti = new ComboBoxItem();
                ti.Content = gpio.Name;
                ti.Tag = gpio;
                cb.Items.Add(ti);
                if (bprop.GPIObjName == gpio.Name) { cb.SelectedItem = ti; }

                foreach (clButtonProperty bp2 in w_Main.ButtonsCollection.ButtonProperties)
                {
                    if (bp2 != bprop && bp2.GPIObjName == gpio.Name)
                    {
                        ti.IsEnabled = false;
                        break;
                    }
                }
            }

        }
        /// <summary>
        /// Cancel Click event
        /// </summary>
        private void b_ButtonDialog_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is written back; the controls are reloaded from bprop on the next show.
            this.Hide();
            return;
        }

        /// <summary>
        /// Choise a file.... Click event
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (e != null) //Вызовы без e - это код в программе. Значит, не надо вызывать окно выбора файла
            {
                // Filters are joined with "|" and the trailing bar is removed, so
                // ["a|*.a","b|*.b"] becomes "a|*.a|b|*.b".
                if (lFilters == null) { lFilters = w_Main.GetAllMediaFilters(); }
                string sFilter = "";
                foreach (string f in lFilters)
                {
                    sFilter = sFilter + f + "|";
                }
                ofd.Filter = sFilter.Remove(sFilter.Length - 1);
                ofd.ShowDialog(this);
                // The dialog result is not read; only an empty FileName stops here, and since ofd
                // is reused, an earlier pick remains in FileName after a cancel.
                if (ofd.FileName == "") { return; }
            }
            else
            { ofd.FileName = wbd_tb_FileName.Text; }


            wbd_rb_FileSelected.IsChecked = true;
            wbd_tb_FileName.Text = ofd.FileName;

            if (ofd.FileName != "")
            {
                // The button name is the file name without its last extension: "clip.final.mp4"
                // gives "clip.final", and a name with no dot is kept whole.
                FileInfo fiInfo = new FileInfo(ofd.FileName);
                string sNewFileName = fiInfo.Name;
                int iDot = sNewFileName.LastIndexOf(".");
                wbd_ButtonName.Text = iDot >= 0 ? sNewFileName.Remove(iDot) : sNewFileName;
            }
        }

        private void wbd_rb_FileSelected_Click(object sender, RoutedEventArgs e)
        {
            // Checking the file radio button reruns the naming from the current path without
            // opening the picker.
            if (wbd_rb_FileSelected.IsChecked == true) { Button_Click_1(null, null); }

        }

        private void wbd_rb_VideoSelected_Click(object sender, RoutedEventArgs e)
        {
            if (wbd_rb_VideoSelected.IsChecked == true)
            {
                // Checking the video radio button names the button after the selected video entry,
                // if there is one.
                if (wbd_cb_VideoDevices.SelectedItem != null)
                { wbd_ButtonName.Text = wbd_cb_VideoDevices.SelectedItem as string; }
            }
        }

        private void Window_Closing_1(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is cancelled and turned into Hide, so the instance survives and is reloaded
            // by wbd_IsVisibleChanged on the next show.
            this.Hide();
            e.Cancel = true;
            return;
        }

        /// <summary>
        /// Finds the region of the given video line in the device's HwRegions by region name; with
        /// no match the list is left empty. The list is enabled only when the region has sound
        /// lines.
        /// </summary>
        private void FillAudioComboBox(stVideoLineInfo vli)
        {
            wbd_cb_AudioDevices.Items.Clear();
            stRegionInfo reg=null;
            foreach (stRegionInfo r in w_Main.Playback.CurrentVideoDevice.HwRegions)
            {
                if (r.RegName == vli.RegName) { reg=r; break; }
            }
            if (reg == null) { return; }
            wbd_cb_AudioDevices.IsEnabled = reg.SoundLines.Count != 0;
            foreach (stSoundLineInfo sli in reg.SoundLines)
            {
                ComboBoxItem cbi = new ComboBoxItem();
                cbi.Content = sli.SLineName;
                cbi.Tag = sli;
                wbd_cb_AudioDevices.Items.Add(cbi);
                // When bprop has no region stored, the line's own SelectedSLineID picks the item;
                // otherwise the stored sound line ID does.
                if (bprop.VideoLine.RegName == "")
                {
                    if (vli.SelectedSLineID == sli.ID) { wbd_cb_AudioDevices.SelectedItem = cbi; }
                }
                else
                {
                    if (bprop.SoundLine.ID == sli.ID) { wbd_cb_AudioDevices.SelectedItem = cbi; }
                }
            }
            // When bprop has no audio, the Stereo1 entry is chosen, or the last entry if there is
            // none, and it is written to bprop.SoundLine at once, before OK.
            if (bprop.SoundLine.ID == AudioIDs.NoAudio && wbd_cb_AudioDevices.Items.Count != 0)
            {
                int i = wbd_cb_AudioDevices.Items.Count - 1;
                foreach (ComboBoxItem ci in wbd_cb_AudioDevices.Items)
                {
                    if ((ci.Tag as stSoundLineInfo).ID == AudioIDs.Stereo1)
                    {
                        i = wbd_cb_AudioDevices.Items.IndexOf(ci);
                        break;
                    }
                }
                wbd_cb_AudioDevices.SelectedIndex = i;
                bprop.SoundLine = (wbd_cb_AudioDevices.SelectedItem as ComboBoxItem).Tag as stSoundLineInfo;
            }

        }

        /// <summary>
        /// Ignores programmatic changes; a user pick checks the video radio button, looks the line
        /// up by its displayed name and returns if nothing matches.
        /// </summary>
        private void wbd_cb_VideoDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ProgramChange) { return; }
            wbd_rb_VideoSelected.IsChecked = true;
            stVideoLineInfo vli = w_Main.Playback.CurrentVideoDevice.GetVLineByName(wbd_cb_VideoDevices.SelectedItem as string);
            if (vli == null) { return; }
            string s = vli.RegName;
            // The button is named after the line, or after the region when the entry is a whole
            // region, and then the audio list is rebuilt for it.
            if (vli.VLineName != "")
            {
                s = s + ts_Line.Translation + vli.VLineName + ")";
                wbd_ButtonName.Text = vli.VLineName;
            }
            else
            {
                wbd_ButtonName.Text = vli.RegName;
            }
            FillAudioComboBox(vli);
        }

        private void Window_PreviewKeyDown_1(object sender, KeyEventArgs e)
        {
            // While the hot key box has focus, Escape is handled by tb_Hotkey_PreviewKeyDown_1 as
            // "clear keys" instead of hiding the dialog.
            if (tb_Hotkey.IsFocused) { return; }
            if (e.Key == Key.Escape) { Hide(); }
        }

        /// <summary>
        /// translation:
        ///     Using of reserved button F1 is not allowed
        /// </summary>
        private static TransString ts_UsingofreservedbuttonF1isnotallowed = "#Using of reserved button F1 is not allowed";

        public void tb_Hotkey_PreviewKeyDown_1(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;
            tt.IsOpen = false;

            // InquireKeyboard records the pressed key and modifiers into the working copy; sKeys
            // and ModKeys are read back from it.
            HotKey.InquireKeyboard(e);

            // F1 alone is rejected: the keys are cleared, the box is emptied and the warning shows
            // for 3 seconds.
            if (HotKey.sKeys == "F1" && HotKey.ModKeys == 0) //F1 - это резерв для помощи
            {
                HotKey.HotKeys.Clear();
                tt.Content = ts_UsingofreservedbuttonF1isnotallowed.Translation;
                tb.Text = "";
                tt.PlacementTarget = tb;
                tt.IsOpen = true;
                tt.Foreground = Brushes.Purple;
                // One-shot timer: the tick stops it, closes the tooltip and clears the box's own
                // ToolTip.
                DispatcherTimer dt_CloseToolTip = new DispatcherTimer();
                dt_CloseToolTip.Interval = TimeSpan.FromMilliseconds(3000);
                dt_CloseToolTip.Tick += new EventHandler(delegate(object s, EventArgs e1)
                {
                    dt_CloseToolTip.Stop();
                    tt.IsOpen = false;
                    tb.ToolTip = null;
                });
                dt_CloseToolTip.Start();
                return;
            }
            // Escape without modifiers clears the box text and the keys recorded by InquireKeyboard.
            if (HotKey.sKeys == "Escape" && HotKey.ModKeys == 0)
            {
                HotKey.HotKeys.Clear();
                tb.Text = "";
                tt.IsOpen = false;
                return;
            }
            tb.Foreground = Brushes.Black;
            tb.Text = HotKey.sKeys;
            // Marking the event handled keeps the raw key from being typed into the box; the box
            // shows only the formatted combination.
            e.Handled = true;
            //Проверка повторений в хот-ключах
            TestRepeatsOfControl(tb);
        }
        /// <summary>
        /// translation:
        ///     GPI-event
        /// </summary>
        private static TransString ts_GPIevent = "#GPI-event ";
        /// <summary>
        /// translation:
        ///     Such key combination
        /// </summary>
        private static TransString ts_Suchkeycombination = "#Such key combination";
        /// <summary>
        /// translation:
        ///     Key combination 
        /// </summary>
        private static TransString ts_Keycombination = "#Key combination ";
        /// <summary>
        /// translation:
        ///     Attention!
        /// </summary>
        private static TransString ts_Attention = "#Attention!";
        /// <summary>
        /// translation:
        ///     already used for button
        /// </summary>
        private static TransString ts_alreadyusedforbutton = "#already used for button";
        
        /// <summary>
        /// Проверка повторов в кнопках-горячих-клавишах или
        /// в кнопках-GPI-событиях
        /// </summary>
        /// <param name="sender">Текущий объект, который
        /// нуждается в проверке</param>
        /// <returns>True - есть повторения, false - повторений нет</returns>
        public bool TestRepeatsOfControl(Object sender)
        {
            // The tooltip is closed first so that the returned IsOpen reflects only this call. The
            // button whose property is checked is the dialog's bprop, or the Tag of a Button
            // sender.
            tt.IsOpen = false;
                //Получим кнопку, в свойстве Tag которой лежит привязанное событие GPI
            SLGPILibrary.clGPIObject gpio = null;
            clButtonProperty bp = bprop;
            if (sender is Button) { bp= (sender as Button).Tag as clButtonProperty; }
                
            ComboBox cb = null;
                if (sender is ComboBox)
                {
                    cb = sender as ComboBox;
                    // A GPI check returns false for "<Not defined>" or for an item without a GPI
                    // object.
                    if (!(cb.SelectedItem is ComboBoxItem) || cb.SelectedItem == null) { return false; }
                    gpio = (cb.SelectedItem as ComboBoxItem).Tag as SLGPILibrary.clGPIObject;
                    if (gpio == null) { return false; }
                }
                // Buttons whose AffectedButton exists but is hidden are skipped. The combo box and
                // text box branches stop at the first match.
                foreach (clButtonProperty bp2 in w_Main.ButtonsCollection.ButtonProperties)
                {
                    if (bp2 != bp)
                    {
                        //Сигнал может использоваться на сцене в первом канале
                        if (sender is ComboBox)
                        {
                        if (bp2.AffectedButton != null && !bp2.AffectedButton.IsVisible) { continue; }
                            if (bp2.GPIObjName == "") { continue; }
                            if (bp2.GPIObjName == gpio.Name)
                            {
                                ShowAttentionToolTip(cb, bp2, ts_GPIevent.Translation + " " + gpio.Name); break;
                            }
                        }
                        //Проверим, совпадают ли хоткеи:
                        if (sender is TextBox)
                        {
                            TextBox tb = sender as TextBox;
                            if (bp2.AffectedButton != null && !bp2.AffectedButton.IsVisible) { continue; }
                            if (bp2.HotKey.Count == 0) { continue; }
                            if (bp2.HotKey.sKeys == tb.Text)
                            {
                                ShowAttentionToolTip(tb, bp2, ts_Suchkeycombination.Translation); break;
                            }
                        }
                        if (sender is Button)
                        {
                            //Сигнал может использоваться в первом канале
                            if (bp2.AffectedButton != null && !bp2.AffectedButton.IsVisible) { continue; }
                            // For a Button sender, a shared hot key is reported first and
                            // otherwise a shared GPI event; empty values never match.
                            if (bp2.HotKey.sKeys != "" && bp2.HotKey.sKeys == bp.HotKey.sKeys)
                            {
                                ShowAttentionToolTip(sender as Button, bp2, ts_Keycombination.Translation + bp.HotKey.sKeys);
                            }
                            else if (bp2.GPIObjName != "" && bp2.GPIObjName == bp.GPIObjName)
                            {
                                ShowAttentionToolTip(sender as Button, bp2, ts_GPIevent.Translation + bp.GPIObjName);
                            }
                        }
                    }
                }
                // True when ShowAttentionToolTip opened the tooltip during this call.
                return tt.IsOpen;
            
        }
        private void tb_Volume_PreviewKeyDown_1(object sender, KeyEventArgs e)
        {
            AttentionToolTipGrid.AttPopup.IsOpen = false;

            // Digits, from the main row or the keypad, pass; any other key pressed without
            // modifiers is blocked, while keys with a modifier such as Ctrl pass.
            if (e.Key < Key.D0 || e.Key > Key.D9)
            {
                if (e.Key < Key.NumPad0 || e.Key > Key.NumPad9)
                {
                    if (Keyboard.Modifiers == ModifierKeys.None) { e.Handled = true; }
                }
            }
            // Editing and navigation keys are allowed again after the block above.
            if (e.Key == Key.Back || e.Key == Key.Delete
                || e.Key == Key.Tab || e.Key == Key.Enter
                || e.Key == Key.Escape ||
                e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Down
                )
            {
                e.Handled = false;
            }
            // Period, comma and keypad decimal insert at most one comma and move the caret to the
            // end; the comma is turned back into a period when parsed.
            if (e.Key == Key.OemPeriod || e.Key == Key.OemComma || e.Key == Key.Decimal)
            {
                if (tb_Volume.Text.IndexOf(',') == -1)
                { tb_Volume.Text = tb_Volume.Text + ','; }
                e.Handled = true;
                tb_Volume.SelectionStart = tb_Volume.Text.Length;
                tb_Volume.SelectionLength = 1;
                return;
            }
        }

        /// <summary>
        /// Shows one decimal digit with a comma: -12.345 gives "-12.345", the period is at 3, the
        /// length 7 exceeds 5, and Remove(5) leaves "-12,3". The Minimum shows "-Inf" with the mute
        /// icon.
        /// </summary>
        private void sld_Volume_ValueChanged_1(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            string sv;
            if (e.NewValue != sld_Volume.Minimum)
            {
                if (img_Mute.Source != SoundPresent) { img_Mute.Source = SoundPresent; }
                sv = Convert.ToString(e.NewValue,System.Globalization.CultureInfo.InvariantCulture);
                int i = sv.IndexOf('.');
                if (i != -1)
                {
                    sv = sv.Replace('.', ',');
                    if (sv.Length > i + 2)
                    {
                        sv = sv.Remove(i + 2);
                    }
                }
            }
            else
            {
                sv = "-Inf";
                img_Mute.Source = NoSound;
            }
            // The write is marked as programmatic so the TextChanged handler skips it.
            UserInput = false;
            tb_Volume.Text = sv;
            tb_Volume.SelectionStart = tb_Volume.Text.Length;
            tb_Volume.SelectionLength = 1;
            UserInput = true;
        }

        private void tb_Volume_TextChanged_1(object sender, TextChangedEventArgs e)
        {
            // Programmatic writes, "-Inf", empty text and unparsable text leave the slider
            // unchanged.
            if (!UserInput) { return; }
            if (tb_Volume.Text == "-Inf" || tb_Volume.Text == "") { return; }
            double d;
            if (!double.TryParse(tb_Volume.Text.Replace(',', '.'), System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out d))
            {
                return;
            }
            // A positive entry is negated and then clamped to the slider range, so typing 6 sets
            // -6; the slider's ValueChanged then rewrites the text in its own format.
            if (d > 0) { d = -d; }
            if (d > sld_Volume.Maximum) { d = sld_Volume.Maximum; }
            if (d < sld_Volume.Minimum) { d = sld_Volume.Minimum; }
            sld_Volume.Value = d;
        }

        private void b_Mute_Click_1(object sender, RoutedEventArgs e)
        {
            // With nothing remembered, an unmuted level is saved before muting; if already muted,
            // the level just stays at Minimum.
            if (Double.IsNaN(LastValue))
            {
                if (this.img_Mute.Source == SoundPresent)
                { 
                    this.LastValue = sld_Volume.Value;
                     
                }
            }
            else
            {
                // A remembered level is restored and forgotten, so clicks alternate between mute
                // and restore.
                img_Mute.Source = SoundPresent;
                sld_Volume.Value = LastValue;
                LastValue = double.NaN;
                return;
            }
            img_Mute.Source = NoSound;
            // Setting Minimum also makes the slider handler show "-Inf".
            sld_Volume.Value = sld_Volume.Minimum;
        }

        /// <summary>
        /// Get focus to hot key control
        /// </summary>
        public void tb_Hotkey_GotFocus(Object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            // Empties the box when it shows sDefText, so the key capture starts from blank text.
            if (tb.Text == sDefText) { tb.Text = ""; }
        }

        /// <summary>
        /// Lost focus to hot key control
        /// </summary>
        public void tb_Hotkey_LostFocus(Object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            tt.IsOpen = false;
            // With no keys recorded, the text is greyed to look like a placeholder.
            if (HotKey.HotKeys.Count == 0)
            {
                tb.Foreground = Brushes.DarkGray;
            }
        }

        /// <summary>
        /// Показ всплывающего уведомления
        /// </summary>
        public void ShowAttentionToolTip(FrameworkElement sender, clButtonProperty bp, string sOverlappingObject)
        {
            // The message names the dialog's current hot key and the other button's name; the OK
            // handler shows this Content in its message box.
            tt.Content = ts_Hotkey.Translation + " " + HotKey.sKeys + " " + ts_alreadyusedfor.Translation + " " + ts_button_Genetive
                + " " + bp.Name;
            tt.PlacementTarget = sender;
            tt.IsOpen = true;
        }

        /// <summary>
        /// translation:
        ///     (disabled)
        /// </summary>
        private static TransString ts_disabled = "# (disabled)";

        /// <summary>
        /// Выбран элемент в GPI-событиях
        /// </summary>
        public void wbd_cb_GPIEvents_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only reacts after loading has finished, to avoid checks on programmatic selection.
            if (AllowSelectReaction)
            { TestRepeatsOfControl(sender as ComboBox); }
        }

        private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any mouse press in the window closes the attention popup.
            AttentionToolTipGrid.AttPopup.IsOpen = false;
        }

        public void wbd_cb_GPIEvents_KeyDown(object sender, KeyEventArgs e)
        {
            // Keyboard use on the GPI list reruns the duplicate check; only the sender is used.
            wbd_cb_GPIEvents_SelectionChanged(sender, null);
        }

        public void wbd_cb_GPIEvents_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A mouse press on the GPI list reruns the duplicate check.
            wbd_cb_GPIEvents_SelectionChanged(sender, null);
        }

        public void wbd_cb_GPIEvents_DropDownClosed(object sender, EventArgs e)
        {
        }

    }
}
