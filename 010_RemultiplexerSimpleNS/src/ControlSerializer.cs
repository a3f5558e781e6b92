/*
 * Saves WPF window placement, grid row and column sizes and GridView column widths to a registry
 * key as invariant-culture strings, and reads them back. Each Save method has a Load counterpart
 * that reads the same value names, such as ColumnWidth0 or Column2, so a change to one side must
 * be matched on the other. The form methods swallow every exception. The grid and list view
 * methods work in a subkey under the given key. Where nothing is stored for a value, the Load
 * methods mostly keep the control's current value.
 */
using System;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;

namespace RemultiplexerSimpleNS
{
    class ControlSerializer
    {
        /// <summary>
        /// Writes the position only when bSavePos is true, then always the size and state. Nothing
        /// is written while the window is minimized, so the values from the last save made in
        /// another state stay in the key and Minimized itself is never stored. Any failure, such as
        /// a null key or a registry error, is swallowed and can leave some values written and
        /// others not.
        /// </summary>
        public static void SaveForm(Window window, RegistryKey key, bool bSavePos)
        {
            try
            {
                if (window.WindowState == WindowState.Minimized)
                {
                    return;
                }
                if (bSavePos)
                {
                    // Formatted with the invariant culture so that LoadForm, which parses with the
                    // same culture, reads the value back whatever the user's decimal separator is.
                    key.SetValue("Left", window.Left.ToString(CultureInfo.InvariantCulture));
                    key.SetValue("Top", window.Top.ToString(CultureInfo.InvariantCulture));
                }
                key.SetValue("Width", window.Width.ToString(CultureInfo.InvariantCulture));
                key.SetValue("Height", window.Height.ToString(CultureInfo.InvariantCulture));
                // Stored as the enum name, e.g. Maximized, which LoadForm turns back into the enum
                // with Enum.Parse.
                key.SetValue("WindowState", window.WindowState.ToString());
            }
            catch
            {

            }
        }

        /// <summary>
        /// Creates or opens the subkey and writes, for each column index i, the GridUnitType name
        /// as ColumnType{i} and the numeric size as ColumnWidth{i}. Rows use RowType{i} and
        /// RowWidth{i}, and RowWidth holds the row height. A 2* column gives ColumnType0 = Star and
        /// ColumnWidth0 = 2. Exceptions are not caught here.
        /// </summary>
        public static void SaveGrid(Grid grid, RegistryKey key, string subKey)
        {
            using (RegistryKey newKey = key.CreateSubKey(subKey))
            {
                newKey.SetValue("Columns", grid.ColumnDefinitions.Count.ToString());
                for (int i = 0; i < grid.ColumnDefinitions.Count; i++)
                {
                    ColumnDefinition columnDef = grid.ColumnDefinitions[i];
                    newKey.SetValue("ColumnType" + i.ToString(), columnDef.Width.GridUnitType.ToString());
                    newKey.SetValue("ColumnWidth" + i.ToString(), columnDef.Width.Value.ToString(CultureInfo.InvariantCulture));
                }

                newKey.SetValue("Rows", grid.RowDefinitions.Count.ToString());
                for (int i = 0; i < grid.RowDefinitions.Count; i++)
                {
                    RowDefinition columnDef = grid.RowDefinitions[i];
                    newKey.SetValue("RowType" + i.ToString(), columnDef.Height.GridUnitType.ToString());
                    newKey.SetValue("RowWidth" + i.ToString(), columnDef.Height.Value.ToString(CultureInfo.InvariantCulture));
                }
            }
        }

        /// <summary>
        /// Writes each GridView column width as Column{i}. The subkey is created before the view is
        /// checked, so a ListView without a GridView still gets an empty subkey.
        /// </summary>
        public static void SaveListView(System.Windows.Controls.ListView listView, RegistryKey key, string subKey)
        {
            using (RegistryKey newKey = key.CreateSubKey(subKey))
            {
                GridView gridView = listView.View as GridView;
                if (gridView == null)
                {
                    return;
                }

                for (int i = 0; i < gridView.Columns.Count; i++)
                {
                    newKey.SetValue("Column" + i.ToString(), gridView.Columns[i].Width.ToString(CultureInfo.InvariantCulture));
                }
            }
        }

        /// <summary>
        /// Reads each value with the window's current value as the default, so a missing entry
        /// keeps what the window already has. Left and Top are clamped to at least 0, and Width and
        /// Height to at most the primary screen's size: a stored Width of 2500 on a 1920-wide
        /// primary screen gives 1920. The first exception stops the remaining assignments and is
        /// swallowed, so a bad Width leaves Height and WindowState unchanged.
        /// </summary>
        public static void LoadForm(Window window, RegistryKey key, bool bLoadPos)
        {
            try
            {
                if (bLoadPos)
                {
                    window.Left = Math.Max(0, Convert.ToDouble(key.GetValue("Left", window.Left.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture));
                    window.Top = Math.Max(0, Convert.ToDouble(key.GetValue("Top", window.Top.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture));
                }
                window.Width = Math.Min(SystemParameters.PrimaryScreenWidth, Convert.ToDouble(key.GetValue("Width", window.Width.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture));
                window.Height = Math.Min(SystemParameters.PrimaryScreenHeight, Convert.ToDouble(key.GetValue("Height", window.Height.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture));
                window.WindowState = (WindowState)Enum.Parse(typeof(WindowState), key.GetValue("WindowState", window.WindowState.ToString()) as string);
            }
            catch
            {

            }         
        }

        /// <summary>
        /// Applies stored sizes to the grid's existing columns and rows by index; no definitions
        /// are added or removed, so stored entries past the grid's count are ignored. Each index
        /// has its own try. A missing or unparsable type or size, or a missing subkey (newKey
        /// null), throws inside that try and leaves that one definition unchanged.
        /// </summary>
        public static void LoadGrid(Grid grid, RegistryKey key, string subKey)
        {
            using (RegistryKey newKey = key.OpenSubKey(subKey))
            {
                for (int i = 0; i < grid.ColumnDefinitions.Count; i++)
                {
                    try
                    {
                        GridUnitType unity = (GridUnitType)Enum.Parse(typeof(GridUnitType), newKey.GetValue("ColumnType" + i.ToString()) as string);
                        double width = Convert.ToDouble(newKey.GetValue("ColumnWidth" + i.ToString()) as string, CultureInfo.InvariantCulture);
                        grid.ColumnDefinitions[i].Width = new GridLength(width, unity);
                    }
                    catch
                    {

                    }
                }

                for (int i = 0; i < grid.RowDefinitions.Count; i++)
                {
                    try
                    {
                        GridUnitType unity = (GridUnitType)Enum.Parse(typeof(GridUnitType), newKey.GetValue("RowType" + i.ToString()) as string);
                        double height = Convert.ToDouble(newKey.GetValue("RowWidth" + i.ToString()) as string, CultureInfo.InvariantCulture);
                        grid.RowDefinitions[i].Height = new GridLength(height, unity);
                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Restores GridView column widths by index and uses the current width when Column{i} is
        /// absent. Returns without changes when the view is not a GridView or the subkey does not
        /// exist. An unparsable stored value throws to the caller.
        /// </summary>
        public static void LoadListView(System.Windows.Controls.ListView listView, RegistryKey key, string subKey)
        {
            using (RegistryKey newKey = key.OpenSubKey(subKey))
            {
                GridView gridView = listView.View as GridView;
                if (gridView == null || newKey == null)
                {
                    return;
                }

                for (int i = 0; i < gridView.Columns.Count; i++)
                {
                    gridView.Columns[i].Width = Convert.ToDouble(newKey.GetValue("Column" + i.ToString(), gridView.Columns[i].Width.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
                }
            }
        }
    }
}
