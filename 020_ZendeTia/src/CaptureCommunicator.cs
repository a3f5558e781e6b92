/*
 * Keeps a message-queue link to a remote capture station. Initialize or Load creates the COM
 * connection and queue, Run starts two background threads, and Stop joins those threads again. One
 * thread resends every stored request as a query each s_updateTimeout ms. The other polls the
 * queue each s_replyTimeout ms and passes matching answer bodies to OnFromCaptureCmd on the
 * dispatcher. Every send or receive failure goes through CommunicationErrorHandler, which sets the
 * error text and status and posts Stop. ViewCanvas is a canvas that sizes itself to fit its
 * children.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using SLMessageQueue2Lib;

namespace ZendeTia
{

     #region CaptureCommunicator
    // ----------------------------------------------------------------
    //                    class CaptureCommunicator
    // ----------------------------------------------------------------
    public partial class CaptureCommunicator : DependencyObject, IStorable
    {
        #region delegates
        /// <summary>
        /// Raised on the dispatcher by CommunicationErrorHandler with the error text, the library's
        /// error code and the numeric result code.
        /// </summary>
        public delegate void OnFromCaptureErrorHandler(string error ,SLMSErrorCode errorCode, int resultCode);
        public OnFromCaptureErrorHandler OnFromCaptureError = null;
        /// <summary>
        /// Receives each delivered answer body from FromCaptureThread, and receives s_stopCmd after
        /// any handled communication error.
        /// </summary>
        public delegate void FromCaptureCommandHandler(string cmd);
        public FromCaptureCommandHandler OnFromCaptureCmd = null;
        #endregion

        #region enum
        /// <summary>
        /// Run sets Pending before it starts the threads, and wait timeouts set it again. A
        /// matching answer or stopping the receive thread sets Ok. Any other failure sets Error.
        /// </summary>
        public enum enum_ConnectionStatus
        {
            Ok,
            Pending,
            Error
        }
        #endregion

        #region Constants
        /// <summary>
        /// Milliseconds the receive thread waits on its stop event between polls.
        /// </summary>
        public static int s_replyTimeout = 50;
        /// <summary>
        /// Milliseconds between rounds of resending the request list.
        /// </summary>
        public static int s_updateTimeout = 1000;
        /// <summary>
        /// Milliseconds Stop waits for each thread to join before it aborts that thread.
        /// </summary>
        public static int s_threadWaitTime = 1000;
        public static int s_pendingMaxValue = 100;
        /// <summary>
        /// Passed with the host name to CheckSoftwareId. Run does not start unless that check
        /// succeeds.
        /// </summary>
        static uint s_remoteCaptureSoftwareId = 12324;
        #endregion

        #region dependency properies
        public static readonly DependencyProperty InitializedProperty;
        /// <summary>
        /// Set only through SetValue in Initialize, Load and Deinitialize. It is read with a plain
        /// GetValue, so it needs the owning thread.
        /// </summary>
        public bool Initialized
        {
            get { return (bool)GetValue(InitializedProperty); }
        }

        public static readonly DependencyProperty RunStateProperty;
        /// <summary>
        /// True between a successful Run and Stop. Initialize and Deinitialize return early while
        /// it is true.
        /// </summary>
        public bool RunState
        {
            get { return (bool)GetValue(RunStateProperty); }
        }

        public static readonly DependencyProperty ErrorStateStrProperty;
        public string ErrorStateStr
        {
            get 
            {
                string retVal;


                try
                {
                    // Dispatcher.Invoke blocks until the owning thread has read the value, so
                    // worker threads can use this getter. If the invoke throws, the registered
                    // default (an empty string) is returned instead.
                    retVal = (string)this.Dispatcher.Invoke(DispatcherPriority.Normal, new DispatcherOperationCallback(obj => { return GetValue(ErrorStateStrProperty); }), ErrorStateStrProperty);
                }
                catch
                {
                    retVal = (string)ErrorStateStrProperty.DefaultMetadata.DefaultValue;
                }
                return retVal;
            }
            // The write is only queued. A read made on the dispatcher thread right after it still
            // sees the old value until the queued set has run.
            set { this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SendOrPostCallback(delegate { SetValue(ErrorStateStrProperty, value); }), value); }
        }

        public static readonly DependencyProperty ConnectionStatusProperty;
        public enum_ConnectionStatus ConnectionStatus
        {
            get 
            {
                enum_ConnectionStatus retVal;


                try
                {
                    // Read the same way as ErrorStateStr. It falls back to the registered default,
                    // Ok, if the invoke throws.
                    retVal = (enum_ConnectionStatus)this.Dispatcher.Invoke(DispatcherPriority.Normal, new DispatcherOperationCallback(obj => { return GetValue(ConnectionStatusProperty); }), ConnectionStatusProperty);
                }
                catch
                {
                    retVal = (enum_ConnectionStatus)ConnectionStatusProperty.DefaultMetadata.DefaultValue;
                }
                return retVal;
            }
            set { this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new SendOrPostCallback(delegate { SetValue(ConnectionStatusProperty, value); }), value); }
        }
        #endregion

        #region properies
        /// <summary>
        /// Null until Initialize or Load succeeds, and null again after Deinitialize.
        /// </summary>
        public ISLMSConnection MsConnecton
        {
            get { return _msConnecton; }
        }

        public CaptureInfo CaptureInfo
        {
            get { return _captureInfo; }
        }

        /// <summary>
        /// Holds the codes from the most recent send or receive. Worker threads write them without
        /// any lock.
        /// </summary>
        public SLMSErrorCode LastErrorCode
        {
            get { return m_lastErrorCode; }
        }

        public int LastResultCode
        {
            get { return _lastResultCode; }
        }
        #endregion

        #region variables
        /// <summary>
        /// Both are manual-reset events. Run resets them and Stop sets them. Each thread's loop
        /// ends when its event is signaled during the wait.
        /// </summary>
        private ManualResetEvent _updateThreadStopEvent = new ManualResetEvent(false);
        private ManualResetEvent _fromThreadStopEvent =  new ManualResetEvent(false);
        
        /// <summary>
        /// Used to post Stop and to raise the callbacks. The parameterless constructor takes this
        /// object's own dispatcher.
        /// </summary>
        private Dispatcher _dispatcher;
        private ISLMSConnection _msConnecton;
        private ISLMSQueue _msQueue;
        
        /// <summary>
        /// Resent in full on every update round. AddRequest keeps the entries unique.
        /// </summary>
        private List<string> _requestsLst = new List<string>();
        private Thread _fromCaptureThread;
        private Thread _onAirUpdateThread;
        
        private CaptureInfo _captureInfo = new CaptureInfo();

        private SLMSErrorCode m_lastErrorCode = SLMSErrorCode.SLMSEC_NO_ERROR;
        private int _lastResultCode = 0;

        /// <summary>
        /// Sent to OnFromCaptureCmd after an error, as if the capture side had issued it.
        /// </summary>
        public static string s_stopCmd = "Stop";


        #endregion

        #region Init
        // ----------------------------------------------------------------
        //          CaptureCommunicator : public methods
        // ----------------------------------------------------------------
        static CaptureCommunicator()
        {
            // The getters fall back to these defaults when a dispatcher invoke fails: false,
            // false, an empty string and Ok.
            InitializedProperty = DependencyProperty.Register("Initialized", typeof(bool), typeof(CaptureCommunicator), new PropertyMetadata(false));
            RunStateProperty = DependencyProperty.Register("RunState", typeof(bool), typeof(CaptureCommunicator), new PropertyMetadata(false));
            ErrorStateStrProperty = DependencyProperty.Register("ErrorStateStr", typeof(string), typeof(CaptureCommunicator), new PropertyMetadata(""));
            ConnectionStatusProperty = DependencyProperty.Register("ConnectionStatus", typeof(enum_ConnectionStatus), typeof(CaptureCommunicator), new PropertyMetadata(enum_ConnectionStatus.Ok));
        }
        // ----------------------------------------------------------------
        public CaptureCommunicator()
        {
            _dispatcher = this.Dispatcher;
        }
        // ----------------------------------------------------------------
        public CaptureCommunicator(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }
        // ----------------------------------------------------------------
        public bool AddRequest(string request)
        {
            // Returns false without adding when the same string is already stored, so each request
            // goes out once per round.
            if (_requestsLst == null || _requestsLst.Contains(request))
                return false;

            // Locks the list itself, like the other request methods and the update thread.
            lock (_requestsLst)
            {
                _requestsLst.Add(request);
            }
            return true;
        }
        //----------------------------------------
        public bool ContainsCmd(string cmd)
        {
            // Matches on substrings. For example, cmd "Status" matches a stored request
            // "GetStatus".
            lock (_requestsLst)
            {
                foreach (string str in _requestsLst)
                {
                    if (str.Contains(cmd))
                        return true;
                }
            }
            return false;
        }
        // ----------------------------------------------------------------
        public bool RemoveRequest(string request)
        {
            if (_requestsLst == null)
                return false;

            bool retVal;
            lock (_requestsLst)
            {
                // Returns true only when the request was present.
                retVal = _requestsLst.Remove(request);
            }
            return retVal;
        }
        // ----------------------------------------------------------------
        public void ClearRequestedStates()
        {
            // Clears under the list lock, like the other request operations.
            if (_requestsLst != null)
                lock (_requestsLst)
                    _requestsLst.Clear();
        }
        // ----------------------------------------------------------------
        public bool Initialize(CaptureInfo captureInfo)
        {
            // Returns false for null info. It also returns false while running, and in that case
            // it first clears the last error and result codes.
            if (captureInfo == null)
                return false;

            ErrorStateStr = "";

            if (RunState)
            {
                m_lastErrorCode = SLMSErrorCode.SLMSEC_NO_ERROR;
                _lastResultCode = 0;
                return false;
            }

            // With the same queue name and an existing setup, only the settings are copied and the
            // connection and queue are kept. For example, changing only HostName takes this path.
            if (String.Compare(_captureInfo.QueueName, captureInfo.QueueName) == 0
                && Initialized)
            {
                _captureInfo.Copy(captureInfo);
                return true;
            }

            // Any other change releases the old COM objects first. This works because RunState,
            // which makes Deinitialize return early, was already ruled out above.
            Deinitialize();

            try
            {
                // A COM failure while creating the connection is rethrown as CaptureException with
                // the same message.
                _msConnecton = new SLMSConnectionClass();
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                _msConnecton = null;                
                throw new CaptureException(e.Message);
            }

            // On failure the error text is both stored in ErrorStateStr and thrown. The settings
            // and Initialized stay unchanged.
            if (!CreateNewQueue(captureInfo.QueueName))
            {
                _msConnecton = null;
                string err = String.Format(StringResources.Err_Queue_CreationFail, captureInfo.QueueName);
                ErrorStateStr = err;
                throw new CaptureException(err);
            }

            _captureInfo.Copy(captureInfo);
            SetValue(InitializedProperty, true);
            return true;
        }
        // ----------------------------------------------------------------
        public void Deinitialize()
        {
            if (RunState)
                return;

            if (_msConnecton != null)
            {
                // ReleaseComObject drops the runtime wrapper's reference now rather than waiting
                // for finalization.
                if (System.Runtime.InteropServices.Marshal.IsComObject(_msConnecton)) System.Runtime.InteropServices.Marshal.ReleaseComObject(_msConnecton);
                _msConnecton = null;
            }

            if (_msQueue != null)
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(_msQueue)) System.Runtime.InteropServices.Marshal.ReleaseComObject(_msQueue);
                _msQueue = null;
            }

            // Resetting the settings means the next Initialize compares against default values,
            // not the old queue name.
            _captureInfo.SetDefault();
            SetValue(InitializedProperty, false);
        }
        // ----------------------------------------------------------------
        private bool CheckSoftwareID()
        {
            

            // Asks the connection's ISLRemoteSecurity interface to check the host name and
            // software id; a non-zero answer means accepted. A null connection, a missing
            // interface or any exception all count as failure.
            try
            {
                if (_msConnecton == null)
                    return false;

                ISLRemoteSecurity security = _msConnecton as ISLRemoteSecurity;
                if (security == null)
                    return false;

                int retVal = 0;
                security.CheckSoftwareId(CaptureInfo.HostName, s_remoteCaptureSoftwareId, out retVal);
                return (retVal != 0);

            }
            catch
            {
            }

            return false;
        }
        
        #endregion
        
        #region Connection control
        public bool Run()
        {
            // Needs a prior successful Initialize or Load, and returns false if already running.
            if (!Initialized || RunState)
                return false;

            // The events must be cleared before the threads start. Otherwise each do-while loop
            // would end after its first pass.
            _updateThreadStopEvent.Reset();
            _fromThreadStopEvent.Reset();

            ErrorStateStr = "";
            
            // Reads and discards any messages already waiting, so leftover answers are not passed
            // on as replies to this run.
            GetAllMessages();
            ConnectionStatus = enum_ConnectionStatus.Pending;

			// When the check fails, no thread is started, an Error status is shown and false is
			// returned.
			if (!CheckSoftwareID())
			{
				ErrorStateStr = StringResources.Err_OnAir_NoRegistration;

				_dispatcher.BeginInvoke(DispatcherPriority.Normal, new SendOrPostCallback(delegate { Stop(); }), null);
				ConnectionStatus = enum_ConnectionStatus.Error;
				return false;
			}

            // Each thread receives this instance as its argument. The static start methods cast it
            // back.
            _fromCaptureThread = new Thread(new ParameterizedThreadStart(FromCaptureThreadStart));
            _fromCaptureThread.Start(this);

            _onAirUpdateThread = new Thread(new ParameterizedThreadStart(CaptureUpdateThreadStart));
            _onAirUpdateThread.Start(this);

            // Set only after both threads are running, so Stop has work to do only from this point
            // on.
            SetValue(RunStateProperty, true);

            return true;
        }

        // ----------------------------------------------------------------
        private void StopFromCaptureThread()
        {
            // Signals the receive loop to end, waits up to s_threadWaitTime ms, and aborts the
            // thread if it has not finished. The status then goes back to Ok.
            _fromThreadStopEvent.Set();
            if (_fromCaptureThread != null && !_fromCaptureThread.Join(s_threadWaitTime))
                _fromCaptureThread.Abort();
            _fromCaptureThread = null;
            ConnectionStatus = enum_ConnectionStatus.Ok;

        }
        // ----------------------------------------------------------------
        private void StopUpdateCaptureThread()
        {
            _updateThreadStopEvent.Set();
            if (_onAirUpdateThread != null && !_onAirUpdateThread.Join(s_threadWaitTime))
                _onAirUpdateThread.Abort();
            _onAirUpdateThread = null;
        }
        // ----------------------------------------------------------------
        public bool Stop()
        {
			if (!RunState)		
				return false;

            // The update thread is stopped first, so no new queries go out while the receive
            // thread winds down.
            StopUpdateCaptureThread();
            StopFromCaptureThread();

            SetValue(RunStateProperty, false);
            return true;
        }
        // ----------------------------------------------------------------
        public void SendActionMessage(string body, Dispatcher disp)
        {
            // Sends body as an ANSWER-type message through the connection, using the capture queue
            // and SubjectAction. It does nothing when not running or when there is no connection.
            if (!RunState)
                return;

            SLMSErrorCode errorCode = default(SLMSErrorCode);
            int resultCode = 0;

			if (_msConnecton != null)
            {
                string hostName = string.Empty;
                if (disp != null && disp == _captureInfo.Dispatcher)
                    hostName = (string)_captureInfo.GetValue(CaptureInfo.HostNameProperty);
                else
                    hostName = _captureInfo.HostName;

				_msConnecton.SendMessage(ref errorCode, ref resultCode, (int)SLMSMessageType.SLMSMT_ANSWER, 0, _captureInfo.HostName, _captureInfo.CaptureQueueName, _captureInfo.SubjectAction, body);

				m_lastErrorCode = errorCode;
				_lastResultCode = resultCode;

				// A non-zero error or result code is handed to CommunicationErrorHandler, which
				// stops the link for every code except a wait timeout.
				if (errorCode != SLMSErrorCode.SLMSEC_NO_ERROR || resultCode != 0)
					CommunicationErrorHandler(errorCode, resultCode);
			}
        }

        // ----------------------------------------------------------------
        public void SendRequestMessage(string request, Dispatcher disp)
        {
            // Sends one request immediately as a QUERY through the queue, outside the periodic
            // rounds.
            if (!RunState)
                return;
            SLMSErrorCode errorCode = default(SLMSErrorCode);
            int   resultCode = 0;

			if (_msQueue != null)
			{
				string hostName = "";
				// When disp owns _captureInfo, the host name is read straight from its dependency
				// property. Otherwise it goes through the HostName property.
				if (disp != null && disp == _captureInfo.Dispatcher)
					hostName = (string)_captureInfo.GetValue(CaptureInfo.HostNameProperty);
				else
					hostName = _captureInfo.HostName;

				_msQueue.SendMessage(ref errorCode, ref resultCode, (int)SLMSMessageType.SLMSMT_QUERY, 0, 0, hostName, _captureInfo.CaptureQueueName, _captureInfo.SubjectQuery, request);

				m_lastErrorCode = errorCode;
				_lastResultCode = resultCode;

				if (errorCode != SLMSErrorCode.SLMSEC_NO_ERROR || resultCode != 0)
					CommunicationErrorHandler(errorCode, resultCode);
			}
        }
        #endregion
        
        #region Message processing        
        // ----------------------------------------------------------------
        private void GetAllMessages()
        {
            // Takes the message count once and fetches that many messages, throwing their contents
            // away. The error codes go straight into the last-error fields.
            if (_msQueue != null)
            {
                int msgQty = 0, ackQty = 0;
                _msQueue.GetCounts(ref msgQty, ref ackQty);
                for (int i = 0; i < msgQty; i++)
                {
                    SLMSMessageType msgType = default(SLMSMessageType);
                    int priority = 0, answerStatus = 0, serialNo = 0, lenTotal = 0;
                    string SenderName = null, QueueName = null, Subject = null, body = null;

                    _msQueue.GetMessage(ref m_lastErrorCode, ref _lastResultCode, ref msgType, ref priority, ref answerStatus, ref serialNo, ref lenTotal, ref SenderName, ref QueueName, ref Subject, ref body);
                }
            }
        }
        // ----------------------------------------------------------------
        private void CommunicationErrorHandler(SLMSErrorCode errorCode, int resultCode)
        {
			// A wait timeout only marks the status Pending and returns. Every other code sets a
			// message, posts Stop and sets Error, then notifies both callbacks. For example,
			// QUEUE_NOT_FOUND produces Err_OnAir_NoQueue formatted with the capture queue name.
			if (errorCode == SLMSErrorCode.SLMSEC_DB_RECORD_NOTEXIST)
			{
				ErrorStateStr = string.Format(StringResources.Err_OnAir_MachineError, CaptureInfo.HostName);
				// Stop is posted rather than called because this method runs on the worker
				// threads, and Stop joins those same threads.
				_dispatcher.BeginInvoke(DispatcherPriority.Normal, new SendOrPostCallback(delegate { Stop(); }), null);
			}
			else if (errorCode == SLMSErrorCode.SLMSEC_WAIT_TIMEOUT)
			{
				if (ConnectionStatus != enum_ConnectionStatus.Pending)
					ConnectionStatus = enum_ConnectionStatus.Pending;

				return;
			}
			else if (errorCode == SLMSErrorCode.SLMSEC_QUEUE_NOT_FOUND)
			{
				ErrorStateStr = string.Format(StringResources.Err_OnAir_NoQueue, CaptureInfo.CaptureQueueName);
				_dispatcher.BeginInvoke(DispatcherPriority.Normal, new SendOrPostCallback(delegate { Stop(); }), null);
			}
			else if (errorCode == SLMSErrorCode.SLMSEC_COM_ERROR)
			{
				ErrorStateStr = StringResources.Err_OnAir_UnknownCOMError;
				_dispatcher.BeginInvoke(DispatcherPriority.Normal, new SendOrPostCallback(delegate { Stop(); }), null);
			}
			else
			{
				ErrorStateStr = StringResources.Err_OnAir_UnknownError;
				_dispatcher.BeginInvoke(DispatcherPriority.Normal, new SendOrPostCallback(delegate { Stop(); }), null);
			}

			ConnectionStatus = enum_ConnectionStatus.Error;
			// The handler is copied now. ErrorStateStr itself is read only when the posted
			// delegate runs.
			OnFromCaptureErrorHandler errorHandler = OnFromCaptureError;
			if (errorHandler != null)
				_dispatcher.BeginInvoke(DispatcherPriority.Normal, new SendOrPostCallback(delegate { errorHandler(ErrorStateStr, errorCode, resultCode); }), null);

			if (OnFromCaptureCmd != null)
				_dispatcher.BeginInvoke(OnFromCaptureCmd, new object[] { s_stopCmd });
        }
        #endregion

        #region threads        
        // ----------------------------------------------------------------
        static void CaptureUpdateThreadStart(object obj)
        {
            try
            {
                // Any exception, including an abort, is swallowed, so the thread just ends.
                if (obj is CaptureCommunicator)
                    (obj as CaptureCommunicator).CaptureUpdateThread();
            }
            catch (ThreadAbortException)
            {
            }
            catch
            {
            }

        }
        // ----------------------------------------------------------------
        private void CaptureUpdateThread()
        {
            
            // The host is read once per run, so a host change takes effect only after Stop and
            // Run.
            string host = _captureInfo.HostName;
            do
            {
                int i = 0;
                if (_msQueue != null && _requestsLst != null)
                {
                    // The list lock is held for the whole round, so AddRequest, RemoveRequest and
                    // ContainsCmd block until every request has been sent.
                    lock (_requestsLst)
                    {
                        foreach (string request in _requestsLst)
                        {
                            SLMSErrorCode errorCode = default(SLMSErrorCode);
                            int resultCode = 0;
                            // Each request in a round is sent with message type QUERY.
                            _msQueue.SendMessage(ref errorCode, ref resultCode, (int)SLMSMessageType.SLMSMT_QUERY, 0, 0, host, _captureInfo.CaptureQueueName, _captureInfo.SubjectQuery, request);

                            m_lastErrorCode = errorCode;
                            _lastResultCode = resultCode;

                            if (errorCode != SLMSErrorCode.SLMSEC_NO_ERROR || resultCode != 0)
					        {
						        CommunicationErrorHandler(errorCode, resultCode);
						        // Ends the current round at the first failure. Later rounds still
						        // run until Stop sets the event; for a timeout, Stop is never
						        // posted.
						        break;
					        }
                        }
                    }
                }
            } while (!_updateThreadStopEvent.WaitOne(s_updateTimeout, false));
        }
        // ----------------------------------------------------------------
        static void FromCaptureThreadStart(object obj)
        {
            try
            {
                if (obj is CaptureCommunicator)
                    (obj as CaptureCommunicator).FromCaptureThread();
            }
            catch (ThreadAbortException)
            {
            }
            catch
            {
            }

        }
        // ----------------------------------------------------------------
        private void FromCaptureThread()
        {
            string host =_captureInfo.HostName;
            
            do
            {
                if (_msQueue != null)
                {
                    int msgQty = 0, ackQty = 0;
                    // Counts are taken once per poll, and exactly that many GetMessage calls
                    // follow.
                    _msQueue.GetCounts(ref msgQty, ref ackQty);

                    for (int i = 0; i < msgQty; i++)
                    {
                        SLMSMessageType msgType = default(SLMSMessageType);
                        int priority = 0, answerStatus = 0, serialNo = 0, lenTotal = 0;
                        SLMSErrorCode errorCode = default(SLMSErrorCode);
                        int resultCode = 0;
                        string SenderName = null, QueueName = null, Subject = null, body = null;

                        _msQueue.GetMessage(ref errorCode, ref resultCode, ref msgType, ref priority, ref answerStatus, ref serialNo, ref lenTotal, ref SenderName, ref QueueName,
                            ref Subject, ref body);

                        m_lastErrorCode = errorCode;
                        _lastResultCode = resultCode;

                        if (resultCode == 0 && errorCode == SLMSErrorCode.SLMSEC_NO_ERROR)
						{
							// Only ANSWER messages are delivered, and only when the queue name
							// matches exactly and the subject matches SubjectAnswer ignoring case.
							// Every other message is consumed and dropped.
							if (msgType == SLMSMessageType.SLMSMT_ANSWER &&
								String.Compare(QueueName, _captureInfo.CaptureQueueName) == 0 &&
								String.Compare(Subject, _captureInfo.SubjectAnswer, true) == 0)
							{
								ConnectionStatus = enum_ConnectionStatus.Ok;
								
								if (OnFromCaptureCmd != null)
									_dispatcher.Invoke(OnFromCaptureCmd, new object[] { body });

							}
						}
                        else
                        {
                             CommunicationErrorHandler(errorCode, resultCode);
                             // Ends this poll. A wait timeout also lands here, and the next poll
                             // follows after s_replyTimeout.
                             break;
                        }
                    }
                }
            } while (!_fromThreadStopEvent.WaitOne(s_replyTimeout, false));
        }
        #endregion
        
        #region IStorable INterface
        /// <summary>
        /// Needs a CaptureInfo child element. Unlike Initialize, it returns false instead of
        /// throwing when the connection or queue cannot be created.
        /// </summary>
        public bool Load(XmlElement currElement)
        {
            if (currElement == null)
                return false;

            XmlElement el = currElement.SelectSingleNode("CaptureInfo") as XmlElement;
            if (el == null)
                return false;

            // Any existing COM objects are released before the new settings overwrite
            // _captureInfo.
            Deinitialize();
            _captureInfo.Load(el);
            
            
            try
            {
                _msConnecton = new SLMSConnectionClass();
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                _msConnecton = null;
                return false;
            }

            if (!CreateNewQueue(_captureInfo.QueueName))
            {
                // The connection is released because a failed load must leave no half-built setup
                // behind.
                if (System.Runtime.InteropServices.Marshal.IsComObject(_msConnecton)) System.Runtime.InteropServices.Marshal.ReleaseComObject(_msConnecton);
                _msConnecton = null;
                string err = String.Format(StringResources.Err_Queue_CreationFail, _captureInfo.QueueName);
                ErrorStateStr = err;
                return false;
            }

            _captureInfo.Copy(_captureInfo);
            SetValue(InitializedProperty, true);
            return true;
        }
        // ----------------------------------------------------------------
        public void Save(XmlElement currElement, XmlDocument doc)
        {
            // Writes the settings into a CaptureInfo child, the same element name Load looks for.
            if(currElement == null || doc == null)
                throw new ArgumentNullException();

            XmlElement cElement = doc.CreateElement("CaptureInfo");
            _captureInfo.Save(cElement, doc);
            currElement.AppendChild(cElement);
        }
        #endregion

    }

   

    // ----------------------------------------------------------------
    //                      class ViewCanvas
    // ----------------------------------------------------------------
    class ViewCanvas : System.Windows.Controls.Canvas
    {
        /// <summary>
        /// The desired size is the furthest right and bottom edge of any child plus a 10-unit
        /// margin. Unset Left or Top counts as 0. For example, a child at Left 20 with a desired
        /// width of 100 gives a width of 130. The base Canvas reports zero here.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            Size canvasDesiredSize = new Size();

            foreach (UIElement child in this.Children)
            {
                double x = Canvas.GetLeft(child);
                double y = Canvas.GetTop(child);

                x = Double.IsNaN(x) ? 0 : x;
                y = Double.IsNaN(y) ? 0 : y;

                // Children are measured with the canvas's own constraint.
                child.Measure(constraint);

                Size childDesiredSize = child.DesiredSize;
                if (!Double.IsNaN(childDesiredSize.Width) && !Double.IsNaN(childDesiredSize.Height))
                {
                    canvasDesiredSize.Width = Math.Max(canvasDesiredSize.Width, x + childDesiredSize.Width);

                    canvasDesiredSize.Height = Math.Max(canvasDesiredSize.Height, y + childDesiredSize.Height);
                }
            }

            canvasDesiredSize.Width += 10;
            canvasDesiredSize.Height += 10;
            return canvasDesiredSize;
        }
    }

    #endregion
}
