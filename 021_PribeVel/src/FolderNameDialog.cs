/*
 * Modal WPF window that asks for one folder name and accepts it only when it is non-empty and
 * holds no invalid path, directory or volume separator characters. btnOk_Click runs the checks in
 * order and stops at the first failure, showing a message and returning focus to the text box. On
 * success it sets DialogResult to true, so ShowDialog returns true. Callers read the result
 * through FolderName.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace PribeVel
{
    /// <summary>
    /// Interaction logic for FolderNameDialog.xaml
    /// </summary>
    public partial class FolderNameDialog : Window
    {
        /// <summary>
        /// Dependency property behind FolderName, registered on this window type with an
        /// empty-string default.
        /// </summary>
        public static readonly DependencyProperty FolderNameProperty =
            DependencyProperty.Register("FolderName",
                                        typeof(String),
                                        typeof(FolderNameDialog),
                                        new PropertyMetadata(""));

        #region - Public -
        public string FolderName
        {
            get { return (String)GetValue(FolderNameProperty); }
            set { SetValue(FolderNameProperty, value); }
        }

        public FolderNameDialog()
        {
            InitializeComponent();
        }
        #endregion

        #region - Private -
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Only null or empty text is rejected here; the character checks below handle
            // everything else.
            if (string.IsNullOrEmpty(txtBoxFolderName.Text))
            {
                MessageBox.Show("Please enter a folder name.", this.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                this.txtBoxFolderName.Focus();
                return;
            }

            // GetInvalidPathChars leaves out the directory and volume separators, which are legal
            // inside a path but not inside a single folder name, so each gets its own check below.
            foreach (char invalidChar in System.IO.Path.GetInvalidPathChars())
            {
                // The first offending character found is named in the message, e.g. a '|' in "a|b"
                // is reported as that symbol.
                if (this.txtBoxFolderName.Text.Contains(invalidChar))
                {
                    MessageBox.Show(string.Format("Invalid folder name. Folder name mustn't contain symbol: {0}", invalidChar), this.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    this.txtBoxFolderName.Focus();
                    return;
                }
            }
            if (this.txtBoxFolderName.Text.Contains(System.IO.Path.DirectorySeparatorChar))
            {
                MessageBox.Show(string.Format("Invalid folder name. Folder name mustn't contain symbol: {0}", System.IO.Path.DirectorySeparatorChar), this.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                this.txtBoxFolderName.Focus();
                return;
            }
            if (this.txtBoxFolderName.Text.Contains(System.IO.Path.AltDirectorySeparatorChar))
            {
                MessageBox.Show(string.Format("Invalid folder name. Folder name mustn't contain symbol: {0}", System.IO.Path.AltDirectorySeparatorChar), this.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                this.txtBoxFolderName.Focus();
                return;
            }
            // VolumeSeparatorChar is ':' on Windows, so a name such as "a:b" is refused here.
            if (this.txtBoxFolderName.Text.Contains(System.IO.Path.VolumeSeparatorChar))
            {
                MessageBox.Show(string.Format("Invalid folder name. Folder name mustn't contain symbol: {0}", System.IO.Path.VolumeSeparatorChar), this.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                this.txtBoxFolderName.Focus();
                return;
            }

            // ShowDialog returns this value, and callers test it against true before using
            // FolderName.
            DialogResult = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Puts the caret in the text box once the window has loaded, so typing can begin without a
        /// click.
        /// </summary>
        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            txtBoxFolderName.Focus();
        }
        #endregion
    }
}
