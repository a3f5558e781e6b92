/*
 * Shows a list of items as ListBox rows beneath a header panel, drawing each row through a
 * pluggable control that is updated only for changed items. ListBox.ItemsSource is SourceRange,
 * whose Count is kept equal to List.Count, and each row's GridListItemPresenter treats its int
 * DataContext as an index into List. Presenters register with the owning GridList, get their row
 * control through the CreateItemControl event and receive column widths measured from the header
 * children. Callers replace data with SetItems, report changes with MarkItem, MarkBelow or
 * MarkAllItems and then call UpdateItems, after which UpdatePresenters pushes List[index] with a
 * bit mask to the visible rows that need it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.ComponentModel;

namespace EvveVex
{
    public class GridList : ItemsControl
    {
        #region Fields

        public static readonly DependencyProperty ContainerStyleProperty =
            DependencyProperty.Register("ContainerStyle", typeof(Style), typeof(GridList));

        public static readonly DependencyProperty ListBoxContextMenuProperty =
            DependencyProperty.Register("ListBoxContextMenu", typeof(ContextMenu), typeof(GridList));

        public static readonly DependencyProperty CanHorizontallyScrollProperty =
            DependencyProperty.Register("CanHorizontallyScroll", typeof(bool), typeof(GridList));

        #endregion
        #region Template

        /// <summary>
        /// Fallback row control when no CreateItemControl handler supplies one: it shows the item
        /// as Label content and ignores column widths.
        /// </summary>
        [DesignTimeVisible(false)]
        public class LabelItemControl : Label, IItemControl
        {
            public void Update(int mask, object item)
            {
                Content = item;
                ToolTip = DataContext; // just for test
            }
            public void SetWidths(double[] widths)
            {
            }
        }
        /// <summary>
        /// Box handed to CreateItemControl handlers: a handler sets Value, and with several
        /// handlers the last assignment wins.
        /// </summary>
        public class ItemControlValue
        {
            public IItemControl Value;
        }
        /// <summary>
        /// Row control contract: Update gets the item with a bit mask of what changed, -1 meaning
        /// everything; SetWidths gets the header column widths, which are null until the header has
        /// been arranged once.
        /// </summary>
        public interface IItemControl
        {
            void Update(int mask, object item);
            void SetWidths(double[] widths);
        }
        #endregion

        public event Action<ItemControlValue> CreateItemControl;

        public Style ContainerStyle
        {
            get { return (Style)GetValue(ContainerStyleProperty); }
            set { SetValue(ContainerStyleProperty, value); }
        }

        public ContextMenu ListBoxContextMenu
        {
            get { return (ContextMenu)GetValue(ListBoxContextMenuProperty); }
            set { SetValue(ListBoxContextMenuProperty, value); }
        }

        public bool CanHorizontallyScroll
        {
            get { return (bool)GetValue(CanHorizontallyScrollProperty); }
            set { SetValue(CanHorizontallyScrollProperty, value); }
        }

        /// <summary>
        /// Data behind the rows; replaced through SetItems, and read as List[index] when a row is
        /// updated.
        /// </summary>
        private IList List;
        private Common.IntRangeNotifyCollection SourceRange;

        // Widths
        private ScrollViewer ScrollHeader;
        private ScrollViewer ScrollBox;
        private StarPanel HeaderPanel;
        private ListBox ListBox;
        private double[] Widths;
        private List<GridListItemPresenter> Presenters;

        // Changes check
        private int[] UpdateArray;
        /// <summary>
        /// UpdateArray holds one change mask per row of the window from VBegin up to but excluding
        /// VEnd, slot i belonging to item VBegin + i; rows at or above VIndexes are sent a full
        /// update whatever their slot holds.
        /// </summary>
        private int VBegin;
        private int VEnd;
        private int VIndexes; // lower index that have all updates done

        public GridList()
        {
            List = new List<Object>();
            SourceRange = new Common.IntRangeNotifyCollection();
            Presenters = new List<GridListItemPresenter>();
            UpdateArray = new int[0];
            Loaded += GridList_Loaded;
            IsVisibleChanged += GridList_IsVisibleChanged;
            SizeChanged += GridList_SizeChanged;
        }
        void GridList_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Skips changes whose Distance is below 1, so tiny resizes do not queue another check.
            if (e.NewSize.Distance(e.PreviousSize) < 1) return;
            DoCheck();
        }
        void GridList_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Init();
        }
        void GridList_Loaded(object sender, RoutedEventArgs e)
        {
            Init();
        }
        /// <summary>
        /// Runs on Loaded and on every visibility change, so it first unhooks parts found earlier
        /// and then finds them again in the current tree; without the unhooking, handlers would be
        /// attached twice to a part found again.
        /// </summary>
        private void Init()
        {
            // Tag set to the string "Debug" turns on Debug, which presenters copy when they
            // attach.
            Debug = Tag as string == "Debug";
            if (HeaderPanel != null)
            {
                HeaderPanel.AfterArrange -= HeaderPanel_AfterArrange;
                HeaderPanel = null;
            }
            if (ScrollBox != null)
            {
                ScrollBox.ScrollChanged -= ScrollBox_ScrollChanged;
                ScrollBox = null;
            }
            if (ListBox != null)
            {
                ListBox.ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;
                ListBox.SelectionChanged -= ListBox_SelectionChanged;
                ListBox.MouseDoubleClick -= ListBox_MouseDoubleClick;
                ListBox.PreviewTextInput -= ListBox_TextInput;
                ListBox = null;
            }
            if (VisualHelper.FindChild(this, ref ScrollHeader))
            {
                if (VisualHelper.FindChild(ScrollHeader, ref HeaderPanel))
                {
                    HeaderPanel.AfterArrange += HeaderPanel_AfterArrange;
                    // Called straight away so widths exist before the header next arranges.
                    HeaderPanel_AfterArrange();
                }
            }
            if (VisualHelper.FindChild(this, ref ListBox))
            {
                // The ListBox only ever sees SourceRange; the data stays in List.
                ListBox.ItemsSource = SourceRange;
                if (!CanHorizontallyScroll)
                    ScrollViewer.SetHorizontalScrollBarVisibility(ListBox, ScrollBarVisibility.Disabled);
                ListBox.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
                ListBox.SelectionChanged += ListBox_SelectionChanged;
                ListBox.MouseDoubleClick += ListBox_MouseDoubleClick;
                ListBox.PreviewTextInput += ListBox_TextInput;
                if (VisualHelper.FindChild(ListBox, ref ScrollBox))
                {
                    ScrollBox.ScrollChanged += ScrollBox_ScrollChanged;
                }
            }
        }
        private void ListBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.NewSize.Distance(e.PreviousSize) < 1) return;
            DoCheck();
        }
        private void ListBox_TextInput(object sender, TextCompositionEventArgs e)
        {
            if (ListBoxTextInput != null) ListBoxTextInput(this, e);
        }
        public event TextCompositionEventHandler ListBoxTextInput;
        /// <summary>
        /// Raises ListBoxDoubleClick only when the pointer lies inside the selected row's
        /// presenter, so double clicks on scroll bars or empty space below the rows are ignored.
        /// </summary>
        private void ListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ListBox.SelectedIndex < 0) return;
            var pres = GetPresenter(ListBox.SelectedIndex);
            if (pres == null) return;
            var pos = e.GetPosition(pres);
            if (pos.X < 0 || pos.X >= pres.ActualWidth) return;
            if (pos.Y < 0 || pos.Y >= pres.ActualHeight) return;
            if (ListBoxDoubleClick != null) ListBoxDoubleClick(this, e);
        }
        public event MouseButtonEventHandler ListBoxDoubleClick;
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SelectionChanged != null) SelectionChanged(this, e);
        }
        public event SelectionChangedEventHandler SelectionChanged;
        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            // Rows are ready only once containers are generated; this also clears NeedContainer,
            // which UpdateItems sets when the list grows so TryUpdatePresenters waits for the new
            // rows.
            if (ListBox.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated) return;
            UpdatePresenters();
            NeedContainer = false;
        }
        /// <summary>
        /// Updates presenters whose index lies in the window. Example: VBegin 10, VEnd 20, VIndexes
        /// 15 gives arrayBeg 5, so rows 10 to 14 send their stored mask (skipped when 0) and rows
        /// 15 to 19 send -1; each sent slot is cleared and VIndexes becomes 20, marking the whole
        /// window current.
        /// </summary>
        private void UpdatePresenters()
        {
            int index;
            int arrayBeg = VIndexes - VBegin;
            int arrayEnd = VEnd - VBegin;
            foreach (var it in Presenters)
            {
                if (!(it.DataContext is int)) continue;
                index = (int)it.DataContext;
                if (index < 0 || index >= List.Count) continue;
                var even = index - VBegin;
                if (even < 0 || even >= arrayEnd) continue;
                var mask = even < arrayBeg ? UpdateArray[even] : -1;
                if (mask == 0) continue;
                it.Update(mask, List[index]);
                UpdateArray[even] = 0;
            }
            VIndexes = VEnd;
        }
        /// <summary>
        /// Skips while new containers are pending or not generated;
        /// ItemContainerGenerator_StatusChanged runs the update instead.
        /// </summary>
        private void TryUpdatePresenters()
        {
            if (NeedContainer) return;
            if (ListBox.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated) return;
            UpdatePresenters();
        }
        /// <summary>
        /// Column widths are the rendered widths of the header children, in order, pushed to every
        /// registered row.
        /// </summary>
        private void HeaderPanel_AfterArrange()
        {
            var list = new List<double>();
            foreach (UIElement it in HeaderPanel.Children)
            {
                list.Add(it.RenderSize.Width);
            }
            Widths = list.ToArray();
            SetWidths();
        }
        private void SetWidths()
        {
            foreach (var it in Presenters)
            {
                it.SetWidths(Widths);
            }
            DoCheck();
        }
        private void ScrollBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Offsets are cast to int and used as item indexes; the window spans the viewport plus
            // an extra row, so a viewport height of 12.4 gives (int)13.5 = 13 rows from the first
            // visible one.
            var begVis = (int)ScrollBox.VerticalOffset;
            var vpHeig = (int)(ScrollBox.ViewportHeight + 1.1);
            ModifyUpdateArray(begVis, begVis + vpHeig);
            TryUpdatePresenters();
            // Keeps the header's horizontal scroll level with the rows; the 0.1 tolerance avoids
            // scrolling it for rounding noise.
            if (ScrollBox.HorizontalOffset.Distance(ScrollHeader.HorizontalOffset) > 0.1)
                ScrollHeader.ScrollToHorizontalOffset(ScrollBox.HorizontalOffset);
        }
        // Change detection likes the Flow
        private void ModifyUpdateArray(int begin, int end)
        {
            // Rebuilds UpdateArray for a new window: slots for items that were already in the old
            // window keep their masks, and every newly exposed slot gets -1 so it is fully
            // updated. The first loop fills slots before the old window, the second copies the
            // overlap, the third fills the rest; an unchanged window returns early and keeps
            // pending masks.
            end = end.Minv(ListBox.Items.Count);
            begin = begin.Minv(end);
            if (begin == VBegin && end == VEnd) return;
            var narr = new int[end - begin];
            int narri, trg;
            narri = 0;
            trg = VBegin.Minv(end) - begin;
            while (narri < trg)
            {
                narr[narri] = -1;
                ++narri;
            }
            int oldi = 0.Maxv(begin - VBegin);
            var olde = end.Minv(VEnd) - VBegin;
            while (oldi < olde)
            {
                narr[narri] = UpdateArray[oldi];
                ++narri;
                ++oldi;
            }
            trg = end - begin;
            while (narri < trg)
            {
                narr[narri] = -1;
                ++narri;
            }
            UpdateArray = narr;
            VBegin = begin;
            VEnd = end;
        }
        private void ClearUpdateArray()
        {
            UpdateArray = new int[0];
            VBegin = VEnd = VIndexes = 0;
        }
        /// <summary>
        /// Called by a presenter when it gets a visual parent; CreateItemControl handlers choose
        /// the row control, with LabelItemControl as the fallback.
        /// </summary>
        public void CreatePresenter(GridListItemPresenter pr)
        {
            var val = new ItemControlValue();
            if (CreateItemControl != null) CreateItemControl(val);
            pr.Control = val.Value ?? new LabelItemControl();
        }
        /// <summary>
        /// Presenters join on Loaded and leave on Unloaded, so Presenters holds the rows currently
        /// in the tree; a new row gets the current widths at once.
        /// </summary>
        public void AddPresenter(GridListItemPresenter pr)
        {
            Presenters.Add(pr);
            pr.Control.SetWidths(Widths);
        }
        public void RemovePresenter(GridListItemPresenter pr)
        {
            Presenters.Remove(pr);
        }
        private GridListItemPresenter GetPresenter(int index)
        {
            foreach (var it in Presenters)
            {
                if (it.DataContext is int && (int)it.DataContext == index) return it;
            }
            return null;
        }
        public int ItemsCount
        {
            get { return List.Count; }
        }
        public int SelectedIndex
        {
            // Returns -1 before load even if an index was set.
            get { return IsLoaded ? ListBox.SelectedIndex : -1; }
            set
            {
                if (ListBox != null) ListBox.SelectedIndex = value;
            }
        }
        /// <summary>
        /// Reads the start of the tracked window as of the last ScrollChanged; the setter only
        /// scrolls and lets that event move the window.
        /// </summary>
        public int TopVisible
        {
            get { return VBegin; }
            set { ScrollBox.ScrollToVerticalOffset(value); }
        }
        /// <summary>
        /// Scrolls as little as needed: with offset 10 and viewport 5 showing items 10 to 14, index
        /// 20 scrolls to 16 so it becomes the last row, and index 4 scrolls to 4 so it becomes the
        /// first.
        /// </summary>
        public void ViewItem(int index)
        {
            if (!IsLoaded) return;
            var begVis = (int)ScrollBox.VerticalOffset;
            var vpHeig = (int)ScrollBox.ViewportHeight;
            if (index < begVis) ScrollBox.ScrollToVerticalOffset(index);
            else if (index >= begVis + vpHeig - 1) ScrollBox.ScrollToVerticalOffset(index - vpHeig + 1);
        }
        public void SetItems(IList list)
        {
            List = list;
            // Zeroing VIndexes makes every visible row take a full update from the new list.
            VIndexes = 0;
            UpdateItems();
        }
        public void ClearItems()
        {
            SetItems(new List<Object>());
        }
        /// <summary>
        /// Lowers VIndexes so the next update refreshes every visible row from index on; it never
        /// raises it.
        /// </summary>
        public void MarkBelow(int index)
        {
            VIndexes = VIndexes.Minv(index);
        }
        public void MarkItem(int index, int mask = -1)
        {
            // Marks outside the window are dropped; rows scrolled into view later get -1 from
            // ModifyUpdateArray anyway.
            if (index < VBegin) return;
            if (index >= VEnd) return;
            // Masks accumulate by OR until UpdatePresenters sends and clears them.
            UpdateArray[index - VBegin] |= mask;
        }
        public void MarkAllItems()
        {
            VIndexes = 0;
        }
        bool NeedContainer;
        public void UpdateItems()
        {
            // Only growth has to wait for newly generated containers.
            if (List.Count > SourceRange.Count) NeedContainer = true;
            SourceRange.Count = List.Count;
            // Before load only the count is stored; nothing is updated or checked.
            if (!IsLoaded) return;
            TryAndCheck();
        }
        private void TryAndCheck()
        {
            TryUpdatePresenters();
            DoCheck();
        }
        private void CheckOffset()
        {
            // Scrolls back when the offset points past the last full page, for example offset 45
            // with 50 items and a viewport of 10, since 45 exceeds 40.
            double vis = (int)ScrollBox.VerticalOffset;
            double vhe = (int)ScrollBox.ViewportHeight;
            double cnt = ListBox.Items.Count;
            if (vis > cnt - vhe) ScrollBox.ScrollToVerticalOffset((cnt - vhe).Maxv(0));
        }
        /// <summary>
        /// Hands Check to AppTimer.DoOnce; Check hands itself over again while
        /// VisualHelper.CheckArrange reports true, and only then corrects the offset.
        /// </summary>
        public void DoCheck()
        {
            AppTimer.DoOnce(Check);
        }
        private void Check()
        {
            if (VisualHelper.CheckArrange(this)) AppTimer.DoOnce(Check);
            else CheckOffset();
        }
        /// <summary>
        /// Focuses the ListBoxItem that holds the row's presenter; does nothing if no registered
        /// presenter shows that index.
        /// </summary>
        public void FocusItem(int index)
        {
            var pres = GetPresenter(index);
            if (pres == null) return;
            ListBoxItem item = null;
            if (!VisualHelper.FindParent(pres, ref item)) return;
            item.Focus();
        }
        public bool Debug;
    }
    /// <summary>
    /// Sits inside each ListBox row and links it to the GridList above it, hosting the row control
    /// as Child and forwarding Update and SetWidths to it.
    /// </summary>
    public class GridListItemPresenter : Decorator
    {
        private GridList List;
        public GridList.IItemControl Control;
        bool Debug;

        public GridListItemPresenter()
        {
            Loaded += GridListItemPresenter_Loaded;
            Unloaded += GridListItemPresenter_Unloaded;
        }
        void GridListItemPresenter_Loaded(object sender, RoutedEventArgs e)
        {
            List.AddPresenter(this);
        }
        void GridListItemPresenter_Unloaded(object sender, RoutedEventArgs e)
        {
            List.RemovePresenter(this);
        }
        /// <summary>
        /// When placed in a row it stores itself in the ListBoxItem's Tag, finds the GridList
        /// ancestor and asks it for a row control; this runs before Loaded, which uses List to
        /// register. The control must be a UIElement to become Child.
        /// </summary>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            ListBoxItem item = null;
            if (!VisualHelper.FindParent(this, ref item)) return;
            item.Tag = this;
            if (!VisualHelper.FindParent(item, ref List)) return;
            Debug = List.Debug;
            List.CreatePresenter(this);
            Child = (UIElement)Control;
        }
        public void Update(int mask, object item)
        {
            if (Control != null) Control.Update(mask, item);
        }
        public void SetWidths(double[] widths)
        {
            if (Control != null) Control.SetWidths(widths);
        }
    }
}
