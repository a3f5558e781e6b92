using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Brushes = System.Windows.Media.Brushes;
using EvveVex;

namespace SLCommonWork
{
    /// <summary>
    /// Sound level meter: one vertical bar per channel, coloured by the level zones of its
    /// Parameters, with a tick at the zero label.
    /// </summary>
    public class SoundIndicator : UserControl
    {
        /// <summary>
        /// Levels in dB below full scale (0..96): a level louder than Red is red, then yellow down
        /// to Yellow, green down to Green, blue down to Blue; the scale ends at LowBound, and the
        /// zero label is drawn at ZeroTick.
        /// </summary>
        public struct Parameters
        {
            public int Red, Yellow, Green, Blue, LowBound, ZeroTick;

            public static readonly Parameters Default = new Parameters { Red = 6, Yellow = 12, Green = 40, Blue = 60, LowBound = 60, ZeroTick = 18 };

            /// <summary>
            /// Brings the values into 0..96, Red ≤ Yellow ≤ Green ≤ Blue and ZeroTick ≤ LowBound.
            /// </summary>
            public void Verify()
            {
                Red = Red.Limit(0, 96);
                Yellow = Yellow.Limit(Red, 96);
                Green = Green.Limit(Yellow, 96);
                Blue = Blue.Limit(Green, 96);
                LowBound = LowBound.Limit(0, 96);
                ZeroTick = ZeroTick.Limit(0, LowBound);
            }
        }

        public readonly LevelBars Bars;

        public Parameters Settings
        {
            get => Bars.Settings;
            set { value.Verify(); Bars.Settings = value; Bars.InvalidateVisual(); }
        }

        public SoundIndicator()
        {
            Content = Bars = new LevelBars();
        }

        public class LevelBars : FrameworkElement
        {
            public Parameters Settings = Parameters.Default;
            double[] Levels = new double[0];

            /// <summary>
            /// Peak levels, 0..1 of full scale, one per channel.
            /// </summary>
            public void SetLevels(double[] levels)
            {
                Levels = (double[])levels.Clone();
                InvalidateVisual();
            }

            static double Db(double level) => level <= 0 ? 96 : Math.Min(96, -20 * Math.Log10(Math.Min(level, 1)));

            protected override void OnRender(DrawingContext dc)
            {
                double w = ActualWidth, h = ActualHeight, low = Math.Max(Settings.LowBound, 1);
                dc.DrawRectangle(Brushes.Black, null, new Rect(0, 0, w, h));
                if (Levels.Length == 0)
                    return;
                double bw = w / Levels.Length;
                int[] bounds = { Settings.Red, Settings.Yellow, Settings.Green, Settings.Blue };
                Brush[] brushes = { Brushes.Red, Brushes.Yellow, Brushes.LimeGreen, Brushes.DodgerBlue };
                for (int c = 0; c < Levels.Length; c++)
                {
                    double db = Db(Levels[c]), top = 0;
                    for (int z = 0; z < 4; z++)
                    {
                        double from = Math.Max(db, top), to = Math.Min(bounds[z], low);
                        if (to > from)
                            dc.DrawRectangle(brushes[z], null, new Rect(c * bw + 1, from / low * h, Math.Max(bw - 2, 1), (to - from) / low * h));
                        top = Math.Max(top, bounds[z]);
                    }
                }
                double y = Settings.ZeroTick / low * h;
                dc.DrawLine(new Pen(Brushes.White, 1), new Point(0, y), new Point(w, y));
            }
        }
    }
}
