/*
 * WPF dialog that edits a XAML file path, a database address and a default-XAML flag through
 * dependency properties bound to its grid. Choosing a XAML file with Browse immediately has the
 * attached TeamInfoPlugin check it, and the outcome is shown in a CheckingResultWindow. Ok and
 * Cancel only set the dialog result, so the caller reads the properties afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.IO;
using System.Xml.Xsl;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Collections.Generic;

using TitlePluginsInterfaces;

namespace TeamInfoPluginNS
{
  /// <summary>
  /// Interaction logic for TeamInfoConfigDialog.xaml
  /// </summary>
  public partial class TeamInfoConfigDialog : Window
  {
    public static readonly DependencyProperty XamlFileProperty;
    public static readonly DependencyProperty DatabaseAddrProperty;
    public static readonly DependencyProperty UseDefaultXamlProperty;

    /// <summary>
    /// Registers the three properties once for the type; the defaults are empty strings and false,
    /// so a new dialog shows blank fields until the caller assigns them.
    /// </summary>
    static TeamInfoConfigDialog()
    {
      XamlFileProperty = DependencyProperty.Register("XamlFile", typeof(string), typeof(TeamInfoConfigDialog), new PropertyMetadata(""));
      DatabaseAddrProperty = DependencyProperty.Register("DatabaseAddr", typeof(string), typeof(TeamInfoConfigDialog), new PropertyMetadata(""));
      UseDefaultXamlProperty = DependencyProperty.Register("UseDefaultXaml", typeof(bool), typeof(TeamInfoConfigDialog), new PropertyMetadata(false));
    }

    public string XamlFile { get { return (string)GetValue(XamlFileProperty); } set { SetValue(XamlFileProperty, value); } }
    public string DatabaseAddr { get { return (string)GetValue(DatabaseAddrProperty); } set { SetValue(DatabaseAddrProperty, value); } }
    public bool UseDefaultXaml { get { return (bool)GetValue(UseDefaultXamlProperty); } set { SetValue(UseDefaultXamlProperty, value); } }

    private TeamInfoPlugin _plugin;
    public TeamInfoPlugin Plugin { get { return _plugin; } set { _plugin = value; } }

    public TeamInfoConfigDialog()
    {
      InitializeComponent();

      // Bindings inside mainGrid resolve against this window, so they read and write XamlFile,
      // DatabaseAddr and UseDefaultXaml.
      mainGrid.DataContext = this;
    }

    private void btnBrowse_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

        dlg.Filter = @"XAML file|*.xaml";
        dlg.CheckFileExists = true;
        dlg.CheckPathExists = true;

        if (string.IsNullOrEmpty(XamlFile) == false)
        {
          // Forward slashes become the platform separator, so a path stored in either style can be
          // preselected.
          dlg.FileName = XamlFile.Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar);
          // GetFullPath resolves a relative XamlFile against the current directory before its
          // folder becomes the starting location.
          dlg.InitialDirectory = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(XamlFile));
        }

        if (dlg.ShowDialog() == true)
        {
          // The new path is kept even if the check below throws.
          XamlFile = dlg.FileName;

          if (Plugin != null)
          {
            List<AbsentElementDesc> absentElems = new List<AbsentElementDesc>();
            PluginState state;

            // The inner handler reports check failures; the outer one covers failures of the file
            // dialog itself.
            try
            {
              // Fills absentElems with one entry per checked element; the returned state is not
              // used here.
              Plugin.CheckXAML(XamlFile, absentElems, out state);

              CheckingResultWindow resWnd = new CheckingResultWindow(absentElems, XamlFile);
              resWnd.Owner = this;

              resWnd.ShowDialog();
            }
            catch (Exception ex)
            {
              MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
          }
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    private void btnOk_Click(object sender, RoutedEventArgs e)
    {
      // The ShowDialog caller sees true and can then read the edited properties.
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
