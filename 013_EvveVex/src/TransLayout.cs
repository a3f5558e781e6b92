/*
 * Builds a WPF element tree through chained calls. Each added element goes into the pending
 * single-child context if one is set, otherwise into the context on top of Stack, and the first
 * element becomes Root. Panels, grids and items controls are opened with an Open call and closed
 * with CloseContext, while Decorator and ContentControl only take the next element. Text goes into
 * the inline collection on top of Inlines, and a TextBlock is created when none is open. Adding an
 * element or moving to another grid cell clears Inlines, so later text starts a new TextBlock.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;
using System.Diagnostics;
using System.Collections.Generic;

namespace EvveVex
{
    public class TransLayout
    {
        /// <summary>
        /// The first element ever added; Last is the most recent one.
        /// </summary>
        public FrameworkElement Root;
        public FrameworkElement Last;

        /// <summary>
        /// Set by Decorator or ContentControl and used up by the next AddElement; it takes
        /// precedence over Stack.
        /// </summary>
        public SingleContext Single;
        public TopStack<MultipleContext> Stack;
        public TopStack<InlineCollection> Inlines;


        public TransLayout()
        {
            Stack = new TopStack<MultipleContext>();
            Inlines = new TopStack<InlineCollection>();
        }

        void AddElement(FrameworkElement element)
        {
            // Clearing the inlines here ends any open text, including open spans, before the new
            // element.
            Inlines.Clear();
            if (Root == null) Root = element;
            if (Single != null)
            {
                Single.Add(element);
                Single = null;
            }
            else if (Stack.Top != null) Stack.Top.Add(element);
            Last = element;
        }
        InlineCollection GetInline()
        {
            // Text given before any TextBlock creates a default one with margin 2.
            if (Inlines.Top == null) TextBlock();
            return Inlines.Top;
        }

        public TransLayout Decorator(Border border)
        {
            AddElement(border);
            Single = new SingleContext() { Decorator = border };
            return this;
        }
        public TransLayout ContentControl(ContentControl control)
        {
            AddElement(control);
            Single = new SingleContext() { Control = control };
            return this;
        }

        public TransLayout ListBoxItem(ListBoxItem item = null)
        {
            if (item == null) item = new ListBoxItem();
            return ContentControl(item);
        }


        public TransLayout OpenHPanel(double spacing = 0)
        {
            Panel panel = new StarPanel() { Spacing = spacing, Orientation = Orientation.Horizontal };
            AddElement(panel);
            Stack.Push(new MultipleContext() { Panel = panel });
            return this;
        }
        public TransLayout OpenVPanel(double spacing = 0)
        {
            Panel panel = new StarPanel() { Spacing = spacing, Orientation = Orientation.Vertical };
            AddElement(panel);
            Stack.Push(new MultipleContext() { Panel = panel });
            return this;
        }
        public TransLayout Star(double value)
        {
            // Applies only to the next element added to the panel, because MultipleContext.Add
            // resets it to 0. For example, Star(1).Element(a).Element(b) stretches only a.
            Stack.Top.Star = value;
            return this;
        }
        public TransLayout OpenGrid(Grid grid = null)
        {
            if (grid == null) grid = new Grid();
            AddElement(grid);
            Stack.Push(new MultipleContext() { Grid = grid });
            return this;
        }
        public TransLayout Row(GridLength height)
        {
            Inlines.Clear();
            Stack.Top.NewRow(height);
            return this;
        }
        public TransLayout Row()
        {
            Inlines.Clear();
            Stack.Top.NewRow(GridLength.Auto);
            return this;
        }
        public TransLayout CellPosition(int row, int column, int rowspan, int columnspan)
        {
            Inlines.Clear();
            Stack.Top.CellPosition(row, column, rowspan, columnspan);
            return this;
        }
        public TransLayout Cell(int rowspan = 1, int columnspan = 1)
        {
            Inlines.Clear();
            Stack.Top.Cell(rowspan, columnspan);
            return this;
        }

        public TransLayout OpenItemsControl(ItemsControl control)
        {
            AddElement(control);
            Stack.Push(new MultipleContext() { Control = control });
            return this;
        }


        public TransLayout CloseContext()
        {
            Inlines.Clear();
            Stack.Pop();
            // Also drops a pending single-child context that was never filled.
            Single = null;
            return this;
        }

        public TransLayout Element(FrameworkElement element)
        {
            AddElement(element);
            return this;
        }
        public TransLayout Image(ImageSource source)
        {
            Element(new Image() { Source = source });
            return this;
        }

        public TransLayout TextBlock(TextBlock block = null)
        {
            if (block == null) block = new TextBlock() { Margin = new Thickness(2) };
            AddElement(block);
            // Pushed so that Text, LineBreak and spans fill this block until an element or a cell
            // change clears Inlines.
            Inlines.Push(block.Inlines);
            return this;
        }

        public TransLayout TextBlockWrap(TextBlock block = null)
        {
            if (block == null) block = new TextBlock();
            block.TextWrapping = TextWrapping.Wrap;
            AddElement(block);
            Inlines.Push(block.Inlines);
            return this;
        }

        public TransLayout OpenSpan(Span span)
        {
            GetInline().Add(span);
            // Later text goes inside the span until CloseSpan returns to the enclosing collection.
            Inlines.Push(span.Inlines);
            return this;
        }
        public TransLayout CloseSpan()
        {
            Inlines.Pop();
            return this;
        }

        public TransLayout Text(string value)
        {
            GetInline().AddRange(value.Inlines());
            return this;
        }
        public TransLayout Text(TransString text)
        {
            var run = new Run();
            GetInline().Add(run);
            run.Trans().Text = text;
            return this;
        }
        public TransLayout LineBreak(LineBreak br = null)
        {
            GetInline().Add(br ?? new LineBreak());
            return this;
        }
        public TransLayout HyperlinkSite(string site)
        {
            return OpenSpan(new HyperlinkProcess(site)).Text(site).CloseSpan();
        }
        public TransLayout HyperlinkMail(string mail)
        {
            // The mailto: prefix is only in the link target; the visible text is the bare address.
            return OpenSpan(new HyperlinkProcess("mailto:" + mail)).Text(mail).CloseSpan();
        }

        /// <summary>
        /// A Stack that also keeps its top item in the Top field, which holds the default value
        /// when the stack is empty. The new methods keep Top current only when called through
        /// TopStack.
        /// </summary>
        public class TopStack<T> : Stack<T>
        {
            public T Top;

            public TopStack()
            {
                Top = default(T);
            }
            public new void Clear()
            {
                base.Clear();
                Top = default(T);
            }

            public new void Push(T item)
            {
                base.Push(item);
                Top = item;
            }

            public new void Pop()
            {
                base.Pop();
                // Pop on an empty stack throws from the base Stack.
                Top = Count > 0 ? Peek() : default(T);
            }
        }

        public class SingleContext
        {
            public Decorator Decorator;
            public ContentControl Control;
            public void Add(FrameworkElement element)
            {
                if (Decorator != null) Decorator.Child = element;
                else if (Control != null) Control.Content = element;
            }
        }

        public class MultipleContext
        {
            public ItemsControl Control;
            public Panel Panel;
            public double Star;
            public Grid Grid;
            public int Row;
            public int Column;
            public int RowSpan;
            public int ColumnSpan;

            /// <summary>
            /// -1 means no row or column has been chosen yet, and Add then leaves the grid's
            /// default position.
            /// </summary>
            public MultipleContext()
            {
                Row = -1;
                Column = -1;
                RowSpan = 1;
                ColumnSpan = 1;
            }

            public void Add(FrameworkElement element)
            {
                if (Grid != null)
                {
                    Grid.Children.Add(element);
                    if (Row >= 0) Grid.SetRow(element, Row);
                    if (Column >= 0) Grid.SetColumn(element, Column);
                    // Spans of 1 are left unset, since Grid already defaults to 1.
                    if (RowSpan > 1) Grid.SetRowSpan(element, RowSpan);
                    if (ColumnSpan > 1) Grid.SetColumnSpan(element, ColumnSpan);
                }
                else if (Panel != null)
                {
                    Panel.Children.Add(element);
                    if (Star > 0) StarPanel.SetStar(element, Star);
                    Star = 0;
                }
                else
                {
                    // With neither a grid nor a panel set, this is an items control context and
                    // the element becomes an item.
                    Control.Items.Add(element);
                }
            }
            public void CellPosition(int row, int column, int rowspan, int columnspan)
            {
                Row = row;
                Column = column;
                RowSpan = rowspan;
                ColumnSpan = columnspan;

                while (Grid.RowDefinitions.Count < Row + RowSpan) Grid.RowDefinitions.Add(new RowDefinition());
                while (Grid.ColumnDefinitions.Count < Column + ColumnSpan) Grid.ColumnDefinitions.Add(new ColumnDefinition());
            }

            public void Cell(int rowspan, int columnspan)
            {
                // Moves right past the current cell. After Row() the column is -1, so the first
                // Cell() lands at 0, Cell(1, 2) then covers columns 1 and 2, and the Cell() after
                // it lands at 3.
                CellPosition(Row, Column + ColumnSpan, rowspan, columnspan);
            }

            public void NewRow(GridLength height)
            {
                // Column -1 with span 1 adds no column, and the new row gets the given height. The
                // first Row() call moves from -1 to row 0.
                CellPosition(Row + 1, -1, 1, 1);
                Grid.RowDefinitions[Row].Height = height;
            }

            public void Columns(params GridLength[] args)
            {
                // Replaces all existing column definitions with one definition per given width.
                Grid.ColumnDefinitions.Clear();
                foreach (var el in args) Grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = el });
            }
        }

        public class HyperlinkProcess : Hyperlink
        {
            public ProcessStartInfo StartInfo;
            public HyperlinkProcess(ProcessStartInfo startinfo)
            {
                StartInfo = startinfo;
            }
            public HyperlinkProcess(string filename)
            {
                StartInfo = new ProcessStartInfo(filename);
            }

            protected override void OnClick()
            {
                base.OnClick();
                // The base OnClick runs first, then the process starts with StartInfo.
                Process.Start(StartInfo);
            }
        }
    }
}
