/*
 * Shared frozen brushes and brush factories: plain and gradient brushes built from Gradients, edge
 * brush sets for CheckBorder, animated blink, wave and rotation effects, and tiled noise textures.
 * The class is named Brushes, so inside this namespace it hides System.Windows.Media.Brushes. That
 * is why a few colours are forwarded here and other code qualifies the framework name in full.
 * Static fields initialize in text order, so fields that read earlier ones, such as
 * LightRadialUniform and the edge sets using d, must stay below them.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EvveVex
{
    public static class Brushes
    {
        public static Brush Transparent { get { return System.Windows.Media.Brushes.Transparent; } }
        public static Brush Red { get { return System.Windows.Media.Brushes.Red; } }
        public static Brush Silver { get { return System.Windows.Media.Brushes.Silver; } }

        /// <summary>
        /// Each texture is generated once when the class loads, from a fixed seed, as a 96 by 96
        /// tile.
        /// </summary>
        public static readonly Brush SandTexture = new TextureSand(96, 96).Brush;
        public static readonly Brush BumpTexture = new TextureBump(96, 96).Brush;

        public static readonly Brush LightRadial = MakeLightRadial();
        public static readonly Brush LightRadialUniform = MakeLightRadialUniform();
        /// <summary>
        /// Centre and origin sit 40% across and 30% down with radius 1 of the box. The farthest
        /// corner is about 0.92 away, so the gradient covers the whole area before ending.
        /// </summary>
        private static Brush MakeLightRadial()
        {
            RadialGradientBrush Br = new RadialGradientBrush(Gradients.LightToDark);
            Br.Center = new Point(0.4, 0.3);
            Br.GradientOrigin = new Point(0.4, 0.3);
            Br.RadiusX = 1;
            Br.RadiusY = 1;
            Br.Freeze();
            return Br;
        }
        /// <summary>
        /// Wraps LightRadial in a unit square with UniformToFill, so the glow keeps its circular
        /// shape on non-square targets and is cropped instead of stretched.
        /// </summary>
        private static Brush MakeLightRadialUniform()
        {
            DrawingBrush Br = new DrawingBrush(
                new GeometryDrawing(LightRadial, null, new RectangleGeometry(new Rect(0, 0, 1, 1))));
            Br.Stretch = Stretch.UniformToFill;
            Br.Freeze();
            return Br;
        }

        /// <summary>
        /// Factories freeze what they return, so one brush can be shared by many elements.
        /// </summary>
        public static Brush Make(Color color)
        {
            Brush Br = new SolidColorBrush(color);
            Br.Freeze();
            return Br;
        }
        public static Brush Make(GradientStopCollection gradient, Point start, Point end)
        {
            Brush Br = new LinearGradientBrush(gradient, start, end);
            Br.Freeze();
            return Br;
        }

        /// <summary>
        /// start and end are relative positions along x; values outside 0..1 leave part of the
        /// gradient outside the painted area.
        /// </summary>
        public static Brush MakeHorizontal(GradientStopCollection gradient, double start, double end)
        {
            return Make(gradient, new Point(start, 0), new Point(end, 0));
        }

        public static Brush MakeVertical(GradientStopCollection gradient, double start, double end)
        {
            return Make(gradient, new Point(0, start), new Point(0, end));
        }

        public static readonly Brush Light = Make(Gradients.Light);
        public static readonly Brush LowLight = Make(Gradients.LowLight);
        public static readonly Brush Dark = Make(Gradients.Dark);
        /// <summary>
        /// The gradient spans y from -0.7 to 1.3, so the painted height shows only the part from
        /// 0.35 to 0.85 of it.
        /// </summary>
        public static readonly Brush LightHorizontal = MakeVertical(Gradients.DarkLightDark, -0.7, 1.3);
        public static readonly Brush LightVertical = MakeHorizontal(Gradients.DarkLightDark, -0.6, 1.4);
        public static readonly Brush DarkLightFill = MakeVertical(Gradients.DarkLightFill, 0.0, 1.0);
        /// <summary>
        /// Same gradient as DarkLightFill with start and end swapped, so it runs from bottom to
        /// top.
        /// </summary>
        public static readonly Brush LightDarkFill = MakeVertical(Gradients.DarkLightFill, 1.0, 0.0);
        public static readonly Brush LightNullFill = MakeVertical(Gradients.LightNullFill, 0.0, 1.0);
        public static readonly Brush NullDarkFill = MakeVertical(Gradients.NullDarkFill, 0.0, 1.0);

        /// <summary>
        /// Constructor order is horizontal raised, horizontal sunken, vertical raised, vertical
        /// sunken; the sunken brushes run their gradient from 1 back to 0.
        /// </summary>
        public static readonly EdgeBrushes DeepEdgeBrushes = new EdgeBrushes(
            MakeVertical(Gradients.EdgeLight, 0, 1),
            MakeVertical(Gradients.EdgeDark, 1, 0),
            MakeHorizontal(Gradients.Edge, 0, 1),
            MakeHorizontal(Gradients.Edge, 1, 0)
            );

        /// <summary>
        /// Must stay above LowEdgeBrushes, because static initializers run in order and it would
        /// otherwise still read as 0.
        /// </summary>
        private static double d = 0.5;
        /// <summary>
        /// Each gradient starts 0.5 beyond the edge, for example from -0.5 to 1, so only its last
        /// two thirds are visible.
        /// </summary>
        public static readonly EdgeBrushes LowEdgeBrushes = new EdgeBrushes(
            MakeVertical(Gradients.EdgeLight, -d, 1),
            MakeVertical(Gradients.EdgeDark, 1+d, 0),
            MakeHorizontal(Gradients.Edge, -d, 1),
            MakeHorizontal(Gradients.Edge, 1+d, 0)
            );

        public static readonly EdgeBrushes FlatEdgeBrushes = new EdgeBrushes(
            MakeVertical(Gradients.DarkToNull, 0, 1),
            MakeVertical(Gradients.DarkToNull, 1, 0),
            MakeHorizontal(Gradients.DarkToNull, 0, 1),
            MakeHorizontal(Gradients.DarkToNull, 1, 0)
            );


        /// <summary>
        /// Returns an unfrozen brush that repeats forever: c1 for sec1 seconds, then c2 for sec2.
        /// The discrete key frame holds the base colour c1 until its key time; for example, sec1 1
        /// and sec2 0.5 give a 1.5 s cycle that switches at 66.7%.
        /// </summary>
        public static Brush Blink(Color c1, double sec1, Color c2, double sec2)
        {
            System.Windows.Media.Animation.ColorAnimationUsingKeyFrames ani =
                new System.Windows.Media.Animation.ColorAnimationUsingKeyFrames();
            sec2 += sec1;
            ani.Duration = TimeSpan.FromSeconds(sec2);
            ani.KeyFrames.Add(
                new System.Windows.Media.Animation.DiscreteColorKeyFrame(
                    c2, System.Windows.Media.Animation.KeyTime.FromPercent(sec1 / sec2)));
            ani.RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever;
            SolidColorBrush br = new SolidColorBrush(c1);
            br.BeginAnimation(SolidColorBrush.ColorProperty, ani);
            return br;
        }

        /// <summary>
        /// Tiles a left-to-right gradient of the colours over a width w in absolute units, then
        /// animates the viewport X from 0 to width. The pattern slides one full tile per duration
        /// and repeats without a jump, for example 50 units per cycle for width 50. A negative
        /// width moves it left, and no colours returns null.
        /// </summary>
        public static Brush HorizontalWave(Color[] colors, double width, double duration)
        {
            int n = colors.Length;
            if (n == 0) return null;
            double circlewidth = 1 / (double)n;
            double w = Math.Abs(width);
            Brush Wave = Make(Gradients.Make(colors),
                new Point(0, 0), new Point(1, 0));
            DrawingBrush br = new DrawingBrush(
                new GeometryDrawing(Wave, null, new RectangleGeometry(new Rect(0, 0, w, 1))));
            br.TileMode = TileMode.Tile;
            br.Viewport = new Rect(0, 0, w, 1);
            br.ViewportUnits = BrushMappingMode.Absolute;
            System.Windows.Media.Animation.RectAnimation ani =
                new System.Windows.Media.Animation.RectAnimation(
                    new Rect(width, 0, w, 1), TimeSpan.FromSeconds(duration));
            ani.RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever;
            br.BeginAnimation(TileBrush.ViewportProperty, ani);
            return br;
        }

        public static Transform RotatingTransform(Duration duration)
        {
            // Turns from 0 to 360 degrees about (0.5,0.5) once per duration, repeating forever.
            RotateTransform rot = new RotateTransform(0, 0.5, 0.5);
            System.Windows.Media.Animation.DoubleAnimation ani =
                new System.Windows.Media.Animation.DoubleAnimation(
                    0, 360, duration);
            ani.RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever;
            rot.BeginAnimation(RotateTransform.AngleProperty, ani);
            return rot;
        }

        /// <summary>
        /// Pixel buffer in Pbgra32 layout: 4 bytes per pixel in B, G, R, A order with premultiplied
        /// alpha, so the colour bytes must not exceed alpha.
        /// </summary>
        public class Texture
        {
            public byte[] Bytes;

            public int W;
            public int H;

            public Texture(int w, int h)
            {
                W = w;
                H = h;
                Bytes = (byte[])Array.CreateInstance(typeof(byte), W * H * 4);
            }

            /// <summary>
            /// Builds a new frozen ImageBrush on each access, tiled at the texture's own pixel size
            /// in absolute units.
            /// </summary>
            public Brush Brush
            {
                get
                {
                    ImageBrush ib = new ImageBrush(
                        BitmapSource.Create(W, H, 96, 96, PixelFormats.Pbgra32, null, Bytes, W * 4));
                    ib.TileMode = TileMode.Tile;
                    ib.Viewport = new Rect(0, 0, W, H);
                    ib.ViewportUnits = BrushMappingMode.Absolute;
                    ib.Freeze();
                    return ib;
                }
            }


        }

        public class TextureSand : Texture
        {
            public TextureSand(int w, int h)
                : base(w, h)
            {
                // Seed 0 makes the pattern the same on every run. Grey 0..19 under alpha 20 keeps
                // colour at or below alpha, as the premultiplied format needs.
                System.Random R = new System.Random(0);
                for (int i = W * H - 1; i >= 0; i -= 1)
                {
                    byte b = (byte)R.Next(20);
                    Bytes[i * 4 + 0] = b;
                    Bytes[i * 4 + 1] = b;
                    Bytes[i * 4 + 2] = b;
                    Bytes[i * 4 + 3] = 20;
                }
            }
        }

        public class TextureBump : Texture
        {
            public TextureBump(int w, int h)
                : base(w, h)
            {

                System.Random R = new System.Random(0);
                for (int i = W * H - 1; i >= 0; i -= 1)
                {
                    byte b = (byte)R.Next(40);
                    Bytes[i * 4 + 0] = b;
                    Bytes[i * 4 + 1] = b;
                    Bytes[i * 4 + 2] = b;
                    Bytes[i * 4 + 3] = 40;
                }
                byte b2;
                // Runs bottom-up, from the last pixel to the start of the second row, so the pixel
                // above (i - W) still holds its first-pass value. Each pixel becomes (39 - above +
                // own) / 2; for example, above 10 and own 30 give 29. The result stays in 0..39,
                // under alpha 40, and the top row keeps plain noise.
                for (int i = W * H - 1; i >= W; i -= 1)
                {
                    b2 = (byte)((39 - Bytes[(i - W) * 4] + Bytes[i * 4]) / 2);
                    Bytes[i * 4 + 0] = b2;
                    Bytes[i * 4 + 1] = b2;
                    Bytes[i * 4 + 2] = b2;
                }
            }
        }

    }

    /// <summary>
    /// The four brushes CheckBorder draws its edges with: either the raised pair or the sunken pair
    /// goes first.
    /// </summary>
    public class EdgeBrushes
    {
        public Brush HorizontalRaised;
        public Brush HorizontalSunken;
        public Brush VerticalRaized;
        public Brush VerticalSunken;
        public EdgeBrushes(Brush hr, Brush hs, Brush vr, Brush vs)
        {
            HorizontalRaised = hr;
            HorizontalSunken = hs;
            VerticalRaized = vr;
            VerticalSunken = vs;
        }
    }
}
