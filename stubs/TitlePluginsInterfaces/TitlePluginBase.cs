// Stand-in for the title host's plug-in SDK (TitlePluginsInterfaces): the engine that the title
// plug-ins derive from. One STA thread per title window loads the template, renders frames into a
// RenderTargetBitmap and puts them into the FIFO; Start, Stop, Abort, Load and Save drive it and
// call the plug-in's *Internal hooks. Modelled on the engine 006_GeneralBackgroundPluginNS holds inline.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;

namespace TitlePluginsInterfaces
{
    public abstract class TitlePluginBase : ITitlePlugin, IFifoPoolUser
    {
        private static readonly string s_xmlFieldXamlFile = "XamlFile";
        private static readonly string s_xmlFieldUseDefaultXaml = "UseDefaultXaml";

        #region Fields

        protected string m_xamlFile = string.Empty;
        protected bool m_bUseDefaultFile = true;
        protected string m_projectPath = string.Empty;
        protected string m_dataBaseAddress = "net.tcp://localhost:4765/SLSportDataBase/";

        protected internal Fifo m_regionFifo;
        protected FifoPool _fifoPool;
        protected ManualResetEvent m_animationStopEvent = new ManualResetEvent(false);
        protected ManualResetEvent m_firstTimeDataUpdated = new ManualResetEvent(false);
        protected int m_globalShot;
        protected int m_fifoSize = 10;

        protected uint m_width = 720;
        protected uint m_height = 576;
        protected uint m_bpps = 4;

        protected RenderTargetBitmap[] m_renderTargerBMPs;
        protected UserControl[] m_titleWndCtrls;
        protected int m_titleWndsCount;

        protected Thread[] m_regionAnimationThreads;
        protected Dispatcher[] m_regionAnimationThreadDispatcher;
        private int m_animThreadStartedCount;

        protected bool _bRunning;
        protected bool _bShowFIFOStopBalloon;
        protected Thread _updateThread;
        protected ManualResetEvent _updateThreadStopEvent = new ManualResetEvent(false);
        protected FifoPlayer _fifoPlayer;
        protected ITitleLogger _logger = new TraceTitleLogger();

        #endregion

        protected TitlePluginBase()
        {
            _fifoPlayer = new FifoPlayer(this);
        }

        #region Aliases of the newer plug-ins

        protected string _xamlFile { get { return m_xamlFile; } set { m_xamlFile = value; } }
        protected uint _width { get { return m_width; } set { m_width = value; } }
        protected uint _height { get { return m_height; } set { m_height = value; } }
        protected uint _bpps { get { return m_bpps; } set { m_bpps = value; } }
        protected int _globalShot { get { return m_globalShot; } set { m_globalShot = value; } }
        protected int _fifoSize { get { return m_fifoSize; } set { m_fifoSize = value; } }

        #endregion

        #region Properties

        public abstract string Description { get; }
        public abstract string Name { get; }
        public abstract bool FullScreenTitle { get; }
        public abstract bool SupportedMultithreading { get; }
        public abstract bool SupportedRunTimeConfig { get; }

        public string XamlFile
        {
            get { return m_xamlFile; }
            set { m_xamlFile = value; }
        }

        public string ProjectPath
        {
            get { return m_projectPath; }
            set { m_projectPath = value; }
        }

        #endregion

        #region Events

        public event OnTitleAnimationErrorHandler OnTitleAnimationError;
        public event OnTitleAnimationStateHandler OnTitleAnimationStopped;
        public event OnTitleAnimationStateHandler OnTitleAnimationRun;
        public event OnTitleAnimationStateHandler OnTitleAnimationRunning;
        public event OnTitleAnimationStateHandler OnTitleAnimationStopping;
        /// <summary>The newer plug-ins: the output holds (bStop) or goes on until Take.</summary>
        public event OnTitleAnimationFIFOStopHandler OnTitleAnimationFIFOStop;

        protected void RaiseOnTitleAnimationRunning(object sender)
        {
            OnTitleAnimationStateHandler handler = OnTitleAnimationRunning;
            if (handler != null) handler(sender);
        }

        protected void RaiseOnTitleAnimationRun(object sender)
        {
            OnTitleAnimationStateHandler handler = OnTitleAnimationRun;
            if (handler != null) handler(sender);
        }

        protected void RaiseOnTitleAnimationStopping(object sender)
        {
            OnTitleAnimationStateHandler handler = OnTitleAnimationStopping;
            if (handler != null) handler(sender);
        }

        protected void RaiseOnTitleAnimationStopped(object sender)
        {
            OnTitleAnimationStateHandler handler = OnTitleAnimationStopped;
            if (handler != null) handler(sender);
        }

        protected void RaiseOnTitleAnimationError(object sender, Exception e)
        {
            OnTitleAnimationErrorHandler handler = OnTitleAnimationError;
            if (handler != null) handler(sender, e);
        }

        protected void RaiseTitleAnimationRunning() { RaiseOnTitleAnimationRunning(this); }
        protected void RaiseTitleAnimationRun() { RaiseOnTitleAnimationRun(this); }
        protected void RaiseTitleAnimationStopping() { RaiseOnTitleAnimationStopping(this); }

        protected void RaiseTitleAnimationFIFOStop(bool bStop, int atFrameNumber)
        {
            OnTitleAnimationFIFOStopHandler handler = OnTitleAnimationFIFOStop;
            if (handler != null) handler(this, bStop, atFrameNumber);
        }

        #endregion

        #region Paths

        /// <summary>A relative path resolves against the project path; "" when either is empty.</summary>
        public string GetFullPath(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || string.IsNullOrEmpty(m_projectPath))
            {
                return string.Empty;
            }
            return Path.IsPathRooted(filePath) ? filePath : Path.Combine(m_projectPath, filePath);
        }

        /// <summary>toPath relative to the folder fromPath; toPath itself when they share no root.</summary>
        protected static string MakeRelativePath(string fromPath, string toPath)
        {
            if (string.IsNullOrEmpty(fromPath) || string.IsNullOrEmpty(toPath))
            {
                return toPath;
            }
            Uri relativeUri = new Uri(fromPath + Path.DirectorySeparatorChar).MakeRelativeUri(new Uri(toPath));
            if (relativeUri.IsAbsoluteUri)
            {
                return toPath;
            }
            return Uri.UnescapeDataString(relativeUri.ToString()).Replace('/', Path.DirectorySeparatorChar);
        }

        public virtual void SetCurrentProjectPath(string projPath)
        {
            m_projectPath = projPath;
        }

        #endregion

        #region Settings

        public virtual void Load(XmlElement pluginElement)
        {
            if (pluginElement == null)
            {
                return;
            }
            m_xamlFile = pluginElement.GetAttribute(s_xmlFieldXamlFile);
            if (!bool.TryParse(pluginElement.GetAttribute(s_xmlFieldUseDefaultXaml), out m_bUseDefaultFile))
            {
                m_bUseDefaultFile = false;
            }
            LoadInternal(pluginElement);
        }

        public virtual void Save(XmlElement pluginElement)
        {
            if (pluginElement == null)
            {
                return;
            }
            pluginElement.SetAttribute(s_xmlFieldXamlFile, m_xamlFile);
            pluginElement.SetAttribute(s_xmlFieldUseDefaultXaml, m_bUseDefaultFile.ToString());
            SaveInternal(pluginElement);
        }

        public virtual void SetXAML(string fileName)
        {
            m_xamlFile = MakeRelativePath(m_projectPath, fileName);
        }

        public virtual void SetTimerObject([In, MarshalAs(UnmanagedType.IUnknown)] object timerObj)
        {
            SetTimerObjectInternal(timerObj);
        }

        public virtual void ShowConfigDialog(Window owner, out bool bOk)
        {
            ShowConfigDialogInternal(owner, out bOk);
        }

        public virtual void ShowRunTimeConfigDialog(Window owner, bool bOnStart, out bool bOk)
        {
            ShowRunTimeConfigDialogInternal(owner, bOnStart, out bOk);
        }

        #endregion

        #region Life cycle

        public void Initialize(int processorsNum, int fifoSize)
        {
            if (processorsNum <= 0)
            {
                throw new IndexOutOfRangeException(string.Format("TitlePluginBase::Initialize processorsNum out of range ({0})", processorsNum));
            }
            if (_updateThread != null)
            {
                throw new InvalidOperationException("TitlePluginBase::Initialize the update thread is running");
            }
            m_renderTargerBMPs = new RenderTargetBitmap[processorsNum];
            m_titleWndCtrls = new UserControl[processorsNum];
            m_regionAnimationThreads = new Thread[processorsNum];
            m_regionAnimationThreadDispatcher = new Dispatcher[processorsNum];
            if (_fifoPool == null)
            {
                m_regionFifo = new Fifo();
            }
            m_fifoSize = fifoSize;
            m_titleWndsCount = processorsNum;
            InitializeInternal(processorsNum, fifoSize);
        }

        public void Deinitialize()
        {
            Abort();
            if (m_regionFifo != null)
            {
                if (_fifoPool != null)
                {
                    _fifoPool.ReleaseFifo(m_regionFifo);
                }
                else
                {
                    m_regionFifo.Deinitialize();
                }
            }
            m_regionFifo = null;
            DeinitializeInternal();
            m_regionAnimationThreadDispatcher = null;
            m_regionAnimationThreads = null;
            m_titleWndCtrls = null;
            m_renderTargerBMPs = null;
        }

        public void GetFifo(out Fifo fifo)
        {
            fifo = m_regionFifo;
        }

        /// <summary>
        /// Starts one STA thread per title window, waits for the FIFO and the threads, sets up the
        /// first storyboard (StartInternal), loads the data and then lets the threads render.
        /// </summary>
        public void Start()
        {
            try
            {
                m_animThreadStartedCount = 0;
                m_firstTimeDataUpdated.Reset();
                m_animationStopEvent.Reset();
                for (int i = 0; i < m_titleWndsCount; ++i)
                {
                    if (m_regionAnimationThreads[i] == null)
                    {
                        m_regionAnimationThreads[i] = new Thread(AnimationThreadStart);
                        m_regionAnimationThreads[i].SetApartmentState(ApartmentState.STA);
                        m_regionAnimationThreads[i].IsBackground = true;
                        m_regionAnimationThreads[i].Start(i);
                    }
                }
                if (_fifoPool != null)
                {
                    int tries = 0;
                    while (m_regionFifo == null)
                    {
                        if (tries++ > 500)
                        {
                            throw new TimeoutException("TitlePluginBase::Start Unable to initialize region fifo");
                        }
                        Thread.Sleep(10);
                    }
                }
                else if (!m_regionFifo.Initialized && !m_regionFifo.InitializedEvent.WaitOne(8000))
                {
                    throw new TimeoutException("TitlePluginBase::Start Unable to initialize region fifo");
                }
                m_globalShot = 0;
                m_regionFifo.Reset(m_globalShot);

                while (Thread.VolatileRead(ref m_animThreadStartedCount) < m_titleWndsCount)
                {
                    Thread.Sleep(10);
                }
                StartInternal();
                StartDataUpdating();
                StartUpdate();
                _bRunning = true;
                m_firstTimeDataUpdated.Set();
            }
            catch
            {
                m_firstTimeDataUpdated.Set();
                throw;
            }
        }

        public void Stop()
        {
            StopInternal();
        }

        /// <summary>The newer plug-ins: the operator's "take" of a held title.</summary>
        public void Take()
        {
            TakeInternal();
        }

        /// <summary>Stops the data updating, then every animation thread (1 s each, then aborted).</summary>
        public void Abort()
        {
            try
            {
                StopUpdate();
                StopDataUpdating();
            }
            catch (Exception e)
            {
                if (_logger != null) _logger.LogText("TitlePluginBase::Abort " + e.Message);
            }
            _bRunning = false;
            m_animationStopEvent.Set();
            for (int i = 0; m_regionAnimationThreads != null && i < m_titleWndsCount; ++i)
            {
                if (m_regionAnimationThreadDispatcher[i] != null)
                {
                    m_regionAnimationThreadDispatcher[i].BeginInvokeShutdown(DispatcherPriority.Normal);
                }
                if (m_regionAnimationThreads[i] != null)
                {
                    try
                    {
                        if (!m_regionAnimationThreads[i].Join(1000))
                        {
                            m_regionAnimationThreads[i].Abort();
                        }
                    }
                    catch
                    {
                    }
                }
                m_regionAnimationThreads[i] = null;
                m_regionAnimationThreadDispatcher[i] = null;
            }
            AbortInternal();
        }

        private void AnimationThreadStart(object obj)
        {
            int threadNum = (int)obj;
            try
            {
                InitializeTitleWnd(threadNum);
                m_regionAnimationThreadDispatcher[threadNum] = Dispatcher.CurrentDispatcher;
                Interlocked.Increment(ref m_animThreadStartedCount);

                if (!m_firstTimeDataUpdated.WaitOne(8000))
                {
                    throw new TimeoutException("TitlePluginBase::AnimationThreadStart Unable to load data.");
                }
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new SendOrPostCallback(delegate { AnimationThread(threadNum); }), null);
                Dispatcher.Run();
                DeinitializeTitleWnd(threadNum);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                Interlocked.Increment(ref m_animThreadStartedCount);
                try
                {
                    DeinitializeTitleWnd(threadNum);
                }
                catch
                {
                }
                RaiseOnTitleAnimationError(this, e);
            }
        }

        /// <summary>Creates the thread's window (InitializeTitleWndInternal), sizes the FIFO and the bitmap.</summary>
        protected virtual void InitializeTitleWnd(int wndNum)
        {
            if (wndNum < 0 || wndNum >= m_titleWndsCount)
            {
                throw new IndexOutOfRangeException(string.Format("TitlePluginBase::InitializeTitleWnd titleWndNum out of range ({0})", wndNum));
            }
            InitializeTitleWndInternal(wndNum);
            UserControl ctrl = m_titleWndCtrls[wndNum];
            if (ctrl == null)
            {
                throw new NullReferenceException("TitlePluginBase::InitializeTitleWnd Unable to initialize title window");
            }
            if (!double.IsNaN(ctrl.Width) && !double.IsNaN(ctrl.Height))
            {
                m_width = (uint)ctrl.Width;
                m_height = (uint)ctrl.Height;
            }
            lock (m_titleWndCtrls)
            {
                if (_fifoPool != null)
                {
                    if (m_regionFifo == null)
                    {
                        _fifoPool.GetFifo(m_width, m_height, out m_regionFifo);
                    }
                }
                else if (!m_regionFifo.Initialized)
                {
                    m_regionFifo.Initialize(m_fifoSize, m_width, m_height, m_bpps);
                }
            }
            ctrl.Arrange(new Rect(0, 0, m_width, m_height));
            ctrl.UpdateLayout();
            m_renderTargerBMPs[wndNum] = new RenderTargetBitmap((int)m_width, (int)m_height, 96, 96, PixelFormats.Pbgra32);
        }

        protected virtual void DeinitializeTitleWnd(int wndNum)
        {
            DeinitializeTitleWndInternal(wndNum);
            if (m_titleWndCtrls != null)
            {
                m_titleWndCtrls[wndNum] = null;
            }
            if (m_renderTargerBMPs != null && m_renderTargerBMPs[wndNum] != null)
            {
                m_renderTargerBMPs[wndNum].Clear();
                m_renderTargerBMPs[wndNum] = null;
            }
        }

        /// <summary>Runs UpdateThread on its own thread until StopUpdate.</summary>
        protected void StartUpdate()
        {
            if (_updateThread != null)
            {
                return;
            }
            _updateThreadStopEvent.Reset();
            _updateThread = new Thread(delegate()
            {
                try
                {
                    UpdateThread();
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception e)
                {
                    RaiseOnTitleAnimationError(this, e);
                }
            });
            _updateThread.IsBackground = true;
            _updateThread.Start();
        }

        protected void StopUpdate()
        {
            _updateThreadStopEvent.Set();
            Thread thread = _updateThread;
            if (thread != null && !thread.Join(1000))
            {
                thread.Abort();
            }
            _updateThread = null;
        }

        #endregion

        #region Fifo pool

        public bool UseFifoPool
        {
            get { return _fifoPool != null; }
        }

        /// <summary>Only before Initialize, and only once; a private FIFO is dropped.</summary>
        public void SetFifoPool(FifoPool fifoPool)
        {
            if (m_regionAnimationThreads != null)
            {
                throw new InvalidOperationException("TitlePluginBase::SetFifoPool Unable to set fifo pool because TitlePlugin object is in the wrong state.");
            }
            if (_fifoPool == null && fifoPool != null)
            {
                if (m_regionFifo != null)
                {
                    m_regionFifo.Deinitialize();
                }
                m_regionFifo = null;
                _fifoPool = fifoPool;
            }
        }

        public void GetFifoPool(out FifoPool fifoPool)
        {
            fifoPool = _fifoPool;
        }

        public void ReleaseFifo()
        {
            if (_fifoPool != null && m_regionFifo != null)
            {
                _fifoPool.ReleaseFifo(m_regionFifo);
                m_regionFifo = null;
            }
        }

        #endregion

        #region Fifo player

        internal void FifoPlayerPaused(int frame)
        {
            OnFifoPlayerPaused();
        }

        internal void FifoPlayerUnpaused(int frame)
        {
            OnFifoPlayerUnpaused();
        }

        internal void FifoPlayerStopped(int frame)
        {
            RaiseOnTitleAnimationStopped(this);
        }

        #endregion

        #region Hooks of the plug-ins

        protected virtual void InitializeInternal(int processorsNum, int fifoSize) { }
        protected virtual void DeinitializeInternal() { }
        protected virtual void InitializeTitleWndInternal(int titleWndNum) { }
        protected virtual void DeinitializeTitleWndInternal(int titleWndNum) { }
        protected virtual void LoadInternal(XmlElement pluginElement) { }
        protected virtual void SaveInternal(XmlElement pluginElement) { }
        protected virtual void SetTimerObjectInternal(object timerObj) { }

        protected virtual void ShowConfigDialogInternal(Window owner, out bool bOk)
        {
            ShowConfigDialogInternal(out bOk);
        }

        protected virtual void ShowConfigDialogInternal(out bool bOk)
        {
            bOk = true;
        }

        protected virtual void ShowRunTimeConfigDialogInternal(Window owner, bool bOnStart, out bool bOk)
        {
            ShowRunTimeConfigDialogInternal(bOnStart, out bOk);
        }

        protected virtual void ShowRunTimeConfigDialogInternal(bool bOnStart, out bool bOk)
        {
            bOk = true;
        }

        protected virtual void StartInternal() { }
        protected virtual void StopInternal() { }
        protected virtual void AbortInternal() { }
        protected virtual void TakeInternal() { }
        protected virtual void UpdateThread() { }
        protected virtual void StartDataUpdating() { }
        protected virtual void StopDataUpdating() { }
        protected virtual void OnFifoPlayerPaused() { }
        protected virtual void OnFifoPlayerUnpaused() { }

        /// <summary>Renders the next frame of window threadNum into the FIFO and reposts itself.</summary>
        protected abstract unsafe void AnimationThread(int threadNum);

        #endregion
    }
}
