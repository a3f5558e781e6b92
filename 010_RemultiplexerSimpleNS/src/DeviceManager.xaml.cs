using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml;
using Microsoft.Win32;
using SLGraphClient;
using RemultiplexerSimple;
using SLStreamCapture;

namespace RemultiplexerSimpleNS
{
    /// <summary>
    /// Derives from DependencyObject so its UI-facing flags can be dependency properties, and so
    /// the inherited Dispatcher is available to the accessors that marshal reads and writes coming
    /// from the state thread.
    /// </summary>
    public class DeviceManager : DependencyObject
    {
        #region Public properties
        
        /// <summary>
        /// Load turns the registry text "ASI" into ASI and any other text into NET; SelectMuxType
        /// sets it from the dialog.
        /// </summary>
        public enum eMuxDemuxType
        {
            ASI=0,
            NET
        }
        /// <summary>
        /// First PID given to the extra subtitle Stream nodes that CreateVPGraphInternal appends;
        /// the i-th one gets 900 + i, so two subtitle streams get 900 and 901.
        /// </summary>
        public const int c_SubtitlePIDBase = 900;
        /// <summary>
        /// First PID given to the extra audio Stream nodes in the VP graph; the i-th extra one gets
        /// 701 + i.
        /// </summary>
        public const int c_AudioPIDBase = 701;
        public const string _cInputUDPDeviceType = "2";
		public const string _cOutputUDPDeviceType = "5";
		public const string _cInputVideoprocessorType = "0";
		public const string _cOutputNamedRegionType = "3";

		public const string _cInputUDPDeviceName = "SL UDP/RTP";
		public const string _cOutputUDPDeviceName = "SL RTP/UDP";
		/// <summary>
		/// Also used as the device name looked up inside each VP graph, both when it is created and
		/// when it is configured.
		/// </summary>
		public const string _cInputVideoprocessorName = "Videoprocessor";
		public const string _cOutputNamedRegionName = "SL FDExt Region";

		/// <summary>
		/// Raw TS input types are accepted only when type, subtype and display name all match,
		/// compared without regard to case, in IsInputRawTsDeviceType.
		/// </summary>
		public const string _cInputRawTsDeviceType = "7";
		public const string _cInputRawTsDeviceSubtype = "7";
		public const string _cInputRawTsDeviceName = "SL UDP/RTP (Raw TS)";

		public const string _cOutputRawTsDeviceType = "8";
		public const string _cOutputRawTsDeviceSubtype = "8";
		public const string _cOutputRawTsDeviceName = "SL RTP/UDP (Raw TS)";

		/// <summary>
		/// Shares the type string "7" with the raw TS input; only the subtype "11" tells a
		/// demultiplexer apart from a raw TS input device.
		/// </summary>
		public const string _cInputDemuxDeviceType = "7";
		public const string _cInputDemuxDeviceSubtype = "11";
		/// <summary>
		/// Same text as the first entry of _intputASIDemuxDevicesNames.
		/// </summary>
		public const string _cInputASIDemuxDeviceName = "FD422 Ch1 Board 1: ASI (MPTS to SPTS)";
		public const string _cInputNETDemuxDeviceName = "SL UDP/RTP (MPTS to SPTS)";

		/// <summary>
		/// Shares the type string "8" with the raw TS output; only the subtype "13" tells a
		/// multiplexer apart from a raw TS output device.
		/// </summary>
		public const string _cOutputMuxDeviceType = "8";
		public const string _cOutputMuxDeviceSubtype = "13";
		public const string _cOutputASIMuxDeviceName = "FD422 Ch1 Board 1: ASI (SPTS to MPTS)";
		public const string _cOutputNETMuxDeviceName = "SL RTP/UDP (SPTS to MPTS)";

		/// <summary>
		/// Every graph name this class builds starts with this prefix followed by App.s_remuxerInd,
		/// e.g. "SLMultiplexer1_Graph" for the working graph of instance 1.
		/// </summary>
		private const string _cGraphPrefix = "SLMultiplexer";
		/// <summary>
		/// Per-program device names are "{prefix}_{pid}", e.g. RemultInDev_5; they are looked up
		/// only inside the working graph and, unlike graph names, carry no instance index.
		/// </summary>
		private const string _cInputDevicePrefix = "RemultInDev";
		private const string _cOutputDevicePrefix = "RemultOutDev";
		/// <summary>
		/// Processing graph suffixes: for instance 1 and pid 5 the names are "SLMultiplexer1_NR_5",
		/// "SLMultiplexer1_VP_5" and "SLMultiplexer1_SPL_5"; the same names are used for their
		/// tasks.
		/// </summary>
		private const string _cNRPrefix = "_NR_";
		private const string _cVPPrefix = "_VP_";
		private const string _cSplicerPrefix = "_SPL_";

		/// <summary>
		/// Display names accepted as ASI demultiplexers besides the NET one;
		/// IsInputASINETDemuxDeviceType compares against each entry without regard to case.
		/// </summary>
		private string[] _intputASIDemuxDevicesNames=new string[]
		{
			"FD422 Ch1 Board 1: ASI (MPTS to SPTS)",
			"FD422 Ch2 Board 1: ASI (MPTS to SPTS)",
			"FD422 Ch1 Board 2: ASI (MPTS to SPTS)",
			"FD422 Ch2 Board 2: ASI (MPTS to SPTS)",
		};

		/// <summary>
		/// Display names accepted as ASI multiplexers besides the NET one, checked the same way by
		/// IsOutputASINETMuxDeviceType.
		/// </summary>
		private string[] _outputASIMuxDevicesNames =new string[]
		{
			"FD422 Ch1 Board 1: ASI (SPTS to MPTS)",
			"FD422 Ch2 Board 1: ASI (SPTS to MPTS)",
			"FD422 Ch1 Board 2: ASI (SPTS to MPTS)",
			"FD422 Ch2 Board 2: ASI (SPTS to MPTS)",
		};
			
		/// <summary>
		/// Display name of the chosen multiplexer type; GetMuxDevice and GetMuxerDeviceType compare
		/// it case-sensitively, so the device is found only if the name matches exactly. Persisted
		/// by Save and restored by Load.
		/// </summary>
		private string _muxName = string.Empty;
		/// <summary>
		/// Display name of the chosen demultiplexer type; GetDemuxDevice compares it
		/// case-sensitively while GetDemuxerDeviceType ignores case.
		/// </summary>
		private string _demuxName = string.Empty;
		
		/// <summary>
		/// Read-only to callers; only Load and SelectMuxType change the backing field.
		/// </summary>
		public eMuxDemuxType MuxType
		{
			get
			{
				return _muxType;
			}
		}
		public eMuxDemuxType DemuxType
		{
			get
			{
				return _demuxType;
			}
		}
		/// <summary>
		/// Setting this does not persist it; Save writes the current value to the registry.
		/// </summary>
		public string MuxName
		{
			get
			{
				return _muxName;
			}
            set
            {
                _muxName = value;
            }
		}
		public string DemuxName
		{
			get
			{
				return _demuxName;
			}
            set
            {
                _demuxName = value;
            }
		}
        /// <summary>
        /// True from a successful BeginConfigure until EndConfigure;
        /// CheckConfigurationOperationValidity throws unless it is set. Read and written without a
        /// dispatcher check, so it is used from the UI thread only.
        /// </summary>
        public bool IsEditMode
		{
			get
			{
                return (bool)GetValue(IsEditModeProperty);
			}
			set
			{
                SetValue(IsEditModeProperty, value);
			}
		}
		/// <summary>
		/// Plain dependency property; not written anywhere in this class.
		/// </summary>
		public bool IsConnect
        {
			get
			{
                return (bool)GetValue(IsConnectProperty);
			}
			set
			{
                SetValue(IsConnectProperty, value);
			}
        }
		/// <summary>
		/// Written by the state polling thread, so both accessors check which thread they are on
		/// before touching the dependency property.
		/// </summary>
		public bool IsRun
        {
			get
			{
                // From another thread the read is done by a synchronous Dispatcher.Invoke at
                // Background priority, so the caller blocks until the UI thread gets to it.
                if (!Dispatcher.CheckAccess())
                {
                    return (bool)Dispatcher.Invoke(DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                    {
                        return (bool)this.GetValue(IsRunProperty);
                    }), WorkingServerNameProperty);
                }
                else
                {
                    return (bool)GetValue(IsRunProperty);
                }
			}
			set
			{
                // From another thread the write is queued with BeginInvoke and returns at once; a
                // read made right after it from that thread can still see the old value.
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new SendOrPostCallback(delegate
                    {
                        this.SetValue(IsRunProperty, value);
                    }), value);
                }
                else
                {
                    this.SetValue(IsRunProperty, value);
                }
			}
        }
		/// <summary>
		/// Filled by UpdateOutputDeviceTypes with raw TS output types and ASI/NET multiplexer types
		/// only.
		/// </summary>
		public ObservableCollection<SLGDeviceType> OutputDeviceTypes
        {
			get
			{
				return _outputDeviceTypes;
			}
        }
		/// <summary>
		/// Filled by UpdateInputDeviceTypes with raw TS input types and ASI/NET demultiplexer types
		/// only.
		/// </summary>
		public ObservableCollection<SLGDeviceType> InputDeviceTypes
        {
			get
			{
				return _inputDeviceTypes;
			}
        }
		/// <summary>
		/// Rebuilt from scratch by LoadCurrentConfiguration, UpdateProgramsOnWorkingGraph and
		/// UpdatePrograms, and emptied by Disconnect; AddInputProgramDevices looks programs up here
		/// by Pid.
		/// </summary>
		public ObservableCollection<InputProgram> Programs
        {
			get
			{
				return _programs;
			}
			set
			{
				_programs = value;
			}
        }
		/// <summary>
		/// Filled by FillServersList; LoadGraph takes its first entry when no working server is
		/// set.
		/// </summary>
		public ObservableCollection<string> ServerNames
        {
			get
			{
				return _serverNames;
			}
        }
		/// <summary>
		/// Name of the server every operation targets; an empty value makes most operations throw
		/// and makes UpdateInputDeviceTypes and UpdateOutputDeviceTypes return early. Read from the
		/// state thread, hence the dispatcher-aware accessors.
		/// </summary>
		public string WorkingServerName
        {
			get
			{
                if (!Dispatcher.CheckAccess())
                {
                    return (string)Dispatcher.Invoke(DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                    {
                        return (string)this.GetValue(WorkingServerNameProperty);
                    }), WorkingServerNameProperty);
                }
                else
                {
                    return (string)GetValue(WorkingServerNameProperty);
                }
			}
			set
			{
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new SendOrPostCallback(delegate
                    {
                        this.SetValue(WorkingServerNameProperty, value);
                    }), value);
                }
                else
                {
                    this.SetValue(WorkingServerNameProperty, value);
                }
			}
		}
		/// <summary>
		/// Text form of the working task's SLGTaskState, written by the state thread; stays empty
		/// until the first successful poll.
		/// </summary>
		public string StateString
        {
			get
			{
                if (!Dispatcher.CheckAccess())
                {
                    return (string)Dispatcher.Invoke(DispatcherPriority.Background, new DispatcherOperationCallback(delegate
                    {
                        return (string)this.GetValue(StateStringProperty);
                    }), StateStringProperty);
                }
                else
                {
                    return (string)GetValue(StateStringProperty);
                }
			}
			set
			{
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new SendOrPostCallback(delegate
                    {
                        this.SetValue(StateStringProperty, value);
                    }), value);
                }
                else
                {
                    this.SetValue(StateStringProperty, value);
                }
			}
		}
		/// <summary>
		/// Name of the working graph, set by CreateWorkingGraph and GetWorkingGraph;
		/// GetWorkingGraph resets it to null when the graph is not found, after which
		/// CheckOperationValidity throws.
		/// </summary>
		public string WorkingGraphName
        {
			get
			{
				return _workingGraphName;
			}
        }
		/// <summary>
		/// All server, task and schedule access goes through SchedulerDesc.Scheduler; Connect and
		/// Disconnect are forwarded to it.
		/// </summary>
		public SchedulerDesc SchedulerDesc
		{
			get 
			{ 
				return _schedulerDesc; 
			}
			set
			{
				_schedulerDesc = value;
			}
		}
    
        #endregion
		
		#region Private data members

        // graph templates
        private static string c_NRGraphTemplateFileName = "NRGraphTemplate.xml";
        /// <summary>
        /// Template files are loaded from the directory of the executing assembly, joined with a
        /// backslash.
        /// </summary>
        private static string c_VPGraphTemplateFileName = "VPGraphTemplate.xml";
        private static string c_SplicerGraphTemplateFileName = "SplicerGraphTemplate.xml";

        /// <summary>
        /// Backing fields for MuxType and DemuxType; the enum default is ASI until Load or
        /// SelectMuxType sets them.
        /// </summary>
        private eMuxDemuxType _muxType;
        private eMuxDemuxType _demuxType;
        /// <summary>
        /// Registry value names for the saved multiplexer and demultiplexer display names.
        /// </summary>
        private static string c_muxNameReg = "MuxName";
        private static string c_demuxNameReg="DemuxName";
        /// <summary>
        /// Milliseconds between state polls, and also how long StopStateUpdate waits for the thread
        /// to end before aborting it.
        /// </summary>
        public static int s_stateThreadTimeout = 1000;
        private Thread _stateThread;
        /// <summary>
        /// Manual-reset event: Set makes the polling loop leave at its next wait; StartStateUpdate
        /// resets it before starting a new thread.
        /// </summary>
        private ManualResetEvent _stopStateThreadEvent = new ManualResetEvent(false);

        /// <summary>
        /// The dependency properties are registered through instance fields; the property accessors
        /// above use these fields.
        /// </summary>
        public readonly DependencyProperty IsEditModeProperty = DependencyProperty.Register("IsEditMode", typeof(bool), typeof(DeviceManager), new PropertyMetadata(false));
		public readonly DependencyProperty IsConnectProperty = DependencyProperty.Register("IsConnect", typeof(bool), typeof(DeviceManager), new PropertyMetadata(false));
        public readonly DependencyProperty IsRunProperty = DependencyProperty.Register("IsRun", typeof(bool), typeof(DeviceManager), new PropertyMetadata(false));

        private ObservableCollection<SLGDeviceType> _outputDeviceTypes = new ObservableCollection<SLGDeviceType>();
		private ObservableCollection<SLGDeviceType> _inputDeviceTypes=new ObservableCollection<SLGDeviceType>();
		private ObservableCollection<InputProgram> _programs=new ObservableCollection<InputProgram>();
		private ObservableCollection<string> _serverNames=new ObservableCollection<string>();
		/// <summary>
		/// Default is the empty string, so WorkingServerName reads as empty until a server is
		/// chosen.
		/// </summary>
		public readonly DependencyProperty WorkingServerNameProperty = DependencyProperty.Register("WorkingServerName", typeof(string), typeof(DeviceManager), new PropertyMetadata(string.Empty));
		public readonly DependencyProperty StateStringProperty = DependencyProperty.Register("StateString", typeof(string), typeof(DeviceManager), new PropertyMetadata(string.Empty));

		/// <summary>
		/// Created once with this object; the state thread and all operations share it.
		/// </summary>
		private SchedulerDesc _schedulerDesc = new SchedulerDesc(true);
		/// <summary>
		/// Graph object the configuration methods act on; BeginConfigure and GetWorkingGraph fetch
		/// it by name, and LoadCurrentConfiguration sets it for a running graph.
		/// </summary>
		private SLGGraph _workingGraph = null;
		/// <summary>
		/// Null until CreateWorkingGraph or a successful GetWorkingGraph sets it; always
		/// "SLMultiplexer{index}_Graph" when set.
		/// </summary>
		private string _workingGraphName = null;

		#endregion
		#region Public methods

		/// <summary>
		/// Does no work; Load must be called separately to restore the saved mux and demux choices.
		/// </summary>
		public DeviceManager()
        {
		}

		/// <summary>
		/// Stores the mux/demux types and names under a per-instance key in HKEY_CURRENT_USER, the
		/// key name ending in App.s_remuxerInd; any failure is swallowed, so nothing reports an
		/// unsaved state.
		/// </summary>
		public void Save()
		{
			try
			{
				// CreateSubKey opens the key if it exists and creates it otherwise.
				using (RegistryKey rk =
                    Registry.CurrentUser.CreateSubKey(string.Format("Software\\BelnoTia\\RemultiplexerSimple\\DeviceManager{0}",App.s_remuxerInd)))
				{
					// The enum is passed as an object that is not an Int32, so
					// RegistryKey.SetValue stores its name text, such as "ASI", which is what Load
					// compares against.
					rk.SetValue("MuxType", _muxType);
					rk.SetValue("DemuxType", _demuxType);
					rk.SetValue(DeviceManager.c_muxNameReg, _muxName);
					rk.SetValue(DeviceManager.c_demuxNameReg, _demuxName);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Reads back what Save wrote; a missing key makes OpenSubKey return null, the first
		/// GetValue then throws, the catch swallows it, and the fields keep their current values.
		/// </summary>
		public void Load()
		{
			try
			{
                using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(string.Format("Software\\BelnoTia\\RemultiplexerSimple\\DeviceManager{0}", App.s_remuxerInd)))
				{
					// Missing values default to "ASI"; any other stored text, e.g. "NET", becomes
					// 1, which is NET.
					_muxType =
						(eMuxDemuxType)((rk.GetValue("MuxType", "ASI").ToString() == "ASI") ? 0 : 1);
					_demuxType =
						(eMuxDemuxType)((rk.GetValue("DemuxType", "ASI").ToString() == "ASI") ? 0 : 1);
					// Missing names default to the empty string, which matches no device display
					// name.
					_muxName = rk.GetValue(DeviceManager.c_muxNameReg, string.Empty).ToString();
					_demuxName = rk.GetValue(DeviceManager.c_demuxNameReg, string.Empty).ToString();
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Starts the polling thread; the event is reset first so that a Set left over from an
		/// earlier StopStateUpdate does not end the new loop after its first pass.
		/// </summary>
		public void StartStateUpdate()
		{
            this._stopStateThreadEvent.Reset();
            _stateThread = new Thread(new ParameterizedThreadStart(DeviceManager.StateThreadStart));
            _stateThread.Start(this);
		}

		/// <summary>
		/// Signals the loop, waits up to s_stateThreadTimeout milliseconds for it to finish, and
		/// aborts the thread if it has not ended by then.
		/// </summary>
		public void StopStateUpdate()
		{
            this._stopStateThreadEvent.Set();
            if (this._stateThread != null)
            {
                if (!this._stateThread.Join(DeviceManager.s_stateThreadTimeout))
                {
                    this._stateThread.Abort();
                }
            }
            _stateThread = null;
		}

		#endregion Public methods

		#region Private methods

        /// <summary>
        /// Thread entry point; the DeviceManager comes in as the start parameter, and a
        /// non-DeviceManager argument makes the thread end at once.
        /// </summary>
        private static void StateThreadStart(object obj)
        {
            DeviceManager devManager = obj as DeviceManager;

            try
            {
                if (devManager != null)
                {
                    // Any exception other than ThreadAbortException ends the polling loop for
                    // good, so IsRun and StateString stop changing until StartStateUpdate runs
                    // again. A caught ThreadAbortException is re-raised by the runtime at the end
                    // of its catch block.
                    devManager.StateThread();
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                string message = ex.Message;
            }
        }

        /// <summary>
        /// Runs the body once, then waits on the stop event for s_stateThreadTimeout ms; WaitOne
        /// returns true when the event is set, which ends the loop. With the default of 1000 the
        /// task state is refreshed about once a second.
        /// </summary>
        private void StateThread()
        {
            do
            {
                // While disconnected or without a working server nothing is written, so IsRun and
                // StateString keep their last values.
                if (_schedulerDesc.Scheduler.IsConnected && !string.IsNullOrEmpty(this.WorkingServerName))
                {
                    // Task list and schedule are refreshed before the lookups below so they
                    // reflect the server's current state.
                    _schedulerDesc.Scheduler.UpdateTaskList();
                    _schedulerDesc.Scheduler.Schedule.Update();
                    SLGServer server = null;
                    _schedulerDesc.Scheduler.GetServer(this.WorkingServerName, out server);
                    if (server != null)
                    {
                        server.UpdateGraphs();
                        SLGGraph graph = null;
                        // WorkingGraphName reads a plain field, so this thread sees whatever name
                        // the UI thread last set.
                        server.GetGraphByName(this.WorkingGraphName, out graph);
                        if (graph != null)
                        {
                            _schedulerDesc.Scheduler.UpdateTaskList();
                            SLGTask task = null;
                            _schedulerDesc.Scheduler.GetTask(this.WorkingGraphName, out task);
                            if (task != null)
                            {
                                // The task counts as running only if it is in the schedule and its
                                // state is SLGTaskState_Running; its state name goes into
                                // StateString.
                                IEnumerator<SLGScheduleTask> scheduleEnums = _schedulerDesc.Scheduler.Schedule.GetTaskEnumerator();
                                if (scheduleEnums != null)
                                {
                                    scheduleEnums.Reset();
                                    bool bFound = false;
                                    while (scheduleEnums.MoveNext())
                                    {
                                        if (scheduleEnums.Current != null && scheduleEnums.Current.Task.Name == task.Name)
                                        {
                                            bFound = true;
                                            IsRun = scheduleEnums.Current.Task.State == SLGTaskState.SLGTaskState_Running;
                                            StateString = scheduleEnums.Current.Task.State.ToString();
                                            break;
                                        }
                                    }
                                    // A task that exists but is not in the schedule reports as
                                    // stopped.
                                    if (!bFound)
                                    {
                                        IsRun = false;
                                        StateString = SLGTaskState.SLGTaskState_Stopped.ToString();
                                    }
                                }
                            }
                            else
                            {
                                // No task with the working graph's name reports as stopped, as
                                // does a missing graph below; a missing server leaves both values
                                // unchanged.
                                IsRun = false;
                                StateString = SLGTaskState.SLGTaskState_Stopped.ToString();
                            }
                        }
                        else
                        {
                            IsRun = false;
                            StateString = SLGTaskState.SLGTaskState_Stopped.ToString();
                        }
                    }
                }
            }
            while (!_stopStateThreadEvent.WaitOne(DeviceManager.s_stateThreadTimeout, false));
        }

		/// <summary>
		/// Shared precondition of almost every server operation: connected scheduler, non-empty
		/// working server name and non-empty working graph name, checked in that order.
		/// </summary>
		private void CheckOperationValidity()
		{
			if(!_schedulerDesc.Scheduler.IsConnected)
			{
				// Only this message comes from StringResources; the other two use the failing
				// expression's text as the message.
				throw new System.InvalidOperationException(StringResources.DeviceManager_NotConnected);
			}
			if(string.IsNullOrEmpty(this.WorkingServerName))
			{
				throw new System.InvalidOperationException("string.IsNullOrEmpty(this.WorkingServerName)");
			}
			if(string.IsNullOrEmpty(this.WorkingGraphName))
			{
				throw new System.InvalidOperationException("string.IsNullOrEmpty(this.WorkingGraphName)");
			}
		}

        /// <summary>
        /// Adds no checks of its own; processing-graph operations need only a connection, a server
        /// and a working graph name, not an open configure session.
        /// </summary>
        private void CheckProcessingGraphConfigurationOperationValidity()
        {
            this.CheckOperationValidity();
        }

		/// <summary>
		/// Configuration of the working graph also needs the cached graph object and an open
		/// configure session from BeginConfigure.
		/// </summary>
		private void CheckConfigurationOperationValidity()
		{
			this.CheckOperationValidity();
			if(_workingGraph==null)
			{
				throw new System.InvalidOperationException("Unable to configure because _workingGraph == null");
			}
			if(!this.IsEditMode)
			{
				throw new System.InvalidOperationException("Unable to configure because graph isn't in configuration mode.");
			}
		}
		
		/// <summary>
		/// Looks the working graph up afresh by name after refreshing the server's graph list;
		/// graph stays null when the server is not found.
		/// </summary>
		private void GetWorkingGraph(out SLGGraph graph)
		{
			graph=null;
			this.CheckOperationValidity();

			SLGServer server;
			_schedulerDesc.Scheduler.GetServer(this.WorkingServerName,out server);
			if(server!=null)
			{
				server.UpdateGraphs();
				server.GetGraphByName(this.WorkingGraphName,out graph);
			}
		}

		/// <summary>
		/// Finds the first Param element anywhere in the document (the XPath "//Param" searches all
		/// descendants) whose ParamID equals guid ignoring case. Returns true on a match even
		/// without a Value attribute, leaving val empty; a null document or no match returns false.
		/// </summary>
		private bool GetParamValueByGUID(XmlDocument xmlDoc,string guid, out string val)
		{
			val=string.Empty;
			if(xmlDoc==null)
			{
				return false;
			}
			XmlNodeList propList=xmlDoc.DocumentElement.SelectNodes("//Param");
			foreach(XmlNode node in propList)
			{
				XmlAttribute att=XmlHelper.GetAttributeByName(node,"ParamID");
				// The comparison ignores case, so "{ed452cd2-...}" matches "{ED452CD2-...}".
				if(att!=null && string.Compare(att.Value,guid,true)==0)
				{
					att=XmlHelper.GetAttributeByName(node,"Value");
					if(att!=null)
					{
						val=att.Value;
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Writes val into the Value attribute of the first Param whose ParamID matches, through
		/// XmlHelper.AppendAttribute; returns false and writes nothing for a null document or no
		/// match. Callers in this class do not check the result.
		/// </summary>
		private bool SetParamValueByGUID(XmlDocument xmlDoc,string guid, string val)
		{
			if(xmlDoc==null)
			{
				return false;
			}
			XmlNodeList propList=xmlDoc.DocumentElement.SelectNodes("//Param");
			foreach(XmlNode node in propList)
			{
				XmlAttribute att=XmlHelper.GetAttributeByName(node,"ParamID");
				if(att!=null && string.Compare(att.Value,guid,true)==0)
				{
					XmlHelper.AppendAttribute(xmlDoc,node,"Value",val);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Copies the demultiplexer's measured data rate into the multiplexer's output data rate
		/// setting of the working graph.
		/// </summary>
		private void SetMuxDataRate()
		{
			SLGInputDevice inputDevice;
			GetDemuxDevice(_workingGraph,out inputDevice);
			
			string devConfig;
			// The statistics text is wrapped in a Config element so that several top-level
			// elements parse as one document.
			inputDevice.GetStatistics(out devConfig);
			
			devConfig=string.Format("<Config>{0}</Config>",devConfig);
			uint inputDataRate=0;
			XmlDocument xmlDoc=new XmlDocument();
			xmlDoc.LoadXml(devConfig);
			// Looks for the direct Statistics child named "Demultiplexer" and, inside it, the item
			// named "Data Rate [stream time]".
			XmlNodeList stNodeList=xmlDoc.DocumentElement.SelectNodes("Statistics");
			foreach(XmlNode node in stNodeList)
			{
				XmlAttribute att=XmlHelper.GetAttributeByName(node,"Name");
				if(att!=null &&	string.Compare(att.Value,"Demultiplexer",true)==0)
				{
					foreach(XmlNode stItemsNode in node.ChildNodes)
					{
						if(string.Compare(XmlHelper.GetAttributeByName(stItemsNode,"Name").Value,"Data Rate [stream time]",true)==0)
						{
							// If no such item exists, inputDataRate stays 0 and 0 is written to
							// the multiplexer below.
							XmlHelper.GetUintAttribute(stItemsNode,"Value",out inputDataRate);
							break;
						}
					}
					break;
				}
			}

			SLGOutputDevice outputDevice;
			GetMuxDevice(_workingGraph,out outputDevice);
			string strDevConfig;
			outputDevice.GetConfiguration(out strDevConfig);
			strDevConfig=string.Format("<Config>{0}</Config>",strDevConfig);
			// The same XmlDocument is reused; LoadXml replaces its whole content with the
			// multiplexer configuration.
			xmlDoc.LoadXml(strDevConfig);
			foreach(XmlNode node in xmlDoc.DocumentElement.ChildNodes)
			{
				XmlAttribute att=XmlHelper.GetAttributeByName(node,"Name");
				if(att!=null && string.Compare(att.Value, "Multiplexer",true)==0)
				{
					foreach(XmlNode itemNode in node.ChildNodes)
					{
						att=XmlHelper.GetAttributeByName(itemNode,"Name");
						// Only the first "Output DataRate" item of the first "Multiplexer" group
						// is set, written as the decimal text of the rate.
						if(att!=null && string.Compare(att.Value,"Output DataRate",true)==0)
						{
							XmlHelper.AppendAttribute(xmlDoc,itemNode,"Value",inputDataRate.ToString());
							outputDevice.SetConfiguration(outputDevice.Name,outputDevice.DeviceType,GetFormattedConfig(
								xmlDoc));
							break;
						}
					}
					break;
				}
			}
		}

		/// <summary>
		/// Reduces a wrapped configuration back to the Settings fragment a device accepts. It keeps
		/// the text from the first "&lt;Settings" to the end of the last "&lt;/Settings&gt;" (11
		/// characters, hence +11), so "&lt;Config&gt;&lt;Settings
		/// a=\"1\"&gt;x&lt;/Settings&gt;&lt;/Config&gt;" becomes "&lt;Settings
		/// a=\"1\"&gt;x&lt;/Settings&gt;". Text without "&lt;Settings" makes Substring throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		private string GetFormattedConfig(XmlDocument xmlDoc)
		{
			string str=XmlHelper.WriteToString(xmlDoc);
			str=str.Substring(str.IndexOf("<Settings"));
			str=str.Substring(0,str.LastIndexOf("</Settings>")+11);
			return str;
		}

        /// <summary>
        /// Checks which processing graphs exist for pid. All three missing gives false; exactly one
        /// of NR and VP present gives false whatever the splicer state; otherwise true, with
        /// bSplicing true when the splicer graph exists. E.g. NR and VP present, no splicer gives
        /// true and false; only the splicer gives true and true.
        /// </summary>
        private bool ContainsProcessingGraphs(uint pid,out bool bSplicing)
        {
            string nrName = string.Format("{0}{1}{2}{3}",
                                DeviceManager._cGraphPrefix,
                                App.s_remuxerInd,
                                DeviceManager._cNRPrefix,
                                pid);
            string vpName = string.Format("{0}{1}{2}{3}",
                                DeviceManager._cGraphPrefix,
                                App.s_remuxerInd,
                                DeviceManager._cVPPrefix,
                                pid);
            string splName = string.Format("{0}{1}{2}{3}",
                                DeviceManager._cGraphPrefix,
                                App.s_remuxerInd,
                                DeviceManager._cSplicerPrefix,
                                pid);

            // bSplicing is false whenever false is returned before the splicer check, including
            // when the server is not found.
            bSplicing = false;
			SLGServer server;
			_schedulerDesc.Scheduler.GetServer(this.WorkingServerName,out server);
			if(server!=null)
			{
                server.UpdateGraphs();
                SLGGraph nrGraph, vpGraph;
                server.GetGraphByName(nrName, out nrGraph);
                server.GetGraphByName(vpName, out vpGraph);

                SLGGraph splGraph;
                server.GetGraphByName(splName, out splGraph);

                if (nrGraph == null && vpGraph == null && splGraph==null)
                {
                    return false;
                }
                else if (nrGraph != null && vpGraph == null || nrGraph == null && vpGraph != null)
                {
                    return false;
                }
                if (splGraph != null)
                {
                    bSplicing = true;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Makes the splicer graph's IP devices match the base graph's per-program devices.
        /// Throughout this class the GUID pair {16A8E6D3…}/{D8202100…} is read from and written to
        /// output devices, and {ED452CD2…}/{756BB21C…} to input devices; copying one pair into the
        /// other is how paired devices are matched.
        /// </summary>
        private void SetSplGraphDefaultConfiguration(uint pid)
        {
            string inputIPAdr = string.Empty;
            uint inputIPPort = 0;
            string outputDeviceName = string.Format("{0}_{1}",
                                         DeviceManager._cOutputDevicePrefix,
                                         pid);
            SLGOutputDevice outputDevice;
            // Device lookups go through CheckOperationValidity, so an unset working server or
            // graph name throws here.
            this.GetOutputDeviceByName(this._workingGraphName, outputDeviceName, out outputDevice);
            string configuration;
            outputDevice.GetConfiguration(out configuration);
            configuration = string.Format("<Config>{0}</Config>", configuration);
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(configuration);
            // The value is read from RemultOutDev_<pid> of the working graph; it is written into
            // the splicer's input device below.
            this.GetParamValueByGUID(xmlDoc, "{16A8E6D3-6A4A-4b26-8677-125BC1EFF983}", out inputIPAdr);
            string valueStr;
            if (this.GetParamValueByGUID(xmlDoc, "{D8202100-0F52-49a7-A033-14E4F1BB896A}", out valueStr))
            {
                // uint.TryParse sets inputIPPort to 0 when the text is not a valid number, e.g. an
                // empty Value.
                uint.TryParse(valueStr, out inputIPPort);
            }
            string outputIPAdr = string.Empty;
            uint outputIPPort = 0;
            string inputDeviceName = string.Format("{0}_{1}",
                                         DeviceManager._cInputDevicePrefix,
                                         pid);
            SLGInputDevice inputDevice;
            this.GetInputDeviceByName(this._workingGraphName, inputDeviceName, out inputDevice);
            inputDevice.GetConfiguration(out configuration);
            configuration = string.Format("<Config>{0}</Config>", configuration);
            xmlDoc.LoadXml(configuration);
            // The values of RemultInDev_<pid> are read here and written into the splicer's output
            // device below.
            this.GetParamValueByGUID(xmlDoc, "{ED452CD2-D540-4555-B58E-9F2AF67BA21C}", out outputIPAdr);
            if (this.GetParamValueByGUID(xmlDoc, "{756BB21C-4732-4eb5-99B6-35D67E95073A}", out valueStr))
            {
                uint.TryParse(valueStr, out outputIPPort);
            }
            
            string splGraphName = string.Format("{0}{1}{2}{3}",
                                    DeviceManager._cGraphPrefix,
                                    App.s_remuxerInd,
                                    DeviceManager._cSplicerPrefix,
                                    pid);
            SLGServer server;
            this._schedulerDesc.Scheduler.GetServer(this.WorkingServerName, out server);
            if (server != null)
            {
                server.UpdateGraphs();
                SLGGraph splGraph;
                server.GetGraphByName(splGraphName, out splGraph);
                if (splGraph != null)
                {
                    // If the splicer graph cannot enter configuration, nothing is changed and no
                    // error is reported.
                    int hr = splGraph.BeginConfigure();
                    if (hr == HR.S_OK)
                    {
                        try
                        {
                            string inputDeviceConfiguration;
                            SLGInputDevice splInputDevice;
                            this.GetInputDeviceByName(splGraphName, "Input: IP", out splInputDevice);
                            splInputDevice.GetConfiguration(out inputDeviceConfiguration);
                            inputDeviceConfiguration = string.Format("<Config>{0}</Config>", inputDeviceConfiguration);
                            xmlDoc.LoadXml(inputDeviceConfiguration);
                            // The values taken from the base output device go under the
                            // input-device GUID pair of the splicer's "Input: IP" device.
                            this.SetParamValueByGUID(xmlDoc, "{ED452CD2-D540-4555-B58E-9F2AF67BA21C}", inputIPAdr);
                            this.SetParamValueByGUID(xmlDoc, "{756BB21C-4732-4eb5-99B6-35D67E95073A}", inputIPPort.ToString());

                            // For each Settings child named "Interface", the Value of its first
                            // child that has a non-empty Value is copied onto the Interface node
                            // itself. A configuration without a Settings element makes this throw,
                            // and the catch discards the session.
                            XmlNode settingsNode = XmlHelper.GetFirtsElementByName(xmlDoc.DocumentElement.ChildNodes, "Settings");
                            foreach (XmlNode node in settingsNode.ChildNodes)
                            {
                                XmlAttribute nameAtt = XmlHelper.GetAttributeByName(node, "Name");
                                if (nameAtt != null && string.Compare(nameAtt.Value, "Interface", true) == 0)
                                {
                                    foreach (XmlNode childNode in node.ChildNodes)
                                    {
                                        XmlAttribute att = XmlHelper.GetAttributeByName(childNode, "Value");
                                        if (att != null && !string.IsNullOrEmpty(att.Value))
                                        {
                                            XmlHelper.AppendAttribute(xmlDoc, node, "Value", att.Value);
                                            break;
                                        }

                                    }
                                }
                            }
                            // The reduced Settings fragment is written back to the device.
                            splInputDevice.SetConfiguration(splInputDevice.Name, splInputDevice.DeviceType, this.GetFormattedConfig(
                                xmlDoc));

                            string outputDeviceConfiguration;
                            SLGOutputDevice splOutputDevice;
                            this.GetOutputDeviceByName(splGraphName, "Output: IP", out splOutputDevice);
                            splOutputDevice.GetConfiguration(out outputDeviceConfiguration);
                            outputDeviceConfiguration = string.Format("<Config>{0}</Config>", outputDeviceConfiguration);
                            xmlDoc.LoadXml(outputDeviceConfiguration);
                            // The values taken from the base input device go under the
                            // output-device GUID pair of the splicer's "Output: IP" device.
                            this.SetParamValueByGUID(xmlDoc, "{16A8E6D3-6A4A-4b26-8677-125BC1EFF983}", outputIPAdr);
                            this.SetParamValueByGUID(xmlDoc, "{D8202100-0F52-49a7-A033-14E4F1BB896A}", outputIPPort.ToString());


                            // Same Interface copy as for the input device above.
                            XmlNode outputSettingsNode = XmlHelper.GetFirtsElementByName(xmlDoc.DocumentElement.ChildNodes, "Settings");
                            foreach (XmlNode node in outputSettingsNode.ChildNodes)
                            {
                                XmlAttribute nameAtt = XmlHelper.GetAttributeByName(node, "Name");
                                if (nameAtt != null && string.Compare(nameAtt.Value, "Interface", true) == 0)
                                {
                                    foreach (XmlNode childNode in node.ChildNodes)
                                    {
                                        XmlAttribute att = XmlHelper.GetAttributeByName(childNode, "Value");
                                        if (att != null && !string.IsNullOrEmpty(att.Value))
                                        {
                                            XmlHelper.AppendAttribute(xmlDoc, node, "Value", att.Value);
                                            break;
                                        }

                                    }
                                }
                            }
                            splOutputDevice.SetConfiguration(splOutputDevice.Name, splOutputDevice.DeviceType, this.GetFormattedConfig(
                                xmlDoc));

                            // Commits all changes; any exception above reaches the catch, which
                            // ends the session without saving.
                            splGraph.EndConfigure(true);
                        }
                        catch 
                        {
                            splGraph.EndConfigure(false);
                        }
                    }
                }

            }

        }

        /// <summary>
        /// Sets up an existing NR graph for pid. Its "Input: IP" device gets the values of the
        /// working graph's RemultOutDev_&lt;pid&gt;, and its "NR" output device gets the NR graph's
        /// own name and the pid. Does nothing if the server or graph is missing or configuration
        /// cannot begin.
        /// </summary>
        private void SetNRGraphDefaultConfiguration(uint pid)
        {
            string inputIPAdr=string.Empty;
            uint inputIPPort=0;
            string outputDeviceName = string.Format("{0}_{1}",
                                         DeviceManager._cOutputDevicePrefix,
                                         pid);
            SLGOutputDevice outputDevice;
            this.GetOutputDeviceByName(this._workingGraphName,outputDeviceName, out outputDevice);
            string configuration;
            outputDevice.GetConfiguration(out configuration);
            configuration = string.Format("<Config>{0}</Config>", configuration);
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(configuration);
            // The values read here from the base output device are written below into the NR input
            // device under the input-device GUID pair.
            this.GetParamValueByGUID(xmlDoc, "{16A8E6D3-6A4A-4b26-8677-125BC1EFF983}",out inputIPAdr );
            string valueStr;
            if (this.GetParamValueByGUID(xmlDoc, "{D8202100-0F52-49a7-A033-14E4F1BB896A}", out valueStr))
            {
                uint.TryParse(valueStr, out inputIPPort);
            }
            string nrGraphName=string.Format("{0}{1}{2}{3}",
                                    DeviceManager._cGraphPrefix,
                                    App.s_remuxerInd,
                                    DeviceManager._cNRPrefix,
                                    pid);
            SLGServer server;
            this._schedulerDesc.Scheduler.GetServer(this.WorkingServerName, out server);
            if (server != null)
            {
                server.UpdateGraphs();
                SLGGraph nrGraph;
                server.GetGraphByName(nrGraphName, out nrGraph);
                if (nrGraph != null)
                {
                    int hr = nrGraph.BeginConfigure();
                    if (hr == HR.S_OK)
                    {
                        try
                        {
                            string nrInputDeviceConfiguration;
                            SLGInputDevice nrInputDevice;
                            this.GetInputDeviceByName(nrGraphName, "Input: IP", out nrInputDevice);
                            nrInputDevice.GetConfiguration(out nrInputDeviceConfiguration);
                            nrInputDeviceConfiguration = string.Format("<Config>{0}</Config>", nrInputDeviceConfiguration);
                            xmlDoc.LoadXml(nrInputDeviceConfiguration);
                            this.SetParamValueByGUID(xmlDoc,"{ED452CD2-D540-4555-B58E-9F2AF67BA21C}",inputIPAdr);
                            this.SetParamValueByGUID(xmlDoc, "{756BB21C-4732-4eb5-99B6-35D67E95073A}", inputIPPort.ToString());

                            // Same Interface copy as in SetSplGraphDefaultConfiguration.
                            XmlNode settingsNode=XmlHelper.GetFirtsElementByName(xmlDoc.DocumentElement.ChildNodes,"Settings");
                            foreach (XmlNode node in settingsNode.ChildNodes)
                            {
                                XmlAttribute nameAtt = XmlHelper.GetAttributeByName(node, "Name");
                                if (nameAtt != null && string.Compare(nameAtt.Value, "Interface", true) == 0)
                                {
                                    foreach (XmlNode childNode in node.ChildNodes)
                                    {
                                        XmlAttribute att = XmlHelper.GetAttributeByName(childNode, "Value");
                                        if (att != null && !string.IsNullOrEmpty(att.Value))
                                        {
											XmlHelper.AppendAttribute(xmlDoc,node,"Value",att.Value);
											break;
                                        }

                                    }
                                }
                            }
                            nrInputDevice.SetConfiguration(nrInputDevice.Name, nrInputDevice.DeviceType, this.GetFormattedConfig(
                                xmlDoc));

                            string nrOutputDeviceConfiguration;
                            SLGOutputDevice nrOutputDevice;
                            this.GetOutputDeviceByName(nrGraphName, "NR", out nrOutputDevice);
                            nrOutputDevice.GetConfiguration(out nrOutputDeviceConfiguration);
                            nrOutputDeviceConfiguration = string.Format("<Config>{0}</Config>", nrOutputDeviceConfiguration);
                            xmlDoc.LoadXml(nrOutputDeviceConfiguration);
							// The NR device gets the graph name, e.g. "SLMultiplexer1_NR_5", and
							// below the pid as text, each under its own parameter ID.
							this.SetParamValueByGUID(xmlDoc,"{078E7344-F6BE-4b04-A2D7-BF3135FBE8BC}",string.Format("{0}{1}{2}{3}",
								DeviceManager._cGraphPrefix,
								App.s_remuxerInd,
								DeviceManager._cNRPrefix,
								pid));
							this.SetParamValueByGUID(xmlDoc,"{E5AA3C6D-3734-4bc9-AC8A-30C77117D9DD}",pid.ToString());
                            nrOutputDevice.SetConfiguration(nrOutputDevice.Name, nrOutputDevice.DeviceType, this.GetFormattedConfig(
                                xmlDoc));

                            // Commits; any exception in the steps above discards them instead.
                            nrGraph.EndConfigure(true);
                        }
                        catch
                        {
                            nrGraph.EndConfigure(false);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Sets up an existing VP graph for pid. Its "Output: IP" device gets the values of the
        /// working graph's RemultInDev_&lt;pid&gt;, and its Videoprocessor input device gets the
        /// subtitle count, audio count and pid under three parameter IDs.
        /// </summary>
        private void SetVPGraphDefaultConfiguration(uint pid,int subtitleStreamsCount,int audioStreamsCount)
        {
            string outputIPAdr = string.Empty;
            uint outputIPPort = 0;
            string inputDeviceName = string.Format("{0}_{1}",
                                         DeviceManager._cInputDevicePrefix,
                                         pid);
            SLGInputDevice inputDevice;
            this.GetInputDeviceByName(this._workingGraphName, inputDeviceName, out inputDevice);
            string configuration;
            inputDevice.GetConfiguration(out configuration);
            configuration = string.Format("<Config>{0}</Config>", configuration);
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(configuration);
            // The input-device GUID pair of the base input device is read here and written below
            // under the output-device pair of the VP output.
            this.GetParamValueByGUID(xmlDoc, "{ED452CD2-D540-4555-B58E-9F2AF67BA21C}", out outputIPAdr);
            string valueStr;
            if (this.GetParamValueByGUID(xmlDoc, "{756BB21C-4732-4eb5-99B6-35D67E95073A}", out valueStr))
            {
                uint.TryParse(valueStr, out outputIPPort);
            }
            string vpGraphName = string.Format("{0}{1}{2}{3}",
                                    DeviceManager._cGraphPrefix,
                                    App.s_remuxerInd,
                                    DeviceManager._cVPPrefix,
                                    pid);
            SLGServer server;
            this._schedulerDesc.Scheduler.GetServer(this.WorkingServerName, out server);
            if (server != null)
            {
                server.UpdateGraphs();
                SLGGraph vpGraph;
                server.GetGraphByName(vpGraphName, out vpGraph);
                if (vpGraph != null)
                {
                    int hr = vpGraph.BeginConfigure();
                    if (hr == HR.S_OK)
                    {
                        try
                        {
                            string vpOutputDeviceConfiguration;
                            SLGOutputDevice vpOutputDevice;
                            this.GetOutputDeviceByName(vpGraphName, "Output: IP", out vpOutputDevice);
                            vpOutputDevice.GetConfiguration(out vpOutputDeviceConfiguration);
                            vpOutputDeviceConfiguration = string.Format("<Config>{0}</Config>", vpOutputDeviceConfiguration);
                            xmlDoc.LoadXml(vpOutputDeviceConfiguration);
                            this.SetParamValueByGUID(xmlDoc, "{16A8E6D3-6A4A-4b26-8677-125BC1EFF983}",outputIPAdr);
                            this.SetParamValueByGUID(xmlDoc, "{D8202100-0F52-49a7-A033-14E4F1BB896A}", outputIPPort.ToString());

                            // Same Interface copy as in SetSplGraphDefaultConfiguration.
                            XmlNode settingsNode = XmlHelper.GetFirtsElementByName(xmlDoc.DocumentElement.ChildNodes, "Settings");
                            foreach (XmlNode node in settingsNode.ChildNodes)
                            {
                                XmlAttribute nameAtt = XmlHelper.GetAttributeByName(node, "Name");
                                if (nameAtt != null && string.Compare(nameAtt.Value, "Interface", true) == 0)
                                {
                                    foreach (XmlNode childNode in node.ChildNodes)
                                    {
                                        XmlAttribute att = XmlHelper.GetAttributeByName(childNode, "Value");
                                        if (att != null && !string.IsNullOrEmpty(att.Value))
                                        {
											XmlHelper.AppendAttribute(xmlDoc,node,"Value",att.Value);
											break;
                                        }

                                    }
                                }
                            }
                            vpOutputDevice.SetConfiguration(vpOutputDevice.Name, vpOutputDevice.DeviceType, this.GetFormattedConfig(
                                xmlDoc));

                            string vpInputDeviceConfiguration;
                            SLGInputDevice vpInputDevice;
                            this.GetInputDeviceByName(vpGraphName,DeviceManager._cInputVideoprocessorName, out vpInputDevice);
                            vpInputDevice.GetConfiguration(out vpInputDeviceConfiguration);
                            vpInputDeviceConfiguration = string.Format("<Config>{0}</Config>", vpInputDeviceConfiguration);
                            xmlDoc.LoadXml(vpInputDeviceConfiguration);
                            // Counts are written as decimal text, e.g. 2 subtitle and 3 audio
                            // streams give "2" and "3".
                            this.SetParamValueByGUID(xmlDoc,"{EE07181F-CE67-4b2d-B41A-1B111C75022B}",subtitleStreamsCount.ToString());
                            this.SetParamValueByGUID(xmlDoc, "{4A572754-614D-4764-809C-9038D8A6891D}", audioStreamsCount.ToString());
                            this.SetParamValueByGUID(xmlDoc, "{6FFC0311-4509-41c3-A475-4C3A5303C5C2}", pid.ToString());
                            vpInputDevice.SetConfiguration(vpInputDevice.Name, vpInputDevice.DeviceType, this.GetFormattedConfig(
                                xmlDoc));

                            vpGraph.EndConfigure(true);
                        }
                        catch
                        {
                            vpGraph.EndConfigure(false);
                        }
                    }

                }

            }

        }

        /// <summary>
        /// Creates the splicer graph for pid from SplicerGraphTemplate.xml when it does not yet
        /// exist. The template gets one Stream node per non-subtitle substream of the matching
        /// demuxed program; the graph is loaded, its output program mapped, and
        /// SetSplGraphDefaultConfiguration matches its IP devices to the base graph.
        /// </summary>
        private void CreateSplGraphInternal(uint pid)
        {
            List<uint> outputPids = null;
            List<int> streamInfos=null;
            List<string> streamLangs=null;
            int audioStreamsCount = 0;
            uint outputProgramPid = 0;

            string splGraphName = string.Format("{0}{1}{2}{3}",
                                            DeviceManager._cGraphPrefix,
                                            App.s_remuxerInd,
                                            DeviceManager._cSplicerPrefix,
                                            pid);
            string exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            SLGServer server;
            this._schedulerDesc.Scheduler.GetServer(this.WorkingServerName, out server);
            if (server != null)
            {
                server.UpdateGraphs();
                SLGGraph splGraph;
                server.GetGraphByName(splGraphName, out splGraph);
                // An existing splicer graph is left as it is; nothing here updates it.
                if (splGraph == null)
                {
                    SLGGraphTemplate splGraphTemplate = new SLGGraphTemplate();
                    int hr = splGraphTemplate.Load(string.Format("{0}\\{1}", exePath, DeviceManager.c_SplicerGraphTemplateFileName));
                    if (hr == HR.S_OK)
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(splGraphTemplate.Configuration);
                        XmlNode graphNode = XmlHelper.GetFirtsElementByName(xmlDoc.ChildNodes, "Graph");
                        // The root Graph element is renamed so the loaded graph gets the
                        // per-instance, per-pid name.
                        XmlHelper.AppendAttribute(xmlDoc, graphNode, "Name", splGraphName);

                        // get demuxed streams
                        IEnumerator<SLGProgram> progEnums = this._workingGraph.GetProgramsEnumerator();
                        SLGInputDevice inDev;
                        this.GetDemuxDevice(this._workingGraph, out inDev);
                        progEnums.Reset();
                        while (progEnums.MoveNext())
                        {
                            SLGProgram program = progEnums.Current;
                            // Picks the program fed by the demultiplexer whose Index equals pid;
                            // only the first stream of that program is examined.
                            if (program.InputDevice.Name == inDev.Name && program.Index == pid)
                            {
                                IEnumerator<SLGStream> streamEnums = program.GetStreamsEnumerator();
                                streamEnums.Reset();
                                outputPids = new List<uint>();
                                streamInfos = new List<int>();
                                streamLangs = new List<string>();
                                // A program without streams leaves empty lists and
                                // outputProgramPid at 0.
                                if (!streamEnums.MoveNext())
                                {
                                    break;
                                }
                                IEnumerator<SLGSubstream> substreamEnums = streamEnums.Current.GetSubstreamsEnumerator();
                                while (substreamEnums.MoveNext())
                                {
                                    // StreamInfo & 0xFF00 keeps bits 8 to 15; substreams whose
                                    // masked value equals either subtitle type are left out, the
                                    // rest are recorded in parallel lists.
                                    if ((substreamEnums.Current.StreamInfo & 0xFF00) != (int)StreamInfo.StreamType_Subtitle1
                                        && (substreamEnums.Current.StreamInfo & 0xFF00) != (int)StreamInfo.StreamType_Subtitle2)
                                    {
                                        outputPids.Add(substreamEnums.Current.PID);
                                        streamInfos.Add(substreamEnums.Current.StreamInfo);
                                        streamLangs.Add(substreamEnums.Current.Language);
                                    }
                                }
                                // The first stream's PID becomes the output program PID passed to
                                // SetConfiguration below.
                                outputProgramPid = streamEnums.Current.PID;
                                break;
                            }
                        }
                        // The template must contain Graph/InputDevice/Program; otherwise a null
                        // node makes the following lookup throw NullReferenceException.
                        XmlNode devsNode = XmlHelper.GetFirtsElementByName(graphNode.ChildNodes, "InputDevice");
                        XmlNode progNode = XmlHelper.GetFirtsElementByName(devsNode.ChildNodes, "Program");
                        XmlNode outputDevicesNode = XmlHelper.GetFirtsElementByName(progNode.ChildNodes, "OutputDevice");
                        // create streams
                        for (int i = 0; outputPids != null && i < outputPids.Count; i++)
                        {
                            if ((streamInfos[i] & 0xFF00) != (int)StreamInfo.StreamType_Subtitle1
                                       && (streamInfos[i] & 0xFF00) != (int)StreamInfo.StreamType_Subtitle2)
                            {
                                XmlNode streamNode = progNode.AppendChild(xmlDoc.CreateElement("Stream"));
                                XmlHelper.AppendAttribute(xmlDoc, streamNode, "PID", outputPids[i].ToString());
                                // Types are chosen by exact StreamInfo value: SCTE35, then Video1
                                // or Video2 as "Video", and every other value as "Audio".
                                if (streamInfos[i] == (int)StreamInfo.StreamType_Scte35)
                                {
                                    XmlHelper.AppendAttribute(xmlDoc, streamNode, "Type", "SCTE35");
                                }
                                else
                                {
                                    XmlHelper.AppendAttribute(xmlDoc, streamNode, "Type", (streamInfos[i] == (int)StreamInfo.StreamType_Video1
									                                                   	|| streamInfos[i] == (int)StreamInfo.StreamType_Video2) ? "Video" : "Audio");
                                }
                                XmlHelper.AppendAttribute(xmlDoc, streamNode, "Language", streamLangs[i]);
								// Each added stream is marked with Use="1".
								XmlHelper.AppendAttribute(xmlDoc, streamNode, "Use", "1");
                            }

                            if (streamInfos != null)
                            {
                                // Audio streams are counted by exact StreamInfo values EAC3,
                                // Audio1 and Audio2.
                                if (streamInfos[i] == (int)StreamInfo.StreamType_EAC3
                                    || streamInfos[i] == (int)StreamInfo.StreamType_Audio1
                                    || streamInfos[i] == (int)StreamInfo.StreamType_Audio2)
                                {
                                    audioStreamsCount++;
                                }
                            }
                        }
                        // The pid becomes the Number attribute of the template's Program element.
                        XmlHelper.AppendAttribute(xmlDoc, progNode, "Number", pid.ToString());
                        // A failed load throws with the graph name; nothing created so far needs
                        // undoing because the graph does not exist.
                        hr = server.LoadGraph(XmlHelper.WriteToString(xmlDoc), out splGraph);
                        if (hr != HR.S_OK)
                        {
                            throw new System.InvalidOperationException(string.Format(StringResources.DeviceManager_Graph_UnableToCreateProcessing, splGraphName));
                        }
                        
						// configure
                        splGraph.Update();
                        hr = splGraph.BeginConfigure();
						SLGOutputProgram outputProgram;
                        if (hr == HR.S_OK)
                        {
                            try
                            {
                                // Walks the first input device, its first input program and its
                                // first splicer; if any of them is missing the session is
                                // committed without changes.
                                IEnumerator<SLGInputDevice> inputDevEnums = splGraph.GetInputDevicesEnumerator();
                                if (inputDevEnums.MoveNext())
                                {
                                    SLGInputDevice inputDevice = inputDevEnums.Current;
                                    IEnumerator<SLGInputProgram> inputProgEnums = inputDevice.GetInputProgramsEnumerator();
                                    if (inputProgEnums.MoveNext())
                                    {
                                        SLGInputProgram inputProg = inputProgEnums.Current;
                                        IEnumerator<SLGSplicer> splicerEnums = inputProg.GetSplicersEnumerator();
                                        if (splicerEnums.MoveNext())
                                        {
											string splConfStr;
                                            splicerEnums.Current.GetConfiguration(out splConfStr);
											splConfStr=string.Format("<Config>{0}</Config>",splConfStr);
											XmlDocument splConfXmlDoc=new XmlDocument();
											splConfXmlDoc.LoadXml(splConfStr);
											// The splicer's own configuration is read and wrapped,
											// and its first Param in Settings is addressed with
											// the pid value.
											XmlNode settingsNode=XmlHelper.GetFirtsElementByName(splConfXmlDoc.DocumentElement.ChildNodes,"Settings");
											if(settingsNode!=null)
											{
												XmlNode paramNode=XmlHelper.GetFirtsElementByName(settingsNode.ChildNodes,"Param");
												if(paramNode!=null)
												{
													XmlHelper.AppendAttribute(xmlDoc,paramNode,"Value",pid.ToString());
													splicerEnums.Current.SetConfiguration(GetFormattedConfig(splConfXmlDoc));
												}
											}
                                            // The output program maps the input program's stream
                                            // PIDs (outPids) to the source PIDs collected above
                                            // (outputPids), and each non-video stream takes the
                                            // language at the same position in streamLangs.
                                            IEnumerator<SLGOutputProgram> outputProgEnums = splicerEnums.Current.GetOutputProgramsEnumerator();
                                            if (outputProgEnums.MoveNext())
                                            {
                                                outputProgram = outputProgEnums.Current;
                                                IEnumerator<SLGStream> streamEnums = inputProg.GetStreamsEnumerator();
                                                List<uint> outPids = new List<uint>();
                                                int curStream = 0;
                                                while (streamEnums.MoveNext())
                                                {
                                                    SLGStream curOutStream = streamEnums.Current;
                                                    outPids.Add(curOutStream.PID);
                                                    // If no program matched earlier, streamInfos is null
                                                    // and this check throws, which the catch turns into
                                                    // a discarded session.
                                                    if (curStream < streamInfos.Count
                                                        && streamInfos[curStream] != (int)StreamInfo.StreamType_Video1
                                                        && streamInfos[curStream] != (int)StreamInfo.StreamType_Video2)
                                                    {
                                                        curOutStream.Language = (string)streamLangs[curStream];
                                                    }
                                                    curStream++;
                                                }
                                                // The output program is named "Program{pid}" and
                                                // numbered pid; e.g. pid 5 gives "Program5".
                                                outputProgram.SetConfiguration(string.Format("Program{0}", pid), pid, outputProgramPid, outPids.ToArray(), outputPids.ToArray());
                                            }
                                        }
                                    }
                                }
                                splGraph.EndConfigure(true);
                                // Runs after EndConfigure because SetSplGraphDefaultConfiguration
                                // opens its own configure session on the same graph.
                                this.SetSplGraphDefaultConfiguration(pid);
                            }
                            catch
                            {
                                splGraph.EndConfigure(false);
                            }
                        }
                    }
                    else
                    {
                        // A missing or unreadable template is reported in a message box instead of
                        // an exception, and no graph is created.
                        MessageBox.Show(
                            string.Format("Unable to load graph template from file '{0}'",DeviceManager.c_SplicerGraphTemplateFileName), 
                            "RemultiplexerSimple", MessageBoxButton.OK, MessageBoxImage.Error);
 
                    }
                }

            }

        }
        
        /// <summary>
        /// Creates the NR graph for pid from NRGraphTemplate.xml and returns, through the out
        /// lists, the source stream data CreateVPGraphInternal needs. The lists stay null and
        /// counts 0 when the server is missing, the NR graph already exists, the template fails to
        /// load or no program matches, which makes CreateVPGraphInternal return without creating
        /// anything.
        /// </summary>
        private void CreateNRGraphInternal(uint pid, 
                                                out List<uint> pids, 
                                                out List<int> streamInfos, 
                                                out List<string> streamLangs,
												out int subtitleStreamsCount,
												out int audioStreamsCount,
                                                out uint outputProgramPid,
                                                out List<string> streamEncoderConfigs)
        {
            pids = null;
            streamInfos = null;
            streamLangs = null;
            streamEncoderConfigs = null;
            subtitleStreamsCount = 0;
            audioStreamsCount = 0;
            outputProgramPid = 0;
            
            string nrGraphName = string.Format("{0}{1}{2}{3}",
                                            DeviceManager._cGraphPrefix,
                                            App.s_remuxerInd,
                                            DeviceManager._cNRPrefix,
                                            pid);
            string exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            SLGServer server;
            this._schedulerDesc.Scheduler.GetServer(this.WorkingServerName, out server);
            if (server != null)
            {
                server.UpdateGraphs();
                SLGGraph nrGraph;
                server.GetGraphByName(nrGraphName, out nrGraph);
                if (nrGraph == null)
                {
                    SLGGraphTemplate nrGraphTemplate = new SLGGraphTemplate();
                    int hr = nrGraphTemplate.Load(string.Format("{0}\\{1}", exePath, DeviceManager.c_NRGraphTemplateFileName));
                    if (hr == HR.S_OK)
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(nrGraphTemplate.Configuration);
                        XmlNode graphNode = XmlHelper.GetFirtsElementByName(xmlDoc.ChildNodes, "Graph");
                        XmlHelper.AppendAttribute(xmlDoc, graphNode, "Name", nrGraphName);

                        // get subtitle streams
                        IEnumerator<SLGProgram> progEnums = this._workingGraph.GetProgramsEnumerator();
                        SLGInputDevice inDev;
                        this.GetDemuxDevice(this._workingGraph, out inDev);
                        progEnums.Reset();
                        while (progEnums.MoveNext())
                        {
                            SLGProgram program = progEnums.Current;
                            // Same program match as for the splicer: fed by the demultiplexer and
                            // Index equal to pid, first stream only.
                            if (program.InputDevice.Name == inDev.Name && program.Index==pid)
                            {
                                IEnumerator<SLGStream> streamEnums = program.GetStreamsEnumerator();
                                streamEnums.Reset();
                                pids = new List<uint>();
                                streamInfos = new List<int>();
                                streamLangs = new List<string>();
								streamEncoderConfigs=new List<string>();
                                if (!streamEnums.MoveNext())
                                {
                                    break;
                                }
                                IEnumerator<SLGSubstream> substreamEnums = streamEnums.Current.GetSubstreamsEnumerator();
                                while (substreamEnums.MoveNext())
                                {
                                    // Only the second subtitle type is left out here; substreams
                                    // of the first subtitle type are kept and become "Subtitles"
                                    // streams.
                                    if ((substreamEnums.Current.StreamInfo & 0xFF00) != (int)StreamInfo.StreamType_Subtitle2)
                                    {
                                        pids.Add(substreamEnums.Current.PID);
                                        streamInfos.Add(substreamEnums.Current.StreamInfo);
                                        streamLangs.Add(substreamEnums.Current.Language);
										// An empty entry is appended when no encoder config is
										// present, so the indices of streamEncoderConfigs match
										// streamInfos.
										if(!string.IsNullOrEmpty(substreamEnums.Current.EncodeConfig))
										{
											string concEncFormatCfg=substreamEnums.Current.EncodeConfig;
											// "<Settings>" has 10 characters, so +10 starts right
											// after the opening tag and the second Substring stops
											// before the last closing tag, keeping only the inner
											// content.
											concEncFormatCfg=concEncFormatCfg.Substring(concEncFormatCfg.IndexOf("<Settings>")+10);
											concEncFormatCfg=concEncFormatCfg.Substring(0,concEncFormatCfg.LastIndexOf("</Settings>"));
											streamEncoderConfigs.Add(concEncFormatCfg);
										}
										else
										{
											streamEncoderConfigs.Add(string.Empty);
										}
                                    }
                                }
                                outputProgramPid = streamEnums.Current.PID;
                                break;
                            }
                        }
                        XmlNode devsNode=XmlHelper.GetFirtsElementByName(graphNode.ChildNodes,"InputDevice");
                        XmlNode progNode=XmlHelper.GetFirtsElementByName(devsNode.ChildNodes,"Program");
                        // The template must contain Graph/InputDevice/Program, as for the splicer
                        // graph.
                        XmlNode outputDevicesNode=XmlHelper.GetFirtsElementByName(progNode.ChildNodes,"OutputDevice");
                        // create streams
                        for (int i = 0; pids != null && i < pids.Count; i++)
                        {
                            if ((streamInfos[i] & 0xFF00) != (int)StreamInfo.StreamType_Subtitle2)
                            {
                                XmlNode streamNode = progNode.AppendChild(xmlDoc.CreateElement("Stream"));
                                XmlHelper.AppendAttribute(xmlDoc, streamNode, "PID", pids[i].ToString());
                                // Masked type equal to the first subtitle type gives "Subtitles";
                                // otherwise Video1 or Video2 gives "Video" and anything else
                                // "Audio".
                                if ((streamInfos[i] & 0xFF00) == (int)StreamInfo.StreamType_Subtitle1)
                                {
                                    XmlHelper.AppendAttribute(xmlDoc, streamNode, "Type", "Subtitles");
                                }
                                else
                                {
                                    XmlHelper.AppendAttribute(xmlDoc, streamNode, "Type", (streamInfos[i] == (int)StreamInfo.StreamType_Video1
									                                                   	|| streamInfos[i] == (int)StreamInfo.StreamType_Video2) ? "Video" : "Audio");
                                }
                                XmlHelper.AppendAttribute(xmlDoc, streamNode, "Language", streamLangs[i]);
								XmlHelper.AppendAttribute(xmlDoc, streamNode, "Use", "1");
                            }

                            // Subtitles are counted by the masked type and audio by exact
                            // StreamInfo values; e.g. one video, two Audio1 and one subtitle
                            // substream give subtitleStreamsCount 1 and audioStreamsCount 2.
                            if (streamInfos != null && (streamInfos[i] & 0xFF00) == (int)StreamInfo.StreamType_Subtitle1)
                            {
                                subtitleStreamsCount++;
                            }
                            if (streamInfos != null)
                            {
                                if (streamInfos[i] == (int)StreamInfo.StreamType_EAC3
                                    || streamInfos[i] == (int)StreamInfo.StreamType_Audio1
                                    || streamInfos[i] == (int)StreamInfo.StreamType_Audio2)
                                {
                                    audioStreamsCount++;
                                }
                            }

                        }
                        XmlHelper.AppendAttribute(xmlDoc, progNode, "Number", pid.ToString());
                        // A failed load throws; the out values filled so far are still returned to
                        // nobody, since the exception leaves CreateProcessingGraphs.
                        hr = server.LoadGraph(XmlHelper.WriteToString(xmlDoc), out nrGraph);
                        if (hr != HR.S_OK)
                        {
                            throw new System.InvalidOperationException(string.Format(StringResources.DeviceManager_Graph_UnableToCreateProcessing, nrGraphName));
                        }

                        nrGraph.Update();
                        // Device defaults are applied in their own configure session opened by
                        // SetNRGraphDefaultConfiguration.
                        this.SetNRGraphDefaultConfiguration(pid);
                    }
                    else
                    {
                        MessageBox.Show(
                            string.Format("Unable to load graph template from file '{0}'", DeviceManager.c_NRGraphTemplateFileName),
                            "RemultiplexerSimple", MessageBoxButton.OK,MessageBoxImage.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the VP graph for pid from VPGraphTemplate.xml using the stream data
        /// CreateNRGraphInternal gathered. It sets languages on template audio streams, adds extra
        /// audio and subtitle streams, chooses encoder types from the first audio and video
        /// streams, maps the output program, and finally applies SetVPGraphDefaultConfiguration.
        /// </summary>
        private void CreateVPGraphInternal(uint pid, 
                                                        List<uint> outputPids, 
                                                        List<int> streamInfos, 
                                                        List<string> streamLangs, 
                                                        int subtitleStreamsCount, 
														int audioStreamsCount,
                                                        uint outputProgramPid,
                                                        List<string> streamEncoderConfigs)
        {
            // Null lists mean CreateNRGraphInternal created nothing, so no VP graph is made
            // either.
            if (outputPids == null || streamInfos == null || streamLangs == null)
            {
                return;
            }
            string vpGraphName = string.Format("{0}{1}{2}{3}",
                                            DeviceManager._cGraphPrefix,
                                            App.s_remuxerInd,
                                            DeviceManager._cVPPrefix,
                                            pid);
            string exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

			SLGServer server;
			this._schedulerDesc.Scheduler.GetServer(this.WorkingServerName,out server);
			if(server!=null)
			{
                server.UpdateGraphs();
                server.UpdateEncodersTypes();
                // Refreshes the server's encoder types; the loop only walks them.
                IEnumerator<SLGEncoderType> encTypeEnums=server.GetEncodersTypesEnumenator();
                while(encTypeEnums.MoveNext())
                {
                    SLGEncoderType encType=encTypeEnums.Current;
                }
				SLGGraph vpGraph;
				server.GetGraphByName(vpGraphName,out vpGraph);
                // An existing VP graph is left unchanged.
                if (vpGraph == null)
                {
                    SLGGraphTemplate vpGraphTemplate = new SLGGraphTemplate();
                    int hr = vpGraphTemplate.Load(string.Format("{0}\\{1}", exePath, DeviceManager.c_VPGraphTemplateFileName));
                    if (hr == HR.S_OK)
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(vpGraphTemplate.Configuration);
                        XmlNode graphNode = XmlHelper.GetFirtsElementByName(xmlDoc.ChildNodes, "Graph");
                        XmlHelper.AppendAttribute(xmlDoc, graphNode, "Name", vpGraphName);
                        // The XPath is evaluated from the document node, so the template's root
                        // must be Graph.
                        XmlNode programNode = xmlDoc.SelectSingleNode("Graph/InputDevice/Program");
                        if (programNode != null)
                        {
                            XmlNodeList streamNodes = programNode.SelectNodes("Stream");
                            int nextLang = 0;
                            // Template streams whose Type is "Audio" take the language at the same
                            // position in streamLangs; nextLang advances for every template
                            // stream, audio or not.
                            foreach (XmlNode streamNode in streamNodes)
                            {
                                if (string.Compare(XmlHelper.GetAttributeByName(streamNode, "Type").Value, "Audio", true) == 0)
                                {
                                    XmlHelper.AppendAttribute(xmlDoc, streamNode, "Language", streamLangs[nextLang]);
                                }
                                nextLang++;
                            }

                            // audio streams
                            for (int i = 0; i < audioStreamsCount - 1; i++)
                            {
                                XmlNode streamNode = programNode.AppendChild(xmlDoc.CreateElement("Stream"));
                                XmlHelper.AppendAttribute(xmlDoc, streamNode, "PID", string.Format("{0}", DeviceManager.c_AudioPIDBase + i));
								XmlHelper.AppendAttribute(xmlDoc,streamNode,"Use","1");
                                XmlHelper.AppendAttribute(xmlDoc, streamNode, "Type", "Audio");
                                // The language index nextLang moves forward by one per extra
                                // audio stream.
                                XmlHelper.AppendAttribute(xmlDoc, streamNode, "Language", streamLangs[nextLang]);
                                nextLang++;
                            }

                            // sub streams
                            for (int i = 0; i < subtitleStreamsCount; i++)
                            {
                                XmlNode streamNode = programNode.AppendChild(xmlDoc.CreateElement("Stream"));
                                XmlHelper.AppendAttribute(xmlDoc, streamNode, "PID", string.Format("{0}", DeviceManager.c_SubtitlePIDBase + i));
								XmlHelper.AppendAttribute(xmlDoc,streamNode,"Use","1");
								XmlHelper.AppendAttribute(xmlDoc, streamNode, "Type", "Subtitles");
                                XmlHelper.AppendAttribute(xmlDoc, streamNode, "Language", streamLangs[nextLang + i]);
                            }
                        }



                        // A failed load throws with the graph name.
                        hr = server.LoadGraph(XmlHelper.WriteToString(xmlDoc), out vpGraph);
                        if (hr != HR.S_OK)
                        {
                            throw new System.InvalidOperationException(string.Format(StringResources.DeviceManager_Graph_UnableToCreateProcessing, vpGraphName));
                        }

                        vpGraph.Update();



                        // configure

                        hr = vpGraph.BeginConfigure();
                        if (hr == HR.S_OK)
                        {
                            try
                            {

                                IEnumerator<SLGInputDevice> inputDevEnums = vpGraph.GetInputDevicesEnumerator();
                                if (inputDevEnums.MoveNext())
                                {
                                    SLGInputDevice inputDevice = inputDevEnums.Current;
                                    IEnumerator<SLGInputProgram> inputProgEnums = inputDevice.GetInputProgramsEnumerator();
                                    if (inputProgEnums.MoveNext())
                                    {
                                        SLGInputProgram inputProg = inputProgEnums.Current;
                                        // Only the first encoder of the first input program of the
                                        // first input device is configured.
                                        IEnumerator<SLGEncoder> encEnums = inputProg.GetEncodersEnumerator();
                                        if (encEnums.MoveNext())
                                        {
                                            SLGEncoder vpEncoder = encEnums.Current;
											SLGEncoderType videoType=null;
											SLGEncoderPreset videoPreset=null;
											SLGEncoderType audioType=null;
											SLGEncoderPreset audioPreset=null;
											int videoStreamInd=0;
											int audioStreamInd=0;
                                            // Scans the source streams once; the first
                                            // Audio1/Audio2 stream selects the "MPEG1" encoder
                                            // type, an earlier EAC3 selects "AAC"; the first
                                            // Video1 stream selects "MPEG2" and Video2 selects
                                            // "AVC". The index of each chosen stream is kept to
                                            // pick its encoder configuration.
                                            for (int i = 0; i < streamInfos.Count; i++)
                                            {
                                                int si = (int)streamInfos[i];
												if (audioType == null)
												{
													if (si == (int)StreamInfo.StreamType_Audio1
														|| si == (int)StreamInfo.StreamType_Audio2)
                                                    {
														audioType = server.GetEncoderTypeById("MPEG1");
														audioStreamInd=i;
													}
													else if (si == (int)StreamInfo.StreamType_EAC3)
													{
														audioType = server.GetEncoderTypeById("AAC");
														audioStreamInd=i;
													}
												}
												if (videoType == null)
												{
													if (si == (int)StreamInfo.StreamType_Video1)
													{
														videoType = server.GetEncoderTypeById("MPEG2");
														videoStreamInd=i;
													}
													else if (si == (int)StreamInfo.StreamType_Video2)
													{
														videoType = server.GetEncoderTypeById("AVC");
														videoStreamInd=i;
													}
												}
                                            }
											// The encoder is set only when both a video and an
											// audio type were found; presets are passed as null.
											if(videoType!=null && audioType!=null)
											{
												try
												{
													// streamEncoderConfigs is index-aligned with
													// streamInfos, so the chosen streams' captured
													// configurations are used; an empty entry falls back
													// to the type's default configuration.
													string videoCfgStr=streamEncoderConfigs[videoStreamInd];
													string audioCfgStr=streamEncoderConfigs[audioStreamInd];
													if(string.IsNullOrEmpty(videoCfgStr))
													{
														videoCfgStr=videoType.Configuration;
													}
													if(string.IsNullOrEmpty(audioCfgStr))
													{
														audioCfgStr=audioType.Configuration;
													}
													vpEncoder.SetConfiguration(videoType,videoPreset,videoCfgStr,audioType,
														audioPreset,audioCfgStr);
												}
												catch
												{
													// If anything above throws, such as an index past
													// the end of streamEncoderConfigs, the encoder is
													// set again with both types' default configurations.
													vpEncoder.SetConfiguration(videoType,videoPreset,videoType.Configuration,audioType,
														audioPreset,audioType.Configuration);
												}
											}
                                            // Same output program mapping as for the splicer:
                                            // input program stream PIDs to source PIDs, languages
                                            // copied to non-video streams by position, named
                                            // "Program{pid}".
                                            IEnumerator<SLGOutputProgram> outputProgEnums = encEnums.Current.GetOutputProgramsEnumerator();
                                            if (outputProgEnums.MoveNext())
                                            {
                                                SLGOutputProgram outputProg = outputProgEnums.Current;
                                                IEnumerator<SLGStream> streamEnums = inputProg.GetStreamsEnumerator();
                                                List<uint> outPids = new List<uint>();
                                                int curStream = 0;
                                                while (streamEnums.MoveNext())
                                                {
                                                    SLGStream curOutStream = streamEnums.Current;
                                                    outPids.Add(curOutStream.PID);
                                                    if (curStream < streamInfos.Count
                                                        && streamInfos[curStream] != (int)StreamInfo.StreamType_Video1
                                                        && streamInfos[curStream] != (int)StreamInfo.StreamType_Video2)
                                                    {
                                                        curOutStream.Language = (string)streamLangs[curStream];
                                                    }
                                                    curStream++;
                                                }
                                                outputProg.SetConfiguration(string.Format("Program{0}", pid), pid, outputProgramPid, outPids.ToArray(), outputPids.ToArray());
                                            }
                                        }
                                    }
                                }
                                vpGraph.EndConfigure(true);
                            }
                            catch
                            {
                                vpGraph.EndConfigure(false);
                            }
							// Runs after the session ends, whether it was committed or discarded,
							// since SetVPGraphDefaultConfiguration opens a session of its own.
							this.SetVPGraphDefaultConfiguration(pid,subtitleStreamsCount,audioStreamsCount);
                        }
                    }
                    else
                    {
                        MessageBox.Show(
                            string.Format("Unable to load graph template from file '{0}'", DeviceManager.c_VPGraphTemplateFileName),
                            "RemultiplexerSimple", MessageBoxButton.OK, MessageBoxImage.Error);

                    }
                }
            }
        }
        #endregion 


        /// <summary>
        /// Creates the processing graphs for pid: NR then VP when not splicing, the splicer graph
        /// otherwise. The NR graph must be created first because its out values feed
        /// CreateVPGraphInternal.
        /// </summary>
        public void CreateProcessingGraphs(bool bSplicing,uint pid)
        {
            this.CheckProcessingGraphConfigurationOperationValidity();
            if (!bSplicing)
            {
                // non splicing remultiplexing, create NR and VP graphs
                string nrGraphName = string.Format("{0}{1}{2}{3}",
                                                DeviceManager._cGraphPrefix,
                                                App.s_remuxerInd,
                                                DeviceManager._cNRPrefix,
                                                pid);
                string vpGraphName = string.Format("{0}{1}{2}{3}",
                                                DeviceManager._cGraphPrefix,
                                                App.s_remuxerInd,
                                                DeviceManager._cVPPrefix,
                                                pid);
                List<uint> outputPids;
                List<int> streamInfos;
                List<string> streamLangs;
                int subtitleStreamsCount;
                int audioStreamsCount;
                uint outputProgramPid;
                List<string> streamEncoderConfigs;
                this.CreateNRGraphInternal(pid, out outputPids, out streamInfos, out streamLangs, out subtitleStreamsCount, out audioStreamsCount, out outputProgramPid, out streamEncoderConfigs);
                this.CreateVPGraphInternal(pid, outputPids, streamInfos, streamLangs, subtitleStreamsCount, audioStreamsCount, outputProgramPid, streamEncoderConfigs);
            }
            else
            {
                // splicing remultiplexing, create SPL graph
                this.CreateSplGraphInternal(pid);
            }

        }
        /// <summary>
        /// Deletes all three possible processing graphs of pid whatever mode was used; names with
        /// no graph are passed to DeleteGraph too and its result is not checked.
        /// </summary>
        public void DeleteProcessingGraphs(uint pid)
        {
            this.CheckProcessingGraphConfigurationOperationValidity();

            string nrGraphName = string.Format("{0}{1}{2}{3}",
                                            DeviceManager._cGraphPrefix,
											App.s_remuxerInd,
                                            DeviceManager._cNRPrefix,
                                            pid);
            string vpGraphName = string.Format("{0}{1}{2}{3}",
                                            DeviceManager._cGraphPrefix,
											App.s_remuxerInd,
                                            DeviceManager._cVPPrefix,
                                            pid);

            string splGraphName = string.Format("{0}{1}{2}{3}",
                                            DeviceManager._cGraphPrefix,
                                            App.s_remuxerInd,
                                            DeviceManager._cSplicerPrefix,
                                            pid);
			SLGServer server;
			this._schedulerDesc.Scheduler.GetServer(this.WorkingServerName,out server);
			if(server!=null)
			{
                server.UpdateGraphs();
                server.DeleteGraph(nrGraphName);
                server.DeleteGraph(vpGraphName);
                server.DeleteGraph(splGraphName);
            }
		}

        /// <summary>
        /// Creates a task named after an existing graph and adds that graph to it; does nothing if
        /// the graph is missing or the task already exists. If AddGraph fails the new task is
        /// deleted again before the exception is thrown.
        /// </summary>
        private void CreateProcessingTaskInternal(
            SLGServer server,
            string taskName)
        {
            if (server == null || string.IsNullOrEmpty(taskName))
            {
                return;
            }
            SLGGraph graph;
            server.GetGraphByName(taskName, out graph);
            if (graph != null)
            {
                 _schedulerDesc.Scheduler.UpdateTaskList();
                  SLGTask task;
                 _schedulerDesc.Scheduler.GetTask(taskName, out task);
                 if (task == null)
                 {
                     _schedulerDesc.Scheduler.CreateTask(taskName, out task);
                     if (task != null)
                     {
                         int hr = task.AddGraph(graph);
                         if (hr != HR.S_OK)
                         {
                             _schedulerDesc.Scheduler.DeleteTask(taskName);
                             throw new InvalidOperationException("CreateProcessingTask");
                         }
                     }
                 }
            }
        }

        /// <summary>
        /// Creates the tasks for pid's processing graphs: NR and VP when not splicing, the splicer
        /// otherwise; missing graphs are skipped.
        /// </summary>
        public void CreateProcessingTask(bool bSplicing,uint pid)
        {
            this.CheckProcessingGraphConfigurationOperationValidity();


            string nrGraphName = string.Format("{0}{1}{2}{3}",
                                DeviceManager._cGraphPrefix,
                                App.s_remuxerInd,
                                DeviceManager._cNRPrefix,
                                pid);
            string vpGraphName = string.Format("{0}{1}{2}{3}",
                                DeviceManager._cGraphPrefix,
                                App.s_remuxerInd,
                                DeviceManager._cVPPrefix,
                                pid);

            string splGraphName = string.Format("{0}{1}{2}{3}",
                                DeviceManager._cGraphPrefix,
                                App.s_remuxerInd,
                                DeviceManager._cSplicerPrefix,
                                pid);

            SLGServer server;
            this._schedulerDesc.Scheduler.GetServer(this.WorkingServerName, out server);
            if (server != null)
            {
                server.UpdateGraphs();
                if (!bSplicing)
                {
                    this.CreateProcessingTaskInternal(server, nrGraphName);
                    this.CreateProcessingTaskInternal(server, vpGraphName);
                }
                else
                {
                    this.CreateProcessingTaskInternal(server, splGraphName);
                }
            }

        }
  
        /// <summary>
        /// Stops and deletes the task for graphName when that graph exists. StopProcessingTask
        /// stops all three of pid's tasks on each call, so one DeleteProcessingTask stops them up
        /// to three times.
        /// </summary>
        private void DeleteProcessingTaskInternal(
            SLGServer server,
            uint pid, 
            string graphName)
        {
            if (server == null || string.IsNullOrEmpty(graphName))
            {
                return;
            }
            SLGGraph graph;
            server.GetGraphByName(graphName, out graph);
            if (graph != null)
            {
                this._schedulerDesc.Scheduler.UpdateTaskList();
                this.StopProcessingTask(pid);
                this._schedulerDesc.Scheduler.DeleteTask(graphName);
            }
        }


        /// <summary>
        /// Removes all three possible processing tasks of pid; the graphs themselves are kept.
        /// </summary>
        public void DeleteProcessingTask(uint pid)
        {
            this.CheckOperationValidity();

            string nrGraphName = string.Format("{0}{1}{2}{3}",
                                DeviceManager._cGraphPrefix,
                                App.s_remuxerInd,
                                DeviceManager._cNRPrefix,
                                pid);
            string vpGraphName = string.Format("{0}{1}{2}{3}",
                                DeviceManager._cGraphPrefix,
                                App.s_remuxerInd,
                                DeviceManager._cVPPrefix,
                                pid);

            string splGraphName = string.Format("{0}{1}{2}{3}",
                                DeviceManager._cGraphPrefix,
                                App.s_remuxerInd,
                                DeviceManager._cSplicerPrefix,
                                pid);
            SLGServer server;
            this._schedulerDesc.Scheduler.GetServer(this.WorkingServerName, out server);
            if (server != null)
            {
                server.UpdateGraphs();
                this.DeleteProcessingTaskInternal(server, pid,nrGraphName);
                this.DeleteProcessingTaskInternal(server,pid, vpGraphName);
                this.DeleteProcessingTaskInternal(server,pid, splGraphName);
            }
        }

        /// <summary>
        /// True when name starts with this instance's graph prefix followed by a processing prefix.
        /// </summary>
        private bool IsOwnProcessingName(string name)
        {
            // Matches names such as "SLMultiplexer1_NR_5" for instance 1; instance 12's
            // "SLMultiplexer12_NR_5" does not match, because the suffix must follow
            // "SLMultiplexer1" directly. The working graph "SLMultiplexer1_Graph" matches none of
            // the suffixes.
            string ownPrefix = string.Format("{0}{1}", DeviceManager._cGraphPrefix, App.s_remuxerInd);
            return name.StartsWith(ownPrefix + DeviceManager._cNRPrefix)
                || name.StartsWith(ownPrefix + DeviceManager._cVPPrefix)
                || name.StartsWith(ownPrefix + DeviceManager._cSplicerPrefix);
        }

        /// <summary>
        /// Deletes every processing graph of this remuxer instance on the server.
        /// </summary>
        public void DeleteAllProcessingGraphs()
        {
            // Same checks as CheckOperationValidity minus the working graph name, so this works
            // before any working graph exists, as LoadGraph needs.
            if (!this._schedulerDesc.Scheduler.IsConnected)
            {
                throw new System.InvalidOperationException(StringResources.DeviceManager_NotConnected);
            }
            if (string.IsNullOrEmpty(this.WorkingServerName))
            {
                throw new System.InvalidOperationException("string.IsNullOrEmpty(this.WorkingServerName)");
            }
            SLGServer server;
            this._schedulerDesc.Scheduler.GetServer(this.WorkingServerName, out server);
            if (server != null)
            {
                server.UpdateGraphs();
                IEnumerator<SLGGraph> graphEnums = server.GetGraphsEnumerator();
                // Names are collected first and deleted afterwards, so the server's graph
                // collection is not changed while it is being enumerated.
                List<string> deleteList = new List<string>();
                while (graphEnums.MoveNext())
                {
                    // Names are matched by this instance's processing prefixes.
                    if (this.IsOwnProcessingName(graphEnums.Current.Name))
                    {
                        deleteList.Add(graphEnums.Current.Name);
                    }
                }
                foreach (string gName in deleteList)
                {
                    server.DeleteGraph(gName);
                }

            }
        }

        /// <summary>
        /// Stops and deletes every processing task of this remuxer instance.
        /// </summary>
        public void DeleteAllProcessingTasks()
        {
            // Each matching task is removed from the schedule before it is deleted.
            if (!this._schedulerDesc.Scheduler.IsConnected)
            {
                throw new System.InvalidOperationException(StringResources.DeviceManager_NotConnected);
            }
            if (string.IsNullOrEmpty(this.WorkingServerName))
            {
                throw new System.InvalidOperationException("string.IsNullOrEmpty(this.WorkingServerName)");
            }
            List<string> deleteList=new List<string>();
            this._schedulerDesc.Scheduler.UpdateTaskList();
            IEnumerator<SLGTask> taskEnums = this._schedulerDesc.Scheduler.GetTasksEnumerator();
            while (taskEnums.MoveNext())
            {
                // Names are matched by this instance's processing prefixes.
                if (this.IsOwnProcessingName(taskEnums.Current.Name))
                {
                    deleteList.Add(taskEnums.Current.Name);
                }
            }
            // Deleting happens after enumeration ends, as with the graphs.
            foreach (string tName in deleteList)
            {
                this.StopTaskInternal(tName);
                this._schedulerDesc.Scheduler.DeleteTask(tName);
            }
        }

        /// <summary>
        /// Schedules every processing task of this remuxer instance on the scheduler.
        /// </summary>
        public void StartAllProcessingTasks()
        {
            // Adds every matching task to the schedule; tasks already scheduled are left as they
            // are by StartTaskInternal.
            if (!this._schedulerDesc.Scheduler.IsConnected)
            {
                throw new System.InvalidOperationException(StringResources.DeviceManager_NotConnected);
            }
            if (string.IsNullOrEmpty(this.WorkingServerName))
            {
                throw new System.InvalidOperationException("string.IsNullOrEmpty(this.WorkingServerName)");
            }
            List<string> taskList = new List<string>();
            this._schedulerDesc.Scheduler.UpdateTaskList();
            IEnumerator<SLGTask> taskEnums = this._schedulerDesc.Scheduler.GetTasksEnumerator();
            while (taskEnums.MoveNext())
            {
                // Names are matched by this instance's processing prefixes.
                if (this.IsOwnProcessingName(taskEnums.Current.Name))
                {
                    taskList.Add(taskEnums.Current.Name);
                }
            }
            foreach (string tName in taskList)
            {
                this.StartTaskInternal(tName);
            }


        }

        /// <summary>
        /// Stops every processing task of this remuxer instance on the scheduler.
        /// </summary>
        public void StopAllProcessingTasks()
        {
            // Removes every matching task from the schedule without deleting it.
            if (!this._schedulerDesc.Scheduler.IsConnected)
            {
                throw new System.InvalidOperationException(StringResources.DeviceManager_NotConnected);
            }
            if (string.IsNullOrEmpty(this.WorkingServerName))
            {
                throw new System.InvalidOperationException("string.IsNullOrEmpty(this.WorkingServerName)");
            }
            List<string> taskList = new List<string>();
            this._schedulerDesc.Scheduler.UpdateTaskList();
            IEnumerator<SLGTask> taskEnums = this._schedulerDesc.Scheduler.GetTasksEnumerator();
            while (taskEnums.MoveNext())
            {
                // Names are matched by this instance's processing prefixes.
                if (this.IsOwnProcessingName(taskEnums.Current.Name))
                {
                    taskList.Add(taskEnums.Current.Name);
                }
            }
            foreach (string tName in taskList)
            {
                this.StopTaskInternal(tName);
            }
        }

        
        /// <summary>
        /// Tries to start all three of pid's tasks; names without a graph are skipped, but a graph
        /// whose task is missing makes StartTaskInternal throw.
        /// </summary>
        public void StartProcessingTask(uint pid)
        {
            string nrGraphName = string.Format("{0}{1}{2}{3}",
                                DeviceManager._cGraphPrefix,
                                App.s_remuxerInd,
                                DeviceManager._cNRPrefix,
                                pid);
            string vpGraphName = string.Format("{0}{1}{2}{3}",
                                DeviceManager._cGraphPrefix,
                                App.s_remuxerInd,
                                DeviceManager._cVPPrefix,
                                pid);

            string splGraphName = string.Format("{0}{1}{2}{3}",
                                DeviceManager._cGraphPrefix,
                                App.s_remuxerInd,
                                DeviceManager._cSplicerPrefix,
                                pid);
            this.StartTaskInternal(nrGraphName);
            this.StartTaskInternal(vpGraphName);
            this.StartTaskInternal(splGraphName);
        }
        
        /// <summary>
        /// Tries to stop all three of pid's tasks; missing graphs, tasks or schedule entries are
        /// skipped silently.
        /// </summary>
        public void StopProcessingTask(uint pid)
        {
            string nrGraphName = string.Format("{0}{1}{2}{3}",
                                DeviceManager._cGraphPrefix,
                                App.s_remuxerInd,
                                DeviceManager._cNRPrefix,
                                pid);
            string vpGraphName = string.Format("{0}{1}{2}{3}",
                                DeviceManager._cGraphPrefix,
                                App.s_remuxerInd,
                                DeviceManager._cVPPrefix,
                                pid);

            string splGraphName = string.Format("{0}{1}{2}{3}",
                                DeviceManager._cGraphPrefix,
                                App.s_remuxerInd,
                                DeviceManager._cSplicerPrefix,
                                pid);
            this.StopTaskInternal(nrGraphName);
            this.StopTaskInternal(vpGraphName);
            this.StopTaskInternal(splGraphName);
        }

        /// <summary>
        /// Switches pid to the indirect route: adds RemultInDev_&lt;pid&gt; and
        /// RemultOutDev_&lt;pid&gt; to the working graph, each through a dialog, then connects them
        /// to the multiplexer and demultiplexer. Returns false on a cancelled dialog, a missing
        /// device type or a failed connection. Requires an open configure session.
        /// </summary>
        public bool AddInputProgramDevices(uint pid)
        {
			this.CheckConfigurationOperationValidity();
            string inputDevName = string.Format("{0}_{1}",
										DeviceManager._cInputDevicePrefix,
										pid);
			string outputDevName = string.Format("{0}_{1}",
										DeviceManager._cOutputDevicePrefix,
										pid);
            InputProgram program = null;
            // The matching InputProgram, if any, seeds the dialogs with its cached device
            // configurations; program stays null when no entry has this Pid.
            foreach (InputProgram prog in _programs)
            {
                if (prog.Pid == pid)
                {
                    program = prog;
                    break;
                }
            }

			if(!this.AddInputProgramInputDevice(inputDevName,program))
			{
				return false;
            }
			if(!this.AddInputProgramOutputDevice(outputDevName,program))
			{
				return false;
            }

			try
			{
                // The input side is connected before the output side; an exception from either,
                // e.g. a program with no streams, gives false.
                this.ConnectInputProgramInputDevice(pid);
                this.ConnectInputProgramOutputDevice(pid);
            }
            catch
            {
                return false;
            }
			
			// Device configurations are cached on the program only when one of them is still
			// empty, so configurations already cached are kept.
			if(program!=null)
			{
				if(string.IsNullOrEmpty(program.InputDeviceConfig) 
                    || string.IsNullOrEmpty(program.OutputDeviceConfig))
                {
                    string inDevConf;
                    string outDevConf;
                    this.GetInputProgramDevicesConfig(pid,out inDevConf,out outDevConf);
					program.InputDeviceConfig=inDevConf;
					program.OutputDeviceConfig=outDevConf;
                }
            }			
			return true;
        }

        /// <summary>
        /// Undoes the indirect route of pid: removes the per-program devices that exist, then the
        /// demultiplexer's input program for pid. Requires an open configure session.
        /// </summary>
        public void RemoveInputProgramDevices(uint pid)
        {
			this.CheckConfigurationOperationValidity();

			string inputDeviceName=string.Format("{0}_{1}",
										DeviceManager._cInputDevicePrefix,
										pid);
			SLGInputDevice inputDevice;
			this.GetInputDeviceByName(this._workingGraphName,inputDeviceName,out inputDevice);

			string outputDeviceName=string.Format("{0}_{1}",
										DeviceManager._cOutputDevicePrefix,
										pid);
			SLGOutputDevice outputDevice;
			this.GetOutputDeviceByName(this._workingGraphName,outputDeviceName,out outputDevice);

            if (inputDevice != null)
            {
                _workingGraph.RemoveInputDevice(inputDevice);
            }
            if (outputDevice != null)
            {
                _workingGraph.RemoveOutputDevice(outputDevice);
            }
			this.RemoveInputProgram(pid);
        }

        /// <summary>
        /// Removes the demultiplexer's input program whose Index equals pid; a missing
        /// demultiplexer throws and a missing program is ignored.
        /// </summary>
        public void RemoveInputProgram(uint pid)
        {
			this.CheckConfigurationOperationValidity();

			SLGInputDevice demuxDevice;
			this.GetDemuxDevice(_workingGraph,out demuxDevice);
			if(demuxDevice==null)
            {
                throw new InvalidOperationException();
            }

			IEnumerator<SLGInputProgram> progsEnums=demuxDevice.GetInputProgramsEnumerator();
			if(progsEnums==null)
			{
				throw new NullReferenceException();
			}

			SLGInputProgram program=null;
			progsEnums.Reset();
			while(progsEnums.MoveNext())
			{
				if(progsEnums.Current!=null && progsEnums.Current.Index==pid)
				{
					program=progsEnums.Current;
					break;
				}
			}
			if(program!=null)
			{
			    demuxDevice.RemoveInputProgram(program);
			}
        }


        /// <summary>
        /// Walks the user through the splicer graph's "Input: IP" device, its "Output: IP" device
        /// and its splicer, then saves the three configurations and matches the base graph's
        /// per-program devices to them. Returns false on cancel, on a missing graph or on any
        /// failed step; the out strings hold the edited device configurations.
        /// </summary>
        public bool ConfigureProcessingSplGraph(uint pid,out string inputDeviceConfiguration,out string outputDeviceConfiguration)
        {
            inputDeviceConfiguration =string.Empty;
            outputDeviceConfiguration =string.Empty;

            string graphName = string.Format("{0}{1}{2}{3}",
                                DeviceManager._cGraphPrefix,
                                App.s_remuxerInd,
                                DeviceManager._cSplicerPrefix,
                                pid);
            SLGServer server;
			this._schedulerDesc.Scheduler.GetServer(this.WorkingServerName,out server);
			if(server!=null)
			{
				server.UpdateGraphs();
				SLGGraph graph;
				server.GetGraphByName(graphName,out graph);
                if (graph == null)
                {
                    return false;
                }
				server.UpdateSplicers();
				graph.Update();
				int hr=graph.BeginConfigure();
				if(hr==HR.S_OK)
				{
					try
					{
                        string splicerDefaultStr = string.Empty;
                        // The server's splicer configuration is passed to ConfigureSplicer as the
                        // dialog's default.
                        graph.Server.GetSplicerConfiguration(out splicerDefaultStr);
						
						// input device
						SLGInputDevice inputDevice;
						SLGOutputDevice outputDevice;
						string splicerConfigStr=string.Empty;
						SLGSplicer splicer=null;
						bool bDone=false;
						// Wizard loop: a false result from the input dialog aborts; a false result
						// from the output dialog repeats the input step; a false result from
						// ConfigureSplicer repeats the output step. Edited texts are carried over
						// in the ref strings, so each dialog reopens with the last edits.
						do
						{
							if(!this.ConfigureNRVPGraphInputDevice(graph,"Input: IP",out inputDevice,ref inputDeviceConfiguration))
							{
								graph.EndConfigure(false);
								return false;
							}
							do
							{
								if(!this.ConfigureNRVPGraphOutputDevice(graph,"Output: IP",out outputDevice,ref outputDeviceConfiguration))
								{
									bDone=false;
									break;
                                }
                                bDone = true;
							}
							while(!ConfigureSplicer(inputDevice,out splicer,ref splicerConfigStr,splicerDefaultStr));
						}
						while(!bDone);
						// The base RemultInDev_<pid> takes the values of the splicer's output
						// device and RemultOutDev_<pid> those of its input device, copying between
						// the two GUID pairs.
						this.AutoConfigureBaseGraphInputDevice(pid,outputDeviceConfiguration);
						this.AutoConfigureBaseGraphOutputDevice(pid,inputDeviceConfiguration);
						// The configurations are applied only after all dialogs finish; any failed
						// SetConfiguration discards the whole session.
						if(inputDevice==null || inputDevice.SetConfiguration(inputDevice.Name,inputDevice.DeviceType,
							inputDeviceConfiguration)!=HR.S_OK)
						{
							graph.EndConfigure(false);
							return false;
						}
						if(outputDevice==null || outputDevice.SetConfiguration(outputDevice.Name,outputDevice.DeviceType,
						    outputDeviceConfiguration)!=HR.S_OK)
						{
							graph.EndConfigure(false);
							return false;
						}
                        if (splicer == null || splicer.SetConfiguration(splicerConfigStr) != HR.S_OK)
                        {
                            graph.EndConfigure(false);
                            return false;
                        }
                        graph.EndConfigure(true);
                        return true;
                    }
					catch
					{
						graph.EndConfigure(false);
					}
				}
			}
            return false;
        }

        /// <summary>
        /// Shows the dialog for the first splicer of the input device's first input program. The
        /// text starts from splicerConfiguration, or from the splicer's current configuration when
        /// that is empty. A DialogResult of true returns false, which ConfigureProcessingSplGraph
        /// treats as going back to the output device; any other result returns true. Returns true
        /// without a dialog when there is no program or splicer.
        /// </summary>
        private bool ConfigureSplicer(
            SLGInputDevice inputDevice,
            out SLGSplicer splicer, 
            ref string splicerConfiguration,
            string splicerDefaultConfiguration)
        {
            splicer = null;
            IEnumerator<SLGInputProgram> inputProgEnums = inputDevice.GetInputProgramsEnumerator();
            if (inputProgEnums.MoveNext())
            {
                SLGInputProgram inputProg = inputProgEnums.Current;
                IEnumerator<SLGSplicer> splicerEnums = inputProg.GetSplicersEnumerator();
                if (splicerEnums.MoveNext())
                {
                    splicer = splicerEnums.Current;
                    splicer.UpdateConfiguration();
                    string confStr = string.Empty; 
                    if (string.IsNullOrEmpty(splicerConfiguration))
                    {
                        confStr = splicer.Configuration;
                    }
                    else 
                    {
                        confStr = splicerConfiguration;
                    }
                    // splicerDefaultConfiguration is a by-value parameter, so this fallback
                    // affects only the dialog below.
                    if (string.IsNullOrEmpty(splicerDefaultConfiguration))
                    {
                        splicerDefaultConfiguration = confStr;
                    }

                    PropertiesWindow propsWindow = new PropertiesWindow(confStr,
                        splicerDefaultConfiguration, false, true);
                    propsWindow.Title = "Splicer";
                    propsWindow.Owner = Application.Current.MainWindow;
                    bool? bRes = propsWindow.ShowDialog();
                    if (bRes.HasValue && bRes.Value)
                    {
                        // The dialog's text is kept in either case, so a repeated step starts from
                        // the last edits.
                        splicerConfiguration = propsWindow.Configuration;
                        return false;
                    }
                    else
                    {
                        splicerConfiguration = propsWindow.Configuration;
                        return true;
                    }

                }
            }
            return true;
        }

        /// <summary>
        /// Shows the video and then the audio dialog for the first encoder of the input device's
        /// first input program. A DialogResult of true on the video dialog returns false, which the
        /// caller treats as going back to the output device. The audio dialog repeats the pair
        /// unless its DialogResult is false; then true is returned. No encoder also returns true.
        /// </summary>
        private bool ConfigureVPEncoderVideo(
            SLGInputDevice inputDevice,
            out SLGEncoder encoder, 
            ref string videoConfiguration, 
            ref  string audioConfiguration
            )
        {
            encoder = null;
            IEnumerator<SLGInputProgram> inputProgEnums = inputDevice.GetInputProgramsEnumerator();
            if (inputProgEnums.MoveNext())
            {
                SLGInputProgram inputProg = inputProgEnums.Current;
                IEnumerator<SLGEncoder> encEnums = inputProg.GetEncodersEnumerator();
                if (encEnums.MoveNext())
                {
                    encoder = encEnums.Current;
                    encoder.UpdateConfiguration();
                    bool bDone=true;
                    do
                    {
                        string tmpStr = string.Empty; 
                        if (string.IsNullOrEmpty(videoConfiguration))
                        {
                            tmpStr = encoder.VideoConfiguration;
                        }
                        else 
                        {
                            tmpStr = videoConfiguration;
                        }
                        // The encoder video type's configuration is offered as the dialog's
                        // default.
                        PropertiesWindow propsWindow = new PropertiesWindow(tmpStr,
                            encoder.VideoType.Configuration, false, true);
                        propsWindow.Title = "Encoder video";
                        propsWindow.Owner = Application.Current.MainWindow;
                        bool? bRes = propsWindow.ShowDialog();
                        if (bRes.HasValue && bRes.Value)
                        {
                            videoConfiguration = propsWindow.Configuration;
                            return false;
                        }
                        else
                        {
                            videoConfiguration = propsWindow.Configuration;
                        }
                        tmpStr = string.Empty;
                        if (string.IsNullOrEmpty(audioConfiguration))
                        {
                            tmpStr = encoder.AudioConfiguration;
                        }
                        else 
                        {
                            tmpStr = audioConfiguration;
                        }
                        propsWindow = new PropertiesWindow(tmpStr,
                            encoder.AudioType.Configuration, false, true);
                        propsWindow.Title = "Encoder audio";
                        propsWindow.Owner = Application.Current.MainWindow;
                        bRes = propsWindow.ShowDialog();
                        // A null or true result repeats from the video dialog; only false ends the
                        // loop.
                        if (!bRes.HasValue || bRes.Value)
                        {
                            bDone = false;
                        }
                        else
                        {
                            bDone = true;
                        }
                        audioConfiguration = propsWindow.Configuration;
                    }
                    while (!bDone);
                    
                    return true;
                }
            }
            return true;
        }

        /// <summary>
        /// Walks the user through the VP graph's Videoprocessor input device, its "Output: IP"
        /// device and its encoder, then saves them. Returns the new configuration of the base
        /// graph's RemultInDev_&lt;pid&gt;, or an empty string on cancel or failure. The VP graph
        /// for pid must already exist on the server.
        /// </summary>
        public string ConfigureProcessingVPGraph(uint pid)
        {
            string graphName = string.Format("{0}{1}{2}{3}",
                                DeviceManager._cGraphPrefix,
                                App.s_remuxerInd,
                                DeviceManager._cVPPrefix,
                                pid);
            SLGServer server;
			this._schedulerDesc.Scheduler.GetServer(this.WorkingServerName,out server);
			if(server!=null)
			{
				server.UpdateGraphs();
				SLGGraph graph;
				server.GetGraphByName(graphName,out graph);
				server.UpdateEncodersTypes();
				graph.Update();
				int hr=graph.BeginConfigure();
				if(hr==HR.S_OK)
				{
					try
					{
						// input device
						SLGInputDevice inputDevice;
                        string inputDeviceConfiguration = string.Empty;
						SLGOutputDevice outputDevice;
						string outputDeviceConfiguration=string.Empty;
						string encoderVideoConfiguration=string.Empty;
						string encoderAudioConfiguration=string.Empty;
						SLGEncoder encoder=null;
						bool bDone=false;
						// Same wizard loop as for the splicer graph, with the encoder dialogs as
						// the last step.
						do
						{
							if(!this.ConfigureNRVPGraphInputDevice(graph,DeviceManager._cInputVideoprocessorName,out inputDevice,
					            ref inputDeviceConfiguration))
							{
								graph.EndConfigure(false);
								return string.Empty;
							}
							do
							{
								if(!this.ConfigureNRVPGraphOutputDevice(graph,"Output: IP",out outputDevice,ref outputDeviceConfiguration))
								{
									bDone=false;
									break;
								}
                                bDone = true;
							}
							while(!this.ConfigureVPEncoderVideo(inputDevice,out encoder,ref encoderVideoConfiguration,
								ref encoderAudioConfiguration));
						}
						while(!bDone);
						// Only the base input device is matched here: it takes the values of the
						// VP output device, and the text written is what this method returns on
						// success.
						string outputIPSettingsString=this.AutoConfigureBaseGraphInputDevice(pid,outputDeviceConfiguration);
						if(inputDevice==null || inputDevice.SetConfiguration(inputDevice.Name,inputDevice.DeviceType,
							inputDeviceConfiguration)!=HR.S_OK)
						{
							graph.EndConfigure(false);
							return string.Empty;
						}
						if(outputDevice==null || outputDevice.SetConfiguration(outputDevice.Name,outputDevice.DeviceType,
						    outputDeviceConfiguration)!=HR.S_OK)
						{
							graph.EndConfigure(false);
							return string.Empty;
						}
						// The encoder keeps its current types and presets; only the two
						// configuration texts change.
						if(encoder==null || encoder.SetConfiguration(encoder.VideoType,encoder.VideoPreset,
							encoderVideoConfiguration,encoder.AudioType,encoder.AudioPreset,
							encoderAudioConfiguration)!=HR.S_OK)
						{
							graph.EndConfigure(false);
							return string.Empty;
						}
						graph.EndConfigure(true);
                        return outputIPSettingsString;
					}
					catch
					{
						graph.EndConfigure(false);
					}
				}
			}
            return string.Empty;
        }

        /// <summary>
        /// Shows the configuration dialog for the named input device of graph. The text starts from
        /// inputDeviceConfiguration, or from the device's current configuration when that is empty,
        /// with the device type's configuration as default. Returns true only for a DialogResult of
        /// false; the dialog's text is kept in the ref string either way so a repeated step keeps
        /// the edits.
        /// </summary>
        private bool ConfigureNRVPGraphInputDevice(
            SLGGraph graph, 
            string inputDeviceName,
            out SLGInputDevice inputDevice, 
            ref string inputDeviceConfiguration)
        {
            inputDevice=null;
            GetInputDeviceByName(graph.Name,inputDeviceName,out inputDevice);
            inputDevice.UpdateConfiguration();
			if(inputDevice==null)
			{
				graph.EndConfigure(false);
				return false;
            }
            string defaultIPConfig;
            inputDevice.DeviceType.GetConfiguration(out defaultIPConfig);
			if(string.IsNullOrEmpty(inputDeviceConfiguration))
			{
				inputDevice.GetConfiguration(out inputDeviceConfiguration);
			}
			
			PropertiesWindow propsWindow=new PropertiesWindow(inputDeviceConfiguration,
				defaultIPConfig,false,true);
			propsWindow.Title=inputDeviceName;
			propsWindow.Owner=Application.Current.MainWindow;
			bool? bRes=propsWindow.ShowDialog();
			if(bRes.HasValue && !bRes.Value)
			{
				inputDeviceConfiguration=propsWindow.Configuration;
                return true;
            }
            else
            {
                inputDeviceConfiguration = propsWindow.Configuration;
            }
            return false;
		}

		/// <summary>
		/// Output-device counterpart of ConfigureNRVPGraphInputDevice; a missing device returns
		/// false without a dialog, which callers treat like going back.
		/// </summary>
		private bool ConfigureNRVPGraphOutputDevice(
            SLGGraph graph, 
            string outputDeviceName,
            out SLGOutputDevice outputDevice,
            ref string outputDeviceConfiguration)
		{
            outputDevice = null; 
            GetOutputDeviceByName(graph.Name, outputDeviceName, out outputDevice);

			if(outputDevice==null)
			{
				return false;
			}
			outputDevice.UpdateConfiguration();
            string defaultOPConfig;
			outputDevice.DeviceType.GetConfiguration(out defaultOPConfig);
			if(string.IsNullOrEmpty(outputDeviceConfiguration))
			{
				outputDevice.GetConfiguration(out outputDeviceConfiguration);
			}
						
			PropertiesWindow propsWindow=new PropertiesWindow(outputDeviceConfiguration,
				defaultOPConfig,false,true);
			propsWindow.Title=outputDeviceName;
			propsWindow.Owner=Application.Current.MainWindow;
			bool? bRes=propsWindow.ShowDialog();
			if(bRes.HasValue && !bRes.Value)
			{
				outputDeviceConfiguration=propsWindow.Configuration;
                return true;
            }
            else
            {
                outputDeviceConfiguration = propsWindow.Configuration;
            }
            return false;
		}
        /// <summary>
        /// Walks the user through the NR graph's "Input: IP" device and its "NR" device, then saves
        /// both. Returns the new configuration of the base graph's RemultOutDev_&lt;pid&gt;, or an
        /// empty string on cancel or failure. The NR graph for pid must already exist on the
        /// server.
        /// </summary>
        public string ConfigureProcessingNRGraph(uint pid)
        {
            string graphName = string.Format("{0}{1}{2}{3}",
                                DeviceManager._cGraphPrefix,
                                App.s_remuxerInd,
                                DeviceManager._cNRPrefix,
                                pid);
            SLGServer server;
			this._schedulerDesc.Scheduler.GetServer(this.WorkingServerName,out server);
			if(server!=null)
			{
				server.UpdateGraphs();
				SLGGraph graph;
				server.GetGraphByName(graphName,out graph);
				graph.Update();

				int hr=graph.BeginConfigure();
				if(hr==HR.S_OK)
				{
					try
					{
						// input device
						SLGInputDevice inputDevice;
                        string inputDeviceConfiguration = string.Empty;
						SLGOutputDevice nrOutputDevice;
						string nrOutputDeviceConfiguration=string.Empty;
						bool bDone=false;
						// The inner loop runs once: success sets bDone and leaves it, a false
						// result from the NR dialog leaves it with bDone false, which repeats the
						// input step.
						do
						{
							if(!this.ConfigureNRVPGraphInputDevice(graph,"Input: IP",out inputDevice,ref inputDeviceConfiguration))
							{
								graph.EndConfigure(false);
                                return string.Empty;
							}
							do
							{
                                if (!this.ConfigureNRVPGraphOutputDevice(graph, "NR", out nrOutputDevice, ref nrOutputDeviceConfiguration))
								{
									bDone=false;
									break;
								}
                                bDone = true;
							}
							while(!bDone);
						}
						while(!bDone);
                        // The base output device takes the values of the NR input device, copying
                        // the input-device GUID pair into the output-device pair; its new text is
                        // returned below.
                        string nrOutConfig = this.AutoConfigureBaseGraphOutputDevice(pid, inputDeviceConfiguration);
                        
						if(inputDevice.SetConfiguration(inputDevice.Name,inputDevice.DeviceType,
							inputDeviceConfiguration)!=HR.S_OK)
						{
							graph.EndConfigure(false);
							return string.Empty;
						}

						if(nrOutputDevice.SetConfiguration(nrOutputDevice.Name,nrOutputDevice.DeviceType,
							nrOutputDeviceConfiguration)!=HR.S_OK)
						{
							graph.EndConfigure(false);
							return string.Empty;
						}
						graph.EndConfigure(true);
                        return nrOutConfig;
					}
					catch
					{
						graph.EndConfigure(false);
					}
				}
			}
            return string.Empty;
        }

        /// <summary>
        /// Edits RemultInDev_&lt;pid&gt; of the working graph through a dialog starting from
        /// configuration. On OK the same values are first pushed into the VP graph's output device,
        /// or the splicer graph's output device when splicing, and then the base device is set.
        /// Cancel changes nothing.
        /// </summary>
        public void ConfigureInputProgramInputDevice(bool bSplicing,uint pid, ref string configuration)
        {
			string deviceName=string.Format("{0}_{1}",
										DeviceManager._cInputDevicePrefix,
										pid);
			SLGInputDevice inputDevice;
			this.GetInputDeviceByName(_workingGraphName,deviceName,out inputDevice);
			if(inputDevice==null)
			{
				throw new System.InvalidOperationException();
			}
			string deviceDefaultConfig;
			inputDevice.DeviceType.GetConfiguration(out deviceDefaultConfig);	
			PropertiesWindow propsWindow=new PropertiesWindow(configuration,deviceDefaultConfig,false,false);
			propsWindow.Title="Receive from";
			propsWindow.Owner=Application.Current.MainWindow;
			bool? bRes=propsWindow.ShowDialog();
			if(bRes.HasValue && bRes.Value)
			{
				configuration=propsWindow.Configuration;
                if (!bSplicing)
                {
                    // The processing graph is updated before the base device; if setting the base
                    // device fails, the processing graph keeps the new values.
                    this.AutoConfigureVPGraph(pid, configuration);
                }
                else
                {
                    this.AutoConfigureSplGraph(pid, configuration,string.Empty);
                }
                if (inputDevice.SetConfiguration(deviceName, inputDevice.DeviceType,
                    configuration) != HR.S_OK)
                {
                    throw new System.InvalidOperationException();
                }
            }
        }
       
        /// <summary>
        /// Edits the working graph's multiplexer through a dialog; requires an open configure
        /// session. Cancel leaves the configuration unchanged and a failed set throws.
        /// </summary>
        public void ConfigureMultiplexer()
        {
			this.CheckConfigurationOperationValidity();
            
			SLGOutputDevice demuxDevice;
			this.GetMuxDevice(_workingGraph,out demuxDevice);
			if(demuxDevice==null)
			{
				throw new System.InvalidOperationException();
			}
			string devConfig;
			demuxDevice.GetConfiguration(out devConfig);
			string deviceDefaultConfig;
			demuxDevice.DeviceType.GetConfiguration(out deviceDefaultConfig);	
			PropertiesWindow propsWindow=new PropertiesWindow(devConfig,deviceDefaultConfig,false,false);
			propsWindow.Title="Multiplexer";
			propsWindow.Owner=Application.Current.MainWindow;
			bool? bRes=propsWindow.ShowDialog();
			if(bRes.HasValue && bRes.Value)
			{
				devConfig=propsWindow.Configuration;
				if(demuxDevice.SetConfiguration(demuxDevice.Name,demuxDevice.DeviceType,
					devConfig)!=HR.S_OK)
				{
					throw new System.InvalidOperationException();
				}
			}
        }

        /// <summary>
        /// Edits RemultOutDev_&lt;pid&gt; through a dialog; on OK pushes the values into the NR
        /// graph's input device, or the splicer graph's input device when splicing, then sets the
        /// base device.
        /// </summary>
        public void ConfigureInputProgramOutputDevice(bool bSplicing, uint pid, ref string configuration)
        {
			string deviceName=string.Format("{0}_{1}",
										DeviceManager._cOutputDevicePrefix,
										pid);
			SLGOutputDevice outputDevice;
			this.GetOutputDeviceByName(_workingGraphName,deviceName,out outputDevice);
			if(outputDevice==null)
			{
				throw new System.InvalidOperationException();
			}
			string deviceDefaultConfig;
			outputDevice.DeviceType.GetConfiguration(out deviceDefaultConfig);	
			PropertiesWindow propsWindow=new PropertiesWindow(configuration,deviceDefaultConfig,false,false);
			propsWindow.Title="Send to";
			propsWindow.Owner=Application.Current.MainWindow;
			bool? bRes=propsWindow.ShowDialog();
			if(bRes.HasValue && bRes.Value)
			{
				configuration=propsWindow.Configuration;
                if (!bSplicing)
                {
                    this.AutoConfigureNRGraph(pid, configuration);
                }
                else
                {
                    this.AutoConfigureSplGraph(pid,string.Empty, configuration);
                }
				if(outputDevice.SetConfiguration(deviceName,outputDevice.DeviceType,
					configuration)!=HR.S_OK)
				{
					throw new System.InvalidOperationException();
				}
            }
        }
        
		/// <summary>
		/// Connects programs arriving on RemultInDev_&lt;pid&gt; to the multiplexer. Every program
		/// whose input device is that device gets an input program "Program{pid}" with all streams
		/// in use, and an output program on the multiplexer numbered pid, named "OutProgram{pid}",
		/// using the first stream's PID and mapping each PID to itself.
		/// </summary>
		private void ConnectInputProgramInputDevice(uint pid)
		{
			this.CheckConfigurationOperationValidity();
			
			string inProgDevName=string.Format("{0}_{1}",
										DeviceManager._cInputDevicePrefix,
										pid);
			SLGInputDevice inProgDevice=null;
			this.GetInputDeviceByName(_workingGraphName,inProgDevName,out inProgDevice);
			if(inProgDevice==null)
			{
				throw new System.InvalidOperationException();
			}
			SLGOutputDevice muxDevice;
			this.GetMuxDevice(this._workingGraph,out muxDevice);
			if(muxDevice==null)
			{
				throw new System.NullReferenceException();
			}
            IEnumerator<SLGProgram> progEnums = _workingGraph.GetProgramsEnumerator();
            progEnums.Reset();
            while (progEnums.MoveNext())
            {
                SLGProgram program = progEnums.Current;
                if (program.InputDevice.Name == inProgDevice.Name)
                {

					IEnumerator<SLGStream> streamsEnum=program.GetStreamsEnumerator();
					streamsEnum.Reset();
					List<uint> streamPIDList=new List<uint>();
					List<bool> useList=new List<bool>();
					while(streamsEnum.MoveNext())
					{
						streamPIDList.Add(streamsEnum.Current.PID);
						useList.Add(true);
                    }
					SLGInputProgram inProg;
					inProgDevice.AddInputProgram(string.Format("Program{0}",pid),program.Index,streamPIDList.ToArray(),useList.ToArray(),out inProg);
					if(inProg!=null)
					{
						inProg.UpdateStreamsInfo();
						SLGOutputProgram outProg;
						// streamPIDList[0] needs at least one stream; a program without streams
						// throws here, and AddInputProgramDevices turns that into false.
						inProg.AddOutputProgram(muxDevice,pid,streamPIDList[0],string.Format("OutProgram{0}",
							pid),streamPIDList.ToArray(),streamPIDList.ToArray(),out outProg);
                    }
                }
            }
        }

        /// <summary>
        /// Connects the demultiplexer's program pid to RemultOutDev_&lt;pid&gt;: the demultiplexer
        /// gets an input program with all streams in use, and the output program goes to the
        /// per-program output device instead of the multiplexer.
        /// </summary>
        private void ConnectInputProgramOutputDevice(uint pid)
        {
            this.CheckConfigurationOperationValidity();

			string outProgDevName=string.Format("{0}_{1}",
										DeviceManager._cOutputDevicePrefix,
										pid);
			SLGOutputDevice outProgDevice=null;
			this.GetOutputDeviceByName(_workingGraphName,outProgDevName,out outProgDevice);
			if(outProgDevice==null)
			{
				throw new System.InvalidOperationException();
			}
			SLGInputDevice demuxDevice;
			this.GetDemuxDevice(this._workingGraph,out demuxDevice);
			if(demuxDevice==null)
			{
				throw new System.NullReferenceException();
			}
            IEnumerator<SLGProgram> progEnums = _workingGraph.GetProgramsEnumerator();
            progEnums.Reset();
            while (progEnums.MoveNext())
            {
                SLGProgram program = progEnums.Current;
				if(program.InputDevice.Name==demuxDevice.Name && pid==program.Index)
                {

					IEnumerator<SLGStream> streamsEnum=program.GetStreamsEnumerator();
					streamsEnum.Reset();
					List<uint> streamPIDList=new List<uint>();
					List<bool> useList=new List<bool>();
					while(streamsEnum.MoveNext())
					{
						streamPIDList.Add(streamsEnum.Current.PID);
						useList.Add(true);
                    }
					SLGInputProgram inProg;
					demuxDevice.AddInputProgram(string.Format("Program{0}",pid),program.Index,streamPIDList.ToArray(),useList.ToArray(),out inProg);
					if(inProg!=null)
					{
						inProg.UpdateStreamsInfo();
						SLGOutputProgram outProg;
						inProg.AddOutputProgram(outProgDevice,program.Index,streamPIDList[0],string.Format("OutProgram{0}",
							pid),streamPIDList.ToArray(),streamPIDList.ToArray(),out outProg);
                    }
                }
            }
        }
        /// <summary>
        /// Opens a configure session on the working graph, fetching it afresh by name and
        /// refreshing it first; a second call while IsEditMode is set does nothing. Throws if
        /// BeginConfigure on the graph fails, leaving IsEditMode false.
        /// </summary>
        public void BeginConfigure()
        {
			this.CheckOperationValidity();

			if(!this.IsEditMode)
			{
				SLGServer server;
				_schedulerDesc.Scheduler.GetServer(this.WorkingServerName,out server);
				if(server!=null)
				{
					server.UpdateGraphs();
					server.GetGraphByName(this.WorkingGraphName,out _workingGraph);
					if(_workingGraph!=null)
					{
						_workingGraph.Update();
						if(_workingGraph.BeginConfigure()!=HR.S_OK)
						{
							throw new System.InvalidOperationException("_workingGraph.BeginConfigure() != HR.S_OK");
                        }
                        this.IsEditMode = true;
                    }
                }
            }
        }

        /// <summary>
        /// Ends the session, committing when bSave is true and discarding otherwise; does nothing
        /// outside edit mode. IsEditMode is cleared even when ending fails, before the exception is
        /// thrown.
        /// </summary>
        public void EndConfigure(bool bSave)
        {
			if(this.IsEditMode)
			{
				this.CheckOperationValidity();

				if(_workingGraph.EndConfigure(bSave)!=HR.S_OK)
				{
					this.IsEditMode=false;
					throw new System.InvalidOperationException("_workingGraph.EndConfigure(bSave) != HR.S_OK");
                }
                this.IsEditMode = false;
            }
		}
		
		/// <summary>
		/// Asks the working graph to parse its programs; requires an open configure session and
		/// throws on failure.
		/// </summary>
		public void ParseProgram()
		{
			this.CheckConfigurationOperationValidity();
			if(_workingGraph.ParseProgram()!=HR.S_OK)
			{
				throw new InvalidOperationException("Unable to parse program");
			}
		}
		
		public void Connect()
        {
            _schedulerDesc.Connect();
        }
		
		/// <summary>
		/// Clears the device type and program lists; ServerNames and the working names are kept.
		/// </summary>
		public void Disconnect()
        {
            _schedulerDesc.Disconnect();
			_inputDeviceTypes.Clear();
			_outputDeviceTypes.Clear();
			_programs.Clear();
        }

        /// <summary>
        /// Main load path. When the working graph exists and has both mux and demux, its programs
        /// are read by LoadCurrentConfiguration. When it exists but is incomplete, it is emptied
        /// and rebuilt with new devices. When it is missing, it is created, its task created, and
        /// demux and mux added, with every program connected directly. Returns false when a device
        /// could not be added. After a rebuild or creation the configure session stays open on
        /// return.
        /// </summary>
        public bool LoadGraph()
        {
            if (!this._schedulerDesc.Scheduler.IsConnected)
            {
                throw new System.InvalidOperationException(StringResources.DeviceManager_NotConnected);
            }
			// With no server chosen, the first name from FillServersList is used; with an empty
			// list the name stays empty and the calls below fail.
			if(string.IsNullOrEmpty(this.WorkingServerName) && this._serverNames.Count>0)
			{
				this.WorkingServerName=this._serverNames[0];
			}
            // Device types are refreshed first because AddDemuxer and AddMuxer pick their types
            // from these lists.
            UpdateOutputDeviceTypes();
            UpdateInputDeviceTypes();
			if(GetWorkingGraph())
			{
                // Also makes sure an existing working graph has its task.
                CreateWorkingTask();
				if(CheckWorkingGraph())
				{
					LoadCurrentConfiguration();
				}
				else
				{
					// The user picks mux and demux again, and every processing graph and task of
					// this instance is removed before the working graph is rebuilt.
					this.SelectMuxType();
                    this.DeleteAllProcessingGraphs();
                    this.DeleteAllProcessingTasks();
                    this.BeginConfigure();
					ClearWorkingGraph();
					if(!CorrectWorkingGraph())
					{
                        EndConfigure(false);
						return false;
					}

                    _workingGraph.Update();
                    _workingGraph.ParseProgram();
                    // The data rate is copied only after ParseProgram, once the demultiplexer has
                    // statistics to read.
                    SetMuxDataRate();
                    UpdatePrograms();
				}
			}
			else
			{
				this.SelectMuxType();
                this.DeleteAllProcessingGraphs();
                this.DeleteAllProcessingTasks();
                // CreateWorkingGraph must run first: it sets the working graph name that
                // CreateWorkingTask and BeginConfigure check.
                CreateWorkingGraph();
				CreateWorkingTask();
                BeginConfigure();
                if (!this.AddDemuxer())
                {
                    EndConfigure(false);
                    return false;
                }
                if (!this.AddMuxer())
                {
                    EndConfigure(false);
                    return false;
                }

				ParseProgram();
                // ConnectInOutDevices throws if the new devices already hold programs, so the new
                // graph starts with direct connections only.
                ConnectInOutDevices();
                SetMuxDataRate();
                UpdatePrograms();
            }
            return true;
		}

        #region
		/// <summary>
		/// Refills ServerNames from the scheduler's servers; entries that are not SLGServer objects
		/// are skipped.
		/// </summary>
		public void FillServersList()
        {
            if (!this._schedulerDesc.Scheduler.IsConnected)
            {
                throw new System.InvalidOperationException(StringResources.DeviceManager_NotConnected);
            }

            this._serverNames.Clear();

            IEnumerator serverEnums;
            _schedulerDesc.Scheduler.GetServersEnumerator(out serverEnums);
            if (serverEnums != null)
            {
                serverEnums.Reset();
                while (serverEnums.MoveNext())
                {
                    SLGServer server = serverEnums.Current as SLGServer;
                    if (server != null)
                    {
                        this._serverNames.Add(server.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the working task with the working graph's name and adds the graph to it, unless
        /// the graph is missing or the task exists; a failed AddGraph deletes the new task and
        /// throws.
        /// </summary>
        public void CreateWorkingTask()
        {
            this.CheckOperationValidity();

            SLGServer server;
            this._schedulerDesc.Scheduler.GetServer(this.WorkingServerName, out server);
            if (server != null)
            {
                server.UpdateGraphs();
                SLGGraph graph;
                server.GetGraphByName(this.WorkingGraphName, out graph);
                if (graph != null)
                {
                    this._schedulerDesc.Scheduler.UpdateTaskList();
                    SLGTask task;
                    this._schedulerDesc.Scheduler.GetTask(this.WorkingGraphName, out task);
                    if (task == null)
                    {
                        _schedulerDesc.Scheduler.CreateTask(this.WorkingGraphName, out task);
                        if (task != null)
                        {
                            int hr = task.AddGraph(graph);
                            if (hr != HR.S_OK)
                            {
                                _schedulerDesc.Scheduler.DeleteTask(this.WorkingGraphName);
                                throw new System.InvalidOperationException();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the working task from the schedule and deletes it, when the working graph
        /// exists.
        /// </summary>
        public void DeleteWorkingTask()
        {
            this.CheckOperationValidity();

            SLGServer server;
            this._schedulerDesc.Scheduler.GetServer(this.WorkingServerName, out server);
			if(server!=null)
			{
				server.UpdateGraphs();
				SLGGraph graph;
				server.GetGraphByName(this.WorkingGraphName,out graph);
				if(graph!=null)
				{
                    _schedulerDesc.Scheduler.UpdateTaskList();
                    this.StopWorkingTask();
                    this._schedulerDesc.Scheduler.DeleteTask(this.WorkingGraphName);
				}
			}
        }

        public void StartWorkingTask()
        {
            this.StartTaskInternal(this.WorkingGraphName);
        }

        /// <summary>
        /// Starts a task by adding it to the scheduler's schedule, once; a task already in the
        /// schedule is left alone. Nothing happens when the graph is missing, but a missing task or
        /// a failed AddTask throws.
        /// </summary>
        private void StartTaskInternal(string taskName)
        {
            this.CheckOperationValidity();

            SLGServer server;
            this._schedulerDesc.Scheduler.GetServer(this.WorkingServerName, out server);
            if (server != null)
            {
                server.UpdateGraphs();
                SLGGraph graph;
                server.GetGraphByName(taskName, out graph);
                if (graph != null)
                {
                    this._schedulerDesc.Scheduler.UpdateTaskList();
                    SLGTask task;
                    this._schedulerDesc.Scheduler.GetTask(taskName, out task);
					if(task==null)
					{
						throw new InvalidOperationException("Unable to start task");
                    }

                    IEnumerator<SLGScheduleTask> scheduleEnums = this._schedulerDesc.Scheduler.Schedule.GetTaskEnumerator();
                    if (scheduleEnums == null)
                    {
                        throw new System.NullReferenceException();
                    }
                    scheduleEnums.Reset();

                    while (scheduleEnums.MoveNext())
                    {
                        if (scheduleEnums.Current != null && scheduleEnums.Current.Task.Name == task.Name)
                        {
                            return;
                        }
                    }
					
                    SLGScheduleTask scheduleTask;
                    // DateTime.MinValue is passed for both times, with false as the fourth
                    // argument.
                    int hr = _schedulerDesc.Scheduler.Schedule.AddTask(task, DateTime.MinValue, DateTime.MinValue, false, out scheduleTask);
                    if (hr != HR.S_OK)
                    {
                        throw new System.InvalidOperationException("Unable to add task into schedule");
                    }
                }
            }
        }
        
        /// <summary>
        /// Stops a task by removing its entry from the schedule; the task itself remains. Missing
        /// graph, task, schedule enumerator or entry all return quietly; only a missing connection
        /// or server name throws.
        /// </summary>
        private void StopTaskInternal(string taskName)
        {

            if (!this._schedulerDesc.Scheduler.IsConnected)
            {
                throw new System.InvalidOperationException(StringResources.DeviceManager_NotConnected);
            }
            if (string.IsNullOrEmpty(this.WorkingServerName))
            {
                throw new System.InvalidOperationException("string.IsNullOrEmpty(this.WorkingServerName)");
            }
            SLGServer server;
            this._schedulerDesc.Scheduler.GetServer(this.WorkingServerName, out server);
            if (server != null)
            {
                server.UpdateGraphs();
                SLGGraph graph;
                server.GetGraphByName(taskName, out graph);
                if (graph != null)
                {
                    this._schedulerDesc.Scheduler.UpdateTaskList();
                    SLGTask task;
                    this._schedulerDesc.Scheduler.GetTask(taskName, out task);
                    if (task == null)
                    {
                        return;
                    }

                    IEnumerator<SLGScheduleTask> scheduleEnums = this._schedulerDesc.Scheduler.Schedule.GetTaskEnumerator();
                    if (scheduleEnums == null)
                    {
                        return;
                    }
                    scheduleEnums.Reset();
                    SLGScheduleTask scheduleTask = null;
                    while (scheduleEnums.MoveNext())
                    {
                        if (scheduleEnums.Current != null && scheduleEnums.Current.Task.Name == task.Name)
                        {
                            scheduleTask = scheduleEnums.Current;
                            break;
                        }
                    }
                    if (scheduleTask != null)
                    {
                        _schedulerDesc.Scheduler.Schedule.RemoveTask(scheduleTask);
                    }
                }
            }
        }
        
        public void StopWorkingTask()
        {
            this.StopTaskInternal(this.WorkingGraphName);
        }
        /// <summary>
        /// Shows the mux/demux selection dialog; only OK copies the four choices, and Save is not
        /// called here.
        /// </summary>
        public void SelectMuxType()
        {

            MuxTypeWindow muxDemuxTypeWindow = new MuxTypeWindow(this);
            muxDemuxTypeWindow.Owner = Application.Current.MainWindow;
            bool? bRes = muxDemuxTypeWindow.ShowDialog();
            if (bRes.HasValue && bRes.Value)
            {
                this._muxType = muxDemuxTypeWindow.MuxType;
                this._demuxType = muxDemuxTypeWindow.DemuxType;
                this._muxName = muxDemuxTypeWindow.MuxName;
                this._demuxName = muxDemuxTypeWindow.DemuxName;
            }
        }

        /// <summary>
        /// Sets the working graph name to "SLMultiplexer{index}_Graph" and creates the graph unless
        /// one with that name exists. The name is set only when the server is found.
        /// </summary>
        public void CreateWorkingGraph()
        {
			if(!this._schedulerDesc.Scheduler.IsConnected)
			{
				throw new System.InvalidOperationException(StringResources.DeviceManager_NotConnected);
			}
			if(string.IsNullOrEmpty(this.WorkingServerName))
			{
				throw new System.InvalidOperationException();
			}
			

            SLGServer server;
            this._schedulerDesc.Scheduler.GetServer(this.WorkingServerName, out server);
			if(server!=null)
			{
                this._workingGraphName = string.Format("{0}{1}_{2}", DeviceManager._cGraphPrefix,App.s_remuxerInd, "Graph");
				server.UpdateGraphs();
				SLGGraph graph;
				server.GetGraphByName(this._workingGraphName,out graph);
				if(graph!=null)
				{
					return;
				}
				if(server.CreateGraph(_workingGraphName,out graph)!=HR.S_OK)
				{
					throw new System.InvalidOperationException();
				}
            }
        }

        /// <summary>
        /// Removes every input device of the working graph; devices are copied to a list first so
        /// the graph's collection is not changed while enumerated.
        /// </summary>
        private void RemoveInputDevices()
        {
            this.CheckConfigurationOperationValidity();

            List<SLGInputDevice> inputDevList=new List<SLGInputDevice>();
            IEnumerator<SLGInputDevice> inputDevEnums=this._workingGraph.GetInputDevicesEnumerator();
            while(inputDevEnums.MoveNext())
            {
                inputDevList.Add(inputDevEnums.Current);
            }
            foreach(SLGInputDevice inDev in inputDevList)
            {
                this._workingGraph.RemoveInputDevice(inDev);
            }
        }

        private void RemoveOutputDevices()
        {
            this.CheckConfigurationOperationValidity();

            List<SLGOutputDevice> outputDevList = new List<SLGOutputDevice>();
            IEnumerator<SLGOutputDevice> outputDevEnums = this._workingGraph.GetOutputDevicesEnumerator();
            while (outputDevEnums.MoveNext())
            {
                outputDevList.Add(outputDevEnums.Current);
            }
            foreach (SLGOutputDevice outDev in outputDevList)
            {
                this._workingGraph.RemoveOutputDevice(outDev);
            }
        }

        /// <summary>
        /// Empties the working graph of all devices; requires an open configure session.
        /// </summary>
        public void ClearWorkingGraph()
		{
			RemoveInputDevices();
            RemoveOutputDevices();
		}
		
        /// <summary>
        /// Adds whichever of demux and mux is missing; ParseProgram runs only after adding a
        /// demultiplexer. Returns false when an add is cancelled or fails.
        /// </summary>
        public bool CorrectWorkingGraph()
        {
            this.CheckConfigurationOperationValidity();

            SLGInputDevice inputDevice;
            this.GetDemuxDevice(_workingGraph, out inputDevice);
            if (inputDevice == null)
            {
                if (!AddDemuxer())
                {
                    return false;
                }
				this.ParseProgram();
            }
			
            SLGOutputDevice outputDevice;
            this.GetMuxDevice(_workingGraph, out outputDevice);
            if (outputDevice == null)
            {
                if (!AddMuxer())
                {
                    return false;
                }
            }

            return true;
        }

		/// <summary>
		/// True when the working graph exists on the server and holds both the chosen multiplexer
		/// and demultiplexer; the graph list is not refreshed before the lookup.
		/// </summary>
		public bool CheckWorkingGraph()
		{
        	this.CheckOperationValidity();
			
			SLGGraph graph;
			SLGServer server;
			this._schedulerDesc.Scheduler.GetServer(this.WorkingServerName,out server);
            if (server == null)
			{
				throw new System.InvalidOperationException("server == null");
			}
			server.GetGraphByName(_workingGraphName,out graph);
			if(graph==null)
				return false;
			
			
			graph.Update();
			
			SLGOutputDevice outputDevice;
			this.GetMuxDevice(graph,out outputDevice);
			if(outputDevice==null)
				return false;
			
			SLGInputDevice inputDevice;
			this.GetDemuxDevice(graph,out inputDevice);
			if(inputDevice==null)
				return false;
			
			
			return true;
			
		} 

        /// <summary>
        /// Deletes the working task first, then the working graph.
        /// </summary>
        public void DeleteWorkingGraph()
        {
            this.CheckOperationValidity();

            this.DeleteWorkingTask();
            SLGServer server;
			this._schedulerDesc.Scheduler.GetServer(this.WorkingServerName,out server);
			if(server!=null)
			{
				server.UpdateGraphs();
				server.DeleteGraph(this._workingGraphName);
			}
        }

        /// <summary>
        /// Picks the graph whose name equals this instance's working graph name.
        /// </summary>
        public bool GetWorkingGraph()
        {
            // The graph list is refreshed and scanned for the instance's working graph name. On a
            // miss _workingGraphName is cleared, but _workingGraph keeps its last value.
            if (!this._schedulerDesc.Scheduler.IsConnected)
            {
                throw new System.InvalidOperationException(StringResources.DeviceManager_NotConnected);
            }
            if (string.IsNullOrEmpty(this.WorkingServerName))
            {
                return false;
            }
            SLGServer server;
			this._schedulerDesc.Scheduler.GetServer(this.WorkingServerName,out server);
			if(server!=null)
			{
                server.UpdateGraphs();
                IEnumerator graphEnums;
				if(server.GetGraphsEnumerator(out graphEnums)!=HR.S_OK)
				{
					throw new System.InvalidOperationException("server.GetGraphsEnumerator(out graphEnums) != HR.S_OK"); 
				}
                graphEnums.Reset();
                while(graphEnums.MoveNext())
                {
                    SLGGraph graph = graphEnums.Current as SLGGraph;
                    if (graph != null && graph.Name == string.Format("{0}{1}_{2}", DeviceManager._cGraphPrefix, App.s_remuxerInd, "Graph"))
                    {
                        this._workingGraphName = graph.Name;
                        this._workingGraph = graph;
                        return true;
                    }
                }
            }
			this._workingGraphName=null;
            return false;
        }

        /// <summary>
        /// Adds the chosen demultiplexer type to the working graph after a dialog that starts from,
        /// and resets to, the type's default configuration. The device is named after the type's
        /// display name. False when the type is not in InputDeviceTypes, on cancel, or on a failed
        /// add.
        /// </summary>
        public bool AddDemuxer()
        {
            this.CheckConfigurationOperationValidity();

            SLGDeviceType inputDeviceType;
            GetDemuxerDeviceType(out inputDeviceType);
            if (inputDeviceType == null)
            {
                return false;
            }
            string defaultConfig;
            inputDeviceType.GetConfiguration(out defaultConfig);
            PropertiesWindow propsWindow=new PropertiesWindow(defaultConfig,defaultConfig,false,false);
            propsWindow.Title = "Demultiplexer";
            propsWindow.Owner = Application.Current.MainWindow;
            SLGInputDevice inputDevice;
            bool? bRes=propsWindow.ShowDialog();
            if (bRes.HasValue && bRes.Value)
            {
                defaultConfig = propsWindow.Configuration;
                if (_workingGraph.AddInputDevice(inputDeviceType, inputDeviceType.DisplayName,
                            defaultConfig, out inputDevice) != HR.S_OK)
                {
                    return false;
                }
                return true;
            }
            return false;

        }

        /// <summary>
        /// Multiplexer counterpart of AddDemuxer, using OutputDeviceTypes and the saved mux name.
        /// </summary>
        public bool AddMuxer()
        {
            this.CheckConfigurationOperationValidity();

            SLGDeviceType outputDeviceType;
            GetMuxerDeviceType(out outputDeviceType);
            if (outputDeviceType == null)
            {
                return false;
            }
            string defaultConfig;
            outputDeviceType.GetConfiguration(out defaultConfig);
            PropertiesWindow propsWindow = new PropertiesWindow(defaultConfig, defaultConfig, false, false);
            propsWindow.Title = "Multiplexer";
            propsWindow.Owner = Application.Current.MainWindow;
            SLGOutputDevice outputDevice;
            bool? bRes=propsWindow.ShowDialog();
            if (bRes.HasValue && bRes.Value)
            {
                defaultConfig = propsWindow.Configuration;
                if (_workingGraph.AddOutputDevice(outputDeviceType, outputDeviceType.DisplayName,
                            defaultConfig, out outputDevice) != HR.S_OK)
                {
                    return false;
                }
                return true;
            }
            return false;

        }

        /// <summary>
        /// Adds RemultOutDev_&lt;pid&gt; of the raw TS output type to the working graph; an
        /// existing device of that name returns true with no dialog. The dialog starts from the
        /// program's cached output configuration when there is one, else from the type's default.
        /// </summary>
        private bool AddInputProgramOutputDevice(string deviceName, InputProgram inputProgram)
        {
			this.CheckConfigurationOperationValidity();

			SLGOutputDevice outputDevice;
			this.GetOutputDeviceByName(_workingGraphName,deviceName,out outputDevice);
			if(outputDevice!=null)
			{
				return true;
			}
			
            SLGDeviceType outputDeviceType = null;
            foreach (SLGDeviceType curType in OutputDeviceTypes)
            {
                if (curType.DeviceType == DeviceManager._cOutputRawTsDeviceType
                    && curType.DeviceSubtype == DeviceManager._cOutputRawTsDeviceSubtype
                    && curType.DisplayName == DeviceManager._cOutputRawTsDeviceName)
                {
                    outputDeviceType = curType;
                    break;
                }
            }
            if (outputDeviceType == null)
            {
                return false;
            }

			string defaultOutputDeviceConfig=null;
			outputDeviceType.GetConfiguration(out defaultOutputDeviceConfig);
			string configStr=defaultOutputDeviceConfig;
			if(inputProgram!=null && !string.IsNullOrEmpty(inputProgram.OutputDeviceConfig))
			{
				configStr=inputProgram.OutputDeviceConfig;
			}
			PropertiesWindow propsWindow=new PropertiesWindow(configStr,defaultOutputDeviceConfig,false,false);
			propsWindow.Title="Send to";
			propsWindow.Owner=Application.Current.MainWindow;
			bool? bRes=propsWindow.ShowDialog();
			if(bRes.HasValue && bRes.Value)
			{
				configStr=propsWindow.Configuration;
				if(_workingGraph.AddOutputDevice(outputDeviceType,deviceName,configStr,out outputDevice)!=HR.S_OK)
				{
					return false;
				}
				return true;
			}
			return false;
        }
        
		/// <summary>
		/// Adds RemultInDev_&lt;pid&gt; of the raw TS input type, working like
		/// AddInputProgramOutputDevice. After the add, ListProgram is called on the working graph;
		/// ConnectInputProgramInputDevice then looks for programs whose input device is this one.
		/// </summary>
		private bool AddInputProgramInputDevice(string deviceName,InputProgram inputProgram)
		{
			this.CheckConfigurationOperationValidity();

			SLGInputDevice inputDevice=null;
			this.GetInputDeviceByName(_workingGraphName,deviceName,out inputDevice);
			if(inputDevice!=null)
			{
				return true;
			}

            SLGDeviceType inputDeviceType = null;
            foreach (SLGDeviceType curType in InputDeviceTypes)
            {
                if (this.IsInputRawTsDeviceType(curType))
                {
                    inputDeviceType = curType;
                    break;
                }
            }
            if (inputDeviceType == null)
            {
                return false;
            }
			
			string defaultInputDeviceConfig=null;
			inputDeviceType.GetConfiguration(out defaultInputDeviceConfig);
			string configStr=defaultInputDeviceConfig;
			if(inputProgram!=null && !string.IsNullOrEmpty(inputProgram.InputDeviceConfig))
			{
				configStr=inputProgram.InputDeviceConfig;
			}			
			PropertiesWindow propsWindow=new PropertiesWindow(configStr,defaultInputDeviceConfig,false,false);
			propsWindow.Title="Receive from";
			propsWindow.Owner=Application.Current.MainWindow;
			bool? bRes=propsWindow.ShowDialog();
			if(bRes.HasValue && bRes.Value)
			{
				configStr=propsWindow.Configuration;
				if(_workingGraph!=null)
				{
					if(_workingGraph.AddInputDevice(inputDeviceType,deviceName,configStr,out inputDevice)!=HR.S_OK)
					{
						return false;
					}
                    _workingGraph.ListProgram();
                    return true;
                }
            }
			return false;
		}

		
		/// <summary>
		/// First output device type with the multiplexer type and subtype and a display name
		/// exactly equal to _muxName; null when none matches.
		/// </summary>
		private void GetMuxerDeviceType(out SLGDeviceType inputDeviceType)
        {
			inputDeviceType = null;
			string muxName=this._muxName;
            foreach (SLGDeviceType curType in _outputDeviceTypes)
            {
                if (curType.DeviceType == DeviceManager._cOutputMuxDeviceType
                    && curType.DeviceSubtype == DeviceManager._cOutputMuxDeviceSubtype && string.Compare(curType.DisplayName,muxName)==0)
                {
                    inputDeviceType = curType;
                    break;
                }
            }
        }

        /// <summary>
        /// First input device type with the demultiplexer type and subtype and a display name equal
        /// to _demuxName ignoring case.
        /// </summary>
        private void GetDemuxerDeviceType(out SLGDeviceType inputDeviceType)
		{
			inputDeviceType=null;
			string demuxName=this._demuxName;
            foreach (SLGDeviceType curType in _inputDeviceTypes)
            {
                if (curType.DeviceType == DeviceManager._cInputDemuxDeviceType
                    && curType.DeviceSubtype == DeviceManager._cInputDemuxDeviceSubtype
					&& string.Compare(curType.DisplayName,demuxName,true)==0)
                {
                    inputDeviceType = curType;
                    break;
                }
            }
        }

        /// <summary>
        /// Returns a device's current and default configuration; both stay null when the device is
        /// not found.
        /// </summary>
        public void GetInputDeviceConfiguration(string graphName, string deviceName, out string configuration, out string defaultConfiguration)
        {
            defaultConfiguration = null;
            configuration = null;
            SLGInputDevice inputDevice;
            GetInputDeviceByName(graphName,deviceName,out inputDevice);
            
            if (inputDevice != null)
            {
                inputDevice.GetConfiguration(out configuration);
                inputDevice.DeviceType.GetConfiguration(out defaultConfiguration);
			}
        }

        /// <summary>
        /// Sets a device's configuration and throws on failure; a missing device is ignored.
        /// </summary>
        public void SetInputDeviceConfiguration(string graphName, string deviceName, string configuration)
        {
            SLGInputDevice inputDevice;
            GetInputDeviceByName(graphName,deviceName,out inputDevice);
            
            if (inputDevice != null)
            {
                int hr=inputDevice.SetConfiguration(inputDevice.Name, inputDevice.DeviceType, configuration);
                if (hr != HR.S_OK)
                {
                    throw new System.InvalidOperationException("Unable to set device configuration");
                }
            }
        }

        public void GetOutputDeviceConfiguration(string graphName, string deviceName, out string configuration, out string defaultConfiguration)
        {
            defaultConfiguration = null;
            configuration = null;
            SLGOutputDevice outputDevice;
            GetOutputDeviceByName(graphName,deviceName,out outputDevice);
            
            if (outputDevice != null)
            {
                outputDevice.GetConfiguration(out configuration);
                outputDevice.DeviceType.GetConfiguration(out defaultConfiguration);
			}
        }

        public void SetOutputDeviceConfiguration(string graphName, string deviceName, string configuration)
        {
            SLGOutputDevice outputDevice;
            GetOutputDeviceByName(graphName,deviceName,out outputDevice);
            
            if (outputDevice != null)
            {
                int hr=outputDevice.SetConfiguration(outputDevice.Name, outputDevice.DeviceType, configuration);
                if (hr != HR.S_OK)
                {
                    throw new System.InvalidOperationException("Unable to set device configuration");
                }
            }
        }

        /// <summary>
        /// Finds an input device by exact name inside the named graph; device stays null when the
        /// server, graph or device is missing. The graph list is not refreshed here, so a graph
        /// created since the last UpdateGraphs call may not be found.
        /// </summary>
        public void GetInputDeviceByName(string graphName, string deviceName, out SLGInputDevice device)
        {
            device=null;
            this.CheckOperationValidity();
            SLGServer server;
            SchedulerDesc.Scheduler.GetServer(this.WorkingServerName,out server);
            if (server != null)
            {
                SLGGraph graph;
                server.GetGraphByName(graphName, out graph);
                if (graph != null)
                {
                    IEnumerator enums;
                    if (graph.GetInputDevicesEnumerator(out enums) != HR.S_OK)
                    {
                        throw new System.InvalidOperationException();
					}
					enums.Reset();
					while(enums.MoveNext())
					{
						SLGInputDevice inputDev=enums.Current as SLGInputDevice;
						if(inputDev!=null && inputDev.Name==deviceName)
						{
							device=inputDev;
							break;
						}
					}
                }
            }
        }

        /// <summary>
        /// Output-device counterpart of GetInputDeviceByName, using the generic enumerator.
        /// </summary>
        public void GetOutputDeviceByName(string graphName,string deviceName, out SLGOutputDevice device)
        {
            device = null; 
            this.CheckOperationValidity();
            SLGServer server;
            SchedulerDesc.Scheduler.GetServer(this.WorkingServerName, out server);
            if (server != null)
            {
                SLGGraph graph;
                server.GetGraphByName(graphName, out graph);
                if (graph != null)
                {
                    IEnumerator<SLGOutputDevice> enums = graph.GetOutputDevicesEnumerator();
					enums.Reset();
					while(enums.MoveNext())
					{
						if(enums.Current!=null && enums.Current.Name==deviceName)
						{
							device=enums.Current;
							break;
						}
					}
                }
            }
        }

		/// <summary>
		/// Accepts demultiplexer types whose display name is the NET demux name or one of the ASI
		/// demux names, all compared ignoring case.
		/// </summary>
		private bool IsInputASINETDemuxDeviceType(SLGDeviceType deviceType)
		{
            if (deviceType == null || string.Compare(deviceType.DeviceType, DeviceManager._cInputDemuxDeviceType, true) != 0 
				|| string.Compare(deviceType.DeviceSubtype,DeviceManager._cInputDemuxDeviceSubtype,true)!=0)
            {
				return false;
            }
			if(string.Compare(deviceType.DisplayName,DeviceManager._cInputNETDemuxDeviceName,true)==0)
			{
				return true;
			}
			else
			{
				for(int i=0;i<this._intputASIDemuxDevicesNames.Length;i++)
				{
					if(string.Compare(deviceType.DisplayName,this._intputASIDemuxDevicesNames[i],true)==0)
					{
						return true;
					}					
				}
            }
			return false;
        }
        
		/// <summary>
		/// True only for the raw TS input type with matching type, subtype and display name.
		/// </summary>
		private bool IsInputRawTsDeviceType(SLGDeviceType deviceType)
        {
            if (deviceType!=null && string.Compare(deviceType.DeviceType, DeviceManager._cInputRawTsDeviceType,true) == 0 &&
                string.Compare(deviceType.DeviceSubtype, DeviceManager._cInputRawTsDeviceSubtype, true) == 0 
				&&  string.Compare(deviceType.DisplayName, DeviceManager._cInputRawTsDeviceName,true)==0)
            {
				return true;
            }
			
			return false;
        }

        /// <summary>
        /// Rebuilds InputDeviceTypes from the working server, keeping raw TS input and ASI/NET
        /// demultiplexer types; with no server name set the list is left unchanged.
        /// </summary>
        public void UpdateInputDeviceTypes()
        {
            if (!this._schedulerDesc.Scheduler.IsConnected)
            {
                throw new System.InvalidOperationException(StringResources.DeviceManager_NotConnected);
            }
            if (string.IsNullOrEmpty(WorkingServerName))
            {
                return;
            }
            this._inputDeviceTypes.Clear();
            SLGServer server;
            this._schedulerDesc.Scheduler.GetServer(this.WorkingServerName, out server);
            if (server != null)
            {
                server.UpdateInputDevices();
                server.UpdateGraphs();
                IEnumerator enums;
                if (server.GetInputDevicesEnumenator(out enums) != HR.S_OK)
                {
                    throw new System.InvalidOperationException();
                }
                enums.Reset();
                while (enums.MoveNext())
                {
                    SLGDeviceType inputDev = enums.Current as SLGDeviceType;
                    if (this.IsInputRawTsDeviceType(inputDev) || this.IsInputASINETDemuxDeviceType(inputDev))
                    {
                        this._inputDeviceTypes.Add(inputDev);
                    }
                }
            }
        }


        /// <summary>
        /// First input program of the device whose Index equals index; null when none does or the
        /// enumerator is null.
        /// </summary>
        private void GetInputProgramByIndex(SLGInputDevice inputDevice,uint index,out SLGInputProgram inputProgram)
        {
            inputProgram = null;
            IEnumerator<SLGInputProgram> inputProgEnums=inputDevice.GetInputProgramsEnumerator();
            if (inputProgEnums != null)
            {
                inputProgEnums.Reset();
                while (inputProgEnums.MoveNext())
                {
                    if (inputProgEnums.Current != null && inputProgEnums.Current.Index == index)
                    {
                        inputProgram = inputProgEnums.Current;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Checks that both per-program devices of program exist. If either is missing, it removes
        /// what remains of the indirect route, connects the program directly and returns false, so
        /// the caller sees a direct connection.
        /// </summary>
        private bool CheckIndirectConnection(SLGProgram program)
        {

			string inputDeviceName=string.Format("{0}_{1}",
										DeviceManager._cInputDevicePrefix,
                                        program.Index);
            string outputDeviceName = string.Format("{0}_{1}",
                                        DeviceManager._cOutputDevicePrefix,
                                        program.Index);
			SLGInputDevice inputDevice;
			this.GetInputDeviceByName(_workingGraphName,inputDeviceName,out inputDevice);
			if(inputDevice==null)
			{
                this.RemoveInputProgramDevices(program.Index);
                this.ConnectDirect(program);
                return false;
			}
			SLGOutputDevice outputDevice;
			this.GetOutputDeviceByName(_workingGraphName,outputDeviceName,out outputDevice);
			if(outputDevice==null)
			{
                this.RemoveInputProgramDevices(program.Index);
                this.ConnectDirect(program);
                return false;
			}
			return true;
        }

        /// <summary>
        /// Same check with no side effects: true only when both RemultInDev_&lt;index&gt; and
        /// RemultOutDev_&lt;index&gt; exist.
        /// </summary>
        private bool CheckIndirectConnection(SLGInputProgram program)
        {

			string inputDeviceName=string.Format("{0}_{1}",
										DeviceManager._cInputDevicePrefix,
                                        program.Index);
            string outputDeviceName = string.Format("{0}_{1}",
                                        DeviceManager._cOutputDevicePrefix,
                                        program.Index);
			SLGInputDevice inputDevice;
			this.GetInputDeviceByName(_workingGraphName,inputDeviceName,out inputDevice);
			if(inputDevice==null)
			{
				return false;
			}
			SLGOutputDevice outputDevice;
			this.GetOutputDeviceByName(_workingGraphName,outputDeviceName,out outputDevice);
			if(outputDevice==null)
			{
				return false;
			}
			return true;
        }
        
		/// <summary>
		/// Reads the current configurations of both per-program devices; each stays null when its
		/// device is missing.
		/// </summary>
		private void GetInputProgramDevicesConfig(uint pid,out string inputDeviceConfig, out string outputDeviceConfig)
        {
            inputDeviceConfig = null;
            outputDeviceConfig = null;
            inputDeviceConfig=null;
            outputDeviceConfig=null;
			string inputDeviceName=string.Format("{0}_{1}",
										DeviceManager._cInputDevicePrefix,
										pid);
			string outputDeviceName=string.Format("{0}_{1}",
										DeviceManager._cOutputDevicePrefix,
										pid);
			SLGInputDevice inputDevice;
			this.GetInputDeviceByName(_workingGraphName,inputDeviceName,out inputDevice);
            if (inputDevice != null)
            {
                inputDevice.GetConfiguration(out inputDeviceConfig);
            }
			SLGOutputDevice outputDevice;
			this.GetOutputDeviceByName(_workingGraphName,outputDeviceName,out outputDevice);
            if (outputDevice != null)
            {
                outputDevice.GetConfiguration(out outputDeviceConfig);
            }
        }

        /// <summary>
        /// Fills Programs from the saved working graph. A running graph is only read. Otherwise a
        /// configure session is opened: each demux input program with an output program on the mux
        /// is direct, and its processing tasks and graphs are deleted. Any other is indirect; its
        /// device configurations are cached and its processing graphs and tasks are recreated when
        /// incomplete. The session is always discarded at the end.
        /// </summary>
        public void LoadCurrentConfiguration()
        {
			this.CheckOperationValidity();

			this._programs.Clear();
			SLGGraph graph;
			SLGServer server;
			this._schedulerDesc.Scheduler.GetServer(this.WorkingServerName,out server);
            if (server == null)
			{
				throw new System.InvalidOperationException();
			}
			server.GetGraphByName(this._workingGraphName,out graph);
			if(graph==null)
            {
                throw new System.InvalidOperationException();
            }
			graph.Update();
			// A running graph is only read, through UpdateProgramsOnWorkingGraph.
			if(graph.State==SLGGraphState.SLGGraphState_Running)
			{
				this._workingGraph=graph;
				this.UpdateProgramsOnWorkingGraph();
				return;
			}

			int hr=graph.BeginConfigure();
			if(hr==HR.S_OK)
			{
				try
				{
					graph.ParseProgram();
					SLGInputDevice demuxDevice;
					this.GetDemuxDevice(graph,out demuxDevice);
					
					SLGOutputDevice muxDevice;
					this.GetMuxDevice(graph,out muxDevice);
					
					IEnumerator<SLGInputProgram> progsEnums=demuxDevice.GetInputProgramsEnumerator();
					if(progsEnums!=null)
					{
						progsEnums.Reset();
						while(progsEnums.MoveNext())
						{
							if(progsEnums.Current!=null)
							{
                                progsEnums.Current.UpdateStreamsInfo();
								InputProgram program=new InputProgram(progsEnums.Current);
								SLGOutputProgram outProgram;
								progsEnums.Current.GetOutputProgram(muxDevice,progsEnums.Current.Index,out outProgram);
								if(outProgram!=null)
								{
									program.DirectConnect=true;
									program.Connected=true;
                                    // A direct program needs no processing graphs, so any left
                                    // over for its pid are removed.
                                    this.DeleteProcessingTask(program.Pid);
                                    this.DeleteProcessingGraphs(program.Pid);
								}
								else
								{
									program.DirectConnect=false;
									string inDevConf,outDevConf;
									this.GetInputProgramDevicesConfig(progsEnums.Current.Index,out inDevConf,out outDevConf);
									program.InputDeviceConfig=inDevConf;
									program.OutputDeviceConfig=outDevConf;
									program.Connected=true;

                                    bool bSplicing = false;
                                    // Missing or half-present processing graphs are rebuilt in the
                                    // mode ContainsProcessingGraphs reported, e.g. the splicer
                                    // mode if only the splicer graph and one of NR/VP exist.
                                    if (!this.ContainsProcessingGraphs(program.Pid, out bSplicing))
                                    {
                                        program.IsSplicing = bSplicing;
                                        this.DeleteProcessingTask(program.Pid);
                                        this.DeleteProcessingGraphs(program.Pid);
                                        this.CreateProcessingGraphs(program.IsSplicing, program.Pid);
                                        this.CreateProcessingTask(program.IsSplicing, program.Pid);
                                    }
                                    program.IsSplicing = bSplicing;
                                }
								this._programs.Add(program);
							}
						}
					}
				}
				catch
				{
				}
				finally
				{
					// EndConfigure(false) discards any changes to the working graph; the
					// processing graphs and tasks changed above are separate and stay as they are.
					graph.EndConfigure(false);
				}
			}
        }
        
		/// <summary>
		/// Reads the programs of the cached working graph. No configure session is needed, so
		/// LoadCurrentConfiguration can call it for a running graph.
		/// </summary>
		public void UpdateProgramsOnWorkingGraph()
		{
			// A running graph is read as is: direct when an output program on the mux exists,
			// indirect when both per-program devices exist. IsSplicing is not set here.
			this.CheckOperationValidity();
			
            this._programs.Clear();
			SLGInputDevice demuxDevice;
			this.GetDemuxDevice(this._workingGraph,out demuxDevice);
		
			SLGOutputDevice muxDevice;
			this.GetMuxDevice(this._workingGraph,out muxDevice);
			
					
			IEnumerator<SLGInputProgram> progsEnums=demuxDevice.GetInputProgramsEnumerator();
			if(progsEnums!=null)
			{
				progsEnums.Reset();
				while(progsEnums.MoveNext())
				{
					if(progsEnums.Current!=null)
					{
						InputProgram program=new InputProgram(progsEnums.Current);
						SLGOutputProgram outProgram;
						progsEnums.Current.GetOutputProgram(muxDevice,progsEnums.Current.Index,out outProgram);
						if(outProgram!=null)
						{
							program.DirectConnect=true;
							program.Connected=true;
						}
						else
						{
							program.DirectConnect=!this.CheckIndirectConnection(progsEnums.Current);
							string inDevConf,outDevConf;
							this.GetInputProgramDevicesConfig(progsEnums.Current.Index,out inDevConf,out outDevConf);
							program.InputDeviceConfig=inDevConf;
							program.OutputDeviceConfig=outDevConf;
							program.Connected=true;
						}
						this._programs.Add(program);
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds Programs from the working graph's programs fed by the demultiplexer, within an
		/// open configure session. A program with no input program on the demux is connected
		/// directly here. One whose input program has no mux output goes through
		/// CheckIndirectConnection, which may also connect it directly.
		/// </summary>
		public void UpdatePrograms()
		{
			this.CheckConfigurationOperationValidity();
			
            this._programs.Clear();
			SLGInputDevice demuxDevice;
			this.GetDemuxDevice(this._workingGraph,out demuxDevice);
		
			SLGOutputDevice muxDevice;
			this.GetMuxDevice(this._workingGraph,out muxDevice);
			
					
			IEnumerator<SLGProgram> progsEnums=this._workingGraph.GetProgramsEnumerator();
			if(progsEnums!=null)
			{
				progsEnums.Reset();
				while(progsEnums.MoveNext())
				{
					if(progsEnums.Current!=null)
					{
                        // The demultiplexer is compared by reference, so the program's InputDevice
                        // must be the same object GetDemuxDevice returned.
                        if (progsEnums.Current.InputDevice == demuxDevice)
                        {
                            InputProgram program = new InputProgram(progsEnums.Current);
                            SLGInputProgram inProgram;
                            this.GetInputProgramByIndex(demuxDevice, progsEnums.Current.Index, out inProgram);
                            if (inProgram != null)
                            {
                                SLGOutputProgram outProgram;
                                inProgram.GetOutputProgram(muxDevice,progsEnums.Current.Index, out outProgram);
                                if (outProgram != null)
                                {
                                    program.DirectConnect = true;
                                    program.Connected = true;
                                }
                                else
                                {
                                    program.DirectConnect = !this.CheckIndirectConnection(progsEnums.Current);
									// Only indirectly connected programs are checked for
									// processing graphs to learn whether they use the splicer.
									if(!program.DirectConnect)
									{
										bool bSplicing;
										this.ContainsProcessingGraphs(program.Pid,out bSplicing);
										program.IsSplicing=bSplicing;
                                    }
									string inDevConf,outDevConf;
									this.GetInputProgramDevicesConfig(progsEnums.Current.Index,out inDevConf,out outDevConf);
									program.InputDeviceConfig=inDevConf;
									program.OutputDeviceConfig=outDevConf;
                                    program.Connected = true;
                                }
                            }
                            else
                            {
                                this.ConnectDirect(progsEnums.Current);
                                program.DirectConnect = true;
                                program.Connected = true;
                            }

                            this._programs.Add(program);
                        }
					}
				}
			}
		}

        /// <summary>
        /// Accepts multiplexer types whose display name is the NET mux name or one of the ASI mux
        /// names, compared ignoring case.
        /// </summary>
        private bool IsOutputASINETMuxDeviceType(SLGDeviceType deviceType)
		{
            if (deviceType == null || string.Compare(deviceType.DeviceType, DeviceManager._cOutputMuxDeviceType, true) != 0 
				|| string.Compare(deviceType.DeviceSubtype,DeviceManager._cOutputMuxDeviceSubtype,true)!=0)
            {
				return false;
            }
			if(string.Compare(deviceType.DisplayName,DeviceManager._cOutputNETMuxDeviceName,true)==0)
			{
				return true;
			}
			else
			{
				for(int i=0;i<this._outputASIMuxDevicesNames.Length;i++)
				{
					if(string.Compare(deviceType.DisplayName,this._outputASIMuxDevicesNames[i],true)==0)
					{
						return true;
					}					
				}
            }
			return false;
        }
        
		/// <summary>
		/// True only for the raw TS output type with matching type, subtype and display name.
		/// </summary>
		private bool IsOutputRawTsDeviceType(SLGDeviceType deviceType)
        {
            if (deviceType!=null && string.Compare(deviceType.DeviceType, DeviceManager._cOutputRawTsDeviceType,true) == 0 &&
                string.Compare(deviceType.DeviceSubtype, DeviceManager._cOutputRawTsDeviceSubtype, true) == 0 
				&&  string.Compare(deviceType.DisplayName, DeviceManager._cOutputRawTsDeviceName,true)==0)
            {
				return true;
            }

			return false;
        }

        /// <summary>
        /// Rebuilds OutputDeviceTypes from the working server, keeping raw TS output and ASI/NET
        /// multiplexer types; with no server name set the list is left unchanged.
        /// </summary>
        public void UpdateOutputDeviceTypes()
        {
			if (!this._schedulerDesc.Scheduler.IsConnected)
            {
                throw new System.InvalidOperationException(StringResources.DeviceManager_NotConnected);
			}
			
			if(string.IsNullOrEmpty(WorkingServerName))
			{
				return;
			}

            this._outputDeviceTypes.Clear();
            SLGServer server;
            this._schedulerDesc.Scheduler.GetServer(this.WorkingServerName, out server);
            if (server != null)
            {
                server.UpdateOutputDevices();
                server.UpdateGraphs();
                IEnumerator enums;
                if (server.GetOutputDevicesEnumenator(out enums) != HR.S_OK)
                {
                    throw new System.InvalidOperationException();
                }
                enums.Reset();
                while (enums.MoveNext())
                {
                    SLGDeviceType outputDev = enums.Current as SLGDeviceType;
                    if ( this.IsOutputRawTsDeviceType(outputDev) || this.IsOutputASINETMuxDeviceType(outputDev))
                    {
                        this._outputDeviceTypes.Add(outputDev);
                    }
                }
            }
        }
        
        /// <summary>
        /// Connects every program of the working graph directly. Throws if the demultiplexer
        /// already has input programs or the multiplexer has output programs, so existing
        /// connections are never duplicated.
        /// </summary>
        public void ConnectInOutDevices()
        {
            this.CheckConfigurationOperationValidity();

            SLGInputDevice inDevice;
            this.GetDemuxDevice(_workingGraph, out inDevice);
            SLGOutputDevice outDevice;
			this.GetMuxDevice(_workingGraph,out outDevice);
			if(inDevice!=null && outDevice!=null)
			{
				// The check runs only when both devices exist; otherwise the listing and
				// connecting below go ahead.
				if(this.HasInputPrograms(inDevice) || this.HasOutputProgram(outDevice))
				{
					throw new System.InvalidOperationException();
				}
			}
			if(_workingGraph.ListProgram()!=HR.S_OK)
			{
				throw new System.InvalidOperationException("Unable to list program");
			}
            IEnumerator<SLGProgram> progEnums = _workingGraph.GetProgramsEnumerator();
            progEnums.Reset();
            while(progEnums.MoveNext())
            {
                // for each graph stream add input stream into demux device and output
                // stream into mux device
                ConnectDirect(progEnums.Current);
            }
        }
        
		/// <summary>
		/// Connects one program straight through: on the demultiplexer an input program
		/// "Program{index}" with all streams in use, and on the multiplexer an output program of
		/// the same number named "OutProgram{index}", using the first stream's PID and mapping each
		/// PID to itself. Programs from other input devices are skipped.
		/// </summary>
		private void ConnectDirect(SLGProgram program)
		{
			if(program==null)
			{
				throw new System.ArgumentNullException();
			}
			this.CheckConfigurationOperationValidity();
			
			SLGInputDevice inDevice;
            this.GetDemuxDevice(_workingGraph, out inDevice);
            SLGOutputDevice outDevice;
			this.GetMuxDevice(_workingGraph,out outDevice);

			if(program.InputDevice.Name==inDevice.Name)
			{
				IEnumerator<SLGStream> streamsEnum=program.GetStreamsEnumerator();
				streamsEnum.Reset();
				List<uint> streamPIDList=new List<uint>();
				List<bool> useList=new List<bool>();
				while(streamsEnum.MoveNext())
				{
					streamPIDList.Add(streamsEnum.Current.PID);
					useList.Add(true);
                }
				SLGInputProgram inProg;
				inDevice.AddInputProgram(string.Format("Program{0}",program.Index),program.Index,streamPIDList.ToArray(),useList.ToArray(),out inProg);
				if(inProg!=null)
				{
					SLGOutputProgram outProg;
					// A program with no streams makes streamPIDList[0] throw
					// ArgumentOutOfRangeException.
					inProg.AddOutputProgram(outDevice,program.Index,streamPIDList[0],string.Format("OutProgram{0}",
						program.Index),streamPIDList.ToArray(),streamPIDList.ToArray(),out outProg);
				}
            }
		}
		/// <summary>
		/// Connects directly only the first demultiplexer program whose Index equals pid; no match
		/// does nothing.
		/// </summary>
		public void ConnectDirect(uint pid)
		{
			this.CheckConfigurationOperationValidity();
			SLGInputDevice inDevice;
            this.GetDemuxDevice(_workingGraph, out inDevice);
			
            IEnumerator<SLGProgram> progEnums = _workingGraph.GetProgramsEnumerator();
            progEnums.Reset();
            while(progEnums.MoveNext())
            {
                // for each graph stream add input stream into demux device and output
                // stream into mux device
                SLGProgram program = progEnums.Current;
				if(program.InputDevice.Name==inDevice.Name && program.Index==pid)
				{
					ConnectDirect(program);
					break;
				}
            }
		}
        /// <summary>
        /// First input device of graph whose type and subtype are the demultiplexer ones and whose
        /// display name equals _demuxName exactly; after SelectMuxType changes the name, a
        /// different device, or none, is found.
        /// </summary>
        private void GetDemuxDevice(SLGGraph graph, out SLGInputDevice inputDevice)
        {
            inputDevice = null;
            if (graph != null)
            {
                IEnumerator<SLGInputDevice> inDevEnum = graph.GetInputDevicesEnumerator();
                inDevEnum.Reset();
				string demuxName=this._demuxName;
                while (inDevEnum.MoveNext())
                {
                    if (inDevEnum.Current.DeviceType != null && inDevEnum.Current.DeviceType.DeviceType == DeviceManager._cInputDemuxDeviceType
                        && inDevEnum.Current.DeviceType.DeviceSubtype == DeviceManager._cInputDemuxDeviceSubtype
						&& string.Compare(inDevEnum.Current.DeviceType.DisplayName,demuxName)==0)
                    {
                        inputDevice = inDevEnum.Current;
                        break;
                    }
                }
            }
		}

        /// <summary>
        /// Multiplexer counterpart of GetDemuxDevice, matched against _muxName.
        /// </summary>
        private void GetMuxDevice(SLGGraph graph, out SLGOutputDevice outputDevice)
        {
            outputDevice = null;
            if (graph != null)
            {
                IEnumerator<SLGOutputDevice> outDevEnum = graph.GetOutputDevicesEnumerator();
                outDevEnum.Reset();
				string muxName=this._muxName;
                while (outDevEnum.MoveNext())
                {
                    if (outDevEnum.Current.DeviceType != null && outDevEnum.Current.DeviceType.DeviceType == DeviceManager._cOutputMuxDeviceType
                        && outDevEnum.Current.DeviceType.DeviceSubtype == DeviceManager._cOutputMuxDeviceSubtype
						&& string.Compare(outDevEnum.Current.DeviceType.DisplayName,muxName)==0)
                    {
                        outputDevice = outDevEnum.Current;
                        break;
                    }
                }
            }
        }
        
		/// <summary>
		/// True when the device has at least one input program, after refreshing its configuration.
		/// </summary>
		private bool HasInputPrograms(SLGInputDevice inputDevice)
		{
			inputDevice.UpdateConfiguration();
			IEnumerator<SLGInputProgram> progEnums=inputDevice.GetInputProgramsEnumerator();
			progEnums.Reset();
			if(progEnums.MoveNext())
			{
				return true;
			}
			return false;
        }

		/// <summary>
		/// True when the device has at least one output program, after refreshing its
		/// configuration.
		/// </summary>
		private bool HasOutputProgram(SLGOutputDevice outputDevice)
		{
			outputDevice.UpdateConfiguration();
			IEnumerator<SLGOutputProgram> progEnums=outputDevice.GetOutputProgramsEnumerator();
			progEnums.Reset();
			if(progEnums.MoveNext())
			{
				return true;
			}
			return false;
		}

        /// <summary>
        /// Pushes base device values into the splicer graph of pid in its own configure session. A
        /// non-empty baseInputDeviceConfiguration feeds the splicer's "Output: IP" device; a
        /// non-empty baseOutputDeviceConfiguration feeds its "Input: IP" device; pass an empty
        /// string to skip a side. A missing server or graph throws; failures inside the session
        /// discard it silently.
        /// </summary>
        public void AutoConfigureSplGraph(uint pid, string baseInputDeviceConfiguration, string baseOutputDeviceConfiguration)
        {
			string graphName = string.Format("{0}{1}{2}{3}",
						DeviceManager._cGraphPrefix,
						App.s_remuxerInd,
						DeviceManager._cSplicerPrefix,
						pid);
            SLGGraph graph;
            SLGServer server;
            this._schedulerDesc.Scheduler.GetServer(this.WorkingServerName, out server);
			if(server == null)
			{
					throw new System.InvalidOperationException("server == null");
			}
            server.GetGraphByName(graphName, out graph);
			if(graph == null)
			{
					throw new System.InvalidOperationException("graph == null");
            }
			graph.Update();
			int hr=graph.BeginConfigure();
			if(hr==HR.S_OK)
			{
				try
				{
					// output device
					SLGOutputDevice outputDevice;
					this.GetOutputDeviceByName(graphName,"Output: IP",out outputDevice);
					if(outputDevice==null)
					{
						throw new System.InvalidOperationException("outputDeivce == null");
					}
					XmlDocument xmlDoc=new XmlDocument();
					if(!String.IsNullOrEmpty(baseInputDeviceConfiguration))
					{
						// The base input device's input-device GUID pair is read and written below
						// under the output-device pair of the splicer's output device.
						xmlDoc.LoadXml(string.Format("<Config>{0}</Config>",baseInputDeviceConfiguration));
						
						string inputIPAddr;
						this.GetParamValueByGUID(xmlDoc,"{ED452CD2-D540-4555-B58E-9F2AF67BA21C}",out inputIPAddr);
						string inputIPPortStr; 
						this.GetParamValueByGUID(xmlDoc,"{756BB21C-4732-4eb5-99B6-35D67E95073A}",out inputIPPortStr);
						string outputDeviceConfig;
						outputDevice.GetConfiguration(out outputDeviceConfig);
						outputDeviceConfig=string.Format("<Config>{0}</Config>",outputDeviceConfig);
						xmlDoc.LoadXml(outputDeviceConfig);

						this.SetParamValueByGUID(xmlDoc,"{16A8E6D3-6A4A-4b26-8677-125BC1EFF983}",inputIPAddr);
						this.SetParamValueByGUID(xmlDoc,"{D8202100-0F52-49a7-A033-14E4F1BB896A}",inputIPPortStr);
						if(outputDevice.SetConfiguration(outputDevice.Name,outputDevice.DeviceType,GetFormattedConfig(
							xmlDoc))!=HR.S_OK)
						{
							throw new System.InvalidOperationException("outputDeivce.SetConfiguration(outputDeivce.Name, outputDeivce.DeviceType, GetFormattedConfig(xmlDoc)) != HR.S_OK");
						}
                    }
					// input device
					SLGInputDevice inputDevice;
					this.GetInputDeviceByName(graphName,"Input: IP",out inputDevice);
					if(inputDevice==null)
					{
						throw new System.InvalidOperationException("inputDeivce == null");
					}
					if(!String.IsNullOrEmpty(baseOutputDeviceConfiguration))
					{
						// The base output device's output-device GUID pair is read and written
						// below under the input-device pair of the splicer's input device.
						xmlDoc.LoadXml(string.Format("<Config>{0}</Config>",baseOutputDeviceConfiguration));
						string outputIPAddr;
						this.GetParamValueByGUID(xmlDoc,"{16A8E6D3-6A4A-4b26-8677-125BC1EFF983}",out outputIPAddr);
						string outputIPPortStr; 
						this.GetParamValueByGUID(xmlDoc,"{D8202100-0F52-49a7-A033-14E4F1BB896A}",out outputIPPortStr);
						string inputDeviceConfig;
						inputDevice.GetConfiguration(out inputDeviceConfig);
						inputDeviceConfig=string.Format("<Config>{0}</Config>",inputDeviceConfig);
						xmlDoc.LoadXml(inputDeviceConfig);
						this.SetParamValueByGUID(xmlDoc,"{ED452CD2-D540-4555-B58E-9F2AF67BA21C}",outputIPAddr);
						this.SetParamValueByGUID(xmlDoc,"{756BB21C-4732-4eb5-99B6-35D67E95073A}",outputIPPortStr);
						if(inputDevice.SetConfiguration(inputDevice.Name,inputDevice.DeviceType,GetFormattedConfig(
							xmlDoc))!=HR.S_OK)
						{
							throw new System.InvalidOperationException("inputDeivce.SetConfiguration(inputDeivce.Name, inputDeivce.DeviceType, GetFormattedConfig(xmlDoc)) != HR.S_OK");
						}
                    }
					graph.EndConfigure(true);
				}
				catch
				{
					graph.EndConfigure(false);
                }
            }
        }

        /// <summary>
        /// configuration is wrapped in &lt;Config&gt; before parsing because device XML has no
        /// single root.
        /// </summary>
        public void AutoConfigureNRGraph(uint pid, string configuration)
        {
			string graphName = string.Format("{0}{1}{2}{3}",
						DeviceManager._cGraphPrefix,
						App.s_remuxerInd,
						DeviceManager._cNRPrefix,
						pid);
            SLGGraph graph;
            SLGServer server;
            this._schedulerDesc.Scheduler.GetServer(this.WorkingServerName, out server);
			if(server == null)
			{
					throw new System.InvalidOperationException();
			}
            server.GetGraphByName(graphName, out graph);
			if(graph == null)
			{
					throw new System.InvalidOperationException();
			}
			graph.Update();
			int hr=graph.BeginConfigure();
			if(hr==HR.S_OK)
			{
				try
				{
					// input device
					SLGInputDevice inputDevice;
					this.GetInputDeviceByName(graphName,"Input: IP",out inputDevice);
					if(inputDevice==null)
					{
						throw new System.InvalidOperationException();
					}
					XmlDocument xmlDoc=new XmlDocument();
					xmlDoc.LoadXml(string.Format("<Config>{0}</Config>",configuration));
					string outputIPAddr;
					this.GetParamValueByGUID(xmlDoc,"{16A8E6D3-6A4A-4b26-8677-125BC1EFF983}",out outputIPAddr);
					string outputIPPortStr; 
					this.GetParamValueByGUID(xmlDoc,"{D8202100-0F52-49a7-A033-14E4F1BB896A}",out outputIPPortStr);
					string inputDeviceConfig;
					inputDevice.GetConfiguration(out inputDeviceConfig);
					inputDeviceConfig=string.Format("<Config>{0}</Config>",inputDeviceConfig);
					xmlDoc.LoadXml(inputDeviceConfig);
					this.SetParamValueByGUID(xmlDoc,"{ED452CD2-D540-4555-B58E-9F2AF67BA21C}",outputIPAddr);
					this.SetParamValueByGUID(xmlDoc,"{756BB21C-4732-4eb5-99B6-35D67E95073A}",outputIPPortStr);
					if(inputDevice.SetConfiguration(inputDevice.Name,inputDevice.DeviceType,GetFormattedConfig(
						xmlDoc))!=HR.S_OK)
					{
						throw new System.InvalidOperationException();
					}
                    graph.EndConfigure(true);
				}
				catch
				{
					graph.EndConfigure(false);
                }

            }
        }

        /// <summary>
        /// Updates the working graph's RemultOutDev_&lt;pid&gt; from a processing graph input
        /// device configuration, copying its input-device GUID pair into the output-device pair,
        /// and returns the Settings text written. Throws when the device is missing or the set
        /// fails. Opens no configure session of its own.
        /// </summary>
        public string AutoConfigureBaseGraphOutputDevice(uint pid, string configuration)
        {
            string outputDeviceName=string.Format("{0}_{1}",
								DeviceManager._cOutputDevicePrefix,
								pid);
            SLGOutputDevice outputDevice;
            this.GetOutputDeviceByName(_workingGraphName,outputDeviceName, out outputDevice);
			if(outputDevice==null)
			{
				throw new System.InvalidOperationException();
            }
			XmlDocument xmlDoc=new XmlDocument();
			configuration=string.Format("<Config>{0}</Config>",configuration);
			xmlDoc.LoadXml(configuration);
			string ipInputAddr;
			this.GetParamValueByGUID(xmlDoc,"{ED452CD2-D540-4555-B58E-9F2AF67BA21C}",out ipInputAddr);
			string ipInputPort;
			this.GetParamValueByGUID(xmlDoc,"{756BB21C-4732-4eb5-99B6-35D67E95073A}",out ipInputPort);
			string outputDeviceConfig;
			outputDevice.GetConfiguration(out outputDeviceConfig);
			outputDeviceConfig=string.Format("<Config>{0}</Config>",outputDeviceConfig);
			xmlDoc.LoadXml(outputDeviceConfig);
			this.SetParamValueByGUID(xmlDoc,"{16A8E6D3-6A4A-4b26-8677-125BC1EFF983}",ipInputAddr);
			this.SetParamValueByGUID(xmlDoc,"{D8202100-0F52-49a7-A033-14E4F1BB896A}",ipInputPort);
			string outputDeviceConfigStr=GetFormattedConfig(xmlDoc);
			if(outputDevice.SetConfiguration(outputDevice.Name,outputDevice.DeviceType,outputDeviceConfigStr) != HR.S_OK)
			{
				throw new System.InvalidOperationException();
            }
            return outputDeviceConfigStr;
        }

        /// <summary>
        /// Writes the input-device values of a base input device configuration into the VP graph's
        /// "Output: IP" device under the output-device GUID pair; errors within the session discard
        /// it without reporting.
        /// </summary>
        public void AutoConfigureVPGraph(uint pid,string configuration)
        {
			string graphName = string.Format("{0}{1}{2}{3}",
						DeviceManager._cGraphPrefix,
						App.s_remuxerInd,
						DeviceManager._cVPPrefix,
						pid);
            SLGGraph graph;
            SLGServer server;
            this._schedulerDesc.Scheduler.GetServer(this.WorkingServerName, out server);
			if(server == null)
			{
					throw new System.InvalidOperationException();
			}
            server.GetGraphByName(graphName, out graph);
			if(graph == null)
			{
					throw new System.InvalidOperationException();
            }
			graph.Update();
			int hr=graph.BeginConfigure();
			if(hr==HR.S_OK)
			{
				try
				{
					// output device
					SLGOutputDevice outputDevice;
					this.GetOutputDeviceByName(graphName,"Output: IP",out outputDevice);
					if(outputDevice==null)
					{
						throw new System.InvalidOperationException();
					}
					XmlDocument xmlDoc=new XmlDocument();
					xmlDoc.LoadXml(string.Format("<Config>{0}</Config>",configuration));
					string outputIPAddr;
					this.GetParamValueByGUID(xmlDoc,"{ED452CD2-D540-4555-B58E-9F2AF67BA21C}",out outputIPAddr);
					string outputIPPortStr; 
					this.GetParamValueByGUID(xmlDoc,"{756BB21C-4732-4eb5-99B6-35D67E95073A}",out outputIPPortStr);
					string outputDeviceConfig;
					outputDevice.GetConfiguration(out outputDeviceConfig);
					outputDeviceConfig=string.Format("<Config>{0}</Config>",outputDeviceConfig);
					xmlDoc.LoadXml(outputDeviceConfig);
					this.SetParamValueByGUID(xmlDoc,"{16A8E6D3-6A4A-4b26-8677-125BC1EFF983}",outputIPAddr);
					this.SetParamValueByGUID(xmlDoc,"{D8202100-0F52-49a7-A033-14E4F1BB896A}",outputIPPortStr);
					if(outputDevice.SetConfiguration(outputDevice.Name,outputDevice.DeviceType,GetFormattedConfig(
						xmlDoc))!=HR.S_OK)
					{
						throw new System.InvalidOperationException();
					}
                    graph.EndConfigure(true);
				}
				catch
				{
					graph.EndConfigure(false);
                }
            }
        }
        /// <summary>
        /// Updates the working graph's RemultInDev_&lt;pid&gt; from a processing graph output
        /// device configuration, copying its output-device GUID pair into the input-device pair,
        /// and returns the Settings text written. Throws when the device is missing or the set
        /// fails.
        /// </summary>
        public string AutoConfigureBaseGraphInputDevice(uint pid, string configuration)
        {
            string inputDeviceName=string.Format("{0}_{1}",
								DeviceManager._cInputDevicePrefix,
								pid);
            SLGInputDevice inputDevice;
            this.GetInputDeviceByName(_workingGraphName, inputDeviceName, out inputDevice);
			if(inputDevice==null)
			{
				throw new System.InvalidOperationException();
            }
			XmlDocument xmlDoc=new XmlDocument();
			configuration=string.Format("<Config>{0}</Config>",configuration);
			xmlDoc.LoadXml(configuration);
			string ipOutputAddr;
			this.GetParamValueByGUID(xmlDoc,"{16A8E6D3-6A4A-4b26-8677-125BC1EFF983}",out ipOutputAddr);
			string ipOutputPort;
			this.GetParamValueByGUID(xmlDoc,"{D8202100-0F52-49a7-A033-14E4F1BB896A}",out ipOutputPort);
			string inputDeviceConfig;
			inputDevice.GetConfiguration(out inputDeviceConfig);
			inputDeviceConfig=string.Format("<Config>{0}</Config>",inputDeviceConfig);
			xmlDoc.LoadXml(inputDeviceConfig);
			this.SetParamValueByGUID(xmlDoc,"{ED452CD2-D540-4555-B58E-9F2AF67BA21C}",ipOutputAddr);
			this.SetParamValueByGUID(xmlDoc,"{756BB21C-4732-4eb5-99B6-35D67E95073A}",ipOutputPort);
			string inputDeviceConfigStr=GetFormattedConfig(xmlDoc);
			if(inputDevice.SetConfiguration(inputDevice.Name,inputDevice.DeviceType,inputDeviceConfigStr) != HR.S_OK)
			{
				throw new System.InvalidOperationException();
            }
            return inputDeviceConfigStr;
        }

        #endregion Private methods
    }
}
