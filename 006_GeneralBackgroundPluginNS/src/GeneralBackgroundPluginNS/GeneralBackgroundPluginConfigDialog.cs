/*
 * A modal WPF settings window that holds four values as dependency properties: a XAML file path, a
 * database address, a default-XAML flag and a preview flag. It binds them through mainGrid.
 * Browsing for a file stores the chosen path and, when a Plugin is assigned, checks that XAML and
 * shows the findings in an owned CheckingResultWindow. OK and Cancel set DialogResult before
 * closing.
 */
namespace GeneralBackgroundPluginNS
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Documents;
	using System.Windows.Shapes;

	using Microsoft.Win32;

	using TitlePluginsInterfaces;

	/// <summary>
	/// Interaction logic for GeneralBackgroundPluginConfigDialog.xaml
	/// </summary>
	public partial class GeneralBackgroundPluginConfigDialog : Window
	{

		/// <summary>
		/// The empty-string default means XamlFile reads "" rather than null until set, which the
		/// browse handler treats as no earlier choice.
		/// </summary>
		public static readonly DependencyProperty XamlFileProperty = DependencyProperty.Register("XamlFile", typeof(string), typeof(GeneralBackgroundPluginConfigDialog), new PropertyMetadata(""));
		public string XamlFile
		{
			get { return (string)GetValue(XamlFileProperty); }
			set { SetValue(XamlFileProperty, value); }
		}

		public static readonly DependencyProperty DatabaseAddrProperty = DependencyProperty.Register("DatabaseAddr", typeof(string), typeof(GeneralBackgroundPluginConfigDialog), new PropertyMetadata(""));
		public string DatabaseAddr
		{
			get { return (string)GetValue(DatabaseAddrProperty); }
			set { SetValue(DatabaseAddrProperty, value); }
		}

		public static readonly DependencyProperty UseDefaultXamlProperty = DependencyProperty.Register("UseDefaultXaml", typeof(bool), typeof(GeneralBackgroundPluginConfigDialog), new PropertyMetadata(false));
		public bool UseDefaultXaml
		{
			get { return (bool)GetValue(UseDefaultXamlProperty); }
			set { SetValue(UseDefaultXamlProperty, value); }
		}

		public static readonly DependencyProperty ShowPreviewProperty = DependencyProperty.Register("ShowPreview", typeof(bool), typeof(GeneralBackgroundPluginConfigDialog), new PropertyMetadata(false));
		public bool ShowPreview
		{
			get { return (bool)GetValue(ShowPreviewProperty); }
			set { SetValue(ShowPreviewProperty, value); }
		}

		/// <summary>
		/// When this is null, browsing only stores the path and skips the XAML check.
		/// </summary>
		GeneralBackgroundPlugin _plugin;
		public GeneralBackgroundPlugin Plugin
		{
			get { return _plugin; }
			set { _plugin = value; }
		}

		public GeneralBackgroundPluginConfigDialog()
		{
			InitializeComponent();

			// The XAML bindings inside mainGrid resolve against this window's dependency
			// properties.
			mainGrid.DataContext = this;
		}

		private void btnBrowse_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				OpenFileDialog dlg = new OpenFileDialog();
				dlg.Filter = "XAML file|*.xaml";
				dlg.CheckFileExists = true;
				dlg.CheckPathExists = true;
				if (!String.IsNullOrEmpty(this.XamlFile))
				{
					// Alternate separators are normalized so that, for example, a path written
					// with forward slashes still preselects the current file.
					dlg.FileName = XamlFile.Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar);
					string dir = System.IO.Path.GetDirectoryName(XamlFile);
					// A bare file name has an empty directory, so "." is used and GetFullPath
					// turns it into the current working directory.
					dlg.InitialDirectory = System.IO.Path.GetFullPath(String.IsNullOrEmpty(dir) ? "." : dir);
				}
				if ((bool)dlg.ShowDialog())
				{
					XamlFile = dlg.FileName;
					if (Plugin != null)
					{
						// CheckXAML fills this list, and the result window then displays it for
						// the chosen file.
						List<AbsentElementDesc> res = new List<AbsentElementDesc>();
						try
						{
							PluginState st;
							Plugin.CheckXAML(XamlFile, res, out st);
							CheckingResultWindow wnd = new CheckingResultWindow(res, XamlFile);
							wnd.Owner = this;
							wnd.ShowDialog();
						}
						catch (Exception exc)
						{
							// XamlFile was already updated, so a failed check still leaves the new
							// path selected.
							MessageBox.Show(exc.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
						}
					}
				}
			}
			catch (Exception exc)
			{
				// This catches failures from the file dialog or from path handling, such as
				// GetFullPath on an invalid directory.
				MessageBox.Show(exc.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
			this.Close();
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			this.Close();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
		}

	}
}
