/*
 * Wraps one CaptureCommunicator in a panel. The communicator is the DataContext, so the XAML binds
 * to its state, and its Initialize, Run, Stop and Deinitialize back the panel's methods of the
 * same purpose. Commands coming back from the station arrive through OnFromCaptureCmd and set the
 * read-only Capturing property. Pressing anywhere in the panel makes it the manager's selection.
 * Load and Save keep the base class's data, the row weight and the communicator's own settings in
 * one element.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;

namespace ZendeTia.Controls
{
    /// <summary>
    /// One capture panel: the capture's alias, host and status, with connect/disconnect and the
    /// station's start/stop. The station is asked for its state every second while connected
    /// and answers "Start" (capturing) or "Stop".
    /// </summary>
    public partial class CaptureCtrl : StorableUserControl
    {
        /// <summary>
        /// Name of the state request registered with the communicator in the constructor and sent
        /// again after each action.
        /// </summary>
        public static string s_stateRequest = "State";
        public static string s_startCmd = "Start";

        public static readonly DependencyProperty CapturingProperty = DependencyProperty.Register(
            "Capturing", typeof(bool), typeof(CaptureCtrl), new PropertyMetadata(false));
        public bool Capturing
        {
            get { return (bool)GetValue(CapturingProperty); }
        }

        private CaptureCommunicator _captureCommunicator = new CaptureCommunicator();
        public CaptureCommunicator CaptureCommunicator
        {
            get { return _captureCommunicator; }
        }

        /// <summary>
        /// Set by CaptureControlMgr when it adds or loads the panel; while it is null, clicks do
        /// not change the selection.
        /// </summary>
        public CaptureControlMgr CaptureCtrlMgr { get; set; }

        /// <summary>Star height of the control's row in the manager's grid.</summary>
        public double ProportionSize { get; set; } = 1.0;

        public CaptureCtrl()
        {
            InitializeComponent();

            DataContext = _captureCommunicator;
            _captureCommunicator.OnFromCaptureCmd = OnFromCaptureCmd;
            // Registering in the constructor means every panel asks for state, whether it was made
            // by AddCaptureCtrl or by Load.
            _captureCommunicator.AddRequest(s_stateRequest);
        }

        /// <summary>
        /// Throws CaptureException when the connection or the queue cannot be made.
        /// </summary>
        public bool Initialize(CaptureInfo captureInfo)
        {
            return _captureCommunicator.Initialize(captureInfo);
        }

        public void Deinitialize()
        {
            _captureCommunicator.Deinitialize();
        }

        public bool Connect()
        {
            return _captureCommunicator.Run();
        }

        public bool Disconnect()
        {
            return _captureCommunicator.Stop();
        }

        public void SetSelection(bool selected)
        {
            selectionBorder.BorderBrush = selected ? SystemColors.HighlightBrush : Brushes.Transparent;
        }

        private void OnFromCaptureCmd(string cmd)
        {
            // Case-insensitive match: "Start" or "START" set Capturing to true, and any other
            // reply, such as "Stop", sets it to false.
            SetValue(CapturingProperty, string.Compare(cmd, s_startCmd, true) == 0);
        }

        /// <summary>
        /// The state request straight after the action lets Capturing follow the change without
        /// waiting for the next periodic request; both messages are given the panel's Dispatcher.
        /// </summary>
        private void SendAction(string cmd)
        {
            _captureCommunicator.SendActionMessage(cmd, Dispatcher);
            _captureCommunicator.SendRequestMessage(s_stateRequest, Dispatcher);
        }

        /// <summary>
        /// A preview (tunnelling) event, so a press on any child, buttons included, selects this
        /// panel before the child handles it.
        /// </summary>
        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (CaptureCtrlMgr != null)
                CaptureCtrlMgr.SelectedCaptureCtrl = this;
        }

        private void OnConnectClick(object sender, RoutedEventArgs e)
        {
            Connect();
        }

        private void OnDisconnectClick(object sender, RoutedEventArgs e)
        {
            Disconnect();
        }

        private void OnStartClick(object sender, RoutedEventArgs e)
        {
            SendAction(s_startCmd);
        }

        private void OnStopClick(object sender, RoutedEventArgs e)
        {
            SendAction(CaptureCommunicator.s_stopCmd);
        }

        /// <summary>
        /// Stops with false when the base class fails. ProportionSize is optional and kept when the
        /// attribute is absent; XmlConvert reads it in invariant form, e.g. "1.5", whatever UI
        /// culture is set. The result is the communicator's Load result.
        /// </summary>
        public override bool Load(XmlElement currElement)
        {
            if (!base.Load(currElement))
                return false;

            if (currElement.HasAttribute("ProportionSize"))
                ProportionSize = XmlConvert.ToDouble(currElement.GetAttribute("ProportionSize"));

            return _captureCommunicator.Load(currElement);
        }

        /// <summary>
        /// Writes the same three parts, in the same order, as Load reads them.
        /// </summary>
        public override void Save(XmlElement currElement, XmlDocument doc)
        {
            base.Save(currElement, doc);
            currElement.SetAttribute("ProportionSize", XmlConvert.ToString(ProportionSize));
            _captureCommunicator.Save(currElement, doc);
        }
    }

    /// <summary>
    /// Shows its element only while the connection is Pending; Hidden rather than Collapsed keeps
    /// the layout space reserved.
    /// </summary>
    [ValueConversion(typeof(CaptureCommunicator.enum_ConnectionStatus), typeof(System.Windows.Visibility))]
    public class ConnectionStatusToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return Visibility.Hidden;

            CaptureCommunicator.enum_ConnectionStatus connectionStatus 
                = (CaptureCommunicator.enum_ConnectionStatus)value;

            if (connectionStatus == CaptureCommunicator.enum_ConnectionStatus.Pending)
                return Visibility.Visible;

            return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// AND over the bound values, skipping any that are not bool. The running value starts true,
    /// takes the next value while it is true, and stays false once false, so [true, false, true]
    /// runs true, false, false. With no bool values at all the result is true.
    /// </summary>
    public class MultiBoolAndConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool? valueAnd = true;
            for (int i = 0; i < values.Length; i++)
            {
                bool? currentValue = values[i] as bool?;
                if (currentValue != null)
                {
                    bool? op1 = valueAnd;
                    bool? op2 = currentValue;

                    valueAnd = op1.GetValueOrDefault() || (!op2.GetValueOrDefault() && !op1.HasValue) ? op2 : op1;
                }
            }

            return valueAnd.Value;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
