/*
 * Holds the settings of one mixer button (name, description, file or video-line source, segment
 * marks, hotkey, GPI name) and mirrors them onto an attached clCustomButton. Each setter pushes
 * its change out at once. The Name setter rebuilds the button text, and the Marks and
 * ButtonEnabled setters reassign Name to force that rebuild. Every text change ends in
 * GenerateTooltip, which refills one reused Grid. FileDuration is read lazily from the main
 * window's Movie and cached until FileName changes.
 */
using System.Windows.Controls;
using System.Windows;
using EvveVex;
using System.IO;
using MivaRia;
#pragma warning disable 1591, 618, 67

namespace FDMixer
{
    public class clButtonProperty
    {
        public string guid;
        public MivaRia.ucCustomButton.clCustomButton AffectedButton
        {
            get { return _AffectedButton; }
            // Replays the stored values through their setters so a newly attached button picks up
            // the current enabled state, tooltip and text at once.
            set
            {
                _AffectedButton = value;
                ButtonEnabled = _ButtonEnabled;
                Descr = _Descr;
                _AffectedButton.IsEnabled = ButtonEnabled;
                Name = _Name;
            }
        }
        public TransString Name
        {
            get { return _Name; }
            set 
            { 
                _Name = value;
                if (AffectedButton != null)
                {
                    // A disabled button shows empty text when the main window's
                    // HideDisabledButtons is set, unless AlwaysShowName overrides it.
                    if (!ButtonEnabled && MainWindow.w_Main.HideDisabledButtons && !AlwaysShowName)
                        AffectedButton.Text = "";
                    else
                    {
                        // Brackets mark a partial segment. With a 60 s file, marks 0..60 give the
                        // plain name, and marks 5..60 give "[ name ]". Reading FileDuration here
                        // may open the file through Movie.Init the first time.
                        if (!Marks.IsEmpty && !double.IsNaN(FileDuration) &&
                            (Marks.Out != FileDuration || Marks.In != 0))
                            AffectedButton.Text = "[ " + value + " ]";
                        else
                            AffectedButton.Text = value;
                    }
                }
                GenerateTooltip();
            }
        }

        private MainWindow.clFileMarks _Marks = new MainWindow.clFileMarks(0, 0);
        public MainWindow.clFileMarks Marks
        {
            get { return _Marks; }
            set { _Marks = value; Name = _Name; } //refresh button text & gen tooltip
        }

        private ShowFlags _TooltipFlags = ShowFlags.All;
        public ShowFlags TooltipFlags
        {
            get { return _TooltipFlags; }
            set { _TooltipFlags = value; GenerateTooltip(); }
        }

        private bool _IsToolTipEnabled = true;
        public bool IsToolTipEnabled
        {
            get { return _IsToolTipEnabled; }
            set { _IsToolTipEnabled = value; GenerateTooltip(); }
        }

        public string Descr
        {
            get { return _Descr; }
            set { _Descr = value; GenerateTooltip(); }
        }

        /// <summary>
        /// A single Grid instance serves as the tooltip object and is cleared and refilled on every
        /// change.
        /// </summary>
        private Grid gr_ToolTip = new Grid();

        /// <summary>
        /// The tooltip is attached or detached before the early return, so a disabled tooltip keeps
        /// stale rows but is not shown. Rows are added in a fixed order: name, source, description,
        /// hotkey, GPI, segment.
        /// </summary>
        private void GenerateTooltip()
        {
            if (AffectedButton != null)
                AffectedButton.ToolTip = IsToolTipEnabled ? gr_ToolTip : null;
            if (!IsToolTipEnabled) return;
            gr_ToolTip.RowDefinitions.Clear();
            gr_ToolTip.Children.Clear();
            if ((TooltipFlags & ShowFlags.Name) == ShowFlags.Name)
                AddRowToTTGrid(ts_Name, Name);
            // When the Source flag is set but neither a file name nor a video line name is
            // present, a single "not defined" row is added instead.
            if ((TooltipFlags & ShowFlags.Source) == ShowFlags.Source)
                if (Source == SourceType.File && FileName != "")
                {
                    AddRowToTTGrid(ts_Source, ts_File);
                    AddRowToTTGrid("", FileName);
                }
                else if (Source == SourceType.VideoIn && VideoLine.RegName != "")
                {
                    AddRowToTTGrid(ts_Source, ts_VideoIn);
                    AddRowToTTGrid("", VideoLine.RegName);
                }
                else AddRowToTTGrid("", ts_Sourceisnotdefined);
            if ((TooltipFlags & ShowFlags.Description) == ShowFlags.Description && _Descr != "")
                AddRowToTTGrid(ts_Descr, _Descr);
            if ((TooltipFlags & ShowFlags.Hotkey) == ShowFlags.Hotkey && HotKey.HotKeys.Count != 0)
                AddRowToTTGrid(ts_Hotkey, HotKey.sKeys);
            // The GPI row appears only when at least one hotkey key is also set.
            if ((TooltipFlags & ShowFlags.GPI) == ShowFlags.GPI && HotKey.HotKeys.Count != 0 && GPIObjName != "")
                AddRowToTTGrid(ts_GPI, GPIObjName);
            // The segment row has no TooltipFlags bit and appears whenever the marks cover less
            // than the whole file.
            if (!Marks.IsEmpty && !double.IsNaN(FileDuration))
                if (Marks.Out != FileDuration || Marks.In != 0)
                    AddRowToTTGrid(ts_Segment, string.Format("[{0}...{1}]", MainWindow.DurationToString(Marks.In), MainWindow.DurationToString(Marks.Out)));
        }

        /// <summary>
        /// An empty ElemName produces an unlabelled continuation row. Each new TextBlock is placed
        /// in the row just added.
        /// </summary>
        private void AddRowToTTGrid(TransString ElemName, TransString RowString)
        {
            gr_ToolTip.RowDefinitions.Add(new RowDefinition());
            TextBlock tb = new TextBlock();
            if (ElemName == "")
                tb.Text = RowString;
            else
                tb.Text = string.Format("{0}: {1}", ElemName, RowString);
            System.Windows.Controls.Grid.SetRow(tb, gr_ToolTip.RowDefinitions.Count - 1);
            gr_ToolTip.Children.Add(tb);
        }

        private bool _ButtonEnabled = true;
        /// <summary>
        /// Before a button is attached, only the field changes; the AffectedButton setter applies
        /// it later. Tooltips are switched off together with the button.
        /// </summary>
        public bool ButtonEnabled
        {
            get { return _ButtonEnabled; }
            set
            {
                _ButtonEnabled = value;
                if (_AffectedButton != null)
                {
                    _AffectedButton.IsEnabled = value;
                    Name = _Name;
                    ToolTipService.SetIsEnabled(_AffectedButton, value);
                }
            }
        }
        public clHotKey HotKey = new clHotKey();
        public bool RegionIsValid = true;
        private string _FileName = "";
        public string FileName
        {
            get { return _FileName; }
            set 
            { 
                // A new file invalidates the cached duration and resets the marks in place to
                // 0..0. The button text is not refreshed here.
                _FileName = value;
                _FileDuration = double.NaN;
                Marks.In = Marks.Out = 0;
                GenerateTooltip();
            }
        }

        public stVideoLineInfo VideoLine = new stVideoLineInfo();
        public stSoundLineInfo SoundLine = new stSoundLineInfo();
        public string GPIObjName = "";
        public bool ShowSystemInfo = true;

        private static TransString ts_Name = "#Name";
        private static TransString ts_Source = "#Source";
        private static TransString ts_Descr = "#Decription";
        private static TransString ts_Hotkey = "#Hotkey";
        private static TransString ts_GPI = "#GPI-event";
        private static TransString ts_Segment = "#Segment";
        private static TransString ts_File = "#File";
        private static TransString ts_VideoIn = "#VideoIn";
        private static TransString ts_Sourceisnotdefined = "#Source is not defined";

        public clButtonProperty() { }

        public MainWindow w_Main;
        private MivaRia.ucCustomButton.clCustomButton _AffectedButton;
        private TransString _Name;
        private string _Descr;
        public bool AlwaysShowName;
        private double _FileDuration = double.NaN;
        public SourceType Source;
        public int ButtonPosX;
        public int ButtonPosY;
        public double VolumeDb;

        public string ToString() { return Name; }

        /// <summary>
        /// Returns NaN unless the source is a named file and the main window and its Movie exist. A
        /// cached value is returned directly. Otherwise the file is opened with 0..0 marks and its
        /// full duration is stored. A failed Init is not cached, so the next read tries again.
        /// </summary>
        public double FileDuration
        {
            get
            {
                if (FileName == "" || Source != SourceType.File || MainWindow.w_Main == null || MainWindow.w_Main.Movie == null)
                    return double.NaN;
                if (!double.IsNaN(_FileDuration)) 
                    return _FileDuration;
                if (MainWindow.w_Main.Movie.Init(FileName, new MainWindow.clFileMarks(0, 0), false) == false)
                    return double.NaN;
                _FileDuration = MainWindow.w_Main.Movie.m_Movie_Info._fullDuration;
                return _FileDuration;
            }
        }
    }
}
