/*
 * Shows a title built from a XAML window, filling its text blocks from a TablesManager database
 * (team, player and game data) and from a key/value replace table. LoadInternal and SaveInternal
 * keep the settings in the plug-in XML element as attributes plus one Replace child per table
 * entry. The run-time dialog rereads a replace file that limits which replace keys survive. Next
 * runs a storyboard state machine (appearance, idle, disappearance, stopped) under the region fifo
 * lock and hands out a frame number and a free buffer. AnimationThread renders that frame into the
 * buffer and reschedules itself on the dispatcher until the title stops. StartInternal reads
 * storyboard durations from title window 0, so it relies on InitializeTitleWndInternal having
 * built that window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media.Animation;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml;
using TitlePluginsInterfaces;
using TablesManagerNS;

namespace ReplacePluginNS
{
    [IsTitlePluginAttribute]
    public class ReplacePlugin : TitlePluginBase, ICloneable, ITitlePlugin2, ITitlePlugin3, ITitlePlugin4, ITitlePluginWithPreview
    {
        /// <summary>
        /// Storyboards that follow the current one. StopInternal and the short-idle pause in Next
        /// enqueue DisappearanceSb. Next dequeues when the current storyboard ends, or at once
        /// while idle if anything is queued.
        /// </summary>
        private Queue<ReplaceWindow.TitleWindowStoryboardTypes> _storyboardQueue = new Queue<ReplaceWindow.TitleWindowStoryboardTypes>();
		/// <summary>
		/// Storyboard state shared by every animation thread through Next: the current type, the
		/// frame index inside it and its length in milliseconds.
		/// </summary>
		private ReplaceWindow.TitleWindowStoryboardTypes _currSbType = ReplaceWindow.TitleWindowStoryboardTypes.AppearanceSb;
		private int _currSbFrame = 0;
        /// <summary>
        /// Rounded up in Next, at frame 0, to a whole multiple of two frames (40 ms).
        /// </summary>
        private double _currSbDuration = 0;
        private double _frameDuration = 20;     // 1000 / 50(field per second)
        /// <summary>
        /// Set by StartInternal and cleared when the disappearance ends or on abort. While it is
        /// set, both config dialogs return without showing anything.
        /// </summary>
        private bool _bStarted = false;
        /// <summary>
        /// One window per processor, sized in InitializeInternal. The index matches the threadNum
        /// given to AnimationThread, and window 0 supplies all storyboard durations.
        /// </summary>
        private ReplaceWindow[] _titleWnds = new ReplaceWindow[2];
		
		/// <summary>
		/// When false, a run-time config call made at start shows no dialog.
		/// </summary>
		private bool _bShowOnStart = true;

        /// <summary>
        /// Source of team, player and game data. Clone carries over only its database address and
        /// team name.
        /// </summary>
        private TablesManager _tableManager = new TablesManager();
        /// <summary>
        /// Kept as a string. It comes from the XML, from the run-time dialog or, when the data
        /// object is used, from its first selected player.
        /// </summary>
        private string _playerNumber = "0";

        private static string s_xmlFieldPlayerNumber = "PlayerNumber";
        private static string s_xmlFieldTeamName = "TeamName";
        private static string s_xmlFieldShow = "ShowOnStart";
        private static string s_xmlFieldUseDataObject = "UseDataObject";
        private static string s_xmlFieldShowPreview = "ShowPreview";
        private static string s_xmlFieldReplaceFile = "ReplaceFile";
        private static string s_xmlFieldDatabaseAddr = "DataBaseAddr";
        private static string s_xmlElementReplace = "Replace";
        private static string s_xmlFieldKey = "Key";
        private static string s_xmlFieldValue = "Value";

        private ITitleDataObject _titleDataObject = null;
        /// <summary>
        /// Read by LoadTeamInfo. LoadInternal resets it to false when the attribute is missing or
        /// unparsable, overriding this true initializer.
        /// </summary>
        private bool _bUseDataObject = true;
        private string _teamId = string.Empty;

        /// <summary>
        /// Makes the idle pause in Next happen only once per showing. It is reset each time an
        /// appearance storyboard starts.
        /// </summary>
        private bool _bPausedOnce = false;
        private bool _bShowPreview = true;

        /// <summary>
        /// Created by ShowPreview. Each Load method also writes to it, so the preview shows the
        /// same data as the title windows.
        /// </summary>
        private ReplaceWindow _previewWnd = null;
        private UserControl _previewParentWnd = null;

        private string _replaceFile = string.Empty;
        /// <summary>
        /// Text block name to text. LoadReplaces applies it last, so for a shared name it overrides
        /// player and game values.
        /// </summary>
        private Dictionary<string, string> _replaceDict = new Dictionary<string, string>();
        /// <summary>
        /// Design name to the distinct values listed for it in the replace file. CheckReplaceDict
        /// uses its keys to prune _replaceDict.
        /// </summary>
        private Dictionary<string, List<string>> _replaceFullDict = new Dictionary<string, List<string>>();
        /// <summary>
        /// Design name to user name from the replace file. When a design name repeats, the first
        /// entry wins.
        /// </summary>
        private Dictionary<string, string> _designUserDict = new Dictionary<string, string>();

		public ReplacePlugin()
        {
		}
		
		/// <summary>
		/// Holds the path as stored. After the config dialog it is relative to the project path,
		/// and GetFullPath resolves it when it is used.
		/// </summary>
		public string ReplaceFile
        {
            get { return _replaceFile; }
            set { _replaceFile = value; }
        }

        /// <summary>
        /// Only names that exist as text blocks in a window are set. Replace keys with no matching
        /// block are ignored.
        /// </summary>
        private void LoadReplaces()
        {
            foreach (ReplaceWindow wnd in _titleWnds)
            {
                if (wnd != null)
                {
                    foreach (string key in wnd.TextBlocks.Keys)
                    {
                        if (_replaceDict.ContainsKey(key))
                        {
                            wnd.SetTextBlockText(key, _replaceDict[key]);
                        }
                    }
                }
            }

            if (_previewWnd != null)
            {
                foreach (string key in _previewWnd.TextBlocks.Keys)
                {
                    if (_replaceDict.ContainsKey(key))
                    {
                        _previewWnd.SetTextBlockText(key, _replaceDict[key]);
                    }
                }
            }
        }

        /// <summary>
        /// Team name and logo start from the table manager's defaults and are passed by ref, so
        /// GetTeamInfoById may overwrite them. If the data object returns no selected players,
        /// _playerNumber and _teamId keep their previous values.
        /// </summary>
        private void LoadTeamInfo()
        {
            _tableManager.LoadTeamInfo();

            string teamName = _tableManager.TeamName;
            string teamLogo = _tableManager.TeamLogo;
            string teamLogo2 = null;
            string teamShortName = string.Empty;

            if (_bUseDataObject && _titleDataObject != null)
            {
                List<PlayerDesc> desc = new List<PlayerDesc>();
                _titleDataObject.GetSelectedPlayers(desc);
                if (desc.Count > 0)
                {
                    _playerNumber = desc[0].PlayerNumber.ToString();
                    // LoadPlayersInfo uses this team id next, so the player lookup happens within
                    // the selected player's team.
                    _teamId = desc[0].TeamId.ToString();
                }
            }
            else
            {
                _teamId = _tableManager.TeamID;
            }

            Dictionary<string, string> properties = new Dictionary<string, string>();

            // Windows are updated only when the id is found. Otherwise they keep whatever team
            // data they already had.
            bool bFind = _tableManager.GetTeamInfoById(_teamId, ref teamName, ref teamShortName, ref teamLogo, ref teamLogo2, properties);

            if (bFind)
            {
                foreach (ReplaceWindow wnd in _titleWnds)
                {
                    if (wnd != null)
                    {
                        wnd.TeamShortName = teamShortName;
                        wnd.TeamName = teamName;
                        wnd.setTeamLogo(GetFullPath(teamLogo));
                        wnd.SetTeamParam(properties);
                    }
                }

                if (_previewWnd != null)
                {
                    _previewWnd.TeamShortName = teamShortName;
                    _previewWnd.TeamName = teamName;
                    _previewWnd.setTeamLogo(GetFullPath(teamLogo));
                    _previewWnd.SetTeamParam(properties);
                }
            }
        }

        /// <summary>
        /// Loads the roster of _teamId and looks up _playerNumber in it, so LoadTeamInfo must run
        /// first. The player's extra key/value pairs go to text blocks before the fixed name,
        /// number, role and photo parameters are set.
        /// </summary>
        private void LoadPlayersInfo()
        {
            _tableManager.LoadPlayersInfoByTeamId(_teamId);
            TablesManager.PlayerDesc desc;
            _tableManager.GetPlayerByNumber(_playerNumber, out desc);
            
            if (desc != null)
            {
                foreach (ReplaceWindow wnd in _titleWnds)
                {
                    if (wnd != null)
                    {
                        foreach (KeyValuePair<string, string> pair in desc.KeyValueDict)
                        {
                            wnd.SetTextBlockText(pair.Key, pair.Value);
                        }

                        wnd.setPlayersParams(desc.Name, desc.ShortName, desc.Number, desc.Role, GetFullPath(desc.Photo));
                    }
                }

                if (_previewWnd != null)
                {
                    foreach (KeyValuePair<string, string> pair in desc.KeyValueDict)
                    {
                        _previewWnd.SetTextBlockText(pair.Key, pair.Value);
                    }

                    _previewWnd.setPlayersParams(desc.Name, desc.ShortName, desc.Number, desc.Role, GetFullPath(desc.Photo));
                }
            }
        }

        /// <summary>
        /// Copies each game value whose key matches a text block name in a window or in the
        /// preview.
        /// </summary>
        private void LoadGameInfo()
        {
            if (_tableManager != null)
            {
                _tableManager.LoadGameInfo();
                foreach (ReplaceWindow wnd in _titleWnds)
                {
                    if (wnd != null)
                    {
                        foreach (string key in wnd.TextBlocks.Keys)
                        {
                            if (_tableManager.GameInfoDict.ContainsKey(key))
                            {
                                wnd.SetTextBlockText(key, _tableManager.GameInfoDict[key]);
                            }
                        }
                    }
                }

                if (_previewWnd != null)
                {
                    foreach (string key in _previewWnd.TextBlocks.Keys)
                    {
                        if (_tableManager.GameInfoDict.ContainsKey(key))
                        {
                            _previewWnd.SetTextBlockText(key, _tableManager.GameInfoDict[key]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The order matters. Team info sets _teamId and _playerNumber for the player lookup, and
        /// replaces run last, so they win over player and game values that use the same text block
        /// name.
        /// </summary>
        private void LoadDataBase()
        {
            LoadTeamInfo();
            LoadPlayersInfo();
            LoadGameInfo();
            LoadReplaces();
        }

        public override string Description
        {
            get { return "This plug-in shows replace information"; }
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
            get { return "Replace title plug-in"; }
        }

        /// <summary>
        /// The timer object is ignored. Frame timing comes only from the frame counting in Next.
        /// </summary>
        public override void SetTimerObject([In, MarshalAs(UnmanagedType.IUnknown)] object timerObj)
        {
        }

        //ICloneable Members
        public object Clone()
        {
            // _replaceDict is assigned by reference, so the clone and this instance share one
            // dictionary, and an edit through either shows in both. _replaceFullDict and
            // _designUserDict start empty in the clone.
            return new ReplacePlugin()
            {
                XamlFile = this.XamlFile,
                m_bUseDefaultFile = this.m_bUseDefaultFile,
                _tableManager = new TablesManager {
                    DataBaseAddress = this._tableManager.DataBaseAddress,
                    TeamName = this._tableManager.TeamName
                    },
                _playerNumber = this._playerNumber,
                _bShowOnStart = this._bShowOnStart,
                m_projectPath = this.m_projectPath,
                _bUseDataObject = this._bUseDataObject,
                _bShowPreview = this._bShowPreview,
                _replaceFile = this._replaceFile,
                _replaceDict = this._replaceDict
            };
        }

		/// <summary>
		/// Drops the whole window array. InitializeInternal must run again before StartInternal,
		/// StopInternal or Next use window 0.
		/// </summary>
		protected override void DeinitializeInternal()
        {
            _titleWnds = null;
        }

        protected override void DeinitializeTitleWndInternal(int titleWndNum)
        {
            _titleWnds[titleWndNum] = null;
        }
		
        protected override void InitializeInternal(int processorsNum, int fifoSize)
		{
			// One slot per processor. Windows themselves are created later, slot by slot, in
			// InitializeTitleWndInternal.
			_titleWnds = new ReplaceWindow[processorsNum];
		}

        /// <summary>
        /// A missing attribute reads as an empty string, so TryParse fails and the defaults apply:
        /// ShowOnStart true, UseDataObject false, ShowPreview true. Replace children fill
        /// _replaceDict, and when a key repeats only the first value is kept.
        /// </summary>
        protected override void LoadInternal(XmlElement pluginElement)
        {
            if (pluginElement == null)
                throw new ArgumentNullException("ReplacePlugin::LoadInternal pluginElement == null");

            _tableManager.DataBaseAddress = pluginElement.GetAttribute(s_xmlFieldDatabaseAddr);
            _tableManager.TeamName = pluginElement.GetAttribute(s_xmlFieldTeamName);
            _playerNumber = pluginElement.GetAttribute(s_xmlFieldPlayerNumber);
			
			if (!bool.TryParse(pluginElement.GetAttribute(s_xmlFieldShow).ToString(), out this._bShowOnStart))
            {
                this._bShowOnStart = true;
            }

            if (!bool.TryParse(pluginElement.GetAttribute(s_xmlFieldUseDataObject).ToString(), out this._bUseDataObject))
            {
                this._bUseDataObject = false;
            }

            if (!bool.TryParse(pluginElement.GetAttribute(s_xmlFieldShowPreview).ToString(), out _bShowPreview))
            {
                _bShowPreview = true;
            }

            _replaceFile = pluginElement.GetAttribute(s_xmlFieldReplaceFile);

            // Clears all three tables so a reload does not mix in entries from an earlier load.
            // The full and design tables are refilled only by LoadReplaceFile.
            _replaceDict.Clear();
            _replaceFullDict.Clear();
            _designUserDict.Clear();

            XmlNodeList itemList = pluginElement.SelectNodes(s_xmlElementReplace);

            foreach (XmlNode node in itemList)
            {
                XmlElement element = node as XmlElement;
                if (element != null)
                {
                    string key = element.GetAttribute(s_xmlFieldKey);
                    string value = element.GetAttribute(s_xmlFieldValue);
                    if (!_replaceDict.ContainsKey(key))
                    {
                        _replaceDict.Add(key, value);
                    }
                }
            }
        }
		
        /// <summary>
        /// Writes the same attribute names that LoadInternal reads. Booleans are written as "True"
        /// or "False", which bool.TryParse accepts. One Replace child is appended per table entry,
        /// and existing children are not removed here.
        /// </summary>
        protected override void SaveInternal(XmlElement pluginElement)
        {
            if (pluginElement == null)
                throw new ArgumentNullException("ReplacePlugin::SaveInternal pluginElement == null");

            pluginElement.SetAttribute(s_xmlFieldDatabaseAddr, _tableManager.DataBaseAddress);
            pluginElement.SetAttribute(s_xmlFieldTeamName, _tableManager.TeamName);
            pluginElement.SetAttribute(s_xmlFieldPlayerNumber, _playerNumber);
            
			// Save field 
			pluginElement.SetAttribute(s_xmlFieldShow, _bShowOnStart.ToString());
            pluginElement.SetAttribute(s_xmlFieldUseDataObject, _bUseDataObject.ToString());
            pluginElement.SetAttribute(s_xmlFieldShowPreview, _bShowPreview.ToString());
            pluginElement.SetAttribute(s_xmlFieldReplaceFile, _replaceFile);

            foreach (KeyValuePair<string, string> pair in _replaceDict)
            {
                XmlElement node = pluginElement.OwnerDocument.CreateElement(s_xmlElementReplace);
                node.SetAttribute(s_xmlFieldKey, pair.Key);
                node.SetAttribute(s_xmlFieldValue, pair.Value);
                pluginElement.AppendChild(node);
            }
        }

        /// <summary>
        /// While the title is running the dialog is skipped, yet bOk stays true. Paths go to the
        /// dialog in full form and come back stored relative to the project path.
        /// </summary>
        protected override void ShowConfigDialogInternal(Window owner, out bool bOk)
        {
            bOk = true;

            if (_bStarted)
                return;

            PluginConfigDialog dlg = new PluginConfigDialog();
            dlg.XamlFile = GetFullPath(m_xamlFile);
            dlg.UseDefaultXaml = this.m_bUseDefaultFile;
            dlg.DatabaseAddr = this._tableManager.DataBaseAddress;
            dlg.ShowPreview = this._bShowPreview;
            dlg.Plugin = this;
            dlg.ReplaceFile = GetFullPath(_replaceFile);
            dlg.Owner = owner;

            bOk = dlg.ShowDialog().GetValueOrDefault();
            if (bOk == false)
                return;

            m_xamlFile = MakeRelativePath(m_projectPath, dlg.XamlFile);
            this.m_bUseDefaultFile = dlg.UseDefaultXaml;
            this._tableManager.DataBaseAddress = dlg.DatabaseAddr;
            this._bShowPreview = dlg.ShowPreview;
            _replaceFile = MakeRelativePath(m_projectPath, dlg.ReplaceFile);
        }

        /// <summary>
        /// Shows the dialog on every call not made at start, and at start only when ShowOnStart is
        /// set. Game info is loaded before the replace file because LoadReplaceFile maps Data
        /// values through GameInfoDict. The database manager is created and loaded only on first
        /// use.
        /// </summary>
        protected override void ShowRunTimeConfigDialogInternal(Window owner, bool bOnStart, out bool bOk)
        {
            bOk = true;

            if (_bStarted)
                return;

            if ((bOnStart && _bShowOnStart) || bOnStart == false)
            {
                if (_tableManager != null)
                {
                    if (!_tableManager.Created)
                    {
                        _tableManager.CreateDatabaseMgr();
                        _tableManager.LoadDataBase();
                    }

                    _tableManager.LoadGameInfo();
                }

                LoadReplaceFile(GetFullPath(_replaceFile));

                RunTimeConfigDialog dlg = new RunTimeConfigDialog(_tableManager, _playerNumber, _replaceFullDict,
                    _replaceDict, _designUserDict);
                dlg.ShowOnStart = _bShowOnStart;
                dlg.UseDataObject = _bUseDataObject;
                dlg.Owner = owner;
                bOk = dlg.ShowDialog().GetValueOrDefault();

                // The player number, show-on-start and data-object settings change only when the
                // dialog is confirmed.
                if (bOk == true)
                {
                    _playerNumber = dlg.Number;
                    _bShowOnStart = dlg.ShowOnStart;
                    _bUseDataObject = dlg.UseDataObject;
                }
            }
        }
		
		/// <summary>
		/// Removes replace entries whose key is not a design name in the replace file. Keys are
		/// collected first because removing from a Dictionary while enumerating its Keys throws
		/// InvalidOperationException. A file with no Replace elements therefore empties
		/// _replaceDict.
		/// </summary>
		private void CheckReplaceDict()
		{
			List<string> delList = new List<string>();
			
			foreach (string key in _replaceDict.Keys)
			{
				if (!_replaceFullDict.ContainsKey(key))
				{
					delList.Add(key);
				}
			}
			
			foreach(string key in delList)
			{
				_replaceDict.Remove(key);
			}
		}
		
		/// <summary>
		/// An empty name returns early and leaves every table untouched. Otherwise both file tables
		/// are cleared before parsing.
		/// </summary>
		private void LoadReplaceFile(string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
				return;

            _replaceFullDict.Clear();
            _designUserDict.Clear();

            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched.
            doc.XmlResolver = null;

			try
			{
				doc.Load(fileName);

				// Each Replace element adds its DesignName, and the first non-empty UserName for
				// it, to the tables. Its Data children supply the candidate values.
				XmlNodeList replaceNodeList = doc.DocumentElement.SelectNodes("Replace");
				foreach(XmlNode replaceNode in replaceNodeList)
				{
					XmlElement replaceElement = replaceNode as XmlElement;
					if (replaceElement != null)
                    {
						string designName = replaceElement.GetAttribute("DesignName");
						string userName = replaceElement.GetAttribute("UserName");
						
						if (!string.IsNullOrEmpty(designName))
						{
							if (!_replaceFullDict.ContainsKey(designName))
							{
								_replaceFullDict.Add(designName, new List<string>());
							}

							if (!string.IsNullOrEmpty(userName))
                            {
								if (!_designUserDict.ContainsKey(designName))
                                {
                                    _designUserDict.Add(designName, userName);
                                }
                            }
							
							XmlNodeList dataNodeList = replaceNode.SelectNodes("Data");
							foreach(XmlNode dataNode in dataNodeList)
							{
								XmlElement dataElement = dataNode as XmlElement;
								if (dataElement != null)
								{
									string value = dataElement.GetAttribute("Value");
                                    // A Value that names a game info key is replaced by that key's
                                    // game value. For example, Value="X" with GameInfoDict["X"] =
                                    // "Y" stores "Y". Empty values and duplicates are skipped.
                                    if (_tableManager.GameInfoDict.ContainsKey(value))
                                    {
                                        value = _tableManager.GameInfoDict[value];
                                    }

                                    if (!string.IsNullOrEmpty(value) &&
										!_replaceFullDict[designName].Contains(value))
									{
										_replaceFullDict[designName].Add(value);
									}
								}
							}
						}
					}
				}
				
				// Pruning runs only after the whole file parses. On any exception the catch
				// swallows it, the file tables may be partly filled and _replaceDict is left
				// unpruned.
				CheckReplaceDict();
			}
			catch (Exception)
			{
			}
		}

        /// <summary>
        /// Starts every showing with the appearance storyboard at frame 0 and an empty queue. If
        /// window 0 is missing, the previous type, frame and duration stay in place.
        /// </summary>
        protected override void StartInternal()
        {
            _storyboardQueue.Clear();
            if (_titleWnds[0] != null)
            {
                _currSbType = ReplaceWindow.TitleWindowStoryboardTypes.AppearanceSb;
                _currSbFrame = 0;
                _currSbDuration = _titleWnds[0].AppearanceSbDuration.TotalMilliseconds;
            }

            _bStarted = true;
            return;
        }

        private void RaiseOnTitleAnimationPause(object obj, bool bPause, int atFrameNumber)
        {
            if (OnTitleAnimationPaused != null)
            {
                OnTitleAnimationPaused(obj, bPause, atFrameNumber);
            }
        }

        private void RaiseOnTitleAnimationStopAtFrame(object obj, int atFrameNumber)
        {
            if (OnTitleAnimationStoppedAtFrame != null)
            {
                OnTitleAnimationStoppedAtFrame(obj, atFrameNumber);
            }
        }

        /// <summary>
        /// Holding the fifo lock gives each caller its own consecutive global shot and frame, so
        /// several animation threads never render the same step. When the stop event is set, it
        /// returns the current state with a null buffer and advances nothing.
        /// </summary>
        public void Next(out ReplaceWindow.TitleWindowStoryboardTypes sbType, out int frameNum, out int globalShot, out byte[] buffer)
        {
            lock (m_regionFifo)
            {
                buffer = null;

                if (m_animationStopEvent.WaitOne(0))
                {
                    frameNum = _currSbFrame;
                    globalShot = m_globalShot;
                    sbType = _currSbType;
                    return;
                }
            
                if(_currSbFrame == 0)
                {
                    // MediaElement slowing start => fast last seconds of animation. Set longer duration to make speed constant
                    if(_currSbDuration < 2 * _frameDuration)
                    {
                        // Examples: 0 ms becomes 40 ms, and 90 ms gives n = 90 % 40 = 10, so 30 is
                        // added for a length of 120 ms, which is six frames of 20 ms.
                        _currSbDuration = 2 * _frameDuration;
                    }
                    
                    int n = (int)_currSbDuration % (2 * (int)_frameDuration);
                    if(n != 0)
                    {
                        _currSbDuration += 2 * _frameDuration - n;
                    }

                    // These running, stopping and run notifications fire once per storyboard, on
                    // its first frame.
                    if (_currSbType == ReplaceWindow.TitleWindowStoryboardTypes.AppearanceSb)
                    {
                        RaiseOnTitleAnimationRunning(this);
                        this._bPausedOnce = false;
                    }
                    else if (_currSbType == ReplaceWindow.TitleWindowStoryboardTypes.DisappearanceSb)
                    {
                        RaiseOnTitleAnimationStopping(this);
                    }
                    else if (_currSbType == ReplaceWindow.TitleWindowStoryboardTypes.IdleSb)
                    {
                        RaiseOnTitleAnimationRun(this);

                        // An idle of at most two frames counts as a still picture. The plug-in
                        // reports a pause at the current global shot and queues the disappearance.
                        // Jumping the frame to the end lets the check below end the idle and
                        // switch to the disappearance on this same call.
                        if (_currSbDuration <= 2 * _frameDuration && !this._bPausedOnce)
                        {
                            this._bPausedOnce = true;
							
							RaiseOnTitleAnimationPause(this, true, m_globalShot);
							
                            _currSbFrame = (int)_currSbDuration / (int)_frameDuration;
                            _storyboardQueue.Enqueue(ReplaceWindow.TitleWindowStoryboardTypes.DisappearanceSb);
                        }
                    }
                }
                
                // storyboardTypes.Stopped - last storyboard for plugin that finish at IdleSb state
                if (_currSbType != ReplaceWindow.TitleWindowStoryboardTypes.Stopped)
                {
					// The storyboard ends when its elapsed frames cover its duration, for example
					// frame 6 for a 120 ms storyboard. An idle storyboard also ends early as soon
					// as something is queued.
					if (_currSbFrame * _frameDuration >= _currSbDuration || 
						_currSbType == ReplaceWindow.TitleWindowStoryboardTypes.IdleSb && _storyboardQueue.Count > 0)
                    {
						if(_currSbType == ReplaceWindow.TitleWindowStoryboardTypes.AppearanceSb)
						{
							// The ready event is signalled once the appearance has fully played.
							m_regionFifo.ReadyToGoEvent.Set();
						}

						// With an empty queue, an appearance moves to idle, and an idle ends into
						// a fresh idle, so idle loops until something is queued. A queued stop
						// during the appearance skips idle and goes straight to disappearance.
						if( _storyboardQueue.Count == 0 && 
							_currSbType != ReplaceWindow.TitleWindowStoryboardTypes.DisappearanceSb )
                        {
                            _currSbType = ReplaceWindow.TitleWindowStoryboardTypes.IdleSb;
                        }
						else if (_currSbType == ReplaceWindow.TitleWindowStoryboardTypes.DisappearanceSb)
                        {
                            _currSbType = ReplaceWindow.TitleWindowStoryboardTypes.Stopped;
                            // The reported frame is always even and two or three shots back: shot
                            // 100 reports 98, and shot 101 also reports 98.
                            RaiseOnTitleAnimationStopAtFrame(this, m_globalShot % 2 == 0 ? m_globalShot - 2 : m_globalShot - 3);
                            _bStarted = false;							
						}
                        else if (_storyboardQueue.Count > 0)
                        {
                            _currSbType = _storyboardQueue.Dequeue();
                        }

                        // The new storyboard's length comes from window 0. Stopped reuses the
                        // appearance length.
                        switch(_currSbType)
                        {
                            case ReplaceWindow.TitleWindowStoryboardTypes.AppearanceSb:
								_currSbDuration = _titleWnds[0].AppearanceSbDuration.TotalMilliseconds; 
								break;
                            case ReplaceWindow.TitleWindowStoryboardTypes.DisappearanceSb:
								_currSbDuration = _titleWnds[0].DisappearanceSbDuration.TotalMilliseconds; 
								break;
							case ReplaceWindow.TitleWindowStoryboardTypes.IdleSb:
								_currSbDuration = _titleWnds[0].IdleSbDuration.TotalMilliseconds; 
								break;
							// storyboardTypes.Stopped - last storyboard for plugin that finish at IdleSb state
							case ReplaceWindow.TitleWindowStoryboardTypes.Stopped:
								_currSbDuration = _titleWnds[0].AppearanceSbDuration.TotalMilliseconds; 
								break;
						}
                        
                        _currSbFrame = 0;
                    }
                    else
                    {
                        _currSbFrame++;
                    }

                    // The shot also advances on the call that switches to Stopped. Later calls in
                    // the Stopped state return no buffer and leave the shot unchanged.
                    m_globalShot++;

                    // storyboardTypes.Stopped - last storyboard for plugin that finish at IdleSb state
                    if (_currSbType != ReplaceWindow.TitleWindowStoryboardTypes.Stopped)
                    {
						do
						{
							// Waits while still holding the lock. Index 0 of WaitAny means a
							// buffer was freed, so the loop retries. Any other index means the
							// stop event fired, and the loop exits with a null buffer.
							m_regionFifo.GetFreeBuffer(out buffer);
							if(buffer == null)
							{
								WaitHandle[] waitHandles = 
								{
									m_regionFifo.HasFreeEvent, 
									m_animationStopEvent
								};

                                int waitRes = 
                                WaitHandle.WaitAny(waitHandles);

                                if (waitRes != 0)
                                {
                                    break;
                                }
							}
						} while (buffer == null);
					}
                }

                frameNum = _currSbFrame;
                globalShot = m_globalShot;
                sbType = _currSbType;
            }
        }

        #region ITitlePlugin2

        /// <summary>
        /// Checks the file with a temporary window that is not stored anywhere. State is set to
        /// None before the null check throws.
        /// </summary>
        public void CheckXAML(string fileName, List<AbsentElementDesc> elements, out PluginState state)
        {
            state = PluginState.None;

            if (elements == null)
                throw new ArgumentNullException();
            ReplaceWindow wnd = new ReplaceWindow(this);
            wnd.CheckXaml(fileName, elements, out state);
        }

        /// <summary>
        /// For a still idle, Next already queued the disappearance when it paused, so this only
        /// releases the pause and reports stopping. Otherwise it queues the disappearance for Next
        /// to start when the idle ends or at once. It needs window 0 to exist.
        /// </summary>
        protected override void StopInternal()
        {
            if (_titleWnds[0].IdleSbDuration.TotalMilliseconds <= 2 * _frameDuration)
            {
                RaiseOnTitleAnimationPause(this, false, 0);
                RaiseOnTitleAnimationStopping(this);
            }
            else
            {
                _storyboardQueue.Enqueue(ReplaceWindow.TitleWindowStoryboardTypes.DisappearanceSb);
            }
        }

        /// <summary>
        /// Only the started flag is cleared. The queue and storyboard state stay as they are until
        /// StartInternal resets them.
        /// </summary>
        protected override void AbortInternal()
        {
            _bStarted = false;
        }

        #endregion

        #region ITItlePlugin3
        /// <summary>
        /// Creates the database manager and fills all windows and the preview. Any failure
        /// propagates to the caller.
        /// </summary>
        protected override void StartDataUpdating()
        {
            try
            {
                _tableManager.CreateDatabaseMgr();
                LoadDataBase();
            }
            catch
            {
                throw;
            }
        }

        protected override void StopDataUpdating()
        {
            _tableManager.FreeDatabaseMgr();
        }
		
		/// <summary>
		/// Checks the index, builds the window, loads the XAML file and publishes its user control
		/// in m_titleWndCtrls, which AnimationThread renders for the same index. An empty XAML path
		/// throws.
		/// </summary>
		protected override void InitializeTitleWndInternal(int titleWndNum)
        {
			if (titleWndNum < 0 || titleWndNum >= m_titleWndsCount)
			{
				throw new IndexOutOfRangeException(string.Format("ReplacePlugin::InitializeTitleWndInternal titleWndNum out of range ({0})", titleWndNum));
			}
			
			_titleWnds[titleWndNum] = new ReplaceWindow(this);

            if (_titleWnds[titleWndNum] == null)
            {
                throw new OutOfMemoryException("ReplacePlugin::InitializeTitleWndInternal Unable to allocate title window");
            }

            string fileName = GetFullPath(m_xamlFile);

            if (string.IsNullOrEmpty(fileName))
            {
                throw new NullReferenceException("ReplacePlugin::InitializeTitleWndInternal Xaml file isn't selected");
            }

			_titleWnds[titleWndNum].LoadXaml(fileName);

            if (_titleWnds[titleWndNum] == null)
            {
                throw new NullReferenceException();
            }
			
            _titleWnds[titleWndNum].GetUserControl(out m_titleWndCtrls[titleWndNum]);				

            if (m_titleWndCtrls[titleWndNum] == null)
            {
                throw new NullReferenceException("ReplacePlugin::InitializeTitleWndInternal Unable to initialize title window in player info plug-in.");
            }
        }

        /// <summary>
        /// Renders at most one frame per call. The call takes the next step from Next, draws the
        /// window at that storyboard frame into the bitmap, copies the pixels into the fifo buffer
        /// and submits it tagged with its global shot.
        /// </summary>
        protected unsafe override void AnimationThread(int threadNum)
        {
			// The copy rectangle, the size and the stride cover the full frame.
			System.Windows.Int32Rect rect = new System.Windows.Int32Rect(0, 0, (int)m_width, (int)m_height);
			// This is a byte count. For example, 1920 x 1080 with m_bpps 4 gives 8,294,400 bytes
			// and a stride of 7,680.
			uint size = m_width * m_height * m_bpps;
			
			// Get current frame
            byte[] buffer;
			ReplaceWindow.TitleWindowStoryboardTypes sbType;
            int curGlobalShot;
            int frameNum;
            
            Next(out sbType, out frameNum, out curGlobalShot, out buffer);

            if (buffer != null)
            {
                m_renderTargerBMPs[threadNum].Clear();

                _titleWnds[threadNum].SetAnimationFrame(sbType, frameNum);
                m_titleWndCtrls[threadNum].UpdateLayout();
                m_renderTargerBMPs[threadNum].Render(m_titleWndCtrls[threadNum]);
                
                // Pinning keeps the garbage collector from moving the managed buffer while
                // CopyPixels writes through the raw pointer.
                fixed (byte* unsf = buffer)
                {
                    m_renderTargerBMPs[threadNum].CopyPixels(rect, new IntPtr(unsf), (int)size, (int)(m_width * m_bpps));
                }
				
                m_regionFifo.AddReadyBuffer(buffer, curGlobalShot);
            }

            // Run animation for next frame if animation isn't stoppped
            if (sbType != ReplaceWindow.TitleWindowStoryboardTypes.Stopped && !m_animationStopEvent.WaitOne(0))
            {
                // Each later frame is queued as a separate Background work item on this thread's
                // dispatcher instead of looping. Rendering stops after the call that returns
                // Stopped or once the stop event is set.
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, (SendOrPostCallback)delegate
                {
                    AnimationThread(threadNum);
                }, null);
            }
        }
		
		/// <summary>
		/// Checks the plug-in's own XAML file, resolved from the stored relative path.
		/// </summary>
		public void CheckXAML(List<AbsentElementDesc> elements, out PluginState state)
        {
            string fileName = GetFullPath(m_xamlFile);
            CheckXAML(fileName, elements, out state);
        }
		
        public void GetXamlFile(out string fileName)
        {
			fileName = GetFullPath(m_xamlFile);
        }

        /// <summary>
        /// Used by LoadTeamInfo only when UseDataObject is set.
        /// </summary>
        public void SetDataObject(ITitleDataObject obj)
        {
            _titleDataObject = obj;
        }
        #endregion
		
		#region ITitlePlugin4
	
		/// <summary>
		/// Raised by Next on the short-idle pause and by StopInternal to release that pause.
		/// </summary>
		public event OnTitleAnimationPauseHandler OnTitleAnimationPaused;
		/// <summary>
		/// Raised once, when the disappearance storyboard has finished.
		/// </summary>
		public event OnTitleAnimationStopAtFrameHandler OnTitleAnimationStoppedAtFrame;
		
		/// <summary>
		/// Frees the database manager, stops the preview animation and takes the control out of any
		/// Viewbox on the parent canvas. _previewWnd stays set, so later database loads still write
		/// to it.
		/// </summary>
		public void HidePreview()
        {
            if (_previewWnd == null)
                return;

            StopDataUpdating();

            _previewWnd.StopPreviewAnimation();

            UserControl ctrl;
            _previewWnd.GetUserControl(out ctrl);

            if (_previewParentWnd == null)
                return;

            Canvas canvas = _previewParentWnd.Content as Canvas;


            if (canvas != null)
            {
                foreach (UIElement child in canvas.Children)
                {
                    Viewbox viewBox = child as Viewbox;
                    if (viewBox != null)
                    {
                        viewBox.Child = null;
                    }
                }
                canvas.Children.Remove(ctrl);
            }
        }

        /// <summary>
        /// Builds a new preview window on each call, loads its XAML, fills it with data and puts it
        /// in the first Viewbox found on the parent canvas. If the parent holds no canvas with a
        /// Viewbox, the control is not shown, the animation is not started and _previewParentWnd
        /// stays unset.
        /// </summary>
        public void ShowPreview(UserControl parent)
        {
            _previewWnd = new ReplaceWindow(this);

            if (_previewWnd == null)
            {
                throw new OutOfMemoryException("ReplacePlugin::ShowPreview Unalbe to allocate preview window.");
            }

            string fileName = GetFullPath(m_xamlFile);

            if (string.IsNullOrEmpty(fileName))
            {
                throw new NullReferenceException("ReplacePlugin::ShowPreview Preview Xaml file isn't selected");
            }

            _previewWnd.LoadXaml(fileName);

            UserControl ctrl;
            _previewWnd.GetUserControl(out ctrl);

            if (ctrl == null)
            {
                throw new NullReferenceException("ReplacePlugin::ShowPreview Unable to initialize preview title window in team members info plug-in.");
            }

            // Data loading happens before the control is attached, so the first shown frame
            // already has its values.
            StartDataUpdating();

            Canvas canvas = parent.Content as Canvas;
            if (canvas != null)
            {
                foreach (UIElement child in canvas.Children)
                {
                    Viewbox viewBox = child as Viewbox;
                    if (viewBox != null)
                    {
                        _previewParentWnd = parent;
                        viewBox.Child = ctrl;
                        _previewWnd.StartPreviewAnimation();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Reports the saved setting only. ShowPreview itself does not check it.
        /// </summary>
        public bool IsShowPreview()
        {
            return _bShowPreview;
        }
		#endregion
    }
}
