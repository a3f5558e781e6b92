using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace RemultiplexerSimpleNS
{
    /// <summary>
    /// One program of the demultiplexer: its streams and its route to the multiplexer, either direct
    /// or through its processing graphs (noise reduction and video processing, or a splicer), with the
    /// dialogs of its "Receive from" and "Send to" devices and of the processing graphs. The route
    /// changes only while the working graph is being configured.
    /// </summary>
    public partial class ProgramCtrl : UserControl
    {
        // DeviceManager's names of the per-program devices of the working graph.
        private const string c_InputDeviceFormat = "RemultInDev_{0}";
        private const string c_OutputDeviceFormat = "RemultOutDev_{0}";

        private InputProgram _program;
        private DeviceManager _deviceMgr;

        public ProgramCtrl(InputProgram program, DeviceManager deviceMgr)
        {
            InitializeComponent();
            _program = program;
            _deviceMgr = deviceMgr;
            grpProgram.Header = string.Format("Program {0}", program.Pid);
            lstStreams.ItemsSource = program.Streams;
            pnlRoute.SetBinding(IsEnabledProperty, new Binding("IsEditMode") { Source = deviceMgr });
            UpdateState();
        }

        private void UpdateState()
        {
            rbDirect.IsChecked = _program.DirectConnect;
            rbProcessing.IsChecked = !_program.DirectConnect;
            chkSplicing.IsChecked = _program.IsSplicing;
            btnReceiveFrom.IsEnabled = !_program.DirectConnect;
            btnSendTo.IsEnabled = !_program.DirectConnect;
            btnConfigure.IsEnabled = !_program.DirectConnect;
            pnlTask.IsEnabled = !_program.DirectConnect;
        }

        private void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Window.GetWindow(this).Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            UpdateState();
        }

        private void RemoveProcessing()
        {
            _deviceMgr.DeleteProcessingTask(_program.Pid);
            _deviceMgr.DeleteProcessingGraphs(_program.Pid);
        }

        private void CreateProcessing()
        {
            _deviceMgr.CreateProcessingGraphs(_program.IsSplicing, _program.Pid);
            _deviceMgr.CreateProcessingTask(_program.IsSplicing, _program.Pid);
        }

        /// <summary>
        /// The processing graphs, tasks and per-program devices go; the program is sent straight to the
        /// multiplexer.
        /// </summary>
        private void rbDirect_Click(object sender, RoutedEventArgs e)
        {
            if (_program.DirectConnect)
            {
                return;
            }
            Run(delegate
            {
                RemoveProcessing();
                _deviceMgr.RemoveInputProgramDevices(_program.Pid);
                _deviceMgr.ConnectDirect(_program.Pid);
                _program.DirectConnect = true;
            });
        }

        /// <summary>
        /// The direct route goes; the program is sent out by its "Send to" device and comes back by its
        /// "Receive from" device, with the processing graphs and tasks between them. When the devices
        /// can't be added, the program is sent direct again.
        /// </summary>
        private void rbProcessing_Click(object sender, RoutedEventArgs e)
        {
            if (!_program.DirectConnect)
            {
                return;
            }
            Run(delegate
            {
                _deviceMgr.RemoveInputProgram(_program.Pid);
                if (!_deviceMgr.AddInputProgramDevices(_program.Pid))
                {
                    _deviceMgr.RemoveInputProgramDevices(_program.Pid);
                    _deviceMgr.ConnectDirect(_program.Pid);
                    return;
                }
                _program.DirectConnect = false;
                CreateProcessing();
            });
        }

        /// <summary>
        /// On a processing route the processing graphs are made again of the chosen kind.
        /// </summary>
        private void chkSplicing_Click(object sender, RoutedEventArgs e)
        {
            Run(delegate
            {
                _program.IsSplicing = chkSplicing.IsChecked == true;
                if (!_program.DirectConnect)
                {
                    RemoveProcessing();
                    CreateProcessing();
                }
            });
        }

        private void btnReceiveFrom_Click(object sender, RoutedEventArgs e)
        {
            Run(delegate
            {
                string configuration = _program.InputDeviceConfig;
                _deviceMgr.ConfigureInputProgramInputDevice(_program.IsSplicing, _program.Pid, ref configuration);
                _program.InputDeviceConfig = configuration;
            });
        }

        private void btnSendTo_Click(object sender, RoutedEventArgs e)
        {
            Run(delegate
            {
                string configuration = _program.OutputDeviceConfig;
                _deviceMgr.ConfigureInputProgramOutputDevice(_program.IsSplicing, _program.Pid, ref configuration);
                _program.OutputDeviceConfig = configuration;
            });
        }

        /// <summary>
        /// Runs the processing graphs' dialogs; what they write into the per-program devices is kept as
        /// those devices' configurations.
        /// </summary>
        private void btnConfigure_Click(object sender, RoutedEventArgs e)
        {
            Run(delegate
            {
                if (_program.IsSplicing)
                {
                    string inputConfiguration, outputConfiguration, defaultConfiguration;
                    if (_deviceMgr.ConfigureProcessingSplGraph(_program.Pid, out inputConfiguration, out outputConfiguration))
                    {
                        _deviceMgr.GetInputDeviceConfiguration(_deviceMgr.WorkingGraphName,
                            string.Format(c_InputDeviceFormat, _program.Pid), out inputConfiguration, out defaultConfiguration);
                        _deviceMgr.GetOutputDeviceConfiguration(_deviceMgr.WorkingGraphName,
                            string.Format(c_OutputDeviceFormat, _program.Pid), out outputConfiguration, out defaultConfiguration);
                        _program.InputDeviceConfig = inputConfiguration;
                        _program.OutputDeviceConfig = outputConfiguration;
                    }
                    return;
                }
                string configuration = _deviceMgr.ConfigureProcessingNRGraph(_program.Pid);
                if (!string.IsNullOrEmpty(configuration))
                {
                    _program.OutputDeviceConfig = configuration;
                }
                configuration = _deviceMgr.ConfigureProcessingVPGraph(_program.Pid);
                if (!string.IsNullOrEmpty(configuration))
                {
                    _program.InputDeviceConfig = configuration;
                }
            });
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            Run(delegate { _deviceMgr.StartProcessingTask(_program.Pid); });
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            Run(delegate { _deviceMgr.StopProcessingTask(_program.Pid); });
        }
    }
}
