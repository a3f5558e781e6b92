/*
 * Keeps one application-wide base colour and derives from it the Base, Light and Dark entries with
 * their brushes, plus the window background resource. The single Instance hooks application
 * startup, where it merges AppColorsResources and runs ApplyColor. Later changes go through
 * SetBaseColor, which runs the same ApplyColor: it clamps the colour, rebuilds Entries, replaces
 * the resource and then fires Changed.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace EvveVex
{
    public class AppColors : AppModule
    {
        public static readonly AppColors Instance = new AppColors();
        /// <summary>
        /// Invoked at the end of ApplyColor, after Entries and the background resource are already
        /// replaced.
        /// </summary>
        public static ActionList Changed = new ActionList();

        /// <summary>
        /// ApplyColor holds each channel of the base colour between cmin and cmax (100..240).
        /// </summary>
        const byte cmin = 100;
        const byte cmax = 240;

        [AutoInit] public Item<Color> BaseColorItem;

        /// <summary>
        /// The setter goes through SetBaseColor, so clamping and Changed happen; writing
        /// BaseColorItem.Val directly skips both.
        /// </summary>
        public static Color BaseColor { get { return Instance.BaseColorItem.Val; } set { Instance.SetBaseColor(value); } }

        public class Entry
        {
            public string Name;
            public Color Color;
            public Brush Brush;
        }

        /// <summary>
        /// The colours made from the base colour, published as the resources AppW_&lt;Name&gt;Color
        /// and AppW_&lt;Name&gt;Brush: Base, Light (half way to white) and Dark (half way to black).
        /// </summary>
        public List<Entry> Entries = new List<Entry>();

        /// <summary>
        /// The colour moved toward the base colour by weight/255, keeping its alpha; e.g. weight
        /// 150 takes 150 parts of the base colour and 105 of the colour.
        /// </summary>
        public Color MixColor(Color color, int weight)
        {
            var b = BaseColorItem.Val;
            weight = weight.Limit(0, 255);
            return Color.FromArgb(color.A, Mix(color.R, b.R, weight), Mix(color.G, b.G, weight), Mix(color.B, b.B, weight));
        }

        static byte Mix(byte c, byte b, int weight)
        {
            // Adding 127 before dividing by 255 rounds to the nearest value: colour 200, base 100
            // and weight 150 give (21000 + 15000 + 127) / 255 = 141.
            return (byte)((c * (255 - weight) + b * weight + 127) / 255);
        }

        void MakeEntries()
        {
            var c = BaseColorItem.Val;
            // A new list is built each time, so code holding the old list keeps the previous
            // colours.
            Entries = new List<Entry>();
            foreach (var e in new[] { new { Name = "Base", Color = c }, new { Name = "Light", Color = Gradients.MixColor(c, 0, Colors.White, 1, 0.5) }, new { Name = "Dark", Color = Gradients.MixColor(c, 0, Colors.Black, 1, 0.5) } })
                Entries.Add(new Entry { Name = e.Name, Color = e.Color, Brush = Brushes.Make(e.Color) });
        }

        public AppColors()
        {
            BaseColorItem.Val = Colors.LightSteelBlue;
            MakeEntries();
            // Runs while the static Instance is created, so Application.Current must already exist
            // by then.
            Application.Current.Startup += Current_Startup;
        }

        void Current_Startup(object sender, StartupEventArgs e)
        {
            Application.Current.Resources.MergedDictionaries.Add(new AppColorsResources());
            ApplyColor();
        }

        public void SetBaseColor(Color value)
        {
            BaseColorItem.Val = value;
            ApplyColor();
        }


        void ApplyColor()
        {
            Color c = BaseColorItem.Val;
            // Alpha is forced to 255 and each channel goes through Limit(cmin, cmax). The result
            // is written back, so BaseColor reads the clamped value too.
            c = Color.FromArgb(255, c.R.Limit(cmin, cmax), c.G.Limit(cmin, cmax), c.B.Limit(cmin, cmax));
            BaseColorItem.Val = c;
            MakeEntries();
            Application.Current.Resources["Brush_BackgroundWindow"] = new SolidColorBrush(c).Freezed();
            Changed.Invoke();
        }
    }
}
