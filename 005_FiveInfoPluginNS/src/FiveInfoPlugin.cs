/*
 * Drives a broadcast title that shows a team and its players, rendered frame by frame from a
 * loaded XAML layout into shared buffers. Configuration is loaded from and saved to XML attributes
 * and edited through two dialogs, a full one and a runtime one. StartDataUpdating fills every
 * title window and the preview from the database: team first, then players, then game info. Each
 * animation thread calls Next under the region FIFO's lock to advance a shared storyboard state
 * machine (appearance, idle, disappearance, stopped), renders that frame, copies its pixels into a
 * free buffer and reposts itself on the dispatcher until the title stops.
 */
using System;
using System.Collections.Generic;

using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using TitlePluginsInterfaces;
using TablesManagerNS;

using System.Runtime.InteropServices;

using System.Diagnostics;          // Debug
using System.Xml;                  // XML file
using System.Xml.Serialization;
using System.Threading;

namespace FiveInfoPluginNS
{
    [IsTitlePluginAttribute()]
    public class FiveInfoPlugin : TitlePluginBase, ICloneable, ITitlePlugin2, ITitlePlugin3, ITitlePlugin4, ITitlePluginWithPreview
    {
        public FiveInfoPlugin()
        {
        }

        #region Setings

        // Идентификаторы в XML-файле с настройками
        static string s_xmlFieldPlayerNumber    = "PlayerNumber{0}";
        static string s_xmlFieldTeamName        = "TeamName";
        static string s_xmlFieldShow            = "ShowOnStart";
        static string s_xmlFieldUseDataObject   = "UseDataObject";
        static string s_xmlFieldUseDefaultTeam  = "UseDefaultTeam";
        static string s_xmlFieldShowPreview     = "ShowPreview";
        static string s_xmlFieldPlayersCount    = "PlayersCount";
        static string s_xmlFieldDatabaseAddr    = "DataBaseAddr";

        static string s_playerPos5ColumnName = "Pos5";

        /// <summary>
        /// Storyboards waiting to run after the current one; StopInternal and Next queue
        /// DisappearanceSb here, and Next dequeues it when the current storyboard ends.
        /// </summary>
        Queue<FiveInfoWindow.TitleWindowStoryboardTypes> m_storyboardQueue          = new Queue<FiveInfoWindow.TitleWindowStoryboardTypes>();   // Очередь анимаций

        FiveInfoWindow.TitleWindowStoryboardTypes m_currSbType                      = FiveInfoWindow.TitleWindowStoryboardTypes.AppearanceSb;   // Тип текущей анимации
        /// <summary>
        /// Milliseconds per rendered frame; Next pads storyboard durations to whole multiples of
        /// twice this value.
        /// </summary>
        double m_frameDuration = 20;                            // Периодичность кадров. Для 25 fps 40 мс, для 50 fps 20 мс

        /// <summary>
        /// Replaced by InitializeInternal with one window per processor; each slot belongs to the
        /// animation thread with the same index.
        /// </summary>
        FiveInfoWindow[] m_titleWnds    = new FiveInfoWindow[2];    // Окна заголовков
        TablesManager m_tableManager    = new TablesManager();      // Объект работы с данными

        /// <summary>
        /// The PlayersCount setter keeps this equal to the length of _playersNumber.
        /// </summary>
        int                 _playersCount       = 6;                    // Count of players which should be displayed on title
        /// <summary>
        /// Player numbers as strings, one per title slot; "0" marks an empty slot.
        /// </summary>
        string[]            _playersNumber      = new string[] { "0", "0", "0", "0", "0", "0" };
        /// <summary>
        /// When false, LoadTeamInfo ignores the data object and keeps the numbers loaded from the
        /// configuration.
        /// </summary>
        bool                _bUseDataObject     = true;                 // Использовать объект данных для получения информации об игроках
        bool                _bUseDefaultTeam    = true;                 // true - использовать команду по умолчанию, указанную в объекте данных
                                                                        // false - использовать команду определяемую полем TeamName

        string              _teamName           = String.Empty;         // Команда - только по имени
        /// <summary>
        /// Filled by LoadTeamInfo, either from the first selected player or from the team name;
        /// LoadPlayersInfo does nothing while it is null or empty.
        /// </summary>
        string              _teamId             = null;
        bool                _bShowPreview       = true;                 // Show plugin in preview window

        #endregion

        #region Help Function

        /// <summary>
        /// Number of players which should be displayed on title.
        /// It can only be changed in non running time.
        /// </summary>
        public int PlayersCount
        {
            get { return _playersCount; }
            // Resizes the number array, keeping the leading entries and padding new slots with
            // "0". For example, 4 to 6 keeps the four numbers and adds two "0" entries, while 6 to
            // 4 drops the last two.
            set
            {
                if (_playersCount != value)
                {
                    // We have new size of array.
                    string[] playersNumber = new string[value];
                    for (int i = 0; i < playersNumber.Length; ++i)
                        playersNumber[i] = "0";
                    for (int i = 0; i < playersNumber.Length && i < _playersNumber.Length; ++i)
                        playersNumber[i] = _playersNumber[i];
                    _playersNumber = playersNumber;
                    _playersCount = value;
                }
            }
        }

        /// <summary>
        /// Finds the team and fills _playersNumber, then pushes the team name, short name, region,
        /// logo and extra parameters to every title window and the preview. In default-team mode
        /// the team comes from the first selected player and numbers are copied by position.
        /// Otherwise the team is looked up by name, and only selected players of that team are
        /// copied, packed from slot 0. Slots past the copied players keep their previous numbers.
        /// </summary>
        void LoadTeamInfo()
        {
            m_tableManager.LoadTeamInfo2();

            List<PlayerDesc> selectedPlayers = new List<PlayerDesc>();

            // Without a data object the list stays empty, so no player numbers change and the
            // default-team lookup gets a null id.
            if (_bUseDataObject && _titleDataObject != null)
            {
                // We need to get players from data object.
                _titleDataObject.GetSelectedPlayers(selectedPlayers, typeof(FiveInfoPlugin));
            }

            string teamSNane, teamLogoName, teamRegion;
            teamSNane = teamLogoName = teamRegion = String.Empty;
            bool bGotTeamInfo = false;
            Dictionary<string, string> teamParams = new Dictionary<string, string>();

            if (_bUseDefaultTeam)
            {
                // We need to get team number according to the first player in the list.
                _teamId = null;
                for (int i = 0; i < selectedPlayers.Count && i < _playersNumber.Length; ++i)
                {
                    // The first selected player that yields a non-empty id decides the team; later
                    // players are not checked against it.
                    if (String.IsNullOrEmpty(_teamId))
                        _teamId = selectedPlayers[i].TeamId.ToString();
                    _playersNumber[i] = selectedPlayers[i].PlayerNumber.ToString();
                }
                bGotTeamInfo = m_tableManager.GetTeamInfoById(_teamId, ref _teamName, ref teamSNane, ref teamLogoName, ref teamRegion, teamParams);
            }
            else
            {
                // We need to get teams id according to team name and players from data object.
                bGotTeamInfo = m_tableManager.GetTeamInfoByName(_teamName, out teamSNane, out _teamId, out teamLogoName, out teamRegion, teamParams);
                if (bGotTeamInfo)
                {
                    // Let's copy all to our players array.
                    for (int i = 0, j = 0; (i < selectedPlayers.Count && j < _playersNumber.Length); ++i)
                    {
                        // Ids are compared as strings, ignoring case.
                        if (String.Compare(_teamId, selectedPlayers[i].TeamId.ToString(), true) == 0)
                            _playersNumber[j++] = selectedPlayers[i].PlayerNumber.ToString();
                    }
                }
            }

            // When the lookup fails, the windows keep whatever team data they showed before.
            if (bGotTeamInfo)
            {
                // Ok, we got team info from database. Set it to title wnds.
                foreach (var wnd in m_titleWnds)
                {
                    if (wnd != null)
                    {
                        wnd.TeamShortName = teamSNane;
                        wnd.TeamName = _teamName;
                        wnd.TeamRegion = teamRegion;
                        wnd.setTeamLogo(GetFullPath(teamLogoName));
                        wnd.SetTeamParam(teamParams);
                    }                        
                }

                if (_previewWnd != null)
                {
                    _previewWnd.TeamShortName = teamSNane;
                    _previewWnd.TeamName = _teamName;
                    _previewWnd.TeamRegion = teamRegion;
                    _previewWnd.setTeamLogo(GetFullPath(teamLogoName));
                    _previewWnd.SetTeamParam(teamParams);
                }
            }
        }

        /// <summary>
        /// Loads the current team's players and sends each configured number's player data to its
        /// slot in every title window and the preview. Numbers that match no player leave their
        /// slot untouched.
        /// </summary>
        void LoadPlayersInfo()
        {
            // Обновление информации об игроках
            if (!String.IsNullOrEmpty(_teamId))
            {
                TablesManager.PlayerDesc player = null;

                m_tableManager.LoadPlayersInfoByTeamId(_teamId);

                for (int i = 0; i < _playersNumber.Length; ++i)
                {
                    // Нашли игрока с нужным именем в указанной команде
                    m_tableManager.GetPlayerByNumber(_playersNumber[i], out player);
                    if (player != null)
                    {
                        // Check if we have alternative pos by 5
                        int posBy5 = i;
                        if (player.KeyValueDict.ContainsKey(s_playerPos5ColumnName))
                        {
                            if (!int.TryParse(player.KeyValueDict[s_playerPos5ColumnName], out posBy5))
                                posBy5 = i;
                            else if (posBy5 > 0) --posBy5;
                        }
                        // Теперь отображаем информацию в соответствующих итемах окон заголовков
                        foreach (var wnd in m_titleWnds)
                        {
                            if (wnd != null)
                            {
                                string shortRole = String.Empty;
                                if (player.KeyValueDict.ContainsKey("ShortRole"))
                                    shortRole = player.KeyValueDict["ShortRole"];
                                wnd.setPlayersParams(posBy5, player.ToString(), player.ShortName, player.Role, GetFullPath(player.Photo), shortRole, player.Number);
                            }
                        }

                        if (_previewWnd != null)
                        {
                            string shortRole = String.Empty;
                            if (player.KeyValueDict.ContainsKey("ShortRole"))
                                shortRole = player.KeyValueDict["ShortRole"];
                            _previewWnd.setPlayersParams(posBy5, player.ToString(), player.ShortName, player.Role, GetFullPath(player.Photo), shortRole, player.Number);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies game-wide values into the title windows and the preview. Text blocks and images
        /// are matched to GameInfoDict entries by key, and keys with no entry are left as they are.
        /// </summary>
        void LoadGameInfo()
        {
            if (m_tableManager != null)
            {
                m_tableManager.LoadGameInfo();
                foreach (FiveInfoWindow wnd in m_titleWnds)
                {
                    if (wnd != null)
                    {
                        foreach (string str in wnd.TextBlocks.Keys)
                        {
                            if (m_tableManager.GameInfoDict.ContainsKey(str))
                            {
                                wnd.SetTextBlockText(str, m_tableManager.GameInfoDict[str]);
                            }
                        }
                        foreach (string str in wnd.Images.Keys)
                        {
                            if (m_tableManager.GameInfoDict.ContainsKey(str))
                            {
                                // A failing image load is ignored so the remaining images are
                                // still set.
                                try
                                {
                                    wnd.SetImage(str, GetFullPath(m_tableManager.GameInfoDict[str]));
                                }
                                catch { }
                            }
                        }
                    }
                }

                if (_previewWnd != null)
                {
                    foreach (string str in _previewWnd.TextBlocks.Keys)
                    {
                        if (m_tableManager.GameInfoDict.ContainsKey(str))
                        {
                            _previewWnd.SetTextBlockText(str, m_tableManager.GameInfoDict[str]);
                        }
                    }
                    foreach (string str in _previewWnd.Images.Keys)
                    {
                        if (m_tableManager.GameInfoDict.ContainsKey(str))
                        {
                            try
                            {
                                _previewWnd.SetImage(str, GetFullPath(m_tableManager.GameInfoDict[str]));
                            }
                            catch { }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// The order matters: LoadTeamInfo sets _teamId and _playersNumber, which LoadPlayersInfo
        /// reads.
        /// </summary>
        void LoadDataBase()
        {
            LoadTeamInfo();
            LoadPlayersInfo();
            LoadGameInfo();
        }
        #endregion

        #region OnTitleAnimationPause/StoppedAtFrame events call

        public event OnTitleAnimationPauseHandler OnTitleAnimationPaused;

        public event OnTitleAnimationStopAtFrameHandler OnTitleAnimationStoppedAtFrame;

        /// <summary>
        /// Raises the event only when a handler is attached.
        /// </summary>
        void RaiseOnTitleAnimationPause(object obj, bool bPause, int atFrameNumber)
        {
            if (OnTitleAnimationPaused != null)
                OnTitleAnimationPaused(obj, bPause, atFrameNumber);
        }

        /// <summary>
        /// Raises the event only when a handler is attached.
        /// </summary>
        void RaiseOnTitleAnimationStopAtFrame(object obj, int atFrameNumber)
        {
            if (OnTitleAnimationStoppedAtFrame != null)
                OnTitleAnimationStoppedAtFrame(obj, atFrameNumber);
        }

        #endregion

        #region Animation Thread

        /// <summary>
        /// Frame index within the current storyboard; Next resets it to 0 whenever it switches
        /// storyboard.
        /// </summary>
        int m_currSbFrame = 0;
        double m_currSbDuration = 0;
        bool m_bStarted = false;
        bool m_bShowOnStart = false;

        /// <summary>
        /// Makes the short-idle pause in Next fire only once per appearance; it is reset when an
        /// appearance storyboard starts.
        /// </summary>
        bool _bPausedOnce = false;

        TitlePluginsInterfaces.ITitleDataObject _titleDataObject = null;

        /// <summary>
        /// Advances the shared animation by one frame and hands back a free buffer to render into.
        /// It holds the region FIFO's lock for the whole step, so concurrent animation threads get
        /// consecutive frames and shot numbers. When the stop event is set, or the title has
        /// stopped, buffer stays null and the outputs repeat the current state.
        /// </summary>
        public void Next(out FiveInfoWindow.TitleWindowStoryboardTypes sbType, out int frameNum, out int globalShot, out byte[] buffer)
        {
            bool bLocked = false;
            Fifo regionFifo = m_regionFifo;
            try
            {

                Monitor.Enter(regionFifo, ref bLocked);

                buffer = null;
                if (!m_animationStopEvent.WaitOne(0))
                {
                    // Run once at the start of each storyboard, before it is timed.
                    if (m_currSbFrame == 0)
                    {
                        // Duration is raised to at least two frames and rounded up to a multiple
                        // of two frames. With 20 ms frames, 50 ms becomes 80: the remainder is 50
                        // % 40 = 10, and 50 + 40 - 10 = 80.
                        if (m_currSbDuration < 2 * m_frameDuration)
                            m_currSbDuration = 2 * m_frameDuration;

                        int reminder = (int)m_currSbDuration % (2 * (int)m_frameDuration);
                        if (reminder != 0)
                            m_currSbDuration = m_currSbDuration + 2 * m_frameDuration - reminder;

                        if (m_currSbType == FiveInfoWindow.TitleWindowStoryboardTypes.AppearanceSb)
                        {
                            RaiseOnTitleAnimationRunning(this);
                            _bPausedOnce = false;
                        }
                        else if (m_currSbType == FiveInfoWindow.TitleWindowStoryboardTypes.DisappearanceSb)
                        {
                            RaiseOnTitleAnimationStopping(this);
                        }
                        else if (m_currSbType == FiveInfoWindow.TitleWindowStoryboardTypes.IdleSb)
                        {
                            RaiseOnTitleAnimationRun(this);
                            // An idle storyboard of two frames or less means the title should hold
                            // still. The host is told to pause at the current shot, the frame
                            // counter is pushed to the end so the check below ends idle at once,
                            // and disappearance is queued for when the pause is lifted.
                            if (m_currSbDuration <= 2 * m_frameDuration && !_bPausedOnce)
                            {
                                _bPausedOnce = true;
                                RaiseOnTitleAnimationPause(this, true, m_globalShot);
                                m_currSbFrame = (int)m_currSbDuration / (int)m_frameDuration;
                                m_storyboardQueue.Enqueue(FiveInfoWindow.TitleWindowStoryboardTypes.DisappearanceSb);
                            }
                        }
                    }

                    // A storyboard ends when its frames cover its duration, or at once when it is
                    // idle and something is queued, which is how a queued disappearance cuts idle
                    // short.
                    if (m_currSbType != FiveInfoWindow.TitleWindowStoryboardTypes.Stopped)
                    {
                        // Если отображалась последняя анимация в очереди, то зацикливаемся на последней
                        if (m_currSbFrame * m_frameDuration >= m_currSbDuration || (m_currSbType == FiveInfoWindow.TitleWindowStoryboardTypes.IdleSb && m_storyboardQueue.Count > 0) )
                        {
                            // Если закончилась анимация появления, то озхваеть графляр.
                            if (m_currSbType == FiveInfoWindow.TitleWindowStoryboardTypes.AppearanceSb)
                            {
                                // Signals through the FIFO that the appearance has finished.
                                m_regionFifo.ReadyToGoEvent.Set();
                            }

                            // With nothing queued, any storyboard except disappearance falls back
                            // to idle, so idle repeats until a stop request arrives.
                            if (m_storyboardQueue.Count == 0 && m_currSbType != FiveInfoWindow.TitleWindowStoryboardTypes.DisappearanceSb)
                            {
                                m_currSbType = FiveInfoWindow.TitleWindowStoryboardTypes.IdleSb;
                            }
                            else if (m_currSbType == FiveInfoWindow.TitleWindowStoryboardTypes.DisappearanceSb)
                            {
                                // Disappearance is final: the title stops, and the stop frame is
                                // moved back to an even shot. For example, shot 11 gives 8 and
                                // shot 10 gives 8, so a stop never lands between the two fields of
                                // a frame.
                                m_currSbType = FiveInfoWindow.TitleWindowStoryboardTypes.Stopped;

                                // Be sure that we are not in middle of field
                                RaiseOnTitleAnimationStopAtFrame(this, m_globalShot %2 == 0 ? m_globalShot - 2 : m_globalShot - 3);
                                m_bStarted = false;
                            }
                            else
                            {
                                if (m_storyboardQueue.Count > 0)
                                    m_currSbType = m_storyboardQueue.Dequeue();
                            }

                            // The new storyboard's length is read from the first title window;
                            // Stopped reuses the appearance length.
                            switch (m_currSbType)
                            {
                                case FiveInfoWindow.TitleWindowStoryboardTypes.AppearanceSb:
                                    m_currSbDuration = m_titleWnds[0].AppearanceSbDuration.TotalMilliseconds;
                                    break;
                                case FiveInfoWindow.TitleWindowStoryboardTypes.DisappearanceSb:
                                    m_currSbDuration = m_titleWnds[0].DisappearanceSbDuration.TotalMilliseconds;
                                    break;
                                case FiveInfoWindow.TitleWindowStoryboardTypes.IdleSb:
                                    m_currSbDuration = m_titleWnds[0].IdleSbDuration.TotalMilliseconds;
                                    break;
                                case FiveInfoWindow.TitleWindowStoryboardTypes.Stopped:
                                    m_currSbDuration = m_titleWnds[0].AppearanceSbDuration.TotalMilliseconds;
                                    break;
                            }
                            m_currSbFrame = 0;
                        }
                        else
                        {
                            m_currSbFrame++;
                        }
                        // Each call advances the global shot by one, including the call that ends
                        // a storyboard, so shot numbers stay consecutive across storyboards.
                        m_globalShot++;

                        // Титр остановился - не надо больше заполнять графляр
                        if (m_currSbType != FiveInfoWindow.TitleWindowStoryboardTypes.Stopped)
                        {
                            // Get next empty buffer - we should not be blocked if animation was stopped here
                            do
                            {
                                // Blocks until the FIFO frees a buffer or the stop event is set.
                                // Index 0 of WaitAny is the free-buffer event, so any other index
                                // means stop, and the loop is left with buffer still null.
                                regionFifo.GetFreeBuffer(out buffer);
                                if (buffer == null)
                                {
                                    WaitHandle[] handles = new WaitHandle[2] {regionFifo.HasFreeEvent, m_animationStopEvent};
                                    int i = WaitHandle.WaitAny(handles);
                                    if (i != 0)
                                        break;
                                }
                            } while (buffer == null);
                        }

                    }
                }

                // Outputs are copied while the lock is still held, so they match the state this
                // call produced.
                frameNum = m_currSbFrame;
                globalShot = m_globalShot;
                sbType = m_currSbType;
            }
            finally
            {
                if (bLocked)
                    Monitor.Exit(regionFifo);
            }
        }

        /// <summary>
        /// Validates a XAML file with a temporary window that is not kept. Absent elements are
        /// added to the caller's list, which must not be null.
        /// </summary>
        public void CheckXAML(string fileName, List<AbsentElementDesc> elements, out PluginState state)
        {
            state = PluginState.OK;

            if (elements == null)
                throw new ArgumentNullException();

            FiveInfoWindow wnd = new FiveInfoWindow(this);
            wnd.CheckXaml(fileName, elements, out state);
        }
        #endregion

        #region ITitlePlugin3 Members

        public override string Description
        {
            get { return "This plug-in shows five information"; }
        }

        public override bool FullScreenTitle
        {
            get { return false; }
        }

        public override bool SupportedMultithreading
        {
            get { return true; }
        }

        public override bool SupportedRunTimeConfig
        {
            get { return true; }
        }

        public override string Name
        {
            get { return "Five info title plug-in"; }
        }

        public override void SetXAML(string fileName)
        {
        }

        /// <summary>
        /// Установка таймера
        /// </summary>
        public override void SetTimerObject([In, MarshalAs(UnmanagedType.IUnknown)] object timerObj)
        {
        }

        /// <summary>
        /// Copies only configuration: file, database address, team, flags and player numbers.
        /// Windows, the data object and animation state start fresh. PlayersCount is set first so
        /// the clone's array matches the length of the loop below.
        /// </summary>
        public object Clone()
        {
            FiveInfoPlugin plug = new FiveInfoPlugin();

            plug.XamlFile = XamlFile;
            plug.m_bUseDefaultFile = m_bUseDefaultFile;
            plug.m_tableManager.DataBaseAddress = m_tableManager.DataBaseAddress;
            plug._teamName = _teamName;
            plug.m_bShowOnStart = m_bShowOnStart;
            plug.m_projectPath = m_projectPath;
            plug._bUseDataObject = _bUseDataObject;
            plug._bUseDefaultTeam = _bUseDefaultTeam;
            plug._bShowPreview = _bShowPreview;
            plug.PlayersCount = _playersCount;
            for (int i = 0; i < _playersNumber.Length; ++i)
            {
                plug._playersNumber[i] = _playersNumber[i];
                if (String.IsNullOrEmpty(_playersNumber[i]))
                    _playersNumber[i] = "0";
            }

            return plug;
        }

        /// <summary>
        /// Деинициализация плагина
        /// </summary>
        protected override void DeinitializeInternal()
        {
            // Clears all windows; InitializeInternal must run again before windows are created.
            m_titleWnds     = null;
        }

        /// <summary>
        /// Деинициализация конкретного окна заголовка.
        /// </summary>
        /// <param name="titleWndNum">Номер окна, которое деинициализируется</param>
        protected override void DeinitializeTitleWndInternal(int titleWndNum)
        {
            // Clears a single slot; the other windows keep running.
            m_titleWnds[titleWndNum] = null;
        }

        /// <summary>
        /// One window slot per processor, each matched to the animation thread of the same number.
        /// </summary>
        protected override void InitializeInternal(int processorsNum, int fifoSize)
        {
            m_titleWnds = new FiveInfoWindow[processorsNum];
        }

        /// <summary>
        /// Загрузка конфигурации
        /// </summary>
        /// <param name="pluginElement">XML-элемент, представляющий плагин</param>
        protected override void LoadInternal(XmlElement pluginElement)
        {
            // Rebuilds settings from the plugin's XML attributes. A missing or invalid
            // PlayersCount becomes 5, and an empty PlayerNumberN becomes "0". Boolean.TryParse
            // writes false on failure, so a missing ShowOnStart, UseDataObject or UseDefaultTeam
            // reads as false, while ShowPreview is forced back to true.
            if(pluginElement == null)
                throw new ArgumentNullException();

            int count = 5;
            if (!int.TryParse(pluginElement.GetAttribute(s_xmlFieldPlayersCount), out count))
                count = 5;
            _teamName = pluginElement.GetAttribute(s_xmlFieldTeamName);
            m_tableManager.DataBaseAddress = pluginElement.GetAttribute(s_xmlFieldDatabaseAddr);
            // The count is set before the loop so the array has the right length to receive
            // PlayerNumber0 up to PlayerNumber(count-1).
            PlayersCount = count;
            for (int pl = 0; pl < _playersNumber.Length; ++pl)
            {
                _playersNumber[pl] = pluginElement.GetAttribute(String.Format(s_xmlFieldPlayerNumber, pl));
                if (String.IsNullOrEmpty(_playersNumber[pl]))
                    _playersNumber[pl] = "0";
            }
            Boolean.TryParse(pluginElement.GetAttribute(s_xmlFieldShow).ToString(), out m_bShowOnStart);
            Boolean.TryParse(pluginElement.GetAttribute(s_xmlFieldUseDataObject).ToString(), out _bUseDataObject);
            Boolean.TryParse(pluginElement.GetAttribute(s_xmlFieldUseDefaultTeam).ToString(), out _bUseDefaultTeam);
            if (!Boolean.TryParse(pluginElement.GetAttribute(s_xmlFieldShowPreview).ToString(), out _bShowPreview))
                _bShowPreview = true;
        }

        /// <summary>
        /// Сохранение конфигурации
        /// </summary>
        /// <param name="pluginElement">XML-элемент, представляющий плагин</param>
        protected override void SaveInternal(XmlElement pluginElement)
        {
            // Writes the same attribute names that LoadInternal reads, with one PlayerNumberN
            // attribute per slot, so a saved element loads back into the same settings.
            if(pluginElement == null)
                throw new ArgumentNullException();

            pluginElement.SetAttribute(s_xmlFieldPlayersCount, _playersCount.ToString());
            pluginElement.SetAttribute(s_xmlFieldTeamName, _teamName);
            pluginElement.SetAttribute(s_xmlFieldDatabaseAddr, m_tableManager.DataBaseAddress);

            for(int pl = 0; pl < _playersNumber.Length; ++pl)
            {
                pluginElement.SetAttribute(String.Format(s_xmlFieldPlayerNumber, pl), _playersNumber[pl]);
            }

            pluginElement.SetAttribute(s_xmlFieldShow,                      m_bShowOnStart.ToString());
            pluginElement.SetAttribute(s_xmlFieldUseDataObject,             _bUseDataObject.ToString());
            pluginElement.SetAttribute(s_xmlFieldUseDefaultTeam,            _bUseDefaultTeam.ToString());
            pluginElement.SetAttribute(s_xmlFieldShowPreview,               _bShowPreview.ToString());
        }

        /// <summary>
        /// Установка таймера
        /// </summary>
        protected override void SetTimerObjectInternal(object timerObj)
        {
        }
        
        /// <summary>
        /// While the title is running the dialog is skipped and success is still reported. On OK
        /// the XAML path is stored relative to the project path, and the player count change
        /// resizes the number array.
        /// </summary>
        protected override void ShowConfigDialogInternal(System.Windows.Window owner, out bool bOk)
        {
            bOk = true;
            if (m_bStarted)
                return;

            FiveInfoConfigDialog dialog = new FiveInfoConfigDialog();
            dialog.XamlFile = GetFullPath(m_xamlFile);
            dialog.UseDefaultXaml = m_bUseDefaultFile;
            dialog.DatabaseAddr = m_tableManager.DataBaseAddress;
            dialog.ShowPreview = _bShowPreview;

            dialog.Plugin = this;

            dialog.Owner = owner;
            dialog.PlayersCount = _playersCount;

            bool? result = dialog.ShowDialog();
            if (bOk = (result.HasValue && result.Value))
            {
                m_xamlFile = MakeRelativePath(m_projectPath, dialog.XamlFile);
                m_bUseDefaultFile = dialog.UseDefaultXaml;
                m_tableManager.DataBaseAddress = dialog.DatabaseAddr;
                _bShowPreview = dialog.ShowPreview;
                PlayersCount = dialog.PlayersCount;
            }
        }

        /// <summary>
        /// When called at start, the dialog appears only if ShowOnStart is set; at other times it
        /// always appears, unless the title is running. Changes apply only when the dialog returns
        /// true.
        /// </summary>
        protected override void ShowRunTimeConfigDialogInternal(System.Windows.Window owner, bool bOnStart, out bool bOk)
        {
            bOk = true;
            if (m_bStarted)
                return;

            if (!bOnStart || (bOnStart && m_bShowOnStart))
            {
                RunTimeConfigDialog dialog = new RunTimeConfigDialog(m_tableManager);
                dialog.ShowOnStart = m_bShowOnStart;
                dialog.UseDataObject = _bUseDataObject;
                dialog.UseDefaultTeam = _bUseDefaultTeam;
                dialog.TeamName = _teamName;
                dialog.Owner = owner;

                bool? result = dialog.ShowDialog();

                if (bOk = (result.HasValue && result.Value))
                {
                    m_bShowOnStart = dialog.ShowOnStart;
                    _bUseDataObject = dialog.UseDataObject;
                    _bUseDefaultTeam = dialog.UseDefaultTeam;
                    _teamName = dialog.TeamName;
                }
            }
        }

        /// <summary>
        /// Restarts at frame 0 of the appearance storyboard, timed from the first window; if that
        /// window is missing, the storyboard state is left as it was.
        /// </summary>
        protected override void StartInternal()
        {
            if (m_titleWnds[0] != null)
            {
                m_currSbType = FiveInfoWindow.TitleWindowStoryboardTypes.AppearanceSb;
                m_currSbFrame = 0;
                m_currSbDuration = m_titleWnds[0].AppearanceSbDuration.TotalMilliseconds;
            }
            m_bStarted = true;
        }

        /// <summary>
        /// If the idle storyboard is short, Next has already paused the host and queued
        /// disappearance, so lifting the pause lets it proceed. Otherwise disappearance is queued,
        /// and Next ends the running idle on its next call.
        /// </summary>
        protected override void StopInternal()
        {
            if (m_titleWnds[0].IdleSbDuration.TotalMilliseconds <= 2 * m_frameDuration)
            {
                RaiseOnTitleAnimationPause(this, false, 0);
                RaiseOnTitleAnimationStopping(this);
            }
            else
                m_storyboardQueue.Enqueue(FiveInfoWindow.TitleWindowStoryboardTypes.DisappearanceSb);
        }

        /// <summary>
        /// Only clears the started flag, so both dialogs become usable again.
        /// </summary>
        protected override void AbortInternal()
        {
            m_bStarted = false;
        }

        protected override void UpdateThread()
        {
        }

        /// <summary>
        /// Opens the database manager, then fills all windows and the preview.
        /// </summary>
        protected override void StartDataUpdating()
        {
            try
            {
                m_tableManager.CreateDatabaseMgr();

                LoadDataBase();
            }
            catch { throw; }
        }

        /// <summary>
        /// Releases the database manager opened by StartDataUpdating.
        /// </summary>
        protected override void StopDataUpdating()
        {
            m_tableManager.FreeDatabaseMgr();
        }

        /// <summary>
        /// Builds the window for one thread slot from the configured XAML and keeps its user
        /// control for rendering. It throws when the index is out of range, no XAML is selected, or
        /// the control cannot be obtained.
        /// </summary>
        protected override void InitializeTitleWndInternal(int titleWndNum)
        {
            if (titleWndNum < 0 || titleWndNum >= m_titleWndsCount)
                throw new IndexOutOfRangeException(String.Format("FiveInfoPlugin::InitializeTitleWndInternal titleWndNum out of range ({0})", titleWndNum));

            m_titleWnds[titleWndNum] = new FiveInfoWindow(this);

            if (m_titleWnds[titleWndNum] == null)
                throw new OutOfMemoryException("FiveInfoPlugin::InitializeTitleWndInternal Unable to allocate title window");

            string xamlFile = GetFullPath(m_xamlFile);
            if (String.IsNullOrEmpty(xamlFile))
                throw new NullReferenceException("FiveInfoPlugin::InitializeTitleWndInternal Xaml file isn't selected");

            m_titleWnds[titleWndNum].LoadXaml(xamlFile);
            if (m_titleWnds[titleWndNum] == null)
                throw new NullReferenceException();

            m_titleWnds[titleWndNum].GetUserControl(out m_titleWndCtrls[titleWndNum]);
            if (m_titleWndCtrls[titleWndNum] == null)
                throw new NullReferenceException("FiveInfoPlugin::InitializeTitleWndInternal Unable to initialize title window in five info plug-in.");
        }

        /// <summary>
        /// Renders one frame for this thread, then schedules itself again on the same dispatcher at
        /// Background priority. The loop therefore runs as a chain of dispatcher callbacks rather
        /// than a blocking loop, and ends when Next reports Stopped or the stop event is set.
        /// </summary>
        protected override void AnimationThread(int threadNum)
        {
            // Copies the full height, for which the buffer size is worked out.
            Int32Rect bitmapSrcRect = new Int32Rect(0, 0, (int)m_width, (int)m_height);
            // Bytes in a full frame: width × height × bytes per pixel.
            uint bufferSize = m_width * m_height * m_bpps;

            byte[] buffer;
            FiveInfoWindow.TitleWindowStoryboardTypes sbType;
            int frameNum;
            int shotNum;

            // Get next frame
            Next(out sbType, out frameNum, out shotNum, out buffer);

            // Если получен кадр, то копируем его в буфер
            if (buffer != null)
            {
                // Clear target bitmap
                m_renderTargerBMPs[threadNum].Clear();

                // Устанавливаем кадр в анимации, который необходимо отрендерить
                m_titleWnds[threadNum].SetAnimationFrame(sbType, frameNum);

                // Call UpdateLayout
                m_titleWndCtrls[threadNum].UpdateLayout();

                // Рендерим кадр
                m_renderTargerBMPs[threadNum].Render(m_titleWndCtrls[threadNum]);

                // Копируем буфер
                unsafe
                {
                    // The buffer is pinned so CopyPixels can write straight into it; the stride is
                    // one row, width × bytes per pixel.
                    fixed (byte* pB = buffer)
                    {
                        m_renderTargerBMPs[threadNum].CopyPixels(bitmapSrcRect, (IntPtr)pB, (int)bufferSize, (int)(m_width * m_bpps));
                    }
                }

                // Добавляем его в рендерер.
                m_regionFifo.AddReadyBuffer(buffer, shotNum);
            }

            if (sbType != FiveInfoWindow.TitleWindowStoryboardTypes.Stopped)
            {
                // Post next
                if (!m_animationStopEvent.WaitOne(0))
                {
                    // CurrentDispatcher is the one for this thread, so the next frame stays on the
                    // thread that owns this slot's window.
                    Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
                    DispatcherPriority priority = DispatcherPriority.Background;
                    SendOrPostCallback animationThreadRoutine = (obj) =>
                    {
                        AnimationThread(threadNum);
                    };
                    dispatcher.BeginInvoke(priority, animationThreadRoutine, null);
                }
            }
        }

        /// <summary>
        /// Проверить файл разметки на наличие корректных элементов.
        /// </summary>
        /// <param name="state">На выход - состояние плагина с текущим файлом разметки</param>
        public void CheckXAML(List<AbsentElementDesc> elements, out PluginState state)
        {
            // Checks the configured XAML file, resolved against the project path.
            string xamlFile = GetFullPath(m_xamlFile);

            CheckXAML(xamlFile, elements, out state);
        }

        public void GetXamlFile(out string fileName)
        {
            fileName = GetFullPath(m_xamlFile);
        }

        #endregion

        #region ITitlePlugin2 Members
        /// <summary>
        /// Принимает объект, который поддерживает интерфейс ITitleData
        /// и может быть использован из плагина для получения данных для титров.
        /// </summary>
        /// <param name="obj">Объект, поддерживающий интерфейс ITitleData.</param>
        public void SetDataObject(ITitleDataObject obj)
        {
            // Registers this title type with the data object, allowing as many selected players as
            // PlayersCount at the time of the call. Passing null detaches the data object without
            // registering.
            _titleDataObject = obj;
            if (_titleDataObject != null)
            {
                TypeDesc description = new TypeDesc();
                description.FriendlyName = "Пятёрка";
                description.Type = typeof(FiveInfoPlugin);
                description.MaxSelectedPlayers = _playersCount;

                _titleDataObject.RegisterType(description);
            }
        }

        #endregion

        #region ITitlePluginWithPreview Members

        /// <summary>
        /// Set while a preview is shown; the Load methods update it along with the title windows.
        /// </summary>
        FiveInfoWindow                  _previewWnd       = null;
        UserControl                     _previewParentWnd = null;

        /// <summary>
        /// Stops data updates and the preview animation, then takes the preview out of every
        /// Viewbox in the parent's canvas. If ShowPreview never found a Viewbox, the parent is null
        /// and the control is not detached.
        /// </summary>
        public void HidePreview()
        {
            if (_previewWnd == null)
                return;

            StopDataUpdating();
            _previewWnd.StopPreviewAnimation();
            UserControl previewControl;
            _previewWnd.GetUserControl(out previewControl);

            if (_previewParentWnd == null)
                return;
            
            Canvas parentCanvas = _previewParentWnd.Content as Canvas;
            if (parentCanvas != null)
            {
                // Find our canvas
                foreach (UIElement el in parentCanvas.Children)
                {
                    Viewbox viewBox = el as Viewbox;
                    if (viewBox != null)
                    {
                        // We have our view box
                        viewBox.Child = null;
                    }
                }

                parentCanvas.Children.Remove(previewControl);
            }        
        }

        /// <summary>
        /// Creates a preview window from the configured XAML and fills it from the database. It
        /// then places the preview in the first Viewbox of the parent's canvas and starts its
        /// animation. Without a Canvas or Viewbox the data is still loaded, but nothing is shown.
        /// </summary>
        public void ShowPreview(UserControl parent)
        {
            // Create preview title window
            _previewWnd = new FiveInfoWindow(this);

            if (_previewWnd == null)
                throw new OutOfMemoryException("FiveInfoPlugin::ShowPreview Unalbe to allocate preview window.");

            string xamlFile = GetFullPath(m_xamlFile);
            if (String.IsNullOrEmpty(xamlFile))
                throw new NullReferenceException("FiveInfoPlugin::ShowPreview Preview Xaml file isn't selected");

            _previewWnd.LoadXaml(xamlFile);
            UserControl previewControl;
            _previewWnd.GetUserControl(out previewControl);
            if (previewControl == null)
                throw new NullReferenceException("FiveInfoPlugin::ShowPreview Unable to initialize preview title window in five info plug-in.");

            // _previewWnd is already assigned at this point, so LoadDataBase fills the preview
            // too.
            StartDataUpdating();

            Canvas parentCanvas = parent.Content as Canvas;
            if (parentCanvas != null)
            {
                // Find our canvas
                foreach (UIElement el in parentCanvas.Children)
                {
                    Viewbox viewBox = el as Viewbox;
                    if (viewBox != null)
                    {
                        // We have our view box
                        _previewParentWnd = parent;
                        viewBox.Child = previewControl;
                        _previewWnd.StartPreviewAnimation();

                        break;
                    }
                }
            }
        }

        public bool IsShowPreview()
        {
            return _bShowPreview;
        }

        #endregion
    }
}
