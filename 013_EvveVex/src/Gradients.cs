/*
 * Builds frozen WPF gradient stop collections and helpers that compose, reverse and crop
 * gradients, along with byte-level colour arithmetic. The Make overloads do the building: Make
 * over colours spaces them evenly across 0..1, and Make over collections squeezes each input into
 * an equal slice. MakeToNull, MakeFromNull and MakeThroughNull fade a colour to or from zero alpha
 * through WithAlpha. Static fields initialise in declaration order, so later presets rely on the
 * ones above them, and every collection these methods return is frozen.
 */
using System;
using System.Windows.Media;
using System.Runtime.CompilerServices;

namespace EvveVex {
    public static class Gradients {
        public static readonly Color Light = Color.FromArgb(150, 255, 255, 255);
        /// <summary>
        /// The transparent variants keep the RGB of their opaque partner, so a fade changes only
        /// alpha and not hue.
        /// </summary>
        public static readonly Color LightTr = Color.FromArgb(0, 255, 255, 255);
        public static readonly Color Dark = Color.FromArgb(100, 0, 0, 0);
        public static readonly Color DarkTr = Color.FromArgb(0, 0, 0, 0);
        public static readonly GradientStopCollection LightToNull = MakeToNull(Light);
        public static readonly GradientStopCollection NullToLight = MakeFromNull(Light);
        public static readonly GradientStopCollection DarkToNull = MakeToNull(Dark);
        public static readonly GradientStopCollection NullToDark = MakeFromNull(Dark);
        /// <summary>
        /// The stops are Light at 0, transparent white at 0.5, transparent black at 0.5 and Dark at
        /// 1, because each half from MakeThroughNull is squeezed into 0..0.5 and 0.5..1.
        /// </summary>
        public static readonly GradientStopCollection LightToDark = MakeThroughNull(Light, Dark);
        public static readonly GradientStopCollection DarkToLight = MakeThroughNull(Dark, Light);
        public static readonly GradientStopCollection DarkLightDark = Make(DarkToLight, LightToDark);

        public static readonly Color EdgeTopLight = Color.FromArgb(170, 255, 255, 255);
        public static readonly Color EdgeTop = Color.FromArgb(50, 255, 255, 255);
        public static readonly Color EdgeTopDark = Color.FromArgb(30, 0, 0, 0);
        public static readonly Color EdgeBottom = Color.FromArgb(150, 0, 0, 0);
        /// <summary>
        /// The two stops at 0.8 make a hard switch between fully transparent black and transparent
        /// white, so the dark fade from the bottom and the top highlight never blend into grey.
        /// </summary>
        public static readonly GradientStopCollection Edge = Make(
            new GradientStop(EdgeBottom, 0), new GradientStop(DarkTr, 0.8), new GradientStop(LightTr, 0.8), new GradientStop(EdgeTop, 1));
        public static readonly GradientStopCollection EdgeLight = Make(
            new GradientStop(EdgeBottom, 0), new GradientStop(EdgeTopLight, 0.8), new GradientStop(EdgeTop, 1));
        public static readonly GradientStopCollection EdgeDark = Make(
            new GradientStop(EdgeBottom, 0), new GradientStop(EdgeTopDark, 0.9), new GradientStop(EdgeTop, 1));

        public static readonly GradientStopCollection DarkLightFill = MakeThroughNull(Color.FromArgb(80, 0, 0, 0), Color.FromArgb(80, 255, 255, 255));
        public static readonly GradientStopCollection LightNullFill = MakeThroughNull(Color.FromArgb(80, 255, 255, 255), LightTr);
        public static readonly GradientStopCollection NullDarkFill = MakeThroughNull(DarkTr, Color.FromArgb(80, 0, 0, 0));

        public static readonly Color LowLight = Color.FromArgb(100, 255, 255, 255);

        /// <summary>
        /// Three colours land at 0, 0.5 and 1; a single colour becomes a solid pair of stops at 0
        /// and 1; no colours gives an empty frozen collection.
        /// </summary>
        public static GradientStopCollection Make(params Color[] colors) {
            GradientStopCollection gradient = new GradientStopCollection();
            if (colors.Length > 0) {
                gradient.Add(new GradientStop(colors[0], 0));
                if (colors.Length == 1) gradient.Add(new GradientStop(colors[0], 1));
                else {
                    double offset = 1.0 / (colors.Length - 1);
                    for (int i = 1; i < colors.Length; i++) gradient.Add(new GradientStop(colors[i], offset * i));
                }
            }
            gradient.Freeze();
            return gradient;
        }

        public static GradientStopCollection Make(params GradientStop[] stops) {
            GradientStopCollection gradient = new GradientStopCollection();
            foreach (GradientStop stop in stops) gradient.Add(stop);
            gradient.Freeze();
            return gradient;
        }

        /// <summary>
        /// Each input's offsets, assumed to lie in 0..1, are mapped as offset*range+start; with two
        /// inputs, a stop at 0.5 in the second input lands at 0.5*0.5+0.5 = 0.75.
        /// </summary>
        public static GradientStopCollection Make(params GradientStopCollection[] gradients) {
            GradientStopCollection gradient = new GradientStopCollection();
            if (gradients.Length > 0) {
                double start = 0;
                double range = 1.0 / gradients.Length;
                foreach (GradientStopCollection gr in gradients) {
                    foreach (GradientStop stop in gr) gradient.Add(new GradientStop(stop.Color, stop.Offset * range + start));
                    start += range;
                }
            }
            gradient.Freeze();
            return gradient;
        }

        public static GradientStopCollection MakeToNull(Color color) {
            return Make(color, color.WithAlpha(0));
        }

        public static GradientStopCollection MakeFromNull(Color color) {
            return Make(color.WithAlpha(0), color);
        }

        /// <summary>
        /// d is the width of the solid band centred on 0.5: d=0 puts both inner stops at 0.5 as a
        /// single peak, and d=0.4 puts them at 0.3 and 0.7.
        /// </summary>
        public static GradientStopCollection MakeFromToNull(Color color, double d = 0) {
            return Make(new GradientStop(color.WithAlpha(0), 0),
                new GradientStop(color, 0.5 - d / 2),
                new GradientStop(color, 0.5 + d / 2),
                new GradientStop(color.WithAlpha(0), 1));
        }

        public static GradientStopCollection MakeThroughNull(Color color1, Color color2) {
            return Make(MakeToNull(color1), MakeFromNull(color2));
        }

        public static GradientStopCollection Reverse(GradientStopCollection gradient) {
            GradientStopCollection gr = new GradientStopCollection();
            // Inserting at the front reverses the order, so ascending input offsets stay ascending
            // after being mirrored to 1-offset.
            foreach (GradientStop stop in gradient) gr.Insert(0, new GradientStop(stop.Color, 1 - stop.Offset));
            gr.Freeze();
            return gr;
        }

        /// <summary>
        /// Clamping before the cast saturates instead of wrapping: 300 becomes 255 and -5 becomes
        /// 0.
        /// </summary>
        public static byte ToByte(int value) { return (byte)value.Limit(0, 255); }
        public static byte ShiftByte(byte c, int offset) { return ToByte(c + offset); }
        /// <summary>
        /// Adding 0.5 rounds to the nearest value, so 100*0.333 = 33.3 becomes 33.
        /// </summary>
        public static byte ScaleByte(byte c, double q) { return ToByte((int)((double)c * q + 0.5)); }
        /// <summary>
        /// Weights of 30/59/11 percent, plus 50 for rounding; white gives (25500+50)/100 = 255, so
        /// the result always fits a byte.
        /// </summary>
        public static byte Intensity(Color color) { return (byte)((color.R * 30 + color.G * 59 + color.B * 11 + 50) / 100); }

        public static Color ShiftColor(Color c, int a, int r, int g, int b) {
            return Color.FromArgb(ShiftByte(c.A, a), ShiftByte(c.R, r), ShiftByte(c.G, g), ShiftByte(c.B, b));
        }

        public static Color ScaleColor(Color c, double q) {
            return Color.FromArgb(c.A, ScaleByte(c.R, q), ScaleByte(c.G, q), ScaleByte(c.B, q));
        }

        public static Color WithAlpha(this Color color, byte a) { return Color.FromArgb(a, color.R, color.G, color.B); }
        public static Color ToGrey(this Color color) { byte i = Intensity(color); return Color.FromArgb(color.A, i, i, i); }
        /// <summary>
        /// Adding 1 to each channel first keeps the intensity at least 1 (black becomes (1,1,1),
        /// intensity 1), which avoids dividing by zero; grey 100 becomes 101 with intensity 101,
        /// and br=202 scales it by 2 to 202.
        /// </summary>
        public static Color ToBright(this Color color, byte br) {
            color = ShiftColor(color, 0, 1, 1, 1); return ScaleColor(color, (double)br / Intensity(color));
        }

        /// <summary>
        /// Interpolates linearly between c1 at of1 and c2 at of2. At or within 0.001 of either end
        /// it returns that end's byte, which also prevents division by zero when of1 equals of2; 0
        /// at 0 and 200 at 1, mixed at 0.25, gives 50.
        /// </summary>
        public static byte MixByte(byte c1, double of1, byte c2, double of2, double of) {
            if (of < of1 + 0.001) return c1; else if (of > of2 - 0.001) return c2;
            else return ToByte((int)(((of2 - of) * c1 + (of - of1) * c2) / (of2 - of1) + 0.5));
        }

        public static Color MixColor(Color c1, double of1, Color c2, double of2, double of) {
            return Color.FromArgb(MixByte(c1.A, of1, c2.A, of2, of), MixByte(c1.R, of1, c2.R, of2, of), MixByte(c1.G, of1, c2.G, of2, of), MixByte(c1.B, of1, c2.B, of2, of));
        }

        public static Color MixColor(GradientStop stop1, GradientStop stop2, double of) {
            return MixColor(stop1.Color, stop1.Offset, stop2.Color, stop2.Offset, of);
        }

        /// <summary>
        /// Crops an ascending gradient to the window startoffset..endoffset and stretches that
        /// window to 0..1, interpolating colours at the cut points. A reversed window mirrors the
        /// gradient first. For Light@0, Dark@1 with window 0.25..0.75, the result is the mix at
        /// 0.25 placed at 0 and the mix at 0.75 placed at 1.
        /// </summary>
        public static GradientStopCollection Scale(GradientStopCollection gradient, double startoffset, double endoffset) {
            GradientStopCollection gr = new GradientStopCollection();
            if (gradient.Count > 0) {
                if (startoffset > endoffset) {
                    gradient = Reverse(gradient); startoffset = 1 - startoffset; endoffset = 1 - endoffset;
                }
                double sizeoffset = endoffset - startoffset;
                GradientStop pstop = gradient[0];
                foreach (GradientStop stop in gradient) {
                    // The first stop at or past the window end closes the result; if nothing was
                    // kept yet, the whole window lies between pstop and stop, so the start colour
                    // is interpolated too. For the very first stop pstop equals stop, so the mix
                    // is simply its colour.
                    if (stop.Offset > endoffset - 0.001) {
                        if (gr.Count == 0) gr.Add(new GradientStop(MixColor(pstop, stop, startoffset), 0));
                        gr.Add(new GradientStop(MixColor(pstop, stop, endoffset), 1)); gr.Freeze(); return gr;
                    }
                    else if (stop.Offset >= startoffset) {
                        // A start stop is interpolated only when the first kept stop lies clearly
                        // after startoffset; a window narrower than 0.001 puts every kept stop at
                        // 0 instead of dividing by a near-zero size.
                        if (gr.Count == 0 && stop.Offset - startoffset > 0.001) gr.Add(new GradientStop(MixColor(pstop, stop, startoffset), 0));
                        gr.Add(new GradientStop(stop.Color, sizeoffset < 0.001 ? 0 : (stop.Offset - startoffset) / sizeoffset));
                    }
                    pstop = stop;
                }
                // Reached only when no stop reaches the window end, so the last colour is held out
                // to 1.
                gr.Add(new GradientStop(pstop.Color, 1));
            }
            gr.Freeze();
            return gr;
        }
    }

    public static class NumericExtensions {
        /// <summary>
        /// Minv caps value at maxValue and Maxv raises it to at least minValue, despite the names.
        /// </summary>
        public static T Minv<T>(this T value, T maxValue) where T : IComparable<T> { if (value.CompareTo(maxValue) == 1) return maxValue; else return value; }
        public static T Maxv<T>(this T value, T minValue) where T : IComparable<T> { if (value.CompareTo(minValue) == -1) return minValue; else return value; }
        public static T Limit<T>(this T value, T minValue, T maxValue) where T : IComparable<T> {
            if (value.CompareTo(minValue) == -1) return minValue; else if (value.CompareTo(maxValue) == 1) return maxValue; else return value;
        }
        public static byte ToByte(this int value) { return (byte)value.Limit(0, 255); }
        public static byte ToByte(this long value) { return (byte)value.Limit(0L, 255L); }
        /// <summary>
        /// Saturates a long to the int range instead of truncating its bits.
        /// </summary>
        public static int ToInt(this long value) { return (int)value.Limit((long)int.MinValue, (long)int.MaxValue); }
        public static double Distance(this double a, double b) { return Math.Abs(a - b); }
    }
}
