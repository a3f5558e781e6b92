/*
 * A taskbar-less window that either opens at 800 by 600 centred on the active window, or, given a
 * target element, is sized and placed so its client area lines up with the position and size of
 * that element. After loading, the window is owned by the application's main window.
 */
using System.ComponentModel;
using System.Windows;

namespace EvveVex
{
    [DesignTimeVisible(false)]
    public class FloatWindow : Window
    {
        public FloatWindow()
            : this(null)
        {
        }

        public FloatWindow(FrameworkElement target)
        {
            ShowInTaskbar = false;
            SnapsToDevicePixels = true;

            if (target == null)
            {
                Width = 800;
                Height = 600;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
                Owner = Common.WindowHandle.ActiveWindow();
            }
            else
            {
                // With a border of 4 and a caption of 23, a 300 by 200 target at (100, 50) yields
                // a window at (96, 23) sized 308 by 231.
                double bw = SystemParameters.ResizeFrameVerticalBorderWidth;
                double th = SystemParameters.ResizeFrameHorizontalBorderHeight;
                double tw = SystemParameters.WindowCaptionHeight;
                var p = Screen.Position(target);
                Left = p.X - bw;
                Top = p.Y - th - tw;
                Width = target.ActualWidth + bw * 2;
                Height = target.ActualHeight + th * 2 + tw;
                WindowStartupLocation = WindowStartupLocation.Manual;
            }

            Loaded += FloatWindow_Loaded;
            Title = AppInfo.DefaultTitle;
        }

        private void FloatWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Replaces any owner set in the constructor with the main window once the window is
            // loaded.
            Owner = Application.Current.MainWindow;
        }
    }
}
