using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SLMessageQueue2Lib;

namespace SLStreamCapture
{
    /// <summary>
    /// Asks for the file a record is written to on the capture server: its folder, which can be
    /// browsed on that host through the message server's folder manager, and its name. FileName
    /// is set as a bare name and read back as the whole path with the capture extension.
    /// </summary>
    public class FileNameForm : Form
    {
        private TextBox txtFolder;
        private TextBox txtFileName;
        private TreeView treeFolders;
        private ISLFolderManager m_folderManager;
        private string m_host;

        public FileNameForm(ISLMSConnection connection, string host)
        {
            m_folderManager = connection as ISLFolderManager;
            m_host = host;

            Text = "Record file - " + host;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = ShowInTaskbar = false;
            ClientSize = new Size(420, 380);

            treeFolders = new TreeView();
            treeFolders.Name = "treeFolders";
            treeFolders.Location = new Point(12, 12);
            treeFolders.Size = new Size(396, 240);
            treeFolders.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            treeFolders.BeforeExpand += new TreeViewCancelEventHandler(treeFolders_BeforeExpand);
            treeFolders.AfterSelect += new TreeViewEventHandler(treeFolders_AfterSelect);
            Label lblFolder = DialogLayout.Create<Label>(null, "Folder:", 12, 265);
            txtFolder = DialogLayout.CreateField<TextBox>("txtFolder", 90, 262, 318);
            Label lblFileName = DialogLayout.Create<Label>(null, "File name:", 12, 295);
            txtFileName = DialogLayout.CreateField<TextBox>("txtFileName", 90, 292, 318);
            lblFolder.Anchor = lblFileName.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            txtFolder.Anchor = txtFileName.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            Controls.AddRange(new Control[] { treeFolders, lblFolder, txtFolder, lblFileName, txtFileName });
            DialogLayout.AddOkCancel(this, 252, 345, new EventHandler(btnOk_Click));
            ((Control)AcceptButton).Anchor = ((Control)CancelButton).Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            Load += delegate { addFolders(treeFolders.Nodes, String.Empty); };
        }

        public string Folder
        {
            get { return txtFolder.Text.Trim(); }
            set { txtFolder.Text = value; }
        }

        public string FileName
        {
            get { return Path.Combine(Folder, txtFileName.Text.Trim() + FileTemplateHelper.Extension); }
            set { txtFileName.Text = value; }
        }

        /// <summary>
        /// Lists the subfolders of path on the host (its drives for an empty path); each gets a
        /// placeholder child so that it can be expanded. Without a folder manager, or when the host
        /// can't be browsed, the folder is typed.
        /// </summary>
        private void addFolders(TreeNodeCollection nodes, string path)
        {
            if (m_folderManager == null)
            {
                return;
            }
            string folders = null;
            try
            {
                m_folderManager.GetFoldersList(m_host, path, ref folders);
            }
            catch (COMException)
            {
                return;
            }
            foreach (string name in (folders ?? String.Empty).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
            {
                TreeNode node = nodes.Add(name);
                node.Tag = String.IsNullOrEmpty(path) ? name : Path.Combine(path, name);
                node.Nodes.Add(String.Empty);
            }
        }

        private void treeFolders_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            if (e.Node.Nodes.Count == 1 && e.Node.Nodes[0].Tag == null)
            {
                e.Node.Nodes.Clear();
                addFolders(e.Node.Nodes, (string)e.Node.Tag);
            }
        }

        private void treeFolders_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // the tree selects its first folder by itself when it is shown: only the user's choice counts
            if (e.Node.Tag != null && e.Action != TreeViewAction.Unknown)
            {
                txtFolder.Text = (string)e.Node.Tag;
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            string name = txtFileName.Text.Trim();
            if (String.IsNullOrEmpty(Folder))
            {
                MessageBox.Show(Properties.Resources.Err_NoFolder, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (String.IsNullOrEmpty(name))
            {
                MessageBox.Show(Properties.Resources.Err_NoFileName, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (name.IndexOfAny(Path.GetInvalidFileNameChars()) != -1 || Folder.IndexOfAny(Path.GetInvalidPathChars()) != -1)
            {
                MessageBox.Show(Properties.Resources.Err_InvalidChar, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            DialogResult = DialogResult.OK;
        }
    }
}
