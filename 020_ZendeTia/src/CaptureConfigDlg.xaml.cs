/*
 * Edits one CaptureInfo in a modal dialog whose text boxes are bound two-way to it and write on
 * every keystroke. The caller sets CaptureInfo before the window loads. Window_Loaded then binds
 * the boxes and snapshots alias, host, queue and capture name, and those snapshots drive the
 * modified flag, the duplicate checks and the Cancel restore. OK validates through CheckInput
 * against the capture manager passed to the constructor, then closes with DialogResult true.
 * Window size and position are read from a registry key under the given path on construction and
 * written back on closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using PribeVel;

namespace ZendeTia
{
    /// <summary>
    /// Interaction logic for CaptureConfigDlg.xaml
    /// </summary>
    public partial class CaptureConfigDlg : Window
    {
        /// <summary>
        /// Edited in place: the bindings write into this object, so the caller's instance already
        /// holds the typed values when the dialog closes, and Cancel undoes only the fields it
        /// restores.
        /// </summary>
        private CaptureInfo _captureInfo;
        public CaptureInfo CaptureInfo
        {
            get { return _captureInfo; }
            set { _captureInfo = value; }
        }
        private string _fullRegPath = string.Empty;

        /// <summary>
        /// Values as they were when the window loaded; they are compared with the live CaptureInfo
        /// to tell whether anything was edited.
        /// </summary>
        private string _prevAlias = string.Empty;
        private string _prevHost = string.Empty;
        private string _prevCaptureNum = string.Empty;
        private string _prevQueue = string.Empty;

        private Controls.CaptureControlMgr _captureCtrlMgr;
        
        public CaptureConfigDlg(string regPath, Controls.CaptureControlMgr captureCtrlMgr)
        {
            _captureCtrlMgr = captureCtrlMgr;

            InitializeComponent();

            // Each dialog type gets its own subkey, e.g. a regPath of
            // "HKEY_CURRENT_USER\Software\X" gives
            // "HKEY_CURRENT_USER\Software\X\CaptureConfigDlg".
            _fullRegPath = regPath + "\\" + typeof(CaptureConfigDlg).Name;

            // restore window state
            Object objValue = null;

            // One try covers all four values, so a value that fails to parse leaves it and every
            // later one at its XAML default. Registry.GetValue returns null when the key itself is
            // missing, which the null checks skip, and the given default when only the value name
            // is missing.
            try
            {
                // width
                objValue = Microsoft.Win32.Registry.GetValue(_fullRegPath, "Width", MinWidth);
                if (objValue != null)
                    Width = double.Parse(objValue.ToString());

                // height
                objValue = Microsoft.Win32.Registry.GetValue(_fullRegPath, "Height", MinHeight);
                if (objValue != null)
                    Height = double.Parse(objValue.ToString());

                // top
                objValue = Microsoft.Win32.Registry.GetValue(_fullRegPath, "Top", Top);
                if (objValue != null)
                {
                    double newTop = double.Parse(objValue.ToString());
                    Top = newTop;
                }

                // left
                objValue = Microsoft.Win32.Registry.GetValue(_fullRegPath, "Left", Left);
                if (objValue != null)
                {
                    double newLeft = double.Parse(objValue.ToString());
                    Left = newLeft;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The main window is flagged modified as soon as any of the four fields differs from its
        /// snapshot, before validation, so it stays flagged even when CheckInput rejects the input
        /// and the dialog stays open.
        /// </summary>
        private void OnBtnOkClick(object sender, RoutedEventArgs e)
        {
            // change modify status
            if (string.Compare(_prevHost, _captureInfo.HostName) != 0
                || string.Compare(_prevAlias, _captureInfo.Alias) != 0
                || string.Compare(_prevQueue, _captureInfo.QueueName) != 0
                || string.Compare(_prevCaptureNum, _captureInfo.CaptureName) != 0)
            {
                var mainWnd = Application.Current.MainWindow as MainWindow;
                if (mainWnd != null)
                    mainWnd.Modified = true;
            }

            if (CheckInput())
            {
                DialogResult = true;
                Close();
            }
        }

        /// <summary>
        /// Checks in a fixed order and stops at the first failure, showing its message: alias not
        /// empty, alias not used by another capture, capture number box not empty, queue not used
        /// by another capture, host not empty. The number is tested on the box text rather than
        /// CaptureName, since CaptureName keeps its "Capture#" prefix even when the number part is
        /// empty.
        /// </summary>
        private bool CheckInput()
        {
            if (string.IsNullOrEmpty(_captureInfo.Alias))
            {
                MessageBox.Show(StringResources.Tooltip_OnAir_AliasEmpty, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            // The duplicate search runs only when the alias changed, so a capture keeping its own
            // alias is not found as its own duplicate; the queue check below follows the same
            // rule.
            if(string.Compare(_prevAlias, _captureInfo.Alias) != 0)
            {
                if (_captureCtrlMgr.FindCaptureByAlias(_captureInfo.Alias) != null)
                {
                    MessageBox.Show(String.Format(StringResources.Tooltip_OnAir_AliasExist, _captureInfo.Alias), Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }
            }

            if (string.IsNullOrEmpty(txtBoxCaptureNum.Text))
            {
                MessageBox.Show(StringResources.Tooltip_OnAir_NumEmpty, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            if (string.Compare(_prevQueue, _captureInfo.QueueName) != 0)
            {
                if (_captureCtrlMgr.FindCaptureByQueue(_captureInfo.QueueName) != null)
                {
                    MessageBox.Show(String.Format(StringResources.Tooltip_OnAir_QueueExist, _captureInfo.QueueName), Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }
            }

            if (string.IsNullOrEmpty(_captureInfo.HostName))
            {
                MessageBox.Show(StringResources.Tooltip_OnAir_HostEmpty, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            return true;
        }

        /// <summary>
        /// No DialogResult is set, so ShowDialog returns false. The restores are needed because the
        /// bindings have already written each keystroke into _captureInfo.
        /// </summary>
        private void OnBtnCancelClick(object sender, RoutedEventArgs e)
        {
            // restore previous values
            _captureInfo.Alias = _prevAlias;
            _captureInfo.HostName = _prevHost;
            _captureInfo.CaptureName = _prevCaptureNum;
            Close();
        }        

        private void OnbtnFolderSelectClick(object sender, RoutedEventArgs e)
        {                     
            // An empty result, as when no computer is chosen, keeps the current host; setting Text
            // updates HostName through its binding.
            string strFull = ComputerBrowser.GetComputerName(StringResources.Header_Dlg_HostOpen);
            if (strFull != string.Empty)
                txtBoxHost.Text = strFull;
        }

        /// <summary>
        /// Shows only the number part of CaptureName: "Capture#12" becomes "12" in the box, and a
        /// typed "12" is stored back as "Capture#12".
        /// </summary>
        [ValueConversion(typeof(string), typeof(string))]
        public class OnAirNameToNumConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                string fullCaptureName = value.ToString();
                string strCaptureName = fullCaptureName.Substring("Capture#".Length);
                return strCaptureName;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return "Capture#" + value.ToString();
            }            
        }

        /// <summary>
        /// Bindings are added here rather than in the constructor because CaptureInfo is assigned
        /// after construction. The snapshots are taken after AddBindings has pushed each box back
        /// into the source, so they hold the values as they come out of the bindings.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = _captureInfo;
            AddBindings();

            // save previous values
            _prevAlias = _captureInfo.Alias;
            _prevHost = _captureInfo.HostName;
            _prevQueue = _captureInfo.QueueName;
            _prevCaptureNum = _captureInfo.CaptureName;
        }

        /// <summary>
        /// Stores the current size and position under _fullRegPath for the constructor to read on
        /// the next opening.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // save window state
            Microsoft.Win32.Registry.SetValue(_fullRegPath, "Width", ActualWidth, Microsoft.Win32.RegistryValueKind.DWord);
            Microsoft.Win32.Registry.SetValue(_fullRegPath, "Height", ActualHeight, Microsoft.Win32.RegistryValueKind.DWord);
            Microsoft.Win32.Registry.SetValue(_fullRegPath, "Top", Top, Microsoft.Win32.RegistryValueKind.DWord);
            Microsoft.Win32.Registry.SetValue(_fullRegPath, "Left", Left, Microsoft.Win32.RegistryValueKind.DWord);
        }

        private void AddBindings()
        {
            Binding bindingProp = new Binding("Alias");
            bindingProp.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            txtBoxAlias.SetBinding(TextBox.TextProperty, bindingProp);
            // UpdateSource writes the box text straight back into CaptureInfo, so source and box
            // agree from the start; for the capture number this goes through the converter both
            // ways.
            txtBoxAlias.GetBindingExpression(TextBox.TextProperty).UpdateSource();

            bindingProp = new Binding("HostName");
            bindingProp.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            txtBoxHost.SetBinding(TextBox.TextProperty, bindingProp);
            txtBoxHost.GetBindingExpression(TextBox.TextProperty).UpdateSource();

            bindingProp = new Binding("CaptureName");
            bindingProp.Converter = new OnAirNameToNumConverter();
            bindingProp.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            txtBoxCaptureNum.SetBinding(TextBox.TextProperty, bindingProp);
            txtBoxCaptureNum.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }

        /// <summary>
        /// Rejects any typed text that is not a whole number, so letters and signs are dropped;
        /// setting e.Handled to true cancels the input. A digit such as "7" parses and is let
        /// through.
        /// </summary>
        private void txtBoxCaptureNum_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            int dummy = 0;
            e.Handled = !((string.IsNullOrEmpty(e.Text) || Int32.TryParse(e.Text, out dummy)) == true);
        }
    }
}
