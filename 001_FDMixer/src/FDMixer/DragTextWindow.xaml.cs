/*
 * Forwards mouse moves, mouse releases and timer ticks from this window to the main window's
 * PreviewMouseMove handler, so the main window handles the drag wherever the input lands. Each
 * call passes null event args. w_Main must be assigned before any of these events fire.
 */
namespace FDMixer
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media.Animation;

    public partial class DragTextWindow
    {
        //----------------------------- DragTextWindow ----------------
        public MainWindow w_Main;

        public DragTextWindow()
        {
            InitializeComponent();
        }

        private void w_DragTextWindow_PreviewMouseMove(object sender , System.Windows.Input.MouseEventArgs e)
        {
            w_Main.MainWin_PreviewMouseMove(sender , null);
        }
        private void OnMouseTimedEvent(object source , System.Timers.ElapsedEventArgs e)
        {
            w_Main.MainWin_PreviewMouseMove(source , null);
        }

        private void w_DragTextWindow_PreviewMouseUp(object sender , System.Windows.Input.MouseButtonEventArgs e)
        {
            // Mouse-up goes to the same move handler, with no separate release path.
            w_Main.MainWin_PreviewMouseMove(sender , null);
        }
        private void w_DragTextWindow_IsVisibleChanged(object sender , DependencyPropertyChangedEventArgs e)
        {
            if ( this.Visibility == Visibility.Hidden )
                sender = null;
        }
    }
}
