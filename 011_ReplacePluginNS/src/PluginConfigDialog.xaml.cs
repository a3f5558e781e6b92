/*
 * A WPF dialog for editing the plugin's settings. Its values are dependency properties that the
 * XAML under mainGrid binds to through the DataContext. Each browse button opens a file dialog
 * that starts from the current value and stores the chosen path back. After a XAML file is chosen,
 * the dialog checks it against Plugin, if one is set, and shows the missing elements. OK and
 * Cancel only set DialogResult for the caller that opened the window with ShowDialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using Microsoft.Win32;
using TitlePluginsInterfaces;

namespace ReplacePluginNS
{
  /// <summary>
  /// Interaction logic for PluginConfigDialog.xaml
  /// </summary>
  public partial class PluginConfigDialog : Window
  {
    /// <summary>
    /// The caller sets this before showing the dialog; when it is null, choosing a XAML file skips
    /// the check.
    /// </summary>
    private ReplacePlugin _plugin;
    public ReplacePlugin Plugin
    {
      get { return _plugin; }
      set { _plugin = value; }
    }

    /// <summary>
    /// These are dependency properties, so bound controls see values assigned in code, such as a
    /// browse result. The string properties default to empty and the bool ones to false.
    /// </summary>
    public static readonly DependencyProperty XamlFileProperty =
      DependencyProperty.Register("XamlFile", typeof(string), typeof(PluginConfigDialog), new PropertyMetadata(""));

    public static readonly DependencyProperty ReplaceFileProperty =
      DependencyProperty.Register("ReplaceFile", typeof(string), typeof(PluginConfigDialog), new PropertyMetadata(""));

    public static readonly DependencyProperty DatabaseAddrProperty =
      DependencyProperty.Register("DatabaseAddr", typeof(string), typeof(PluginConfigDialog), new PropertyMetadata(""));
    
    public static readonly DependencyProperty UseDefaultXamlProperty =
      DependencyProperty.Register("UseDefaultXaml", typeof(bool), typeof(PluginConfigDialog), new PropertyMetadata(false));

    public static readonly DependencyProperty ShowPreviewProperty =
      DependencyProperty.Register("ShowPreview", typeof(bool), typeof(PluginConfigDialog), new PropertyMetadata(false));    
    
    public string XamlFile
    {
      get { return (string)GetValue(XamlFileProperty); }
      set { SetValue(XamlFileProperty, value); }
    }

    public string ReplaceFile
    {
      get { return (string)GetValue(ReplaceFileProperty); }
      set { SetValue(ReplaceFileProperty, value); }
    }

    public string DatabaseAddr
    {
      get { return (string)GetValue(DatabaseAddrProperty); }
      set { SetValue(DatabaseAddrProperty, value); }
    }

    public bool UseDefaultXaml
    {
      get { return (bool)GetValue(UseDefaultXamlProperty); }
      set { SetValue(UseDefaultXamlProperty, value); }
    }

    public bool ShowPreview
    {
      get { return (bool)GetValue(ShowPreviewProperty); }
      set { SetValue(ShowPreviewProperty, value); }
    }

    public PluginConfigDialog()
    {
      InitializeComponent();
      // This must come after InitializeComponent, because mainGrid exists only once the XAML has
      // loaded; bindings inside it then resolve against this window's properties.
      mainGrid.DataContext = this;
    }

    private void btnBrowse_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        OpenFileDialog dlg = new OpenFileDialog();

        dlg.Filter = "XAML file|*.xaml";
        // With CheckFileExists set, the dialog refuses typed names of files that do not exist.
        dlg.CheckFileExists = true;
        dlg.CheckPathExists = true;

        if (!string.IsNullOrEmpty(XamlFile))
        {
          // Forward slashes in a stored path become the platform separator, so "skins/a.xaml" is
          // shown as "skins\a.xaml".
          dlg.FileName = XamlFile.Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar);
          // A relative path is resolved against the current directory.
          dlg.InitialDirectory = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(XamlFile));
        }

        // ShowDialog returns bool?, so comparing with true treats both null and false as a cancel.
        if (dlg.ShowDialog() == true)
        {
          XamlFile = dlg.FileName;

          if (Plugin != null)
          {
            // CheckXAML fills this list with descriptions of absent elements; the result window
            // displays it together with the path.
            List<AbsentElementDesc> list = new List<AbsentElementDesc>();
            PluginState state;

            // This inner catch reports a failed check on its own, so the newly chosen path stays
            // in XamlFile even when checking throws.
            try
            {
              Plugin.CheckXAML(XamlFile, list, out state);
              CheckingResultWindow window = new CheckingResultWindow(list, XamlFile);
              // Setting Owner keeps the modal result window tied to this dialog.
              window.Owner = this;
              window.ShowDialog();
            }
            catch (Exception xex)
            {
              MessageBox.Show(xex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
          }
        }
      }
      catch (Exception x)
      { 
        // The outer catch covers failures in preparing the dialog, for example GetFullPath
        // rejecting a stored path with invalid characters.
        MessageBox.Show(x.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    private void btnOk_Click(object sender, RoutedEventArgs e)
    {
      // Whatever is set here is what the caller's ShowDialog returns; setting DialogResult throws
      // if the window was opened with Show.
      DialogResult = true;
      this.Close();
    }

    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = false;
      this.Close();
    }

    private void btnBrowseReplace_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        OpenFileDialog dlg = new OpenFileDialog();

        // Unlike the XAML path, a chosen replace file is stored without any check.
        dlg.Filter = "Replace file|*.xml";
        dlg.CheckFileExists = true;
        dlg.CheckPathExists = true;

        if (!string.IsNullOrEmpty(ReplaceFile))
        {
          // Same path handling as for the XAML file.
          dlg.FileName = ReplaceFile.Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar);
          // The start folder comes from the full path, so "C:\cfg\r.xml" opens in "C:\cfg".
          dlg.InitialDirectory = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(ReplaceFile));
        }

        if (dlg.ShowDialog() == true)
        {
          ReplaceFile = dlg.FileName;

         }
      }
      catch (Exception x)
      {
        MessageBox.Show(x.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }
  }
}
