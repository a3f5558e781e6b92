/*
 * Holds shared helpers for a WPF app: file-filter lists for file dialogs and combo boxes, a
 * COM-backed layer over GPI signals, a logging front end, string and binary access to
 * HKEY_LOCAL_MACHINE, and a grid of check boxes. SLGPIFace.Instance.Init must run first; it lists
 * the manager's signals into typed GPIInfo objects. GPIBindName and its subclasses then find a
 * signal by name, may claim it in a shared Used list, and open it lazily through Check. After that
 * they poll input counts or handle values, or drive outputs. FTSetupParams reads its values once
 * through SLRegService and caches them, and SLLogFace needs Init before GetLogging, TypesList or
 * TypeStatus.
 */
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using System.Text;

using System.Windows.Shapes;
using System.Windows;
using System.ComponentModel;

using EvveVex;

using SLCommonWork.ComWrappers;

namespace SLCommonWork
{
/// <summary>
/// Keeps display names and filter patterns as two parallel lists, where Names[i] belongs to
/// Filters[i]; index 0 is treated as the combined filter by AllFilters, CheckExt and CheckFilter.
/// </summary>
public class FilterList
{
	public static TransString AllFiles="#All files (*.*)";
	
	public List<string> Names;
	public List<string> Filters;
	public bool AddAllFiles;
	
	public FilterList() {
		Names=new List<string> ();
		Filters=new List<string> ();
		AddAllFiles=true;
		}

	/// <summary>
	/// Returns the first pattern, which AddFirstFilter builds as the union of the others, or an
	/// empty string when the list is empty.
	/// </summary>
	public string AllFilters { get { return (Filters.Count>0)? Filters [0]: ""; } }
	
	public string DialogFilter {
		get {
			StringBuilder buf=new StringBuilder ();
			for (int i=0; i<Names.Count; i++) {
				if (i>0) buf.Append ('|');
				buf.Append (Names [i]);
				buf.Append ('|');
				buf.Append (Filters [i]);
				}
			return buf.ToString ();
			}
			
		// Parses "name|pattern|name|pattern" into pairs; "Images|*.png;*.jpg" yields one pair, a
		// trailing unpaired part is dropped, and a value with no bar ("*.txt") becomes both the
		// name and the pattern.
		set {
			Names.Clear ();
			Filters.Clear ();
			if (value.IsEmpty ()) return;
			var parts=value.Split (new char[] { '|' });
			int tot=parts.Length/2;
			if (tot==0) {
				Names.Add (value);
				Filters.Add (value);
				}
			else {
				for (int i=0; i<tot; i++) {
					Names.Add (parts[i*2]);
					Filters.Add (parts [i*2+1]);
					}
				}
			}
		}
			
	public void SetFilter (Microsoft.Win32.FileDialog dialog, string filter) {
		// When AddAllFiles is set, an "all files" pair with pattern *.* is appended after the
		// pairs built by DialogFilter.
		dialog.Filter=AddAllFiles? string.Format ("{0}|{1}|*.*", DialogFilter, AllFiles): DialogFilter;
		// Passes the position of the wanted pattern through Maxv(0), then adds one because
		// FileDialog.FilterIndex counts from 1.
		dialog.FilterIndex=Filters.IndexOf (filter).Maxv (0)+1;
		}
		
	public void SetFilter (ComboBox combobox, string filter) {
		combobox.Items.Clear (); 
		foreach (var name in Names) combobox.Items.Add (name);
		// With no filter the first name is selected; a filter not in the list leaves the selection
		// at -1 and shows the raw filter text instead.
		if (filter.IsEmpty ()) combobox.SelectedIndex=0;
			else {
			int i=Filters.IndexOf (filter);
			combobox.SelectedIndex=i;
			if (i<0) combobox.Text=filter;
			}
		}

	/// <summary>
	/// Lowers only ext and matches it when it is followed by ';' or ends the filter; for ".png" and
	/// "*.png;*.jpg", ".png;" is found, so the result is true.
	/// </summary>
	public static bool CheckExtInFilter (string ext, string filter) {
		if (ext==null || filter==null) return false;
		ext=ext.ToLowerInvariant ();
		return (filter.Contains (ext+";") || filter.EndsWith (ext));
		}
		
	public bool CheckExt (string ext) {
		return CheckExtInFilter (ext, AllFilters);
		}
	
	/// <summary>
	/// Splits a ';' list, lowers it, and reports whether any piece is in the combined first
	/// pattern, using the same rule as CheckExtInFilter.
	/// </summary>
	public bool CheckFilter (string filter) {
		if (filter.IsEmpty ()) return false;
		string [] parts=filter.ToLowerInvariant ().Split (new char [] {';'});
		string allf=AllFilters;
		foreach (string ff in parts) {
			if (allf.Contains (ff+";") || allf.EndsWith (ff)) return true;
			}
		return false;
		}
		
	/// <summary>
	/// Needs at least one entry: it drops the text from the first '(' on, then appends the current
	/// combined pattern, so "Images (*.png)" becomes "Images (*.png;*.jpg)".
	/// </summary>
	public void CorrectAllNames () {
		string s=Names [0];
		int i=s.IndexOf ('(');
		// A '(' at position 0 is not treated as a suffix, so the whole name is kept.
		if (i>0) s=s.Substring (0, i);
		Names [0]=s.Trim ()+" ("+Filters [0]+")";
		}
		
	public void AddFilter (string name, string filter) {
		Names.Add (name+" ("+filter+")");
		Filters.Add (filter);
		}
		
	/// <summary>
	/// Prepends the old first pattern, so with "*.png" first, adding "*.bmp" inserts "*.png;*.bmp"
	/// at index 0 and the old entry moves to index 1; on an empty list the pattern starts with ';'.
	/// </summary>
	public void AddFirstFilter (string name, string filter) {
		filter=AllFilters+";"+filter;
		Names.Insert (0, name+" ("+filter+")");
		Filters.Insert (0, filter);
		}
		
	public static FilterList AllFilesFilter () {
		return new FilterList () { DialogFilter=SM.New+AllFiles+"|*.*", AddAllFiles=false };
		}
	}

/// <summary>
/// Loads the string values of a fixed machine key on first use and answers later lookups from that
/// cache, so registry changes after the first call are not seen.
/// </summary>
public class FTSetupParams
{
	static Dictionary<string, string> Dictionary=null;
	
	public static string Value (string name) {
		if (Dictionary==null) Dictionary=SLRegService.GetStrings ("Software\\Privador-NSK\\ForwardTSoftware\\FTSetup_Params");
		string s;
		// Missing names give null rather than an empty string.
		return Dictionary.TryGetValue (name, out s)? s: null;
		}
	}

public static class GPITypeExtensions
{
	/// <summary>
	/// AutoDetect counts as input, matching Init, which opens auto-detect signals as GPIInputBool.
	/// </summary>
	public static bool IsInput (this SLGPIFace.Types type) {
		return type==SLGPIFace.Types.InputBool || type==SLGPIFace.Types.InputCommand || type==SLGPIFace.Types.AutoDetect;
	 	}
	 	
	public static bool IsBool (this SLGPIFace.Types type) {
		return type==SLGPIFace.Types.InputBool || type==SLGPIFace.Types.OutputBool;
		}
	
	public static bool IsCommand (this SLGPIFace.Types type) {
		return type==SLGPIFace.Types.InputCommand || type==SLGPIFace.Types.OutputCommand;
		}
		
	public static bool IsAutodetect (this SLGPIFace.Types type) {
		return type==SLGPIFace.Types.AutoDetect;
		}
	}

public class SLGPIFace
{
	/// <summary>
	/// The numbering follows the manager's CGPITypes, as the trailing comments show; Init depends
	/// on this when it casts the manager type directly to Types.
	/// </summary>
	public enum Types {
		OutputBool=0, // GPIT_OUT_BOOL = 0,
		InputBool, // GPIT_IN_BOOL = 1,
		OutputHandle, // GPIT_OUT_HANDLE = 2, 
		InputHandle, //GPIT_IN_HANDLE = 3,
		Sensor, // GPIT_SENSOR = 4,
		SynchroByOr, // GPIT_SYNCHRO_OR = 5, GPIB_SYNCHRO_BY_OR = 5
		SynchroByAnd, // GPIT_SYNCHRO_AND = 6, GPIB_SYNCHRO_BY_AND = 6
		SynchroByExcl, // GPIT_SYNCHRO_XOR = 7, GPIB_SYNCHRO_BY_EXCLUDING_OR = 7
		InputWheel, // GPIT_IN_WHEEL = 8,
		OutputText, // GPIT_OUT_TEXT = 9,
		OutputCommand, // CGPIT_OUT_COMMAND = 10,
		InputCommand, // CGPIT_IN_COMMAND = 11,
		AutoDetect, // CGPIT_AUTO_DETECT = 12,
		TotalTypes // CGPIT_TOTAL_TYPES = 13
		}

	/// <summary>
	/// A single signal known by its manager Index. Face and Index are set by SLGPIFace.Init, and
	/// Open must succeed before the other calls do anything.
	/// </summary>
	public class GPIInfo
		{
		public SLGPIFace Face;
		public int Index;
		public int Timeoutsec;
		
		public string Name;
		public string Title;
		public Types Type;
		public bool IsOpen;
		public bool CanEditProperties;
		
		public object OpenObject;
		public string OpenError;
		
		public GPIInfo () {
			}
		
		/// <summary>
		/// Creates the manager object for Index and treats an invalid manager or a last error as
		/// failure, storing the report in OpenError. Pages can be edited only when the manager
		/// reports at least one property page.
		/// </summary>
		public virtual bool Open () {
			if (IsOpen) return true;
			Face.Mgr.CreateGPIByIndex (Index, out OpenObject);
			if (!Face.Mgr.Valid || Face.Mgr.LastError) {
				OpenError=Face.Mgr.ErrorReport (); return false; }
			IsOpen=true;
			int color; Face.Mgr.GetPropertyPagesCountByIndex (Index, out color);
			CanEditProperties=(color>0);
			CheckProperties ();
			return true;
			}
		
		public virtual void Close () {
			if (!IsOpen) return;
			IsOpen=false;
			// Releases the runtime wrapper only for real COM objects before dropping the
			// reference.
			if (Marshal.IsComObject (OpenObject)) Marshal.ReleaseComObject (OpenObject);
			OpenObject=null;
			}
			
		public void EditProperties (IntPtr whandle) {
			Face.EditProperties (Index, whandle);
			}
			
		/// <summary>
		/// Refreshes Title and Timeoutsec from the manager's extra info and returns true only when
		/// either changed. If reading the name fails, the old Title is kept.
		/// </summary>
		public bool CheckProperties () {
			if (!IsOpen) return false;
			string title; Face.AddInfo.GetAddInfo (Index, SLGPISERVERDLib.CGPIAddInfoType.CGPIAIT_NAME, out title);
			if (Face.AddInfo.LastError) title=Title;
			string est; Face.AddInfo.GetAddInfo (Index, SLGPISERVERDLib.CGPIAddInfoType.CGPIAIT_TIMEOUT, out est);
			// Parses the timeout text through ToIDouble with a default of 0, then rounds half up,
			// so "2.6" gives 3.
			int to=(int)(est.ToIDouble (0)+0.5);
			if (title==Title && to==Timeoutsec) return false;
			Title=title; Timeoutsec=to; return true;
			}
		}

	/// <summary>
	/// Tracks one edge counter between polls: Changed is true only for the poll in which Count
	/// moved, and Ticks keeps the time of the last real change.
	/// </summary>
	public struct ChangeInfo
		{
		public bool Changed;
		public int Count, Ticks;

		public void Set (int count, int ticks) {
			if (Count==count) Changed=false;
			else {
				Changed=true; Count=count; Ticks=ticks;
				}
			}
		}
	public struct StateInfo
		{
		public bool? State;
		public ChangeInfo Up, Down;
		}

	/// <summary>
	/// Boolean input, also used for command and auto-detect signals. It reads edge counters and
	/// their last-change times from two interfaces on the same opened object.
	/// </summary>
	public class GPIInputBool : GPIInfo
		{
		ComWrappers.Com_ISLInputGPI Input;
		ComWrappers.Com_ISLInputGPITime Time;

		public GPIInputBool () {
			}
		
		public override bool Open () {
			if (IsOpen) return true;
			if (!base.Open()) return false;
			// If the input interface is missing, Close undoes base.Open, so IsOpen returns false
			// and Time stays null.
			Input=new ComWrappers.Com_ISLInputGPI (OpenObject);
			if (!Input.Valid) {
				OpenError=Input.ErrorReport (); Close (); }
			else Time=new ComWrappers.Com_ISLInputGPITime (OpenObject);
			return IsOpen;
			}
		
		public override void Close () {
			if (!IsOpen) return;
			Time=null; Input=null;
			base.Close ();
			}
		
		/// <summary>
		/// Sets State to null when closed, otherwise to the third counter being non-zero. The first
		/// two counters feed Up and Down. Returns true when either count moved since the previous
		/// call with the same info.
		/// </summary>
		public bool Check (ref StateInfo info) {
			info.State=null;
			if (!IsOpen) return false;
			int c1, c2, c3;
			Input.GetStats (out c1, out c2, out c3);
			uint un, dn;
			Time.GetLastChangeTime (out un, out dn);
			info.State=(c3!=0);
			info.Up.Set (c1, (int)un);
			info.Down.Set (c2, (int)dn);
			return info.Up.Changed || info.Down.Changed;
			}
		
		public bool GetEvents (ref string up, ref string down) {
			if (!IsOpen) return false;
			Input.GetEventsNames (out up, out down);
			return true;
			}
		}
	
	public class GPIOutputBool : GPIInfo
		{
		ComWrappers.Com_ISLOutputGPI Output;
		
		/// <summary>
		/// Maps the logical state onto the wire level: with ActiveState false, SetState(true)
		/// writes 0.
		/// </summary>
		public bool ActiveState;
		
		public GPIOutputBool () {
			ActiveState=true;
			}
		
		public override bool Open () {
			if (IsOpen) return true;
			if (!base.Open()) return false;
			Output=new ComWrappers.Com_ISLOutputGPI (OpenObject);
			if (!Output.Valid) {
				OpenError=Output.ErrorReport (); Close (); }
			return IsOpen;
			}
		
		public override void Close () {
			if (!IsOpen) return;
			Output=null;
			base.Close ();
			}
		
		public void SetState (bool on) {
			if (IsOpen) Output.SetState ((on==ActiveState)? 1: 0);
			}

		/// <summary>
		/// Turns the output on, then schedules it off after length through AppTimer.DoOnce; lengths
		/// under 0.01 switch it off at once.
		/// </summary>
		public void Pulse (double length) {
			SetState (true);
			if (length<0.01) SetState (false);
			else AppTimer.DoOnce (() => SetState (false), length);
			}
		}

	public struct HandleInfo
		{
		public int MinValue;
		public int MaxValue;
		public int Value;
	
		int zoomrange (int a, int b, int c) {
			// сжатие, растяжение отрезка диапазона (0..b) до общей длины (0..b+1) [с округлением]
			if (c==0 || b==0) return 0; // сводим к нолю
			// Rescales a within 0..b onto 0..c with rounding. Example: a=5, b=10, c=100 takes the
			// second branch, (5*100+5)/10 = 50. When b>c it divides by b+1, so a=10, b=10, c=4
			// gives (10*5+1)/11 = 4, and a zero-length source (b=0) maps to 0.
			return (b>c)? (a*(c+1)+1)/(b+1): (a*c+b/2)/b;
			}
			
		/// <summary>
		/// Shifts both ranges to start at zero, mirrors a reversed source, and maps onto a reversed
		/// target by subtracting from c1. With Value 3 in 0..10 and target 100..0 it gives 100 -
		/// (3*100+5)/10 = 70.
		/// </summary>
		int zoomrange (int a, int b1, int b2, int c1, int c2) {
			a-=b1; b2-=b1; c2-=c1;
			if (b2<0) { // изначальная развёрнутость (может быть и с нулевой длиной на кнопке)
				a=-a; b2=-b2;
				// нолик остаётся 0, другая точка уходит в -длину
				}
			return (c2>0)? zoomrange (a, b2, c2)+c1: c1-zoomrange (a, b2, -c2); 
			}
		
		/// <summary>
		/// Maps the stored Value from MinValue..MaxValue onto min..max, rounding as zoomrange does.
		/// </summary>
		public int Zoom (int min, int max) {
			return zoomrange (Value, MinValue, MaxValue, min, max);
			}
		}
	
	public class GPIInputHandle : GPIInfo
		{
		// Представление группы кнопок селектора
		ComWrappers.Com_ISLInputHandleGPI Input;
		
		public GPIInputHandle () {
			}
			
		public override bool Open () {
			if (IsOpen) return true;
			if (!base.Open()) return false;
			Input=new ComWrappers.Com_ISLInputHandleGPI (OpenObject);
			if (!Input.Valid) {
				OpenError=Input.ErrorReport (); Close (); }
			return IsOpen;
			}
		
		public override void Close () {
			if (!IsOpen) return;
			Input=null;
			base.Close ();
			}
		
		/// <summary>
		/// The value returned with the bounds is replaced by a separate value query. Returns true
		/// only when min, max or value differ from info, which is then updated.
		/// </summary>
		public bool Check (ref HandleInfo info) {
			if (!IsOpen) return false;
			int mnval, mxval, val;
			Input.GetInputHandleBounds (out mnval, out mxval, out val);
			Input.GetInputHandleValue (out val);
			if (mnval==info.MinValue && mxval==info.MaxValue && val==info.Value) return false;
			info.MinValue=mnval;
			info.MaxValue=mxval;
			info.Value=val;
			return true;
			}
		
		public bool GetEvent (ref string name) {
			if (!IsOpen) return false;
			Input.GetInputHandleEventName (out name);
			return true;
			}
		}

	/// <summary>
	/// Message templates with a {0} slot for the signal name, filled by GPIBindName when a lookup,
	/// claim or open fails.
	/// </summary>
	public static TransString MNotFound="#Signal {0} not found";
	public static TransString MUsed="#Signal {0} already used";
	public static TransString MNotOpen="#Signal {0} not opened";
	/// <summary>
	/// Process-wide instance that every GPIBindName searches by name.
	/// </summary>
	public static SLGPIFace Instance=new SLGPIFace ();
	
	/// <summary>
	/// All holds every listed signal; the typed lists hold the same objects split by manager type,
	/// and unknown types appear only in All.
	/// </summary>
	public List<SLGPIFace.GPIInfo> All;
	public List<SLGPIFace.GPIInputBool> InputBool;
	public List<SLGPIFace.GPIInputBool> InputCommands;
	public List<SLGPIFace.GPIInputBool> Autodetect;
	public List<SLGPIFace.GPIOutputBool> OutputBool, OutputCommands;
	public List<SLGPIFace.GPIInputHandle> InputHandle; 
	public ComWrappers.Com_SLGPIMgr Mgr;
	
	ComWrappers.Com_ISLGPIMgrAddInfo AddInfo;
	ComWrappers.Com_ISLGPIMgr2 Mgr2;
	
	public SLGPIFace () {
		All=new List<GPIInfo> ();
		InputBool=new List<GPIInputBool> ();
		InputCommands=new List<GPIInputBool> ();
		Autodetect=new List<GPIInputBool> ();
		OutputBool=new List<GPIOutputBool> ();
		OutputCommands=new List<GPIOutputBool> ();
		InputHandle=new List<GPIInputHandle> ();
		}
		
	/// <summary>
	/// Runs once; later calls return at once because Mgr is already set. The extra-info and
	/// config-page interfaces are taken from the same manager COM object.
	/// </summary>
	public void Init () {
		if (Mgr!=null) return;
		Mgr=new ComWrappers.Com_SLGPIMgr ();
		AddInfo=new ComWrappers.Com_ISLGPIMgrAddInfo (Mgr.ComObject);
		Mgr2=new ComWrappers.Com_ISLGPIMgr2 (Mgr.ComObject);
		Mgr.Rescan (0x1FFF); // маска всех типов
		int cnt; Mgr.GetCountOfGPIs (out cnt);
		// Мы выясняем имя, тип и топоз GPI заранее, перед открытием
		for (int i=0; i<cnt; i++) {
			string name; SLGPISERVERDLib.CGPITypes ctype; int topoz;
			Mgr.GetGPIInfoByIndex (i, out name, out ctype, out topoz);
			// Signals with a non-positive topoz value are skipped and never get an entry.
			if (topoz<=0) continue;
			GPIInfo gpi;
			switch (ctype) {
			case SLGPISERVERDLib.CGPITypes.CGPIT_IN_BOOL: gpi=new GPIInputBool (); InputBool.Add ((GPIInputBool)gpi); break;
			case SLGPISERVERDLib.CGPITypes.CGPIT_IN_COMMAND: gpi=new GPIInputBool (); InputCommands.Add ((GPIInputBool)gpi); break;
			case SLGPISERVERDLib.CGPITypes.CGPIT_AUTO_DETECT: gpi=new GPIInputBool (); Autodetect.Add ((GPIInputBool)gpi); break;
			case SLGPISERVERDLib.CGPITypes.CGPIT_OUT_BOOL: gpi=new GPIOutputBool (); OutputBool.Add ((GPIOutputBool)gpi); break;
			case SLGPISERVERDLib.CGPITypes.CGPIT_OUT_COMMAND: gpi=new GPIOutputBool (); OutputCommands.Add ((GPIOutputBool)gpi); break;
			case SLGPISERVERDLib.CGPITypes.CGPIT_IN_HANDLE: gpi=new GPIInputHandle (); InputHandle.Add ((GPIInputHandle)gpi); break;
			default: gpi=new GPIInfo (); break;
				}
			gpi.Face=this;
			// The loop position is the manager index that Open, CheckProperties and EditProperties
			// later pass back.
			gpi.Index=i;
			gpi.Name=name;
			gpi.Type=(Types)ctype;
			All.Add (gpi);
			}
		}
		
	/// <summary>
	/// Needs Init first, since Mgr is null until then.
	/// </summary>
	public void Close () {
		foreach (var gpi in All) gpi.Close ();
		Mgr.ComClose ();
		}
		
	public void EditProperties (int Index, IntPtr window) {
		// The window handle is passed widened to an unsigned 64-bit value.
		Mgr2.ShowConfigPagesByIndex2 (Index, (ulong)window.ToInt64());
		}
	}

/// <summary>
/// Binds a configured name to a signal from SLGPIFace.Instance. Call SetName first, then call
/// Check, which may be repeated, to open the signal on demand.
/// </summary>
public class GPIBindName
	{
	/// <summary>
	/// Shared across every binding, so a signal claimed with checkuse can be held by only one
	/// binding until that binding closes.
	/// </summary>
	static List<SLGPIFace.GPIInfo> Used=new List<SLGPIFace.GPIInfo> (); 
	
	public static bool IsUsed (SLGPIFace.GPIInfo gpi) {
		return Used.Contains (gpi);
		}
		
	public string Name;
	public SLGPIFace.GPIInfo Gpi;
	public bool Valid;
	
	public TransString ErrorText;
	
	DateTime LastCheck;
	bool InUsed;
		
	public GPIBindName () {
		}
		
	/// <summary>
	/// Releases any previous signal first. An empty name or an uninitialised manager leaves the
	/// binding unbound with no error text. An invalid manager sets ErrorText, but the lookup still
	/// goes ahead.
	/// </summary>
	public virtual void SetName (string name, bool checkuse) {
		Close ();
		Name=name;
		if (Name.IsEmpty ()) return;
		if (SLGPIFace.Instance.Mgr==null) return;
		if (!SLGPIFace.Instance.Mgr.Valid) ErrorText=SLGPIFace.Instance.Mgr.ErrorReport (); // предыдущие проблемы
		Gpi=SLGPIFace.Instance.All.Find (t => t.Name==name);
		if (Gpi==null) { 
			ErrorText=SLGPIFace.MNotFound.Format (Name);
			return;
			}
		if (checkuse) {
			// When Include returns false the signal is treated as held by another binding and this
			// binding stays empty with MUsed as its error.
			if (!Used.Include (Gpi)) {
				Gpi=null;
				ErrorText=SLGPIFace.MUsed.Format (Name); 
				return;
				}
			InUsed=true;
			}
		// Clears the throttle time so the first Check tries to open straight away.
		LastCheck=DateTime.MinValue;
		Check ();
		}
		
	public void Close () {
		if (Gpi!=null) {
			Gpi.Close ();
			if (InUsed) {
				Used.Remove (Gpi);
				InUsed=false;
				}
			Gpi=null;
			}
		Valid=false;
		}
		
	/// <summary>
	/// Once Valid, returns true without reopening until Close. With an interval set, retries are
	/// limited: with interval 5 and the last try 2 seconds ago, it returns false without trying.
	/// </summary>
	public bool Check (double interval=Double.NaN) {
		if (Valid) return true;
		if (Gpi==null) return false;
		var now=DateTime.Now;
		if (!Double.IsNaN (interval) && (now-LastCheck).TotalSeconds<interval) return false;
		LastCheck=now;
		if (!Gpi.Open ()) {
			ErrorText=TSM.New+SLGPIFace.MNotOpen.Format (Name)+TSM.NL+Gpi.OpenError;
			return false;
			}
		Valid=true;
		return true;
		}
	}

/// <summary>
/// Input view of a binding. Every method is a no-op returning null or false when the bound signal
/// is not a GPIInputBool.
/// </summary>
public class GPIInputBoolBindName: GPIBindName
	{
	SLGPIFace.GPIInputBool Input;
	/// <summary>
	/// One StateInfo is shared by all methods, so every call to Check here uses up the pending
	/// change flags. A GetState between two CheckChange calls can hide a change.
	/// </summary>
	SLGPIFace.StateInfo State;
	
	public GPIInputBoolBindName () {
		}
		
	public override void SetName (string name, bool checkuse) {
		base.SetName (name, checkuse);
		Input=Gpi as SLGPIFace.GPIInputBool;
		// Primes the counters so later CheckChange calls report only edges after binding, provided
		// the signal opened.
		GetState ();
		}

	public bool? GetState () {
		if (Input==null) return null;
		Input.Check (ref State);
		return State.State;
		}
	
	public bool GetEvents (ref string up, ref string down) {
		return Input!=null && Input.GetEvents (ref up, ref down);
		}

	/// <summary>
	/// Reads the Up edge when activestate is true and the Down edge otherwise. ticks gets that
	/// edge's last change time even when it did not change this poll.
	/// </summary>
	public bool CheckChange (bool activestate, ref int ticks) {
		if (Input==null) return false;
		Input.Check (ref State);
		var c=activestate? State.Up: State.Down;
		ticks=c.Ticks; 
		return c.Changed;
		}
	
	/// <summary>
	/// on reports the edge into the active state and off the edge out of it, both from a single
	/// poll.
	/// </summary>
	public bool CheckChange (bool activestate, ref bool on, ref bool off) {
		if (Input==null) return false;
		Input.Check (ref State);
		on=activestate? State.Up.Changed: State.Down.Changed;
		off=!activestate? State.Up.Changed: State.Down.Changed;
		return (on||off);
		}
	}
	
/// <summary>
/// Adds output control on top of the input binding. For a given name, at most one of the input and
/// output views is non-null, depending on the signal's class.
/// </summary>
public class GPIBoolBindName: GPIInputBoolBindName
	{
	private SLGPIFace.GPIOutputBool Output;
	
	public GPIBoolBindName () {
		}
		
	public override void SetName (string name, bool checkuse) {
		base.SetName (name, checkuse);
		Output=Gpi as SLGPIFace.GPIOutputBool;
		}
		
	public void SetState (bool on) {
		if (Output==null) return;
		Output.SetState (on);
		}

	public void Pulse (double length) {
		if (Output==null) return;
		Output.Pulse (length);
		}
	}
	
public class GPIInputHandleBindName: GPIBindName
	{
	SLGPIFace.GPIInputHandle Input;
	SLGPIFace.HandleInfo Info;
	
	public GPIInputHandleBindName () {
		}
		
	public override void SetName (string name, bool checkuse) {
		base.SetName (name, checkuse);
		Input=Gpi as SLGPIFace.GPIInputHandle;
		}

	/// <summary>
	/// Polls the handle, then scales its value into min..max. It returns a value even when nothing
	/// changed and null when the signal is not a handle input.
	/// </summary>
	public int? GetValue (int min, int max) {
		if (Input==null) return null;
		Input.Check (ref Info);
		return Info.Zoom (min, max);
		}
	}

/// <summary>
/// Wraps a log sender plus per-source logging objects. Init must succeed before GetLogging,
/// TypesList or TypeStatus, while Log is ignored until then.
/// </summary>
public class SLLogFace
{
	public static SLLogFace Instance=new SLLogFace ();
	ComWrappers.Com_SLLSLogSender Sender;
	List<ComWrappers.Com_SLLSLogging> Loggings;
	
	public SLLogFace () {
		Loggings=new List<ComWrappers.Com_SLLSLogging> ();
		}
		
	/// <summary>
	/// Creates and sets up the sender only once, but reports the sender's error flag on every call.
	/// </summary>
	public bool Init (string owner) {
		if (Sender==null) {
			Sender=new ComWrappers.Com_SLLSLogSender ();
			Sender.NotifyWasError ();
			Sender.SetOwner (owner);
			}
		return !Sender.WasError;
		}
		
	public void Close () {
		Loggings.Clear ();
		Sender=null;
		}
	
	/// <summary>
	/// Keeps each logging wrapper in Loggings so it lives until Close, and hands out the raw COM
	/// object bound to the sender.
	/// </summary>
	public object GetLogging (string source) {
		ComWrappers.Com_SLLSLogging item=new ComWrappers.Com_SLLSLogging ();
		item.SetParent (Sender.ComObject);
		item.SetSource (source);
		Loggings.Add (item);
		return item.ComObject;
		}
	
	public void Log (string source, string type, string message) {
		if (Sender!=null) Sender.Log (source, type, message);
		}
		
	public string[] TypesList () {
		string parts=Sender.GetTypesList ()??"";
		// The sender returns a list of names separated by null characters, so "A\0B\0\0" gives
		// ["A", "B"]; a null result gives an empty array.
		return parts.Split (new char [] {'\0'}, StringSplitOptions.RemoveEmptyEntries);
		}
	
	public bool TypeStatus (string type) {
		return Sender.GetTypeStatus (type).ToBool ();
		}
	}

public class SLRegService
{
	/// <summary>
	/// Opens a path under HKEY_LOCAL_MACHINE, with read access or by creating it for writes. Valid
	/// is true only when every wrapper is valid and the open succeeded, and each accessor does
	/// nothing when it is false.
	/// </summary>
	public class LocalMachineKey: IDisposable
		{
		public string Path;
		ComWrappers.Com_SLLocalMachineKey Key;
		public bool Valid;
		const uint HKEY_LOCAL_MACHINE = 0x80000002;  
		const uint KEY_READ = 0x20019; 
		const uint REG_SZ = 0x00000001;
		
		public LocalMachineKey (string path, bool write=false) {
			Path=path;
			Key=new ComWrappers.Com_SLLocalMachineKey ();
			if (!Key.Valid || !Key.Root.Valid || !Key.Key2.Valid) return;
			Key.Root.SetRootKey (HKEY_LOCAL_MACHINE, Path);
			if (write) Key.Create (""); else Key.Open ("", KEY_READ);
			Valid=!Key.LastError;
			}
		
		public ComWrappers.ErrInfo Info { get { return Key; } }
			
		public void Dispose () {
			Key.Close ();
			}
			
		/// <summary>
		/// Enumerates values by index until the enumeration reports an error, keeping only REG_SZ
		/// values.
		/// </summary>
		public Dictionary<string, string> GetStrings () {
			var dic=new Dictionary<string, string> ();
			if (!Valid) return dic;
			uint i=0;
			while (true) {
				string vname, value;
				uint typeval;
				Key.Key2.EnumValue (i, out vname, out typeval);
				if (Key.Key2.LastError) {
					break;
					}
				if (typeval==REG_SZ) {
					Key.QueryStringValue (vname, out value);
					dic.Add (vname, value);
					}
				i++;
				}
			return dic;
			}
		
		public string GetString (string vname) {
			if (!Valid) return null;
			string value;
			Key.QueryStringValue (vname, out value);
			return value;
			}
		
		public void SetString (string vname, string value) {
			if (!Valid) return;
			Key.SetStringValue (vname, value, REG_SZ);
			}
		
		public byte[] GetBytes (string vname) {
			if (!Valid) return null;
			byte[] value=null;
			Key.QueryBinaryValue (vname, out value);
			return value;
			}

		public void SetBytes (string vname, byte[] value) {
			if (!Valid) return;
			Key.SetBinaryValue (vname, value);
			}
		}
		
	/// <summary>
	/// Each static helper opens the key, does one operation and disposes it, so the key is closed
	/// even if the call throws.
	/// </summary>
	public static Dictionary<string, string> GetStrings (string keypath) {
		Dictionary <string, string> dic=null;
		using (LocalMachineKey key=new LocalMachineKey (keypath)) {
			dic=key.GetStrings ();
			}
		return dic;
		}
		
	public static string GetString (string keypath, string valuename) {
		string value=null;
		using (LocalMachineKey key=new LocalMachineKey (keypath)) {
			value=key.GetString (valuename);
			}
		return value;
		}
	
	public static byte[] GetBytes (string keypath, string valuename) {
		byte[] value=null;
		using (LocalMachineKey key=new LocalMachineKey (keypath)) {
			value=key.GetBytes (valuename);
			}
		// Turns a missing value or failed read into an empty array, never null.
		return value??new byte[0];
		}
		
	public static void SetString (string keypath, string valuename, string value) {
		using (LocalMachineKey key=new LocalMachineKey (keypath, true)) {
			key.SetString (valuename, value);
			}
		}
	
	public static void SetBytes (string keypath, string valuename, byte[] value) {
		using (LocalMachineKey key=new LocalMachineKey (keypath, true)) {
			key.SetBytes (valuename, value);
			}
		} 
	}

/// <summary>
/// A UniformGrid whose number of check boxes follows the CheckCount dependency property. Bit i of
/// each mask maps to List[i].
/// </summary>
public class CheckList: UniformGrid
{
	public List<CheckBox> List;
	
	public CheckBox LastClicked;
	public event EventHandler AnyClick;
	
	[Category ("Common")]
	public int CheckCount { 
		get { return (int)GetValue (CheckCountProperty); }
		set { SetValue (CheckCountProperty, value); }
		}
	
	public CheckList () {
		List=new List<CheckBox> ();
		}
		
	/// <summary>
	/// Trims from the end, keeping Children and List in step, and then appends new boxes. When
	/// Columns is set, Rows rounds up, so 7 boxes in 3 columns gives 3 rows.
	/// </summary>
	void SetCount (int count) {
		while (List.Count>count) {
			Children.RemoveAt (List.Count-1);
			List.RemoveAt (List.Count-1);
			}
		int r=0, c=0;
		if (Columns>0 && count>0) Rows=(count+Columns-1)/Columns;
		while (List.Count<count) {
			CheckBox ch=new CheckBox ();
			ch.Margin=new Thickness (0, 2, 8, 2);
			ch.Click+=ch_Click;
			List.Add (ch);
			Children.Add (ch);
			Grid.SetRow (ch, r);
			Grid.SetColumn (ch, c);
			r++;
			if (r>=Rows) { r=0; c++; }
			}
		}

	void ch_Click (object sender, RoutedEventArgs e) {
		LastClicked=sender as CheckBox;
		if (AnyClick!=null) AnyClick (this, new EventArgs ());
		}
	
	public long CheckMask { 
		get {
			long v=1, res=0;
			foreach (var ch in List) {
				// Only IsChecked == true sets a bit, so unchecked and indeterminate boxes both
				// read as 0; checking boxes 0 and 2 gives 5.
				if (true==ch.IsChecked) res|=v;
				v<<=1;
				}
			return res;
			}
		set {
			long v=1;
			foreach (var ch in List) {
				ch.IsChecked=((value&v)!=0);
				v<<=1;
				}
			}
		}

	public long IsEnabledMask { 
		get {
			long v=1, res=0;
			foreach (var ch in List) {
				if (ch.IsEnabled) res|=v;
				v<<=1;
				}
			return res;
			}
		set {
			long v=1;
			foreach (var ch in List) {
				ch.IsEnabled=((value&v)!=0);
				v<<=1;
				}
			}
		}
		
	/// <summary>
	/// A change to the value triggers new measure and arrange passes, and CheckCountChanged
	/// rebuilds the boxes.
	/// </summary>
	public static readonly DependencyProperty CheckCountProperty=DependencyProperty.Register (
		"CheckCount", typeof (int), typeof (CheckList), new FrameworkPropertyMetadata (0, 
		FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange, new PropertyChangedCallback (CheckCountChanged)));
		
	static void CheckCountChanged (DependencyObject d, DependencyPropertyChangedEventArgs e) {
		((CheckList)d).SetCount ((int)e.NewValue);
		}
	}
}
