/*
 * Holds general helpers for a WPF desktop program and, in EvveVex, a registry that binds named
 * entries to runtime types and to the objects built from them. PathInfo splits a path once, at
 * construction, and IncName numbers its file name through Incrementor. SemaphoreQueue adds a
 * blocking wait to the bounded, locked LockQueue. SaveInfo.CreateItem stores itself in the static
 * CreatingInfo before it builds an instance. If AppFactory.GetSaveInfo or SetSaveInfo runs during
 * that build, it takes and clears CreatingInfo and binds the new object to that entry. AppTimer
 * drives every scheduled callback from one shared dispatcher timer.
 */
namespace Common
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Runtime.InteropServices;
  using System.Text;
  using System.Threading;
  using System.Windows;
  using System.Windows.Controls;
  using System.Xml;
  using System.Xml.Linq;
  using EvveVex;

  /// <summary>
  /// Read-only breakdown of one path string. Each part field starts as "" and stays "" when the
  /// path lacks that part.
  /// </summary>
  public class PathInfo
  {
    public readonly string Path ;
    public readonly string DrivePart ;
    public readonly string DriveName ;
    /// <summary>
    /// Omits the drive and keeps its leading and trailing separators: "C:\dir\f.txt" gives "\dir\",
    /// while Directory gives "C:\dir".
    /// </summary>
    public readonly string DirectoryPart ;
    public readonly string Directory ;   // Directory shortcut name (folder name)
    public readonly string FileName ;   // File name and extension after all directories
    public readonly string Extension ;   // Last dot '.' and extension characters after it
    public readonly string Ext ;  // lower invariant case extension
    public readonly string FileNameOnly ;
    /// <summary>
    /// Also set when DirectoryPart begins with a separator, as in "\dir\f.txt", which has no drive.
    /// </summary>
    public readonly bool IsPathRooted ;                 // Is on a root drives or net drives

    public static bool IsDirectorySeparator(char value)
    {
      return value == System.IO.Path.DirectorySeparatorChar || value == System.IO.Path.AltDirectorySeparatorChar ;
    }

    /// <summary>
    /// Used with IndexOfAny so that both the primary and the alternate separator split a path.
    /// </summary>
    public static readonly char[] DirectorySeparators = new char[]{ System.IO.Path.DirectorySeparatorChar , System.IO.Path.AltDirectorySeparatorChar } ;

    /// <summary>
    /// Three indexes do the work: ps ends the drive, se ends the directory part and pe is the
    /// length. Each stage returns early once the path is used up, so the later parts stay "".
    /// </summary>
    public PathInfo(string path)
    {
      Path = path.NotNull() ;
      int ps, pe, ss, se ;
      Ext = Extension = FileName = Directory = DirectoryPart = DriveName = DrivePart = FileNameOnly = "" ;
      if ( path.IsEmpty() )
        return ;

      ps = 0 ;
      pe = path.Length ;
  //  Drive
      if ( pe >= 2 && IsDirectorySeparator(path[0]) && IsDirectorySeparator(path[1]) )
      { // Net drive
        // Two leading separators mark a network path, and the drive runs up to the next separator
        // after the server name. "\\srv\share\f.txt" gives DrivePart "\\srv" and DriveName "srv".
        // With no further separator, the whole path is the drive.
        ps = path.IndexOfAny(PathInfo.DirectorySeparators,2) ;
        if ( ps < 0 )
          ps = path.Length ;
      }
      else
      { // Root drive
        // The drive ends just after a volume separator found before the first directory separator:
        // "C:\dir\f.txt" gives ps 2 and DriveName "C". The backward search covers indexes 1 to
        // pos, so a path that starts with a separator gets no drive. "C:f.txt" still yields "C:",
        // and "f.txt" yields ps 0.
        int pos = path.IndexOfAny(PathInfo.DirectorySeparators) ;
        if ( pos < 0 )
          ps = path.IndexOf(System.IO.Path.VolumeSeparatorChar) + 1 ;
        else
          ps = path.LastIndexOf(System.IO.Path.VolumeSeparatorChar, pos, pos) + 1 ;
      }
      if ( ps > 0 )
      {
        DrivePart = path.Substring(0,ps) ;
        DriveName = DrivePart.TrimStart(PathInfo.DirectorySeparators).TrimEnd(new char[]{ System.IO.Path.VolumeSeparatorChar }) ;
        IsPathRooted = true ;
      }

      // With nothing after the drive, as in "C:" or "\\srv", every directory and file field stays
      // "".
      if ( ps >= pe )  // Only drive ?
        return ;

  //  DirectoryPart (with directories)
      se = path.LastIndexOfAny(PathInfo.DirectorySeparators, pe-1, pe-ps) ;
      // se is the last separator at or after ps, found by searching back from the end over pe-ps
      // characters. The separators of the network prefix are therefore never counted.
      if ( se < 0 )
        se = ps ;  // No directories - path is file name only
      else
      {
        // se moves past the separator, so DirectoryPart keeps its trailing separator and the file
        // name starts at se.
        se++ ;
        DirectoryPart = path.Substring(ps,se-ps) ;
        if ( IsDirectorySeparator(DirectoryPart[0]) )
          IsPathRooted = true ;
      }
      // Taken from the start of the path, so Directory includes the drive: "C:\f.txt" gives "C:"
      // once the trailing separator is trimmed.
      Directory = path.Substring(0,se).TrimEnd(PathInfo.DirectorySeparators) ;

      // A path ending in a separator, such as "C:\dir\", has no file name and no extension.
      if ( se >= path.Length )  // Only path without file name ?
        return ;

  // FileName
      FileName = path.Substring(se) ;
      // The last dot splits the name from the extension. "a.b.txt" gives FileNameOnly "a.b" and
      // Extension ".txt". ".cfg" gives an empty FileNameOnly and Extension ".cfg".
      int i = FileName.LastIndexOf('.') ;  // Get file extension
      if ( i < 0 )
        FileNameOnly = FileName ;
      else
      {
        FileNameOnly = FileName.Substring(0,i) ;
        Extension = FileName.Substring(i) ;
        Ext = Extension.ToLowerInvariant() ;
      }
    }

    /// <summary>
    /// Rebuilds the path with number added to the bare file name, using Incrementor.None, which
    /// puts no separator before the digits. For "C:\dir\f007.txt" and 1, the digits 007 read as 7,
    /// and the new 8 is padded to three digits. A separator is added back only when the path had
    /// directories, because Directory has its trailing one trimmed.
    /// </summary>
    public string IncName( int number )
    {
      StringBuilder sb = new StringBuilder() ;
      sb.Append(Directory) ;
      if ( DirectoryPart.Length > 0 )
        sb.Append(System.IO.Path.DirectorySeparatorChar) ;
      sb.Append(Incrementor.None.Increment(FileNameOnly,number)) ;
      sb.Append(Extension) ;
      return sb.ToString() ;
    }

    /// <summary>
    /// Lets a string be passed wherever a PathInfo is expected; each conversion parses the string
    /// again.
    /// </summary>
    public static implicit operator PathInfo(string value)
    {
      return new PathInfo(value) ;
    }

    /// <summary>
    /// Cuts the last separator and everything after it. It returns false, leaving path unchanged,
    /// when there is no separator or the only one is at index 0.
    /// </summary>
    public static bool MakeParentDirectory( ref string path )
    {
      int ps = path.LastIndexOfAny(PathInfo.DirectorySeparators) ;
      if ( ps < 1 )
       return false ;
      path = path.Substring(0,ps) ;
      return true ;
    }

    /// <summary>
    /// Drops one trailing segment at a time until Directory.Exists succeeds or no separator is
    /// left. For "C:\a\b\c" where only "C:\a" exists, it returns "C:\a". If nothing along the way
    /// exists, it returns the last string tried.
    /// </summary>
    public static string ExistingPath( string path )
    {
      if ( path.IsEmpty() )
        return path ;

      while ( ! System.IO.Directory.Exists(path) )
      { // Remove last part of path for exising parent
        if ( ! MakeParentDirectory(ref path) )
        {
          break ;
        }
      }

      return path ;
    }

    /// <summary>
    /// Hands the nearest existing folder of path to Process.Start, so a path to a file or to a
    /// missing subfolder still targets its closest existing folder.
    /// </summary>
    public static void OpenFolder( string path )
    {
      System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(ExistingPath(path))) ;
    }
  }
  /// <summary>
  /// Bounded FIFO queue guarded by a private lock; once Limit is reached, Add refuses items instead
  /// of growing.
  /// </summary>
  public class LockQueue<T>
  {
    /// <summary>
    /// Changes must go through Add and GetItem. Using Queue directly bypasses both the lock and the
    /// _Count tracking.
    /// </summary>
    public Queue<T> Queue ;
    protected int _Limit ;
    /// <summary>
    /// Mirrors the queue size and is volatile, so Count can be read without the lock. The value may
    /// already be stale when the caller acts on it.
    /// </summary>
    protected volatile int _Count ;
    private Object Lock ;

    public LockQueue( int limit )
    {
      _Limit = limit ;
      _Count = 0 ;
      Queue = new Queue<T>(limit) ;
      Lock = new Object() ;
    }
  //------------------------------ Properties
    public int Count
    {
      get
      {
        return _Count ;
      }
    }
    public int Limit
    {
      get
      {
        return _Limit ;
      }
    }

  //------------------------------ Methods
    public bool Add( T item )
    {
      lock ( Lock )
      {
        // Checked inside the lock, so two concurrent Adds at Limit - 1 cannot both pass and
        // overshoot.
        if ( Count >= Limit )
          return false ;
        Queue.Enqueue(item) ;
        _Count++ ;
      }
      return true ;
    }

    /// <summary>
    /// Does not block: on an empty queue it returns false and leaves item as default(T).
    /// </summary>
    public bool GetItem( out T item )
    {
      item = default(T) ;
      lock ( Lock )
      {
        if ( Count == 0 )
        {
          return false ;
        }
        item = Queue.Dequeue() ;
        _Count-- ;
      }
      return true ;
    }
  }

  /// <summary>
  /// Adds a semaphore whose count follows the number of queued items, so consumers can sleep until
  /// an item arrives. Add and GetItem hide the base methods rather than override them. Calls made
  /// through a LockQueue&lt;T&gt; reference therefore skip the semaphore, and its count drifts from
  /// the queue.
  /// </summary>
  public class SemaphoreQueue<T> : LockQueue<T>
  {
    public Semaphore Semaphore ;

    public SemaphoreQueue( int limit )
      : base(limit)
    {
      // Starts at zero because the queue starts empty; the maximum equals the limit, the most
      // items Add accepts.
      Semaphore = new Semaphore(0,limit) ;
    }

    public new bool Add( T item )
    {
      if ( ! base.Add(item) )
        return false ;
      // Released only after the item is queued, so a waiter woken by this release finds an item.
      Semaphore.Release() ;
      return true ;
    }

    /// <summary>
    /// Passes -1, which makes WaitOne wait with no time limit.
    /// </summary>
    public new bool GetItem( out T item )
    {
      return WaitForItem(out item, -1) ;
    }

    /// <summary>
    /// timeout is in milliseconds. On timeout it returns false, leaves item as default(T) and does
    /// not touch the queue. Each successful wait consumes one release, and each release was paired
    /// with one enqueue.
    /// </summary>
    public bool WaitForItem( out T item, int timeout )
    {
      item = default(T) ;
      if ( !Semaphore.WaitOne(timeout) )
      {
        return false ;
      }
      return base.GetItem(out item) ;
    }
  }

  /// <summary>
  /// Serves standard Windows icons as WPF images, converting each on first request and caching it
  /// in its private field.
  /// </summary>
  public static class SystemImage
  {
    public static System.Windows.Media.Imaging.BitmapSource Application {get { return GetIcon(ref _Application, System.Drawing.SystemIcons.Application) ; } }
    public static System.Windows.Media.Imaging.BitmapSource Asterisk    {get { return GetIcon(ref _Asterisk   , System.Drawing.SystemIcons.Asterisk   ) ; } }
    public static System.Windows.Media.Imaging.BitmapSource Error       {get { return GetIcon(ref _Error      , System.Drawing.SystemIcons.Error      ) ; } }
    public static System.Windows.Media.Imaging.BitmapSource Exclamation {get { return GetIcon(ref _Exclamation, System.Drawing.SystemIcons.Exclamation) ; } }
    public static System.Windows.Media.Imaging.BitmapSource Hand        {get { return GetIcon(ref _Hand       , System.Drawing.SystemIcons.Hand       ) ; } }
    public static System.Windows.Media.Imaging.BitmapSource Information {get { return GetIcon(ref _Information, System.Drawing.SystemIcons.Information) ; } }
    public static System.Windows.Media.Imaging.BitmapSource Question    {get { return GetIcon(ref _Question   , System.Drawing.SystemIcons.Question   ) ; } }
    public static System.Windows.Media.Imaging.BitmapSource Shield      {get { return GetIcon(ref _Shield     , System.Drawing.SystemIcons.Shield     ) ; } }
    public static System.Windows.Media.Imaging.BitmapSource Warning     {get { return GetIcon(ref _Warning    , System.Drawing.SystemIcons.Warning    ) ; } }
    public static System.Windows.Media.Imaging.BitmapSource WinLogo     {get { return GetIcon(ref _WinLogo    , System.Drawing.SystemIcons.WinLogo    ) ; } }

    /// <summary>
    /// Maps the enum value to the cached property; any value not listed returns null.
    /// </summary>
    public static System.Windows.Media.Imaging.BitmapSource Icon( SystemIcon id )
    {
      switch ( id )
      {
      case SystemIcon.Application: return Application ;
      case SystemIcon.Asterisk   : return Asterisk    ;
      case SystemIcon.Error      : return Error       ;
      case SystemIcon.Exclamation: return Exclamation ;
      case SystemIcon.Hand       : return Hand        ;
      case SystemIcon.Information: return Information ;
      case SystemIcon.Question   : return Question    ;
      case SystemIcon.Shield     : return Shield      ;
      case SystemIcon.Warning    : return Warning     ;
      case SystemIcon.WinLogo    : return WinLogo     ;
      default: return null ;
      }
    }

    private static System.Windows.Media.Imaging.BitmapSource _Application ;
    private static System.Windows.Media.Imaging.BitmapSource _Asterisk    ;
    private static System.Windows.Media.Imaging.BitmapSource _Error       ;
    private static System.Windows.Media.Imaging.BitmapSource _Exclamation ;
    private static System.Windows.Media.Imaging.BitmapSource _Hand        ;
    private static System.Windows.Media.Imaging.BitmapSource _Information ;
    private static System.Windows.Media.Imaging.BitmapSource _Question    ;
    private static System.Windows.Media.Imaging.BitmapSource _Shield      ;
    private static System.Windows.Media.Imaging.BitmapSource _Warning     ;
    private static System.Windows.Media.Imaging.BitmapSource _WinLogo     ;

    /// <summary>
    /// save is the cache field passed by ref, so the first call fills it and later calls return the
    /// same image.
    /// </summary>
    private static System.Windows.Media.Imaging.BitmapSource GetIcon( ref System.Windows.Media.Imaging.BitmapSource save, System.Drawing.Icon icon )
    {
      if ( save == null )
        save = GetBitmapSourceFromIconAsIcon(icon) ;
      return save ;
    }

    public static System.Windows.Media.Imaging.BitmapSource GetBitmapSourceFromIconAsIcon( System.Drawing.Icon icon )
    {
      // Writes the icon to memory in icon file format for WPF to decode. The seek is needed
      // because Save leaves the position at the end, where the decoder would find no data.
      System.IO.MemoryStream m = new System.IO.MemoryStream() ;

      icon.Save(m) ;
      m.Seek(0,System.IO.SeekOrigin.Begin) ;
      return System.Windows.Media.Imaging.BitmapFrame.Create(m) ;
    }

    /// <summary>
    /// Int32Rect.Empty converts the whole icon at its own size.
    /// </summary>
    public static System.Windows.Media.Imaging.BitmapSource GetBitmapSourceFromIcon( IntPtr icon )
    {
      return System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(icon, System.Windows.Int32Rect.Empty,  System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions()) ;
    }

    /// <summary>
    /// Returns null instead of throwing when the icon cannot be extracted, for example for a
    /// missing file or a malformed path.
    /// </summary>
    public static System.Windows.Media.Imaging.BitmapSource Associated( string file )
    {
      try
      {
        return GetBitmapSourceFromIcon(System.Drawing.Icon.ExtractAssociatedIcon(file).Handle) ;
      }
      catch
      {
        return null ;
      }
    }
  }

  /// <summary>
  /// Changes native style bits of a WPF window through the user32 window-long calls.
  /// </summary>
  public static class WindowStyle
  {
    [DllImport("user32.dll", SetLastError = true)]
    private static extern uint GetWindowLong(IntPtr hWnd, int nIndex);

    [DllImport("user32.dll")]
    private static extern uint SetWindowLong(IntPtr hWnd, int nIndex, uint dwNewLong);

  #region Window Style Fields
    const int GWL_WNDPROC = -4 ;
    const int GWL_HINSTANCE = -6 ;
    const int GWL_HWNDPARENT = -8 ;
    const int GWL_STYLE = -16 ;
    const int GWL_EXSTYLE = -20 ;
    const int GWL_USERDATA = -21 ;
    const int GWL_ID = -12 ;
    const UInt32 WS_OVERLAPPED = 0x00000000 ;
    const UInt32 WS_POPUP = 0x80000000 ;
    const UInt32 WS_CHILD = 0x40000000 ;
    const UInt32 WS_MINIMIZE = 0x20000000 ;
    const UInt32 WS_VISIBLE = 0x10000000 ;
    const UInt32 WS_DISABLED = 0x08000000 ;
    const UInt32 WS_CLIPSIBLINGS = 0x04000000 ;
    const UInt32 WS_CLIPCHILDREN = 0x02000000 ;
    const UInt32 WS_MAXIMIZE = 0x01000000 ;
    const UInt32 WS_CAPTION = 0x00c00000 ;  /* WS_BORDER | WS_DLGFRAME */
    const UInt32 WS_BORDER = 0x00800000 ;
    const UInt32 WS_DLGFRAME = 0x00400000 ;
    const UInt32 WS_VSCROLL = 0x00200000 ;
    const UInt32 WS_HSCROLL = 0x00100000 ;
    const UInt32 WS_SYSMENU = 0x00080000 ;
    const UInt32 WS_THICKFRAME = 0x00040000 ;
    const UInt32 WS_GROUP = 0x00020000 ;
    const UInt32 WS_TABSTOP = 0x00010000 ;
    /// <summary>
    /// These two values share bits with WS_GROUP and WS_TABSTOP; which meaning applies depends on
    /// the kind of window.
    /// </summary>
    const UInt32 WS_MINIMIZEBOX = 0x00020000 ;
    const UInt32 WS_MAXIMIZEBOX = 0x00010000 ;
  #endregion

    /// <summary>
    /// Reads the style, clears the minimize and maximize box bits and writes it back, leaving every
    /// other bit as it was. WindowInteropHelper.Handle is zero until the native window exists, so
    /// call this after SourceInitialized or Show.
    /// </summary>
    public static void SetNoMinMaxButton( System.Windows.Window wnd )
    {
      IntPtr hWnd = new System.Windows.Interop.WindowInteropHelper(wnd).Handle ;
      uint dwStyle = GetWindowLong(hWnd, GWL_STYLE);
      dwStyle &= ~(WS_MINIMIZEBOX | WS_MAXIMIZEBOX);
      SetWindowLong(hWnd, GWL_STYLE, dwStyle);
    }
  }

  /// <summary>
  /// Raw kernel32 file calls. Callers compare a CreateFile handle against INVALID_HANDLE_VALUE and
  /// must release it with CloseHandle.
  /// </summary>
  public class WinFileApi
  {
    public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
    public static readonly IntPtr INVALID_SET_FILE_POINTER = new IntPtr(-1);

    /// <summary>
    /// CreateFile Desired Access enumeration for the dwDesiredAccess parameter
    /// </summary>
    [Flags]
    public enum Access : uint { GENERIC_READ = 0x80000000, GENERIC_WRITE = 0x40000000, }
    /// <summary>
    /// CreateFile Share Mode enumeration for the dwShareMode parameter
    /// </summary>
    [Flags]
    public enum Share : uint {FILE_SHARE_NONE = 0x0, FILE_SHARE_READ = 0x00000001, FILE_SHARE_WRITE = 0x00000002, FILE_SHARE_DELETE = 0x00000004, }

    /// <summary>
    /// CreateFile Creation Disposition enumeration for the dwCreationDisposition parameter
    /// </summary>
    public enum Creation : uint { CREATE_NEW = 1, CREATE_ALWAYS = 2, OPEN_EXISTING = 3, OPEN_ALWAYS = 4, TRUNCATE_EXSTING = 5 }

    /// <summary>
    /// Values combined with bitwise OR into the dwFlagsAndAttributes argument.
    /// </summary>
    [Flags]
    public enum FlagsAndAttributes : uint {
      FILE_ATTRIBUTES_ARCHIVE     = 0x00000020,
      FILE_ATTRIBUTE_HIDDEN       = 0x00000002,
      FILE_ATTRIBUTE_NORMAL       = 0x00000080,
      FILE_ATTRIBUTE_OFFLINE      = 0x00001000,
      FILE_ATTRIBUTE_READONLY     = 0x00000001,
      FILE_ATTRIBUTE_SYSTEM       = 0x00000004,
      FILE_ATTRIBUTE_TEMPORARY    = 0x00000100,
      FILE_FLAG_WRITE_THROUGH     = 0x80000000,
      FILE_FLAG_OVERLAPPED        = 0x40000000,
      FILE_FLAG_NO_BUFFERING      = 0x20000000,
      FILE_FLAG_RANDOM_ACCESS     = 0x10000000,
      FILE_FLAG_SEQUENTIAL_SCAN   = 0x08000000,
      FILE_FLAG_DELETE_ON         = 0x04000000,
      FILE_FLAG_POSIX_SEMANTICS   = 0x01000000,
      FILE_FLAG_OPEN_REPARSE_POINT= 0x00200000,
      FILE_FLAG_OPEN_NO_CALL      = 0x00100000
    }

    /// <summary>
    /// SetLastError = true lets Marshal.GetLastWin32Error report the cause of a failure; a failed
    /// call returns INVALID_HANDLE_VALUE.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern IntPtr CreateFile(
          string lpFileName,
          Access dwAccess,
          Share dwShare,
          IntPtr lpSecurityAttributes,
          Creation dwCreation,
          FlagsAndAttributes dwFlagsAndAttributes,
          IntPtr hTemplateFile);

    [DllImport("kernel32", SetLastError = true)]
    public static extern int CloseHandle(IntPtr hObject);

    /// <summary>
    /// cbThatWereRead receives the byte count actually read, which can be less than cbToRead near
    /// the end of the file.
    /// </summary>
    [DllImport("kernel32", SetLastError = true)]
    public static extern bool ReadFile(IntPtr hFile, byte[] aBuffer, uint cbToRead, ref uint cbThatWereRead, IntPtr pOverlapped);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool WriteFile(IntPtr hFile, byte[] aBuffer, uint cbToWrite, ref uint cbThatWereWritten, IntPtr pOverlapped);

    public enum Origin : uint { FILE_BEGIN = 0, FILE_CURRENT = 1, FILE_END = 2 }

    /// <summary>
    /// Passing IntPtr.Zero for pDistanceToMoveHigh limits the move to a signed 32-bit distance.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern uint SetFilePointer(IntPtr hFile, int cbDistanceToMove, IntPtr pDistanceToMoveHigh, Origin fMoveMethod);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool SetEndOfFile(IntPtr hFile);

    /// <summary>
    /// With IntPtr.Zero for pFileSizeHigh, only the low 32 bits of the size are returned.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern uint GetFileSize(IntPtr hFile, IntPtr pFileSizeHigh);
  }

  /// <summary>
  /// Reads and writes XML holding several top-level elements, which a normal document reader
  /// rejects; the Fragment settings below allow it.
  /// </summary>
  public static class XmlFragments
  {
    /// <summary>
    /// Returns each top-level element as its own XElement, in file order. Nested elements stay
    /// inside their parent, because reading the subtree moves the reader past the element's
    /// contents. A positive limit stops after that many: limit 2 on
    /// "&lt;a/&gt;&lt;b/&gt;&lt;c/&gt;" gives a and b. Zero or less reads everything.
    /// </summary>
    public static List<XElement> Load( string file, int limit=0 )
    {
      List<XElement> list = new List<XElement>() ;
      using ( StreamReader sr = new StreamReader(file) )
      using ( XmlReader xr = XmlReader.Create(sr,XRSettings) )
      {
        while ( xr.Read() )
        {
          if ( xr.NodeType == XmlNodeType.Element )
          {
            list.Add(XElement.Load(xr.ReadSubtree())) ;
            if ( limit > 0 )
            { limit-- ;
              if ( limit == 0 )
                break ;
            }
          }
        }
      }
      return list ;
    }
    /// <summary>
    /// Same as Load, but over a string; an empty string gives an empty list.
    /// </summary>
    public static List<XElement> Parse( string value, int limit=0 )
    {
      List<XElement> list = new List<XElement>() ;
      using ( StringReader sr = new StringReader(value) )
      using ( XmlReader xr = XmlReader.Create(sr,XRSettings) )
      {
        while ( xr.Read() )
        {
          if ( xr.NodeType == XmlNodeType.Element )
          {
            list.Add(XElement.Load(xr.ReadSubtree())) ;
            if ( limit > 0 )
            { limit-- ;
              if ( limit == 0 )
                break ;
            }
          }
        }
      }
      return list ;
    }

    /// <summary>
    /// Writes the elements one after another, indented and without an XML declaration, replacing
    /// any existing file. An empty sequence leaves the file empty.
    /// </summary>
    public static void Save( string file, IEnumerable<XElement> elements )
    {
      using ( StreamWriter sw = new StreamWriter(file) )
      using ( XmlWriter xw = XmlWriter.Create(sw,XWSettings) )
      {
        foreach ( var item in elements )
          item.WriteTo(xw) ;
      }
    }

    /// <summary>
    /// Produces the same text Save would write, returned as a string.
    /// </summary>
    public static string Format( IEnumerable<XElement> elements )
    {
      StringBuilder sb = new StringBuilder() ;
      using ( XmlWriter xw = XmlWriter.Create(sb,XWSettings) )
      {
        foreach ( var item in elements )
          item.WriteTo(xw) ;
      }
      return sb.ToString() ;
    }

    /// <summary>
    /// Fragment conformance lets the reader accept more than one root element.
    /// </summary>
    static private XmlReaderSettings XRSettings = new XmlReaderSettings(){ ConformanceLevel = ConformanceLevel.Fragment } ;
    /// <summary>
    /// Shared by Save and Format: indented output, no declaration, several roots allowed.
    /// </summary>
    static private XmlWriterSettings XWSettings = new XmlWriterSettings(){ ConformanceLevel = ConformanceLevel.Fragment, Indent = true, OmitXmlDeclaration = true } ;
  }
}

namespace EvveVex
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;
  using System.Threading;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Media.Imaging;
  using System.IO;
  using Common;

  //-----------------------------

    public class TypeInfo<T,TypeT> : TypeInfo, IStaticFieldNotify where TypeT : TypeInfo<T,TypeT> where T : class
    {
      /// <summary>
      /// Parameterless constructor needed by the new() constraint that SaveInfo uses to create
      /// TypeT.
      /// </summary>
      public TypeInfo() {}

      /// <summary>
      /// Adds this instance to the shared Types list, then calls GetTypeInfo. Each call appends
      /// again, so an instance notified twice appears twice.
      /// </summary>
      public void StaticFieldNotify( string assembly, string type, string name )
      {
        Types.Add((TypeT)this) ;
        GetTypeInfo() ;
      }

      /// <summary>
      /// One list per closed generic type. SaveInfo.SetMembersFrom searches it to resolve an
      /// entry's stored name to its type.
      /// </summary>
      public static List<TypeT> Types = new List<TypeT>() ;

      /// <summary>
      /// Taken for a saved item whose type name is not found; null drops such items.
      /// </summary>
      public static TypeT Dummy ;
    }

    /// <summary>
    /// Named entry that ties a TypeT to its settings and, once built, to the live T object.
    /// </summary>
    public class SaveInfo<T,TypeT,SaveT> : AppItem where TypeT : TypeInfo<T,TypeT>, new() where T : class where SaveT : SaveInfo<T,TypeT,SaveT>
    {
      [AutoInit]
      public Item<TransString> Title ;  // Null - use TypeInfo Title

      /// <summary>
      /// Exposed as text through SettingsStr for the created object.
      /// </summary>
      [AutoInit]
      public ItemCarryNE Settings ;

      /// <summary>
      /// Set by a constructor, by SetTypeName, or after loading by SetMembersFrom. Stays null for
      /// an unknown type name when Dummy is null.
      /// </summary>
      public TypeT TypeInfo ;

      /// <summary>
      /// Every entry that runs InitOverride lands here; AppFactory.ModuleInit then copies these
      /// into its Saves list.
      /// </summary>
      public static List<SaveT> Initial = new List<SaveT>() ;

      /// <summary>
      /// Null until CreateItem, GetSaveInfo or SetSaveInfo binds an object. CloseItem resets it, so
      /// CreateItem can build a fresh one.
      /// </summary>
      public T CreatedItem ;      // Loaded object instance

      public SaveInfo(){}

      /// <summary>
      /// Without a name, the entry takes the type's Str plus " 1" from the Space incrementor: a
      /// type Str "Viewer" gives "Viewer 1". Unlike SetTypeName(Type, string), this constructor
      /// does not call GetTypeInfo.
      /// </summary>
      public SaveInfo( Type type, string name )
      {
        TypeInfo = new TypeT() ;
        TypeInfo.SetType(type) ;
        Str = name ?? Incrementor.Space.Increment(TypeInfo.Str,1) ;
      }

      public SaveInfo( TypeT type, string name )
      {
        SetTypeName(type,name) ;
      }

      public TransString TitleVal    // if no Title then get TypeInfo.Title
      {
        get
        {
          // A set Title wins; a null Title.Val falls back to the type's Title.
          return Title.Val ?? TypeInfo.Title ;
        }
        set
        {
          SetTitle(value) ;
        }
      }

      public string SettingsStr      // Settings string for object use
      {
        get
        {
          return Settings.Str ;
        }
        set
        {
          Settings.Str = value ;
        }
      }

      public virtual void SetTitle( TransString title )
      {
        Title.Val = title ;
      }

      /// <summary>
      /// Static per closed generic type, so all entries of one factory share it; non-null only
      /// while CreateItem is building an instance.
      /// </summary>
      public static SaveT CreatingInfo ;

      /// <summary>
      /// Does nothing if an object is already bound. Otherwise it publishes this entry in
      /// CreatingInfo and builds the instance, then checks the slot. If a call made during
      /// construction, such as GetSaveInfo or SetSaveInfo, cleared the slot, that call already
      /// bound the object, and this method stops. Otherwise it clears the slot and binds the object
      /// itself.
      /// </summary>
      public virtual void CreateItem()
      {
        if ( CreatedItem != null )
          return ;

        CreatingInfo = (SaveT)this ;
        T item = (T)TypeInfo.CreateInstance() ;
        if ( CreatingInfo == null )
          return ;
        CreatingInfo = null ;

        SetCreatedItem(item) ;
      }

      /// <summary>
      /// Every binding in this file passes through this virtual hook, so a derived entry can react
      /// when an object is attached.
      /// </summary>
      public virtual void SetCreatedItem( T item )
      {
        CreatedItem = item ;
      }

      public virtual void CloseItem()
      {
        CreatedItem = null ;
      }

      /// <summary>
      /// Resolves the type details and queues the entry in Initial for the factory.
      /// </summary>
      protected override void InitOverride()
      {
        base.InitOverride() ;
        TypeInfo.GetTypeInfo() ;
        Initial.Add((SaveT)this) ;
      }

      /// <summary>
      /// After members are copied from a stored item, a missing TypeInfo is looked up in Types by
      /// Str with its space-number suffix removed. "Viewer 2" searches for "Viewer". An unknown
      /// name falls back to Dummy.
      /// </summary>
      protected override void SetMembersFrom( IItem item )
      {
        base.SetMembersFrom(item) ;
        if ( TypeInfo == null )
          TypeInfo = TypeInfo<T,TypeT>.Types.Find(Incrementor.Space.Basic(Str)) ?? TypeInfo<T,TypeT>.Dummy ; // Search for TypeInfo
      }

      /// <summary>
      /// Builds a fresh type description for a runtime Type and fills it through GetTypeInfo before
      /// naming the entry the way the constructors do.
      /// </summary>
      public void SetTypeName( Type type, string name )
      {
        TypeInfo = new TypeT() ;
        TypeInfo.SetType(type) ;
        TypeInfo.GetTypeInfo() ;
        Str = name ?? Incrementor.Space.Increment(TypeInfo.Str,1) ;
      }

      /// <summary>
      /// Reuses the given TypeT instead of creating one, so several entries can share one type
      /// description.
      /// </summary>
      public void SetTypeName( TypeT type, string name  )
      {
        TypeInfo = type ;
        Str = name ?? Incrementor.Space.Increment(TypeInfo.Str,1) ;
      }
    }

    public class SaveInfoList<T,TypeT,SaveT> : SaveItemList<SaveT> where TypeT : TypeInfo<T,TypeT>, new() where T : class where SaveT : SaveInfo<T,TypeT,SaveT>, new()
    {
      /// <summary>
      /// When stored items are merged, only entries whose TypeInfo was resolved pass the filter.
      /// With Dummy left null, entries of unregistered types are dropped.
      /// </summary>
      protected override void SetItemsFrom( IItem item )
      {
        MergeItemsFrom(item,t => t.TypeInfo != null) ;
      }
    }

    /// <summary>
    /// Module that owns the Saves list and gives each created object its entry.
    /// </summary>
    public class AppFactory<T,TypeT,SaveT> : AppModule where TypeT : TypeInfo<T,TypeT>, new() where T : class where SaveT : SaveInfo<T,TypeT,SaveT>, new()
    {
      [AutoInit]
      public SaveInfoList<T,TypeT,SaveT> Saves ;

      public AppFactory() {}

      /// <summary>
      /// Copies every entry queued in SaveInfo.Initial into Saves through AddSaveInfo.
      /// </summary>
      public override void ModuleInit()
      {
        base.ModuleInit() ;
        foreach ( var info in SaveInfo<T,TypeT,SaveT>.Initial )
          AddSaveInfo(info) ;
      }

      /// <summary>
      /// Hands the Space incrementor to AddFreeName, the same numbering style SaveInfo uses for
      /// default names.
      /// </summary>
      public SaveT AddSaveInfo( SaveT info )
      {
        return Saves.AddFreeName(info,Incrementor.Space) ;
      }

      public SaveT NewSaveInfo( TypeT type, string name )
      {
        SaveT info = new SaveT() ;
        info.SetTypeName(type, name) ;
        return AddSaveInfo(info) ;
      }

      /// <summary>
      /// Returns the entry called name, creating and adding one of type when none exists. No object
      /// is bound here.
      /// </summary>
      public SaveT GetSaveInfo( TypeT type, string name )
      {
        SaveT info = Saves.Find(name) ;
        if ( info == null )
        {
          info = NewSaveInfo(type,name) ;
        }
        return info ;
      }

      /// <summary>
      /// Finds the entry for a just-built object. During CreateItem, it takes the pending entry
      /// from CreatingInfo and clears it, which tells CreateItem the binding is done. Otherwise it
      /// returns the entry already holding item. Failing that, it uses the free entry called name,
      /// or else a new entry typed from type or from item's runtime type. It then binds item to the
      /// chosen entry.
      /// </summary>
      public SaveT GetSaveInfo( T item, TypeT type, string name )
      {
        SaveT info = SaveInfo<T,TypeT,SaveT>.CreatingInfo ;
        if ( info != null )
        {
          SaveInfo<T,TypeT,SaveT>.CreatingInfo = null ;
        }
        else
        {
          foreach ( var i in Saves )
            if ( i.CreatedItem == item )
              return i ;

          if ( ! Saves.Find(name,out info) || info.CreatedItem != null )
          {
            info = new SaveT() ;
            if ( type != null )
              info.SetTypeName(type,name) ;
            else
              info.SetTypeName(item.GetType(),name) ;
            AddSaveInfo(info) ;
          }
        }
        info.SetCreatedItem(item) ;
        return info ;
      }

      /// <summary>
      /// Binds item to info and reports whether it ended up there. A pending CreatingInfo wins:
      /// item is bound to it, and the result is true only if that entry is info. Otherwise the
      /// result is false when info holds another object or another entry already holds item.
      /// </summary>
      public bool SetSaveInfo( T item, SaveT info )
      {
        SaveT i = SaveInfo<T,TypeT,SaveT>.CreatingInfo ;
        if ( i != null )
        {
          SaveInfo<T,TypeT,SaveT>.CreatingInfo = null ;
          i.SetCreatedItem(item) ;
          return i == info ;
        }
        else if ( info.CreatedItem == item )
          return true ;
        else if ( info.CreatedItem != null )
          return false ;
        else
        {
          foreach ( var k in Saves )
            if ( k.CreatedItem == item )
              return false ;
          info.SetCreatedItem(item) ;
          return true ;
        }
      }
    }

    //--- Name made from reflection
    public class AutoNamed : IStaticFieldNotify
    {
      /// <summary>
      /// Given directly through the string conversion, or filled in on notification.
      /// </summary>
      public string Name ;

      protected AutoNamed() {}

      /// <summary>
      /// Null converts to null in both directions.
      /// </summary>
      public static implicit operator string( AutoNamed value )
      {
        return value == null ? null : value.Name ;
      }

      public static implicit operator AutoNamed( string value )
      {
        return value == null ? null : new AutoNamed{ Name = value  } ;
      }

      public void StaticFieldNotify( string assembly, string type, string name )
      {
        FieldNotify(assembly, type, name) ;
      }

      /// <summary>
      /// Keeps a Name that is already set; otherwise builds group.name, so "Colors" and "Red" give
      /// "Colors.Red". OnNamed runs in both cases. StaticFieldNotify passes its type argument as
      /// group.
      /// </summary>
      protected virtual void FieldNotify( string module, string group, string name )
      {
        if ( Name == null )
          Name = group + "." + name ;
        OnNamed() ;
      }

      protected virtual void OnNamed()
      {}
    }

    /// <summary>
    /// Splits a trailing number off a string and rewrites it, keeping the zero padding, to produce
    /// numbered names.
    /// </summary>
    public class Incrementor
    {
      public string Separator ;  // '_' '-' '#' '$'

      /// <summary>
      /// Reads the trailing decimal digits as number, then requires Separator just before them.
      /// With Space, "Item 12" gives "Item" and 12. "Item12" returns false and leaves basic as the
      /// whole string. With an empty separator, any string succeeds; with no digits the number is
      /// 0.
      /// </summary>
      public bool Split(string value, out string basic, out int number)
      {
        basic = value ;
        number = 0 ;
        if ( value == null )
          return false ;
        int ab = 0 ;
        int a = 1 ;
      // Number
        int i = value.Length ;
        while ( i > 0 && value[i-1] >= '0' && value[i-1] <= '9' )
        {
          i-- ;
          // a is the place value, so "307" adds 7, then 0, then 300. A digit run longer than an
          // int can hold overflows.
          ab += a * (value[i] - '0') ;
          a *= 10 ;
        }
      // Separator
        if ( Separator != null )
        {
          int l = Separator.Length ;
          if ( l > i )
            return false ;
          for ( int j = 0 ; j < l ; j++ )
          {
            if ( Separator[j] != value[i-l+j] )
              return false ;
          }
          i -= l ;
        }
      // Final
        basic = value.Substring(0,i) ;
        number = ab ;
        return true ;
      }

      /// <summary>
      /// Returns the part before the separator and number, or the whole string when Split fails.
      /// </summary>
      public string Basic(string value)
      {
        string basic ;
        int number ;
        Split(value, out basic, out number) ;
        return basic ;
      }

      /// <summary>
      /// When Split fails, it appends the separator and add, so Space turns "Item" into "Item 1".
      /// Otherwise the number grows by add and is padded back to its old width. "Item 09" plus 1
      /// gives 10 with no padding; "Item 007" plus 1 gives 8 with two zeros.
      /// </summary>
      public string Increment(string value, int add)
      {
        if ( value == null )
          return null ;
        string basic ;
        int number ;
        if ( ! Split(value, out basic, out number) )
          return value + Separator.NotNull() + InvariantConvertionExtensions.ToIString(add) ;

        string num = (number+add).ToString() ;
        int addzeros = value.Length - basic.Length - Separator.SafeLength() - num.Length ;
        var sm = SM.New + basic + Separator ;
        while ( addzeros > 0 )
        {
          sm.Add('0') ;
          addzeros-- ;
        }
        return sm + num ;
      }

      /// <summary>
      /// Increments until value is not in strings: with "Item" and "Item 1" taken, "Item" becomes
      /// "Item 2". strings is scanned again on each step.
      /// </summary>
      public string FreeName( IEnumerable<string> strings, string value )
      {
        while ( strings.Contains(value) )
          value = Increment(value, 1) ;
        return value ;
      }


      /// <summary>
      /// None puts the number straight after the text, Space adds a blank first, Underscore adds
      /// "_".
      /// </summary>
      public static readonly Incrementor None = new Incrementor{ Separator = "" } ;
      public static readonly Incrementor Space = new Incrementor{ Separator = " " } ;
      public static readonly Incrementor Underscore = new Incrementor{ Separator = "_" } ;
    }

    /// <summary>
    /// Extension helpers and ready-made ITransNotify targets for reporting translated messages.
    /// </summary>
    public static class TransNotify
    {
      public enum Kind
      { None, Error, Warning }

      public static void Error( this ITransNotify notify, TransString text )
      {
        notify.Message(text,Kind.Error) ;
      }

      public static void Warning( this ITransNotify notify, TransString text )
      {
        notify.Message(text,Kind.Warning) ;
      }

      /// <summary>
      /// Discards every message and reports IsEnabled as false.
      /// </summary>
      class DummyNotify : ITransNotify
      {
        public bool IsEnabled { get { return false ;} }

        public void Message( TransString text, Kind kind )
        {}
      }

      public static readonly ITransNotify Dummy = new DummyNotify() ;

      /// <summary>
      /// Shows each message at once through NotifyWindow. Error and Warning get their own calls;
      /// any other kind is shown as a plain message.
      /// </summary>
      class ToNotifyWindow : ITransNotify
      {
        public bool IsEnabled { get { return true ;} }

        public void Message( TransString text, Kind kind )
        {
          switch ( kind )
          {
          case Kind.Error: NotifyWindow.Error(text) ; break ;
          case Kind.Warning: NotifyWindow.Warning(text) ; break ;
          default: NotifyWindow.Message(text) ; break ;
          }
        }
      }

      public static readonly ITransNotify Window = new ToNotifyWindow() ;

        /// <summary>
        /// Queues the call through AppDispatcher.BeginInvoke and returns at once; when the queued
        /// call runs, it forwards to Window.
        /// </summary>
        class DispatchToNotifyWindow : ITransNotify
      {
        public bool IsEnabled { get { return true ;} }

        public void Message( TransString text, Kind kind )
        {
          AppDispatcher.BeginInvoke(() => TransNotify.Window.Message(text, kind)) ;
        }
      }

      public static readonly ITransNotify DispatchWindow = new DispatchToNotifyWindow() ;

    }

    /// <summary>
    /// Scheduled callbacks driven by one shared DispatcherTimer ticking every 0.02 seconds, so
    /// timing is no finer than that. Each AppTimer keeps its own due time and interval.
    /// </summary>
    public class AppTimer
    {
      /// <summary>
      /// While true, the callback is skipped and the due time is not advanced, so an overdue timer
      /// runs on the first tick after unpausing.
      /// </summary>
      public bool IsPaused ;

      /// <summary>
      /// Set when the callback returns false, or by a caller to stop the timer; the entry leaves
      /// the shared list on the next tick.
      /// </summary>
      public bool IsCancelled ;

      DateTimeOffset NextTime ;
      TimeSpan Interval ;
      Func<bool> Func ;

      static System.Windows.Threading.DispatcherTimer Timer ;
      static List<AppTimer> List ;

      /// <summary>
      /// The first timer creates the shared list and the DispatcherTimer. That timer belongs to the
      /// dispatcher of the thread running this constructor, so the first AppTimer must be created
      /// on the UI thread. A NaN delay puts the first run one interval after creation; any other
      /// delay is in seconds.
      /// </summary>
      private AppTimer( double interval, double delay, Func<bool> func )
      {
          if ( List == null )
          {
            List = new List<AppTimer>() ;
            Timer = new System.Windows.Threading.DispatcherTimer()
            { Interval = TimeSpan.FromSeconds(0.02), IsEnabled = true } ;
            Timer.Tick += Timer_Tick ;
          }
          List.Add(this) ;
          Interval = TimeSpan.FromSeconds(interval) ;
          NextTime = DateTimeOffset.Now + (double.IsNaN(delay) ? Interval : TimeSpan.FromSeconds(delay)) ;
          Func = func ;
      }

      /// <summary>
      /// Walks the list in place, removing cancelled timers and ticking the rest. e counts only the
      /// entries present at the start, so a timer added by a callback first runs on the next tick.
      /// </summary>
      static void Timer_Tick(object sender, EventArgs ea)
      {
        int i = 0 ;
        int e = List.Count ;
        while ( i < e )
        {
          if ( List[i].IsCancelled )
          {
            List.RemoveAt(i) ;
            e-- ;
          }
          else
          {
            List[i].Tick() ;
            i++ ;
          }
        }
      }

      private void Tick()
      {
        if ( IsPaused || DateTimeOffset.Now < NextTime )
          return ;
        // The callback's result decides whether the timer keeps running. The next due time counts
        // from after the call, so a slow callback pushes later runs back.
        IsCancelled = ! Func.Invoke() ;
        NextTime = DateTimeOffset.Now + Interval ;
      }

      /// <summary>
      /// Interval 0 and a callback that returns false: it runs once, at or after delay seconds,
      /// then cancels itself.
      /// </summary>
      public static AppTimer DoOnce( Action action, double delay = 0 )
      {
        return new AppTimer(0,delay,()=>{ action() ; return false ; }) ;
      }

      /// <summary>
      /// The callback always returns true, so it runs every interval seconds until IsCancelled is
      /// set.
      /// </summary>
      public static AppTimer DoForever( Action action, double interval, double delay = double.NaN )
      {
        return new AppTimer(interval,delay,()=>{ action() ; return true ; }) ;
      }

      public static AppTimer DoWhile( Func<bool> func, double interval, double delay = double.NaN )
      {
        return new AppTimer(interval,delay,()=>func()) ;
      }

      /// <summary>
      /// Advances the enumerator once per run and stops after the last element. The elements are
      /// not used, so the work must happen in the enumeration itself, as in an iterator method.
      /// </summary>
      public static AppTimer DoEach( IEnumerable<Object> numle, double interval, double delay = double.NaN )
      {
        var numtor = numle.GetEnumerator() ;
        return new AppTimer(interval,delay,()=> numtor.MoveNext()) ;
      }
    }
}
