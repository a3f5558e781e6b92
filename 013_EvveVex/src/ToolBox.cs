/*
 * Defines three views: a service tool window, an about view and a read-only text viewer. ToolBox
 * is a FloatWindow whose whole content is a DockingHost; its static title, flags and save info
 * describe the window type. AboutView builds its text with a TransLayout inside a vertical panel
 * and wraps the result in a scroll viewer. TransScrollViewer puts a borderless, monospaced,
 * read-only TextBox inside its own scrolling.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvveVex
{
    /// <summary>
    /// The service window that docks the framework's own views (language, colours).
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public class ToolBox : FloatWindow
    {
        public static TransString TypeTitle = "#Tools";
        public static WindowTypeInfo.Flags TypeFlags = WindowTypeInfo.Flags.Service;
        public static WindowSaveInfo Info = new WindowSaveInfo<ToolBox>(null);

        public DockingHost Host;

        public ToolBox()
        {
            Host = new DockingHost();
            Content = Host;
            this.Trans().Title = TypeTitle;
        }
    }

    /// <summary>
    /// Title, version, copyright and description of every assembly of the application.
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public class AboutView : UserControl
    {
        public static TransString TypeTitle = "#About";
        static readonly TransString tVersion = "#Version";
        static readonly TransString tFile = "#File";

        public AboutView()
        {
            var l = new TransLayout();
            // The panel opened here is closed by CloseContext before l.Root is taken as the
            // content.
            l.OpenVPanel(8);
            foreach (var a in AppInfo.Assemblies)
            {
                l.TextBlockWrap();
                ((TextBlock)l.Last).FontWeight = FontWeights.Bold;
                // A plain name goes through the implicit conversion, so a name that starts with #
                // becomes translatable.
                l.Text(a.TransTitle ?? (TransString)a.Name);
                l.TextBlockWrap().Text(tVersion).Text(" " + a.FileVersion.NotNull());
                if (!a.Copyright.IsEmpty()) l.LineBreak().Text(a.Copyright);
                if (!a.Company.IsEmpty()) l.LineBreak().Text(a.Company);
                if (!a.Description.IsEmpty()) l.LineBreak().Text(a.TransDescription ?? (TransString)a.Description);
                l.LineBreak().Text(tFile).Text(" " + a.Location.NotNull());
            }
            l.CloseContext();
            Content = new ScrollViewer { Content = l.Root, Padding = new Thickness(8), VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }
    }

    /// <summary>
    /// Shows a long text read-only; it can be selected and copied.
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public class TransScrollViewer : ScrollViewer
    {
        readonly TextBox Box;

        public TransScrollViewer()
        {
            Box = new TextBox
            {
                IsReadOnly = true,
                BorderThickness = new Thickness(0),
                FontFamily = new System.Windows.Media.FontFamily("Consolas, Courier New"),
            };
            Content = Box;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        /// <summary>
        /// The text goes to the box unchanged, with no translation.
        /// </summary>
        public string Text
        {
            get { return Box.Text; }
            set { Box.Text = value; }
        }
    }
}
