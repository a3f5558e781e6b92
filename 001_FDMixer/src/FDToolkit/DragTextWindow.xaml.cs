/*
 * Forwards this window's preview mouse-move and mouse-up events, and a System.Timers elapsed
 * callback, to the main window's MainWin_PreviewMouseMove with null event arguments.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Diagnostics.CodeAnalysis;


namespace FDToolkit
{
  public partial class DragTextWindow : Window
  {
    /// <summary>
    /// Every forwarding handler below calls into this, so it must be assigned before the window
    /// receives mouse input.
    /// </summary>
    public MainWindow w_Main;

    public DragTextWindow() => InitializeComponent();

    private void w_DragTextWindow_PreviewMouseMove(object sender, MouseEventArgs e)
    {
      w_Main.MainWin_PreviewMouseMove(sender, null);
    }

    private void OnMouseTimedEvent( object source, System.Timers.ElapsedEventArgs e )
    {
      w_Main.MainWin_PreviewMouseMove( source, null);
    }
    
    private void w_DragTextWindow_PreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
      w_Main.MainWin_PreviewMouseMove(sender, null);
    }

    private void w_DragTextWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (Visibility == Visibility.Hidden) sender = null;
    }
  }
}
