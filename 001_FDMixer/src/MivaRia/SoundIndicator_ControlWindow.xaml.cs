/*
 * Lets the user edit a sound level meter's settings on a live copy and then apply them back to the
 * meter it was opened for. The constructor copies the target meter into si_Preview, which is shown
 * in a borderless PreviewWin docked to one side of this window. FrameWin is a translucent overlay
 * that marks the side the preview will dock to while it is being dragged. Chunk text boxes and
 * colour rectangles are matched to BarChunks by list index, and their edits change si_Preview at
 * once. b_OK_Click copies the preview back to si_Worked and raises OK_Pressed.
 */
using Common;
using EvveVex;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MivaRia
{
    /// <summary>
    /// Interaction logic for SoundIndicator_ControlWindow.xaml
    /// </summary>
    public partial class SoundIndicator_ControlWindow : Window
    {
        #region Variables
        /// <summary>
        /// Live copy that every control edits; si_Worked is only written in b_OK_Click.
        /// </summary>
        public SoundIndicator si_Preview = new SoundIndicator();
        public SoundIndicator si_Worked;
        public Window PreviewWin = new Window();
        /// <summary>
        /// Translucent overlay showing where PreviewWin will dock when the drag ends;
        /// FrameWinPositon holds that pending side.
        /// </summary>
        public Window FrameWin = new Window();
        public enum PreviewWinPos { Right, Down, Left, Up };
        public PreviewWinPos _PreviewWinPositon;
        private PreviewWinPos FrameWinPositon;
        bool IsControlWin_Loaded;
        bool KeyPressed = false;
        List<TextBox> tb_Chunks = new List<TextBox>();
        List<Rectangle> rect_Chunks = new List<Rectangle>();
        /// <summary>
        /// Cleared while sld_PeakFall_ValueChanged writes tb_PeakFall, so tb_PeakFall_TextChanged
        /// does not feed the slider's own value back to it.
        /// </summary>
        bool UserInput = true;
        public bool IsClosing = false;
        bool IsDragging = false;
        Point StartPoint;

        #endregion

        #region Properties
        /// <summary>
        /// Setting the side also moves PreviewWin there at once, so the mouse-up handler only needs
        /// to assign it.
        /// </summary>
        public SoundIndicator_ControlWindow.PreviewWinPos PreviewWinPositon
        {
            set
            {
                _PreviewWinPositon = value;
                SetPreviewWinPos(value);
            }
            get
            {
                return _PreviewWinPositon;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Sizes the target window to this window's actual size and places it edge to edge on the
        /// chosen side; for example, with Left = 100 and ActualWidth = 300, Right puts the target
        /// at Left = 400 and the same Top.
        /// </summary>
        void SetPreviewWinPos(PreviewWinPos Pos, Window PrevWin = null)
        {
            if (PrevWin == null)
                PrevWin = PreviewWin;

            PrevWin.Width = ActualWidth;
            PrevWin.Height = ActualHeight;

            switch (Pos)
            {
                case PreviewWinPos.Right: // - справа
                    {
                        PrevWin.Left = this.Left + ActualWidth;
                        PrevWin.Top = this.Top;

                    }
                    break;

                case PreviewWinPos.Down: // - снизу
                    {
                        PrevWin.Left = this.Left;
                        PrevWin.Top = this.Top + ActualHeight;
                    }
                    break;

                case PreviewWinPos.Left: // - слева
                    {
                        PrevWin.Left = this.Left - ActualWidth;
                        PrevWin.Top = this.Top;
                    }
                    break;

                case PreviewWinPos.Up: // - сверху
                    {
                        PrevWin.Left = this.Left;
                        PrevWin.Top = this.Top - ActualHeight;
                    }
                    break;
            }
        }
        /// <summary>
        /// Orders elements by the character code of the last character of Name, so that list index
        /// follows the numeric suffix, for example tb_Chunk1 before tb_Chunk3.
        /// </summary>
        int CompareFwElemsByNumbers(FrameworkElement tb1, FrameworkElement tb2)
        {
            int len = tb1.Name.Length;
            char c1 = tb1.Name.ElementAt(len - 1);
            char c2 = tb2.Name.ElementAt(len - 1);
            if (c1 == c2)
                return 0;

            if (c1 > c2)
                return 1;
            else
                return -1;
        }
        #endregion

        public SoundIndicator_ControlWindow()
        {
            InitializeComponent();
            WPFTranslation wt = new WPFTranslation(this);

            // Until the other constructor replaces it, the target is the preview itself, so OK
            // applies the edits to si_Preview.
            si_Worked = si_Preview;
            PreviewWin.Content = si_Preview;

            PreviewWin.ResizeMode = ResizeMode.NoResize;
            PreviewWin.WindowStyle = System.Windows.WindowStyle.None;
            PreviewWin.Closing += PreviewWin_Closing;
            PreviewWin.IsVisibleChanged += (s, e) =>
            {
                if (PreviewWin.Visibility != Visibility.Visible)
                    return;

                si_Preview.SubOpacity = 1;
                si_Preview.UpdateBarGrids(true);

            };
            // PreviewWin reuses this window's drag handlers, and its mouse-up commits the docking
            // side shown by FrameWin.
            PreviewWin.MouseLeftButtonDown += ControlWin_MouseLeftButtonDown;
            PreviewWin.MouseMove += ControlWin_MouseMove;
            PreviewWin.MouseLeftButtonUp += PreviewWin_MouseLeftButtonUp;

            PreviewWin.Background = new SolidColorBrush(Colors.Azure);
            PreviewWin.Cursor = Cursors.SizeAll;
            PreviewWin.Topmost = true;

            FrameWin.WindowStyle = System.Windows.WindowStyle.None;
            FrameWin.Opacity = 0.3;
            FrameWin.Background = new SolidColorBrush(Colors.Aquamarine);
            FrameWin.AllowsTransparency = true;
            FrameWinPositon = _PreviewWinPositon;
            FrameWin.Focusable = false;
            // The overlay is disabled and unfocusable so it never takes input or focus from the
            // dragged preview; FrameWin_MouseMove still forwards mouse moves.
            FrameWin.IsEnabled = false;
            FrameWin.MouseMove += FrameWin_MouseMove;
            FrameWin.ShowInTaskbar
            = PreviewWin.ShowInTaskbar = false;

            tb_Chunks.Clear();
            // Gathers the chunk editors by name prefix and wires their handlers, so adding a text
            // box or rectangle needs only XAML naming, not code.
            foreach (var child in LayoutGrid.Children)
            {
                if (child is TextBox)
                {
                    TextBox tb = child as TextBox;

                    if (tb.Name.IndexOf("tb_Chunk") == 0)
                    {
                        tb_Chunks.Add(tb);
                        tb.TextChanged += tb_TextChanged;
                        tb.PreviewKeyDown += tb_Chunk0_PreviewKeyDown;
                        tb.LostFocus += tb_LostFocus;
                    }
                }

                if (child is Rectangle)
                {
                    Rectangle r = child as Rectangle;
                    if (r.Name.IndexOf("rect") == 0)
                    {
                        rect_Chunks.Add(r);
                        r.MouseLeftButtonDown += rect_0_MouseLeftButtonDown;
                    }
                }
            }

            // Sorting makes tb_Chunks[i] and rect_Chunks[i] belong to BarChunks[i], which every
            // handler below relies on.
            tb_Chunks.Sort(CompareFwElemsByNumbers);
            rect_Chunks.Sort(CompareFwElemsByNumbers);

            si_Preview.Margin = new Thickness(3);
        }

        /// <summary>
        /// Shows chunk levels as negative decibels: "30" becomes "-30", while empty text or text
        /// that already starts with '-' is left alone.
        /// </summary>
        void tb_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;

            if (tb.Text.Length > 0 && tb.Text[0] != '-')
                tb.Text = '-' + tb.Text;
        }

        void PreviewWin_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            PreviewWinPositon = FrameWinPositon;
            FrameWin.Hide();
        }

        /// <summary>
        /// Keeps the drag going when the cursor is over the overlay by handling it as a move over
        /// PreviewWin.
        /// </summary>
        void FrameWin_MouseMove(object sender, MouseEventArgs e)
        {
            ControlWin_MouseMove(PreviewWin, e);
            e.Handled = true;
        }

        /// <summary>
        /// Closing the preview only hides it and unchecks chb_ShowPreview, unless IsClosing is set;
        /// in that case the overlay is closed too.
        /// </summary>
        void PreviewWin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            PreviewWin.Hide();
            FrameWin.Hide();
            chb_ShowPreview.IsChecked = false;
            if (IsClosing == false)
            {
                e.Cancel = true;
                return;
            }

            FrameWin.Close();
        }
        /// <summary>
        /// After the parameterless constructor has set up the windows, points OK at the given meter
        /// and loads its settings into the preview; with null the preview stays its own target.
        /// </summary>
        public SoundIndicator_ControlWindow(SoundIndicator _si_Worked)
            : this()
        {
            if (_si_Worked != null)
            {
                si_Worked = _si_Worked;
                si_Preview.Copy_SI_Properties(_si_Worked);
            }
        }
        /// <summary>
        /// Each time the window is shown, reloads the preview from si_Worked and refills every
        /// control from it. Hiding it also hides both helper windows.
        /// </summary>
        private void ControlWin_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Visibility != System.Windows.Visibility.Visible)
            {
                PreviewWin.Hide();
                FrameWin.Hide();
                return;
            }

            if (si_Worked != null)
                si_Preview.Copy_SI_Properties(si_Worked);

            if (chb_ShowPreview.IsChecked.Value)
                PreviewWin.Show();

            // Each text box shows the level at the top of its chunk, found from the running sum of
            // MaxValue; this assumes there are at least as many text boxes and rectangles as
            // chunks.
            int mxChunks = si_Preview.BarChunks.Count;
            double Sum = 0;
            for (int i = 0; i < mxChunks; i++)
            {
                Sum += si_Preview.BarChunks[i].MaxValue;
                tb_Chunks[i].Text = '-' + Math.Abs(si_Preview.Rate2Decibel(Sum)).ToString();
                rect_Chunks[i].Fill = si_Preview.BarChunks[i].BarColor;
            }

            tb_MinDecibel.Text = si_Preview.MinDecibel.ToString();
            chb_ShowLRCaptions.IsChecked = si_Preview.ShowLRCaptions;
            chb_ShowEngRusLabels.IsChecked = si_Preview.ShowEngRusLabels;

            sld_PeakFall.Value = si_Preview.PeakFall_Percent;

            // Picks the combo item whose Tag equals the target's grid column and row minus one;
            // for example, column 1 and row 0 give (0, -1).
            Point point = new Point();
            point.X = Grid.GetColumn(si_Worked) - 1;
            point.Y = Grid.GetRow(si_Worked) - 1;

            foreach (ComboBoxItem e1 in cb_WinPosition.Items)
            {
                if ((Point)e1.Tag == point)
                {
                    cb_WinPosition.SelectedItem = e1;
                    break;
                }
            }
        }

        /// <summary>
        /// Like the preview, this window only hides unless IsClosing is set; a real close also
        /// closes PreviewWin, and through its handler FrameWin.
        /// </summary>
        private void ControlWin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            if (IsClosing == false)
            {
                e.Cancel = true;
                return;
            }
            PreviewWin.Close();
        }
        public Action<SoundIndicator, bool> OK_Pressed;

        /// <summary>
        /// Keeps the target's own SubOpacity across the copy, so only the edited settings change.
        /// </summary>
        private void b_OK_Click(object sender, RoutedEventArgs e)
        {
            double so = si_Worked.SubOpacity;
            si_Worked.Copy_SI_Properties(si_Preview);
            si_Worked.SubOpacity = so;
            si_Worked.UpdateBarGrids(true);
            si_Worked.ShowEngRusLabels = si_Preview.ShowEngRusLabels;
            this.Hide();

            if (OK_Pressed != null)
                OK_Pressed(si_Worked, false);
        }

        private void b_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }



        /// <summary>
        /// Copies the A, R, G and B bytes unchanged between the WPF and System.Drawing colour
        /// types, which the WinForms ColorDialog needs.
        /// </summary>
        public static System.Drawing.Color Color_Media2Drawing(System.Windows.Media.Color swmc)
        {
            return System.Drawing.Color.FromArgb(swmc.A, swmc.R, swmc.G, swmc.B);
        }
        public static System.Windows.Media.Color Color_Drawing2Media(System.Drawing.Color sdc)
        {
            return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(sdc.A, sdc.R, sdc.G, sdc.B)).Color;
        }

        /// <summary>
        /// The rectangle's index in the sorted list picks its chunk, and the colour from the dialog
        /// is written into that chunk's brush.
        /// </summary>
        private void rect_0_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int index = rect_Chunks.IndexOf(sender as Rectangle);
            SoundIndicator.BarChunkDefinition bcd = si_Preview.BarChunks[index];

            System.Windows.Forms.ColorDialog cd = new System.Windows.Forms.ColorDialog();
            cd.Color = Color_Media2Drawing(bcd.BarColor.Color);
            cd.AllowFullOpen = true;
            cd.AnyColor = true;
            cd.FullOpen = true;
            cd.ShowHelp = true;
            cd.ShowDialog();

            bcd.BarColor.Color = Color_Drawing2Media(cd.Color);
            si_Preview.UpdateBarGrids(true);
        }

        /// <summary>
        /// IsControlWin_Loaded is set before the checkbox handler runs, because that handler does
        /// nothing before load; FrameWin starts below this window.
        /// </summary>
        private void ControlWin_Loaded(object sender, RoutedEventArgs e)
        {
            Common.WindowStyle.SetNoMinMaxButton(this);
            SetPreviewWinPos(_PreviewWinPositon);
            IsControlWin_Loaded = true;

            chb_ShowPreview_Checked(null, null);
            SetPreviewWinPos(PreviewWinPos.Down, FrameWin);

        }

        private void chb_ShowPreview_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsControlWin_Loaded)
                return;

            PreviewWin.Visibility = (chb_ShowPreview.IsChecked == true) ? Visibility.Visible : Visibility.Hidden;
        }

        private void chb_ShowLRCaptions_Checked(object sender, RoutedEventArgs e)
        {
            si_Preview.ShowLRCaptions = (chb_ShowLRCaptions.IsChecked == true);
        }

        /// <summary>
        /// Moves a border only for edits that follow a key press, so text written by code in
        /// ControlWin_IsVisibleChanged or b_Default_Click leaves the chunks unchanged.
        /// </summary>
        private void tb_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (KeyPressed == false)
                return;

            //если в поле ничего не введено
            if ((sender as TextBox).Text == "")
                return;

            MoveBarChunkBorder(sender as TextBox);
            KeyPressed = false;
        }

        /// <summary>
        /// Only the top-row digit keys D0 to D9 pass through, plus the listed editing keys and the
        /// minus key; every other key is swallowed.
        /// </summary>
        private void tb_Chunk0_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            KeyPressed = true;
            if (e.Key < Key.D0 || e.Key > Key.D9)
            {
                e.Handled = true;
            }

            if (
            e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Tab
             || e.Key == Key.Return || e.Key == Key.Escape
            || e.Key == Key.Left || e.Key == Key.Right
            || e.Key == Key.OemMinus)
            {
                e.Handled = false;
            }

        }

        /// <summary>
        /// Moves the border between chunk N and chunk N + 1 to the typed level, clamped between the
        /// levels of the two neighbouring text boxes. The combined rate of the two chunks stays
        /// Decibel2Rate(-down) - Decibel2Rate(-up). Example: with texts -60, -30 and -10, typing 40
        /// into the middle box gives up = 60 and down = 10, so 40 is kept. Chunk 1 becomes
        /// rate(-40) - rate(-60) and chunk 2 becomes rate(-10) - rate(-40).
        /// </summary>
        private void MoveBarChunkBorder(TextBox tb)
        {
            if (tb_Chunks.Count == 0)
                return;

            if (tb.Text == "" || tb.Text == "-")
                return;

            //номер введенного и тот, по которому двигаем границу
            //индекса нет-он равен номеру элемента в тексбоксе
            int ChunkNumber = tb_Chunks.IndexOf(tb);
            double up_border;

            // Chunk 0 is bounded above by the meter's minimum level, and every other chunk by the
            // previous box; the cap below keeps either within MinDecibel.
            if (ChunkNumber == 0)
                up_border = Math.Abs(si_Preview.MinDecibel);
            else
                up_border = String2AbsDouble(tb_Chunks[ChunkNumber - 1].Text);

            if (up_border > -si_Preview.MinDecibel)
                up_border = -si_Preview.MinDecibel;

            double down_border;
            //если список тексбоксов уже кончился (наткнулись на последний, и достаточно взять 0)
            if (ChunkNumber == si_Preview.BarChunks.Count - 1)
                down_border = 0;
            else
                down_border = String2AbsDouble(tb_Chunks[ChunkNumber + 1].Text);

            // Neighbours whose levels are out of order leave the chunks untouched instead of
            // producing a negative width.
            if (down_border > up_border)
                return;

            double dCurrBorder = String2AbsDouble(tb.Text);
            if (double.IsNaN(dCurrBorder))
                return;

            if (dCurrBorder < down_border)
                dCurrBorder = down_border;

            if (dCurrBorder > up_border)
                dCurrBorder = up_border;

            // The last chunk has no next chunk to absorb the difference.
            if (ChunkNumber >= si_Preview.BarChunks.Count - 1)
                return;

            //границы выбранного канала, индексом заведует ChunkNumber
            //значит у следующего
            SoundIndicator.BarChunkDefinition bcd2 = si_Preview.BarChunks[ChunkNumber + 1];

            //промежуточные значения, переменные из предыдущих версий
            double Nesh2 = si_Preview.Decibel2Rate(-down_border);
            double Nesh4 = si_Preview.Decibel2Rate(-up_border);
            double Nesh3 = si_Preview.Decibel2Rate(-dCurrBorder);

            //передвижение границы между каналами
            si_Preview.BarChunks[ChunkNumber].MaxValue = (Nesh3 - Nesh4);

            //уменьшение другого канала, соответственно;
            bcd2.MaxValue = (Nesh2 - Nesh3);

            si_Preview.UpdateBarGrids(true);
            return;
        }

        /// <summary>
        /// Keeps PreviewWin docked while this window moves.
        /// </summary>
        private void ControlWin_LocationChanged(object sender, EventArgs e)
        {
            SetPreviewWinPos(_PreviewWinPositon);
        }

        /// <summary>
        /// Drags the sender by the cursor's offset from StartPoint, and releasing the button at any
        /// point ends the drag and hides the overlay.
        /// </summary>
        private void ControlWin_MouseMove(object sender, MouseEventArgs e)
        {
            Window w = sender as Window;
            if (e.LeftButton == MouseButtonState.Released)
            {
                IsDragging = false;
                if (FrameWin.IsVisible)
                    FrameWin.Hide();

                return;
            }

            if (IsDragging == false)
                return;

            Point CurPoint = e.GetPosition(w);

            w.Left = w.Left + CurPoint.X - StartPoint.X;
            w.Top = w.Top + CurPoint.Y - StartPoint.Y;

            if (w != PreviewWin)
                return;

            // While PreviewWin is being dragged, the angle from this window's centre to the cursor
            // picks the docking side. dY is flipped because screen Y grows downward.
            double FrameWin_CX = ControlWin.Left + ControlWin.ActualWidth / 2;
            double FrameWin_CY = ControlWin.Top + ControlWin.ActualHeight / 2;

            double dX = w.Left + CurPoint.X - FrameWin_CX;
            double dY = FrameWin_CY - w.Top - CurPoint.Y;
            // The angle is in radians, so 1 is about 57 degrees. For example, dX = 100 and dY = 50
            // give atan(0.5) ≈ 0.46, so the side is Right. If dX is 0 the angle is π/2, so the
            // side is vertical. An angle of exactly 1, or NaN when the cursor is at the centre,
            // keeps the previous side.
            double shavel = Math.Abs(Math.Atan(dY / dX));

            if (shavel < 1)
            {
                if (dX > 0)
                    FrameWinPositon = PreviewWinPos.Right;
                else
                    FrameWinPositon = PreviewWinPos.Left;
            }

            if (shavel > 1)
            {
                if (dY > 0)
                    FrameWinPositon = PreviewWinPos.Up;
                else
                    FrameWinPositon = PreviewWinPos.Down;
            }

            SetPreviewWinPos(FrameWinPositon, FrameWin);

            if (!FrameWin.IsVisible)
                FrameWin.Show();

            // Focus goes back to the dragged window after the overlay is shown.
            w.Focus();
        }

        private void ControlWin_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            IsDragging = true;
            // The offset is measured in the pressed element's own coordinates, the same ones
            // ControlWin_MouseMove reads.
            StartPoint = e.GetPosition((sender as UIElement));
        }

        /// <summary>
        /// When this window gets focus, the visible preview is brought forward and focus is then
        /// taken back. This is skipped while the cursor is over cb_WinPosition or its drop-down is
        /// open, so using the combo box is not interrupted.
        /// </summary>
        private void ControlWin_GotFocus(object sender, RoutedEventArgs e)
        {
            if (PreviewWin.IsVisible)
            {
                Point p = Mouse.GetPosition(cb_WinPosition);
                if (p.X > 0 && p.X < cb_WinPosition.ActualWidth
                    && p.Y > 0 && p.Y < cb_WinPosition.ActualHeight)
                    return;

                if (cb_WinPosition.IsDropDownOpen)
                    return;

                PreviewWin.Activate();
                ControlWin.Focus();
            }
        }

        /// <summary>
        /// Rebuilds every chunk from the text boxes against the new minimum level; text that does
        /// not parse resets it to -96.
        /// </summary>
        private void tb_MinDecibel_LostFocus(object sender, RoutedEventArgs e)
        {
            tb_LostFocus(sender, e);

            double MinDecibel1 = String2AbsDouble(tb_MinDecibel.Text);
            if (double.IsNaN(MinDecibel1))
                tb_MinDecibel.Text = "-96";

            MinDecibel1 = String2AbsDouble(tb_MinDecibel.Text);
            for (int i = 0; i < si_Preview.BarChunks.Count; i++)
            {
                SoundIndicator.BarChunkDefinition
                    bcd = si_Preview.BarChunks[i];

                double top = String2AbsDouble(tb_Chunks[i].Text);
                double width;

                // Each chunk's decibel width runs from its own level to the previous box, or to
                // the minimum for chunk 0, and is then capped at the minimum. Example: with
                // minimum 50 and texts -60 and -30, chunk 0 lies past the minimum and gets width
                // 0. Chunk 1 starts at 60 - 30 = 30 and is capped to 50 - 30 = 20.
                if (i > 0)
                    width = String2AbsDouble(tb_Chunks[i - 1].Text) - top;
                else
                    width = MinDecibel1 - top;

                if (top + width > MinDecibel1)
                    width = MinDecibel1 - top;

                if (width < 0 || top > MinDecibel1)
                    width = 0;

                bcd.MaxValue = SoundIndicator.Decibel2ChunkLen(-width, -MinDecibel1, 10);
            }
            si_Preview.MinDecibel = -MinDecibel1;
            si_Preview.UpdateBarGrids(true);
        }

        /// <summary>
        /// Accepts either ',' or '.' as the decimal mark and drops the sign, so "-12,5" gives 12.5;
        /// text that does not parse gives NaN, which callers check for.
        /// </summary>
        static public double String2AbsDouble(string s)
        {
            s = s.Replace(',', '.');
            double d;
            if (double.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d) == false)
                return double.NaN;

            return Math.Abs(d);
        }

        /// <summary>
        /// Restores the default chunks and a -96 minimum, then fills the text boxes by walking down
        /// from 96. Each box shows the running level minus its chunk's decibel length, and the
        /// running level then drops by that length.
        /// </summary>
        private void b_Default_Click(object sender, RoutedEventArgs e)
        {
            si_Preview.BarChunks = new SoundIndicator.BarChunkDefinitions(si_Preview.BarChunksList_Default, double.NaN);
            si_Preview.MinDecibel = -96;

            tb_MinDecibel.Text = (-si_Preview.MinDecibel).ToString();
            double EvenSum = -si_Preview.MinDecibel;


            int mxChunks = si_Preview.BarChunks.Count;

            for (int cn = 0; cn < mxChunks; cn++)
            {
                double Decibel = -si_Preview.ChunkLen2Decibel(si_Preview.BarChunks[cn].MaxValue);
                tb_Chunks[cn].Text = (EvenSum - Decibel).ToString();

                rect_Chunks[cn].Fill = si_Preview.BarChunks[cn].BarColor;
                EvenSum -= Decibel;
            }

            si_Preview.UpdateBarGrids(true);
        }

        private void chb_ShowEngRusLabels_Checked(object sender, RoutedEventArgs e)
        {
            si_Preview.ShowEngRusLabels = (chb_ShowEngRusLabels.IsChecked == true);
            
        }

        /// <summary>
        /// Accepts top-row and keypad digits, editing keys and the arrow keys. Other keys are
        /// swallowed only when no modifier is held.
        /// </summary>
        private void tb_PeakFall_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key < Key.D0 || e.Key > Key.D9)
            {
                if (e.Key < Key.NumPad0 || e.Key > Key.NumPad9)
                {
                    if (Keyboard.Modifiers == ModifierKeys.None)
                    {
                        e.Handled = true;
                    }
                }
            }

            if (e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Tab
             || e.Key == Key.Return || e.Key == Key.Escape
            || e.Key == Key.Left || e.Key == Key.Right
            || e.Key == Key.Up || e.Key == Key.Down
            )
            {
                e.Handled = false;
            }
            // Any decimal key adds at most one comma at the end of the text and moves the caret
            // after it, so the comma is always the text's decimal mark.
            if (e.Key == Key.OemPeriod || e.Key == Key.OemComma || e.Key == Key.Decimal)
            {
                if (tb_PeakFall.Text.IndexOf(',') == -1)
                    tb_PeakFall.Text += ',';

                e.Handled = true;

                tb_PeakFall.SelectionStart = tb_PeakFall.Text.Length;
                tb_PeakFall.SelectionLength = 1;
            }
        }

        /// <summary>
        /// Parses the peak-fall text, accepting only a decimal point and no sign. Text out of range
        /// is replaced by the nearest slider limit, and the slider keeps its value within its own
        /// limits.
        /// </summary>
        private void tb_PeakFall_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (UserInput == false)
                return;

            if (tb_PeakFall.Text == "Off" || tb_PeakFall.Text == "")
                return;

            double dSpeed;

            if (double.TryParse(tb_PeakFall.Text.Replace(',', '.'), System.Globalization.NumberStyles.AllowDecimalPoint,CultureInfo.InvariantCulture,out dSpeed) == false)
                return;

            if (dSpeed > sld_PeakFall.Maximum)
            {
                tb_PeakFall.Text = sld_PeakFall.Maximum.ToString();
                PutCursorToLastPos(tb_PeakFall);
            }

            if (dSpeed < sld_PeakFall.Minimum)
            {
                tb_PeakFall.Text = sld_PeakFall.Minimum.ToString();
                PutCursorToLastPos(tb_PeakFall);
            }

            sld_PeakFall.Value = dSpeed;
        }

        /// <summary>
        /// Shows values of 0 and above with a comma and at most two decimals, for example 1.2345 as
        /// "1,23"; negative values show as "Off".
        /// </summary>
        private void sld_PeakFall_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            string s;
            if (e.NewValue >= 0)
            {
                s = e.NewValue.ToString(CultureInfo.InvariantCulture);
                int Indx = s.IndexOf('.');
                if (Indx != -1)
                {
                    s = s.Replace('.', ',');
                    //оставляем два знака после запятой, либо их меньше, либо обрезаем
                    if (s.Length > (Indx + 3))
                        s = s.Remove(Indx + 3);
                }
            }
            else
                s = "Off";

            // A text of "0," is left as the user typed it, so that writing the value back would
            // not remove the comma before the next digit is typed.
            if (tb_PeakFall.Text != "0,")
            {
                UserInput = false;
                tb_PeakFall.Text = s;
                PutCursorToLastPos(tb_PeakFall);
                UserInput = true;
            }

            si_Preview.PeakFall_Percent = e.NewValue;
        }

        /// <summary>
        /// Puts the caret at the end of the text after the text has been replaced in code.
        /// </summary>
        private void PutCursorToLastPos(TextBox tb)
        {
            tb.SelectionStart = tb.Text.Length;
            tb.SelectionLength = 1;
        }

        /// <summary>
        /// The selected item's Tag is a grid offset: a nonzero X turns the preview to 270 degrees
        /// and a nonzero Y to 0 degrees. When both are nonzero Y wins, and (0, 0) keeps the current
        /// angle.
        /// </summary>
        private void cb_WinPosition_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((sender as ComboBox).SelectedItem == null)
                return;

            ComboBoxItem cbi = (sender as ComboBox).SelectedItem as ComboBoxItem;
            if (cbi == null)
                return;
            Point p = (Point)cbi.Tag;

            if (p.X != 0)
            {
                si_Preview.RotateToAngle = SoundIndicator.RightAngles.Angle270;
            }

            if (p.Y != 0)
            {
                si_Preview.RotateToAngle = SoundIndicator.RightAngles.Angle0;
            }
        }
    }
}
