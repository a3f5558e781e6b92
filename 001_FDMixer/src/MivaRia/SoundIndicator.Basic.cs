/*
 * Draws level-meter bars for four channels in two labeled pairs and keeps four linked per-channel
 * collections (rates, decibels, 16-bit and float amplitudes) in step. A write to one element
 * raises that collection's handler, which derives a 0..1 fraction, fills the other three
 * collections at the same index and, once all four are flagged, pushes the rate into the matching
 * BarGrid. Each BarGrid splits that rate across colored chunk columns built from a
 * BarChunkDefinitions list and moves a falling peak marker. SI_Repaint rebuilds the whole layout
 * grid, so UpdateBarGrids must have created the four grids before it runs.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MivaRia
{
    /// <summary>
    /// Interaction logic for SoundIndicator.xaml
    /// </summary>
    public partial class SoundIndicator : UserControl
    {
        //Свойства, отвечающие за видимые части индикатора
        //------------------------------------------------------------------------------------------
        public class BarChunkDefinition
        {
            /// <summary>
            /// Reads and writes the brush in Rect.Fill, so BarColor must be set first; the copying
            /// constructor of BarChunkDefinitions does this through the two-argument constructor.
            /// </summary>
            public double Opacity
            {   get
                {
                    return Rect.Fill.Opacity;
                }
                set
                {
                    Rect.Fill.Opacity = value;
                }
            }
            private ColumnDefinition _CD;
            /// <summary>
            /// Assigning a column that already belongs to a Grid adds this chunk's rectangle to
            /// that grid in the column's index. The column must already be in ColumnDefinitions,
            /// because its Parent is the grid looked up here. Assigning null only stores the null.
            /// </summary>
            internal ColumnDefinition CD { get { return _CD; } 
                set
                {
                    _CD = value;
                    if (_CD == null) return;
                    Grid g = _CD.Parent as Grid;
                    g.Children.Add(Rect);

                    Grid.SetColumn(Rect, g.ColumnDefinitions.IndexOf(_CD));
                }
            }

            /// <summary>
            /// The visible block; it exists from construction but is shown only once CD attaches it
            /// to a grid.
            /// </summary>
            private Rectangle Rect = new Rectangle();

            private SolidColorBrush _BarColor;
            public SolidColorBrush BarColor
            {
                get { return _BarColor; }
                set { Rect.Fill = value; _BarColor = value; }
            }
            /// <summary>
            /// Full star width of this chunk in rate units; with the default scale the five chunks
            /// are 3.75, 1.25, 3.75, 0.9375 and 0.3125, summing to 10.
            /// </summary>
            public double MaxValue { get; set; }

            private double _CurValue;
            /// <summary>
            /// Shown length of the chunk, written as the star width of its column, so CD must be
            /// set first; a chunk of MaxValue 3.75 filled to 1.0 gets a 1* column.
            /// </summary>
            public double CurValue
            { get { return _CurValue; }
              set { _CurValue = value;
                  GridLength gl = new GridLength(_CurValue, GridUnitType.Star);
                  CD.Width = gl;
              }
            }

            /// <summary>
            /// No brush is set here, so BarColor must be given before Opacity is read or written.
            /// </summary>
            public BarChunkDefinition()
            {
                MaxValue = 1;
            }
            public BarChunkDefinition(double Max, Brush ColorBrush)
            { 
                // Brushes members are frozen, so the clone is what lets Opacity be changed later
                // without touching the shared source brush.
                MaxValue = Max; BarColor = (SolidColorBrush)ColorBrush.Clone();
            }
        }
        //------------------------------------------------------------------------------------------
        public class BarGrid : Grid
        {
            /// <summary>
            /// Sum of the chunk MaxValues, the grid's full scale in rate units; zero until the
            /// constructor's loop runs, which makes the CurRate setter return early.
            /// </summary>
            double TotalRate = 0;

            /// <summary>
            /// This grid's own copies of the chunk definitions, each bound to one of its columns.
            /// </summary>
            BarChunkDefinitions BCDs;

            /// <summary>
            /// Thin marker for the held peak; null on sub-grids.
            /// </summary>
            public Rectangle PeakRect;
            public SolidColorBrush PeakBrush;

            private double _CurRate;

            /// <summary>
            /// Hides the marker and drops the held peak; has no effect on sub-grids, which have no
            /// marker.
            /// </summary>
            public void ClearPeaks()
            {
                if (PeakRect == null) return;
                PeakRect.Visibility = Visibility.Hidden; PeakRate = 0;
            }

            /// <summary>
            /// Held peak in rate units, raised to the current rate and lowered by the fall step
            /// during writes that show the marker.
            /// </summary>
            private double PeakRate;

            private double _MinDecibel;
            /// <summary>
            /// Reapplies the current decibel value so the bar is redrawn against the new floor. In
            /// the constructor this runs while TotalRate is still 0, so CurRate returns before
            /// touching the chunk list that is not built yet.
            /// </summary>
            internal double MinDecibel
            { get { return _MinDecibel; }
              set
              {
                  _MinDecibel = value; CurDecibel = _CurDecibel;
              }
            }

            /// <summary>
            /// Fall step applied per CurRate write; negative values hide the peak marker.
            /// </summary>
            public double PeakFallStep_Percent = -1;
            /// <summary>
            /// Drops the bar to the floor, which gives rate 0 and hides the marker, then clears the
            /// held peak.
            /// </summary>
            public void Reset()
            {
                CurDecibel = MinDecibel;
                PeakRate = 0;
            }

            private double _CurDecibel;
            /// <summary>
            /// Uses TotalRate as the bar length so the whole grid spans MinDecibel to 0 dB: with
            /// MinDecibel -96 and TotalRate 10, -48 dB gives rate 5 and -96 dB gives 0; negative
            /// rates are clamped to 0.
            /// </summary>
            public double CurDecibel { 
                get { return _CurDecibel; }
                set { 
                      double _Rate = Decibel2Rate(value, MinDecibel, TotalRate);
                      CurRate = (_Rate >= 0)?_Rate:0;
                      // Assigned after CurRate, so it replaces the decibel value that CurRate
                      // derived from the rate.
                      _CurDecibel = (value >= _MinDecibel)?value:0;
                    }
            }

            /// <summary>
            /// Scales red, green and blue by 0.3, 0.59 and 0.11 and makes the result opaque, giving
            /// a darker tone of the chunk color for the peak marker; yellow (255, 255, 0) becomes
            /// (76, 150, 0).
            /// </summary>
            private Color ChangeColor(Color InColor)
            { Color OutColor = InColor;
              OutColor.R = (byte)(0.3 * InColor.R); OutColor.G = (byte)(0.59 * InColor.G);
              OutColor.B = (byte)(0.11 * InColor.B); OutColor.A = (byte)(0xFF);
              return OutColor;
            }

            public double CurRate
            {
                get { return _CurRate; }
                set { _CurRate = value;
                    // With no chunks the rate is stored and nothing else happens, since the
                    // decibel formula divides by TotalRate.
                    if (TotalRate == 0) return;
                    // Keeps CurDecibel consistent with a rate written directly: rate 5 of 10 with
                    // floor -96 gives -48.
                    _CurDecibel = MinDecibel * (1 - _CurRate/TotalRate);
                    // The local CurRate shadows this property and is consumed chunk by chunk
                    // below; PrevValues first sums MaxValues for the peak color, then the filled
                    // lengths.
                    double CurRate = value; double PrevValues = 0;
                    // Before layout ActualWidth is 0 and the marker position cannot be computed,
                    // so the peak step is skipped.
                    if (ActualWidth != 0)
                    {
                        if (PeakRect != null)
                        {
                            // A zero rate or a negative fall step hides the marker, while the held
                            // peak value is kept.
                            if ((PeakFallStep_Percent >= 0) && (_CurRate != 0))
                            {
                                if (_CurRate > PeakRate) PeakRate = _CurRate;
                                PeakRect.Visibility = Visibility.Visible;
                                // Finds the first chunk whose cumulative MaxValue reaches the peak
                                // and tints the marker with that chunk's darkened color; with
                                // default chunks a peak of 6 lands in the third chunk, since 3.75
                                // + 1.25 + 3.75 = 8.75.
                                foreach (var BCD in BCDs)
                                {
                                    PrevValues += BCD.MaxValue;
                                    if (PrevValues >= PeakRate)
                                    {
                                        PeakBrush.Color = ChangeColor(BCD.BarColor.Color);
                                        break;
                                    }
                                }

                                Thickness th = new Thickness();
                                // Puts the marker's right edge at the peak position: peak 5 of 10
                                // on a 200-pixel grid with the 2-pixel marker gives a left margin
                                // of 98.
                                th.Left = PeakRate / TotalRate * ActualWidth - PeakRect.Width;
                                // When the peak is too close to the start for the marker to fit,
                                // both the margin and the peak stay unchanged.
                                if (th.Left > 0)
                                {
                                    PeakRect.Margin = th;
                                    // With TotalRate 10 and a step of 5 the peak drops 0.5 rate
                                    // units per write.
                                    PeakRate -= PeakFallStep_Percent / TotalRate;
                                }
                            }
                            else PeakRect.Visibility = Visibility.Hidden;
                        }
                    }
                    PrevValues = 0;
                    // Fills chunks in order, each taking at most its MaxValue from what remains:
                    // rate 6 over the default chunks gives 3.75, 1.25, 1.0, 0 and 0.
                    foreach (var BCD in BCDs)
                    {
                        if (CurRate > BCD.MaxValue) BCD.CurValue = BCD.MaxValue;
                        else BCD.CurValue = CurRate;
                        PrevValues += BCD.CurValue; 
                        CurRate -= BCD.MaxValue; if (CurRate < 0) CurRate = 0;
                    }
                    // The trailing filler column takes the unfilled rest, so star widths always
                    // total TotalRate and the filled part stays proportional; rate 6 leaves 4*. A
                    // rate above TotalRate fills every chunk and leaves the filler at 0.
                    ColumnDefinition lastCD = ColumnDefinitions.Last();
                    lastCD.Width = new GridLength(TotalRate - PrevValues, GridUnitType.Star);
                }
            }

            /// <summary>
            /// Places this grid in the owner's cell; an optional sub-grid gets the same cell but is
            /// not added here, so the caller adds it to the owner first to have it drawn beneath.
            /// </summary>
            public void SetOwnerGrid(Grid Owner, int Col, int Row, Grid SubGrid = null)
            {
                if (Owner == null) return;
                Owner.Children.Add(this);
                SetColumn(this, Col); SetRow(this, Row);
                if (SubGrid != null)
                { SetColumn(SubGrid, Col); SetRow(SubGrid, Row); }
            }
            /// <summary>
            /// Builds one star column per chunk sized to its MaxValue and binds each chunk copy to
            /// its column only after the column is added; the opacity argument replaces the opacity
            /// of every copied chunk.
            /// </summary>
            public BarGrid(BarChunkDefinitions _BCDs, double _MinDec, double Opacity, double _PeakFallPercent, bool IsSubGrid = false)
            {
                TotalRate = 0; MinDecibel = _MinDec; PeakFallStep_Percent = _PeakFallPercent;
                // Copied so each grid owns its own rectangles and brushes, because a WPF element
                // can have only one parent.
                BCDs = new BarChunkDefinitions(_BCDs, Opacity);
                ColumnDefinition CD = null;
                foreach (var BCD in BCDs)
                {
                    CD = new ColumnDefinition();
                    CD.Width = new GridLength(BCD.MaxValue,
                                              GridUnitType.Star);
                    TotalRate += BCD.MaxValue;
                    ColumnDefinitions.Add(CD);
                    BCD.CD = CD;
                }

                {
                    // Zero-width filler column that CurRate later widens to the unfilled part of
                    // the scale.
                    CD = new ColumnDefinition();
                    CD.Width = new GridLength(0, GridUnitType.Star);
                    ColumnDefinitions.Add(CD);
                }

                // Only main grids get the peak marker; it is left aligned so its left margin alone
                // positions it.
                if (!IsSubGrid)
                {
                    PeakRect = new Rectangle();
                    PeakBrush = new SolidColorBrush();
                    PeakRect.Visibility = Visibility.Hidden;
                    PeakRect.Width = 2;
                    PeakRect.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                    PeakRect.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    PeakRect.Fill = PeakBrush;
                    this.Children.Add(PeakRect);

                    // Spans every column, filler included, so the margin is measured across the
                    // grid's full width.
                    SetColumnSpan(PeakRect, ColumnDefinitions.Count);
                }
            }

            /// <summary>
            /// Builds a main grid and places it in the owner cell in one step.
            /// </summary>
            public BarGrid(BarChunkDefinitions _BCDs, double _MinDec, double SubOpacity,
                           double _PeakFall_Percent,
                           Grid Owner, int Col, int Row)
                : this(_BCDs, _MinDec, SubOpacity, _PeakFall_Percent, false)
            { SetOwnerGrid(Owner, Col, Row); }
        }
        //------------------------------------------------------------------------------------------
        public class BarChunkDefinitions : ObservableCollection<BarChunkDefinition>
        {
            /// <summary>
            /// Default scale of -96, -60, -48, -12, -3 and 0 dB with five colors; only five marks
            /// are read, since the shorter array sets the count.
            /// </summary>
            public BarChunkDefinitions() : this(new double[] { -96.0f, -60.0f, -48.0f, -12.0f, -3.0f, 0.0f }, 
                                                new Brush[]  { Brushes.MidnightBlue, Brushes.MediumBlue, Brushes.Green, 
                                                               Brushes.Yellow, Brushes.Red}) { }

            /// <summary>
            /// Clones each chunk with its own brush; NaN keeps each source opacity, any other value
            /// replaces it. Copying CD also adds the clone's rectangle to the source column's grid
            /// when the source is already bound.
            /// </summary>
            public BarChunkDefinitions(BarChunkDefinitions CopyFrom, double Opacity = double.NaN)
            {
                BarChunkDefinition bcd;
                foreach (var BCD in CopyFrom)
                { bcd = new BarChunkDefinition(BCD.MaxValue, BCD.BarColor); 
                  bcd.CD = BCD.CD;
                  if (double.IsNaN(Opacity)) bcd.Opacity = BCD.Opacity;
                  else bcd.Opacity = Opacity;
                  Add(bcd);
                }
            }
            /// <summary>
            /// Turns dB marks into chunk lengths on a 10-unit bar with the first mark as floor:
            /// each chunk is the gap to the next mark, the last one the gap from its own mark to 0
            /// dB. With the default marks the gaps -36, -12, -36, -9 and -3 give 3.75, 1.25, 3.75,
            /// 0.9375 and 0.3125.
            /// </summary>
            public BarChunkDefinitions(double[] ScaleMarks, Brush[] SegmentColors)
            {
                int max = Math.Min(ScaleMarks.Length, SegmentColors.Length);
                // Empty input leaves the list empty.
                if (max == 0) return;

                double MinDecibel = ScaleMarks[0];
                for (int i = 0; i < max; i++)
                {
                    // A zero mark within the read range ends the list there.
                    if (ScaleMarks[i] == 0) return;
                    if (i < max - 1) this.Add(new BarChunkDefinition(
                        Decibel2ChunkLen(-(Math.Abs(ScaleMarks[i]) - Math.Abs(ScaleMarks[i + 1])), MinDecibel, 10),
                        SegmentColors[i]));
                    else this.Add(new BarChunkDefinition(
                        Decibel2ChunkLen(-Math.Abs(ScaleMarks[i]), MinDecibel, 10),
                        SegmentColors[i]));
                }
            }
        }
        //------------------------------------------------------------------------------------------
        #region SUBCONTROLS
        public class SI_TextBlock : TextBlock
        {
            public const bool VerticalText = true;
            public const bool HorizontalText = false;

            public SI_TextBlock() { }

            /// <summary>
            /// Centers the block in the target cell, rotates it and adds it to OwnerGrid. The cell
            /// size is derived from OwnerGrid.Width and Height, so both must be set first, as
            /// SI_Repaint does.
            /// </summary>
            public void SetOwnerGrid(Grid OwnerGrid, int Col, int Row, RightAngles GridAngle,
                                     SoundIndicator.TextDirection TextDir = TextDirection.Lengthwise,
                                     bool AlwaysHorizontal = false)
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                VerticalAlignment = System.Windows.VerticalAlignment.Center;
                
                //Текст, независимо от направления, должен располагаться горизонтально-относительно грида,
                //поэтому сначала находим суммарную ширину (в долях звездочек)
                double TotalWidth = 0, TotalHeight = 0, ColW, RowH;
                foreach (var cd in OwnerGrid.ColumnDefinitions)
                    TotalWidth += cd.Width.Value;
                foreach (var tb in OwnerGrid.RowDefinitions)
                    TotalHeight += tb.Height.Value;

                //Определяем нужные ширину и высоту элемента с учетом реальных размеров грида
                ColW = OwnerGrid.Width / TotalWidth * OwnerGrid.ColumnDefinitions[Col].Width.Value;
                RowH = OwnerGrid.Height / TotalHeight * OwnerGrid.RowDefinitions[Row].Height.Value;

                double RotAngle = 0;
                // Athwart text turns a quarter turn; lengthwise text stays flat and spans three
                // rows instead.
                if (TextDir == TextDirection.Athwart) RotAngle = 90;
                else Grid.SetRowSpan(this, 3);

                //Если нужно, чтобы текст всегда был горизонтальным, то определяет дополнительный угол
                if (AlwaysHorizontal)
                {
                    // Counter-rotates against the grid's own rotation so the text ends upright: a
                    // grid turned 90° gets 270°, adding up to a full turn, and 180° and 270°
                    // likewise get 180° and 90°.
                    switch (GridAngle)
                    {
                        case RightAngles.Angle0: RotAngle = 0; break;
                        case RightAngles.Angle90: RotAngle = 360 - 90; break;
                        case RightAngles.Angle180: RotAngle = 180; break;
                        case RightAngles.Angle270: RotAngle = 90; break;
                    }
                }
                // Multi-letter labels span three rows, covering both bars of a pair and the gap
                // row between them.
                if (Text.Length > 1)
                {
                    Grid.SetRowSpan(this, 3);
                    Grid.SetColumnSpan(this, 1);
                }

                //0 и 90 для вертикального текста
                RotateTransform rt = new RotateTransform(RotAngle, ColW / 2, RowH / 2);
                // As a layout transform, the rotated size of the text is what the grid measures.
                LayoutTransform = rt;

                OwnerGrid.Children.Add(this);
                Grid.SetColumn(this, Col);
                Grid.SetRow(this, Row);
            }

            /// <summary>
            /// Text is set before placing because the row span depends on its length.
            /// </summary>
            public SI_TextBlock(string _Text, Grid OwnerGrid, int Col, int Row, RightAngles GridAngle,
                                TextDirection TextDir = TextDirection.Lengthwise, bool AlwaysHorizontal = false)
            {
                Text = _Text;
                SetOwnerGrid(OwnerGrid, Col, Row, GridAngle, TextDir, AlwaysHorizontal);
            }
        }
        #endregion
        //------------------------------------------------------------------------------------------
        private BarGrid SubGrid1;
        /// <summary>
        /// Together with SubGrid1, dim full-scale backgrounds drawn under each pair of bars; they
        /// never receive a rate, so every chunk keeps its full length.
        /// </summary>
        private BarGrid SubGrid2;
        /// <summary>
        /// Opacities for the background grids and the live bars, read when UpdateBarGrids builds
        /// the grids.
        /// </summary>
        public double SubOpacity = 0.4;
        public double MainOpacity = 1.0;
        /// <summary>
        /// Four linked views of the same per-channel level, indexes 0 and 1 for the first pair's
        /// left and right bars and 2 and 3 for the second; writing one element updates the same
        /// index in the other three and in the bar.
        /// </summary>
        public ObservableCollection<double> Rates = new ObservableCollection<double>(new double[4]);
        public ObservableCollection<double> Decibels = new ObservableCollection<double>(new double[4]);
        public ObservableCollection<Int16> Volumes_Int16 = new ObservableCollection<Int16>(new Int16[4]);
        public ObservableCollection<float> Volumes_Float = new ObservableCollection<float>(new float[4]);

        /// <summary>
        /// Indexes 0 to 3 match the channel indexes of the collections above.
        /// </summary>
        public ObservableCollection<BarGrid> BarGrids = new ObservableCollection<BarGrid>();

        private BarChunkDefinitions BarChunksList;

        /// <summary>
        /// Source for the constructor's working copy; Copy_SI_Properties copies the working list,
        /// not this one.
        /// </summary>
        public BarChunkDefinitions BarChunksList_Default = new BarChunkDefinitions();
        /// <summary>
        /// Rate units for the full bar, used by the Rates collection and the instance conversions;
        /// the grids use their own chunk total instead.
        /// </summary>
        public int BarLen = 10;

        /// <summary>
        /// Replaces all grids with new ones built from the current chunk list, opacities and
        /// settings; old grids leave the display only when SI_Repaint clears it, which RepaintGrid
        /// false defers.
        /// </summary>
        public void UpdateBarGrids(bool RepaintGrid = true)
        {

            BarGrids.Clear();
            SubGrid1 = new BarGrid(BarChunksList, MinDecibel, SubOpacity, PeakFall_Percent, true);
            SubGrid2 = new BarGrid(BarChunksList, MinDecibel, SubOpacity, PeakFall_Percent, true);
            for (int i = 0; i <= 3; i++)
            {
                BarGrids.Add(new BarGrid(BarChunksList, MinDecibel, MainOpacity, PeakFall_Percent, false));
            }

            if (RepaintGrid) SI_Repaint();
        }

        /// <summary>
        /// Drops every main bar to the floor and clears its held peak.
        /// </summary>
        public void Reset()
        {
            foreach (var BG in BarGrids) BG.Reset();
        }


        private string _EngBarText = "EN";
        private string _RusBarText = "RU";
        [CategoryAttribute("Common")]
        public string BarText1 { get { return _EngBarText; } set { _EngBarText = value; tb_Eng.Text = value; } }
        [CategoryAttribute("Common")]
        public string BarText2 { get { return _RusBarText;  } set { _RusBarText = value; tb_Rus.Text = value; } }
        public SI_TextBlock tb_Rus = new SI_TextBlock();
        public SI_TextBlock tb_Eng = new SI_TextBlock();
        private SI_TextBlock tb_1;
        private SI_TextBlock tb_2;

        private double _PeakFall_Percent = -1;
        [CategoryAttribute("Common"), DescriptionAttribute("Число процентов шкалы, на которые падает пик громкости за один кадр (вызов). Если PeakFall_Percent < 0, пики не отображаются")]
        public double PeakFall_Percent
        {
            get { return _PeakFall_Percent; } 
            set { _PeakFall_Percent = value; 
                // Pushed into every existing grid; grids built later receive it through
                // UpdateBarGrids.
                foreach (var BG in BarGrids) BG.PeakFallStep_Percent = value;
            }
        }

        


        [CategoryAttribute("Common")]
        public RightAngles RotateToAngle
        {
            get { return _RotateToAngle; }
            // Rebuilds the layout only on a real change.
            set { if (_RotateToAngle == value) return; _RotateToAngle = value; SI_Repaint(); }
        }

        [CategoryAttribute("Common")]
        private double _MinDecibel = -96;
        public double MinDecibel 
        { 
            get { return _MinDecibel; }
            set { if (_MinDecibel == value) return;
                _MinDecibel = value;
                // Each main grid redraws its current level against the new floor.
                foreach (var BG in BarGrids) BG.MinDecibel = value; }
               
        }

        [CategoryAttribute("Common")]
        public BarChunkDefinitions BarChunks
        {
            get { return BarChunksList; }
            set { BarChunksList = value; }
        }

        /// <summary>
        /// Used to exchange width and height when the indicator is turned a quarter turn.
        /// </summary>
        public static void Swap(ref double o1, ref double o2)
        {
            double tmp = o1;
            o1 = o2;
            o2 = tmp;
        }

        /// <summary>
        /// Maps decibels to a bar position: MinDecibel gives 0 and 0 dB gives BarLen, so with -96
        /// and 10, -48 dB gives 5; MinDecibel must be nonzero.
        /// </summary>
        public static double Decibel2Rate(double Decibel, double MinDecibel, double BarLen = 10)
        {
            return (MinDecibel - Decibel) * BarLen / MinDecibel;
        }
        /// <summary>
        /// The instance forms use this control's MinDecibel and BarLen.
        /// </summary>
        public double Decibel2Rate(double Decibel)
        {
            return (MinDecibel - Decibel) * BarLen / MinDecibel;
        }
        /// <summary>
        /// Inverse of Decibel2Rate: rate 5 with -96 and 10 gives -48.
        /// </summary>
        public static double Rate2Decibel(double Rate, double MinDecibel, double BarLen = 10)
        {
            return MinDecibel * (1 - Rate / BarLen);
        }
        public double Rate2Decibel(double Rate)
        {
            return MinDecibel * (1 - Rate / BarLen);
        }
        /// <summary>
        /// Length a gap of Decibel dB takes on the bar, equal to BarLen * Decibel / MinDecibel; -36
        /// with -96 and 10 gives 3.75.
        /// </summary>
        public static double Decibel2ChunkLen(double Decibel, double MinDecibel, double BarLen = 10)
        { return BarLen - Decibel2Rate(Decibel, MinDecibel, BarLen); }
        public double Decibel2ChunkLen(double Decibel)
        { return BarLen - Decibel2Rate(Decibel, MinDecibel, BarLen); }
        /// <summary>
        /// Inverse of Decibel2ChunkLen: 3.75 with -96 and 10 gives -36.
        /// </summary>
        public static double ChunkLen2Decibel(double ChunkLen, double MinDecibel, double BarLen = 10)
        { return MinDecibel * ChunkLen / BarLen; }
        public double ChunkLen2Decibel(double ChunkLen)
        { return MinDecibel * ChunkLen / BarLen; }

        /// <summary>
        /// Column codes: -1 is a fixed 35-pixel label column, -2 a fixed 15-pixel L/R column, other
        /// values are star widths, so 0 collapses a column; vertical layout is labels, captions,
        /// then bars.
        /// </summary>
        private double[] Vertical_CDs = new double[]{-1, -2,      80};
        /// <summary>
        /// Vertical rows hold the first pair's bars in rows 1 and 3 and the second pair's in rows 5
        /// and 7, with row 4 as the gap between pairs.
        /// </summary>
        private double[] Vertical_RDs = new double[]{  2, 10, 2, 10, 5, 10, 2, 10, 2};
        /// <summary>
        /// Horizontal layout puts the second pair in column 4 with its label in column 3; rows 1
        /// and 3 hold left and right bars.
        /// </summary>
        private double[] Horizontal_CDs = new double[] { -1, -2, 80, 10, 80 };
        private double[] Horizontal_RDs = new double[] { 2, 10, 2, 10, 2 };


        private bool _ShowLRCaptions = true;
        [CategoryAttribute("Common")]
        public bool ShowLRCaptions { get { return _ShowLRCaptions; } 
            set 
            { 
                if (_ShowLRCaptions == value) return;
                _ShowLRCaptions = value;
                // Switches the caption column between its 15-pixel code and a collapsed 0 star in
                // both layouts.
                if (value) Vertical_CDs[1] = Horizontal_CDs[1] = -2;
                else Vertical_CDs[1] = Horizontal_CDs[1] = 0;

                if (AllowRepaint) SI_Repaint();
            } 
        }

        private bool _ShowEngRusLabels = true;
        [CategoryAttribute("Common")]
        public bool ShowEngRusLabels
        {
            get { return _ShowEngRusLabels; }
            set
            {
                if (_ShowEngRusLabels == value) return;
                _ShowEngRusLabels = value;
                // Same switch for the label column, between its 35-pixel code and 0.
                if (value) Vertical_CDs[0] = Horizontal_CDs[0] = -1;
                else Vertical_CDs[0] = Horizontal_CDs[0] = 0;

                if (AllowRepaint) SI_Repaint();
            }
        }

        /// <summary>
        /// Cleared to batch several property changes into one repaint, as Copy_SI_Properties does;
        /// only the two Show setters check it.
        /// </summary>
        public bool AllowRepaint = true;

        private Orientation _IndicatorOrientation = Orientation.Vertical;
        [CategoryAttribute("Common")]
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

        //Установка текстовых блоков в зависимости от значения LanguageBars
        private void OrganizeTextBlocks()
        {
            tb_Eng.Text = _EngBarText;
            tb_Rus.Text = _RusBarText;
            // tb_1 labels the first pair and tb_2 the second; a single language leaves tb_2 null,
            // and SI_Repaint then builds only one pair. Any value other than Both and English
            // falls back to Russian.
            switch (_LanguageBars)
            {
                case LangBars.Both : tb_1 = tb_Eng; tb_2 = tb_Rus; break;
                case LangBars.English : tb_1 = tb_Eng; tb_2 = null; break;
                default : tb_1 = tb_Rus; tb_2 = null; break;
                    
            }
        }

        private LangBars _LanguageBars = LangBars.Both;
        [CategoryAttribute("Common")]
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

        /// <summary>
        /// Copies as many values as both arrays hold; each assignment starts the change chain
        /// below, so every copied value reaches its bar.
        /// </summary>
        public void FillDecibels(double[] InArr)
        {
            int ThisArrLen = Decibels.Count;
            int InArrLen = InArr.Length;

            for (int i = 0; i < ThisArrLen; i++)
                if (i < InArrLen) Decibels[i] = InArr[i];
                else break;
        }
        // О барфракциях для упрощения кода: Т.к. все эти коллекции связаны,
        // Вполне достаточно знать только одно значение, в данном случае в окрестности
        // [0, 1], чтобы определить остальные три, без дополнительных коэффициентов
        // barLen и minDecibel
        private double BarFrac = -1; //-1 - отрицательное значение обрабатывается как неопределенное
        // состояние

        // Флажки прихода данных в массивы. В текущей версии доводить каждый
        // прием данных до трех неоходимых приемов смысла нету,
        // так что за основу просто берем первый из полученных массивов
        // Изменим потом, если разделим свойства громкости по языкам
        private enum ChangedArrays { Int16Arr = 1, FloatArr = 2, DecibelsArr = 4, RateArr = 8 };
        /// <summary>
        /// Bit set of collections already written for the current value; 15 means all four are
        /// done.
        /// </summary>
        private int ChangedArrs = 0;

        private static void IndicatorOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }
        //Ставит числа в массивы в зависимости от значения в одном из них (coz those are linked)
        private void UpdateArrays(int index)
        {
            // Writes each collection not yet flagged from BarFrac. Each write raises that
            // collection's handler, which flags it and reenters here. Setting Decibels[0] to -48
            // with floor -96 and BarLen 10 gives BarFrac 0.5, then Volumes_Int16[0] 130,
            // Volumes_Float[0] about 0.00398 and Rates[0] 5.
            if (((ChangedArrs & (int)ChangedArrays.Int16Arr) == 0) && (ChangedArrs != 0))
                Volumes_Int16[index] = (Int16)((float)(Math.Pow(10, -Math.Abs(MinDecibel + BarFrac * (-MinDecibel)) / 20)) * Int16.MaxValue);
            if (((ChangedArrs & (int)ChangedArrays.DecibelsArr) == 0) && (ChangedArrs != 0))
                Decibels[index] = MinDecibel + BarFrac * Math.Abs(MinDecibel);
            if (((ChangedArrs & (int)ChangedArrays.FloatArr) == 0) && (ChangedArrs != 0))
                Volumes_Float[index] = (float)Math.Pow(10, -Math.Abs(MinDecibel + BarFrac * (-MinDecibel)) / 20);
            if (((ChangedArrs & (int)ChangedArrays.RateArr) == 0) && (ChangedArrs != 0))
                Rates[index] = BarFrac * BarLen;
            
            // Once all four are flagged, the innermost call pushes the rate to the bar and clears
            // the state; the ChangedArrs != 0 checks then stop the outer calls from writing again.
            if (ChangedArrs == ((int)ChangedArrays.Int16Arr + (int)ChangedArrays.DecibelsArr + (int)ChangedArrays.FloatArr + (int)ChangedArrays.RateArr))
            {
                BarGrids[index].CurRate = Rates[index];
                ChangedArrs = 0;
                BarFrac = -1;
            }
        }

        /// <summary>
        /// The first handler in a chain reads the sample against Int16.MaxValue and derives
        /// BarFrac; later ones only flag their collection.
        /// </summary>
        private void Volumes_Int16_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ChangedArrs |= (int)ChangedArrays.Int16Arr;
            if (BarFrac < 0)
                BarFrac = GetBarFracFromFloat((double)Volumes_Int16[e.NewStartingIndex]/(double)Int16.MaxValue);
            UpdateArrays(e.NewStartingIndex);
        }

        /// <summary>
        /// Converts amplitude to decibels, clamps to MinDecibel..0 and maps to 0..1: 0.1 gives -20
        /// dB and (96 - 20) / 96 ≈ 0.79 with floor -96. Zero or negative input gives 0, values
        /// above 1 give 1.
        /// </summary>
        private double GetBarFracFromFloat(double Float)
        {
            if (Float <= 0) return 0;

            double OutFrac = Math.Log10(Float) * 20;
            if (OutFrac < MinDecibel) OutFrac = MinDecibel; //MinDecibel отрицательный, OutFrac может быть либо -inf, либо отрицательным
            if (OutFrac > 0) OutFrac = 0;
            OutFrac = (-MinDecibel + OutFrac) / (-MinDecibel);

            return OutFrac;
        }

        private void Volumes_Float_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ChangedArrs |= (int)ChangedArrays.FloatArr;
            if (BarFrac < 0)
                BarFrac = GetBarFracFromFloat(Volumes_Float[e.NewStartingIndex]);
            UpdateArrays(e.NewStartingIndex);
        }

        private void Decibels_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ChangedArrs |= (int)ChangedArrays.DecibelsArr;
            if (BarFrac < 0)
            {
                // Works on magnitudes: -48 with floor -96 gives 48 and fraction 0.5, clamped to
                // the full range.
                double dB = Math.Abs(MinDecibel) - Math.Abs(Decibels[e.NewStartingIndex]);
                if (dB < 0) dB = 0;
                if (dB > -MinDecibel) dB = -MinDecibel;
                BarFrac = dB / Math.Abs(MinDecibel);
            }
            UpdateArrays(e.NewStartingIndex);
        }



        private void Rates_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ChangedArrs |= (int)ChangedArrays.RateArr;
            if (BarFrac < 0)
            {
                // Rate 7.5 with BarLen 10 gives 0.75, clamped to 0..1.
                BarFrac = (double)Rates[e.NewStartingIndex]/BarLen;
                if (BarFrac > 1) BarFrac = 1;
                if (BarFrac < 0) BarFrac = 0;
            }
            UpdateArrays(e.NewStartingIndex);
        }

        /// <summary>
        /// Rebuilds the layout at the new size.
        /// </summary>
        private void UnderflowGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SI_Repaint();
        }

        /// <summary>
        /// Last measured size of the host grid, swapped for quarter-turn angles.
        /// </summary>
        internal double MainW = double.NaN;
        private double MainH = double.NaN;

        /// <summary>
        /// Rebuilds the whole indicator: sizes and rotates MainGrid, lays out rows and columns for
        /// the orientation and language setting, then places labels, L/R captions, background grids
        /// and bars. Needs four grids in BarGrids and tb_1 set.
        /// </summary>
        private void SI_Repaint()
        {
            MainW = UnderflowGrid.ActualWidth;
            MainH = UnderflowGrid.ActualHeight;

            double[] _C_Ds, _R_Ds;
            // RightAngles values are degrees, so the cast feeds the rotation directly.
            var _RT = new RotateTransform((int)RotateToAngle);

            MainGrid.LayoutTransform = _RT;

            // Clearing first lets the same text blocks and grids be added again, since an element
            // may have only one parent.
            MainGrid.Children.Clear();
            MainGrid.ColumnDefinitions.Clear();
            MainGrid.RowDefinitions.Clear();
            MainGrid.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            
            // The grid is laid out before its rotation, so a quarter turn needs swapped width and
            // height to fill the host.
            if ((RotateToAngle == RightAngles.Angle90) || (RotateToAngle == RightAngles.Angle270))
                Swap(ref MainH, ref MainW);
            MainGrid.Width = MainW;
            MainGrid.Height = MainH;

            // Unmeasured sizes fall back to 100 by 100 for vertical and 200 by 70 for horizontal.
            if (double.IsNaN(MainW)) MainGrid.Width = IndicatorOrientation ==
                Orientation.Vertical ? 100 : 200;
            else MainGrid.Width = MainW;
            if (double.IsNaN(MainH)) MainGrid.Height = IndicatorOrientation ==
                Orientation.Vertical ? 100 : 70;
            else MainGrid.Height = MainH;

            _C_Ds = IndicatorOrientation == Orientation.Vertical ? Vertical_CDs : Horizontal_CDs;
            _R_Ds = IndicatorOrientation == Orientation.Vertical ? Vertical_RDs : Horizontal_RDs;
            OrganizeTextBlocks();
   
            int RowDefNum = _R_Ds.Length, ColDefNum = _C_Ds.Length;
            // With one language only the first pair is built: vertical keeps five rows and turns
            // row 4 into a 2-star bottom margin, horizontal keeps three columns.
            if (tb_2 == null)
            {
                if (IndicatorOrientation == Orientation.Vertical)
                {
                    RowDefNum = 5;
                    Vertical_RDs[4] = 2;
                }
                else ColDefNum = 3;
            }
            for (int i = 0; i < ColDefNum; i++)
            {
                ColumnDefinition CD = new ColumnDefinition();
                if (_C_Ds[i] == -1) CD.Width = new GridLength((double)35);
                else if (_C_Ds[i] == -2) CD.Width = new GridLength((double)15);
                else
                    CD.Width = new GridLength(_C_Ds[i], GridUnitType.Star);
                MainGrid.ColumnDefinitions.Add(CD);
            }
            
            for (int i = 0; i < RowDefNum; i++)
            {
                RowDefinition RD = new RowDefinition();
                RD.Height = new GridLength(_R_Ds[i], GridUnitType.Star);
                MainGrid.RowDefinitions.Add(RD);
            }
                
            // First label, then the L and R captions beside the first pair's rows 1 and 3.
            tb_1.SetOwnerGrid(MainGrid, 0, 1, RotateToAngle, TextDir: TextDirection.Athwart, AlwaysHorizontal: true);
            var tb = new SI_TextBlock("L", MainGrid, 1, 1, RotateToAngle, TextDir: TextDirection.Athwart, AlwaysHorizontal: true);
            tb = new SI_TextBlock("R", MainGrid, 1, 3, RotateToAngle, TextDir: TextDirection.Athwart, AlwaysHorizontal: true);

            // New grids start at the floor with no peak.
            foreach (var BarGrid_ in BarGrids) BarGrid_.Reset();

            // SubGrid1 is added before the first pair's bars so it is drawn beneath them, spanning
            // both bar rows and the gap.
            MainGrid.Children.Add(SubGrid1); Grid.SetRowSpan(SubGrid1, 3);
            Grid.SetRowSpan(SubGrid2, 3);
            // BarGrids[0] also moves SubGrid1 into its cell.
            BarGrids[0].SetOwnerGrid(MainGrid, 2, 1, SubGrid1);
            BarGrids[1].SetOwnerGrid(MainGrid, 2, 3);

            if (tb_2 != null)
            {
                if (IndicatorOrientation == Orientation.Vertical)
                {
                    // Vertical second pair uses rows 5 and 7 with its own captions and background.
                    tb_2.SetOwnerGrid(MainGrid, 0, 5, RotateToAngle, TextDir: TextDirection.Athwart, AlwaysHorizontal: true);
                    tb = new SI_TextBlock("L", MainGrid, 1, 5, RotateToAngle, TextDir: TextDirection.Athwart, AlwaysHorizontal: true);
                    tb = new SI_TextBlock("R", MainGrid, 1, 7, RotateToAngle, TextDir: TextDirection.Athwart, AlwaysHorizontal: true);
                    MainGrid.Children.Add(SubGrid2);
                    BarGrids[2].SetOwnerGrid(MainGrid, 2, 5, SubGrid2);
                    BarGrids[3].SetOwnerGrid(MainGrid, 2, 7);
                }
                else
                {
                    // Horizontally the second pair sits in column 4, with its label laid flat in
                    // column 3.
                    MainGrid.Children.Add(SubGrid2);
                    tb_2.SetOwnerGrid(MainGrid, 3, 1, RotateToAngle, TextDirection.Lengthwise, false);
                    BarGrids[2].SetOwnerGrid(MainGrid, 4, 1, SubGrid2);
                    BarGrids[3].SetOwnerGrid(MainGrid, 4, 3);
                }
            }
        }

        internal RightAngles _RotateToAngle;
        /// <summary>
        /// Copies settings mostly through backing fields to avoid a repaint per property, clones
        /// the chunk list, then rebuilds the grids with one repaint at the end. PeakFall_Percent
        /// goes through its setter, which pushes the value to the current grids.
        /// </summary>
        public void Copy_SI_Properties(SoundIndicator Source_SI)
        {
            _IndicatorOrientation = Source_SI._IndicatorOrientation;
    _LanguageBars = Source_SI._LanguageBars;
    _EngBarText = Source_SI._EngBarText;
    _RusBarText =  Source_SI._RusBarText;
    _RotateToAngle = Source_SI._RotateToAngle;
    _MinDecibel = Source_SI._MinDecibel;
    PeakFall_Percent = Source_SI.PeakFall_Percent;
    
    BarLen = Source_SI.BarLen;
    SubOpacity = Source_SI.SubOpacity;
    MainOpacity = Source_SI.MainOpacity;
    BarChunksList = new BarChunkDefinitions(Source_SI.BarChunksList);
    // The Show setters must run to update the column codes, so repaint is suppressed around them.
    AllowRepaint = false;
    ShowEngRusLabels = Source_SI.ShowEngRusLabels;
    ShowLRCaptions = Source_SI._ShowLRCaptions;

    AllowRepaint = true;
            UpdateBarGrids();
        }

        /// <summary>
        /// Recovers scale marks from the chunk lengths, the reverse of the marks constructor:
        /// default chunks with floor -96 and BarLen 10 give -96, -60, -48, -12 and -3, enough to
        /// rebuild the same chunks. Needs at least one chunk, and round-trips only when MinDecibel
        /// and BarLen match those used to build the chunks.
        /// </summary>
        public void GetBarChunksProperties(out double[] ScaleMarks, out Brush[] SegmentColors)
        {
            int m = BarChunksList.Count;
            ScaleMarks = new double[m];
            SegmentColors = new Brush[m];
            ScaleMarks[0] = MinDecibel;
            for (int i = 0; i < m; i++)
            {
                if (i + 1 < m)
                    ScaleMarks[i + 1] = ScaleMarks[i]
                      - ChunkLen2Decibel(BarChunksList[i].MaxValue);
                SegmentColors[i] = BarChunksList[i].BarColor;
            }
        }
    }
}
