// Example of 023: a window whose 2x2 Grid holds one CanvasWithID panel per cell and a clone of the
// first panel in the same cell; each panel shows its ID, the title the ID the next panel would get.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BraleLin;

namespace CanvasExample
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Grid grid = new Grid();
            for (int i = 0; i < 2; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition());
            }

            CanvasWithID first = null;
            for (int row = 0; row < 2; row++)
            {
                for (int column = 0; column < 2; column++)
                {
                    CanvasWithID panel = new CanvasWithID { Background = Brushes.LightSteelBlue };
                    Grid.SetRow(panel, row);
                    Grid.SetColumn(panel, column);
                    Add(grid, panel, "ID " + panel.ID, VerticalAlignment.Top);
                    first = first ?? panel;
                }
            }

            // The clone takes the first panel's cells and ID.
            CanvasWithID clone = (CanvasWithID)first.Clone();
            Add(grid, clone, "clone, ID " + clone.ID, VerticalAlignment.Bottom);

            Window window = new Window { Title = "CanvasWithID: next ID " + CanvasWithID.CanvasID, Content = grid, Width = 400, Height = 300 };
            new Application().Run(window);
        }

        private static void Add(Grid grid, CanvasWithID panel, string text, VerticalAlignment where)
        {
            panel.Children.Add(new TextBlock { Text = text, VerticalAlignment = where, HorizontalAlignment = HorizontalAlignment.Center });
            grid.Children.Add(panel);
        }
    }
}
