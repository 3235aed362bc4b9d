namespace FS
{
    partial class FileSystem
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileSystem));
            this.sdCardPanel = new System.Windows.Forms.Panel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.changeCard3 = new System.Windows.Forms.Button();
            this.sdCard3lbl = new System.Windows.Forms.RadioButton();
            this.changeCard2 = new System.Windows.Forms.Button();
            this.sdCard1lbl = new System.Windows.Forms.RadioButton();
            this.sdCard2lbl = new System.Windows.Forms.RadioButton();
            this.changeCard1 = new System.Windows.Forms.Button();
            this.noSD = new System.Windows.Forms.RadioButton();
            this.driveList = new System.Windows.Forms.ComboBox();
            this.filter = new System.Windows.Forms.ComboBox();
            this.folderTree = new System.Windows.Forms.TreeView();
            this.dirIconsList = new System.Windows.Forms.ImageList(this.components);
            this.dirContext = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.createDirectoryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteDirectoryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.quickFormatMediaToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fileList = new System.Windows.Forms.DataGridView();
            this.nameCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.sizeCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.timeCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.spacerCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fileContext = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.importToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.deleteFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.renameFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.selectAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.browsePanel = new System.Windows.Forms.TableLayoutPanel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.updateButton = new System.Windows.Forms.Button();
            this.saveFolder = new System.Windows.Forms.FolderBrowserDialog();
            this.fsWorker = new System.ComponentModel.BackgroundWorker();
            this.importDlg = new System.Windows.Forms.OpenFileDialog();
            this.refreshPanel = new System.Windows.Forms.Panel();
            this.recursiveRefresh = new System.Windows.Forms.CheckBox();
            this.sdCardPanel.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.dirContext.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.fileList)).BeginInit();
            this.fileContext.SuspendLayout();
            this.browsePanel.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.refreshPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // sdCardPanel
            // 
            this.sdCardPanel.AutoSize = true;
            this.sdCardPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.sdCardPanel.Controls.Add(this.groupBox1);
            this.sdCardPanel.Dock = System.Windows.Forms.DockStyle.Right;
            this.sdCardPanel.Location = new System.Drawing.Point(427, 0);
            this.sdCardPanel.Name = "sdCardPanel";
            this.sdCardPanel.Size = new System.Drawing.Size(114, 316);
            this.sdCardPanel.TabIndex = 1;
            // 
            // groupBox1
            // 
            this.groupBox1.AutoSize = true;
            this.groupBox1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.groupBox1.Controls.Add(this.tableLayoutPanel1);
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(111, 151);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "SD Card";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.changeCard3, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.sdCard3lbl, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.changeCard2, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.sdCard1lbl, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.sdCard2lbl, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.changeCard1, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.noSD, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(3, 16);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(105, 132);
            this.tableLayoutPanel1.TabIndex = 7;
            // 
            // changeCard3
            // 
            this.changeCard3.Location = new System.Drawing.Point(72, 102);
            this.changeCard3.Name = "changeCard3";
            this.changeCard3.Size = new System.Drawing.Size(30, 27);
            this.changeCard3.TabIndex = 6;
            this.changeCard3.Text = "...";
            this.changeCard3.UseVisualStyleBackColor = true;
            this.changeCard3.Click += new System.EventHandler(this.changeCard_Click);
            // 
            // sdCard3lbl
            // 
            this.sdCard3lbl.AutoSize = true;
            this.sdCard3lbl.Location = new System.Drawing.Point(3, 102);
            this.sdCard3lbl.Name = "sdCard3lbl";
            this.sdCard3lbl.Size = new System.Drawing.Size(63, 17);
            this.sdCard3lbl.TabIndex = 3;
            this.sdCard3lbl.TabStop = true;
            this.sdCard3lbl.Text = "No card";
            this.sdCard3lbl.UseVisualStyleBackColor = true;
            this.sdCard3lbl.CheckedChanged += new System.EventHandler(this.sdCard1lbl_CheckedChanged);
            // 
            // changeCard2
            // 
            this.changeCard2.Location = new System.Drawing.Point(72, 69);
            this.changeCard2.Name = "changeCard2";
            this.changeCard2.Size = new System.Drawing.Size(30, 27);
            this.changeCard2.TabIndex = 5;
            this.changeCard2.Text = "...";
            this.changeCard2.UseVisualStyleBackColor = true;
            this.changeCard2.Click += new System.EventHandler(this.changeCard_Click);
            // 
            // sdCard1lbl
            // 
            this.sdCard1lbl.AutoSize = true;
            this.sdCard1lbl.Location = new System.Drawing.Point(3, 36);
            this.sdCard1lbl.Name = "sdCard1lbl";
            this.sdCard1lbl.Size = new System.Drawing.Size(63, 17);
            this.sdCard1lbl.TabIndex = 1;
            this.sdCard1lbl.TabStop = true;
            this.sdCard1lbl.Text = "No card";
            this.sdCard1lbl.UseVisualStyleBackColor = true;
            this.sdCard1lbl.CheckedChanged += new System.EventHandler(this.sdCard1lbl_CheckedChanged);
            // 
            // sdCard2lbl
            // 
            this.sdCard2lbl.AutoSize = true;
            this.sdCard2lbl.Location = new System.Drawing.Point(3, 69);
            this.sdCard2lbl.Name = "sdCard2lbl";
            this.sdCard2lbl.Size = new System.Drawing.Size(63, 17);
            this.sdCard2lbl.TabIndex = 2;
            this.sdCard2lbl.TabStop = true;
            this.sdCard2lbl.Text = "No card";
            this.sdCard2lbl.UseVisualStyleBackColor = true;
            this.sdCard2lbl.CheckedChanged += new System.EventHandler(this.sdCard1lbl_CheckedChanged);
            // 
            // changeCard1
            // 
            this.changeCard1.Location = new System.Drawing.Point(72, 36);
            this.changeCard1.Name = "changeCard1";
            this.changeCard1.Size = new System.Drawing.Size(30, 27);
            this.changeCard1.TabIndex = 4;
            this.changeCard1.Text = "...";
            this.changeCard1.UseVisualStyleBackColor = true;
            this.changeCard1.Click += new System.EventHandler(this.changeCard_Click);
            // 
            // noSD
            // 
            this.noSD.AutoSize = true;
            this.noSD.Checked = true;
            this.noSD.Location = new System.Drawing.Point(3, 3);
            this.noSD.Name = "noSD";
            this.noSD.Padding = new System.Windows.Forms.Padding(0, 0, 0, 10);
            this.noSD.Size = new System.Drawing.Size(51, 27);
            this.noSD.TabIndex = 0;
            this.noSD.TabStop = true;
            this.noSD.Text = "None";
            this.noSD.UseVisualStyleBackColor = true;
            this.noSD.CheckedChanged += new System.EventHandler(this.sdCard1lbl_CheckedChanged);
            // 
            // driveList
            // 
            this.driveList.Dock = System.Windows.Forms.DockStyle.Top;
            this.driveList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.driveList.Enabled = false;
            this.driveList.FormattingEnabled = true;
            this.driveList.Items.AddRange(new object[] {
            "A: SD Card",
            "B: Internal",
            "P: Project"});
            this.driveList.Location = new System.Drawing.Point(3, 3);
            this.driveList.Name = "driveList";
            this.driveList.Size = new System.Drawing.Size(122, 21);
            this.driveList.TabIndex = 0;
            this.driveList.SelectedIndexChanged += new System.EventHandler(this.driveList_SelectedIndexChanged);
            // 
            // filter
            // 
            this.filter.FormattingEnabled = true;
            this.filter.Items.AddRange(new object[] {
            "*.*"});
            this.filter.Location = new System.Drawing.Point(3, 3);
            this.filter.Name = "filter";
            this.filter.Size = new System.Drawing.Size(215, 21);
            this.filter.TabIndex = 0;
            this.filter.Text = "*.*";
            this.filter.TextChanged += new System.EventHandler(this.filter_TextChanged);
            // 
            // folderTree
            // 
            this.folderTree.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.folderTree.ImageIndex = 1;
            this.folderTree.ImageList = this.dirIconsList;
            this.folderTree.Location = new System.Drawing.Point(3, 33);
            this.folderTree.Name = "folderTree";
            this.folderTree.SelectedImageIndex = 1;
            this.folderTree.ShowRootLines = false;
            this.folderTree.Size = new System.Drawing.Size(122, 251);
            this.folderTree.TabIndex = 1;
            this.folderTree.BeforeCollapse += new System.Windows.Forms.TreeViewCancelEventHandler(this.folderTree_BeforeCollapse);
            this.folderTree.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.folderTree_BeforeExpand);
            this.folderTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.folderTree_AfterSelect);
            this.folderTree.MouseDown += new System.Windows.Forms.MouseEventHandler(this.folderTree_MouseDown);
            // 
            // dirIconsList
            // 
            this.dirIconsList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("dirIconsList.ImageStream")));
            this.dirIconsList.TransparentColor = System.Drawing.Color.Magenta;
            this.dirIconsList.Images.SetKeyName(0, "VSFolder_open.bmp");
            this.dirIconsList.Images.SetKeyName(1, "VSFolder_closed.bmp");
            this.dirIconsList.Images.SetKeyName(2, "Control_ErrorProvider.bmp");
            // 
            // dirContext
            // 
            this.dirContext.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.createDirectoryToolStripMenuItem,
            this.deleteDirectoryToolStripMenuItem,
            this.toolStripSeparator3,
            this.quickFormatMediaToolStripMenuItem});
            this.dirContext.Name = "dirContext";
            this.dirContext.Size = new System.Drawing.Size(192, 76);
            // 
            // createDirectoryToolStripMenuItem
            // 
            this.createDirectoryToolStripMenuItem.Name = "createDirectoryToolStripMenuItem";
            this.createDirectoryToolStripMenuItem.Size = new System.Drawing.Size(191, 22);
            this.createDirectoryToolStripMenuItem.Text = "&Create Directory...";
            this.createDirectoryToolStripMenuItem.Click += new System.EventHandler(this.createDirectoryToolStripMenuItem_Click);
            // 
            // deleteDirectoryToolStripMenuItem
            // 
            this.deleteDirectoryToolStripMenuItem.Name = "deleteDirectoryToolStripMenuItem";
            this.deleteDirectoryToolStripMenuItem.Size = new System.Drawing.Size(191, 22);
            this.deleteDirectoryToolStripMenuItem.Text = "&Delete Directory...";
            this.deleteDirectoryToolStripMenuItem.Click += new System.EventHandler(this.deleteDirectoryToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(188, 6);
            // 
            // quickFormatMediaToolStripMenuItem
            // 
            this.quickFormatMediaToolStripMenuItem.Name = "quickFormatMediaToolStripMenuItem";
            this.quickFormatMediaToolStripMenuItem.Size = new System.Drawing.Size(191, 22);
            this.quickFormatMediaToolStripMenuItem.Text = "Quick &Format Media...";
            this.quickFormatMediaToolStripMenuItem.Click += new System.EventHandler(this.quickFormatMediaToolStripMenuItem_Click);
            // 
            // fileList
            // 
            this.fileList.AllowUserToAddRows = false;
            this.fileList.AllowUserToDeleteRows = false;
            this.fileList.AllowUserToResizeRows = false;
            this.fileList.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.fileList.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.SingleHorizontal;
            this.fileList.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.fileList.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.nameCol,
            this.sizeCol,
            this.timeCol,
            this.spacerCol});
            this.fileList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fileList.Enabled = false;
            this.fileList.Location = new System.Drawing.Point(131, 33);
            this.fileList.Name = "fileList";
            this.fileList.ReadOnly = true;
            this.fileList.RowHeadersVisible = false;
            this.fileList.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.fileList.Size = new System.Drawing.Size(293, 251);
            this.fileList.TabIndex = 3;
            this.fileList.CellMouseDoubleClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.fileList_CellMouseDoubleClick);
            this.fileList.EnabledChanged += new System.EventHandler(this.fileList_EnabledChanged);
            this.fileList.KeyUp += new System.Windows.Forms.KeyEventHandler(this.fileList_KeyUp);
            this.fileList.MouseDown += new System.Windows.Forms.MouseEventHandler(this.fileList_MouseDown);
            // 
            // nameCol
            // 
            this.nameCol.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.nameCol.DataPropertyName = "Name";
            this.nameCol.HeaderText = "Name";
            this.nameCol.MaxInputLength = 12;
            this.nameCol.Name = "nameCol";
            this.nameCol.ReadOnly = true;
            this.nameCol.Width = 60;
            // 
            // sizeCol
            // 
            this.sizeCol.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.sizeCol.DataPropertyName = "Size";
            this.sizeCol.HeaderText = "Size";
            this.sizeCol.Name = "sizeCol";
            this.sizeCol.ReadOnly = true;
            this.sizeCol.Width = 52;
            // 
            // timeCol
            // 
            this.timeCol.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.timeCol.DataPropertyName = "Date";
            this.timeCol.HeaderText = "Time";
            this.timeCol.Name = "timeCol";
            this.timeCol.ReadOnly = true;
            this.timeCol.Width = 55;
            // 
            // spacerCol
            // 
            this.spacerCol.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.spacerCol.HeaderText = " ";
            this.spacerCol.MaxInputLength = 0;
            this.spacerCol.Name = "spacerCol";
            this.spacerCol.ReadOnly = true;
            // 
            // fileContext
            // 
            this.fileContext.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.importToolStripMenuItem,
            this.exportToolStripMenuItem,
            this.toolStripSeparator1,
            this.deleteFileToolStripMenuItem,
            this.renameFileToolStripMenuItem,
            this.toolStripSeparator2,
            this.selectAllToolStripMenuItem});
            this.fileContext.Name = "fileContext";
            this.fileContext.Size = new System.Drawing.Size(148, 126);
            // 
            // importToolStripMenuItem
            // 
            this.importToolStripMenuItem.Name = "importToolStripMenuItem";
            this.importToolStripMenuItem.Size = new System.Drawing.Size(147, 22);
            this.importToolStripMenuItem.Text = "&Import...";
            this.importToolStripMenuItem.Click += new System.EventHandler(this.importToolStripMenuItem_Click);
            // 
            // exportToolStripMenuItem
            // 
            this.exportToolStripMenuItem.Name = "exportToolStripMenuItem";
            this.exportToolStripMenuItem.Size = new System.Drawing.Size(147, 22);
            this.exportToolStripMenuItem.Text = "&Export...";
            this.exportToolStripMenuItem.Click += new System.EventHandler(this.exportToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(144, 6);
            // 
            // deleteFileToolStripMenuItem
            // 
            this.deleteFileToolStripMenuItem.Name = "deleteFileToolStripMenuItem";
            this.deleteFileToolStripMenuItem.Size = new System.Drawing.Size(147, 22);
            this.deleteFileToolStripMenuItem.Text = "&Delete File...";
            this.deleteFileToolStripMenuItem.Click += new System.EventHandler(this.deleteFileToolStripMenuItem_Click);
            // 
            // renameFileToolStripMenuItem
            // 
            this.renameFileToolStripMenuItem.Name = "renameFileToolStripMenuItem";
            this.renameFileToolStripMenuItem.Size = new System.Drawing.Size(147, 22);
            this.renameFileToolStripMenuItem.Text = "&Rename File...";
            this.renameFileToolStripMenuItem.Click += new System.EventHandler(this.renameFileToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(144, 6);
            // 
            // selectAllToolStripMenuItem
            // 
            this.selectAllToolStripMenuItem.Name = "selectAllToolStripMenuItem";
            this.selectAllToolStripMenuItem.Size = new System.Drawing.Size(147, 22);
            this.selectAllToolStripMenuItem.Text = "Select &All";
            this.selectAllToolStripMenuItem.Click += new System.EventHandler(this.selectAllToolStripMenuItem_Click);
            // 
            // browsePanel
            // 
            this.browsePanel.AutoSize = true;
            this.browsePanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.browsePanel.ColumnCount = 2;
            this.browsePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.browsePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.browsePanel.Controls.Add(this.flowLayoutPanel1, 1, 0);
            this.browsePanel.Controls.Add(this.driveList, 0, 0);
            this.browsePanel.Controls.Add(this.fileList, 1, 1);
            this.browsePanel.Controls.Add(this.folderTree, 0, 1);
            this.browsePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.browsePanel.Location = new System.Drawing.Point(0, 0);
            this.browsePanel.Name = "browsePanel";
            this.browsePanel.RowCount = 2;
            this.browsePanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.browsePanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.browsePanel.Size = new System.Drawing.Size(427, 287);
            this.browsePanel.TabIndex = 0;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Controls.Add(this.filter);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(131, 3);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(293, 24);
            this.flowLayoutPanel1.TabIndex = 2;
            // 
            // updateButton
            // 
            this.updateButton.Location = new System.Drawing.Point(131, 3);
            this.updateButton.Name = "updateButton";
            this.updateButton.Size = new System.Drawing.Size(68, 23);
            this.updateButton.TabIndex = 0;
            this.updateButton.Text = "Refresh";
            this.updateButton.UseVisualStyleBackColor = true;
            this.updateButton.Click += new System.EventHandler(this.updateButton_Click);
            // 
            // fsWorker
            // 
            this.fsWorker.WorkerReportsProgress = true;
            this.fsWorker.WorkerSupportsCancellation = true;
            // 
            // importDlg
            // 
            this.importDlg.Filter = "All files|*.*";
            this.importDlg.Multiselect = true;
            // 
            // refreshPanel
            // 
            this.refreshPanel.AutoSize = true;
            this.refreshPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.refreshPanel.Controls.Add(this.recursiveRefresh);
            this.refreshPanel.Controls.Add(this.updateButton);
            this.refreshPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.refreshPanel.Enabled = false;
            this.refreshPanel.Location = new System.Drawing.Point(0, 287);
            this.refreshPanel.Name = "refreshPanel";
            this.refreshPanel.Size = new System.Drawing.Size(427, 29);
            this.refreshPanel.TabIndex = 2;
            // 
            // recursiveRefresh
            // 
            this.recursiveRefresh.AutoSize = true;
            this.recursiveRefresh.Location = new System.Drawing.Point(212, 6);
            this.recursiveRefresh.Name = "recursiveRefresh";
            this.recursiveRefresh.Size = new System.Drawing.Size(132, 17);
            this.recursiveRefresh.TabIndex = 1;
            this.recursiveRefresh.Text = "Include sub-directories";
            this.recursiveRefresh.UseVisualStyleBackColor = true;
            // 
            // FileSystem
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(541, 316);
            this.Controls.Add(this.browsePanel);
            this.Controls.Add(this.refreshPanel);
            this.Controls.Add(this.sdCardPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MinimumSize = new System.Drawing.Size(6, 340);
            this.Name = "FileSystem";
            this.Text = "File System";
            this.TopicId = "20000";
            this.VisibleChanged += new System.EventHandler(this.FileSystem_VisibleChanged);
            this.sdCardPanel.ResumeLayout(false);
            this.sdCardPanel.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.dirContext.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.fileList)).EndInit();
            this.fileContext.ResumeLayout(false);
            this.browsePanel.ResumeLayout(false);
            this.browsePanel.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.refreshPanel.ResumeLayout(false);
            this.refreshPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Panel sdCardPanel;
        private System.Windows.Forms.ComboBox driveList;
        private System.Windows.Forms.ComboBox filter;
        private System.Windows.Forms.TreeView folderTree;
        private System.Windows.Forms.DataGridView fileList;
        private System.Windows.Forms.TableLayoutPanel browsePanel;
        private System.Windows.Forms.Button changeCard1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton sdCard1lbl;
        private System.Windows.Forms.RadioButton noSD;
        private System.Windows.Forms.DataGridViewTextBoxColumn nameCol;
        private System.Windows.Forms.DataGridViewTextBoxColumn sizeCol;
        private System.Windows.Forms.DataGridViewTextBoxColumn timeCol;
        private System.Windows.Forms.DataGridViewTextBoxColumn spacerCol;
        private System.Windows.Forms.ContextMenuStrip fileContext;
        private System.Windows.Forms.ToolStripMenuItem importToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exportToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem deleteFileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem renameFileToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem selectAllToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip dirContext;
        private System.Windows.Forms.ToolStripMenuItem createDirectoryToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteDirectoryToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem quickFormatMediaToolStripMenuItem;
        private System.Windows.Forms.FolderBrowserDialog saveFolder;
        private System.ComponentModel.BackgroundWorker fsWorker;
        private System.Windows.Forms.OpenFileDialog importDlg;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Button updateButton;
        private System.Windows.Forms.ImageList dirIconsList;
        private System.Windows.Forms.Panel refreshPanel;
        private System.Windows.Forms.CheckBox recursiveRefresh;
        private System.Windows.Forms.RadioButton sdCard2lbl;
        private System.Windows.Forms.Button changeCard2;
        private System.Windows.Forms.RadioButton sdCard3lbl;
        private System.Windows.Forms.Button changeCard3;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    }
}
