/*
 * A WPF settings window that holds its values in five dependency properties, bound through
 * mainGrid, and lets the user pick a XAML file. After a file is picked, the window checks it if a
 * plugin has been attached and shows the result in a modal child window. The OK and Cancel buttons
 * set DialogResult to true or false, so whoever opened the window can tell whether to keep the
 * bound values.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using TitlePluginsInterfaces;
using System.IO;
using Microsoft.Win32;

namespace FiveInfoPluginNS
{
    /// <summary>
    /// Логика взаимодействия для FiveInfoConfigDialog.xaml
    /// </summary>
    public partial class FiveInfoConfigDialog : Window
    {
        /// <summary>
        /// Defaults to an empty string. The browse handler reads it to preset the file dialog and
        /// writes the chosen path back, which updates any binding to it.
        /// </summary>
        public static readonly DependencyProperty XamlFileProperty =
            DependencyProperty.Register("XamlFile", typeof(String), typeof(FiveInfoConfigDialog), new PropertyMetadata(string.Empty));
        public string XamlFile
        {
            get
            {
                return (string)GetValue(XamlFileProperty);
            }
            set
            {
                SetValue(XamlFileProperty, value);
            }
        }


        public static readonly DependencyProperty DatabaseAddrProperty =
            DependencyProperty.Register("DatabaseAddr", typeof(String), typeof(FiveInfoConfigDialog), new PropertyMetadata(string.Empty));
        public string DatabaseAddr
        {
            get
            {
                return (string)GetValue(DatabaseAddrProperty);
            }
            set
            {
                SetValue(DatabaseAddrProperty, value);
            }
        }


        public static readonly DependencyProperty UseDefaultXamlProperty =
            DependencyProperty.Register("UseDefaultXaml", typeof(bool), typeof(FiveInfoConfigDialog), new PropertyMetadata(false));
        public bool UseDefaultXaml
        {
            get
            {
                return (bool)GetValue(UseDefaultXamlProperty);
            }
            set
            {
                SetValue(UseDefaultXamlProperty, value);
            }
        }


        public static readonly DependencyProperty ShowPreviewProperty =
            DependencyProperty.Register("ShowPreview", typeof(bool), typeof(FiveInfoConfigDialog), new PropertyMetadata(false));
        public bool ShowPreview
        {
            get
            {
                return (bool)GetValue(ShowPreviewProperty);
            }
            set
            {
                SetValue(ShowPreviewProperty, value);
            }
        }


        /// <summary>
        /// Holds 5 until something sets it.
        /// </summary>
        public static readonly DependencyProperty PlayersCountProperty =
            DependencyProperty.Register("PlayersCount", typeof(int), typeof(FiveInfoConfigDialog), new PropertyMetadata(5));
        public int PlayersCount
        {
            get
            {
                return (int)GetValue(PlayersCountProperty);
            }
            set
            {
                SetValue(PlayersCountProperty, value);
            }
        }


        /// <summary>
        /// A plain field, not a dependency property, so bindings do not see it. While it is null,
        /// picking a file skips the check stage.
        /// </summary>
        FiveInfoPlugin _plugin;
        public FiveInfoPlugin Plugin
        {
            get
            {
                return _plugin;
            }
            set
            {
                _plugin = value;
            }
        }

        public FiveInfoConfigDialog()
        {
            InitializeComponent();

            // Setting the grid's DataContext to the window itself lets bindings inside mainGrid
            // find these properties by name.
            mainGrid.DataContext = this;
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Stage 1: get the filename
                OpenFileDialog fileDialog = new OpenFileDialog();
                fileDialog.CheckFileExists = true;
                fileDialog.CheckPathExists = true;
                fileDialog.Filter = "XAML file|*.xaml";
                // When no earlier path exists, the file dialog keeps its own default file name and
                // folder.
                if (!String.IsNullOrEmpty(XamlFile))
                {
                    // Swaps alternate separators for the native one, so on Windows "dir/a.xaml"
                    // becomes "dir\a.xaml". GetFullPath resolves a relative path against the
                    // current directory before the folder is taken.
                    fileDialog.FileName = XamlFile.Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar);
                    fileDialog.InitialDirectory = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(XamlFile));
                }
                // ShowDialog returns a nullable bool, so cancelling (false) or a null result
                // leaves XamlFile unchanged.
                if ((fileDialog.ShowDialog() == true))
                {
                    // The new path is stored before the check, so it stays set even if the check
                    // later throws.
                    XamlFile = fileDialog.FileName;

                    // Stage 2: check the file
                    if(Plugin != null)
                    {
                        List<AbsentElementDesc> abList = new List<AbsentElementDesc>();
                        PluginState state;
                        try
                        {
                            // CheckXAML fills abList with the elements it reports. The state it
                            // returns is not used here.
                            Plugin.CheckXAML(XamlFile,
                                             abList, out state);
                            CheckingResultWindow crw = new CheckingResultWindow(abList, XamlFile);
                            crw.Owner = this;
                            crw.ShowDialog();
                        }
                        catch (Exception ex)
                        {
                            // A failed check is reported here and keeps the chosen path. The outer
                            // catch handles failures in the file dialog and path handling.
                            MessageBox.Show(ex.Message,
                                            Title,
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message,
                                Title,
                                MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // The caller of ShowDialog sees true and can read the bound properties. Cancel below
            // sets false instead.
            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
