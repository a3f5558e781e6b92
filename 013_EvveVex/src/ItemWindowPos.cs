/*
 * Records a window's normal bounds, its offset from its screen's corner and its maximized or
 * minimized state. It also records whether the window sits on the same screen as its owner or the
 * main window, and later puts all of this back on a window. Val stays false until GetPosition
 * first runs, and SetPosition on an unset item captures the position instead of restoring it.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvveVex
{
    public class ItemWindowPos : Item<bool>
    {
        [AutoInit] public Item<Rect> Bounds;
        [AutoInit] public Item<Point> RelativePosition;
        [AutoInit] public Item<bool> Open;
        [AutoInit] public Item<bool> Maximized;
        [AutoInit] public Item<bool> Minimized;
        [AutoInit] public Item<bool> WithParent;

        public ItemWindowPos()
        {
            WithParent.Val = true;
        }

        public void GetPosition(Window wnd)
        {
            // RestoreBounds gives the normal size even while the window is maximized or minimized.
            Rect rc = wnd.RestoreBounds;
            Bounds.Val = rc;
            Minimized.Val = wnd.WindowState == WindowState.Minimized;
            // While minimized, the earlier Maximized value is kept, so a window minimized from
            // maximized comes back maximized.
            Maximized.Val = wnd.WindowState == WindowState.Minimized ? Maximized.Val : (wnd.WindowState == WindowState.Maximized);
            Screen s = Screen.FromRect(rc);
            RelativePosition.Val = new Point(rc.X - s.Bounds.X, rc.Y - s.Bounds.Y);
            Window w = wnd.Owner ?? Application.Current.MainWindow;
            if (w != null) WithParent.Val = s == Screen.FromRect(w.RestoreBounds);

            Val = true;
            Open.Val = true;
        }


        public void SetPosition(Window wnd)
        {
            if (!Val)
            {
                GetPosition(wnd);
                return;
            }

            Rect rc = Bounds.Val;
            Screen s = Screen.FromRect(rc);

            if (WithParent.Val)
            {
                Window wp = wnd.Owner ?? Application.Current.MainWindow;
                if (wp != wnd)
                {
                    Screen ps = Screen.FromRect(wp.RestoreBounds);
                    if (s != ps)
                    {
                        s = ps;
                        // If the parent is now on another screen, the window follows it at the
                        // same offset from that screen's corner.
                        rc = new Rect(s.Bounds.Left + RelativePosition.Val.X, s.Bounds.Top + RelativePosition.Val.Y, rc.Width, rc.Height);
                    }
                }
            }
            double dmargin = 100;   // Minimum part of the window kept inside the working area

            // The state goes back to Normal first, so the size and position below apply to the
            // normal bounds.
            wnd.WindowState = WindowState.Normal;

            if (wnd.ResizeMode == ResizeMode.CanResize || wnd.ResizeMode == ResizeMode.CanResizeWithGrip)
            {
                wnd.Width = rc.Width;
                wnd.Height = rc.Height;
            }

            if (wnd.WindowStartupLocation == WindowStartupLocation.Manual)
            {
                // At least dmargin stays on screen: a working area 1920 wide and a width of 800
                // allow Left from -700 to 1820.
                wnd.Left = rc.Left.Limit(s.WorkingArea.Left - wnd.Width + dmargin, s.WorkingArea.Right - dmargin);
                wnd.Top = rc.Top.Limit(s.WorkingArea.Top, s.WorkingArea.Bottom - dmargin);
            }

            if (Maximized.Val) wnd.WindowState = WindowState.Maximized;
            // Set last, so Minimized wins over Maximized.
            if (Minimized.Val) wnd.WindowState = WindowState.Minimized;
        }

        public void Restore(Window wnd)
        {
            wnd.WindowState = Maximized.Val ? WindowState.Maximized : WindowState.Normal;
        }
    }
}
