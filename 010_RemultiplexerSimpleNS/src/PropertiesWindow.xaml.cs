using System.ComponentModel;
using System.Windows;
using Microsoft.Win32;
using SLStreamCapture.PropertyGrid;

namespace RemultiplexerSimpleNS
{
    /// <summary>
    /// Edits a device, encoder or splicer configuration (its Settings sections of Param elements) in a
    /// property grid. As a dialog: OK gives true, Cancel false. As a wizard page (bWizard): "&lt; Back"
    /// gives true and "Next &gt;" false, the results DeviceManager's configuration loops step by; Back on
    /// the first page ends the loop.
    /// </summary>
    public partial class PropertiesWindow : Window
    {
        private const string c_SectionTag = "Settings";
        // the dialog's size, kept by ControlSerializer
        private const string c_LayoutKey = "Software\\BelnoTia\\RemultiplexerSimple\\PropertiesWindow";

        private string _configuration;
        private string _defaultConfiguration;
        private bool _isReadOnly;
        private ObjectClass _settings;

        public PropertiesWindow(string configuration, string defaultConfiguration, bool bReadOnly, bool bWizard)
        {
            InitializeComponent();
            _configuration = configuration;
            _defaultConfiguration = defaultConfiguration;
            _isReadOnly = bReadOnly;

            Visibility wizard = bWizard ? Visibility.Visible : Visibility.Collapsed;
            Visibility dialog = bWizard ? Visibility.Collapsed : Visibility.Visible;
            btnBack.Visibility = wizard;
            btnNext.Visibility = wizard;
            btnOK.Visibility = dialog;
            btnCancel.Visibility = dialog;
            btnDefault.IsEnabled = !bReadOnly && !string.IsNullOrEmpty(defaultConfiguration);

            ShowSettings(configuration);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(c_LayoutKey))
            {
                ControlSerializer.LoadForm(this, key, false);
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(c_LayoutKey))
            {
                ControlSerializer.SaveForm(this, key, false);
            }
            base.OnClosing(e);
        }

        /// <summary>
        /// The edited configuration; the one given when nothing could be shown.
        /// </summary>
        public string Configuration
        {
            get
            {
                string xml = _settings == null ? null : _settings.GetXml();
                return string.IsNullOrEmpty(xml) ? _configuration : xml;
            }
        }

        private void ShowSettings(string configuration)
        {
            _settings = new ObjectClass(configuration, c_SectionTag, _isReadOnly);
            propertyGrid.SelectedObject = _settings;
        }

        private void btnDefault_Click(object sender, RoutedEventArgs e)
        {
            _configuration = _defaultConfiguration;
            ShowSettings(_defaultConfiguration);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
