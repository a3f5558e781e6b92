/*
 * Keeps one button's settings and mirrors them onto an attached clCustomButton: its caption,
 * enabled state and a tooltip grid. The setters of Name, Descr, Marks, TooltipFlags,
 * IsToolTipEnabled and FileName all end in GenerateTooltip, which rebuilds one reused Grid row by
 * row through AddRowToTTGrid. Marks feeds both the bracketed caption and the segment row, so
 * changing it reassigns Name. Attaching a button through AffectedButton replays the enabled state,
 * description and name in a fixed order so the new button shows the current state at once.
 */
using System;
using Microsoft.Win32;
using System.IO;
using System.Windows.Controls;
using EvveVex;
using MivaRia.ucCustomButton;
using System.Windows;
using SubCom2008;
using System.Windows.Media.Effects;
using System.Windows.Controls.Primitives;

using System.Runtime.InteropServices;

namespace FDToolkit
{
    public class clButtonProperty
    {
        public string guid;     // Идентификатор объекта

        private TransString _Name;
        /// <summary>
        /// Имя
        /// </summary>
        public TransString Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                // With Marks (5, 20) the caption becomes "[ Name ]"; if either mark is 0 the plain
                // name is shown. Without a button only the tooltip is rebuilt.
                if (AffectedButton != null)
                {
                    // Если разметка была задана
                    if (Marks.In != 0 && Marks.Out != 0) AffectedButton.Text = "[ "+value +" ]";
                    // Если разметка обнулена
                    else AffectedButton.Text = value;
                }
                GenerateTooltip();
            }
        }


        private clCustomButton _AffectedButton = null;


        public MainWindow w_Main;

        private string _Descr;
        /// <summary>
        /// Описание
        /// </summary>
        public string Descr 
        {
            get { return _Descr; }
            set
            {
                _Descr = value;
                GenerateTooltip();
            } 
        }

        /// <summary>
        /// Гриды таблетки для современного подхода к попапу
        /// </summary>
        private Grid gr_ToolTip = new Grid(); 


        /// <summary>
        /// Both marks at 0 mean no segment; the bracketed caption and the tooltip segment row both
        /// need In and Out to be nonzero.
        /// </summary>
        private MainWindow.clFileMarks _Marks = new MainWindow.clFileMarks(0, 0);
        /// <summary>
        /// Разметка
        /// </summary>
        public MainWindow.clFileMarks Marks 
        {
            get { return _Marks; }
            set
            {
                _Marks = value;
                // Reassigning Name reruns the caption choice with the new marks and rebuilds the
                // tooltip, which also refreshes the segment row.
                Name = _Name; // Обновляем имя
            }
        }


        private ShowFlags _TooltipFlags = ShowFlags.All;
        /// <summary>
        /// Флаги отображения подсказки
        /// </summary>
        public ShowFlags TooltipFlags
        {
            get { return _TooltipFlags; }
            set
            {
                _TooltipFlags = value;
                GenerateTooltip();
            }
        }


        private bool _IsToolTipEnabled = true;
        /// <summary>
        /// Включена ли подсказка
        /// </summary>
        public bool IsToolTipEnabled 
        {
            get { return _IsToolTipEnabled; }
            set 
            { 
                _IsToolTipEnabled = value;
                // Turning the tooltip back on rebuilds the grid, because GenerateTooltip leaves
                // the rows untouched while it is off.
                GenerateTooltip();
            }
        }

        public bool AlwaysShowName = false;

        public SourceType Source = SourceType.NotSet;

        /// <summary>
        /// Горячая комбинация для быстрого запуска таблетки
        /// </summary>
        public clHotKey HotKey = new clHotKey();

        public bool RegionIsValid = true;

        public int ButtonPosX;
        public int ButtonPosY;

        private bool _ButtonEnabled = true;

        public double VolumeDb = 0;

        private string _FileName = "";
        /// <summary>
        /// Имя файла с путем (в случае клипа это путь к файлу клипа)
        /// </summary>
        public string FileName
        {
            get { return _FileName; }
            set
            {
                _FileName = value;
                GenerateTooltip();
            }
        }

        /// <summary>
        /// Инфа о видео линии из таблетки
        /// </summary>
        public stVideoLineInfo VideoLine = new stVideoLineInfo();

        /// <summary>
        /// Инфа о звуковой линии из таблетки
        /// </summary>
        public stSoundLineInfo SoundLine = new stSoundLineInfo();


        public string GPIObjName = "";

        public bool ShowSystemInfo = true;

        #region Служебные строки для тултипа

        /// <summary>
        /// Label strings shared by all instances and passed as the left part of tooltip rows.
        /// </summary>
        static TransString ts_Name   = "#Name";
        static TransString ts_Source = "#Source";
        static TransString ts_Descr  = "#Decription";
        static TransString ts_Hotkey = "#Hotkey";
        static TransString ts_GPI    = "#GPI-event";
        static TransString ts_Segment = "#Segment";
        static TransString ts_File      = "#File";
        static TransString ts_VideoIn    = "#VideoIn";
        static TransString ts_Sourceisnotdefined    = "#Source is not defined";

        #endregion

        public clButtonProperty()
        {
        }

        public string ToString()
        {
            return Name;
        }


        /// <summary>
        /// Связанная с таблеткой кнопка
        /// </summary>
        public clCustomButton AffectedButton
        {
            get
            {
                return _AffectedButton;
            }
            set
            {
                // The value must be non-null: the setter sets IsEnabled on it directly below.
                _AffectedButton = value;

                ButtonEnabled = _ButtonEnabled; // трогаем сосотояние кнопки, чтобы обновить текст на кнопке
                Descr = _Descr;                 // Чтобы обновить подсказку с кнопки

                // Меняем состояние кнопки в UI
                _AffectedButton.IsEnabled = ButtonEnabled;
                // Name runs after ButtonEnabled, so a disabled button re-applies its state to
                // restore the caption chosen for disabled buttons.
                Name = _Name;                   // Чтобы обновить имя на кнопке
                if (!_ButtonEnabled) ButtonEnabled = _ButtonEnabled;
            }
        }

        private void GenerateTooltip()
        {
            // The same grid object is attached every time, so clearing and refilling its children
            // below updates the shown tooltip without reassigning it.
            if (AffectedButton != null) AffectedButton.ToolTip = IsToolTipEnabled ? gr_ToolTip : null;

            if (!IsToolTipEnabled) return;

            // Очищаем грид-содержимое подсказки
            gr_ToolTip.RowDefinitions.Clear();
            gr_ToolTip.Children.Clear();
            // Rows are appended in this order. With all flags, Source File and FileName "a.wav",
            // an empty description and no hotkey, the grid holds three rows: the name row, the
            // source row with the file label, and "a.wav" alone.
            if ((TooltipFlags & ShowFlags.Name) == ShowFlags.Name)
                AddRowToTTGrid(ts_Name, Name);
            if ((TooltipFlags & ShowFlags.Source) == ShowFlags.Source)
            {
                if(Source == SourceType.File && FileName!="")
                {
                    AddRowToTTGrid(ts_Source, ts_File);
                    AddRowToTTGrid("", FileName);
                }
                else if (Source == SourceType.VideoIn && VideoLine.RegName != "")
                {
                    AddRowToTTGrid(ts_Source, ts_VideoIn);
                    AddRowToTTGrid("", VideoLine.RegName);
                }
                else
                    AddRowToTTGrid("", ts_Sourceisnotdefined);
            }
            if ((TooltipFlags & ShowFlags.Description) == ShowFlags.Description && _Descr != "")
                AddRowToTTGrid(ts_Descr, _Descr);
            if ((TooltipFlags & ShowFlags.Hotkey) == ShowFlags.Hotkey && HotKey.Count != 0 )
                AddRowToTTGrid(ts_Hotkey, HotKey.sKeys);
            // The GPI row needs the hotkey to hold keys as well as a nonempty GPIObjName.
            if ((TooltipFlags & ShowFlags.GPI) == ShowFlags.GPI && HotKey.Count!=0 && GPIObjName!="")
                AddRowToTTGrid(ts_GPI, GPIObjName);
            // The segment row is not gated by TooltipFlags; it appears whenever both marks are
            // nonzero, as "[in...out]" formatted by MainWindow.DurationToString.
            if (Marks.In!=0 && Marks.Out!=0)
                AddRowToTTGrid(ts_Segment, String.Format("[{0}...{1}]", MainWindow.DurationToString(Marks.In), MainWindow.DurationToString(Marks.Out)));
        }

        private void AddRowToTTGrid(TransString ElemName, TransString RowString)
        {
            gr_ToolTip.RowDefinitions.Add(new RowDefinition());
            TextBlock tb_Row = new TextBlock();
            // An empty label yields the value alone, which is how continuation rows such as the
            // file path are shown; otherwise the text is "label: value".
            if ((string)ElemName == "") tb_Row.Text = RowString;
            else
                tb_Row.Text = String.Format("{0}: {1}", ElemName, RowString);
            
            // The index is taken after the row is added, so the first call places its text at row
            // 0 and the third at row 2.
            Grid.SetRow(tb_Row, gr_ToolTip.RowDefinitions.Count - 1);
            gr_ToolTip.Children.Add(tb_Row);
        }

        /// <summary>
        /// Состояние доступности
        /// </summary>
        public bool ButtonEnabled
        {
            get {  return _ButtonEnabled; }
            set
            {
                // Stored even without a button, so the AffectedButton setter can replay it later.
                _ButtonEnabled = value;

                if (_AffectedButton!=null)
                {
                    _AffectedButton.IsEnabled = value;
                    // The caption starts as the plain name without segment brackets; the
                    // AffectedButton setter restores the bracketed form by reassigning Name
                    // afterwards.
                    string s = (string)Name;

                    // The tooltip is switched off together with the button and back on when it is
                    // enabled.
                    ToolTipService.SetIsEnabled(_AffectedButton, value);
                    
                    // При деактивации кнопки выставляем Text только, если не отображать сотключенные
                    if (!value)
                    {
                        // A disabled button keeps its name only when the main window's
                        // HideDisabledButtons is false and AlwaysShowName is true; any other
                        // combination blanks the caption.
                        if (MainWindow.w_Main.HideDisabledButtons) s = "";
                        else if (!AlwaysShowName) s = "";
                    }
                    
                    _AffectedButton.Text = s;
                }
            }
        }
    }
}
