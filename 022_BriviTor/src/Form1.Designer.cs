using System;
using System.Collections.Generic;

namespace BriviTor{
    public partial class Form1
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            this.panel4 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.dgvFTeamPlayers = new System.Windows.Forms.DataGridView();
            this.toolStrip4 = new System.Windows.Forms.ToolStrip();
            this.newToolStripButton3 = new System.Windows.Forms.ToolStripButton();
            this.openToolStripButton3 = new System.Windows.Forms.ToolStripButton();
            this.saveToolStripButton3 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.addToolStripButton3 = new System.Windows.Forms.ToolStripButton();
            this.removeToolStripButton3 = new System.Windows.Forms.ToolStripButton();
            this.label2 = new System.Windows.Forms.Label();
            this.dgvFTeamInfo = new System.Windows.Forms.DataGridView();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.newToolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.openToolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.SaveToolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.label4 = new System.Windows.Forms.Label();
            this.dgvSTeamPlayers = new System.Windows.Forms.DataGridView();
            this.toolStrip5 = new System.Windows.Forms.ToolStrip();
            this.newToolStripButton4 = new System.Windows.Forms.ToolStripButton();
            this.openToolStripButton4 = new System.Windows.Forms.ToolStripButton();
            this.saveToolStripButton4 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.addToolStripButton4 = new System.Windows.Forms.ToolStripButton();
            this.removeToolStripButton4 = new System.Windows.Forms.ToolStripButton();
            this.label5 = new System.Windows.Forms.Label();
            this.dgvSTeamInfo = new System.Windows.Forms.DataGridView();
            this.toolStrip3 = new System.Windows.Forms.ToolStrip();
            this.newToolStripButton2 = new System.Windows.Forms.ToolStripButton();
            this.openToolStripButton2 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton2 = new System.Windows.Forms.ToolStripButton();
            this.saveToolStripButton2 = new System.Windows.Forms.ToolStripButton();
            this.label3 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.dgvTrans = new System.Windows.Forms.DataGridView();
            this.toolStrip7 = new System.Windows.Forms.ToolStrip();
            this.newToolStripButton5 = new System.Windows.Forms.ToolStripButton();
            this.openToolStripButton5 = new System.Windows.Forms.ToolStripButton();
            this.saveToolStripButton5 = new System.Windows.Forms.ToolStripButton();
            this.label6 = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.dgvGameInfo = new System.Windows.Forms.DataGridView();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.newToolStripButton0 = new System.Windows.Forms.ToolStripButton();
            this.openToolStripButton0 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton4 = new System.Windows.Forms.ToolStripButton();
            this.saveToolStripButton0 = new System.Windows.Forms.ToolStripButton();
            this.label1 = new System.Windows.Forms.Label();
            this.toolStrip6 = new System.Windows.Forms.ToolStrip();
            this.newToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.openToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.saveToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton3 = new System.Windows.Forms.ToolStripButton();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem6 = new System.Windows.Forms.ToolStripSeparator();
            this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem7 = new System.Windows.Forms.ToolStripSeparator();
            this.editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.clearToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem0 = new System.Windows.Forms.ToolStripMenuItem();
            this.translationToolStripMenuItem5 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.firstTeamToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.playersOfTheFirstTeamToolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.secondTeamInfoToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.playersOfTheSecondTeamToolStripMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem12 = new System.Windows.Forms.ToolStripSeparator();
            this.resetTimeInfoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem14 = new System.Windows.Forms.ToolStripSeparator();
            this.importFromCsvToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.gameInfoToolStripMenuItem0 = new System.Windows.Forms.ToolStripMenuItem();
            this.translationsToolStripMenuItem5 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
            this.firstTeamInfoToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.importPlayersOfTheFirstTeamToolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripSeparator();
            this.importSecondTeamInfoToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.importPlayersOfTheSecondTeamToolStripMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
            this.importFromWELRIRIODatabaseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.firstTeamToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.secondTeamToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem13 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem9 = new System.Windows.Forms.ToolStripMenuItem();
            this.exportGameInfoToolStripMenuItem0 = new System.Windows.Forms.ToolStripMenuItem();
            this.exportTranslationToolStripMenuItem5 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem10 = new System.Windows.Forms.ToolStripSeparator();
            this.exportFirstTeamInfoToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.exportPlayersOfTheFirstTeamToolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem11 = new System.Windows.Forms.ToolStripSeparator();
            this.exportSecondTeamInfoToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.exportPlayersOfTheSecondTeamToolStripMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem8 = new System.Windows.Forms.ToolStripSeparator();
            this.settingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripSplitButton1 = new System.Windows.Forms.ToolStripSplitButton();
            this.русскийToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.englishToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripStatusLabel3 = new System.Windows.Forms.ToolStripStatusLabel();
            this.ofd = new System.Windows.Forms.OpenFileDialog();
            this.sfd = new System.Windows.Forms.SaveFileDialog();
            this.ofp = new System.Windows.Forms.OpenFileDialog();
            this.toolStripContainer1.ContentPanel.SuspendLayout();
            this.toolStripContainer1.TopToolStripPanel.SuspendLayout();
            this.toolStripContainer1.SuspendLayout();
            this.panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvFTeamPlayers)).BeginInit();
            this.toolStrip4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvFTeamInfo)).BeginInit();
            this.toolStrip2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvSTeamPlayers)).BeginInit();
            this.toolStrip5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvSTeamInfo)).BeginInit();
            this.toolStrip3.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvTrans)).BeginInit();
            this.toolStrip7.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvGameInfo)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.toolStrip6.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStripContainer1
            // 
            resources.ApplyResources(this.toolStripContainer1, "toolStripContainer1");
            // 
            // toolStripContainer1.BottomToolStripPanel
            // 
            resources.ApplyResources(this.toolStripContainer1.BottomToolStripPanel, "toolStripContainer1.BottomToolStripPanel");
            // 
            // toolStripContainer1.ContentPanel
            // 
            resources.ApplyResources(this.toolStripContainer1.ContentPanel, "toolStripContainer1.ContentPanel");
            this.toolStripContainer1.ContentPanel.Controls.Add(this.panel4);
            this.toolStripContainer1.ContentPanel.Controls.Add(this.panel3);
            this.toolStripContainer1.ContentPanel.Controls.Add(this.panel1);
            // 
            // toolStripContainer1.LeftToolStripPanel
            // 
            resources.ApplyResources(this.toolStripContainer1.LeftToolStripPanel, "toolStripContainer1.LeftToolStripPanel");
            this.toolStripContainer1.Name = "toolStripContainer1";
            // 
            // toolStripContainer1.RightToolStripPanel
            // 
            resources.ApplyResources(this.toolStripContainer1.RightToolStripPanel, "toolStripContainer1.RightToolStripPanel");
            // 
            // toolStripContainer1.TopToolStripPanel
            // 
            resources.ApplyResources(this.toolStripContainer1.TopToolStripPanel, "toolStripContainer1.TopToolStripPanel");
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.toolStrip6);
            // 
            // panel4
            // 
            resources.ApplyResources(this.panel4, "panel4");
            this.panel4.Name = "panel4";
            // 
            // panel3
            // 
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.Controls.Add(this.splitContainer2);
            this.panel3.Name = "panel3";
            // 
            // splitContainer2
            // 
            resources.ApplyResources(this.splitContainer2, "splitContainer2");
            this.splitContainer2.Name = "splitContainer2";
            // 
            // splitContainer2.Panel1
            // 
            resources.ApplyResources(this.splitContainer2.Panel1, "splitContainer2.Panel1");
            this.splitContainer2.Panel1.Controls.Add(this.dgvFTeamPlayers);
            this.splitContainer2.Panel1.Controls.Add(this.toolStrip4);
            this.splitContainer2.Panel1.Controls.Add(this.label2);
            this.splitContainer2.Panel1.Controls.Add(this.dgvFTeamInfo);
            this.splitContainer2.Panel1.Controls.Add(this.toolStrip2);
            this.splitContainer2.Panel1.Controls.Add(this.label4);
            // 
            // splitContainer2.Panel2
            // 
            resources.ApplyResources(this.splitContainer2.Panel2, "splitContainer2.Panel2");
            this.splitContainer2.Panel2.Controls.Add(this.dgvSTeamPlayers);
            this.splitContainer2.Panel2.Controls.Add(this.toolStrip5);
            this.splitContainer2.Panel2.Controls.Add(this.label5);
            this.splitContainer2.Panel2.Controls.Add(this.dgvSTeamInfo);
            this.splitContainer2.Panel2.Controls.Add(this.toolStrip3);
            this.splitContainer2.Panel2.Controls.Add(this.label3);
            this.splitContainer2.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitContainer2_SplitterMoved);
            this.splitContainer2.SizeChanged += new System.EventHandler(this.splitContainer2_SizeChanged);
            // 
            // dgvFTeamPlayers
            // 
            resources.ApplyResources(this.dgvFTeamPlayers, "dgvFTeamPlayers");
            this.dgvFTeamPlayers.AllowUserToAddRows = false;
            this.dgvFTeamPlayers.AllowUserToDeleteRows = false;
            this.dgvFTeamPlayers.AllowUserToResizeRows = false;
            this.dgvFTeamPlayers.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvFTeamPlayers.MultiSelect = false;
            this.dgvFTeamPlayers.Name = "dgvFTeamPlayers";
            this.dgvFTeamPlayers.RowHeadersVisible = false;
            this.dgvFTeamPlayers.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dgvFTeamPlayers.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgv_CellEndEdit);
            this.dgvFTeamPlayers.CellMouseDoubleClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgvGameInfo_CellMouseDoubleClick);
            this.dgvFTeamPlayers.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgvFTeamInfo_ColumnHeaderMouseClick);
            this.dgvFTeamPlayers.ColumnHeaderMouseDoubleClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgvGameInfo_ColumnHeaderMouseDoubleClick);
            this.dgvFTeamPlayers.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.dgvFTeamPlayers_CellValidating);
            this.dgvFTeamPlayers.KeyUp += new System.Windows.Forms.KeyEventHandler(this.dgvFTeamPlayers_KeyUp);
            this.dgvFTeamPlayers.RowHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgvFTeamPlayers_RowHeaderMouseClick);
            // 
            // toolStrip4
            // 
            resources.ApplyResources(this.toolStrip4, "toolStrip4");
            this.toolStrip4.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newToolStripButton3,
            this.openToolStripButton3,
            this.saveToolStripButton3,
            this.toolStripSeparator1,
            this.addToolStripButton3,
            this.removeToolStripButton3});
            this.toolStrip4.Name = "toolStrip4";
            // 
            // newToolStripButton3
            // 
            resources.ApplyResources(this.newToolStripButton3, "newToolStripButton3");
            this.newToolStripButton3.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.newToolStripButton3.Name = "newToolStripButton3";
            this.newToolStripButton3.Click += new System.EventHandler(this.newToolStripButton_Click);
            // 
            // openToolStripButton3
            // 
            resources.ApplyResources(this.openToolStripButton3, "openToolStripButton3");
            this.openToolStripButton3.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.openToolStripButton3.Name = "openToolStripButton3";
            this.openToolStripButton3.Click += new System.EventHandler(this.openToolStripButton_Click);
            // 
            // saveToolStripButton3
            // 
            resources.ApplyResources(this.saveToolStripButton3, "saveToolStripButton3");
            this.saveToolStripButton3.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.saveToolStripButton3.Name = "saveToolStripButton3";
            this.saveToolStripButton3.Click += new System.EventHandler(this.saveToolStripButtonGame_Click);
            // 
            // toolStripSeparator1
            // 
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            // 
            // addToolStripButton3
            // 
            resources.ApplyResources(this.addToolStripButton3, "addToolStripButton3");
            this.addToolStripButton3.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.addToolStripButton3.Image = global::BriviTor.Properties.Resources.AddPlayer;
            this.addToolStripButton3.Name = "addToolStripButton3";
            this.addToolStripButton3.Click += new System.EventHandler(this.addToolStripButton3_Click);
            // 
            // removeToolStripButton3
            // 
            resources.ApplyResources(this.removeToolStripButton3, "removeToolStripButton3");
            this.removeToolStripButton3.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.removeToolStripButton3.Image = global::BriviTor.Properties.Resources.RemovePlayer;
            this.removeToolStripButton3.Name = "removeToolStripButton3";
            this.removeToolStripButton3.Click += new System.EventHandler(this.removeToolStripButton3_Click);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.ImageKey = global::BriviTor.Properties.Resources.DataWasBeChanged;
            this.label2.Name = "label2";
            // 
            // dgvFTeamInfo
            // 
            resources.ApplyResources(this.dgvFTeamInfo, "dgvFTeamInfo");
            this.dgvFTeamInfo.AllowUserToAddRows = false;
            this.dgvFTeamInfo.AllowUserToDeleteRows = false;
            this.dgvFTeamInfo.AllowUserToResizeRows = false;
            this.dgvFTeamInfo.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvFTeamInfo.MultiSelect = false;
            this.dgvFTeamInfo.Name = "dgvFTeamInfo";
            this.dgvFTeamInfo.RowHeadersVisible = false;
            this.dgvFTeamInfo.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dgvFTeamInfo.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgv_CellEndEdit);
            this.dgvFTeamInfo.CellMouseDoubleClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgvGameInfo_CellMouseDoubleClick);
            this.dgvFTeamInfo.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgvFTeamInfo_ColumnHeaderMouseClick);
            this.dgvFTeamInfo.ColumnHeaderMouseDoubleClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgvGameInfo_ColumnHeaderMouseDoubleClick);
            // 
            // toolStrip2
            // 
            resources.ApplyResources(this.toolStrip2, "toolStrip2");
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newToolStripButton1,
            this.openToolStripButton1,
            this.toolStripButton1,
            this.SaveToolStripButton1});
            this.toolStrip2.Name = "toolStrip2";
            // 
            // newToolStripButton1
            // 
            resources.ApplyResources(this.newToolStripButton1, "newToolStripButton1");
            this.newToolStripButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.newToolStripButton1.Name = "newToolStripButton1";
            this.newToolStripButton1.Click += new System.EventHandler(this.newToolStripButton_Click);
            // 
            // openToolStripButton1
            // 
            resources.ApplyResources(this.openToolStripButton1, "openToolStripButton1");
            this.openToolStripButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.openToolStripButton1.Name = "openToolStripButton1";
            this.openToolStripButton1.Click += new System.EventHandler(this.openToolStripButton_Click);
            // 
            // toolStripButton1
            // 
            resources.ApplyResources(this.toolStripButton1, "toolStripButton1");
            this.toolStripButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Click += new System.EventHandler(this.toolStripButton1_Click);
            // 
            // SaveToolStripButton1
            // 
            resources.ApplyResources(this.SaveToolStripButton1, "SaveToolStripButton1");
            this.SaveToolStripButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.SaveToolStripButton1.Name = "SaveToolStripButton1";
            this.SaveToolStripButton1.Click += new System.EventHandler(this.saveToolStripButtonGame_Click);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.ImageKey = global::BriviTor.Properties.Resources.DataWasBeChanged;
            this.label4.Name = "label4";
            // 
            // dgvSTeamPlayers
            // 
            resources.ApplyResources(this.dgvSTeamPlayers, "dgvSTeamPlayers");
            this.dgvSTeamPlayers.AllowUserToAddRows = false;
            this.dgvSTeamPlayers.AllowUserToDeleteRows = false;
            this.dgvSTeamPlayers.AllowUserToResizeRows = false;
            this.dgvSTeamPlayers.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvSTeamPlayers.MultiSelect = false;
            this.dgvSTeamPlayers.Name = "dgvSTeamPlayers";
            this.dgvSTeamPlayers.RowHeadersVisible = false;
            this.dgvSTeamPlayers.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dgvSTeamPlayers.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgv_CellEndEdit);
            this.dgvSTeamPlayers.CellMouseDoubleClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgvGameInfo_CellMouseDoubleClick);
            this.dgvSTeamPlayers.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgvFTeamInfo_ColumnHeaderMouseClick);
            this.dgvSTeamPlayers.ColumnHeaderMouseDoubleClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgvGameInfo_ColumnHeaderMouseDoubleClick);
            this.dgvSTeamPlayers.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.dgvFTeamPlayers_CellValidating);
            this.dgvSTeamPlayers.KeyUp += new System.Windows.Forms.KeyEventHandler(this.dgvFTeamPlayers_KeyUp);
            // 
            // toolStrip5
            // 
            resources.ApplyResources(this.toolStrip5, "toolStrip5");
            this.toolStrip5.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newToolStripButton4,
            this.openToolStripButton4,
            this.saveToolStripButton4,
            this.toolStripSeparator2,
            this.addToolStripButton4,
            this.removeToolStripButton4});
            this.toolStrip5.Name = "toolStrip5";
            // 
            // newToolStripButton4
            // 
            resources.ApplyResources(this.newToolStripButton4, "newToolStripButton4");
            this.newToolStripButton4.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.newToolStripButton4.Name = "newToolStripButton4";
            this.newToolStripButton4.Click += new System.EventHandler(this.newToolStripButton_Click);
            // 
            // openToolStripButton4
            // 
            resources.ApplyResources(this.openToolStripButton4, "openToolStripButton4");
            this.openToolStripButton4.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.openToolStripButton4.Name = "openToolStripButton4";
            this.openToolStripButton4.Click += new System.EventHandler(this.openToolStripButton_Click);
            // 
            // saveToolStripButton4
            // 
            resources.ApplyResources(this.saveToolStripButton4, "saveToolStripButton4");
            this.saveToolStripButton4.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.saveToolStripButton4.Name = "saveToolStripButton4";
            this.saveToolStripButton4.Click += new System.EventHandler(this.saveToolStripButtonGame_Click);
            // 
            // toolStripSeparator2
            // 
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            // 
            // addToolStripButton4
            // 
            resources.ApplyResources(this.addToolStripButton4, "addToolStripButton4");
            this.addToolStripButton4.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.addToolStripButton4.Image = global::BriviTor.Properties.Resources.AddPlayer;
            this.addToolStripButton4.Name = "addToolStripButton4";
            this.addToolStripButton4.Click += new System.EventHandler(this.addToolStripButton3_Click);
            // 
            // removeToolStripButton4
            // 
            resources.ApplyResources(this.removeToolStripButton4, "removeToolStripButton4");
            this.removeToolStripButton4.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.removeToolStripButton4.Image = global::BriviTor.Properties.Resources.RemovePlayer;
            this.removeToolStripButton4.Name = "removeToolStripButton4";
            this.removeToolStripButton4.Click += new System.EventHandler(this.removeToolStripButton3_Click);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.ImageKey = global::BriviTor.Properties.Resources.DataWasBeChanged;
            this.label5.Name = "label5";
            // 
            // dgvSTeamInfo
            // 
            resources.ApplyResources(this.dgvSTeamInfo, "dgvSTeamInfo");
            this.dgvSTeamInfo.AllowUserToAddRows = false;
            this.dgvSTeamInfo.AllowUserToDeleteRows = false;
            this.dgvSTeamInfo.AllowUserToResizeRows = false;
            this.dgvSTeamInfo.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvSTeamInfo.MultiSelect = false;
            this.dgvSTeamInfo.Name = "dgvSTeamInfo";
            this.dgvSTeamInfo.RowHeadersVisible = false;
            this.dgvSTeamInfo.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dgvSTeamInfo.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgv_CellEndEdit);
            this.dgvSTeamInfo.CellMouseDoubleClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgvGameInfo_CellMouseDoubleClick);
            this.dgvSTeamInfo.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgvFTeamInfo_ColumnHeaderMouseClick);
            this.dgvSTeamInfo.ColumnHeaderMouseDoubleClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgvGameInfo_ColumnHeaderMouseDoubleClick);
            // 
            // toolStrip3
            // 
            resources.ApplyResources(this.toolStrip3, "toolStrip3");
            this.toolStrip3.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newToolStripButton2,
            this.openToolStripButton2,
            this.toolStripButton2,
            this.saveToolStripButton2});
            this.toolStrip3.Name = "toolStrip3";
            // 
            // newToolStripButton2
            // 
            resources.ApplyResources(this.newToolStripButton2, "newToolStripButton2");
            this.newToolStripButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.newToolStripButton2.Name = "newToolStripButton2";
            this.newToolStripButton2.Click += new System.EventHandler(this.newToolStripButton_Click);
            // 
            // openToolStripButton2
            // 
            resources.ApplyResources(this.openToolStripButton2, "openToolStripButton2");
            this.openToolStripButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.openToolStripButton2.Name = "openToolStripButton2";
            this.openToolStripButton2.Click += new System.EventHandler(this.openToolStripButton_Click);
            // 
            // toolStripButton2
            // 
            resources.ApplyResources(this.toolStripButton2, "toolStripButton2");
            this.toolStripButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton2.Name = "toolStripButton2";
            this.toolStripButton2.Click += new System.EventHandler(this.toolStripButton2_Click);
            // 
            // saveToolStripButton2
            // 
            resources.ApplyResources(this.saveToolStripButton2, "saveToolStripButton2");
            this.saveToolStripButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.saveToolStripButton2.Name = "saveToolStripButton2";
            this.saveToolStripButton2.Click += new System.EventHandler(this.saveToolStripButtonGame_Click);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.ImageKey = global::BriviTor.Properties.Resources.DataWasBeChanged;
            this.label3.Name = "label3";
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.dgvTrans);
            this.panel1.Controls.Add(this.toolStrip7);
            this.panel1.Controls.Add(this.label6);
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Controls.Add(this.dgvGameInfo);
            this.panel1.Controls.Add(this.toolStrip1);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Name = "panel1";
            // 
            // dgvTrans
            // 
            resources.ApplyResources(this.dgvTrans, "dgvTrans");
            this.dgvTrans.AllowUserToAddRows = false;
            this.dgvTrans.AllowUserToDeleteRows = false;
            this.dgvTrans.AllowUserToResizeRows = false;
            this.dgvTrans.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvTrans.Name = "dgvTrans";
            this.dgvTrans.RowHeadersVisible = false;
            this.dgvTrans.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            // 
            // toolStrip7
            // 
            resources.ApplyResources(this.toolStrip7, "toolStrip7");
            this.toolStrip7.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newToolStripButton5,
            this.openToolStripButton5,
            this.saveToolStripButton5});
            this.toolStrip7.Name = "toolStrip7";
            // 
            // newToolStripButton5
            // 
            resources.ApplyResources(this.newToolStripButton5, "newToolStripButton5");
            this.newToolStripButton5.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.newToolStripButton5.Name = "newToolStripButton5";
            this.newToolStripButton5.Click += new System.EventHandler(this.newToolStripButton_Click);
            // 
            // openToolStripButton5
            // 
            resources.ApplyResources(this.openToolStripButton5, "openToolStripButton5");
            this.openToolStripButton5.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.openToolStripButton5.Name = "openToolStripButton5";
            this.openToolStripButton5.Click += new System.EventHandler(this.openToolStripButton_Click);
            // 
            // saveToolStripButton5
            // 
            resources.ApplyResources(this.saveToolStripButton5, "saveToolStripButton5");
            this.saveToolStripButton5.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.saveToolStripButton5.Name = "saveToolStripButton5";
            this.saveToolStripButton5.Click += new System.EventHandler(this.saveToolStripButtonGame_Click);
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.ImageKey = global::BriviTor.Properties.Resources.DataWasBeChanged;
            this.label6.Name = "label6";
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // dgvGameInfo
            // 
            resources.ApplyResources(this.dgvGameInfo, "dgvGameInfo");
            this.dgvGameInfo.AllowUserToAddRows = false;
            this.dgvGameInfo.AllowUserToDeleteRows = false;
            this.dgvGameInfo.AllowUserToResizeRows = false;
            this.dgvGameInfo.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvGameInfo.Name = "dgvGameInfo";
            this.dgvGameInfo.RowHeadersVisible = false;
            this.dgvGameInfo.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dgvGameInfo.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgv_CellEndEdit);
            this.dgvGameInfo.CellMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgvGameInfo_CellMouseClick);
            this.dgvGameInfo.CellMouseDoubleClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgvGameInfo_CellMouseDoubleClick);
            this.dgvGameInfo.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgvFTeamInfo_ColumnHeaderMouseClick);
            this.dgvGameInfo.ColumnHeaderMouseDoubleClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgvGameInfo_ColumnHeaderMouseDoubleClick);
            this.dgvGameInfo.KeyUp += new System.Windows.Forms.KeyEventHandler(this.dgvGameInfo_KeyUp);
            // 
            // toolStrip1
            // 
            resources.ApplyResources(this.toolStrip1, "toolStrip1");
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newToolStripButton0,
            this.openToolStripButton0,
            this.toolStripButton4,
            this.saveToolStripButton0});
            this.toolStrip1.Name = "toolStrip1";
            // 
            // newToolStripButton0
            // 
            resources.ApplyResources(this.newToolStripButton0, "newToolStripButton0");
            this.newToolStripButton0.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.newToolStripButton0.Name = "newToolStripButton0";
            this.newToolStripButton0.Click += new System.EventHandler(this.newToolStripButton_Click);
            // 
            // openToolStripButton0
            // 
            resources.ApplyResources(this.openToolStripButton0, "openToolStripButton0");
            this.openToolStripButton0.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.openToolStripButton0.Name = "openToolStripButton0";
            this.openToolStripButton0.Click += new System.EventHandler(this.openToolStripButton_Click);
            // 
            // toolStripButton4
            // 
            resources.ApplyResources(this.toolStripButton4, "toolStripButton4");
            this.toolStripButton4.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton4.Name = "toolStripButton4";
            this.toolStripButton4.Click += new System.EventHandler(this.toolStripButton4_Click);
            // 
            // saveToolStripButton0
            // 
            resources.ApplyResources(this.saveToolStripButton0, "saveToolStripButton0");
            this.saveToolStripButton0.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.saveToolStripButton0.Name = "saveToolStripButton0";
            this.saveToolStripButton0.Click += new System.EventHandler(this.saveToolStripButtonGame_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.ImageKey = global::BriviTor.Properties.Resources.DataWasBeChanged;
            this.label1.Name = "label1";
            // 
            // toolStrip6
            // 
            resources.ApplyResources(this.toolStrip6, "toolStrip6");
            this.toolStrip6.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newToolStripButton,
            this.openToolStripButton,
            this.saveToolStripButton,
            this.toolStripSeparator3,
            this.toolStripButton3});
            this.toolStrip6.Name = "toolStrip6";
            // 
            // newToolStripButton
            // 
            resources.ApplyResources(this.newToolStripButton, "newToolStripButton");
            this.newToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.newToolStripButton.Name = "newToolStripButton";
            this.newToolStripButton.Click += new System.EventHandler(this.newToolStripMenuItem_Click);
            // 
            // openToolStripButton
            // 
            resources.ApplyResources(this.openToolStripButton, "openToolStripButton");
            this.openToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.openToolStripButton.Name = "openToolStripButton";
            this.openToolStripButton.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
            // 
            // saveToolStripButton
            // 
            resources.ApplyResources(this.saveToolStripButton, "saveToolStripButton");
            this.saveToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.saveToolStripButton.Name = "saveToolStripButton";
            this.saveToolStripButton.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            // 
            // toolStripButton3
            // 
            resources.ApplyResources(this.toolStripButton3, "toolStripButton3");
            this.toolStripButton3.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton3.Name = "toolStripButton3";
            this.toolStripButton3.Click += new System.EventHandler(this.toolStripButton3_Click);
            // 
            // menuStrip1
            // 
            resources.ApplyResources(this.menuStrip1, "menuStrip1");
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.editToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip1.Name = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newToolStripMenuItem,
            this.openToolStripMenuItem,
            this.toolStripMenuItem6,
            this.saveToolStripMenuItem,
            this.saveAsToolStripMenuItem,
            this.toolStripMenuItem1,
            this.exitToolStripMenuItem,
            this.toolStripMenuItem7});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            resources.ApplyResources(this.fileToolStripMenuItem, "fileToolStripMenuItem");
            // 
            // newToolStripMenuItem
            // 
            this.newToolStripMenuItem.Name = "newToolStripMenuItem";
            resources.ApplyResources(this.newToolStripMenuItem, "newToolStripMenuItem");
            this.newToolStripMenuItem.Click += new System.EventHandler(this.newToolStripMenuItem_Click);
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            resources.ApplyResources(this.openToolStripMenuItem, "openToolStripMenuItem");
            this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
            // 
            // toolStripMenuItem6
            // 
            this.toolStripMenuItem6.Name = "toolStripMenuItem6";
            resources.ApplyResources(this.toolStripMenuItem6, "toolStripMenuItem6");
            // 
            // saveToolStripMenuItem
            // 
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            resources.ApplyResources(this.saveToolStripMenuItem, "saveToolStripMenuItem");
            this.saveToolStripMenuItem.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
            // 
            // saveAsToolStripMenuItem
            // 
            this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
            resources.ApplyResources(this.saveAsToolStripMenuItem, "saveAsToolStripMenuItem");
            this.saveAsToolStripMenuItem.Click += new System.EventHandler(this.saveAsToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            resources.ApplyResources(this.exitToolStripMenuItem, "exitToolStripMenuItem");
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // toolStripMenuItem7
            // 
            this.toolStripMenuItem7.Name = "toolStripMenuItem7";
            resources.ApplyResources(this.toolStripMenuItem7, "toolStripMenuItem7");
            // 
            // editToolStripMenuItem
            // 
            this.editToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.clearToolStripMenuItem,
            this.toolStripMenuItem12,
            this.resetTimeInfoToolStripMenuItem,
            this.toolStripMenuItem14,
            this.importFromCsvToolStripMenuItem,
            this.importFromWELRIRIODatabaseToolStripMenuItem,
            this.toolStripMenuItem13,
            this.toolStripMenuItem9,
            this.toolStripMenuItem8,
            this.settingsToolStripMenuItem});
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            resources.ApplyResources(this.editToolStripMenuItem, "editToolStripMenuItem");
            // 
            // clearToolStripMenuItem
            // 
            this.clearToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem0,
            this.translationToolStripMenuItem5,
            this.toolStripMenuItem2,
            this.firstTeamToolStripMenuItem1,
            this.playersOfTheFirstTeamToolStripMenuItem3,
            this.toolStripMenuItem3,
            this.secondTeamInfoToolStripMenuItem2,
            this.playersOfTheSecondTeamToolStripMenuItem4});
            this.clearToolStripMenuItem.Name = "clearToolStripMenuItem";
            resources.ApplyResources(this.clearToolStripMenuItem, "clearToolStripMenuItem");
            // 
            // toolStripMenuItem0
            // 
            this.toolStripMenuItem0.Name = "toolStripMenuItem0";
            resources.ApplyResources(this.toolStripMenuItem0, "toolStripMenuItem0");
            this.toolStripMenuItem0.Click += new System.EventHandler(this.newToolStripButton_Click);
            // 
            // translationToolStripMenuItem5
            // 
            this.translationToolStripMenuItem5.Name = "translationToolStripMenuItem5";
            resources.ApplyResources(this.translationToolStripMenuItem5, "translationToolStripMenuItem5");
            this.translationToolStripMenuItem5.Click += new System.EventHandler(this.newToolStripButton_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            resources.ApplyResources(this.toolStripMenuItem2, "toolStripMenuItem2");
            // 
            // firstTeamToolStripMenuItem1
            // 
            this.firstTeamToolStripMenuItem1.Name = "firstTeamToolStripMenuItem1";
            resources.ApplyResources(this.firstTeamToolStripMenuItem1, "firstTeamToolStripMenuItem1");
            this.firstTeamToolStripMenuItem1.Click += new System.EventHandler(this.newToolStripButton_Click);
            // 
            // playersOfTheFirstTeamToolStripMenuItem3
            // 
            this.playersOfTheFirstTeamToolStripMenuItem3.Name = "playersOfTheFirstTeamToolStripMenuItem3";
            resources.ApplyResources(this.playersOfTheFirstTeamToolStripMenuItem3, "playersOfTheFirstTeamToolStripMenuItem3");
            this.playersOfTheFirstTeamToolStripMenuItem3.Click += new System.EventHandler(this.newToolStripButton_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            resources.ApplyResources(this.toolStripMenuItem3, "toolStripMenuItem3");
            // 
            // secondTeamInfoToolStripMenuItem2
            // 
            this.secondTeamInfoToolStripMenuItem2.Name = "secondTeamInfoToolStripMenuItem2";
            resources.ApplyResources(this.secondTeamInfoToolStripMenuItem2, "secondTeamInfoToolStripMenuItem2");
            this.secondTeamInfoToolStripMenuItem2.Click += new System.EventHandler(this.newToolStripButton_Click);
            // 
            // playersOfTheSecondTeamToolStripMenuItem4
            // 
            this.playersOfTheSecondTeamToolStripMenuItem4.Name = "playersOfTheSecondTeamToolStripMenuItem4";
            resources.ApplyResources(this.playersOfTheSecondTeamToolStripMenuItem4, "playersOfTheSecondTeamToolStripMenuItem4");
            this.playersOfTheSecondTeamToolStripMenuItem4.Click += new System.EventHandler(this.newToolStripButton_Click);
            // 
            // toolStripMenuItem12
            // 
            this.toolStripMenuItem12.Name = "toolStripMenuItem12";
            resources.ApplyResources(this.toolStripMenuItem12, "toolStripMenuItem12");
            // 
            // resetTimeInfoToolStripMenuItem
            // 
            this.resetTimeInfoToolStripMenuItem.Name = "resetTimeInfoToolStripMenuItem";
            resources.ApplyResources(this.resetTimeInfoToolStripMenuItem, "resetTimeInfoToolStripMenuItem");
            this.resetTimeInfoToolStripMenuItem.Click += new System.EventHandler(this.resetTimeInfoToolStripMenuItem_Click);
            // 
            // toolStripMenuItem14
            // 
            this.toolStripMenuItem14.Name = "toolStripMenuItem14";
            resources.ApplyResources(this.toolStripMenuItem14, "toolStripMenuItem14");
            // 
            // importFromCsvToolStripMenuItem
            // 
            this.importFromCsvToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.gameInfoToolStripMenuItem0,
            this.translationsToolStripMenuItem5,
            this.toolStripMenuItem4,
            this.firstTeamInfoToolStripMenuItem1,
            this.importPlayersOfTheFirstTeamToolStripMenuItem3,
            this.toolStripMenuItem5,
            this.importSecondTeamInfoToolStripMenuItem2,
            this.importPlayersOfTheSecondTeamToolStripMenuItem4});
            this.importFromCsvToolStripMenuItem.Name = "importFromCsvToolStripMenuItem";
            resources.ApplyResources(this.importFromCsvToolStripMenuItem, "importFromCsvToolStripMenuItem");
            // 
            // gameInfoToolStripMenuItem0
            // 
            this.gameInfoToolStripMenuItem0.Name = "gameInfoToolStripMenuItem0";
            resources.ApplyResources(this.gameInfoToolStripMenuItem0, "gameInfoToolStripMenuItem0");
            this.gameInfoToolStripMenuItem0.Click += new System.EventHandler(this.openToolStripButton_Click);
            // 
            // translationsToolStripMenuItem5
            // 
            this.translationsToolStripMenuItem5.Name = "translationsToolStripMenuItem5";
            resources.ApplyResources(this.translationsToolStripMenuItem5, "translationsToolStripMenuItem5");
            this.translationsToolStripMenuItem5.Click += new System.EventHandler(this.openToolStripButton_Click);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            resources.ApplyResources(this.toolStripMenuItem4, "toolStripMenuItem4");
            // 
            // firstTeamInfoToolStripMenuItem1
            // 
            this.firstTeamInfoToolStripMenuItem1.Name = "firstTeamInfoToolStripMenuItem1";
            resources.ApplyResources(this.firstTeamInfoToolStripMenuItem1, "firstTeamInfoToolStripMenuItem1");
            this.firstTeamInfoToolStripMenuItem1.Click += new System.EventHandler(this.openToolStripButton_Click);
            // 
            // importPlayersOfTheFirstTeamToolStripMenuItem3
            // 
            this.importPlayersOfTheFirstTeamToolStripMenuItem3.Name = "importPlayersOfTheFirstTeamToolStripMenuItem3";
            resources.ApplyResources(this.importPlayersOfTheFirstTeamToolStripMenuItem3, "importPlayersOfTheFirstTeamToolStripMenuItem3");
            this.importPlayersOfTheFirstTeamToolStripMenuItem3.Click += new System.EventHandler(this.openToolStripButton_Click);
            // 
            // toolStripMenuItem5
            // 
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            resources.ApplyResources(this.toolStripMenuItem5, "toolStripMenuItem5");
            // 
            // importSecondTeamInfoToolStripMenuItem2
            // 
            this.importSecondTeamInfoToolStripMenuItem2.Name = "importSecondTeamInfoToolStripMenuItem2";
            resources.ApplyResources(this.importSecondTeamInfoToolStripMenuItem2, "importSecondTeamInfoToolStripMenuItem2");
            this.importSecondTeamInfoToolStripMenuItem2.Click += new System.EventHandler(this.openToolStripButton_Click);
            // 
            // importPlayersOfTheSecondTeamToolStripMenuItem4
            // 
            this.importPlayersOfTheSecondTeamToolStripMenuItem4.Name = "importPlayersOfTheSecondTeamToolStripMenuItem4";
            resources.ApplyResources(this.importPlayersOfTheSecondTeamToolStripMenuItem4, "importPlayersOfTheSecondTeamToolStripMenuItem4");
            this.importPlayersOfTheSecondTeamToolStripMenuItem4.Click += new System.EventHandler(this.openToolStripButton_Click);
            // 
            // importFromWELRIRIODatabaseToolStripMenuItem
            // 
            this.importFromWELRIRIODatabaseToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.firstTeamToolStripMenuItem,
            this.secondTeamToolStripMenuItem});
            this.importFromWELRIRIODatabaseToolStripMenuItem.Name = "importFromWELRIRIODatabaseToolStripMenuItem";
            resources.ApplyResources(this.importFromWELRIRIODatabaseToolStripMenuItem, "importFromWELRIRIODatabaseToolStripMenuItem");
            // 
            // firstTeamToolStripMenuItem
            // 
            this.firstTeamToolStripMenuItem.Name = "firstTeamToolStripMenuItem";
            resources.ApplyResources(this.firstTeamToolStripMenuItem, "firstTeamToolStripMenuItem");
            this.firstTeamToolStripMenuItem.Click += new System.EventHandler(this.toolStripButton1_Click);
            // 
            // secondTeamToolStripMenuItem
            // 
            this.secondTeamToolStripMenuItem.Name = "secondTeamToolStripMenuItem";
            resources.ApplyResources(this.secondTeamToolStripMenuItem, "secondTeamToolStripMenuItem");
            this.secondTeamToolStripMenuItem.Click += new System.EventHandler(this.toolStripButton2_Click);
            // 
            // toolStripMenuItem13
            // 
            this.toolStripMenuItem13.Name = "toolStripMenuItem13";
            resources.ApplyResources(this.toolStripMenuItem13, "toolStripMenuItem13");
            // 
            // toolStripMenuItem9
            // 
            this.toolStripMenuItem9.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exportGameInfoToolStripMenuItem0,
            this.exportTranslationToolStripMenuItem5,
            this.toolStripMenuItem10,
            this.exportFirstTeamInfoToolStripMenuItem1,
            this.exportPlayersOfTheFirstTeamToolStripMenuItem3,
            this.toolStripMenuItem11,
            this.exportSecondTeamInfoToolStripMenuItem2,
            this.exportPlayersOfTheSecondTeamToolStripMenuItem4});
            this.toolStripMenuItem9.Name = "toolStripMenuItem9";
            resources.ApplyResources(this.toolStripMenuItem9, "toolStripMenuItem9");
            // 
            // exportGameInfoToolStripMenuItem0
            // 
            this.exportGameInfoToolStripMenuItem0.Name = "exportGameInfoToolStripMenuItem0";
            resources.ApplyResources(this.exportGameInfoToolStripMenuItem0, "exportGameInfoToolStripMenuItem0");
            this.exportGameInfoToolStripMenuItem0.Click += new System.EventHandler(this.saveToolStripButtonGame_Click);
            // 
            // exportTranslationToolStripMenuItem5
            // 
            this.exportTranslationToolStripMenuItem5.Name = "exportTranslationToolStripMenuItem5";
            resources.ApplyResources(this.exportTranslationToolStripMenuItem5, "exportTranslationToolStripMenuItem5");
            this.exportTranslationToolStripMenuItem5.Click += new System.EventHandler(this.saveToolStripButtonGame_Click);
            // 
            // toolStripMenuItem10
            // 
            this.toolStripMenuItem10.Name = "toolStripMenuItem10";
            resources.ApplyResources(this.toolStripMenuItem10, "toolStripMenuItem10");
            // 
            // exportFirstTeamInfoToolStripMenuItem1
            // 
            this.exportFirstTeamInfoToolStripMenuItem1.Name = "exportFirstTeamInfoToolStripMenuItem1";
            resources.ApplyResources(this.exportFirstTeamInfoToolStripMenuItem1, "exportFirstTeamInfoToolStripMenuItem1");
            this.exportFirstTeamInfoToolStripMenuItem1.Click += new System.EventHandler(this.saveToolStripButtonGame_Click);
            // 
            // exportPlayersOfTheFirstTeamToolStripMenuItem3
            // 
            this.exportPlayersOfTheFirstTeamToolStripMenuItem3.Name = "exportPlayersOfTheFirstTeamToolStripMenuItem3";
            resources.ApplyResources(this.exportPlayersOfTheFirstTeamToolStripMenuItem3, "exportPlayersOfTheFirstTeamToolStripMenuItem3");
            this.exportPlayersOfTheFirstTeamToolStripMenuItem3.Click += new System.EventHandler(this.saveToolStripButtonGame_Click);
            // 
            // toolStripMenuItem11
            // 
            this.toolStripMenuItem11.Name = "toolStripMenuItem11";
            resources.ApplyResources(this.toolStripMenuItem11, "toolStripMenuItem11");
            // 
            // exportSecondTeamInfoToolStripMenuItem2
            // 
            this.exportSecondTeamInfoToolStripMenuItem2.Name = "exportSecondTeamInfoToolStripMenuItem2";
            resources.ApplyResources(this.exportSecondTeamInfoToolStripMenuItem2, "exportSecondTeamInfoToolStripMenuItem2");
            this.exportSecondTeamInfoToolStripMenuItem2.Click += new System.EventHandler(this.saveToolStripButtonGame_Click);
            // 
            // exportPlayersOfTheSecondTeamToolStripMenuItem4
            // 
            this.exportPlayersOfTheSecondTeamToolStripMenuItem4.Name = "exportPlayersOfTheSecondTeamToolStripMenuItem4";
            resources.ApplyResources(this.exportPlayersOfTheSecondTeamToolStripMenuItem4, "exportPlayersOfTheSecondTeamToolStripMenuItem4");
            this.exportPlayersOfTheSecondTeamToolStripMenuItem4.Click += new System.EventHandler(this.saveToolStripButtonGame_Click);
            // 
            // toolStripMenuItem8
            // 
            this.toolStripMenuItem8.Name = "toolStripMenuItem8";
            resources.ApplyResources(this.toolStripMenuItem8, "toolStripMenuItem8");
            // 
            // settingsToolStripMenuItem
            // 
            this.settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
            resources.ApplyResources(this.settingsToolStripMenuItem, "settingsToolStripMenuItem");
            this.settingsToolStripMenuItem.Click += new System.EventHandler(this.settingsToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            resources.ApplyResources(this.helpToolStripMenuItem, "helpToolStripMenuItem");
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            resources.ApplyResources(this.aboutToolStripMenuItem, "aboutToolStripMenuItem");
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.toolStripStatusLabel2,
            this.toolStripSplitButton1,
            this.toolStripStatusLabel3});
            resources.ApplyResources(this.statusStrip1, "statusStrip1");
            this.statusStrip1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.statusStrip1.Name = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
            this.toolStripStatusLabel1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this.toolStripStatusLabel1, "toolStripStatusLabel1");
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            // 
            // toolStripStatusLabel2
            // 
            this.toolStripStatusLabel2.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
            resources.ApplyResources(this.toolStripStatusLabel2, "toolStripStatusLabel2");
            this.toolStripStatusLabel2.Name = "toolStripStatusLabel2";
            // 
            // toolStripSplitButton1
            // 
            this.toolStripSplitButton1.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripSplitButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripSplitButton1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.русскийToolStripMenuItem,
            this.englishToolStripMenuItem});
            resources.ApplyResources(this.toolStripSplitButton1, "toolStripSplitButton1");
            this.toolStripSplitButton1.Name = "toolStripSplitButton1";
            // 
            // русскийToolStripMenuItem
            // 
            this.русскийToolStripMenuItem.Name = "русскийToolStripMenuItem";
            resources.ApplyResources(this.русскийToolStripMenuItem, "русскийToolStripMenuItem");
            this.русскийToolStripMenuItem.Tag = "ru-RU";
            this.русскийToolStripMenuItem.Click += new System.EventHandler(this.englishToolStripMenuItem_Click);
            // 
            // englishToolStripMenuItem
            // 
            this.englishToolStripMenuItem.Name = "englishToolStripMenuItem";
            resources.ApplyResources(this.englishToolStripMenuItem, "englishToolStripMenuItem");
            this.englishToolStripMenuItem.Tag = "en-US";
            this.englishToolStripMenuItem.Click += new System.EventHandler(this.englishToolStripMenuItem_Click);
            // 
            // toolStripStatusLabel3
            // 
            this.toolStripStatusLabel3.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
            resources.ApplyResources(this.toolStripStatusLabel3, "toolStripStatusLabel3");
            this.toolStripStatusLabel3.Name = "toolStripStatusLabel3";
            // 
            // ofd
            // 
            this.ofd.DefaultExt = "csv";
            this.ofd.FileName = "openFileDialog1";
            resources.ApplyResources(this.ofd, "ofd");
            this.ofd.Title = global::BriviTor.Properties.Resources.DataWasBeChanged;
            // 
            // sfd
            // 
            this.sfd.Filter = global::BriviTor.Properties.Resources.SaveFilterDB;
            this.sfd.Title = global::BriviTor.Properties.Resources.DataWasBeChanged;
            // 
            // ofp
            // 
            this.ofp.FileName = "openFileDialog1";
            resources.ApplyResources(this.ofp, "ofp");
            // 
            // Form1
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.toolStripContainer1);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "Form1";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.LocationChanged += new System.EventHandler(this.Form1_LocationChanged);
            this.Resize += new System.EventHandler(this.Form1_Resize);
            this.toolStripContainer1.ContentPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.PerformLayout();
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel1.PerformLayout();
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvFTeamPlayers)).EndInit();
            this.toolStrip4.ResumeLayout(false);
            this.toolStrip4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvFTeamInfo)).EndInit();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvSTeamPlayers)).EndInit();
            this.toolStrip5.ResumeLayout(false);
            this.toolStrip5.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvSTeamInfo)).EndInit();
            this.toolStrip3.ResumeLayout(false);
            this.toolStrip3.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvTrans)).EndInit();
            this.toolStrip7.ResumeLayout(false);
            this.toolStrip7.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvGameInfo)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.toolStrip6.ResumeLayout(false);
            this.toolStrip6.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private class ComItem
        {
            public ComItem(int Ord, String Name)
            {
                this.Ord = Ord;
                this.Name = Name;
            }
            public int Ord { get; set; }
            public string Name { get; set; }
            public override string ToString()
            {
                return Name;
            }
        }
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editToolStripMenuItem;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.DataGridView dgvGameInfo;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ToolStrip toolStrip3;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.DataGridView dgvFTeamPlayers;
        private System.Windows.Forms.ToolStrip toolStrip4;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.DataGridView dgvFTeamInfo;
        private System.Windows.Forms.DataGridView dgvSTeamPlayers;
        private System.Windows.Forms.ToolStrip toolStrip5;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.DataGridView dgvSTeamInfo;
        private System.Windows.Forms.ToolStripButton newToolStripButton0;
        private System.Windows.Forms.ToolStripButton openToolStripButton0;
        private System.Windows.Forms.ToolStripButton newToolStripButton3;
        private System.Windows.Forms.ToolStripButton openToolStripButton3;
        private System.Windows.Forms.ToolStripButton newToolStripButton1;
        private System.Windows.Forms.ToolStripButton openToolStripButton1;
        private System.Windows.Forms.ToolStripButton newToolStripButton4;
        private System.Windows.Forms.ToolStripButton openToolStripButton4;
        private System.Windows.Forms.ToolStripButton newToolStripButton2;
        private System.Windows.Forms.ToolStripButton openToolStripButton2;
        private System.Windows.Forms.OpenFileDialog ofd;
        private System.Windows.Forms.SaveFileDialog sfd;
        private System.Windows.Forms.ToolStripMenuItem newToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveAsToolStripMenuItem;
        private System.Windows.Forms.ToolStripContainer toolStripContainer1;
        private System.Windows.Forms.ToolStrip toolStrip6;
        private System.Windows.Forms.ToolStripButton newToolStripButton;
        private System.Windows.Forms.ToolStripButton openToolStripButton;
        private System.Windows.Forms.ToolStripButton saveToolStripButton;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel2;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton addToolStripButton3;
        private System.Windows.Forms.ToolStripButton removeToolStripButton3;
        private System.Windows.Forms.ToolStripButton addToolStripButton4;
        private System.Windows.Forms.ToolStripButton removeToolStripButton4;
        private System.Windows.Forms.ToolStripSplitButton toolStripSplitButton1;
        private System.Windows.Forms.ToolStripMenuItem русскийToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem englishToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem clearToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem0;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem firstTeamToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem playersOfTheFirstTeamToolStripMenuItem3;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
        private System.Windows.Forms.ToolStripMenuItem secondTeamInfoToolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem playersOfTheSecondTeamToolStripMenuItem4;
        private System.Windows.Forms.ToolStripMenuItem importFromCsvToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem gameInfoToolStripMenuItem0;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem4;
        private System.Windows.Forms.ToolStripMenuItem firstTeamInfoToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem importPlayersOfTheFirstTeamToolStripMenuItem3;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem5;
        private System.Windows.Forms.ToolStripMenuItem importSecondTeamInfoToolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem importPlayersOfTheSecondTeamToolStripMenuItem4;
        private System.Windows.Forms.ToolStripButton saveToolStripButton0;
        private System.Windows.Forms.ToolStripButton saveToolStripButton3;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton SaveToolStripButton1;
        private System.Windows.Forms.ToolStripButton saveToolStripButton4;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton saveToolStripButton2;
        private System.Windows.Forms.OpenFileDialog ofp;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.DataGridView dgvTrans;
        private System.Windows.Forms.ToolStrip toolStrip7;
        private System.Windows.Forms.ToolStripButton newToolStripButton5;
        private System.Windows.Forms.ToolStripButton openToolStripButton5;
        private System.Windows.Forms.ToolStripButton saveToolStripButton5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem6;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem7;
        private System.Windows.Forms.ToolStripButton toolStripButton1;
        private System.Windows.Forms.ToolStripButton toolStripButton2;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem8;
        private System.Windows.Forms.ToolStripMenuItem settingsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem translationToolStripMenuItem5;
        private System.Windows.Forms.ToolStripMenuItem translationsToolStripMenuItem5;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem9;
        private System.Windows.Forms.ToolStripMenuItem exportGameInfoToolStripMenuItem0;
        private System.Windows.Forms.ToolStripMenuItem exportTranslationToolStripMenuItem5;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem10;
        private System.Windows.Forms.ToolStripMenuItem exportFirstTeamInfoToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem exportPlayersOfTheFirstTeamToolStripMenuItem3;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem11;
        private System.Windows.Forms.ToolStripMenuItem exportSecondTeamInfoToolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem exportPlayersOfTheSecondTeamToolStripMenuItem4;
        private System.Windows.Forms.ToolStripMenuItem importFromWELRIRIODatabaseToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem firstTeamToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem secondTeamToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem12;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem13;
        private System.Windows.Forms.ToolStripButton toolStripButton3;
        private System.Windows.Forms.ToolStripButton toolStripButton4;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel3;
        private System.Windows.Forms.ToolStripMenuItem resetTimeInfoToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem14;
    }
}
