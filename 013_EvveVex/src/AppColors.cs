using System.Windows;
using System.Windows.Media;

namespace EvveVex
{
    public class AppColors : AppModule
    {
        public static readonly AppColors Instance = new AppColors();
        public static ActionList Changed = new ActionList();

        /// <summary>
        /// Each channel is clamped to 100..240 so the window background never gets too dark or too
        /// bright.
        /// </summary>
        const byte cmin = 100;
        const byte cmax = 240;

        [AutoInit] public Item<Color> BaseColorItem;

        public static Color BaseColor { get { return Instance.BaseColorItem.Val; } set { Instance.SetBaseColor(value); } }

        public AppColors()
        {
            BaseColorItem.Val = Colors.LightSteelBlue;
            // The brush resource can only be set once the application has started, so the first
            // apply waits for Startup.
            Application.Current.Startup += Current_Startup;
        }

        void Current_Startup(object sender, StartupEventArgs e)
        {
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
            // Alpha is forced to 255 and each channel clamped; e.g. (30, 250, 150) becomes (100,
            // 240, 150). The clamped colour is written back to the stored item.
            c = Color.FromArgb(255, c.R.Limit(cmin, cmax), c.G.Limit(cmin, cmax), c.B.Limit(cmin, cmax));
            BaseColorItem.Val = c;
            // Frozen so the shared brush can be used across the application.
            Application.Current.Resources["Brush_BackgroundWindow"] = new SolidColorBrush(c).Freezed();
            Changed.Invoke();
        }
    }
}
