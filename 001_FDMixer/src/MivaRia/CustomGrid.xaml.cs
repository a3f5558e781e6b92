/*
 * A WPF user control that shows a table of text cells. A header grid (MainGrid) holds one button
 * and one splitter per column. A data grid (DataGrid) holds one cell Grid per column and row, each
 * wrapping a TextBlock. Columns (stCol) and rows (stRow) carry a logical number, ColNum or RowNum,
 * and setting it moves their UI elements; a column's grid position is its count of visible
 * predecessors. Callers build the table with SetCaptions and InsertLine, which keep Cols, Rows and
 * the per-cell links in step. Clicking a header sorts rows, and in edit mode dragging a header or
 * a row swaps numbers with the item under the pointer; ArrangeColsAndRows then re-sorts both
 * lists, which the position-based lookups rely on. SynchronizeColWidths copies measured DataGrid
 * widths to both grids as star weights so headers and cells stay aligned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;
using EvveVex;

namespace MivaRia
{
	public partial class CustomGrid : UserControl
	{
		/// <summary>
		/// Caption row height used while captions are shown; ShowCaptions restores MainGrid's first
		/// row to it when captions are turned back on.
		/// </summary>
		private System.Windows.GridLength _CaptionsHeight = new System.Windows.GridLength(20);
		/// <summary>
		/// Height given to each row definition InsertLine creates; the RowHeight setter also
		/// applies a new value to existing rows.
		/// </summary>
		private System.Windows.GridLength _RowHeight = new GridLength(1, GridUnitType.Auto);

		/// <summary>
		/// Gates header dragging, row swapping and the column items of the header menu; the menu's
		/// edit-mode item toggles it.
		/// </summary>
		public bool EditMode;
		/// <summary>
		/// Star weights read by SetDefaultColWidths, matched to Cols by list position, not by
		/// ColNum.
		/// </summary>
		public List<double> DefaultColWidths = new List<double>();
		
		public enum eColType
		{
			Text, Number, FileSize, Date
		}

		/// <summary>
		/// One logical column: a header button and splitter in MainGrid plus one cell Grid per row
		/// in DataGrid, all placed at the column's VisibleNum. Hidden columns keep their ColNum and
		/// cells but have no column definition in either grid.
		/// </summary>
		public class stCol
		{
			public eColType Type;
			public object Tag;
			public MyButton Btn;
			ListSortDirection _Direction;
			public GridSplitter grSplitter;
			private CustomGrid BaseClass;

			/// <summary>
			/// Index of this column in the ColumnDefinitions of both grids: the count of visible
			/// columns with a smaller ColNum. With ColNums 0, 1, 2 and column 1 hidden, column 2
			/// gets 1. The column's own flag is not counted, so a hidden column reports the index
			/// it would take if shown.
			/// </summary>
			public int VisibleNum
			{
				get
				{
					int Result = 0;
					foreach (var Col in BaseClass.Cols)
					{
						if (Col.ColNum < _ColNum)
						{
							if (Col.IsVisible)
							{
								Result++;
							}
						}
					}

					return Result;
				}
			}

			/// <summary>
			/// Places the header, splitter and every cell in the given grid column. The splitter is
			/// moved to the end of MainGrid's children so it is drawn above header buttons added
			/// later, since its negative right margin makes it overlap the next header.
			/// </summary>
			private void MoveObjectsToCol(int GridColNum)
			{
				System.Windows.Controls.Grid.SetColumn(Btn, GridColNum);
				System.Windows.Controls.Grid.SetColumn(grSplitter, GridColNum);
				foreach (var gr in Grids)
				{
					System.Windows.Controls.Grid.SetColumn(gr, GridColNum);
				}
				BringToFront(BaseClass.MainGrid.Children, grSplitter);
			}

			int _ColNum = -1;
			
			/// <summary>
			/// Changing the number moves the column's elements at once, using the other columns'
			/// current ColNums, so code that renumbers several columns must order the assignments
			/// so each VisibleNum is right when it is set (see SwapCols).
			/// </summary>
			public int ColNum
			{
				get
				{
					return _ColNum;
				}
				set
				{
					_ColNum = value;
					
					MoveObjectsToCol(VisibleNum);
				}
			}

			/// <summary>
			/// Setting a direction marks the column as sorted and shows the matching triangle on
			/// its header.
			/// </summary>
			public ListSortDirection Direction
			{
				get
				{
					return _Direction;
				}
				set
				{
					_Direction = value;

					IsUnsorted = false;

					if (value == ListSortDirection.Ascending)
					{
						Btn.TriangleUp.Visibility = Visibility.Visible;
						Btn.TriangleDown.Visibility = Visibility.Collapsed;
					}
					else
					{
						Btn.TriangleUp.Visibility = Visibility.Collapsed;
						Btn.TriangleDown.Visibility = Visibility.Visible;
					}
				}
			}

			public List<Grid> Grids = new List<Grid>();

			public GridLength Width
			{
				get
				{
					// Hidden columns report zero width.
					if (!IsVisible)
					{
						return new GridLength(0);
					}

					// Past the last definition the default GridLength, which is Auto, is returned.
					if (BaseClass.DataGrid.ColumnDefinitions.Count <= VisibleNum)
					{
						return new GridLength();
					}

					return BaseClass.DataGrid.ColumnDefinitions[VisibleNum].Width;
				}
				// Writes only DataGrid's definition; with Sync on, SynchronizeColWidths then
				// copies measured widths to both grids. SetDefaultColWidths turns Sync off to
				// apply several widths before one synchronisation. The column must be visible for
				// the index to be its own.
				set
				{
					BaseClass.DataGrid.ColumnDefinitions[VisibleNum].Width = value;
					if (Sync)
					{
						BaseClass.SynchronizeColWidths(false);
					}
				}
			}

			bool _IsUnsorted = true;
			/// <summary>
			/// Setting true hides both triangles; setting false changes nothing visible, so the
			/// Direction setter is what shows an arrow.
			/// </summary>
			public bool IsUnsorted
			{
				get
				{
					return _IsUnsorted;
				}
				set
				{
					_IsUnsorted = value;

					if (value)
					{
						var TriangleUp = Btn.TriangleUp;
						var TriangleDown = Btn.TriangleDown;
						TriangleUp.Visibility = TriangleDown.Visibility = Visibility.Collapsed;
					}
				}
			}
			
			internal bool Sync = true;
			
			bool _IsVisible = true;

			/// <summary>
			/// Showing or hiding adds or removes this column's cells, header, splitter and one
			/// column definition in each grid, then re-places every visible column, since later
			/// VisibleNums shift by one.
			/// </summary>
			public bool IsVisible
			{
				get
				{
					return _IsVisible;
				}
				set
				{
					if (_IsVisible == value)
						return;

					// VisibleNum ignores this column's own flag, so it is the same before and
					// after the change: the definition index to remove or insert at.
					var OldVisibleNum = VisibleNum;
					_IsVisible = value;

					if (_IsVisible)
					{
						// An index into DataGrid's children, which only affects drawing order; the
						// grid column comes from MoveObjectsToCol below. It is clamped to the last
						// child index.
						int NewIndex = _ColNum < BaseClass.DataGrid.Children.Count ? _ColNum : BaseClass.DataGrid.Children.Count - 1;

						foreach (var Col in Grids)
						{
							BaseClass.DataGrid.Children.Insert(NewIndex, Col);
						}
						BaseClass.MainGrid.Children.Add(Btn);
						BaseClass.MainGrid.Children.Add(grSplitter);

						// Width is read while DataGrid is unchanged, so both new definitions copy
						// the width of the definition now at that index, the neighbour about to
						// move right, or get Auto when the column becomes the last. Showing column
						// 1 of three when column 2 is 120 pixels wide gives the restored column
						// 120 pixels.
						BaseClass._InsCol(BaseClass.MainGrid, OldVisibleNum, Width);
						BaseClass._InsCol(BaseClass.DataGrid, OldVisibleNum, Width);
					}
					else
					{
						var NumOfCol = System.Windows.Controls.Grid.GetColumn(Btn);

						foreach (var gr in Grids)
						{
							BaseClass.DataGrid.Children.Remove(gr);
						}

						BaseClass.MainGrid.Children.Remove(Btn);
						BaseClass.MainGrid.Children.Remove(grSplitter);

						// The same index removes the matching definition in both grids.
						BaseClass.MainGrid.ColumnDefinitions.RemoveAt(OldVisibleNum);
						BaseClass.DataGrid.ColumnDefinitions.RemoveAt(OldVisibleNum);
					}

					foreach (var Col in BaseClass.Cols)
					{
						if (Col.IsVisible)
						{
							Col.MoveObjectsToCol(Col.VisibleNum);
						}
					}
				}
			}

			/// <summary>
			/// Creates the header button and splitter, adds them to MainGrid and only then sets
			/// ColNum, because MoveObjectsToCol can bring the splitter to the front only once it is
			/// a child. The caller adds the column to Cols and renumbers the others.
			/// </summary>
			public stCol(CustomGrid _BaseClass, int _ColNum)
			{
				BaseClass = _BaseClass;

				Btn = new MyButton();
				Btn.VerticalAlignment = VerticalAlignment.Stretch;
				Btn.HorizontalAlignment = HorizontalAlignment.Stretch;
				Btn.Focusable = false;
				Btn.Style = (Style) BaseClass.Resources["CGButtonStyle"];
				Btn.AllowDrop = true;

				Btn.PreviewMouseMove += BaseClass.Btn_MouseMove;
				Btn.PreviewMouseLeftButtonDown += BaseClass.Btn_MouseLeftButtonDown;
				Btn.PreviewMouseLeftButtonUp += BaseClass.Btn_MouseLeftButtonUp;
				Btn.MouseEnter += BaseClass.Btn_MouseEnter;
				Btn.MouseLeave += BaseClass.Btn_MouseLeave;
				// All headers share one context menu, rebuilt each time it opens.
				Btn.ContextMenu = BaseClass.PopupMenu;
				// Tag points back at the column so header mouse handlers can find it from the
				// sender.
				Btn.Tag = this;

				// The number shows as caption until SetCaptions sets text.
				Btn.Content = _ColNum.ToString();

				grSplitter = new GridSplitter();
				grSplitter.VerticalAlignment = VerticalAlignment.Stretch;
				grSplitter.HorizontalAlignment = HorizontalAlignment.Right;
				grSplitter.Width = 8;
				grSplitter.Opacity = 0.01;
				// An 8-pixel strip on the right edge, pushed 4 pixels past it, straddles the
				// border with the next header; near-zero opacity keeps it invisible.
				grSplitter.Margin = new Thickness(0, 0, -4, 0);
				grSplitter.DragDelta += grSplitter_DragDelta;
				// Starts collapsed; ArrangeColsAndRows shows it for columns that have a right
				// neighbour.
				grSplitter.Visibility = Visibility.Collapsed;
				
				BaseClass.MainGrid.Children.Add(Btn);
				BaseClass.MainGrid.Children.Add(grSplitter);

				ColNum = _ColNum;
			}

			public void ShowGridSplitter()
			{
				grSplitter.Visibility = Visibility.Visible;
			}

			public void HideGridSplitter()
			{
				grSplitter.Visibility = Visibility.Collapsed;
			}
			
			/// <summary>
			/// The splitter lives in MainGrid, so dragging resizes header columns only; this copies
			/// the resulting actual widths of this column and its right neighbour into DataGrid as
			/// pixel widths so the cells follow.
			/// </summary>
			void grSplitter_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
			{
				var VisNum = VisibleNum;

				BaseClass.DataGrid.ColumnDefinitions[VisNum].Width = new System.Windows.GridLength(BaseClass.MainGrid.ColumnDefinitions[VisNum].ActualWidth);

				// The last visible column has no neighbour to copy.
				if (VisNum < BaseClass.DataGrid.ColumnDefinitions.Count - 1)
				{
					BaseClass.DataGrid.ColumnDefinitions[VisNum + 1].Width = new GridLength(BaseClass.MainGrid.ColumnDefinitions[VisNum + 1].ActualWidth);
				}
			}

			TextAlignment _TextAlignment = TextAlignment.Center;

			/// <summary>
			/// Changing alignment restyles the TextBlock of every existing cell; new cells take it
			/// in AddCellGrid. Left-aligned text gets a 5-pixel left margin so it does not touch
			/// the border.
			/// </summary>
			public TextAlignment TextAlignment
			{
				get
				{
					return _TextAlignment;
				}
				set
				{
					_TextAlignment = value;

					foreach (var gr in Grids)
					{
						if (gr.Children.Count > 0)
						{
							if (gr.Children[0] is TextBlock)
							{
								var atb = gr.Children[0] as TextBlock;
								atb.TextAlignment = value;
								if (value != System.Windows.TextAlignment.Left)
								{
									atb.Margin = new Thickness(0);
								}
								else
								{
									atb.Margin = new Thickness(5, 0, 0, 0);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Stored in each cell Grid's Tag to link the cell to its column and row; AddCellGrid sets
		/// Col and InsertLine fills Row afterwards.
		/// </summary>
		public class stColAndRow
		{
			public stCol Col;
			public stRow Row;
		}

		/// <summary>
		/// One logical row: one cell Grid per column, placed in the DataGrid row given by RowNum.
		/// Row-wide settings such as tool tip, menu, background and cursor are applied to every
		/// cell.
		/// </summary>
		public class stRow
		{
			public object Tag;

			int _RowNum = -1;

			/// <summary>
			/// Moves every cell to the new grid row without reordering Rows; ArrangeColsAndRows
			/// does that.
			/// </summary>
			public int RowNum
			{
				get
				{
					return _RowNum;
				}
				set
				{
					foreach (Grid gr in Grids)
					{
						System.Windows.Controls.Grid.SetRow(gr, value);
					}
					_RowNum = value;
				}
			}

			public List<Grid> Grids = new List<Grid>();

			object _ToolTip = "";

			/// <summary>
			/// Declared with new, so it replaces object.ToString only when called through an stRow
			/// reference; calls through object or in string formatting use the default.
			/// </summary>
			public new string ToString()
			{
				return Text;
			}

			/// <summary>
			/// Separator used by Text to join and split cell texts.
			/// </summary>
			public char Delimiter = '\n';

			public object ToolTip
			{
				get
				{
					return _ToolTip;
				}

				set
				{
					foreach (Grid gr in Grids)
					{
						gr.ToolTip = value;
					}

					_ToolTip = value;
				}
			}

			ContextMenu _ContextMenu;

			public ContextMenu ContextMenu
			{
				get
				{
					return _ContextMenu;
				}

				set
				{
					foreach (Grid gr in Grids)
					{
						gr.ContextMenu = value;
					}

					_ContextMenu = value;
				}
			}

			/// <summary>
			/// Reads the first cell's brush as the row's; the setter paints every cell.
			/// </summary>
			public Brush Background
			{
				get
				{
					if (Grids.Count == 0)
					{
						return null;
					}
					return Grids[0].Background;
				}
				set
				{
					foreach (Grid gr in Grids)
					{
						gr.Background = value;
					}
				}
			}

			public Cursor Cursor
			{
				get
				{
					if (Grids.Count == 0)
					{
						return null;
					}
					return Grids[0].Cursor;
				}
				set
				{
					foreach (Grid gr in Grids)
					{
						gr.Cursor = value;
					}
				}
			}

			/// <summary>
			/// Puts each term into the cell whose column has that ColNum, whatever the cell's
			/// position in Grids.
			/// </summary>
			public void SetText(TransString[] Arr)
			{
				int i;
				for (i = 0; i < Owner.Cols.Count; i++)
				{
					foreach (var gr in Grids)
					{
						var Col = (gr.Tag as stColAndRow).Col;
						var mtb = gr.Children[0] as TextBlock;
						// Terms are matched by ColNum, and columns without a term get empty text. The
						// outer loop repeats the same assignments once per column.
						var Str = Col.ColNum < Arr.Length ? (string)Arr[Col.ColNum] : "";
						mtb.Trans().Text=Str;
					}
				}
			}

			public stRow(CustomGrid ParentGrid)
			{
				Owner = ParentGrid;
			}

			public CustomGrid Owner { get; private set; }

			/// <summary>
			/// True when the pointer lies inside any of the row's cells, with left and top edges
			/// excluded and right and bottom edges included.
			/// </summary>
			public bool IsMouseOver
			{
				get
				{
					System.Windows.Point p;
					foreach (var gr in Grids)
					{
						p = Mouse.GetPosition(gr);
						if (p.X > 0 && p.X <= gr.ActualWidth && p.Y > 0 && p.Y <= gr.ActualHeight)
						{
							return true;
						}
					}

					return false;
				}
			}

			/// <summary>
			/// Cell texts in visible-column order joined by Delimiter: cells "a" and "b" give "a",
			/// newline, "b".
			/// </summary>
			public string Text
			{
				get
				{
					string Res = "";

					// Orders cells by their column's VisibleNum through GridsComparer. This
					// changes the order of Grids, which stRowsComparer indexes by position, so the
					// header sort re-sorts Grids before using it.
					Grids.Sort(new GridsComparer());
					foreach (Grid gr in Grids)
					{
						Res += (gr.Children[0] as TextBlock).Text + Delimiter;
					}

					// Drops the trailing delimiter; a row with no cells gives an empty string.
					if (Res != "")
					{
						return Res.Substring(0, Res.Length - 1);
					}
					return "";
				}

				// Splits the value with ParseLine on Delimiter and hands the terms to SetText, so
				// the n-th term goes to the column with ColNum n.
				set
				{
					var TermList = ParseLine(value, Delimiter);
					this.SetText(TermList.ToArray());
				}
			}

			/// <summary>
			/// Per-row callbacks that the control's handlers call with the row under the pointer; a
			/// null callback is skipped.
			/// </summary>
			public System.Action<stRow, MouseButtonEventArgs> actMouseDoubleClick;
			public System.Action<stRow, MouseEventArgs> actMouseMove;
			public System.Action<stRow, MouseButtonEventArgs> actMouseLeftButtonDown;
			public System.Action<stRow, MouseButtonEventArgs> actMouseLeftButtonUp;
			public System.Action<stRow, MouseEventArgs> actMouseEnter;
		}

		/// <summary>
		/// Kept sorted by ColNum by ArrangeColsAndRows; SetDefaultColWidths and the splitter pass
		/// rely on list position.
		/// </summary>
		public List<stCol> Cols = new List<stCol>();

		/// <summary>
		/// GetRowUnderMouse and GetCurRow index this with a range of row numbers, so list position
		/// must equal RowNum. InsertLine appends and swaps change numbers only, so the order holds
		/// again after ArrangeColsAndRows or a header sort.
		/// </summary>
		public List<stRow> Rows = new List<stRow>();

		bool _ShowCaptions = true;

		/// <summary>
		/// Context menu shared by all headers; PopupMenu_Opened refills it on each opening.
		/// </summary>
		ContextMenu PopupMenu = new ContextMenu();
		/// <summary>
		/// Highlight shown in DataGrid while a header is dragged, placed at the dragged column's
		/// ColNum.
		/// </summary>
		Grid PreviewGrid = new Grid();

		/// <summary>
		/// Brush for the clicked row when AutoSetRowColor is on.
		/// </summary>
		public Brush ColorOfSelectedRow = System.Windows.Media.Brushes.Bisque;

		public CustomGrid()
		{
			InitializeComponent();

			// Double clicks are caught in the preview phase on the whole control and mapped to the
			// row under the pointer.
			PreviewMouseDoubleClick += CustomGrid_MouseDoubleClick;
			DataGrid.MouseLeave += DataGrid_MouseLeave;
			MainGrid.PreviewMouseMove += MainGrid_MouseMove;

			PreviewGrid.Visibility = Visibility.Collapsed;
			PreviewGrid.Background = new SolidColorBrush(Colors.Azure);
			PreviewGrid.HorizontalAlignment = HorizontalAlignment.Stretch;
			PreviewGrid.VerticalAlignment = VerticalAlignment.Stretch;
			// Added before any cell, so cells added later draw on top of it.
			DataGrid.Children.Add(PreviewGrid);
			Grid.SetRow(PreviewGrid, 0);

			PopupMenu.Opened += PopupMenu_Opened;
		}

		/// <summary>
		/// Skipped when no row is under the pointer or the row has no double-click callback.
		/// </summary>
		private void CustomGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			var curRow = GetRowUnderMouse();
			if (curRow == null || curRow.actMouseDoubleClick == null)
			{
				return;
			}

			curRow.actMouseDoubleClick(curRow, e);
		}

		/// <summary>
		/// Resets the No cursor that a refused row drag may have set.
		/// </summary>
		private void DataGrid_MouseLeave(object sender, MouseEventArgs e)
		{
			Cursor = Cursors.Arrow;
		}

		/// <summary>
		/// Rebuilds the menu on each opening so it reflects the current columns, their visibility
		/// and EditMode.
		/// </summary>
		private void PopupMenu_Opened(object sender, RoutedEventArgs e)
		{
			PopupMenu.Items.Clear();

			MenuItem OnlyVisMI = null;
			int CheckedCount = 0;

			foreach (var Col in Cols)
			{
				var mi = new MenuItem();
				mi.Header = Col.Btn.Content;
				mi.Tag = Col;
				mi.IsCheckable = true;
				mi.IsEnabled = EditMode;
				mi.IsChecked = Col.IsVisible;

				if (Col.IsVisible)
				{
					OnlyVisMI = mi;
					CheckedCount++;
				}

				mi.Unchecked += mi_Checked;
				mi.Checked += mi_Checked;

				PopupMenu.Items.Add(mi);
			}

			// With a single visible column its item is disabled so the last column cannot be
			// hidden; OnlyVisMI then holds that column's item.
			if (CheckedCount == 1)
			{
				OnlyVisMI.IsEnabled = false;
			}

			PopupMenu.Items.Add(new Separator());

			MenuItem mi0 = new MenuItem();
			mi0.Trans().Title = ts_Editmode;
			mi0.IsCheckable = true;
			mi0.IsChecked = EditMode;
			mi0.Checked += mi_EditMode_Checked;
			mi0.Unchecked += mi_EditMode_Checked;
			PopupMenu.Items.Add(mi0);

			MenuItem mi1 = new MenuItem();
			mi1.Trans().Title = ts_Setwidthtocontent;
			mi1.Click += mi_DistributeWidth_Click;
			PopupMenu.Items.Add(mi1);

			MenuItem mi2 = new MenuItem();
			mi2.Trans().Title = ts_Setsamewidth;
			mi2.Click += mi_DistributeSame_Click;
			PopupMenu.Items.Add(mi2);
		}

		void mi_DistributeSame_Click(object sender, RoutedEventArgs e)
		{
			DistributeWidth(true);
		}

		void mi_DistributeWidth_Click(object sender, RoutedEventArgs e)
		{
			DistributeWidth(false);
		}

		/// <summary>
		/// Sets every visible column to 1 star for equal widths, or to Auto so each fits its
		/// content, then turns the measured widths into star weights. With Auto, columns measured
		/// at 80 and 120 pixels become 80* and 120*, keeping a 2 to 3 ratio when the control is
		/// resized.
		/// </summary>
		public void DistributeWidth(bool EqualWidths)
		{
			int ColCount = DataGrid.ColumnDefinitions.Count;
			int i;
			for (i = 0; i < ColCount; i++)
			{
				var NewWidth = EqualWidths ? new GridLength(1, GridUnitType.Star) : new GridLength();

				DataGrid.ColumnDefinitions[i].Width = NewWidth;
			}

			SynchronizeColWidths(true);
		}

		void mi_EditMode_Checked(object sender, RoutedEventArgs e)
		{
			EditMode = (sender as MenuItem).IsChecked;
		}

		/// <summary>
		/// Handles checking or unchecking a column item. The lists are sorted before the visibility
		/// change, widths are refitted to content, and the second ArrangeColsAndRows reassigns
		/// splitters for the new set of visible columns.
		/// </summary>
		void mi_Checked(object sender, RoutedEventArgs e)
		{
			ArrangeColsAndRows();

			var mi = sender as MenuItem;
			var Col = mi.Tag as stCol;

			if (mi.IsChecked)
			{
				Col.IsVisible = true;
			}
			else
			{
				Col.IsVisible = false;
			}

			DistributeWidth(false);
			ArrangeColsAndRows();
		}

		/// <summary>
		/// Forces a layout pass so ActualWidth is current, then gives both grids, per visible
		/// column, a star width equal to its measured pixel width, which keeps headers and cells
		/// aligned and proportional on resize. Columns measured at zero keep their setting.
		/// MainGrid must hold at least as many definitions as DataGrid.
		/// </summary>
		public void SynchronizeColWidths(bool UpdateCols = false)
		{
			int ColCount = DataGrid.ColumnDefinitions.Count;

			DataGrid.UpdateLayout();

			stCol LastVisCol = null;

			int i;
			for (i = 0; i < ColCount; i++)
			{
				var w = DataGrid.ColumnDefinitions[i].ActualWidth;
				if (w != 0)
				{
					var NewWidth = new GridLength(w, GridUnitType.Star);
					MainGrid.ColumnDefinitions[i].Width = NewWidth;
					DataGrid.ColumnDefinitions[i].Width = NewWidth;
				}
			}

			// Finds the visible column with the highest ColNum, whose splitter is hidden because
			// no column lies to its right.
			foreach (var Col in Cols)
			{
				if (Col.IsVisible)
				{
					if (LastVisCol == null)
					{
						LastVisCol = Col;
					}

					if (LastVisCol.ColNum < Col.ColNum)
					{
						LastVisCol = Col;
					}
				}
			}

			if (LastVisCol != null)
			{
				LastVisCol.HideGridSplitter();
			}
		}

		/// <summary>
		/// DefaultValue is designer metadata only; the auto-property itself starts false.
		/// </summary>
		[DefaultValue(true), Category("Common")]
		public bool AutoSetRowColor { get; set; }

		[Category("Common")]
		public GridLength CaptionsHeight
		{
			get
			{
				return _CaptionsHeight;
			}
			set
			{
				// While captions are hidden a new height is neither applied nor stored.
				if (!_ShowCaptions)
				{
					return;
				}
				MainGrid.RowDefinitions[0].Height = value;

				_CaptionsHeight = value;
			}
		}

		[Category("Common")]
		public GridLength RowHeight
		{
			get
			{
				return _RowHeight;
			}

			// Applies to every existing row definition and, through _RowHeight, to rows InsertLine
			// adds later.
			set
			{
				int i;
				for (i = 0; i < DataGrid.RowDefinitions.Count; i++)
				{
					DataGrid.RowDefinitions[i].Height = value;
				}

				_RowHeight = value;
			}
		}
		
		/// <summary>
		/// Applies DefaultColWidths as star weights to visible columns in Cols order, stopping at
		/// the shorter list. With weights 1 and 2 over three columns, the first two get 1* and 2*,
		/// the third is untouched, and one SynchronizeColWidths then converts the measured result.
		/// </summary>
		public void SetDefaultColWidths()
		{
			int Cnt = DefaultColWidths.Count;
			int i;
			int l = Cols.Count;
			for (i = 0; i < l; i++)
			{
				if (i >= Cnt)
				{
					break;
				}

				if (Cols[i].IsVisible)
				{
					Cols[i].Sync = false;
					Cols[i].Width = new GridLength(DefaultColWidths[i], GridUnitType.Star);
					Cols[i].Sync = true;
				}
			}

			SynchronizeColWidths();
		}

		[Category("Common")]
		public bool ShowCaptions
		{
			get
			{
				return _ShowCaptions;
			}
			set
			{
				if (_ShowCaptions == value)
				{
					return;
				}
				_ShowCaptions = value;

				// Hiding only sets the row height to zero; _CaptionsHeight is kept for showing
				// again.
				if (!_ShowCaptions)
				{
					MainGrid.RowDefinitions[0].Height = new GridLength(0);
					return;
				}

				MainGrid.RowDefinitions[0].Height = _CaptionsHeight;
			}
		}

		/// <summary>
		/// The count of DataGrid column definitions, which equals the number of visible columns. A
		/// smaller value deletes columns from the end of Cols; a larger one appends new columns.
		/// </summary>
		[Category("Common")]
		public int VisibleColsCount
		{
			get
			{
				return DataGrid.ColumnDefinitions.Count;
			}

			set
			{
				int CurCount = VisibleColsCount;

				if (value == CurCount)
				{
					return;
				}
				else
				{
					if (value < CurCount)
					{
						// Removes the last column in Cols, its cells from DataGrid and every row,
						// its header and splitter, until no more than value columns are visible; a
						// hidden column at the end is deleted without lowering the count.
						while (Cols.Count(c => c.IsVisible) > value)
						{
							var Col = Cols[Cols.Count - 1];
							foreach (var gr in Col.Grids)
							{
								DataGrid.Children.Remove(gr);
								foreach (var Row in Rows)
								{
									Row.Grids.Remove(gr);
								}
							}
							MainGrid.Children.Remove(Col.Btn);
							MainGrid.Children.Remove(Col.grSplitter);
							Cols.Remove(Col);
						}

						// Then trims the definitions past value from both grids: going from 5 to 3
						// removes two starting at index 3.
						DataGrid.ColumnDefinitions.RemoveRange(value, CurCount - value);
						MainGrid.ColumnDefinitions.RemoveRange(value, CurCount - value);
					}
					else
					{
						// Each new column is inserted at index i: going from 3 to 5 inserts at 3
						// and then 4.
						for (int i = CurCount; i < value; i++)
						{
							InsertColumn(i);
						}
					}
				}
			}
		}

		/// <summary>
		/// Finds a cell by row number y and visible column position x with a linear scan; returns
		/// null if none matches.
		/// </summary>
		public Grid GetCellGrid(int x, int y)
		{
			foreach (var Row in Rows)
			{
				if (Row.RowNum == y)
				{
					foreach (var g in Row.Grids)
					{
						if (GetCellCoords(g).X == x)
						{
							return g;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the cell text, or null when GetCellGrid finds no cell.
		/// </summary>
		public string GetCell(int x, int y)
		{
			Grid gr = GetCellGrid(x, y);

			return gr != null ? (gr.Children[0] as System.Windows.Controls.TextBlock).Text : null;
		}

		/// <summary>
		/// Returns false when no cell matches. The text is set as given, without the file-size
		/// formatting AddCellGrid applies.
		/// </summary>
		public bool SetCell(int x, int y, string Text)
		{
			Grid gr = GetCellGrid(x, y);

			if (gr == null)
			{
				return false;
			}

			(gr.Children[0] as System.Windows.Controls.TextBlock).Text = Text;

			return true;
		}

		/// <summary>
		/// Unit suffixes appended by GetLengthStr and passed to the sorter so FileSize cells can be
		/// read back as numbers.
		/// </summary>
		public TransString strMB = "Mb";
		public TransString strKB = "Kb";

		/// <summary>
		/// Formats a byte count with truncating integer division; with the default units 1500000
		/// gives "1 Mb", 2048 gives "2 Kb", and exactly 1024 stays "1024" since the tests are
		/// strict. An empty string stays empty; other text that is not an integer makes
		/// Convert.ToInt64 throw.
		/// </summary>
		TransString GetLengthStr(string LenStr)
		{
			if (LenStr == "")
			{
				return "";
			}

			long len = Convert.ToInt64(LenStr);

			if (len > 1048576)
			{
				return TransString.ConCat(new TransString[] { (len / 1048576).ToString(), " ", strMB });
			}

			if (len > 1024)
			{
				return TransString.ConCat(new TransString[] { (len / 1024).ToString(), " ", strKB });
			}

			return len.ToString();
		}

		/// <summary>
		/// Creates one cell: a Grid at the column's VisibleNum and the given grid row, holding a
		/// TextBlock as first child, where every reader of cell text looks. Only Col is set in the
		/// Tag; the caller links the row and adds the cell to the row and column lists.
		/// </summary>
		private System.Windows.Controls.Grid AddCellGrid(stCol Col, int RowNum, string Text)
		{
			System.Windows.Controls.Grid gr = new System.Windows.Controls.Grid();
			gr.HorizontalAlignment = HorizontalAlignment.Stretch;
			gr.VerticalAlignment = VerticalAlignment.Stretch;
			Grid.SetColumn(gr, Col.VisibleNum);
			Grid.SetRow(gr, RowNum);

			// Cells of hidden columns are built but not shown; the IsVisible setter inserts them
			// when the column is shown.
			if (Col.IsVisible)
			{
				DataGrid.Children.Add(gr);
			}

			TextBlock atb = new TextBlock();

			// FileSize cells store the formatted size, not the raw number.
			if (Col.Type == eColType.FileSize)
			{
				atb.Trans().Text = GetLengthStr(Text);
			}
			else
			{
				atb.Text = Text;
			}

			atb.TextAlignment = Col.TextAlignment;
			if (atb.TextAlignment == System.Windows.TextAlignment.Left)
			{
				atb.Margin = new Thickness(5, 5, 0, 5);
			}
			else
			{
				atb.Margin = new Thickness(0, 5, 0, 5);
			}

			atb.VerticalAlignment = VerticalAlignment.Stretch;
			atb.TextWrapping = TextWrapping.WrapWithOverflow;
			gr.Children.Add(atb);
			var ColAndRow = new stColAndRow();
			ColAndRow.Col = Col;
			gr.Tag = ColAndRow;

			gr.MouseLeftButtonDown += CellGrid_MouseLeftButtonDown;
			gr.MouseLeftButtonUp += CellGrid_MouseLeftButtonUp;
			gr.MouseEnter += CellGrid_MouseEnter;
			gr.MouseMove += CellGrid_MouseMove;

			// Drag handlers are attached only if the control allows drop and the matching callback
			// is already set, so callbacks assigned later reach only cells created after that.
			if (this.AllowDrop)
			{
				gr.AllowDrop = true;
				if (actDragEnter != null)
				{
					gr.DragEnter += CellGrid_DragEnter;
				}
				if (actDragOver != null)
				{
					gr.DragOver += CellGrid_DragOver;
				}
				if (actDragLeave != null)
				{
					gr.DragLeave += CellGrid_DragLeave;
				}
				if (actDrop != null)
				{
					gr.Drop += CellGrid_Drop;
				}
			}
			return gr;
		}

		/// <summary>
		/// Looks up the row only within the range GetShownRange reports.
		/// </summary>
		void CellGrid_MouseEnter(object sender, MouseEventArgs e)
		{
			var CurRow = GetCurRow(sender as Grid);
			if (CurRow != null && CurRow.actMouseEnter != null)
			{
				CurRow.actMouseEnter(CurRow, e);
			}
		}

		/// <summary>
		/// Row-level drag-and-drop callbacks, called with the row of the cell under the drag.
		/// </summary>
		public System.Action<stRow, DragEventArgs> actDragOver;
		public System.Action<stRow, DragEventArgs> actDragEnter;
		public System.Action<stRow, DragEventArgs> actDragLeave;
		public System.Action<stRow, DragEventArgs> actDrop;

		private void DoDragAction(object sender, DragEventArgs e, Action<stRow, DragEventArgs> Act)
		{
			var SenderGrid = sender as Grid;
			var ColAndRow = SenderGrid.Tag as stColAndRow;

			// The cell Grid is set as the event source so callbacks see the cell rather than an
			// inner element.
			e.Source = SenderGrid;

			Act(ColAndRow.Row, e);
		}

		void CellGrid_DragEnter(object sender, DragEventArgs e)
		{
			DoDragAction(sender, e, actDragEnter);
		}

		void CellGrid_DragLeave(object sender, DragEventArgs e)
		{
			DoDragAction(sender, e, actDragLeave);
		}

		void CellGrid_DragOver(object sender, DragEventArgs e)
		{
			DoDragAction(sender, e, actDragOver);
		}

		void CellGrid_Drop(object sender, DragEventArgs e)
		{
			DoDragAction(sender, e, actDrop);
		}

		/// <summary>
		/// Splits a line on the delimiter into terms. A trailing delimiter makes no empty term, but
		/// adjacent ones do: "a", newline, newline, "b" gives "a", "" and "b". An empty line gives
		/// no terms.
		/// </summary>
		private static List<TransString> ParseLine(string Line, char DelimiterChar = '\n')
		{
			var TermList = new List<TransString>();

			while (Line.Length > 0)
			{
				int Pos = Line.IndexOf(DelimiterChar);

				if (Pos == -1)
				{
					Pos = Line.Length;
				}

				TransString Term = Line.Substring(0, Pos);
				// Removes the term and its delimiter, or only the term when it was the last.
				Line = Line.Remove(0, Pos != Line.Length ? Pos + 1 : Pos);
				TermList.Add(Term);
			}

			return TermList;
		}

		private static TransString ts_Editmode = "#Edit mode";
		private static TransString ts_Setwidthtocontent = "#Set width to content";
		private static TransString ts_Setsamewidth = "#Set same width";

		/// <summary>
		/// Captions come one per line, in ColNum order.
		/// </summary>
		public void SetCaptions(TransString CaptionsLine)
		{
			SetCaptions(ParseLine(CaptionsLine, '\n').ToArray());
		}

		/// <summary>
		/// Appends columns until there are as many as captions and never removes any. A caption may
		/// carry a tool tip after a vertical bar, so "Size|Bytes on disk" shows Size with that tip;
		/// text after a second bar is dropped.
		/// </summary>
		public void SetCaptions(TransString[] Captions)
		{
			if (Cols.Count < Captions.Count())
			{
				int i;
				int c = Captions.Count() - Cols.Count;
				for (i = 0; i < c; i++)
				{
					InsertColumn();
				}

				// With no rows yet, all header columns get equal star widths.
				if (Rows.Count == 0)
				{
					int k;
					int n = Cols.Count;
					for (k = 0; k < n; k++)
					{
						MainGrid.ColumnDefinitions[k].Width = new GridLength(1, GridUnitType.Star);
					}
				}
			}

			foreach (var col in Cols)
			{
				if (col.ColNum < Captions.Count())
				{
					string[] ss = Captions[col.ColNum].ToString().Split('|');
					var Term = ss[0];
					col.Btn.Content = Term;

					if (ss.Count() > 1)
					{
						col.Btn.ToolTip = ss[1];
					}
					else
					{
						col.Btn.ToolTip = null;
					}
				}
			}
		}

		/// <summary>
		/// Parses a newline-separated line into cell texts.
		/// </summary>
		public stRow InsertLine(TransString Line, int LineNum = -1)
		{
			return InsertLine(ParseLine(Line, '\n').ToArray(), LineNum);
		}

		/// <summary>
		/// Returns a cell's VisibleNum and RowNum, or (-1, -1) when reading the Tag's column or row
		/// throws.
		/// </summary>
		private static System.Windows.Point GetCellCoords(System.Windows.Controls.Grid CellGrid)
		{
			System.Windows.Point Res = new System.Windows.Point();
			stColAndRow ColAndRow = null;

			try
			{
				ColAndRow = (stColAndRow)CellGrid.Tag;
				var Col = ColAndRow.Col;
				var Row = ColAndRow.Row;

				Res.X = Col.VisibleNum;
				Res.Y = Row.RowNum;
			}
			catch (Exception)
			{
				return new System.Windows.Point(-1, -1);
			}

			return Res;
		}

		/// <summary>
		/// Inserts a row at LineNum, or appends it with -1. Cell texts are taken by the column's
		/// ColNum; missing ones are empty.
		/// </summary>
		public stRow InsertLine(TransString[] CellArr, int LineNum = -1)
		{
			if (LineNum == -1)
			{
				LineNum = DataGrid.RowDefinitions.Count;
			}

			System.Windows.Controls.RowDefinition rd = new System.Windows.Controls.RowDefinition();
			rd.Height = _RowHeight;
			DataGrid.RowDefinitions.Insert(LineNum, rd);
			
			int ColsCount = Cols.Count;

			var NewRow = new stRow(this);
			TransString str1;

			foreach (var Col in Cols)
			{
				str1 = Col.ColNum > CellArr.Count() - 1 ? "" : CellArr[Col.ColNum];

				var textBlock01 = AddCellGrid(Col, LineNum, (string)str1);
				(textBlock01.Tag as stColAndRow).Row = NewRow;
				NewRow.Grids.Add(textBlock01);
				Col.Grids.Add(textBlock01);
			}

			// Rows at or after the insertion point move down one: inserting at 1 into rows 0, 1, 2
			// makes them 0, 2, 3 and the new row 1. The new row is not in Rows yet, so it is not
			// shifted.
			foreach (var Row in Rows)
			{
				if (Row.RowNum >= LineNum)
				{
					Row.RowNum++;
				}
			}

			NewRow.RowNum = LineNum;
			NewRow.Background = DataGrid.Background;
			// Appended at the end of Rows whatever its RowNum; ArrangeColsAndRows restores the
			// order.
			Rows.Add(NewRow);

			return NewRow;
		}

		stCol GetColByIndex(int Index)
		{
			foreach (var Col in Cols)
			{
				if (Col.ColNum == Index)
				{
					return Col;
				}
			}

			return null;
		}

		/// <summary>
		/// Deleting row 0 renumbers the others, so a row 0 exists until the list is empty.
		/// </summary>
		public void Clear()
		{
			while (Rows.Count > 0)
			{
				DelLine(0);
			}
		}

		/// <summary>
		/// Index is a RowNum and must name an existing row. Its cells leave DataGrid and their
		/// column lists, later rows move up one, and the definition at the same index is removed,
		/// which relies on RowNum matching the definition index.
		/// </summary>
		public void DelLine(int Index)
		{
			var Row = GetRowByNum(Index);
			foreach (var gr in Row.Grids)
			{
				DataGrid.Children.Remove(gr);
				(gr.Tag as stColAndRow).Col.Grids.Remove(gr);
			}

			Rows.Remove(Row);

			foreach (var Row1 in Rows)
			{
				if (Row1.RowNum > Index)
				{
					Row1.RowNum--;
				}
			}

			DataGrid.RowDefinitions.RemoveAt(Index);
		}

		private void _InsCol(System.Windows.Controls.Grid gr, int ColNum)
		{
			_InsCol(gr, ColNum, new GridLength());
		}

		/// <summary>
		/// Inserts a column definition; the overload without a width uses the default GridLength,
		/// Auto.
		/// </summary>
		private void _InsCol(System.Windows.Controls.Grid gr, int ColNum, GridLength Width)
		{
			ColumnDefinition cd = new ColumnDefinition();
			cd.Width = Width;
			gr.ColumnDefinitions.Insert(ColNum, cd);
		}

		/// <summary>
		/// Adds a column at ColNum, or at the end with -1, with an empty cell for every row. Rows
		/// are fetched by numbers 0 to Count-1, so RowNums must be contiguous.
		/// </summary>
		private void InsertColumn(int ColNum = -1)
		{
			if (ColNum == -1)
			{
				ColNum = DataGrid.ColumnDefinitions.Count;
			}
			
			_InsCol(DataGrid, ColNum);

			// For the first column no MainGrid definition is added, so MainGrid must already hold
			// one for it; afterwards the two grids grow together.
			if (DataGrid.ColumnDefinitions.Count > 1)
			{
				_InsCol(MainGrid, ColNum);
			}

			// sv is stretched across every header column.
			Grid.SetColumnSpan(sv, MainGrid.ColumnDefinitions.Count);

			stCol NewCol = new stCol(this, ColNum);

			int RowsCount = Rows.Count;
			int i;
			for (i = 0; i < RowsCount; i++)
			{
				var gr = AddCellGrid(NewCol, i, "");
				NewCol.Grids.Add(gr);
				GetRowByNum(i).Grids.Add(gr);
			}

			// Columns at or after the insertion point move one right. The new column joins Cols
			// only after this, so it is not shifted.
			foreach (var Col in Cols)
			{
				if (Col.ColNum >= ColNum)
				{
					Col.ColNum++;
				}
			}

			Cols.Add(NewCol);

			ArrangeColsAndRows();
		}

		/// <summary>
		/// Leaving a header cancels a column drag and hides the highlight.
		/// </summary>
		private void Btn_MouseLeave(object sender, MouseEventArgs e)
		{
			DraggedCol.Col = null;
			DraggedCol.IsDragging = false;
			PreviewGrid.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// While the button is held during a column drag, keeps the highlight on the dragged
		/// column.
		/// </summary>
		private void Btn_MouseEnter(object sender, MouseEventArgs e)
		{
			if (e.LeftButton != MouseButtonState.Pressed)
			{
				return;
			}
			if (DraggedCol.IsDragging)
			{
				Grid.SetColumn(PreviewGrid, DraggedCol.Col.ColNum);
			}
		}

		/// <summary>
		/// Exchanges ColNums. The column taking the lower number is assigned first, because each
		/// setter places its column from the others' current numbers. With numbers 0 and 1, the
		/// column moving to 0 counts no predecessors; the other, set to 1, then counts it and lands
		/// at 1. The reverse order would leave the second column's count one short.
		/// </summary>
		void SwapCols(stCol Col1, stCol Col2)
		{
			if (Col1.ColNum == Col2.ColNum)
			{
				return;
			}

			int c1 = Col1.ColNum;
			int c2 = Col2.ColNum;

			if (c1 < c2)
			{
				Col2.ColNum = c1;
				Col1.ColNum = c2;
			}
			else
			{
				Col1.ColNum = c2;
				Col2.ColNum = c1;
			}
		}

		public stRow GetRowByNum(int RowNum)
		{
			foreach (var Row in Rows)
			{
				if (Row.RowNum == RowNum)
				{
					return Row;
				}
			}
			return null;
		}

		/// <summary>
		/// Swaps two rows by number; nothing happens if either is missing.
		/// </summary>
		public void SwapRows(int RowNum1, int RowNum2)
		{
			var Row1 = GetRowByNum(RowNum1);
			var Row2 = GetRowByNum(RowNum2);

			if (Row1 != null && Row2 != null)
			{
				SwapRows(Row1, Row2);
			}
		}

		/// <summary>
		/// Exchanges numbers, which moves the cells; Rows keeps its order until ArrangeColsAndRows.
		/// </summary>
		void SwapRows(stRow Row1, stRow Row2)
		{
			int r1 = Row1.RowNum;
			int r2 = Row2.RowNum;

			Row1.RowNum = r2;
			Row2.RowNum = r1;
		}

		// drag and drop columns
		void MainGrid_MouseMove(object sender, MouseEventArgs e)
		{
			if (!EditMode)
			{
				return;
			}

			// A pending row drag takes priority over header dragging.
			if (DraggedRow.Row != null)
			{
				return;
			}

			stCol CurCol = null;
			foreach (var Col in Cols)
			{
				if (IsPointOverElement(Col.Btn))
				{
					CurCol = Col;
					break;
				}
			}

			// On release the candidate is dropped; IsDragging is cleared only when the pointer is
			// off the headers, and over one it is left for Btn_MouseLeftButtonUp, which clears it
			// instead of sorting.
			if (e.LeftButton == MouseButtonState.Released)
			{
				DraggedCol.Col = null;
				if (CurCol == null)
				{
					DraggedCol.IsDragging = false;
				}
				PreviewGrid.Visibility = System.Windows.Visibility.Collapsed;
			}
			else
			{
				// While held, each header the pointer crosses swaps places with the dragged
				// column, so the dragged column travels with the pointer.
				if (DraggedCol.Col != null)
				{
					if (CurCol != null)
					{
						Grid.SetColumn(PreviewGrid, CurCol.ColNum);
						SwapCols(DraggedCol.Col, CurCol);
						ArrangeColsAndRows();
					}
				}
			}
		}

		/// <summary>
		/// A press on a cell records the row in DraggedRow; the first move away from the start
		/// point makes it a drag, and later moves swap the row under the pointer with the dragged
		/// row.
		/// </summary>
		void CellGrid_MouseMove(object sender, MouseEventArgs e)
		{
			var CurRow = GetRowUnderMouse();

			if (CurRow == null)
			{
				return;
			}

			if (CurRow.actMouseMove != null)
			{
				CurRow.actMouseMove(CurRow, e);
			}

			if (e.LeftButton != MouseButtonState.Pressed)
			{
				Cursor = Cursors.Arrow;
				return;
			}

			if (!DraggedRow.IsDragging)
			{
				if (DraggedRow.StartPoint != e.GetPosition(DataGrid))
				{
					DraggedRow.IsDragging = true;
				}
				return;
			}

			// Holding left Shift, or being out of edit mode, refuses the drag with the No cursor.
			if (Keyboard.IsKeyDown(Key.LeftShift) || !EditMode)
			{
				Cursor = Cursors.No;
				return;
			}

			if (CurRow != null && DraggedRow.Row != null)
			{
				if (CurRow != DraggedRow.Row)
				{
					SwapRows(CurRow, DraggedRow.Row);
				}
			}
		}

		/// <summary>
		/// Hit-tests only rows in the range GetShownRange reports, indexing Rows by position, so
		/// Rows must be in RowNum order.
		/// </summary>
		public stRow GetRowUnderMouse()
		{
			int StartRowNum, LastRowNum;
			GetShownRange(out StartRowNum, out LastRowNum);
			if (StartRowNum < 0 && LastRowNum < 0)
			{
				return null;
			}

			for (int i = StartRowNum; i <= LastRowNum; i++)
			{
				var Row = Rows[i];
				foreach (var Grid in Row.Grids)
				{
					if (IsPointOverElement(Grid))
					{
						return Row;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Finds the row holding the given cell, limited to the shown range.
		/// </summary>
		private stRow GetCurRow(Grid SenderGrid)
		{
			int StartRowNum, LastRowNum;
			GetShownRange(out StartRowNum, out LastRowNum);

			for (int i = StartRowNum; i <= LastRowNum; i++)
			{
				var Row = Rows[i];
				if (Row.Grids.IndexOf(SenderGrid) != -1)
				{
					return Row;
				}
			}
			return null;
		}

		/// <summary>
		/// Row last clicked; with AutoSetRowColor its background is restored when another row is
		/// clicked.
		/// </summary>
		public stRow SelectedRow;

		/// <summary>
		/// Ends any row drag and resets the cursor before calling the row's callback.
		/// </summary>
		private void CellGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			Cursor = Cursors.Arrow;
			DraggedRow.Row = null;
			DraggedRow.IsDragging = false;

			var CurRow = GetCurRow(sender as Grid);

			if (CurRow != null && CurRow.actMouseLeftButtonUp != null)
			{
				CurRow.actMouseLeftButtonUp(CurRow, e);
			}

			if (CurRow != null)
			{
				MyApp.ShowDebug(MyApp.DbgType.InnerDebug, "CellGrid_MouseLeftButtonUp: " +
					"DraggedRow.Row = null; CurRow: ", 0, CurRow.Text);
			}
			else
			{
				MyApp.ShowDebug(MyApp.DbgType.InnerDebug, "CellGrid_MouseLeftButtonUp: " +
					"DraggedRow.Row = null; CurRow = null");
			}
		}

		// показать обрабатываемую строку
		private void CellGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// The second press of a double click is ignored here; CustomGrid_MouseDoubleClick
			// handles the double click.
			if (e.ClickCount > 1)
			{
				return;
			}

			var CurRow = GetCurRow(sender as Grid);

			if (CurRow == null)
			{
				return;
			}

			if (CurRow.actMouseLeftButtonDown != null)
			{
				CurRow.actMouseLeftButtonDown(CurRow, e);
			}
			
			// Paints the clicked row and restores the previous one to DataGrid's background.
			if (AutoSetRowColor)
			{
				CurRow.Background = ColorOfSelectedRow;

				if (SelectedRow != null)
				{
					if (SelectedRow != CurRow)
					{
						SelectedRow.Background = DataGrid.Background;
					}
				}
			}
			SelectedRow = CurRow;

			MyApp.ShowDebug(MyApp.DbgType.InnerDebug, "CellGrid_MouseLeftButtonDown: CurRow = ", 0, CurRow);
			MyApp.ShowDebug(MyApp.DbgType.InnerDebug, "CellGrid_MouseLeftButtonDown: CurRow.Text = ", 0, CurRow.Text);

			// Records the row and start point for a possible drag, which CellGrid_MouseMove starts
			// on the first move.
			DraggedRow.Row = CurRow;
			DraggedRow.StartPoint = e.GetPosition(DataGrid);
			// Sorts Cols and Rows so list positions match numbers changed by earlier swaps.
			ArrangeColsAndRows(true);
		}

		/// <summary>
		/// A click on a header sorts all rows by that column, toggling direction on repeated
		/// clicks.
		/// </summary>
		void Btn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Nothing to sort without rows; Rows[0] is read below.
			if (Rows.Count == 0)
			{
				return;
			}

			// The release that ends a header drag does not sort.
			if (DraggedCol.IsDragging)
			{
				DraggedCol.IsDragging = false;
				return;
			}

			ArrangeColsAndRows();

			stCol CurCol = null;

			foreach (var Col in Cols)
			{
				if (Col.Btn == sender)
				{
					CurCol = Col;
				}
				else
				{
					Col.IsUnsorted = true;
				}
			}

			// Every row's cell grids are put in ColNum order, so the sort key cell found by its
			// position in Rows[0].Grids sits in the same column in every row.
			foreach (var Row in Rows)
			{
				Row.Grids.Sort((a, b) => (a.Tag as stColAndRow).Col.ColNum.CompareTo((b.Tag as stColAndRow).Col.ColNum));
			}
			// Position of the clicked column's cell in Rows[0].Grids, passed to the comparer as
			// the key index.
			int NumOfGridInRowsArr = -1;

			foreach (Grid gr in Rows[0].Grids)
			{
				var ColAndRow = (gr.Tag as stColAndRow);
				if (ColAndRow.Col == CurCol)
				{
					NumOfGridInRowsArr = Rows[0].Grids.IndexOf(gr);
					break;
				}
			}

			var comp = new stRowsComparer();
			comp.strKB = strKB;
			comp.strMB = strMB;

			// A fresh column or one sorted descending sorts ascending; one sorted ascending flips
			// to descending.
			if (CurCol.IsUnsorted || CurCol.Direction == ListSortDirection.Descending)
			{
				CurCol.Direction = ListSortDirection.Ascending;
			}
			else
			{
				CurCol.Direction = ListSortDirection.Descending;
			}

			comp.Direction = CurCol.Direction;
			comp.Type = CurCol.Type;
			comp.NumOfGridInRowsArr = NumOfGridInRowsArr;
			// List.Sort is not stable, so rows with equal keys can change order between clicks.
			Rows.Sort(comp);
			
			int RowCnt = Rows.Count;
			int i;
			// Renumbers rows in their new list order, which moves their cells to the matching grid
			// rows.
			for (i = 0; i < RowCnt; i++)
			{
				Rows[i].RowNum = i;
			}
		}

		/// <summary>
		/// In edit mode, marks the pressed header as a drag candidate for Btn_MouseMove.
		/// </summary>
		private void Btn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (!EditMode)
			{
				return;
			}
			ArrangeColsAndRows();
			DraggedCol.Col = (sender as Button).Tag as stCol;
			DraggedCol.StartPoint = e.GetPosition(MainGrid);
		}

		private void Btn_MouseMove(object sender, MouseEventArgs e)
		{
			if (!EditMode)
			{
				return;
			}
			if (e.LeftButton != MouseButtonState.Pressed)
			{
				return;
			}

			// Any move away from the press point on the same header starts the drag and shows the
			// highlight over all rows at the dragged column.
			if (!DraggedCol.IsDragging && DraggedCol.Col == (sender as Button).Tag)
			{
				if (DraggedCol.StartPoint != e.GetPosition(MainGrid))
				{
					DraggedCol.IsDragging = true;
					PreviewGrid.Visibility = Visibility.Visible;
					Grid.SetRowSpan(PreviewGrid, Rows.Count);
					Grid.SetColumn(PreviewGrid, DraggedCol.Col.ColNum);
				}
			}
		}

		/// <summary>
		/// Tests a point relative to the element, or the current pointer position when none is
		/// given. For a 100-pixel-wide element, x = 0 is outside and x = 100 inside.
		/// </summary>
		public bool IsPointOverElement(FrameworkElement fwelem, object PointObj = null)
		{
			System.Windows.Point p;

			if (PointObj == null)
			{
				p = Mouse.GetPosition(fwelem);
			}
			else
			{
				p = (System.Windows.Point)PointObj;
			}

			if (p.X > 0 && p.X <= fwelem.ActualWidth && p.Y > 0 && p.Y <= fwelem.ActualHeight)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Moves the element to the end of the collection so it is drawn above siblings of equal
		/// ZIndex; does nothing if it is not there.
		/// </summary>
		public static void BringToFront(UIElementCollection Collection, UIElement Elem)
		{
			var Num = Collection.IndexOf(Elem);
			if (Num == -1)
			{
				return;
			}
			BringToFront(Collection, Num);
		}

		public static void BringToFront(UIElementCollection Collection, int ElemNum)
		{
			var Elem = Collection[ElemNum];
			Collection.RemoveAt(ElemNum);
			Collection.Add(Elem);
		}

		/// <summary>
		/// Sorts Cols by ColNum and Rows by RowNum so list position matches the numbers. With
		/// UpdateSplitters, shows and raises the splitter of every visible column except the last
		/// entry in Cols and hides the rest; SynchronizeColWidths hides the last visible column's
		/// splitter.
		/// </summary>
		public void ArrangeColsAndRows(bool UpdateSplitters = true)
		{
			Cols.Sort(new ColsComparer());
			Rows.Sort(new RowsComparer());

			if (!UpdateSplitters)
			{
				return;
			}

			int i;
			int ColCount = Cols.Count;
			for (i = 0; i < ColCount; i++)
			{
				if (i < ColCount - 1 && Cols[i].IsVisible)
				{
					BringToFront(MainGrid.Children, Cols[i].grSplitter);
					Cols[i].ShowGridSplitter();
				}
				else
				{
					Cols[i].HideGridSplitter();
				}
			}
		}

		/// <summary>
		/// Estimates shown rows from sv's extent, offset and viewport heights, assuming equal row
		/// heights. With 10 rows and an extent of 200 each row is 20; an offset of 45 gives start
		/// 2, and a viewport of 100 adds 5 for last 7, clamped to 9 at most.
		/// </summary>
		public void GetShownRange(out int StartRowNum, out int LastRowNum)
		{
			double h = sv.ExtentHeight / Rows.Count;
			StartRowNum = (int)(sv.VerticalOffset / h);
			LastRowNum = StartRowNum + (int)(sv.ViewportHeight / h);

			if (LastRowNum > Rows.Count - 1)
			{
				LastRowNum = Rows.Count - 1;
			}
		}

		/// <summary>
		/// On resize, recomputes star widths from the measured ones.
		/// </summary>
		private void MainGrid_SizeChanged_1(object sender, SizeChangedEventArgs e)
		{
			SynchronizeColWidths(true);
		}

		/// <summary>
		/// Orders cells by their column's VisibleNum; cells whose coordinates cannot be read
		/// compare equal to any cell.
		/// </summary>
		class GridsComparer : IComparer<Grid>
		{
			public int Compare(Grid x, Grid y)
			{
				var xc = GetCellCoords(x);
				var yc = GetCellCoords(y);

				if (xc.X == -1 || yc.X == -1)
				{
					return 0;
				}

				if (xc.X == yc.X)
				{
					return 0;
				}

				if (xc.X > yc.X)
				{
					return 1;
				}
				return -1;
			}
		}

		/// <summary>
		/// State of a column or row drag: the candidate, whether movement has turned it into a
		/// drag, and where the press happened.
		/// </summary>
		private class stDrag
		{
			public stCol Col;
			public stRow Row;
			public bool IsDragging;
			public System.Windows.Point StartPoint;
		}

		stDrag DraggedCol = new stDrag();
		stDrag DraggedRow = new stDrag();

		/// <summary>
		/// Compares rows by the text of the cell at NumOfGridInRowsArr in each row's Grids, read
		/// according to the column type.
		/// </summary>
		class stRowsComparer : IComparer<stRow>
		{
			public string strMB = "Mb";
			public string strKB = "Kb";

			public ListSortDirection Direction;
			public int NumOfGridInRowsArr;
			public eColType Type;

			/// <summary>
			/// Reads a formatted size back: the unit text sets the factor, then digits and dots are
			/// collected and parsed. "3 Mb" gives 3 times 1048576; text with no digits gives NaN,
			/// which double.CompareTo puts below every number.
			/// </summary>
			private double GetNum(string Text)
			{
				int Factor = 1;

				if (Text.IndexOf(strMB) != -1)
				{
					Factor = 1048576;
				}

				// Checked second, so text holding both units counts as kilobytes.
				if (Text.IndexOf(strKB) != -1)
				{
					Factor = 1024;
				}

				string Num = "";
				for (int i = 0; i < Text.Length; i++)
				{
					if ((Text[i] >= '0' && Text[i] <= '9') || Text[i] == '.')
					{
						Num += Text[i];
					}
				}

				double d;
				if (!double.TryParse(Num, out d))
				{
					return double.NaN;
				}

				return d * Factor;
			}

			public int Compare(stRow x, stRow y)
			{
				string xs = (x.Grids[NumOfGridInRowsArr].Children[0] as TextBlock).Text;
				string ys = (y.Grids[NumOfGridInRowsArr].Children[0] as TextBlock).Text;

				int Res = 0;

				switch (Type)
				{
					case eColType.Text:
						// Culture-sensitive text comparison.
						Res = string.Compare(xs, ys);
						break;
					case eColType.Number:
						double xd, yd;
						// Numeric only when both texts parse; otherwise the pair is compared as
						// text.
						if (double.TryParse(xs, out xd) && double.TryParse(ys, out yd))
						{
							Res = xd > yd ? 1 : xd == yd ? 0 : -1;
						}
						else
						{
							Res = string.Compare(xs, ys);
						}
						break;

					case eColType.FileSize:
						double xf = GetNum(xs);
						double yf = GetNum(ys);
						Res = xf.CompareTo(yf);
						break;

					case eColType.Date:

						// Dates are parsed with the installed UI culture. Empty cells sort as the
						// earliest date; other text that cannot be parsed makes the sort throw.
						DateTime xt = xs == "" ? DateTime.MinValue : Convert.ToDateTime(xs, CultureInfo.InstalledUICulture);
						DateTime yt = ys == "" ? DateTime.MinValue : Convert.ToDateTime(ys, CultureInfo.InstalledUICulture);
						Res = xt.CompareTo(yt);
						break;
				}

				// Descending order is the ascending result negated.
				if (Direction == ListSortDirection.Descending)
				{
					Res = -Res;
				}

				return Res;
			}
		}

		/// <summary>
		/// Ascending by ColNum, used by ArrangeColsAndRows.
		/// </summary>
		private class ColsComparer : IComparer<stCol>
		{
			public int Compare(stCol x, stCol y)
			{
				if (x.ColNum == y.ColNum)
				{
					return 0;
				}

				if (x.ColNum > y.ColNum)
				{
					return 1;
				}

				return -1;
			}
		}

		/// <summary>
		/// Ascending by RowNum, used by ArrangeColsAndRows.
		/// </summary>
		private class RowsComparer : IComparer<stRow>
		{
			public int Compare(stRow x, stRow y)
			{
				if (x.RowNum == y.RowNum)
				{
					return 0;
				}

				if (x.RowNum > y.RowNum)
				{
					return 1;
				}

				return -1;
			}
		}

		/// <summary>
		/// Header button whose content is a grid with a centred caption and two sort triangles at
		/// the right edge.
		/// </summary>
		public class MyButton : Button
		{
			public Polyline TriangleUp = new Polyline();
			public Polyline TriangleDown = new Polyline();

			/// <summary>
			/// Builds two 8 by 8 triangle outlines, one pointing up and one down, both hidden until
			/// a sort direction is set. The first two points are repeated at the end so the stroke
			/// closes the outline.
			/// </summary>
			private void DrawPolylines()
			{
				TriangleUp.Stroke = TriangleDown.Stroke = System.Windows.Media.Brushes.SlateGray;
				TriangleUp.StrokeThickness = TriangleDown.StrokeThickness = 2;
				TriangleUp.FillRule = TriangleDown.FillRule = FillRule.EvenOdd;

				TriangleUp.Points.Add(new System.Windows.Point(0, 8));
				TriangleUp.Points.Add(new System.Windows.Point(8, 8));
				TriangleUp.Points.Add(new System.Windows.Point(4, 0));
				TriangleUp.Points.Add(new System.Windows.Point(0, 8));
				TriangleUp.Points.Add(new System.Windows.Point(8, 8));

				TriangleDown.Points.Add(new System.Windows.Point(0, 0));
				TriangleDown.Points.Add(new System.Windows.Point(8, 0));
				TriangleDown.Points.Add(new System.Windows.Point(4, 8));
				TriangleDown.Points.Add(new System.Windows.Point(0, 0));
				TriangleDown.Points.Add(new System.Windows.Point(8, 0));

				TriangleUp.Visibility = TriangleDown.Visibility = Visibility.Collapsed;

				TriangleUp.HorizontalAlignment = TriangleDown.HorizontalAlignment = HorizontalAlignment.Right;
				TriangleUp.VerticalAlignment = TriangleDown.VerticalAlignment = VerticalAlignment.Center;
			}

			System.Windows.Controls.TextBlock tbl = new System.Windows.Controls.TextBlock();

			/// <summary>
			/// Sets the grid as the base Content; the caption is then changed through the hiding
			/// Content property.
			/// </summary>
			public MyButton()
			{
				DrawPolylines();

				var gr = new Grid();

				tbl.HorizontalAlignment = gr.HorizontalAlignment = HorizontalAlignment.Stretch;

				tbl.VerticalAlignment = gr.VerticalAlignment = VerticalAlignment.Stretch;

				tbl.TextAlignment = TextAlignment.Center;

				gr.Children.Add(tbl);
				gr.Children.Add(TriangleUp);
				gr.Children.Add(TriangleDown);

				this.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;

				base.Content = gr;
			}
			
			/// <summary>
			/// Hides Button.Content: through a MyButton reference it reads and writes only the
			/// caption text, which is why menu headers get plain text, while a Button or
			/// ContentControl reference reaches the whole grid. A null value throws, since ToString
			/// is called on it.
			/// </summary>
			public new object Content
			{
				get
				{
					return tbl.Text;
				}
				set
				{
					tbl.Text = value.ToString();
				}
			}

		}
	}
}
