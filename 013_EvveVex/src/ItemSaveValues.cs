/*
 * Captures and restores layout sizes the user can change: grid column and row sizes, list view
 * column widths and resizable site widths. ItemSaveValuesList.AddElements scans named elements and
 * adds one ItemSaveValues per layout element, skipping any element already wrapped. Each entry's
 * GetValues copies sizes from the element into its items, and ApplyValues copies them back.
 * AddElements therefore has to run before the list-wide GetValues or ApplyValues can reach
 * anything.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;

namespace EvveVex
{
    // Special save items

    public class ItemSaveValues : Item
    {
        public ItemSaveValues()
        {
        }

        public virtual object Element
        {
            get
            {
                return null;
            }
        }

        public virtual void GetValues()
        {
        }

        public virtual void ApplyValues()
        {
        }
    }


    public class ItemSaveGrid : ItemSaveValues
    {
        [AutoInit] public ItemArray<GridLength> Columns;
        [AutoInit] public ItemArray<GridLength> Rows;

        public Grid Grid;

        public ItemSaveGrid()
        {
        }

        public ItemSaveGrid(string name, Grid grid)
            : this()
        {
            // Str takes the grid's own name, which AddElements reads from the grid.
            Str = name;
            Grid = grid;
        }

        public override object Element
        {
            get
            {
                return Grid;
            }
        }

        public override void GetValues()
        {
            Columns.Val = Grid.ColumnDefinitions.Select(c => c.Width).ToArray();
            Rows.Val = Grid.RowDefinitions.Select(c => c.Height).ToArray();
        }

        public override void ApplyValues()
        {
            // Saved sizes are applied only while the count still matches the grid; for example, 3
            // saved widths against a 4-column grid change no column. Rows are checked separately.
            if (Columns.Val != null && Columns.Val.Length == Grid.ColumnDefinitions.Count)
            {
                for (int i = 0; i < Columns.Val.Length; i++)
                {
                    // Columns that are Auto in the current grid keep their Auto size; only the
                    // others take the saved width.
                    if (Grid.ColumnDefinitions[i].Width != GridLength.Auto) Grid.ColumnDefinitions[i].Width = Columns.Val[i];
                }
            }
            if (Rows.Val != null && Rows.Val.Length == Grid.RowDefinitions.Count)
            {
                for (int i = 0; i < Rows.Val.Length; i++)
                {
                    if (Grid.RowDefinitions[i].Height != GridLength.Auto) Grid.RowDefinitions[i].Height = Rows.Val[i];
                }
            }
        }
    }

    public class ItemSaveGridView : ItemSaveValues
    {
        [AutoInit] public ItemArray<double> Columns;

        public GridView GridView;

        public ItemSaveGridView()
        {
        }

        public ItemSaveGridView(string name, GridView gridview)
            : this()
        {
            Str = name;
            GridView = gridview;
        }

        public override object Element
        {
            get
            {
                return GridView;
            }
        }

        public override void GetValues()
        {
            Columns.Val = GridView.Columns.Select(c => c.Width).ToArray();
        }

        public override void ApplyValues()
        {
            // Unlike ItemSaveGrid, every column gets its saved width, with no Auto skip.
            if (Columns.Val == null || Columns.Val.Length != GridView.Columns.Count) return;
            for (int i = 0; i < Columns.Val.Length; i++) GridView.Columns[i].Width = Columns.Val[i];
        }
    }

    public class ItemSaveResizableSite : ItemSaveValues
    {
        [AutoInit] public Item<double> Width;

        public ResizableSite Site;

        public ItemSaveResizableSite()
        {
            // NaN marks that no width was captured, and ApplyValues then restores nothing.
            Width.Val = double.NaN;
        }

        public ItemSaveResizableSite(string name, ResizableSite site)
            : this()
        {
            Str = name;
            Site = site;
        }

        public override object Element
        {
            get
            {
                return Site;
            }
        }

        public override void GetValues()
        {
            Width.Val = Site.Width;
        }

        public override void ApplyValues()
        {
            // Also skips when the captured Site.Width was itself NaN.
            if (double.IsNaN(Width.Val)) return;
            Site.Width = Width.Val;
        }
    }

    public class ItemSaveValuesList : ItemMatchList<ItemSaveValues>
    {
        public ItemSaveValuesList()
        {
        }

        public bool IsAdded(object g)
        {
            // Compares by reference, so a grid holding several splitters yields only one entry.
            return this.Any(t => t.Element == g);
        }

        public void AddElements(NameValueList<FrameworkElement> elements)
        {
            foreach (NameValue<FrameworkElement> n in elements)
            {
                GridSplitter gs = n.Value as GridSplitter;
                if (gs != null)
                {
                    Grid g = gs.Parent as Grid;
                    // A splitter only brings in its parent Grid, and only when that grid is named;
                    // unnamed grids are not tracked.
                    if (g != null && !g.Name.IsEmpty() && !IsAdded(g)) Add(new ItemSaveGrid(g.Name, g));
                }
                else
                {
                    ListView lv = n.Value as ListView;
                    if (lv != null && !lv.Name.IsEmpty())
                    {
                        GridView v = lv.View as GridView;
                        // The entry wraps the GridView but takes the ListView's name. It is added
                        // only when the ListView is named and its view is a GridView.
                        if (v != null && !IsAdded(v)) Add(new ItemSaveGridView(lv.Name, v));
                    }
                    else
                    {
                        ResizableSite rs = n.Value as ResizableSite;
                        if (rs != null && !rs.Name.IsEmpty())
                        {
                            if (!IsAdded(rs)) Add(new ItemSaveResizableSite(rs.Name, rs));
                        }
                    }
                }
            }
        }

        public void GetValues()
        {
            foreach (ItemSaveValues i in this) i.GetValues();
        }

        public void ApplyValues()
        {
            foreach (ItemSaveValues i in this) i.ApplyValues();
        }
    }

}
