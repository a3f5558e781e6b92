/*
 * Keeps one message window at a time: each Error, Warning or Message call adds a coloured, wrapped
 * line to it, and creates and shows the window when needed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EvveVex
{
    /// <summary>
    /// A small window, not modal, that lists the errors, warnings and messages reported to it; it
    /// opens on the first one and collects the rest until the user closes it.
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public class NotifyWindow : Window
    {
        /// <summary>
        /// The open window. It is cleared when closed, so the next report opens a new one.
        /// </summary>
        static NotifyWindow Instance;

        static readonly TransString tTitle = "#Messages";
        static readonly TransString tError = "#Error";
        static readonly TransString tWarning = "#Warning";

        readonly StackPanel List;

        NotifyWindow()
        {
            Width = 480;
            Height = 240;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Owned by the currently active window and centred on it.
            Owner = Common.WindowHandle.ActiveWindow();
            this.Trans().Title = tTitle;
            List = new StackPanel { Margin = new Thickness(4) };
            Content = new ScrollViewer { Content = List, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            Closed += (s, e) => { if (Instance == this) Instance = null; };
        }

        static void Add(TransString text, TransString kind, Brush brush)
        {
            if (Instance == null) Instance = new NotifyWindow();
            var block = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(2), Foreground = brush };
            // Without a kind, as for plain messages, only the text shows; otherwise the line reads
            // kind, colon, text.
            block.Trans().Text = kind == null ? text : TransString.ConCat(kind, ": ", text);
            Instance.List.Children.Add(block);
            // Calling Show on a window that is already open leaves it open, and the new line is
            // then scrolled into view.
            Instance.Show();
            block.BringIntoView();
        }

        public static void Error(TransString text)
        {
            Add(text, tError, System.Windows.Media.Brushes.DarkRed);
        }

        public static void Warning(TransString text)
        {
            Add(text, tWarning, System.Windows.Media.Brushes.DarkOrange);
        }

        public static void Message(TransString text)
        {
            Add(text, null, SystemColors.ControlTextBrush);
        }
    }
}
