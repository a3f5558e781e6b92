/*
 * Keeps one capture layout open in a grid manager, with the current file name and a modified flag
 * shown in the window title. Open, Save, Save As and closing the window all go through
 * SaveModified and SaveLayout, which hand an XML document with root "CaptureControlMgr" to the
 * manager's Save and Load. Capture commands edit a CaptureInfo in a configuration dialog and then
 * pass it to the manager or to the selected panel. Closing the window stops every capture after
 * any pending save is settled. The language menu is built from the application's culture list, and
 * a new choice applies only from the next start.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using ZendeTia.Controls;

namespace ZendeTia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml: the grid of capture panels and the menu of its jobs.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Handed to every CaptureConfigDlg this window opens.
        /// </summary>
        private static string s_registryConfigPath = @"HKEY_CURRENT_USER\Software\BelnoTia\ZendeTia";
        private static string s_appTitle = "RemoteOnAir";
        private static string s_layoutFilter = "Capture layout (*.xml)|*.xml|All files (*.*)|*.*";

        private string _layoutFile = null;

        private bool _modified = false;
        /// <summary>
        /// Setting the flag also rewrites the title, so the trailing " *" always follows the flag.
        /// </summary>
        public bool Modified
        {
            get { return _modified; }
            set
            {
                _modified = value;
                UpdateTitle();
            }
        }

        public MainWindow()
        {
            InitializeComponent();

            // The manager builds its grid in code; it becomes the manager's content here.
            captureCtrlMgr.Content = captureCtrlMgr.MainGrid;

            // When the running application is not an App, the language menu stays empty.
            App app = Application.Current as App;
            if (app != null)
            {
                foreach (CultureInfo cultureInfo in app.CultureMgr.CultureInfoLst)
                {
                    MenuItem item = new MenuItem();
                    item.Header = cultureInfo.NativeName;
                    // Only the item whose culture name equals the current culture's name exactly
                    // (case-sensitive) starts checked.
                    item.IsChecked = string.Compare(cultureInfo.Name, app.CultureMgr.CurrCulture.Name) == 0;
                    item.Click += OnLanguageClick;
                    menuLanguage.Items.Add(item);
                }
            }

            UpdateTitle();
        }

        private void UpdateTitle()
        {
            // For example, an open "game.xml" with unsaved changes gives "RemoteOnAir - game.xml
            // *", and an untitled, unchanged layout gives just "RemoteOnAir".
            Title = s_appTitle + (_layoutFile != null ? " - " + Path.GetFileName(_layoutFile) : "") + (_modified ? " *" : "");
        }

        // ------------------------------------------------------------ layout file
        /// <summary>
        /// Offers to save a modified layout; false when the user cancels.
        /// </summary>
        private bool SaveModified()
        {
            if (!Modified)
                return true;

            // Yes saves to the current file, or asks for a name when there is none. A cancelled
            // save dialog or a failed write returns false, so the caller stops just as it would on
            // Cancel.
            MessageBoxResult result = MessageBox.Show("The layout has been modified. Save the changes?", Title, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            if (result == MessageBoxResult.Cancel)
                return false;
            if (result == MessageBoxResult.Yes)
                return SaveLayout(_layoutFile);
            return true;
        }

        private bool SaveLayout(string fileName)
        {
            // A null name comes from Save As or from a layout that has never been saved.
            if (fileName == null)
            {
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                dlg.Filter = s_layoutFilter;
                dlg.DefaultExt = ".xml";
                if (dlg.ShowDialog(this) != true)
                    return false;
                fileName = dlg.FileName;
            }

            try
            {
                XmlDocument doc = new XmlDocument();
                // The manager writes its state under this root, and OnOpenClick later hands the
                // same document element back to captureCtrlMgr.Load.
                XmlElement root = doc.CreateElement("CaptureControlMgr");
                doc.AppendChild(root);
                captureCtrlMgr.Save(root, doc);
                doc.Save(fileName);
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            // The name and flag change only after a successful write, so a failed save keeps the
            // old file name and the " *".
            _layoutFile = fileName;
            Modified = false;
            return true;
        }

        private void OnOpenClick(object sender, RoutedEventArgs e)
        {
            if (!SaveModified())
                return;

            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = s_layoutFilter;
            if (dlg.ShowDialog(this) != true)
                return;

            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(dlg.FileName);
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // When the manager rejects the document, the previous file name and modified flag stay
            // as they were.
            if (captureCtrlMgr.Load(doc.DocumentElement))
            {
                _layoutFile = dlg.FileName;
                Modified = false;
            }
        }

        private void OnSaveClick(object sender, RoutedEventArgs e)
        {
            SaveLayout(_layoutFile);
        }

        private void OnSaveAsClick(object sender, RoutedEventArgs e)
        {
            SaveLayout(null);
        }

        private void OnExitClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!SaveModified())
            {
                e.Cancel = true;
                return;
            }

            // The communicators' threads keep the process alive until they are stopped.
            captureCtrlMgr.StopAllCaptures();
        }

        // ------------------------------------------------------------ captures
        private bool ShowConfigDlg(CaptureInfo captureInfo, string title)
        {
            // The manager is passed in along with the registry path, so the dialog can work with
            // the existing captures.
            CaptureConfigDlg dlg = new CaptureConfigDlg(s_registryConfigPath, captureCtrlMgr);
            dlg.Owner = this;
            dlg.Title = title;
            dlg.CaptureInfo = captureInfo;
            return dlg.ShowDialog() == true;
        }

        private void OnCaptureMenuOpened(object sender, RoutedEventArgs e)
        {
            CaptureCtrl selected = captureCtrlMgr.SelectedCaptureCtrl;
            // Settings can't change while the capture runs.
            menuEdit.IsEnabled = selected != null && !selected.CaptureCommunicator.RunState;
            // Removing is allowed even while the selected capture runs, unlike editing.
            menuRemove.IsEnabled = selected != null;
        }

        private void OnAddClick(object sender, RoutedEventArgs e)
        {
            CaptureInfo captureInfo = new CaptureInfo();
            if (!ShowConfigDlg(captureInfo, "Add capture"))
                return;

            try
            {
                // The manager can reject the settings with a CaptureException, and then no panel
                // is reported added.
                captureCtrlMgr.AddCaptureCtrl(captureInfo);
            }
            catch (CaptureException exc)
            {
                MessageBox.Show(exc.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void OnEditClick(object sender, RoutedEventArgs e)
        {
            CaptureCtrl selected = captureCtrlMgr.SelectedCaptureCtrl;
            if (selected == null)
                return;

            // The dialog edits a copy, so a cancelled edit leaves the capture as it was.
            CaptureInfo captureInfo = new CaptureInfo();
            captureInfo.Copy(selected.CaptureCommunicator.CaptureInfo);
            if (!ShowConfigDlg(captureInfo, "Edit capture"))
                return;

            try
            {
                // A rejected configuration is reported to the user, but the layout is not marked
                // modified either way.
                selected.Initialize(captureInfo);
            }
            catch (CaptureException exc)
            {
                MessageBox.Show(exc.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void OnRemoveClick(object sender, RoutedEventArgs e)
        {
            captureCtrlMgr.RemoveSelectedCaptureCtrl();
        }

        private void OnRunAllClick(object sender, RoutedEventArgs e)
        {
            captureCtrlMgr.RunAllCaptures();
        }

        private void OnStopAllClick(object sender, RoutedEventArgs e)
        {
            captureCtrlMgr.StopAllCaptures();
        }

        // ------------------------------------------------------------ view
        private void OnColumnsMenuOpened(object sender, RoutedEventArgs e)
        {
            // Each item's Tag holds its column count as a string, and a Tag that is not a number
            // makes int.Parse throw here. Only the item matching the manager's current count gets
            // checked.
            foreach (MenuItem item in menuColumns.Items)
                item.IsChecked = int.Parse((string)item.Tag) == captureCtrlMgr.ColumnCount;
        }

        private void OnColumnsClick(object sender, RoutedEventArgs e)
        {
            captureCtrlMgr.ColumnCount = int.Parse((string)((MenuItem)sender).Tag);
            // A column change marks the layout modified, so the next Open or close offers to save
            // it.
            Modified = true;
        }

        /// <summary>
        /// The choice is saved when the program ends and applies from the next start, since the UI
        /// culture is set before the windows are made.
        /// </summary>
        private void OnLanguageClick(object sender, RoutedEventArgs e)
        {
            MenuItem clicked = (MenuItem)sender;
            App app = (App)Application.Current;
            // The culture is looked up by the clicked item's native name. When that lookup fails,
            // the check marks stay unchanged and no message is shown.
            if (!app.CultureMgr.setCurrCulture((string)clicked.Header))
                return;

            foreach (MenuItem item in menuLanguage.Items)
                item.IsChecked = item == clicked;
            MessageBox.Show("The language changes at the next start.", Title, MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
