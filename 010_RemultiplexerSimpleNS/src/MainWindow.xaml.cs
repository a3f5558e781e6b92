/*
 * Drives a DeviceManager from button handlers: connect and choose a server, load the graph,
 * configure, start and stop the tasks, and disconnect. Each button handler makes its manager calls
 * inside a try and shows any failure in a message box titled with the window title. The disconnect
 * handler is also the cleanup path: the connect and create handlers call it with null arguments
 * when something fails, and closing the window calls it too. Handlers that can change the program
 * set rebuild the program panel from DeviceMgr.Programs. The manager's Load runs when the window
 * loads and its Save runs when the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using SLAboutNet;
using SLStreamCapture.PropertyGrid;

namespace RemultiplexerSimpleNS
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public DeviceManager DeviceMgr
        {
            get { return _deviceMgr; }
        }
        private DeviceManager _deviceMgr = new DeviceManager();

        public MainWindow()
        {
            InitializeComponent();

            // The title carries a 1-based instance number, so an App.s_remuxerInd of 0 gives
            // "Remultiplexer simple #1".
            this.Title = string.Format("Remultiplexer simple #{0}", RemultiplexerSimple.App.s_remuxerInd + 1);
        }

        /// <summary>
        /// Shows the server list modally over this window. Only a dialog result of true, from a
        /// double-clicked server, stores the chosen name as the working server. Escape, closing the
        /// dialog, or an empty server list gives false.
        /// </summary>
        private bool SelectWorkingServer()
        {
            ServersWindow serversWnd = new ServersWindow(_deviceMgr);
            serversWnd.Owner = this;
            bool? bResult = serversWnd.ShowDialog();
            if (bResult.HasValue && bResult.Value)
            {
                _deviceMgr.WorkingServerName = serversWnd.ServerName;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the panel from scratch on each call and drops the old controls. Programs with
        /// Pid 0 get no control; the others are named from their PID, so PID 256 gives Ctrl_256.
        /// </summary>
        private void UpdateProgramCtrls()
        {
            mainPanel.Children.Clear();
            foreach (var program in _deviceMgr.Programs)
            {
                if (program.Pid != 0)
                {
                    var programCtrl = new ProgramCtrl(program, _deviceMgr);
                    programCtrl.Name = string.Format("Ctrl_{0}", program.Pid.ToString());
                    mainPanel.Children.Add(programCtrl);
                }
            }
        }

        /// <summary>
        /// Tears down before rebuilding: the working task is stopped before it and its graph are
        /// deleted, then all processing tasks are deleted before their graphs. If LoadGraph reports
        /// failure the connection is dropped. The panel is rebuilt in either case.
        /// </summary>
        private void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _deviceMgr.StopWorkingTask();
                _deviceMgr.DeleteWorkingTask();
                _deviceMgr.DeleteWorkingGraph();

                _deviceMgr.DeleteAllProcessingTasks();
                _deviceMgr.DeleteAllProcessingGraphs();

                if (!_deviceMgr.LoadGraph())
                {
                    btnDisconnect_Click(null, null);
                }
                UpdateProgramCtrls();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Stops the working task before configuration begins, then parses and refreshes the
        /// program list so that the rebuilt panel shows it.
        /// </summary>
        private void btnBeginConfigure_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _deviceMgr.StopWorkingTask();
                _deviceMgr.BeginConfigure();
                _deviceMgr.ParseProgram();
                _deviceMgr.UpdatePrograms();
                UpdateProgramCtrls();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnEndConfigure_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _deviceMgr.EndConfigure(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The order matters: the server list must be filled before the dialog reads ServerNames,
        /// and a working server must be chosen before LoadGraph. Cancelling the dialog disconnects
        /// without a message, a failed LoadGraph disconnects without a message, and an exception
        /// shows its message and then disconnects. State updates start only after the graph has
        /// loaded.
        /// </summary>
        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _deviceMgr.Connect();
                _deviceMgr.FillServersList();
                if (!SelectWorkingServer())
                {
                    _deviceMgr.Disconnect();
                    return;
                }

                if (!_deviceMgr.LoadGraph())
                {
                    btnDisconnect_Click(null, null);
                    return;
                }
                _deviceMgr.StartStateUpdate();
                UpdateProgramCtrls();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                btnDisconnect_Click(null, null);
            }
        }

        /// <summary>
        /// Ends configuration and stops state updates before disconnecting, then rebuilds the
        /// panel. Other handlers call it with a null sender and null args, which it does not use.
        /// </summary>
        private void btnDisconnect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _deviceMgr.EndConfigure(true);
                _deviceMgr.StopStateUpdate();
                _deviceMgr.Disconnect();
                UpdateProgramCtrls();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Errors from the disconnect are caught inside btnDisconnect_Click, so Save still runs
        /// afterwards.
        /// </summary>
        private void this_Closed(object sender, EventArgs e)
        {
            btnDisconnect_Click(null, null);
            _deviceMgr.Save();
        }

        /// <summary>
        /// Starts the working task first and then all processing tasks; btnStopGraph_Click stops
        /// them in the same order.
        /// </summary>
        private void btnStartGraph_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _deviceMgr.StartWorkingTask();
                _deviceMgr.StartAllProcessingTasks();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnStopGraph_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _deviceMgr.StopWorkingTask();
                _deviceMgr.StopAllProcessingTasks();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            _deviceMgr.Load();
        }

        private void btnConfigMux_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _deviceMgr.ConfigureMultiplexer();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Tries the COM about dialog first. It passes this window's handle and the module's
        /// instance handle as 64-bit values, and sets the product description when the object
        /// supports that interface. Any failure, including a COM class that cannot be created,
        /// falls back to the built-in About window.
        /// </summary>
        void ShowAboutDialog()
        {
            try
            {
                RaldaRex.IShowAboutDlgDispatch ShowAboutDlgObj = new RaldaRex.ShowAboutDlgClass() as RaldaRex.IShowAboutDlgDispatch;

                RaldaRex.ISLAboutSetString setStr = ShowAboutDlgObj as RaldaRex.ISLAboutSetString;

                if (setStr != null)
                {
                    setStr.SetString(RaldaRex.SetStringItem.SLA_String_ProductDescription, StringResources.ProgramDescription);
                }

                int uMode = (int)RaldaRex.AboutDialogConst.SLA_ModalMode;

                WindowInteropHelper windowHelper = new WindowInteropHelper(this);

                ShowAboutDlgObj.ShowAboutDlg2(windowHelper.Handle.ToInt64(), System.Runtime.InteropServices.Marshal.GetHINSTANCE(this.GetType().Module).ToInt64(), 32512, uMode, 0);
            }
            catch
            {
                About aboutForm = new About();
                aboutForm.ShowDialog();
            }
        }

        /// <summary>
        /// Errors from the fallback About window are swallowed as well.
        /// </summary>
        private void miItemClick_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.ShowAboutDialog();
            }
            catch
            {

            }
        }
    }
}
