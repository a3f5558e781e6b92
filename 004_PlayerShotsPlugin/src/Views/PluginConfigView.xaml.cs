/*
 * Binds the window to the view model it is given. A browse button sets the file setting named by
 * its Tag. When the template is picked, it is checked at once with the shot window's XAML check,
 * and the list of absent elements is shown. OK only sets DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using PlayerShotsPlugin.ViewModels;
using TitlePluginsInterfaces;

namespace PlayerShotsPlugin.Views
{
    /// <summary>Edits a copy of the plug-in's settings; a chosen template is checked at once.</summary>
    public partial class PluginConfigView : Window
    {
        private readonly PlayerShotsPlugin _plugin;

        public PluginConfigView(PlayerShotsPlugin plugin, PluginConfigViewModel viewModel)
        {
            InitializeComponent();
            _plugin = plugin;
            ViewModel = viewModel;
            DataContext = viewModel;
        }

        public PluginConfigViewModel ViewModel { get; private set; }

        /// <summary>The button's Tag names the file setting it picks.</summary>
        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            // The Tag must be the exact name of a string property of PluginConfigViewModel, or
            // GetProperty finds nothing.
            string property = (string)((Button)sender).Tag;
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.CheckFileExists = true;
            // XamlFile gets templates, StatFile gets statistics files, and any other Tag, such as
            // MadeFile or MissFile, gets images.
            dialog.Filter = property == "XamlFile" ? "XAML file|*.xaml" : property == "StatFile" ? "Statistics|*.txt;*.csv|All files|*.*" : "Images|*.png;*.bmp;*.jpg|All files|*.*";
            if (dialog.ShowDialog(this) != true)
            {
                return;
            }
            // The path is stored before the check, so a template that fails the check stays
            // chosen.
            typeof(PluginConfigViewModel).GetProperty(property).SetValue(ViewModel, dialog.FileName);
            if (property == "XamlFile")
            {
                try
                {
                    List<AbsentElementDesc> elements = new List<AbsentElementDesc>();
                    PluginState state;
                    // A new window is made only for the check; the resulting state is not used.
                    new PlayerShotsWindow().CheckXaml(dialog.FileName, elements, out state);
                    CheckingResultWindow crw = new CheckingResultWindow(elements, dialog.FileName);
                    crw.Owner = this;
                    crw.ShowDialog();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window opened with ShowDialog and returns true to
            // the caller.
            DialogResult = true;
        }
    }
}
