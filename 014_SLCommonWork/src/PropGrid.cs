/*
 * Grid that lays its children out in label/value pairs across three columns (auto, 4-pixel gap,
 * star). After every add or remove, PropArrange rebuilds the layout: one pair per row, with
 * 4-pixel spacer rows between.
 */
using System.Windows;
using System.Windows.Controls;
using static Common.ExceptionEx;

namespace SLCommonWork
{
    public class PropGrid : Grid
    {
        public PropGrid()
        {
            ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(4, GridUnitType.Pixel) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
        }
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            PropArrange();
        }
        public void PropArrange()
        {
            int n = InternalChildren.Count;
            if (n == 0) return;
            // h is the number of pairs, rounded up. Five children give h = 3 and six rows:
            // children 0 and 1 in row 0, 2 and 3 in row 2, 4 in row 4. Rows are added but never
            // removed.
            int h = (n + 1) / 2;
            while (RowDefinitions.Count < h* 2)
            {
                RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                RowDefinitions.Add(new RowDefinition() { Height = new GridLength(4, GridUnitType.Pixel) });
            }
            int i = 0;
            foreach (UIElement ui in InternalChildren)
            {
                int r = i & 1;
                // Even children go to column 0. Odd children get index 3, past the three columns,
                // and Grid puts such an element in its last column.
                SetColumn(ui, r * 3);
                SetRow(ui, i - r);
                i++;
            }
        }
    }
}
