/*
 * Keeps the program's workspace state in one XML document: button properties, button panel and
 * window geometry, file panels, sound indicator layout and general settings, each under a fixed
 * child of the Workspace root. AddButton registers a UI button as a clButtonProperty, and the
 * Add…ToXML methods copy live state into xdoc, replacing an existing node or appending a new one.
 * SaveXML writes xdoc to the per-session config path from GetDefaultConfFile. ReadXML runs the
 * other way: it loads that file, rebuilds ButtonProperties and the panels, and pushes saved
 * settings back into MainWindow, returning an OpenXMLResult at the first missing section or
 * unreadable value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Globalization;
using System.IO;
using MivaRia;
using static MivaRia.ucCustomButton;
using EvveVex;
using SLRegServiceLib;


namespace FDMixer
{
	public class clButtonsCollection
	{

		/// <summary>
		/// Translated text used as the collection panel name in ReadXML when no saved name is taken
		/// from the file.
		/// </summary>
		private static TransString ts_Favorites = (TransString)"#Favorites";

		/// <summary>
		/// Every tracked button, in the order registered or loaded; all lookups below scan it front
		/// to back and return the first match.
		/// </summary>
		public List<clButtonProperty> ButtonProperties = new List<clButtonProperty>();
		/// <summary>
		/// Document shared by the save and load paths; each Add…ToXML method creates it with an
		/// empty Workspace root if it is still null.
		/// </summary>
		public XDocument xdoc;
		public MainWindow w_Main;

		/// <summary>
		/// Last flag set pushed to every button property through ButtonsShowFlags.
		/// </summary>
		private ShowFlags _ButtonsShowFlags = ShowFlags.All;
		/// <summary>
		/// The enum values index sElems, so both must list the element names in the same order;
		/// sElems[(int)RootElem.Settings] gives "Settings".
		/// </summary>
		private enum RootElem {Workspace, Button, ButtonsPanel, FilePanels, Settings, CurrentVideoOutDevice, DeviceSettings};
		private string[] sElems = {
			"Workspace", 
			"Button", 
			"ButtonsPanel", 
			"FilePanels", 
			"Settings", 
			"CurrentVideoOutDevice", 
			"DeviceSettings"
		};

		/// <summary>
		/// Holds the main window whose controls and fields are read when saving and written when
		/// loading.
		/// </summary>
		public clButtonsCollection(MainWindow _w_Main)
		{
			w_Main = _w_Main;
		}

		/// <summary>
		/// Returns the existing property if the button is already tracked, so a second call neither
		/// duplicates it nor gives it a new GUID.
		/// </summary>
		public clButtonProperty AddButton(clCustomButton b)
		{
			clButtonProperty ret = GetButtonProperty(b);
			if(ret == null)
			{
				ret = new clButtonProperty();
				ButtonProperties.Add(ret);
				if(b.Text != null)
				{
					ret.Name = (TransString)b.Text;
				}
				if(b.ToolTip != null)
				{
					ret.Descr = b.ToolTip.ToString();
				}
				ret.guid = Guid.NewGuid().ToString();
				// Grid cells are turned into button coordinates by integer division: column 1
				// gives 0, column 4 gives 1 and column 7 gives 2; rows follow the same rule.
				ret.ButtonPosX = ((Grid.GetColumn(b)-1)/3);
				ret.ButtonPosY = ((Grid.GetRow(b)-1)/3);
				ret.ButtonEnabled = b.IsEnabled;
				ret.AffectedButton = b;
				// The link runs both ways: the property points at the button and the button's Tag
				// points back at the property.
				b.Tag = ret;
			}
			return ret;
		}

		/// <summary>
		/// The setter copies the new flags to the properties held now; properties added later keep
		/// their own value until this is set again.
		/// </summary>
		public ShowFlags ButtonsShowFlags
		{
			get { return _ButtonsShowFlags; }
			set
			{
				_ButtonsShowFlags = value;
				foreach(clButtonProperty b in ButtonProperties)
				{
					b.TooltipFlags = value;
				}
			}
		}

		/// <summary>
		/// Matches by reference on AffectedButton; returns null when the button was never
		/// registered, for example when entries were rebuilt by ReadXML, which leaves
		/// AffectedButton unset.
		/// </summary>
		public clButtonProperty GetButtonProperty(clCustomButton b)
		{
			foreach(clButtonProperty bp in this.ButtonProperties)
			{
				if(bp.AffectedButton == b)
				{
					return bp;
				}
			}
			return null;
		}

		/// <summary>
		/// Compares the string form of each Name with bname and returns the first match's button,
		/// which can itself be null for entries loaded from a file.
		/// </summary>
		public clCustomButton GetButtonByName(string bname)
		{
			foreach(clButtonProperty bp in this.ButtonProperties)
			{
				if((string)bp.Name == bname)
				{
					return bp.AffectedButton;
				}
			}
			return null;
		}

		/// <summary>
		/// Positions use the same units AddButton computes, not raw grid rows and columns.
		/// </summary>
		public clButtonProperty GetButtonPropertyByPos(int x, int y)
		{
			foreach(clButtonProperty bp in this.ButtonProperties)
			{
				if((bp.ButtonPosX == x) && (bp.ButtonPosY == y))
				{
					return bp;
				}
			}
			return null;
		}

		/// <summary>
		/// GUIDs are compared as plain strings, so the lookup is case-sensitive.
		/// </summary>
		public clButtonProperty GetButtonPropertyByID(string guid)
		{
			foreach(clButtonProperty bp in this.ButtonProperties)
			{
				if(bp.guid == guid)
				{
					return bp;
				}
			}
			return null;
		}

		/// <summary>
		/// Passes a null property on when the button is not registered, so that case also returns
		/// false.
		/// </summary>
		public bool AddButtonToXML(clCustomButton b)
		{
			if(b == null)
			{
				return false;
			}
			return AddButtonToXML(GetButtonProperty(b));
		}

		/// <summary>
		/// Builds a full Button element from bp, then replaces the node that has the same GUID or
		/// appends a new one under Workspace.
		/// </summary>
		public bool AddButtonToXML(clButtonProperty bp)
		{
			if(bp == null)
			{
				return false;
			}
			if(xdoc == null)
			{
				XElement _x_root = new XElement(sElems[(int)RootElem.Workspace]);
				xdoc = new XDocument(_x_root);

			}
			// Volume goes through the invariant culture so String2Double reads it back with a dot
			// separator; booleans become "true"/"false", which Convert.ToBoolean accepts on load.
			XElement xButton = new XElement(sElems[(int)RootElem.Button], 
				new XElement("GUID", bp.guid),
				new XElement("Name", bp.Name),
				new XElement("ToolTip", bp.Descr),
				new XElement("IsToolTipEnabled", bp.IsToolTipEnabled),
				new XElement("Source", bp.Source.ToString()),
				new XElement("FileName", bp.FileName),
				new XElement("ButtonEnabled", bp.ButtonEnabled), new XElement("ButtonPosX", bp.ButtonPosX),
				new XElement("ButtonPosY", bp.ButtonPosY), 
				new XElement("VideoLine", bp.VideoLine.ID),
				new XElement("VideoLayer", bp.VideoLine.RegName), 
				new XElement("SoundLine", bp.SoundLine.ID.ToString()), 
				new XElement("Volume", bp.VolumeDb.ToString(CultureInfo.InvariantCulture)),
				new XElement("Hotkey", bp.HotKey.sKeys), new XElement("GPIName", bp.GPIObjName),
				new XElement("MarkIn", bp.Marks.In),
				new XElement("MarkOut", bp.Marks.Out));
			XElement FoundNode = null;
			// An existing node is searched for only when some entry in ButtonProperties has this
			// GUID; otherwise the element is appended even if xdoc already holds a node with that
			// GUID.
			clButtonProperty bpOld = GetButtonPropertyByID(bp.guid);
			if(bpOld != null)
			{
				FoundNode = GetButtonNode(bpOld);
			}
			if(FoundNode != null)
			{
				FoundNode.ReplaceWith(xButton);
			}
			else
			{
				xdoc.Element(sElems[(int)RootElem.Workspace]).Add(xButton);
			}

			return true;
		}

		public XElement GetButtonNode(clCustomButton b)
		{
			if(b == null)
			{
				return null;
			}
			return GetButtonNode(GetButtonProperty(b));
		}

		/// <summary>
		/// Scans the Button children of Workspace and expects each of them to have a GUID child.
		/// </summary>
		public XElement GetButtonNode(clButtonProperty bp)
		{
			if(xdoc == null)
			{
				return null;
			}
			string sid = bp.guid;
			var q = from nd in xdoc.Element(sElems[(int)RootElem.Workspace]).Elements(sElems[(int)RootElem.Button])
					select nd;
			foreach(XElement nd in q)
			{
				if(nd.Element("GUID").Value == sid)
				{
					return nd;
				}
			}
			return null;
		}

		/// <summary>
		/// Builds "&lt;settings dir&gt;\FDMixer\FDMixer[_Session].cfg": with SessionName "Studio2"
		/// the file is FDMixer_Studio2.cfg, and with an empty session it is FDMixer.cfg.
		/// </summary>
		public string GetDefaultConfFile()
		{
			ISLDefaultDirectories dd = new SLDefaultDirectoriesClass();
			string cfgpath = "";
			try
			{
			// If the settings directory cannot be read, the error is traced and cfgpath stays
			// empty, so the result starts at "\FDMixer".
			cfgpath = dd.GetSettingsDirectory();
			}
			catch (Exception ex)
			{
				MainWindow.Trace(MainWindow.DbgT.Exception, "ERROR while getting settings dir: " + ex.Message, 2);
			}
			cfgpath += "\\FDMixer\\FDMixer";
			// Side effect: every call also updates the main window title with the session name.
			w_Main.Title = "FDMixer " + MainWindow.SessionName;
			if(MainWindow.SessionName != "")
			{
				cfgpath = cfgpath + "_" + MainWindow.SessionName;
			}
			cfgpath += ".cfg";
			return cfgpath;
		}

		/// <summary>
		/// Creates the config directory if needed; returns false when there is no document yet or
		/// when creating the directory or writing the file throws.
		/// </summary>
		public bool SaveXML()
		{
			if(xdoc == null)
			{
				return false;
			}
			try
			{
				FileInfo fi = new FileInfo(this.GetDefaultConfFile());
				Directory.CreateDirectory(fi.Directory.FullName);
				xdoc.Save(fi.FullName);
			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Math.Round here rounds halves to even, so 2.5 becomes "2" and 3.5 becomes "4"; the
		/// invariant culture keeps a dot as the decimal separator.
		/// </summary>
		static string Num2String(double num, int Precision = 0)
		{
			return Convert.ToString(Math.Round(num, Precision), CultureInfo.InvariantCulture);
		}

		static string Num2String(long num)
		{
			return Convert.ToString(num, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Stores the button panel offset (the first column width and first row height of the
		/// underlying grid), its size, the chain layout and the window bounds; ReadXML needs this
		/// section and stops with oxr_ElemNotFound without it.
		/// </summary>
		public void AddPanelPlacementToXML()
		{
			if(xdoc == null)
			{
				XElement _x_root = new XElement(sElems[(int)RootElem.Workspace]);
				xdoc = new XDocument(_x_root);
			}
			XElement xButtonsPanel = new XElement(sElems[(int)RootElem.ButtonsPanel],
				new XElement("Left", Num2String(w_Main.gr_ButtonPanelUnderfloor.ColumnDefinitions[0].ActualWidth)),
				new XElement("Top", Num2String(w_Main.gr_ButtonPanelUnderfloor.RowDefinitions[0].ActualHeight)),
				new XElement("Width", Num2String(w_Main.gr_ButtonPanel.ActualWidth)),
				new XElement("Height", Num2String(w_Main.gr_ButtonPanel.ActualHeight)),
				new XElement("ButtonsPerChain", w_Main.m_ButtonsPerChain),
				new XElement("ChainsCount", w_Main.m_ButtonsChainsCount),
				new XElement("WindowLeft", Num2String(w_Main.Left)),
				new XElement("WindowTop", Num2String(w_Main.Top)),
				new XElement("WindowWidth", Num2String(w_Main.ActualWidth)),
				new XElement("WindowHeight", Num2String(w_Main.ActualHeight)));
			XElement FoundNode = xdoc.Element(sElems[(int)RootElem.Workspace]).Element(sElems[(int)RootElem.ButtonsPanel]);
			if (FoundNode == null)
			{
				xdoc.Element(sElems[(int)RootElem.Workspace]).Add(xButtonsPanel);
			}
			else
			{
				FoundNode.ReplaceWith(xButtonsPanel);
			}
		}

		/// <summary>
		/// Widths are rounded to whole units; a name is null when the header button's content is
		/// not a string.
		/// </summary>
		void GetCGColWidths(CustomGrid CG, out double[] ColWidths, out string[] ColNames)
		{
			int n = CG.Cols.Count;
			ColWidths = new double[n];
			ColNames = new string[n];
			for(int i=0; i<n; i++)
			{
				ColWidths[i] = Math.Round(CG.Cols[i].Width.Value, 0);
				ColNames[i] = CG.Cols[i].Btn.Content as string;
			}
		}

		/// <summary>
		/// Joins the values with commas using the invariant culture, e.g. {120, 0, 80.5} gives
		/// "120,0,80.5"; an empty array gives "".
		/// </summary>
		string CreateStringFromArr<T>(T[] Arr)
		{
			int len = Arr.Count();
			string ret = "";
			for(int i=0; i<len; i++)
			{
				if(i != 0)
				{
					ret += ",";
				}
				ret += Convert.ToString(Arr[i], CultureInfo.InvariantCulture);
			}
			return ret;
		}

		/// <summary>
		/// Rebuilds the whole FilePanels section each time: numbered Directory and Collection
		/// children, then one node per sound indicator; ReadXML reads the numbered children in
		/// order and stops at the first gap.
		/// </summary>
		public void AddFilePanelsToXML()
		{
			if(xdoc == null)
			{
				XElement _x_root = new XElement(sElems[(int)RootElem.Workspace]);
				xdoc = new XDocument(_x_root);
			}
			XElement xPanels = new XElement(sElems[(int)RootElem.FilePanels]);
			// Runs before the counts are read, so the loops below see the panel list as it is
			// after this call.
			w_Main.ViewPanels.DeleteClosedPanels();

			XElement xDirectory;
			XElement xCollection;
			double[] ColWidths;
			string[] ColNames;
			XElement xWidths;
			string sColWidths;
			int n;

			n = w_Main.ViewPanels.DirListsCount;
			int i;
			for(i=0; i<n; i++)
			{
				// Element names carry the index, e.g. Directory0, Directory1, and a zero width in
				// CollectionWidths later marks a hidden column.
				xDirectory = new XElement("Directory" + i.ToString());
				MainWindow.clPanelGrid pg = w_Main.ViewPanels.GetDirectory(i);
				xDirectory.Add(
					new XElement("DefaultDirectory", pg.SelectedDir.Dir.FullName),
					new XElement("Name", pg.PanName),
					new XElement("FileMask", pg.SelectedDir.CurFileMask));
				GetCGColWidths(pg.CG, out ColWidths, out ColNames);
				sColWidths = this.CreateStringFromArr(ColWidths);
				xWidths = new XElement("CollectionWidths", sColWidths);
				xDirectory.Add(xWidths);
				xPanels.Add(xDirectory);
			}

			n = w_Main.ViewPanels.CollectionsCount;
			for(i=0; i<n; i++)
			{
				xCollection = new XElement("Collection" + i.ToString());
				CustomGrid CG = w_Main.ViewPanels.GetCollection(i).CG;
				xCollection.Add(new XElement("Name", w_Main.ViewPanels.GetCollection(i).PanName));
				for(int row=0; row<CG.Rows.Count; row++)
				{
					string Sw = "CollectionFile" + row.ToString();
					// Each row's Tag must be a clRowOfCollection; its file name becomes the
					// element text and its marks become MarkIn/MarkOut attributes.
					MainWindow.clRowOfCollection rc = CG.Rows[row].Tag as MainWindow.clRowOfCollection;
					string sFullName = rc.sFullName;
					XElement xAux = new XElement(Sw, sFullName);
					xAux.SetAttributeValue("MarkIn", rc.Marks.In);
					xAux.SetAttributeValue("MarkOut", rc.Marks.Out);
					xCollection.Add(xAux);
				}
				GetCGColWidths(CG, out ColWidths, out ColNames);
				sColWidths = this.CreateStringFromArr(ColWidths);
				xWidths = new XElement("CollectionWidths", sColWidths);

				xCollection.Add(xWidths);
				xPanels.Add(xCollection);
			}

			XElement SI_Out = new XElement("SoundIndicator_Output");
			XElement SI_Local = new XElement("SoundIndicator_Local");
			// Pass 0 writes the output indicator and pass 1 the local preview one; ReadXML pairs
			// them the same way.
			for(i=0; i<2; i++)
			{
				XElement NodeSI = (i == 0) ? SI_Out : SI_Local;
				SoundIndicator SI = (i == 0) ? w_Main.si_PreviewOutRegion : w_Main.si_PreviewRegion;
				NodeSI.Add(new XElement("Col", Grid.GetColumn(SI)));
				NodeSI.Add(new XElement("Row", Grid.GetRow(SI)));
				NodeSI.Add(new XElement("ShowLRCaptions", SI.ShowLRCaptions));
				NodeSI.Add(new XElement("ShowEngRusLabels", SI.ShowEngRusLabels));
				NodeSI.Add(new XElement("PeakFallSpeed", Num2String(SI.PeakFall_Percent, 0)));
				double[] ScaleValues;
				Brush[] ScaleBrushes;
				SI.GetBarChunksProperties(out ScaleValues, out ScaleBrushes);
				string sScaleValues = this.CreateStringFromArr(ScaleValues);
				string sScaleBrushes = this.CreateStringFromArr(ScaleBrushes);
				NodeSI.Add(new XElement("ScaleMarks", sScaleValues));
				NodeSI.Add(new XElement("SegmentColors", sScaleBrushes));
				xPanels.Add(NodeSI);
			}

			XElement FoundNode = xdoc.Element(sElems[(int)RootElem.Workspace]).Element(sElems[(int)RootElem.FilePanels]);
			if (FoundNode == null)
			{
				xdoc.Element(sElems[(int)RootElem.Workspace]).Add(xPanels);
			}
			else
			{
				FoundNode.ReplaceWith(xPanels);
			}
		}

		/// <summary>
		/// Replaces the single Settings node with the current device name, option flags, Take
		/// button bindings, skin and language.
		/// </summary>
		public void AddSettingsToXML()
		{
			if(xdoc == null)
			{
				XElement _x_root = new XElement(sElems[(int)RootElem.Workspace]);
				xdoc = new XDocument(_x_root);
			}
			string video = "";
			if(w_Main.Playback.CurrentVideoDevice != null)
			{
				video = w_Main.Playback.CurrentVideoDevice.DeviceName;
			}
			// AutoTake is saved as False when the checkbox does not exist.
			string AutoTake = ((w_Main.cb_AutoTake != null) ? w_Main.cb_AutoTake.IsChecked.Value : false).ToString();
			string sLang = "en";
			// If several language items are checked the last one wins; with none checked "en" is
			// stored; quote characters are stripped from the tag.
			foreach(MenuItem mi in w_Main.mi_Lang.Items)
			{
				if(mi.IsChecked)
				{
					sLang = (mi.Tag as string).Replace("\"", "");
				}
			}

			XElement xSettings = new XElement(sElems[(int)RootElem.Settings],
				new XElement(sElems[(int)RootElem.CurrentVideoOutDevice], video),
					new XElement("AutoTake", AutoTake),
					new XElement("AutoSave", w_Main.w_CommonSettings.AutoSave),
					new XElement("DblClickToPlay", w_Main.w_CommonSettings.DblClickToPlay),
					new XElement("AutoPlayPreview", w_Main.w_CommonSettings.AutoPlayPreview),
					new XElement("HideDisabledButtons", w_Main.HideDisabledButtons.ToString()),
					new XElement("TransitionShots", w_Main.Playback.TransitionShots.ToString()),
					new XElement("ShowTooltips", w_Main.ButtonsCollection.ShowTooltips),
					new XElement("TooltipFlags", (int)w_Main.ButtonsCollection.ButtonsShowFlags),
					new XElement("TakeButtonHotkey", w_Main.bp_b_Take.HotKey.sKeys),
					new XElement("TakeButtonGPI", w_Main.bp_b_Take.GPIObjName),
					new XElement("SkinFile", w_Main.CurrentSkin.IndexOf("pack://") == -1 ?
						(new DirectoryInfo(w_Main.CurrentSkin)).Name : MainWindow.sDefaultSkin), 
					new XElement("Language", sLang));

			XElement FoundNode = xdoc.Element(sElems[(int)RootElem.Workspace]).Element(sElems[(int)RootElem.Settings]);
			if (FoundNode == null)
			{
				xdoc.Element(sElems[(int)RootElem.Workspace]).Add(xSettings);
			}
			else
			{
				FoundNode.ReplaceWith(xSettings);
			}
		}

		/// <summary>
		/// Skips the first character and reads the rest as hex ARGB: "#FF00FF00" gives A=255, R=0,
		/// G=255, B=0; the shift of a negative Int32 still leaves the right low byte after the byte
		/// cast.
		/// </summary>
		Brush String2Brush(string sNum)
		{
			int Num = Convert.ToInt32(sNum.Remove(0, 1), 16);
			byte A = (byte)(Num >> 24);
			byte R = (byte)((Num >> 16) & 0xFF);
			byte G = (byte)((Num >> 8) & 0xFF);
			byte B = (byte)((Num >> 0) & 0xFF);
			return new SolidColorBrush(Color.FromArgb(A, R, G, B));
		}

		/// <summary>
		/// "-Infinity" is matched first and returned as negative infinity; any other text is parsed
		/// with the invariant culture.
		/// </summary>
		double String2Double(string sNum)
		{
			if(sNum == "-Infinity")
			{
				return Double.NegativeInfinity;
			}
			return Convert.ToDouble(sNum, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The setter keeps its own document: it removes the current root and adds the root of the
		/// given document in its place.
		/// </summary>
		public XDocument LoadedConfFile
		{
			get { return _LoadedConfFile; }
			set 
			{ 
				if(_LoadedConfFile.FirstNode != null)
				{
					_LoadedConfFile.FirstNode.Remove();
				}
				_LoadedConfFile.AddFirst(value.FirstNode);
			}
		}
		private XDocument _LoadedConfFile = new XDocument();

		/// <summary>
		/// Each stage applies its changes to the window and collections directly, so an early
		/// return leaves the earlier stages in place.
		/// </summary>
		public OpenXMLResult ReadXML(string ConfigFileName = "")
		{
			// Resets xdoc to an empty Workspace root, so a missing or unreadable file leaves no
			// earlier content behind.
			if(xdoc != null)
			{
				xdoc.FirstNode.Remove();
				xdoc.Add(new XElement(sElems[(int)RootElem.Workspace]));
			}
			else
			{
				XElement _x_root = new XElement(sElems[(int)RootElem.Workspace]);
				xdoc = new XDocument(_x_root);
			}
			// An empty argument means the per-session default path.
			string fname = (ConfigFileName == "" ? GetDefaultConfFile() : ConfigFileName);
			if(File.Exists(fname) == false)
			{
				return OpenXMLResult.oxr_FileNotFound;
			}
			try
			{
				xdoc = XDocument.Load(fname);
			}
			catch
			{
				return OpenXMLResult.oxr_BadFormat;
			}
			// The ButtonsPanel section is required; without it nothing else is restored.
			XElement xPanels = xdoc.Element(sElems[(int)RootElem.Workspace]).Element(sElems[(int)RootElem.ButtonsPanel]);

			if(xPanels == null)
			{
				return OpenXMLResult.oxr_ElemNotFound;
			}

			try
			{
				// The window is hidden while its bounds are set and shown again in finally, even
				// when a value is missing or does not parse.
				w_Main.Hide();
				w_Main.WindowState = WindowState.Minimized;
				w_Main.WindowState = WindowState.Normal;
				w_Main.Left = String2Double(xPanels.Element("WindowLeft").Value);
				w_Main.Top = String2Double(xPanels.Element("WindowTop").Value);
				w_Main.Width = String2Double(xPanels.Element("WindowWidth").Value);
				w_Main.Height = String2Double(xPanels.Element("WindowHeight").Value);
				w_Main.m_BtnPanelWidth = String2Double(xPanels.Element("Width").Value);
				w_Main.m_BtnPanelHeight = String2Double(xPanels.Element("Height").Value);
				double Left = String2Double(xPanels.Element("Left").Value);
				double Top = String2Double(xPanels.Element("Top").Value);
				// The saved offsets become fixed pixel sizes of the first column and row.
				w_Main.gr_ButtonPanelUnderfloor.ColumnDefinitions[0].Width = new GridLength(Left);
				w_Main.gr_ButtonPanelUnderfloor.RowDefinitions[0].Height = new GridLength(Top);
				w_Main.m_ButtonsPerChain = Convert.ToInt32(xPanels.Element("ButtonsPerChain").Value);
				w_Main.m_ButtonsChainsCount = Convert.ToInt32(xPanels.Element("ChainsCount").Value);
			}
			catch
			{
				return OpenXMLResult.oxr_BadFormat;
			}
			finally
			{
				w_Main.Show();
			}

			// Entries are rebuilt without AffectedButton; if a required child is missing or
			// malformed, the method returns with only the buttons read before it in the list.
			ButtonProperties.Clear();
			foreach(var xButton in xdoc.Element(sElems[(int)RootElem.Workspace]).Elements(sElems[(int)RootElem.Button]))
			{
				clButtonProperty bp = new clButtonProperty();
				try
				{
				bp.Name = (TransString)xButton.Element("Name").Value;
				string S= xButton.Element("Source").Value;
				if(S == SourceType.File.ToString())
				{
					bp.Source = SourceType.File;
				}
				else if(S == SourceType.VideoIn.ToString())
				{
					bp.Source = SourceType.VideoIn;
				}
				else
				{
					bp.Source = SourceType.NotSet;
				}
				bp.ButtonPosX = Convert.ToInt32(xButton.Element("ButtonPosX").Value);
				bp.ButtonPosY = Convert.ToInt32(xButton.Element("ButtonPosY").Value);
				bp.FileName = xButton.Element("FileName").Value;
				bp.Descr = xButton.Element("ToolTip").Value;
				// A tooltip saved from a Grid was written as its type name; that text is read back
				// as an empty description.
				if(bp.Descr == "System.Windows.Controls.Grid")
				{
					bp.Descr = "";
				}
				bp.guid = xButton.Element("GUID").Value;
				bp.VideoLine.ID = Convert.ToInt32(xButton.Element("VideoLine").Value);
				bp.VideoLine.RegName = xButton.Element("VideoLayer").Value;
				bp.SoundLine.ID = stRegionInfo.GetSoundLineID(xButton.Element("SoundLine").Value);
				bp.VolumeDb = String2Double(xButton.Element("Volume").Value);
				bp.HotKey.sKeys = xButton.Element("Hotkey").Value;
				bp.GPIObjName = xButton.Element("GPIName").Value;
				XElement xMarkIn = xButton.Element("MarkIn");
				XElement xMarkOut = xButton.Element("MarkOut");
				// MarkIn and MarkOut are optional; bp.Marks is set only when both are present.
				if(xMarkIn != null && xMarkOut != null)
				{
					bp.Marks = new MainWindow.clFileMarks(String2Double(xMarkIn.Value), String2Double(xMarkOut.Value));
				}

				bp.w_Main = w_Main;
				// A File source with no file name, or a VideoIn source with no layer name, is
				// downgraded to NotSet.
				if((bp.FileName == "") && (bp.Source == SourceType.File))
				{
					bp.Source = SourceType.NotSet;
				}
				if((bp.VideoLine.RegName == "") && (bp.Source == SourceType.VideoIn))
				{
					bp.Source = SourceType.NotSet;
				}
				bp.ButtonEnabled = Convert.ToBoolean(xButton.Element("ButtonEnabled").Value);
				}
				catch(Exception)
				{
					return OpenXMLResult.oxr_BadFormat;
				}
				this.ButtonProperties.Add(bp);
			}

			// FilePanels is also required; a missing section returns oxr_ElemNotFound after the
			// buttons are already loaded.
			var xData = xdoc.Element(sElems[(int)RootElem.Workspace]).Element(sElems[(int)RootElem.FilePanels]);
			if(xData == null)
			{
				return OpenXMLResult.oxr_ElemNotFound;
			}
			try
			{
			bool bNoCollections = false;
			XElement xDirectory;
			string sDirectory;
			XElement xCollection;
			string sCollection;
			XElement xDefaultDir;
			XElement xWidths;
			XElement xFileMask;
			XElement xName;
			string sDefaultDir;
			string sColWidths;
			string sFileMask;
			string sName;
			MainWindow.clPanelGrid pgv;
			double[] ColWidths;
			string sFileName;
			int i=0;
			// Reads Directory0, Directory1, … and ends at the first missing entry or the first
			// entry without DefaultDirectory, CollectionWidths or FileMask; i only grows, so the
			// while test never ends the loop itself.
			do
			{
				sDirectory = "Directory" + i.ToString();
				xDirectory = xData.Element(sDirectory);
				if((xDirectory == null) && (i > 0))
				{
					break;
				}
				if(xDirectory == null)
				{
					bNoCollections = true;
				}
				xDefaultDir = (xDirectory == null ? null : xDirectory.Element("DefaultDirectory"));
				xWidths = (xDirectory == null ? null : xDirectory.Element("CollectionWidths"));
				xFileMask = (xDirectory == null ? null : xDirectory.Element("FileMask"));
				xName = (xDirectory == null ? null : xDirectory.Element("Name"));
				if((xDefaultDir == null) || (xWidths == null) || (xFileMask == null))
				{
					break;
				}
				sDefaultDir = xDefaultDir.Value;
				sColWidths = (bNoCollections ? "" : xWidths.Value);
				sFileMask = (bNoCollections ? "*.*" : xFileMask.Value);
				sName = (bNoCollections ? sDefaultDir : xName.Value);
				pgv = new MainWindow.clPanelGrid(MainWindow.PanelType.Directory, w_Main);
				w_Main.ViewPanels.Items.Add(pgv);
				pgv.CreateAndShowPanel(sName, false);
				pgv.SelectedDir = new TreeViewDialog.stSelectedDirectory();
				pgv.SelectedDir.CurFileMask = sFileMask;
				pgv.SelectedDir.Dir = new DirectoryInfo(sDefaultDir);
				if(sColWidths != "")
				{
					// Widths come from the saved comma list; columns are hidden only when the
					// count matches the grid, e.g. "120,0,80" on a three-column grid hides the
					// second column.
					ColWidths = (from x in sColWidths.Split(',') select String2Double(x)).ToArray();
					pgv.CG.DefaultColWidths.AddRange(ColWidths);
					if(pgv.CG.Cols.Count == ColWidths.Count())
					{
						for(int j=0; j<pgv.CG.Cols.Count; j++)
						{
							pgv.CG.Cols[j].IsVisible = ColWidths[j] != 0;
						}
					}
					pgv.CG.SetDefaultColWidths();
				}
				i++;
			}
			while(i > 0);

			bNoCollections = false;
			i=0;
			do
			{
				sCollection = "Collection" + i.ToString();
				// Collections are read as Collection0, Collection1, … and end at the first missing
				// entry or the first one without Name or CollectionWidths.
				xCollection = xData.Element(sCollection);
				if((xCollection == null) && (i > 0))
				{
					break;
				}
				if(xCollection == null)
				{
					bNoCollections = true;
				}
				xName = (xCollection == null ? null : xCollection.Element("Name"));
				xWidths = (xCollection == null ? null : xCollection.Element("CollectionWidths"));
				if((xName == null) || (xWidths == null))
				{
					break;
				}
				sName = (bNoCollections ? ts_Favorites.Translation : xName.Value);
				sColWidths = (bNoCollections ? "" : xWidths.Value);
				pgv = new MainWindow.clPanelGrid(MainWindow.PanelType.Collection, w_Main);
				w_Main.ViewPanels.Items.Add(pgv);
				pgv.CreateAndShowPanel(sName, false);
				int j=0;
				if(bNoCollections == false)
				{
					// Files are read as CollectionFile0, CollectionFile1, … until a missing
					// element or an empty file name.
					do
					{
						sFileName = "CollectionFile" + j.ToString();
						XElement xFile = xCollection.Element(sFileName);
						if(xFile == null)
						{
							break;
						}
						sFileName = xFile.Value;
						if(sFileName == "")
						{
							break;
						}
						CustomGrid.stRow row = w_Main.AddFileToCustomGrid(pgv.CG, sFileName);
						// Saved marks are attached only when a row was created and both attributes
						// are present; otherwise the row keeps the Tag AddFileToCustomGrid gave
						// it.
						if(row != null)
						{
							XAttribute xMarkIn = xFile.Attribute("MarkIn");
							XAttribute xMarkOut = xFile.Attribute("MarkOut");
							if(xMarkIn != null && xMarkOut != null)
							{
								row.Tag = new MainWindow.clRowOfCollection(String2Double(xMarkIn.Value), String2Double(xMarkOut.Value));
							}
						}
						j++;
					}
					while(j > 0);
				}
				// A collection with no rows gets one call with an empty file name, so the grid is
				// never left with zero rows.
				if(pgv.CG.Rows.Count == 0)
				{
					w_Main.AddFileToCustomGrid(pgv.CG, "");
				}

				if(sColWidths != "")
				{
					ColWidths = (from x in sColWidths.Split(',') select String2Double(x)).ToArray();
					pgv.CG.DefaultColWidths.AddRange(ColWidths);
					if(pgv.CG.Cols.Count == ColWidths.Count())
					{
						for(j=0; j<pgv.CG.Cols.Count; j++)
						{
							pgv.CG.Cols[j].IsVisible = ColWidths[j] != 0;
						}
					}
					pgv.CG.SetDefaultColWidths();
				}

				w_Main.StartUpdatingCollectionView(pgv.CG, -1);
				i++;
			}
			while(i > 0);
			}
			catch(Exception)
			{
				return OpenXMLResult.oxr_BadFormat;
			}

			XElement xSI_Out = xData.Element("SoundIndicator_Output");
			XElement xSI_Local = xData.Element("SoundIndicator_Local");
			// Indicators are restored only when both nodes exist; 0 is the output indicator and 1
			// the local preview one, as in AddFilePanelsToXML.
			if((xSI_Out != null) && (xSI_Local != null))
			{
				for(int i=0; i<2; i++)
				{
					XElement xSI = (i == 0 ? xSI_Out : xSI_Local);
					SoundIndicator SI = (i == 0 ? w_Main.si_PreviewOutRegion : w_Main.si_PreviewRegion);

					// Each indicator has its own try with an empty catch: a bad value skips the
					// rest of that indicator without failing the load, keeping any values already
					// set.
					try
					{
						int Col = Convert.ToInt32(xSI.Element("Col").Value);
						int Row = Convert.ToInt32(xSI.Element("Row").Value);
						Grid.SetColumn(SI, Col);
						Grid.SetRow(SI, Row);
						// Repainting is switched off while the properties change, then one
						// UpdateBarGrids call redraws with the new scale and colours.
						SI.AllowRepaint = false;
						SI.ShowLRCaptions = Convert.ToBoolean(xSI.Element("ShowLRCaptions").Value);
						SI.ShowEngRusLabels = Convert.ToBoolean(xSI.Element("ShowEngRusLabels").Value);
						SI.PeakFall_Percent = String2Double(xSI.Element("PeakFallSpeed").Value);
						double[] ScaleValues = (from x in xSI.Element("ScaleMarks").Value.Split(',') select String2Double(x)).ToArray();
						Brush[] ScaleBrushes = (from x in xSI.Element("SegmentColors").Value.Split(',') select String2Brush(x)).ToArray();
						SI.BarChunks = new SoundIndicator.BarChunkDefinitions(ScaleValues, ScaleBrushes);
						SI.AllowRepaint = true;

						SI.UpdateBarGrids(true);
					}
					catch(Exception)
					{
					}
				}
			}

			xPanels = xdoc.Element(sElems[(int)RootElem.Workspace]).Element(sElems[(int)RootElem.Settings]);
			string skinfile = "";
			if(xPanels != null)
			{
				// Load Language first
				XElement xLang = xPanels.Element("Language");
				if(xLang != null)
				{
					string lang = xLang.Value;
					// Each item whose tag, without quotes, equals the saved code is checked and
					// passed to the language click handler.
					foreach(MenuItem mi in w_Main.mi_Lang.Items)
					{
						if(((mi.Tag as string).Replace("\"", "")) == lang)
						{
							mi.IsChecked = true;
							w_Main.mi_LangRus_Click(mi, null);
						}
					}
				}

				string dev = "";
				XElement xDev = xPanels.Element(sElems[(int)RootElem.CurrentVideoOutDevice]);
				if(xDev != null)
				{
					dev = xDev.Value;
					// Called with null arguments before VideoOutDevices is searched for a device
					// with the saved name.
					w_Main.MenuItem_PreviewMouseDown_1(null, null);
					foreach (var vd in w_Main.Playback.VideoOutDevices)
					{
						if(vd.DeviceName == dev)
						{
							// a1 selects the matched device and a2 checks the menu item whose Tag
							// is that same device object; both are handed to
							// MyApp.RunInBackground, and the search stops at the first name match.
							Action a1 = () => 
								{ 
									w_Main.Playback.CurrentVideoDevice = vd; 
								};
							Action a2 = () =>
								{
									foreach(var mi in w_Main.mi_VideoDevices.Items)
									{
										if(mi is MenuItem)
										{
											MenuItem m = mi as MenuItem;
											if(m.Tag == (object)w_Main.Playback.CurrentVideoDevice)
											{
												w_Main.bFirstRun = true;
												m.IsChecked = true;
												break;
											}
										}
									}
								};
							MyApp.RunInBackground(a1, a2);
							break;
						}
					}
				}

				// Each remaining setting is optional and applied only when its element exists; a
				// present but unparsable value throws out of this method.
				XElement FoundNode = xPanels.Element("AutoTake");
				if (FoundNode != null)
				{
					w_Main.cb_AutoTake_Hidden.IsChecked = Convert.ToBoolean(FoundNode.Value);
				}

				FoundNode = xPanels.Element("AutoSave");
				if (FoundNode != null)
				{
					w_Main.w_CommonSettings.AutoSave = Convert.ToBoolean(FoundNode.Value);
				}

				FoundNode = xPanels.Element("DblClickToPlay");
				if (FoundNode != null)
				{
					w_Main.w_CommonSettings.DblClickToPlay = Convert.ToBoolean(FoundNode.Value);
				}

				FoundNode = xPanels.Element("AutoPlayPreview");
				if (FoundNode != null)
				{
					w_Main.w_CommonSettings.AutoPlayPreview = Convert.ToBoolean(FoundNode.Value);
				}

				FoundNode = xPanels.Element("ShowTooltips");
				if (FoundNode != null)
				{
					w_Main.ButtonsCollection.ShowTooltips = Convert.ToBoolean(FoundNode.Value);
				}

				FoundNode = xPanels.Element("TooltipFlags");
				if (FoundNode != null)
				{
					w_Main.ButtonsCollection.ButtonsShowFlags = (ShowFlags)Convert.ToInt32(FoundNode.Value);
				}

				FoundNode = xPanels.Element("HideDisabledButtons");
				if (FoundNode != null)
				{
					w_Main.HideDisabledButtons = Convert.ToBoolean(FoundNode.Value);
				}

				FoundNode = xPanels.Element("TransitionShots");
				if (FoundNode != null)
				{
					w_Main.Playback.TransitionShots = Convert.ToInt32(FoundNode.Value);
				}

				FoundNode = xPanels.Element("TakeButtonHotkey");
				if (FoundNode != null)
				{
					w_Main.bp_b_Take.HotKey.sKeys = FoundNode.Value;
				}

				FoundNode = xPanels.Element("TakeButtonGPI");
				if (FoundNode != null)
				{
					w_Main.bp_b_Take.GPIObjName = FoundNode.Value;
				}

				FoundNode = xPanels.Element("SkinFile");
				if (FoundNode != null)
				{
					skinfile = Convert.ToString(FoundNode.Value);
				}

				// Device settings are applied only when the section exists and a current device is
				// set; if InitDevice fails the load ends with oxr_InitFailed before the skin is
				// loaded.
				FoundNode = xPanels.Element(sElems[(int)RootElem.DeviceSettings]);
				if (FoundNode != null && w_Main.Playback.CurrentVideoDevice != null) 
				{
					if(w_Main.Playback.InitDevice(dev, 60))
					{
						w_Main.Playback.CurrentVideoDevice.ILive4Device.ResetAllSettings();
						int LiveParamsCount = w_Main.Playback.CurrentVideoDevice.LiveParams.Count;
						// Each live parameter takes its value from the child of DeviceSettings
						// named after the parameter; the entry is read, changed and written back
						// at the same index.
						for(int i=0; i<LiveParamsCount; i++)
						{
							stLiveParam liveParam = w_Main.Playback.CurrentVideoDevice.LiveParams[i];
							liveParam.ParamVal = FoundNode.Element(w_Main.Playback.CurrentVideoDevice.LiveParams[i].ParamName).Value;
							w_Main.Playback.CurrentVideoDevice.LiveParams[i] = liveParam;
						}
					}
					else
					{
						return OpenXMLResult.oxr_InitFailed;
					}
				}
			}
			// Only a load that reaches this point stores the document in LoadedConfFile.
			LoadedConfFile = xdoc;
			// The saved skin name is looked up first; a skin file is loaded only when the current
			// skin is no longer the default one.
			w_Main.FindSkinDirs(skinfile);
			if(w_Main.CurrentSkin != MainWindow.sDefaultSkin)
			{
				w_Main.LoadSkinFile(new FileInfo(w_Main.CurrentSkin));
			}
			return OpenXMLResult.oxr_OK;
		}

		/// <summary>
		/// Like ButtonsShowFlags, the setter updates only the properties present at the time it
		/// runs.
		/// </summary>
		public bool ShowTooltips
		{
			get { return _ShowTooltips; }
			set 
			{ 
				_ShowTooltips = value;
				foreach(clButtonProperty b in ButtonProperties)
				{
					b.IsToolTipEnabled = value;
				}
			}
		}
		private bool _ShowTooltips = true;
	}
}
