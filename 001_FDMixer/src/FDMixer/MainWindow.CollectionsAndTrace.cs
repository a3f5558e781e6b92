/*
 * Handles folder selection for panels, the file-list and collection grids, dragging files onto
 * grid rows and onto custom buttons, the background filling of collection rows with movie details,
 * and trace logging. A drag starts when a row's mouse-down records the row in DraggedItem and
 * starts MouseTimer. Timer ticks and mouse moves then move a floating text window. Releasing over
 * the button panel gives the file to a button; releasing over a collection inserts or moves a row.
 * Adding to a collection queues a thread-pool worker that fills rows lacking info, visible rows
 * first, and posts their text back through the dispatcher. ViewPanels.CurrentPG picks the panel
 * most handlers act on, so they set it first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using static MivaRia.ucCustomButton;
using MovieListLibraryLib;
using EvveVex;
using Color = System.Windows.Media.Color;
using Cursors = System.Windows.Input.Cursors;
using DataFormats = System.Windows.DataFormats;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using Point = System.Windows.Point;

namespace FDMixer
{
  public partial class MainWindow : Window
  {
    /// <summary>
    /// Opens the folder-tree dialog for one panel. The panel comes from the clicked button's
    /// enclosing QuestionWindow or Grid Tag, or is the clPanelGrid passed directly as sender.
    /// </summary>
    private void b_FolderTree_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        FuncTrace();
        mi_Windows.IsSubmenuOpen = false;

        MainWindow.clPanelGrid CPG = null;
        if (sender is Button)
        {
          // GetParent matches exact types only, so a control inside a subclass of Grid or
          // QuestionWindow is not found; with neither ancestor the click is ignored.
          FrameworkElement fe = GetParent(sender as FrameworkElement, typeof(QuestionWindow)) as Window;
          if (fe == null) fe = GetParent(sender as FrameworkElement, typeof(Grid)) as Grid;
          if (fe != null) CPG = (fe.Tag as MainWindow.clPanelGrid);
          else return;
        }
        else if (sender is clPanelGrid)
        {
          CPG = sender as MainWindow.clPanelGrid;
        }

        ViewPanels.CurrentPG = CPG;

        w_TreeViewDialog.OK_Pressed += new TreeViewDialog.ButtonEventHandler(b_FolderTree_OK_Pressed);

        // Cancel only removes the panel when the args carry no Source, which is how a call with
        // hand-built RoutedEventArgs differs from a real click raised by WPF.
        w_TreeViewDialog.Cancel_Pressed = delegate
        {
          if (e != null && e.Source == null)
          {
            ViewPanels.CurrentPG.VSI.Delete();
            ViewPanels.DeleteClosedPanels();
          }
        };

        // A panel opened for the first time starts at the last folder picked in any panel, or at
        // the process's current directory if none has been picked yet.
        if (ViewPanels.CurrentPG.SelectedDir == null)
        {
          ViewPanels.CurrentPG.SelectedDir = new TreeViewDialog.stSelectedDirectory();
          if (LastSelectedDir == null) ViewPanels.CurrentPG.SelectedDir.Dir = new DirectoryInfo(Environment.CurrentDirectory);
          else ViewPanels.CurrentPG.SelectedDir.Dir = LastSelectedDir;
        }

        w_TreeViewDialog.SelectedDir = ViewPanels.CurrentPG.SelectedDir; // Give the pointer for a new selected folder to be written.

        TransProxy.RecursiveUpdate(w_TreeViewDialog);
        SetWindowPos(w_TreeViewDialog);

        w_TreeViewDialog.Show();
      }
      catch (Exception ex) { Trace(DbgT.Exception, "NEW EXCEPTION:" + ex.Message); }
      finally { FuncTrace(false); }
    }

    /// <summary>
    /// Walks up the logical tree (Parent, not the visual tree) and returns the first ancestor whose
    /// runtime type equals ParentType; returns null at the root.
    /// </summary>
    private FrameworkElement GetParent(FrameworkElement elem, Type ParentType)
    {
      while (elem.Parent != null)
      {
        elem = elem.Parent as FrameworkElement;
        if (elem.GetType() == ParentType) return (FrameworkElement) elem;
      }
      return null;
    }

    /// <summary>
    /// Applies the dialog's choice only when the folder was actually read. Panels named by a drive
    /// path are renamed to follow the new folder.
    /// </summary>
    private void b_FolderTree_OK_Pressed(object sender, EventArgs e)
    {
      FuncTrace();
      if (w_TreeViewDialog.SelectedDir.IsFolderRead)
      {
        ViewPanels.CurrentPG.SelectedDir = w_TreeViewDialog.SelectedDir;
        LastSelectedDir = w_TreeViewDialog.SelectedDir.Dir;
        string newName = w_TreeViewDialog.SelectedDir.Dir.FullName;

        if (ViewPanels.CurrentPG.PanName.IndexOf(":\\") != -1)
        {
          ViewPanels.CurrentPG.PanName = newName;
          ViewPanels.CurrentPG.VSI.SetTitle(newName);
          // The settings key joins the panel type and path with spaces turned into underscores,
          // e.g. "C:\My Clips" gives "Directory_C:\My_Clips".
          ViewPanels.CurrentPG.VSI.SettingsStr = PanelType.Directory.ToString() + "_" + newName.Replace(' ', '_');          
        }

        Fill_tv_FileList(null, false);
      }
      FuncTrace(false);
    }

    /// <summary>
    /// Prefixes the number and picks a suffix from its last digit: '1' adds nothing, '2' to '4' add
    /// "а", anything else adds "ов"; 11 to 19 always take "ов". For example, 22 ends in '2' and
    /// gets "а", while 12 falls in the teen range and gets "ов".
    /// </summary>
    public string GetWordWithInflexion(int Num, string BaseWord)
    {
      string NumStr = Num.ToString();
      BaseWord = NumStr + " " + BaseWord;
      char lastNumChar = NumStr[NumStr.Length - 1];
      if (Num < 11 || Num > 19)
      {
        switch (lastNumChar)
        {
          case '1':
            break;
          case '2':
          case '3':
          case '4':
            BaseWord += "а";
            break;
          default:
            BaseWord += "ов";
            break;
        }
      }
      else BaseWord += "ов";
      return BaseWord;
    }

    /// <summary>
    /// Tests a point against the element's own coordinate space with inclusive edges, so on a
    /// 100x20 element the point (100, 20) counts as inside. With no point given, the current mouse
    /// position relative to the element is used.
    /// </summary>
    public bool IsPointOverElement(FrameworkElement fwelem, object PointObj = null)
    {
      FuncTrace();
      try
      {
        Point point;
        if (PointObj == null)
        {
          point = new Point();
          point = Mouse.GetPosition(fwelem);
        }
        else point = (Point) PointObj;

        if (point.X >= 0 && point.X <= fwelem.ActualWidth && point.Y >= 0 && point.Y <= fwelem.ActualHeight) return true;
        return false;
      }
      catch (Exception ex) { Trace(DbgT.Exception, "NEW EXCEPTION:" + ex.Message); }
      finally { FuncTrace(false); }
      return true;
    }

    /// <summary>
    /// A click on the collection background, not on a row, is handled like a drop after the last
    /// row.
    /// </summary>
    private void gr_Collection_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      FuncTrace();
      ViewPanels.CurrentPG = ViewPanels.SetCurrentPG(sender);
      cg_CollectionItem_MouseLeftButtonUp(null, e);
      FuncTrace(false);
    }

    private void gr_Collection_Drop(object sender, DragEventArgs e)
    {
      FuncTrace();
      // The drop index travels in e.Source as a Point whose Y is the row number; Y = -1 makes
      // cg_Collection_Drop append.
      e.Source = new System.Windows.Point(0, -1);
      ViewPanels.CurrentPG = ViewPanels.SetCurrentPG(sender);
      cg_Collection_Drop(null, e);
      FuncTrace(false);
    }

    /// <summary>
    /// Adds each dropped path at the drop row, then starts the background info fill from that row.
    /// For a non-file drop, Num stays -1 and only the refresh runs.
    /// </summary>
    private void cg_Collection_Drop(MivaRia.CustomGrid.stRow Row, DragEventArgs e)
    {
      FuncTrace();
      if (Row != null) ViewPanels.CurrentPG = ViewPanels.SetCurrentPG(Row);
      int Num = -1; // To append at the end
      if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
      {      
        Num = (int)((Point)e.Source).Y;
        string[] Strings = e.Data.GetData(System.Windows.DataFormats.FileDrop) as string[];

        if (Strings != null && Strings.Length > 0)
        {
          foreach (string str in Strings) AddFileToCustomGrid(ViewPanels.CurrentPG.CG, str, Num);
        }
      }

      StartUpdatingCollectionView(ViewPanels.CurrentPG.CG, Num);
      FuncTrace(false);
    }

    /// <summary>
    /// Allows any effect for several files, only Move or Link for one file that is not a directory,
    /// and nothing otherwise, such as a single folder. Handled stops the grid's own handling from
    /// changing Effects.
    /// </summary>
    private void cg_Collection_DragOver(MivaRia.CustomGrid.stRow Row, DragEventArgs e)
    {
      FuncTrace();
      e.Effects = DragDropEffects.None;

      string[] f = e.Data.GetFormats();

      if (e.Data.GetDataPresent(DataFormats.FileDrop))
      {
        string[] SourceString = e.Data.GetData(System.Windows.DataFormats.FileDrop) as string[];
        if (SourceString != null)
        {
          if (SourceString.Length > 1) 
            e.Effects = DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link | DragDropEffects.Scroll;
          else if (SourceString.Length > 0 && !Directory.Exists(SourceString[0]))
            e.Effects = DragDropEffects.Move | DragDropEffects.Link;
        }
      }
      e.Handled = true;
      FuncTrace(false);
    }

    /// <summary>
    /// Only acts while the left button is held and a mouse-down already recorded a drag source. The
    /// timer keeps the drag window following the cursor between mouse events.
    /// </summary>
    private void tv_FileListItem_MouseMove(object sender, RoutedEventArgs e)
    {
      MouseEventArgs a = (MouseEventArgs) e;

      if (a.LeftButton != MouseButtonState.Pressed) return;

      if (DraggedItem.sender == null) return;

      DraggedItem.ShowDragWindow(this, (DraggedItem.sender as MivaRia.CustomGrid.stRow).ToolTip.ToString());

      MouseTimer.Start();
    }

    /// <summary>
    /// Timer ticks reuse the preview handler with null args so the drag window moves even when the
    /// window gets no mouse events.
    /// </summary>
    private void OnMouseTimedEvent(object source, EventArgs e)
    {
      MainWin_PreviewMouseMove(source, null);
    }

    /// <summary>
    /// Runs on every mouse move and timer tick. Once the button is up, it ends any drag; while it
    /// is held, it shows and positions the drag text window.
    /// </summary>
    public void MainWin_PreviewMouseMove(object sender, MouseEventArgs e)
    {
      try
      {
        FuncTrace();

        if (Mouse.LeftButton != MouseButtonState.Pressed)
        {
          if (DraggedItem.sender == null) return;

          MouseTimer.Stop();
          // A release over the button panel hands the dragged file to whichever button is under
          // the cursor, before the drag source is cleared.
          if (IsPointOverElement(gr_ButtonPanel)) button_MouseUp(this, e);
          if (DraggedItem.w_DragTextWindow != null) DraggedItem.w_DragTextWindow.Hide();
          DraggedItem.sender = null;
          return;
        }

        // The window appears only after the mouse has left the press point, so a plain click on a
        // row shows nothing.
        if (DraggedItem.sender is MivaRia.CustomGrid.stRow && DraggedItem.StartPoint != Mouse.GetPosition(this))
        {
          bool LetToShowWindow = false;
          if (DraggedItem.w_DragTextWindow == null) LetToShowWindow = true;
          else if (!DraggedItem.w_DragTextWindow.IsVisible) LetToShowWindow = true; 

          if (LetToShowWindow)
          {
            string Str = (DraggedItem.sender as MivaRia.CustomGrid.stRow).ToolTip.ToString();
            DraggedItem.ShowDragWindow(this, Str);
          }
        }

        // The window sits 3 pixels right of and below the cursor in screen coordinates, clear of
        // the cursor tip.
        w_DragTextWindow.Left = PointToScreen(Mouse.GetPosition(this)).X + 3;
        w_DragTextWindow.Top = PointToScreen(Mouse.GetPosition(this)).Y + 3;
      }
      catch (Exception ex) { Trace(DbgT.Exception, "NEW EXCEPTION:" + ex.Message); }
      finally { FuncTrace(false); }
    }

    /// <summary>
    /// Sums the data sizes and counts the allocated blocks of the process heap while holding its
    /// lock; EntryCnt counts every entry walked. Returns false, with all outputs zero, if the lock
    /// cannot be taken.
    /// </summary>
    private static bool CollectHeapInfo(out uint MemSum, out long MemCnt, out long EntryCnt)
    {
      MemCnt = EntryCnt = 0;
      MemSum = 0;
      long hHandle = WinAPI.GetProcessHeap(); 
      if (!WinAPI.HeapLock(hHandle)) return false;

      WinAPI.PROCESS_HEAP_ENTRY Entry = new WinAPI.PROCESS_HEAP_ENTRY();
      while (WinAPI.HeapWalk(hHandle, ref Entry))
      {
        if ((Entry.wFlags & 4) != 0) // Allocated block
        {
          MemSum += Entry.cbData;
          MemCnt++;
        }
        EntryCnt++;
      }
      WinAPI.HeapUnlock(hHandle);
      return true;
    }

    public static void FuncTrace(bool IsStart = true, string FuncName = "")
    {
    }

    /// <summary>
    /// Writes a timestamped line to DefTrace and to a per-session log file, but only for types
    /// enabled in the DefaultDebugTypes mask. The log is opened lazily on the first call; if
    /// opening fails, file logging stays off for the rest of the process.
    /// </summary>
    public static void Trace(DbgT dbgType, string Text, int StackHistory = 1, params object[] list)
    {
      if ((dbgType & DefaultDebugTypes) == 0 || Text == null) return;

      int IntStackHist = 1;
      if (LogFile == null)
      {
        SLRegServiceLib.SLDefaultDirectories dirclass = new SLRegServiceLib.SLDefaultDirectoriesClass();
        
        SLRegServiceLib.ISLDefaultDirectories defdirs = dirclass;
        string sdp = @"C:\FDMixer\";
        try
        {
          // If the settings directory cannot be obtained, the fixed fallback folder is created so
          // the log file can be opened there.
          sdp = defdirs.GetSettingsDirectory() + "\\FDMixer\\";
        }
        catch
        {
          DirectoryInfo di = new DirectoryInfo(sdp);
          di.Create();
        }

        string newname = "FDMixer_" + SessionName + ".log";
        LogFile = new FileInfo(sdp + newname);
        
        try
        {
          // A log over 0x6400000 bytes (100 MiB) is overwritten instead of appended to.
          if (LogFile.Exists && LogFile.Length > 0x6400000) LogWrite = LogFile.CreateText();
          else LogWrite = LogFile.AppendText();
        }
        catch
        {
          LoggingUnavailable = true;
        }

        if (!LoggingUnavailable) LogWrite.WriteLine("\nNew Session started\n");
      }

      DateTime dt = DateTime.Now;
      // Time fields are not zero-padded, so 9:05:03.007 prints as "9:5:3.7".
      string DbgStr = string.Format("{0}:{1}:{2}.{3} <{4}> ", dt.Hour, dt.Minute, dt.Second, dt.Millisecond, dbgType.ToString() );
      int i = 0;
      // Frames are listed from the outermost down to the direct caller (frame 1), joined by " =>
      // ". For example, StackHistory 3 lists frames 3, 2 and 1; -3 lists only 3 and 2, leaving out
      // the direct caller.
      int IntStackHistStart = StackHistory < 0 ? 2 : 1;

      string stackList = "";
      for (i = IntStackHist = Math.Abs(StackHistory); i >= IntStackHistStart; i--)
      {
        System.Diagnostics.StackFrame callStack = new System.Diagnostics.StackFrame(i);
        var methodBase = callStack.GetMethod();
        stackList += methodBase.DeclaringType.Name + '.' + methodBase.Name;
        if (i > IntStackHistStart) stackList += " => ";
      }

      if (stackList != "") stackList = " [" + stackList + "]";
      string LogFormat = "";

      // Null arguments become "Null" so string.Format prints them instead of an empty slot.
      for (i = 0; i < list.Length; i++) if (list[i] == null) list[i] = "Null";

      if (i > 0) LogFormat = '(' + LogFormat + ')';
      DbgStr += (list.Length > 0 ? string.Format(Text, list) : Text) + stackList;

      DefTrace.WriteLine("<FDMixer>" + DbgStr);
      if (!LoggingUnavailable)
      {
        // Write errors are swallowed so tracing never throws into the caller; Flush keeps the file
        // current if the process dies.
        try
        {
          LogWrite.WriteLine(DbgStr);
          LogWrite.Flush();
        }
        catch (Exception)
        {
        }
      }
    }

    /// <summary>
    /// Runs on the worker thread. It reads one row's file through MovieForInqiure, builds its 12
    /// column strings and posts them to the UI thread. It then replaces the row's Tag with a new
    /// clRowOfCollection marked IsGotInfo, even if Init failed, so the worker moves on and never
    /// retries that row.
    /// </summary>
    private void RefreshCollection(MivaRia.CustomGrid CG, MivaRia.CustomGrid.stRow RowToUpdate, clMovieFile MovieForInqiure)
    {
      FuncTrace();
      clRowOfCollection nsi = new clRowOfCollection();

      // In and out marks survive a refresh; everything else in the row record is rebuilt.
      if (RowToUpdate != null && RowToUpdate.Tag is clRowOfCollection)
      {
        clRowOfCollection tag = RowToUpdate.Tag as clRowOfCollection;
        nsi.Marks = tag.Marks;
      }

      nsi.sFullName = RowToUpdate.ToolTip.ToString();
      FileInfo CurrentFileInfo = new FileInfo(nsi.sFullName);
      // Drops the extension; a name without one is kept whole.
      nsi.sFileName = Path.GetFileNameWithoutExtension(CurrentFileInfo.Name);

      TransString[] FileString = null;

      if (MovieForInqiure.Init(nsi.sFullName, nsi.Marks, DoPrepare: false))
      {
        nsi.sFourCC = clMovieFile.FourCC_to_String(MovieForInqiure.m_Movie_Info._srcFOURCC);

        // Codes outside 32..127 are replaced with spaces so the cell shows no control characters.
        for (int i = 0; i < nsi.sFourCC.Length; i++)
        {
          char c = nsi.sFourCC[i];
          if (c < 32 || c > 127) nsi.sFourCC = nsi.sFourCC.Replace(c, ' ');
        }

        nsi.sFrameSize = MovieForInqiure.m_Movie_Info._srcCX + "x" + MovieForInqiure.m_Movie_Info._srcCY;
        nsi.sFrameRate = "" + (int)MovieForInqiure.m_Movie_Info._srcFrameRate;

        double Duration = MovieForInqiure.m_Movie_Info._fullDuration;
        // An out mark of 0 means unset, and is widened to the whole clip.
        if (nsi.Marks.Out == 0) nsi.Marks.Out = Duration;
        nsi.sDuration = DurationToString(Duration);

        nsi.sAspectRatio = MovieForInqiure.m_Movie_Info._srcAspectRatioX + ":" + MovieForInqiure.m_Movie_Info._srcAspectRatioY;
        nsi.sAudioChannels = "" + MovieForInqiure.m_Movie_Info._srcAudioChannels;

        nsi.sType = "";
        switch (MovieForInqiure.m_Movie_Info._type)
        {
          case SLTMMovieType.mt_Image:
            nsi.sType = ts_Image.Translation;
            // Images carry no timing or audio, so those cells are blanked; types not listed in the
            // switch keep an empty type cell.
            nsi.sAspectRatio = nsi.sDuration = nsi.sFrameRate = nsi.sAudioChannels = "";        
            break;
          
          case SLTMMovieType.mt_Avi:
            nsi.sType = "AVI";
            break;
          
          case SLTMMovieType.mt_Mpeg2Ts:
            nsi.sType = "MPEG2";
            break;
          
          case SLTMMovieType.mt_Asf:
            nsi.sType = "ASF";
            break;
          
          case SLTMMovieType.mt_QuickTime:
            nsi.sType = "QT";
            break;
          
          case SLTMMovieType.mt_Mxf:
            nsi.sType = "Mxf";
            break;
        }

        // Element order matches the collection column order set in AddFileToCustomGrid: 8 is
        // aspect, 10 is size and 11 is date.
        FileString = new TransString[1 + 11]
        {
          nsi.sFileName,
          nsi.sType,
          nsi.sFrameSize,
          nsi.sFourCC,
          nsi.sFrameRate,
          nsi.sDuration,
          DurationToString(nsi.Marks.In),
          DurationToString(nsi.Marks.Out),
          nsi.sAspectRatio,
          nsi.sAudioChannels,
          GetLengthStr(CurrentFileInfo),
          Convert.ToString(CurrentFileInfo.LastWriteTime, CultureInfo.InstalledUICulture),
        };
      }

      if (FileString != null)
      {
        // Grid rows are UI elements and this method runs on a pool thread, so the text update is
        // queued to the dispatcher.
        Application.Current.Dispatcher.BeginInvoke((Action)( () =>
        {
          FuncTrace();
          RowToUpdate.SetText(FileString);
          CG.SynchronizeColWidths(false); 
          FuncTrace(false);
        }));
      }

      nsi.IsGotInfo = true;
      nsi.RowNum = RowToUpdate.RowNum;
      RowToUpdate.Tag = nsi;
      FuncTrace(false);
    }

    /// <summary>
    /// Formats seconds as H:MM:SS.hh with hundredths truncated. For example, 3725.456 gives
    /// "1:02:05.45". Only the Hours field is used, so whole days drop out: 90000 s prints
    /// "1:00:00.00".
    /// </summary>
    public static string DurationToString(double Duration)
    {
      TimeSpan ts = TimeSpan.FromSeconds(Duration);
      return String.Format("{0}:{1, 2:d2}:{2, 2:d2}.{3, 2:d2}", ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds / 10);
    }

    /// <summary>
    /// Integer division truncates: 1,536,000 bytes gives "1" MB and 2048 gives "2" KB. Exactly 1024
    /// bytes is not over the threshold and prints as the raw byte count.
    /// </summary>
    private TransString GetLengthStr(FileInfo fi)
    {
      long FileSize = fi.Length;
      if (FileSize > 1024 * 1024)
      {
        return TransString.ConCat(new TransString[] { (FileSize / (1024 * 1024)).ToString(), " ", ts_Mb });
      }
      else if (FileSize > 1024)
      {
        return TransString.ConCat(new TransString[] { (FileSize / 1024).ToString(), " ", ts_Kb });
      }
      return (TransString) FileSize.ToString();
    }

    /// <summary>
    /// Returns the first row in the inclusive range that has no row record yet or whose info is not
    /// filled, or null if all are done.
    /// </summary>
    MivaRia.CustomGrid.stRow FindRowToUpdate(MivaRia.CustomGrid CG, int StartRow, int EndRow)
    {
      for (int rw = StartRow; rw <= EndRow; rw++)
      {
        if (CG.Rows[rw].Tag == null || !(CG.Rows[rw].Tag as clRowOfCollection).IsGotInfo) return CG.Rows[rw];
      }
      return null;
    }

    /// <summary>
    /// Fills rows one at a time until none is left. Each pass re-reads the visible range so rows
    /// scrolled into view are served first; otherwise it takes any pending row from the top.
    /// </summary>
    private void BackgroundCollectionUpdating(object Obj)
    {
      MivaRia.CustomGrid CG = ((stObjToBackground)Obj).CG;

      try
      {
        FuncTrace();
        int ShownRow1, ShownRow2;
        MivaRia.CustomGrid.stRow RowToUpdate = null;
        clMovieFile MovieForInqiure = new clMovieFile();
        CG.ArrangeColsAndRows(false);

        for (; ; )
        {
          CG.GetShownRange(out ShownRow1, out ShownRow2);
          // The requested start row only overrides the first pass; Obj is cleared so later passes
          // follow the visible range.
          if (Obj != null)
          {
            ShownRow1 = ((stObjToBackground)Obj).StartRow;
            Obj = null;
          }

          if (ShownRow1 < 0) ShownRow1 = 0;
          // A visible end of 0 is taken to mean the whole grid.
          if (ShownRow2 == 0) ShownRow2 = CG.Rows.Count - 1;

          RowToUpdate = FindRowToUpdate(CG, ShownRow1, ShownRow2);
          if (RowToUpdate == null) RowToUpdate = FindRowToUpdate(CG, 0, CG.Rows.Count - 1);
          if (RowToUpdate == null) return; // Complete

          RefreshCollection(CG, RowToUpdate, MovieForInqiure);
        }
      }
      catch (Exception ex) { Trace(DbgT.Exception, "NEW EXCEPTION:" + ex.Message); }
      finally { FuncTrace(false); }
    }

    /// <summary>
    /// Each call queues its own work item; the grid defaults to the current panel's grid.
    /// </summary>
    public void StartUpdatingCollectionView(MivaRia.CustomGrid CG = null, int StartRow = -1)
    {
      FuncTrace();
      if (CG == null) CG = ViewPanels.CurrentPG.CG;
      ThreadPool.QueueUserWorkItem(BackgroundCollectionUpdating, new stObjToBackground(CG, StartRow));
      FuncTrace(false);
    }

    /// <summary>
    /// An empty path goes to the FileInfo overload with no file, which only sets up the collection
    /// columns and adds no row.
    /// </summary>
    public MivaRia.CustomGrid.stRow AddFileToCustomGrid(MivaRia.CustomGrid cg, string FullPath, int index = -1)
    {
      if (FullPath != "")
      {
        return AddFileToCustomGrid(cg, new FileInfo(FullPath), index);
      }
      return AddFileToCustomGrid(cg);
    }

    /// <summary>
    /// Inserts a row for a file at index (-1 appends), with columns and mouse handlers that depend
    /// on whether the grid belongs to a collection panel. The row's ToolTip holds the full path,
    /// which is how other code finds the row's file. A missing file returns null.
    /// </summary>
    public MivaRia.CustomGrid.stRow AddFileToCustomGrid(MivaRia.CustomGrid cg, FileInfo fi = null, int index = -1)
    {
      MivaRia.CustomGrid.stRow SameRow = null;
      MivaRia.CustomGrid.stRow row = null;
      try
      {
        FuncTrace();

        bool SameFound = false;
        if (fi != null)
        {
          if (!fi.Exists) { return null; }

          int RowCount = cg.Rows.Count;
          /// Find the same record in the list. If found, just drag it. 
          for (int i = 0; i < RowCount; i++)
          {
            MivaRia.CustomGrid.stRow CurrentRow = cg.Rows[i];
            if (CurrentRow.ToolTip.ToString() == fi.FullName)
            {
              SameFound = true;
              SameRow = CurrentRow;
              break;
            }
          }

          // A file already present is never added twice: it is swapped into the target position,
          // or left alone when appending or when already there. In every such case the result is
          // null.
          if (SameFound)
          {
            if (index == -1) return null;
            if (SameRow.RowNum == index) return null;
            cg.SwapRows(SameRow.RowNum, index);
            return null;
          }
        }

        bool CollectionPanel = false;
        if (cg.Parent is Grid && (cg.Parent as Grid).Tag != null)
        {
          clPanelGrid pg = (cg.Parent as Grid).Tag as clPanelGrid;
          if (pg.PanType == PanelType.Collection) CollectionPanel = true;
        }

        if (CollectionPanel)
        {
          // The cached column counts are shared by all grids; captions are set again only when a
          // grid's column count differs from the cached one.
          if (cg.Cols.Count != CollectionColCount)
          {

            cg.SetCaptions((EvveVex.TransString)ts_CollectionColCaptions.Translation);

            CollectionColCount = cg.Cols.Count;

            // Only the name, aspect, size and date columns stay visible; the rest still hold data
            // filled by RefreshCollection.
            for (int c = 1; c < CollectionColCount; c++) cg.Cols[c].IsVisible = false;

            cg.Cols[0].TextAlignment = TextAlignment.Left;
            cg.Cols[8].IsVisible = true;      // Aspect

            cg.Cols[10].IsVisible = true;     // Size
            cg.Cols[10].Type = MivaRia.CustomGrid.eColType.FileSize;

            cg.Cols[11].IsVisible = true;     // Date
            cg.Cols[11].Type = MivaRia.CustomGrid.eColType.Date;
          }

          if (fi == null) return null;

          // Only the name is filled now; the other cells come later from the background refresh.
          row = cg.InsertLine(new TransString[] { Path.GetFileNameWithoutExtension(fi.Name) }, index);

          row.ContextMenu = tvi_ContextMenu;
          row.actMouseLeftButtonDown = cg_CollectionItem_MouseLeftButtonDown;
          row.actMouseLeftButtonUp = cg_CollectionItem_MouseLeftButtonUp;
          row.actMouseEnter = cg_CollectionItem_MouseEnter;
          row.actMouseDoubleClick = cg_CollectionItem_MouseDoubleClick;
        }

        if (!CollectionPanel)
        {
          if (cg.Cols.Count != FileListColCount)
          {
            cg.SetCaptions((EvveVex.TransString)ts_FileListColCaptions.Translation);
            cg.Cols[1].Type = MivaRia.CustomGrid.eColType.FileSize;

            cg.Cols[2].IsVisible = false;
            cg.Cols[2].Type = MivaRia.CustomGrid.eColType.Date;
            FileListColCount = cg.Cols.Count;
          }

          // File-list rows get name, raw byte length and modification time at once; the date
          // column stays hidden.
          row = cg.InsertLine(new TransString[] { fi.Name, fi.Length.ToString(), Convert.ToString(fi.LastWriteTime, CultureInfo.InstalledUICulture) });

          row.actMouseLeftButtonDown = cg_CollectionItem_MouseLeftButtonDown;
          row.actMouseMove = tv_FileListItem_MouseMove;
          row.actMouseDoubleClick = item_MouseDoubleClick;
        }

        row.ToolTip = fi.FullName;
        return row;
      }
      catch (Exception ex) { Trace(DbgT.Exception, "NEW EXCEPTION:" + ex.Message); }
      finally { FuncTrace(false); }
      return row;
    }

    /// <summary>
    /// While a grid row is being dragged, rows under the cursor show the plain arrow cursor.
    /// </summary>
    private void cg_CollectionItem_MouseEnter(MivaRia.CustomGrid.stRow Row, MouseEventArgs e)
    {
      if (DraggedItem.sender == null) return;

      if (!(DraggedItem.sender is MivaRia.CustomGrid.stRow)) return;

      Row.Cursor = Cursors.Arrow;
    }

    private void cg_CollectionItem_MouseDoubleClick(MivaRia.CustomGrid.stRow Row, MouseButtonEventArgs e) { }

    /// <summary>
    /// Completes a drop of a dragged row onto a row, or onto the grid background when Row is null,
    /// then restarts the info fill from that row. A click without movement drops a row onto itself;
    /// AddFileToCustomGrid finds it already at that index and does nothing.
    /// </summary>
    private void cg_CollectionItem_MouseLeftButtonUp(MivaRia.CustomGrid.stRow Row, MouseButtonEventArgs e)
    {
      try
      {
        FuncTrace();
        if (Row != null) ViewPanels.SetCurrentPG(Row);
        MivaRia.CustomGrid CG = ViewPanels.CurrentPG.CG;
        if (DraggedItem.sender == null) return;
        if (!(DraggedItem.sender is MivaRia.CustomGrid.stRow)) return;

        int Num = Row != null ? Row.RowNum : -1;
        int Num2 = Num;
        if (DraggedItem.tvi_List.Count == 0) // Treeview items drop has another algoritm
        {
          AddFileToCustomGrid(CG, (DraggedItem.sender as MivaRia.CustomGrid.stRow).ToolTip.ToString(), Num);
        }
        StartUpdatingCollectionView(CG, Num2);
      }
      catch (Exception ex) { Trace(DbgT.Exception, "NEW EXCEPTION:" + ex.Message); }
      finally { FuncTrace(false); }
    }

    /// <summary>
    /// Records the row as a possible drag source and starts the drag timer. In a directory panel
    /// with double-click-to-play on, it only selects and highlights the row; otherwise it passes
    /// the row straight to button_Click.
    /// </summary>
    private void cg_CollectionItem_MouseLeftButtonDown(MivaRia.CustomGrid.stRow Row, MouseButtonEventArgs e)
    {
      try
      {
        FuncTrace();
        DraggedItem.sender = Row;
        DraggedItem.index = Row.RowNum;

        DraggedItem.StartPoint = Mouse.GetPosition(this);
        MouseTimer.Start();

        ViewPanels.SetCurrentPG(Row);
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
      catch (Exception ex) { Trace(DbgT.Exception, "NEW EXCEPTION:" + ex.Message); }
      finally { FuncTrace(false); }
    }

    /// <summary>
    /// Gives the dragged file to a custom button. When called from the main window on release, the
    /// button is the first one whose grid is under the cursor; if there is none, nothing changes.
    /// </summary>
    private void button_MouseUp(object sender, RoutedEventArgs e)
    {
      try
      {
        FuncTrace(); 
        if (DraggedItem.sender == null) return;

        clCustomButton b = null;
        if (sender is MainWindow)
        {
          foreach (clButtonProperty bp in ButtonsCollection.ButtonProperties)
          {
            if (bp.AffectedButton != null && IsPointOverElement(bp.AffectedButton.BtnGrid)) { b = bp.AffectedButton; break;}
          }
          if (b == null) return;
        } 
        else b = sender as clCustomButton;

        clButtonProperty p = ButtonsCollection.GetButtonProperty(b);
        string Name;
        if (DraggedItem.sender is MivaRia.CustomGrid.stRow)
        {
          ///  Tooltip contains the FULL path + file name!
          Name = (DraggedItem.sender as MivaRia.CustomGrid.stRow).ToolTip.ToString(); 
        }
        else { Name = (DraggedItem.sender as Control).Tag.ToString(); }

        // The button is switched to file source and enabled, and its label is the file name
        // without extension: "D:\clips\intro.avi" becomes "intro".
        p.FileName = Name;
        p.Source = SourceType.File;
        p.ButtonEnabled = true;
        string shortName = new FileInfo(Name).Name;
        p.Name = Path.GetFileNameWithoutExtension(shortName);
      }
      catch (Exception ex) { Trace(DbgT.Exception, "NEW EXCEPTION:" + ex.Message); }
      finally { FuncTrace(false); }
    }
  }
}
