/*
 * Handles dragging file rows onto collection grids and playout buttons, fills collection rows with
 * media details on a worker thread, drives the frame-by-frame file preview and writes the
 * diagnostic log. A drag begins when a row's left-button-down stores it in DraggedItem and starts
 * MouseTimer. Mouse moves keep a floating text window beside the cursor. Releasing the button
 * either gives the file to the button under the cursor or, over a collection row, inserts it
 * there. Each row keeps its full path in ToolTip, which is the key for duplicate checks, drags and
 * media inquiry. BackgroundCollectionUpdating then stores a clRowOfCollection in each row's Tag,
 * visible rows first. The preview runs from ShowFilePreview, which limits how often playback
 * starts, through VideoTimer_PreviewFile_Tick, which pulls frames and passes them to
 * DrawPreviewFrame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;

using System.Windows;
using System.Windows.Media;

using FDToolkit.Properties;

using MovieListLibraryLib;

using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Controls;
using System.Diagnostics;

using SLTMPlaybackLib;

using SLRegServiceLib;

using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Windows.Interop;
using System.Collections;
using MivaRia;
using System.Diagnostics.CodeAnalysis;

using SLSubsystem;

using EvveVex;

namespace FDToolkit
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Drag and drop

        private void cg_Collection_DragOver(CustomGrid.stRow Row, DragEventArgs e)
        {
            // Starts from None so that any data that is not a file list is refused, as is a single
            // folder.
            e.Effects = DragDropEffects.None;

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] Files = e.Data.GetData(DataFormats.FileDrop) as string[];
                if (Files != null)
                {
                    // Several files get every effect, including Scroll. A single file that is not
                    // a folder gets Move and Link. A single folder keeps None.
                    if (Files.Length > 1)
                        e.Effects = DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link | DragDropEffects.Scroll;
                    else if (Files.Length > 0)
                    {
                        if (!Directory.Exists(Files[0]))
                            e.Effects = DragDropEffects.Move | DragDropEffects.Link;
                    }
                }
            }
            // Marked handled even when refused, so the grid's default drag handling does not
            // override the chosen effects.
            e.Handled = true;
        }

        private void tv_FileListItem_MouseMove(object sender, RoutedEventArgs e)
        {
            MouseEventArgs me = (MouseEventArgs)e;
            // Only a move with the left button held continues a drag, and only once a mouse-down
            // has stored a source in DraggedItem.
            if (me.LeftButton == MouseButtonState.Released)
                return;
            if (DraggedItem.sender == null)
                return;

            // The floating window shows the dragged row's full path. Starting MouseTimer keeps the
            // window following the cursor through OnMouseTimedEvent when no row gets move events.
            DraggedItem.ShowDragWindow(this, (DraggedItem.sender as CustomGrid.stRow).ToolTip.ToString());
            MouseTimer.Start();
        }

        private void OnMouseTimedEvent(object source, EventArgs e)
        {
            // Passes a null event, so this method and anything it calls must work without event
            // data. It reads the live Mouse state instead.
            MainWin_PreviewMouseMove(source, null);
        }

        public void MainWin_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // A released button ends the drag. This is checked from the static Mouse state,
            // because a timer call has no event arguments.
            if (Mouse.LeftButton == MouseButtonState.Released)
            {
                if (DraggedItem.sender == null)
                    return;

                MouseTimer.Stop();

                // Passing the window as sender makes button_MouseUp hit-test every playout button
                // to find the drop target.
                if (IsPointOverElement(gr_ButtonPanel, null))
                    button_MouseUp(this, e);

                if (DraggedItem.w_DragTextWindow != null)
                    DraggedItem.w_DragTextWindow.Hide();

                // Clearing the source ends the drag, so later timer ticks and mouse-enter handlers
                // do nothing.
                DraggedItem.sender = null;
            }
            else
            {
                // The window is shown only after the cursor has left the point of the mouse-down,
                // so a plain click on a row shows no drag text.
                if (DraggedItem.sender is CustomGrid.stRow && DraggedItem.StartPoint != Mouse.GetPosition(this))
                {
                    bool NeedShow = false;
                    // Shows the window if it was never created or was hidden at the end of an
                    // earlier drag.
                    if (DraggedItem.w_DragTextWindow == null)
                        NeedShow = true;
                    else if (!DraggedItem.w_DragTextWindow.IsVisible)
                        NeedShow = true;

                    if (NeedShow)
                    {
                        string Text = (DraggedItem.sender as CustomGrid.stRow).ToolTip.ToString();
                        DraggedItem.ShowDragWindow(this, Text);
                    }
                }
                // Keeps the drag window 3 pixels right of and below the cursor, in screen
                // coordinates.
                w_DragTextWindow.Left = PointToScreen(Mouse.GetPosition(this)).X + 3;
                w_DragTextWindow.Top = PointToScreen(Mouse.GetPosition(this)).Y + 3;
            }
        }

        #endregion

        #region Support functions

        #region Отладки

        public static void Trace(DbgType dbgType, string Text, int StackHistory = 1, params object[] list)
        {
            // DbgType is used as a bit mask: a message is written only if one of its bits is also
            // set in DefaultDebugTypes. A null Text is dropped as well.
            if ((dbgType & DefaultDebugTypes) == 0 || Text == null)
                return;

            // The log is opened lazily on the first message that passes the filter, and it stays
            // open for the rest of the session.
            if (LogFile == null)
            {
                SLDefaultDirectories DefDirs = new SLDefaultDirectories();
                string LogDir = "C:\\FDMixer\\";
                try
                {
                    LogDir = DefDirs.GetSettingsDirectory() + "\\FDMixer\\";
                }
                catch
                {
                    // Creates the default log directory only when the settings directory cannot be
                    // read.
                    DirectoryInfo di = new DirectoryInfo(LogDir);
                    di.Create();
                }

                string LogName = "FDMixer_" + SessionName + ".log";
                LogFile = new FileInfo(LogDir + LogName);
                try
                {
                    // If the file cannot be opened for appending, LoggingUnavailable turns off
                    // file output for the session, but messages still go to DefTrace.
                    LogWrite = LogFile.AppendText();
                }
                catch
                {
                    LoggingUnavailable = true;
                }

                if (!LoggingUnavailable)
                    LogWrite.WriteLine("\nNew Session started\n");
            }

            DateTime now = DateTime.Now;
            // The prefix has minutes, seconds and milliseconds with no padding, so 7 seconds and
            // 42 ms past minute 5 gives "5:7.42 <Timer> ".
            string s = String.Format("{0}:{1}.{2} <{3}> ", now.Minute, now.Second, now.Millisecond, dbgType.ToString());

            string Stack = "";
            // Walks the caller frames from the oldest to the nearest. With StackHistory 2 the
            // suffix is " [Outer.A => Inner.B]", where B called Trace. With StackHistory 1 it
            // names only the direct caller.
            for (int i = StackHistory; i > 0; i--)
            {
                System.Reflection.MethodBase mb = new StackFrame(i).GetMethod();
                Stack += mb.DeclaringType.Name + "." + mb.Name;
                if (i > 1)
                    Stack += " => ";
            }
            if (Stack != "")
                Stack = " [" + Stack + "]";

            // Null arguments are replaced in the caller's array so String.Format shows "Null" for
            // them. Text is a format string only when arguments are given.
            for (int i = 0; i < list.Length; i++)
            {
                if (list[i] == null)
                    list[i] = "Null";
            }

            // With no arguments, Text is written as it stands, so braces in a plain message need
            // no escaping.
            s = s + (list.Length > 0 ? String.Format(Text, list) : Text) + Stack;

            DefTrace.WriteLine("<FDMixer>" + s);

            if (!LoggingUnavailable)
            {
                LogWrite.WriteLine(s);
                // Flushes after each line so the log stays complete if the process ends abruptly.
                LogWrite.Flush();
            }
        }

        #endregion

        #endregion

        #region Collection

        private void RefreshCollection(CustomGrid CG, CustomGrid.stRow RowToUpdate, clMovieFile MovieForInqiure)
        {
            // Builds a new row record on every refresh. Only the In and Out marks are carried over
            // from the row's earlier Tag.
            clRowOfCollection RowInfo = new clRowOfCollection(0d, 0d);

            if (RowToUpdate != null && RowToUpdate.Tag is clRowOfCollection)
            {
                clRowOfCollection OldInfo = RowToUpdate.Tag as clRowOfCollection;
                RowInfo.Marks = OldInfo.Marks;
            }

            RowInfo.sFullName = RowToUpdate.ToolTip.ToString();
            FileInfo fi = new FileInfo(RowInfo.sFullName);
            RowInfo.sFileName = Path.GetFileNameWithoutExtension(fi.Name);

            TransString[] FileString = null;

            // If the file cannot be opened, the grid line is left unchanged, but the row is still
            // marked as inquired below. This keeps the background loop from retrying it forever.
            if (MovieForInqiure.Init(RowInfo.sFullName, null, false))
            {
                RowInfo.sFourCC = clMovieFile.FourCC_to_String(MovieForInqiure.m_Movie_Info._srcFOURCC);
                // Replaces control characters and anything above 127 with spaces, so a FourCC read
                // from raw bytes stays printable.
                for (int i = 0; i < RowInfo.sFourCC.Length; i++)
                {
                    char c = RowInfo.sFourCC[i];
                    if (c < ' ' || c > 127)
                        RowInfo.sFourCC = RowInfo.sFourCC.Replace(c, ' ');
                }

                RowInfo.sFrameSize = MovieForInqiure.m_Movie_Info._srcCX.ToString() + "x" + MovieForInqiure.m_Movie_Info._srcCY.ToString();
                // The frame rate is truncated, not rounded: 29.97 is shown as "29".
                RowInfo.sFrameRate = ((int)MovieForInqiure.m_Movie_Info._srcFrameRate).ToString();

                double Duration = MovieForInqiure.m_Movie_Info._fullDuration;
                // An Out mark of zero means no end mark, so it defaults to the full duration. The
                // Out column then shows the whole length.
                if (RowInfo.Marks.Out == 0)
                    RowInfo.Marks.Out = Duration;

                RowInfo.sDuration = DurationToString(Duration);
                RowInfo.sAspectRatio = MovieForInqiure.m_Movie_Info._srcAspectRatioX.ToString() + ":" + MovieForInqiure.m_Movie_Info._srcAspectRatioY.ToString();
                RowInfo.sAudioChannels = MovieForInqiure.m_Movie_Info._srcAudioChannels.ToString();

                RowInfo.sType = "";
                switch (MovieForInqiure.m_Movie_Info._type)
                {
                    case SLTMMovieType.MT_IMAGE:
                        RowInfo.sType = ts_Image.Translation;
                        // Still images have no duration, rate, aspect or audio, so those cells are
                        // blanked. Types not listed keep an empty type cell.
                        RowInfo.sAspectRatio = RowInfo.sDuration = RowInfo.sFrameRate = RowInfo.sAudioChannels = "";
                        break;
                    case SLTMMovieType.MT_AVI:
                        RowInfo.sType = "AVI";
                        break;
                    case SLTMMovieType.MT_MPEG2:
                        RowInfo.sType = "MPEG2";
                        break;
                    case SLTMMovieType.MT_ASF:
                        RowInfo.sType = "ASF";
                        break;
                    case SLTMMovieType.MT_QT:
                        RowInfo.sType = "QT";
                        break;
                    case SLTMMovieType.MT_MXF:
                        RowInfo.sType = "Mxf";
                        break;
                }

                // The twelve cells follow the collection column order: name, type, size, FourCC,
                // rate, duration, In, Out, aspect, audio, file size, date. AddFileToCustomGrid
                // gives columns 10 and 11 the FileSize and Date types to match.
                FileString = new TransString[]
                {
                    (TransString)RowInfo.sFileName,
                    (TransString)RowInfo.sType,
                    (TransString)RowInfo.sFrameSize,
                    (TransString)RowInfo.sFourCC,
                    (TransString)RowInfo.sFrameRate,
                    (TransString)RowInfo.sDuration,
                    (TransString)DurationToString(RowInfo.Marks.In),
                    (TransString)DurationToString(RowInfo.Marks.Out),
                    (TransString)RowInfo.sAspectRatio,
                    (TransString)RowInfo.sAudioChannels,
                    GetLengthStr(fi),
                    (TransString)Convert.ToString(fi.LastWriteTime, CultureInfo.InstalledUICulture)
                };
            }

            if (FileString != null)
                Application.Current.Dispatcher.BeginInvoke(new Action(() => CG.UpdateLine(RowToUpdate, FileString)));

            RowInfo.IsGotInfo = true;
            RowInfo.RowNum = RowToUpdate.RowNum;
            RowToUpdate.Tag = RowInfo;
        }

        public static string DurationToString(double Duration)
        {
            TimeSpan ts = TimeSpan.FromSeconds(Duration);
            // Only the Hours part of the TimeSpan is shown, so whole days drop out. 3725.5 seconds
            // gives "1:02:05.50", and 90000 seconds gives "1:00:00.00". Milliseconds are cut to
            // hundredths.
            return String.Format("{0}:{1, 2:d2}:{2, 2:d2}.{3, 2:d2}", ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds / 10);
        }

        private TransString GetLengthStr(FileInfo fi)
        {
            long Length = fi.Length;

            // The limits are strict and the division is integer. 1048576 bytes shows as "1024" Kb,
            // 3500000 as "3" Mb, and 1024 bytes or fewer as a bare number with no unit.
            if (Length > 1048576)
                return TransString.ConCat(new TransString[] { (TransString)(Length / 1048576).ToString(), (TransString)" ", ts_Mb });
            else if (Length > 1024)
                return TransString.ConCat(new TransString[] { (TransString)(Length / 1024).ToString(), (TransString)" ", ts_Kb });
            else
                return (TransString)Length.ToString();
        }

        private CustomGrid.stRow FindRowToUpdate(CustomGrid CG, int StartRow, int EndRow)
        {
            for (int i = StartRow; i <= EndRow; i++)
            {
                // A row needs inquiry if it has no Tag yet or its record has not been filled. The
                // first such row in the inclusive range is returned.
                if (CG.Rows[i].Tag == null || !(CG.Rows[i].Tag as clRowOfCollection).IsGotInfo)
                    return CG.Rows[i];
            }
            return null;
        }

        private void BackgroundCollectionUpdating(object Obj)
        {
            int FirstRow, LastRow;
            CustomGrid.stRow Row = null;
            CustomGrid CG = ((stObjToBackground)Obj).CG;
            // One movie inquiry object is reused for every row this worker refreshes.
            clMovieFile MovieForInqiure = new clMovieFile(this);

            CG.ArrangeColsAndRows(false);

            while (true)
            {
                // The visible range is read again on each pass, so rows the user scrolls to are
                // filled before rows that are off screen.
                CG.GetShownRange(out FirstRow, out LastRow);

                if (Obj != null)
                {
                    // The requested start row only affects the first pass. Afterwards Obj is null,
                    // and only the visible range is used.
                    FirstRow = ((stObjToBackground)Obj).StartRow;
                    Obj = null;
                }

                if (FirstRow < 0)
                    FirstRow = 0;
                // A last row of 0 is taken to mean no range is known, so the whole grid is
                // searched.
                if (LastRow == 0)
                    LastRow = CG.Rows.Count - 1;

                Row = FindRowToUpdate(CG, FirstRow, LastRow);
                if (Row == null)
                    Row = FindRowToUpdate(CG, 0, CG.Rows.Count - 1);
                if (Row == null)
                    return;

                RefreshCollection(CG, Row, MovieForInqiure);
            }
        }

        public void StartUpdatingCollectionView(CustomGrid CG = null, int StartRow = -1)
        {
            if (CG == null)
                CG = ViewPanels.CurrentPG.CG;

            // Each call queues its own worker. Two workers can therefore work on the same grid at
            // once, and each stops when it finds no row left.
            ThreadPool.QueueUserWorkItem(new WaitCallback(BackgroundCollectionUpdating), new stObjToBackground(CG, StartRow));
        }

        public CustomGrid.stRow AddFileToCustomGrid(CustomGrid cg, string FullPath, int index = -1)
        {
            // An empty path becomes a null FileInfo with index -1. That only sets up the columns
            // and returns null.
            if (FullPath != "")
                return AddFileToCustomGrid(cg, new FileInfo(FullPath), index);
            else
                return AddFileToCustomGrid(cg, (FileInfo)null, -1);
        }

        public CustomGrid.stRow AddFileToCustomGrid(CustomGrid cg, FileInfo fi = null, int index = -1)
        {
            bool Found = false;
            CustomGrid.stRow FoundRow = null;
            CustomGrid.stRow NewRow = null;

            if (fi != null)
            {
                // A missing file adds nothing, and null is returned.
                if (!fi.Exists)
                    return null;

                int Count = cg.Rows.Count;
                for (int i = 0; i < Count; i++)
                {
                    CustomGrid.stRow Row = cg.Rows[i];
                    // Rows are matched by full path in ToolTip, so the same file is never listed
                    // twice in one grid.
                    if (Row.ToolTip.ToString() == fi.FullName)
                    {
                        Found = true;
                        FoundRow = Row;
                        break;
                    }
                }

                if (Found)
                {
                    // For a duplicate, the method returns null in every case. With no target index
                    // nothing moves; with a different index the existing row is swapped there, so
                    // a drop can reorder the list.
                    if (index == -1)
                        return null;
                    if (FoundRow.RowNum == index)
                        return null;

                    cg.SwapRows(FoundRow.RowNum, index);
                    return null;
                }
            }

            bool IsCollection = false;
            // The grid counts as a collection only if its parent Grid has a clPanelGrid in Tag
            // with PanType Collection. Every other grid uses the file-list layout.
            if (cg.Parent is Grid && (cg.Parent as Grid).Tag != null)
            {
                clPanelGrid PanelGrid = (cg.Parent as Grid).Tag as clPanelGrid;
                if (PanelGrid.PanType == PanelType.Collection)
                    IsCollection = true;
            }

            if (IsCollection)
            {
                // Columns are set up again whenever the count differs from the cached one.
                // Afterwards only the name, aspect ratio, file size and date columns are visible.
                if (cg.Cols.Count != CollectionColCount)
                {
                    cg.SetCaptions((TransString)ts_CollectionColCaptions.Translation);
                    CollectionColCount = cg.Cols.Count;

                    for (int i = 1; i < CollectionColCount; i++)
                        cg.Cols[i].IsVisible = false;

                    cg.Cols[0].TextAlignment = TextAlignment.Left;
                    cg.Cols[8].IsVisible = true;
                    cg.Cols[10].IsVisible = true;
                    cg.Cols[10].Type = CustomGrid.eColType.FileSize;
                    cg.Cols[11].IsVisible = true;
                    cg.Cols[11].Type = CustomGrid.eColType.Date;
                }

                // A null file is allowed so a caller can set up the columns without adding a row.
                if (fi == null)
                    return null;

                // The collection name drops everything from the last dot on. A name without a dot
                // is kept whole.
                NewRow = cg.InsertLine(new TransString[] { (TransString)Path.GetFileNameWithoutExtension(fi.Name) }, index);
                // Collection rows take the drop index, get the context menu, and act as drop
                // targets through mouse-up and mouse-enter.
                NewRow.ContextMenu = tvi_ContextMenu;
                NewRow.actMouseLeftButtonDown = new Action<CustomGrid.stRow, MouseButtonEventArgs>(cg_CollectionItem_MouseLeftButtonDown);
                NewRow.actMouseLeftButtonUp = new Action<CustomGrid.stRow, MouseButtonEventArgs>(cg_CollectionItem_MouseLeftButtonUp);
                NewRow.actMouseEnter = new Action<CustomGrid.stRow, MouseEventArgs>(cg_CollectionItem_MouseEnter);
                NewRow.actMouseDoubleClick = new Action<CustomGrid.stRow, MouseButtonEventArgs>(cg_CollectionItem_MouseDoubleClick);
            }

            if (!IsCollection)
            {
                if (cg.Cols.Count != FileListColCount)
                {
                    cg.SetCaptions((TransString)ts_FileListColCaptions.Translation);
                    cg.Cols[1].Type = CustomGrid.eColType.FileSize;
                    cg.Cols[2].IsVisible = false;
                    cg.Cols[2].Type = CustomGrid.eColType.Date;
                }

                if (fi == null)
                    return null;

                // File-list rows are always appended, whatever index was asked for. They show
                // name, size in bytes and date, and can start a drag through mouse-down and
                // mouse-move.
                NewRow = cg.InsertLine(new TransString[]
                {
                    (TransString)fi.Name,
                    (TransString)fi.Length.ToString(),
                    (TransString)Convert.ToString(fi.LastWriteTime, CultureInfo.InstalledUICulture)
                }, -1);
                NewRow.actMouseLeftButtonDown = new Action<CustomGrid.stRow, MouseButtonEventArgs>(cg_CollectionItem_MouseLeftButtonDown);
                NewRow.actMouseMove = new Action<CustomGrid.stRow, MouseEventArgs>(tv_FileListItem_MouseMove);
                NewRow.actMouseDoubleClick = new Action<CustomGrid.stRow, MouseButtonEventArgs>(item_MouseDoubleClick);
            }

            // The full path stored here is what drag, drop, duplicate checks and RefreshCollection
            // read back.
            NewRow.ToolTip = fi.FullName;
            return NewRow;
        }

        private void cg_CollectionItem_MouseEnter(CustomGrid.stRow Row, MouseEventArgs e)
        {
            if (DraggedItem.sender == null)
                return;
            // While a row is being dragged, the row under the cursor shows the plain arrow cursor.
            if (!(DraggedItem.sender is CustomGrid.stRow))
                return;

            Row.Cursor = Cursors.Arrow;
        }

        private void cg_CollectionItem_MouseDoubleClick(CustomGrid.stRow Row, MouseButtonEventArgs e)
        {
        }

        private void cg_CollectionItem_MouseLeftButtonUp(CustomGrid.stRow Row, MouseButtonEventArgs e)
        {
            // A null Row means the drop was not on a row. The current panel is then kept, and the
            // insert index below becomes -1.
            if (Row != null)
                ViewPanels.SetCurrentPG(Row);

            CustomGrid CG = ViewPanels.CurrentPG.CG;

            if (DraggedItem.sender == null)
                return;
            if (!(DraggedItem.sender is CustomGrid.stRow))
                return;

            int index = Row != null ? Row.RowNum : -1;

            // A single dragged file is inserted at the drop row, or moved there if already
            // present. Nothing is added when the drag carries a tvi_List.
            if (DraggedItem.tvi_List.Count == 0)
                AddFileToCustomGrid(CG, (DraggedItem.sender as CustomGrid.stRow).ToolTip.ToString(), index);

            // Restarts the background fill from the drop position, so the new row gets its details
            // early.
            StartUpdatingCollectionView(CG, index);
        }

        private void cg_CollectionItem_MouseLeftButtonDown(CustomGrid.stRow Row, MouseButtonEventArgs e)
        {
            // Records the drag source, its row and where the press happened.
            // MainWin_PreviewMouseMove compares the cursor against this point before showing the
            // drag window.
            DraggedItem.sender = Row;
            DraggedItem.index = Row.RowNum;
            DraggedItem.StartPoint = Mouse.GetPosition(this);
            MouseTimer.Start();

            ViewPanels.SetCurrentPG(Row);

            // In a directory panel with double-click-to-play on, a click only selects and
            // highlights the row. Otherwise the click acts on the row at once through
            // button_Click.
            if (ViewPanels.CurrentPG.PanType == PanelType.Directory)
            {
                Row.Owner.SelectedRow = Row;
                if (w_CommonSettings.cb_DblClickToPlay.IsChecked.Value)
                {
                    Row.Background = ViewPanels.CurrentPG.CG.ColorOfSelectedRow;
                    return;
                }
            }

            button_Click(Row, null);
        }

        #endregion

        #region Buttons

        private void button_MouseUp(object sender, RoutedEventArgs e)
        {
            if (DraggedItem.sender == null)
                return;

            ucCustomButton.clCustomButton Button = null;

            // Called from the window when a drag ends over the button panel. The target is then
            // the first button whose grid is under the cursor, and nothing happens if there is
            // none.
            if (sender is MainWindow)
            {
                foreach (clButtonProperty bp in ButtonsCollection.ButtonProperties)
                {
                    if (bp.AffectedButton != null)
                    {
                        if (IsPointOverElement(bp.AffectedButton.BtnGrid, null))
                        {
                            Button = bp.AffectedButton;
                            break;
                        }
                    }
                }
                if (Button == null)
                    return;
            }
            else
                Button = sender as ucCustomButton.clCustomButton;

            clButtonProperty Property = ButtonsCollection.GetButtonProperty(Button);

            string FileName;
            // Grid rows hold the path in ToolTip, and other dragged controls hold it in Tag.
            if (DraggedItem.sender is CustomGrid.stRow)
                FileName = (DraggedItem.sender as CustomGrid.stRow).ToolTip.ToString();
            else
                FileName = (DraggedItem.sender as Control).Tag.ToString();

            Property.FileName = FileName;
            // The button is switched to play this file and is enabled, even if it was disabled
            // before.
            Property.Source = SourceType.File;
            Property.AffectedButton.IsEnabled = true;

            string Name = new FileInfo(FileName).Name;
            // The button name is the file name without its last extension. A name with no dot
            // is kept whole.
            Property.Name = (TransString)Path.GetFileNameWithoutExtension(Name);
        }

        #endregion

        #region Preview

        private void VideoTimer_PreviewFile_Tick(object sender, EventArgs e)
        {
            bool Result = false;

            // A still image is drawn only once. After its first shot, later ticks do nothing.
            if (Movie.m_Movie_Info._type == SLTMMovieType.MT_IMAGE)
            {
                if (Movie.movie.CurrentShot > 0)
                    return;
            }

            DateTime now = DateTime.Now;
            // A Ticks value of 0 means no frame has been shown yet. Otherwise a tick that comes
            // sooner than one frame interval at the source rate after the last frame is skipped,
            // so the timer cannot outrun the file.
            if (dtmLastShot.Ticks > 0)
            {
                TimeSpan Passed = now - dtmLastShot;
                if (Passed < TimeSpan.FromMilliseconds(ConvertTime.GetMsCount(1, Movie.m_Movie_Info._srcFrameRate)))
                {
                    Trace(DbgType.Timer, "VideoTimer_PreviewFile_Tick - SKIP");
                    return;
                }
            }

            Trace(DbgType.Timer, "VideoTimer_PreviewFile_Tick - SHOW ({0})", 1, Movie.movie.CurrentShot);
            dtmLastShot = now;

            Result = Movie.GetNextShot();
            sld_PreviewSlider.Tag = dt_PreviewFile;

            // When no frame comes back, the result code decides what happens. Code 1 stops the
            // timer, and codes 16 and 64 move the slider on by one, never past its Maximum.
            if (!Result)
            {
                if (Movie.HResult == 1)
                    StopVideoTimer();

                if (Movie.HResult == 16 || Movie.HResult == 64)
                {
                    if (sld_PreviewSlider.Value < sld_PreviewSlider.Maximum)
                        sld_PreviewSlider.Value += 1;
                }
            }
            else
            {
                int ChannelsCount = Movie.ChannelsMaximums.Count();

                si_PreviewRegion.ShowLRCaptions = true;
                // Fewer than three channels use the English bar captions, and three or more use
                // both. Only as many channels as the indicator has slots are copied.
                if (ChannelsCount < 3)
                    si_PreviewRegion.LanguageBars = SoundIndicator.LangBars.English;
                else
                    si_PreviewRegion.LanguageBars = SoundIndicator.LangBars.Both;

                for (int i = 0; i < ChannelsCount; i++)
                {
                    if (i >= si_PreviewRegion.Volumes_Int16.Count)
                        break;
                    si_PreviewRegion.Volumes_Int16[i] = Movie.ChannelsMaximums[i];
                }

                DrawPreviewFrame(img_PreviewFile, Movie.m_IBitmapSection.IBitmap, Movie.movie.CurrentShot, true);

                // AllowSliderSet is false only while the code itself moves the slider. The slider
                // value is the shot number plus Minimum, because the range may start at the In
                // mark.
                AllowSliderSet = false;
                sld_PreviewSlider.Value = Movie.movie.CurrentShot + sld_PreviewSlider.Minimum;
                AllowSliderSet = true;
            }
        }

        public void DrawPreviewFrame(Image img_Preview, ImageSource image, int CurrentShot = -1, bool Flip = true)
        {
            (image as InteropBitmap).Invalidate();
            img_Preview.Source = image;

            // Flip mirrors the image vertically. VideoTimer_PreviewFile_Tick always passes true.
            ScaleTransform Transform = Flip ? new ScaleTransform(1, -1) : new ScaleTransform(1, 1);
            img_Preview.LayoutTransform = Transform;

            if (img_Preview == img_PreviewOut)
            {
                // -1 marks that no remaining time was read. If the player call throws, the label
                // keeps its previous text.
                double RestDuration = -1;
                try
                {
                    ((ISLTMVideoPlayer3)Playback.CurrentVideoDevice.Device).get_RestDuration(out RestDuration);
                }
                catch (Exception)
                {
                    Trace(DbgType.Exception, "get_RestDuration - E_PENDING");
                }

                if (RestDuration != -1)
                {
                    DateTime Rest = new DateTime().AddMilliseconds(RestDuration);
                    tbl_RestTime.Text = String.Format("{0:T}.{1, 2:d2}", Rest, Rest.Millisecond / 10);
                }
            }

            if (CurrentShot != -1 && img_Preview == img_PreviewFile)
            {
                // The position is the time per shot times the shots shown so far: a 10-second file
                // of 250 shots at shot 49 gives 2 seconds. A shot count of zero forces the
                // position to 0.
                double Position = Movie.m_Movie_Info._fullDuration / Movie.m_Movie_Info._durationShots * (CurrentShot + 1);
                if (Movie.m_Movie_Info._durationShots == 0)
                    Position = 0;

                DateTime Pos = new DateTime().AddSeconds(Position);
                string sPos = String.Format("{0:T}.{1, 2:d2}", Pos, Pos.Millisecond / 10);
                tb_PreviewFrames.Text = String.Format("{0} [{1}]", sPos, CurrentShot);
            }

            // The preview area is shown only once the file image has a real height, so an empty
            // frame is never shown.
            if (img_Preview.ActualHeight != 0 && img_Preview == img_PreviewFile)
            {
                if (gr_PreviewFile.Visibility != Visibility.Visible)
                    gr_PreviewFile.Visibility = Visibility.Visible;
            }
        }

        private void ShowFilePreview(string sFileName, clFileMarks Marks)
        {
            Trace(DbgType.AppOperation, sFileName);

            // The running preview is stopped before the movie object is opened again for the new
            // file.
            StopVideoTimer();

            Movie.FrameRate = Playback.CurrentVideoDevice.TargetParams.m_FrameRate;
            if (!Movie.Init(sFileName, Marks, true))
                return;

            string FourCC = clMovieFile.FourCC_to_String(Movie.m_Movie_Info._srcFOURCC);
            for (int i = 0; i < FourCC.Length; i++)
            {
                char c = FourCC[i];
                if (c < ' ' || c > 127)
                    FourCC = FourCC.Replace(c, ' ');
            }
            FourCC = FourCC.ToUpper();

            DateTime Duration = new DateTime().AddSeconds(Movie.m_Movie_Info._fullDuration);
            string sDuration = String.Format("{0:T}.{1, 2:d2} [{2}]", Duration, Duration.Millisecond / 10, Movie.movie.duration);
            tb_Preview.Text = FourCC + " " + sDuration;

            // With no In and Out marks, the slider covers the whole file, or 0 to 1 for an image.
            // Otherwise it covers the marked shots.
            if (Marks.In == 0 && Marks.Out == 0)
            {
                sld_PreviewSlider.Minimum = 0;
                sld_PreviewSlider.Maximum = (double)(Movie.m_Movie_Info._type == SLTMMovieType.MT_IMAGE ? 1 : Movie.m_Movie_Info._durationShots);
            }
            else
            {
                sld_PreviewSlider.Minimum = (double)ConvertTime.GetShotsCount(Marks.In);
                sld_PreviewSlider.Maximum = (double)ConvertTime.GetShotsCount(Marks.Out);
            }

            sld_PreviewSlider.Value = sld_PreviewSlider.Minimum;
            sld_PreviewSlider.Tag = sFileName;
            sld_PreviewSlider.Value = 0;

            Playback.StopLayerPreview();

            DateTime now = DateTime.Now;
            TimeSpan SinceLastStart = now - dtm_LastStart;
            // Starts are kept at least one second apart. If the last start was 300 ms ago, the
            // wait timer fires after the remaining 700 ms instead of starting now.
            if (SinceLastStart < TimeSpan.FromSeconds(1))
            {
                dt_WaitForPreviewStarts.Interval = TimeSpan.FromSeconds(1) - SinceLastStart;
                // Removing the handler before adding it keeps exactly one subscription, however
                // many times a start is delayed.
                dt_WaitForPreviewStarts.Tick -= new EventHandler(dt_WaitForPreviewStarts_Tick);
                dt_WaitForPreviewStarts.Tick += new EventHandler(dt_WaitForPreviewStarts_Tick);
                dt_WaitForPreviewStarts.Start();
            }
            else
            {
                dtm_LastStart = now;
                Trace(DbgType.PlayFile, "Простой старт");
                StartVideoTimer();
            }
        }

        private void dt_WaitForPreviewStarts_Tick(object sender, EventArgs e)
        {
            // Stops itself so the delayed start runs once, then records the start time for the
            // next one-second check.
            dt_WaitForPreviewStarts.Stop();
            dtm_LastStart = DateTime.Now;
            Trace(DbgType.PlayFile, "Старт по таймеру: Интервал {0}", 1, dt_WaitForPreviewStarts.Interval);
            StartVideoTimer();
        }

        #endregion

        #region Messages

        public void ShowMessageViaInoke(TransString Message, string Caption = "", Delegate PostMethod = null, bool UnconditionallyShow = false)
        {
            // A message already shown, matched by its text, is not shown again unless
            // UnconditionallyShow is set.
            if (ShownMessages.IndexOf((string)Message) != -1 && !UnconditionallyShow)
                return;

            // BeginInvoke lets any thread call this. The modal box runs on the UI thread, and
            // PostMethod runs after it is closed.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                MessageBox.Show(this, (string)Message, Caption);
                if (PostMethod != null)
                    PostMethod.DynamicInvoke();
            }));

            // The text is recorded at once, before the box appears, so a repeat call made in the
            // meantime is suppressed as well.
            ShownMessages.Add((string)Message);
        }

        #endregion
    }
}
