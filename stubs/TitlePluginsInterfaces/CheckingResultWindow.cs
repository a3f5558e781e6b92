// Stand-in for the title host's plug-in SDK (TitlePluginsInterfaces): the modal list of the
// elements a template check looked for, each marked present or absent, that the config dialogs show.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TitlePluginsInterfaces
{
    public class CheckingResultWindow : Window
    {
        public CheckingResultWindow(List<AbsentElementDesc> elements, string xamlFile)
        {
            Title = "Template check: " + xamlFile;
            Width = 520;
            Height = 400;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            ListBox list = new ListBox();
            foreach (AbsentElementDesc element in elements)
            {
                TextBlock line = new TextBlock();
                line.Text = string.Format("{0}  {1}{2}", element.Present ? "present" : "ABSENT ",
                    element.Description, element.Critical ? "  (required)" : string.Empty);
                if (!element.Present)
                {
                    line.Foreground = element.Critical ? Brushes.Red : Brushes.DarkOrange;
                }
                list.Items.Add(line);
            }

            Button ok = new Button();
            ok.Content = "OK";
            ok.Width = 80;
            ok.Margin = new Thickness(8);
            ok.IsDefault = true;
            ok.IsCancel = true;
            ok.HorizontalAlignment = HorizontalAlignment.Right;
            ok.Click += delegate { Close(); };

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(ok, Dock.Bottom);
            panel.Children.Add(ok);
            panel.Children.Add(list);
            Content = panel;
        }
    }
}
