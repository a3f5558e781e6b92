namespace SLStreamCapture
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.connectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.disconnectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.selectSchedulerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.graphToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addGraphToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editGraphToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeGraphToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.loadGraphToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveGraphToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.scheduleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addRecordToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.modifyRecordToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeRecordToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeAllRecordsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setFileNameTemplateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolBtnScheduler = new System.Windows.Forms.ToolStripButton();
            this.toolBtnConnect = new System.Windows.Forms.ToolStripButton();
            this.toolBtnDisconnect = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolBtnAddGraph = new System.Windows.Forms.ToolStripButton();
            this.toolBtnEditGraph = new System.Windows.Forms.ToolStripButton();
            this.toolBtnRemoveGraph = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolBtnAddRecord = new System.Windows.Forms.ToolStripButton();
            this.toolBtnModifyRecord = new System.Windows.Forms.ToolStripButton();
            this.toolBtnRemoveRecord = new System.Windows.Forms.ToolStripButton();
            this.toolBtnRemoveAllRecords = new System.Windows.Forms.ToolStripButton();
            this.toolBtnLoadGraph = new System.Windows.Forms.ToolStripButton();
            this.toolBtnSaveGraph = new System.Windows.Forms.ToolStripButton();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.splitContainerMain = new System.Windows.Forms.SplitContainer();
            this.schedulesTabCtrl = new System.Windows.Forms.TabControl();
            this.listBoxGraphParam = new System.Windows.Forms.ListBox();
            this.contextMenuGraphParam = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.selectAlToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.clearAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.splitContainerMain.Panel1.SuspendLayout();
            this.splitContainerMain.Panel2.SuspendLayout();
            this.splitContainerMain.SuspendLayout();
            this.contextMenuGraphParam.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.graphToolStripMenuItem,
            this.scheduleToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(592, 24);
            this.menuStrip1.TabIndex = 3;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.connectToolStripMenuItem,
            this.disconnectToolStripMenuItem,
            this.selectSchedulerToolStripMenuItem,
            this.toolStripSeparator3,
            this.optionsToolStripMenuItem,
            this.toolStripMenuItem1,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // connectToolStripMenuItem
            // 
            this.connectToolStripMenuItem.Image = global::SLStreamCapture.Properties.Resources.connect_16x16;
            this.connectToolStripMenuItem.Name = "connectToolStripMenuItem";
            this.connectToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
            this.connectToolStripMenuItem.Text = "Connect";
            this.connectToolStripMenuItem.Click += new System.EventHandler(this.toolBtnConnect_Click);
            // 
            // disconnectToolStripMenuItem
            // 
            this.disconnectToolStripMenuItem.Enabled = false;
            this.disconnectToolStripMenuItem.Image = global::SLStreamCapture.Properties.Resources.disconnect_16x16;
            this.disconnectToolStripMenuItem.Name = "disconnectToolStripMenuItem";
            this.disconnectToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
            this.disconnectToolStripMenuItem.Text = "Disconnect";
            this.disconnectToolStripMenuItem.Click += new System.EventHandler(this.toolBtnDisconnect_Click);
            // 
            // selectSchedulerToolStripMenuItem
            // 
            this.selectSchedulerToolStripMenuItem.Image = global::SLStreamCapture.Properties.Resources.Globe_16x16;
            this.selectSchedulerToolStripMenuItem.Name = "selectSchedulerToolStripMenuItem";
            this.selectSchedulerToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
            this.selectSchedulerToolStripMenuItem.Text = "Select scheduler";
            this.selectSchedulerToolStripMenuItem.Click += new System.EventHandler(this.toolBtnScheduler_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(156, 6);
            // 
            // optionsToolStripMenuItem
            // 
            this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
            this.optionsToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
            this.optionsToolStripMenuItem.Text = "Options";
            this.optionsToolStripMenuItem.Click += new System.EventHandler(this.optionsToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(156, 6);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // graphToolStripMenuItem
            // 
            this.graphToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addGraphToolStripMenuItem,
            this.editGraphToolStripMenuItem,
            this.removeGraphToolStripMenuItem,
            this.loadGraphToolStripMenuItem,
            this.saveGraphToolStripMenuItem});
            this.graphToolStripMenuItem.Name = "graphToolStripMenuItem";
            this.graphToolStripMenuItem.Size = new System.Drawing.Size(51, 20);
            this.graphToolStripMenuItem.Text = "Graph";
            // 
            // addGraphToolStripMenuItem
            // 
            this.addGraphToolStripMenuItem.Enabled = false;
            this.addGraphToolStripMenuItem.Image = global::SLStreamCapture.Properties.Resources.Add_16x16;
            this.addGraphToolStripMenuItem.Name = "addGraphToolStripMenuItem";
            this.addGraphToolStripMenuItem.Size = new System.Drawing.Size(151, 22);
            this.addGraphToolStripMenuItem.Text = "Add graph";
            this.addGraphToolStripMenuItem.Click += new System.EventHandler(this.toolBtnAddGraph_Click);
            // 
            // editGraphToolStripMenuItem
            // 
            this.editGraphToolStripMenuItem.Enabled = false;
            this.editGraphToolStripMenuItem.Image = global::SLStreamCapture.Properties.Resources.options_16x16;
            this.editGraphToolStripMenuItem.Name = "editGraphToolStripMenuItem";
            this.editGraphToolStripMenuItem.Size = new System.Drawing.Size(151, 22);
            this.editGraphToolStripMenuItem.Text = "Edit graph";
            this.editGraphToolStripMenuItem.Click += new System.EventHandler(this.toolBtnEditGraph_Click);
            // 
            // removeGraphToolStripMenuItem
            // 
            this.removeGraphToolStripMenuItem.Enabled = false;
            this.removeGraphToolStripMenuItem.Image = global::SLStreamCapture.Properties.Resources.delete_16x16;
            this.removeGraphToolStripMenuItem.Name = "removeGraphToolStripMenuItem";
            this.removeGraphToolStripMenuItem.Size = new System.Drawing.Size(151, 22);
            this.removeGraphToolStripMenuItem.Text = "Remove graph";
            this.removeGraphToolStripMenuItem.Click += new System.EventHandler(this.toolBtnRemoveGraph_Click);
            // 
            // loadGraphToolStripMenuItem
            // 
            this.loadGraphToolStripMenuItem.Enabled = false;
            this.loadGraphToolStripMenuItem.Image = global::SLStreamCapture.Properties.Resources.load_graph_16x16;
            this.loadGraphToolStripMenuItem.Name = "loadGraphToolStripMenuItem";
            this.loadGraphToolStripMenuItem.Size = new System.Drawing.Size(151, 22);
            this.loadGraphToolStripMenuItem.Text = "Load graph";
            this.loadGraphToolStripMenuItem.Click += new System.EventHandler(this.toolBtnLoadGraph_Click);
            // 
            // saveGraphToolStripMenuItem
            // 
            this.saveGraphToolStripMenuItem.Enabled = false;
            this.saveGraphToolStripMenuItem.Image = global::SLStreamCapture.Properties.Resources.save_graph_16x16;
            this.saveGraphToolStripMenuItem.Name = "saveGraphToolStripMenuItem";
            this.saveGraphToolStripMenuItem.Size = new System.Drawing.Size(151, 22);
            this.saveGraphToolStripMenuItem.Text = "Save graph";
            this.saveGraphToolStripMenuItem.Click += new System.EventHandler(this.toolBtnSaveGraph_Click);
            // 
            // scheduleToolStripMenuItem
            // 
            this.scheduleToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addRecordToolStripMenuItem,
            this.modifyRecordToolStripMenuItem,
            this.removeRecordToolStripMenuItem,
            this.removeAllRecordsToolStripMenuItem,
            this.setFileNameTemplateToolStripMenuItem});
            this.scheduleToolStripMenuItem.Name = "scheduleToolStripMenuItem";
            this.scheduleToolStripMenuItem.Size = new System.Drawing.Size(67, 20);
            this.scheduleToolStripMenuItem.Text = "Schedule";
            // 
            // addRecordToolStripMenuItem
            // 
            this.addRecordToolStripMenuItem.Enabled = false;
            this.addRecordToolStripMenuItem.Image = global::SLStreamCapture.Properties.Resources.add_file_16x16;
            this.addRecordToolStripMenuItem.Name = "addRecordToolStripMenuItem";
            this.addRecordToolStripMenuItem.Size = new System.Drawing.Size(174, 22);
            this.addRecordToolStripMenuItem.Text = "Add record";
            this.addRecordToolStripMenuItem.Click += new System.EventHandler(this.addRecordToolStripMenuItem_Click);
            // 
            // modifyRecordToolStripMenuItem
            // 
            this.modifyRecordToolStripMenuItem.Enabled = false;
            this.modifyRecordToolStripMenuItem.Image = global::SLStreamCapture.Properties.Resources.Edit_16x16;
            this.modifyRecordToolStripMenuItem.Name = "modifyRecordToolStripMenuItem";
            this.modifyRecordToolStripMenuItem.Size = new System.Drawing.Size(174, 22);
            this.modifyRecordToolStripMenuItem.Text = "Modify record";
            this.modifyRecordToolStripMenuItem.Click += new System.EventHandler(this.modifyRecordToolStripMenuItem_Click);
            // 
            // removeRecordToolStripMenuItem
            // 
            this.removeRecordToolStripMenuItem.Enabled = false;
            this.removeRecordToolStripMenuItem.Image = global::SLStreamCapture.Properties.Resources.delete_file_16x16;
            this.removeRecordToolStripMenuItem.Name = "removeRecordToolStripMenuItem";
            this.removeRecordToolStripMenuItem.Size = new System.Drawing.Size(174, 22);
            this.removeRecordToolStripMenuItem.Text = "Remove record";
            this.removeRecordToolStripMenuItem.Click += new System.EventHandler(this.removeRecordToolStripMenuItem_Click);
            // 
            // removeAllRecordsToolStripMenuItem
            // 
            this.removeAllRecordsToolStripMenuItem.Enabled = false;
            this.removeAllRecordsToolStripMenuItem.Image = global::SLStreamCapture.Properties.Resources.x_16x16;
            this.removeAllRecordsToolStripMenuItem.Name = "removeAllRecordsToolStripMenuItem";
            this.removeAllRecordsToolStripMenuItem.Size = new System.Drawing.Size(174, 22);
            this.removeAllRecordsToolStripMenuItem.Text = "Remove all records";
            this.removeAllRecordsToolStripMenuItem.Click += new System.EventHandler(this.removeAllRecordsToolStripMenuItem_Click);
            // 
            // setFileNameTemplateToolStripMenuItem
            // 
            this.setFileNameTemplateToolStripMenuItem.Name = "setFileNameTemplateToolStripMenuItem";
            this.setFileNameTemplateToolStripMenuItem.Size = new System.Drawing.Size(174, 22);
            this.setFileNameTemplateToolStripMenuItem.Text = "File name template";
            this.setFileNameTemplateToolStripMenuItem.Click += new System.EventHandler(this.setFileNameTemplateToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem.Text = "Help";
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(210, 22);
            this.aboutToolStripMenuItem.Text = "About SLStreamCapture...";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolBtnScheduler,
            this.toolBtnConnect,
            this.toolBtnDisconnect,
            this.toolStripSeparator2,
            this.toolBtnAddGraph,
            this.toolBtnEditGraph,
            this.toolBtnRemoveGraph,
            this.toolStripSeparator1,
            this.toolBtnAddRecord,
            this.toolBtnModifyRecord,
            this.toolBtnRemoveRecord,
            this.toolBtnRemoveAllRecords,
            this.toolBtnLoadGraph,
            this.toolBtnSaveGraph});
            this.toolStrip1.Location = new System.Drawing.Point(0, 24);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(592, 25);
            this.toolStrip1.TabIndex = 4;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolBtnScheduler
            // 
            this.toolBtnScheduler.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolBtnScheduler.Image = global::SLStreamCapture.Properties.Resources.Globe_16x16;
            this.toolBtnScheduler.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolBtnScheduler.Name = "toolBtnScheduler";
            this.toolBtnScheduler.Size = new System.Drawing.Size(23, 22);
            this.toolBtnScheduler.Text = "Select scheduler";
            this.toolBtnScheduler.Click += new System.EventHandler(this.toolBtnScheduler_Click);
            // 
            // toolBtnConnect
            // 
            this.toolBtnConnect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolBtnConnect.Image = global::SLStreamCapture.Properties.Resources.connect_16x16;
            this.toolBtnConnect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolBtnConnect.Name = "toolBtnConnect";
            this.toolBtnConnect.Size = new System.Drawing.Size(23, 22);
            this.toolBtnConnect.Text = "Connect";
            this.toolBtnConnect.Click += new System.EventHandler(this.toolBtnConnect_Click);
            // 
            // toolBtnDisconnect
            // 
            this.toolBtnDisconnect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolBtnDisconnect.Enabled = false;
            this.toolBtnDisconnect.Image = global::SLStreamCapture.Properties.Resources.disconnect_16x16;
            this.toolBtnDisconnect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolBtnDisconnect.Name = "toolBtnDisconnect";
            this.toolBtnDisconnect.Size = new System.Drawing.Size(23, 22);
            this.toolBtnDisconnect.Text = "Disconnect";
            this.toolBtnDisconnect.Click += new System.EventHandler(this.toolBtnDisconnect_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // toolBtnAddGraph
            // 
            this.toolBtnAddGraph.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolBtnAddGraph.Enabled = false;
            this.toolBtnAddGraph.Image = global::SLStreamCapture.Properties.Resources.Add_16x16;
            this.toolBtnAddGraph.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolBtnAddGraph.Name = "toolBtnAddGraph";
            this.toolBtnAddGraph.Size = new System.Drawing.Size(23, 22);
            this.toolBtnAddGraph.Text = "Add graph";
            this.toolBtnAddGraph.Click += new System.EventHandler(this.toolBtnAddGraph_Click);
            // 
            // toolBtnEditGraph
            // 
            this.toolBtnEditGraph.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolBtnEditGraph.Enabled = false;
            this.toolBtnEditGraph.Image = global::SLStreamCapture.Properties.Resources.options_16x16;
            this.toolBtnEditGraph.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolBtnEditGraph.Name = "toolBtnEditGraph";
            this.toolBtnEditGraph.Size = new System.Drawing.Size(23, 22);
            this.toolBtnEditGraph.Text = "Edit graph";
            this.toolBtnEditGraph.Click += new System.EventHandler(this.toolBtnEditGraph_Click);
            // 
            // toolBtnRemoveGraph
            // 
            this.toolBtnRemoveGraph.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolBtnRemoveGraph.Enabled = false;
            this.toolBtnRemoveGraph.Image = ((System.Drawing.Image)(resources.GetObject("toolBtnRemoveGraph.Image")));
            this.toolBtnRemoveGraph.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolBtnRemoveGraph.Name = "toolBtnRemoveGraph";
            this.toolBtnRemoveGraph.Size = new System.Drawing.Size(23, 22);
            this.toolBtnRemoveGraph.Text = "Remove graph";
            this.toolBtnRemoveGraph.Click += new System.EventHandler(this.toolBtnRemoveGraph_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // toolBtnAddRecord
            // 
            this.toolBtnAddRecord.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolBtnAddRecord.Enabled = false;
            this.toolBtnAddRecord.Image = global::SLStreamCapture.Properties.Resources.add_file_16x16;
            this.toolBtnAddRecord.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolBtnAddRecord.Name = "toolBtnAddRecord";
            this.toolBtnAddRecord.Size = new System.Drawing.Size(23, 22);
            this.toolBtnAddRecord.Text = "Add record";
            this.toolBtnAddRecord.Click += new System.EventHandler(this.toolBtnAddRecord_Click);
            // 
            // toolBtnModifyRecord
            // 
            this.toolBtnModifyRecord.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolBtnModifyRecord.Enabled = false;
            this.toolBtnModifyRecord.Image = global::SLStreamCapture.Properties.Resources.Edit_16x16;
            this.toolBtnModifyRecord.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolBtnModifyRecord.Name = "toolBtnModifyRecord";
            this.toolBtnModifyRecord.Size = new System.Drawing.Size(23, 22);
            this.toolBtnModifyRecord.Text = "Modify record";
            this.toolBtnModifyRecord.Click += new System.EventHandler(this.toolBtnModifyRecord_Click);
            // 
            // toolBtnRemoveRecord
            // 
            this.toolBtnRemoveRecord.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolBtnRemoveRecord.Enabled = false;
            this.toolBtnRemoveRecord.Image = global::SLStreamCapture.Properties.Resources.delete_file_16x16;
            this.toolBtnRemoveRecord.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolBtnRemoveRecord.Name = "toolBtnRemoveRecord";
            this.toolBtnRemoveRecord.Size = new System.Drawing.Size(23, 22);
            this.toolBtnRemoveRecord.Text = "Remove record";
            this.toolBtnRemoveRecord.Click += new System.EventHandler(this.toolBtnRemoveRecord_Click);
            // 
            // toolBtnRemoveAllRecords
            // 
            this.toolBtnRemoveAllRecords.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolBtnRemoveAllRecords.Enabled = false;
            this.toolBtnRemoveAllRecords.Image = global::SLStreamCapture.Properties.Resources.x_16x16;
            this.toolBtnRemoveAllRecords.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolBtnRemoveAllRecords.Name = "toolBtnRemoveAllRecords";
            this.toolBtnRemoveAllRecords.Size = new System.Drawing.Size(23, 22);
            this.toolBtnRemoveAllRecords.Text = "Remove all records";
            this.toolBtnRemoveAllRecords.Click += new System.EventHandler(this.toolBtnRemoveAllRecords_Click);
            // 
            // toolBtnLoadGraph
            // 
            this.toolBtnLoadGraph.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolBtnLoadGraph.Enabled = false;
            this.toolBtnLoadGraph.Image = global::SLStreamCapture.Properties.Resources.load_graph_16x16;
            this.toolBtnLoadGraph.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolBtnLoadGraph.Name = "toolBtnLoadGraph";
            this.toolBtnLoadGraph.Size = new System.Drawing.Size(23, 22);
            this.toolBtnLoadGraph.Text = "Load graph from file";
            this.toolBtnLoadGraph.Click += new System.EventHandler(this.toolBtnLoadGraph_Click);
            // 
            // toolBtnSaveGraph
            // 
            this.toolBtnSaveGraph.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolBtnSaveGraph.Enabled = false;
            this.toolBtnSaveGraph.Image = global::SLStreamCapture.Properties.Resources.save_graph_16x16;
            this.toolBtnSaveGraph.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolBtnSaveGraph.Name = "toolBtnSaveGraph";
            this.toolBtnSaveGraph.Size = new System.Drawing.Size(23, 22);
            this.toolBtnSaveGraph.Text = "Save base graph to file";
            this.toolBtnSaveGraph.Click += new System.EventHandler(this.toolBtnSaveGraph_Click);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 49);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(592, 299);
            this.tableLayoutPanel1.TabIndex = 5;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.splitContainerMain);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(3, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(586, 293);
            this.panel1.TabIndex = 0;
            // 
            // splitContainerMain
            // 
            this.splitContainerMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerMain.Location = new System.Drawing.Point(0, 0);
            this.splitContainerMain.Name = "splitContainerMain";
            this.splitContainerMain.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainerMain.Panel1
            // 
            this.splitContainerMain.Panel1.Controls.Add(this.schedulesTabCtrl);
            this.splitContainerMain.Panel1MinSize = 50;
            // 
            // splitContainerMain.Panel2
            // 
            this.splitContainerMain.Panel2.Controls.Add(this.listBoxGraphParam);
            this.splitContainerMain.Panel2MinSize = 50;
            this.splitContainerMain.Size = new System.Drawing.Size(586, 293);
            this.splitContainerMain.SplitterDistance = 239;
            this.splitContainerMain.TabIndex = 0;
            // 
            // schedulesTabCtrl
            // 
            this.schedulesTabCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.schedulesTabCtrl.Location = new System.Drawing.Point(0, 0);
            this.schedulesTabCtrl.Name = "schedulesTabCtrl";
            this.schedulesTabCtrl.SelectedIndex = 0;
            this.schedulesTabCtrl.Size = new System.Drawing.Size(586, 239);
            this.schedulesTabCtrl.TabIndex = 0;
            this.schedulesTabCtrl.SelectedIndexChanged += new System.EventHandler(this.schedulesTabCtrl_SelectedIndexChanged);
            // 
            // listBoxGraphParam
            // 
            this.listBoxGraphParam.ContextMenuStrip = this.contextMenuGraphParam;
            this.listBoxGraphParam.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBoxGraphParam.FormattingEnabled = true;
            this.listBoxGraphParam.Location = new System.Drawing.Point(0, 0);
            this.listBoxGraphParam.Name = "listBoxGraphParam";
            this.listBoxGraphParam.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.listBoxGraphParam.Size = new System.Drawing.Size(586, 43);
            this.listBoxGraphParam.TabIndex = 0;
            // 
            // contextMenuGraphParam
            // 
            this.contextMenuGraphParam.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copyToolStripMenuItem,
            this.selectAlToolStripMenuItem,
            this.toolStripMenuItem2,
            this.clearAllToolStripMenuItem});
            this.contextMenuGraphParam.Name = "contextMenuGraphParam";
            this.contextMenuGraphParam.Size = new System.Drawing.Size(121, 76);
            // 
            // copyToolStripMenuItem
            // 
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            this.copyToolStripMenuItem.Size = new System.Drawing.Size(120, 22);
            this.copyToolStripMenuItem.Text = "Copy";
            this.copyToolStripMenuItem.Click += new System.EventHandler(this.copyToolStripMenuItem_Click);
            // 
            // selectAlToolStripMenuItem
            // 
            this.selectAlToolStripMenuItem.Name = "selectAlToolStripMenuItem";
            this.selectAlToolStripMenuItem.Size = new System.Drawing.Size(120, 22);
            this.selectAlToolStripMenuItem.Text = "Select all";
            this.selectAlToolStripMenuItem.Click += new System.EventHandler(this.selectAlToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(117, 6);
            // 
            // clearAllToolStripMenuItem
            // 
            this.clearAllToolStripMenuItem.Name = "clearAllToolStripMenuItem";
            this.clearAllToolStripMenuItem.Size = new System.Drawing.Size(120, 22);
            this.clearAllToolStripMenuItem.Text = "Clear all";
            this.clearAllToolStripMenuItem.Click += new System.EventHandler(this.clearAllToolStripMenuItem_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(592, 348);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.MinimumSize = new System.Drawing.Size(600, 300);
            this.Name = "MainForm";
            this.Text = "SLStreamCapture";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.splitContainerMain.Panel1.ResumeLayout(false);
            this.splitContainerMain.Panel2.ResumeLayout(false);
            this.splitContainerMain.ResumeLayout(false);
            this.contextMenuGraphParam.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton toolBtnConnect;
        private System.Windows.Forms.ToolStripButton toolBtnAddGraph;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.SplitContainer splitContainerMain;
        private System.Windows.Forms.TabControl schedulesTabCtrl;
        private System.Windows.Forms.ListBox listBoxGraphParam;
        private System.Windows.Forms.ToolStripButton toolBtnEditGraph;
        private System.Windows.Forms.ToolStripMenuItem scheduleToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addRecordToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton toolBtnRemoveGraph;
        private System.Windows.Forms.ToolStripMenuItem removeRecordToolStripMenuItem;


        private System.Windows.Forms.ToolStripButton toolBtnScheduler;
        private System.Windows.Forms.ToolStripButton toolBtnDisconnect;
        private System.Windows.Forms.ToolStripMenuItem removeAllRecordsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem setFileNameTemplateToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton toolBtnAddRecord;
        private System.Windows.Forms.ToolStripButton toolBtnRemoveRecord;
        private System.Windows.Forms.ToolStripButton toolBtnRemoveAllRecords;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem connectToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem disconnectToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem selectSchedulerToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;


        private System.Windows.Forms.ToolStripMenuItem graphToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addGraphToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editGraphToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem removeGraphToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip contextMenuGraphParam;
        private System.Windows.Forms.ToolStripMenuItem clearAllToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem optionsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem selectAlToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem copyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem modifyRecordToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton toolBtnModifyRecord;
        private System.Windows.Forms.ToolStripButton toolBtnLoadGraph;
        private System.Windows.Forms.ToolStripButton toolBtnSaveGraph;
        private System.Windows.Forms.ToolStripMenuItem loadGraphToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveGraphToolStripMenuItem;
    }
}
