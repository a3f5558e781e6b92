/*
 * Owns the list of capture panels and lays them out in a grid of ColumnCount equal star columns,
 * filled row by row, with splitters between rows and between columns. Adding, removing, loading
 * and changing the column count all end in UpdateMainGrid, which rebuilds the grid from the list;
 * all of them except the column setter also mark the main window modified. The selected panel is
 * held in a dependency property whose change callback moves the highlight, and alias and queue
 * lookups serve the configuration dialog. Load and Save use a ColumnCount attribute and one
 * CaptureCtrl element per panel, in list order.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Xml;

namespace ZendeTia.Controls
{
    /// <summary>
    /// Interaction logic for CaptureControlMgr.xaml
    /// </summary>
    public partial class CaptureControlMgr : UserControl, IStorable
    {
        /// <summary>
        /// Mirrors _captureCtrlLst.Count so it can be bound; the public getter has no setter, and
        /// the value is written with SetValue after each change to the list.
        /// </summary>
        public static readonly DependencyProperty CaptureCountProperty = DependencyProperty.Register(
            "CaptureCount", typeof(Int32), typeof(CaptureControlMgr), new PropertyMetadata(0));
        public int CaptureCount
        {
            get { return (int)GetValue(CaptureCountProperty); }
        }

        /// <summary>
        /// Number of grid columns, default 1. Setting it through the property rebuilds the grid at
        /// once; UpdateMainGrid divides by it, so it has to be at least 1 while there are panels.
        /// </summary>
        public static readonly DependencyProperty ColumnCountProperty = DependencyProperty.Register(
            "ColumnCount", typeof(Int32), typeof(CaptureControlMgr), new PropertyMetadata(1));
        public int ColumnCount
        {
            get { return (int)GetValue(ColumnCountProperty); }
            set
            {
                SetValue(ColumnCountProperty, value); 
                UpdateMainGrid();
            }
        }

        public static readonly DependencyProperty SelectedCaptureCtrlProperty = DependencyProperty.Register(
            "SelectedCaptureCtrl", typeof(CaptureCtrl), typeof(CaptureControlMgr), new PropertyMetadata(null, OnSelectedCaptureCtrlChanged));
        /// <summary>
        /// Moves the highlight: the old panel's border is cleared and the new one's set. Setting
        /// null clears only the old one, and assigning the panel that is already selected raises no
        /// change.
        /// </summary>
        private static void OnSelectedCaptureCtrlChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            CaptureControlMgr ctrlMgr = target as CaptureControlMgr;
            if (ctrlMgr != null)
            {
                CaptureCtrl newSelectedCtrl = e.NewValue as CaptureCtrl;
                CaptureCtrl oldSelectedCtrl = e.OldValue as CaptureCtrl;

                if (oldSelectedCtrl != null)
                    oldSelectedCtrl.SetSelection(false);

                if (newSelectedCtrl != null)
                    newSelectedCtrl.SetSelection(true);                
            }
        }
        public CaptureCtrl SelectedCaptureCtrl
        {
            get { return (CaptureCtrl)GetValue(SelectedCaptureCtrlProperty); }
            set { SetValue(SelectedCaptureCtrlProperty, value); }
        }

        public Grid MainGrid
        {
            get { return _mainGrid; }
        }

        /// <summary>
        /// The order of this list is the order in which panels fill the grid, left to right then
        /// top to bottom, and the order they are saved and loaded.
        /// </summary>
        private List<CaptureCtrl> _captureCtrlLst = new List<CaptureCtrl>();
        /// <summary>
        /// Exposed through MainGrid so the host can place it; it stretches to fill the space it is
        /// given.
        /// </summary>
        Grid _mainGrid = new Grid();

        public CaptureControlMgr()
        {
            InitializeComponent();

            Focusable = true;

            if (_mainGrid != null)
            {
                _mainGrid.HorizontalAlignment = HorizontalAlignment.Stretch;
                _mainGrid.VerticalAlignment = VerticalAlignment.Stretch;                
            }
        }

        /// <summary>
        /// Returns the CaptureInfo of the first panel whose alias equals the given one by a
        /// case-sensitive comparison, or null; panels without a communicator are skipped.
        /// FindCaptureByQueue works the same way on QueueName.
        /// </summary>
        public CaptureInfo FindCaptureByAlias(string alias)
        {
            foreach (CaptureCtrl captureCtrl in _captureCtrlLst)
            {
                if (captureCtrl.CaptureCommunicator != null
                    && string.Compare(captureCtrl.CaptureCommunicator.CaptureInfo.Alias, alias) == 0)
                    return captureCtrl.CaptureCommunicator.CaptureInfo;
            }

            return null;
        }

        public CaptureInfo FindCaptureByQueue(string queue)
        {
            foreach (CaptureCtrl captureCtrl in _captureCtrlLst)
            {
                if (captureCtrl.CaptureCommunicator != null
                    && string.Compare(captureCtrl.CaptureCommunicator.CaptureInfo.QueueName, queue) == 0)
                    return captureCtrl.CaptureCommunicator.CaptureInfo;
            }

            return null;
        }

        /// <summary>
        /// A panel whose Initialize returns false is dropped before the list is touched, and an
        /// exception from Initialize reaches the caller at the same point. Once a panel is added,
        /// the first panel ever becomes the selection, every weight is reset to 1 so all rows get
        /// equal height, and the grid is rebuilt.
        /// </summary>
        public bool AddCaptureCtrl(CaptureInfo captureInfo)
        {
            CaptureCtrl newCaptureCtrl = new CaptureCtrl();

            if (!newCaptureCtrl.Initialize(captureInfo))
                return false;
      
            _captureCtrlLst.Add(newCaptureCtrl);
            SetValue(CaptureCountProperty, _captureCtrlLst.Count);

            // select first capture
            if (SelectedCaptureCtrl == null)
                SelectedCaptureCtrl = newCaptureCtrl;

            newCaptureCtrl.CaptureCtrlMgr = this;

            // trigger adding into grid
            SetEqualProportions();
            UpdateMainGrid();

            var mainWnd = Application.Current.MainWindow as MainWindow;
            if (mainWnd != null)
                mainWnd.Modified = true;

            return true;
        }

        /// <summary>
        /// Order matters: the panel is disconnected, then deinitialised, then removed, and only
        /// then is the selection cleared, which through OnSelectedCaptureCtrlChanged removes its
        /// highlight. Nothing happens when no panel is selected, and afterwards no panel is
        /// selected.
        /// </summary>
        public void RemoveSelectedCaptureCtrl()
        {
            if (SelectedCaptureCtrl != null)
            {
                // stop captures
                SelectedCaptureCtrl.Disconnect();

                // deinitialize objects
                SelectedCaptureCtrl.Deinitialize();

                // remove control from list
                _captureCtrlLst.Remove(SelectedCaptureCtrl);

                // update number of captures
                SetValue(CaptureCountProperty, _captureCtrlLst.Count);

                SelectedCaptureCtrl = null;

                UpdateMainGrid();

                var mainWnd = Application.Current.MainWindow as MainWindow;
                if (mainWnd != null)
                    mainWnd.Modified = true;
            }
        }

        /// <summary>
        /// Disconnects and deinitialises each panel before the list is cleared; Load uses it before
        /// reading new panels and again when reading fails.
        /// </summary>
        public void RemoveAllCaptureCtrls()
        {
            foreach (CaptureCtrl captureCtrl in _captureCtrlLst)
            {
                // stop captures
                captureCtrl.Disconnect();

                // deinitiate objects
                captureCtrl.Deinitialize();
            }

            _captureCtrlLst.Clear();
            SetValue(CaptureCountProperty, _captureCtrlLst.Count);
            SelectedCaptureCtrl = null;
            UpdateMainGrid();

            var mainWnd = Application.Current.MainWindow as MainWindow;
            if (mainWnd != null)
                mainWnd.Modified = true;
        }

        /// <summary>
        /// Connect is called on each panel in list order, whatever the previous panel's call
        /// returned.
        /// </summary>
        public void RunAllCaptures()
        {
            foreach(CaptureCtrl ctrl in _captureCtrlLst)
            {
                ctrl.Connect();
            }
        }

        public void StopAllCaptures()
        {
            foreach (CaptureCtrl ctrl in _captureCtrlLst)
            {
                ctrl.Disconnect();
            }
        }

        /// <summary>
        /// Rebuilds the grid from scratch: definitions and children are cleared first, which also
        /// detaches every panel so it can be added again. Columns are created even with no panels,
        /// and a new row starts whenever count is a multiple of ColumnCount. With 5 panels and 2
        /// columns, rows start at counts 0, 2 and 4, giving cells (0,0), (0,1), (1,0), (1,1) and
        /// (2,0).
        /// </summary>
        public void UpdateMainGrid()
        {
            // cleaning
            _mainGrid.RowDefinitions.Clear();
            _mainGrid.ColumnDefinitions.Clear();
            _mainGrid.Children.Clear();

            // determine numbers of rows and columns
            // calculate width and height with equal proportions 
            // create row definitions
            int row = -1, count = 0;
            
            // create column definitions
            for (int i = 0; i < ColumnCount; i++)
            {                
                ColumnDefinition columnDefinition = new ColumnDefinition();
                _mainGrid.ColumnDefinitions.Add(columnDefinition);
                columnDefinition.Width = new GridLength(1, GridUnitType.Star);
            }

            if (_captureCtrlLst.Count > 0)
            {
                RowDefinition rowDefinition;
                // distribute captures
                foreach (CaptureCtrl captureCtrl in _captureCtrlLst)
                {               
                    if (count % ColumnCount == 0)
                    {                        
                        rowDefinition = new RowDefinition();
                        _mainGrid.RowDefinitions.Add(rowDefinition);
                        // A row's star height comes from the first panel placed in it; the other
                        // panels in that row do not affect it.
                        rowDefinition.Height = new GridLength(captureCtrl.ProportionSize, GridUnitType.Star);
                        ++row;
                    }

                    Grid.SetRow(captureCtrl, row);
                    Grid.SetColumn(captureCtrl, count % ColumnCount);
                    ++count;

                    _mainGrid.Children.Add(captureCtrl);
                }

                // add vertical grid splitters
                for (int i = 0; i < _mainGrid.RowDefinitions.Count - 1; ++i)
                {
                    // One splitter per boundary between rows, so 3 rows give 2 splitters, at the
                    // bottom of rows 0 and 1 and spanning every column; they are added after the
                    // panels so they draw above them.
                    GridSplitter vertSplitter = new GridSplitter();
                    vertSplitter.DragDelta += new System.Windows.Controls.Primitives.DragDeltaEventHandler(OnSplitterDragDelta);
                    vertSplitter.Focusable = false;
                    vertSplitter.Height = 2;
                    vertSplitter.ShowsPreview = true;
                    vertSplitter.VerticalAlignment = VerticalAlignment.Bottom;
                    vertSplitter.HorizontalAlignment = HorizontalAlignment.Stretch;
                    vertSplitter.ResizeDirection = GridResizeDirection.Rows;
                    vertSplitter.Background = SystemColors.ControlDarkBrush;

                    Grid.SetRow(vertSplitter, i);
                    Grid.SetColumnSpan(vertSplitter, _mainGrid.ColumnDefinitions.Count);

                    _mainGrid.Children.Add(vertSplitter);
                }

                // add horizontal grid splitters
                for (int i = 0; i < _mainGrid.ColumnDefinitions.Count - 1; ++i)
                {
                    // Likewise one splitter per boundary between columns, on the right edge of
                    // each column except the last, spanning every row.
                    GridSplitter horSplitter = new GridSplitter();
                    horSplitter.DragDelta += new System.Windows.Controls.Primitives.DragDeltaEventHandler(OnSplitterDragDelta);
                    horSplitter.Focusable = false;
                    horSplitter.Width = 2;
                    horSplitter.ShowsPreview = true;
                    horSplitter.VerticalAlignment = VerticalAlignment.Stretch;
                    horSplitter.HorizontalAlignment = HorizontalAlignment.Right;
                    horSplitter.ResizeDirection = GridResizeDirection.Columns;
                    horSplitter.Background = SystemColors.ControlDarkBrush;

                    Grid.SetColumn(horSplitter, i);
                    Grid.SetRowSpan(horSplitter, _mainGrid.RowDefinitions.Count);

                    _mainGrid.Children.Add(horSplitter);
                }
            }
        }

        /// <summary>
        /// Sets every panel's row weight back to 1, replacing any weights read by Load.
        /// </summary>
        private void SetEqualProportions()
        {
            foreach (CaptureCtrl captureCtrl in _captureCtrlLst)
            {
                captureCtrl.ProportionSize = 1.0;
            }                       
        }

        /// <summary>
        /// Attached to every splitter but has no body; the dragging itself is done by GridSplitter.
        /// </summary>
        private void OnSplitterDragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
        }



        /// <summary>
        /// Returns false for a null element before any panel is removed. Otherwise the existing
        /// panels are removed first, one panel is built for each CaptureCtrl element found anywhere
        /// below currElement, in document order, and the first becomes selected. Any exception
        /// while reading shows its message, removes whatever was built and returns false.
        /// </summary>
        public bool Load(XmlElement currElement)
        {
            if (currElement == null)
            {
                return false;
            }

            RemoveAllCaptureCtrls();

            XmlNodeList ctrlNodeList;
            CaptureCtrl captureCtrl;

            try
            {
                // load individual capture state
                ctrlNodeList = currElement.GetElementsByTagName("CaptureCtrl");
                                
                foreach(XmlElement ctrlNode in ctrlNodeList)
                {
                    captureCtrl = new CaptureCtrl();
                    // The manager is set before Load so the panel is already linked to it for
                    // selection clicks.
                    captureCtrl.CaptureCtrlMgr = this;        
                    captureCtrl.Load(ctrlNode);

                    _captureCtrlLst.Add(captureCtrl);
                    SetValue(CaptureCountProperty, _captureCtrlLst.Count);
                }

                if (_captureCtrlLst.Count > 0)
                    SelectedCaptureCtrl = _captureCtrlLst[0];
            }
            catch(Exception exc)
            {
                MessageBox.Show(exc.Message, Application.Current.MainWindow.Title, MessageBoxButton.OK, MessageBoxImage.Hand);

                RemoveAllCaptureCtrls();
                
                return false;
            }

            // load column count
            try
            {
                // A missing or non-numeric attribute makes int.Parse throw, and the catch falls
                // back to one column; either assignment already rebuilds the grid through the
                // setter.
                ColumnCount = int.Parse(currElement.GetAttribute("ColumnCount"));
            }
            catch
            {
                ColumnCount = 1;
            }
            
            UpdateMainGrid();

            var mainWnd = Application.Current.MainWindow as MainWindow;
            if (mainWnd != null)
                mainWnd.Modified = true;
        
            return true;
        }

        /// <summary>
        /// Writes the column count as an attribute and appends one CaptureCtrl child per panel, in
        /// list order, which is the form Load reads back; null arguments throw
        /// ArgumentNullException.
        /// </summary>
        public void Save(XmlElement currElement, XmlDocument doc)
        {
            if (currElement == null || doc == null)
                throw new ArgumentNullException();

            // save column count
            currElement.SetAttribute("ColumnCount", ColumnCount.ToString());
      
            // save individual capture state
            XmlElement ctrlElement;
            foreach (CaptureCtrl captureCtrl in _captureCtrlLst)
            {
                ctrlElement = doc.CreateElement("CaptureCtrl");

                captureCtrl.Save(ctrlElement, doc);

                currElement.AppendChild(ctrlElement);
            }
        }
    }

    /// <summary>
    /// Inverts a bool in both directions; null gives false, and a value that is not a bool throws
    /// on the cast.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(bool))]
    public class BoolNegConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return false;

            bool boolValue = (bool)value;
            return !boolValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return false;

            bool boolValue = (bool)value;
            return !boolValue;
        }
    }
}
