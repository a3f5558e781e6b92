/*
 * Draws a WPF audio level meter with four bars, shown as one or two labelled left/right pairs;
 * each bar is split into colored chunks that fill in proportion to the level. A level written into
 * an element of Rates, Decibels, Volumes_Int16 or Volumes_Float is turned into a 0..1 fraction and
 * copied into the same index of the other three collections through their CollectionChanged
 * handlers. Once all four hold the level, the matching BarGrid receives the rate. Each BarGrid
 * lays its chunks out as star-sized columns plus a trailing column for the unfilled rest, and a
 * main bar can also draw a falling peak marker. SI_Repaint rebuilds MainGrid's rows, columns,
 * labels and bar placement from the orientation, rotation, language and caption settings, and it
 * needs the grids that UpdateBarGrids creates.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace ZendeTia.Controls
{
    /// <summary>
    /// Interaction logic for SoundIndicator.xaml
    /// </summary>
    public partial class SoundIndicator : UserControl
    {
        /// <summary>
        /// Opacity of the chunk brushes in the two background grids; MainOpacity is used for the
        /// four level bars.
        /// </summary>
        public double SubOpacity = 0.2;
        public double MainOpacity = 1;


        /// <summary>
        /// Four parallel views of the same per-bar levels: Rates in 0..BarLen units, Decibels,
        /// Volumes_Int16 as 0..32767 amplitude and Volumes_Float as 0..1 amplitude. Index i drives
        /// BarGrids[i].
        /// </summary>
        public ObservableCollection<Double> Rates = new ObservableCollection<Double>(new Double[4]);


        public ObservableCollection<Double> Decibels = new ObservableCollection<Double>(new Double[4]);
        public ObservableCollection<Int16> Volumes_Int16 = new ObservableCollection<Int16>(new Int16[4]);
        public ObservableCollection<float> Volumes_Float = new ObservableCollection<float>(new float[4]);

        /// <summary>
        /// Indexes 0 and 1 are the first L/R pair and 2 and 3 the second; SubGrid1 and SubGrid2 sit
        /// behind the pairs and show the full color scale dimmed.
        /// </summary>
        public ObservableCollection<BarGrid> BarGrids = new ObservableCollection<BarGrid>();
        BarGrid SubGrid1;
        BarGrid SubGrid2;

        public BarChunkDefinitions BarChunksList_Default = new BarChunkDefinitions();
        /// <summary>
        /// Scale length in rate units; the default chunk lengths add up to it.
        /// </summary>
        public int BarLen = 10;

        /// <summary>
        /// tb_1 and tb_2 point at these labels or at null, as OrganizeTextBlocks decides; a null
        /// tb_2 means only one pair of bars is laid out.
        /// </summary>
        public SI_TextBlock tb_Rus = new SI_TextBlock();
        public SI_TextBlock tb_Eng = new SI_TextBlock();
        SI_TextBlock tb_1;
        SI_TextBlock tb_2;
        string _EngBarText = "ENG";
        string _RusBarText = "RUS";
        /// <summary>
        /// A negative value keeps peak markers hidden, the same as the BarGrid default of -1.
        /// </summary>
        double _PeakFall_Percent = -1;

        [Category("Common")]
        [Description("Число процентов шкалы, на которые падает пик громкости за один кадр (вызов). Если PeakFall_Percent < 0, пики не отображаются")]
        public double PeakFall_Percent
        {
            get { return _PeakFall_Percent; }
            set
            {
                _PeakFall_Percent = value;
                foreach (BarGrid b in BarGrids) 
                    b.PeakFallStep_Percent = value;
            }
        }
        /// <summary>
        /// Vertical star sizes: columns are label, L/R caption and bars; rows alternate 2-unit
        /// separators with 10-unit bars, with a 5-unit gap at index 4 between the pairs.
        /// </summary>
        double[] Vertical_CDs = new double[3] { 10, 10, 80 };
        double[] Vertical_RDs = new double[9] { 2, 10, 2, 10, 5, 10, 2, 10, 2 };

        /// <summary>
        /// Horizontal layout puts the second pair beside the first: label, L/R caption, bars,
        /// second label, second bars, with bars in rows 1 and 3.
        /// </summary>
        double[] Horizontal_CDs = new double[5] { 10, 10, 80, 10, 80 };
        double[] Horizontal_RDs = new double[5] { 2, 10, 2, 10, 2 };

        public SoundIndicator()
        {
            InitializeComponent();
            IndicatorOrientationChanged(this, new DependencyPropertyChangedEventArgs());

            //по умолчанию отображаются обе строки - английская и русская
            tb_1 = tb_Eng;
            tb_2 = tb_Rus;

            // Each default chunk is the span from its decibel mark up to the top, using MinDecibel
            // -96 and BarLen 10 at this point: -36 gives 3.75, -12 gives 1.25, -9 gives 0.9375 and
            // -3 gives 0.3125, so the five lengths add up to exactly 10.
            BarChunksList_Default.Add(new BarChunkDefinition(Decibel2ChunkLen(-36), new SolidColorBrush(Colors.MidnightBlue)));
            BarChunksList_Default.Add(new BarChunkDefinition(Decibel2ChunkLen(-12), new SolidColorBrush(Colors.MediumBlue)));
            BarChunksList_Default.Add(new BarChunkDefinition(Decibel2ChunkLen(-36), new SolidColorBrush(Colors.Green)));
            BarChunksList_Default.Add(new BarChunkDefinition(Decibel2ChunkLen(-9), new SolidColorBrush(Colors.Goldenrod)));
            BarChunksList_Default.Add(new BarChunkDefinition(Decibel2ChunkLen(-3), new SolidColorBrush(Colors.Red)));

            // The working list gets its own cloned brushes at MainOpacity, so changing it leaves
            // BarChunksList_Default untouched.
            BarChunksList = new BarChunkDefinitions(BarChunksList_Default, MainOpacity);

            Rates.CollectionChanged+=Rates_CollectionChanged;
            Decibels.CollectionChanged += Decibels_CollectionChanged;
            Volumes_Float.CollectionChanged += Volumes_Float_CollectionChanged;
            Volumes_Int16.CollectionChanged += Volumes_Int16_CollectionChanged;
            // Builds the grids without painting; the layout is drawn later by SI_Repaint.
            UpdateBarGrids(false);
        }


        /// <summary>
        /// Replaces all six BarGrids with new ones built from the current BarChunksList and
        /// MinDecibel, starting at zero level. New grids take the BarGrid default
        /// PeakFallStep_Percent of -1, so PeakFall_Percent has to be set after this call for peaks
        /// to show. SI_Repaint uses BarGrids[0..3] and both sub grids, so this must run before any
        /// repaint.
        /// </summary>
        public void UpdateBarGrids(bool RepaintGrid)
        {
            BarGrids.Clear();
            SubGrid1 = new BarGrid(BarChunksList, MinDecibel, SubOpacity, true);
            SubGrid2 = new BarGrid(BarChunksList, MinDecibel, SubOpacity, true);

            for (int i = 0; i <= 3; i++)
                BarGrids.Add(new BarGrid(BarChunksList, MinDecibel, MainOpacity, false));
            
            if (RepaintGrid)
                SI_Repaint();
        }
        // Собственно все, что нужно если хочешь только общую картинку
        public static double Decibel2Rate(double Decibel, double MinDecibel, double BarLen)
        {
            // Linear map of MinDecibel to 0 and 0 dB to BarLen: with -96 and 10, -48 dB gives
            // (-96+48)*10/-96 = 5. The result is not clamped.
            return (MinDecibel - Decibel) * BarLen / MinDecibel;
        }
        public double Decibel2Rate(double Decibel)
        {
            return (MinDecibel - Decibel) * BarLen / MinDecibel;
        }

        /// <summary>
        /// Inverse of Decibel2Rate: rate 5 on a 10-long scale with MinDecibel -96 gives -96*(1-0.5)
        /// = -48.
        /// </summary>
        public static double Rate2Decibel(double Rate, double MinDecibel, double BarLen)
        {
            return MinDecibel * (1 - Rate / BarLen);
        }
        public double Rate2Decibel(double Rate)
        {
            return MinDecibel * (1 - Rate / BarLen);
        }

        // А это нужно для раскрашивания
        // Длины каждого индикатора
        public static double Decibel2ChunkLen(double Decibel, double MinDecibel, double BarLen)
        {
            // BarLen minus the rate, the distance from the mark to the top: -36 dB with -96 and 10
            // gives 10 - 6.25 = 3.75.
            return BarLen - Decibel2Rate(Decibel, MinDecibel, BarLen);
        }
        public double Decibel2ChunkLen(double Decibel)
        {
            return BarLen - Decibel2Rate(Decibel, MinDecibel, BarLen);
        }

        /// <summary>
        /// Inverse of Decibel2ChunkLen: 3.75 on a 10-long scale with MinDecibel -96 gives -36.
        /// </summary>
        public static double ChunkLen2Decibel(double ChunkLen, double MinDecibel, double BarLen)
        {
            return MinDecibel * ChunkLen / BarLen;
        }
        public double ChunkLen2Decibel(double ChunkLen)
        {
            return MinDecibel * ChunkLen / BarLen;
        }

        /// <summary>
        /// One colored segment of a bar: a Rectangle in its own grid column, whose star width is
        /// CurValue and is capped at MaxValue by BarGrid. Each instance owns a clone of the brush
        /// it is given.
        /// </summary>
        public class BarChunkDefinition
        {
            System.Windows.Controls.ColumnDefinition _CD = null;
            SolidColorBrush _BarColor = null;
            double _CurValue = 0.0;

            Rectangle Rect = new Rectangle();
            /// <summary>
            /// Opacity lives on the fill brush, so it needs BarColor to be set first; Rect.Fill is
            /// null before that.
            /// </summary>
            public double Opacity { get { return Rect.Fill.Opacity; } set { Rect.Fill.Opacity = value; } }
            /// <summary>
            /// Assigning a column places Rect in that column of the column's owning Grid, so the
            /// column must already be in a Grid's ColumnDefinitions. Assigning null only clears the
            /// field.
            /// </summary>
            internal ColumnDefinition CD
            {
                get { return _CD; }
                set
                {
                    _CD = value;
                    if (_CD == null) return;
                    Grid grid = (_CD.Parent as Grid);
                    grid.Children.Add(Rect);
                    Grid.SetColumn(Rect, grid.ColumnDefinitions.IndexOf(_CD));
                }
            }
            public SolidColorBrush BarColor { get { return _BarColor; } set { Rect.Fill = value; _BarColor = value; } }
            /// <summary>
            /// Данные из таблицы
            /// </summary>
            public double MaxValue { get; set; }
            //отображаемые данные
            public double CurValue
            {
                get { return _CurValue; }
                // The value goes straight into the column's star width, so CD must be assigned
                // before this is set.
                set
                {
                    _CurValue = value;
                    GridLength gl = new GridLength(_CurValue, GridUnitType.Star);
                    CD.Width = gl;
                }
            }

            public BarChunkDefinition()
            {
                MaxValue = 1.0;
            }

            /// <summary>
            /// Cloning keeps opacity changes on this chunk from reaching the brush it was copied
            /// from.
            /// </summary>
            public BarChunkDefinition(double Max, SolidColorBrush ColorBrush)
            {
                SolidColorBrush cb = ColorBrush.Clone();
                MaxValue = Max;
                BarColor = cb;
            }
        }

        public class BarChunkDefinitions : ObservableCollection<BarChunkDefinition>
        {
            public BarChunkDefinitions() : base() { }

            /// <summary>
            /// Builds an independent copy: each entry gets a fresh Rect and cloned brush, the same
            /// MaxValue and column, and either the given Opacity or, when it is NaN, the source
            /// entry's opacity.
            /// </summary>
            public BarChunkDefinitions(BarChunkDefinitions CopyFrom, double Opacity)
                : base()
            {
                BarChunkDefinition NewBCD;
                foreach (BarChunkDefinition b in CopyFrom)
                {
                    NewBCD = new BarChunkDefinition(b.MaxValue, b.BarColor);
                    // A source chunk with a column makes the new Rect join the same grid and
                    // column; chunks not yet attached have none, so nothing is placed.
                    NewBCD.CD = b.CD;

                    if (Double.IsNaN(Opacity))
                        NewBCD.Opacity = b.Opacity;
                    else
                        NewBCD.Opacity = Opacity;

                    Add(NewBCD);
                }
            }
        }

        /// <summary>
        /// Grid that draws one bar: each chunk's column is sized by how much of it the level fills,
        /// and a final column takes the rest, so the colored part covers CurRate/TotalRate of the
        /// width. A main grid also carries a 2-pixel peak marker; a sub grid has none.
        /// </summary>
        public class BarGrid : Grid 
        {
            /// <summary>
            /// Sum of the chunk MaxValues, the full-scale rate; zero until the constructor has
            /// added the chunks.
            /// </summary>
            double TotalRate;
            BarChunkDefinitions BCDs;
            public Rectangle PeakRect = null;
            public SolidColorBrush PeakBrush = null;

            double _CurRate;

            public double PeakFallStep_Percent = -1;

            /// <summary>
            /// Highest recent rate; it falls a step on each CurRate update while the marker is
            /// drawn.
            /// </summary>
            double PeakRate;

            double _MinDecibel;
            /// <summary>
            /// Re-derives the rate from the stored level under the new floor: a stored -48 dB moves
            /// from half scale to 0 when MinDecibel goes from -96 to -48.
            /// </summary>
            internal double MinDecibel
            {
                get { return _MinDecibel; }
                set
                {
                    _MinDecibel = value;
                    // Пересчет громкости в линейную шкалу
                    CurDecibel = _CurDecibel;
                }
            }

            /// <summary>
            /// Hides the marker and resets PeakRate so the next non-zero level starts a new peak; a
            /// sub grid is left as is.
            /// </summary>
            public void ClearPeaks()
            {
                if (PeakRect == null) return; 
                PeakRect.Visibility = System.Windows.Visibility.Hidden;
                PeakRate = 0;
            }

            double _CurDecibel;
            public double CurDecibel
            {
                get{return _CurDecibel;}
                set
                {
                    // Converts against TotalRate, which matches the control's BarLen for the
                    // default chunks; a negative rate, below MinDecibel, is raised to 0.
                    double a = SoundIndicator.Decibel2Rate(value,MinDecibel,TotalRate);
                    CurRate = a >= 0 ? a : 0;
                    // CurRate has already stored a level derived from the rate; this replaces it
                    // with the given value, or with 0 when the value is below _MinDecibel.
                    _CurDecibel = value >= _MinDecibel ? value : 0;
                }
            }
            /// <summary>
            /// Darkens a chunk color for the peak marker by weighting the channels 0.3, 0.59 and
            /// 0.11 and forcing it opaque: Red 255,0,0 becomes 76,0,0.
            /// </summary>
            Color ChangeColor(Color InColor)
            {
                Color OutC = InColor;
                OutC.R = (byte)(.3 * InColor.R);
                OutC.G = (byte)(.59 * InColor.G);
                OutC.B = (byte)(.11 * InColor.B);
                OutC.A = 255;

                return OutC;
            }

            public double CurRate
            {
                get { return _CurRate; }
                set
                {                   
                    _CurRate = value;
                    // The constructor reaches here through MinDecibel before any chunk or column
                    // exists; this return keeps the null BCDs and empty ColumnDefinitions from
                    // being touched.
                    if (TotalRate == 0) return;
                    //Если надо пересчитать в толщину
                    _CurDecibel = MinDecibel * (1 - _CurRate / TotalRate);

                    double RangeRate = value;
                    double s = 0;

                    // The marker position is computed from ActualWidth, so it is only moved once
                    // the grid has been laid out.
                    if (ActualWidth != 0 && PeakRect != null)
                    {
                        // A zero level hides the marker but keeps PeakRate, so the marker comes
                        // back at the held peak on the next non-zero level.
                        if (PeakFallStep_Percent < 0 || _CurRate == 0)
                        {
                            PeakRect.Visibility = System.Windows.Visibility.Hidden;
                        }
                        else
                        {
                            if (_CurRate > PeakRate) PeakRate = _CurRate;

                            PeakRect.Visibility = System.Windows.Visibility.Visible;

                            // Colors the marker after the first chunk whose running MaxValue total
                            // reaches the peak: a peak of 5 on the default chunks stops at the
                            // second (3.75 + 1.25). Above TotalRate no chunk matches and the
                            // previous color stays.
                            foreach (BarChunkDefinition q in BCDs) 
                            {
                                s += q.MaxValue;
                                if (s >= PeakRate) 
                                {
                                    PeakBrush.Color = ChangeColor(q.BarColor.Color);
                                    break; 
                                }
                            }
                            Thickness NewMargin = new Thickness();
                            // Puts the marker's right edge at the peak's share of the width:
                            // PeakRate 8, TotalRate 10 and ActualWidth 200 give a left margin of
                            // 158.
                            NewMargin.Left = PeakRate / TotalRate * ActualWidth - PeakRect.Width;

                            if (NewMargin.Left > 0)
                            {
                                PeakRect.Margin = NewMargin;
                                // The peak drops by PeakFallStep_Percent/TotalRate per call, 0.1
                                // for a step of 1 on a 10-long scale, until a higher level lifts
                                // it again; when the margin is not positive it neither moves nor
                                // falls.
                                PeakRate -= PeakFallStep_Percent / TotalRate;
                            }
                        }
                    }

                    s = 0;
                    // Fills chunks in order, each up to its MaxValue, carrying the remainder on: a
                    // rate of 5 on the default chunks fills 3.75 and 1.25 and leaves the other
                    // three at 0.
                    foreach (BarChunkDefinition b in BCDs)
                    {
                        if (RangeRate > b.MaxValue) b.CurValue = b.MaxValue;
                        else b.CurValue = RangeRate;

                        s+=b.CurValue;

                        RangeRate -= b.MaxValue;
                        if (RangeRate < 0) RangeRate = 0;
                    }
                    // The trailing column takes the rest of TotalRate, so the star widths sum to
                    // it; a rate above TotalRate fills every chunk and leaves this column at 0.
                    ColumnDefinition LastCD = ColumnDefinitions[ColumnDefinitions.Count - 1];

                    LastCD.Width = new GridLength(TotalRate - s, GridUnitType.Star);
                }
            }

            /// <summary>
            /// Adds this bar to Owner at the given cell and moves SubGrid to the same cell; SubGrid
            /// must already be a child of Owner, as SI_Repaint arranges. A null Owner leaves
            /// everything untouched.
            /// </summary>
            public void SetOwnerGrid(Grid Owner, int Col, int Row, Grid SubGrid)
            {
                if (Owner == null) return;
                Owner.Children.Add(this);
                Grid.SetColumn(this, Col);
                Grid.SetRow(this, Row);
                if (SubGrid != null) 
                {
                    Grid.SetColumn(SubGrid, Col);
                    Grid.SetRow(SubGrid, Row);
                }
            }

            public BarGrid(BarChunkDefinitions _BCDs, double _MinDec, double Opacity, bool IsSubGrid)
                : base()
            {
                TotalRate = 0;
                MinDecibel = _MinDec;
                // Each grid gets its own copy of the chunks, with its own Rects and brushes at the
                // requested opacity.
                BCDs = new BarChunkDefinitions(_BCDs, Opacity);

                ColumnDefinition cd = null;

                foreach (BarChunkDefinition bgl in BCDs)
                {
                    cd = new ColumnDefinition();
                    cd.Width = new GridLength(bgl.MaxValue, GridUnitType.Star);//MaxValue
                    TotalRate += bgl.MaxValue;//MaxValue
                    ColumnDefinitions.Add(cd);
                    // The column is added to ColumnDefinitions first, because CD places the
                    // chunk's Rect through the column's parent Grid.
                    bgl.CD = cd;
                }
                // Trailing zero-width column that CurRate widens to hold the empty part of the
                // bar.
                cd = new ColumnDefinition();
                cd.Width = new GridLength(0, GridUnitType.Star);
                ColumnDefinitions.Add(cd);

                if (!IsSubGrid)
                {
                    PeakRect = new Rectangle();
                    PeakBrush = new SolidColorBrush();
                    PeakRect.Visibility = System.Windows.Visibility.Hidden;
                    PeakRect.Width = 2;

                    PeakRect.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                    PeakRect.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    PeakRect.Fill = PeakBrush;

                    Children.Add(PeakRect);
                    // Spanning every column and aligned left, the marker can be placed anywhere on
                    // the bar by its left margin.
                    Grid.SetColumnSpan(PeakRect, ColumnDefinitions.Count);
                }
            }

            /// <summary>
            /// Builds a main grid, with peak marker, and places it straight into Owner; the opacity
            /// argument goes to the chunks.
            /// </summary>
            public BarGrid(BarChunkDefinitions _BCDs, double _MinDec, double SubOpacity, Grid Owner, int Col, int Row)
                : this(_BCDs, _MinDec, SubOpacity, false)
            {
                SetOwnerGrid(Owner, Col, Row, null);
            }
        }

/// <summary>
/// Подписи в шкале звукового индикатора
/// </summary>
/// 
        public class SI_TextBlock : TextBlock
        {
            /// <summary>
            /// Values for the IsVerticalContent argument of SetOwnerGrid.
            /// </summary>
            public const bool VerticalText = true;
            public const bool HorizontalText = false;

            public SI_TextBlock()
                : base()
            {

            }

            /// <summary>
            /// Styles, rotates and adds the label at Col and Row. OwnerGrid's Width, Height and
            /// definitions must be set first, since the cell size is the cell's share of the star
            /// totals.
            /// </summary>
            public void SetOwnerGrid(Grid OwnerGrid, int Col, int Row, RightAngles GridAngle, bool IsVerticalContent)
            {                
                FontSize = 10;

                HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                VerticalAlignment = System.Windows.VerticalAlignment.Center;

                double TotalW = 0;
                foreach (ColumnDefinition item in OwnerGrid.ColumnDefinitions)
                    TotalW += item.Width.Value;

                double TotalH = 0;
                foreach (RowDefinition item in OwnerGrid.RowDefinitions)
                    TotalH += item.Height.Value;

                // With a vertical layout 100 wide, column 0 has 10 of 100 star units, so the cell
                // is 10 wide.
                double MiniGridW = OwnerGrid.Width / TotalW * OwnerGrid.ColumnDefinitions[Col].Width.Value;
                double MiniGridH = OwnerGrid.Height / TotalH * OwnerGrid.RowDefinitions[Row].Height.Value;

                double myAngle = 0;

                // Вертикальный текст
                if (IsVerticalContent)
                {
                    // Vertical labels span three rows so they cover a whole L/R pair with its
                    // separator.
                    myAngle = 270;
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                    Grid.SetRowSpan(this, 3);
                }

                // For horizontal labels the added angle undoes the grid rotation: a grid turned 90
                // gets 270, totalling 360, so the text stays upright. Vertical labels get an extra
                // 180 only for a grid turned 270.
                if (GridAngle != RightAngles.Angle0)
                {
                    if (GridAngle == RightAngles.Angle90 && !IsVerticalContent) myAngle += 270;
                    if (GridAngle == RightAngles.Angle180 && !IsVerticalContent) myAngle += 180;
                    if (GridAngle == RightAngles.Angle270)
                        if (IsVerticalContent) myAngle += 180;
                    if (GridAngle == RightAngles.Angle270 && !IsVerticalContent) myAngle += 90;
                }

                RotateTransform rt = new RotateTransform(myAngle, MiniGridW / 2, MiniGridH / 2);
                LayoutTransform = rt;

                //Добавляем в таблицу
                OwnerGrid.Children.Add(this);
                Grid.SetColumn(this, Col);
                Grid.SetRow(this, Row);
            }

            /// <summary>
            /// SI_Repaint uses this for the L and R captions; they are kept only as MainGrid
            /// children and go when those are cleared.
            /// </summary>
            public SI_TextBlock(string _Text, Grid OwnerGrid, int Col, int Row, RightAngles GridAngle, bool IsVerticalContent) : this()
            {
                this.Text = _Text;
                SetOwnerGrid(OwnerGrid, Col, Row, GridAngle, IsVerticalContent);
            }
        }



        /// <summary>
        /// Both shows two pairs labelled by tb_Eng and tb_Rus; English or Russian shows one pair
        /// with that label.
        /// </summary>
        public enum LangBars { English, Russian, Both };
        [Category("Common")]
        public string BarTextEng
        {
            get { return _EngBarText; }
            set 
            { 
                // The label updates at once; OrganizeTextBlocks also reapplies the field on each
                // repaint.
                _EngBarText = value;
                tb_Eng.Text = value;
            }
        }

        [Category("Common")]
        public string BarTextRus
        {
            get { return _RusBarText; }
            set 
            { 
                _RusBarText = value;
                tb_Rus.Text = value;
            }
        }

        LangBars _LanguageBars = LangBars.Both;

        bool _ShowLRCaptions = true;
        [Category("Common")]
        public bool ShowLRCaptions
        {
            get { return _ShowLRCaptions; }
            set
            {
                if (_ShowLRCaptions == value) return;
                _ShowLRCaptions = value;
                if (value) 
                {
                    // Column 1 holds the L and R captions; at width 0 it takes no space.
                    Vertical_CDs[1] = Horizontal_CDs[1] = 10; 
                }
                else
                {
                    Vertical_CDs[1] = Horizontal_CDs[1] = 0; 
                }
                SI_Repaint();
            }
        }

        /// <summary>
        /// The values are the degrees passed to RotateTransform in SI_Repaint.
        /// </summary>
        public enum RightAngles { Angle0 = 0, Angle90 = 90, Angle180 = 180, Angle270 = 270 };
        internal RightAngles _RotateToAngle = RightAngles.Angle0;
        [Category("Common")]
        public RightAngles RotateToAngle
        {
            get { return _RotateToAngle; }
            set 
            {
                if (_RotateToAngle == value) return;
                _RotateToAngle = value;
                SI_Repaint();
            }
        }

        [Category("Common")]
        double _MinDecibel = -96;
        /// <summary>
        /// Pushes the new floor to the existing bars, which recompute their rates; chunk lengths
        /// keep the values they were built with.
        /// </summary>
        public double MinDecibel
        {
            get { return _MinDecibel; }
            set
            {
                if (_MinDecibel == value) return;
                _MinDecibel = value;

                foreach (BarGrid b in BarGrids)
                    b.MinDecibel = value;
            }
        }
        /// <summary>
        /// A new list is used only when UpdateBarGrids builds new grids; the existing bars keep
        /// their own copies.
        /// </summary>
        BarChunkDefinitions BarChunksList;
        [Category("Common")]
        public BarChunkDefinitions BarChunks
        {
            get { return BarChunksList; }
            set { BarChunksList = value; }
        }
        public static void Swap(ref double o1, ref double o2)
        {
            double tmp = o1; o1 = o2; o2 = tmp;
        }

        /// <summary>
        /// Last size read from UnderflowGrid, already swapped for 90 and 270 degree rotations.
        /// </summary>
        internal double MainW = double.NaN;
        double MainH = double.NaN;

        /// <summary>
        /// Rebuilds MainGrid from scratch: rotation, size taken from UnderflowGrid, rows and
        /// columns for the orientation and language choice, then labels, L/R captions, sub grids
        /// and bars. Every property that changes the layout calls it again.
        /// </summary>
        private void SI_Repaint()
        {

            MainW = UnderflowGrid.ActualWidth;
            MainH = UnderflowGrid.ActualHeight;

            double[] ActualCDs; double[] ActualRDs;
            RotateTransform rt = new RotateTransform((int)RotateToAngle);
            MainGrid.LayoutTransform = rt;

            // Clearing first lets the kept labels and bars be added again without already having a
            // parent.
            MainGrid.Children.Clear();
            MainGrid.ColumnDefinitions.Clear();
            MainGrid.RowDefinitions.Clear();

            MainGrid.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;

            // Свапаем высоту с шириной
            if ((RotateToAngle == RightAngles.Angle90 || RotateToAngle == RightAngles.Angle270))
            {
                // MainGrid turns through LayoutTransform, so at 90 and 270 its unrotated width
                // must be the available height and vice versa.
                Swap(ref MainH, ref MainW);
            }

            MainGrid.Width = MainW;
            MainGrid.Height = MainH;

            // Fallback sizes: 100 by 100 for vertical, 200 by 70 for horizontal.
            if (Double.IsNaN(MainW)) MainGrid.Width = IndicatorOrientation == System.Windows.Controls.Orientation.Vertical ? 100 : 200;
            else MainGrid.Width = MainW;

            if (Double.IsNaN(MainH)) MainGrid.Height = IndicatorOrientation == System.Windows.Controls.Orientation.Vertical ? 100 : 70;
            else MainGrid.Height = MainH;

            ActualCDs = IndicatorOrientation == System.Windows.Controls.Orientation.Vertical ? Vertical_CDs : Horizontal_CDs;
            ActualRDs = IndicatorOrientation == System.Windows.Controls.Orientation.Vertical ? Vertical_RDs : Horizontal_RDs;
            // Must run before the counts below, because tb_2 decides between one and two pairs.
            OrganizeTextBlocks();

            int rds_count = ActualRDs.Length;
            int cds_count = ActualCDs.Length;

            //если у нас один бар, передаем rds_Count на 4 меньше (для одного бара - 5 линий-разделителей)
            if (tb_2 == null)
            {
                // With one pair, the vertical layout keeps rows 0 to 4 with a 2-unit row last, and
                // the horizontal one keeps columns 0 to 2 only.
                if (IndicatorOrientation == System.Windows.Controls.Orientation.Vertical)
                {
                    rds_count= 5;
                    Vertical_RDs[4] = 2;
                }
                else  cds_count = 3;
            }

            for (int i = 0; i < cds_count; i++)
            {
                ColumnDefinition cd = new ColumnDefinition();
                cd.Width = new GridLength(ActualCDs[i], GridUnitType.Star);
                MainGrid.ColumnDefinitions.Add(cd);
            }

            for (int i = 0; i < rds_count; i++)
            {
                RowDefinition rd = new RowDefinition();
                rd.Height = new GridLength(ActualRDs[i], GridUnitType.Star);
                MainGrid.RowDefinitions.Add(rd);
            }
            
            // The first pair uses bar rows 1 and 3, with tb_1 in column 0 and the L and R captions
            // in column 1.
            tb_1.SetOwnerGrid(MainGrid, 0, 1, RotateToAngle, false);
            new SI_TextBlock("L", MainGrid, 1, 1, RotateToAngle, false);
            new SI_TextBlock("R", MainGrid, 1, 3, RotateToAngle, false);

            // A level of 0 dB fills every chunk, so each sub grid shows the whole color scale at
            // SubOpacity.
            SubGrid1.CurDecibel = SubGrid2.CurDecibel = 0;
            // Added before the bars, so it is drawn beneath them.
            MainGrid.Children.Add(SubGrid1);

            // Spanning rows 1 to 3 puts each sub grid behind both bars of its pair and the
            // separator between them.
            Grid.SetRowSpan(SubGrid1, 3);
            Grid.SetRowSpan(SubGrid2, 3);

            //Главные индикаторы
            BarGrids[0].SetOwnerGrid(MainGrid, 2, 1, SubGrid1);
            BarGrids[1].SetOwnerGrid(MainGrid, 2, 3, null);

            //Если второй индикатор включен
            if (tb_2 != null)
            {
                //Для Vertical
                if (IndicatorOrientation == System.Windows.Controls.Orientation.Vertical)
                {
                    // Vertically, the second pair repeats the first in rows 5 and 7, with its
                    // label turned vertical.
                    tb_2.SetOwnerGrid(MainGrid, 0, 5, RotateToAngle, true);

                    new SI_TextBlock("L", MainGrid, 1, 5, RotateToAngle, false);
                    new SI_TextBlock("R", MainGrid, 1, 7, RotateToAngle, false);

                    MainGrid.Children.Add(SubGrid2);
                    
                    BarGrids[2].SetOwnerGrid(MainGrid, 2, 5, SubGrid2);
                    BarGrids[3].SetOwnerGrid(MainGrid, 2, 7, null);

                }
                else //для Horisontal
                {
                    MainGrid.Children.Add(SubGrid2);
                    // Horizontally, the second pair takes columns 3 and 4 of the same rows 1 and
                    // 3.
                    tb_2.SetOwnerGrid(MainGrid, 3, 1, RotateToAngle, true);
                    BarGrids[2].SetOwnerGrid(MainGrid, 4, 1, SubGrid2);
                    BarGrids[3].SetOwnerGrid(MainGrid, 4, 3, null);
                }
            }            
        }

        /// <summary>
        /// Writes the backing fields directly, so no setter repaints along the way;
        /// UpdateBarGrids(true) then rebuilds and repaints once with all of them, and the bars
        /// restart at zero level.
        /// </summary>
        public void Copy_SI_Properties(SoundIndicator Source_SI)
        {
            _IndicatorOrientation = Source_SI._IndicatorOrientation;
            _LanguageBars = Source_SI._LanguageBars;
            _EngBarText = Source_SI._EngBarText;
            _RusBarText = Source_SI._RusBarText;
            _ShowLRCaptions = Source_SI._ShowLRCaptions;
            _RotateToAngle = Source_SI._RotateToAngle;

            _MinDecibel = Source_SI._MinDecibel;
            BarLen = Source_SI.BarLen;

            SubOpacity = Source_SI.SubOpacity;
            MainOpacity = Source_SI.MainOpacity;

            // NaN keeps the source chunk opacities. The grids are rebuilt with the new chunks.
            BarChunksList = new BarChunkDefinitions(Source_SI.BarChunksList, Double.NaN);
            UpdateBarGrids(true);

        }

        Orientation _IndicatorOrientation = System.Windows.Controls.Orientation.Vertical;
        [Category("Common")]
        public Orientation IndicatorOrientation
        {
            get { return _IndicatorOrientation; }
            set
            {
                if (_IndicatorOrientation == value) return;
                _IndicatorOrientation = value;              
                SI_Repaint();
            }
        }

        /// <summary>
        /// Refreshes both label texts from their fields and picks the shown labels from
        /// _LanguageBars.
        /// </summary>
        void OrganizeTextBlocks()
        {
            tb_Eng.Text = _EngBarText;
            tb_Rus.Text = _RusBarText;

            switch (_LanguageBars)
            {
                case LangBars.Both:
                    tb_1 = tb_Eng;
                    tb_2 = tb_Rus;
                    break;
                case LangBars.English:
                    tb_1 = tb_Eng;
                    tb_2 = null;
                    break;
                default: //Russian 
                    tb_1 = tb_Rus;
                    tb_2 = null;
                    break;
            }
        }

        [Category("Common")]
        public LangBars LanguageBars
        {
            get { return _LanguageBars; }
            set
            {
                if (_LanguageBars == value) return;
                _LanguageBars = value;
                SI_Repaint();
            }
        }

        private static void IndicatorOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// Copies InArr into Decibels up to the shorter length; each write runs the sync chain, so
        /// the other collections and the bar follow. Extra input is ignored and missing entries
        /// keep their old levels.
        /// </summary>
        public void FillDecibels(Double[] InArr)
        {
            int i = Decibels.Count;
            int j = InArr.Length;
            for (int ix = 0; ix < i; ix++)
            {
                if (ix < j)
                    Decibels[ix] = InArr[ix];
                else return;
            }
        }                

        /// <summary>
        /// Level of the update in progress as a 0..1 fraction; -1 means none is running, so only
        /// the first handler computes it and the handlers it triggers reuse it.
        /// </summary>
        double BarFrac = -1;

        /// <summary>
        /// One bit per collection; ChangedArrs holds the bits of those already written in the
        /// current update.
        /// </summary>
        enum ChangedArrays { Int16Arr = 0x01, FloatArr = 0x02, DecibelsArr = 0x04, RateArr = 0x08 };

        int ChangedArrs = 0x00;
        /// <summary>
        /// Writes the level into the first collection at index whose bit is clear, in the order
        /// Int16, Decibels, Float, Rates; its handler sets the bit and calls back here, so one
        /// update recurses until all four bits are set. The innermost call updates the bar and
        /// resets the state, and on the way out the ChangedArrs != 0 checks fail, so nothing is
        /// written twice. With MinDecibel -96, Decibels[0] = -48 gives BarFrac 0.5,
        /// Volumes_Int16[0] = 130, Volumes_Float[0] about 0.004 and Rates[0] = 5.
        /// </summary>
        private void UpdateArrays(int index)
        {
            if (ChangedArrs != 0 && (ChangedArrs & (int)ChangedArrays.Int16Arr) == 0)
                Volumes_Int16[index] = (Int16)((float)Math.Pow(10, -Math.Abs(MinDecibel + BarFrac * -MinDecibel) / 20) * 32767f);

            if (ChangedArrs != 0 && (ChangedArrs & (int)ChangedArrays.DecibelsArr) == 0)
                Decibels[index] = MinDecibel + BarFrac * Math.Abs(MinDecibel);

            if (ChangedArrs != 0 && (ChangedArrs & (int)ChangedArrays.FloatArr) == 0)
                Volumes_Float[index] = (float)Math.Pow(10, -Math.Abs(MinDecibel + BarFrac * -MinDecibel) / 20);

            if (ChangedArrs != 0 && (ChangedArrs & (int)ChangedArrays.RateArr) == 0)
                Rates[index] = BarFrac * BarLen;

            // All four bits set means every collection holds this level, so the bar gets exactly
            // one update.
            if (ChangedArrs == (int)ChangedArrays.Int16Arr + (int)ChangedArrays.FloatArr + (int)ChangedArrays.DecibelsArr + (int)ChangedArrays.RateArr)
            {
                //Можно ставить, при условии, что все массивы равно наполнены
                BarGrids[index].CurRate = Rates[index];
                ChangedArrs = 0x00;
                BarFrac = -1;
            }
        }

        void Volumes_Int16_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ChangedArrs |= (int)ChangedArrays.Int16Arr;
            if (BarFrac < 0)
                BarFrac = GetBarFracFromFloat(Volumes_Int16[e.NewStartingIndex] / (double)32767);
            UpdateArrays(e.NewStartingIndex);

        }

        /// <summary>
        /// Converts amplitude to a fraction via 20*log10, clamped to MinDecibel..0: 0.5 is about
        /// -6.02 dB, giving (96-6.02)/96, about 0.94, with MinDecibel -96. Zero or less gives 0 and
        /// amplitudes above 1 give 1.
        /// </summary>
        double GetBarFracFromFloat(double Float)
        {
            if (Float <= 0) return 0;
            double dec = Math.Log10(Float) * 20;
            if (dec < MinDecibel) dec = MinDecibel;
            if (dec > 0) dec = 0;
            return (-MinDecibel + dec) / -MinDecibel;
        }

        void Volumes_Float_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ChangedArrs |= (int)ChangedArrays.FloatArr;
            if (BarFrac < 0) // Меняем под свои стандарты
                BarFrac = GetBarFracFromFloat(Volumes_Float[e.NewStartingIndex]);

            UpdateArrays(e.NewStartingIndex);
        }

        void Decibels_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ChangedArrs |= (int)ChangedArrays.DecibelsArr;
            if (BarFrac < 0)
            {
                // Works on magnitudes clamped to 0..|MinDecibel|: with MinDecibel -96, -48 gives
                // 48/96 = 0.5 and anything at or below -96 gives 0.
                double pc = Math.Abs(MinDecibel) - Math.Abs(Decibels[e.NewStartingIndex]);
                if (pc < 0) pc = 0;
                if (pc > -MinDecibel) pc = -MinDecibel;
                BarFrac = pc / Math.Abs(MinDecibel);
            }
            UpdateArrays(e.NewStartingIndex);
        }

        void Rates_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ChangedArrs |= (int)ChangedArrays.RateArr;
            if (BarFrac < 0)
            {
                // Rate as a share of BarLen, clamped to 0..1: 12 on a 10-long scale gives 1.
                BarFrac = Rates[e.NewStartingIndex] / BarLen;
                if (BarFrac > 1) BarFrac = 1;
                if (BarFrac < 0) BarFrac = 0;
            }
            UpdateArrays(e.NewStartingIndex);
        }

        /// <summary>
        /// Each size change rebuilds the whole layout from UnderflowGrid's new actual size.
        /// </summary>
        private void UnderflowGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SI_Repaint();
        }
    }
}
