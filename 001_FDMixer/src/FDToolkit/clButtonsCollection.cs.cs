/*
 * Keeps a list of button property records tied to on-screen custom buttons, and mirrors the
 * workspace into the XML document held in xdoc: buttons, button panel layout, file panels, sound
 * indicators and settings. Each Add…ToXML method builds one element and either replaces the
 * matching old node under the Workspace root or appends it. SaveXML writes the whole document to
 * the path from GetDefaultConfFile. ReadXML works the other way: it loads that file or a given
 * one, applies window geometry, rebuilds ButtonProperties, recreates directory and collection
 * panels, restores sound indicators and settings, and stops at the first failure with an
 * OpenXMLResult code. Element names come from sElems by RootElem position, so the two must stay in
 * the same order.
 */
using SubCom;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FDToolkit;
using MivaRia.ucCustomButton;
using EvveVex;
using TreeViewDialog;
using MivaRia;
using System.Xml.Linq;
using System.Globalization;

namespace FDToolkit
{
    public class clButtonsCollection
    {
        /// <summary>
        /// Every lookup below scans this list from the start and returns the first match, so with
        /// duplicate keys only the earliest entry is ever found.
        /// </summary>
        public List<clButtonProperty> ButtonProperties = new List<clButtonProperty>();
        /// <summary>
        /// Stays null until an Add…ToXML method or ReadXML creates it. Every writer adds its
        /// section under the Workspace root element.
        /// </summary>
        public XDocument xdoc;
        public MainWindow w_Main;

        /// <summary>
        /// Each member's integer value is an index into sElems. A new member needs its string added
        /// to sElems at the same position, or every lookup after it shifts.
        /// </summary>
        enum RootElem
        {
            Workspace, Button, ButtonsPanel, FilePanels, Settings, CurrentVideoOutDevice, DeviceSettings
        }
        /// <summary>
        /// Collection panel name used when a collection is read with bFirstRun set; Translation
        /// gives the localised text.
        /// </summary>
        static TransString ts_Favorites = "#Favorites";
        public clButtonsCollection(MainWindow _w_Main) 
        {
            w_Main=_w_Main;
        }

        /// <summary>
        /// Returns the existing record if one already points at b. Otherwise it builds a new record
        /// from the button's text, tooltip, grid cell and enabled state, gives it a fresh GUID, and
        /// links record and button both ways through AffectedButton and b.Tag.
        /// </summary>
        public clButtonProperty AddButton(MivaRia.ucCustomButton.clCustomButton b)
        {
            clButtonProperty p = GetButtonProperty(b);
            if (p == null)
            {
                p = new clButtonProperty();

                ButtonProperties.Add(p);
                if (b.Text != null) p.Name = (TransString)b.Text;
                if(b.ToolTip!=null) p.Descr = b.ToolTip.ToString();
                p.guid = System.Guid.NewGuid().ToString();
                // A button takes three grid columns and rows after an offset of one. Integer
                // division maps column 7 to position 2, and columns 1 to 3 all map to 0.
                p.ButtonPosX = (Grid.GetColumn(b)-1) / 3;
                p.ButtonPosY = (Grid.GetRow(b)-1) / 3;
                p.ButtonEnabled = b.IsEnabled;
                p.AffectedButton = b;
                b.Tag = p;
            }
            return p;
        }

        private ShowFlags _ButtonsShowFlags = ShowFlags.All;
        /// <summary>
        /// Setting this pushes the same flags into every record already in ButtonProperties.
        /// Records added later keep their own TooltipFlags.
        /// </summary>
        public ShowFlags ButtonsShowFlags
        {
            get { return _ButtonsShowFlags; }
            set
            {
                _ButtonsShowFlags = value;
                foreach (clButtonProperty bp in ButtonProperties)
                    bp.TooltipFlags = value;
            }
        }
        /// <summary>
        /// Matches by reference, so only the exact button instance passed to AddButton is found;
        /// otherwise returns null.
        /// </summary>
        public clButtonProperty GetButtonProperty(MivaRia.ucCustomButton.clCustomButton b)
        {
            foreach (clButtonProperty bp in ButtonProperties)
            {
                if (bp.AffectedButton == b)
                    return bp;
            }
            return null;
        }
        /// <summary>
        /// Returns the button of the first record whose Name equals bname, or null when none does.
        /// </summary>
        public MivaRia.ucCustomButton.clCustomButton GetButtonByName(string bname)
        {
            foreach (clButtonProperty bp in ButtonProperties)
            {
                if (bp.Name == bname)
                    return bp.AffectedButton;
            }
            return null;
        }
        /// <summary>
        /// Positions are the grid cell indexes worked out in AddButton, not pixel coordinates.
        /// </summary>
        public clButtonProperty GetButtonPropertyByPos(int x, int y)
        {
            foreach (clButtonProperty bp in ButtonProperties)
            {
                if (bp.ButtonPosX == x && bp.ButtonPosY == y)
                    return bp;
            }
            return null;
        }
        public clButtonProperty GetButtonPropertyByID(string guid)
        {
            foreach (clButtonProperty bp in ButtonProperties)
            {
                if (bp.guid == guid)
                    return bp;
            }
            return null;
        }
        /// <summary>
        /// Returns false for a null button. A button with no record yields a null property, so the
        /// overload below also returns false.
        /// </summary>
        public bool AddButtonToXML(MivaRia.ucCustomButton.clCustomButton b)
        {
            if (b == null) return false;
            return AddButtonToXML(GetButtonProperty(b));
        }
        /// <summary>
        /// Serialises every persisted field of the record into one Button element. VideoLine,
        /// SoundLine, HotKey and Marks must be non-null because their members are read directly.
        /// Volume uses the invariant culture so ReadXML can parse it back with String2Double.
        /// </summary>
        public bool AddButtonToXML(clButtonProperty bp)
        {
            if (bp == null) return false;

            // Creates a document holding only an empty Workspace root on first use.
            if (xdoc == null)
                xdoc = new XDocument(new XElement(sElems[(int)RootElem.Workspace]));

            XElement xe = new XElement(sElems[(int)RootElem.Button],
                  new XElement("GUID", bp.guid),
                        new XElement("Name", bp.Name),
                        new XElement("ToolTip", bp.Descr),
                        new XElement("IsToolTipEnabled", bp.IsToolTipEnabled),
                        new XElement("Source", bp.Source),
                        new XElement("FileName", bp.FileName),
                        new XElement("AlwaysShowName", bp.AlwaysShowName),
                        new XElement("ButtonEnabled", bp.ButtonEnabled),
                        new XElement("ButtonPosX", bp.ButtonPosX),
                        new XElement("ButtonPosY", bp.ButtonPosY),
                        new XElement("VideoLine", bp.VideoLine.ID),
                        new XElement("VideoLayer", bp.VideoLine.RegName),
                        new XElement("SoundLine", bp.SoundLine.ID),
                        new XElement("Volume", bp.VolumeDb.ToString(CultureInfo.InvariantCulture)),
                        new XElement("Hotkey", bp.HotKey.sKeys),
                        new XElement("GPIName", bp.GPIObjName),
                        new XElement("MarkIn", bp.Marks.In),
                        new XElement("MarkOut", bp.Marks.Out)
                    );

            // The old node is replaced only when a record with the same GUID is in
            // ButtonProperties and a Button node with that GUID exists; in every other case the
            // new element is appended.
            XElement xeOld = null;
            clButtonProperty bp_old = GetButtonPropertyByID(bp.guid);
            if (bp_old != null) xeOld = GetButtonNode(bp_old);
            if (xeOld != null)
                xeOld.ReplaceWith(xe);
            else
                xdoc.Element(sElems[(int)RootElem.Workspace]).Add(xe);
            return true;
        }
        public XElement GetButtonNode(MivaRia.ucCustomButton.clCustomButton b)
        {
            if (b == null) return null;
            return GetButtonNode(GetButtonProperty(b));
        }
        /// <summary>
        /// Every Button element must have a GUID child, since its Value is read without a null
        /// check. Returns null when there is no document or no GUID matches, and bp itself must not
        /// be null.
        /// </summary>
        public XElement GetButtonNode(clButtonProperty bp)
        {
            if (xdoc == null) return null;
            string bpguid = bp.guid;
            var ButtonElements =
                from nd in
                    xdoc.Element(sElems[(int)RootElem.Workspace]).Elements(sElems[(int)RootElem.Button])
                select nd;
            foreach (XElement nd in ButtonElements)
                if (nd.Element("GUID").Value == bpguid)
                    return nd;
            return null;
        }
        /// <summary>
        /// Element names in RootElem order, so sElems[(int)RootElem.Settings] gives "Settings".
        /// </summary>
        string[] sElems = new string[] { "Workspace", "Button", "ButtonsPanel", "FilePanels", "Settings", "CurrentVideoOutDevice", "DeviceSettings"};
        /// <summary>
        /// Builds the config path from the settings directory reported by the SLRegServiceLib COM
        /// object. For example, directory C:\S with session name A gives
        /// C:\S\FDMixer\FDMixer_A.cfg, and with no session name it gives C:\S\FDMixer\FDMixer.cfg.
        /// If the COM call throws, the error is traced and the path is built from an empty prefix.
        /// </summary>
        public string GetDefaultConfFile()
        {
            SLRegServiceLib.SLDefaultDirectories objSLDefaultDirectories = new SLRegServiceLib.SLDefaultDirectoriesClass();
            SLRegServiceLib.ISLDefaultDirectories _SLDefaultDirectories;
            _SLDefaultDirectories = (SLRegServiceLib.ISLDefaultDirectories)objSLDefaultDirectories;
            string sDefDir="";
            try
            {
                sDefDir = _SLDefaultDirectories.GetSettingsDirectory();
            }
            catch(Exception ex)
            {
                MainWindow.Trace(MainWindow.DbgType.Exception, "ERROR while getting settings dir: " + ex.Message, 2);
            }
            sDefDir += "\\FDMixer\\FDMixer";
            // Sets the main window title to include the session name. This runs on every call,
            // including the calls from SaveXML and ReadXML.
            w_Main.Title = "FDMixer " + MainWindow.SessionName;
            if (MainWindow.SessionName != "")
            {
                sDefDir = sDefDir + "_" + MainWindow.SessionName;
            }
            sDefDir += ".cfg";
            
            return sDefDir;
        }
        /// <summary>
        /// Returns false when there is nothing to save or when creating the directory or writing
        /// the file throws. The target folder is created first so that the first save into a new
        /// settings location succeeds.
        /// </summary>
        public bool SaveXML()
        {
            if(xdoc == null) return false;
            try
            {
                FileInfo fi = new FileInfo(GetDefaultConfFile());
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
        /// Rounds to three decimals and formats with the invariant culture, so 12.34567 becomes
        /// "12.346" whatever the system locale.
        /// </summary>
        static string Num2String(double num)
        {
            return Convert.ToString(Math.Round(num, 3), CultureInfo.InvariantCulture);
        }
        static string Num2String(long num)
        {
            return Convert.ToString(num, CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Stores button panel offsets, size and chain layout together with main window geometry in
        /// one ButtonsPanel element. ReadXML needs this element and stops with oxr_ElemNotFound
        /// without it. Left and Top are the first column width and first row height of the
        /// surrounding grid, which hold the panel's offset.
        /// </summary>
        public void AddPanelPlacementToXML()
        {
            if (xdoc == null)
                xdoc = new XDocument(new XElement(sElems[(int)RootElem.Workspace]));

            XElement xe = new XElement(sElems[(int)RootElem.ButtonsPanel],
                  new XElement("Left", Num2String(w_Main.gr_ButtonPanelUnderfloor.ColumnDefinitions[0].ActualWidth)),
                  new XElement("Top", Num2String(w_Main.gr_ButtonPanelUnderfloor.RowDefinitions[0].ActualHeight)),
                  new XElement("Width", Num2String(w_Main.gr_ButtonPanel.ActualWidth)),
                  new XElement("Height", Num2String(w_Main.gr_ButtonPanel.ActualHeight)),
                  new XElement("ButtonsPerChain", w_Main.m_ButtonsPerChain),
                  new XElement("ChainsCount", w_Main.m_ButtonsChainsCount),
                  new XElement("WindowLeft", Num2String(w_Main.Left)),
                  new XElement("WindowTop", Num2String(w_Main.Top)),
                  new XElement("WindowWidth", Num2String(w_Main.ActualWidth)),
                  new XElement("WindowHeight", Num2String(w_Main.ActualHeight))
            );

            // At most one ButtonsPanel exists under Workspace; an old one is swapped out in place
            // rather than duplicated.
            XElement xeOld = xdoc.Element(sElems[(int)RootElem.Workspace]).Element(sElems[(int)RootElem.ButtonsPanel]);
            if (xeOld == null)
            {
                xdoc.Element(sElems[(int)RootElem.Workspace]).Add(xe);
            }
            else
                xeOld.ReplaceWith(xe);
        }

        /// <summary>
        /// Widths are rounded to three decimals. A name is null when the header button's Content is
        /// not a string.
        /// </summary>
        void GetCGColWidths(CustomGrid CG, out double[] ColWidths, out string[] ColNames)
        {
            int iColCount = CG.Cols.Count;
            ColWidths = new double[iColCount];
            ColNames = new string[iColCount];
            for (int c = 0; c < iColCount; c++)
            {
                ColWidths[c] = Math.Round(CG.Cols[c].Width.Value,3);
                ColNames[c] = CG.Cols[c].Btn.Content as string;
            }
        }
        /// <summary>
        /// Joins the values with commas in the invariant culture, so {1.5, 0, 20} becomes
        /// "1.5,0,20" and an empty array gives "". For brushes the text comes from their ToString,
        /// which String2Brush parses back.
        /// </summary>
        string CreateStringFromArr<T>(T[] Arr)
        {
            int iCount = Arr.Count();
            string sRes = "";
            for (int i = 0; i < iCount; i++)
            {
                if (i != 0) sRes += ",";
                sRes += Convert.ToString(Arr[i], CultureInfo.InvariantCulture);
            }
            return sRes;
        }

        

        /// <summary>
        /// Rebuilds the whole FilePanels element: Directory0…, Collection0…, then the two sound
        /// indicator sections. ReadXML reads the numbered elements from 0 and stops at the first
        /// gap, so the numbering here must stay contiguous.
        /// </summary>
        public void AddFilePanelsToXML()
        {
            string[] ColNames;

            if (xdoc == null)
                xdoc = new XDocument(new XElement(sElems[(int)RootElem.Workspace]));

            XElement xePanels = new XElement(sElems[(int)RootElem.FilePanels]);

            // Closed panels are removed first so that the counts and indexes used below cover only
            // live panels.
            w_Main.ViewPanels.DeleteClosedPanels();
            int DirsCnt = w_Main.ViewPanels.DirListsCount;

            for (int pnl = 0; pnl<DirsCnt; pnl++)
            {
                XElement xeDir = new XElement("Directory"+pnl.ToString());
                MainWindow.clPanelGrid cdir = w_Main.ViewPanels.GetDirectory(pnl);
                xeDir.Add(
                        new XElement("DefaultDirectory", cdir.SelectedDir.Dir.FullName),
                        new XElement("Name", cdir.PanName.ToString()),
                        new XElement("FileMask", cdir.SelectedDir.CurFileMask)
                    )
                ;
                // Column widths are written for directory panels too, so both panel kinds share
                // the CollectionWidths layout.
                GetCGColWidths(cdir.CG, out double[] ColWidths, out ColNames);
                string sColWidths = CreateStringFromArr<double>(ColWidths);
                XElement xe_wCols = new XElement("CollectionWidths", sColWidths);
                xeDir.Add(xe_wCols);
                xePanels.Add(xeDir);
            }

            int CollectionCount = w_Main.ViewPanels.CollectionsCount;
            for (int pnl = 0; pnl < CollectionCount; pnl++)
            {
                XElement xeCol = new XElement("Collection"+pnl.ToString());
                CustomGrid CG = w_Main.ViewPanels.GetCollection(pnl).CG;
                xeCol.Add(new XElement("Name", w_Main.ViewPanels.GetCollection(pnl).PanName));
                // Each row's Tag must be a clRowOfCollection, because its full name and marks are
                // read without a null check. Marks go into attributes, and the path becomes the
                // element text.
                for (int r = 0; r < CG.Rows.Count; r++)
                {
                    string sf = "CollectionFile" + r.ToString();
                    MainWindow.clRowOfCollection rc = CG.Rows[r].Tag as MainWindow.clRowOfCollection;
                    string val = rc.sFullName;
                    XElement xeCfile = new XElement(sf, val);
                    xeCfile.SetAttributeValue("MarkIn", rc.Marks.In);
                    xeCfile.SetAttributeValue("MarkOut", rc.Marks.Out);
                    xeCol.Add(xeCfile);
                }
                GetCGColWidths(CG, out double[] ColWidths, out ColNames);
                string sColWidths = CreateStringFromArr<double>(ColWidths);
                XElement xe_wCols = new XElement("CollectionWidths", sColWidths);
                xeCol.Add(xe_wCols);
                xePanels.Add(xeCol);
            }
            // Both indicators store grid cell, caption options, peak fall speed, scale marks and
            // segment colours. ReadXML restores them only if both sections are present.
            XElement xeSI_O = new XElement("SoundIndicator_Output");
            XElement xeSI_L = new XElement("SoundIndicator_Local");
            // Index 0 handles the output indicator and index 1 the local preview indicator;
            // ReadXML uses the same pairing.
            for (int i=0; i < 2; i++)
            {
                XElement xeTo = i == 0 ? xeSI_O : xeSI_L;
                MivaRia.SoundIndicator si = i == 0 ? w_Main.si_PreviewOutRegion : w_Main.si_PreviewRegion;

                xeTo.Add(new XElement("Col", Grid.GetColumn(si)));
                xeTo.Add(new XElement("Row", Grid.GetRow(si)));
                xeTo.Add(new XElement("ShowLRCaptions", si.ShowLRCaptions));
                xeTo.Add(new XElement("ShowEngRusLabels", si.ShowEngRusLabels));
                xeTo.Add(new XElement("PeakFallSpeed", Num2String(si.PeakFall_Percent)));
                // Marks and brushes are written as parallel comma lists; on reading they are
                // rebuilt together into one BarChunkDefinitions.
                si.GetBarChunksProperties(out double[] Marks, out Brush[] Lines);
                var sMarks = CreateStringFromArr<double>(Marks);
                var sLines = CreateStringFromArr<Brush>(Lines);
                
                xeTo.Add(new XElement("ScaleMarks", sMarks));
                xeTo.Add(new XElement("SegmentColors", sLines));
                xePanels.Add(xeTo);
            }
            XElement xeOldSI = xdoc.Element(sElems[(int)RootElem.Workspace]).Element(sElems[(int)RootElem.FilePanels]);
            if (xeOldSI == null)
                xdoc.Element(sElems[(int)RootElem.Workspace]).Add(xePanels);
            else
                xeOldSI.ReplaceWith(xePanels);
        }

        /// <summary>
        /// Writes the selected video output device, AutoTake state, common options, tooltip
        /// settings, Take button hotkey and GPI name, skin and language into a single Settings
        /// element, replacing any old one.
        /// </summary>
        public void AddSettingsToXML()
        {
            if (xdoc == null)
                xdoc = new XDocument(new XElement(sElems[(int)RootElem.Workspace]));
            string sCurDev = "";
            // No selected device is stored as an empty element.
            if (w_Main.Playback.CurrentVideoDevice != null) sCurDev = w_Main.Playback.CurrentVideoDevice.DeviceName;
            // A missing AutoTake checkbox is saved as False.
            string sAT = w_Main.cb_AutoTake == null ? false.ToString() : w_Main.cb_AutoTake.IsChecked.Value.ToString();
            string LangString = "en";
            // The language defaults to "en". If more than one menu item is checked, the last one
            // wins. The item's Tag must be a string, and double quotes are removed from it.
            foreach (MenuItem lng in w_Main.mi_Lang.Items)
                if (lng.IsChecked)
                    LangString = (lng.Tag as string).Replace("\"", "");

            XElement xe = new XElement(sElems[(int)RootElem.Settings],
                new XElement(sElems[(int)RootElem.CurrentVideoOutDevice], sCurDev),
                    new XElement("AutoTake", sAT),
                        new XElement("AutoSave", w_Main.w_CommonSettings.AutoSave),
                        new XElement("DblClickToPlay", w_Main.w_CommonSettings.DblClickToPlay),
                        new XElement("AutoPlayPreview", w_Main.w_CommonSettings.AutoPlayPreview),
                        new XElement("HideDisabledButtons", w_Main.HideDisabledButtons.ToString()),
                    new XElement("TransitionShots", w_Main.Playback.TransitionShots.ToString()),
                    new XElement("ShowTooltips", w_Main.ButtonsCollection.ShowTooltips),
                    new XElement("TooltipFlags", (int)w_Main.ButtonsCollection.ButtonsShowFlags),
                    new XElement("TakeButtonHotkey", w_Main.bp_b_Take.HotKey.sKeys),
                    new XElement("TakeButtonGPI", w_Main.bp_b_Take.GPIObjName),
                    new XElement("SkinFile", w_Main.CurrentSkin.IndexOf("pack://") == -1 ? (new System.IO.DirectoryInfo(w_Main.CurrentSkin)).Name : MainWindow.sDefaultSkin),
                    new XElement("Language", LangString)
                );

            XElement xeOld = xdoc.Element(sElems[(int)RootElem.Workspace]).Element(sElems[(int)RootElem.Settings]);
            if (xeOld == null)
                xdoc.Element(sElems[(int)RootElem.Workspace]).Add(xe);
            else
                xeOld.ReplaceWith(xe);
        }
        /// <summary>
        /// The setter moves the first node of the given document into the held document after
        /// removing the node held before. It is called at the end of a successful ReadXML.
        /// </summary>
        public XDocument LoadedConfFile
        {
            get { return _LoadedConfFile; }
            set
            {
                if (_LoadedConfFile.FirstNode != null)
                    _LoadedConfFile.FirstNode.Remove();
                _LoadedConfFile.AddFirst(value.FirstNode);

            }
        }
        XDocument _LoadedConfFile = new XDocument();
        /// <summary>
        /// Drops the first character and parses the rest as hexadecimal, then takes the four bytes
        /// apart by shifting to build the colour for a solid brush.
        /// </summary>
        Brush String2Brush(string sNum)
        {
            int x = int.Parse(sNum.Remove(0, 1), System.Globalization.NumberStyles.HexNumber);

            byte a = (byte)(x >> (0 * 8));
            byte r = (byte)(x >> (2 * 8));
            byte g = (byte)(x >> (1 * 8));
            byte b = (byte)(x >> (3 * 8));
            return new SolidColorBrush(
                    System.Windows.Media.Color.FromArgb(b, r, g, a)
             );
            
        }
        /// <summary>
        /// "-Infinity" is handled explicitly; every other string goes through the invariant-culture
        /// conversion and throws on text it cannot parse.
        /// </summary>
        double String2Double(string sNum)
        {
            if(sNum=="-Infinity") return double.NegativeInfinity;
            return Convert.ToDouble(sNum,CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// ConfigFileName defaults to "", which means the path from GetDefaultConfFile. Steps run
        /// in a fixed order, and the first failure returns at once. Window, button and panel
        /// changes already applied before that failure stay in place.
        /// </summary>
        public OpenXMLResult ReadXML(string ConfigFileName="")
        {
            // xdoc is reset to an empty Workspace before the file is checked, so a missing file
            // leaves an empty document behind.
            if (xdoc != null)
            {
                xdoc.FirstNode.Remove();
                xdoc.Add(new XElement(sElems[(int)RootElem.Workspace]));
            }
            else
                xdoc = new XDocument(new XElement(sElems[(int)RootElem.Workspace]));

            string sFullFileName = ConfigFileName=="" ? GetDefaultConfFile() : ConfigFileName;
            if (!File.Exists(sFullFileName))
                return OpenXMLResult.oxr_FileNotFound;
            try
            {
                // A successful load replaces xdoc with the file's content. A file that is not
                // well-formed XML returns oxr_BadFormat.
                xdoc = XDocument.Load(sFullFileName);
            }
            catch
            {
                return OpenXMLResult.oxr_BadFormat;
            }

            // A file without a Workspace root throws here, because Element is called on a null
            // result.
            XElement xeButtonsPanel = xdoc.Element(sElems[(int)RootElem.Workspace]).Element(sElems[(int)RootElem.ButtonsPanel]);
            if (xeButtonsPanel == null)
                return OpenXMLResult.oxr_ElemNotFound;
            try
            {
                // The window is hidden and cycled through Minimized to Normal before the stored
                // Left, Top, Width and Height are applied. The finally block shows it again even
                // when a value fails to parse.
                w_Main.Hide();
                w_Main.WindowState = WindowState.Minimized;
                w_Main.WindowState = WindowState.Normal;
                w_Main.Left = String2Double(xeButtonsPanel.Element("WindowLeft").Value);
                w_Main.Top = String2Double(xeButtonsPanel.Element("WindowTop").Value);
                w_Main.Width = String2Double(xeButtonsPanel.Element("WindowWidth").Value);
                w_Main.Height = String2Double(xeButtonsPanel.Element("WindowHeight").Value);
                w_Main.m_BtnPanelWidth = String2Double(xeButtonsPanel.Element("Width").Value);
                w_Main.m_BtnPanelHeight = String2Double(xeButtonsPanel.Element("Height").Value);
                double WndLeft = String2Double(xeButtonsPanel.Element("Left").Value);
                double WndTop = String2Double(xeButtonsPanel.Element("Top").Value);

                w_Main.m_ButtonsPerChain = Convert.ToInt32(xeButtonsPanel.Element("ButtonsPerChain").Value);
                w_Main.m_ButtonsChainsCount = Convert.ToInt32(xeButtonsPanel.Element("ChainsCount").Value);
            }
            catch
            {
                return OpenXMLResult.oxr_BadFormat;
            }
            finally
            {
                w_Main.Show();
            }

            // Existing records are dropped before the Button elements are read. Only the Name and
            // MarkIn/MarkOut children are optional, and any other missing child returns
            // oxr_BadFormat with the earlier records already added.
            ButtonProperties.Clear();
            var ButtonElements = from nd in xdoc.Element(sElems[(int)RootElem.Workspace]).Elements(sElems[(int)RootElem.Button])
                                 select nd;
            foreach (XElement nd in ButtonElements)
            {
                clButtonProperty _newbp = new clButtonProperty();
                try
                {
                    _newbp.Name = (TransString)nd.Element("Name").Value;
                    _newbp.AlwaysShowName = Convert.ToBoolean(nd.Element("AlwaysShowName").Value);
                    _newbp.ButtonEnabled = Convert.ToBoolean(nd.Element("ButtonEnabled").Value);
                    string s = nd.Element("Source").Value;
                    // Source is matched against the enum names. Any other text, or an empty value,
                    // becomes NotSet.
                    if (s == SourceType.File.ToString())
                        _newbp.Source = SourceType.File;
                    else if (s == SourceType.VideoIn.ToString())
                        _newbp.Source = SourceType.VideoIn;
                    else
                        _newbp.Source = SourceType.NotSet;
                    _newbp.ButtonPosX = Convert.ToInt32(nd.Element("ButtonPosX").Value);
                    _newbp.ButtonPosY = Convert.ToInt32(nd.Element("ButtonPosY").Value);
                    _newbp.FileName = nd.Element("FileName").Value;
                    _newbp.Descr = nd.Element("ToolTip").Value;
                    _newbp.guid = nd.Element("GUID").Value;
                    _newbp.VideoLine.ID = Convert.ToInt32(nd.Element("VideoLine").Value);
                    _newbp.VideoLine.RegName = nd.Element("VideoLayer").Value;
                    _newbp.SoundLine.ID = stRegionInfo.GetSoundLineID(nd.Element("SoundLine").Value);
                    _newbp.VolumeDb = String2Double(nd.Element("Volume").Value);
                    _newbp.HotKey.sKeys = nd.Element("Hotkey").Value;
                    _newbp.GPIObjName = nd.Element("GPIName").Value;
                    // The marks are applied only when both elements exist; otherwise the record
                    // keeps its default Marks.
                    var _In = nd.Element("MarkIn");
                    var _Out = nd.Element("MarkOut");
                    if (_In != null && _Out != null)
                        _newbp.Marks = new MainWindow.clFileMarks(String2Double(_In.Value), String2Double(_Out.Value));
                    _newbp.w_Main = w_Main;
                    // A File source without a file name, or a VideoIn source without a layer name,
                    // is downgraded to NotSet so that the button is not bound to nothing.
                    if (_newbp.FileName == "" && _newbp.Source == SourceType.File)
                        _newbp.Source = SourceType.NotSet;
                    if (_newbp.VideoLine.RegName == "" && _newbp.Source == SourceType.VideoIn)
                        _newbp.Source = SourceType.NotSet;
                }
                catch(Exception e)
                {
                    return OpenXMLResult.oxr_BadFormat;
                }
                ButtonProperties.Add(_newbp);
            }

            // Panels are read only after the buttons; a file without FilePanels returns
            // oxr_ElemNotFound.
            XElement xePanels = xdoc.Element(sElems[(int)RootElem.Workspace]).Element(sElems[(int)RootElem.FilePanels]);
            if (xePanels == null)
                return OpenXMLResult.oxr_ElemNotFound;
            bool bFirstRun;
            int iStartPnlnum;
            try
            {
                bFirstRun = false;
                iStartPnlnum = 0;
                // Reads Directory0, Directory1 and so on, creating one directory panel each. It
                // stops at the first missing index or at an element lacking DefaultDirectory,
                // CollectionWidths or FileMask. A missing Name child throws and returns
                // oxr_BadFormat.
                while (true)
                {
                    string sPnlNum = "Directory" + iStartPnlnum.ToString();
                    XElement xePanel = xePanels.Element(sPnlNum);
                    if (xePanel == null)
                    {
                        if (iStartPnlnum > 0)
                        {
                            break;
                        }
                        else
                            bFirstRun = true;
                    }
                    XElement xePathName = xePanel == null ? null : xePanel.Element("DefaultDirectory");
                    XElement xe_sColWidths = xePanel == null ? null : xePanel.Element("CollectionWidths");
                    XElement xe_FileMask = xePanel == null ? null : xePanel.Element("FileMask");
                    XElement xe_Name = xePanel == null ? null : xePanel.Element("Name");
                    if (xePathName == null || xe_sColWidths == null || xe_FileMask == null)
                    {
                        break;
                    }
                    string sPathName = xePathName.Value;
                    string sColWidths = bFirstRun ? "" : xe_sColWidths.Value;
                    string sFileMask = bFirstRun ? "*.*" : xe_FileMask.Value;
                    string sPnlName = bFirstRun ? sPathName : xe_Name.Value;
                    // The panel is added to ViewPanels and shown before SelectedDir is assigned,
                    // so its directory and file mask are set afterwards.
                    MainWindow.clPanelGrid PGrid = new MainWindow.clPanelGrid(MainWindow.PanelType.Directory, w_Main);
                    w_Main.ViewPanels.Items.Add(PGrid);
                    PGrid.CreateAndShowPanel(sPnlName, false);
                    PGrid.SelectedDir = new stSelectedDirectory();
                    PGrid.SelectedDir.CurFileMask = sFileMask;
                    PGrid.SelectedDir.Dir = new DirectoryInfo(sPathName);
                    iStartPnlnum++;
                }
                bFirstRun = false;
                iStartPnlnum = 0;
                // Same numbering scheme for collections: Collection0 upwards, stopping at the
                // first missing index or at one without Name or CollectionWidths.
                while (true)
                {
                    string sPnlNum = "Collection" + iStartPnlnum.ToString();
                    XElement xePanel = xePanels.Element(sPnlNum);
                    if (xePanel == null)
                    {
                        if (iStartPnlnum > 0)
                        {
                            break;
                        }
                        else
                            bFirstRun = true;
                    }
                    XElement xePnlName = xePanel == null ? null : xePanel.Element("Name");
                    XElement xe_sColWidths = xePanel == null ? null : xePanel.Element("CollectionWidths");
                    if (xePnlName == null || xe_sColWidths == null)
                    {
                        break;
                    }
                    string sPnlName = bFirstRun ? ts_Favorites.Translation : xePnlName.Value;
                    string sColWidths = bFirstRun ? "" : xe_sColWidths.Value;
                    MainWindow.clPanelGrid PGrid = new MainWindow.clPanelGrid(MainWindow.PanelType.Collection, w_Main);
                    w_Main.ViewPanels.Items.Add(PGrid);
                    PGrid.CreateAndShowPanel(sPnlName, false);
                    int iFCnum = 0;
                    // File entries are read from CollectionFile0 upwards and stop at the first
                    // missing or empty one, so a gap hides every later file.
                    if (!bFirstRun)
                        while (true)
                        {
                            string sf = "CollectionFile" + iFCnum.ToString();
                            XElement xefile = xePanel.Element(sf);
                            if (xefile == null)
                                break;
                            string val = xefile.Value;
                            if (val == "")
                                break;
                            // AddFileToCustomGrid may return null, in which case the row is
                            // skipped. Otherwise the row Tag is replaced only when both mark
                            // attributes exist.
                            CustomGrid.stRow row = w_Main.AddFileToCustomGrid(PGrid.CG, val, -1);
                            if (row != null)
                            {
                                var In = xefile.Attribute("MarkIn");
                                var Out = xefile.Attribute("MarkOut");
                                if (In != null && Out != null)
                                    row.Tag = new MainWindow.clRowOfCollection(String2Double(In.Value), String2Double(Out.Value));
                            }
                            iFCnum++;
                        }
                    // An empty collection gets one row with an empty path, so a grid is never left
                    // without rows.
                    if (PGrid.CG.Rows.Count == 0)
                        w_Main.AddFileToCustomGrid(PGrid.CG, "", -1);
                    if (sColWidths != "")
                    {
                        // Widths are stored as default widths in all cases. Visibility is set only
                        // when their count equals the grid's column count: "120,0,80" on three
                        // columns hides the second column and shows the others.
                        double[] colw = sColWidths.Split(',').Select(str => String2Double(str)).ToArray();
                        PGrid.CG.DefaultColWidths.AddRange(colw);
                        if (PGrid.CG.Cols.Count == colw.Count())
                        {
                            for (int i = 0; i < PGrid.CG.Cols.Count; i++)
                                PGrid.CG.Cols[i].IsVisible = colw[i] == 0 ? false : true;
                        }

                        PGrid.CG.SetDefaultColWidths();
                    }
                    // Each collection view is started after its rows and widths are in place.
                    w_Main.StartUpdatingCollectionView(PGrid.CG, -1);
                    iStartPnlnum++;

                }
            }
            catch (Exception e)
            {
                return OpenXMLResult.oxr_BadFormat;
            }

            // Both indicator sections must exist for either to be restored.
            XElement xeSI_O = xdoc.Element(sElems[(int)RootElem.Workspace]).Element(sElems[(int)RootElem.FilePanels]).Element("SoundIndicator_Output");
            XElement xeSI_L = xdoc.Element(sElems[(int)RootElem.Workspace]).Element(sElems[(int)RootElem.FilePanels]).Element("SoundIndicator_Local");
            if (xeSI_O != null && xeSI_L != null)
                for (int i = 0; i < 2; i++)
                {
                    XElement xeFrom = i == 0 ? xeSI_O : xeSI_L;
                    MivaRia.SoundIndicator si = i == 0 ? w_Main.si_PreviewOutRegion : w_Main.si_PreviewRegion;
                    try
                    {
                        int col = Convert.ToInt32(xeFrom.Element("Col").Value);
                        int row = Convert.ToInt32(xeFrom.Element("Row").Value);
                        Grid.SetColumn(si, col);
                        Grid.SetRow(si, row);

                        // Repainting is held off while several display properties change, then the
                        // bars are rebuilt once by UpdateBarGrids.
                        si.AllowRepaint = false;
                        si.ShowLRCaptions = Convert.ToBoolean(xeFrom.Element("ShowLRCaptions").Value);
                        si.ShowEngRusLabels = Convert.ToBoolean(xeFrom.Element("ShowEngRusLabels").Value);
                        si.PeakFall_Percent = String2Double(xeFrom.Element("PeakFallSpeed").Value);
                        var marks = xeFrom.Element("ScaleMarks").Value.Split(',').Select(str => String2Double(str)).ToArray();
                        var lines = xeFrom.Element("SegmentColors").Value.Split(',').Select(str => String2Brush(str)).ToArray();
                        si.BarChunks = new MivaRia.SoundIndicator.BarChunkDefinitions(marks, lines);
                        si.AllowRepaint = true;
                        si.UpdateBarGrids(true);

                    }
                    catch (Exception ex)
                    {
                        // A parse failure in one indicator leaves it as it is and moves on to the
                        // other; it does not fail the whole load.
                        continue;
                    }
                }
            // The Settings element is optional. Without it, only the default skin lookup below
            // runs.
            XElement xe = xdoc.Element(sElems[(int)RootElem.Workspace]).Element(sElems[(int)RootElem.Settings]);

            string sSkinFile = "";
            if (xe != null)
            {
                var eLang = xe.Element("Language");
                if (eLang != null)
                {
                    string sLangStr = eLang.Value;
                    // Each menu item whose Tag matches the stored code once its quotes are removed
                    // is checked, and the language handler runs with that item.
                    foreach (MenuItem lng in w_Main.mi_Lang.Items)
                        if ((lng.Tag as string).Replace("\"", "") == sLangStr)
                        {
                            lng.IsChecked = true;
                            w_Main.mi_LangRus_Click(lng, null);
                        }
                }
                string CurDev = "";
                var el = xe.Element(sElems[(int)RootElem.CurrentVideoOutDevice]);
                if (el != null)
                {
                    CurDev = el.Value;
                    // This handler runs first; the VideoOutDevices list is then searched for the
                    // stored device name.
                    w_Main.MenuItem_PreviewMouseDown_1(null, null);
                    foreach (stVideoDevice vd in w_Main.Playback.VideoOutDevices)
                        if (vd.DeviceName == CurDev)
                        {
                            // The first matching device is assigned through
                            // clConfigFile.RunInBackground rather than set directly.
                            Action act = () => { w_Main.Playback.CurrentVideoDevice = vd; };
                            clConfigFile.RunInBackground(act);
                            break;
                        }
                    // The menu item whose Tag is the current device object is checked. The match
                    // is by reference, so only the same device instance counts.
                    if (w_Main.Playback.CurrentVideoDevice != null)
                        foreach (var itm in w_Main.mi_VideoDevices.Items)
                            if (itm is MenuItem)
                            {
                                var mi = itm as MenuItem;
                                if (mi.Tag == w_Main.Playback.CurrentVideoDevice)
                                {
                                    w_Main.bFirstRun = true;//иммитация "первого запуска", чтобы цвет кнопок в меню был всегда одинаковый
                                    mi.IsChecked = true;
                                    break;
                                }
                            }
                }
                // Each remaining option is optional and applied only when its element exists. A
                // present but unparsable value throws, and this part of the method does not catch
                // it.
                el = xe.Element("AutoTake");
                if (el != null) w_Main.cb_AutoTake_Hidden.IsChecked = Convert.ToBoolean(el.Value);
                el = xe.Element("AutoSave");
                if (el != null) w_Main.w_CommonSettings.AutoSave = Convert.ToBoolean(el.Value);
                el = xe.Element("DblClickToPlay");
                if (el != null) w_Main.w_CommonSettings.DblClickToPlay = Convert.ToBoolean(el.Value);
                el = xe.Element("AutoPlayPreview");
                if (el != null) w_Main.w_CommonSettings.AutoPlayPreview = Convert.ToBoolean(el.Value);
                el = xe.Element("ShowTooltips");
                if (el != null) w_Main.ButtonsCollection.ShowTooltips = Convert.ToBoolean(el.Value);
                el = xe.Element("TooltipFlags");
                if (el != null) w_Main.ButtonsCollection.ButtonsShowFlags = (ShowFlags)Convert.ToInt32(el.Value);
                el = xe.Element("HideDisabledButtons");
                if (el != null) w_Main.HideDisabledButtons = Convert.ToBoolean(el.Value);
                el = xe.Element("TransitionShots");
                if (el != null) w_Main.Playback.TransitionShots = Convert.ToInt32(el.Value);
                el = xe.Element("TakeButtonHotkey");
                if (el != null) w_Main.bp_b_Take.HotKey.sKeys = (el.Value);
                el = xe.Element("TakeButtonGPI");
                if (el != null) w_Main.bp_b_Take.GPIObjName = (el.Value);
                el = xe.Element("SkinFile");
                if (el != null) sSkinFile =Convert.ToString(el.Value);
                // Stored device parameters are applied only when a device is selected and
                // InitDevice succeeds for the stored name; a failed init returns oxr_InitFailed.
                el = xe.Element(sElems[(int)RootElem.DeviceSettings]);
                if (el != null)
                    if (w_Main.Playback.CurrentVideoDevice != null) //вроде бы должен быть присвоен выше
                        if (w_Main.Playback.InitDevice(CurDev, 60))
                        {
                            // All device settings are reset first. Then each live parameter takes
                            // its value from the child element named after it, so every parameter
                            // must have a child or the read throws. Each entry is read, changed
                            // and stored back into the list.
                            w_Main.Playback.CurrentVideoDevice.ILive4Device.ResetAllSettings();
                            var cnt = w_Main.Playback.CurrentVideoDevice.LiveParams.Count;
                            for (int i = 0; i < cnt; i++)
                            {
                                var prm = w_Main.Playback.CurrentVideoDevice.LiveParams[i];
                                prm.ParamVal = el.Element(w_Main.Playback.CurrentVideoDevice.LiveParams[i].ParamName).Value;
                                w_Main.Playback.CurrentVideoDevice.LiveParams[i] = prm;
                            }
                        }
                        else
                            return OpenXMLResult.oxr_InitFailed;
            }
            // Only a load that reaches this point updates LoadedConfFile and the skin. A
            // non-default skin is then loaded from its file.
            LoadedConfFile = xdoc;
            w_Main.FindSkinDirs(sSkinFile);
            if (w_Main.CurrentSkin != MainWindow.sDefaultSkin)
                w_Main.LoadSkinFile(new FileInfo(w_Main.CurrentSkin));
            return OpenXMLResult.oxr_OK;
        }
        private bool _ShowTooltips = true;
        /// <summary>
        /// Like ButtonsShowFlags, setting this copies the value into every record currently in
        /// ButtonProperties.
        /// </summary>
        public bool ShowTooltips
        {
            get
            {
                return _ShowTooltips;
            }
            set
            {
                _ShowTooltips = value;
                foreach (clButtonProperty bp in ButtonProperties)
                {
                    bp.IsToolTipEnabled = value;
                }
            }
        }
    }
}
