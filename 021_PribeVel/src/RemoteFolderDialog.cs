/*
 * Modal WPF window for browsing folders on a remote host through an ISLFolderManager and for
 * picking or creating one. The constructor fills the tree with top-level folders and opens it down
 * to the starting folder. Each tree item keeps its path in Tag and a "*" placeholder child so an
 * expander shows; expanding swaps the placeholder for the children fetched at that moment. OK
 * stores the selected item's path in Folder, and Create Folder asks for a name with
 * FolderNameDialog, then reloads the selected item.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace PribeVel
{
    /// <summary>
    /// Interaction logic for RemoteFolderDialog.xaml
    /// </summary>
    public partial class RemoteFolderDialog : Window
    {
        /// <summary>
        /// Source of listings and folder creation; when it is null or the host is empty, the tree
        /// stays empty.
        /// </summary>
        private SLMessageQueue2Lib.ISLFolderManager _folderMgr = null;
        private string _host = string.Empty;
        private string _folder = string.Empty;
        /// <summary>
        /// Holds the starting folder on entry; after OK, the selected item's Tag path, or the
        /// starting value if nothing was selected.
        /// </summary>
        public string Folder
        {
            get { return _folder; }
            set { _folder = value; }
        }

        public RemoteFolderDialog(SLMessageQueue2Lib.ISLFolderManager folderMgr, string host, string folder)
        {
            InitializeComponent();

            _folderMgr = folderMgr;
            _host = host;
            _folder = folder;

            InitFolderTree();
        }

        private void InitFolderTree()
        {
            string foldersList = null;
            if (_folderMgr != null && !string.IsNullOrEmpty(_host))
            {
                // An empty path asks for the top-level folders; the reply comes back through the
                // ref string as names joined by '|'.
                _folderMgr.GetFoldersList(_host, @"", ref foldersList);
                // A null reply yields no items instead of a split error.
                string[] folders = foldersList == null ? new string[0] : foldersList.Split(new char[] { '|' });
                foreach (string folder in folders)
                {
                    TreeViewItem item = new TreeViewItem();
                    item.Tag = folder;
                    item.Header = folder.ToString();
                    // Placeholder child so the item shows an expander before its children are
                    // known; item_Expanded clears it.
                    item.Items.Add("*");
                    this.folderTree.Items.Add(item);
                }

                // Splits on both separator kinds, e.g. "C:\Data\Logs" gives "C:", "Data", "Logs".
                string[] hierarchy = _folder.Split(new char[] { System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar });
                ItemsControl lastItem = this.folderTree;
                TreeViewItem theItem = null;
                foreach (string str in hierarchy)
                {
                    // Headers are compared case-insensitively both bare and with a trailing
                    // separator, so a root listed as "C:\" matches the segment "C:".
                    string searchItem = string.Format("{0}{1}", str, System.IO.Path.DirectorySeparatorChar);
                    foreach (ItemsControl item in lastItem.Items)
                    {
                        TreeViewItem tvItem = item as TreeViewItem;
                        if (tvItem != null)
                        {
                            if (string.Compare(tvItem.Header.ToString(), searchItem, true) == 0 || string.Compare(tvItem.Header.ToString(), str, true) == 0)
                            {
                                tvItem.IsExpanded = true;
                                // The next segment is searched only among this item's Items, so
                                // the walk goes down as far as matching children exist by then; a
                                // segment with no match leaves lastItem where it was.
                                lastItem = item;
                                theItem = tvItem;
                                break;
                            }
                        }
                    }
                }
                // theItem is the deepest match, so a partly found path still selects its nearest
                // found ancestor.
                if (theItem != null)
                {
                    theItem.IsSelected = true;
                }
            }
        }

        private void item_Expanded(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = (TreeViewItem)e.OriginalSource;

            // Children are cleared and fetched again on every expansion, so an empty reply leaves
            // the item with no children.
            item.Items.Clear();
            string itemTag = item.Tag.ToString();

            string folderList = null;
            _folderMgr.GetFoldersList(_host, itemTag, ref folderList);
            if (string.IsNullOrEmpty(folderList))
            {
                return;
            }

            string[] folders = folderList.Split(new char[] { '|' });
            // An exception while building children ends the loop without a message, keeping the
            // children already added.
            try
            {
                foreach (string folder in folders)
                {
                    TreeViewItem newChile = new TreeViewItem();
                    // Joins the parent's Tag with the name, so each child's Tag carries the path
                    // used for its own listing and for Folder.
                    newChile.Tag = System.IO.Path.Combine(item.Tag.ToString(), folder);
                    newChile.Header = folder.ToString();
                    newChile.Items.Add("*");
                    item.Items.Add(newChile);
                }
            }
            catch
            {
            }
        }

        private void folderTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeView tree = (TreeView)e.OriginalSource;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // With no selection, _folder keeps its starting value and OK still returns true.
            if (this.folderTree.SelectedItem != null)
            {
                TreeViewItem item = this.folderTree.SelectedItem as TreeViewItem;
                if (item != null)
                {
                    _folder = item.Tag.ToString();
                }
            }

            DialogResult = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }

        private void btnCreateFolder_Click(object sender, RoutedEventArgs e)
        {
            if (_folderMgr != null && folderTree.SelectedItem != null)
            {
                TreeViewItem item = this.folderTree.SelectedItem as TreeViewItem;
                if (item != null)
                {
                    string itemPath = item.Tag.ToString();

                    FolderNameDialog dlg = new FolderNameDialog();
                    if (dlg.ShowDialog() == true)
                    {
                        // The new folder is created under the selected item's path.
                        _folderMgr.CreateFolder(_host, System.IO.Path.Combine(itemPath, dlg.FolderName));
                        // Collapsing then expanding raises Expanded afresh even if the item was
                        // already open, so its children are listed again and the new folder
                        // appears.
                        item.IsExpanded = false;
                        item.IsExpanded = true;
                    }
                }
            }
        }
    }
}
